/*
 * Takes one payment for an order cached in Redis and records it. If the Redis key is gone, the
 * order is first restored from the RedisData table. The order is then loaded and can be checked
 * for stock. CDP and SDP are worked out from the configured mode, and one database transaction
 * upserts the OrderLists row and runs TransactionService. After commit it reloads the approved
 * sale transactions and rebuilds fees, CDP/SDP, tips, EBT figures and loyalty. When the order is
 * complete it also updates stock, printing and the table. It then handles gift card reloads and
 * house deposits, recalculates the order and writes it back to Redis with an expiry.
 */
using CSRedis;
using FreeSql;
using FreeSql.Extensions.QueryData;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using static telviRo.Common.Enum.TransactionEnum;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using Flurl;
using Flurl.Http;
using telviRo.Common.Helper;
using MailKit.Search;
using System.Net.Http.Json;
using System.Net.Http;

namespace telviRo.Repository.Orders
{
    /// <summary>
    /// 订单支付
    /// </summary>
    public partial class OrderTransactionRepository
    {
        /// <summary>
        /// 订单支付
        /// </summary>
        /// <param name="orderTransaction"></param>
        /// <returns></returns>
        public OrderModel PayProcessing(TransactionModel orderTransaction)
        {
            // The caller's operator, shift and station overwrite whatever the request carried, so
            // the station lookup below always uses the caller's StationId.
            orderTransaction.OperatorId = UserId;
            orderTransaction.ShiftId = ShiftId;
            orderTransaction.StationId = StationId;
            var settingParameters = MySqlORM.DB.Select<SettingParameters>().ToList();
            // A missing station throws before any Redis or database write happens.
            var station = MySqlORM.DB.Select<SettingStations>()
                .Where(t => t.Id == orderTransaction.StationId).ToOne();
            if (station == null)
                throw new InvalidDataException("Station Not Found");
            string key;
            string orderId = string.Empty;
            OrderLists orderLists;
            sbyte isHoldPayment;
            uint ticketNum;
            OrderPayResponseModel orderPayResponseModel = new OrderPayResponseModel();
            Users users;
            List<Transactions> transactions;

            //判断redis是否存在
            if (!CSRedisORM.DB.Exists(orderTransaction.RedisId))
            {
                // When the Redis key has expired, the copy kept in RedisData is written back so
                // the Get further down finds it. With no row, the payment is rejected.
                var redisData = MySqlORM.DB.Select<RedisData>().Where(o =>
                        o.RedisKey == orderTransaction.RedisId)
                    .ToOne();
                if (redisData == null)
                    throw new InvalidDataException("No Order Found");
                // No expiry is set here. The expiry is applied only after the final write near the
                // end.
                CSRedisORM.DB.Set(orderTransaction.RedisId, redisData.Data);
            }

            if (!string.IsNullOrEmpty(station.Terminal))
            {
                var settinstTerminal = MySqlORM.DB.Select<DeviceTerminals>()
                    .Where(t => t.Id == station.Terminal).ToOne();
                if (settinstTerminal != null)
                {
                    // The station's terminal is attached to the request. Its IsStandAlone is
                    // copied only when the request did not already ask for 1, so an explicit
                    // standalone request wins.
                    orderTransaction.Terminal = settinstTerminal;
                    if (orderTransaction.IsStandAlone != 1)
                        orderTransaction.IsStandAlone = settinstTerminal.IsStandAlone;
                }
            }

            key = orderTransaction.RedisId;

            var json = CSRedisORM.DB.Get(key);
            // The key is known to exist at this point because of the restore step above.
            var orderModel = SerializeData.DeserializeObject<OrderModel>(json);

            // A house account on the cached order forces TransactionType to Sale. The ?. lets a
            // null Order pass here, and the null check further down rejects it.
            if (!string.IsNullOrEmpty(orderModel.Order?.HouseAccount))
                orderTransaction.TransactionType = (short)TransType.Sale;

            // Enum ToString gives the member name, or the plain number when the value has no
            // member.
            orderTransaction.TenderName = ((TransactionEnum.TenderType)orderTransaction.TenderType).ToString();

            //返回虚拟支付方式名称
            if (!string.IsNullOrEmpty(orderTransaction.TenderTypeExtend))
            {
                // A virtual payment match appends its name in parentheses, so tender X with method
                // Y becomes "X (Y)".
                var methods = MySqlORM.DB.Select<SettingVirtualPayments>()
                    .Where(t => t.Id == orderTransaction.TenderTypeExtend).ToOne();
                if (methods != null)
                    orderTransaction.TenderName =
                        $"{orderTransaction.TenderName} ({methods.Name})";
            }
            //返回刷卡器支付方式名称
            if (orderTransaction.TerminalTenderType != null && orderTransaction.TerminalTenderType != -1)
            {
                // This runs after the virtual suffix and replaces the whole name. Null and -1 both
                // mean no terminal tender type.
                orderTransaction.TenderName =
                    ((TransactionEnum.TerminalTenderTypeName)orderTransaction.TerminalTenderType).ToString();
            }

            // Status -1 is treated the same as a missing order.
            if (orderModel.Order == null || orderModel.Order.Status == -1)
                throw new InvalidDataException("No Order Found");

            // The stock check runs only when IsIgnoreStockOut is null, so any value, including 0,
            // skips it.
            if (orderTransaction.IsIgnoreStockOut==null && orderModel.Order.Items != null)
            {
                //创建库存字典
                Dictionary<string, OrderItemModel> skuDict = new Dictionary<string, OrderItemModel>();
                //items中 skuid为空无对应商品库存的时
                List<OrderItemModel> noSkuItemList = new List<OrderItemModel>();
                //商品信息
                foreach (var orderItem in orderModel.Order.Items)
                {
                    if (String.IsNullOrEmpty(orderItem.SkuId))
                    {
                        // Lines without a SkuId go to noSkuItemList and are never compared against
                        // stock.
                        noSkuItemList.Add(orderItem);
                        continue;
                    }
                    // 去重操作
                    if (skuDict.TryGetValue(orderItem.SkuId, out OrderItemModel existingItem))
                    {
                        // Repeated SKUs are summed into a fresh copy, so lines of 2 and 3 of one
                        // SKU are checked as 5, and the original items keep their quantities.
                        existingItem.Quantity += orderItem.Quantity;
                    }
                    else
                    {
                        skuDict[orderItem.SkuId] = new OrderItemModel
                        {
                            SkuId = orderItem.SkuId,
                            Quantity = orderItem.Quantity,
                            Name = orderItem.Name,
                            Price = orderItem.Price,
                            Stock = orderItem.Stock,
                        };
                    }
                }

                //获得数据库MenuItemSku表单
                var skuIds=skuDict.Keys.ToList();
                // One query fetches every SKU, keyed by Id. SKUs missing from the table are
                // skipped by the TryGetValue below.
                var menuItemSkus = MySqlORM.DB.Select<MenuItemSku>()
                            .Where(s => skuIds.Contains(s.Id))
                            .ToDictionary(s => s.Id, s => s);

                // 查找库存不足的商品
                List<OrderItemModel> stockOutItems=new List<OrderItemModel>();
                // 比较请求中的商品数量与数据库中库存的信息
                foreach (var kvp in skuDict)
                {
                    string skuid = kvp.Key;
                    OrderItemModel item = kvp.Value;

                    if (menuItemSkus.TryGetValue(skuid, out MenuItemSku sku))
                    {
                        // Only SKUs flagged IsStockOut = 1 are limited. A quantity of 5 against
                        // SkuStock 4 is flagged, while 4 against 4 passes.
                        if (sku.IsStockOut == 1 && item.Quantity > sku.SkuStock)
                        {
                            stockOutItems.Add(item);
                        }
                    }
                }
                //有库存不足的情况
                if (stockOutItems.Any())
                {
                    orderModel.StockOutItems = stockOutItems;
                    // Returns before any OrderLists or transaction write, with StockOutItems
                    // listing the short items.
                    return orderModel;
                }
            }
           

            // An OrderLists row already tied to this Redis key supplies its Id and IsHoldPayment
            // in place of the request's OrderId and the cached value.
            var existOrder = MySqlORM.DB.Select<OrderLists>()
                   .Where(o => o.RedisKey == key)
                   .ToOne();

            orderId = existOrder == null ? orderTransaction.OrderId : existOrder.Id;
            isHoldPayment = existOrder == null ? orderModel.Order.IsHoldPayment : existOrder.IsHoldPayment;
            // A null HouseAccount becomes an empty string before it is copied to the row.
            if (orderModel.Order.HouseAccount == null) orderModel.Order.HouseAccount = String.Empty;
            ticketNum = orderModel.Order.TicketNum;
            if (String.IsNullOrEmpty(orderModel.Order.Id) || orderModel.Order.TicketNum == 0)
            {
                // A new ticket number is drawn only when the cached order has no Id or has ticket
                // 0. Otherwise later partial payments keep the same ticket.
                ticketNum = TicketNumberGenerator.GetNext();
            }
            orderLists = null;
            if (!string.IsNullOrEmpty(orderId) || orderId == "0") orderLists = MySqlORM.DB.Select<OrderLists>(orderId).ToOne();//创建订单
            // If no row is found by primary key, a new entity is built, and the InsertOrUpdate
            // inside the transaction inserts it.
            if (orderLists == null) orderLists = new OrderLists();
            orderLists.TicketNum = ticketNum;
            orderLists.OperatorId = orderModel.Order.OperatorId;
            orderLists.CustomerId = orderModel.Order.CustomerId;
            orderLists.Subtotal = orderModel.Order.Subtotal;
            orderLists.OrderType = orderModel.Order.OrderType;
            orderLists.Tax = orderModel.Order.Tax;
            orderLists.AdjustFee = orderModel.Order.AdjustFee;
            orderLists.Total = orderModel.Order.Total;
            orderLists.OrderDiscount = orderModel.Order.OrderDiscount;
            orderLists.LoyaltyDiscount = orderModel.Order.LoyaltyDiscount;
            orderLists.ItemDiscount = orderModel.Order.ItemDiscount;
            orderLists.StationId = orderModel.Order.StationId;
            orderLists.Notes = orderModel.Order.Notes;
            orderLists.IsTaxFree = orderModel.Order.IsTaxFree;
            orderLists.StationId = orderModel.Order.StationId;
            // A null status on the cached order defaults to Completed.
            orderLists.Status = orderModel.Order.Status == null ? (sbyte)OrderEnum.Status.Completed : orderModel.Order.Status;
            orderLists.IsHoldPayment = isHoldPayment;
            // Every call writes NotPaid to the row, whatever payments came before.
            orderLists.PaymentStatus = (sbyte)OrderEnum.PaymentStatus.NotPaid;
            orderLists.RedisKey = key;
            orderLists.ShiftId = ShiftId;
            orderLists.HouseAccount = orderModel.Order.HouseAccount;
            switch (orderTransaction.TenderType)
            {
                case (int)PaymentType.StoreCredit:
                    break;
                case (int)PaymentType.HouseAccount:
                    // For a house account tender, the row's HouseAccount becomes the request's
                    // DefinitionId. Every other tender keeps the order's value.
                    orderLists.HouseAccount = orderTransaction.DefinitionId;
                    break;
            }
            orderPayResponseModel.SelectedKey = orderModel.SelectedKey;

            #region 计算CDP

            // A negative amount is rejected before any fee math, but zero is allowed.
            if (orderTransaction.Amount < 0)
            {
                throw new InvalidDataException("Payment Amount Cannot Be Negative");
            }

            // Fees are recalculated only when the CDP account is on, the rate is positive and the
            // request does not set IsNotRefreshCDP. Otherwise the incoming CDP and SDP stay as
            // sent.
            if (ParameterCache.IsCdpAccount == (short)YesOrNo.Yes
                && ParameterCache.CdpRate > 0 && !orderTransaction.IsNotRefreshCDP)
            {
                List<TransactionModel> transactionModels = new List<TransactionModel>();
                // GetAdjustFees takes a list, so the single current payment is wrapped in one.
                transactionModels.Add(orderTransaction);
                //计算彩票金额总计
                decimal lotteryTotal= 0;
                if (orderModel.Order.Lotteries != null) lotteryTotal = orderModel.Order.Lotteries.Sum(l => l.Total); 
                //计算附加费
                decimal adjustFee = orderPayService.GetAdjustFees(orderModel, transactionModels, orderModel.Order);
                //拆分需要计算CDP的那部分金额
                decimal cdpAmount = orderTransaction.Amount + adjustFee- lotteryTotal;

                if (ParameterCache.IsItemPriceWithCdp == 0)
                {
                    //以下为体统默认创建订单，产品价格不包含CDP，有支付时重新计算CDP
                    //1、计算出CDP金额（CDP=支付金额/（1-CDP比率）-支付金额）
                    orderTransaction.CDP = cdpAmount / (1 - ParameterCache.CdpRate) - cdpAmount;
                    //2、如果是Debit卡存在设置0CPD、SDP为负的情况

                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                    && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Debit)
                    {
                        // With base 96 and rate 0.04 this gives 96 × 0.96 − 96 = −3.84. The
                        // negative CDP is clamped to 0 further down, and SDP takes the absolute
                        // value 3.84, so the charge moves to SDP.
                        orderTransaction.CDP = cdpAmount * (1 - ParameterCache.CdpRate) - cdpAmount;
                        orderTransaction.SDP = cdpAmount * (1 - ParameterCache.CdpRate) - cdpAmount;
                        orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                    }
                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                        && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Credit
                        && ParameterCache.IsCdpForDebit == (short)YesOrNo.Yes)
                    {
                        // Credit cards follow the same debit treatment when IsCdpForDebit is Yes.
                        orderTransaction.CDP = cdpAmount * (1 - ParameterCache.CdpRate) - cdpAmount;
                        orderTransaction.SDP = cdpAmount * (1 - ParameterCache.CdpRate) - cdpAmount;
                        orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                    }
                }

