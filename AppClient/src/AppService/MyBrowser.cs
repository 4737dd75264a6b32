/*
 * Holds the WebView2 views shared by the whole process: one server view and a list of client
 * views.
 */
using Microsoft.Web.WebView2.WinForms;
using System.Collections.Generic;

namespace AppClient.AppService
{
    public static class MyBrowser
    {
        public static WebView2 serverBrowser;
        public static List<WebView2> clientBrowsers = new List<WebView2>();
    }
}
