/*
 * Main window, built from INI settings. It docks one WebView2 for the server page in itself and
 * opens one owned window per comma-separated client URL, and every page gets the Service object as
 * a script host object. The constructor also starts key monitoring through raw input and a
 * loopback WebSocket server whose open connections are kept in NfcSockets for the NFC reader
 * service. It then runs the auto-start routine.
 */
using AppClient.AppService;
using AppClient.Common;
using AppClientWinform;
using Fleck;
using Microsoft.Web.WebView2.WinForms;
using NFCReader;
using RawInput_dll;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AppClient
{
    public class MainForm : Form
    {
        private readonly List<Form> displayForms = new List<Form>();

        public Service Service { get; }
        public List<IWebSocketConnection> NfcSockets { get; } = new List<IWebSocketConnection>();

        public MainForm()
        {
            Text = "uServeRetail";
            Width = 1024;
            Height = 768;
            Service = new Service(this);
            // Log is true only when the value parses as a bool and is true; an empty or unparsable
            // value gives false.
            GlobalCache.SystemSetting.Log = bool.TryParse(Service.INIFile.IniReadValue("SYSTEM", "LOG"), out bool log) && log;

            MyBrowser.serverBrowser = OpenBrowser("serverBrowser", Service.INIFile.IniReadValue("BROWSER", "SERVER"));
            Controls.Add(MyBrowser.serverBrowser);
            foreach (string url in Service.INIFile.IniReadValue("BROWSER", "CLIENT").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Names are numbered from the list count before the add, so the first client is
                // clientBrowser1.
                WebView2 clientBrowser = OpenBrowser("clientBrowser" + (MyBrowser.clientBrowsers.Count + 1), url.Trim());
                MyBrowser.clientBrowsers.Add(clientBrowser);
                Form displayForm = new Form { Text = clientBrowser.Name, Width = 800, Height = 600 };
                displayForm.Controls.Add(clientBrowser);
                displayForms.Add(displayForm);
            }

            Service.StartkeyMonitor(new RawInput(Handle, false));

            // Listens only on the loopback address, at the port from the NFC section.
            WebSocketServer nfcServer = new WebSocketServer("ws://127.0.0.1:" + Service.INIFile.IniReadValue("NFC", "PORT"));
            nfcServer.Start(socket =>
            {
                // This list is the same object passed to NFCReaderService below, so connections
                // opened or closed later change what that service holds.
                socket.OnOpen = () => NfcSockets.Add(socket);
                socket.OnClose = () => NfcSockets.Remove(socket);
            });
            new NfcCardReader().NFCReaderService(NfcSockets);

            Retail.App.AutoStart.Start();
        }

        private WebView2 OpenBrowser(string name, string url)
        {
            WebView2 browser = new WebView2 { Name = name, Dock = DockStyle.Fill };
            Navigate(browser, url);
            return browser;
        }

        /// <summary>
        /// async void, so it finishes after OpenBrowser has returned. CoreWebView2 exists only once
        /// EnsureCoreWebView2Async completes, and the host object is added before Source is set so
        /// it exists when the page starts loading.
        /// </summary>
        private async void Navigate(WebView2 browser, string url)
        {
            await browser.EnsureCoreWebView2Async();
            browser.CoreWebView2.AddHostObjectToScript("service", Service);
            browser.Source = new Uri(url);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Client windows are shown only once the main form loads, with the main form as their
            // owner.
            displayForms.ForEach(displayForm => displayForm.Show(this));
        }
    }
}
