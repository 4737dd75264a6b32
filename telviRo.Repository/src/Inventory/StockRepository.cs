/*
 * Manages stock log rows (InventoryStockLogs) and records incoming stock for an item SKU, replying
 * with strings built by ResponseBuilder. The constructor captures the request once. GetOne,
 * GetAll, Update and Remove then work on the log table using the Router, Parameters and Data it
 * stored. UpdateStock reads a MenuItemSku from Data, adds its quantity to the SKU and writes a
 * matching log entry in one transaction. It then recomputes the SKU's cost from its active, not
 * sold out logs and returns the SKU as read back from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using FreeSql.Internal.Model;
using System.Web;

namespace telviRo.Repository.Inventory;

public class StockRepository
{
    #region 公共参数

    /// <summary>
    /// Built in the constructor with the recall value and station; methods add the router per
    /// response.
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
    public StockRepository(RequestModel request)
    {
        // Throws before anything is copied when IsLogin is false and IgnoreLogin holds the
        // request's Method, a null Method being looked up as an empty string.
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");
        // Update deserializes this body as InventoryStockLogs, while UpdateStock reads it as
        // MenuItemSku.
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall??string.Empty).SetStation(StationId);
    }

    #endregion 认证授权

    /// <summary>
    /// 获取库存流水一条记录
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string GetOne(string id)
    {
        // Loads the Operator, Item and Sku navigations in the same query so the response carries
        // the related records; no match gives the Error response.
        var result = MySqlORM.DB.Select<InventoryStockLogs>().Include(a => a.Operator).Include(a => a.Item).Include(a => a.Sku).Where(item => item.Id == id).ToOne();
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
    /// 获取所有库存流水
    /// </summary>
    /// <returns></returns>
    public string GetAll()
    {
        DynamicFilterInfo? filter = null;

        NameValueCollection queryParameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        int page = int.TryParse(queryParameters.Get("page"), out var intVal) ? intVal : 0;
        int perpage = int.TryParse(queryParameters.Get("perpage"), out var intVal1) ? intVal1 : 10;
        // An optional name narrows the logs to those whose item name contains it.
        string? itemName = queryParameters.Get("name");
        string? filterString = queryParameters.Get("filter");
        
        if (filterString != null)    filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);


        var select = MySqlORM.DB.Select<InventoryStockLogs>();
        select.Include(a => a.Operator);
        // Without a name the Item navigation is loaded; with one the query filters on Item.Name
        // through the navigation instead and Item is not included in the result.
        if(string.IsNullOrEmpty(itemName)){
            select.Include(a => a.Item);
        }else{
            select.Where(a => a.Item.Name.Contains(itemName));
        }
        select.Include(a => a.Sku);
        if (filter != null && filter.Filters.Count > 0){                
            select.WhereDynamicFilter(filter);
        }
        // Counting before Page keeps total at the full number of matching logs, not the size of
        // the returned page.
        select.Count(out long total);
        // Paging needs both values positive; with page missing or 0 every matching log is
        // returned.
        if(page > 0 && perpage > 0) select.Page(page, perpage);
        select.OrderByDescending(c => c.Id); 
        var result = select.ToList();
        return ResponseBuilder.WithRouter(Router)
        .WithTotal(total)
        .Success(result);
    }

    /// <summary>
    /// 更新一条库存记录
    /// </summary>
    /// <returns></returns>
    public string Update()
    {
        var itemModel = SerializeData.DeserializeObject<InventoryStockLogs>(Data);
        // The log row is matched by its primary key; when nothing matches, zero affected rows
        // gives the Error response.
        var rowAffect = MySqlORM.DB.Update<InventoryStockLogs>().SetSource(itemModel).ExecuteAffrows();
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
    /// 移除一条库存记录
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string Remove(string id)
    {
        // Returns the id on success; zero deleted rows, as for an unknown id, gives Error.
        var rowAffect = MySqlORM.DB.Delete<InventoryStockLogs>().Where(item => item.Id == id).ExecuteAffrows();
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

    /// <summary>
    /// 更新库存之外还需要附加库存流水表 , 
    /// </summary>
    /// <returns></returns>
    public string UpdateStock() //库存内置 表
    {
        // 绑定前端sku数据
        var itemModel = SerializeData.DeserializeObject<MenuItemSku>(Data); 
        // A body that fails to deserialize or has no SKU Id goes straight to the Error response
        // with nothing written.
        if (itemModel != null && !string.IsNullOrEmpty(itemModel.Id))
        {
            #region 更新库存
            // 使用库存流水记录更新实物的成本价格 
            MySqlORM.DB.Transaction(() => 
            {
                // The first Set is an increment: the SKU's stock becomes its stored value plus the
                // incoming SkuStock, so the body carries the quantity received, not a new total.
                // Running this and the log insert in one transaction means that if either throws,
                // neither change is kept.
                MySqlORM.DB.Update<MenuItemSku>((object)itemModel.Id).Set(i => i.SkuStock + itemModel.SkuStock) // 更新sku库存
                    .Set(i => i.SkuCost == itemModel.SkuCost) // 更新sku 最新库存的成本
                    .Set(i => i.SkuPrice == itemModel.SkuPrice) // 更新sku的库存售价
                    .ExecuteAffrows();
                // 添加库存流水记录
                var Stockmodel = new InventoryStockLogs();
                Stockmodel.ItemId = itemModel.ItemId;
                Stockmodel.SkuId = itemModel.Id;
                // Every log written here has the inbound type.
                Stockmodel.Type = (sbyte)InventoryLogsType.In; //固定一种commit recall 入库与空库存
                // The log records the received quantity with nothing sold yet, which the cost
                // average below counts as fully remaining.
                Stockmodel.Quantity = itemModel.SkuStock;
                Stockmodel.SoldQuantity = 0;
                Stockmodel.Price = itemModel.SkuPrice;
                Stockmodel.Cost = itemModel.SkuCost; // 此价格不要直接取 报表中存储的值 (库存剩余*售价 )  清空后成本又为 0 
                Stockmodel.OperatorId = UserId;
                Stockmodel.Expired = itemModel.Expired;
                Stockmodel.IsChecked = 0;
                Stockmodel.Status = 1;
                // When IsStock is 0 the new log is marked sold out, so the average below leaves it
                // out.
                if (itemModel.IsStock == 0) Stockmodel.IsSoldOut = 1;
                MySqlORM.DB.GetRepository<InventoryStockLogs>().InsertOrUpdate(Stockmodel);
            });
           
            #endregion
            // 按未售完的库存流水计算加权平均成本
            var stockLogs = MySqlORM.DB.Select<InventoryStockLogs>().Where(a => a.SkuId == itemModel.Id).Where(a => a.Status == 1).Where(a => a.IsSoldOut == 0).ToList();
            // Runs after the transaction. It takes a weighted average over active, not sold out
            // logs: remaining is their unsold quantity, and newCost is each unsold quantity times
            // its cost, summed and divided by remaining. For example, log A (Quantity 10,
            // SoldQuantity 4, Cost 5) and log B (Quantity 4, SoldQuantity 0, Cost 8) give
            // remaining 10 and newCost (30 + 32) / 10 = 6.2.
            int remaining = stockLogs.Sum(a => a.Quantity - a.SoldQuantity);
            // When remaining is zero the cost becomes 0 instead of dividing by zero.
            decimal newCost = remaining != 0 ? stockLogs.Sum(a => (a.Quantity - a.SoldQuantity) * a.Cost) / remaining : 0m;
            // A negative average is clamped to 0 before it is stored.
            if (newCost < 0) newCost = 0;
            // This overwrites the SkuCost set from the body inside the transaction, so the stored
            // cost ends up as the average, not the latest incoming cost.
            MySqlORM.DB.Update<MenuItemSku>().Where(item => item.Id == itemModel.Id).Set(a => a.SkuCost == newCost).ExecuteAffrows();
            //因行影响（增删改受影响的行数） 0 删除成功也返回为0 这里需要验证返回的结果
            MenuItemSku result = MySqlORM.DB.Select<MenuItemSku>().Where(item => item.Id == itemModel.Id).ToOne();
            // The response carries the SKU read back after both updates, so it shows the
            // incremented stock and the averaged cost.
            return ResponseBuilder.WithRouter(Router).Success(result);
        }
        else
        {
            // Reached only when the body has no usable SKU Id.
            return ResponseBuilder.WithRouter(Router).Error("Update Item Failed");
        }
    }
}
