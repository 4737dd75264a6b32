/*
 * Runs socat to link two raw, echo-free pseudo-terminals under a new temporary folder, then opens
 * the second at 9600 baud so a test sees the bytes that device code writes to the first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Devices.Tests
{
    // A socat pseudo-terminal pair: the code under test opens Port, the test reads and answers on Peer.
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        public string Port { get; }
        public SerialPort Peer { get; }

        public PtyPair()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Port = Path.Combine(dir, "A");
            string peer = Path.Combine(dir, "B");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={peer}");
            // Waits up to 50 × 100 ms for both links, then goes on either way.
            for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(peer)); i++) Thread.Sleep(100);
            Peer = new SerialPort(peer, 9600) { ReadTimeout = 5000 };
            Peer.Open();
        }

        public byte[] Read(int count)
        {
            var data = new byte[count];
            // Read may return fewer bytes than asked, so it loops until count bytes have arrived.
            for (int n = 0; n < count;) n += Peer.Read(data, n, count - n);
            return data;
        }

        public void Dispose()
        {
            Peer.Dispose();
            socat.Kill();
        }
    }
}
