/*
 * Handles the items of an exchange order by forwarding reads, creates, updates and removals to an
 * OrderExchangeItemRepository, and can send text over a socket delegate. The constructor runs one
 * access-token query to decide IsLogin, builds the repository with that flag, and keeps any error
 * in Code and Message instead of throwing. Each order method returns the repository's result, an
 * empty string when the repository is null, or an error response routed to Request.Router. Sending
 * needs a delegate assigned to the public SendMyMSG property first.
 */
using telviRo.Entity;
using telviRo.Model;
using telviRo.Common.DB;
using telviRo.Repository.Orders;
using telviRo.Repository.Common;
using static telviRo.Core.CoreFactory;

namespace telviRo.Core.Orders;
// 客户端的换货订单项目业务逻辑处理类：处理用户运行时的换货订单项目信息，包括创建、获取、更新和删除等操作。
// 该类通过 OrderExchangeItemRepository 方法执行具体业务逻辑，并通过 ResponseBuilder 构建错误响应结果
// ResponseBuilder 提供了一个链式调用的方式来构建响应结果，方便客户端进行处理。
// Repository类与ResponseBuilder类之间的关系：Repository 负责具体业务逻辑的处理，而 ResponseBuilder 则专注于构建和返回结果。
// 该类还可以通过委托发送套接字消息。
public class OrderExchangeItem
{
    // 换货订单项目仓储
    private OrderExchangeItemRepository Repository { get; set; }

    // 是否登录
    private bool IsLogin { get; set; }

    // 用户ID
    public int UserId { get; set; }

    // 响应代码
    public int Code { get; set; }

    // 响应消息
    public string Message { get; set; }

    /// <summary>
    /// Shared by every method and reached only after a repository call throws.
    /// </summary>
    private ResponseBuilder ResponseBuilder { get; set; }
    // 请求模型
    private RequestModel Request { get; set; }
    // 发送套接字消息的委托
    public SocketSendMSG? SendMyMSG { get; set; } = null!;
    // 构造函数，初始化换货订单项目相关的服务和请求模型
    public OrderExchangeItem(RequestModel _request)
    {
        Request = _request;
        ResponseBuilder = new ResponseBuilder();
        try
        {
            //验证身份是否登陆
            IsLogin = false;
            // At least one token row for Request.UserId makes IsLogin true. With no rows it stays
            // false.
            if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())//没有找到用户的IsLogedIn属性
            {
                IsLogin = true;
            }
            Repository = new OrderExchangeItemRepository(Request) { IsLogin = IsLogin };
        }
        catch (Exception e)
        {
            Message = e.Message;
            // Once this runs the repository is null, and every order method returns an empty
            // string.
            Code = 1000001;
        }
    }

    // 根据ID获取换货订单项目信息
    public string GetOne(string id)
    {
        try
        {
            // The id is passed to the repository as given; blank or unknown ids are left for the
            // repository to handle.
            return Repository?.GetOne(id) ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    // 获取所有换货订单项目信息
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

    // 创建新的换货订单项目
    public string Create(string param = null!)
    {
        try
        {
            return Repository?.Create() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// No arguments are forwarded, so the update works from the request the repository was built
    /// with.
    /// </summary>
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
    // 更新或创建换货订单项目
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

    // 删除换货订单项目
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

    public long SendSocketMessage(string message)
    {
        // Blank input is rejected before the delegate is touched. For example, an empty string
        // throws ArgumentException even when no delegate is set.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Message cannot be null or empty.", nameof(message));
        }
        // The delegate's long result is returned. When SendMyMSG is null the result is 0 and
        // nothing is sent.
        return SendMyMSG?.Invoke(message) ?? 0;

    }

}
