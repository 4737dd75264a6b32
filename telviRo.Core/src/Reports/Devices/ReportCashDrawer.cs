/*
 * Serves cash drawer transaction reports for one request. The constructor checks for an access
 * token matching the request's user id. It then builds the report repository with that login flag,
 * catching any setup error into Code and Message. GetCashDrawerTransactions returns the repository
 * result. It gives an empty string if the repository was never built, and an error response when
 * the repository throws.
 */
using System;
using telviRo.Common;
using telviRo.Model;
using telviRo.Entity;
// ReSharper disable InconsistentNaming

namespace telviRo.Core.Reports.Devices
{
    public class ReportCashDrawer
    {
        /// <summary>
        /// Null after a caught setup failure; the method below then returns "" instead of throwing.
        /// </summary>
        private telviRo.Repository.Reports.Devices.ReportCashDrawerRepository Repository { get; set; }

        private Boolean IsLogin { get; set; }

        // this used to store customer number 
        public int UserId { get; set; }

        /// <summary>
        /// 1000001 after a failed constructor, 0 otherwise.
        /// </summary>
        public int Code { get; set; }

        public string? Message { get; set; }

        private telviRo.Repository.Common.ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }


        /// <summary>
        /// 用户初始化
        /// </summary>
        public ReportCashDrawer(RequestModel _request)
        {
            Request = _request;
            // Created before the try, so it exists whenever an instance exists.
            ResponseBuilder = new telviRo.Repository.Common.ResponseBuilder();
            try
            {
                // Example: Request.UserId 3 with a matching token row gives true; without one,
                // false.
                IsLogin = false;
                // 初始化登录账户
                if (Common.DB.MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // 配置repository参数
                Repository = new telviRo.Repository.Reports.Devices.ReportCashDrawerRepository(Request){ IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                Code = 1000001;
            }
        }

        public String? GetCashDrawerTransactions(string? param = null)
        {
            try
            {
                return Repository?.GetCashDrawerTransactions() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // The exception text is wrapped in an error response routed by Request.Router
                // rather than rethrown.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
    }
}
