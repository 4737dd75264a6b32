/*
 * Builds brand sales reports as JSON strings. The constructor copies the request's key, token,
 * route, query parameters, user and station into properties, and seeds one ResponseBuilder with
 * the recall and station values; the report methods later read Parameters and Router from that
 * state. GetBrandSummary loads all brands and menu items, reads the order items narrowed by an
 * optional JSON dynamic filter from the query string, and totals tax, quantity, discount and total
 * for each brand and menu item pair. GetBrandItems lists each brand's menu items. Both return the
 * builder's success output with the router attached.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using telviRo.Repository.Common;
using FreeSql;
using FreeSql.Internal.Model;

namespace telviRo.Repository.Reports.Inventory
{
    /// <summary>
    /// 品牌销售报表
    /// </summary>
    public class ReportBrandRepository
    {
        /// <summary>
        /// 响应构造器
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }

        /// <summary>
        /// 接口数据
        /// </summary>
        public string? Data { get; set; }
        /// <summary>
        /// 密钥
        /// </summary>
        public string? Key { get; set; }
        /// <summary>
        /// token
        /// </summary>
        public string? Token { get; set; }

        /// <summary>
        /// UserId
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// app路由
        /// </summary>
        public string Router { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public string? Parameters { get; set; }

        /// <summary>
        ///召回标识
        /// </summary>
        public string? Recall { get; set; }
        /// <summary>
        ///终端号
        /// </summary>
        public string? StationId { get; set; }

        /// <summary>
        /// 是否登陆
        /// </summary>
        public bool IsLogin { get; set; }

        /// <summary>
        /// 忽略登陆的API
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="request">请求</param>
        /// <exception cref="InvalidOperationException"></exception>
        public ReportBrandRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            // Body may be null, in which case Data stays null rather than becoming an empty
            // string.
            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            // StationId is normalized to an empty string so SetStation below always receives a
            // non-null value.
            this.StationId = request.StationId ?? string.Empty;

            // The builder is created once per instance here and reused by every report method of
            // this instance.
            this.ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(this.StationId);
        }

        #region 

        public string GetBrandSummary()
        {

            DynamicFilterInfo? filter = null;
            // Parameters is parsed as a URL query string, and only its filter key is used; it
            // holds a JSON dynamic filter, and a missing key becomes an empty string.
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            if (queryData != null)
            {
                // Newtonsoft.Json turns an empty string into null, which leaves the order item
                // query unfiltered.
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }

            var brands = MySqlORM.DB.Select<SettingBrand>().ToList();
            if (brands == null)
            {
                brands = new List<SettingBrand>();
            }
            // A catch-all brand with an empty Id is appended so order items whose BrandId is empty
            // still get a bucket; its result key becomes "-Other".
            SettingBrand t = new SettingBrand();
            t.Id = "";
            t.Name = "Other";
            brands.Add(t);

            var select = MySqlORM.DB.Select<OrderItems>();
            // The filter narrows only the order items in SQL, while brands and menu items are
            // always loaded in full.
            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            // All matching order items are loaded once and then grouped in memory by the loops
            // below.
            var list = select.ToList();

            var result = new Dictionary<string, object>();

            var categoryss = MySqlORM.DB.Select<MenuItems>().ToList();

            foreach (var brand in brands)
            {
                //每个类别对应的订单分类菜品
                var categos = categoryss.Where(c => c.BrandId == brand.Id);
                var categorys = categos.ToList();
                if (categorys == null)
                {
                    categorys = new List<MenuItems>();
                }
                // Each brand also gets an Other menu entry with an empty Id, which collects that
                // brand's order items whose ItemId is empty.
                MenuItems ti = new MenuItems();
                ti.Id = "";
                ti.Status = 1;
                ti.Name = "Other";
                categorys.Add(ti);
                var menus = new Dictionary<string, object>();


                foreach (var category in categorys)
                {
                    var dict = new Dictionary<string, decimal>();
                    // Order items are matched on both BrandId and ItemId, so each menu item's
                    // figures cover only that brand, and every sum is 0 when nothing matches.
                    // Example: two matching rows with Quantity 2 and 3 give a Quantity of 5.
                    dict.Add("Tax", list.Where(c => c.BrandId == brand.Id).Where(c => c.ItemId == category.Id).Sum(i => i.Tax));
                    dict.Add("Quantity", list.Where(c => c.BrandId == brand.Id).Where(c => c.ItemId == category.Id).Sum(i => i.Quantity));
                    dict.Add("ItemDiscount", list.Where(c => c.BrandId == brand.Id).Where(c => c.ItemId == category.Id).Sum(i => i.Discount));
                    dict.Add("Total", list.Where(c => c.BrandId == brand.Id).Where(c => c.ItemId == category.Id).Sum(i => i.Total));
                    // Keys take the form Id-Name; if two menu items of one brand share the same Id
                    // and Name, Add throws.
                    menus.Add(category.Id + "-" + category.Name, dict);
                }
                // Each brand maps to its dictionary of menu item figures, keyed Id-Name, so a
                // repeated brand key also makes Add throw.
                result.Add(brand.Id+"-"+brand.Name, menus);
            }

            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
            return jsonResponse;
        }

        public string GetBrandItems()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            if (queryData != null)
            {
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }

            // No Other brand is added here, unlike in GetBrandSummary, so only brands stored in
            // the table appear.
            var brands = MySqlORM.DB.Select<SettingBrand>().ToList();

            var result = new Dictionary<string, object>();
            foreach (var brand in brands)
            {
                var select = MySqlORM.DB.Select<OrderItems>();
                if (filter != null && filter.Filters.Count > 0)
                {
                    select.WhereDynamicFilter(filter);
                }
                var list = select.ToList();
                // Menu items are fetched per brand with their own query on BrandId, and the
                // query-string filter does not apply to them.
                var categorys = MySqlORM.DB.Select<MenuItems>().Where(i => i.BrandId == brand.Id).ToList();

                // Each entry maps a brand's Id-Name to its full menu item rows, and a brand with
                // no menu items maps to an empty list.
                result.Add(brand.Id+"-"+brand.Name,categorys);
            }

            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
            return jsonResponse;
        }


        #endregion

    }
}
