/*
 * Handler for terminal batch work with two actions, Batch and Print, both run by BatchRepository
 * from the request it holds. The constructor marks the request as logged in when an access token
 * row belongs to its user id. Any error there is stored as Code 1000001 plus its message, which
 * the dispatcher reads to refuse the action.
 */
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Terminals;

namespace telviRo.Core.Terminals
{
    public class TerminalBatch
    {
        private BatchRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string? Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public TerminalBatch(RequestModel _request)
        {
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }
                this.Repository = new BatchRepository(Request) { IsLogin = this.IsLogin };
            }
            catch(Exception ex) 
            {
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }


        public string Batch(string? param = null)
        {
            try 
            {
                // param is not forwarded; the batch data is read by the repository from the
                // request.
                return this.Repository?.Batch()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string Print(string? param = null)
        {
            try 
            {
                // Like Batch, this returns an empty string without a repository and an error
                // response with the router on failure.
                return this.Repository?.Print()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
