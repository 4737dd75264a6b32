/*
 * Wraps the menu language repository for one request. The constructor sets IsLogin when any
 * access-token row has a TokenableId equal to the request's UserId. It then builds a
 * MenuLanguageRepository from the same request with that flag, and does not refuse requests
 * without a token. Each method forwards to the repository. A repository that was never created
 * yields an empty string, and a repository exception yields an error string from ResponseBuilder
 * for Request.Router.
 */
using System;
using telviRo.Model;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Repository.Language;
using telviRo.Repository.Common;

namespace telviRo.Core.Menu
{

    /// <summary>
    /// MenuLanguage 语言包
    /// </summary>
    public class MenuLanguage
    {
        /// <summary>
        /// Repository Object
        /// </summary>
        private MenuLanguageRepository Repository { get; set; }
        /// <summary>
        /// Copied to the repository after construction; not read anywhere else in this class.
        /// </summary>
        bool IsLogin { get; set; }
        /// <summary>
        /// 用户Id
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Message { get; set; }


        /// <summary>
        /// Created before the try block so the catch blocks can use it even when setup fails.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }
        RequestModel Request { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_request"></param>
        public MenuLanguage(RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();

            try
            {
                IsLogin = false;
                // Only TokenableId is matched, so one token row for the user id is enough.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any()) IsLogin = true;
                // IsLogin is applied by the object initializer, after the repository constructor
                // has run.
                Repository = new MenuLanguageRepository(Request)
                {
                    IsLogin = IsLogin
                };

            }
            catch (Exception ex)
            {
                // Nothing is thrown: Repository stays null and the methods return an empty string
                // instead of an error.
                Message = ex.Message;
                Code = 1000001;
            }


        }


        /// <summary>
        /// 根据ID获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetOne(string id)
        {
            try
            {
                // Null-conditional plus coalesce turns a missing repository into an empty string;
                // thrown exceptions become an error string.
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取全部
        /// </summary>
        /// <param name="param">为空</param>
        /// <returns></returns>
        public string GetAll(string param = null)
        {
            try
            {
                // param is not forwarded; the repository relies on the request it received at
                // construction.
                return Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="param">为空</param>
        /// <returns></returns>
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

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="param">为空</param>
        /// <returns></returns>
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
        /// 通过主键和外键更新，如果不存在则插入一条数据
        /// </summary>
        /// <param name="param">为空</param>
        /// <returns></returns>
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
        /// 删除
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public string Remove(string id)
        {
            try
            {
                // The id is passed unchanged; a repository exception comes back as an error
                // string, not as a thrown exception.
                return Repository?.Remove(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

    }
}
