/*
 * Wraps one client request for sending messages. The constructor copies the request's body, key,
 * token, router, parameters, user and station into properties and prepares a response builder. SMS
 * and Email each hand the body text to MessageService and return its result as a success response
 * tagged with the request's router.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using telviRo.Repository.Common;
using telviRo.Repository.Services;


namespace telviRo.Repository.Message
{
    public class ClientMessageRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public bool IsLogin { get; set; }
        public string StationId { get; set; }

        public ClientMessageRepository(telviRo.Model.RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            {
                throw new InvalidOperationException("Login Failed");
            }
            // Data stays null when the request has no body, and it is passed to the message
            // service as is.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            // Recall and station are set once here, so every response from this instance carries
            // them. Missing values become empty strings.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }
        public string SMS()
        {
            var response = MessageService.Sms(Data);
            return ResponseBuilder.WithRouter(Router).Success(response);
        }
        public string Email()
        {
            var response = MessageService.Email(Data);
            return ResponseBuilder.WithRouter(Router).Success(response);
        }
    }
}
