/*
 * Serves stock and inventory reports for one request. The constructor checks for an access-token
 * row matching the request's user id. It builds the inventory report repository with the resulting
 * login flag, and catches any setup error into Code and Message. The four query methods cover
 * current stock, weekly, monthly and summary. Each returns the repository's string, an empty
 * string when no repository was built, or an error response tagged with the request's Router if
 * the repository throws.
 */
using System;
using telviRo.Common;
using telviRo.Model;
using telviRo.Entity;
// ReSharper disable InconsistentNaming

namespace telviRo.Core.Reports.Inventory
{
    public class ReportInventory
    {

        /// <summary>
        /// Null when construction failed; each of the four queries then returns "".
        /// </summary>
        private telviRo.Repository.Reports.Inventory.ReportInventoryRepository Repository { get; set; }

        private Boolean IsLogin { get; set; }

        // this used to store customer number 
        public int UserId { get; set; }

        /// <summary>
        /// 1000001 after a caught setup exception, otherwise 0.
        /// </summary>
        public int Code { get; set; }

        public string? Message { get; set; }

        private telviRo.Repository.Common.ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }

        /// <summary>
        /// 用户初始化
        /// </summary>
        public ReportInventory(RequestModel _request)
        {
            Request = _request;
            // Outside the try, so every query's catch block has a builder to format errors.
            ResponseBuilder = new telviRo.Repository.Common.ResponseBuilder();
            try
            {
                // Example: a request whose UserId has at least one token row gets true; a UserId
                // with no rows gets false.
                IsLogin = false;
                // 初始化登录账户
                if (Common.DB.MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                // 配置repository参数
                Repository = new telviRo.Repository.Reports.Inventory.ReportInventoryRepository(Request) { IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // After this the instance stays usable but inert: every query returns an empty
                // string.
                Message = ex.Message;
                Code = 1000001;
            }
        }


        public string? GetStock(string? param = null)
        {
            try
            {
                return Repository?.GetStock() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Errors raised by the repository are returned as an error response rather than
                // thrown.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetStockByWeek(string? param = null)
        {
            try
            {
                // The weekly and monthly variants differ only in which repository method they
                // call; their fallbacks match GetStock.
                return Repository?.GetStockByWeek() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetStockByMonth(string? param = null)
        {
            try
            {
                return Repository?.GetStockByMonth() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string? GetInventorySummary(string? param = null)
        {
            try
            {
                return Repository?.GetInventorySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }   
        }
    }
}
