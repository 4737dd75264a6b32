/*
 * Serves create, read, update and delete requests for purchase order item rows through the shared
 * FreeSql MySQL connection. The constructor copies the request's body, routing and identity fields
 * into properties, so an instance handles one request. Reads use an id or the Parameters query
 * string, writes deserialize the stored body into a PurchaseOrderItems entity, and every path
 * returns a ResponseBuilder string tagged with Router.
 */
using System.Linq;
using Newtonsoft.Json;
using NetCoreServer;
using FreeSql;
using FreeSql.Internal.Model;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Common;
using telviRo.Model;
using telviRo.Repository.Common;
namespace telviRo.Repository.Purchase;

public class OrderItemRepository
{
    private ResponseBuilder ResponseBuilder { get; set; }

    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }
    public string? Recall { get; set; }
    public string StationId { get; set; }
    public bool IsLogin { get; set; }
    public TcpSession TcpSession { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();

    public OrderItemRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        // Recall and station are set once on the builder, so every response built below carries
        // them; a missing station becomes an empty string.
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    public string GetOne(string id)
    {
        // ToOne yields null when no row has this id, which leads to the error branch.
        var one = MySqlORM.DB.Select<PurchaseOrderItems>().Where(item => item.Id == id).ToOne();
        if (one != null)
        {
            return ResponseBuilder
            .WithRouter(Router)
            .Success(one);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }


    public string GetAll()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        // Parameters is read as a URL query string; page defaults to 0, which skips paging, and
        // perpage defaults to 10 but only applies once a positive page is given.
        var queryString = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var page = int.TryParse(queryString.Get("page"), out var _page) ? _page : 0;
        var perpage = int.TryParse(queryString.Get("perpage"), out var _perpage) ? _perpage : 10;
        var filtersString = queryString.Get("filter");
        // The filter value must be JSON for FreeSql's DynamicFilterInfo; without the key the query
        // stays unfiltered.
        if (filtersString != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersString);

        var select = MySqlORM.DB.Select<PurchaseOrderItems>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {

            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        select.IncludeMany(i => i.Units);
        // Count runs after filtering but before paging, so with 35 matching rows and
        // page=2&perpage=10 the total is still 35 while rows 11 to 20 are returned.
        select.Count(out var total);
        if (page > 0 && perpage > 0) select = select.Page(page, perpage);

        // The sort is added after Page, but the query only runs at ToList, so rows are ordered
        // before the page is cut.
        select.OrderByDescending(c => c.Id);

        var all = select.ToList();

        return ResponseBuilder
        .WithRouter(Router)
        .WithTotal(total)
        .Success(all);
    }

    public string Create()
    {
        var one = new PurchaseOrderItems();
        var item = SerializeData.DeserializeObject<PurchaseOrderItems>(Data); ;

        // InsertOrUpdate picks insert or update by the entity's key, so this create also
        // overwrites an existing row with the same id.
        one = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);

        if (one != null)
        {
            return ResponseBuilder
            .WithRouter(Router)
            .Success(one);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var item = SerializeData.DeserializeObject<PurchaseOrderItems>(Data);

        // SetSource updates the row matching the deserialized entity's primary key; zero affected
        // rows, as with an unknown id, gives the error response.
        var change = MySqlORM.DB.Update<PurchaseOrderItems>()
        .SetSource(item)
        .ExecuteAffrows()
        ;

        if (change > 0)
        {
            return ResponseBuilder
            .WithRouter(Router)
            .Success(change);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var one = new PurchaseOrderItems();
        var item = SerializeData.DeserializeObject<PurchaseOrderItems>(Data); ;
        one = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);
        if (one != null)
        {
            return ResponseBuilder
            .WithRouter(Router)
            .Success(one);
        }
        else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string id)
    {
        var remove = 0;
        // Success returns only the removed id, not the row; an id that matches nothing deletes
        // nothing and reports an error.
        remove = MySqlORM.DB.Delete<PurchaseOrderItems>().Where(item => item.Id == id).ExecuteAffrows();
        if (remove > 0)
        {
            return ResponseBuilder
            .WithRouter(Router)
            .Success(id);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }
}
