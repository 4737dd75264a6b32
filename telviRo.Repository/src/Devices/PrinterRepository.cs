/*
 * Handles create, read, update, delete, listing, reordering and test printing for stored printers,
 * and each call returns a serialized response string from ResponseBuilder. The constructor copies
 * the request body, query parameters, router and station. Methods read those properties instead of
 * taking arguments, except for the id-based lookups. Writes go straight through the MySqlORM.DB
 * FreeSql instance. The test print draws a bitmap and passes it to a device obtained from
 * PrinterService for the current station.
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
using System.Drawing;
using System.Drawing.Printing;
using telviRo.Repository.Services;

namespace telviRo.Repository.Devices;

public class PrinterRepository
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

    public PrinterRepository(RequestModel request)
    {
        // Throws when IsLogin is false and the request's Method is listed in IgnoreLogin; a null
        // Method is looked up as an empty string. The check runs before any field is copied.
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
        // Recall and station are set once here, before any method builds a reply; each method only
        // adds the router.
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string GetOne(string id)
    {
        var data = MySqlORM.DB.Select<DevicePrinters>().Where(item => item.Id == id).ToOne();
        if (data != null)
            return ResponseBuilder.WithRouter(Router).Success(data);
        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        DynamicFilterInfo filter = null;
        // Paging and filtering come from a query string such as "page=2&perpage=10&filter={...}".
        // A missing or non-numeric page gives 0, and a missing or non-numeric perpage gives 10.
        var parameters = HttpUtility.ParseQueryString(Parameters ?? "");
        int page = int.TryParse(parameters.Get("page"), out var pVal) ? pVal : 0;
        int perpage = int.TryParse(parameters.Get("perpage"), out var pgVal) ? pgVal : 10;
        var filterValue = parameters.Get("filter");
        if (filterValue != null)
            filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterValue);

        var data = MySqlORM.DB.Select<DevicePrinters>();
        // A filter with no entries is skipped, so the query stays unfiltered.
        if (filter != null && filter.Filters.Count > 0)
            data.WhereDynamicFilter(filter);
        // The total is counted after filtering but before paging. With page=2 and perpage=10 over
        // 35 matching rows, the reply holds rows 11–20 and a total of 35; page 0 returns every
        // row.
        data.Count(out var count);
        if (page > 0 && perpage > 0)
            data.Page(page, perpage);
        var items = data.OrderBy(item => item.Sort).ToList();

        return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(items);
    }

    public string Create()
    {
        var data = SerializeData.DeserializeObject<DevicePrinters>(Data);
        // Create and UpdateOrCreate both use InsertOrUpdate, so posting an existing Id here
        // overwrites that row rather than failing.
        var res = MySqlORM.DB.GetRepository<DevicePrinters>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var data = SerializeData.DeserializeObject<DevicePrinters>(Data);
        // SetSource updates the row matched by the entity's primary key. Zero affected rows, as
        // for an unknown Id, gives the error reply.
        var res = MySqlORM.DB.Update<DevicePrinters>().SetSource(data).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var data = SerializeData.DeserializeObject<DevicePrinters>(Data);
        var res = MySqlORM.DB.GetRepository<DevicePrinters>().InsertOrUpdate(data);
        if (res != null)
            return ResponseBuilder.WithRouter(Router).Success(res);
        return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        var res = MySqlORM.DB.Delete<DevicePrinters>().Where(item => item.Id == id).ExecuteAffrows();
        if (res > 0)
            return ResponseBuilder.WithRouter(Router).Success(id);
        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    public string PrintTest()
    {
        var data = SerializeData.DeserializeObject<DevicePrinters>(Data);
        // The stored record is used when the posted Id exists; otherwise the posted settings are
        // used as they are, so a printer that has not been saved can still be tested.
        var printer = MySqlORM.DB.Select<DevicePrinters>().Where(item => item.Id == data.Id).ToOne() ?? data;
        var service = new PrinterService(StationId);
        // Without a ComType the printer is resolved by its installed name; otherwise the whole
        // record goes to the other GetPrinter overload.
        var device = printer.ComType == null ? service.GetPrinter(printer.PrinterName) : service.GetPrinter(printer);
        if (device == null)
            return ResponseBuilder.WithRouter(Router).Error("Printer Not Found");
        using (var image = new Bitmap(512, 120))
        using (var graphics = Graphics.FromImage(image))
        {
            graphics.Clear(Color.White);
            // The label uses the first non-null of Title, PrinterName and Ip.
            graphics.DrawString("Print Test\n" + (printer.Title ?? printer.PrinterName ?? printer.Ip), new Font(FontFamily.GenericSansSerif, 20), Brushes.Black, 10, 10);
            device.PrintImage(image);
        }
        device.FullPaperCut();
        device.Print();
        return ResponseBuilder.WithRouter(Router).Success(true);
    }

    public string PrinterList()
    {
        var items = new List<string>();
        // Lists the print queues installed on the machine running this code, not the printers
        // stored in the database.
        foreach (string name in PrinterSettings.InstalledPrinters)
            items.Add(name);
        return ResponseBuilder.WithRouter(Router).Success(items);
    }

    public string GetTemplates()
    {
        var items = MySqlORM.DB.Select<DevicePrintersTemplates>().IncludeMany(item => item.TemplateModules).ToList();
        return ResponseBuilder.WithRouter(Router).Success(items);
    }

    public string SortItems()
    {
        // Only Id and Sort are read from each item. Rows are updated one at a time without a
        // transaction, and the reply is true even when an Id matches nothing.
        var items = SerializeData.DeserializeObject<List<DevicePrinters>>(Data);
        foreach (var item in items)
        {
            MySqlORM.DB.Update<DevicePrinters>(item.Id).Set(m => m.Sort, item.Sort).ExecuteAffrows();
        }
        return ResponseBuilder.WithRouter(Router).Success(true);
    }
}
