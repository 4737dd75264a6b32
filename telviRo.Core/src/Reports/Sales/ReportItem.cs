/*
 * Returns item sales and ranking reports as strings by delegating to ReportItemRepository. Setup
 * stores the request and a ResponseBuilder. It then sets IsLogin from whether any UserAccessTokens
 * row has a TokenableId equal to Request.UserId, and creates the repository with that flag. The
 * three report methods each make one repository call and translate failure into a string. An
 * exception becomes a ResponseBuilder error, and a missing repository becomes string.Empty.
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
    /// Reports Item Core
    /// </summary>
    public class ReportItem
    {
        /// <summary>
        /// Null after a failed constructor, in which case each method below returns string.Empty.
        /// </summary>
        private ReportItemRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public ReportItem(RequestModel _request)
        {
            // Stored first; the token query and the error responses both read from it.
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // For UserId 12, this is true if the token table holds at least one row with
                // TokenableId 12, and false otherwise.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // The flag computed above is copied onto the repository at creation and is not
                // refreshed later.
                this.Repository = new ReportItemRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // On failure Code becomes 1000001 and Message holds the exception text; no
                // exception leaves the constructor.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get Items Sales
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetItemsSales(string param = null)
        {
            try
            {
                // Repository exceptions are caught and returned as an error string tagged with
                // Request.Router.
                return this.Repository?.GetItemsSales() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Items Ranking
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetItemsRanking(string param = null)
        {
            try
            {
                return this.Repository?.GetItemsRanking() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Category Ranking
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetCategoryRanking(string param = null)
        {
            try
            {
                // Calls the item repository's category ranking and returns its string as-is.
                return this.Repository?.GetCategoryRanking() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
