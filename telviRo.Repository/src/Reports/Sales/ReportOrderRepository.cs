/*
 * Serves sales report requests. Each public method reads the query string in Parameters and, when
 * it has a "filter" entry, turns that JSON into a FreeSql dynamic filter. It loads the matching
 * rows through MySqlORM.DB, totals them in memory and returns the string from
 * ResponseBuilder.Success. The constructor copies the request into properties and gives the shared
 * ResponseBuilder its recall and station, so it must run before any report method, which then only
 * adds the router and sometimes a row count. Gross profit reports keep only orders with
 * PaymentStatus 1 and can divide sums by 1 + CdpRate from ParameterCache.
 */
using System.Collections;
using System.Web;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Common.Enum;

using telviRo.Entity;
using System.Linq.Expressions;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;

namespace telviRo.Repository.Reports.Sales
{
    /// <summary>
    /// Each instance handles one request: the constructor fills the properties from it, and the
    /// report methods read Parameters and Router from them.
    /// </summary>
    public class ReportOrderRepository
    {
        /// <summary>
        /// Built once in the constructor with recall and station set; every report method adds its
        /// router here before calling Success, so all responses carry the same recall and station.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }

        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        /// <summary>
        /// Raw query string that every report method parses for "filter" and, in the paged reports,
        /// "page" and "perpage".
        /// </summary>
        public string Parameters { get; set; }
        public bool IsLogin { get; set; }
        /// <summary>
        /// Never null after construction, since a missing station becomes an empty string.
        /// </summary>
        public string StationId { get; set; }

        /// <summary>
        /// Ignore Login check.
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// Copies request fields into properties and prepares ResponseBuilder; an empty Recall or
        /// StationId is passed on as an empty string rather than null.
        /// </summary>
        public ReportOrderRepository(Model.RequestModel request)
        {
            // Checked before any property is copied from the request, so IsLogin and IgnoreLogin
            // still hold their initial values (false and an empty list) at this point; it throws
            // only when the request method is in IgnoreLogin while IsLogin is false.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            // Body is converted with ToString, so Data is null only when the request has no body.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();

            // Recall and station are set here once and kept for every response this instance
            // builds.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }
        /// <summary>
        /// Returns one page of orders, newest Id first, together with the number of all orders that
        /// match the filter.
        /// </summary>
        public string GetOrders()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            // A missing or non-numeric page leaves page at 0, and that turns paging off below.
            int.TryParse(query.Get("page"), out int page);
            // Falls back to 10 rows per page when perpage is missing or not a number; an explicit
            // 0 or a negative value is kept and turns paging off.
            int perpage = int.TryParse(query.Get("perpage"), out int perpageValue) ? perpageValue : 10;

            var filterValue = query.Get("filter");
            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            // The filter is applied only when it holds at least one condition; an empty or missing
            // filter selects all rows.
            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // Counted before Page is added, so the total covers every matching row and not just
            // the current page.
            select.Count(out var count);

            // Paging needs both values above zero; for example page=3, perpage=10 returns rows
            // 21–30, while page=0 returns every row.
            if (page > 0 && perpage > 0)
                select.Page(page, perpage);

            var response = select.OrderByDescending(c => c.Id).ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(response);
        }
        /// <summary>
        /// Builds one entry per calendar day of the CreatedAt date range in the filter, holding
        /// that day's order totals, gift card count, return amount and approved payment sums per
        /// tender and terminal type. With no CreatedAt DateRange condition, dates stays null and
        /// the result is an empty dictionary.
        /// </summary>
        public string GetOrdersDailySummary()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");
            // Day list that supplies the result keys; it stays null unless a CreatedAt DateRange
            // condition with a value is found.
            IEnumerable<DateTime> dates = null;
            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            // Orders, transactions and gift cards are each queried with the same filter object,
            // then all three lists are grouped by day in memory.
            var select1 = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select1.WhereDynamicFilter(filter);
            }

