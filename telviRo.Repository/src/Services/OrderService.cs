/*
 * Keeps point-of-sale orders as working copies in a Redis cache, with MySQL as the durable store.
 * An order is created under a Snowflake-based key and cached with a lifetime of RedisOrderSaveDays
 * days. Holding an order moves its key from the main Redis database into the DB_HOLD set, and
 * fetching a held order by key moves it back. GetOne refreshes a cached order from its MySQL row.
 * HoldOrderReceipt writes the whole order to MySQL in one transaction, then prints the receipt and
 * refreshes the cache on background tasks.
 */
using DB = telviRo.Common.DB;
using CSRedis;
using System.Linq.Expressions;
using telviRo.Common.Helper;
using telviRo.Model;
using telviRo.Entity;
using telviRo.ShareData;
using SnowflakeID;
using telviRo.Repository.Orders;
using telviRo.Repository.Common;

namespace telviRo.Repository.Services;

/// <summary>
/// Order Service
/// </summary>
public partial class OrderService
{
    public OrderRefundRepository.SendMSG SendWSMessage { get; set; }
    ResponseBuilder ResponseBuilder { get; set; }

    /// <summary>
    /// Create Order and Store on Redis
    /// </summary>
    public OrderModel CreateRedisOrder(string UserId, string stationId)
    {
        var redisOrder = new OrderModel();

        // The key is the station id followed by a Snowflake code made from this machine's id. For
        // example, station "S1" and code "123" give the key "S1123", which keeps cached orders
        // from different stations apart.
        var id = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
        var RedisId = $"{stationId}{id}";

        // The station must exist or creation stops with an exception before anything is cached. A
        // missing user only leaves OperatorName unset.
        var Station = DB.MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == stationId).ToOne();
        if (Station == null) throw new InvalidOperationException("Station Not Found");

        var order = new OrderListModel();
        order.StationId = stationId;
        order.OperatorId = UserId;
        // New orders start with Status 1 and PaymentStatus 0. HoldOrderReceipt later falls back to
        // the same Status value.
        order.Status = 1;
        order.PaymentStatus = 0;
        order.StationName = Station.Name;

        var User = DB.MySqlORM.DB.Select<Users>().Where(u => u.Id == UserId).ToOne();
        if (User != null)
        {
            order.OperatorName = User.Name;
        }

        redisOrder.RedisId = RedisId;
        redisOrder.Order = order;

        // Both item lists start empty rather than null, so code that enumerates them does not need
        // a null check.
        redisOrder.Order.Items = new();
        redisOrder.Order.ExchangeItems = new();
        redisOrder.CurrentDateTime = DateTime.Now;

        DB.CSRedisORM.DB.Set(RedisId, redisOrder);
        // Every write to the cache in this class is followed by Expire, so each save restarts the
        // full RedisOrderSaveDays lifetime.
        DB.CSRedisORM.DB.Expire(RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return redisOrder;
    }

