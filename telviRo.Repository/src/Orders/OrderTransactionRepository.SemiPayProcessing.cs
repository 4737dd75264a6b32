/*
 * SemiPayProcessing applies one payment to an order cached in Redis and persists the result to
 * MySQL. It stamps the payment with the repository's operator, shift and station, loads the
 * station and any terminal, reads the order JSON by RedisId, builds a tender display name, then
 * finds or creates the OrderLists row for that Redis key. When CDP is enabled it computes CDP/SDP
 * surcharges on the payment, then runs TransactionService.PayProcessingMySql inside a database
 * transaction. It then reloads the order's stored transactions to recompute adjust fee, CDP, SDP,
 * paid amount, tips and EBT totals and writes them back. Receipt, stock, loyalty, gift card and
 * house account steps follow, and the recalculated order is saved back to Redis with an expiry.
 */
using CSRedis;
using FreeSql;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DB = telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
        /// <summary>
        /// 订单支付
        /// </summary>
        /// <param name="orderTransaction"></param>
        /// <returns></returns>
        public OrderModel SemiPayProcessing(TransactionModel orderTransaction)
        {
            // Stays empty unless the caller's OrderId or an existing row for the Redis key
            // supplies one.
            string orderId = string.Empty;

            // Operator, shift and station always come from the repository context, replacing
            // whatever the caller sent; the station query below depends on this StationId.
            orderTransaction.OperatorId = UserId;
            orderTransaction.ShiftId = ShiftId;
            orderTransaction.StationId = StationId;
            // 读取配置项目
            List<SettingParameters> parameters = DB.MySqlORM.DB.Select<SettingParameters>().ToList();
            // A missing station throws before Redis or any table is written.
            var station = DB.MySqlORM.DB.Select<SettingStations>().Where(t => t.Id== orderTransaction.StationId).ToOne();
            if (station == null)
                throw new InvalidDataException("Station Not Found");

            // 根据 RedisId 从 redis 中查询订单，如果不存在，则抛出异常
            if (!DB.CSRedisORM.DB.Exists(orderTransaction.RedisId))
                throw new InvalidDataException("No Order Found");

            // The terminal is optional; a found row is attached and its IsStandAlone copied,
            // except that a caller-supplied value of 1 is kept.
            if ( !string.IsNullOrEmpty(station.Terminal) )
            {
                var terminal = DB.MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                if (terminal != null)
                {
                    orderTransaction.Terminal = terminal;
                    if (orderTransaction.IsStandAlone != 1)
                        orderTransaction.IsStandAlone = terminal.IsStandAlone;
                }
            }
            // The RedisId is reused as the lookup key for the MySQL row and as the key the updated
            // order is written back to.
            string key = orderTransaction.RedisId;
            string orderJsonStr = DB.CSRedisORM.DB.Get(key);
            OrderModel orderModel = SerializeData.DeserializeObject<OrderModel>(orderJsonStr);

            // A non-empty house account on the cached order sets TransactionType to 1.
            if (!string.IsNullOrEmpty(orderModel.Order?.HouseAccount))
                orderTransaction.TransactionType = 1;

            #region 支付类型处理
            // The name starts as the TenderType enum member name and may be extended or replaced
            // by the next two steps.
            orderTransaction.TenderName = ((TransactionEnum.TenderType)orderTransaction.TenderType).ToString();

            // 处理其它付款类型
            if (!string.IsNullOrEmpty(orderTransaction.TenderTypeExtend))
            {
                // TenderTypeExtend is matched against virtual payment setting ids; a match turns
                // the name into "<tender> (<setting name>)", and no match leaves it unchanged.
                var virtualPaymentSetting = DB.MySqlORM.DB.Select<SettingVirtualPayments>().Where(t => t.Id == orderTransaction.TenderTypeExtend.ToString()).ToOne();
                if (virtualPaymentSetting != null)
                    orderTransaction.TenderName = $"{orderTransaction.TenderName} ({virtualPaymentSetting.Name})";
            }

            // 处理特定付款类型名称
            if (orderTransaction.TerminalTenderType != null && orderTransaction.TerminalTenderType != (int)TransactionEnum.TerminalTenderType2.Invalid)
            {
                // A valid terminal tender type replaces the whole name, dropping any virtual
                // payment suffix added above.
                orderTransaction.TenderName = ((TransactionEnum.TerminalTenderTypeName)orderTransaction.TerminalTenderType).ToString();
            }

            #endregion

            //重新校验订单状态，订单不存在或状态无效则抛出异常
            if (orderModel.Order == null || orderModel.Order.Status == -1)
            {
                // Checked before any database write, so a missing or -1 status order leaves MySQL
                // untouched.
                throw new InvalidDataException("No Order Found");
            }


            #region 持久化订单数据到关系数据库


            //1.持久化订单交易记录 

            //查询是否已经存在订单，如果存在，则更新订单。如果不存在，则创建订单并更新订单
            OrderLists existingOrder = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne();
            // A row already stored under this Redis key takes precedence: its Id and IsHoldPayment
            // are reused, so later payments on the same cached order update one row.
            orderId = (existingOrder == null) ? orderTransaction.OrderId : existingOrder.Id;
            sbyte holdPayment = (existingOrder == null) ? orderModel.Order.IsHoldPayment : existingOrder.IsHoldPayment;

            // 处理其它字段
            if (orderModel.Order.HouseAccount == null)
                orderModel.Order.HouseAccount = string.Empty;

            // The cached ticket number is kept unless the cached order has no Id yet, in which
            // case a new number is drawn.
            uint TicketNumTemp = orderModel.Order.TicketNum;

            if ( string.IsNullOrEmpty(orderModel.Order.Id) )
            {
                TicketNumTemp = TicketNumberGenerator.GetNext();
            }
            //创建订单对象
            OrderLists orderLists = null;

            // A non-empty orderId loads that row by primary key; otherwise, or when the lookup
            // finds nothing, a fresh OrderLists is filled in.
            if (!string.IsNullOrEmpty(orderId) || orderId == "0")
                orderLists = DB.MySqlORM.DB.Select<OrderLists>(orderId).ToOne();

            if (orderLists == null)
                orderLists = new OrderLists();

            // 赋予属性值
            orderLists.TicketNum = TicketNumTemp;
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
            // A null cached status defaults to Paid.
            orderLists.Status = (orderModel.Order.Status == null) ? (sbyte)OrderEnum.OrderStatus.Paid : orderModel.Order.Status;
            orderLists.Notes = orderModel.Order.Notes;
            orderLists.IsHoldPayment = holdPayment;
            // Written as Unpaid here whatever the row previously held.
            orderLists.PaymentStatus = (sbyte)OrderEnum.PaymentStatus.Unpaid;
            orderLists.RedisKey = key;
            orderLists.ShiftId = ShiftId;
            orderLists.HouseAccount = orderModel.Order.HouseAccount;
            // Tender 4 leaves the house account as copied from the cache; tender 13 replaces it
            // with the payment's DefinitionId.
            switch (orderTransaction.TenderType)
            {
                case 4:
                break;
                case 13:
                orderLists.HouseAccount = orderTransaction.DefinitionId;
                break;
            }

            // 设置返回数据
            var payResponse = new OrderPayResponseModel();
            payResponse.SelectedKey = orderModel.SelectedKey;

            //增加CDP/SDP
            if (orderTransaction.Amount < decimal.Zero)
            {
                // Negative amounts are rejected before surcharge math and before anything is
                // persisted.
                throw new InvalidDataException("Payment Amount Cannot Be Negative");
            }
            // Surcharges are computed only when the CDP account flag is 1 and the rate is
            // positive; otherwise the payment keeps the CDP/SDP it arrived with.
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0)
            {
                List<TransactionModel> payTransactions = new();
                payTransactions.Add(orderTransaction);
                var lottery = 0m;
                if(orderModel.Order.Lotteries != null)
                    lottery  = orderModel.Order.Lotteries.Sum(l => l.Total);
                var adjust = orderPayService.GetAdjustFees(orderModel, payTransactions, orderModel.Order);
                // Base for surcharges, e.g. amount 100, adjust fees 0, lottery totals 0 gives
                // payTotal 100.
                var payTotal = orderTransaction.Amount + adjust - lottery;

                if (ParameterCache.IsItemPriceWithCdp == 0)//价格不含CDP
                {
                    // Prices exclude CDP, so the fee grosses the amount up: with rate 0.04, 100 /
                    // 0.96 - 100 ≈ 4.1667.
                    orderTransaction.CDP = payTotal / (1 - ParameterCache.CdpRate) - payTotal;
                    // Credit signature instead yields CDP 100 * 0.96 - 100 = -4, clamped to 0
                    // below, and SDP as its absolute value, 4.
                    if (orderTransaction.TenderType == (int)TransactionEnum.TenderType.Card 
                        && orderTransaction.TerminalTenderType == (int)TransactionEnum.TerminalTenderType2.CreditSignature)
                    {
                        //Credit
                        orderTransaction.CDP = payTotal * (1- ParameterCache.CdpRate) - payTotal;
                        orderTransaction.SDP = payTotal * (1 - ParameterCache.CdpRate) - payTotal;
                        orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                    }
                    // Debit signature gets the same treatment only when CDP for debit is enabled;
                    // otherwise it keeps the grossed-up CDP.
                    if (orderTransaction.TenderType == (int)TransactionEnum.TenderType.Card
                        && orderTransaction.TerminalTenderType == (int)TransactionEnum.TerminalTenderType2.DebitSignature
                        && ParameterCache.IsCdpForDebit == 1)
                    {
                        //debit
                        orderTransaction.CDP = payTotal * (1 - ParameterCache.CdpRate) - payTotal;
                        orderTransaction.SDP = payTotal * (1 - ParameterCache.CdpRate) - payTotal;
                        orderTransaction.SDP = Math.Abs(orderTransaction.SDP);
                    }
                }
                if (ParameterCache.IsItemPriceWithCdp == 1)//价格含CDP
                {
                    // Prices include CDP, so the fee is a plain share: 100 * 0.04 = 4.
                    orderTransaction.CDP = payTotal * ParameterCache.CdpRate ;
                    if (orderTransaction.TenderType == (int)TransactionEnum.TenderType.Card
                        && orderTransaction.TerminalTenderType == (int)TransactionEnum.TerminalTenderType2.CreditSignature)
                    {
                        //Credit，完全没有CDP。
                        orderTransaction.CDP = 0;
                        // Credit signature carries no CDP; SDP is the embedded part, 100 - 100 /
                        // 1.04 ≈ 3.846.
                        orderTransaction.SDP = payTotal - payTotal / (1 + ParameterCache.CdpRate);
                    }
                    if (orderTransaction.TenderType == (int)TransactionEnum.TenderType.Card
                        && orderTransaction.TerminalTenderType == (int)TransactionEnum.TerminalTenderType2.DebitSignature
                        && ParameterCache.IsCdpForDebit == 1)
                    {
                        //debit
                        orderTransaction.CDP = 0;
                        orderTransaction.SDP = payTotal - payTotal / (1 + ParameterCache.CdpRate);
                    }
                }
                if (ParameterCache.IsItemPriceWithCdp == 2)//已自定义方式勾选
                {
                    // In mode 2 only non-card tenders get CDP; card payments keep their incoming
                    // CDP.
                    if(orderTransaction.TenderType != (int)TransactionEnum.TenderType.Card)
                        orderTransaction.CDP = payTotal * ParameterCache.CdpRate;
                }
                // These clamps are what zero the negative card CDP from the price-excludes-CDP
                // branch.
                if(orderTransaction.CDP < 0)
                    orderTransaction.CDP = 0;
                if (orderTransaction.SDP < 0)
                    orderTransaction.SDP = 0;
            }

            #region 保存 Transactions

            // The service is built from the finished payment; order aliases orderLists so the ref
            // call can hand back the saved row.
            var paymentService = new TransactionService(orderTransaction);
            var order = orderLists;
            // Payment processing and the Id copy commit together; every later write runs outside
            // this transaction.
            DB.MySqlORM.DB.Transaction(() =>
            {
                // 支付流程
                paymentService.PayProcessingMySql(orderModel, ref order);
                orderModel.Order.Id = order.Id;
            });
            var UserModel
              = DB.MySqlORM.DB.Select<Users>()
              .Where(u => u.Id == order.OperatorId)
              .ToOne();
            // The operator name is filled only when a matching user exists.
            if (UserModel != null)
                order.OperatorName = UserModel.Name;
            //查询所有放在订单里面的 transaction,更新订单中的cdp
            var transactions = DB.MySqlORM.DB.Select<Transactions>()
                .Where(t => t.OrderId == order.Id)
                .Where(t => t.Status == 1)
                .Where(t => t.TransType == 1)
                .Include(t => t.Terminal)
                .ToList();

            // Extra CDP on the adjust fee applies only when both fee and rate are positive, e.g.
            // fee 2 at rate 0.03 adds 0.06.
            decimal adjust_cdp = 0;

            //加入点调整费的cdp
            var AdjustFee = orderPayService.GetAdjustFees(orderModel,transactions,orderModel.Order);
            if(AdjustFee > 0 && orderTransaction.AdjustFeeCdpRate > 0)
            {
                 adjust_cdp = AdjustFee * orderTransaction.AdjustFeeCdpRate;
            }
            DB.MySqlORM.DB.Update<OrderLists>()
                .Set(o => o.AdjustFee, AdjustFee)
                .Where(o=> o.Id == order.Id)
                .ExecuteAffrows();

            var total = orderModel.Order.Total;
            // The row's CDP includes the adjust fee CDP, while TotalCDP on the model below sums
            // transactions only.
            var cdp = transactions.Sum(p => p.CDP);
            cdp += adjust_cdp;
            var sdp = transactions.Sum(p => p.SDP);
            var paid = transactions.Sum(p => p.ApproveAmount);
            total += paid + cdp;

            orderModel.Order.Transactions = transactions;
            orderModel.Order.AdjustFee = AdjustFee;
            orderModel.Order.AdjustFeeCdpRate = orderTransaction.AdjustFeeCdpRate;
            orderModel.Order.TotalPaid = paid;
            orderModel.Order.TotalCDP = transactions.Sum(o => o.CDP);
            orderModel.Order.EbtPaid = transactions.Where(t => t.TenderType==3).Sum(p => p.ApproveAmount);//3: SNAP
            // EBT item and tax totals are computed only when the cached order has items.
            if(orderModel.Order.Items != null)
            {
                orderModel.Order.EbtItemTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
                orderModel.Order.EbtTaxTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
            }
            
            DB.MySqlORM.DB.Update<OrderLists>()
                .Set(o => o.CDP, cdp)
                .Set(o => o.SDP, sdp)
                .Where(o => o.Id == order.Id)
               .ExecuteAffrows();

            orderModel.Order.CDP = cdp;
            orderModel.Order.SDP = sdp;
            // Tips are reset and rebuilt from every loaded transaction that has a tip list.
            orderModel.Order.Tips = 0;
            foreach (var transaction in transactions)
            {
                if (transaction.Tips != null)
                {
                    orderModel.Order.Tips += transaction.Tips.Sum(t => t.Tips);
                }
            }
            // Only a Paid result triggers the receipt key, sync set and stock renewal below.
            var valifyOrderStatus = orderPayService.ValifyOrderStatus(orderModel, transactions);
            //订单已全额支付
            if ((sbyte?)valifyOrderStatus == (sbyte)OrderEnum.OrderStatus.Paid)
            {
                // The last receipt per station is kept for 3600 seconds.
                DB.CSRedisORM.DB.Set($"last_receipt_{StationId}", order.Id, 3600);
                // The order Id is added to the "OrderLists" set on the sync connection.
                DB.CSRedisORM.DB_SYNC.SAdd("OrderLists", order.Id);
                // 减掉库存
                if (orderModel.Order.Items != null)
                {
                    foreach (OrderItemModel item in orderModel.Order.Items)
                    {
                        // Stock is renewed once per item on the cached order.
                        OrderService.RenewStock(item);
                    }
                }
                orderModel.IsAutoLogoutAfterPay = ParameterCache.IsAutoLogoutAfterPay;
            }
            Task.Run(() =>
            {
            });

            Task.Run(() =>
            {
            });
            // Loyalty processing is skipped for tender 13.
            var orderService = new OrderService();
            if (orderTransaction.TenderType != 13)
                orderService.LoyaltyProcessing(orderModel);
            //处理Gift Card，
            if (orderModel.Order.OrderType == (sbyte)OrderEnum.OrderType.Giftcard
                && orderModel.Order.PaymentStatus == (sbyte)OrderEnum.PaymentStatus.Paid
                && orderModel.Order.Status == (sbyte)OrderEnum.OrderStatus.Paid)
            {
                if (orderModel.Order.GiftCards != null && orderModel.Order.GiftCards.Any())
                {
                    // 消费时，写入消费的记录log
                    foreach (var card in orderModel.Order.GiftCards)
                    {
                        //获取余额
                        var cardInfo = DB.MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == card.CardId).ToOne();
                        // The payment transaction has already committed here, so this throw leaves
                        // the stored payment in place.
                        if (cardInfo == null)
                            throw new InvalidDataException("Card Not Found");
                        // 增加入log
                        GiftCardTransactions giftCardLogs = new GiftCardTransactions();
                        giftCardLogs.Type = (sbyte)GiftcardEnum.CardBehaviorType.Use;
                        giftCardLogs.OrderId = order.Id;
                        giftCardLogs.TransId = orderModel.OrderTransaction?.Id;
                        giftCardLogs.CardId = card.CardId;
                        giftCardLogs.CardNumber = card.CardNumber;
                        giftCardLogs.Sales = card.Sales;
                        giftCardLogs.Transaction = card.Transaction;
                        // Balance uses credits read before the update below, e.g. credits 50 with
                        // Transaction -20 gives 30.
                        giftCardLogs.Balance = (cardInfo.Credits + card.Transaction);//这里 Use 的交易记录为负
                        giftCardLogs.Status = (sbyte)GiftcardEnum.CardBehaviorStatus.Completed;
                        // Each card gets one log row, then its credits are shifted by the same
                        // Transaction amount.
                        DB.MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(giftCardLogs);

                        //将Gift Card  的余额更新

                        DB.MySqlORM.DB
                            .Update<GiftcardLists>()
                            .Set(g => g.Credits + card.Transaction)
                            .Where(g=> g.Id == card.CardId)
                            .ExecuteAffrows();
                        // With several cards, only the last card's log remains on the model.
                        orderModel.GiftCardTransaction = giftCardLogs;
                    }
                }
            }
            //调整house account 的欠款金额 
            if (orderModel.Order.OrderType == (sbyte)OrderEnum.OrderType.HouseAccount
                && orderModel.Order.Status == (sbyte)OrderEnum.OrderStatus.Paid)
            {
                // The member keyed by DefinitionId has its credits reduced by the order's
                // TotalPaid.
                DB.MySqlORM.DB.Update<HouseAccountMember>(orderTransaction.DefinitionId)
                    .Set(u => u.Credits - orderModel.Order.TotalPaid)
                    .ExecuteAffrows();
            }

            // 重新计算订单信息
            orderModel = orderService.CalculateOrder(orderModel,0);

            // 将数据保存到redis
            DB.CSRedisORM
                .DB.Set(key, orderModel);
            // The Redis copy expires after the configured number of days.
            DB.CSRedisORM.DB.Expire(key,TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));

            #endregion

            #endregion

            // Returns the recalculated model, the same one just written to Redis.
            return orderModel;
        }
    }
}
