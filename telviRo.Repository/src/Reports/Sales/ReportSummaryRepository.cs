/*
 * Builds sales report payloads by querying through the shared FreeSql instance and aggregating the
 * rows in memory with LINQ. The constructor copies the request's routing, station and parameter
 * fields and prepares a response builder. Each report method then follows the same path: it reads
 * an optional JSON "filter" from the query-string parameters, loads the matching rows with their
 * child collections, totals them, and passes the resulting dictionary or list to the builder with
 * the router. GetSummary totals orders, tenders and gift cards over the whole filtered range.
 * GetDaySummary totals shifts per station and operator, and GetHourlySummary splits order and
 * tender figures by hour of day.
 */
using FreeSql.DataAnnotations;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Repository.Common;
using System.Text.Json.Nodes;
using System.Web;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using telviRo.Model;
using FreeSql;
using Newtonsoft.Json.Linq;

namespace telviRo.Repository.Reports.Sales
{
    /// <summary>
    /// Holds one request's context, so each report call reads Parameters, Router and StationId as
    /// set by the constructor.
    /// </summary>
    public class ReportSummaryRepository
    {
        /// <summary>
        /// Created once per repository; recall and station are fixed in the constructor, and each
        /// report method adds its router before calling Success.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public bool IsLogin { get; set; }
        public string StationId { get; set; }
        public List<string> IgnoreLogin { get; set; } = new();
        public ReportSummaryRepository(RequestModel request) {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) {
                throw new InvalidOperationException("Login Failed");
            }

            
            // The body is kept only as its string form, or null when the request has no body.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router= request.Router;
            Parameters= request.Parameters;
            UserId = request.UserId;
            // The station falls back to an empty string so the property and the builder's station
            // are never null.
            StationId = request.StationId ?? string.Empty;          