    /// <summary>
    /// Create Order and Store on Redis
    /// </summary>
    public OrderModel CreateRedisOrder()
    {
        var redisOrder = new OrderModel();

        var id = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
        // This overload has no station, so the key is the bare Snowflake code and the station,
        // operator and station name fields stay empty.
        var RedisId = $"{id}";

        var order = new OrderListModel();
        order.StationId = "";
        order.OperatorId = "";
        order.Status = 1;
        order.PaymentStatus = 0;
        order.StationName = string.Empty;

        redisOrder.RedisId = RedisId;
        redisOrder.Order = order;

        redisOrder.Order.Items = new();
        redisOrder.Order.ExchangeItems = new();
        redisOrder.CurrentDateTime = DateTime.Now;

        DB.CSRedisORM.DB.Set(RedisId, redisOrder);
        DB.CSRedisORM.DB.Expire(RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return redisOrder;
    }

    /// <summary>
    /// Create Order and Store on Redis
    /// </summary>
    public OrderModel CloneRedisOrder(OrderModel _orderModel)
    {
        // The model passed in is reused, not copied. The caller's object gets the new RedisId and
        // timestamp, and the entry under the old key is not touched.
        var redisOrder = _orderModel;

        var id = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
        var RedisId = $"{id}";
        redisOrder.RedisId = RedisId;
        redisOrder.CurrentDateTime = DateTime.Now;

        // Totals are recalculated before the clone is cached, so the stored copy matches the
        // returned one.
        redisOrder = CalculateOrder(redisOrder);

        DB.CSRedisORM.DB.Set(RedisId, redisOrder);
        DB.CSRedisORM.DB.Expire(RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return redisOrder;
    }

    /// <summary>
    /// clear redis data
    /// </summary>
    public string ClearOrder(OrderModel data)
    {
        // The raw stored string is read before the key is deleted and is returned as is. If the
        // key was already gone, the result is whatever Get returns for a missing key.
        var oldOrder = DB.CSRedisORM.DB.Get(data.RedisId);
        DB.CSRedisORM.DB.Del(data.RedisId);

        return oldOrder;
    }

    public OrderModel GetOne(OrderLists order)
    {
        var StationId = order.StationId;
        var RedisId = order.RedisKey;
        var table_number = string.Empty;

        // The cached model is looked up by GetRedisOrder. Fields owned by the database row are
        // then copied over it before it is saved back under order.RedisKey.
        var redisOrderModel = GetRedisOrder(order);

        #region SyncExchangeItem
        if (redisOrderModel.Order?.ExchangeItems != null && redisOrderModel.Order.ExchangeItems.Any())
        {
            foreach (var item in redisOrderModel.Order.ExchangeItems)
            {
                // Each cached exchange item takes the Id of its saved OrderExchangeItems row,
                // matched on order id and ExchangeItemId. The lookup uses the order Id already in
                // the cached model, because Order.Id is only overwritten from the database row
                // further down.
                var oEI = DB.MySqlORM.DB.Select<OrderExchangeItems>().Where(o => o.OrderId == redisOrderModel.Order.Id).Where(o => o.ExchangeItemId == item.ExchangeItemId).ToOne();
                if (oEI != null)
                {
                    item.Id = oEI.Id;
                }
            }
        }
        #endregion
        // Payment, refund, exchange and house-account state comes from the MySQL row, so the cache
        // cannot show stale payment data.
        redisOrderModel.Order.Id = order.Id;
        redisOrderModel.Order.Transactions = order.TransactionList;
        redisOrderModel.Order.HasRefund = order.HasRefund;
        redisOrderModel.Order.TotalPaid = order.TotalPaid;
        redisOrderModel.Order.IsHoldPayment = order.IsHoldPayment;
        redisOrderModel.Order.HouseAccount = order.HouseAccount;
        redisOrderModel.Order.HouseAccountMember = order.HouseAccountMember;
        redisOrderModel.Order.PaymentStatus = order.PaymentStatus;
        redisOrderModel.Order.HasExchange = order.HasExchange;
        redisOrderModel.Order.CreatedAt = order.CreatedAt;
        redisOrderModel.Order.TicketNum = order.TicketNum;
        // Receipt print data is reset to a new empty object every time the order is reloaded.
        redisOrderModel.ReceiptPrintData = new();
        redisOrderModel.Id = order.Id;

        redisOrderModel = CalculateOrder(redisOrderModel);

        DB.CSRedisORM.DB.Set(RedisId, redisOrderModel);
        DB.CSRedisORM.DB.Expire(RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return redisOrderModel;
    }

    /// <summary>
    /// Hold order with updated RedisKey
    /// </summary>
    public int HoldOrder(OrderModel data, string stationId = "")
    {
        // Returns 0 when the order is not in the main Redis database, so nothing is moved.
        if (!DB.CSRedisORM.DB.Exists(data.RedisId)) return 0;

        var oldRedisKey = data.RedisId;

        // A key with the same name already in DB_HOLD is deleted first, because Redis MOVE does
        // not overwrite a key that already exists in the target database.
        if (DB.CSRedisORM.DB_HOLD.Exists(oldRedisKey))
        {
            DB.CSRedisORM.DB_HOLD.Del(oldRedisKey);
        }

        // The lifetime is refreshed before the move, and MOVE carries the remaining TTL with the
        // key into database 1.
        DB.CSRedisORM.DB.Expire(oldRedisKey, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));
        DB.CSRedisORM.DB.Move(oldRedisKey, 1);

        // Keys("*") lists every key in DB_HOLD, so this loop costs one Get per held order on each
        // call.
        var data_keys = DB.CSRedisORM.DB_HOLD.Keys("*");

        var list = new List<OrderModel>();
        foreach (var item in data_keys)
        {
            if (DB.CSRedisORM.DB_HOLD.Exists(item))
            {
                var value = DB.CSRedisORM.DB_HOLD.Get(item);
                var order = SerializeData.DeserializeObject<OrderModel>(value);
                // Entries that cannot be deserialized into an OrderModel are deleted from DB_HOLD
                // here, unlike in GetHoldOrders and GetHoldCount, which only skip them.
                if (order == null)
                {
                    DB.CSRedisORM.DB_HOLD.Del(item);
                    continue;
                }

                list.Add(order);
            }
        }

        var data_json = list.OrderByDescending(x => x.CurrentDateTime);

        var datalist = new List<OrderModel>();
        foreach (var order in data_json)
        {
            // With no stationId every held order is counted. Otherwise only orders from that
            // station are counted; for example, three held orders with two from "S1" give 2 for
            // "S1".
            if (!string.IsNullOrEmpty(stationId) && order.Order.StationId != stationId)
                continue;

            datalist.Add(order);
        }

        // The return value is the number of held orders after this one was added, within the
        // station filter.
        int count = datalist.Count();

        return count;
    }

    /// <summary>
    /// Get holded orders
    /// </summary>
    public List<OrderModel> GetHoldOrders(string stationId = "")
    {
        var data_keys = DB.CSRedisORM.DB_HOLD.Keys("*");

        var list = new List<OrderModel>();
        foreach (var item in data_keys)
        {
            if (DB.CSRedisORM.DB_HOLD.Exists(item))
            {
                var value = DB.CSRedisORM.DB_HOLD.Get(item);
                var order = SerializeData.DeserializeObject<OrderModel>(value);
                if (order == null)
                {
                    // Unreadable entries are skipped and left in DB_HOLD.
                    continue;
                }

                // A missing timestamp is filled with the current time so that the order sorts as
                // newest. This value is not written back to Redis.
                if (!order.CurrentDateTime.HasValue)
                {
                    order.CurrentDateTime = DateTime.Now;
                }

                list.Add(order);
            }
        }

        // Held orders are returned newest first.
        var data_json = list.OrderByDescending(x => x.CurrentDateTime);

        var datalist = new List<OrderModel>();
        foreach (var order in data_json)
        {
            // The null-conditional check means that, when a station filter is given, entries
            // without an Order are left out; with no filter they are kept.
            if (!string.IsNullOrEmpty(stationId) && order.Order?.StationId != stationId)
                continue;

            datalist.Add(order);
        }

        return datalist;
    }

    /// <summary>
    /// Get holded orders count
    /// </summary>
    public int GetHoldCount(string stationId = "")
    {
        // Counts held orders with the same scan and filter as GetHoldOrders, so the two agree for
        // the same stationId.
        var data_keys = DB.CSRedisORM.DB_HOLD.Keys("*");

        var list = new List<OrderModel>();
        foreach (var item in data_keys)
        {
            if (DB.CSRedisORM.DB_HOLD.Exists(item))
            {
                var value = DB.CSRedisORM.DB_HOLD.Get(item);
                var order = SerializeData.DeserializeObject<OrderModel>(value);
                if (order != null)
                    list.Add(order);
            }
        }

        var data_json = list.OrderByDescending(x => x.CurrentDateTime);

        var datalist = new List<OrderModel>();
        foreach (var order in data_json)
        {
            if (!string.IsNullOrEmpty(stationId) && order.Order?.StationId != stationId)
                continue;

            datalist.Add(order);
        }

        var count = datalist.Count();

        return count;
    }

    /// <summary>
    /// Get Holded Order by Key
    /// </summary>
    public OrderModel GetHoldOrderByKey(OrderModel data)
    {
        var orderLists = DB.CSRedisORM.DB_HOLD.Get(data.RedisId);

        // A key missing from DB_HOLD throws instead of returning null.
        if (orderLists == null) throw new InvalidOperationException("Order not found");

        // Moving the key back to database 0 takes the order off hold and puts it back in the main
        // cache with its remaining TTL. The value returned is the one read just before the move.
        DB.CSRedisORM.DB_HOLD.Move(data.RedisId, 0);
        var order = SerializeData.DeserializeObject<OrderModel>(orderLists);

        return order;
    }

    /// <summary>
    /// For set customers to Redis cache
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public OrderModel SetHouseAccount(OrderModel data)
    {
        // If the order is not cached, the input comes back unchanged and nothing is stored.
        if (!DB.CSRedisORM.DB.Exists(data.RedisId)) return data;

        var key = data.RedisId;

        var oldOrder = DB.CSRedisORM.DB.Get(data.RedisId);
        var order = SerializeData.DeserializeObject<OrderModel>(oldOrder);

        // When either side has no Order, the stored order is returned without saving anything.
        if (order.Order == null || data.Order == null) return order;

        // Only the house account fields are taken from the request. Everything else comes from the
        // cached copy, so stale fields in the request cannot overwrite newer cached data.
        order.Order.HouseAccount = data.Order.HouseAccount;
        order.Order.HouseAccountMember = data.Order.HouseAccountMember;

        DB.CSRedisORM.DB.Set(order.RedisId, order);
        DB.CSRedisORM.DB.Expire(order.RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return order;
    }

    /// <summary>
    /// 设置免税
    /// </summary>
    public OrderModel SetTaxFree(OrderModel data)
    {
        if (!DB.CSRedisORM.DB.Exists(data.RedisId)) return data;

        var key = data.RedisId;

        var oldOrder = DB.CSRedisORM.DB.Get(data.RedisId);
        var order = SerializeData.DeserializeObject<OrderModel>(oldOrder);

        if (order.Order == null) return order;

        // The tax-free flag is written to MySQL first, keyed by the Id in the cached order, and
        // then to the cache.
        DB.MySqlORM.DB.Update<OrderLists>()
                    .Set(o => o.IsTaxFree, data.Order.IsTaxFree)
                    .Where(o => o.Id == order.Order.Id)
                    .ExecuteAffrows();

        order.Order.IsTaxFree = data.Order.IsTaxFree;
        // Recalculation applies the new flag to the tax and total before the order is saved.
        order = CalculateOrder(order);

        DB.CSRedisORM.DB.Set(order.RedisId, order);
        DB.CSRedisORM.DB.Expire(order.RedisId, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));

        return order;
    }

    /// <summary>
    /// Hold order , save to cache and db
    /// </summary>
    /// <param name="orderModel"></param>
    public OrderModel HoldOrderReceipt(OrderModel orderModel)
    {
        // The row is built from the model's current totals. PaymentStatus is always reset to 0,
        // and Status defaults to 1 when it is unset. RedisKey links the row to its cache entry.
        var order_orderlists = new OrderLists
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
            Status = !orderModel.Order.Status.HasValue ? 1 : orderModel.Order.Status,
            IsHoldPayment = orderModel.Order.IsHoldPayment,
            HouseAccount = orderModel.Order.HouseAccount,
            PaymentStatus = 0,
            RedisKey = orderModel.RedisId,
            ShiftId = orderModel.Order.ShiftId,
        };

        var order = new OrderLists();

        DB.MySqlORM.DB.Transaction(() =>
        {
            // Insert or update is chosen by the row Id, so holding the same order again updates
            // its row instead of adding a new one.
            order = DB.MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(order_orderlists);

            // The row is reread so that values the database fills in, such as CreatedAt and
            // TicketNum, can be copied back into the model.
            order = DB.MySqlORM.DB.Select<OrderLists>(order.Id).ToOne();
            if (order == null) throw new InvalidOperationException("Order Create Failed");

            // The order must have items or lotteries. Because this check runs inside the
            // transaction after the insert, throwing here rolls that insert back.
            if (orderModel.Order.Items == null && orderModel.Order.Lotteries == null)
                throw new InvalidOperationException("Order Create Failed");

            orderModel.Order.Id = order.Id;
            orderModel.Order.CustomerId = order.CustomerId;
            orderModel.Order.CreatedAt = order.CreatedAt;
            orderModel.Order.UpdatedAt = order.UpdatedAt;
            orderModel.Order.TicketNum = order.TicketNum;
            #region 保存兑换记录
            if (orderModel.Order.ExchangeItems != null)
            {
                var orderExchangeItemsList = new List<OrderExchangeItems>();
                foreach (var item in orderModel.Order.ExchangeItems)
                {
                    var orderExchangeItems = new OrderExchangeItems
                    {
                        Id = item.Id,
                        DepartmentId = item.DepartmentId,
                        OrderId = order.Id,
                        CategoryId = item.CategoryId,
                        Name = item.Name,
                        Size = item.Size,
                        ExchangeItemId = item.ExchangeItemId,
                        ItemType = (int)item.ItemType,
                        ItemId = item.ItemId,
                        SkuCode = item.SkuCode,
                        BottleDeposit = item.BottleDeposit,
                        IsDiscountable = item.IsDiscountable,
                        Discountvalue = item.DiscountValue,
                        IsEbt = item.IsEbt,
                        IsTaxFree = item.IsTaxFree,
                        Sort = item.Sort,
                        Price = item.Price,
                        Cost = Convert.ToDecimal(item.SkuCost),
                        Tax = item.Tax,
                        Quantity = item.Quantity,
                        Total = item.Total,
                        Discount = item.Discount,
                        Status = item.Status,
                    };

                    // Exchange items keep their own Id, so a repeat hold updates the existing rows
                    // instead of adding duplicates.
                    var order_exchange_items = DB.MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(orderExchangeItems);
                    orderExchangeItemsList.Add(order_exchange_items);
                }

                order.ExchangeItems = orderExchangeItemsList;
            }
            #endregion
            #region 保存订单商品
            var items = new List<OrderItems>();
            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    var order_items = new OrderItems
                    {
                        Id = item.Id,
                        DepartmentId = item.DepartmentId,
                        OrderId = order.Id,
                        CategoryId = item.CategoryId,
                        BrandId = item.BrandId,
                        Name = item.Name,
                        Size = item.Size,
                        ItemType = (int)item.ItemType,
                        ItemId = item.ItemId,
                        SkuCode = item.SkuCode,
                        BottleDeposit = item.BottleDeposit,
                        IsDiscountable = item.IsDiscountable,
                        Discountvalue = item.DiscountValue,
                        IsEbt = item.IsEbt,
                        IsTaxFree = item.IsTaxFree,
                        Sort = item.Sort,
                        Price = item.Price,
                        Cost = Convert.ToDecimal(item.SkuCost),
                        Tax = item.Tax,
                        Quantity = item.Quantity,
                        Total = item.Total,
                        Discount = item.Discount,
                        Status = item.Status,
                    };

                    // 自动处理物理库存减少 ：
                    if (item.IsStock == 1 && !string.IsNullOrEmpty(item.SkuId))
                    {
                        // For a stock-tracked SKU, its SkuStock is lowered by the quantity sold
                        // (stock 10, quantity 3 gives 7). The update only touches a SKU row whose
                        // own IsStock is 1. It runs on every call, including when an order is held
                        // again.
                        DB.MySqlORM.DB.Update<MenuItemSku>(item.SkuId)
                       .Set(a => a.SkuStock - item.Quantity)
                       .Where(a => a.IsStock == 1)
                       .ExecuteAffrows();
                    }

                    // Discount details are stored as a serialized string column.
                    if (item.DiscountDetail != null)
                        order_items.DiscountDetail = SerializeData.Serialize(item.DiscountDetail);

                    var item_orderItems = DB.MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(order_items);

                    if (item.Taxes.Any())
                    {
                        var taxs = new List<OrderItemTax>();

                        foreach (var tax in item.Taxes)
                        {
                            // Each tax row is tied to both the order and the saved item row, so
                            // its item Id has to be known first.
                            tax.OrderId = order.Id;
                            tax.OrderItemId = item_orderItems.Id;
                            var item_tax = DB.MySqlORM.DB.GetRepository<OrderItemTax>().InsertOrUpdate(tax);

                            taxs.Add(item_tax);
                        }

                        item_orderItems.OrderItemTaxes = taxs;
                    }

                    items.Add(item_orderItems);

                    // The saved Id, Status and taxes are copied back to the model item, so a later
                    // save updates these rows.
                    item.Taxes = item_orderItems.OrderItemTaxes;
                    item.Id = item_orderItems.Id;
                    item.Status = item_orderItems.Status;
                }
            }

            order.Items = items;
            #endregion

            #region 保存彩票订单
            var lottery_transactions = new List<LotteryTransactions>();
            if (orderModel.Order.Lotteries != null)
            {
                foreach (var lt in orderModel.Order.Lotteries)
                {
                    // Lottery rows are always saved with Status 1 and take the operator from the
                    // order rather than from the lottery line.
                    var newQt = new LotteryTransactions
                    {
                        Id = lt.Id,
                        OrderId = order.Id,
                        TransactionType = lt.TransactionType,

                        VendorId = lt.VendorId,
                        Price = lt.Price,
                        Quantity = lt.Quantity,

                        Total = lt.Total,
                        OperatorId = orderModel.Order.OperatorId,
                        ShiftId = lt.ShiftId,
                        Status = 1
                    };

                    var lottery_transaction = DB.MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(newQt);

                    lottery_transactions.Add(lottery_transaction);
                    lt.Id = lottery_transaction.Id;
                }
            }

            order.Lotteries = lottery_transactions;
            #endregion
        });

