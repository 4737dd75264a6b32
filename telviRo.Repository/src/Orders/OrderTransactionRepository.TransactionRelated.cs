/*
 * Saves a posted order through the MySqlORM repositories and then runs the till side effects. The
 * header row goes in first, then exchange items, line items with their per-item taxes, and lottery
 * transactions, because every child row needs the saved order's Id. The slot path saves rows and
 * queues the drawer opening and the serialized snapshot as background tasks without waiting. The
 * normal path may first run a payment through TransactionService, unless the tender type is 13,
 * and it waits for receipt printing, kitchen printing, the drawer check and the snapshot. Both
 * paths use the StationId, ShiftId, UserId and Request members of the partial class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Services;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Devices;
using SnowflakeID;
using System.Threading.Tasks;
using CSRedis;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
        #region Slot Order

        #region Post a Slot Order

        /// <summary>
        /// Saves a slot order and returns the same OrderModel it was given, with database-assigned
        /// ids, ticket number and timestamps written back into it. Drawer and snapshot work is only
        /// queued, so the method can return before either has run.
        /// </summary>
        public OrderModel SlotOrderTransactionRelated(TransactionModel orderTransaction, SettingStations station)
        {
            // Builds the snapshot key from the local time text followed by a Snowflake id. The id
            // part keeps two orders posted in the same second from sharing a key. saveRedis uses
            // this key.
            string key = DateTime.Now.ToString() + SnowflakeIDGenerator.Id;
            OrderModel orderModel = orderTransaction.Order;
            decimal AdjustFee = 0;
            orderModel.Order.OrderType = orderModel.OrderType;
            var orderLists = Mapper.Map<OrderViewModel, OrderLists>(orderModel.Order);
            orderLists.StationId = StationId;
            orderLists.ShiftId = ShiftId;
            orderLists.StaffId = UserId;
            var paymentService = new TransactionService();
            // InsertOrUpdate returns the stored entity. The lines below read server-assigned
            // values such as Id, TicketNum and CreatedAt from it rather than from the input.
            var order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
            if (order == null)
                throw new InvalidOperationException("Order Create Failed");
            // An order needs a non-null Items or a non-null Lotteries collection. Empty lists pass
            // this check, and only two nulls are rejected.
            if (orderModel.Order.Items == null && orderModel.Order.Lotteries == null)
                throw new InvalidOperationException("Order Create Failed");
            // Copies the stored values back into the view model. The returned model and the
            // serialized snapshot then carry the real order Id and ticket number.
            orderModel.Order.Id = order.Id;
            orderModel.Order.TicketNum = order.TicketNum;
            orderModel.Order.CustomerId = order.CustomerId;
            orderModel.Order.HouseAccount = order.HouseAccount;
            orderModel.Order.CreatedAt = order.CreatedAt;
            orderModel.Order.UpdatedAt = order.UpdatedAt;
            orderModel.Order.Station = station;
            paymentService.OrderId = order.Id;

            #region post order exchange items
            if (orderModel.Order.ExchangeItems != null)
            {
                // Holds the first non-empty OrderId found among the exchange items. That order is
                // the only one flagged with HasExchange after the loop.
                string oldOrderId = string.Empty;
                var exchangeItems = new List<OrderExchangeItems>();
                foreach (var item in orderModel.Order.ExchangeItems)
                {
                    if (string.IsNullOrEmpty(oldOrderId))
                        oldOrderId = item.OrderId;
                    OrderExchangeItems exitems = new OrderExchangeItems();
                    exitems.Id = item.Id;
                    exitems.DepartmentId = item.DepartmentId;
                    exitems.OrderId = order.Id;
                    exitems.ShiftId = ShiftId;
                    // In this slot path each exchange row points at its own item's OrderId. For
                    // items from orders "A" and "B", the rows get RefOrderId "A" and "B", but only
                    // "A" is flagged.
                    exitems.RefOrderId = item.OrderId;
                    exitems.StationId = StationId;
                    exitems.CategoryId = item.CategoryId;
                    exitems.Name = item.Name;
                    exitems.ExchangeItemId = item.ExchangeItemId;
                    exitems.ItemType = (int)item.ItemType;
                    exitems.ItemId = item.ItemId;
                    exitems.SkuCode = item.SkuCode;
                    exitems.Barcode = item.Barcode;
                    exitems.BottleDeposit = item.BottleDeposit;
                    exitems.IsDiscountable = item.IsDiscountable;
                    exitems.Discountvalue = item.DiscountValue;
                    exitems.IsEbt = item.IsEbt;
                    exitems.IsTaxFree = item.IsTaxFree;
                    exitems.Sort = item.Sort;
                    exitems.Price = item.Price;
                    exitems.Cost = Convert.ToDecimal(item.SkuCost);
                    exitems.Tax = item.Tax;
                    exitems.Quantity = item.Quantity;
                    exitems.Total = item.Total;
                    exitems.Discountvalue = item.DiscountValue;
                    exitems.Discount = item.Discount;
                    exitems.Status = item.Status;
                    exitems.UnitId = item.UnitId;
                    var exchangeItem = MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(exitems);

                    exchangeItems.Add(exchangeItem);
                }

                // Sets HasExchange to 1 on the original order, looked up by oldOrderId as its
                // primary key, and only when at least one exchange row was written.
                if (exchangeItems.Any())
                    MySqlORM.DB.Update<OrderLists>(oldOrderId)
                    .Set(o => o.HasExchange, 1)
                    .ExecuteAffrows();
                order.ExchangeItems = exchangeItems;
            }
            #endregion
            #region post order items
            var items = new List<OrderItems>();

            // Clears every tax row of this order before items are saved. When an existing order is
            // posted again, its taxes are then rebuilt from the incoming items and not added on
            // top of the old rows.
            MySqlORM.DB.Delete<OrderItemTax>().Where(i => i.OrderId == order.Id).ExecuteAffrows();

            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    OrderItems orderItem = new OrderItems();
                    orderItem.Id = item.Id;
                    orderItem.DepartmentId = item.DepartmentId;
                    orderItem.OrderId = order.Id;
                    orderItem.CategoryId = item.CategoryId;
                    orderItem.Name = item.Name;
                    orderItem.ItemType = (int)item.ItemType;
                    orderItem.ItemId = item.ItemId;
                    orderItem.Barcode = item.Barcode;
                    orderItem.SkuCode = item.SkuCode;
                    orderItem.BottleDeposit = item.BottleDepositAmount;
                    orderItem.IsDiscountable = item.IsDiscountable;
                    orderItem.Discountvalue = item.DiscountValue;
                    orderItem.IsEbt = item.IsEbt;
                    orderItem.IsTaxFree = item.IsTaxFree;
                    orderItem.Sort = item.Sort;
                    orderItem.Price = item.Price;
                    orderItem.Cost = Convert.ToDecimal(item.SkuCost);
                    orderItem.Tax = item.Tax;
                    orderItem.Quantity = item.Quantity;
                    orderItem.Total = item.Total;
                    orderItem.Discountvalue = item.DiscountValue;
                    orderItem.Discount = item.Discount;
                    orderItem.Status = item.Status;
                    orderItem.Promotion = item.PromotionDiscount;
                    orderItem.IsDeposit = item.IsDeposit;
                    orderItem.UnitId = item.UnitId;
                    orderItem.Notes = item.Notes;
                    orderItem.CDP = item.ItemRawCdp;
                    // DiscountDetail is stored as serialized text, and only when the item has one.
                    // Otherwise the column keeps the entity default.
                    if (item.DiscountDetail != null)
                        orderItem.DiscountDetail = SerializeData.Serialize(item.DiscountDetail);

                    // The item must be saved before its taxes, because each tax row takes the
                    // saved item's Id as OrderItemTaxId.
                    var orderItemRsp = MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(orderItem);

                    #region insert order taxes
                    if (item.Taxes != null && item.Taxes.Any())
                    {
                        var taxes = new List<OrderItemTax>();
                        foreach (var tax in item.Taxes)
                        {
                            // The incoming tax objects are changed in place to point at this order
                            // and item, then saved.
                            tax.OrderId = order.Id;
                            tax.OrderItemId = orderItemRsp.Id;
                            var ret = MySqlORM.DB.GetRepository<OrderItemTax>().InsertOrUpdate(tax);
                            taxes.Add(ret);
                        }

                        orderItemRsp.OrderItemTaxes = taxes;
                    }
                    #endregion

                    items.Add(orderItemRsp);
                    // Writes the stored Id and Status back into the caller's item. A later post of
                    // the same model then updates these rows instead of inserting new ones.
                    item.Id = orderItemRsp.Id;
                    item.Status = orderItemRsp.Status;
                }
            }
            order.Items = items;
            #endregion

            #region post order lotteries
            var lotteries = new List<LotteryTransactions>();
            if (orderModel.Order.Lotteries != null)
            {
                foreach (var item in orderModel.Order.Lotteries)
                {
                    LotteryTransactions lottery = new LotteryTransactions();
                    lottery.Id = item.Id;
                    lottery.OrderId = order.Id;
                    lottery.TransactionType = item.TransactionType;
                    lottery.VendorId = item.VendorId;
                    lottery.Price = item.Price;
                    lottery.Quantity = item.Quantity;
                    lottery.Total = item.Total;
                    lottery.OperatorId = UserId;
                    lottery.StationId = StationId;
                    lottery.ShiftId = ShiftId;
                    // Lottery rows are always saved with Status 1, whatever status the input had.
                    lottery.Status = 1;
                    var lotteryRsp =
                        MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(lottery);
                    lotteries.Add(lotteryRsp);

                    item.Id = lotteryRsp.Id;
                }
            }

            order.Lotteries = lotteries;
            #endregion

            // Opens the drawer only for tender type 1. No payment runs in this method, so
            // OrderTransaction comes from the caller's model, and when it is null the drawer stays
            // shut.
            void openDrawer()
            {
                if (orderModel.OrderTransaction != null && orderModel.OrderTransaction.TenderType == 1)
                {
                    var device = new CashDrawerRepository(Request);
                    device.OpenDrawer();
                }
            }
            // Stores the whole serialized order under the generated key through the RedisData
            // repository. Failures are only logged, because this runs on an unawaited task where
            // an exception would go unobserved.
            void saveRedis()
            {
                try
                {
                    RedisData data = new RedisData();
                    data.RedisKey = key;
                    data.Data = SerializeData.Serialize(orderModel);
                    MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(data);
                }
                catch (Exception ex)
                {
                    LogRecorder.WriteLog(ex.Message);
                }
            }
            // Both tasks are fire-and-forget. The snapshot serializes orderModel at whatever
            // moment the task runs, after all rows above are saved.
            _ = Task.Run(openDrawer);
            _ = Task.Run(saveRedis);
            OrderModel ret1 = orderModel;
            return ret1;



        }

        #endregion

        #endregion

        #region Post a normal Order (Not Slot Order)

        /// <summary>
        /// Create Posted Th Order Database
        /// </summary>
        /// <param name="orderTransaction"></param>
        /// <returns></returns>
        public async Task<OrderModel> OrderTransactionRelated(TransactionModel orderTransaction)
        {
            // The key is built the same way as in the slot path: local time text plus a Snowflake
            // id. Only saveRedis reads it.
            string key = DateTime.Now.ToString() + SnowflakeIDGenerator.Id;
            OrderModel orderModel = orderTransaction.Order;
            orderModel.Order.OrderType = orderModel.OrderType;
            var orderLists = Mapper.Map<OrderViewModel, OrderLists>(orderModel.Order);
            orderLists.StationId = StationId;
            orderLists.ShiftId = ShiftId;
            orderLists.StaffId = UserId;
            var paymentService = new TransactionService();
            var order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
            if (order == null)
                throw new InvalidOperationException("Order Create Failed");
            if (orderModel.Order.Items == null && orderModel.Order.Lotteries == null)
                throw new InvalidOperationException("Order Create Failed");
            orderModel.Order.Id = order.Id;
            orderModel.Order.TicketNum = order.TicketNum;
            orderModel.Order.CustomerId = order.CustomerId;
            orderModel.Order.HouseAccount = order.HouseAccount;
            // A DateTime.MinValue timestamp means the stored entity carried no time. The current
            // local time is used so the model never shows year 1.
            orderModel.Order.CreatedAt = order.CreatedAt == DateTime.MinValue ? DateTime.Now : order.CreatedAt;
            orderModel.Order.UpdatedAt = order.UpdatedAt == DateTime.MinValue ? DateTime.Now : order.UpdatedAt;
            paymentService.OrderId = order.Id;

            #region create order transaction (Payment)
            // The tender type checked here is the one on the incoming TransactionModel, not the
            // order's own transaction.
            if (orderTransaction.TenderType != 13) //13: 不生成Payment
            {
                try
                {
                    // Runs the payment for paymentService.OrderId, which was set to the saved
                    // order Id just above.
                    var orderTransactionRsp = paymentService.Execute();
                    orderTransactionRsp.CreatedAt = DateTime.Now;
                    // Treats a missing response or an empty Id as a failed payment. The response's
                    // Notes become the exception message.
                    if (orderTransactionRsp == null || orderTransactionRsp.Id == null ||
                        string.IsNullOrEmpty(orderTransactionRsp.Id))
                    {
                        throw new InvalidDataException(orderTransactionRsp == null
                            ? "Transaction Not Found"
                            : orderTransactionRsp.Notes);
                    }

                    orderModel.OrderTransaction = orderTransactionRsp;//把返回的数据绑定给orderModel.OrderTransaction

                    #region print credit card receipt for screen pinpad

                    // Prints the credit receipt in the background, and only for tender type 12 on
                    // a terminal whose IsScreenPinpad is 0. A null Terminal gives null, which is
                    // not 0, so nothing prints.
                    _ = Task.Run(() =>
                    {
                        if (orderTransactionRsp.TenderType == 12 &&
                            orderTransaction.Terminal?.IsScreenPinpad == 0)
                        {

                            var printerService = new PrinterService(StationId);
                            printerService.PrintOrderCreditReceipt(orderModel);
                        }
                    });

                    #endregion
                }
                catch (Exception e)
                {
                    // Any payment failure, including the InvalidDataException above, is rethrown
                    // as InvalidDataException with the same message. At that point the order
                    // header is already saved, but no child rows have been written yet.
                    throw new InvalidDataException(e.Message);
                }
            }
            #endregion

            #region post order exchange items

            if (orderModel.Order.ExchangeItems != null)
            {
                string oldOrderId = string.Empty;
                List<OrderExchangeItems> exchangeItems = new List<OrderExchangeItems>();
                foreach (var item in orderModel.Order.ExchangeItems)
                {
                    if (string.IsNullOrEmpty(oldOrderId))
                        oldOrderId = item.OrderId;
                    OrderExchangeItems exitems = new OrderExchangeItems();
                    exitems.Id = item.Id;
                    exitems.DepartmentId = item.DepartmentId;
                    exitems.OrderId = order.Id;
                    exitems.ShiftId = ShiftId;
                    // Unlike the slot path, every exchange row here references the first found
                    // OrderId. Items from orders "A" and "B" both get RefOrderId "A".
                    exitems.RefOrderId = oldOrderId;
                    exitems.StationId = StationId;
                    exitems.CategoryId = item.CategoryId;
                    exitems.Name = item.Name;
                    exitems.ExchangeItemId = item.ExchangeItemId;
                    exitems.ItemType = (int)item.ItemType;
                    exitems.ItemId = item.ItemId;
                    exitems.SkuCode = item.SkuCode;
                    exitems.Barcode = item.Barcode;
                    exitems.BottleDeposit = item.BottleDeposit;
                    exitems.IsDiscountable = item.IsDiscountable;
                    exitems.Discountvalue = item.DiscountValue;
                    exitems.IsEbt = item.IsEbt;
                    exitems.IsTaxFree = item.IsTaxFree;
                    exitems.Sort = item.Sort;
                    exitems.Price = item.Price;
                    exitems.Cost = Convert.ToDecimal(item.SkuCost);
                    exitems.Tax = item.Tax;
                    exitems.Quantity = item.Quantity;
                    exitems.Total = item.Total;
                    exitems.Discountvalue = item.DiscountValue;
                    exitems.Discount = item.Discount;
                    exitems.Status = item.Status;
                    exitems.UnitId = item.UnitId;
                    // Turns a null RefOrderId into an empty string before the row is stored.
                    if (string.IsNullOrEmpty(exitems.RefOrderId)) exitems.RefOrderId = string.Empty;
                    var exchangeItem = MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(exitems);

                    exchangeItems.Add(exchangeItem);
                }

                // Flags the original order, keyed by oldOrderId, with HasExchange = 1 once at
                // least one exchange row exists.
                if (exchangeItems.Any())
                    MySqlORM.DB.Update<OrderLists>(oldOrderId)
                    .Set(o => o.HasExchange, 1)
                    .ExecuteAffrows();
                order.ExchangeItems = exchangeItems;
            }
            #endregion

            #region post order items

            var items = new List<OrderItems>();

            // Removes the order's existing tax rows so the taxes of a reposted order are rebuilt
            // from the current items.
            MySqlORM.DB.Delete<OrderItemTax>().Where(i => i.OrderId == order.Id).ExecuteAffrows();

            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    OrderItems orderItem = new OrderItems();
                    orderItem.Id = item.Id;
                    orderItem.DepartmentId = item.DepartmentId;
                    orderItem.OrderId = order.Id;
                    orderItem.CategoryId = item.CategoryId;
                    orderItem.Name = item.Name;
                    orderItem.ItemType = (int)item.ItemType;
                    orderItem.ItemId = item.ItemId;
                    orderItem.Barcode = item.Barcode;
                    orderItem.SkuCode = item.SkuCode;
                    orderItem.BottleDeposit = item.BottleDepositAmount;
                    orderItem.IsDiscountable = item.IsDiscountable;
                    orderItem.Discountvalue = item.DiscountValue;
                    orderItem.IsEbt = item.IsEbt;
                    orderItem.IsTaxFree = item.IsTaxFree;
                    orderItem.Sort = item.Sort;
                    orderItem.Price = item.Price;
                    orderItem.Cost = Convert.ToDecimal(item.SkuCost);
                    orderItem.Tax = item.Tax;
                    orderItem.Quantity = item.Quantity;
                    orderItem.Total = item.Total;
                    // Weight and WeightUnit are copied only on this normal path.
                    orderItem.Weight = item.Weight;
                    orderItem.WeightUnit = item.WeightUnit;
                    orderItem.Discountvalue = item.DiscountValue;
                    orderItem.Discount = item.Discount;
                    orderItem.Status = item.Status;
                    orderItem.Promotion = item.PromotionDiscount;
                    orderItem.IsDeposit = item.IsDeposit;
                    orderItem.UnitId = item.UnitId;
                    orderItem.Notes = item.Notes;
                    orderItem.CDP = item.ItemRawCdp;
                    if (item.DiscountDetail != null)
                        orderItem.DiscountDetail = SerializeData.Serialize(item.DiscountDetail);

                    var orderItemRsp =
                        MySqlORM.DB.GetRepository<OrderItems>().InsertOrUpdate(orderItem);


                    #region insert order taxes

                    // Each item must carry a non-null Taxes collection here. An empty one simply
                    // writes no tax rows.
                    if (item.Taxes.Any())
                    {
                        var taxes = new List<OrderItemTax>();
                        foreach (var tax in item.Taxes)
                        {
                            tax.OrderId = order.Id;
                            tax.OrderItemId = orderItemRsp.Id;
                            var ret = MySqlORM.DB.GetRepository<OrderItemTax>().InsertOrUpdate(tax);
                            taxes.Add(ret);
                        }

                        orderItemRsp.OrderItemTaxes = taxes;
                    }

                    #endregion

                    items.Add(orderItemRsp);
                    // Writes the stored Id and Status back into the incoming item, so the returned
                    // model and the snapshot match the database.
                    item.Id = orderItemRsp.Id;
                    item.Status = orderItemRsp.Status;
                }

     
 
            }
            order.Items = items;
            #endregion

            #region post order lotteries
            var lotteries = new List<LotteryTransactions>();
            if (orderModel.Order.Lotteries != null)
            {
                foreach (var item in orderModel.Order.Lotteries)
                {
                    LotteryTransactions lottery = new LotteryTransactions();
                    lottery.Id = item.Id;
                    lottery.OrderId = order.Id;
                    lottery.TransactionType = item.TransactionType;
                    lottery.VendorId = item.VendorId;
                    lottery.Price = item.Price;
                    lottery.Quantity = item.Quantity;
                    lottery.Total = item.Total;
                    lottery.OperatorId = UserId;
                    lottery.StationId = StationId;
                    lottery.ShiftId = ShiftId;
                    // Lottery rows are always stored with Status 1.
                    lottery.Status = 1;
                    var lotteryRsp =
                        MySqlORM.DB.GetRepository<LotteryTransactions>().InsertOrUpdate(lottery);
                    lotteries.Add(lotteryRsp);

                    item.Id = lotteryRsp.Id;
                }
            }

            order.Lotteries = lotteries;
            #endregion

            #region open cash drawer
            // Opens the drawer right away when the payment's tender type is 1. This happens before
            // any of the awaited printing tasks below.
            if (orderModel != null && orderModel.OrderTransaction != null && orderModel.OrderTransaction.TenderType == 1)
            {
                var device = new CashDrawerRepository(Request);
                device.OpenDrawer();
            }
            #endregion

            // Prints a credit card receipt only when all of these hold: the
            // PrintCreditCardReceiptAfterPay parameter has Status 1, the payment has a TerminalId,
            // and the terminal's IsScreenPinpad is 0. A missing terminal maps to -1 and does not
            // print.
            void print()
            {
                PrinterService _printService = new PrinterService(StationId);

                bool isPrintByPay = false;
                var findParameter = ParameterCache.Parameters?.FirstOrDefault(p => p.Key == "PrintCreditCardReceiptAfterPay");
                if (findParameter != null && findParameter.Status == 1)
                    {
                        isPrintByPay = true;
                    }
                if (isPrintByPay && !string.IsNullOrEmpty(orderModel.OrderTransaction.TerminalId) && (orderTransaction.Terminal?.IsScreenPinpad ?? -1) == 0)
                {
                    // Only tender types 2 and 3 count as credit card payments for this receipt.
                    short[] useCreditCardTenderTypes = new short[] { 2, 3 };
                    if (useCreditCardTenderTypes.Contains(orderModel.OrderTransaction.TenderType))
                    {
                        _printService.PrintCreditCardReceipt(orderModel);
                    }
                }
            }
            // The ReceiptPrintConfirm values 1 and -1 both skip printing and return null. A
            // missing value, an empty value or any other number, for example "0", prints the
            // receipt.
            OrderModel printReceipt()
            {
                var findParameter = ParameterCache.Parameters?.FirstOrDefault(p => p.Key == "ReceiptPrintConfirm");
                if (findParameter != null && !string.IsNullOrEmpty(findParameter.Value))
                {
                    if (Convert.ToInt16(findParameter.Value) == 1)
                    {
                        return null; // 确认才打印
                    }
                    else if (Convert.ToInt16(findParameter.Value) == -1)
                    {
                        return null; //不打印
                    }
                }
                PrinterService _printService = new PrinterService(StationId);
                // Replaces the captured orderModel with the printer's result. The later snapshot
                // and the method's return value then see whatever PrintReceipt returned.
                orderModel = _printService.PrintReceipt(orderModel);
                return orderModel;
            }
            OrderModel printKitchen()
            {
                // Sends items to the kitchen only when SendItemToKitchen exists with a nonzero
                // Status. The returned model is discarded by the caller below.
                var findParameter = ParameterCache.Parameters?.FirstOrDefault(p => p.Key == "SendItemToKitchen");
                if (findParameter == null || findParameter.Status == 0)
                    return null;
                else
                {
                    PrinterService _printService = new PrinterService(StationId);
                    return _printService.PrintKitchen(orderModel);
                }
            }
            void openDrawer()
            {
                bool? isCashPayment = false;
                // When IsOpenCashDrawerOnComplete is 1, the drawer opens only for an order with
                // PaymentStatus 1 that has at least one tender type 1 entry in Order.Transactions.
                // Otherwise only the current payment's tender type is checked.
                if (ParameterCache.IsOpenCashDrawerOnComplete == 1)
                {
                    isCashPayment = orderModel?.Order?.PaymentStatus == 1 && 
                                    orderModel.Order.Transactions.Any(t => t.TenderType == 1);
                }
                else
                {
                    isCashPayment = orderModel?.OrderTransaction?.TenderType == 1;

                }
                // A null produced by the null-conditional checks counts as not cash.
                if (isCashPayment ?? false)
                {
                    var device = new CashDrawerRepository(Request);
                    device.OpenDrawer();
                }
            }
            // Saves the serialized order under the generated key through the RedisData repository.
            // Errors are logged and not thrown, so a failed snapshot never fails the posted order.
            void saveRedis()
            {

                #region 保存order到mysql

                try
                {
                    RedisData data = new RedisData();
                    data.RedisKey = key;
                    data.Data = SerializeData.Serialize(orderModel);
                    MySqlORM.DB.GetRepository<RedisData>().InsertOrUpdate(data);
                }
                catch (Exception ex)
                {
                    LogRecorder.WriteLog(ex.Message);
                }
                #endregion
            }
            // The credit receipt task is not awaited and may still be running when the method
            // returns. Exceptions it throws do not reach the caller.
            _ = Task.Run(print);
            // The remaining tasks are awaited one after another. The receipt print therefore
            // finishes, and may replace orderModel, before the kitchen print, the drawer check and
            // the snapshot run. An exception from printReceipt, printKitchen or openDrawer reaches
            // the caller and stops the later steps.
            await Task.Run(printReceipt);
            await Task.Run(printKitchen);
            await Task.Run(openDrawer);
            await Task.Run(saveRedis);
            // Returns the captured orderModel, which is the object produced by PrintReceipt when a
            // receipt was printed.
            return orderModel;
        }

        #endregion
    }

}
