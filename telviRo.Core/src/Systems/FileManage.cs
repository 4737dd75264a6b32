/*
 * Handler for file uploads, by path or by Base64, both carried out by FileManageRepository from
 * the request it holds. The constructor sets the login flag from whether the request's user id
 * owns any access token row. On failure it leaves Code 1000001 with the message, so the dispatcher
 * refuses the action.
 */
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;

namespace telviRo.Core.Systems
{
    /// <summary>
    /// Documents
    /// </summary>
    public class FileManage
    {
        private FileManageRepository? Repository { get; set; }


        private bool IsLogin { get; set; }

        public int UserId { get; set; }

        public int Code { get; set; }

        public string? Message { get; set; }

        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public FileManage(RequestModel _request)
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
                this.Repository = new FileManageRepository(Request) { IsLogin = this.IsLogin };
            }
            catch(Exception ex) 
            {
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }

        public string UploadByPath(string? param = null)
        {
            try 
            {
                // Returns an empty string when the repository was never built; repository
                // exceptions become an error response tagged with the router.
                return this.Repository?.UploadByPath()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// 通过Base64 添加
        /// </summary>
        public string UploadByBase64(string? param = null)
        {
            try 
            {
                // Same shape as UploadByPath: the param is ignored, and the repository reads the
                // upload data from the request.
                return this.Repository?.UploadByBase64()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
