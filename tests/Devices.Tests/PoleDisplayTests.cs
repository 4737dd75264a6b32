/*
 * Checks the exact bytes two pole display models send: each test hands a pseudo-terminal port to
 * the display, calls Display once and reads the expected count from the peer.
 */
using System.Linq;
using System.Text;
using PoleDisplay;
using Xunit;

namespace Devices.Tests
{
    public class PoleDisplayTests
    {
        [Fact]
        public void M1ClearsThenWritesTheLine()
        {
            using var pty = new PtyPair();
            new PoleDisplayM1(pty.Port).Display("Total 5.00");
            // 12 bytes: 0x0C, the ten characters of the text, then a newline.
            Assert.Equal(new byte[] { 0x0C }.Concat(Encoding.ASCII.GetBytes("Total 5.00\n")), pty.Read(12));
        }

        [Fact]
        public void M2ClearsThenSendsTheDisplayCommand()
        {
            using var pty = new PtyPair();
            new PoleDisplayM2(pty.Port).Display("5.00");
            Assert.Equal(new byte[] { 0x0C, 0x1B, 0x51, 0x41, (byte)'5', (byte)'.', (byte)'0', (byte)'0', 0x0D }, pty.Read(9));
        }
    }
}
