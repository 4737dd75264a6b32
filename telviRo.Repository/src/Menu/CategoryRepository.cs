/*
 * Serves CRUD requests for menu categories and returns every result as a string built by a shared
 * ResponseBuilder. The constructor copies the request fields once, so each method reads its JSON
 * body from Data and its query string from Parameters. Each reply then adds Router to the
 * builder's recall and station settings. Writes that touch several tables run inside a
 * DB.Transaction callback: the category row, its language rows tagged with the key "category", its
 * tax links and the department stored on its item links. Reads use that same "category" key to
 * filter languages, so the writers and readers must agree on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;
using telviRo.Repository.Terminals;
using static System.Web.HttpUtility;

namespace telviRo.Repository.Menu
{
    public class CategoryRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }

        public List<String> IgnoreLogin { get; set; } = new();
        public bool IsLogin { set; get; }
        public string StationId { get; set; }
        
        /// <summary>
        /// Null Recall and StationId become empty strings. The builder is set up here once and
        /// shared by whichever method the caller invokes next.
        /// </summary>
        public CategoryRepository(Model.RequestModel request)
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
            
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }
        
        public string GetOne(string id)
        {
            var menuCategories = DB.Select<MenuCategories>().Where(item => item.Id == id).ToOne();
            if (menuCategories != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(menuCategories);
            }
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");

        }
        /// <summary>
        /// Query options come from Parameters as a URL query string. A missing or non-numeric page
        /// gives 0 and perpage gives 10, and paging is applied only when both are above zero. So
        /// "page=2&amp;perpage=10" returns the second block of ten, while omitting page returns
        /// every row.
        /// </summary>
        public string GetAll()
        {
            DynamicFilterInfo filter = null;
            var paramsQuery = System.Web.HttpUtility.ParseQueryString(Parameters ?? String.Empty);
            var page = int.TryParse(paramsQuery.Get("page"), out var resultPage) ? resultPage : 0;
            var perpage = int.TryParse(paramsQuery.Get("perpage"), out var resultPerPage) ? resultPerPage : 10;
            var keyFilter = paramsQuery.Get("filter");
            var dept = paramsQuery.Get("dept");
            // filter holds a JSON DynamicFilterInfo, and it is applied only when it has at least
            // one entry.
            if (keyFilter != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(keyFilter);

            var sql = DB.Select<MenuCategories>();
            if (filter!=null&&filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            sql
                .Include(t => t.Department)
                .IncludeMany(t => t.Tax, then => then
                    .Include(tt => tt.CategoryTax))
                .IncludeMany(lng => lng.Languages, then =>then
                .Where(k=>k.Key=="category"));

            // The total is counted here, before Page and before the dept condition, so it counts
            // every row that matches the dynamic filter.
            sql.Count(out var total);
            if (page>0&&perpage>0) sql.Page(page, perpage);
            // Only the presence of dept matters; any value limits the result to categories whose
            // department has Status 1.
            if (dept != null) sql.Where(c => c.Department.Status == 1);
            sql.OrderBy(c => c.Sort);
            var menuCategories = sql.ToList();
            if (menuCategories!=null)
            {
                foreach (var category in menuCategories)
                {
                    // FileManageRepository.SyncFile is called on each category's icon before the
                    // list is returned.
                    FileManageRepository.SyncFile(category.Icon);
                }
            }
            var response = ResponseBuilder.WithRouter(Router).WithTotal(total).Success(menuCategories);
            return response;
        }

        /// <summary>
        /// Upserts the posted category with its languages and tax links. It returns the stored
        /// category, with Tax replaced by the stored link rows.
        /// </summary>
        public string Create()
        {
            MenuCategories response = new MenuCategories();
            DB.Transaction(() =>
            {
                var menu = Data.DeserializeObject<MenuCategories>();
                response = DB.GetRepository<MenuCategories>().InsertOrUpdate(menu);
                
                
                // Each language row is tied to menu.Id and tagged "category", the key that GetAll,
                // GetAllByDepartmentId and Remove filter on.
                foreach (var item in menu.Languages)
                {
                    item.ItemId = menu.Id;
                    item.Key = "category";
                    DB.GetRepository<MenuLanguage>().InsertOrUpdate(item);
                }
                
                // A null Tax skips the links entirely. Each tax link takes response.Id, the id of
                // the row that InsertOrUpdate returned.
                if (menu.Tax is not null)
                {
                    var listItem = new List<MenuCategoryToTax>();
                    foreach (var item in menu.Tax)
                    {
                        item.ItemId = response.Id;
                        var result =DB.GetRepository<MenuCategoryToTax>().InsertOrUpdate(item);
                        listItem.Add(result);
                    }
                    response.Tax = listItem;
                }
            });
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Replaces a category in place. Success requires the main update to affect more than zero
        /// rows, and the reply carries that row count rather than the entity.
        /// </summary>
        public string Update()
        {
            var response = 0;
            var item = Data.DeserializeObject<MenuCategories>();
            // The stored row is read before any change, so its old DepartmentId can locate the
            // item links that must follow the category into its new department.
            var oldCategory = DB.Select<MenuCategories>(item.Id).ToOne();
            DB.Transaction(() =>
            {
                response = DB.Update<MenuCategories>().SetSource(item).ExecuteAffrows();
                // In FreeSql, Set with == assigns the value. Item links in the old department for
                // this category get the new DepartmentId.
                DB.Update<MenuCategoriesToItems>()
                    .Where(c => c.DepartmentId == oldCategory.DepartmentId)
                    .Where(c => c.CategoryId == oldCategory.Id)
                    .Set(c => c.DepartmentId == item.DepartmentId)
                    .ExecuteAffrows();

                foreach (var language in item.Languages)
                {
                    language.ItemId = item.Id;
                    language.Key = "category";
                    // Languages are updated by their own Id only; none is inserted here.
                    DB.Update<MenuLanguage>(language.Id).SetSource(language).ExecuteAffrows();
                }
                
                // Tax syncing has three cases. Null leaves the links alone, and an empty list
                // deletes every link. A non-empty list upserts each link and then deletes the
                // stored links whose ids were not returned. For example, stored {a,b,c} and
                // submitted a, c and a new d give currentIds {a,c,d}, so b is deleted.
                if (item.Tax is not null)
                {
                    var listItem = new List<MenuCategoryToTax>();
                    if (item.Tax.Count > 0)
                    {
                        var existIds = DB.Select<MenuCategoryToTax>().Where(m=>m.ItemId==oldCategory.Id).ToList(o=>o.Id);
                        var currentIds = new List<string>();
                        foreach (var tax in item.Tax)
                        {
                            tax.ItemId = oldCategory.Id;
                            var result = DB.GetRepository<MenuCategoryToTax>().InsertOrUpdate(tax);
                            listItem.Add(result);
                            currentIds.Add(result.Id);
                        }
                        var idsWillDelete = existIds.Except(currentIds).ToList();
                        if(idsWillDelete.Any()) DB.Delete<MenuCategoryToTax>(idsWillDelete).ExecuteAffrows();
                    }
                    else
                    {
                        DB.Delete<MenuCategoryToTax>().Where(p=>p.ItemId==oldCategory.Id).ExecuteAffrows();
                    }
                    
                }
            });
            if (response>0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Works like Update but tolerates a new category. oldCategory is null when no row has
        /// item.Id, and then the item-link move is skipped.
        /// </summary>
        public string UpdateOrCreate()
        {
            var response = new MenuCategories();
            var item = Data.DeserializeObject<MenuCategories>();
            var oldCategory = DB.Select<MenuCategories>(item.Id).ToOne();
            DB.Transaction(() =>
            {
                response = DB.GetRepository<MenuCategories>().InsertOrUpdate(item);
                if (oldCategory != null)
                DB.Update<MenuCategoriesToItems>()
                    .Where(c => c.DepartmentId == oldCategory.DepartmentId)
                    .Where(c => c.CategoryId == oldCategory.Id)
                    .Set(c => c.DepartmentId == item.DepartmentId)
                    .ExecuteAffrows();

                foreach (var language in item.Languages)
                {
                    language.ItemId = item.Id;
                    language.Key = "category";
                    DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
                }
                
                if (item.Tax is not null)
                {
                    var listItem = new List<MenuCategoryToTax>();
                    if (item.Tax.Count > 0)
                    {
                        // Existing links are looked up by response.Id, the id of the upserted row,
                        // so a newly created category starts with none.
                        var existIds = DB.Select<MenuCategoryToTax>().Where(m=>m.ItemId==response.Id).ToList(o=>o.Id);
                        var currentIds = new List<string>();
                        foreach (var tax in item.Tax)
                        {
                            tax.ItemId = response.Id;
                            var result = DB.GetRepository<MenuCategoryToTax>().InsertOrUpdate(tax);
                            listItem.Add(result);
                            currentIds.Add(result.Id);
                        }
                        var idsWillDelete = existIds.Except(currentIds).ToList();
                        if(idsWillDelete.Any()) DB.Delete<MenuCategoryToTax>(idsWillDelete).ExecuteAffrows();
                    }
                    else
                    {
                        DB.Delete<MenuCategoryToTax>().Where(p=>p.ItemId==response.Id).ExecuteAffrows();
                    }

                    // response.Tax becomes the upserted links, which is an empty list when an
                    // empty Tax was submitted.
                    response.Tax = listItem;
                }
            });
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }
        
        /// <summary>
        /// Each posted entry changes only the Sort column of the row with its Id; other fields in
        /// the body are ignored. The updates run one by one outside a transaction, and the reply
        /// echoes the posted list.
        /// </summary>
        public string SortCategory()
        {
            var data = Data.DeserializeObject<List<MenuCategories>>();
            foreach (var item in data)
            {
                DB.Update<MenuCategories>(item.Id).Set(c => c.Sort == item.Sort).ExecuteAffrows();
            }
            var response = ResponseBuilder.WithRouter(Router).Success(data);
            return response;
        }
        
        public string Remove(string id)
        {
            var response = 0;
            // Deletion is refused while any item or modifier link still references the category,
            // so those links must be removed first.
            var haveItem = DB.Select<MenuCategoriesToItems>().Where(c => c.CategoryId == id).Any();
            var haveModifier = DB.Select<MenuCategoryToModifies>().Where(c => c.CategoryId == id).Any();
            if (haveItem || haveModifier)
            {
                return ResponseBuilder.WithRouter(Router).Error("Please remove items first");
            }
            // The category row and its "category" language rows are deleted together. Success,
            // which returns the id, depends only on the category delete affecting a row.
            DB.Transaction(() =>
            {
                response = DB.Delete<MenuCategories>().Where(item => item.Id == id).ExecuteAffrows();
                DB.Delete<MenuLanguage>().Where(item => item.ItemId == id).Where(item=>item.Key=="category").ExecuteAffrows();
            });
            if (response>0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
        
        /// <summary>
        /// Returns one department's categories with their tax links and "category" languages, with
        /// no paging and no ordering. Each icon is passed to FileManageRepository.SyncFile, as in
        /// GetAll.
        /// </summary>
        public string GetAllByDepartmentId(string id)
        {
            var result = DB.Select<MenuCategories>()
                .IncludeMany(t => t.Tax, then => then
                    .Include(tt => tt.CategoryTax))
                .IncludeMany(language => language.Languages, then => then.Where(lang=>lang.Key=="category"))
                .Where(m => m.DepartmentId == id).ToList();
            if (result != null)
            {
                foreach (var item in result)
                {
                    FileManageRepository.SyncFile(item.Icon);
                }
            }
            var response = ResponseBuilder.WithRouter(Router).Success(result);
            return response;
        }
    }
}
