/*
 * Serves sales-by-department reports by delegating to ReportDepartmentRepository and returning
 * whatever string it produces. The constructor first keeps the request and a ResponseBuilder, then
 * asks the database whether any UserAccessTokens row has a TokenableId matching Request.UserId. It
 * passes that answer to the new repository as IsLogin. Each report method is a thin wrapper. It
 * returns the repository result, returns an empty string when the repository was never created,
 * and returns a ResponseBuilder error string when the repository throws.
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
    /// Reports Department Core
    /// </summary>
    public class ReportDepartment
    {
        /// <summary>
        /// Remains null when the token query or the repository constructor throws, and stays that
        /// way for the life of this object.
        /// </summary>
        private ReportDepartmentRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportDepartment(RequestModel _request)
        {
            // Must be set before the query below, whose lambda reads this.Request.UserId.
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // The query returns true for one matching token row or for many; only the
                // existence of a row counts, and which row matched does not.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The repository receives the same Request object, so it shares the user id and
                // router used here.
                this.Repository = new ReportDepartmentRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // The exception is swallowed after its message is recorded; callers that need to
                // detect a failed setup must inspect Code or Message.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Department By Daily Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetDepartmentDailySummary(string param = null)
        {
            try
            {
                // A null repository short-circuits to string.Empty; exceptions become an error
                // string carrying the exception message.
                return this.Repository?.GetDepartmentDailySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Department By Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetDepartmentSummary(string param = null)
        {
            try
            {
                return this.Repository?.GetDepartmentSummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Department By Order Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetDepartmentSummaryByOrder(string param = null)
        {
            try
            {
                // Like the two methods above, this calls the repository with no arguments.
                return this.Repository?.GetDepartmentSummaryByOrder() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
