/*
 * Handles store-level settings through a store-data repository and can push a notice over a socket
 * callback. The constructor stores the request, sets a login flag from any access token matching
 * Request.UserId, and builds the repository. GetStore and StoreModeSwitch forward to the
 * repository. SetDemoMode also builds a "Reboot" success message and sends it through the
 * SendMyMSG delegate. That delegate must be supplied via SetSocketSendMSG or the property before
 * SetDemoMode for the notice to go anywhere.
 */
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Store;
using FreeSql;
using static telviRo.Core.CoreFactory;

namespace telviRo.Core.Store
{
    public class StoreData
    {
        #region 属性

        /// <summary>
        /// Null when the constructor's setup throws. The forwarding methods then return an empty
        /// string.
        /// </summary>
        private StoreDataRepository Repository { get; set; }

        /// <summary>
        /// 是否登陆
        /// </summary>
        private bool IsLogin { get; set; }

        /// <summary>
        /// 登录用户ID
        /// </summary>
        public int UserId { get; set; }

        ///<Summary>
        ///核心层返回编号
        ///1000001	初始化失败
        ///1000002	内容为空
        ///</Summary>
        public int Code { get; set; }

        public string Message { get; set; }//核心层返回说明

        #endregion 属性

        #region 核心层公共的用这几样东西

        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Invoked with a message string and returns a long. While it is null, SendSocketMessage
        /// returns 0.
        /// </summary>
        public SocketSendMSG? SendMyMSG { get; set; }
        private RequestModel Request { get; set; }
        /// <summary>
        /// 初始化Repository
        /// </summary>
        /// <param name="_request"></param>
        public StoreData(RequestModel _request)
        {
            this.Request = _request;

            ResponseBuilder = new ResponseBuilder();

            try
            {
                IsLogin = false;

                // True only when at least one token row has TokenableId equal to Request.UserId. A
                // failing query goes to the catch below.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }

                this.Repository = new StoreDataRepository(Request) { IsLogin = IsLogin };
            }
            catch (Exception ex)
            {
                // Setup errors are stored instead of thrown, so the instance exists without a
                // repository.
                this.Message = ex.Message;
                this.Code = 1000001;
            }

        }
        #endregion 

        public string GetStore(string id)
        {
            try
            {
                return this.Repository?.GetStore() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        public string StoreModeSwitch(string? param = null)
        {
            try
            {
                return this.Repository?.StoreModeSwitch() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// Sets the demo mode and sends a reboot notice.
        /// </summary>
        /// <param name="param">The optional parameter.</param>
        /// <returns>The repository's response.</returns>
        public string SetDemoMode(string? param = null)
        {
            try
            {
                // The repository runs first. If it throws, the catch returns an error and no
                // reboot notice is sent.
                string? rtn = this.Repository?.SetDemoMode(param);
                // Builds a separate success response carrying Reason "Reboot" for the socket. The
                // caller instead receives the repository's result held in rtn.
                var Message = ResponseBuilder.WithRouter(Request.Router).Success(new 
                {
                    Reason = "Reboot"
                }, "", 0);

                // The returned count is ignored. With no delegate registered this sends nothing
                // and evaluates to 0.
                SendSocketMessage(Message);
                return rtn;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }

        /// <summary>
        /// SEND BOARD
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public long SendSocketMessage(string message)
        {
            // Blank or whitespace text throws. When called from SetDemoMode, the exception is
            // caught there and returned as an error response.
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("Message cannot be null or empty.", nameof(message));
            }

            // Returns the delegate's result, or 0 when no delegate has been assigned.
            return SendMyMSG?.Invoke(message) ?? 0;
        }

        public void SetSocketSendMSG(SocketSendMSG socketSendMSG)
        {
            // Replaces any earlier delegate. SetDemoMode uses whichever one is set at the moment
            // it runs.
            SendMyMSG = socketSendMSG;
        }
    }
}
