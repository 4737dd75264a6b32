/*
 * Keeps one shared registry of Terminal objects, identified by their communication settings, plus
 * a log setting. GetTerminal reuses and reinitialises a registered terminal whose setting
 * describes the same connection. Otherwise it validates the setting, then creates and registers a
 * new terminal. RemoveTerminal drops entries that match a given terminal's setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace POSLink2
{
    [ComVisible(true)]
    [Guid("5742858B-6812-4CE6-B524-AFAF77EDB195")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class POSLink2
    {
        /// <summary>
        /// Returned by GetPOSLink2. The constructor is also public, so other instances with
        /// separate terminal lists can exist.
        /// </summary>
        private static POSLink2 _poslink2 = new POSLink2();
        private List<Terminal> _terminalList = new List<Terminal>(0);
        private LogSetting _logSetting = new LogSetting();

        public POSLink2()
        {
        }

        public static POSLink2 GetPOSLink2()
        {
            return _poslink2;
        }

        public Terminal GetTerminal(CommSetting.CommSetting setting)
        {
            // Settings are compared only with their own kind: classes whose direct base is
            // CustomerCommSetting use IsSameCommunication, and all others use Terminal.IsSame. A
            // match swaps in the new setting and reruns InitTerminalData, which discards queued
            // multi-command packages.
            for (int i = 0; i < _terminalList.Count; i++)
            {
                if (_terminalList[i].CommSetting.GetType().BaseType == typeof(CommSetting.CustomerCommSetting) &&
                     setting.GetType().BaseType == typeof(CommSetting.CustomerCommSetting))
                {
                    CommSetting.CustomerCommSetting t1 = (CommSetting.CustomerCommSetting)_terminalList[i].CommSetting;
                    CommSetting.CustomerCommSetting t2 = (CommSetting.CustomerCommSetting)setting;

                    if (t1.IsSameCommunication(t2))
                    {
                        _terminalList[i].CommSetting = t2;
                        _terminalList[i].InitTerminalData();
                        return _terminalList[i];
                    }

                }
                else if (_terminalList[i].CommSetting.GetType().BaseType != typeof(CommSetting.CustomerCommSetting) &&
                    setting.GetType().BaseType != typeof(CommSetting.CustomerCommSetting))
                {
                    if (_terminalList[i].IsSame(setting))
                    {
                        _terminalList[i].CommSetting = setting;
                        _terminalList[i].InitTerminalData();
                        return _terminalList[i];
                    }
                }
            }

            // Customer settings skip the legality check; any other setting that fails it yields
            // null, and nothing is registered.
            if (setting.GetType().BaseType != typeof(CommSetting.CustomerCommSetting) &&
                    !Communication.IsCommSettingLegal(setting))
            {
                return null;
            }

            Terminal terminal = new Terminal(setting);
            terminal.InitTerminalData();

            _terminalList.Add(terminal);

            return _terminalList[_terminalList.Count - 1];
        }

        public void RemoveTerminal(Terminal terminal)
        {
            // Removes registered terminals whose setting matches terminal.CommSetting by IsSame,
            // and also null entries.
            for (int i = 0; i < _terminalList.Count; i++)
            {
                if (_terminalList[i] == null)
                {
                    _terminalList.RemoveAt(i);
                }
                else if (_terminalList[i].IsSame(terminal.CommSetting))
                {
                    _terminalList.RemoveAt(i);
                }
            }
        }

        public void SetLogSetting(LogSetting logSetting)
        {
            // Stored by reference; GetLogSetting returns this same instance.
            _logSetting = logSetting;
        }

        public LogSetting GetLogSetting()
        {
            return _logSetting;
        }
    }
}
