/*
 * Serves CRUD requests for tax settings. The constructor copies the request's body, router and
 * identifiers into properties. Each method reads or writes SettingTax rows through MySqlORM.DB and
 * returns a string from the shared ResponseBuilder with the router attached. Writes that can
 * change the default tax first clear the existing IsDefault flags, and each successful write
 * reloads GlobalCache.Tax so the cached list and DefaultTax follow the table. Removing a tax also
 * deletes its MenuItemToTax and MenuCategoryToTax link rows.
 */
using Newtonsoft.Json.Linq;
using System.Data.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Setting
{
    public class TaxRepository
    {
        /// <summary>
        /// One builder per repository instance: recall and station are fixed in the constructor,
        /// and each method adds the router before producing its success or error string.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as text; Create, Update, UpdateOrCreate, SortItems and SetDefault
        /// deserialize their input from it.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public bool IsLogin { get; set; }
        public List<string>? IgnoreLogin { get; set; } = new List<string>();
        public string? StationId { get; set; }
        public TaxRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            // The body is turned into a string so SerializeData can parse it later; a missing body
            // leaves Data null.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A null station becomes an empty string, so the builder below never receives null.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
                           .SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // Looks up by Id; when no row matches, model is null and the error branch below
            // answers.
            SettingTax model = MySqlORM.DB.Select<SettingTax>()
                                            .Where(item => item.Id == id)
                                            .ToOne();
            if (model != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                      .Success(model);

            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Get Item Failed");
        }

        public string GetAll()
        {
            // Returns every tax row with no filter or paging; an empty table still gives a success
            // with an empty list.
            List<SettingTax> model = MySqlORM.DB.Select<SettingTax>().ToList();
            return ResponseBuilder.WithRouter(Router)
                                  .Success(model);
        }

        public string Create()
        {
            SettingTax tax = SerializeData.DeserializeObject<SettingTax>(Data);
            // Only a tax arriving as default triggers the reset: every row flagged 1 is set to 0,
            // so after the save below the incoming tax is the one default. A non-default tax
            // leaves existing flags alone.
            if (tax.IsDefault == 1)
            {
                MySqlORM.DB.Update<SettingTax>()
                        .Set(m => m.IsDefault, 0)
                        .Where(t => t.IsDefault == 1)
                        .ExecuteAffrows();
            }
            // Same repository call as UpdateOrCreate; any non-null result counts as success.
            SettingTax resp = MySqlORM.DB.GetRepository<SettingTax>().InsertOrUpdate(tax);
            if (resp != null)
            {
                // The cache is rebuilt from the table rather than patched. DefaultTax is the first
                // row with IsDefault 1, or null when none is flagged; e.g. rows A(0), B(1) give B.
                GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Create Failed");
        }
        public string Update()
        {
            SettingTax tax = SerializeData.DeserializeObject<SettingTax>(Data);
            // The flag reset runs before the update and whatever the update's outcome.
            if (tax.IsDefault == 1)
            {
                MySqlORM.DB.Update<SettingTax>()
                        .Set(m => m.IsDefault, 0)
                        .Where(t => t.IsDefault == 1)
                        .ExecuteAffrows();
            }
            // On success the payload is the affected-row count, not the saved entity as in Create;
            // 0 rows means nothing matched and gives an error response.
            int resp = MySqlORM.DB.Update<SettingTax>().SetSource(tax).ExecuteAffrows();
            if (resp > 0)
            {
                GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            SettingTax tax = SerializeData.DeserializeObject<SettingTax>(Data);
            if (tax.IsDefault == 1)
            {
                MySqlORM.DB.Update<SettingTax>()
                        .Set(m => m.IsDefault, 0)
                        .Where(t => t.IsDefault == 1)
                        .ExecuteAffrows();
            }
            SettingTax resp = MySqlORM.DB.GetRepository<SettingTax>().InsertOrUpdate(tax);
            if (resp != null)
            {
                GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // Deletes by Id; an unknown id affects 0 rows and goes to the error branch with
            // nothing else changed.
            int resp = MySqlORM.DB.Delete<SettingTax>().Where(item => item.Id == id).ExecuteAffrows();
            if (resp > 0)
            {
                // The refresh runs after the delete, so if the removed tax was the default,
                // DefaultTax becomes null until another tax is made default.
                GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
                GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
                // Link rows are deleted only after the tax itself was deleted; the success payload
                // echoes the removed id.
                MySqlORM.DB.Delete<MenuItemToTax>().Where(t => t.TaxId == id).ExecuteAffrows();
                MySqlORM.DB.Delete<MenuCategoryToTax>().Where(t => t.TaxId == id).ExecuteAffrows();
                return ResponseBuilder.WithRouter(Router)
                                    .Success(id);
            }
            return ResponseBuilder.WithRouter(Router)
                                    .Error("Remove Failed");
        }

        public string SortItems()
        {
            // Each element carries an Id and a new Sort value. Each element gets its own UPDATE
            // touching only Sort; e.g. [{Id:"a",Sort:2},{Id:"b",Sort:1}] issues two updates.
            List<SettingTax> reqModel = SerializeData.DeserializeObject<List<SettingTax>>(Data);
            foreach (SettingTax item in reqModel)
            {
                MySqlORM.DB.Update<SettingTax>(item.Id)
                            .Set(m => m.Sort, item.Sort)
                            .ExecuteAffrows();
            }
            // Success is reported without checking affected rows, so unknown ids or an empty list
            // still return true.
            string resp = ResponseBuilder.WithRouter(Router)
                                        .Success(true);
            return resp;
        }

        public string SetDefault()
        {
            // Only the Id of the request body is used.
            SettingTax reqModel = SerializeData.DeserializeObject<SettingTax>(Data);
            List<SettingTax> taxes = MySqlORM.DB.Select<SettingTax>().ToList();
            // Rewrites every row: the matching Id gets 1 and each other row 0. With rows A, B, C
            // and request B the result is A=0, B=1, C=0; an Id matching none leaves no default,
            // and DefaultTax becomes null.
            foreach (SettingTax item in taxes)
            {
                sbyte flag = 0;
                if (reqModel.Id == item.Id) flag = 1;
                MySqlORM.DB.Update<SettingTax>(item.Id)
                            .Set(m => m.IsDefault, flag)
                            .ExecuteAffrows();
            }
            // Reloaded after all flag writes so the cache reflects the final state.
            GlobalCache.Tax.Taxes = MySqlORM.DB.Select<SettingTax>().ToList();
            GlobalCache.Tax.DefaultTax = GlobalCache.Tax.Taxes.Where(x => x.IsDefault == 1).FirstOrDefault();
            string resp = ResponseBuilder.WithRouter(Router)
                                        .Success(true);
            return resp;
        }
    }
}
