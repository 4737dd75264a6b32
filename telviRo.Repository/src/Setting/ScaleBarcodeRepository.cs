/*
 * Serves scale barcode format settings (SettingScaleBarcodeFormats rows) from MySqlORM.DB and
 * returns ResponseBuilder strings tagged with the request's router. GetAll parses page, perpage
 * and a JSON filter from the Parameters query string and counts the filtered rows before paging.
 * For each returned row it then turns the Departments JSON text into DepartmentResponse entries,
 * looking up each entry's tax name in SettingTax. The single-row methods read the body or take an
 * id and write through the same DB instance.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using System.Collections.Specialized;
using telviRo.Entity;
using telviRo.Entity.Model;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Setting
{
    public class ScaleBarcodeRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public string StationId { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; } = false;
        public ScaleBarcodeRepository(RequestModel request)
        {
            // Checked first; a null Method is treated as an empty string.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId??string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId); 
        }

        public string GetOne(string id)
        {
            // A missing Id gives null from ToOne, which leads to "Get Item Failed".
            var data = telviRo.Common.DB.MySqlORM.DB.Select<SettingScaleBarcodeFormats>()
                .Where(item => item.Id == id)?.ToOne();
            if (data != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(data);
            }
            return ResponseBuilder.WithRouter(Router)
                                        .Error("Get Item Failed");
        }
        public string GetAll()
        {
            DynamicFilterInfo filters=null;

            // Query values are URL-decoded here; a null Parameters parses as an empty query.
            NameValueCollection queryParams = System.Web.HttpUtility.ParseQueryString(Parameters??string.Empty);
            // Without a valid page the value is 0, which disables paging so every filtered row is
            // returned.
            int page = int.TryParse(queryParams.Get("page"), out int t1) ? t1 : 0;
            int perpage = int.TryParse(queryParams.Get("perpage"), out int t2) ? t2 : 10;
            var filter = queryParams.Get("filter");
            // The filter parameter must be JSON for a FreeSql DynamicFilterInfo; an empty Filters
            // list is ignored below.
            if (filter != null)
                filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var select = telviRo.Common.DB.MySqlORM.DB.Select<SettingScaleBarcodeFormats>();

            if (filters != null && filters.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filters);
            }

            // The total is taken after filtering and before paging. For example, 12 matches with
            // "page=2&perpage=5" give a count of 12 and rows 6 to 10.
            select.Count(out long count);
            if (page > 0 && perpage > 0)
                select.Page(page, perpage);


            // Applied when ToList runs, so the descending Id order also governs which rows fall on
            // each page.
            select.OrderByDescending(c => c.Id);
            
            var data = select.ToList();
            // Runs after the page has been fetched, so enrichment costs one tax query per
            // department on each returned row.
            foreach(var item in data)
            {
                // Any failure, such as Departments text that is not a department array, is
                // swallowed for that row only; DepartmentResponse stays unset there and later rows
                // are still processed.
                try
                {
                    var departments = telviRo.Common.Helper.SerializeData.DeserializeObject<List<SettingBarcodeDepartmentModel>>(item.Departments);
                    if (departments != null)
                    {
                        List<SettingBarcodeDepartmentModel> excuted = new();
                        foreach (var department in departments)
                        {
                            // Builds a fresh model holding only DeptId, TaxId and TaxTitle, so
                            // other fields of the stored department entries do not appear in the
                            // response.
                            SettingBarcodeDepartmentModel temp = new SettingBarcodeDepartmentModel(); ;
                            temp.DeptId=department.DeptId;
                            temp.TaxId=department.TaxId;

                            // Looks up the tax by the department's TaxId; when none matches,
                            // TaxTitle keeps its default and the department is still added.
                            var tax = telviRo.Common.DB.MySqlORM.DB.Select<SettingTax>().Where(t => t.Id == department.TaxId)
                                      .ToOne();
                            if(tax != null)
                            temp.TaxTitle = tax.Name;

                            excuted.Add(temp);
                        }
                        // Set only when the Departments text deserialized to a non-null list; the
                        // stored Departments value is left unchanged.
                        item.DepartmentResponse = excuted;
                    }

                }
                catch { }
            }

            return ResponseBuilder.WithRouter(Router)
                                     .WithTotal(count)
                                     .Success(data);
        }
        public string Create()
        {
            var modal=telviRo.Common.Helper.SerializeData.DeserializeObject<SettingScaleBarcodeFormats>(Data);

            // Inserts or updates by key and returns the saved entity for the payload.
            var resposne=telviRo.Common.DB.MySqlORM.DB.GetRepository<SettingScaleBarcodeFormats>().InsertOrUpdate(modal);

            if (resposne != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(resposne);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Create Failed");
        }
        public string Update()
        {
            var modal = telviRo.Common.Helper.SerializeData.DeserializeObject<SettingScaleBarcodeFormats>(Data);

            // Matches the row by the model's primary key; no affected row returns "Update Failed".
            var resposne = telviRo.Common.DB.MySqlORM.DB.Update<SettingScaleBarcodeFormats>()
                .SetSource(modal)
                .ExecuteAffrows();

            if (resposne>0)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(resposne);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Update Failed");
        }
        public string UpdateOrCreate()
        {
            var modal = telviRo.Common.Helper.SerializeData.DeserializeObject<SettingScaleBarcodeFormats>(Data);

            var resposne = telviRo.Common.DB.MySqlORM.DB.GetRepository<SettingScaleBarcodeFormats>().InsertOrUpdate(modal);

            if (resposne != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(resposne);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("UpdateOrCreate Failed");
        }
        public string Remove(string id)
        {
            // On success the id is echoed; no deleted row returns "Remove Failed".
            var resposne =telviRo.Common.DB.MySqlORM.DB.Delete<SettingScaleBarcodeFormats>()
                .Where(item => item.Id == id)
                .ExecuteAffrows();

            if (resposne > 0)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(id);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Remove Failed");
        }

    }
}
