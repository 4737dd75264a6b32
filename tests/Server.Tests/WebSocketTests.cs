/*
 * Exercises the server's WebSocket interface end to end with JSON text messages. One test runs
 * CoreServer in-process on an OS-chosen loopback port and uses two client sessions to check reply
 * routing and multicast. The other launches the built server program as a child process with a
 * temporary config file and checks that a batch request ends up in the terminal's command log.
 * Connect, Send and Receive wrap ClientWebSocket, and each test stops or kills its server in
 * finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaxTerminal;
using telviRo.Server;
using Xunit;

namespace Server.Tests
{
    // The server's own socket classes (telviRo.Server's CoreServer) on a free loopback port.
    [Collection("Server")]
    public class WebSocketTests
    {
        private static CoreServer StartServer()
        {
            // Port 0 lets the OS pick a free port, so tests read the real one back from
            // server.Port.
            var server = new CoreServer(IPAddress.Loopback, 0);
            server.Start();
            return server;
        }

        private static ClientWebSocket Connect(int port)
        {
            var socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None).Wait(10000);
            return socket;
        }

        private static void Send(ClientWebSocket socket, object request) =>
            socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(10000);

        private static JObject Receive(ClientWebSocket socket)
        {
            // The 1 MiB buffer is filled across fragments: each read writes after the bytes
            // already received, and the loop ends only on EndOfMessage, so a multi-frame reply is
            // parsed as one JSON object.
            var buffer = new byte[1 << 20];
            // A single 15-second budget covers all fragment reads of one message.
            using var timeout = new CancellationTokenSource(15000);
            int count = 0;
            WebSocketReceiveResult result;
            do
            {
                result = socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token).GetAwaiter().GetResult();
                count += result.Count;
            } while (!result.EndOfMessage);
            return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
        }

        [Fact]
        public void TextRequestIsAnsweredToItsSenderAndMulticastReachesEverySession()
        {
            var server = StartServer();
            try
            {
                using var first = Connect((int)server.Port);
                using var second = Connect((int)server.Port);
                // A random suffix keeps the department name unique across runs, so the name checks
                // below cannot match older data.
                string name = "Ws" + Guid.NewGuid().ToString("N").Substring(0, 8);

                Send(first, new { Key = "Store.Department", Method = "Create", Body = JsonConvert.SerializeObject(new { Name = name, Languages = new object[0] }), StationId = "ws-1" });
                var created = Receive(first);
                Assert.Equal(0, (int)created["Code"]);
                Assert.Equal(name, (string)created["Data"]["Name"]);
                // Router is Key and Method joined by a dot.
                Assert.Equal("Store.Department.Create", (string)created["Router"]);

                // The second session sends the multicast request, yet the first session must also
                // get the reply, so both are read.
                Send(second, new { Key = "Store.Department", Method = "GetOne", Parameters = (string)created["Data"]["Id"], IsMulticast = true });
                Assert.Equal(name, (string)Receive(first)["Data"]["Name"]);
                Assert.Equal(name, (string)Receive(second)["Data"]["Name"]);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BatchCloseThroughTheServerProgramReachesTheTerminal()
        {
            using var pax = new StandInTerminal();
            var lane = CardPaymentTests.Lane(pax);
            // Binding port 0 and releasing it at once yields a free port number that the child
            // process can then bind.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string config = Path.Combine(Path.GetTempPath(), $"telviro-{port}.ini");
            // The [SERVER] section is appended after the copied base config, setting the port the
            // client connects to.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.ini")) + $"\n[SERVER]\nPort={port}\nMainServer=0\n");
            using var program = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "telviRo.Server.dll")}\" \"{config}\"") { RedirectStandardOutput = true });
            try
            {
                // Blocks until the child prints a line containing "listening", so the connection
                // is not attempted before the server is accepting.
                while (!program.StandardOutput.ReadLine().Contains("listening")) { }
                using var socket = Connect(port);
                Send(socket, new { Key = "Terminals.TerminalBatch", Method = "Batch", Body = JsonConvert.SerializeObject(new { lane.Terminal, StationId = lane.Station }), StationId = lane.Station });
                Assert.Equal("0", (string)Receive(socket)["Data"]["ResponseCode"]);
                // B00 in the recorded commands shows the batch request was forwarded to the
                // terminal.
                Assert.Contains("B00", pax.Commands);
            }
            finally
            {
                // Kill is needed because the child process otherwise keeps running; the temp
                // config is removed afterwards.
                program.Kill();
                File.Delete(config);
            }
        }
    }
}
