/*
 * Bridges the host window and attached devices to the WebView2 pages held in MyBrowser. Once
 * StartkeyMonitor subscribes to RawInput, key releases are collected into a buffer, filtered by
 * the Scanner and Keyboard device names set through StartBarcode and SetKeyboard. When key 13
 * arrives, the buffer is sent to the server page's GetBarcode script. Text for client pages goes
 * out through their getData script. Text for a pole display goes to a device whose model, port and
 * rate are read from config.ini. Other methods toggle the form between borderless maximized and
 * normal, start on-screen keyboards, reload every page and exit the process.
 */
using PoleDisplay;
using RawInput_dll;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WeightScaleService;
using AppClient.AppService;
using AppClientWinform.Common;
using NFCReader;
using static System.Net.Mime.MediaTypeNames;
using File = System.IO.File;
using AppClientWinform;
using Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace AppClient.Common
{
    [ComVisible(true)]
    public partial class Service
    {
        /// <summary>
        /// Win32 call that returns the desktop window handle, which is passed to
        /// ITipInvocation.Toggle.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Window changed by SwitchFormSize; it must be set here or through that method's argument
        /// before the first toggle.
        /// </summary>
        public Form AppForm { get; set; }

        // 控制窗口显示最大化还是正常
        private bool ScaleForm { get; set; } = true;

        /// <summary>
        /// Source-device name that GetStr treats as the scanner; null means keys from any source
        /// count as scanner input.
        /// </summary>
        private string Scanner { get; set; }
        /// <summary>
        /// Source-device name last set by SetKeyboard; GetKeyboard compares incoming names against
        /// it, and GetStr's second branch accepts only that device, or any device when it is null.
        /// </summary>
        private string Keyboard { get; set; }
        public INIFileHelper INIFile { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="form"></param>
        public Service(Form form = null)
        {
            // A null form leaves AppForm unset until SwitchFormSize is given one.
            if (form != null) AppForm = form;

            // Despite the variable name, this is the path of the config.ini file itself in the
            // application base directory, read later for the POLE and KEYBOARD settings.
            string iniFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
            INIFile = new INIFileHelper(iniFolder);
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public void ExitApp()
        {
            // Logs only when the logging setting is on; Environment.Exit then ends the process
            // with code 0 and does not return.
            if (GlobalCache.SystemSetting.Log) LogRecorder.WriteLog("Exit");
            Environment.Exit(0);
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public void exitApp()
        {
            // Same steps as ExitApp, under a lower-case name.
            if (GlobalCache.SystemSetting.Log) LogRecorder.WriteLog("Exit");
            Environment.Exit(0);
        }

        /// <summary>
        /// 刷新网站
        /// </summary>
        public void AppReload()
        {
            // serverBrowser must already be assigned; it is reloaded first, then each client view
            // in list order.
            MyBrowser.serverBrowser.Reload();
            foreach (WebView2 webview in MyBrowser.clientBrowsers)
            {
                webview.Reload();
            }
        }

        /// <summary>
        /// 顾显
        /// </summary>
        /// <param name="str">文本</param>
        public void PoleDisplay(string str)
        {
            try
            {
                // bool.Parse throws if DISPLAY is missing or not true/false, and int.Parse does
                // the same for RATE; the catch below logs the message instead of letting it
                // escape.
                if (bool.Parse(INIFile.IniReadValue("POLE", "DISPLAY")))
                {
                    // The text is logged on every enabled call, without checking the logging
                    // setting that ExitApp uses.
                    LogRecorder.WriteLog("POLE:" + str);
                    string com = INIFile.IniReadValue("POLE", "PORT");
                    int rate = int.Parse(INIFile.IniReadValue("POLE", "RATE"));
                    string model = INIFile.IniReadValue("POLE", "MODEL");

                    IPoleDisplay display = null;
                    // Model names match case-insensitively, so "m1" picks M1 and "m2" picks M2;
                    // any other value falls to the M2 default two checks below, so a display
                    // exists when Display runs.
                    if (model.ToLower() == "M1".ToLower())
                    {
                        display = new PoleDisplayM1(com, rate);
                    }
                    if (model.ToLower() == "M2".ToLower())
                    {
                        display = new PoleDisplayM2(com, rate);
                    }
                    if (display == null) display = new PoleDisplayM2(com, rate);
                    display?.Display(str, 1);
                }
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog("POLE:" + ex.Message);
            }
        }

        /// <summary>
        /// 顾显
        /// </summary>
        /// <param name="str">文本</param>
        public void poleDisplay(string str)
        {
            try
            {
                // The body is identical to PoleDisplay, so an edit to one needs making in the
                // other.
                if (bool.Parse(INIFile.IniReadValue("POLE", "DISPLAY")))
                {
                    LogRecorder.WriteLog("POLE:" + str);
                    string com = INIFile.IniReadValue("POLE", "PORT");
                    int rate = int.Parse(INIFile.IniReadValue("POLE", "RATE"));
                    string model = INIFile.IniReadValue("POLE", "MODEL");

                    IPoleDisplay display = null;
                    if (model.ToLower() == "M1".ToLower())
                    {
                        display = new PoleDisplayM1(com, rate);
                    }
                    if (model.ToLower() == "M2".ToLower())
                    {
                        display = new PoleDisplayM2(com, rate);
                    }
                    if (display == null) display = new PoleDisplayM2(com, rate);
                    display?.Display(str, 1);
                }
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog("POLE:" + ex.Message);
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public void SendData(string str)
        {
            // Null or empty text is dropped here, whereas GetData itself sends an empty string for
            // null.
            if (!string.IsNullOrEmpty(str))
            {
                GetData(str);
            }
        }

        public void GetData(string str)
        {
            foreach (WebView2 webview in MyBrowser.clientBrowsers)
            {
                // SerializeObject turns the text into a quoted, escaped JSON string literal, so
                // quotes or line breaks stay inside the script argument; the returned task is not
                // awaited, so script results and errors are not observed here.
                webview.ExecuteScriptAsync($"getData({JsonConvert.SerializeObject(str ?? "")})");
            }
        }

        public void sendData(string str)
        {
            // Same filter as SendData, passing on to the lower-case getData.
            if (!string.IsNullOrEmpty(str))
            {
                getData(str);
            }
        }

        public void getData(string str)
        {
            foreach (WebView2 webview in MyBrowser.clientBrowsers)
            {
                // Identical to GetData; both call the page function getData on every client view.
                webview.ExecuteScriptAsync($"getData({JsonConvert.SerializeObject(str ?? "")})");
            }
        }

        /// <summary>
        /// 开始键盘监控
        /// </summary>
        public void StartkeyMonitor(RawInput rawInput)
        {
            // Each call adds one more handler, so two calls without EndKeyMonitor make every key
            // be processed twice.
            rawInput.KeyPressed += OnKeyPressed;
        }

        /// <summary>
        /// 结束键盘监控
        /// </summary>
        public void EndKeyMonitor(RawInput rawInput)
        {
            // Removes one subscription; removing a handler that was never added does nothing.
            rawInput.KeyPressed -= OnKeyPressed;
        }

        /// <summary>
        /// 设置NFC数据
        /// </summary>
        /// <param name="data">数据</param>
        public void SetNFCData(string data)
        {
            // Writes a static value on NFC, so it is shared by every Service instance.
            NFC.NfcData = data;
        }

        /// <summary>
        /// 清除NFC数据
        /// </summary>
        public void ClearNFCData()
        {
            NFC.NfcData = null;
        }

        /// <summary>
        /// A call without an argument resets Keyboard to null, which lets GetStr's second branch
        /// accept any device.
        /// </summary>
        public void SetKeyboard(string keyboard = null)
        {
            Keyboard = keyboard;
        }

        public void GetKeyboard(string keyboard = null)
        {
            // Runs on every key release from GetStr. The server page is told only when the source
            // differs from Keyboard. The comparison is case-sensitive while GetStr passes a
            // lower-cased name, and a null Keyboard differs from any non-null source.
            if (keyboard != Keyboard) 
                MyBrowser.serverBrowser.ExecuteScriptAsync($"GetKeyboard({JsonConvert.SerializeObject(keyboard ?? "")})");
        }

        /// <summary>
        /// 开始监控扫描枪
        /// </summary>
        public void StartBarcode(string scanner = null)
        {
            // Stored as given; GetStr lower-cases both sides when comparing, so case does not
            // matter there.
            Scanner = scanner;
        }

        public void StopBarcode()
        {
            // Clearing the name makes GetStr treat every source as the scanner again.
            Scanner = null;
        }

        public void SendBarcode(string code)
        {
            // Key 13 on an empty buffer therefore sends nothing.
            if (!string.IsNullOrEmpty(code))
            {
                GetBarcode(code);
            }
        }

        public void GetBarcode(string code)
        {
            // Unlike GetData, codes go only to the server view, through its page function
            // GetBarcode.
            MyBrowser.serverBrowser.ExecuteScriptAsync($"GetBarcode({JsonConvert.SerializeObject(code ?? "")})");
        }

        /// <summary>
        /// 键盘监控事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyPressed(object sender, RawInputEventArg e)
        {
            uint msg = e.KeyPressEvent.Message;

            // Only key-release messages are handled, so each keystroke adds to the buffer once
            // rather than on both press and release.
            switch (msg)
            {
                case 0x0101://KEYUP
                    GetStr(e);
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Buffer of characters collected across key events; both branches of GetStr share it, and
        /// it is emptied only after key 13 sends it.
        /// </summary>
        string strCode = "";
        private void GetStr(RawInputEventArg e)
        {
            // GetKeyboard and both branch tests lower-case Source, so Source must be non-null
            // here.
            int vkey = e.KeyPressEvent.VKey;
            GetKeyboard(e.KeyPressEvent.Source.ToLower());
            // With Scanner null this branch takes every key, so the branch below is reached only
            // when a scanner is named and the key came from another device.
            if (Scanner == null || e.KeyPressEvent.Source.ToLower() == Scanner.ToLower())
            {
                if (vkey == 13)
                {
                    // \W removes anything that is not a letter, digit or underscore, but the
                    // buffer only receives letters and digits, so "A12" stays "A12". Key 13 itself
                    // matches none of the ranges below and adds nothing.
                    string code = Regex.Replace(strCode, @"\W", "");
                    this.SendBarcode(code);

                    strCode = string.Empty;
                }

                //判断是小键盘上的0-9
                if (vkey >= 96 && vkey <= 105)
                {
                    // Keypad codes sit 48 above the digit characters: key 97 gives 97 - 48 = 49,
                    // which is the character '1'.
                    char c = Convert.ToChar(vkey - 48);
                    strCode += c.ToString();
                }

                //判断为字母键
                if (vkey >= 65 && vkey <= 90)
                {
                    // Codes 65 to 90 equal the characters 'A' to 'Z', so letters are always upper
                    // case; 65 gives 'A'.
                    char c = Convert.ToChar(vkey);
                    strCode += c.ToString();
                }

                //判断是数字键
                if (vkey >= 48 && vkey <= 57)
                {
                    // Codes 48 to 57 equal the characters '0' to '9', so 53 gives '5'.
                    char c = Convert.ToChar(vkey);
                    strCode += c.ToString();
                }
            }
            else if (Keyboard == null || e.KeyPressEvent.Source.ToLower() == Keyboard.ToLower())
            {
                // Same steps as the scanner branch, so this device's input also ends up in
                // GetBarcode on key 13.
                if (vkey == 13)
                {
                    string code = Regex.Replace(strCode, @"\W", "");
                    this.SendBarcode(code);

                    strCode = string.Empty;
                }

                //判断是小键盘上的0-9
                if (vkey >= 96 && vkey <= 105)
                {
                    char c = Convert.ToChar(vkey - 48);
                    strCode += c.ToString();
                }

                //判断为字母键
                if (vkey >= 65 && vkey <= 90)
                {
                    char c = Convert.ToChar(vkey);
                    strCode += c.ToString();
                }

                //判断是数字键
                if (vkey >= 48 && vkey <= 57)
                {
                    char c = Convert.ToChar(vkey);
                    strCode += c.ToString();
                }
            }
        }

        /// <summary>
        ///  最/小化窗口
        /// </summary>
        public void SwitchFormSize(Form form = null)
        {
            // A non-null argument replaces AppForm for this and later calls.
            if (form != null) AppForm = form;

            // ScaleForm starts true, so the first call makes the form borderless and maximized and
            // the next restores a sizable normal window; the flag decides the direction, not the
            // form's current state.
            if (this.ScaleForm)
            {
                AppForm.FormBorderStyle = FormBorderStyle.None;  //设置为当前窗体为无边框
                AppForm.WindowState = FormWindowState.Maximized;  //设置为Windows窗体最大化

                this.ScaleForm = false;
            }
            else
            {
                AppForm.FormBorderStyle = FormBorderStyle.Sizable;
                AppForm.WindowState = FormWindowState.Normal;  //设置为Windows窗体还原

                this.ScaleForm = true;
            }
        }

        #region win10开启屏幕键盘
        /// <summary>
        /// 开启屏幕键盘
        /// </summary>
        public void openKeyBoard()
        {
            try
            {
                // wow64Value is filled by this call and handed to the revert in finally, which
                // runs whether or not the launch succeeds.
                Wow64Interop.DisableWow64FSRedirection(ref wow64Value);

                using (var process = new Process())
                {
                    // Disposing the Process object at the end of the using releases its handle but
                    // leaves the started program running.
                    process.StartInfo.FileName = "osk.exe";
                    process.StartInfo.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    process.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure in the try, including the launch itself, is only written to the
                // console.
                Console.WriteLine("Unabled to disable/enable WOW64 File System Redirection");
                Console.WriteLine(e.Message);
            }
            finally
            {
                Wow64Interop.Wow64RevertWow64FsRedirection(wow64Value);
            }
        }

        public void openVKeyBoard()
        {
            // The launch path comes from the KEYBOARD/TABTIP setting in config.ini and sits
            // outside the try, so a missing or bad path throws to the caller, while failures of
            // the COM toggle below are swallowed.
            Process.Start(INIFile.IniReadValue("KEYBOARD", "TABTIP"));
            try
            {
                UIHostNoLaunch uiHostNoLaunch = new UIHostNoLaunch();
                ((ITipInvocation)uiHostNoLaunch).Toggle(GetDesktopWindow());
                // Releases the COM reference at once rather than waiting for garbage collection.
                Marshal.ReleaseComObject(uiHostNoLaunch);
            }
            catch { }
        }

        public void OpenKeyBoard()
        {
            try
            {
                // Same steps as openKeyBoard under a capitalised name, sharing the same wow64Value
                // field.
                Wow64Interop.DisableWow64FSRedirection(ref wow64Value);

                using (var process = new Process())
                {
                    process.StartInfo.FileName = "osk.exe";
                    process.StartInfo.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    process.Start();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Unabled to disable/enable WOW64 File System Redirection");
                Console.WriteLine(e.Message);
            }
            finally
            {
                Wow64Interop.Wow64RevertWow64FsRedirection(wow64Value);
            }
        }

        public void OpenVKeyBoard()
        {
            // Same as openVKeyBoard under a capitalised name.
            Process.Start(INIFile.IniReadValue("KEYBOARD", "TABTIP"));
            try
            {
                UIHostNoLaunch uiHostNoLaunch = new UIHostNoLaunch();
                ((ITipInvocation)uiHostNoLaunch).Toggle(GetDesktopWindow());
                Marshal.ReleaseComObject(uiHostNoLaunch);
            }
            catch {}
        }

        #endregion

        #region 声明定义
        /// <summary>
        /// Shared by both osk.exe launchers; it carries the value from their disable call to their
        /// revert call.
        /// </summary>
        IntPtr wow64Value = IntPtr.Zero;

        /// <summary>
        /// COM interface identified by this GUID and based on IUnknown; casting UIHostNoLaunch to
        /// it gives access to Toggle, which the launchers call with the desktop window handle.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
        interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }
        #endregion
    }
}
