/*
 * Gift-card transaction endpoint object that exposes get-one, get-all, create, update,
 * update-or-create and remove over a GiftCardTransactionRepository. Construction decides the login
 * flag from the access-token table and passes it to the repository. Any exception there is stored
 * in Message and Code and leaves the repository unset. Each method returns the repository's reply,
 * an empty string when there is no repository or no reply, or an error response for the request's
 * router.
 */
using System.Collections.Generic;
using telviRo.Repository.Common;
using telviRo.Repository.GiftCard;

namespace telviRo.Core.GiftCard
{
    /// <summary>
    /// 礼品卡流水。
    /// <para>Router: /gift-card/transaction</para>
    /// </summary>
    public class CardTransaction
    {
        /// <summary>
        /// 礼品卡流水仓储
        /// </summary>
        private GiftCardTransactionRepository Repository { get; set; }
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
        /// 礼品卡流水构造函数
        /// </summary>    
        /// <param name="_request">请求模型</param>
        public CardTransaction(Model.RequestModel _request)
        {
            // Stored so the repository can be built from it, and so failed calls can name the
            // router in their error response.
            Request = _request;
            ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // The token check compares TokenableId with the request's UserId; it only needs to
                // know whether at least one row matches.
                if (Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                                            .Where(tk => tk.TokenableId == Request.UserId)
                                            .Any()) IsLogin = true;
                // Object-initializer syntax sets IsLogin right after the
                // GiftCardTransactionRepository constructor returns.
                Repository = new GiftCardTransactionRepository(Request) { IsLogin = IsLogin };
            }
            catch (System.Exception ex)
            {
                // A caught construction error is not rethrown; its text stays readable here,
                // together with Code 1000001.
                Message = ex.Message;
                Code = 1000001;
            }
        }

        /// <summary>
        /// 获取记录
        ///<para> router :/gift-card/transaction/get-one</para>
        /// </summary>
        /// <param name="id">礼品卡流水ID</param>
        /// <returns>响应数据</returns>
        public string GetOne(string id)
        {
            try
            {
                // The id is forwarded unchanged; if the repository is missing, the result is an
                // empty string.
                return Repository?.GetOne(id) ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// 获取记录
        ///<para> router :/gift-card/transaction/get-all</para>
        /// </summary>
        /// <param name="param">参数[JSON字符串]</param>
        /// <returns>响应数据</returns>
        public string GetAll(string param = null)
        {
            try
            {
                return Repository?.GetAll() ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                // Listing errors are reported in the returned text; nothing is recorded on the
                // object.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        ///router :/gift-card/transaction/create
        /// </summary>
        /// <param name="param">参数[JSON字符串]</param>
        /// <returns>响应数据</returns>
        public string Create(string param = null)
        {
            try
            {
                // Creating a transaction record is left entirely to the repository, which returns
                // the response text.
                return Repository?.Create() ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        ///router :/gift-card/transaction/update
        /// </summary>
        /// <param name="param">参数[JSON字符串]</param>
        /// <returns>响应数据</returns>
        public string Update(string param = null)
        {
            try
            {
                return Repository?.Update() ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        ///router :/gift-card/transaction/update-or-create
        /// </summary>
        /// <param name="param">参数[JSON字符串]</param>
        /// <returns>响应数据</returns>
        public string UpdateOrCreate(string param = null)
        {
            try
            {
                // The decision to update or insert belongs to the repository; this wrapper adds
                // the null fallback and the exception conversion.
                return Repository?.UpdateOrCreate() ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
        /// <summary>
        /// 删除记录
        ///<para> router :/gift-card/transaction/remove</para>
        /// </summary>
        /// <param name="id">礼品卡流水ID</param>
        /// <returns>响应数据</returns>
        public string Remove(string id)
        {
            try
            {
                return Repository?.Remove(id) ?? string.Empty;
            }
            catch (System.Exception ex)
            {
                // An exception during removal surfaces as an error response, so callers must
                // inspect the returned string to detect a failure.
                return ResponseBuilder.WithRouter(Request.Router).Error(ex.Message);
            }
        }
    }
}
