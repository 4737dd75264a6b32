/*
 * Sends ESC/POS jobs to a network printer over raw TCP, opening a new connection for every job.
 */
using System.Net.Sockets;
using System.Threading;
using telviRo.Entity;

namespace telviRo.melraViaPrinter.NetPrinter
{
    public class NetPrinter : EscPosPrinter
    {
        private const int DefaultPort = 9100;
        private const int Timeout = 5000;
        private readonly string host;
        private readonly int port;

        public NetPrinter(DevicePrinters printer)
        {
            host = printer.Ip;
            // A port of zero or less falls back to 9100.
            port = printer.Port > 0 ? printer.Port : DefaultPort;
        }

        protected override void Send(byte[] data)
        {
            using var client = new TcpClient { SendTimeout = Timeout };
            // Connecting is cancelled after 5000 ms and throws instead of waiting; the same limit
            // applies to each send.
            using var connecting = new CancellationTokenSource(Timeout);
            client.ConnectAsync(host, port, connecting.Token).AsTask().GetAwaiter().GetResult();
            using var stream = client.GetStream();
            stream.Write(data, 0, data.Length);
            // Shutting down the send side marks the end of the job before the connection is
            // disposed.
            client.Client.Shutdown(SocketShutdown.Send);
        }
    }
}
