/*
 * Forwards refund operations to OrderRefundRepository for one RequestModel, after a
 * constructor-time UserAccessTokens lookup sets the repository's IsLogin. RefundItems also lets
 * the repository push messages to a socket. A host stores a SocketSendMSG through
 * SetSocketSendMSG, and RefundItems wraps SendSocketMessage in the repository's SendMSG delegate.
 * Each message the repository sends is checked here and passed to the stored handler. Errors are
 * returned as ResponseBuilder strings, and a failed constructor leaves Repository null.
 */
using static telviRo.Core.CoreFactory;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Orders;

namespace telviRo.Core.Orders;

public class OrderRefund
{
    private OrderRefundRepository Repository { get; set; }
    private bool IsLogin { get; set; }
    public int UserId { get; set; } = 0;
    public int Code { get; set; } = 0;
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    private RequestModel Request { get; set; }

    public SocketSendMSG SendMyMSG { get; set; }
    
    public OrderRefund(RequestModel _request)
    {
        Request = _request;
        ResponseBuilder = new ResponseBuilder();

        try
        {
            IsLogin = false;
            var myIse = Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                .Where(tk => tk.TokenableId == Request.UserId).Any();
            if (myIse)
            {
                IsLogin = true;
            }

            Repository = new OrderRefundRepository(Request) {
                IsLogin = IsLogin
            };
        }
        catch (Exception e)
        {
            Message = e.Message;
            Code = 1000001;
        }
    }

    // Get Method ==========================
    public string GetOne(string param = null)
    {
        try
        {
            return Repository?.GetOne() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string GetAll(string param = null)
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
    
    // POST Method ==========================
    public string Create(string param = null)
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

    public string Update(string param = null)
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

    public string UpdateOrCreate(string param = null)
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

    public string Print(string param = null)
    {
        try
        {
            return Repository?.Print() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string RefundItems(string param = null)
    {
        try
        {
            // The delegate points at SendSocketMessage, which reads SendMyMSG on every call, so a
            // handler set after this line is still used.
            var sendMsg = new OrderRefundRepository.SendMSG(this.SendSocketMessage);
            // This line uses Repository without ?., so when the constructor failed it throws and
            // the catch returns an error response instead of the empty string the other methods
            // give.
            this.Repository.SendSocketMSG = sendMsg;
            return Repository?.RefundItems() ?? string.Empty;
        }
        catch (Exception e)
        {
            // Only this method adds Request.Body to the error response through WithData.
            return ResponseBuilder.WithRouter(Request.Router).WithData(Request.Body).Error(e.Message);
        }
    }
    
    public long SendSocketMessage(string message)
    {
        // Null, empty or whitespace-only text throws ArgumentException to whoever invoked the
        // delegate, instead of reaching the socket.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Message cannot be null or empty.", nameof(message));
        }
    
        // Returns the handler's long result, or 0 when no handler has been set, so a 0 can mean
        // either case.
        return SendMyMSG?.Invoke(message) ?? 0;
    }
    
    // 设置发送消息的处理函数。
    public void SetSocketSendMSG(SocketSendMSG socketSendMSG)
    {
        SendMyMSG = socketSendMSG;
    }
    
}
