/*
 * Handles cashback item records for one request. The constructor copies the request's body, query
 * string, router, user and station, and sets the recall value and station on a response builder.
 * Each method then reads or writes OrderCashbackItems rows through the shared MySqlORM instance
 * and returns the builder's string. GetItemRate works out a single amount from an item's Value,
 * Rate and Type. The other methods cover a lookup, a filtered paged listing, and create, update
 * and delete.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using telviRo.Common.Helper;
using telviRo.Model;
using telviRo.Repository.Common;
using DB = telviRo.Common.DB;
using telviRo.Entity;
using FreeSql;

namespace telviRo.Repository.Orders;

public class OrderCashbackItemRepository
{
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string? Parameters { get; set; }
    public string Recall { get; set; }
    public string StationId { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public bool IsLogin { get; set; }

    public OrderCashbackItemRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        this.Data = request.Body?.ToString();
        this.Key = request.Key;
        this.Token = request.Token;
        this.Router = request.Router;
        this.Parameters = request.Parameters;
        this.UserId = request.UserId;
        this.StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
    }

    /// <summary>
    /// 获取单个
    /// </summary>
    /// <returns></returns>
    public string GetOne(string id)
    {
        // ToOne yields null when no row has this id, and that becomes an error response.
        var orderCashback = DB.MySqlORM.DB.Select<OrderCashbackItems>().Where(item => item.Id == id).ToOne();
        if (orderCashback != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(orderCashback, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Get Item Failed");
    }

    /// <summary>
    /// 获取单个
    /// </summary>
    /// <returns></returns>
    public string GetItemRate(string id)
    {
        // This is the same lookup as GetOne, but the reply holds only the item's Name and a
        // computed Amount.
        var orderCashback = DB.MySqlORM.DB.Select<OrderCashbackItems>().Where(item => item.Id == id).ToOne();
        if (orderCashback != null)
        {
            // Amount stays 0 for any Type other than 1 or 2.
            decimal Amount = 0;
            // Type 1 adds Rate as a fixed amount: Value 200 and Rate 5 give 205. Value and Rate
            // must be non-null here, because .Value on an empty nullable throws.
            if (orderCashback.Type == 1) Amount = orderCashback.Value.Value + orderCashback.Rate.Value;
            // Type 2 treats Rate as a percentage of Value: Value 200 and Rate 5 give 200 + 200 × 5
            // × 0.01 = 210.
            if (orderCashback.Type == 2) Amount = orderCashback.Value.Value + (orderCashback.Value.Value * orderCashback.Rate.Value * (decimal)0.01);
            var json = new Dictionary<string, object>();
            json["Name"] = orderCashback.Name;
            json["Amount"] = Amount;
            return this.ResponseBuilder.WithRouter(this.Router).Success(json, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Get Item Failed");
    }


    /// <summary>
    /// 获取所有
    /// </summary>
    /// <returns></returns>
    public string GetAll()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        // A null Parameters parses as an empty query, which leaves page at 0 and applies no
        // filter.
        var query_params = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        int.TryParse(query_params.Get("page"), out int page);
        // perpage falls back to 10 when it is missing or non-numeric. It takes effect only if page
        // is above 0, so a request without page returns every filtered row.
        int perpage = int.TryParse(query_params.Get("perpage"), out int parsedPerpage) ? parsedPerpage : 10;

        string str = query_params.Get("filter");
        if (str != null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(str);

        var orders = DB.MySqlORM.DB.Select<OrderCashbackItems>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            orders.WhereDynamicFilter(dynamicFilterInfo);
        }
        // Counted before Page, so total is the filtered row count across all pages, not the size
        // of this page.
        orders.Count(out var total);
        if (page > 0 && perpage > 0)
            orders.Page(page, perpage);
        orders.OrderByDescending(c => c.Id);
        List<OrderCashbackItems> items = orders.ToList();
        return this.ResponseBuilder.WithRouter(this.Router)
                                .WithTotal(total)
                                .Success(items, "", 0);
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <returns></returns>
    public string Create()
    {
        var model = SerializeData.DeserializeObject<OrderCashbackItems>(Data);
        // InsertOrUpdate inserts when no row has the model's primary key and updates it otherwise,
        // so Create acts the same as UpdateOrCreate.
        var item = DB.MySqlORM.DB.GetRepository<OrderCashbackItems>().InsertOrUpdate(model);
        if (item != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(item, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
    }

    /// <summary>
    /// 更新
    /// </summary>
    /// <returns></returns>
    public string Update()
    {
        var model = SerializeData.DeserializeObject<OrderCashbackItems>(Data);
        // SetSource updates the row that matches the model's primary key and never inserts. The
        // payload is the affected row count, and 0 (no matching row) becomes an error.
        var result = DB.MySqlORM.DB.Update<OrderCashbackItems>().SetSource(model).ExecuteAffrows();
        if (result > 0)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(result, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Update Failed");
    }

    /// <summary>
    /// 更新或创建
    /// </summary>
    /// <returns></returns>
    public string UpdateOrCreate()
    {
        var model = SerializeData.DeserializeObject<OrderCashbackItems>(Data);
        var item = DB.MySqlORM.DB.GetRepository<OrderCashbackItems>().InsertOrUpdate(model);
        if (item != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(item, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("UpdateOrCreate Failed");
    }

    /// <summary>
    /// 删除 
    /// </summary>
    /// <returns></returns>
    public string Remove(string id)
    {
        // Returns an error when no row had this id; on success the payload is the id itself.
        var result = DB.MySqlORM.DB.Delete<OrderCashbackItems>().Where(item => item.Id == id).ExecuteAffrows();
        if (result > 0)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(id, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
    }
}
