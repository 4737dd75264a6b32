/*
 * Serves read-only lookups of loyalty customers from the MySQL database through FreeSql and
 * returns each result as a response string. The constructor copies the request values and prepares
 * a ResponseBuilder with the recall and station. Each query method then adds the Router and
 * produces a success or error response. The listing methods read paging and filter settings from
 * the URL-style Parameters string.
 */
using System;
using System.Collections.Specialized;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using FreeSql.Internal.Model;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.Loyalty
{
    public class CustomerRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string Recall { get; set; }
        public string StationId { get; set; }

        public bool IsLogin { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public CustomerRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A missing StationId or Recall becomes an empty string, so the builder never receives
            // null.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        /// <summary>
        /// Looks up a customer by Id. ToOne yields null when no row matches, which leads to the
        /// "Get Item Failed" error.
        /// </summary>
        public string GetOne(string id)
        {
            LoyaltyCustomers item = MySqlORM.DB.Select<LoyaltyCustomers>().Where(item => item.Id == id).ToOne();
            if (item != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(item);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Parses Parameters such as "page=2&amp;perpage=10&amp;filter={...}". A missing or
        /// non-numeric page gives 0, which turns paging off and returns every matching row; perpage
        /// falls back to 10.
        /// </summary>
        public string GetAll()
        {
            DynamicFilterInfo f = null;
            NameValueCollection queries = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var p = queries.Get("page");
            var page = int.TryParse(p, out int pageNum) ? pageNum : 0;
            var pp = queries.Get("perpage");
            var perpage = int.TryParse(pp, out int perpageNum) ? perpageNum : 10;
            var filter = queries.Get("filter");
            // The filter is JSON for a FreeSql DynamicFilterInfo and is applied only when it holds
            // at least one condition.
            if (filter != null) f = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var select = MySqlORM.DB.Select<LoyaltyCustomers>();
            if (f != null && f.Filters.Count > 0)
            {
                select.WhereDynamicFilter(f);
            }
            long count;
            // The count is taken after filtering but before paging, so the total covers every
            // match: with page=2 and perpage=10, rows 11 to 20 return while the total may be
            // larger.
            select.Count(out count);
            if (page > 0 && perpage > 0) select.Page(page, perpage);
            select.OrderByDescending(c => c.Id);
            var items = select.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(items);
        }
        /// <summary>
        /// Works like GetOne but matches on MemberId; if several rows share it, ToOne returns only
        /// one.
        /// </summary>
        public string GetByMemberId(string id)
        {
            LoyaltyCustomers item = MySqlORM.DB.Select<LoyaltyCustomers>().Where(item => item.MemberId == id).ToOne();
            if (item != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(item);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetOrderByCustomer()
        {
            DynamicFilterInfo f = null;
            var queries = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var filter = queries.Get("filter");
            if (filter != null) f = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var select = MySqlORM.DB.Select<OrderLists>();
            if (f != null && f.Filters.Count > 0)
            {
                select.WhereDynamicFilter(f);
            }

            var orders = select.ToList();
            // Every customer is loaded whatever the filter says, so the filter narrows which
            // orders are summed, not which customers appear.
            var customers = MySqlORM.DB.Select<LoyaltyCustomers>().ToList();
            var resultList = new List<List<object>>();
            if (customers != null)
            {
                foreach (var customer in customers)
                {
                    // Matching runs in memory on CustomerId, so a customer with no orders still
                    // appears, with both sums 0.
                    var itemOrders =  orders.Where(o => o.CustomerId == customer.Id).ToList();
                    List<object> result = new List<object>();
                    // Each entry is [customer, sum of Total, sum of Tax]; orders with totals 50
                    // and 30 and taxes 5 and 3 give [customer, 80, 8].
                    result.Add(customer);
                    result.Add(itemOrders.Sum(t => t.Total));
                    result.Add(itemOrders.Sum(t => t.Tax));
                    resultList.Add(result);
                }
                return ResponseBuilder.WithRouter(Router).Success(resultList);
            }
            else
            {
                return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
            }

        }
    }
}
