/*
 * Serves create, read, update and delete calls on LotteryVendors rows for one request. The
 * constructor copies the request fields and prepares a ResponseBuilder with recall and station.
 * GetAll reads page, perpage and an optional JSON filter from the Parameters query string and
 * returns one ordered page plus the total match count. The write methods save the posted vendor
 * directly, without transactions and without stamping station or user. Each result goes back
 * through Success, or through Error when nothing was found or changed.
 */
using System.Collections.Specialized;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Lottery
{
    public class LotteryVendorRepository
    {
        /// <summary>
        /// Prepared in the constructor; methods add only the router before producing the response.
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
        
        public List<string> IgnoreLogin { get; set; } = new();

        public LotteryVendorRepository(RequestModel request)
        {
            // Checked with IsLogin false and IgnoreLogin empty, so construction does not throw
            // from this line.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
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

        public string GetOne(string? id)
        {
            // A null from ToOne, meaning no vendor with this id, gives "Get Item Failed".
            var response = MySqlORM.DB.Select<LotteryVendors>().Where(item => item.Id == id).ToOne();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }
        
        public string GetAll()
        {
            DynamicFilterInfo? dynamicFilter = null;
            NameValueCollection queryParameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // Non-numeric or absent values fall back to page 0, which means no paging, and to 10
            // per page.
            int page = int.TryParse(queryParameters.Get("page"), out var currentPage) ? currentPage : 0;
            int perpage = int.TryParse(queryParameters.Get("perpage"), out var currentPerPage) ? currentPerPage : 10;
            string? filterString = queryParameters.Get("filter");
            // The filter parameter must hold DynamicFilterInfo JSON; an absent parameter leaves
            // dynamicFilter null and the query unfiltered.
            if (filterString != null) dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);

            var query = MySqlORM.DB.Select<LotteryVendors>();
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                query.WhereDynamicFilter(dynamicFilter);
            }

            // Total is counted before paging, so it reflects every vendor matching the filter; for
            // example, 45 matches with page=3 and perpage=20 return rows 41 to 45 and total 45.
            query.Count(out long total);
            if (page > 0 && perpage > 0) query.Page(page, perpage);
            query.OrderByDescending(c => c.Id);
            List<LotteryVendors> response = query.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(total).Success(response);
        }
        public string Create()
        {
            LotteryVendors body = SerializeData.DeserializeObject<LotteryVendors>(Data);
            // InsertOrUpdate picks insert or update from the primary key, so Create and
            // UpdateOrCreate save the same way.
            LotteryVendors response = MySqlORM.DB.GetRepository<LotteryVendors>().InsertOrUpdate(body);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }
        public string Update()
        {
            LotteryVendors body = SerializeData.DeserializeObject<LotteryVendors>(Data);
            // Writes the body's columns to the row with the same key; Success carries the
            // affected-row count, and zero rows give "Update Failed".
            var response = MySqlORM.DB.Update<LotteryVendors>()
                .SetSource(body).ExecuteAffrows();
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            LotteryVendors body = SerializeData.DeserializeObject<LotteryVendors>(Data);
            LotteryVendors response = MySqlORM.DB.GetRepository<LotteryVendors>().InsertOrUpdate(body);
            
             
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string? id)
        {
            // A delete that affects no row reports "Remove Failed"; otherwise the id is returned.
            var response = MySqlORM.DB.Delete<LotteryVendors>()
                .Where(item => item.Id == id).ExecuteAffrows();
            
            
             
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

    }
}
