/*
 * Serves loyalty point log lookups for one request through a point-log repository. The constructor
 * sets a login flag by checking for an access-token row matching the request's user id, then
 * builds the repository with that flag. A setup exception is caught into Code and Message and
 * leaves the repository null. GetOne and GetAll return the repository's string. They return an
 * empty string when no repository exists, and an error response tagged with the request's Router
 * when the repository throws.
 */
using System;
using telviRo.Common;
using telviRo.Model;
using telviRo.Entity;
// ReSharper disable InconsistentNaming

namespace telviRo.Core.Reports.Loyalty
{
    public class PointLog
    {

        /// <summary>
        /// Null when construction failed; GetOne and GetAll then return "".
        /// </summary>
        private telviRo.Repository.Reports.Loyalty.PointLogRepository Repository { get; set; }

        private Boolean IsLogin { get; set; }

        // this used to store customer number 
        public int UserId { get; set; }
        /// <summary>
        /// 1000001 after a caught constructor exception, otherwise 0.
        /// </summary>
        public int Code { get; set; }
        public string? Message { get; set; }

        private telviRo.Repository.Common.ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }


        /// <summary>
        /// 用户初始化
        /// </summary>
        public PointLog(RequestModel _request)
        {
            Request = _request;
            // Created before the try so the catch blocks in both methods always have it.
            ResponseBuilder = new telviRo.Repository.Common.ResponseBuilder();
            try
            {
                // At least one token row whose TokenableId equals Request.UserId makes this true;
                // none keeps it false.
                IsLogin = false;
                // 初始化登录账户
                if (Common.DB.MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // 配置repository参数
                Repository = new telviRo.Repository.Reports.Loyalty.PointLogRepository(Request){ IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // The exception is stored rather than thrown, so construction finishes with a null
                // repository.
                Message = ex.Message;
                Code = 1000001;
            }
        }

        /// <summary>
        /// Get a Point Log.
        /// </summary>
        public String? GetOne(String? id)
        {
            try
            {
                // execute query, return report
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                // The repository's exception message is returned inside an error response.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Display all Loyalty Point logs
        /// </summary>
        public String? GetAll(string? param = null)
        {
            try
            {
                // Example: when Code is 1000001 this returns "" without querying anything.
                return Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
    }
}