            ResponseBuilder = new();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }
        public string GetSummary()
        {
            DynamicFilterInfo? dynamicFilterInfo = null;
            // An empty or absent parameter string parses to an empty collection, so Get returns
            // null and no filter is applied.
            var parameters=HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string? filter = parameters.Get("filter");
            if (filter != null)
            {
                // ParseQueryString has already URL-decoded the value, so it is deserialized here
                // as plain JSON.
                dynamicFilterInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            }
            var orderSQL = DB.MySqlORM.DB.Select<OrderLists>();
            // A filter with no entries is skipped, so every order row is read.
            if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
            {
                orderSQL.WhereDynamicFilter(dynamicFilterInfo);
            }

            // Transactions, exchange rows and exchange items are loaded only where their Status is
            // 1, while refund summaries, lotteries and items are loaded whatever their status.
            orderSQL
               .IncludeMany(t => t.TransactionList, then => then.Where(s => s.Status == 1))
               .IncludeMany(t => t.OrderWithExchangeItems, then => then.Where(s => s.Status == 1))
               .IncludeMany(t => t.ExchangeItems, then => then.Where(s => s.Status == 1))
               .IncludeMany(t => t.RefundSummary)
               .IncludeMany(t => t.Lotteries)
               .IncludeMany(t => t.Items);
               

            // The query runs here, once, and all later totals work on this in-memory list.
            List<OrderLists> orders = orderSQL.ToList();

            //Transactions
            List<Transactions> transactions = new();
            // Transactions from every order are flattened into one list so that refund and tender
            // totals do not need a nested loop.
            foreach (OrderLists order in orders)
            {
                if (order.TransactionList.Any())
                {
                    transactions.AddRange(order.TransactionList);
                }
            }

            //Summary
            decimal Subtotal = orders.Sum(o => o.Subtotal);
            decimal ItemDiscount = orders.Sum(o => o.ItemDiscount);
            decimal OrderDiscount = orders.Sum(o => o.OrderDiscount);
            decimal AdjustFee = orders.Sum(o => o.AdjustFee);
            // Each order's tax is reduced by the tax on its exchange items; for example, Tax 10
            // with exchange item taxes 2 and 1 contributes 7.
            decimal Tax = orders.Sum(o => o.Tax - o.ExchangeItems.Sum(i => i.Tax));
            decimal CDP = orders.Sum(o => o.CDP);
            // The exchange amount comes from OrderWithExchangeItems totals, not from
            // ExchangeItems, which are used only for the tax deduction above.
            decimal ExchangeAmount = orders.Sum(t => t.OrderWithExchangeItems.Sum(a => a.Total));
            decimal LotteryAmount = orders.Sum(t => t.Lotteries.Sum(l => l.Total));
            decimal Total = orders.Sum(o => o.Total);
            // An order with a null Items collection contributes 0; items whose IsTaxFree is
            // neither 0 nor 1 count in neither this total nor the next.
            decimal TaxFreeItemAmount = orders.Sum(o => o.Items?.Where(t => t.IsTaxFree == 1).Sum(i => i.Total)??0);
            decimal NoneTaxFreeItemAmount = orders.Sum(o => o.Items?.Where(t => t.IsTaxFree== 0).Sum(i => i.Total) ?? 0);

            // Only transactions with TransType 2 count as refunds, summed by their approved
            // amount.
            decimal Refund = transactions.Where(t => t.TransType == 2).Sum(t => t.ApproveAmount);

            //Refund Detail
            Dictionary<string, decimal> refund = new();
            foreach (var tender in TenderType.Type)
            {
                decimal amount = transactions
                   .Where(t => t.TenderType == tender.Key)
                   .Where(t => t.TransType == 2)
                   .Sum(t => t.ApproveAmount);
                // A tender is listed in the refund detail only when its refund total is above
                // zero, so an absent key means no refund for that tender.
                if (amount > 0) refund.Add(tender.Key.ToString(), amount);
            }

            //Payment
            Dictionary<string, decimal> payment = new();
            foreach(var tender in TenderType.Type)
            {
                // Unlike the refund detail, every tender key is added even with a zero amount, and
                // all transaction types are summed, refunds included.
                decimal amount = transactions.Where(t => t.TenderType == tender.Key).Sum(t => t.ApproveAmount);
                payment.Add(tender.Key.ToString(), amount);
            }

            Dictionary<string,object> summary = new Dictionary<string, object>();
            summary.Add("Subtotal", Subtotal);
            summary.Add("ItemDiscount",ItemDiscount);
            summary.Add("OrderDiscount", OrderDiscount);
            summary.Add("AdjustFee", AdjustFee);
            summary.Add("Tax", Tax);
            summary.Add("ExchangeAmount",ExchangeAmount);
            summary.Add("LotteryAmount", LotteryAmount);
            summary.Add("TaxFreeItemAmount", TaxFreeItemAmount);
            summary.Add("NoneTaxFreeItemAmount", NoneTaxFreeItemAmount);
            summary.Add("Refund", Refund);
            summary.Add("RefundDetail", refund);
            summary.Add("CDP", CDP);
            summary.Add("Total", Total);
            summary.Add("Payment", payment);

            //gift card transaction
            var giftcardEntity = DB.MySqlORM.DB.Select<GiftCardTransactions>();
            // The same filter is reused, so each field it names is also matched against
            // GiftCardTransactions.
            if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
            {
                giftcardEntity.WhereDynamicFilter(dynamicFilterInfo);
            }
            List<GiftCardTransactions> giftcardList = giftcardEntity.ToList();

            // For sales-type records (Type 1, Status 1), the Sales and Transaction columns are
            // summed separately into two figures.
            decimal GiftCardSales= giftcardList.
                Where(c => c.Type == 1).
                Where(c=>c.Status==1).Sum(o => o.Sales);
            decimal GiftCardTransaction = giftcardList.
                Where(c => c.Type == 1).
                Where(c => c.Status == 1).Sum(o => o.Transaction);

            // Types 2, 3 and 4 with Status 1 are summed on the Transaction column into the redeem,
            // refund and void totals.
            decimal GiftCardRedeem = giftcardList.
                Where(c => c.Type == 2).
                Where(c => c.Status == 1).Sum(o => o.Transaction);
            decimal GiftCardRefund = giftcardList.
                Where(c => c.Type == 3).
                Where(c => c.Status == 1).Sum(o => o.Transaction);
            decimal GiftCardVoid = giftcardList.
                Where(c => c.Type == 4).
                Where(c => c.Status == 1).Sum(o => o.Transaction);

            summary.Add("GiftCardSales", GiftCardSales);
            summary.Add("GiftCardTransaction",GiftCardTransaction);
            summary.Add("GiftCardRedeem", GiftCardRedeem);
            summary.Add("GiftCardRefund", GiftCardRefund);
            summary.Add("GiftCardVoid", GiftCardVoid);

            // The dictionary's keys become the response field names, so renaming a key changes the
            // output.
            string returnString = ResponseBuilder
                .WithRouter(Router)
                .Success(summary);
            return returnString;
        }

        /// <summary>
        /// Totals shift figures for each pairing of station and user within the filtered shifts.
        /// </summary>
        public string GetDaySummary()
        {
            DynamicFilterInfo? Filter = null;
            var parameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string? filter = parameters.Get("filter");
            if (filter != null)
            {
                Filter = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            }
            var sql = DB.MySqlORM.DB.Select<BoardShiftLists>();
            if (Filter != null && Filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(Filter);
            }

            sql.Include(a => a.Operator);

            List<BoardShiftLists> orders = sql.ToList();
            // Stations and users are read without the filter, so the report lists every known
            // station and user.
            List<SettingStations> stations= DB.MySqlORM.DB.Select<SettingStations>().ToList();
            List<Users> users = DB.MySqlORM.DB.Select<Users>().ToList();

            List<object> transactions = new();
            // Every station is paired with every user, even where no shift matches; with 2
            // stations and 3 users the result has 6 rows, and those with no shifts show zero sums.
            foreach (var station in stations)
            {
                foreach (var user in users)
                {
                    // Each row is a positional array of station name, user name, safe drop, item
                    // quantity and sales total, so the consumer depends on this order.
                    JArray array = new();
                    List<BoardShiftLists> planList = orders.Where(s => s.StationId == station.Id).Where(s => s.OperatorId == user.Id).ToList();
                    array.Add(station.Name);
                    array.Add(user.Name);
                    array.Add(planList.Sum(s => s.SafeDrop));
                    array.Add(planList.Sum(s => s.ItemsQuantity));
                    array.Add(planList.Sum(s => s.SalesTotal));

                    transactions.Add(array);
                }
            }
            
            string returnString = ResponseBuilder
                .WithRouter(Router)
                .Success(transactions);
            return returnString;
        }

