/*
 * Sends a cancel to the payment terminal linked to a station. Cancel reads the station from the
 * request body and finds its terminal record by the station's Terminal id. It then builds a
 * terminal model carrying that terminal, the station id and the requesting user, and asks
 * TerminalService to cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.Terminals.Model;

namespace telviRo.Repository.Terminals;

public class TerminalRepository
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

    public TerminalRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");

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

    public string Cancel()
    {
        var station = SerializeData.DeserializeObject<SettingStations>(Data);
        // A body that deserializes to null, or a station whose terminal id matches no
        // DeviceTerminals row, ends early with an error response before any terminal call.
        if (station == null) return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
        var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
        if (terminal == null) return ResponseBuilder.WithRouter(Router).Error("Terminal Not Found");
        var model = new TerminalModel()
        {
            Terminal = terminal,
            StationId = station.Id,
            OperatorId = UserId
        };

        var service = new TerminalService(model);
        // The service's result is discarded, so a success response here means only that the cancel
        // call returned without throwing.
        service.Cancel();
        return ResponseBuilder.WithRouter(Router).Success();
    }
}
