/*
 * Serves cash drawer requests. It reads, lists, saves, removes and reorders DeviceCashDrawers rows
 * through FreeSql, and opens drawers over TCP. The constructor copies the request's body, router,
 * parameters, user and station and sets up a ResponseBuilder, which every method uses to build its
 * response string.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace telviRo.Repository.Devices;

public class CashDrawerRepository
{
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string Parameters { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public bool IsLogin { get; set; }
    public string StationId { get; set; }

    public CashDrawerRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? ""))
            throw new InvalidOperationException("Login Failed");

        // Body arrives as an object, and its string form is the JSON that Create, Update,
        // UpdateOrCreate and SortItems deserialize; a null body leaves Data null.
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        // A null station becomes empty, and OpenDrawer uses this value when no drawer is given.
        StationId = request.StationId ?? "";
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string GetOne(string id)
    {
        var data = MySqlORM.DB.Select<DeviceCashDrawers>().Where(item => item.Id == id).ToOne();
        if (data != null)
            return ResponseBuilder.WithRouter(Router).Success(data);
        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        DynamicFilterInfo filter = null;
        var parameters = HttpUtility.ParseQueryString(Parameters ?? "");
        // page defaults to 0, which skips paging and returns every matching row; perpage defaults
        // to 10.
        int page = int.TryParse(parameters.Get("page"), out var pVal) ? pVal : 0;
        int perpage = int.TryParse(parameters.Get("perpage"), out var pgVal) ? pgVal : 10;
        var filterValue = parameters.Get("filter");
        if (filterValue != null)
            filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

        var data = MySqlORM.DB.Select<DeviceCashDrawers>();
        if (filter != null && filter.Filters.Count > 0)
            data.WhereDynamicFilter(filter);
        // Counted before paging, so the total covers the whole filtered set: with 35 rows,
        // page=2&perpage=10 returns rows 11 to 20 with a total of 35.
        data.Count(out var count);
        if (page > 0 && perpage > 0)
            data.Page(page, perpage);
        var items = data.OrderBy(item => item.Sort).ToList();

        return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(items);
    }

    public string Create()
    {
        var data = SerializeData.DeserializeObject<DeviceCashDrawers>(Data);
        // InsertOrUpdate saves by primary key and returns the entity. Create and UpdateOrCreate
        // make the same call and differ only in the error text.
        var res = MySqlORM.DB.GetRepository<DeviceCashDrawers>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var data = SerializeData.DeserializeObject<DeviceCashDrawers>(Data);
        // Updates the row matching the entity's primary key; zero affected rows, as with an
        // unknown id, gives the error.
        var res = MySqlORM.DB.Update<DeviceCashDrawers>().SetSource(data).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var data = SerializeData.DeserializeObject<DeviceCashDrawers>(Data);
        var res = MySqlORM.DB.GetRepository<DeviceCashDrawers>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        // On success the answer carries the removed id rather than a row count.
        var res = MySqlORM.DB.Delete<DeviceCashDrawers>().Where(item => item.Id == id).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(id);
        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    public string OpenDrawer(string drawer = null, string transactionId = null)
    {
        // With no drawer argument, the current station's CashDrawer id is used. Otherwise the list
        // text is parsed: ["a", "b"] becomes a and b, and a bare a,b works too.
        var ids = string.IsNullOrEmpty(drawer)
            ? new List<string> { MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == StationId).ToOne()?.CashDrawer }
            : drawer.Trim('[', ']').Split(',').Select(d => d.Trim().Trim('"')).ToList();
        // An unknown station yields a null id, which matches no drawer and leads to the not found
        // error.
        var drawers = MySqlORM.DB.Select<DeviceCashDrawers>().Where(d => ids.Contains(d.Id)).ToList();
        if (!drawers.Any())
            return ResponseBuilder.WithRouter(Router).Error("Cash Drawer Not Found");

        foreach (var item in drawers)
        {
            using (var client = new TcpClient())
            {
                // A connect that does not finish within 3000 ms stops the loop; drawers handled
                // earlier stay opened and logged.
                if (!client.ConnectAsync(item.Ip, item.Port).Wait(3000))
                    return ResponseBuilder.WithRouter(Router).Error("Cash Drawer Connect Failed");
                // Sends the fixed five-byte command, and the using block closes the connection
                // afterwards.
                client.GetStream().Write(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, 0, 5);
            }
            // Writes one log row per drawer, only after its command is sent, recording the
            // station, transaction and user.
            MySqlORM.DB.Insert(new DeviceCashDrawerLogs { Stataion = StationId, TransactionId = transactionId, UserId = UserId }).ExecuteAffrows();
        }
        return ResponseBuilder.WithRouter(Router).Success(true);
    }

    public string SortItems()
    {
        var items = SerializeData.DeserializeObject<List<DeviceCashDrawers>>(Data);
        foreach (var item in items)
        {
            // One update per item, setting only Sort by id; success is reported even if some ids
            // match no row.
            MySqlORM.DB.Update<DeviceCashDrawers>(item.Id).Set(m => m.Sort, item.Sort).ExecuteAffrows();
        }
        return ResponseBuilder.WithRouter(Router).Success(true);
    }
}
