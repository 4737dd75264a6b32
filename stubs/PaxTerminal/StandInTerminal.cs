// Stand-in for a PAX payment terminal: a loopback TCP server (and POSLink2's raw HTTP mode) speaking POSLink 1.62 frames, approving what it is asked and keeping the batch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PaxTerminal
{
    public class StandInTerminal : IDisposable
    {
        private const char Stx = (char)0x02, Etx = (char)0x03, Fs = (char)0x1C, Us = (char)0x1F;
        private const byte Ack = 0x06, Nak = 0x15, Eot = 0x04;
        private static readonly string[] Tenders = { "T00", "T02", "T04", "T06", "T08", "T10", "T12" };
        private readonly TcpListener listener;
        private readonly object gate = new object();
        private readonly List<(string Ref, int Tender, long Amount)> batch = new List<(string, int, long)>();
        private int sequence;
        private int batchNumber = 1;

        public StandInTerminal(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public int Port { get; }

        public string DeclineAmount { get; set; }

        public List<string> Commands { get; } = new List<string>();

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
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                stream.ReadTimeout = 30000;
                try
                {
                    int first;
                    while ((first = stream.ReadByte()) >= 0)
                    {
                        if (first == Stx)
                            ServeFrame(stream);
                        else if (first == 'h')
                            ServeHttp(stream);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void ServeFrame(NetworkStream stream)
        {
            var body = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != Etx)
                body.Add((byte)b);
            body.Add((byte)Etx);
            int lrc = stream.ReadByte();
            if (lrc != Lrc(body))
            {
                stream.WriteByte(Nak);
                return;
            }
            string answer = Answer(Encoding.Latin1.GetString(body.ToArray(), 0, body.Count - 1));
            if (answer == null)
                return;
            stream.WriteByte(Ack);
            Send(stream, Encoding.Latin1.GetBytes(answer));
            if (stream.ReadByte() == Ack)
                stream.WriteByte(Eot);
        }

        private void ServeHttp(NetworkStream stream)
        {
            var text = new StringBuilder("h");
            byte[] frame = null;
            var buffer = new byte[4096];
            while (frame == null)
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n == 0)
                    return;
                text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                string query = text.ToString();
                query = query.Substring(query.IndexOf('?') + 1);
                try
                {
                    frame = Convert.FromBase64String(query);
                }
                catch (FormatException)
                {
                }
                if (frame != null && (frame.Length < 3 || frame[frame.Length - 2] != Etx))
                    frame = null;
            }
            string answer = Answer(Encoding.Latin1.GetString(frame, 1, frame.Length - 3));
            if (answer == null)
                return;
            byte[] body = Encoding.Latin1.GetBytes(answer);
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\n\r\n").Concat(body).Append(Lrc(body.Skip(1))).ToArray());
        }

        private static void Send(NetworkStream stream, byte[] body)
        {
            byte lrc = Lrc(body.Skip(1));
            stream.Write(body);
            if (lrc == Etx)
            {
                stream.Flush();
                Thread.Sleep(50);
            }
            stream.WriteByte(lrc);
        }

        private static byte Lrc(IEnumerable<byte> bytes)
        {
            byte lrc = 0;
            foreach (byte b in bytes)
                lrc ^= b;
            return lrc;
        }

        private string Answer(string request)
        {
            string[] f = request.Split(Fs);
            string command = f[0];
            if (command == "A14")
                return null;
            lock (gate)
                Commands.Add(command);
            string reply = command.Substring(0, 1) + (int.Parse(command.Substring(1)) + 1).ToString("D2");
            var fields = new List<string> { "0", reply, "1.62" };
            int tender = Array.IndexOf(Tenders, command);
            if (tender >= 0)
                fields.AddRange(Transaction(tender, f));
            else if (command == "B00")
                fields.AddRange(BatchClose());
            else if (command == "R00")
                fields.AddRange(new[] { "000000", "OK", Field(f, 2), LocalTotals(Field(f, 2)) });
            else if (command == "X00")
                fields.AddRange(new[] { "000000", "OK", Field(f, 2) });
            else if (command == "A00")
                fields.AddRange(new[] { "000000", "OK", "0820000001", "A920", "PayDroid 9.0", "00:00:00:00:00:00", "8", "32" });
            else
                fields.AddRange(new[] { "000000", "OK" });
            return Stx + string.Join(Fs, fields) + Etx;
        }

        private IEnumerable<string> Transaction(int tender, string[] f)
        {
            string transType = Field(f, 2);
            string amount = Field(f, 3).Split(Us)[0];
            string[] trace = Field(f, tender == 5 ? 4 : 5).Split(Us);
            string ecrRefNum = trace[0];
            string origRefNum = trace.Length > 3 ? trace[3] : "";
            var result = new List<string>();
            // The approve-or-decline decision rests only on matching the amount against
            // DeclineAmount, whereas a real terminal gets its answer from the card and the payment
            // host.
            if (amount.Length > 0 && amount == DeclineAmount)
            {
                result.AddRange(new[] { "000100", "DECLINE", "05" + Us + "DECLINED", transType, "0" + Us + amount });
            }
            else
            {
                string refNum, authCode, batchNo, approved;
                lock (gate)
                {
                    int n = ++sequence;
                    refNum = n.ToString("D6");
                    // The auth code is made locally from the sequence number rather than issued by
                    // a host; for n = 3 it is 3 * 7919 = 23757, giving "A23757".
                    authCode = "A" + (n * 7919 % 100000).ToString("D5");
                    batchNo = batchNumber.ToString();
                    long.TryParse(Field(f, 3).Split(Us).ElementAtOrDefault(1), out long tip);
                    long cents = (amount.Length > 0 ? long.Parse(amount) : 0) + tip;
                    approved = amount.Length > 0 ? cents.ToString() : amount;
                    int voided = batch.FindIndex(t => t.Ref == origRefNum);
                    if (int.TryParse(transType, out int type) && type >= 16 && type <= 22 && voided >= 0)
                        batch.RemoveAt(voided);
                    else if (cents != 0)
                        batch.Add((refNum, tender, transType == "02" ? -cents : cents));
                }
                string host = string.Join(Us, "00", "APPROVAL", authCode, refNum, refNum, batchNo);
                string amounts = string.Join(Us, approved, "0", Field(f, 3).Split(Us).ElementAtOrDefault(1) ?? "", "", "", "",
                    transType == "23" ? "10000" : "", transType == "23" ? "5000" : "");
                result.AddRange(new[] { "000000", "APPROVED", host, transType, amounts });
                if (tender != 5 && tender != 6)
                    result.Add(string.Join(Us, "1111", "0", "1230", "", "", "", "01"));
                if (tender == 6)
                    result.Add("");
                result.Add(string.Join(Us, refNum, ecrRefNum, DateTime.Now.ToString("yyyyMMddHHmmss")));
            }
            return result;
        }

        private IEnumerable<string> BatchClose()
        {
            string counts, amounts, batchNo;
            lock (gate)
            {
                counts = string.Join("=", Enumerable.Range(0, Tenders.Length).Select(i => batch.Count(t => t.Tender == i)));
                amounts = string.Join("=", Enumerable.Range(0, Tenders.Length).Select(i => batch.Where(t => t.Tender == i).Sum(t => t.Amount)));
                batchNo = batchNumber++.ToString();
                batch.Clear();
            }
            return new[] { "000000", "OK", string.Join(Us, "00", "BATCH CLOSED", "", "", "", batchNo), counts, amounts,
                DateTime.Now.ToString("yyyyMMddHHmmss"), "STANDIN1", "STANDIN1" };
        }

        private string LocalTotals(string edcType)
        {
            lock (gate)
            {
                string Line(int i) => batch.Count(t => t.Tender == i) + "=" + batch.Where(t => t.Tender == i).Sum(t => t.Amount);
                if (edcType == "00")
                    return string.Join("&", Enumerable.Range(0, Tenders.Length).Select(Line));
                return int.TryParse(edcType, out int edc) && edc >= 1 && edc <= Tenders.Length ? Line(edc - 1) : "";
            }
        }

        private static string Field(string[] f, int i)
        {
            return i < f.Length ? f[i] : "";
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: PaxTerminal <port> [decline-amount-in-cents]");
                Environment.Exit(2);
                return;
            }
            using var terminal = new StandInTerminal(port) { DeclineAmount = args.ElementAtOrDefault(1) };
            Console.WriteLine($"PAX terminal stand-in on 127.0.0.1:{terminal.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
