/*
 * Tests four scale parsers. Two run over a pseudo-terminal: the test checks the poll each scale
 * sends and writes a frame back. The other two get frames through their private SplitData method,
 * called by reflection on objects built without running a constructor.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using WeightScaleService;
using Xunit;

namespace Devices.Tests
{
    public class WeightScaleTests
    {
        private static WeightScaleComModel Com(string port) => new WeightScaleComModel { Name = port, Rate = "9600", Parity = "None", DataBits = "8", StopBits = "One" };

        /// <summary>
        /// Creates the scale on the pty port and expects the two-byte poll "W\r". It then answers
        /// and waits up to about five seconds for a weight. Finally it stops the scale and returns
        /// the weight read after Exit.
        /// </summary>
        private static string PollAndAnswer(Func<WeightScaleComModel, IWeightScale> create, string answer)
        {
            using var pty = new PtyPair();
            var scale = create(Com(pty.Port));
            Assert.Equal("W\r", Encoding.ASCII.GetString(pty.Read(2)));
            pty.Peer.Write(answer);
            for (int i = 0; i < 50 && scale.GetWeight() == null; i++) Thread.Sleep(100);
            scale.Exit();
            return scale.GetWeight();
        }

        [Fact]
        public void CasReturnsTheWeightOfACompleteFrame()
        {
            Assert.Equal("1.25", PollAndAnswer(c => new Cas(c), "\x02\n1.25LB\r\n00\r\x03"));
        }

        [Fact]
        public void WeightScaleReturnsTheWeightTheScaleAnswered()
        {
            Assert.Equal("001.25", PollAndAnswer(c => new WeightScale(c), "\x02 001.25LB\r\n"));
        }

        // Magellan scanners need RTS, which a pseudo-terminal cannot take: their frames go straight to the parser.
        private static T Parse<T>(T scale, params string[] frames)
        {
            var split = typeof(T).GetMethod("SplitData", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var frame in frames) split.Invoke(scale, new object[] { frame });
            return scale;
        }

        /// <summary>
        /// Skips the constructor, so no port is opened and every field keeps its default value.
        /// </summary>
        private static T Uninitialized<T>() => (T)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T));

        [Fact]
        public void MagellanParsesWeightAndBarcodeFrames()
        {
            var scale = Parse(Uninitialized<Magellan>(), "S110125\r", "S08012345678905\r");
            Assert.Equal("1.25", scale.Weight);
            Assert.Equal("012345678905", scale.Barcode);
        }

        [Fact]
        public void MagellanCmptParsesWeightAndABarcodeSplitOverReads()
        {
            var scale = Uninitialized<MagellanCMPT>();
            // With the constructor skipped, tmp starts null; the test sets it to empty before any
            // frame is parsed.
            scale.tmp = string.Empty;
            // The barcode frame is split so that its closing 0x03 arrives in a separate call.
            Parse(scale, "\x02" + "1400125\x03", "\x02" + "08012345678905", "\x03");
            Assert.Equal("1.25", scale.Weight);
            Assert.Equal("012345678905", scale.Barcode);
        }
    }
}
