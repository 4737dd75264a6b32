/*
 * Exposes the SMS and Email operations of ClientMessageRepository for one RequestModel, using the
 * same pattern as the other core wrappers. A constructor-time token lookup sets IsLogin on the
 * repository, calls forward with their param ignored, and exceptions become ResponseBuilder error
 * strings. A failed constructor leaves Repository null, so both methods return an empty string and
 * Code is set to 1000001.
 */
using static telviRo.Core.CoreFactory;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Message;

namespace telviRo.Core.Message;

public class ClientMessage
{
    private ClientMessageRepository Repository { get; set; }
    private bool IsLogin { get; set; }
    public int UserId { get; set; } = 0;
    public int Code { get; set; } = 0;
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    private RequestModel Request { get; set; }

    /// <summary>
    /// Neither SMS nor Email invokes this handler; it is only stored for callers.
    /// </summary>
    public SocketSendMSG SendMyMSG { get; set; }
    
    public ClientMessage(RequestModel _request)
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

            Repository = new ClientMessageRepository(Request) {
                IsLogin = IsLogin
            };
        }
        catch (Exception e)
        {
            Message = e.Message;
            Code = 1000001;
        }
    }
    
    public string SMS(string param = null)
    {
        try
        {
            return Repository?.SMS() ?? string.Empty;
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
}
