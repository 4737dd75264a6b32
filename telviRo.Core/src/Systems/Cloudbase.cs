/*
 * Handler that passes the cloud-token action to CloudbaseRepository. The constructor marks the
 * request as logged in when any access token row belongs to the request's user id. It then builds
 * the repository with the request and that flag.
 */
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;

namespace telviRo.Core.Systems
{
    /// <summary>
    /// 云端通讯
    /// </summary>
    public class Cloudbase
    {

        private CloudbaseRepository? Repository { get; set; }


        private bool IsLogin { get; set; }

        public int UserId { get; set; }

        public int Code { get; set; }

        public string? Message { get; set; }

        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public Cloudbase(RequestModel _request)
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
                this.Repository = new CloudbaseRepository(Request) { IsLogin = this.IsLogin };
            }
            catch(Exception ex) 
            {
                // A constructor failure is kept as Code 1000001 with its message, which the
                // dispatcher reads to refuse the call.
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        //通讯传递
        public string SetCloudToken(string? param = null)
        {
            try 
            {
                // The param is not forwarded because the repository works from the request it was
                // given. A repository that was never built yields an empty string.
                return this.Repository?.SetCloudToken()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
