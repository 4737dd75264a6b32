/*
 * Forwards payment and transaction operations to OrderTransactionRepository for one RequestModel.
 * The constructor checks once for a UserAccessTokens row matching Request.UserId and sets the
 * repository's IsLogin from it. If that fails, Code becomes 1000001, Message keeps the exception
 * text and Repository stays null. GetOne and Remove pass their id to the repository, while the
 * other methods ignore param. Every method returns a string: the repository result, an empty
 * string when Repository is null, or a ResponseBuilder error tagged with Request.Router when the
 * call throws.
 */
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Orders;

namespace telviRo.Core.Orders;

public class OrderTransaction
{
    /// <summary>
    /// Built from the constructor's Request; no method here gives it any other input except the ids
    /// of GetOne and Remove.
    /// </summary>
    private OrderTransactionRepository Repository { get; set; }
    private bool IsLogin { get; set; }
    public int UserId { get; set; } = 0;
    public int Code { get; set; } = 0;
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    private RequestModel Request { get; set; }

    public OrderTransaction(RequestModel _request)
    {
        Request = _request;
        ResponseBuilder = new ResponseBuilder();

        try
        {
            IsLogin = false;
            // The query runs before the repository exists, so a database failure here leaves no
            // repository at all.
            var myIse = Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                .Where(tk => tk.TokenableId == Request.UserId).Any();
            if (myIse)
            {
                IsLogin = true;
            }

            // IsLogin is assigned in the object initializer, so it is in place before any method
            // of this class can call the repository.
            Repository = new OrderTransactionRepository(Request) {
                IsLogin = IsLogin
            };
        }
        catch (Exception e)
        {
            Message = e.Message;
            Code = 1000001;
        }
    }

    // GET Method ====================
    public string GetOne(string id)
    {
        try
        {
            // The id string is passed through unchecked; a null or empty id goes straight to the
            // repository.
            return Repository?.GetOne(id) ?? string.Empty;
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

    // POST Method ============================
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
            // As in GetOne, the id is forwarded unchecked, and a null Repository makes removal
            // return an empty string.
            return Repository?.Remove(id) ?? string.Empty;

        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    
    
    /// <summary>
    /// Pay, PayBulk and SemiPay ignore param, so any payment data must already be available to the
    /// repository.
    /// </summary>
    public string Pay(string param = null)
    {
        try
        {
            return Repository?.Pay() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string PayBulk(string param = null)
    {
        try
        {
            return Repository?.PayBulk() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string SemiPay(string param = null)
    {
        try
        {
            return Repository?.SemiPay() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// Refund and RefundForce call different repository methods, and this layer applies no extra
    /// check to either.
    /// </summary>
    public string Refund(string param = null)
    {
        try
        {
            return Repository?.Refund() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string AdjustTips(string param = null)
    {
        try
        {
            return Repository?.AdjustTips() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string RefundForce(string param = null)
    {
        try
        {
            return Repository?.RefundForce() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// Returns the repository's string unchanged; this layer does not read or convert the balance.
    /// </summary>
    public string EbtBalance(string param = null)
    {
        try
        {
            return Repository?.EbtBalance() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// Calls OrderTransactionRepository.Void, which is separate from OrderList.Void on the order
    /// repository.
    /// </summary>
    public string Void(string param = null)
    {
        try
        {
            return Repository?.Void() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string DeclinePayment(string param = null)
    {
        try
        {
            return Repository?.DeclinePayment() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// The count comes back as the repository's string, not as a number.
    /// </summary>
    public string Count(string param = null)
    {
        try
        {
            return Repository?.Count() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// Any output or sending is left to the repository; this method only relays its string.
    /// </summary>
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
    
    /// <summary>
    /// Signature and SaveSignature both ignore param, so no signature data is passed from here.
    /// </summary>
    public string Signature(string param = null)
    {
        try
        {
            return Repository?.Signature() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string SaveSignature(string param = null)
    {
        try
        {
            return Repository?.SaveSignature() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// Unlike OrderList.GetRefundCdp, which validates a decimal amount, CheckCDP takes no argument.
    /// </summary>
    public string CheckCDP(string param = null)
    {
        try
        {
            return Repository?.CheckCDP() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string SemiTransaction(string param = null)
    {
        try
        {
            return Repository?.SemiTransaction() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

}
