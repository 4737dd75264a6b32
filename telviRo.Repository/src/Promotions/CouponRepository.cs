/*
 * Serves coupon records for one request. The constructor copies the request's body, query string,
 * router and station into properties and prepares a response builder. Each public method then
 * reads those properties, runs FreeSql queries against CouponLists and CouponItems, and returns
 * the string built by that builder. Create, Update and UpdateOrCreate turn the body into a
 * CouponModel and store its Period and RuleDetail as JSON text, PushItem and RemoveItem work on
 * lists of coupon items, and Remove deletes a coupon together with its items. Because every method
 * reads state set in the constructor, an instance belongs to the request it was built from.
 */
using Pos.Common;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Web;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using DB = telviRo.Common.DB;

namespace telviRo.Repository.Promotions
{
    public class CouponRepository
    {
        /// <summary>
        /// Shared by all methods: recall and station are fixed once in the constructor, and each
        /// method adds the router before calling Success or Error.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body text; Create, Update, UpdateOrCreate, PushItem and RemoveItem
        /// deserialize it.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        /// <summary>
        /// Query-string text that GetAll parses for page, perpage and filter.
        /// </summary>
        public string? Parameters { get; set; }
        public string? Recall { get; set; }
        public string StationId { get; set; }
        public bool IsLogin { get; set; } = false;
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public CouponRepository(RequestModel request)
        {
            if (IsLogin == false && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // Set to an empty string when the request has none, so the builder never receives
            // null.
            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        /// <summary>
        /// Loads one coupon by Id in a single query with nested includes: its items, and for each
        /// item its menu item and SKU. An unknown Id yields the "Get Item Failed" error.
        /// </summary>
        public string GetOne(string id)
        {

            var columns = DB.MySqlORM.DB.Select<CouponLists>().Where(item => item.Id == id)
                .IncludeMany(item => item.CouponItem,
                then => then.Include(item => item.MenuItem).Include(sku => sku.MenuItemSku));

            var item = columns.ToOne();
            if (item is not null)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(item);
            }
            else
                return ResponseBuilder
                   .WithRouter(Router)
                   .Error("Get Item Failed");
        }

        /// <summary>
        /// Lists coupons ordered by Id descending. Without a positive page, every matching row is
        /// returned; perpage defaults to 10 but only matters once page is set. Example:
        /// "page=2&amp;perpage=10" returns the second block of ten, since FreeSql numbers pages
        /// from 1.
        /// </summary>
        public string GetAll()
        {
            DynamicFilterInfo? dynamicFilter = null;

            NameValueCollection queryString = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            int page = int.TryParse(queryString.Get("page"), out int p) ? p : 0;
            int perPage = int.TryParse(queryString.Get("perpage"), out int pp) ? pp : 10;
            string? filter = queryString.Get("filter");
            // filter is a JSON DynamicFilterInfo; it is applied only when its Filters list is not
            // empty.
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var columns = DB.MySqlORM.DB.Select<CouponLists>();

            if (dynamicFilter is not null && dynamicFilter.Filters.Count > 0)
            {
                columns.WhereDynamicFilter(dynamicFilter);
            }

            // Counted before paging, so the total reports all matching rows rather than only the
            // page returned.
            var total = 0L;
            columns.Count(out total);

            if (page > 0 && perPage > 0)
                columns.Page(page, perPage);
            columns.OrderByDescending(c => c.Id);

            var alls = columns.ToList();

            return ResponseBuilder
                    .WithRouter(Router)
                    .WithTotal(total)
                    .Success(alls);
        }

        /// <summary>
        /// Inserts a new coupon; a body without RuleDetail is rejected before anything is written.
        /// </summary>
        public string Create()
        {
            var model = SerializeData.DeserializeObject<CouponModel>(Data);
            if (model.RuleDetail is null)
                return ResponseBuilder
                  .WithRouter(Router)
                  .Error("Create Failed");

            // A code is generated on every call but used only when the body's Code is null or
            // empty.
            Options option = new Options();
            var codeBuilder = new CouponCodeBuilder();
            var json = codeBuilder.Generate(option);

            var item = new CouponLists
            {
                Id = model.Id,
                Code = string.IsNullOrEmpty(model.Code) ? json : model.Code,
                Period = JsonConvert.SerializeObject(model.Period),
                Title = model.Title,
                Type = model.Type,
                ExtraType = model.ExtraType,
                StartDate = model.StartDate,
                ExpiredDate = model.ExpiredDate,
                Status = model.Status,
                RuleDetail = JsonConvert.SerializeObject(model.RuleDetail),
            };
            // Any exception from the insert is reported as the generic "Create Failed" error.
            try
            {
                var response = DB.MySqlORM.DB.GetRepository<CouponLists>().Insert(item);
                // Returns the built entity rather than the insert result, so the caller sees the
                // code that was stored, including a generated one.
                return ResponseBuilder
                  .WithRouter(Router)
                  .Success(item);
            }
            catch
            {
                return ResponseBuilder
                  .WithRouter(Router)
                  .Error("Create Failed");
            }
        }

        /// <summary>
        /// Upserts a coupon. Unlike UpdateOrCreate, when the body's Code is empty it keeps the
        /// stored code by reading Code from the existing row with the same Id; if no such row
        /// exists, the lookup yields no code.
        /// </summary>
        public string Update()
        {
            var model = SerializeData.DeserializeObject<CouponModel>(Data);
            if (model.RuleDetail is null)
                return ResponseBuilder
                  .WithRouter(Router)
                  .Error("Update Failed");
            var item = new CouponLists
            {
                Id = model.Id,
                Code = string.IsNullOrEmpty(model.Code) ? DB.MySqlORM.DB.Select<CouponLists>().Where(c => c.Id == model.Id).ToOne(c => c.Code) : model.Code,
                Period = JsonConvert.SerializeObject(model.Period),
                Title = model.Title,
                Type = model.Type,
                ExtraType = model.ExtraType,
                StartDate = model.StartDate,
                ExpiredDate = model.ExpiredDate,
                Status = model.Status,
                RuleDetail = JsonConvert.SerializeObject(model.RuleDetail),
            };
            try
            {
                // InsertOrUpdate inserts when no row has this primary key and updates the row
                // otherwise.
                var response = DB.MySqlORM.DB.GetRepository<CouponLists>().InsertOrUpdate(item);
                return ResponseBuilder
                .WithRouter(Router)
                .Success(response);
            }
            catch
            {
                return ResponseBuilder
                      .WithRouter(Router)
                      .Error("Update Failed");
            }
        }


        /// <summary>
        /// Performs the same upsert as Update, but an empty Code is replaced by a freshly generated
        /// one, so an existing coupon sent without a code receives a new code.
        /// </summary>
        public string UpdateOrCreate()
        {
            var model = SerializeData.DeserializeObject<CouponModel>(Data);
            if (model.RuleDetail is null)
                return ResponseBuilder
                      .WithRouter(Router)
                      .Error("Update Failed");

            Options option = new Options();
            var codeBuilder = new CouponCodeBuilder();
            var json = codeBuilder.Generate(option);

            var item = new CouponLists
            {
                Id = model.Id,
                Code = string.IsNullOrEmpty(model.Code) ? json : model.Code,
                Period = JsonConvert.SerializeObject(model.Period),
                Title = model.Title,
                Type = model.Type,
                ExtraType = model.ExtraType,
                StartDate = model.StartDate,
                ExpiredDate = model.ExpiredDate,
                Status = model.Status,
                RuleDetail = JsonConvert.SerializeObject(model.RuleDetail),
            };
            try
            {
                var response = DB.MySqlORM.DB.GetRepository<CouponLists>().InsertOrUpdate(item);
                return ResponseBuilder
                .WithRouter(Router)
                .Success(response);
            }
            catch
            {
                return ResponseBuilder
                      .WithRouter(Router)
                      .Error("Update Failed");
            }
        }

        /// <summary>
        /// Upserts each coupon item in the body and returns the items with their menu item and SKU
        /// filled in, so the response carries the linked records. Entries without ItemId are
        /// skipped and left out of the result.
        /// </summary>
        public string PushItem()
        {
            var response = SerializeData.DeserializeObject<List<CouponItems>>(Data);
            if (response is not null)
            {
                var currents = new List<CouponItems>();
                foreach (var res in response)
                {
                    if (res.ItemId is null)
                        continue;
                    // Each row is written on its own without a transaction, so rows saved before a
                    // failing entry stay saved, and the exception reaches the caller.
                    var item = DB.MySqlORM.DB.GetRepository<CouponItems>().InsertOrUpdate(res);
                    // Both lookups use the stored item's keys; a missing menu item or SKU leaves
                    // that property null.
                    item.MenuItem = DB.MySqlORM.DB.Select<MenuItems>(item.ItemId).ToOne();
                    item.MenuItemSku = DB.MySqlORM.DB.Select<MenuItemSku>(item.SkuId).ToOne();
                    currents.Add(item);
                }

                return ResponseBuilder
                .WithRouter(Router)
                .Success(currents);
            }
            else
                return ResponseBuilder
                    .WithRouter(Router)
                    .Error("Update Failed");

        }

        /// <summary>
        /// Deletes the coupon items matching each entry in the body. Only the fields an entry
        /// carries become conditions, combined with AND. Example: {CouponId:"c1", ItemId:"m5"}
        /// removes every row of coupon c1 for menu item m5, whatever its Id. Success is returned
        /// regardless of how many rows were deleted.
        /// </summary>
        public string RemoveItem()
        {
            var response = SerializeData.DeserializeObject<List<CouponItems>>(Data);
            if (response is not null)
            {
                foreach (var myItem in response)
                {
                    DB.MySqlORM.DB.Delete<CouponItems>()
                    .WhereIf(myItem.Id is not null, item => item.Id == myItem.Id)
                    .WhereIf(myItem.CouponId is not null, item => item.CouponId == myItem.CouponId)
                    .WhereIf(myItem.ItemId is not null, item => item.ItemId == myItem.ItemId)
                    .ExecuteAffrows();
                }

                return ResponseBuilder
                .WithRouter(Router)
                .Success(null);
            }
            else
                return ResponseBuilder
                    .WithRouter(Router)
                    .Error("Update Failed");
        }

        /// <summary>
        /// Deletes the coupon and all its items in one transaction, so an error rolls back both
        /// deletes and items are not left pointing at a removed coupon. Only the coupon row count
        /// decides the result: an unknown id still runs the item delete and returns "Remove
        /// Failed".
        /// </summary>
        public string Remove(string id)
        {
            int response = 0;
            DB.MySqlORM.DB.Transaction(() =>
            {
                response = DB.MySqlORM.DB.Delete<CouponLists>().Where(item => item.Id == id).ExecuteAffrows();
                DB.MySqlORM.DB.Delete<CouponItems>().Where(item => item.CouponId == id).ExecuteAffrows();
            });

            if (response > 0)
            {
                return ResponseBuilder
                    .WithRouter(Router)
                    .Success(id);
            }
            else
                return ResponseBuilder
                     .WithRouter(Router)
                     .Error("Remove Failed");

        }

    }
}
