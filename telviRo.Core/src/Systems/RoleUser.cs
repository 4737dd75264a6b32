/*
 * Handles role-user assignments by forwarding to a role-user repository and returning its response
 * strings. Construction stores the request and flags the user as logged in when any access token's
 * TokenableId equals Request.UserId. That flag goes into the repository. GetByRoleId takes a role
 * id, and the remaining methods mirror the repository's CRUD operations. Each one maps an
 * exception to an error response for Request.Router.
 */
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;
using telviRo.Repository.Setting;
using FreeSql;

namespace telviRo.Core.Systems
{
    public class RoleUser
    {
        #region 属性

        /// <summary>
        /// Stays null when the constructor catches an exception. The wrappers then return an empty
        /// string.
        /// </summary>
        private RoleUserRepository Repository { get; set; }

        /// <summary>
        /// 是否登陆
        /// </summary>
        private bool IsLogin { get; set; }

        /// <summary>
        /// 登录用户ID
        /// </summary>
        public int UserId { get; set; }

        ///<Summary>
        ///核心层返回编号
        ///1000001	初始化失败
        ///1000002	内容为空
        ///</Summary>
        public int Code { get; set; }

        public string Message { get; set; }//核心层返回说明

        #endregion 属性

        #region 核心层公共的用这几样东西

        /// <summary>
        /// Created before the try block so every catch can still build an error response.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }

        /// <summary>
        /// 初始化Repository
        /// </summary>
        /// <param name="_request"></param>
        public RoleUser(RequestModel _request)
        {
            // Stored first because the token query filters on Request.UserId.
            this.Request = _request;

            ResponseBuilder = new ResponseBuilder();

            try
            {
                IsLogin = false;

                // True when at least one token row matches the request's UserId. A database
                // exception skips straight to the catch.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // The repository is created with the request and the computed login flag.
                this.Repository = new RoleUserRepository(Request) { IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // Setup exceptions are kept in Message and Code instead of propagating.
                this.Message = ex.Message;
                this.Code = 1000001;
            }

        }
        #endregion 

        #region RequestBase
        public string GetByRoleId(string id)
        {
            try
            {
                // The role id goes to the repository unchanged. Without a repository the result is
                // an empty string.
                return this.Repository?.GetByRoleId(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Returns the exception message as an error response for the request's router.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string GetAll(string? param = null)
        {
            try
            {
                return this.Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string Create(string? param = null)
        {
            try
            {
                return this.Repository?.Create() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string Update(string? param = null)
        {
            try
            {
                return this.Repository?.Update() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string UpdateOrCreate(string? param = null)
        {
            try
            {
                return this.Repository?.UpdateOrCreate() ?? string.Empty;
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
                return this.Repository?.Remove(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        #endregion RequestBase

        #region CustomMethod



        #endregion CustomMethod
    }
}
