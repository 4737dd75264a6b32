/*
 * Checks whether a TCP port on a given host accepts connections and reports the result through the
 * shared response envelope. The constructor copies the request fields and sets the
 * ResponseBuilder's recall value and station. CheckPort then reads the host, port and timeout from
 * the request body.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace telviRo.Repository.Devices;

public class HelperRepository
{
    ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    public string Parameters { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();
    public bool IsLogin { get; set; }
    public string StationId { get; set; }

    public HelperRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? ""))
            throw new InvalidOperationException("Login Failed");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? "";
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? "").SetStation(StationId);
    }

    public string CheckPort()
    {
        var address = SerializeData.DeserializeObject<IPAddressModel>(Data);
        // A body that fails to parse or has no IP ends here, before any socket is created.
        if (address == null || string.IsNullOrEmpty(address.IP))
            return ResponseBuilder.WithRouter(Router).Error("IP Address Not Found");
        using (var client = new TcpClient())
        {
            try
            {
                // The connect attempt is bounded by TimeOut in milliseconds, and 3000 is used when
                // TimeOut is zero or negative. A connect still pending when the wait ends counts
                // as closed. A refused or failed connect surfaces from Wait as AggregateException
                // and also falls through to the closed reply.
                if (client.ConnectAsync(address.IP, address.Port).Wait(address.TimeOut > 0 ? address.TimeOut : 3000))
                    return ResponseBuilder.WithRouter(Router).Success(true);
            }
            catch (AggregateException)
            {
            }
        }
        return ResponseBuilder.WithRouter(Router).Error("Port Is Closed");
    }
}
