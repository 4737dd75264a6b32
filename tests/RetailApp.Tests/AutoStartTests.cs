/*
 * Checks three things: AutoStart.Start writes a task file in the TaskService store folder with a
 * logon trigger that runs this executable, a second Start call also works, and Stop deletes the
 * file.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Retail.App;
using Xunit;

namespace RetailApp.Tests
{
    public class AutoStartTests
    {
        [Fact]
        public void StartRegistersTheProgramAtLogonAndStopRemovesIt()
        {
            string task = Path.Combine(TaskService.StoreFolder, "uServeRetail");

            AutoStart.Start();
            AutoStart.Start();
            string[] lines = File.ReadAllLines(task);
            Assert.Contains("LogonTrigger", lines);
            Assert.Contains("Exec " + Application.ExecutablePath + " ", lines);

            AutoStart.Stop();
            Assert.False(File.Exists(task));
        }
    }
}
