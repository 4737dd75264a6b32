/*
 * Sends a message string by SMS or email through the platform's message URL. Each method posts the
 * raw string to the /sms or /email path, with the store id and the CloudToken from the INI file as
 * headers, then blocks until the reply arrives and returns its body.
 */
using System.Net.Http;
using telviRo.ShareData;
using telviRo.Common.Helper;
using Flurl.Http;

namespace telviRo.Repository.Services
{
    public class MessageService
    {
        public static string Sms(string message)
        {
            var token = INIFileHelper.IniReadValue("SETTING", "CloudToken");
            var url = $"{SharedCache.PlatformMessageUrl}/sms";
            // With AllowAnyHttpStatus, error replies return their body instead of throwing.
            var req = url.AllowAnyHttpStatus().WithHeaders(new { m_store_id = SharedCache.PlatformStoreId, m_api_token = token }).PostStringAsync(message, HttpCompletionOption.ResponseContentRead).ReceiveString();
            req.Wait();
            return req.Result;
        }
        public static string Email(string message)
        {
            var token = INIFileHelper.IniReadValue("SETTING", "CloudToken");
            var url = $"{SharedCache.PlatformMessageUrl}/email";
            var req = url.AllowAnyHttpStatus().WithHeaders(new { m_store_id = SharedCache.PlatformStoreId, m_api_token = token }).PostStringAsync(message, HttpCompletionOption.ResponseContentRead).ReceiveString();
            req.Wait();
            return req.Result;
        }
    }



}
