/*
 * Wraps ItemAttributeRepository for one RequestModel. The constructor checks the shared ORM for a
 * UserAccessTokens row belonging to Request.UserId and hands the result to the repository as
 * IsLogin. Each public method then forwards to the matching repository call. Any exception from a
 * repository call becomes an error string built by ResponseBuilder with Request.Router, so callers
 * receive a string whether the call succeeded or failed. If the constructor itself throws,
 * Repository stays null, Code and Message record the failure, and every method then returns an
 * empty string.
 */
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Menu;

namespace telviRo.Core.Menu;

public class MenuAttribute
{
    private ItemAttributeRepository Repository { get; set; }
    private bool IsLogin { get; set; }
    public int UserId { get; set; } = 0;
    /// <summary>
    /// Stays 0 on success and is set to 1000001 only when the constructor's try block throws. A
    /// caller should check it, because the methods then return an empty string rather than an
    /// error.
    /// </summary>
    public int Code { get; set; } = 0;
    public string Message { get; set; }

    private ResponseBuilder ResponseBuilder { get; set; }
    private RequestModel Request { get; set; }

    public MenuAttribute(RequestModel _request)
    {
        Request = _request;
        ResponseBuilder = new ResponseBuilder();

        try
        {
            IsLogin = false;
            // True when at least one token row has TokenableId equal to Request.UserId; the check
            // runs once here and later calls do not repeat it.
            var myIse = Common.DB.MySqlORM.DB.Queryable<Entity.UserAccessTokens>()
                .Where(tk => tk.TokenableId == Request.UserId).Any();
            if (myIse)
            {
                IsLogin = true;
            }

            Repository = new ItemAttributeRepository(Request) {
                IsLogin = IsLogin
            };
        }
        catch (Exception e)
        {
            Message = e.Message;
            Code = 1000001;
        }
    }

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
    
    public string GetAllById(string typeId)
    {
        try
        {
            return Repository?.GetAllById(typeId) ?? string.Empty;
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
}
