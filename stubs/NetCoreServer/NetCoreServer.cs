// Stand-in for the NetCoreServer package: TcpSession, and a text WebSocket server (WsServer/WsSession) over System.Net.Sockets and WebSocket.CreateFromStream.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NetCoreServer
{
    public class TcpSession
    {
        public Guid Id { get; } = Guid.NewGuid();

        public bool IsConnected { get; protected set; }
    }

    public class WsSession : TcpSession
    {
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private WebSocket socket;

        public WsServer Server { get; }

        public WsSession(WsServer server)
        {
            Server = server;
        }

        public long SendText(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            sendLock.Wait();
            try
            {
                if (!IsConnected)
                    return 0;
                socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                return bytes.Length;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                sendLock.Release();
            }
        }

        public bool Close()
        {
            if (!IsConnected)
                return false;
            IsConnected = false;
            socket.Abort();
            return true;
        }

        protected virtual void OnWsConnected()
        {
        }

        protected virtual void OnWsDisconnected()
        {
        }

        protected virtual void OnWsReceived(byte[] buffer, long offset, long size)
        {
        }

        internal async Task RunAsync(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                if (!await HandshakeAsync(stream))
                    return;
                socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                IsConnected = true;
                OnWsConnected();
                var buffer = new byte[8192];
                var message = new MemoryStream();
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            break;
                        }
                        message.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;
                        var data = message.ToArray();
                        message.SetLength(0);
                        // Only text messages reach OnWsReceived; binary messages are read and
                        // dropped, whereas NetCoreServer passes binary payloads to OnWsReceived as
                        // well.
                        if (result.MessageType == WebSocketMessageType.Text)
                            OnWsReceived(data, 0, data.Length);
                    }
                }
                catch (Exception) when (!IsConnected || socket.State != WebSocketState.Open)
                {
                }
                finally
                {
                    IsConnected = false;
                    OnWsDisconnected();
                }
            }
        }

        private static async Task<bool> HandshakeAsync(NetworkStream stream)
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0 || request.Length > 16384)
                    return false;
                request.Append((char)one[0]);
            }
            string key = null;
            foreach (var line in request.ToString().Split("\r\n"))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(colon + 1).Trim();
            }
            if (key == null)
            {
                var bad = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(bad, 0, bad.Length);
                return false;
            }
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(response, 0, response.Length);
            return true;
        }
    }

    public class WsServer
    {
        private readonly ConcurrentDictionary<Guid, WsSession> sessions = new ConcurrentDictionary<Guid, WsSession>();
        private TcpListener listener;

        public IPAddress Address { get; }

        public int Port { get; private set; }

        public bool IsStarted { get; private set; }

        public WsServer(IPAddress address, int port)
        {
            Address = address;
            Port = port;
        }

        protected virtual WsSession CreateSession()
        {
            return new WsSession(this);
        }

        public bool Start()
        {
            if (IsStarted)
                return false;
            listener = new TcpListener(Address, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            IsStarted = true;
            _ = AcceptAsync();
            return true;
        }

        public bool Stop()
        {
            if (!IsStarted)
                return false;
            IsStarted = false;
            listener.Stop();
            foreach (var session in sessions.Values)
                session.Close();
            return true;
        }

        public bool MulticastText(string text)
        {
            foreach (var session in sessions.Values)
                session.SendText(text);
            return IsStarted;
        }

        private async Task AcceptAsync()
        {
            while (IsStarted)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (!IsStarted)
                {
                    return;
                }
                var session = CreateSession();
                sessions[session.Id] = session;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await session.RunAsync(client);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        sessions.TryRemove(session.Id, out _);
                    }
                });
            }
        }
    }
}
