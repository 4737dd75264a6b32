// Stand-in for WebView2 (a renderer, Windows only): a plain Control that shows its page address and records navigation, reloads, scripts and host objects in the program's log.
using Common;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                LogRecorder.WriteLog($"WebView2 {Name}: Navigate {value}");
                Invalidate();
            }
        }

        public Task EnsureCoreWebView2Async()
        {
            CoreWebView2 = CoreWebView2 ?? new CoreWebView2(this);
            return Task.CompletedTask;
        }

        public void Reload()
        {
            LogRecorder.WriteLog($"WebView2 {Name}: Reload {source}");
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            LogRecorder.WriteLog($"WebView2 {Name}: ExecuteScript {script}");
            // No script runs: the result is always the JSON text null, whereas WebView2 returns
            // the script's own result as JSON.
            return Task.FromResult("null");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString($"{Name}: {source}", Font, Brushes.Black, 8, 8);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly Control view;

        internal CoreWebView2(Control view)
        {
            this.view = view;
        }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            LogRecorder.WriteLog($"WebView2 {view.Name}: AddHostObjectToScript {name} {rawObject.GetType().FullName}");
        }
    }
}
