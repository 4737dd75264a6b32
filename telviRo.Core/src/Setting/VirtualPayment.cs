/*
 * Exposes create, read, update and remove operations for virtual payment settings, delegated to
 * VirtualPaymentRepository and returned as strings. The constructor keeps the request and a
 * ResponseBuilder, then checks whether any UserAccessTokens row has a TokenableId equal to
 * Request.UserId. It builds the repository with that answer as IsLogin. GetOne and Remove forward
 * an id, and the other operations pass no arguments. An exception becomes a ResponseBuilder error
 * string. A null repository after a failed setup becomes an empty string.
 */
using FreeSql;

using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Setting;
using telviRo.ShareData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telviRo.Core.Setting
{
    /// <summary>
    /// Setting VirtualPayment Core
    /// </summary>
    public class VirtualPayment
    {
        /// <summary>
        /// Null if the constructor's try block threw; writes and reads then both return
        /// string.Empty.
        /// </summary>
        private VirtualPaymentRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }
        private RequestModel Request { get; set; }
        public VirtualPayment(RequestModel _request)
        {
            // Assigned before the try, since the token lambda and each catch block dereference it.
            this.Request = _request;
            // Created outside the try so error responses remain possible after a failed setup.
            this.ResponseBuilder = new ResponseBuilder();

            try
            {
                this.IsLogin = false;
                // True when at least one token row carries the request's user id; zero rows, or an
                // exception before this point, leave false.
                var checkToken = MySqlORM.DB.Queryable<UserAccessTokens>()
                                                    .Where(tk => tk.TokenableId == this.Request.UserId)
                                                    .Any();
                if (checkToken)
                {
                    IsLogin = true;
                }

                
                // IsLogin is assigned to the repository after its constructor completes.
                this.Repository = new VirtualPaymentRepository(this.Request) {IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                // The failure is recorded with Code 1000001 rather than rethrown, so the object is
                // always constructed.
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
                // The id is passed through unchanged; repository exceptions come back as an error
                // string tagged with Request.Router.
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
        /// Create
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string Create(string param = null)
        {
            try
            {
                // Called with no arguments, so the request given at construction is the only input
                // passed to the repository.
                return this.Repository?.Create() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string Update(string param = null)
        {
            try
            {
                return this.Repository?.Update() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Update Or Create
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string UpdateOrCreate(string param = null)
        {
            try
            {
                // The repository alone decides whether to update or create.
                return this.Repository?.UpdateOrCreate() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string Remove(string id)
        {
            try
            {
                // Removal errors are returned as an error string; a missing repository returns
                // string.Empty without removing anything.
                return this.Repository?.Remove(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
