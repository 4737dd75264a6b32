/*
 * Wraps StockRepository so stock reads, updates, removals and the separate UpdateStock operation
 * return strings instead of throwing. The constructor sets IsLogin from whether any access-token
 * row belongs to Request.UserId and passes it to the repository. It catches any failure into Code
 * and Message. This class offers no Create or UpdateOrCreate. Each method it has forwards to the
 * repository, maps exceptions to ResponseBuilder errors, and maps a missing repository to an empty
 * string.
 */
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Inventory;

namespace telviRo.Core.Inventory
{
    public class Stock
    {
        private StockRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string? Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public Stock(RequestModel _request)
        {
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // With Request.UserId 3 and no token row whose TokenableId is 3, Any() is false,
                // IsLogin stays false, and the repository is still constructed.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }
                this.Repository = new StockRepository(Request) { IsLogin = this.IsLogin };
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                // Repository stays null after this, so later calls return an empty string rather
                // than an error response.
                this.Code = 1000001;
            }
        }

        public string GetOne(string id)
        {
            try
            {
                return this.Repository?.GetOne(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string GetAll(string? param = null)
        {
            try
            {
                return this.Repository?.GetAll() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string Update(string? param = null)
        {
            try
            {
                return this.Repository?.Update() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string Remove(string id)
        {
            try
            {
                return this.Repository?.Remove(id) ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string UpdateStock(string? param = null)
        {
            try
            {
                // UpdateStock is a separate repository call from Update, wrapped the same way.
                return this.Repository?.UpdateStock() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
