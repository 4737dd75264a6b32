/*
 * Exposes order-level sales reports, covering listings, summaries, gross profit, refunds and
 * breakdowns, as string-returning methods over ReportOrderRepository. Construction stores the
 * request and a ResponseBuilder. It then queries UserAccessTokens for any row whose TokenableId
 * equals Request.UserId and builds the repository with the result as IsLogin. Every report method
 * follows the same path: it calls the matching parameterless repository method and returns its
 * string. When the repository is null because setup threw, the method returns an empty string. An
 * exception from the repository is converted into a ResponseBuilder error string that uses the
 * stored request's Router.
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
    /// Reports Order Core
    /// </summary>
    public class ReportOrder
    {
        /// <summary>
        /// Null if the constructor's try block threw; every method relies on ?. so that case yields
        /// string.Empty instead of a NullReferenceException.
        /// </summary>
        private ReportOrderRepository? Repository { get; set; }
        /// <summary>
        /// True only when at least one access-token row matches the request's user id.
        /// </summary>
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Written only by the constructor's catch block, with 1000001 alongside the exception text
        /// in Message.
        /// </summary>
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportOrder(RequestModel _request)
        {
            // Assigned before the try because the query lambda below and every method's catch
            // block dereference Request.
            this.Request = _request;
            // Created outside the try so error responses can always be built, even when setup
            // failed.
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // Any() turns this into an existence test: a user id with three token rows and one
                // with a single row both give true.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The object initializer runs after the repository constructor, setting its
                // IsLogin to the value just computed.
                this.Repository = new ReportOrderRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // The exception is recorded rather than rethrown, so construction always completes
                // and leaves Repository null on failure.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Orders
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrders(string param = null)
        {
            try
            {
                // Returns the repository's order listing string, string.Empty when there is no
                // repository, or an error string when it throws.
                return this.Repository?.GetOrders() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Daily Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrdersDailySummary(string param = null)
        {
            try
            {
                // The daily variant of the order summary; null handling and error handling are the
                // same as in GetOrders.
                return this.Repository?.GetOrdersDailySummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Summary
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrdersSummary(string param = null)
        {
            try
            {
                // Forwards to the repository's overall order summary with no arguments.
                return this.Repository?.GetOrdersSummary() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Order Items
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderItems(string param = null)
        {
            try
            {
                // Repository exceptions are returned as text built from the exception message and
                // Request.Router.
                return this.Repository?.GetOrderItems() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Supplier Gross Profit
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSupplierGrossProfit(string param = null)
        {
            try
            {
                // Gross profit grouped by supplier, produced entirely by the repository.
                return this.Repository?.GetSupplierGrossProfit() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Department Gross Profit
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetDepartmentGrossProfit(string param = null)
        {
            try
            {
                // Department-level gross profit; an empty string here means setup failed, not that
                // there is no data.
                return this.Repository?.GetDepartmentGrossProfit() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Category Gross Profit
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetCategoriesGrossProfit(string param = null)
        {
            try
            {
                // The wrapper is named GetCategoriesGrossProfit and calls a repository method of
                // the same name.
                return this.Repository?.GetCategoriesGrossProfit() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Item Gross Profit
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetItemsGrossProfit(string param = null)
        {
            try
            {
                // Item-level gross profit, returned exactly as the repository formats it.
                return this.Repository?.GetItemsGrossProfit() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Gross Profit
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderGrossProfit(string param = null)
        {
            try
            {
                // Order-level gross profit, following the same null fallback and error conversion
                // as the other methods.
                return this.Repository?.GetOrderGrossProfit() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Order Refund
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderRefunds(string param = null)
        {
            try
            {
                // Refund report; exceptions never propagate to the caller.
                return this.Repository?.GetOrderRefunds() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Order By Transaction
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderByTransaction(string param = null)
        {
            try
            {
                // Orders grouped by transaction, with the same fallbacks as the other methods.
                return this.Repository?.GetOrderByTransaction() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Order By Terminal Transaction
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderByTerminalTransaction(string param = null)
        {
            try
            {
                // The terminal-based counterpart of GetOrderByTransaction.
                return this.Repository?.GetOrderByTerminalTransaction() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Breakdown By Department
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetBreakdownByDepartment(string param = null)
        {
            try
            {
                // Breakdown of order data by department.
                return this.Repository?.GetBreakdownByDepartment() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Breakdown By Category
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetBreakdownByCategory(string param = null)
        {
            try
            {
                // Breakdown of order data by category; an exception yields an error string instead
                // of throwing.
                return this.Repository?.GetBreakdownByCategory() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