            // Only the top-level conditions are scanned; the date range must be a direct child of
            // the filter to be found.
            foreach (var flt in filter?.Filters ?? Enumerable.Empty<DynamicFilterInfo>())
            {
                if (flt.Field == "CreatedAt" && flt.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!string.IsNullOrEmpty(flt.Value.ToString()))
                    {
                        // The value must be two dates joined by a comma, for example
                        // "2020-01-01,2020-01-07"; DateTime.Parse throws on a part it cannot read,
                        // and fewer than two parts fail at dateParts[1].
                        var dateParts = ((string)flt.Value).Split(',').Select(DateTime.Parse).ToList();
                        // The range is passed to HelperFunctions.GetDateRange, whose days become
                        // the dictionary keys below.
                        dates = HelperFunctions.GetDateRange(dateParts[0], dateParts[1]);
                    }
                }
            }

            var response1 = select1.OrderByDescending(c => c.Id).ToList();

            var select2 = MySqlORM.DB.Select<Transactions>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select2.WhereDynamicFilter(filter);
            }

            // Repeats the scan over the same filter, so dates is set again to the same range as
            // before.
            foreach (var flt in filter?.Filters ?? Enumerable.Empty<DynamicFilterInfo>())
            {
                if (flt.Field == "CreatedAt" && flt.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!string.IsNullOrEmpty(flt.Value.ToString()))
                    {
                       var dateParts = ((string)flt.Value).Split(',').Select(DateTime.Parse).ToList();
                        dates = HelperFunctions.GetDateRange(dateParts[0], dateParts[1]);
                    }
                }
            }

            // Only transactions that have an OrderId are kept, so return and tender totals count
            // order transactions alone.
            select2.Where(t=> !string.IsNullOrEmpty(t.OrderId));
            select2.OrderByDescending(c => c.Id);

            var response2 = select2.ToList();

            var select3 = MySqlORM.DB.Select<GiftcardLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select3.WhereDynamicFilter(filter);
            }

            // A third scan of the same filter; the dates from the last scan are the ones used.
            foreach (var flt in filter?.Filters ?? Enumerable.Empty<DynamicFilterInfo>())
            {
                if (flt.Field == "CreatedAt" && flt.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!string.IsNullOrEmpty(flt.Value.ToString()))
                    {
                        var dateParts = ((string)flt.Value).Split(',').Select(DateTime.Parse).ToList();
                        dates = HelperFunctions.GetDateRange(dateParts[0], dateParts[1]);
                    }
                }
            }

            select3.OrderByDescending(c => c.Id);

            var response3 = select3.ToList();

            // Keys are each day's DateTime.ToString(), so their format follows the current
            // culture; every value is a dictionary with the same fixed set of keys.
            var result = (dates ?? Enumerable.Empty<DateTime>()).ToDictionary(
                   currentDate => currentDate.ToString(),
                   currentDate =>
                   {
                       // The five order sums below count only orders with PaymentStatus 1 created
                       // on that day; their time of day is dropped by comparing .Date.
                       var sumTax = response1
                           .Where(o => o.CreatedAt.Date == currentDate.Date && o.PaymentStatus == 1)
                           .Sum(t => t.Tax - t.AdjustFee);
                       var sumSubtotal = response1
                           .Where(o => o.CreatedAt.Date == currentDate.Date && o.PaymentStatus == 1)
                           .Sum(t => OrderService.CaculateByCdpType(t.Subtotal, t, false));
                       var sumDiscount = response1
                           .Where(o => o.CreatedAt.Date == currentDate.Date && o.PaymentStatus == 1)
                           .Sum(t => t.OrderDiscount + t.ItemDiscount);
                       var sumTotal = response1
                           .Where(o => o.CreatedAt.Date == currentDate.Date && o.PaymentStatus == 1)
                           .Sum(t => t.TotalPaid);
                       // The "CDP" entry is filled from the SDP field of each order.
                       var sumCdp = response1
                           .Where(o => o.CreatedAt.Date == currentDate.Date && o.PaymentStatus == 1)
                           .Sum(t => t.SDP);

                       // Returns are transactions with TransType 2 on that day, summed by
                       // ApproveAmount whatever their Status.
                       var sumOrderReturn = response2
                            .Where(o => o.CreatedAt.Date == currentDate.Date)
                            .Where(t => t.TransType == 2)
                            .Sum(t => t.ApproveAmount);

                       // Counts gift card rows created that day; their amounts are not summed.
                       var sumGiftCard = response3
                           .Where(o => o.CreatedAt.Date == currentDate.Date)
                           .Count();

                       // Keyed by the boxed enum value, so each tender type appears even when its
                       // sum is 0.
                       var tenderAmountFilter = new Dictionary<object, decimal>();
                       foreach (var tenderType in Enum.GetValues(typeof(TransactionEnum.TenderType)))
                       {
                           // Only approved payments count here: Status 1 and TransType 1, grouped
                           // by the TenderType stored as an int.
                           var tenderTypeTotalSum = response2
                               .Where(o => o.CreatedAt.Date == currentDate.Date)
                               .Where(o => o.Status == 1)
                               .Where(o => o.TransType == 1)
                               .Where(t => t.TenderType == (int)tenderType)
                               .Sum(t => t.ApproveAmount);

                           tenderAmountFilter.Add(tenderType, tenderTypeTotalSum);
                       }

                       // Same grouping as the tender totals, but by TerminalTenderType.
                       var terminalAmountFilter = new Dictionary<object, decimal>();
                       foreach (var terminalType in Enum.GetValues(typeof(TransactionEnum.TerminalTenderType)))
                       {
                           var terminalTotalSum = response2
                               .Where(o => o.CreatedAt.Date == currentDate.Date)
                               .Where(o => o.Status == 1)
                               .Where(o => o.TransType == 1)
                               .Where(t => t.TerminalTenderType == (int)terminalType)
                               .Sum(t => t.ApproveAmount);

                           terminalAmountFilter.Add(terminalType, terminalTotalSum);
                       }

                       return new Dictionary<string, object>
                       {
                            { "Tax", sumTax },
                            { "Discount", sumDiscount },
                            { "Subtotal", sumSubtotal },
                            { "CDP", sumCdp },
                            { "Total", sumTotal },
                            { "GiftCard", sumGiftCard },
                            { "Detail", tenderAmountFilter },
                            { "Terminal", terminalAmountFilter },
                            { "Return", sumOrderReturn}
                       };
                   });

            // The day dictionary is passed to Success with the router; no total count is attached.
            var finalResult = ResponseBuilder.WithRouter(Router).Success(result);

            return finalResult;
        }
        /// <summary>
        /// Returns a single set of totals over every order that matches the filter, together with
        /// the matching row count. Unlike the daily summary, PaymentStatus is not checked here.
        /// </summary>
        public string GetOrdersSummary()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // The count equals the number of rows summed below, since no paging is applied.
            select.Count(out var count);

            // The whole filtered list is loaded; the descending order has no effect on the sums.
            var response = select.OrderByDescending(c => c.Id).ToList();


            // Tax and Total are both reported net of AdjustFee; for example Total 100 with
            // AdjustFee 2 adds 98.
            var sumTax = response.Sum(t => t.Tax - t.AdjustFee);
            var sumSubtotal = response.Sum(t => t.Subtotal);
            var sumDiscount = response.Sum(t => t.OrderDiscount + t.ItemDiscount);
            var sumTotal = response.Sum(t => t.Total - t.AdjustFee);
            var sumCdp = response.Sum(t => t.CDP);

            // A plain dictionary with five keys; Success receives it as the report body.
            Dictionary<string, decimal> expando = new Dictionary<string, decimal>();
            expando.Add("Tax", sumTax);
            expando.Add("Discount", sumDiscount);
            expando.Add("Subtotal", sumSubtotal);
            expando.Add("CDP", sumCdp);
            expando.Add("Total", sumTotal);

            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(expando);
        }
        /// <summary>
        /// Sums item tax and total per menu category over all items of the filtered orders. Every
        /// category is listed, with zero sums when it has no items.
        /// </summary>
        public string GetOrderItems()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // IncludeMany loads each order's Items along with the orders, so the loop below needs
            // no further queries.
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                // Orders with no loaded items are skipped so the flattened list holds only real
                // item rows.
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            // Keyed by category Id; Hashtable.Add throws if two categories share an Id.
            var distinctCategories = new Hashtable();

            var categories = MySqlORM.DB.Select<MenuCategories>().ToList();

            foreach (var category in categories)
            {
                var sumTax = allItems.Where(t => t.CategoryId == category.Id).Sum(t => t.Tax);
                var sumTotal = allItems.Where(t => t.CategoryId == category.Id).Sum(t => t.Total);

                // Each entry is a JSON array in the order name, tax sum, total sum.
                JArray cat = new JArray
                {
                    category.Name,
                    sumTax,
                    sumTotal
                };
                distinctCategories.Add(category.Id, cat);
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctCategories);

            return finalResult;
        }

        /// <summary>
        /// For each tender type, counts the orders that have at least one approved (Status 1)
        /// transaction of that type and adds up their total, tax and CDP. An order paid with two
        /// tender types, such as one card and one cash, is counted in both rows with its full
        /// amounts.
        /// </summary>
        public string GetOrderByTransaction()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // Loads each order's transactions so the tender type can be tested per order in
            // memory.
            select.IncludeMany(o => o.TransactionList);

            var response = select.ToList();

            var result = new Dictionary<string, object>();
            // Every tender type value gets an entry, even with qty 0, keyed by its enum name from
            // ToString.
            foreach (var tenderType in Enum.GetValues(typeof(TransactionEnum.TenderType)))
            {
                decimal grandTotal = 0;
                decimal grandTax = 0;
                decimal grandCdp = 0;
                int qty = 0;
                foreach (var res in response)
                {
                    // Any() makes each order count once per tender type, however many matching
                    // transactions it has.
                    if (res.TransactionList.Where(t => t.Status == 1).Where(t => t.TenderType == (int)tenderType).Any())
                    {
                        grandTotal += res.Total;
                        grandTax += res.Tax;
                        grandCdp += res.CDP;
                        qty++;
                    }
                }
                // Array order is qty, tax, CDP, total.
                JArray arr = new JArray
                {
                    qty,
                    grandTax,
                    grandCdp,
                    grandTotal
                };
                result.Add(tenderType.ToString(), arr);
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(result);

            return finalResult;
        }

        /// <summary>
        /// Same per-order grouping as GetOrderByTransaction, but by TerminalTenderType.
        /// </summary>
        public string GetOrderByTerminalTransaction()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query
                .Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            select.IncludeMany(o => o.TransactionList);

            var response = select.ToList();

            var result = new Dictionary<string, object>();
            // Each TerminalTenderType value gets an entry keyed by its enum name, even with qty 0.
            foreach (var tenderType in Enum.GetValues(typeof(TransactionEnum.TerminalTenderType)))
            {
                decimal grandTotal = 0;
                decimal grandTax = 0;
                decimal grandCdp = 0;
                int qty = 0;
                foreach (var res in response)
                {
                    if (res.TransactionList.Where(t => t.Status == 1).Where(t => t.TerminalTenderType == (int)tenderType).Any())
                    {
                        grandTotal += res.Total;
                        grandTax += res.Tax;
                        grandCdp += res.CDP;
                        qty++;
                    }
                }
                // The array holds three values, qty, CDP and total; grandTax is summed but not
                // included.
                JArray arr = new JArray
                    {
                        qty,
                        grandCdp,
                        grandTotal
                    };
                result.Add(tenderType.ToString(), arr);
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(result);

            return finalResult;
        }

        /// <summary>
        /// Produces one summary row for all paid orders that match the filter. It covers sales with
        /// tax, item cost, gross profit and net sales, with CDP handling delegated to
        /// OrderService.CaculateByCdpType.
        /// </summary>
        public string GetOrderGrossProfit()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            // Only orders with PaymentStatus 1 are included, added on top of the user filter.
            select.Where(o=>o.PaymentStatus == 1);
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            // The CDP sum is passed to CaculateByCdpType with each figure below, and the SDP sum
            // is subtracted from net sales.
            var sumCdp = response.Sum(o => o.CDP);
            var sumSdp = response.Sum(o => o.SDP);

            var distinctItems = new Hashtable();

            // The variable named sumTax holds Total + Tax, and sumSales below holds cost (Cost ×
            // Quantity). For example an item with Total 20, Tax 2, Cost 5, Quantity 3 adds 22 to
            // sumTax, 15 to sumSales, 7 to the gross profit and 5 to the net sales.
            var sumTax = allItems.Sum(t => t.Total + t.Tax);
            var sumGrossProfit = allItems.Sum(t => t.Total + t.Tax - t.Cost * t.Quantity);
            var sumSales = allItems.Sum(t => t.Cost * t.Quantity);
            var sumNetSales = allItems.Sum(t => t.Total - t.Cost * t.Quantity);
            // Row order is the label "Orders", adjusted sales with tax, cost, adjusted gross
            // profit, and adjusted net sales minus SDP.
            List<object> i1 = new List<object>();
            i1.Add("Orders");
            i1.Add(OrderService.CaculateByCdpType(sumTax,sumCdp, false));
            i1.Add(sumSales);
            i1.Add(OrderService.CaculateByCdpType(sumGrossProfit, sumCdp, false));
            i1.Add(OrderService.CaculateByCdpType(sumNetSales, sumCdp, false) - sumSdp);

            // The Hashtable always has exactly one entry, under key 1.
            distinctItems.Add(1, i1);

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctItems);

            return finalResult;
        }

        /// <summary>
        /// Builds one row per menu item that sold in the paid, filtered orders. Each row holds
        /// sales with tax, cost, gross profit and gross margin percent.
        /// </summary>
        public string GetItemsGrossProfit()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            select.Where(o => o.PaymentStatus == 1);
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            var distinctItems = new Hashtable();

            // All menu items are loaded and matched in memory against the flattened order items by
            // ItemId.
            var items = MySqlORM.DB.Select<MenuItems>().ToList();

            foreach (var item in items)
            {
                // Here sumTax is Total + Tax, and sumGross is that amount minus Cost × Quantity.
                var sumTax = allItems.Where(t => t.ItemId == item.Id).Sum(t => t.Total + t.Tax);
                var sumGross = allItems.Where(t => t.ItemId == item.Id).Sum(t => t.Total + t.Tax - t.Cost * t.Quantity);
                var cost = allItems.Where(t => t.ItemId == item.Id).Sum(t => t.Cost * t.Quantity);

                // Items with no sales are left out, and this also keeps the percent division below
                // from dividing by zero.
                if (sumTax == 0) continue;

                // This block and the next differ only in IsItemPriceWithCdp (0 or 1), so at most
                // one runs. When CdpRate is 0.05, a sumTax of 105 becomes 100. Negative sums are
                // not divided.
                if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 0 && sumTax > 0)
                {
                    sumTax /= 1.00M + ParameterCache.CdpRate;
                    sumGross /= 1.00M + ParameterCache.CdpRate;
                }
                if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 1 && sumTax > 0)
                {
                    sumTax /= 1.00M + ParameterCache.CdpRate;
                    sumGross /= 1.00M + ParameterCache.CdpRate;
                }

                // Both values were divided by the same factor, so the margin is unchanged by the
                // CDP step. For example, 50 / 200 × 100 gives 25.00, rounded to two places with
                // midpoints away from zero.
                var percent = Math.Round((sumGross / sumTax * 100), 2, MidpointRounding.AwayFromZero);


                // Row order is name, sales with tax, cost, gross profit, margin percent.
                var arr = new List<object>();
                arr.Add(item.Name);
                arr.Add(sumTax);
                arr.Add(cost);
                arr.Add(sumGross);
                arr.Add(percent);

                distinctItems.Add(item.Id, arr);
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctItems);

            return finalResult;
        }

        /// <summary>
        /// Builds one row per category for paid, filtered orders. Each row holds sales (item Total,
        /// without tax), cost, gross profit, the category's share of all sales and its gross
        /// margin.
        /// </summary>
        public string GetCategoriesGrossProfit()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            select.Where(o => o.PaymentStatus == 1);
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            // Grand total of item Total across all categories; it is the divisor of each
            // category's share.
            var totalTotals = allItems.Sum(t => t.Total);

            var distinctCategories = new Hashtable();
            // With no positive total, no category is read and an empty table is returned, which
            // also prevents dividing by zero in the share.
            if(totalTotals > 0)
            {
                var categories = MySqlORM.DB.Select<MenuCategories>().ToList();
                foreach (var category in categories)
                {
                    var sumTax = allItems.Where(t => t.CategoryId == category.Id).Sum(t => t.Total);
                    var sumGross = allItems.Where(t => t.CategoryId == category.Id).Sum(t => t.Total - t.Cost * t.Quantity);
                    var cost = allItems.Where(t => t.CategoryId == category.Id).Sum(t => t.Cost * t.Quantity);

                    // Categories without sales are skipped, so sumTax is never zero in the
                    // divisions below.
                    if (sumTax == 0) continue;

                    // At most one of these two blocks runs, since IsItemPriceWithCdp cannot be
                    // both 0 and 1; either divides sales and gross by 1 + CdpRate.
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 0 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 1 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }

                    // The share is taken after the CDP step, against the undivided totalTotals.
                    // For example 250 of 1000 gives 25.00, but with CdpRate 0.25 the 250 becomes
                    // 200 and the share 20.00.
                    var percent = Math.Round((sumTax / totalTotals * 100), 2, MidpointRounding.AwayFromZero);
                    // Margin is gross over sales; the CDP division cancels out in this ratio.
                    var grossPercent = Math.Round((sumGross / sumTax * 100), 2, MidpointRounding.AwayFromZero);

                    // Row order is name, sales, cost, gross profit, share percent, margin percent.
                    var arr = new List<object>();
                    arr.Add(category.Name);
                    arr.Add(sumTax);
                    arr.Add(cost);
                    arr.Add(sumGross);
                    arr.Add(percent);
                    arr.Add(grossPercent);

                    distinctCategories.Add(category.Id, arr);
                }
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctCategories);

            return finalResult;
        }

        /// <summary>
        /// Same rows as GetCategoriesGrossProfit, grouped by StoreDepartments through each item's
        /// DepartmentId, and returned in a Dictionary keyed by department Id.
        /// </summary>
        public string GetDepartmentGrossProfit()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            select.Where(o => o.PaymentStatus == 1);
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            var totalTotals = allItems.Sum(t => t.Total);
            var distinctDepartment = new Dictionary<string, object>();
            // Skipping the department query when total sales are not positive returns an empty
            // dictionary and avoids dividing by zero.
            if (totalTotals > 0)
            {
                var departments = MySqlORM.DB.Select<StoreDepartments>().ToList();
                foreach (var department in departments)
                {
                    var sumTax = allItems.Where(t => t.DepartmentId == department.Id).Sum(t => t.Total);
                    var sumGross = allItems.Where(t => t.DepartmentId == department.Id).Sum(t => t.Total - t.Cost * t.Quantity);
                    var cost = allItems.Where(t => t.DepartmentId == department.Id).Sum(t => t.Cost * t.Quantity);

                    if (sumTax == 0) continue;

                    // Here the share is computed before the CDP division, so 250 of 1000 gives
                    // 25.00 whatever CdpRate is.
                    var percent = Math.Round((sumTax / totalTotals * 100), 2, MidpointRounding.AwayFromZero);

                    // At most one of the two blocks runs; either divides sales and gross by 1 +
                    // CdpRate when the CDP settings are enabled.
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 0 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 1 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }

                    // Both sums were divided by the same factor, so the margin does not depend on
                    // CdpRate.
                    var grossPercent = Math.Round((sumGross / sumTax * 100), 2, MidpointRounding.AwayFromZero);

                    var arr = new List<object>();
                    arr.Add(department.Name);
                    arr.Add(sumTax);
                    arr.Add(cost);
                    arr.Add(sumGross);
                    arr.Add(percent);
                    arr.Add(grossPercent);

                    // Dictionary.Add throws if two departments share an Id.
                    distinctDepartment.Add(department.Id, arr);
                }
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctDepartment);

            return finalResult;
        }

        /// <summary>
        /// Same rows as GetCategoriesGrossProfit, grouped by supplier: an item belongs to every
        /// supplier it is linked to in MenuItemSupplier. An item with two suppliers therefore adds
        /// its sales to both rows, and the shares can add up to more than 100.
        /// </summary>
        public string GetSupplierGrossProfit()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");

            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            select.Where(o => o.PaymentStatus == 1);
            select.IncludeMany(o => o.Items);

            var response = select.ToList();

            var allItems = new List<OrderItems>();

            foreach (var res in response)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var i in res.Items)
                    {
                        allItems.Add(i);
                    }
                }
            }

            var totalTotals = allItems.Sum(t => t.Total);

            var distinctSupplier = new Hashtable();
            if (totalTotals > 0)
            {
                var suppliers = MySqlORM.DB.Select<InventorySuppliers>().ToList();
                foreach (var supplier in suppliers)
                {
                    // One query per supplier fetches the ItemIds linked to it; with many suppliers
                    // this means many round trips.
                    var itemIdList = MySqlORM.DB.Select<MenuItemSupplier>().Where(m => m.SupplierId == supplier.Id).ToList(i => i.ItemId);

                    // Contains on the fetched list tests each sold item against the supplier's
                    // item Ids in memory.
                    var sumTax = allItems.Where(t => itemIdList.Contains(t.ItemId)).Sum(t => t.Total);
                    var sumGross = allItems.Where(t => itemIdList.Contains(t.ItemId)).Sum(t => t.Total - t.Cost * t.Quantity);
                    var cost = allItems.Where(t => itemIdList.Contains(t.ItemId)).Sum(t => t.Cost * t.Quantity);

                    // Suppliers whose items did not sell are left out, and sumTax stays nonzero
                    // for the margin division.
                    if (sumTax == 0) continue;

                    // At most one of the two CDP blocks applies, because IsItemPriceWithCdp is
                    // compared with 0 and then 1.
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 0 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp == 1 && sumTax > 0)
                    {
                        sumTax /= 1.00M + ParameterCache.CdpRate;
                        sumGross /= 1.00M + ParameterCache.CdpRate;
                    }

                    // The share uses the CDP-adjusted sum against the unadjusted totalTotals, the
                    // same as in the category report.
                    var percent = Math.Round((sumTax / totalTotals * 100), 2, MidpointRounding.AwayFromZero);
                    var grossPercent = Math.Round((sumGross/sumTax * 100), 2, MidpointRounding.AwayFromZero);

                    var arr = new List<object>();
                    arr.Add(supplier.Name);
                    arr.Add(sumTax);
                    arr.Add(cost);
                    arr.Add(sumGross);
                    arr.Add(percent);
                    arr.Add(grossPercent);

                    distinctSupplier.Add(supplier.Id, arr);
                }
            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(distinctSupplier);

            return finalResult;
        }


        /// <summary>
        /// Returns one page of refund summary rows, newest CreatedAt first, using the same page,
        /// perpage and filter rules as GetOrders.
        /// </summary>
        public string GetOrderRefunds()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            int.TryParse(query.Get("page"), out int page);
            int perpage = int.TryParse(query.Get("perpage"), out int perpageValue) ? perpageValue : 10;

            var filterValue = query.Get("filter");
            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var select = MySqlORM.DB.Select<OrderItemRefundSummary>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // Taken before Page, so the total counts every matching refund row.
            select.Count(out var count);

            // Paging applies only when both values are positive; page 0 returns every row.
            if (page > 0 && perpage > 0)
                select.Page(page, perpage);

            select.OrderByDescending(c => c.CreatedAt);
            var response = select.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(response);
        }

        /// <summary>
        /// Lists every department with the count of items, tax sum and total sum from the filtered
        /// orders. Departments with no items get zeros. No PaymentStatus condition is applied here.
        /// </summary>
        public string GetBreakdownByDepartment()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");
            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var departmentList = MySqlORM.DB.Select<StoreDepartments>().ToList();

            // Keys are (Id, Name) pairs, so a department is identified by both values together.
            var response = new Dictionary<KeyValuePair<string, string>, object>();

            

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            var orders = select.ToList();

            var allItems = new List<OrderItems>();

            // Items are loaded with one query per order, so the number of queries grows with the
            // number of matching orders.
            foreach(var order in orders)
            {
                var items = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.Id).ToList();
                allItems.AddRange(items);
            }

            foreach (var department in departmentList)
            {
               // ToList runs the in-memory match once, so Count and the two sums below reuse the
               // same list.
               var items = allItems.Where(i => i.DepartmentId == department.Id).ToList();

                // Array order is item row count, tax sum, total sum; Count counts item rows, not
                // quantities.
                JArray value = new JArray
                {
                    items.Count(),
                    items.Sum(t => t.Tax),
                    items.Sum(t => t.Total)
                };

                // Dictionary.Add throws if two departments share both Id and Name.
                response.Add(new KeyValuePair<string, string>(department.Id, department.Name), value);

            }

            var finalResult = ResponseBuilder.WithRouter(Router).Success(response);

            return finalResult;
        }

        /// <summary>
        /// Same breakdown as GetBreakdownByDepartment, grouped by menu category through each item's
        /// CategoryId.
        /// </summary>
        public string GetBreakdownByCategory()
        {
            DynamicFilterInfo filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);

            var filterValue = query.Get("filter");
            if (filterValue != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

            var categoryList = MySqlORM.DB.Select<MenuCategories>().ToList();

            var response = new Dictionary<KeyValuePair<string, string>, object>();

            var select = MySqlORM.DB.Select<OrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            var orders = select.ToList();

            var allItems = new List<OrderItems>();

            // One query per order loads its items, the same as in the department breakdown.
            foreach (var order in orders)
            {
                var items = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == order.Id).ToList();
                allItems.AddRange(items);
            }

            foreach (var category in categoryList)
            {
                var items = allItems.Where(i => i.CategoryId == category.Id).ToList();

                // Array order is item row count, tax sum, total sum.
                JArray value = new JArray
                {
                    items.Count(),
                    items.Sum(t => t.Tax),
                    items.Sum(t => t.Total)
                };

                // Each key is the category's (Id, Name) pair; adding the same pair twice throws.
                response.Add(new KeyValuePair<string, string>(category.Id, category.Name), value);
            }
            var finalResult = ResponseBuilder.WithRouter(Router).Success(response);
            return finalResult;
        }
    }
}
