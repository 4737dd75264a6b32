/*
 * Wraps the menu item repository for one request. The constructor checks for any access-token row
 * with a TokenableId equal to the request's UserId and records the result in IsLogin. It then
 * builds an ItemRepository from the same request and hands it that flag, without turning away
 * requests that lack a token. Each public method delegates one call to the repository. If
 * construction failed, the methods return an empty string. If the repository throws, they return
 * an error string from ResponseBuilder for Request.Router.
 */
using System;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Menu;
namespace telviRo.Core.Menu
{
    public class MenuItem
    {
        /// <summary>
        /// Repository Object
        /// </summary>
        private ItemRepository Repository { get; set; }
        /// <summary>
        /// Forwarded to the repository; this class only records it.
        /// </summary>
        bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Created outside the try block so each method's catch can still build an error string
        /// after a failed construction.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }

        RequestModel Request { get; set; }
        public MenuItem(RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // Only TokenableId is compared, so a single token row for the user id makes the
                // request count as logged in.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any()) IsLogin = true;
                // The object initializer sets IsLogin after the ItemRepository constructor has
                // finished.
                Repository = new ItemRepository(Request)
                {
                    IsLogin = IsLogin
                };

            }
            catch (Exception ex)
            {
                // No exception escapes; Repository stays null and the methods return an empty
                // string.
                Message = ex.Message;
                Code = 1000001;
            }

        }


        public string GetOne(string id)
        {
            try
            {
                // A null repository yields null from the call, which the coalesce turns into an
                // empty string.
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// Same wrapping as GetOne, but calls the repository's detail lookup with the same id
        /// string.
        /// </summary>
        public string GetOneDetail(string id)
        {
            try
            {
                return Repository?.GetOneDetail(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetAll(string param = null)
        {
            try
            {
                return Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// param is not passed on, as in the other methods with an optional param.
        /// </summary>
        public string GetAllForPromotion(string param = null)
        {
            try
            {
                return Repository?.GetAllForPromotion() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// parameters is forwarded unchanged; the repository interprets its content.
        /// </summary>
        public string GetAllByFilter(string parameters)
        {
            try
            {
                return Repository?.GetAllByFilter(parameters) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetAllBySku(string parameters)
        {
            try
            {
                return Repository?.GetAllBySku(parameters) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetAllByCategory(string parameters)
        {
            try
            {
                return Repository?.GetAllByCategory(parameters) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// The raw parameters string goes to the repository's paged lookup with no parsing here.
        /// </summary>
        public string GetPageByCategory(string parameters)
        {
            try
            {
                return Repository?.GetPageByCategory(parameters) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// The parameters string is passed straight through; only exceptions are handled here.
        /// </summary>
        public string GetKitchenPrintItem(string parameters)
        {
            try
            {
                return Repository?.GetKitchenPrintItem(parameters) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string Create(string param = null)
        {
            try
            {
                return Repository?.Create() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string Update(string param = null)
        {
            try
            {
                return Repository?.Update() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// param is ignored; the update data reaches the repository only through the stored
        /// request.
        /// </summary>
        public string QuickUpdate(string param = null)
        {
            try
            {
                return Repository?.QuickUpdate() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string UpdateOrCreate(string param = null)
        {
            try
            {
                return Repository?.UpdateOrCreate() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string Remove(string id)
        {
            try
            {
                return Repository?.Remove(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// param is not forwarded; the repository is called with no arguments.
        /// </summary>
        public string PrintLabel(string param = null)
        {
            try
            {
                return Repository?.PrintLabel() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// Exceptions from sorting are returned as an error string for Request.Router, not thrown.
        /// </summary>
        public string SortItems(string param = null)
        {
            try
            {
                return Repository?.SortItems() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
    }
}
