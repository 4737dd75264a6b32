/*
 * Wraps the item SKU repository for one request. The constructor sets IsLogin when any
 * access-token row has a TokenableId matching the request's UserId. It then builds an
 * ItemSkuRepository from the same request and passes the flag on, without rejecting anonymous
 * requests. Each public method forwards one call, passing the string argument through where the
 * repository takes one. A null repository gives an empty string, and repository exceptions give an
 * error string from ResponseBuilder for Request.Router.
 */
using System;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Menu;
namespace telviRo.Core.Menu
{
    public class MenuItemSku
    {
        /// <summary>
        /// Repository Object
        /// </summary>
        private ItemSkuRepository Repository { get; set; }
        /// <summary>
        /// Assigned to the repository only after its constructor runs, through the object
        /// initializer.
        /// </summary>
        bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        ResponseBuilder ResponseBuilder { get; set; }

        RequestModel Request { get; set; }

        public MenuItemSku(RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // Any token row for Request.UserId sets the flag; it stays false when none is
                // found.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any()) IsLogin = true;
                Repository = new ItemSkuRepository(Request)
                {
                    IsLogin = IsLogin
                };

            }
            catch (Exception ex)
            {
                // The failure is kept in Message and code 1000001, and Repository stays null, so
                // each method returns an empty string.
                Message = ex.Message;
                Code = 1000001;
            }

        }


        public string GetOne(string id)
        {
            try
            {
                // An empty result means either no repository or a null return from it; exceptions
                // produce an error string instead.
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string GetAll(string param = null)
        {
            try
            {
                return Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// Unlike the Remove methods of the other wrappers, this takes no id; param is ignored and
        /// the repository call has no arguments.
        /// </summary>
        public string Delete(string param = null)
        {
            try
            {
                return Repository?.Delete() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// The barcode string is passed on unchanged.
        /// </summary>
        public string GetByBarcode(string barcode)
        {
            try
            {
                return Repository?.GetByBarcode(barcode) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// param is not forwarded; the repository is called with no arguments.
        /// </summary>
        public string PriceIncrement(string param = null)
        {
            try
            {
                return Repository?.PriceIncrement() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string PriceDecrement(string param = null)
        {
            try
            {
                return Repository?.PriceDecrement() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string GetBySKUcode(string code)
        {
            try
            {
                return Repository?.GetBySKUcode(code) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetBySkuId(string id)
        {
            try
            {
                // The id is passed unchanged under another local name.
                string code = id;
                return Repository?.GetBySkuId(code) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetByPLU(string code)
        {
            try
            {
                return Repository?.GetByPLU(code) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        public string GetByName(string code)
        {
            try
            {
                return Repository?.GetByName(code) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// status is forwarded as a raw string.
        /// </summary>
        public string SetStockOut(string status)
        {
            try
            {
                return Repository?.SetStockOut(status) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// The keywords string goes to the repository as received.
        /// </summary>
        public string SearchItem(string keywords)
        {
            try
            {
                return Repository?.SearchItem(keywords) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

    }
}
