/*
 * End-to-end tests for the client window. A shared fixture writes a config, starts MainForm on its
 * own STA thread and waits for it to show. Tests drive the form with xdotool keystrokes, WebSocket
 * clients, a card file and calls on the UI thread, and mostly check results in the day's log file.
 * Each test reads only log text written after it was constructed, so earlier tests cannot satisfy
 * its assertions.
 */
using AppClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

namespace AppClient.Tests
{
    public class AppFixture : IDisposable
    {
        public static readonly string BaseFolder = AppDomain.CurrentDomain.BaseDirectory;
        public MainForm Form { get; private set; }

        public AppFixture()
        {
            // Two client pages, NFC on port 18181 and the pole display switched off are the values
            // the tests below check against.
            File.WriteAllText(Path.Combine(BaseFolder, "config.ini"), string.Join(Environment.NewLine,
                "[SYSTEM]", "LOG=true",
                "[BROWSER]", "SERVER=http://127.0.0.1:18080/", "CLIENT=http://127.0.0.1:18080/display1,http://127.0.0.1:18080/display2",
                "[NFC]", "PORT=18181",
                "[POLE]", "DISPLAY=false", "PORT=/tmp/no-pole", "RATE=9600", "MODEL=M2"));
            // Removes any card left from an earlier run, so no card is present at the start.
            File.Delete(Path.Combine(BaseFolder, "NfcCard.bin"));
            // Task definitions go to a folder under the test output, where
            // AutoStartRegisteredTheProgram reads them.
            Microsoft.Win32.TaskScheduler.TaskService.StoreFolder = Path.Combine(BaseFolder, "Tasks");
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // WinForms needs an STA thread, and marking it background keeps it from holding the
            // test process open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Waits up to 30 seconds for the form to be shown.
            Assert.True(shown.Wait(30000));
        }

        public void Dispose()
        {
            // Close must run on the form's own thread, so it goes through Invoke.
            Form.Invoke((Action)Form.Close);
        }
    }

    public class AppClientTests : IClassFixture<AppFixture>
    {
        private readonly MainForm form;
        private readonly int logMark;

        public AppClientTests(AppFixture fixture)
        {
            form = fixture.Form;
            // xUnit builds a new class instance for each test, so each test records the log length
            // at its own start.
            logMark = Log().Length;
        }

