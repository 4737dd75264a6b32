/*
 * Serves sales-by-category reports by delegating to ReportCategoryRepository and returning its
 * string output unchanged. Construction stores the request and a ResponseBuilder. It then marks
 * IsLogin true when any UserAccessTokens row has a TokenableId equal to Request.UserId, and
 * creates the repository with that flag. The three report methods call the repository with no
 * arguments, so the only input passed down is the Request given at construction. Failures come
 * back as ResponseBuilder error strings, or as an empty string when setup left no repository.
 */
using FreeSql;

using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Reports.Sales;
using telviRo.ShareData;
using System;
using System.Linq;

namespace telviRo.Core.Reports.Sales
{
    /// <summary>
    /// Reports Category Core
    /// </summary>
    public class ReportCategory
    {
        /// <summary>
        /// Null when setup failed; each report method then returns string.Empty without reaching
        /// any repository code.
        /// </summary>
        private ReportCategoryRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportCategory(RequestModel _request)
        {
            this.Request = _request;
            // Built outside the try so the report methods can still produce error responses after
            // a failed token lookup.
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                // Starts at false so that a request with no matching token row, or a lookup that
                // throws, leaves the flag false.
                this.IsLogin = false;
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The object initializer assigns IsLogin after the repository's constructor has
                // run, copying the bool computed just above.
                this.Repository = new ReportCategoryRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // The constructor itself does not throw; on failure it records the exception text
                // here and 1000001 in Code.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Category By Daily Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetCategoryDailySummary(string param = null)
        {
            try
            {
                return this.Repository?.GetCategoryDailySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // The error string is built from the stored request's Router and the exception
                // message.
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Categories Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetCategorySummary(string param = null)
        {
            try
            {
                return this.Repository?.GetCategorySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Category By Order Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetCategorySummaryByOrder(string param = null)
        {
            try
            {
                return this.Repository?.GetCategorySummaryByOrder() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
