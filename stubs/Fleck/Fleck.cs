// Stand-in for Fleck (not served): the called members of its WebSocket server, handed on to WebSocketSharp-netstandard.
using System;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// Only OnOpen, OnClose and Send are here; Fleck's connection also has message, binary and
    /// error callbacks, Close and ConnectionInfo.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        void Send(string message);
    }

    public class WebSocketServer
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Behavior>("/", behavior => config(behavior.Connection));
            server.Start();
        }

        private class Behavior : WebSocketBehavior
        {
            public Connection Connection { get; }

            public Behavior()
            {
                Connection = new Connection(this);
                IgnoreExtensions = true;
            }

            public void SendText(string message)
            {
                Send(message);
            }

            protected override void OnOpen()
            {
                Connection.OnOpen();
            }

            protected override void OnClose(WebSocketSharp.CloseEventArgs e)
            {
                Connection.OnClose();
            }
        }

        private class Connection : IWebSocketConnection
        {
            private readonly Behavior behavior;

            public Connection(Behavior behavior)
            {
                this.behavior = behavior;
            }

            public Action OnOpen { get; set; } = () => { };
            public Action OnClose { get; set; } = () => { };

            public void Send(string message)
            {
                behavior.SendText(message);
            }
        }
    }
}
