/*
 * Serves overall sales summaries, for the whole period, per day and per hour, by delegating to
 * ReportSummaryRepository. The constructor records the request and a ResponseBuilder. It then
 * checks for any UserAccessTokens row with a TokenableId equal to Request.UserId and builds the
 * repository with that result as IsLogin. Each method returns the repository's string. A null
 * repository left by a failed setup gives an empty string, and a repository exception gives a
 * ResponseBuilder error string.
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
    /// Reports Summary Core
    /// </summary>
    public class ReportSummary
    {
        /// <summary>
        /// Null after a failed setup; every method then returns string.Empty.
        /// </summary>
        private ReportSummaryRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportSummary(RequestModel _request)
        {
            // Kept for the token query and for the Router used in error responses.
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // A user id with no rows in the token table leaves IsLogin false; one or more rows
                // set it true.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The repository is constructed with the same request and is given the login flag
                // through the initializer.
                this.Repository = new ReportSummaryRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // Setup failure is reported through Message and Code (1000001) rather than by
                // throwing.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSummary(string param = null)
        {
            try
            {
                // Returns the repository's summary string, or an error string built from the
                // exception message.
                return this.Repository?.GetSummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Day Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetDaySummary(string param = null)
        {
            try
            {
                return this.Repository?.GetDaySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Hourly Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetHourlySummary(string param = null)
        {
            try
            {
                // Hourly breakdown; the null and error handling are the same as in GetSummary.
                return this.Repository?.GetHourlySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
