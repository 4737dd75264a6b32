// Stand-in for a network receipt printer: a loopback TCP listener that keeps each job (one connection) as a file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ReceiptPrinter
{
    public class StandInPrinter : IDisposable
    {
        private readonly TcpListener listener;
        private int count;

        public StandInPrinter(string folder, int port = 0)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public int Port { get; }

        public string Folder { get; }

        public string[] Jobs => Directory.GetFiles(Folder, "job-*.bin").OrderBy(f => f, StringComparer.Ordinal).ToArray();

        public string[] WaitForJobs(int expected, int timeoutMs = 30000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Jobs.Length < expected && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            return Jobs;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                int number = Interlocked.Increment(ref count);
                _ = Task.Run(() => Receive(client, number));
            }
        }

        /// <summary>
        /// Nothing is written back on the connection, so unlike a real ESC/POS printer this never
        /// answers status requests such as DLE EOT. A job counts as finished only when the sender
        /// closes its side.
        /// </summary>
        private async Task Receive(TcpClient client, int number)
        {
            using (client)
            {
                using var job = new MemoryStream();
                await client.GetStream().CopyToAsync(job);
                string name = Path.Combine(Folder, $"job-{number:D4}.bin");
                await File.WriteAllBytesAsync(name + ".part", job.ToArray());
                File.Move(name + ".part", name);
            }
        }

        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ReceiptPrinter <port> <folder>");
                Environment.Exit(2);
            }
            using var printer = new StandInPrinter(args[1], port);
            Console.WriteLine($"receipt printer on 127.0.0.1:{printer.Port}, jobs in {printer.Folder}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
