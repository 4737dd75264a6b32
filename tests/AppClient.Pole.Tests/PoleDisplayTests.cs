/*
 * Checks that PoleDisplay sends the expected bytes to a configured serial port. socat creates a
 * linked pair of pseudo-terminals, so the test reads from one end what the service writes to the
 * other.
 */
using AppClient.Common;
using AppClientWinform.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace AppClient.Pole.Tests
{
    public class PoleDisplayTests
    {
        [Fact]
        public void PoleDisplayOnWritesM2BytesToConfiguredPort()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pole-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string port = Path.Combine(dir, "A"), peer = Path.Combine(dir, "B");
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={peer}");
            // Waits up to 5 seconds, in 100 ms steps, for socat to create both links.
            for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(peer)); i++) Thread.Sleep(100);
            File.WriteAllText(Path.Combine(dir, "config.ini"), $"[POLE]\nDISPLAY=true\nPORT={port}\nRATE=9600\nMODEL=M2\n");
            // The Service is created without running its constructor, so only INIFile is set.
            var service = (Service)RuntimeHelpers.GetUninitializedObject(typeof(Service));
            service.INIFile = new INIFileHelper(Path.Combine(dir, "config.ini"));
            try
            {
                using var reader = new SerialPort(peer, 9600) { ReadTimeout = 5000 };
                reader.Open();
                service.PoleDisplay("9.99");
                var data = new byte[9];
                // Read may return fewer bytes than asked, so the loop runs until all nine arrive.
                // The 5000 ms ReadTimeout throws if they do not.
                for (int n = 0; n < data.Length;) n += reader.Read(data, n, data.Length - n);
                // Expects four fixed bytes, then the text 9.99, then one fixed byte.
                Assert.Equal(new byte[] { 0x0C, 0x1B, 0x51, 0x41, (byte)'9', (byte)'.', (byte)'9', (byte)'9', 0x0D }, data);
            }
            finally
            {
                socat.Kill();
            }
        }
    }
}
