/*
 * Wraps the category repository for one request. The constructor sets IsLogin from whether any
 * access-token row matches the request's UserId. It then builds a CategoryRepository from the same
 * request with that flag, and accepts requests that have no token. Each public method delegates to
 * the repository. A null repository maps to an empty string, and a thrown exception maps to an
 * error string from ResponseBuilder routed by Request.Router.
 */
using System;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Repository.Common;
using telviRo.Repository.Menu;
using telviRo.Model;
namespace telviRo.Core.Menu
{
    public class MenuCategory
    {
        /// <summary>
        /// Null when construction failed; the null-conditional calls below rely on this to return
        /// an empty string.
        /// </summary>
        private CategoryRepository Repository { get; set; }
        bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        ResponseBuilder ResponseBuilder { get; set; }
        RequestModel Request { get; set; }
        public MenuCategory(RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // Any token row whose TokenableId equals Request.UserId counts as a login; the
                // flag starts false so a failed lookup leaves it false.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any()) IsLogin = true;
                // IsLogin is assigned by the object initializer after the CategoryRepository
                // constructor returns.
                Repository = new CategoryRepository(Request)
                {
                    IsLogin = IsLogin
                };

            }
            catch (Exception ex)
            {
                // Failure is recorded in Message and code 1000001 only; callers see it only by
                // reading these properties.
                Message = ex.Message;
                Code = 1000001;
            }

        }

        public string GetOne(string id)
        {
            try
            {
                // Repository exceptions are caught here and returned as an error string tagged
                // with Request.Router.
                return Repository?.GetOne(id) ?? string.Empty;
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
        /// <summary>
        /// param is ignored; the sort order can only come from the request the repository was built
        /// with.
        /// </summary>
        public string SortCategory(string param = null)
        {
            try
            {
                return Repository?.SortCategory() ?? string.Empty;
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
        /// The department id goes to the repository as the string it arrived as.
        /// </summary>
        public string GetAllByDepartmentId(string id)
        {
            try
            {
                return Repository?.GetAllByDepartmentId(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

    }
}