                if (ParameterCache.IsItemPriceWithCdp == 1)
                {
                    //以下为POS支付时，配置项始终未包含CDP
                    orderTransaction.CDP = cdpAmount * ParameterCache.CdpRate;
                    //Debit卡支付方式需要调整cdp，使用支付金额计算真实现金
                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                    && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Debit)
                    {
                        orderTransaction.CDP = 0;
                        // This pulls out a fee already inside the amount. With base 104 and rate
                        // 0.04, 104 − 104 / 1.04 = 4 goes to SDP and CDP is 0.
                        orderTransaction.SDP = cdpAmount - cdpAmount / (1 + ParameterCache.CdpRate);
                    }
                    //需要根据Debit卡片转为计算SDP的配置来调整cdp
                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                        && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Credit
                        && ParameterCache.IsCdpForDebit == (int)YesOrNo.Yes)
                    {
                        orderTransaction.CDP = 0;
                        orderTransaction.SDP = cdpAmount - cdpAmount / (1 + ParameterCache.CdpRate);
                    }
                }
                if (ParameterCache.IsItemPriceWithCdp == 2)
                {
                    //以下为间接从price刷新到table
                    if (orderTransaction.TenderType != (int)PaymentType.CreditCard)
                        orderTransaction.CDP = cdpAmount * ParameterCache.CdpRate;
                }
                if (ParameterCache.IsItemPriceWithCdp == 3)
                {
                    //以下为当支付方式ssp模式时，创建订单后，SDP刷新到订单表
                    orderTransaction.CDP = ParameterCache.CdpRate;
                    //Debit卡改为更新SDP
                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                    && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Debit)
                    {
                        orderTransaction.CDP = 0;
                        orderTransaction.SDP = ParameterCache.CdpRate;
                    }
                    if (orderTransaction.TenderType == (int)PaymentType.CreditCard
                    && orderTransaction.TerminalTenderType == (int)TerminalTenderType.Credit
                    && ParameterCache.IsCdpForDebit == (int)YesOrNo.Yes)
                    {
                        orderTransaction.CDP = 0;
                        orderTransaction.SDP = ParameterCache.CdpRate;
                    }
                    // A locked payment in mode 3 adds SDP to Amount, so 50 with SDP 1.5 becomes
                    // 51.5.
                    if (orderTransaction.IsLocked == (int)YesOrNo.Yes) orderTransaction.Amount += orderTransaction.SDP;
                }
                //修正负数
                if (orderTransaction.CDP < 0) orderTransaction.CDP = 0;
                // Together with the line above, this clamp is what turns the negative debit
                // results of mode 0 into zero.
                if (orderTransaction.SDP < 0) orderTransaction.SDP = 0;
            }

            //判断redis里面是否存在订单（有部分支付）
            //存在 保存到订单和订单支付  
            var paymentService = new TransactionService(orderTransaction);

            #endregion

            OrderLists order = new OrderLists();

            // The row upsert and the payment share one FreeSql transaction. An exception from
            // Execute rolls back the row write as well.
            MySqlORM.DB.Transaction(() =>
            {
                //修改订单信息
                orderLists.MerchantId = ShareData.SharedCache.PlatformStoreMid;
                orderModel.ShiftId = ShiftId;
                // InsertOrUpdate returns the saved row. Its Id is copied to the model and the
                // request before Execute, so the payment is recorded against this order.
                orderLists = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
                order = orderLists;
                orderModel.Order.Id = order.Id;
                orderTransaction.OrderId = order.Id;
                paymentService.Execute();
            });

            #region 补充信息

            // The operator's name is looked up for the returned order only.
            users = MySqlORM.DB.Select<Users>().Where(u => u.Id == order.OperatorId).ToOne();
            if (users != null)
                order.OperatorName = users.Name;

            // Only approved sale transactions count in the totals below, so other statuses and
            // types are left out. Terminal is loaded with each one.
            transactions = MySqlORM.DB.Select<Transactions>()
              .Where(t => t.OrderId == order.Id)
              .Where(t => t.Status == (sbyte)TransactionEnum.Status.Approve)
              .Where(t => t.TransType == (short)TransType.Sale)
              .Include(t => t.Terminal)
              .ToList();

            //Addon AdjustFee信息
            decimal adjustFeeCdpAmount = 0;
            // Fees are recomputed over all approved payments and replace the row's stored
            // AdjustFee.
            var AdjustFee = orderPayService.GetAdjustFees(orderModel, transactions, orderModel.Order);
            if (AdjustFee > 0 && orderTransaction.AdjustFeeCdpRate > 0)
            {
                // This applies only when both the fee and the rate are positive, for example 2 ×
                // 0.04 = 0.08.
                adjustFeeCdpAmount = AdjustFee * orderTransaction.AdjustFeeCdpRate;
            }
            MySqlORM.DB.Update<OrderLists>(order.Id).Set(o => o.AdjustFee == AdjustFee).ExecuteAffrows();

            decimal orderTotal = orderModel.Order.Total;
            decimal totalCDP = transactions.Sum(p => p.CDP);
            // The row's CDP includes the fee CDP, but TotalCDP on the returned model sums only the
            // transactions.
            totalCDP = totalCDP + adjustFeeCdpAmount;
            decimal totalSDP = transactions.Sum(p => p.SDP);
            decimal ApproveAmountTotal = transactions.Sum(p => p.ApproveAmount);
            orderTotal = orderTotal + ApproveAmountTotal + totalCDP;
            //返回订单信息
            orderModel.Order.Transactions = transactions;
            orderModel.Order.AdjustFee = AdjustFee;
            orderModel.Order.AdjustFeeCdpRate = orderTransaction.AdjustFeeCdpRate;
            // TotalPaid is the sum of approved amounts and is also what a house deposit subtracts
            // further down.
            orderModel.Order.TotalPaid = ApproveAmountTotal;
            orderModel.Order.TotalCDP = transactions.Sum(o => o.CDP);
            // EbtPaid sums approved EBT payments. The item and tax totals count only items marked
            // IsEbt Yes.
            orderModel.Order.EbtPaid = transactions.Where(t => t.TenderType == (int)PaymentType.EBT).Sum(p => p.ApproveAmount);
            if (orderModel.Order.Items != null)
            {
                orderModel.Order.EbtItemTotal = orderModel.Order.Items.Where(i => i.IsEbt == (int)YesOrNo.Yes).Sum(o => o.Total);
                orderModel.Order.EbtTaxTotal = orderModel.Order.Items.Where(i => i.IsEbt == (int)YesOrNo.Yes).Sum(o => o.Tax);
            }

            //更新订单状态
            MySqlORM.DB.Update<OrderLists>().Set(o => o.CDP, totalCDP).Set(o => o.SDP, totalSDP).Where(o => o.Id == order.Id).ExecuteAffrows();
            orderModel.Order.CDP = totalCDP;
            orderModel.Order.SDP = totalSDP;
            // Tips are reset before summing each transaction's Tips list, so repeated calls do not
            // accumulate.
            orderModel.Order.Tips = 0;
            foreach (var s in transactions)
            {
                if (s.Tips != null)
                {
                    orderModel.Order.Tips += s.Tips.Sum(t => t.Tips);
                }
            }

            var orderSvc = new OrderService();
            if (orderTransaction.TenderType != (int)TransactionEnum.TenderType.EGiftCard
                && orderTransaction.TenderType != (int)TransactionEnum.TenderType.StoredValue
                && orderTransaction.TenderType != (int)TransactionEnum.TenderType.VirtualWithLoyal
                )
            {
                // Loyalty is skipped for e-gift card, stored value and VirtualWithLoyal tenders.
                orderSvc.LoyaltyProcessing(orderModel);
            }

            Task<OrderModel> orderTask = null;
            // ValifyOrderStatus judges completion from the model and the approved transactions.
            // The completion steps below depend on it.
            var orderStatus = orderPayService.ValifyOrderStatus(orderModel, transactions);

            if (orderStatus == (sbyte)OrderEnum.Status.Completed)
            {
                // Stores the last receipt id per station and adds the order to the "OrderLists"
                // set, which ignores repeated adds.
                CSRedisORM.DB.Set("last_receipt_" + StationId, order.Id);
                CSRedisORM.DB_SYNC.SAdd("OrderLists", order.Id);
                //更新库存
                
                if (orderModel.Order.Items != null)
                {
                    foreach (var item in orderModel.Order.Items)
                    {
                        // Stock is renewed once per order line, not per merged SKU as in the check
                        // above.
                        OrderService.RenewStock(item);
                    }
                }

                // Printing is awaited further down before the final recalculation and save. The
                // table call is not awaited.
                orderTask = Task.Run(() => new PrinterService(StationId).PrintReceipt(orderModel));
                Task.Run(() => orderPayService.CoverTable(orderModel, this.license.LicenseType));
            }

            // PMS and LMS sends run after every payment, completed or not, and are not awaited.
            Task.Run(() => orderPayService.PmsOrder(orderModel));
            Task.Run(() => orderPayService.SentOrderToLms(orderModel));
            // This uses the cached model's own payment status and status, not the value returned
            // by ValifyOrderStatus.
            if (orderModel.Order.OrderType == (short)OrderType.GiftCardReload && orderModel.Order.PaymentStatus == (sbyte)PaymentStatus.Paid && orderModel.Order.Status == (sbyte)OrderEnum.Status.Completed)
            {
                if (orderModel.Order.GiftCards != null && orderModel.Order.GiftCards.Any())
                {
                    foreach (var card in orderModel.Order.GiftCards)
                    {
                        var cardInfo = MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == card.CardId).ToOne();
                        if (cardInfo == null)
                            throw new InvalidDataException("Card Not Found");
                        else
                        {
                            var giftCardLogs = new GiftCardTransactions();
                            giftCardLogs.Type = (sbyte)TransType.Sale;
                            giftCardLogs.OrderId = order.Id;
                            giftCardLogs.TransId = orderModel.OrderTransaction?.Id;
                            giftCardLogs.CardId = card.CardId;
                            giftCardLogs.CardNumber = card.CardNumber;
                            giftCardLogs.Sales = card.Sales;
                            giftCardLogs.Transaction = card.Transaction;
                            // The new balance is current Credits plus this card's Transaction, for
                            // example 20 + 30 = 50. It is written to both the log and the card.
                            giftCardLogs.Balance = cardInfo.Credits + card.Transaction;
                            giftCardLogs.Status = (sbyte)TransactionEnum.Status.Approve;
                            MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(giftCardLogs);
                            MySqlORM.DB.Update<GiftcardLists>().Set(g => g.Credits == giftCardLogs.Balance)
                                .Where(g => g.Id == card.CardId).ExecuteAffrows();
                            // When there are several cards, the model keeps only the last card's
                            // log.
                            orderModel.GiftCardTransaction = giftCardLogs;
                        }
                    }
                }
            }

            //更新HA余额
            if (orderModel.Order.OrderType == (short)OrderType.HouseDeposit
                && orderModel.Order.Status == (sbyte)OrderEnum.Status.Completed
                                )
            {
                // The member keyed by DefinitionId loses TotalPaid from Credits, so 100 − 40
                // leaves 60.
                MySqlORM.DB.Update<HouseAccountMember>(orderTransaction.DefinitionId).Set(u => u.Credits == u.Credits - orderModel.Order.TotalPaid).ExecuteAffrows();
            }
            // Waits for printing. GetResult rethrows any printing exception here.
            orderTask?.GetAwaiter().GetResult();
            orderModel = orderSvc.CalculateOrder(orderModel, 0);
            // Written without expiry first. The next line then sets the expiry to
            // RedisOrderSaveDays days.
            CSRedisORM.DB.Set(key, orderModel,-1);
            CSRedisORM.DB.Expire(key, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            #endregion



            return orderModel;
        }
    }
}