        /// <summary>
        /// Splits the filtered orders and their Status-1 transactions into one summary per hour
        /// from the helper's 24-hour list.
        /// </summary>
        public string GetHourlySummary()
        {
            DynamicFilterInfo? Filter = null;
            var parameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string? filter = parameters.Get("filter");
            if (filter != null)
            {
                Filter = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
            }

            var orderSQL = DB.MySqlORM.DB.Select<OrderLists>();
            if (Filter != null && Filter.Filters.Count > 0)
            {
                orderSQL.WhereDynamicFilter(Filter);
            }

            // Items are loaded in full for the quantity count, and only transactions with Status 1
            // are kept.
            orderSQL.IncludeMany(o => o.Items)
                .IncludeMany(t => t.TransactionList,
                    then =>
                        then.Where(s => s.Status == 1));

            List<OrderLists> orders = orderSQL.ToList();

            //Initialize the list for today's 24 hours
            List<DateTime> hours = HelperFunctions.GetDaily24Hours();

            //Transactions
            List<Transactions> transactions = new();
            // All loaded transactions go into one list so each hour can filter them by their own
            // creation time.
            foreach (OrderLists order in orders)
            {
                if (order.TransactionList.Any())
                {
                    transactions.AddRange(order.TransactionList);
                }
            }

            //gift card transaction
            var giftcardEntity = DB.MySqlORM.DB.Select<GiftCardTransactions>();
            if (Filter != null && Filter.Filters.Count > 0)
            {
                giftcardEntity.WhereDynamicFilter(Filter);
            }

            List<GiftCardTransactions> giftcardList = giftcardEntity.ToList();

            //Summary
            var summaries = new Dictionary<string,object>();

            foreach (var hour in hours)
            {
                Dictionary<string, object> summary = new ();

                int Quantity = 0;
                // Orders are bucketed by hour only, not by date, so an order at 09:15 on one day
                // and another at 09:40 on the next both fall in hour 9.
                List<OrderLists> filteredOrders = orders.Where(o => o.CreatedAt.Hour == hour.Hour).ToList();
                foreach (OrderLists order in filteredOrders)
                {
                    Quantity += order.Items.Sum(o => o.Quantity);
                }
                decimal Subtotal = orders.Where(o => o.CreatedAt.Hour == hour.Hour).Sum(o => o.Subtotal);
                decimal CDP = orders.Where(o => o.CreatedAt.Hour == hour.Hour).Sum(o => o.CDP);
                decimal Total = orders.Where(o => o.CreatedAt.Hour == hour.Hour).Sum(o => o.Total);
                // Refunds (TransType 2) and voids (TransType 16) are placed in the hour of the
                // transaction's own creation time, which can differ from the order's hour.
                decimal Refund = transactions.Where(o => o.CreatedAt.Hour == hour.Hour).Where(t => t.TransType == 2).Sum(t => t.ApproveAmount);
                decimal Void= transactions.Where(o => o.CreatedAt.Hour == hour.Hour).Where(t => t.TransType == 16).Sum(t => t.ApproveAmount);


                //Payment
                Dictionary<string, decimal> payment = new();
                // Hourly payments count only TransType 1, so these tender figures exclude refunds,
                // unlike the payment totals in GetSummary.
                foreach (var tender in TenderType.Type)
                {
                    decimal amount = transactions
                        .Where(o => o.CreatedAt.Hour == hour.Hour)
                        .Where(t => t.TransType == 1)
                        .Where(t => t.TenderType == tender.Key)
                        .Sum(t => t.ApproveAmount);
                    payment.Add(tender.Key.ToString(), amount);
                }

                
                summary.Add("Quantity",Quantity);
                summary.Add("Subtotal", Subtotal);
                summary.Add("CDP", CDP);
                summary.Add("Total", Total);
                summary.Add("Refund", Refund);
                summary.Add("Void", Void);
                summary.Add("Payment", payment);

                // Each hour's time of day is the key; for example, a time of 09:00 gives the key
                // "09:00:00".
                summaries.Add(hour.TimeOfDay.ToString() , summary);
            }
            

            string returnString = ResponseBuilder
                .WithRouter(Router)
                .Success(summaries);
            return returnString;
        }
    }
}
