/*
 * Serves create, read, update and delete requests for supplier rows (InventorySuppliers) through
 * MySqlORM.DB and answers with strings built by ResponseBuilder. The constructor copies the
 * request's body, query string, router, user and station into properties, and the methods read
 * those properties. GetAll takes its ordering from the sortDirection and sortField query values
 * through Sort instead of a fixed order. The other methods pick Success or Error from the row
 * returned or the count of affected rows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using FreeSql.Internal.Model;
using System.Collections.Specialized;
using System.Web;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Inventory;

public class SupplierRepository
{
    #region 公共参数
    /// <summary>
    /// Set up once in the constructor with recall and station; each method adds Router before
    /// Success or Error.
    /// </summary>
    private ResponseBuilder ResponseBuilder { get; set; }
    #endregion 公共参数

    #region 基础参数
    /// <summary>
    /// 数据
    /// </summary>
    public string Data { get; set; }

    /// <summary>  
    /// 秘钥  
    /// </summary>  
    public string Key { get; set; }  

    /// <summary>  
    /// 口令  
    /// </summary>  
    public string Token { get; set; }  

    /// <summary>  
    /// 用户  
    /// </summary>  
    public string UserId { get; set; }  

    /// <summary>  
    /// 路由  
    /// </summary>  
    public string Router { get; set; }  


    /// <summary>  
    /// 请求参数  
    /// </summary>  
    public string Parameters { get; set; } 
    #endregion 基础参数

    #region 认证授权
    /// <summary>
    /// 忽略验证的方法列表
    /// </summary>
    public List<string> IgnoreLogin { get; set; } = new List<string>();
    /// <summary>
    /// 是否登录
    /// </summary>
    public bool IsLogin { get; set; } = false;

    /// <summary>
    /// 当前站点
    /// </summary>
    public string StationId { get; set; }

    /// <summary>
    /// 获取登录 :  
    /// </summary>
    /// <returns></returns>
    public SupplierRepository(RequestModel request)
    {
        // Throws before any copying when IsLogin is false and IgnoreLogin lists the request's
        // Method; a null Method is looked up as an empty string.
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        // A null station is stored as an empty string and passed on to the response builder below.
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall??string.Empty).SetStation(StationId);
    }

    #endregion 认证授权  

    /// <summary>
    /// 获取供应商一条记录
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string GetOne(string id)
    {
        // No supplier with this id leaves result null and returns the Error response.
        var result = MySqlORM.DB.Select<InventorySuppliers>().Where(item => item.Id == id).ToOne();
        if (result != null)
        {
            return ResponseBuilder.WithRouter(Router)
            .Success(result);
        }
        else
        {
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }
    }

    /// <summary>
    /// 获取所有供应商
    /// </summary>
    /// <returns></returns>
    public string GetAll()
    {
        DynamicFilterInfo? filter = null;

        // A null Parameters parses as an empty query, leaving page 0, perpage 10 and no filter or
        // sort values.
        NameValueCollection queryParameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        int page = int.TryParse(queryParameters.Get("page"), out var intVal) ? intVal : 0;
        int perpage = int.TryParse(queryParameters.Get("perpage"), out var intVal1) ? intVal1 : 10;
        string? filterString = queryParameters.Get("filter");
        string? direction = queryParameters.Get("sortDirection");
        string? field = queryParameters.Get("sortField");
        // The filter is JSON for a FreeSql DynamicFilterInfo and is applied only when it has at
        // least one entry.
        if (filterString != null)    filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);


        var items = MySqlORM.DB.Select<InventorySuppliers>();
        if (filter != null && filter.Filters.Count > 0){                
            items.WhereDynamicFilter(filter);
        }
        // total counts every supplier matching the filter, taken before Page limits the rows.
        items.Count(out long total);
        // Both page and perpage must be positive; for example page=3&perpage=20 returns matches 41
        // to 60, while page=0 returns all of them.
        if(page > 0 && perpage > 0) items.Page(page, perpage);
        // Missing sortDirection or sortField values reach Sort as null; the query it returns
        // replaces items and is the one executed below.
        items = items.Sort(direction, field); 
        var result = items.ToList();
        return ResponseBuilder.WithRouter(Router)
        .WithTotal(total)
        .Success(result);
    }

    /// <summary>
    /// 创建一条供应商记录
    /// </summary>
    /// <returns></returns>
    public string Create()
    {
        var itemModel = SerializeData.DeserializeObject<InventorySuppliers>(Data);        
        // InsertOrUpdate chooses between insert and update from the supplier's primary key.
        var result = MySqlORM.DB.GetRepository<InventorySuppliers>().InsertOrUpdate(itemModel);
        
        if (result != null)
        {
            return ResponseBuilder.WithRouter(Router)
            .Success(result);
        }
        else
        {
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }
    }

    /// <summary>
    /// 更新一条供应商记录
    /// </summary>
    /// <returns></returns>
    public string Update()
    {
        var itemModel = SerializeData.DeserializeObject<InventorySuppliers>(Data);
        // Updates the supplier matched by the model's primary key; zero affected rows gives the
        // Error response.
        var rowAffect = MySqlORM.DB.Update<InventorySuppliers>().SetSource(itemModel).ExecuteAffrows();
        if (rowAffect > 0)
        {
            return ResponseBuilder.WithRouter(Router)
            .Success(rowAffect);
        }
        else
        {
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }
    }

    /// <summary>
    /// 更新或创建一条供应商记录
    /// </summary>
    /// <returns></returns>
    public string UpdateOrCreate()
    {
        var itemModel = SerializeData.DeserializeObject<InventorySuppliers>(Data);
        // Same insert-or-update call as Create, with its own error text.
        var result = MySqlORM.DB.GetRepository<InventorySuppliers>().InsertOrUpdate(itemModel);        
        if (result != null)
        {
            return ResponseBuilder.WithRouter(Router)
            .Success(result);
        }
        else
        {
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }
    }

    /// <summary>
    /// 移除一条供应商记录
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string Remove(string id)
    {
        // On success the response carries the removed id; zero deleted rows gives Error.
        var rowAffect = MySqlORM.DB.Delete<InventorySuppliers>().Where(item => item.Id == id).ExecuteAffrows();
        if (rowAffect > 0)
        {
            return ResponseBuilder.WithRouter(Router)
            .Success(id);
        }
        else
        {
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }
}
