/*
 * Builds tax report responses for sales orders, configured from a request model whose query-string
 * parameters may carry a JSON dynamic filter under "filter". Each report method loads tax
 * settings, then for each tax re-runs an order query joined to item tax rows and sums the tax
 * belonging to that setting. The per-tax results are keyed as "Id-Name" and passed to the shared
 * response builder, which the constructor has already set up with the request's recall value and
 * station.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Repository.Common;
using telviRo.Model;
using System.Web;

namespace telviRo.Repository.Reports.Sales;

public class ReportTaxRepository
{
    /// <summary>
    /// Created once in the constructor and reused by both report methods, which add the router
    /// before producing the response text.
    /// </summary>
    ResponseBuilder ResponseBuilder { get; set; }
    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }
    public bool IsLogin { get; set; }
    public List<string> IgnoreLogin { get; set; } = new();
    public string? StationId { get; set; }
    
    public ReportTaxRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        // A missing station becomes an empty string, so the builder always receives a non-null
        // station.
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder
            .SetRecall(request.Recall ?? string.Empty)
            .SetStation(StationId);
    }
    
    /// <summary>
    /// Returns one total per active tax setting (Status 1), summed only over item tax rows with a
    /// positive amount that pass the request filter.
    /// </summary>
    public string GetTaxSummary()
    {
        DynamicFilterInfo dynamicFilter = null;
        var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var filter = query.Get("filter");
        if (filter != null)
        {
            dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter)!;
        }
        
        var tax = MySqlORM.DB.Select<SettingTax>()
                                 .Where(t => t.Status == 1)
                                 .ToList();
        
        Dictionary<string, object> responseData = new();
        
        foreach (var settingTax in tax)
        {
            var orderItemTaxRepo = MySqlORM.DB.Select<OrderLists>();
            orderItemTaxRepo.RightJoin(a => a.ItemTax.OrderId == a.Id);
            orderItemTaxRepo.Where(a => a.ItemTax.Tax > 0);
            // An empty filter list is not applied, so every joined row is read.
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                orderItemTaxRepo.WhereDynamicFilter(dynamicFilter);
            }
            var orderItemTax = orderItemTaxRepo.ToList(t => t.ItemTax);
            
            Dictionary<string, decimal> response = new();
            
            // Tax is rounded per order before summing: for example, item taxes 0.125 and 0.12 on
            // one order give 0.245, which rounds away from zero to 0.25. A second order with 1.004
            // rounds to 1.00, giving a total of 1.25.
            decimal responseTax = (orderItemTax.Where(x => x.TaxId == settingTax.Id)
                                 .GroupBy(x => x.OrderId)
                                 .Select(group => Math.Round(group.Sum(item => item.Tax), 2, MidpointRounding.AwayFromZero))
                                 .Sum());
            
            response.Add("Tax", responseTax);
            
            responseData.Add($"{settingTax.Id}-{settingTax.Name}", response);
        }
        
        var builder = ResponseBuilder.WithRouter(Router)
                                     .Success(responseData);
        
        return builder;
    }
    
    /// <summary>
    /// Returns per-day tax totals for every tax setting, whatever its status, over the dates taken
    /// from a "CreatedAt" Between filter.
    /// </summary>
    public string GetTaxDailySummary()
    {
        DynamicFilterInfo dynamicFilter = null;
        var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var filter = query.Get("filter");
        IEnumerable<DateTime> dateRange = new List<DateTime>();
        if (filter != null)
        {   
            dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter)!;
        }
        
        
        var tax = MySqlORM.DB.Select<SettingTax>()
                                 .ToList();
        
        // Substituting an empty filter lets the loop below run without a null check. Without a
        // CreatedAt range, dateRange stays empty, and each tax then maps to an empty dictionary.
        if (dynamicFilter == null)
        {
            dynamicFilter = new DynamicFilterInfo();
        }
        foreach (var filters in dynamicFilter.Filters)
        {
            if (filters.Field == "CreatedAt" && filters.Operator == DynamicFilterOperator.Between)
            {
                if (!string.IsNullOrEmpty(filters.Value.ToString()))
                {
                    // The value must be text in the form "start,end". A value with no comma makes
                    // test[1] throw, and text that is not a date makes DateTime.Parse throw. If
                    // several matching filters are given, the last one sets the range.
                    List<DateTime> test = ((string)filters.Value).Split(',', StringSplitOptions.None)
                                                                 .Select(DateTime.Parse)
                                                                 .ToList();
                    
                    dateRange = HelperFunctions.GetDateRange(test[0], test[1]);
                }
            }
            else
            {
                continue;
            }
        }
        
        Dictionary<string, object> responseData = new();
        
        foreach (var settingTax in tax)
        {
            var orderItemTaxRepo = MySqlORM.DB.Select<OrderLists>();
            orderItemTaxRepo.RightJoin(a => a.ItemTax.OrderId == a.Id);
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                orderItemTaxRepo.WhereDynamicFilter(dynamicFilter);
            }
            var orderItemTax = orderItemTaxRepo.ToList();
            Dictionary<string, Dictionary<string, decimal>> response = new();
            
            foreach (var currentDate in dateRange)
            {
                decimal Tax = 0;
                Dictionary<string, decimal> values = new Dictionary<string, decimal>();
                // Rows are matched on the calendar date of CreatedAt, ignoring the time of day.
                // Dates with no orders still get an entry with Tax 0.
                List<OrderLists> allTaxByDate = orderItemTax.Where(c => c.CreatedAt.Date == currentDate.Date).ToList();
                
                foreach (var orderList in allTaxByDate)
                {
                    if (orderList.ItemTax.TaxId == settingTax.Id)
                    {
                        // Unlike the summary, these sums are not rounded and do not skip rows
                        // whose tax is zero or negative.
                        Tax += orderList.ItemTax.Tax;
                    }
                }

                values.Add("Tax", Tax);
                // The key uses DateTime.ToString(), so its text follows the current culture's date
                // and time format.
                response.Add(currentDate.ToString(), values);
            }
            responseData.Add($"{settingTax.Id}-{settingTax.Name}", response);
        }
        
        var builder = ResponseBuilder.WithRouter(Router)
                                     .Success(responseData);
        
        return builder;
    }

}
