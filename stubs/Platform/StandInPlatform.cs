// Stand-in for the remote platform (SMS/e-mail messages and order sync): a loopback HTTP listener that keeps every request and answers {"success":...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Platform
{
    public class PlatformRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body { get; set; }
    }

    public class StandInPlatform : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<PlatformRequest> requests = new List<PlatformRequest>();

        public StandInPlatform(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Loop);
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        /// <summary>false: every answer says success=false (the platform says no)</summary>
        public bool Success { get; set; } = true;

        public event Action<PlatformRequest> Received;

        public PlatformRequest[] Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        public PlatformRequest WaitForRequest(string path, int timeoutMs = 30000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                var found = Requests.FirstOrDefault(r => r.Path == path);
                if (found != null) return found;
                Thread.Sleep(50);
            }
            return null;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                var request = new PlatformRequest { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath };
                foreach (string name in context.Request.Headers.AllKeys)
                    request.Headers[name] = context.Request.Headers[name];
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request.Body = await reader.ReadToEndAsync();
                lock (requests) requests.Add(request);
                bool success = Success;
                var answer = Encoding.UTF8.GetBytes(success
                    ? "{\"success\":true,\"code\":200,\"locale\":\"en\",\"message\":\"OK\",\"data\":null}"
                    : "{\"success\":false,\"code\":500,\"locale\":\"en\",\"message\":\"Refused\",\"data\":null}");
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                await context.Response.OutputStream.WriteAsync(answer);
                context.Response.Close();
                Received?.Invoke(request);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Platform <port> [no]   (\"no\": answer success=false)");
                Environment.Exit(2);
                return;
            }
            using var platform = new StandInPlatform(port) { Success = !(args.Length > 1 && args[1] == "no") };
            platform.Received += r => Console.WriteLine($"{r.Method} {r.Path} {string.Join(" ", r.Headers.Where(h => h.Key.StartsWith("m-") || h.Key.StartsWith("m_")).Select(h => h.Key + "=" + h.Value))} {r.Body}");
            Console.WriteLine($"platform stand-in on {platform.Url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
