/*
 * Forwards order operations (building an order, adding and editing items, discounts, holds, refund
 * queries, printing and kitchen dispatch) to OrderRepository for one RequestModel. The constructor
 * looks up a UserAccessTokens row for Request.UserId once and passes the result to the repository
 * as IsLogin. All methods except GetRefundCdp ignore their param argument and call a parameterless
 * repository method, so the data they act on is not supplied by this layer. A thrown exception is
 * returned as a ResponseBuilder error string tagged with Request.Router, and a null Repository
 * after a failed constructor yields an empty string.
 */
using static telviRo.Core.CoreFactory;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Orders;

namespace telviRo.Core.Orders;

public class OrderList
{
    /// <summary>
    /// Null when the constructor threw; the methods then return an empty string instead of
    /// throwing, except GetRefundCdp, which can still return its validation errors first.
    /// </summary>
    private OrderRepository Repository { get; set; }
    /// <summary>
    /// Set once from the token lookup and copied into the repository by value; changing it later
    /// does not update the repository's copy.
    /// </summary>
    private bool IsLogin { get; set; }
    public int UserId { get; set; } = 0;
    /// <summary>
    /// Holds 0 unless the constructor failed, in which case it holds 1000001 and Message holds the
    /// exception text.
    /// </summary>
    public int Code { get; set; } = 0;
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    /// <summary>
    /// Request.Router labels every error response this class builds.
    /// </summary>
    private RequestModel Request { get; set; }

    public OrderList(RequestModel _request)
    {
        Request = _request;
        // Built before the try so the error path has a ResponseBuilder even when the token lookup
        // throws.
        ResponseBuilder = new ResponseBuilder();

        try
        {
            IsLogin = false;
            // Any matching row makes IsLogin true; no other column of the token is examined here.
            var myIse = Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                .Where(tk => tk.TokenableId == Request.UserId).Any();
            if (myIse)
            {
                IsLogin = true;
            }

            // Created after the lookup so the object initializer can pass the final IsLogin value;
            // if the query throws, this line never runs.
            Repository = new OrderRepository(Request) {
                IsLogin = IsLogin
            };
        }
        catch (Exception e)
        {
            // The catch keeps construction from failing, so the object still exists with
            // Repository null.
            Message = e.Message;
            Code = 1000001;
        }
    }

