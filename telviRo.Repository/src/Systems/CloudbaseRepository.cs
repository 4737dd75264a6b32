/*
 * Saves a cloud token sent in a request body to the local INI settings and answers with a response
 * string. The constructor copies the request's fields into properties and prepares a response
 * builder with the request's recall and station. SetCloudToken then writes the body text and
 * reports success, or the error message, through that builder tagged with the router.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.ShareData;

namespace telviRo.Repository.Systems;

public class CloudbaseRepository
{
    #region Response Builder

    private ResponseBuilder ResponseBuilder { get; set; }

    #endregion

    #region Request Data

    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }

    public string? Recall { get; set; }

    public bool IsLogin { get; set; }

    public string? StationId { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();

    #endregion

    #region Construction

    public CloudbaseRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");
        // Unlike the other repositories, this one rejects a request with no body, because the body
        // text is the token that SetCloudToken writes.
        if (request.Body == null)
            throw new InvalidOperationException("Data Error");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    #endregion

    #region SetCloudToken

    /// <summary>
    /// Any exception from the INI write is caught and turned into an error response carrying its
    /// message, so the caller gets a response string rather than an exception.
    /// </summary>
    public string SetCloudToken()
    {
        try
        {
            INIFileHelper.IniWriteValue("SETTING", "CloudToken", Data);
            return ResponseBuilder.WithRouter(Router).Success();
        }
        catch (Exception e)
        {
            return ResponseBuilder.WithRouter(Router).Error(e.Message);
        }
    }

    #endregion

    private static readonly object syncLock = new object();
}
