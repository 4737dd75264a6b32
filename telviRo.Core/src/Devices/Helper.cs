/*
 * Helper endpoint object with a single operation. The constructor records whether the requesting
 * user has any access token and builds a HelperRepository with that flag. CheckPort forwards to
 * the repository's CheckPort. Repository exceptions come back as an error response for the
 * request's router, and a construction failure is kept in Message and Code with code 1000001.
 */
using telviRo.Repository.Common;
using telviRo.Repository.Devices;

namespace telviRo.Core.Devices
{
    /// <summary>
    /// 工具。
    /// <para>Router: /devices/helper</para>
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 工具仓储
        /// </summary>
        private HelperRepository Repository { get; set; }
        /// <summary>
        /// 是否已登录
        /// </summary>
        private bool IsLogin { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 响应代码
        /// <para>1000000:正常</para>
        /// <para>1000001:内部错误</para>
        /// <para>1000002:错误</para>
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 响应信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 响应构建器
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// 请求
        /// </summary>
        private Model.RequestModel Request { get; set; }

        /// <summary>
        /// 工具构造函数
        /// </summary>    
        /// <param name="_request">请求模型</param>
        public Helper(Model.RequestModel _request)
        {
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            // Everything from the token lookup to creating the repository sits inside this try, so
            // a database error here leaves Repository null.
            try
            {
                IsLogin = false;
                if (Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                                            .Where(tk => tk.TokenableId == Request.UserId)
                                            .Any()) IsLogin = true;
                Repository = new HelperRepository(Request) { IsLogin = IsLogin };
            }
            catch (System.Exception ex)
            {
                Message = ex.Message;
                Code = 1000001;
            }
        }


        /// <summary>
        ///router :/devices/helper/check-port
        /// </summary>
        /// <param name="param">参数[JSON字符串]</param>
        /// <returns>响应数据</returns>
        public string CheckPort(string param = null)
        {
            try
            {
                // Returns an empty string rather than an error response when the repository was
                // never built; the construction error is visible only through Message and Code.
                return Repository?.CheckPort() ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
    }
}
