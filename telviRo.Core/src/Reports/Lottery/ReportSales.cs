/*
 * Serves lottery sales reports for one request through a sales report repository. The constructor
 * sets a login flag from whether an access-token row matches the request's user id, builds the
 * repository with it, and catches any setup error into Code and Message. Four methods return
 * vendor and lottery summaries, overall and daily. Each returns the repository's string, or an
 * empty string when the repository was never built. When the repository throws, each returns an
 * error response routed by the request's Router.
 */
using System;
using telviRo.Common;
using telviRo.Model;
using telviRo.Entity;
// ReSharper disable InconsistentNaming

namespace telviRo.Core.Reports.Lottery
{
    public class ReportSales
    {

        /// <summary>
        /// Null after a failed constructor; all four summaries then return "".
        /// </summary>
        private telviRo.Repository.Reports.Lottery.ReportSalesRepository Repository { get; set; }

        private Boolean IsLogin { get; set; }

        // this used to store customer number 
        public int UserId { get; set; }

        /// <summary>
        /// 0 normally; 1000001 when the constructor's try block threw.
        /// </summary>
        public int Code { get; set; }

        public string? Message { get; set; }

        private telviRo.Repository.Common.ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportSales(RequestModel _request)
        {
            Request = _request;
            // Built outside the try so every summary's catch block can use it.
            ResponseBuilder = new telviRo.Repository.Common.ResponseBuilder();
            try
            {
                // Example: Request.UserId 12 with two matching token rows still gives just true;
                // zero rows gives false.
                IsLogin = false;
                // 初始化登录账户
                if (Common.DB.MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // 配置repository参数
                Repository = new telviRo.Repository.Reports.Lottery.ReportSalesRepository(Request) { IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // The failure is kept in Message and Code and the repository is left unset.
                Message = ex.Message;
                Code = 1000001;
            }
        }

        public string? GetVendorsSummary(string? param = null)
        {
            try
            {
              return Repository?.GetVendorsSummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Repository exceptions turn into an error response instead of propagating to the
                // caller.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetVendorsDailySummary(string? param = null)
        {
            try
            {
                // The daily variants use the same null fallback and error wrapping as the overall
                // summaries.
                return Repository?.GetVendorsDailySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetLotterySummary(string? param = null)
        {
            try
            {
                return Repository?.GetLotterySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetLotteryDailySummary(string? param = null)
        {
            try
            {
                return Repository?.GetLotteryDailySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }   
        }
    }
}