    /// <summary>
    /// The param argument, here and in the other parameterless wrappers, is not passed on.
    /// </summary>
    public string ReOrder(string param = null)
    {
        try
        {
            // Each wrapper has this shape: ?. skips the call when Repository is null, and ?? turns
            // that null into an empty string.
            return Repository?.ReOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            // Only the exception message reaches the caller, wrapped by ResponseBuilder with the
            // current router; the stack trace is dropped.
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    /// <summary>
    /// Unlike MenuAttribute.GetOne, this passes no id to the repository; which order is fetched is
    /// decided inside the repository.
    /// </summary>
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

    /// <summary>
    /// The search key is not passed from param; the repository has to obtain it on its own.
    /// </summary>
    public string SearchOrderByTransaction(string param = null)
    {
        try
        {
            return Repository?.SearchOrderByTransaction() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string ClearOrder(string param = null)
    {
        try
        {
            return Repository?.ClearOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string QuickAddOrder(string param = null)
    {
        try
        {
            return Repository?.QuickAddOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string HoldOrderReceipt(string param = null)
    {
        try
        {
            return Repository?.HoldOrderReceipt() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string HoldOrder(string param = null)
    {
        try
        {
            return Repository?.HoldOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// GetHoldOrders, GetHoldOrderByKey and GetHoldCount return the repository's string as is; no
    /// numeric conversion or key lookup happens in this layer.
    /// </summary>
    public string GetHoldOrders(string param = null)
    {
        try
        {
            return Repository?.GetHoldOrders() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string GetHoldOrderByKey(string param = null)
    {
        try
        {
            return Repository?.GetHoldOrderByKey() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string GetHoldCount(string param = null)
    {
        try
        {
            return Repository?.GetHoldCount() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string SaveOrder(string param = null)
    {
        try
        {
            return Repository?.SaveOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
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

    public string AddItem(string param = null)
    {
        try
        {
            return Repository?.AddItem() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// The new price, weight or unit is not passed from here; ChangeItemPrice, ChangeItemWeight and
    /// ChangeItemUnit each call a parameterless repository method.
    /// </summary>
    public string ChangeItemPrice(string param = null)
    {
        try
        {
            return Repository?.ChangeItemPrice() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string ChangeItemWeight(string param = null)
    {
        try
        {
            return Repository?.ChangeItemWeight() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string ChangeItemUnit(string param = null)
    {
        try
        {
            return Repository?.ChangeItemUnit() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// The barcode and SKU variants differ only in which repository method they call; both ignore
    /// param.
    /// </summary>
    public string AddExchangeItemByBarcode(string param = null)
    {
        try
        {
            return Repository?.AddExchangeItemByBarcode() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string AddExchangeItemBySkuId(string param = null)
    {
        try
        {
            return Repository?.AddExchangeItemBySkuId() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string GetItemByBarcode(string param = null)
    {
        try
        {
            return Repository?.GetItemByBarcode() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string AddCoupon(string param = null)
    {
        try
        {
            return Repository?.AddCoupon() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string CheckBarcode(string param = null)
    {
        try
        {
            return Repository?.CheckBarcode() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string AddItemByBarcode(string param = null)
    {
        try
        {
            return Repository?.AddItemByBarcode() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string AddItemBySkuId(string param = null)
    {
        try
        {
            return Repository?.AddItemBySkuId() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string EditItem(string param = null)
    {
        try
        {
            return Repository?.EditItem() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// BindNotes and BindCustomer pass no note or customer value from this layer.
    /// </summary>
    public string BindNotes(string param = null)
    {
        try
        {
            return Repository?.BindNotes() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string BindCustomer(string param = null)
    {
        try
        {
            return Repository?.BindCustomer() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// The public name and the repository name differ: OrderDiscount calls DiscountOrder, so a
    /// search for one will not find the other.
    /// </summary>
    public string OrderDiscount(string param = null)
    {
        try
        {
            return Repository?.DiscountOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// Likewise, ItemDiscount calls DiscountItem.
    /// </summary>
    public string ItemDiscount(string param = null)
    {
        try
        {
            return Repository?.DiscountItem() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// Calls OrderRepository.Void; OrderTransaction has its own Void on a different repository.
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
    
    /// <summary>
    /// Print and Email only relay the repository's string; any output or sending happens in the
    /// repository, not here.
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
    
    public string Email(string param = null)
    {
        try
        {
            return Repository?.Email() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string SetTaxFree(string param = null)
    {
        try
        {
            return Repository?.SetTaxFree() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string SetHouseAccount(string param = null)
    {
        try
        {
            return Repository?.SetHouseAccount() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    /// <summary>
    /// GetRefundSummary and GetRefund ignore param, while GetRefundCdp below needs an amount.
    /// </summary>
    public string GetRefundSummary(string param = null)
    {
        try
        {
            return Repository?.GetRefundSummary() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string GetRefund(string param = null)
    {
        try
        {
            return Repository?.GetRefund() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// No calculation happens here; the totals come entirely from the repository's result string.
    /// </summary>
    public string CalculateOrder(string param = null)
    {
        try
        {
            return Repository?.CalculateOrder() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string CalculateItem(string param = null)
    {
        try
        {
            return Repository?.CalculateItem() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    public string CollectPoint(string param = null)
    {
        try
        {
            return Repository?.CollectPoint() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }

    /// <summary>
    /// The only OrderList method that reads param: it must be a non-empty string that parses as a
    /// decimal before the repository is called.
    /// </summary>
    public string GetRefundCdp(string param = null)
    {
        try
        {
            // Null and "" return an error at once; a whitespace-only string such as " " passes
            // this check but then fails to parse below.
            if (string.IsNullOrEmpty(param))
            {
                return ResponseBuilder.WithRouter(Request.Router).Error("Parameter cannot be null or empty.");
            }
            // Parsing uses decimal.TryParse with the current culture, so "12.50" gives 12.50m
            // where the period is the decimal separator, while "abc" falls through to the format
            // error.
            if (decimal.TryParse(param, out decimal amount))
            {
                // With a valid amount but a null Repository, the result is an empty string, not an
                // error.
                return Repository?.GetRefundCdp(amount) ?? string.Empty;
            }
            return ResponseBuilder.WithRouter(Request.Router).Error("Invalid parameter format.");
        }
        catch (Exception e)
        {
            // Only the repository call can land here, since TryParse does not throw on bad input.
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
    
    public string SendToKitchen(string param = null)
    {
        try
        {
            return Repository?.SendToKitchen() ?? string.Empty;
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Request.Router).Error(e.Message);
        }
    }
}
