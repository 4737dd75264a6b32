/*
 * Exposes loyalty customer lookups as methods that each return a string, handing the real work to
 * CustomerRepository. The constructor stores the request and a ResponseBuilder, then sets IsLogin
 * to true if any UserAccessTokens row has a TokenableId equal to Request.UserId, and builds the
 * repository with that flag. Each public method forwards to the repository method of the same
 * name. An exception is turned into an error string from ResponseBuilder. If the constructor
 * failed, the repository is null and the method returns an empty string.
 */
using FreeSql;

using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Reports.Loyalty;
using telviRo.ShareData;
using System;
using System.Linq;

namespace telviRo.Core.Reports.Loyalty
{
    /// <summary>
    /// Loyalty Customer Core
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Stays null if anything in the constructor's try block throws, which is why each method
        /// calls it through ?. and falls back to string.Empty.
        /// </summary>
        private CustomerRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Code and Message are written only by the constructor's catch block, which stores 1000001
        /// and the exception text; a successful setup leaves them at their defaults.
        /// </summary>
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public Customer(RequestModel _request)
        {
            // Assigned before the try so that the token query's lambda and each method's catch
            // block can read UserId and Router even when setup fails.
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // Any() makes this an existence test. If UserId is 5 and at least one token row
                // has TokenableId 5, IsLogin becomes true; with zero such rows it stays false.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                this.Repository = new CustomerRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        /// <summary>
        /// Get One
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetOne(string id)
        {
            try
            {
                // The id is passed through unchanged; an exception thrown by the repository
                // becomes an error string built with the stored request's Router.
                return this.Repository?.GetOne(id) ?? string.Empty;
            }
            catch(Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get All
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetAll(string param = null)
        {
            try
            {
                return this.Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get By Member ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetByMemberId(string id)
        {
            try
            {
                return this.Repository?.GetByMemberId(id) ?? string.Empty;
            }
            catch(Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Get Order By Customer
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetOrderByCustomer(string param = null)
        {
            try
            {
                return this.Repository?.GetOrderByCustomer() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
