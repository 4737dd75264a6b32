// Stand-in SMTP server: loopback, plain SMTP (no TLS), accepts AUTH PLAIN/LOGIN as sent, keeps each message as an .eml file in a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SmtpServer
{
    public class StandInSmtpServer : IDisposable
    {
        private readonly TcpListener listener;
        private int count;

        public StandInSmtpServer(string folder, int port = 0)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public int Port { get; }

        public string Folder { get; }

        public string[] Messages => Directory.GetFiles(Folder, "message-*.eml").OrderBy(f => f, StringComparer.Ordinal).ToArray();

        public string[] WaitForMessages(int expected, int timeoutMs = 30000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Messages.Length < expected && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            return Messages;
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch { return; }
                _ = Task.Run(() => Session(client));
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.Latin1))
            using (var writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    writer.WriteLine("220 localhost ESMTP stand-in");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        switch (verb)
                        {
                            case "EHLO":
                                writer.WriteLine("250-localhost");
                                writer.WriteLine("250 AUTH PLAIN LOGIN");
                                break;
                            case "HELO":
                            // These commands get 250 without their arguments being checked or
                            // kept, so senders and recipients go unrecorded and only the DATA text
                            // is stored.
                            case "MAIL":
                            case "RCPT":
                            case "RSET":
                            case "NOOP":
                                writer.WriteLine("250 OK");
                                break;
                            case "AUTH":
                                var parts = line.Split(' ');
                                string mechanism = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
                                // Credentials are read and thrown away, so every AUTH PLAIN or
                                // LOGIN exchange ends in 235, and an unknown or missing mechanism
                                // also gets 235 at once.
                                if (mechanism == "PLAIN" && parts.Length < 3)
                                {
                                    writer.WriteLine("334 ");
                                    reader.ReadLine();
                                }
                                else if (mechanism == "LOGIN")
                                {
                                    if (parts.Length < 3)
                                    {
                                        writer.WriteLine("334 VXNlcm5hbWU6");
                                        reader.ReadLine();
                                    }
                                    writer.WriteLine("334 UGFzc3dvcmQ6");
                                    reader.ReadLine();
                                }
                                writer.WriteLine("235 2.7.0 Authentication successful");
                                break;
                            case "DATA":
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var message = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                                string path = Path.Combine(Folder, $"message-{Interlocked.Increment(ref count):D4}.eml");
                                File.WriteAllText(path + ".part", message.ToString(), Encoding.Latin1);
                                File.Move(path + ".part", path);
                                writer.WriteLine("250 OK queued");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Bye");
                                return;
                            default:
                                writer.WriteLine("502 Command not implemented");
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SmtpServer <port> <folder>");
                Environment.Exit(2);
                return;
            }
            using var server = new StandInSmtpServer(args[1], port);
            Console.WriteLine($"SMTP stand-in on 127.0.0.1:{server.Port}, messages in {server.Folder}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
