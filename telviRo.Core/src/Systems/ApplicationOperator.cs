/*
 * Handler for the restart action, reached through the reflective dispatcher with the request as
 * its only constructor argument. Its constructor cannot fail, so Code stays 0 and the dispatcher
 * always reaches the action.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;

namespace telviRo.Core.Systems
{
    public class ApplicationOperator
    {
        private FileManageRepository? Repository { get; set; }


        private bool IsLogin { get; set; }

        public int UserId { get; set; }

        public int Code { get; set; }

        public string? Message { get; set; }

        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public ApplicationOperator(RequestModel _request)
        {
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();
        }

        //重启
        public string Reboot(string? param = null)
        {
            try
            {
                // Returns an empty string once the restart is triggered; an exception becomes an
                // error response carrying the request's router.
                ApplicationManager.Instance.TriggerRestart();
                return "";
            }
            catch(Exception ex) 
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
