/*
 * Edits an in-progress order cached in Redis as serialized JSON, records refunds and bottle
 * returns in MySQL, and posts or reverses loyalty points. The Redis editors load the cached
 * OrderModel by RedisId and apply the request's changes to that copy. Where items exist they
 * recalculate through CalculateOrder, then write the model back and reset its expiry. The refund
 * paths insert a negative-amount transaction inside MySqlDB.DB.Transaction, then write per-item or
 * per-bottle rows and build receipt data through PrinterService. The loyalty paths build
 * LoyaltyPointsLogs for LoyaltyService and then call RenewLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RedisDB = telviRo.Common.DB.CSRedisORM;
using MySqlDB = telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Model.Common;
using telviRo.Repository.GlobalCache;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        /// <summary>
        /// Copies per-item discounts from the request onto the cached order, recalculates it and
        /// saves it back to Redis. The cached model is returned when it changes. The request itself
        /// comes back untouched when its Redis key is absent or it carries no items.
        /// </summary>
        public OrderModel ItemDiscount(OrderModel data)
        {
            // Exists is evaluated before the null-conditional checks and reads data.RedisId
            // directly, so data itself must not be null when this is called.
            if (!RedisDB.DB.Exists(data.RedisId) || data?.Order?.Items == null || !data.Order.Items.Any()) 
                return data;

            var redisId = data.RedisId;
            var orderModelJSON = RedisDB.DB.Get(data.RedisId);

            // All edits below go to this deserialized copy, not to the caller's object, and only
            // the copy is saved and returned.
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(orderModelJSON);

            // A non-empty Id from the request replaces the cached Id. A null or empty Id keeps
            // whatever the cache already held.
            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;

            if (orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                var ss = false;
                foreach (var item in orderModel.Order.Items)
                {
                    if (ss)
                    {
                        orderModel.SelectedKey = item.RedisKey;
                        ss = false;
                    }
                    if (data.Order.Items != null && data.Order.Items.Any())
                    {
                        foreach (var rt in data.Order.Items)
                        {
                            // Items are matched only by RedisKey. If the request holds two items
                            // with the same key, the later one wins: discounts 5 then 10 for key A
                            // leave the cached item A at 10. Cached items with no match keep their
                            // current DiscountValue.
                            if (rt.RedisKey == item.RedisKey)
                            {
                                item.DiscountValue = rt.DiscountValue;
                                orderModel.SelectedKey = item.RedisKey;
                                ss = false;
                            }
                        }
                    }
                }
            }
            // The selected key that is stored is always the one the caller sent, including null.
            orderModel.SelectedKey = data.SelectedKey;
            // Totals are recomputed from the new discount values before saving, so the cache never
            // holds discounts with stale totals.
            orderModel = CalculateOrder(orderModel);

            // Set followed by Expire restarts the time-to-live on every edit. An order that keeps
            // being edited stays cached for RedisOrderSaveDays days after its last change.
            RedisDB.DB.Set(redisId, orderModel);
            RedisDB.DB.Expire(redisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }

        /// <summary>
        /// Attaches the customer named by data.Order.CustomerId to the cached order, or clears
        /// every customer field when that id is null or empty. The customer's level gets its
        /// currently active promotions, and the order is recalculated when it has items before it
        /// is saved back to Redis.
        /// </summary>
        public OrderModel BindCustomer(OrderModel data)
        {
            var redisId = data.RedisId;
            var orderModel = GetRedisOrder(data);

            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;

            // The id is copied even when null or empty. The else branch below then blanks the
            // related name, number, tax-free flag and customer object so they cannot outlive the
            // id.
            orderModel.Order.CustomerId = data.Order?.CustomerId;

            if (!string.IsNullOrEmpty(data.Order?.CustomerId))
            {
                // Runs before the customer and its Levels are read. The query below therefore sees
                // the state that exists after RenewLevel.
                RenewLevel(orderModel);
                var customer = MySqlDB.DB.Select<LoyaltyCustomers>().Where(l => l.Id == data.Order.CustomerId).Include(c => c.Levels).ToOne();
                if (customer != null)
                {
                    // A staff member with no level is given the level with Permission 2 that has
                    // the lowest Point value. OrderBy is ascending and ToOne takes the first row.
                    if (customer.Levels == null && customer.IsStaff == 1)
                        customer.Levels = MySqlDB.DB.Select<LoyaltyLevels>().Where(ls => ls.Permission == 2).OrderBy(l => l.Point).ToOne();

                    if (customer.Levels != null)
                    {
                        var lstLoyaltyPromotions = new List<LoyaltyPromotions>();
                        // Loads every promotion link for the customer's level together with its
                        // promotions. The loop then keeps only the promotions active right now.
                        var levelPromotions = MySqlDB.DB.Select<LoyaltyLevelPromotions>().Where(l => l.LevelId == customer.Levels.Id).IncludeMany(l => l.Promotions).ToList();
                        foreach (var levelPromotion in levelPromotions)
                        {
                            if (levelPromotion == null || levelPromotion.Promotions == null) continue;
                            foreach (var p in levelPromotion.Promotions)
                            {
                                // A promotion with neither date is always active. Otherwise a
                                // missing date is treated as open-ended. With start yesterday and
                                // no expiry, the promotion is kept. With start tomorrow it is
                                // skipped. A start or expiry equal to now still counts as active.
                                if (p.StartDate == null && p.ExpiredDate == null)
                                {
                                    lstLoyaltyPromotions.Add(p);
                                    continue;
                                }

                                if (p.StartDate != null && p.StartDate.Value > DateTime.Now) continue;
                                if (p.ExpiredDate != null && p.ExpiredDate.Value < DateTime.Now) continue;

                                lstLoyaltyPromotions.Add(p);
                            }
                        }
                        // The filtered list replaces the customer's LoyaltyPromotions. Since the
                        // full customer object is attached to the order below, the order carries
                        // only the active promotions.
                        customer.LoyaltyPromotions = lstLoyaltyPromotions;
                    }

                    // These are set only when the customer row exists. If the id matches no row,
                    // CustomerId is stored but the name, number and tax-free flag keep their
                    // cached values.
                    orderModel.Order.IsLoyaltyTaxFree = customer.IsTaxFree;
                    orderModel.Order.CustomerName = customer.Name;
                    orderModel.Order.CustomerNum = customer.MemberId;
                    orderModel.Order.Customer = customer;
                }
            }
            else
            {
                // Resets the tax-free flag to 0 as well as the names, so a later recalculation no
                // longer applies the previous customer's exemption.
                orderModel.Order.IsLoyaltyTaxFree = 0;
                orderModel.Order.Customer = null;
                orderModel.Order.CustomerName = null;
                orderModel.Order.CustomerNum = null;
            }

            // An order without items is saved without recalculation.
            if (orderModel.Order.Items != null && orderModel.Order.Items.Any())
                orderModel = CalculateOrder(orderModel);
            RedisDB.DB.Set(redisId, orderModel);
            RedisDB.DB.Expire(redisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }

        /// <summary>
        /// Sets or clears the free-text notes on the cached order and saves it. The request is
        /// returned unchanged when its Redis key does not exist. Totals are not recalculated
        /// because notes do not enter them.
        /// </summary>
        public OrderModel BindNotes(OrderModel data)
        {
            if (!RedisDB.DB.Exists(data.RedisId)) return data;
            var redisId = data.RedisId;
            var orderModelJSON = RedisDB.DB.Get(data.RedisId);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(orderModelJSON);

            if (!string.IsNullOrEmpty(data.Id))
                orderModel.Id = data.Id;

            // Null or empty notes are stored as an empty string, so the cached Notes field is
            // never null after this call.
            if (string.IsNullOrEmpty(data.Order?.Notes))
            {
                orderModel.Order.Notes = string.Empty;
            }
            else
            {
                orderModel.Order.Notes = data.Order.Notes;
            }

            RedisDB.DB.Set(redisId, orderModel);
            RedisDB.DB.Expire(redisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderModel;
        }
        /// <summary>
        /// Refunds part or all of an order in two phases. Inside a database transaction it checks
        /// the order, inserts a refund transaction and, for tender type 12, issues or tops up store
        /// credit on the card number. After that block it writes a refund summary and one refund
        /// row per item not already fully refunded, restocks where asked, and attaches receipt
        /// print data. The item rows are written after the transaction block, outside it.
        /// </summary>
        public RefundItemModel RefundItems(RefundItemModel orderModel)
        {
            bool HasPaymentError = false;
            Transactions? orderTransactions = null;
            OrderItemRefundSummary? refundSummary = null;
            MySqlDB.DB.Transaction(() =>
            {
                LoyaltyService loyaltyService = new LoyaltyService();
                
                var order = MySqlDB.DB.Select<OrderLists>().Where(o => o.Id == orderModel.OrderId).ToOne();
                // An unknown OrderId throws here, before any row is written inside the transaction
                // block.
                if (order == null) throw new Exception("Order Not Found");

                PaymentTerminals paymentTerminals = new PaymentTerminals();
                // A CREDIT refund is rejected when the original order had an integrated payment
                // amount and the refund amount is positive.
                if (orderModel.PaymentProcessor == "CREDIT")
                {
                    if (order.IntegratedAmt > decimal.Zero && orderModel.PaymentAmount > decimal.Zero)
                    {
                        throw new Exception("Payment Terminal Error");
                    }
                }
                
                // Refund rows use the sign convention that Amount and DueAmount are the negated
                // refund while PaidAmount stays positive. For PaymentAmount 25 that gives Amount
                // -25, DueAmount -25 and PaidAmount 25. TransType 2 is the value later used to
                // reload the order's refund transactions.
                var transactions = new Transactions
                {
                    StationId = orderModel.StationId,
                    ShiftId = orderModel.ShiftId,
                    OperatorId = orderModel.OperatorId,
                    OrderId = orderModel.OrderId,
                    TenderType = (byte)orderModel.PaymentType,
                    CcName = orderModel.CcName,
                    Amount = orderModel.PaymentAmount * -1,
                    PaymentProcessor = orderModel.PaymentProcessor,
                    PaidAmount = orderModel.PaymentAmount,
                    DueAmount = (orderModel.PaymentAmount * -1),
                    ChangeAmount = orderModel.ChangeAmount,
                    IntegratedPayment = (sbyte)0,
                    TransType = (sbyte)2,
                    FsResultCode = orderModel.FsResultCode,
                    Reference = orderModel.Reference,
                    SubReference = orderModel.SubReference,
                    RecordNo = orderModel.RecordNo
                };
                // The entity returned by InsertOrUpdate is kept because its Id becomes the
                // credit's TransId and the bottle return's TransactionId. It is also returned to
                // the caller as RefundTransaction.
                orderTransactions = MySqlDB.DB.GetRepository<Transactions>().InsertOrUpdate(transactions);

                orderModel.AvailableCash = orderTransactions.DrawerAmount;
                CreditsService creditsService = new CreditsService();

                // Only a positive redeemable amount overwrites CreditAmount. Zero or a negative
                // result leaves whatever value the caller sent.
                var m = creditsService.CalculateCreditReDeemAmount(orderModel.StationId, orderModel.CcNum);
                
                
                if(m > decimal.Zero) orderModel.CreditAmount = m;

                if (orderModel.PaymentType == 12)
                {
                    var credit = MySqlDB.DB.Select<OrderCredits>().Where(o => o.CardNum == orderModel.CcNum).ToOne();
                    // The first refund to this card number creates a credit whose issued and
                    // current amounts both equal the refund, with nothing redeemed. Its expiry is
                    // the station's Expire days from now, so Expire 30 gives a date 30 days ahead.
                    // A new GUID becomes the printed barcode.
                    if (credit == null)
                    {
                        var settings = MySqlDB.DB.Select<SettingStations>(orderModel.StationId).ToOne();
                        if (settings == null) throw new Exception("Station Not Found");
                        
                        var creditData = new OrderCredits()
                        {
                            CardNum = orderModel.CcNum,
                            CreditIssued = orderModel.PaymentAmount,
                            CreditRedeemed = 0,
                            CurCredit = orderModel.PaymentAmount,
                            Action = "REFUND",
                            Type = "CARD",
                            OrderId = orderModel.OrderId,
                            TransId = orderTransactions.Id,
                            Expiredate = DateTime.Now.AddDays(settings.Expire),
                            GUID = Guid.NewGuid().ToString()
                        };

                        orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel()
                        {
                            OrderCreditBarcode = creditData.GUID,
                            OrderCreditExpireDate = creditData.Expiredate
                        };

                        MySqlDB.DB.GetRepository<OrderCredits>().InsertOrUpdate(creditData);
                    }
                    else
                    {
                        // A repeat refund to the same card raises issued and current credit by the
                        // same amount and leaves redeemed and the expiry date as they were. Issued
                        // 50 and current 20 plus a 10 refund become 60 and 30. The existing GUID
                        // is printed again.
                        credit.CreditIssued += orderModel.PaymentAmount;
                        credit.CurCredit += orderModel.PaymentAmount;

                        orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel()
                        {
                            OrderCreditBarcode = credit.GUID,
                            OrderCreditExpireDate = credit.Expiredate
                        };

                        MySqlDB.DB.GetRepository<OrderCredits>().InsertOrUpdate(credit);
                    }
                }
            });

            if (!HasPaymentError)
            {
                var items = new List<OrderItemRefunds>();
                // The summary is written only when items were sent. Its Quantity is the number of
                // item lines, not the sum of their quantities: two lines of 3 units each give
                // Quantity 2.
                if (orderModel.Items != null && orderModel.Items.Any())
                {
                    refundSummary = MySqlDB.DB.GetRepository<OrderItemRefundSummary>().InsertOrUpdate(new OrderItemRefundSummary
                    {
                        Id = orderModel.Id,
                        OrderId = orderModel.OrderId,
                        Quantity = orderModel.Items.Count,
                        Amount = orderModel.Total,
                        OperatorId = orderModel.OperatorId,
                        Notes = orderModel.Notes,
                        StationId = orderModel.StationId,
                        ShiftId = orderModel.ShiftId,
                        RefundType = orderModel.RefundType,
                        AdjustFee = orderModel.Adjust
                    });

                    // Earlier refunds are loaded once before the loop. Rows inserted by this loop
                    // are not in the list, so two request lines with the same RefId are each
                    // checked only against refunds from earlier calls.
                    var previousRefunds = MySqlDB.DB.Select<OrderItemRefunds>().Where(o => o.OrderId == orderModel.OrderId).ToList();
                    foreach (var item in orderModel.Items)
                    {
                        // An item is skipped once its earlier refunded quantity reaches the
                        // ordered quantity. Ordered 3 with refunds of 2 and 1 gives 3 ≥ 3, so it
                        // is skipped. After only 2 have been refunded, the item goes ahead with
                        // the full quantity sent, which is not reduced to the 1 remaining.
                        if (previousRefunds.Any(i => i.RefId == item.RefId))
                        {
                            var orderItem = MySqlDB.DB.Select<OrderItems>(item.RefId).ToOne();
                            var QtyOfRefund = previousRefunds.Where(i => i.RefId == item.RefId).Sum(a => a.Quantity);
                            if (QtyOfRefund >= orderItem.Quantity) continue;
                        }
                        var orderItemRefunds = new OrderItemRefunds();
                        orderItemRefunds.Name = item.Name;
                        orderItemRefunds.OrderId = orderModel.OrderId;
                        orderItemRefunds.ItemId = item.ItemId;
                        orderItemRefunds.DepartmentId = item.DepartmentId;
                        orderItemRefunds.CategoryId = item.CategoryId;
                        orderItemRefunds.ItemType = item.ItemType;
                        orderItemRefunds.Quantity = item.Quantity;
                        orderItemRefunds.SummaryId = refundSummary.Id;
                        orderItemRefunds.SkuId = item.SkuId;
                        orderItemRefunds.RefId = item.RefId;
                        orderItemRefunds.Price = item.Price;
                        orderItemRefunds.Amount = item.Amount;
                        orderItemRefunds.Unit = item.Unit;
                        // IsStock comes from the SKU record, so items without a SkuId, or whose
                        // SKU is not found, leave IsStock unset.
                        if(item.SkuId != null)
                        {
                            var menuItemSkuModel = MySqlDB.DB.Select<MenuItemSku>().Where(o => o.Id == item.SkuId).ToOne();
                            if (menuItemSkuModel != null) orderItemRefunds.IsStock = menuItemSkuModel.IsStock;
                        }

                        // An item is flagged as a full refund only when its refunded Amount equals
                        // its unit Price. Otherwise the flag keeps its default.
                        if(item.Price == item.Amount) orderItemRefunds.IsFullRefund = 1;

                        if (item.RefundNote != null)
                        {
                            orderItemRefunds.Notes = item.RefundNote.Note;
                            orderItemRefunds.IsRestock = item.RefundNote.IsRestock ?? 0;
                            // Stock is returned only when all three hold: the refund has a SKU,
                            // restock was requested as 1, and the SKU is stock-tracked. A missing
                            // IsStock counts as 0.
                            if (orderItemRefunds.SkuId != null && orderItemRefunds.IsRestock == 1 && (orderItemRefunds.IsStock ?? 0) == 1)
                            {
                                ReturnStock(orderItemRefunds);
                            }
                        }
                        
                        var insertresult = MySqlDB.DB.GetRepository<OrderItemRefunds>().InsertOrUpdate(orderItemRefunds);
                        items.Add(insertresult);
                    }
                }
                orderModel.OrderItemRefunds = items;
                // Reloads every TransType 2 transaction of the order, which includes the one
                // inserted above. The receipt therefore sees all refunds made so far.
                orderModel.Transactions = MySqlDB.DB.Select<Transactions>().Where(t => t.TransType == 2).Where(g => g.OrderId == orderModel.OrderId).ToList();
                orderModel.RefundTransaction = orderTransactions;
                if (orderModel.OrderItemRefundSummary == null)
                    orderModel.OrderItemRefundSummary = new List<OrderItemRefundSummary>();

                orderModel.OrderItemRefundSummary.Add(refundSummary);

                var receipt = new PrinterService(orderModel.StationId);
                var item1 = receipt.PrintRefundReceipt(orderModel);
                orderModel.ReceiptPrintData = item1.ReceiptPrintData;
                
                // The refund flag is set on the in-memory order that is returned and is not
                // written to the database here.
                orderModel.Order.HasRefund = 1;
            }
            
            return orderModel;
        }
        /// <summary>
        /// Rebuilds the print data for an earlier refund from the RefundTransaction the caller
        /// passes in. RefundTransaction.RefId is used as the refund summary's id and to find that
        /// refund's item rows. For tender type 12, the store credit's barcode is found through the
        /// transaction's Id.
        /// </summary>
        public RefundItemModel RefundItemReceipt(RefundItemModel orderModel)
        {
            OrderItemRefundSummary? refundSummary = null;

            // RefundTransaction is read here, so the caller must supply it.
            if (orderModel.RefundTransaction.OrderId != null)
            {
                var orderdata = MySqlDB.DB.Select<OrderLists>().Where(o => o.Id == orderModel.RefundTransaction.OrderId).ToOne();
                if (orderdata != null)
                {
                    // RefId on the refund transaction is the key of its OrderItemRefundSummary.
                    // When that id matches nothing, refundSummary stays null and is still added to
                    // the list below.
                    refundSummary = MySqlDB.DB.GetRepository<OrderItemRefundSummary>().Where(s => s.Id == orderModel.RefundTransaction.RefId).ToOne();

                    if (orderModel.RefundTransaction == null) throw new InvalidOperationException("Transaction Not Found");

                    if (orderModel.Transactions == null)
                        orderModel.Transactions = new List<Transactions>();

                    if (orderModel.RefundTransaction.TenderType == 12)
                    {
                        // Store credit created by a refund carries the refund transaction's Id as
                        // TransId, which is how the matching credit is found here. Only the
                        // barcode is refreshed, so any expiry date already in the print data is
                        // left as sent.
                        var credit = MySqlDB.DB.Select<OrderCredits>().Where(t => t.TransId == orderModel.RefundTransaction.Id).ToOne();
                        if (orderModel.OrderCreditPrintData == null) orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel();
                        if (credit != null) orderModel.OrderCreditPrintData.OrderCreditBarcode = credit.GUID;
                    }

                    var station = MySqlDB.DB.Select<SettingStations>(orderModel.StationId).ToOne();

                    // The request's Items are replaced with the stored refund rows, so the receipt
                    // lists what was actually recorded rather than what the caller sent.
                    var items = MySqlDB.DB.Select<OrderItemRefunds>().Where(o => o.SummaryId == orderModel.RefundTransaction.RefId).ToList();
                    orderModel.Items = items;
                }
            }
            if (orderModel.OrderItemRefundSummary == null)
                orderModel.OrderItemRefundSummary = new List<OrderItemRefundSummary>();

            orderModel.OrderItemRefundSummary.Add(refundSummary);

            var receipt = new PrinterService(orderModel.StationId);
            var item1 = receipt.PrintRefundReceipt(orderModel);
            orderModel.ReceiptPrintData = item1.ReceiptPrintData;

            return orderModel;
        }

        /// <summary>
        /// Records a bottle-deposit refund. It runs the same order check and negative refund
        /// transaction as RefundItems inside a database transaction, without store credit. It then
        /// writes one OrderBottleReturn per requested bottle line, linked to that transaction, and
        /// attaches bottle-return receipt data.
        /// </summary>
        public RefundItemModel RefundBottles(RefundItemModel orderModel)
        {
            bool HasPaymentError = false;
            Transactions? orderTransactions = null;
            MySqlDB.DB.Transaction(() =>
            {
                LoyaltyService loyaltyService = new LoyaltyService();

                var order = MySqlDB.DB.Select<OrderLists>().Where(o => o.Id == orderModel.OrderId).ToOne();
                if (order == null) throw new Exception("Order Not Found");

                PaymentTerminals paymentTerminals = new PaymentTerminals();
                if (orderModel.PaymentProcessor == "CREDIT")
                {
                    if (order.IntegratedAmt > decimal.Zero && orderModel.PaymentAmount > decimal.Zero)
                    {
                        throw new Exception("Payment Terminal Error");
                    }
                }

                var transactions = new Transactions
                {
                    StationId = orderModel.StationId,
                    ShiftId = orderModel.ShiftId,
                    OperatorId = orderModel.OperatorId,
                    OrderId = orderModel.OrderId,
                    TenderType = (byte)orderModel.PaymentType,
                    CcName = orderModel.CcName,
                    Amount = orderModel.PaymentAmount * -1,
                    PaymentProcessor = orderModel.PaymentProcessor,
                    PaidAmount = orderModel.PaymentAmount,
                    DueAmount = (orderModel.PaymentAmount * -1),
                    ChangeAmount = orderModel.ChangeAmount,
                    IntegratedPayment = 0,
                    TransType = 2,
                    FsResultCode = orderModel.FsResultCode,
                    Reference = orderModel.Reference,
                    SubReference = orderModel.SubReference,
                    RecordNo = orderModel.RecordNo
                };
                orderTransactions = MySqlDB.DB.GetRepository<Transactions>().InsertOrUpdate(transactions);

                orderModel.AvailableCash = orderTransactions.DrawerAmount;
            });

            if (!HasPaymentError)
            {
                var items = new List<OrderBottleReturn>();
                if (orderModel.BottleReturns != null && orderModel.BottleReturns.Any())
                {
                    foreach (var item in orderModel.BottleReturns)
                    {
                        var orderItemRefunds = new OrderBottleReturn();
                        orderItemRefunds.Name = item.Name;
                        orderItemRefunds.StationId = orderModel.StationId;
                        orderItemRefunds.ShiftId = orderModel.ShiftId;
                        orderItemRefunds.OperatorId = orderModel.OperatorId;
                        // Bottle rows are linked to the refund transaction rather than to the
                        // order. They are found through TransactionId, which holds the inserted
                        // transaction's Id.
                        orderItemRefunds.TransactionId = orderTransactions?.Id;
                        orderItemRefunds.Quantity = item.Quantity;
                        orderItemRefunds.Price = item.Price;
                        orderItemRefunds.Amount = item.Amount;
                        // Every new bottle return row starts with Status 1.
                        orderItemRefunds.Status = 1;

                        var insertresult = MySqlDB.DB.GetRepository<OrderBottleReturn>().InsertOrUpdate(orderItemRefunds);
                        items.Add(insertresult);
                    }
                }
                orderModel.Transactions = MySqlDB.DB.Select<Transactions>().Where(t => t.TransType == 2).Where(g => g.OrderId == orderModel.OrderId).ToList();
                orderModel.RefundTransaction = orderTransactions;

                var receipt = new PrinterService(orderModel.StationId);
                var item1 = receipt.PrintBottleReturnReceipt(orderModel);
                orderModel.ReceiptPrintData = item1.ReceiptPrintData;
            }

            return orderModel;
        }

        /// <summary>
        /// Reverses the points earned on a sale. It runs only for orders with a customer, a
        /// transaction, order Status 1 and a tender type other than 5. The single earn log (Type 1,
        /// Status 1) is marked 7. The same object is then reused as the reversal entry, processed
        /// and marked 4, all in one database transaction. Any Fail result throws.
        /// </summary>
        public void LoyaltyVoid(OrderModel orderModel)
        {
            if (orderModel.Order?.CustomerId != null && orderModel.OrderTransaction != null && orderModel.Order.Status == 1 &&
                orderModel.OrderTransaction.TenderType != 5)
            {
                var log = MySqlDB.DB.GetRepository<LoyaltyPointsLogs>().Where(l => l.OrderId == orderModel.Order.Id)
                    .Where(l => l.Type == 1)
                    .Where(l => l.Status == 1).ToOne();
                if (log != null)
                {
                    MySqlDB.DB.Transaction(() =>
                    {
                        var loyaltyService = new LoyaltyService();
                        // The original log's status is written first, because the same object is
                        // changed into the reversal entry immediately afterwards.
                        var r = loyaltyService.UpdateLogStatus(log, 7);

                        if (r.Result == ResultTypes.Fail)
                            throw new Exception(r.Message);

                        // The new name points at the same object, not a copy. Clearing Id and
                        // OrderId detaches the reversal from the original row and from the order.
                        // Negating Point turns, for example, 120 earned points into -120.
                        var loyaltyPointsLog = log;
                        loyaltyPointsLog.Id = null;
                        loyaltyPointsLog.OrderId = null;
                        loyaltyPointsLog.Status = 2;
                        loyaltyPointsLog.Point = loyaltyPointsLog.Point * -1;

                        r = loyaltyService.ProcessingLog(loyaltyPointsLog);

                        if (r.Result == ResultTypes.Fail)
                            throw new Exception(r.Message);

                        r = loyaltyService.UpdateLogStatus(loyaltyPointsLog, 4);

                        if (r.Result == ResultTypes.Fail)
                            throw new Exception(r.Message);

                    });
                }
                // Runs whenever the outer conditions hold, even when no earn log was found.
                RenewLevel(orderModel);
            }
        }

        /// <summary>
        /// Records a points entry of Type -1 for a refunded amount. Points are the transaction
        /// Amount times VALUE/COST from the POINT rule's JSON, multiplied by SalesPointRate when
        /// that rate is at least 1, then truncated. Amount 57.80 with VALUE 1 and COST 1 gives
        /// 57.8, and rate 2 makes that 115.6, truncated to 115. Order must be non-null because
        /// CustomerId is read without a null check.
        /// </summary>
        public void LoyaltyRefund(OrderModel orderModel)
        {
            if (orderModel.Order.CustomerId != null && orderModel.OrderTransaction != null)
            {
                int[] tenderTypes = { 1, 2, 3, 6 };
                var processingAmount = orderModel.OrderTransaction.Amount;
                if (processingAmount > decimal.Zero)
                {
                    var rules = MySqlDB.DB.Select<LoyaltyRules>().ToList();

                    var pointRule = rules.Where(r => r.Name == "POINT").FirstOrDefault();
                    if (pointRule != null)
                    {
                        Newtonsoft.Json.Linq.JObject ruleObj = Newtonsoft.Json.Linq.JObject.Parse(pointRule.Data);

                        // decimal.Parse throws when VALUE or COST is missing or not numeric, and a
                        // COST of 0 throws DivideByZeroException. In either case no log is
                        // written.
                        var points = processingAmount * (decimal.Parse(ruleObj["VALUE"].ToString()) / decimal.Parse(ruleObj["COST"].ToString()));

                        // Rates below 1 are ignored rather than applied, so a rate of 0.5 does not
                        // halve the points.
                        if (orderModel.Order.SalesPointRate >= 1)
                            points = points * orderModel.Order.SalesPointRate;

                        points = Math.Truncate(points);
                        var loyaltyPointsLog = new LoyaltyPointsLogs();
                        loyaltyPointsLog.Type = -1;
                        loyaltyPointsLog.CustomerId = orderModel.Order.CustomerId;
                        loyaltyPointsLog.OrderId = orderModel.Order.Id;
                        loyaltyPointsLog.Cost = processingAmount;
                        loyaltyPointsLog.Point = points;
                        loyaltyPointsLog.Status = 1;
                        MySqlDB.DB.Transaction(() =>
                        {
                            var loyaltyService = new LoyaltyService();
                            loyaltyService.ProcessingLog(loyaltyPointsLog);
                        });
                    }
                    // Runs for any positive amount, even when no POINT rule exists and no log was
                    // written.
                    RenewLevel(orderModel);
                }
            }
        }
        /// <summary>
        /// Awards points for a sale transaction when its tender type is in the supported list and
        /// its TransType is 1. The points per unit come from the POINT rule's VALUE/COST, scaled by
        /// SalesPointRate when at least 1 and truncated. The result is written as a Type 1 log tied
        /// to the transaction. The order's PointBalance is then refreshed from the customer row.
        /// </summary>
        public void LoyaltyProcessing(OrderModel orderModel)
        {
            decimal processingAmount = decimal.Zero;
            if (orderModel.Order?.CustomerId != null && !string.IsNullOrEmpty(orderModel.Order.CustomerId) && orderModel.OrderTransaction != null)
            {
                int[] tenderTypes = { 1, 2, 3, 6, 14 };
                decimal amount = decimal.Zero;
                if (tenderTypes.Contains(orderModel.OrderTransaction.TenderType) && orderModel.OrderTransaction.TransType == 1)
                {
                    amount = orderModel.OrderTransaction.Amount;
                }
                if (amount > decimal.Zero)
                {
                    var rules = MySqlDB.DB.Select<LoyaltyRules>().ToList();

                    var pointRule = rules.Where(r => r.Name == "POINT").FirstOrDefault();
                    if (pointRule != null)
                    {
                        Newtonsoft.Json.Linq.JObject ruleObj = Newtonsoft.Json.Linq.JObject.Parse(pointRule.Data);
                        decimal points = decimal.Zero;
                        decimal value;
                        decimal cost;
                        // When VALUE or COST is missing or non-numeric, or COST is 0, the rate
                        // stays 0. A log with 0 points is then still written rather than an
                        // exception thrown.
                        if (decimal.TryParse(ruleObj["VALUE"]?.ToString(), out value) && decimal.TryParse(ruleObj["COST"]?.ToString(), out cost) && cost != decimal.Zero)
                        {
                            points = value / cost;
                        }
                        // Amount 45.99 at VALUE 1 and COST 2 gives a rate of 0.5 and 22.995,
                        // truncated below to 22 points. With SalesPointRate 2, it is 45.99 before
                        // truncation, so 45.
                        processingAmount = amount * points;

                        if (orderModel.Order.SalesPointRate >= 1)
                            processingAmount = processingAmount * orderModel.Order.SalesPointRate;

                        processingAmount = Math.Truncate(processingAmount);

                        var loyaltyPointsLog = new LoyaltyPointsLogs();
                        loyaltyPointsLog.Type = 1;
                        loyaltyPointsLog.CustomerId = orderModel.Order.CustomerId;
                        loyaltyPointsLog.OrderId = orderModel.Order.Id;
                        loyaltyPointsLog.Cost = amount;
                        loyaltyPointsLog.Point = processingAmount;
                        loyaltyPointsLog.Status = 1;
                        // TransId ties the earn log to the sale transaction. The LoyaltyPointsLogs
                        // lookup on Type 1 and Status 1 elsewhere in this class works off such
                        // logs.
                        loyaltyPointsLog.TransId = orderModel.OrderTransaction.Id;
                        MySqlDB.DB.Transaction(() =>
                        {
                            new LoyaltyService().ProcessingLog(loyaltyPointsLog);
                        });
                    }
                    RenewLevel(orderModel);
                }
                // Runs even when no points were earned, so PointBalance always reflects the stored
                // balance. The customer row must exist, or reading Points fails.
                var customer = MySqlDB.DB.Select<LoyaltyCustomers>().Where(c => c.Id == orderModel.Order.CustomerId).ToOne();
                orderModel.Order.PointBalance = customer.Points;
            }
        }
        /// <summary>
        /// Awards points for a batch of transactions inside one database transaction. Each eligible
        /// sale gets a draft log with 0 points. LoyaltyService.CalculateDraftLog scores the draft,
        /// and the draft is finalised with that score. Any Fail result throws out of the whole
        /// batch. The returned total is the sum of scored points. For two eligible sales scored 30
        /// and 20, it returns 50.
        /// </summary>
        public decimal LoyaltyProcessing(OrderModel orderModel, List<Transactions> transactions)
        {
            int[] loyaltySupportTender = { 1, 2, 3, 6, 14 };
            if (string.IsNullOrEmpty(orderModel?.Order?.CustomerId)) throw new Exception("Customer Not Found");
            // No customer throws, but an empty or null transaction list returns 0 without touching
            // the database or the balance.
            if (transactions == null || !transactions.Any()) return decimal.Zero;
            decimal result = decimal.Zero;
            MySqlDB.DB.Transaction(() =>
            {
                var loyaltyService = new LoyaltyService();
                foreach (var transaction in transactions)
                {
                    // Transactions with unsupported tender types, or with a TransType other than
                    // 1, add nothing to the result.
                    if (!loyaltySupportTender.Contains(transaction.TenderType)) continue;

                    if (transaction.TransType == 1)
                    {
                        var amount = transaction.Amount;
                        if (amount > decimal.Zero)
                        {
                            // The POINT rule only decides whether points are scored at all. The
                            // amount itself is computed by CalculateDraftLog, not from the rule
                            // here.
                            var rules = MySqlDB.DB.Select<LoyaltyRules>().ToList();

                            var pointRule = rules.Where(r => r.Name == "POINT").FirstOrDefault();
                            if (pointRule != null)
                            {
                                var loyaltyLog = new LoyaltyPointsLogs();
                                loyaltyLog.Type = 1;
                                loyaltyLog.CustomerId = orderModel.Order.CustomerId;
                                loyaltyLog.OrderId = orderModel.Order.Id;
                                loyaltyLog.Cost = amount;
                                loyaltyLog.Point = 0;
                                loyaltyLog.TransId = transaction.Id;
                                loyaltyLog.Status = 1;
                                var r = loyaltyService.ProcessingDraftLog(loyaltyLog);
                                if (r.Result == ResultTypes.Fail) throw new Exception(r.Message);
                                // ProcessingDraftLog returns the stored draft. That object is
                                // scored and finalised below, not the locally built loyaltyLog.
                                var loyaltyPointsLog = (LoyaltyPointsLogs)r.ReturnData;
                                r = loyaltyService.CalculateDraftLog(loyaltyPointsLog);
                                if (r.Result == ResultTypes.Fail) throw new Exception(r.Message);
                                // When the draft yields no points value, the draft is left as it
                                // is and nothing is added to the result.
                                if (r.ReturnData != null)
                                {
                                    decimal points = ((decimal)r.ReturnData);
                                    loyaltyPointsLog.Point = loyaltyPointsLog.Point + points;
                                    result += points;
                                    r = loyaltyService.ProcessingLog(loyaltyPointsLog);
                                    if (r.Result == ResultTypes.Fail) throw new Exception(r.Message);
                                }
                            }
                        }
                    }
                }
            });

            var customer = MySqlDB.DB.Select<LoyaltyCustomers>().Where(c => c.Id == orderModel.Order.CustomerId).ToOne();
            orderModel.Order.PointBalance = customer.Points;
            // The level is renewed only when the batch earned points. The balance is refreshed
            // either way.
            if (result > decimal.Zero) RenewLevel(orderModel);
            return result;
        }
    }
}
