/*
 * Registers and removes a Windows Task Scheduler task that launches the running executable at user
 * logon. Start replaces any same-named task in the root folder with a new definition, and Stop
 * deletes it. Each method opens its own TaskService and shows failures in a message box instead of
 * throwing.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Retail.App
{
    public static class AutoStart
    {
        public static void Start()
        {
            try
            {
                // Get current executable path
                string exePath = Application.ExecutablePath;

                using (TaskService ts = new TaskService())
                {
                    TaskFolder rootFolder = ts.GetFolder(@"\");

                    // Delete old task if it exists
                    var oldTask = rootFolder.Tasks.FirstOrDefault(t => t.Name == "uServeRetail");
                    // Passing true makes DeleteTask throw if the task vanished after the lookup.
                    if (oldTask != null)
                    {
                        rootFolder.DeleteTask("uServeRetail", true);
                    }

                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "Auto start uServeRetail application";
                    td.Triggers.Add(new LogonTrigger());
                    // Null arguments and working directory start the executable without
                    // command-line arguments.
                    td.Actions.Add(new ExecAction(exePath, null, null));
                    rootFolder.RegisterTaskDefinition("uServeRetail", td);
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                // Raised when the process lacks rights to change the task folder.
                MessageBox.Show("Access denied: " + uex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Setup failed: " + ex.Message);
            }
        }

        public static void Stop()
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    TaskFolder rootFolder = ts.GetFolder(@"\");
                    // Passing false lets Stop succeed silently when no task is registered.
                    rootFolder.DeleteTask("uServeRetail", false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to remove task: " + ex.Message);
            }
        }
    }
}