        private static string Log()
        {
            // Reads the log file for the current date, or returns empty text when none exists yet.
            string file = Path.Combine(AppFixture.BaseFolder, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private string NewLog()
        {
            return Log().Substring(logMark);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, then reports the condition's
            // final value.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        private void OnUi(Action action)
        {
            form.Invoke(action);
        }

        private void Scan(string text)
        {
            // Finds the window titled uServeRetail and focuses it so typed keys reach the form.
            string window = Run("search", "--name", "^uServeRetail$").Trim();
            Run("windowfocus", "--sync", window);
            if (text.Length > 0) Run("type", "--delay", "20", text);
            Run("key", "Return");
            // One GetKeyboard log line is expected per key, Return included: "ABC123" is six
            // characters plus Return, so seven lines exceed six.
            Assert.True(WaitFor(() => NewLog().Split('\n').Count(l => l.Contains("GetKeyboard(")) > text.Length));
        }

        private static string Run(params string[] args)
        {
            // Each argument is wrapped in double quotes. Output is read to the end before
            // WaitForExit so a full pipe cannot block the child.
            using (var process = Process.Start(new ProcessStartInfo("xdotool", string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string CardFile => Path.Combine(AppFixture.BaseFolder, "NfcCard.bin");

        private static void PresentCard(string block1)
        {
            // Builds a 64-byte image in which the block 1 text starts at offset 16 and all other
            // bytes are zero.
            byte[] card = new byte[64];
            Encoding.UTF8.GetBytes(block1).CopyTo(card, 16);
            // The file is written under a temporary name and then moved, so the card file appears
            // complete in one step.
            File.WriteAllBytes(CardFile + ".tmp", card);
            File.Move(CardFile + ".tmp", CardFile);
        }

        private static void RemoveCard()
        {
            File.Delete(CardFile);
            // Pauses half a second after removal before the next step.
            Thread.Sleep(500);
        }

        [Fact]
        public void ScannedBarcodeReachesServerPage()
        {
            Scan("ABC123");
            Assert.True(WaitFor(() => NewLog().Contains("serverBrowser: ExecuteScript GetBarcode(\"ABC123\")")));
        }

        [Fact]
        public void EnterAloneSendsNoBarcode()
        {
            Scan("");
            // Checked at once, because Scan has already waited for the keystrokes to be logged.
            Assert.DoesNotContain("GetBarcode(", NewLog());
        }

        [Fact]
        public void ScannerFilterNotMatchingDeviceSendsNoBarcode()
        {
            // Listening for Scanner_01 while keys are tagged as Keyboard_02 should filter the scan
            // out; the finally block restores both settings for later tests.
            OnUi(() => { form.Service.StartBarcode("Scanner_01"); form.Service.SetKeyboard("Keyboard_02"); });
            try
            {
                Scan("XYZ9");
                Assert.DoesNotContain("GetBarcode(", NewLog());
            }
            finally
            {
                OnUi(() => { form.Service.StopBarcode(); form.Service.SetKeyboard(); });
            }
        }

        [Fact]
        public void SendDataReachesEveryClientPage()
        {
            OnUi(() => form.Service.SendData("Total 9.99"));
            Assert.Contains("clientBrowser1: ExecuteScript getData(\"Total 9.99\")", NewLog());
            Assert.Contains("clientBrowser2: ExecuteScript getData(\"Total 9.99\")", NewLog());
        }

        [Fact]
        public void PoleDisplayOffWritesNothing()
        {
            OnUi(() => form.Service.PoleDisplay("HELLO"));
            Assert.DoesNotContain("POLE:", NewLog());
        }

        [Fact]
        public void PresentedCardGoesToEveryNfcSocket()
        {
            var received = new List<string>();
            var sockets = Enumerable.Range(0, 2).Select(i => new WebSocket("ws://127.0.0.1:18181/")).ToList();
            // OnMessage runs on socket threads, so the list is locked while adding.
            sockets.ForEach(s => { s.OnMessage += (o, e) => { lock (received) received.Add(e.Data); }; s.Connect(); });
            try
            {
                // Waits until the form holds both sockets before the card is presented.
                Assert.True(WaitFor(() => form.NfcSockets.Count == 2));
                PresentCard("CARD-42");
                Assert.True(WaitFor(() => received.Count == 2));
                Assert.All(received, m => Assert.Equal("{\"Key\":\"NFC\",\"Value\":\"CARD-42\"}", m));
            }
            finally
            {
                sockets.ForEach(s => s.Close());
                RemoveCard();
            }
        }

        [Fact]
        public void SetNfcDataWritesNextPresentedCard()
        {
            OnUi(() => form.Service.SetNFCData("NEW-7"));
            try
            {
                PresentCard("");
                // Reads block 1 back from the card file, dropping trailing zero bytes, until it
                // holds the written text.
                Assert.True(WaitFor(() => Encoding.UTF8.GetString(File.ReadAllBytes(CardFile), 16, 16).TrimEnd('\0') == "NEW-7"));
            }
            finally
            {
                OnUi(() => form.Service.ClearNFCData());
                RemoveCard();
            }
        }

        [Fact]
        public void SwitchFormSizeTogglesForm()
        {
            // The first call must make the form borderless and the second must make it sizable
            // again.
            OnUi(() => form.Service.SwitchFormSize());
            Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
            OnUi(() => form.Service.SwitchFormSize());
            Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
        }

        [Fact]
        public void AppReloadReloadsEveryBrowser()
        {
            OnUi(() => form.Service.AppReload());
            Assert.Contains("serverBrowser: Reload http://127.0.0.1:18080/", NewLog());
            Assert.Contains("clientBrowser1: Reload http://127.0.0.1:18080/display1", NewLog());
            Assert.Contains("clientBrowser2: Reload http://127.0.0.1:18080/display2", NewLog());
        }

        [Fact]
        public void AutoStartRegisteredTheProgram()
        {
            // The task file named uServeRetail must hold a logon trigger that runs this
            // executable.
            string task = File.ReadAllText(Path.Combine(Microsoft.Win32.TaskScheduler.TaskService.StoreFolder, "uServeRetail"));
            Assert.Contains("LogonTrigger", task);
            Assert.Contains("Exec " + Application.ExecutablePath, task);
        }
    }
}
