/*
 * Keeps a point-of-sale order in step between a Redis draft and MySQL. AddItem loads the cached
 * OrderModel under the order's Redis key, merges incoming exchange items, line items and lottery
 * entries into it, recalculates it and writes it back with a fresh expiry; it touches MySQL only
 * for lookups and a barcode update. SaveOrder writes the order and its child rows to MySQL in one
 * ORM transaction and copies stored values back onto the model. It then re-checks status against
 * confirmed payments and recalculates, and leaves receipt printing and the Redis and RedisData
 * snapshot to background tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CSRedis;
using Dynamic.Json;
using Flurl;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Common;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.RazorTemplate;
using telviRo.ShareData;

namespace telviRo.Repository.Services;

public partial class OrderService
{
    /// <summary>
    /// Returns the recalculated model while the receipt and snapshot tasks may still be running, so
    /// callers cannot rely on the Redis copy or the printout being done when it returns.
    /// </summary>
    public OrderModel SaveOrder(OrderModel orderModel)
    {
        // Status falls back to Draft when the model has none, and PaymentStatus is reset to
        // NoPaidYet on every save whatever the model holds. RedisKey links the row to the cached
        // draft used by AddItem.
        var order = new Entity.OrderLists
        {
            Id = orderModel.Order.Id,
            OrderType = orderModel.Order.OrderType,
            OperatorId = orderModel.Order.OperatorId,
            CustomerId = orderModel.Order.CustomerId,
            Subtotal = orderModel.Order.Subtotal,
            Tax = orderModel.Order.Tax,
            IsTaxFree = orderModel.Order.IsTaxFree,
            AdjustFee = orderModel.Order.AdjustFee,
            Total = orderModel.Order.Total,
            OrderDiscount = orderModel.Order.OrderDiscount,
            ItemDiscount = orderModel.Order.ItemDiscount,
            StationId = orderModel.Order.StationId,
            Notes = orderModel.Order.Notes,
            Status = orderModel.Order.Status.HasValue ? orderModel.Order.Status : (sbyte?)OrderStatus.Draft,
            IsHoldPayment = orderModel.Order.IsHoldPayment,
            HouseAccount = orderModel.Order.HouseAccount,
            PaymentStatus = (sbyte)PaymentStatus.NoPaidYet,
            RedisKey = orderModel.RedisId,
            ShiftId = orderModel.Order.ShiftId
        };
        // Created here so the variable is non-null outside the transaction lambda; the lambda
        // replaces it with the stored row.
        var sqlOrder = new Entity.OrderLists();
        DB.MySqlORM.DB.Transaction(() =>
        {
            sqlOrder = DB.MySqlORM.DB.GetRepository<Entity.OrderLists>().InsertOrUpdate(order);
            // Reads the row back by id so the values copied onto the model below are those
            // actually stored, including CreatedAt, UpdatedAt and TicketNum.
            sqlOrder = DB.MySqlORM.DB.Select<Entity.OrderLists>(sqlOrder.Id).ToOne();
            if (sqlOrder == null) throw new InvalidOperationException("Order Create Failed");
            // The order needs an Items or a Lotteries list; empty but non-null lists pass.
            // Throwing here, inside the transaction callback, abandons the order row just written.
            if (orderModel.Order.Items == null && orderModel.Order.Lotteries == null)throw new InvalidOperationException("Order Create Failed");
            orderModel.Order.Id = sqlOrder.Id;
            orderModel.Order.CustomerId = sqlOrder.CustomerId;
            orderModel.Order.CreatedAt = sqlOrder.CreatedAt;
            orderModel.Order.UpdatedAt = sqlOrder.UpdatedAt;
            orderModel.Order.TicketNum = sqlOrder.TicketNum;
            if (orderModel.Order.ExchangeItems != null)
            {
                var items = new List<Entity.OrderExchangeItems>();
                foreach (var item in orderModel.Order.ExchangeItems)
                {
                    var orderExchange = new Entity.OrderExchangeItems
                    {
                        Id = item.Id,
                        DepartmentId = item.DepartmentId,
                        OrderId = sqlOrder.Id,
                        CategoryId = item.CategoryId,
                        Name = item.Name,
                        Size = item.Size,
                        ExchangeItemId = item.ExchangeItemId,
                        ItemType = (int)item.ItemType,
                        ItemId = item.ItemId,
                        SkuCode = item.SkuCode,
                        BottleDeposit = item.BottleDeposit,
                        IsDiscountable = item.IsDiscountable,
                        IsEbt = item.IsEbt,
                        IsTaxFree = item.IsTaxFree,
                        Sort = item.Sort,
                        Price = item.Price,
                        Cost = Convert.ToDecimal(item.SkuCost),
                        Tax = item.Tax,
                        Quantity = item.Quantity,
                        Total = item.Total,
                        Discountvalue = item.DiscountValue,
                        Discount = item.Discount,
                        Status = item.Status,
                    };
                    // InsertOrUpdate is keyed on the row Id, so saving again with the same ids
                    // updates the exchange rows rather than adding new ones.
                    var res = DB.MySqlORM.DB.GetRepository<Entity.OrderExchangeItems>().InsertOrUpdate(orderExchange);
                    items.Add(res);
                }
                sqlOrder.ExchangeItems = items;
            }
            var orderItems = new List<Entity.OrderItems>();
            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    var orderItem = new Entity.OrderItems
                    {
                        Id = item.Id,
                        DepartmentId = item.DepartmentId,
                        OrderId = sqlOrder.Id,
                        CategoryId = item.CategoryId,
                        BrandId = item.BrandId,
                        Name = item.Name,
                        Size = item.Size,
                        ItemType = (int)item.ItemType,
                        ItemId = item.ItemId,
                        SkuCode = item.SkuCode,
                        BottleDeposit = item.BottleDeposit,
                        IsDiscountable = item.IsDiscountable,
                        IsEbt = item.IsEbt,
                        IsTaxFree = item.IsTaxFree,
                        Sort = item.Sort,
                        Price = item.Price,
                        Cost = Convert.ToDecimal(item.SkuCost),
                        Tax = item.Tax,
                        Quantity = item.Quantity,
                        Total = item.Total,
                        Discountvalue = item.DiscountValue,
                        Discount = item.Discount,
                        Status = item.Status,
                    };
                    // Stock is deducted only for stock-tracked SKUs and only while no OrderItems
                    // row with this Id exists. This check must run before the InsertOrUpdate
                    // below, or the row would already exist; a re-save of a stored line therefore
                    // deducts nothing more.
                    if (item.IsStock == 1 && !string.IsNullOrEmpty(item.SkuId) &&
                        !DB.MySqlORM.DB.Select<Entity.OrderItems>().Where(o => o.Id == orderItem.Id).Any())
                    {
                        // Subtracts the line quantity from SkuStock, limited to SKUs flagged
                        // IsStock = 1; stock 10 with quantity 3 leaves 7.
                        DB.MySqlORM.DB.Update<MenuItemSku>(item.SkuId)
                            .Set(a => a.SkuStock - item.Quantity)
                            .Where(a => a.IsStock == 1)
                            .ExecuteAffrows();
                    }
                    if (item.DiscountDetail != null)
                        orderItem.DiscountDetail = SerializeData.Serialize(item.DiscountDetail);
                    var res = DB.MySqlORM.DB.GetRepository<Entity.OrderItems>().InsertOrUpdate(orderItem);
                    // Tax rows are linked to res.Id, which is only known once the item itself has
                    // been saved.
                    if (item.Taxes.Any())
                    {
                        var taxes = new List<OrderItemTax>();
                        foreach (var tax in item.Taxes)
                        {
                            tax.OrderId = sqlOrder.Id;
                            tax.OrderItemId = res.Id;
                            var tx = DB.MySqlORM.DB.GetRepository<OrderItemTax>().InsertOrUpdate(tax);
                            taxes.Add(tx);
                        }

                        res.OrderItemTaxes = taxes;
                    }

                    orderItems.Add(res);
                    // Writing the stored ids back means the next save of this model updates these
                    // rows, and the stock check above sees them as already present.
                    item.Taxes = res.OrderItemTaxes;
                    item.Id = res.Id;
                    item.Status = res.Status;
                }
            }

            sqlOrder.Items = orderItems;

            var orderLotteries = new List<Entity.LotteryTransactions>();
            if (orderModel.Order.Lotteries != null)
            {
                foreach (var lottery in orderModel.Order.Lotteries)
                {
                    // Lottery rows are always saved as Confirmed and take the operator from the
                    // order, not from the lottery entry.
                    var orderLottery = new Entity.LotteryTransactions
                    {
                        Id = lottery.Id,
                        OrderId = sqlOrder.Id,
                        TransactionType = lottery.TransactionType,
                        VendorId = lottery.VendorId,
                        Price = lottery.Price,
                        Quantity = lottery.Quantity,
                        Total = lottery.Total,
                        OperatorId = orderModel.Order.OperatorId,
                        ShiftId = lottery.ShiftId,
                        Status = (sbyte?)LotteryStatus.Confirmed
                    };
                    var res = DB.MySqlORM.DB.GetRepository<Entity.LotteryTransactions>().InsertOrUpdate(orderLottery);
                    orderLotteries.Add(res);
                    lottery.Id = res.Id;
                }
            }

            sqlOrder.Lotteries = orderLotteries;
        });
        // Runs after the transaction has committed: loads the confirmed payment transactions for
        // this order, with their terminals, for the status check.
        var transList = DB.MySqlORM.DB.Select<Entity.Transactions>()
            .Where(t => t.OrderId == sqlOrder.Id)
            .Where(t => t.TransType == (int)TransactionTypeEnums.Payment)
            .Where(t => t.Status == (int)TransactionStatus.Confirmed)
            .Include(t => t.Terminal)
            .ToList();
        var _transactionService = new TransactionService();
        _transactionService.ValifyOrderStatus(orderModel, transList);

        // Recalculation follows the status check, so totals reflect whatever that check changed on
        // the model.
        orderModel = CalculateOrder(orderModel, 0);

        Task preTask = null;
        preTask = Task.Run<OrderModel>(() =>
        {
            // A ReceiptPrintConfirm value of 1 or -1 suppresses automatic printing; a missing
            // parameter or any other value prints. The task is never awaited, so a non-numeric
            // value or a print failure does not reach the caller.
            var p = ParameterCache.Parameters.Where(p => p.Key == "ReceiptPrintConfirm").FirstOrDefault();
            if (p != null && Convert.ToInt16(p.Value) == 1) return null;
            if (p != null && Convert.ToInt16(p.Value) == -1) return null;
            var printer = new PrinterService(orderModel.Order.StationId);
            return printer.PrintReceipt(orderModel);
        });
        
        // The RedisData table is written first and a failure there is only logged, so the Redis
        // write and expiry still run; errors from Redis itself are not caught in this task.
        Task.Run(() =>
        {
            try
            {
                var redisdata = new RedisData()
                {
                    RedisKey = sqlOrder.RedisKey,
                    Data = SerializeData.Serialize(orderModel),
                };
                DB.MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(redisdata);
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog(ex.Message);
            }


            DB.CSRedisORM.DB.Set(sqlOrder.RedisKey, orderModel);
            DB.CSRedisORM.DB.Expire(sqlOrder.RedisKey,
                TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
        });
        return orderModel;
    }


    /// <summary>
    /// Works only on the Redis draft: if the key is absent, the input is returned unchanged and
    /// nothing is stored.
    /// </summary>
    public OrderModel AddItem(OrderModel data)
    {
        //先查询redis 中是否存在 订单数据
        if (!DB.CSRedisORM.DB.Exists(data.RedisId))
            return data;
        var key = data.RedisId;
        var content = DB.CSRedisORM.DB.Get(data.RedisId);
        var oriOrder = SerializeData.DeserializeObject<OrderModel>(content);

        // An incoming non-empty Id overrides the cached one; an empty one keeps it.
        if (!string.IsNullOrEmpty(data.Id))
            oriOrder.Id = data.Id;

        // The incoming exchange list replaces the cached one wholesale; entries already prorated
        // on an earlier call are recognised by IsNotNewExchange and kept as they are.
        oriOrder.Order.ExchangeItems = data.Order.ExchangeItems;
        var exchangeItems = new List<OrderItemModel>();
        if (oriOrder.Order.ExchangeItems != null && oriOrder.Order.ExchangeItems.Any())
        {
            foreach (var item in oriOrder.Order.ExchangeItems)
            {
                if (item.IsNotNewExchange)
                {
                    exchangeItems.Add(item);
                    continue;
                }

                var useExchangeQuantity = 0;

                // For multi-unit exchanges, sums the quantities already recorded in stored
                // exchange rows with the same ExchangeItemId to decide between a proportional
                // share and the remainder.
                if (item.TotalQuantity > 1)
                {
                    var sql = DB.MySqlORM.DB.Select<OrderExchangeItems>()
                        .Where(o => o.ExchangeItemId == item.ExchangeItemId);
                    var x = sql.ToList();
                    if (x.Any())
                    {
                        useExchangeQuantity = x.Sum(q => q.Quantity);
                    }

                    decimal newTotal = 0;
                    decimal newTax = 0;
                    decimal newDiscount = 0;
                    // Proportional share of the net amount, for example Total 30, Discount 3,
                    // TotalQuantity 3, Quantity 1 gives (30 - 3) / 3 * 1 = 9, with Tax 2.4 giving
                    // 0.8 and Discount 1.
                    if (useExchangeQuantity < item.TotalQuantity)
                    {
                        item.ItemCdp = item.ItemCdp * item.Quantity;
                        newTotal += (item.Total - item.Discount) / item.TotalQuantity * item.Quantity;
                        newTax = item.Tax / item.TotalQuantity * item.Quantity;
                        newDiscount += item.Discount / item.TotalQuantity * item.Quantity;
                    }

                    if (useExchangeQuantity == item.TotalQuantity)
                    {
                        // Reached only when the first branch was skipped, so newTotal is 0 and the
                        // result is Total minus the stored rows' totals; Total 10 against stored
                        // totals of 9.99 gives 0.01. The same is done for tax and discount.
                        newTotal +=  item.Total - newTotal - x.Sum(t=>t.Total);
                        newTax =  item.Tax - newTax - x.Sum(t=>t.Tax);
                        newDiscount +=  item.Discount - newDiscount - x.Sum(t=>t.Discount);
                    }

                    // If recorded quantity exceeds TotalQuantity neither branch runs and Total,
                    // Tax and Discount all become 0.
                    item.Total = newTotal;
                    item.Tax = newTax;
                    item.Discount =newDiscount;
                }
                else
                {
                    // Same proportional formula for TotalQuantity of 1 or less; a TotalQuantity of
                    // 0 makes the decimal division throw DivideByZeroException.
                    item.Total = (item.Total - item.Discount) / item.TotalQuantity * item.Quantity;
                    item.Tax = item.Tax / item.TotalQuantity * item.Quantity;
                    item.Discount = item.Discount / item.TotalQuantity * item.Quantity;
                }

                // Marks the entry so later calls pass it through without prorating it again.
                item.IsNotNewExchange = true;
                exchangeItems.Add(item);
            }
        }


        var items = new List<OrderItemModel>();
        // Stays true only when the cached order has no items yet; it decides whether new items set
        // the order type or must match it.
        var isFirstAddItem = true;
        if (oriOrder.Order.Items != null && oriOrder.Order.Items.Any())
        {
            foreach (var orderItem in oriOrder.Order.Items)
            {
                items.Add(orderItem);
            }

            isFirstAddItem = false;
        }

        var isNewAdded = false;
        if (data.Order.Items != null && data.Order.Items.Any())
        {
            foreach (var item in data.Order.Items)
            {
                // On a first add with several items each one overwrites OrderType and none is
                // checked, so the last item's type stands and later calls must match it.
                if (isFirstAddItem)
                {
                    oriOrder.Order.OrderType = GetOrderType(item.ItemType);
                }
                else
                {
                    if (oriOrder.Order.OrderType != GetOrderType(item.ItemType))
                        throw new InvalidDataException("Order Type Not Match");
                }

                if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate>0)
                {
                    GetCdpPrice(item);
                }
                // Each new item gets a Snowflake RedisKey and a tick-based Key, and starts as
                // NotConfirmed until it is saved.
                item.RedisKey = SnowflakeID.SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                item.Status = (sbyte)OrderItemStatusEnums.NotConfirmed;
                item.Key = DateTime.Now.Ticks.ToString();
                // The barcode update runs in the background and is not awaited, so it may finish
                // after this method returns.
                Task.Run(() =>
                {
                    if (item.IsUpdateBarcode == 1)
                        DB.MySqlORM.DB.Update<MenuItemSku>(item.SkuId)
                            .Set(s => s.Barcode == item.Barcode)
                            .ExecuteAffrows();
                });
                // An empty or "0" ItemId marks a manual entry, whose tax-free and EBT flags are
                // taken from its category or, when there is none, from the ManualEntryItemOptional
                // setting.
                if (string.IsNullOrEmpty(item.ItemId) || item.ItemId == "0")
                {
                    //manual entry mode
                    if (item.CategoryId != null && !string.IsNullOrEmpty(item.CategoryId) && item.CategoryId != "0")
                    {
                        var category = DB.MySqlORM.DB.Select<MenuCategories>().Where(c => c.Id == item.CategoryId)
                            .ToOne();

                        if (category != null)
                        {
                            // IsTaxFree is replaced only when it equals UseDefault and IsEbt only
                            // when it is 0; other values set by the caller are kept.
                            item.IsTaxFree = item.IsTaxFree == (int)ItemModifyScope.UseDefault
                                ? category.IsTaxFree
                                : item.IsTaxFree;
                            // confirm is task fee
                            item.IsEbt = item.IsEbt == 0 ? category.IsEbt : item.IsEbt;
                        }
                    }
                    else
                    {
                        //no insert category and not bear in mind manual something to do.
                        var manualOption = DB.MySqlORM.DB.Select<SettingParameters>()
                            .Where(p => p.Key == "ManualEntryItemOptional")
                            .ToOne();
                        // The setting value is stored as JSON; without a category or this setting,
                        // the item's flags stay as sent.
                        if (manualOption != null)
                        {
                            var manualSetting =
                                SerializeData.DeserializeObject<SettingParameterModel>(manualOption.Value);
                            item.IsTaxFree = item.IsTaxFree == (int)ItemModifyScope.UseDefault
                                ? manualSetting.IsTaxFree
                                : item.IsTaxFree;
                            item.IsEbt = item.IsEbt == 0 ? manualSetting.IsEbt : item.IsEbt;
                        }
                    }
                }
                // Runs after the manual-entry defaults, so lottery, scratch-off and
                // money-order-fee items end up tax free whatever those defaults said.
                if (item.ItemType == (int)ItemType.Lottery || item.ItemType == (int)ItemType.ScratchOff ||
                    item.ItemType == (int)ItemType.MoneyOrderFee)
                {
                    item.IsTaxFree = (int)TaxFreeEnums.TaxFree;
                }

                if (data.InsertPositon == null)
                {
                    items.Add(item);
                }
                else
                {
                    // Every new item is inserted at the same index, so several items come out
                    // reversed: A then B at position 2 leaves B before A. An index past the list
                    // end throws ArgumentOutOfRangeException.
                    items.Insert((int)data.InsertPositon, item);
                }

                // SelectedKey ends up pointing at the last new entry, whether an item or, below, a
                // lottery.
                oriOrder.SelectedKey = item.RedisKey;
                isNewAdded = true;
            }
        }


        var lotteries = new List<OrderLotteryModel>();
        if (oriOrder.Order.Lotteries != null && oriOrder.Order.Lotteries.Any())
        {
            foreach (var orderItem in oriOrder.Order.Lotteries)
            {
                lotteries.Add(orderItem);
            }

            isFirstAddItem = false;
        }


        if (data.Order.Lotteries != null && data.Order.Lotteries.Any())
        {
            foreach (var item in data.Order.Lotteries)
            {
                // InsertPositon is reused as an index into the separate lottery list, not the item
                // list.
                item.RedisKey = SnowflakeID.SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                if (data.InsertPositon == null)
                {
                    lotteries.Add(item);
                }
                else
                {
                    lotteries.Insert((int)data.InsertPositon, item);
                }

                oriOrder.SelectedKey = item.RedisKey;
                isNewAdded = true;
            }
        }


        // Gift cards are taken from the input as they are, replacing the cached ones, so a null
        // input list clears them.
        oriOrder.Order.GiftCards = data.Order.GiftCards;
        oriOrder.Order.ExchangeItems = exchangeItems;

        oriOrder.Order.Items = items;
        oriOrder.Order.Lotteries = lotteries;
        oriOrder.IsNewItemAdded = isNewAdded;
        // Recalculates the merged order before storing it; the Set and Expire calls write the new
        // version and restart the expiry window each time.
        oriOrder = CalculateOrder(oriOrder , 0);
        DB.CSRedisORM.DB.Set(key, oriOrder);
        DB.CSRedisORM.DB.Expire(key,
            TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));

        return oriOrder;
    }
}
