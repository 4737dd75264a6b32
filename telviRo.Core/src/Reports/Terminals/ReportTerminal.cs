/*
 * Serves terminal batch reports and updates batch notification settings through
 * ReportTerminalRepository. The constructor stores the request and a ResponseBuilder, then checks
 * whether any UserAccessTokens row has a TokenableId equal to Request.UserId. It builds the
 * repository with that result as IsLogin. Both getters call the repository with no arguments.
 * SetBatcheNotifications is the one method here that forwards its argument. All three return the
 * repository's string, an empty string when setup failed, or a ResponseBuilder error string on an
 * exception.
 */
using FreeSql;

using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Reports.Terminals;
using telviRo.ShareData;
using System;
using System.Linq;

namespace telviRo.Core.Reports.Terminals
{
    /// <summary>
    /// Reports Terminal Core
    /// </summary>
    public class ReportTerminal
    {
        /// <summary>
        /// Null after a failed constructor; a set call then returns string.Empty without writing
        /// anything through the repository.
        /// </summary>
        private ReportTerminalRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportTerminal(RequestModel _request)
        {
            // Read by the token query and by each error response, so it is assigned before the
            // try.
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // For UserId 9, one or more token rows with TokenableId 9 make IsLogin true; none
                // leave it false.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The repository shares this request and receives the login flag after its own
                // constructor has run.
                this.Repository = new ReportTerminalRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // The constructor records the failure here and in Code (1000001) and does not
                // rethrow.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Terminal Batches
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetBatches(string param = null)
        {
            try
            {
                // Returns the batch listing, or an error string built from the exception message
                // and Request.Router.
                return this.Repository?.GetBatches() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Terminal Batche Notifications
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetBatcheNotifications(string param = null)
        {
            try
            {
                return this.Repository?.GetBatcheNotifications() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Set Terminal Batche Notifications
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string SetBatcheNotifications(string param = null)
        {
            try
            {
                // Unlike the getters, this passes param through to the repository unchanged,
                // including null when the caller omits it.
                return this.Repository?.SetBatcheNotifications(param) ?? string.Empty;
            }
            catch (Exception ex)
            {
                // A failure while writing is reported the same way as a failure while reading: as
                // an error string, never as an exception.
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
