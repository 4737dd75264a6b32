/*
 * Prices order items, reads stored orders, and keeps SKU stock and inventory batch logs in step
 * with sales and returns. GetUnitPrice prefers a unit's price and otherwise falls back to
 * GetItemPrice for the SKU price. GetCdpPrice then adjusts price and CDP fields from the CDP
 * settings in ParameterCache. Order snapshots are read from Redis, or from the RedisData table
 * when the key is absent. RenewStock draws sold quantity from inventory batches oldest first, and
 * both ReturnStock overloads give it back newest first, reopening sold-out batches when needed.
 */
using CSRedis;
using Flurl.Util;
using FreeSql;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Entity.Model;
using telviRo.Model;
using telviRo.Repository.GlobalCache;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {

        /// <summary>
        /// Changes and returns the same item. At most one CDP branch runs, because each needs a
        /// different IsItemPriceWithCdp value. With CDP off, a non-positive rate or another mode,
        /// Price, the CDP fields and Total are left untouched.
        /// </summary>
        public OrderItemModel GetCdpPrice(OrderItemModel item)
        {
 
            // Zero or negative prices get no CDP and a Total of 0, and return before any mode
            // check.
            if (item.Price <= 0)
            {
                item.Price = item.Price;
                item.ItemCdp = 0;
                item.ItemRawCdp = 0;
                item.Total = 0;
                return item;
            }

            //This item price should be exclusive of cdp
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && item.Price > 0 && ParameterCache.IsItemPriceWithCdp == (int)CdpType.ExcludeCdp)
            {
                // Exclude mode keeps Price as entered, sets ItemCdp to 0 and backs the rate out of
                // the SetItemPrice result. Example: 10.40 at rate 0.04 gives ItemRawCdp 10.40 -
                // 10.00 = 0.40.
                var originalPrice = SetItemPrice(item);
                item.Price = item.Price;
                item.ItemCdp = 0;
                item.ItemRawCdp = originalPrice - (originalPrice / (1 + ParameterCache.CdpRate));
                item.Total = GetItemTotal(item);
            }
            //This item price should be inclusive of cdp
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && item.Price > 0 && ParameterCache.IsItemPriceWithCdp == (int)CdpType.IncludeCdp)
            {
                // SetItemPrice is called before Price is raised. Each call raises Price again, so
                // this should run once per pricing of an item. Example: Price 10.00 at rate 0.04
                // becomes 10.40, and ItemCdp is 10.40 × 0.04 / 1.04 = 0.40.
                var originalPrice = SetItemPrice(item);
                item.Price = item.Price + (item.Price * ParameterCache.CdpRate);
                var itemCdpTotal = item.Price * ParameterCache.CdpRate / (1 + ParameterCache.CdpRate);
                var itemCdp = itemCdpTotal;
                item.ItemCdp = itemCdp;
                item.ItemRawCdp = originalPrice * ParameterCache.CdpRate;
                item.Total = GetItemTotal(item);
            }

            return item;
        }

        public OrderItemModel GetUnitPrice(OrderItemModel item)
        {
            // Without a unit the SKU price is used. With a unit id, that unit's price wins and the
            // SKU price is not consulted. A unit id with no matching row leaves the item
            // unchanged.
            if (string.IsNullOrEmpty(item.UnitId) || item.UnitId == "0")
            {
                GetItemPrice(item);
                return item;
            }

            var unit = MySqlORM.DB.Select<MenuItemUnit>(item.UnitId).ToOne();
            if (unit == null) return item;

            item.Price = unit.Price;
            item.Unit = unit;
            return item;
        }

        public OrderItemModel GetItemPrice(OrderItemModel item)
        {
            // Items without a SKU, or whose SKU row is not found, keep their current Price.
            if (string.IsNullOrEmpty(item.SkuId)) return item;

            var unit = MySqlORM.DB.Select<MenuItemSku>(item.SkuId).ToOne();

            if (unit == null) return item;

            item.Price = unit.SkuPrice;

            return item;
        }

        /// <summary>
        /// Starts from the stored snapshot and overwrites its order fields with the database row,
        /// so the row's values win for these fields.
        /// </summary>
        private OrderModel GetDbOrder(OrderLists order)
        {
            var orderModel = GetRedisOrder(order);

            orderModel.Order.Id = order.Id;

            // CustomerId is copied even when no customer row matches. Name and member number are
            // filled only when one does.
            if (order.CustomerId != null)
            {
                orderModel.Order.CustomerId = order.CustomerId;
                var customer = MySqlORM.DB.Select<LoyaltyCustomers>()
                    .Where(l => l.Id == order.CustomerId).ToOne();
                if (customer != null)
                {
                    orderModel.Order.CustomerName = customer.Name;
                    orderModel.Order.CustomerNum = customer.MemberId.ToString();
                }
            }
            orderModel.Order.IsHoldPayment = order.IsHoldPayment;
            orderModel.Order.HouseAccount = order.HouseAccount;
            orderModel.Order.TotalCDP = order.CDP;
            orderModel.Order.OperatorId = order.OperatorId;
            orderModel.Order.Notes = order.Notes;
            orderModel.Order.OperatorName = order.OperatorName;
            orderModel.Order.ItemDiscount = order.ItemDiscount;
            orderModel.Order.OrderDiscount = order.OrderDiscount;
            orderModel.Order.OrderType = order.OrderType;
            orderModel.Order.PaymentStatus = order.PaymentStatus;
            orderModel.Order.StationId = order.StationId;
            orderModel.Order.ShiftId = order.ShiftId;
            orderModel.Order.Status = order.Status;
            orderModel.Order.Subtotal = order.Subtotal;
            orderModel.Order.Tax = order.Tax;
            orderModel.Order.TicketNum = order.TicketNum;
            orderModel.Order.Total = order.Total;
            orderModel.Order.TotalPaid = order.TotalPaid;
            orderModel.Order.AdjustFee = order.AdjustFee;
            orderModel.Order.HasRefund = order.HasRefund;
            return orderModel;
        }

        /// <summary>
        /// Redis is checked first, and the RedisData table copy is used when the key is absent.
        /// With neither, a new empty OrderModel is returned. A null HouseAccount becomes an empty
        /// string.
        /// </summary>
        private OrderModel GetRedisOrder(OrderLists order)
        {
            var orderModel = new OrderModel();
            var orderKey = order.RedisKey;
            if (CSRedisORM.DB.Exists(orderKey))
            {
                var data = CSRedisORM.DB.Get(orderKey);
                orderModel = SerializeData.DeserializeObject<OrderModel>(data);
            }
            else
            {
                var redis = MySqlORM.DB.Select<RedisData>()
                    .Where(k => k.RedisKey == orderKey).ToOne();

                if (redis == null) return orderModel;

                var data = redis.Data;
                orderModel = SerializeData.DeserializeObject<OrderModel>(data);
            }
            if (orderModel.Order != null && orderModel.Order.HouseAccount == null)
            {
                orderModel.Order.HouseAccount = string.Empty;
            }


            return orderModel;
        }


        /// <summary>
        /// Same lookup keyed by the model's RedisId. When nothing is stored, the model passed in is
        /// returned unchanged.
        /// </summary>
        private OrderModel GetRedisOrder(OrderModel orderModel)
        {
            var orderKey = orderModel.RedisId;
            if (CSRedisORM.DB.Exists(orderKey))
            {
                var data = CSRedisORM.DB.Get(orderKey);
                orderModel = SerializeData.DeserializeObject<OrderModel>(data);
            }
            else
            {
                var redis = MySqlORM.DB.Select<RedisData>()
                    .Where(k => k.RedisKey == orderKey).ToOne();


                if (redis == null) return orderModel;

                var data = redis.Data;
                orderModel = SerializeData.DeserializeObject<OrderModel>(data);
            }
            if (orderModel.Order != null && orderModel.Order.HouseAccount == null)
            {
                orderModel.Order.HouseAccount = string.Empty;
            }
            return orderModel;
        }


        public static void RenewStock(OrderItemModel item)
        {
            // Only stock-tracked items with a SKU change stock. Quantity is converted to base
            // units through the unit's pack size, and SkuStock drops only when the SKU row itself
            // tracks stock.
            if (item.IsStock == 1 && !string.IsNullOrEmpty(item.SkuId))
            {
                var totalQuantity = item.Quantity;
                if (item.Unit != null)
                {
                    totalQuantity = item.Quantity * item.Unit.Quantity;
                }
                MySqlORM.DB.Update<MenuItemSku>(item.SkuId).Set(a => a.SkuStock - totalQuantity)
                    .Where(a => a.IsStock == 1)
                     .ExecuteAffrows();

                // Open normal batches that still have unsold quantity are loaded oldest first, so
                // sales are drawn first-in, first-out.
                var stock = MySqlORM.DB.Select<InventoryStockLogs>()
                 .Where(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                 .Where(a => a.SkuId == item.SkuId)
                 .Where(a => a.Status == (sbyte)StockStatusEnum.NORMAL)
                 .Where(a => a.Quantity > a.SoldQuantity)
                 .OrderBy(a => a.CreatedAt)
                 .ToList();



                // Each batch takes as much as it has left. Example: selling 5 against batches with
                // 2 and 10 left raises their sold counts by 2 and 3. Quantity beyond all batches
                // is not recorded in the logs.
                foreach (var st in stock)
                {
                    var q = st.Quantity - st.SoldQuantity;
                    var sold = 0;
                    if (totalQuantity <= q)
                    {
                        sold = totalQuantity;
                    }
                    else
                    {
                        sold = q;
                    }

                    MySqlORM.DB.Update<InventoryStockLogs>(st.Id)
                        .Set(a => a.SoldQuantity + sold)
                        .ExecuteAffrows();
                    totalQuantity -= sold;

                    if (totalQuantity <= 0)
                    {
                        break;
                    }

                }



            }

        }

        public static void ReturnStock(OrderItemModel item)
        {
            if (item.IsStock == 1 && !string.IsNullOrEmpty(item.SkuId))
            {
                var totalQuantity = item.Quantity;
                if (item.Unit != null)
                {
                    totalQuantity = item.Quantity * item.Unit.Quantity;
                }

                MySqlORM.DB.Update<MenuItemSku>(item.SkuId).Set(a => a.SkuStock + totalQuantity)
                    .Where(a => a.IsStock == 1)
                     .ExecuteAffrows();

                // Normal batches with unsold room are loaded newest first, whatever their sold-out
                // flag.
                var stock = MySqlORM.DB.Select<InventoryStockLogs>()
                 .Where(a => a.SkuId == item.SkuId)
                 .Where(a => a.Status == (sbyte)StockStatusEnum.NORMAL)
                 .Where(a => a.Quantity > a.SoldQuantity)
                 .OrderByDescending(a => a.CreatedAt)
                 .ToList();

                // While the loaded batches hold less sold quantity than is being returned, the
                // newest sold-out batch is reopened and appended. The loop ends when no such batch
                // is left.
                while (stock.Sum(i => i.SoldQuantity) < totalQuantity)
                {
                    var newStock = MySqlORM.DB.Select<InventoryStockLogs>()
                    .Where(a => a.SkuId == item.SkuId)
                    .Where(a => a.Status == (sbyte)StockStatusEnum.NORMAL)
                    .Where(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.SOLDOUT)
                    .OrderByDescending(a => a.CreatedAt)
                    .ToOne();

                    if (newStock == null)
                    {
                        break;
                    }
                    MySqlORM.DB.Update<InventoryStockLogs>(newStock.Id)
                    .Set(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                    .ExecuteAffrows();
                    stock.Add(newStock);

                }


                // Sold counts are reduced batch by batch in list order, skipping batches with
                // nothing sold, and each touched batch is marked not sold out. Example: returning
                // 5 against sold counts 3 and 4 leaves 0 and 2.
                foreach (var st in stock)
                {
                    if (totalQuantity <= 0)
                    {
                        break;
                    }
                    if (st.SoldQuantity <= 0)
                    {
                        continue;
                    }

                    var q = st.SoldQuantity; //should return quantity
                    var sold = 0; //actually sold quantity

                    if (totalQuantity > q)
                    {
                        sold = q;
                        totalQuantity -= q; //totalQuantity is amount of tobe returned
                    }
                    else
                    {
                        sold = totalQuantity;
                        totalQuantity = 0;
                    }

                    MySqlORM.DB.Update<InventoryStockLogs>(st.Id)
                        .Set(a => a.SoldQuantity - sold)
                        .Set(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                        .ExecuteAffrows();
                }
            }

        }
        public static void ReturnStock(OrderItemRefunds item)
        {
            // Refund lines restock only when IsRestock is 1, on top of the stock and SKU checks.
            if (item.IsRestock == 1 && item.IsStock == 1 && !string.IsNullOrEmpty(item.SkuId))
            {

                var totalQuantity = item.Quantity;
                if (item.Unit != null)
                {
                    totalQuantity = item.Quantity * item.Unit.Quantity;
                }
                MySqlORM.DB.Update<MenuItemSku>(item.SkuId).Set(a => a.SkuStock + totalQuantity)
                    .Where(a => a.IsStock == 1)
                    .ExecuteAffrows();

                // Unlike the item overload, this first load skips batches flagged sold out. Those
                // are reached only through the reopening loop below.
                var stock = MySqlORM.DB.Select<InventoryStockLogs>()
                 .Where(a => a.SkuId == item.SkuId)
                 .Where(a => a.Status == (sbyte)StockStatusEnum.NORMAL)
                 .Where(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                 .Where(a => a.Quantity > a.SoldQuantity)
                 .OrderByDescending(a => a.CreatedAt)
                 .ToList();
                while (stock.Sum(i => i.SoldQuantity) < totalQuantity)
                {
                    var newStock = MySqlORM.DB.Select<InventoryStockLogs>()
                 .Where(a => a.SkuId == item.SkuId)
                 .Where(a => a.Status == (sbyte)StockStatusEnum.NORMAL)
                 .Where(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.SOLDOUT)
                 .OrderByDescending(a => a.CreatedAt)
                 .ToOne();

                    if (newStock == null)
                    {
                        break;
                    }
                    MySqlORM.DB.Update<InventoryStockLogs>(newStock.Id)
                    .Set(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                    .ExecuteAffrows();

                    stock.Add(newStock);

                }

                foreach (var st in stock)
                {
                    if (totalQuantity <= 0) break;
                    if (st.SoldQuantity <= 0) continue;

                    var q = st.SoldQuantity; //should return quantity
                    var sold = 0; //actually sold quantity

                    if (totalQuantity > q)
                    {
                        sold = q;
                        totalQuantity -= q; //totalQuantity is amount of tobe returned
                    }
                    else
                    {
                        sold = totalQuantity;
                        totalQuantity = 0;
                    }

                    MySqlORM.DB.Update<InventoryStockLogs>(st.Id)
                        .Set(a => a.SoldQuantity - sold)
                        .Set(a => a.IsSoldOut == (sbyte)IsSoldOutEnum.NOT)
                        .ExecuteAffrows();

                    if (totalQuantity <= 0)
                        break;
                }
            }

        }

        /// <summary>
        /// return point, this process is different from refund in two ways.
        /// 1. get all payment transactions.
        /// 2. mark as Collected as 1
        /// </summary>
        /// <param name="orderModel"></param>
        public decimal CollectPointFromOrder(OrderModel orderModel)
        {
            // A missing order or id, or an absent Redis key, throws "Order Not Found". When no
            // uncollected order row in paid status exists, the call throws "Order Is Collected".
            if (orderModel.Order == null || orderModel.Order.Id == null)
                throw new Exception("Order Not Found");

            var order = MySqlORM.DB.Select<OrderLists>(orderModel.Order.Id)
                .IncludeMany(o => o.TransactionList)
                .Where(o => o.IsCollected == (byte)IsCollected.NOT)
                .Where(o => o.Status == (int)OrderStatusEnum.PAID)
                .ToOne();

            if (order == null) throw new Exception("Order Is Collected");


            if (!CSRedisORM.DB.Exists(order.RedisKey))
                throw new Exception("Order Not Found");


            // The caller's customer id is kept and written into the snapshot reloaded from Redis.
            // The snapshot is then saved back with a fresh RedisOrderSaveDays expiry and the id is
            // stored on the order row. Loyalty is then processed with that row's transactions.
            var customerId = orderModel.Order.CustomerId;

            var data = CSRedisORM.DB.Get(order.RedisKey);

            orderModel = SerializeData.DeserializeObject<OrderModel>(data);

            orderModel.Order.CustomerId = customerId;

            CSRedisORM.DB.Set(orderModel.RedisId, orderModel);
            CSRedisORM.DB.Expire(orderModel.RedisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));

            MySqlORM.DB.Update<OrderLists>(orderModel.Order.Id)
                .Set(o => o.CustomerId == orderModel.Order.CustomerId).ExecuteAffrows();

            return LoyaltyProcessing(orderModel, order.TransactionList);
        }
        /// <summary>
        /// Hashes only category, item, SKU, price and weight fields, while other fields keep
        /// OrderItemModel defaults and serialize identically. The result is the 64-character
        /// lowercase hex SHA-256 of the JSON.
        /// </summary>
        static string ComputeHash(OrderItemModel item)
        {
            // 只选择需要检查的字段
            var itemCompare = new OrderItemModel()
            {
                CategoryId = item.CategoryId,
                ItemId = item.ItemId,
                SkuId = item.SkuId,
                Price = item.Price,
                WeightUnit = item.WeightUnit,
                Weight = item.Weight
            };

            var json = JsonConvert.SerializeObject(itemCompare);
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                byte[] hash = sha256.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Lines with equal hashes merge into the first of them, whose Quantity becomes the group
        /// sum. The other lines, and any differing fields they held such as discounts, are dropped.
        /// </summary>
        private OrderModel GroupItems(OrderModel orderModel)
        {
            if (orderModel?.Order?.Items == null) return orderModel;
            // 创建一个字典来存储分组后的 items
            var groupedItems = new Dictionary<string, List<OrderItemModel>>();

            // 遍历所有 items
            foreach (var item in orderModel.Order.Items)
            {
                // 计算每个 item 的哈希值
                var hash = ComputeHash(item);

                // 如果字典中还没有这个哈希值的条目，则创建一个新的列表
                if (!groupedItems.ContainsKey(hash))
                {
                    groupedItems[hash] = new List<OrderItemModel>();
                }

                // 将 item 添加到相应的列表中
                groupedItems[hash].Add(item);

                // When the selected line merges into a group, the selection moves to the group's
                // first line. Example: lines A (qty 1) and C (qty 2) hash alike and C is selected;
                // the selection becomes A's key and A ends with quantity 3.
                if (orderModel.SelectedKey == item.RedisKey)
                {
                    orderModel.SelectedKey = groupedItems[hash]?.FirstOrDefault()?.RedisKey;
                }
            }

            var result = groupedItems.Values.Select(group =>
            {
                var item = group.First();
                if (group.Count > 1)
                {
                    item.Quantity = group.Sum(item => item.Quantity);
                }
                return item;
            }).ToList();

            orderModel.Order.Items = result;

            return orderModel;
        }

        /// <summary>
        /// Adjusts an amount by CDP according to the configured mode. Example with amount 100 and
        /// cdp 4: mode 2 gives 104, or 100 when isTraditional. Mode 3 gives 100, and every other
        /// case, including CDP off, gives 96.
        /// </summary>
        public static decimal CaculateByCdpType(decimal amount, decimal cdp, bool isTraditional = false)
        {
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 2)
            {
                if (isTraditional) cdp = 0;
                return amount + cdp;
            }
            else if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 3)
            {
                return amount;
            }
            else
                return amount - cdp;
        }
        /// <summary>
        /// Same rules, taking CDP from the order, except that mode 3 adds order.SDP. With
        /// isTraditional in mode 2, order.CDP is set to 0 on the object passed in, so the caller
        /// sees that change.
        /// </summary>
        public static decimal CaculateByCdpType(decimal amount, OrderLists order, bool isTraditional = false)
        {
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 2)
            {
                if (isTraditional) order.CDP = 0;
                return amount + order.CDP;
            }
            else if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 3)
            {
                return amount + order.SDP;
            }
            else
                return amount - order.CDP;
        }

    }
}
