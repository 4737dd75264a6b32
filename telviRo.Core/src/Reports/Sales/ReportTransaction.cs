/*
 * Serves transaction reports by forwarding each call to ReportTransactionRepository and returning
 * its string. These cover summaries, payments, tips, transaction listings and groupings by
 * transaction or order. The constructor stores the request and a ResponseBuilder, then tests
 * whether any UserAccessTokens row has a TokenableId equal to Request.UserId. It hands that result
 * to the new repository as IsLogin. Each method calls the repository without arguments. It returns
 * an empty string when the repository is null after a failed setup, and a ResponseBuilder error
 * string when the repository throws.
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
    /// Reports Transaction Core
    /// </summary>
    public class ReportTransaction
    {
        /// <summary>
        /// Null if the token query or repository construction threw; all seven methods then return
        /// string.Empty.
        /// </summary>
        private ReportTransactionRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportTransaction(RequestModel _request)
        {
            // Assigned before the try; the token lambda and each method's catch block depend on
            // it.
            this.Request = _request;
            // Built outside the try so a failed setup still leaves a working error formatter.
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // The result is only whether a row exists: a user id with zero token rows gives
                // false, and any positive count gives true.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The initializer assigns IsLogin after the repository constructor finishes,
                // copying the bool computed above.
                this.Repository = new ReportTransactionRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // Failure is captured in Message, with Code set to 1000001, instead of being
                // thrown.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Transaction Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSummary(string param = null)
        {
            try
            {
                // Transaction summary from the repository; exceptions become an error string
                // tagged with Request.Router.
                return this.Repository?.GetSummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Transaction Payment
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetPayment(string param = null)
        {
            try
            {
                // Payment report, with the same empty-string fallback when there is no repository.
                return this.Repository?.GetPayment() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get By Transactions
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetByTransactions(string param = null)
        {
            try
            {
                // Grouping by transaction, returned as produced by the repository.
                return this.Repository?.GetByTransactions() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get By Out Orders
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetByOutOrderTransactions(string param = null)
        {
            try
            {
                // The out-order variant of GetByTransactions.
                return this.Repository?.GetByOutOrderTransactions() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get By Orders
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetByOrders(string param = null)
        {
            try
            {
                // Grouping by orders.
                return this.Repository?.GetByOrders() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Transaction Tips
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetTips(string param = null)
        {
            try
            {
                // Tips report from the repository.
                return this.Repository?.GetTips() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Transactions
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetTransactions(string param = null)
        {
            try
            {
                // Transaction listing; like the other methods, it never throws to its caller.
                return this.Repository?.GetTransactions() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
