/*
 * Serves bottle-return order records for one request. The constructor copies the request's body,
 * query string, router, user, station and shift into properties, and sets up a response builder
 * with the recall value and the station. Each public method then reads or writes OrderBottleReturn
 * rows through the shared MySqlORM instance, or hands a refund to OrderService, and returns the
 * builder's serialized string. Problems the code checks for come back as error responses, while
 * exceptions from parsing or the database escape, except inside RefundBottles.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using telviRo.Common.Helper;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using DB = telviRo.Common.DB;
using telviRo.Entity;
using FreeSql;

namespace telviRo.Repository.Orders;

public class OrderBottleReturnRepository
{
    /// <summary>
    /// Built once per instance with the recall value and station, so every reply from this instance
    /// carries both.
    /// </summary>
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string? Parameters { get; set; }
    public string Recall { get; set; }
    public string StationId { get; set; }
    public string ShiftId { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public bool IsLogin { get; set; }
    public delegate long SendMSG(string buffer);
    public SendMSG SendSocketMSG { get; set; }

    public OrderBottleReturnRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        this.Data = request.Body?.ToString();
        this.Key = request.Key;
        this.Token = request.Token;
        this.Router = request.Router;
        this.Parameters = request.Parameters;
        this.UserId = request.UserId;
        this.StationId = request.StationId ?? string.Empty;
        this.ShiftId = request.ShiftId;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
    }

    /// <summary>
    /// 获取瓶返记录
    /// </summary>
    /// <returns></returns>
    public string GetAll()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        // Parameters is a URL query string such as page=2&perpage=20&filter=...; a null value
        // parses as empty, so every key is absent.
        var query_params = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // A missing or non-numeric page leaves page at 0, which turns paging off and returns all
        // filtered rows. perpage falls back to 10, but it matters only when page is positive.
        int.TryParse(query_params.Get("page"), out int page);
        int perpage = int.TryParse(query_params.Get("perpage"), out int parsedPerpage) ? parsedPerpage : 10;

        string str = query_params.Get("filter");
        if (str != null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(str);

        var orders = DB.MySqlORM.DB.Select<OrderBottleReturn>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            orders.WhereDynamicFilter(dynamicFilterInfo);
        }
        orders.Include(b => b.Operator);
        // Count runs before Page, so total is the number of filtered rows across all pages.
        orders.Count(out var total);
        if (page > 0 && perpage > 0)
            orders.Page(page, perpage);
        orders.OrderByDescending(c => c.Id);
        List<OrderBottleReturn> items = orders.ToList();
        // A second select with the same filter but no paging, so the Amount sum covers every
        // matching row rather than only this page.
        var totalOrder = DB.MySqlORM.DB.Select<OrderBottleReturn>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            totalOrder.WhereDynamicFilter(dynamicFilterInfo);
        }
        var ordersTotalSum = totalOrder.Sum(i => i.Amount);
        var result = new Dictionary<string, object>
        {
            {"Items", items},
            {"Total", ordersTotalSum}
        };

        // Total in the payload is the Amount sum, while WithTotal carries the row count; these are
        // two different values.
        return this.ResponseBuilder.WithRouter(this.Router)
                                .WithTotal(total)
                                .Success(result, "", 0);
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <returns></returns>
    public string Create()
    {
        var model = SerializeData.DeserializeObject<OrderBottleReturn>(Data);
        // InsertOrUpdate inserts when no row has the model's primary key and updates it otherwise.
        // Create therefore behaves like UpdateOrCreate apart from the error text.
        var item = DB.MySqlORM.DB.GetRepository<OrderBottleReturn>().InsertOrUpdate(model);
        if (item != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(item, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
    }

    /// <summary>
    /// 更新或创建
    /// </summary>
    /// <returns></returns>
    public string UpdateOrCreate()
    {
        var model = SerializeData.DeserializeObject<OrderBottleReturn>(Data);
        var item = DB.MySqlORM.DB.GetRepository<OrderBottleReturn>().InsertOrUpdate(model);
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
        // ExecuteAffrows returns the number of deleted rows; 0 means no row had this id.
        var result = DB.MySqlORM.DB.Delete<OrderBottleReturn>().Where(item => item.Id == id).ExecuteAffrows();
        if (result > 0)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(id, "", 0);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
    }

    /// <summary>
    /// 瓶退酒
    /// </summary>
    /// <returns></returns>
    public string RefundBottles()
    {
        // This parse sits outside the try below, so a body that fails to parse throws to the
        // caller.
        var model = SerializeData.DeserializeObject<RefundItemModel>(Data);
        // Shift, operator and station come from the request context and overwrite any values sent
        // in the body.
        model.ShiftId = this.ShiftId;
        model.OperatorId = UserId;
        model.StationId = StationId;
        var service = new OrderService();

        try
        {
            var result = service.RefundBottles(model);
            // Code 0 means success, and the whole service result becomes the payload. Any other
            // code is passed on together with the service's message.
            if (result.Code == 0)
            {
                return this.ResponseBuilder.WithRouter(this.Router).Success(result, "", 0);
            }
            else
            {
                return this.ResponseBuilder.WithRouter(this.Router).WithCode(result.Code).Error(result.Message);
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown by the refund service become an error response that carries only
            // the message.
            return this.ResponseBuilder.WithRouter(this.Router).Error(ex.Message);
        }
    }
}
