/*
 * Gives callers create, read, update and remove access to order cashback items by forwarding each
 * call to an OrderCashbackItemRepository. The constructor runs a token lookup to decide whether
 * the request's user is logged in and passes that flag into the repository; a failure there is
 * stored in Code and Message, not thrown. After construction every method follows the same path.
 * It calls the repository, returns its string, falls back to an empty string when no repository
 * exists, and turns a repository exception into an error response routed to Request.Router.
 */
using telviRo.Model;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Repository.Orders;
using telviRo.Repository.Common;

namespace telviRo.Core.Orders;

// 客户端的OrderCashbackItem类：处理用户运行时的订单返现项目信息，包括创建、获取、更新和删除等操作。
// 该类通过 OrderCashbackItemRepository 方法执行具体业务逻辑，并通过 ResponseBuilder 构建错误响应结果
// ResponseBuilder 提供了一个链式调用的方式来构建响应结果，方便客户端进行处理。
// Repository类与ResponseBuilder类之间的关系：Repository 负责具体业务逻辑的处理，而 ResponseBuilder 则专注于构建和返回结果。
public class OrderCashbackItem
{
    /// <summary>
    /// Null when the constructor's lookup or repository creation threw. Every method below checks
    /// for that case with ?. before calling it.
    /// </summary>
    private OrderCashbackItemRepository Repository { get; set; }

    // 是否登录
    private bool IsLogin { get; set; }

    // 用户ID
    public int UserId { get; set; }

    // 响应代码
    public int Code { get; set; }

    // 响应消息
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    // 请求模型
    private RequestModel Request { get; set; }

    // 构造函数，初始化返现项目相关的服务和请求模型
    public OrderCashbackItem(RequestModel _request)
    {
        Request = _request;
        ResponseBuilder = new ResponseBuilder();
        try
        {
            //验证身份是否登陆
            IsLogin = false;
            // The user is logged in if any access-token row has TokenableId equal to
            // Request.UserId; zero matching rows leaves IsLogin false.
            if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())//没有找到用户的IsLogedIn属性
            {
                IsLogin = true;
            }
            Repository = new OrderCashbackItemRepository(Request) { IsLogin = IsLogin };
        }
        catch (Exception e)
        {
            Message = e.Message;
            // The same code 1000001 is used for any exception during setup, so the exception text
            // in Message is the only detail kept.
            Code = 1000001;
        }
    }

    // 根据ID获取返现项目信息
    public string GetOne(string id)
    {
        try
        {
            return Repository?.GetOne(id) ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// The id is passed through unchanged. A repository exception comes back as an error response
    /// carrying its message instead of reaching the caller.
    /// </summary>
    public string GetItemRate(string id)
    {
        try
        {
            return Repository?.GetItemRate(id) ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    // 获取所有返现项目信息
    public string GetAll(string param = null!)
    {
        try
        {
            return Repository?.GetAll() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    // 创建新的返现项目
    public string Create(string param = null!)
    {
        try
        {
            // No arguments reach the repository, so what it creates depends only on the state it
            // was built with, which includes the request.
            return Repository?.Create() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    // 更新返现项目
    public string Update(string param = null!)
    {
        try
        {
            return Repository?.Update() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    // 更新或创建返现项目
    public string UpdateOrCreate(string param = null!)
    {
        try
        {
            return Repository?.UpdateOrCreate() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    // 删除返现项目
    public string Remove(string id)
    {
        try
        {
            return Repository?.Remove(id) ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
}
