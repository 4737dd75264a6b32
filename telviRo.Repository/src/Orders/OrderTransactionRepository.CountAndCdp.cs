/*
 * Handles three order-transaction requests: counting transactions that match query-string filters,
 * computing a CDP charge on a proposed payment, and recording a semi transaction and then
 * refreshing the order's payment totals. SemiTransaction passes the payment to TransactionService
 * first. It then loads the order from Redis through the RedisKey column on OrderLists, sums the
 * order's successful sales transactions, and writes AdjustFee, CDP and SDP back to OrderLists.
 */
using FreeSql;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using telviRo.Common;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.LicenseBase;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using telviRo.ShareData;
using static FreeSql.Internal.GlobalFilter;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
        public string Count() 
        {
            // With null Parameters every key reads as null, so only the batch filter below
            // applies.
            NameValueCollection c = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var status = c.Get("status");
            var tenderType = c.Get("tenderType");
            var terminalTenderType = c.Get("terminalTenderType");
			var transType = c.Get("transType");
			var terminal = c.Get("terminal");
			var batchId = c.Get("batchId");
			var operatorId = c.Get("operatorId");
			// A batchId of "0", a missing one and an empty one all count only rows whose BatchId
			// is empty; for example "?batchId=0" counts unbatched transactions.
			if (batchId == "0") batchId = string.Empty;
			ISelect<Transactions> query = DB.MySqlORM.DB.Select<Transactions>();
			// Status is parsed as sbyte; the other numeric filters are parsed as short.
			if (status != null) query.Where(x => x.Status == sbyte.Parse(status));
			if (tenderType != null) query.Where(t => t.TenderType == short.Parse(tenderType));
			if (terminalTenderType != null) query.Where(t => t.TerminalTenderType == short.Parse(terminalTenderType));
			if (transType != null) query.Where(t => t.TransType == short.Parse(transType));
			if (terminal != null) query.Where(t => t.TerminalId == terminal);
			if (operatorId != null) query.Where(t => t.OperatorId == operatorId);
			if (!string.IsNullOrEmpty(batchId))
			{
				query.Where(t => t.BatchId == batchId);
			}
			else
			{
				query.Where(t => t.BatchId == string.Empty);
			}
			var list = query.Count();
            return ResponseBuilder.WithRouter(Router).Success(list);
        }

        public string CheckCDP()
        {
            TransactionModel o = Data.DeserializeObject<TransactionModel>();
            List<SettingParameters> setParams = DB.MySqlORM.DB.Select<SettingParameters>().ToList();
            // CDP is added only when the CDP-account flag is 1 and the amount is positive;
            // otherwise CDP stays as it was deserialized.
            if (ParameterCache.IsCdpAccount == 1 && o.Amount > 0)
            {
                // InGift and Emp terminal tenders are exempt from CDP.
                if (o.TerminalTenderType != (sbyte?)TerminalTenderTypeEnum.InGift && o.TerminalTenderType != (sbyte?)TerminalTenderTypeEnum.Emp)
                {
                    decimal cdpRate = ParameterCache.CdpRate;
                    decimal num = o.Amount * cdpRate;
                    // For example, an amount of 12.50 at a rate of 0.035 gives 0.4375, which
                    // rounds away from zero to 0.44.
                    o.CDP = Math.Round(num, 2, MidpointRounding.AwayFromZero);
                }
            }
            return ResponseBuilder.WithRouter(Router).Success(o);
        }
        public string SemiTransaction()
        {
            TransactionModel orderTransaction = Data.DeserializeObject<TransactionModel>();
            TransactionService paymentService = new TransactionService();
            // Data is deserialized twice: once as the model that supplies OrderId, and once as the
            // entity handed to the service.
            Transactions test = paymentService.SemiTransaction(Data.DeserializeObject<Transactions>());
            #region CDP 
            //计算cdp加上cdp的值
            string key = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == orderTransaction.OrderId).ToOne(t => t.RedisKey);
            string str= string.IsNullOrEmpty(key) ? null : DB.CSRedisORM.DB.Get(key);
            OrderModel order = string.IsNullOrEmpty(str) ? null : str.DeserializeObject<OrderModel>();
            // If there is no Redis key or cached order, the semi-transaction result is returned
            // without recomputing totals.
            if (order == null) return ResponseBuilder.WithRouter(Router).Success(test);
            // Only successful sales rows count, and each row is loaded with its Terminal.
            List<Transactions> ts = DB.MySqlORM.DB.Select<Transactions>()
                .Where(t => t.OrderId == orderTransaction.OrderId)
                .Where(t=>t.Status==(sbyte?)TransStatusEnum.Success)
                .Where(t=>t.TransType==(sbyte?)TransTypeEnum.Sales)
                .Include(t => t.Terminal).ToList();
            decimal AdjustFee = 0;
            AdjustFee = orderPayService.GetAdjustFees(order,ts,order.Order);
            DB.MySqlORM.DB.Update<OrderLists>(orderTransaction.OrderId).Set(o => o.AdjustFee , AdjustFee).ExecuteAffrows();
            decimal total = order.Order.Total;
            // The stored CDP includes AdjustFee, but TotalCDP below does not. For example, row
            // CDPs of 1.20 and 0.80 with an AdjustFee of 0.50 give a CDP of 2.50 and a TotalCDP of
            // 2.00.
            decimal tdCDP = ts.Sum(p => p.CDP);
            tdCDP += AdjustFee;
            decimal tdDDP = ts.Sum(p => p.SDP);
            decimal tdApprove = ts.Sum(p => p.ApproveAmount);
            total += (tdApprove+ tdCDP);
            #endregion

            order.Order.Transactions = ts;
            order.Order.AdjustFee = AdjustFee;
            order.Order.TotalPaid= tdApprove;
            order.Order.TotalCDP = ts.Sum(o=>o.CDP);
            order.Order.EbtPaid= ts.Where(t=>t.TenderType==(byte)TenderTypeEnum.Ebt).Sum(p=>p.ApproveAmount);
			// When Items is null, the EBT item and tax totals keep their cached values.
			if (order.Order.Items != null)
			{
				order.Order.EbtItemTotal = order.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
				order.Order.EbtTaxTotal = order.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
			}
			DB.MySqlORM.DB.Update<OrderLists>().Set(o=>o.CDP, tdCDP).Set(o=>o.SDP, tdDDP).Where(o => o.Id == orderTransaction.OrderId).ExecuteAffrows();
			order.Order.CDP = tdCDP;
            order.Order.SDP = tdDDP;
            // Tips are reset and then summed from each row's tip list; rows with a null list are
            // skipped.
            order.Order.Tips = 0;
            foreach (var tt in ts)
            {
                if (tt.Tips != null)
                {
                    order.Order.Tips += tt.Tips.Sum(t => t.Tips);
                }
            }
            sbyte? r = orderPayService.ValifyOrderStatus(order, ts);
            // The response carries the semi-transaction entity, not the recomputed order.
            return ResponseBuilder.WithRouter(Router).Success(test);
        }
    }
}
