/*
 * Manages print templates together with their child module rows. Reads load TemplateModules
 * alongside each template. Create and UpdateOrCreate go through SaveTemplate, which stores the
 * template in one transaction and, when a module list is supplied, replaces all of that template's
 * modules. Remove deletes the template and then its modules by TemplateId.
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

namespace telviRo.Repository.Devices;

public class PrinterTemplateRepository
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

    public PrinterTemplateRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? ""))
            throw new InvalidOperationException("Login Failed");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? "";
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string GetOne(string id)
    {
        // IncludeMany loads the modules in the same call, so the returned template carries its
        // TemplateModules list.
        var data = MySqlORM.DB.Select<DevicePrintersTemplates>().Where(item => item.Id == id).IncludeMany(item => item.TemplateModules).ToOne();
        if (data != null)
            return ResponseBuilder.WithRouter(Router).Success(data);
        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        DynamicFilterInfo filter = null;
        var parameters = HttpUtility.ParseQueryString(Parameters ?? "");
        int page = int.TryParse(parameters.Get("page"), out var pVal) ? pVal : 0;
        int perpage = int.TryParse(parameters.Get("perpage"), out var pgVal) ? pgVal : 10;
        var filterValue = parameters.Get("filter");
        if (filterValue != null)
            filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

        var data = MySqlORM.DB.Select<DevicePrintersTemplates>();
        if (filter != null && filter.Filters.Count > 0)
            data.WhereDynamicFilter(filter);
        // Counted before Page, so the total covers every filtered template; unlike the printer and
        // terminal lists, no ordering is applied here.
        data.Count(out var count);
        if (page > 0 && perpage > 0)
            data.Page(page, perpage);
        var items = data.IncludeMany(item => item.TemplateModules).ToList();

        return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(items);
    }

    public string Create()
    {
        var data = SerializeData.DeserializeObject<DevicePrintersTemplates>(Data);
        var res = SaveTemplate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var data = SerializeData.DeserializeObject<DevicePrintersTemplates>(Data);
        var res = MySqlORM.DB.Update<DevicePrintersTemplates>().SetSource(data).ExecuteAffrows();
        // SetSource writes only the template row. The modules are rewritten through SaveTemplate
        // only when the row was found and a module list was sent, so leaving out TemplateModules
        // keeps the existing modules.
        if (res > 0 && data.TemplateModules != null)
            SaveTemplate(data);
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var data = SerializeData.DeserializeObject<DevicePrintersTemplates>(Data);
        var res = SaveTemplate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        var res = MySqlORM.DB.Delete<DevicePrintersTemplates>().Where(item => item.Id == id).ExecuteAffrows();
        // Modules are deleted by TemplateId whatever the first delete returned, and the reply
        // depends only on the template count.
        MySqlORM.DB.Delete<DevicePrintersTemplatesModules>().Where(item => item.TemplateId == id).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(id);
        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    private DevicePrintersTemplates SaveTemplate(DevicePrintersTemplates data)
    {
        // res is filled inside the transaction lambda and read after the lambda returns.
        DevicePrintersTemplates res = null;
        MySqlORM.DB.Transaction(() =>
        {
            // The module list is taken from the incoming object before InsertOrUpdate, and that
            // same list is attached to the result at the end.
            var modules = data.TemplateModules;
            res = MySqlORM.DB.GetRepository<DevicePrintersTemplates>().InsertOrUpdate(data);
            // A null list leaves the stored modules as they are, while an empty list deletes them
            // all and inserts none.
            if (modules == null)
                return;
            // Old modules are cleared first so that a module dropped from the list does not
            // remain. Each remaining module is then pointed at res.Id, which matters when the
            // template has just been inserted.
            MySqlORM.DB.Delete<DevicePrintersTemplatesModules>().Where(item => item.TemplateId == res.Id).ExecuteAffrows();
            foreach (var module in modules)
            {
                module.TemplateId = res.Id;
                MySqlORM.DB.GetRepository<DevicePrintersTemplatesModules>().InsertOrUpdate(module);
            }
            res.TemplateModules = modules;
        });
        return res;
    }
}
