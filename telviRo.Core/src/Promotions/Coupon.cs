/*
 * Handles one request's coupon operations by delegating to a coupon repository and returning its
 * string result. The constructor first checks whether an access-token row exists for the request's
 * user id. It then builds the repository with that login flag. If either step throws, the
 * repository stays null and Code and Message record the failure. Each public method forwards to
 * the matching repository call. It returns an empty string when no repository exists, and turns a
 * thrown exception into an error response tagged with the request's Router.
 */
using System;
using telviRo.Common;
using telviRo.Model;
using telviRo.Entity;
using System.Collections.Generic;
// ReSharper disable InconsistentNaming

namespace telviRo.Core.Promotions
{
    /// <summary>
    /// 优惠券
    /// </summary>
    public class Coupon
    {
        /// <summary>
        /// Stays null when the constructor caught an exception. Every method reaches it through ?.
        /// so that case yields an empty string rather than a NullReferenceException.
        /// </summary>
        private telviRo.Repository.Promotions.CouponRepository Repository { get; set; }

        /// <summary>
        /// Computed once in the constructor and copied into the repository; it is not re-checked on
        /// later calls.
        /// </summary>
        private Boolean IsLogin { get; set; }

        // this used to store customer number 
        public int UserId { get; set; }

        /// <summary>
        /// Remains 0 after a successful constructor; 1000001 means the catch ran and the repository
        /// was never built.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Null unless the constructor failed, then the caught exception's message.
        /// </summary>
        public string? Message { get; set; }

        private telviRo.Repository.Common.ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public Coupon(RequestModel _request)
        {
            // Assigned before the try, so Request.Router is available to every method's catch
            // block.
            Request = _request;
            // Created outside the try, so a failure here escapes the constructor instead of being
            // recorded in Code and Message.
            ResponseBuilder = new telviRo.Repository.Common.ResponseBuilder();
            try
            {
                // Example: with Request.UserId 42, one or several token rows with TokenableId 42
                // give true; no such row leaves false.
                IsLogin = false;
                // 初始化登录账户
                if (Common.DB.MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // 配置repository参数
                Repository = new telviRo.Repository.Promotions.CouponRepository(Request) { IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // The exception is swallowed here. Callers must inspect Code to learn that the
                // methods below will only return empty strings.
                Message = ex.Message;
                Code = 1000001;
            }
        }

        public String? GetOne(String? id)
        {
            try
            {
                // execute query, return report
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                // A repository exception is converted into an error response carrying its message,
                // not rethrown.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public String? GetAll(string? param = null)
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

        public String? Create(string? param = null)
        {
            try
            {
                // Create, Update, UpdateOrCreate, PushItem and RemoveItem share the same null and
                // error handling as the lookups. For instance, after a failed constructor each
                // returns an empty string.
                return Repository?.Create() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }   
        }

        public String? Update(string? param = null)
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

        public String? UpdateOrCreate(string? param = null)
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

        public String? PushItem(string? param = null)
        {
            try
            {
                return Repository?.PushItem() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public String? RemoveItem(string? param = null)
        {
            try
            {
                return Repository?.RemoveItem() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }   
        }

        /// <summary>
        /// The id is handed to the repository as received, including null.
        /// </summary>
        public String? Remove(String? id)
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
