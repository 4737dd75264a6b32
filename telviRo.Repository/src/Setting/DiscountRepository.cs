/*
 * Manages discount list settings for one request. The constructor copies the request's body,
 * router and station and sets up a ResponseBuilder that shapes every method's string result. The
 * CRUD methods each run one FreeSql operation on SettingDiscountLists through MySqlORM.DB.
 * SortItems rewrites the Sort column of several rows from a JSON array in Data.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using System.Linq;
using System;
using System.Collections.Generic;

namespace telviRo.Repository.Setting;

public class DiscountRepository
{
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string Parameters { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public string Recall {  get; set; }
    public bool IsLogin { get; set; }
    public string StationId { get; set; }

    public DiscountRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? ""))
            throw new InvalidOperationException("Login Failed");

        // Raw body text, deserialized later as a single entity by the write methods or as a list
        // by SortItems.
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? "";
        ResponseBuilder = new ResponseBuilder();
        // A missing recall is passed on as an empty string together with the station id, so each
        // response from this instance carries both.
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string GetOne(string id)
    {
        var data = MySqlORM.DB.Select<SettingDiscountLists>().Where(item => item.Id == id).ToOne();
        if (data != null)
        {
            return this.ResponseBuilder.WithRouter(Router).Success(data);
        }
        else
            return this.ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        // Returns all rows without filter, paging, total or ORDER BY, so row order is left to the
        // database.
        var data = MySqlORM.DB.Select<SettingDiscountLists>().ToList();

        return this.ResponseBuilder.WithRouter(this.Router).Success(data);
    }

    public string Create()
    {
        var data = SerializeData.DeserializeObject<SettingDiscountLists>(this.Data);
        // InsertOrUpdate matches on primary key, so Create with an existing Id updates that row
        // instead of inserting a second one.
        var res = MySqlORM.DB.GetRepository<SettingDiscountLists>().InsertOrUpdate(data);
        if (res != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(res);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
    }

    public string Update()
    {
        var data = SerializeData.DeserializeObject<SettingDiscountLists>(this.Data);
        // Every column of the body entity is written to the row with its Id; 0 affected rows gives
        // the error response.
        var res = MySqlORM.DB.Update<SettingDiscountLists>().SetSource(data).ExecuteAffrows();
        if (res > 0)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(res);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var data = SerializeData.DeserializeObject<SettingDiscountLists>(this.Data);
        var res = MySqlORM.DB.GetRepository<SettingDiscountLists>().InsertOrUpdate(data);
        if (res != null)
        {
            return this.ResponseBuilder.WithRouter(this.Router).Success(res);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        var res = MySqlORM.DB.Delete<SettingDiscountLists>().Where(item => item.Id == id).ExecuteAffrows();
        if (res > 0)
        {

            return this.ResponseBuilder.WithRouter(this.Router).Success(id);
        }
        return this.ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
    }

    public string SortItems()
    {
        // Expects a JSON array of discount rows; only each element's Id and Sort are read.
        var data = SerializeData.DeserializeObject<List<SettingDiscountLists>>(this.Data);
        foreach (var item in data)
        {
            // Each element issues its own UPDATE that sets just Sort on the row with that Id. The
            // elements are written one after another, so an exception partway leaves the earlier
            // ones already changed. An Id matching no row changes nothing.
            MySqlORM.DB
                .Update<SettingDiscountLists>(item.Id)
                .Set(m => m.Sort, item.Sort)
                .ExecuteAffrows();
        }

        // Success(true) follows whenever the loop finishes, regardless of how many rows each
        // update affected.
        var res = this.ResponseBuilder.WithRouter(this.Router).Success(true);
        return res;
    }
}
