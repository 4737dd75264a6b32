/*
 * Wraps an ItemAttributeValueRepository for one request. The constructor marks the request as
 * logged in when any access token's TokenableId equals Request.UserId. It then builds the
 * repository with that flag and does not refuse anonymous requests. Each public method forwards to
 * the repository. A repository that failed to build gives an empty string, and repository
 * exceptions become an error string from ResponseBuilder for Request.Router.
 */
using System;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Menu;
namespace telviRo.Core.Menu
{
    public class MenuAttributeValue
    {
        /// <summary>
        /// The repository type is ItemAttributeValueRepository, not one named after this class.
        /// </summary>
        private ItemAttributeValueRepository Repository { get; set; }
        /// <summary>
        /// Passed to the repository through an object initializer, so it is set only after the
        /// repository constructor runs.
        /// </summary>
        bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        ResponseBuilder ResponseBuilder { get; set; }
        RequestModel Request { get; set; }
        
        public MenuAttributeValue(RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // Only TokenableId is matched, so any token row for the user id sets IsLogin.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any()) IsLogin = true;
                Repository = new ItemAttributeValueRepository(Request)
                {
                    IsLogin = IsLogin
                };

            }
            catch (Exception ex)
            {
                // The error is stored but not thrown; Repository stays null and each method then
                // returns an empty string.
                Message = ex.Message;
                Code = 1000001;
            }

        }

        public string GetOne(string id)
        {
            try
            {
                // An empty string means either that the repository was never built or that it
                // returned null; an exception gives an error string instead.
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

        /// <summary>
        /// attributeId is passed through unchanged to the repository's lookup.
        /// </summary>
        public string GetAllById(string attributeId)
        {
            try
            {
                return Repository?.GetAllById(attributeId) ?? string.Empty;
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
                // param is not forwarded; creation data can only reach the repository through the
                // request given at construction.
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

    }
}
