/*
 * Serves create, read, update, delete and search requests for loyalty customer records. The
 * constructor copies one RequestModel's body, query string, router and station into properties and
 * prepares a ResponseBuilder. Each public method then reads those properties, runs FreeSql queries
 * through the shared DB instance and returns the builder's string result. Writes take the customer
 * from the JSON body, single reads and deletes take an id argument, and list queries take paging
 * and a dynamic filter from the query string. Each method reports success or a fixed error message
 * through the same builder, tagged with the request's router.
 */
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using FreeSql;
using FreeSql.Internal.Model;
using telviRo.Repository.Common;
using telviRo.Entity;
using telviRo.Model;
using Newtonsoft.Json;
using System.Web;

namespace telviRo.Repository.Loyalty
{
    /// <summary>
    /// One instance serves one request; its properties are filled once in the constructor and read
    /// by the API methods.
    /// </summary>
    public class CustomerRepository
    {
        #region Variables
        /// <summary>
        /// Created in the constructor with the request's recall value and station; each method adds
        /// the router and then calls Success or Error, whose string is the method's return value.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; } = default!;

        /// <summary>
        /// Request body as a string; it is null when the request has no body, and the write methods
        /// deserialize the customer from it.
        /// </summary>
        public string Data { get; set; } = default!;

        public string Key { get; set; } = default!;

        public string Token { get; set; } = default!;

        public string UserId { get; set; } = default!;

        public string Router { get; set; } = default!;

        /// <summary>
        /// Raw query string that GetAll and SearchMember parse for page, perpage and filter.
        /// </summary>
        public string Parameters { get; set; } = default!;

        public bool IsLogin { get; set; } = false;

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public string StationId { get; set; } = default!;

        #endregion

        public CustomerRepository(RequestModel request)
        {
            // Runs before any property is set from the request, so IsLogin and IgnoreLogin still
            // hold their initializers, false and an empty list, when checked.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");

            Data = request.Body?.ToString()!;
            Key = request.Key!;
            Token = request.Token!;
            Router = request.Router!;
            Parameters = request.Parameters!;
            UserId = request.UserId!;

            // Station falls back to an empty string rather than null, so the builder always
            // receives a string.
            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        #region APIs
        public string GetOne(string id)
        {
            // ToOne returns null when no row has this id, which selects the error branch.
            var itemGet = DB.Select<LoyaltyCustomers>()
                .Where(item => item.Id == id)
                .ToOne();

            if (itemGet != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(itemGet);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Get Item Failed");
        }

        public string GetAll()
        {
            DynamicFilterInfo? dyFilter = null;

            // Parameters is a query string such as page=2&perpage=10&filter=...; a missing or
            // unparsable page falls back to 0 and perpage to 10.
            var queryString = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var page = int.TryParse(queryString.Get("page"), out int pageOut) ? pageOut : 0;
            var perpage = int.TryParse(queryString.Get("perpage"), out int perpageOut) ? perpageOut : 10;
            var filter = queryString.Get("filter");
            // The filter value is JSON for FreeSql's DynamicFilterInfo; a filter whose Filters
            // list is empty is ignored below.
            if (filter != null) dyFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var customerList = DB.Select<LoyaltyCustomers>();

            if (dyFilter != null && dyFilter.Filters.Count > 0)
            {
                customerList.WhereDynamicFilter(dyFilter);
            }

            // Counts the filtered rows before paging is added, so total is the size of the whole
            // match, not of the returned page.
            customerList.Count(out var total);

            // Paging is applied only when both values are positive; with the default page of 0
            // every matching row is returned. Example: page=2, perpage=10 yields rows 11 to 20 of
            // the ordered result.
            if (page > 0 && perpage > 0) customerList.Page(page, perpage);

            // The query runs only at ToList, so this newest-id-first order applies to all matching
            // rows before the page is cut.
            customerList.OrderByDescending(c => c.Id);

            var items = customerList.ToList();

            return ResponseBuilder
                .WithRouter(Router)
                .WithTotal(total)
                .Success(items);
        }

        public string Create()
        {
            var createItem = SerializeData.DeserializeObject<LoyaltyCustomers>(Data);

            // A missing member id is filled from the local clock as 14 digits, year down to
            // second.
            if (string.IsNullOrEmpty(createItem.MemberId)) createItem.MemberId = DateTime.Now.ToString("yyyyMMddHHmmss");

            // InsertOrUpdate inserts when the primary key is not found and updates the existing
            // row otherwise, returning the saved entity.
            var addedItem = DB.GetRepository<LoyaltyCustomers>().InsertOrUpdate(createItem);

            if (addedItem != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(addedItem);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Create Failed");
        }

        public string Update()
        {
            var itemModel = SerializeData.DeserializeObject<LoyaltyCustomers>(Data);

            if (string.IsNullOrEmpty(itemModel.MemberId)) itemModel.MemberId = DateTime.Now.ToString("yyyyMMddHHmmss");

            // SetSource matches the row by the entity's primary key and writes its columns; the
            // affected-row count decides success, so an unknown id yields the error.
            var updateRows = DB.Update<LoyaltyCustomers>()
                .SetSource(itemModel)
                .ExecuteAffrows();

            if (updateRows > 0)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(updateRows);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            // Same steps as Create, including the generated member id; only the error text
            // differs.
            var updateCreateItem = SerializeData.DeserializeObject<LoyaltyCustomers>(Data);

            if (string.IsNullOrEmpty(updateCreateItem.MemberId)) updateCreateItem.MemberId = DateTime.Now.ToString("yyyyMMddHHmmss");

            var data = DB.GetRepository<LoyaltyCustomers>().InsertOrUpdate(updateCreateItem);

            if (data != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(data);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // On success the response carries the requested id rather than the row count.
            var removeRows = DB.Delete<LoyaltyCustomers>()
                .Where(item => item.Id == id)
                .ExecuteAffrows();

            if (removeRows > 0)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(id);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Remove Failed");
        }
        #endregion

        #region Loyalty APIs
        public string GetByMemberId(string id)
        {
            // Looks up by MemberId instead of the primary key; if several rows share a member id,
            // ToOne returns just one of them.
            var itemGet = DB.Select<LoyaltyCustomers>()
                .Where(item => item.MemberId == id)
                .ToOne();

            if (itemGet != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(itemGet);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Get Item Failed");
        }

        /// <summary>
        /// Same filtering, paging and ordering as GetAll, but the response carries no total.
        /// </summary>
        public string SearchMember()
        {
            DynamicFilterInfo? dyFilter = null;

            var queryString = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var page = int.TryParse(queryString.Get("page"), out int pageOut) ? pageOut : 0;
            var perpage = int.TryParse(queryString.Get("perpage"), out int perpageOut) ? perpageOut : 10;
            var filter = queryString.Get("filter");
            if (filter != null) dyFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var customerSearch = DB.Select<LoyaltyCustomers>();

            if (dyFilter != null && dyFilter.Filters.Count > 0)
            {
                customerSearch.WhereDynamicFilter(dyFilter);
            }

            customerSearch.Count(out var total);

            if (page > 0 && perpage > 0) customerSearch.Page(page, perpage);

            customerSearch.OrderByDescending(c => c.Id);

            var items = customerSearch.ToList();

            if (items != null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(items);
            }
            return ResponseBuilder
                .WithRouter(Router)
                .Error("Get Item Failed");
        }
        #endregion
    }
}