        #region orderModel 属性变化
        // Only transactions with TransType 1 and Status 1 for this order, with their terminals,
        // are passed to ValifyOrderStatus before the totals are recalculated.
        var transactions = DB.MySqlORM.DB.Select<Transactions>()
           .Where(t => t.OrderId == order.Id)
           .Where(t => t.TransType == 1)
           .Where(t => t.Status == 1)
           .Include(t => t.Terminal)
           .ToList();

        var transactionService = new TransactionService();
        transactionService.ValifyOrderStatus(orderModel, transactions);

        orderModel = CalculateOrder(orderModel);
        #endregion

        #region printing receipt and hold order
        Task printTask = null;
        // Printing runs in the background and is not awaited, so a print error does not reach the
        // caller.
        printTask = Task.Run(() =>
        {
            var printerService = new PrinterService(orderModel.Order.StationId);
            return printerService.PrintReceipt(orderModel);
        });
        #endregion

        // The MySQL snapshot and the Redis write run after this method has returned, so a caller
        // that reads the cache straight away may still see the previous value.
        Task.Run(() =>
        {
            try
            {
                var localRedisTable = new RedisData
                {
                    RedisKey = order.RedisKey,
                    Data = SerializeData.Serialize(orderModel)
                };
                // The serialized model is saved under its Redis key in the RedisData table. A
                // failure here is logged, and the Redis write below still runs.
                DB.MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(localRedisTable);
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog(ex.Message);
            }

            DB.CSRedisORM.DB.Set(order.RedisKey, orderModel);
            DB.CSRedisORM.DB.Expire(order.RedisKey, TimeSpan.FromDays(GlobalCache.ParameterCache.RedisOrderSaveDays));
        });


        return orderModel;
    }
}
