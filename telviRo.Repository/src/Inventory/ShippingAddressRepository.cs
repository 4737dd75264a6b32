/*
 * Provides create, read, update and delete operations for inventory shipping addresses, bound to
 * one request. The constructor copies request fields into properties. Each method then runs one
 * FreeSql operation on InventoryShippingAddress through the shared DB and returns the
 * ResponseBuilder's output string. Listing supports page, perpage and a JSON dynamic filter taken
 * from the query string, while Create and UpdateOrCreate both upsert the deserialized body.
 */
using System.Web;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Inventory
{
    public class ShippingAddressRepository
    {
        /// <summary>
        /// Set up once with recall and station in the constructor; each method adds the router
        /// before building a success or error reply.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }

        public string? Data { get; set; }

        public string? Key { get; set; }

        public string? Token { get; set; }

        public string? UserId { get; set; }

        public string? Router { get; set; }

        public string? Parameters { get; set; }

        public bool IsLogin { get; set; }
        public string? StationId { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// Copies the request fields so the methods need no arguments beyond an id; StationId and
        /// Recall default to empty strings before reaching the builder.
        /// </summary>
        public ShippingAddressRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? String.Empty))
                throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        /// <summary>
        /// Returns the address with the given Id, or an error reply when no row matches.
        /// </summary>
        public string GetOne(string id)
        {
            InventoryShippingAddress? revenueCenters = DB.Select<InventoryShippingAddress>().Where(item => item.Id == id).ToOne();
            if (revenueCenters != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(revenueCenters);
            }

            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Returns a page of addresses plus the total count of rows matching the filter.
        /// </summary>
        public string GetAll()
        {
            FreeSql.Internal.Model.DynamicFilterInfo? dynamicFilter = null;
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(Parameters ?? String.Empty);

            // Page 0, or a missing or non-numeric page, means no paging; perpage defaults to 10,
            // so "page=3" alone returns rows 21 to 30.
            int page = int.TryParse(queryParams.Get("page"), out var p) ? p : 0;
            int perpage = int.TryParse(queryParams.Get("perpage"), out var n) ? n : 10;
            string? filter = queryParams.Get("filter");
            if (filter != null)
                dynamicFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter);

            var dataQuery = DB.Select<InventoryShippingAddress>();
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                dataQuery.WhereDynamicFilter(dynamicFilter);
            }
            // Counted before paging, so the total covers every filtered row.
            dataQuery.Count(out var count);
            if (page > 0 && perpage > 0)
                dataQuery.Page(page, perpage);
            dataQuery.OrderByDescending(c=>c.Id);
            var outlets = dataQuery.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(outlets);
        }

        /// <summary>
        /// Saves through InsertOrUpdate, so a body carrying an existing Id updates that row instead
        /// of adding one; it behaves the same as UpdateOrCreate.
        /// </summary>
        public string Create()
        {
            var shippingAddress = SerializeData.DeserializeObject<InventoryShippingAddress>(Data);
            var revenueCenters = DB.GetRepository<InventoryShippingAddress>().InsertOrUpdate(shippingAddress);

            if (revenueCenters != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(revenueCenters);
            }

            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Updates the row matching the body's primary key; an unknown Id affects no rows and
        /// returns an error, and on success the payload is the affected-row count.
        /// </summary>
        public string Update()
        {
            var shippingAddress = SerializeData.DeserializeObject<InventoryShippingAddress>(Data);
            var response = DB.Update<InventoryShippingAddress>().SetSource(shippingAddress).ExecuteAffrows();
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            var shippingAddress = SerializeData.DeserializeObject<InventoryShippingAddress>(Data);
            var revenueCenters = DB.GetRepository<InventoryShippingAddress>().InsertOrUpdate(shippingAddress);

            if (revenueCenters != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(revenueCenters);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Success depends on at least one row being deleted, and the reply echoes the id.
        /// </summary>
        public string Remove(string id)
        {
            int response = DB.Delete<InventoryShippingAddress>()
                .Where(item => item.Id == id).ExecuteAffrows();
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }
}
