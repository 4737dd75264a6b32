/*
 * Turns terminal traffic and status text into timestamped lines appended to one text file per day,
 * masking selected fields first. ConvertMessage and ConvertMessageJson render raw bytes as text
 * and hand it to WriteLog or WriteJsonLog. Those two methods resolve the LogSetting, prepare the
 * folder, open the day's file, mask the payload through HideSensitiveData or
 * HideJsonSensitiveData, and write one line. SetTerminal must run before any write, because both
 * write methods return silently while no terminal is set, and it fixes the connection label shown
 * on each line. RemoveLogAsDays deletes dated files in the log folder once they are older than the
 * configured number of days.
 */
using POSLink2.CommSetting;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace POSLink2
{
    /// <summary>
    /// Holds the terminal and its connection label between calls. The write methods take no lock;
    /// only RemoveLogAsDays locks this instance.
    /// </summary>
    class Log
    {
        /// <summary>
        /// Chooses the prefix and the masking path in the write methods. A null value means plain
        /// text with no prefix and no masking.
        /// </summary>
        internal enum ConvertMessageTypeEnum { Send, Receive }

        /// <summary>
        /// When the day's file is larger than this, it is emptied before the next line is written,
        /// so that line starts the file afresh.
        /// </summary>
        const int MaxFileLength = 31457280; //30 * 1024 * 1024
        /// <summary>
        /// Read first by every method. When it is null, the library-wide setting from
        /// POSLink2.GetPOSLink2() is used instead.
        /// </summary>
        LogSetting _logSetting;
        Terminal _terminal;
        /// <summary>
        /// Label written into each log line. It stays null if the setting's type matches none of
        /// the checks in SetTerminal.
        /// </summary>
        string _commType;

        /// <summary>
        /// Stores the terminal and derives _commType from the concrete type of its CommSetting. A
        /// null terminal or CommSetting throws here.
        /// </summary>
        internal void SetTerminal(Terminal terminal)
        {
            _terminal = terminal;
            // The four built-in types are matched exactly, so a subclass of TcpSetting would not
            // get the TCP label.
            if (_terminal.CommSetting.GetType() == typeof(TcpSetting))
            {
                _commType = "TCP";
            }
            else if (_terminal.CommSetting.GetType() == typeof(SslSetting))
            {
                _commType = "SSL";
            }
            else if (_terminal.CommSetting.GetType() == typeof(HttpSetting))
            {
                _commType = "HTTP";
            }
            else if (_terminal.CommSetting.GetType() == typeof(HttpsSetting))
            {
                _commType = "HTTPS";
            }
            else if (_terminal.CommSetting.GetType().BaseType == typeof(CustomerCommSetting))
            {
                _commType = "CustomerComm";
            }
        }
        /// <summary>
        /// Writes one line for the framed protocol; msg is expected in the form ConvertMessage
        /// produces, with control bytes as bracketed hex such as [02], [1c] and [03]. Nothing is
        /// written when logging is off, when no terminal is set, or when the file cannot be opened
        /// after three tries. Otherwise ERROR lines are always written, DEBUG lines only when Level
        /// is Debug, and any other log type writes nothing, though the file is still opened and may
        /// be emptied.
        /// </summary>
        internal void WriteLog(Common.LogTypeEnum logType, String msg, ConvertMessageTypeEnum? type = null)
        {
            // Only the reference is copied, so the path fixes below change the shared LogSetting
            // object, and a corrected or cleared path persists for later calls.
            LogSetting logSetting = _logSetting;
            if (logSetting == null)
            {
                logSetting = POSLink2.GetPOSLink2().GetLogSetting();
            }

            if (!logSetting.Enabled)
                return;

            if (_terminal == null)
                return;

            if (_terminal.CommSetting == null)
                return;

            // An empty path leaves the file name relative to the process working directory.
            if (string.IsNullOrEmpty(logSetting.FilePath))
            {
                logSetting.FilePath = "";
            }
            else
            {
                // Ensures the path ends with a separator so it can be put directly in front of the
                // file name; for example, logs becomes logs plus the separator.
                if (!logSetting.FilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    logSetting.FilePath = logSetting.FilePath + Path.DirectorySeparatorChar;
                }

                DirectoryInfo exists = null;

                // The DirectoryInfo constructor throws on a malformed path. In that case the path
                // is cleared and exists stays null, so no folder creation is attempted below.
                try
                {
                    exists = new DirectoryInfo(logSetting.FilePath);
                }
                catch (Exception)
                {
                    //Log folder error, use default folder
                    logSetting.FilePath = "";
                }

                //if folder not found, create folder
                if (exists != null && !exists.Exists)
                {
                    // If the folder cannot be created, logging falls back to the working directory
                    // instead of dropping the line.
                    try
                    {
                        Directory.CreateDirectory(logSetting.FilePath);
                    }
                    catch (Exception)
                    {
                        //Create folder error, use default folder
                        logSetting.FilePath = "";
                    }
                }
            }

            // The day's file is named FilePath + FileName + yyyyMMdd + .txt, for example POSLog
            // followed by the eight-digit local date. RemoveLogAsDays relies on these eight digits
            // following FileName directly.
            string today = DateTime.Now.ToString("yyyyMMdd");
            string file = logSetting.FilePath + logSetting.FileName + today + ".txt";

            FileStream stream = null;
            // Makes up to three immediate attempts with no pause between them, in case the file is
            // briefly held elsewhere. The first success breaks out of the loop; a third failure
            // drops the line.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    stream = new FileStream(file, FileMode.Append, FileAccess.Write);
                }
                catch (Exception)
                {
                    if (i == 2)
                    {
                        //log用3次等待，3次都失敗就放棄寫檔
                        return;
                    }
                    continue;
                }

                break;
            }

            if (stream != null)
            {
                // Reopening with OpenOrCreate and SetLength(0) empties the same dated file rather
                // than starting a second one, and later lines are written from offset zero.
                if (stream.Length > MaxFileLength)
                {
                    stream.Close();
                    stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.SetLength(0);
                }
            }

            string cmd = "";
            string comm = "";
            // Matches the text ConvertMessage emits for byte 0x1C: high nibble 1, low nibble c.
            string TAB_CONTROL_CODE = "[1c]";
            string endMessage = "";
            // type is nullable. Null equals neither value and falls through to the plain branch.
            if (type == ConvertMessageTypeEnum.Send)
            {
                cmd = "Send Message =";
                // The command code is located around the first [1c]. For a sent frame such as
                // [02]T00[1c]..., it is the three characters just before that separator, T00.
                int first = msg.IndexOf(TAB_CONTROL_CODE);
                if (first >= 0)
                {
                    comm = msg.Substring(first - 3, 3); //A41, T00
                    // If those three characters are 000, the code is taken from the three
                    // characters right after the [1c] instead.
                    if (comm == "000") //For A10 PinPad Clear, tx has no command
                    {
                        comm = msg.Substring(first + 4, 3);
                    }

                    // Everything after the last [03], such as trailing bytes, is split off, kept
                    // unmasked and appended after the masked frame.
                    int last = msg.LastIndexOf("[03]");
                    endMessage = msg.Substring(last + 4, msg.Length - last - 4); //保留[03]之後的內容
                    msg = msg.Substring(0, last + 4);

                    // HideSensitiveData receives the frame ending in [03] and returns it with [03]
                    // put back, so the logged text keeps its framing.
                    cmd += HideSensitiveData(comm, msg);
                    cmd += endMessage;
                }
                else //No [1C]
                {
                    // Text without any [1c], such as a single control byte, is logged exactly as
                    // given.
                    cmd += msg;
                }
            }
            else if (type == ConvertMessageTypeEnum.Receive)
            {
                cmd = "Receive Message =";
                int first = msg.IndexOf(TAB_CONTROL_CODE);
                if (first >= 0)
                {
                    // For a received frame the code is the three characters right after the first
                    // [1c], so replies are masked by that code.
                    comm = msg.Substring(first + 4, 3); //A41, T00

                    int last = msg.LastIndexOf("[03]");
                    endMessage = msg.Substring(last + 4, msg.Length - last - 4); //保留[03]之後的內容
                    msg = msg.Substring(0, last + 4);

                    cmd += HideSensitiveData(comm, msg);
                    cmd += endMessage;
                }
                else //No [1C]
                {
                    cmd += msg;
                }
            }
            else
            {
                // Plain messages get neither a Send/Receive prefix nor masking.
                cmd += msg;
            }

            // The thread id lets a reader tell apart interleaved lines from concurrent calls that
            // share the daily file.
            int id = Thread.CurrentThread.ManagedThreadId;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Line layout is [timestamp]ERROR: [ id ][label: ip:port] followed by the message;
            // CustomerComm lines leave out the address.
            if (logType == Common.LogTypeEnum.ERROR)
            {
                if (_commType != "CustomerComm")
                {
                    cmd = "[" + date + "]" + "ERROR:" + " [ " + id + " ]" + "[" + _commType + ": " + _terminal.CommSetting._ip + ":" + _terminal.CommSetting._port + "]" + cmd;
                }
                else
                {
                    cmd = "[" + date + "]" + "ERROR:" + " [ " + id + " ]" + "[" + _commType + "]" + cmd;
                }
                // Closing the writer flushes the line and also closes the FileStream underneath
                // it.
                StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.WriteLine(cmd);
                writer.Close();
            }
            else if (logType == Common.LogTypeEnum.DEBUG && logSetting.Level == LogSetting.LogLevel.Debug)
            {
                // DEBUG lines leave out the address only when the label is UART.
                if (_commType != "UART")
                {
                    cmd = "[" + date + "]" + "DEBUG:" + " [ " + id + " ]" + "[" + _commType + ": " + _terminal.CommSetting._ip + ":" + _terminal.CommSetting._port + "]" + cmd;
                }
                else
                {
                    cmd = "[" + date + "]" + "DEBUG:" + " [ " + id + " ]" + "[" + _commType + "]" + cmd;
                }

                StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.WriteLine(cmd);
                writer.Close();
            }

            // Also closes the stream when the log type produced no line, for example a DEBUG
            // message while Level is Error.
            if (stream != null)
            {
                stream.Close();
            }
        }
        /// <summary>
        /// Counterpart of WriteLog for JSON payloads produced by ConvertMessageJson. Setting
        /// resolution, folder handling, file naming, retries, size reset and line layout work as in
        /// WriteLog. Only the message shaping differs: sent frames are masked according to their
        /// "command" value, and received text is logged unmasked.
        /// </summary>
        internal void WriteJsonLog(Common.LogTypeEnum logType, String msg, ConvertMessageTypeEnum? type = null)
        {
            LogSetting logSetting = _logSetting;
            if (logSetting == null)
            {
                logSetting = POSLink2.GetPOSLink2().GetLogSetting();
            }

            if (!logSetting.Enabled)
                return;

            if (_terminal == null)
                return;

            if (_terminal.CommSetting == null)
                return;

            if (string.IsNullOrEmpty(logSetting.FilePath))
            {
                logSetting.FilePath = "";
            }
            else
            {
                if (!logSetting.FilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    logSetting.FilePath = logSetting.FilePath + Path.DirectorySeparatorChar;
                }

                DirectoryInfo exists = null;

                try
                {
                    exists = new DirectoryInfo(logSetting.FilePath);
                }
                catch (Exception)
                {
                    logSetting.FilePath = "";
                }

                //if folder not found, create folder
                if (exists != null && !exists.Exists)
                {
                    try
                    {
                        Directory.CreateDirectory(logSetting.FilePath);
                    }
                    catch (Exception)
                    {
                        //Create folder error, use default
                        logSetting.FilePath = "";
                    }
                }
            }

            string today = DateTime.Now.ToString("yyyyMMdd");
            string file = logSetting.FilePath + logSetting.FileName + today + ".txt";

            FileStream stream = null;
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    stream = new FileStream(file, FileMode.Append, FileAccess.Write);
                }
                catch (Exception)
                {
                    if (i == 2)
                    {
                        //log用3次等待，3次都失敗就放棄寫檔
                        return;
                    }
                    continue;
                }

                break;
            }

            if (stream != null)
            {
                if (stream.Length > MaxFileLength)
                {
                    stream.Close();
                    stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.SetLength(0);
                }
            }

            string cmd = "";
            string comm = "";
            string action = "";
            // The opening brace marks where the JSON body starts; comm receives whatever comes
            // before it.
            string command = "{";
            string endmessage = "";
            if (type == ConvertMessageTypeEnum.Send)
            {
                cmd = "Send Message =";

                int commandIndex = msg.IndexOf(command); //{
                // The body is handled only when the brace is not the first character, so a bare
                // JSON object with no prefix goes to the unmasked branch below. For [02]{...} the
                // index is 4 and comm is [02].
                if (commandIndex > 0)
                {
                    comm = msg.Substring(0, commandIndex); //STX[02]
                    msg = msg.Substring(commandIndex, msg.Length - commandIndex);

                    //CustomerComm
                    if (_commType == "CustomerComm")
                    {
                        // For CustomerComm the final character is held back from masking and
                        // appended again afterwards.
                        endmessage = msg.Substring(msg.Length - 1, 1);
                        msg = msg.Substring(0, msg.Length - 1);
                    }

                    // Finds "command":"value" pairs. The substring skips the 11 characters of
                    // "command":" and drops the closing quote, so "command":"UpdateResourceFile"
                    // gives UpdateResourceFile.
                    string pattern = "(\"command\":\"[^\"]*\")";
                    MatchCollection matches = Regex.Matches(msg, pattern);
                    foreach (Match match in matches)
                    {
                        action = match.Value.Substring(11, match.Value.Length - 12);
                        // Each match appends the prefix and the masked body once. A body with one
                        // command field gives one copy; a body with none logs only the label.
                        cmd += comm;
                        cmd += HideJsonSensitiveData(action, msg);
                    }

                    if (_commType == "CustomerComm")
                    {
                        cmd += endmessage;
                    }
                }
                else //非STX+{command}
                {
                    cmd += msg;
                }
            }
            else if (type == ConvertMessageTypeEnum.Receive)
            {
                cmd = "Receive Message =";
                // Received JSON is logged in full, without masking.
                cmd += msg;
            }
            else
            {
                cmd += msg;
            }

            int id = Thread.CurrentThread.ManagedThreadId;
            string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (logType == Common.LogTypeEnum.ERROR)
            {
                if (_commType != "CustomerComm")
                {
                    cmd = "[" + date + "]" + "ERROR:" + " [ " + id + " ]" + "[" + _commType + ": " + _terminal.CommSetting._ip + ":" + _terminal.CommSetting._port + "]" + cmd;
                }
                else
                {
                    cmd = "[" + date + "]" + "ERROR:" + " [ " + id + " ]" + "[" + _commType + "]" + cmd;
                }
                StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.WriteLine(cmd);
                writer.Close();
            }
            else if (logType == Common.LogTypeEnum.DEBUG && logSetting.Level == LogSetting.LogLevel.Debug)
            {
                if (_commType != "UART")
                {
                    cmd = "[" + date + "]" + "DEBUG:" + " [ " + id + " ]" + "[" + _commType + ": " + _terminal.CommSetting._ip + ":" + _terminal.CommSetting._port + "]" + cmd;
                }
                else
                {
                    cmd = "[" + date + "]" + "DEBUG:" + " [ " + id + " ]" + "[" + _commType + "]" + cmd;
                }
                StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.WriteLine(cmd);
                writer.Close();
            }

            if (stream != null)
            {
                stream.Close();
            }
        }
        /// <summary>
        /// Deletes .txt files in the log folder whose date is more than Days days before today. The
        /// date is read from the eight characters right after the base file name. Nothing is
        /// deleted when Days is zero or less.
        /// </summary>
        internal void RemoveLogAsDays()
        {
            LogSetting logSetting = _logSetting;
            if (logSetting == null)
            {
                logSetting = POSLink2.GetPOSLink2().GetLogSetting();
            }

            // Locks this instance so that two cleanups on the same Log cannot walk and delete
            // files at once. Both return paths call Monitor.Exit.
            Monitor.Enter(this);

            if (logSetting.Days <= 0)
            {
                Monitor.Exit(this);
                return;
            }

            int removeStr;
            // removeStr is the length of the base name, which is the offset of the yyyyMMdd part
            // in each file name. An empty name falls back to POSLog, whose length is 6.
            string FileName = logSetting.FileName;
            if (FileName == "")
            {
                FileName = "POSLog*.txt";
                removeStr = 6; //POSLog
            }
            else
            {
                try
                {
                    // For a configured name MyLog with no extension, the base is the full name, so
                    // removeStr is 5.
                    string fn = Path.GetFileNameWithoutExtension(FileName);
                    string ext = Path.GetExtension(FileName);
                    FileName = fn + "*" + ext;
                    removeStr = fn.Length;
                }
                catch (Exception)
                {
                    FileName = "POSLog*.txt";
                    removeStr = 6; //POSLog
                }
            }

            // Unlike in WriteLog, an empty path here means the current directory, written
            // explicitly as a dot plus the separator.
            string FilePath = logSetting.FilePath;
            if (FilePath == "")
            {
                FilePath = "." + Path.DirectorySeparatorChar;
            }

            if (!FilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                FilePath = FilePath + Path.DirectorySeparatorChar;
            }

            DirectoryInfo folder;
            try
            {
                // A path that DirectoryInfo rejects also falls back to the current directory.
                folder = new DirectoryInfo(FilePath);
            }
            catch (Exception)
            {
                FilePath = "." + Path.DirectorySeparatorChar;
                folder = new DirectoryInfo(FilePath);
            } // Update log path

            DateTime TodayTime = DateTime.Today;
            //如果資料夾不存在，改為 "" ，以本地路徑最為路徑
            if (!folder.Exists)
            {
                // A missing folder is not created here; cleanup runs on the current directory
                // instead.
                FilePath = "." + Path.DirectorySeparatorChar;
                folder = new DirectoryInfo(FilePath);
            }

            // Every .txt file in the folder is examined, not only files that start with the base
            // name.
            for (int i = 0; i < folder.GetFiles("*.txt").Length; i++)
            {
                string TmpfileFullName = folder.GetFiles("*.txt")[i].FullName;
                string filename = Path.GetFileName(TmpfileFullName);
                try
                {
                    // With removeStr 6, POSLog plus an eight-digit date yields that date. Names
                    // that are too short or not numeric at that offset throw and are skipped by
                    // the empty catch, as is any file that cannot be deleted.
                    string strFileDate = filename.Substring(removeStr, 8);
                    DateTime dt = new DateTime(Convert.ToInt32(strFileDate.Substring(0, 4))
                                                , Convert.ToInt32(strFileDate.Substring(4, 2))
                                                , Convert.ToInt32(strFileDate.Substring(6, 2)));
                    // Age counts whole days between midnight today and the file's date. With Days
                    // 30, a file dated 30 days back is kept and one dated 31 days back is deleted.
                    if (Convert.ToInt32(TodayTime.Subtract(dt).Days) > logSetting.Days)
                    {
                        FileInfo tmpfile = new FileInfo(TmpfileFullName);
                        tmpfile.Delete();
                    }
                }
                catch (Exception) { }
            }

            // Releases the lock on the normal path; the early return above releases it on its own.
            Monitor.Exit(this);
        }
        /// <summary>
        /// Renders raw bytes as text for WriteLog. Bytes below 0x20 become two lowercase hex digits
        /// in brackets, and every other byte becomes the char with the same code, so 0x02, 'T',
        /// 0x1C gives [02]T[1c]. A null array logs an empty message. The result always goes out as
        /// DEBUG, so it reaches the file only when Level is Debug.
        /// </summary>
        internal void ConvertMessage(byte[] message, ConvertMessageTypeEnum type)
        {
            string m = "";

            if (message != null)
            {
                for (int i = 0; i < message.Length; i++)
                {
                    if (message[i] >= 0 && message[i] < 0x20)
                    {
                        m += "[";
                        // Writes the high nibble, then the low nibble, each formatted with x: 0x1C
                        // gives 1 and then c.
                        m += (((message[i] >> 4) & 0x0F).ToString("x"));
                        m += ((message[i] & 0x0F).ToString("x"));
                        m += "]";
                    }
                    else
                    {
                        // Bytes 0x20 and above map one-to-one to chars with the same code, so
                        // values above 0x7F appear as Latin-1 characters.
                        m += ((char)message[i]).ToString();
                    }
                }
            }

            this.WriteLog(Common.LogTypeEnum.DEBUG, m, type);
        }
        /// <summary>
        /// Renders bytes for WriteJsonLog. Unlike ConvertMessage, it brackets only a leading 0x02
        /// and, in that case, a final control byte; all other bytes, control bytes included, pass
        /// through as characters. Null or empty input logs an empty DEBUG message.
        /// </summary>
        internal void ConvertMessageJson(byte[] message, ConvertMessageTypeEnum type)
        {
            string m;

            if (message == null)
            {
                m = "";
            }
            else
            {
                if (message.Length == 0)
                {
                    m = "";
                }
                else
                {
                    //Use ISO-8859-1 encoding for 1 byte to 1 byte, not to change the data
                    m = Encoding.GetEncoding("iso-8859-1").GetString(message);

                    // Bytes 0x02 {...} 0x03 become [02]{...}[03]. A last byte of 0x20 or above is
                    // left as a character, and when the first byte is not 0x02 the last byte is
                    // not checked at all.
                    if (message[0] == 0x02)
                    {
                        m = "[02]" + m.Substring(1, m.Length - 1);
                        if (message[message.Length - 1] >= 0 && message[message.Length - 1] < 0x20)
                        {
                            string endstring = "";
                            endstring += "[";
                            endstring += (((message[message.Length - 1] >> 4) & 0x0F).ToString("x"));
                            endstring += ((message[message.Length - 1] & 0x0F).ToString("x"));
                            endstring += "]";
                            m = m.Substring(0, m.Length - 1) + endstring;
                        }
                    }
                }
            }

            // Always logged as DEBUG, so it appears only when Level is Debug.
            this.WriteJsonLog(Common.LogTypeEnum.DEBUG, m, type);
        }
        /// <summary>
        /// Masks fields of a framed message, choosing them by its three-character code. Each listed
        /// code cuts the text at the first [03], splits it on [1c] into fields, changes only fields
        /// that are present and non-empty, rejoins them with [1c] and closes with [03]. Index 0
        /// holds everything before the first [1c], including the leading [02] and the code.
        /// </summary>
        private string HideSensitiveData(string command, string msg)
        {
            string[] strList = null;
            string[] strListCopy = null;
            string[] TAB_CONTROL_CODE = { "[1c]" };
            string[] UNIT_SEPARATOR = { "[1f]" };
            string[] ETX = { "[03]" };

            int lastIdx;
            // For these codes field 4 is split on [1f], and its first part keeps only its last
            // four characters: 123456789 becomes *****6789. A part of four characters or fewer
            // stays as it is.
            if (command == "T00" || command == "T02" || command == "T04" || command == "T06" || command == "T08")
            {
                // Everything from the first [03] onward is dropped here, and a single [03] is
                // appended after rejoining.
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);
                if (strList.Length > 4 && !String.IsNullOrEmpty(strList[4]))
                {
                    strListCopy = strList[4].Split(UNIT_SEPARATOR, StringSplitOptions.None);
                    if (strListCopy.Length > 0 && !String.IsNullOrEmpty(strListCopy[0]))
                    {
                        if (strListCopy[0].Length > 4)
                        {
                            strListCopy[0] = new string('*', (strListCopy[0].Length - 4)) + strListCopy[0].Substring(strListCopy[0].Length - 4, 4);
                        }
                    }

                    strList[4] = string.Join(UNIT_SEPARATOR[0], strListCopy);
                }

                // Rejoining with the same separator keeps the number and order of fields, so only
                // the masked values change.
                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "T12")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                // T12 masks parts 1 to 3 of field 4 in the same last-four way and leaves part 0
                // visible.
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);
                if (strList.Length > 4 && !String.IsNullOrEmpty(strList[4]))
                {
                    strListCopy = strList[4].Split(UNIT_SEPARATOR, StringSplitOptions.None);
                    if (strListCopy.Length > 1 && !String.IsNullOrEmpty(strListCopy[1]))
                    {
                        if (strListCopy[1].Length > 4)
                        {
                            strListCopy[1] = new string('*', (strListCopy[1].Length - 4)) + strListCopy[1].Substring(strListCopy[1].Length - 4, 4);
                        }
                    }

                    if (strListCopy.Length > 2 && !String.IsNullOrEmpty(strListCopy[2]))
                    {
                        if (strListCopy[2].Length > 4)
                        {
                            strListCopy[2] = new string('*', (strListCopy[2].Length - 4)) + strListCopy[2].Substring(strListCopy[2].Length - 4, 4);
                        }
                    }

                    if (strListCopy.Length > 3 && !String.IsNullOrEmpty(strListCopy[3]))
                    {
                        if (strListCopy[3].Length > 4)
                        {
                            strListCopy[3] = new string('*', (strListCopy[3].Length - 4)) + strListCopy[3].Substring(strListCopy[3].Length - 4, 4);
                        }
                    }

                    strList[4] = string.Join(UNIT_SEPARATOR[0], strListCopy);
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "T15") //Mask Pan 將Pan fill * 然後前六 後四 碼顯示
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A field 6 longer than 10 keeps its first six and last four characters, so a
                // 16-character value becomes six characters, six asterisks and four characters.
                // Ten characters or fewer are replaced by ***: and the length, for example ***:8.
                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    if (strList[6].Length > 10)
                    {
                        strList[6] = strList[6].Substring(0, 6) + new string('*', (strList[6].Length - 10)) + strList[6].Substring(strList[6].Length - 4, 4);
                    }
                    else
                    {
                        strList[6] = "***:" + strList[6].Length;
                    }
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A18")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A18 replaces field 3 entirely with ***: and its length, so only the size remains
                // in the log.
                if (strList.Length > 3 && !String.IsNullOrEmpty(strList[3]))
                {
                    strList[3] = "***:" + strList[3].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A28") //Mask Pan
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A28 applies the six-and-four mask to field 2, with the length-only form for
                // short values.
                if (strList.Length > 2 && !String.IsNullOrEmpty(strList[2]))
                {
                    if (strList[2].Length > 10)
                    {
                        strList[2] = strList[2].Substring(0, 6) + new string('*', (strList[2].Length - 10)) + strList[2].Substring(strList[2].Length - 4, 4);
                    }
                    else
                    {
                        strList[2] = "***:" + strList[2].Length;
                    }
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A29") //Mask Pan
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A29 hides fields 5 and 6, showing only their lengths.
                if (strList.Length > 5 && !String.IsNullOrEmpty(strList[5]))
                {
                    strList[5] = "***:" + strList[5].Length;
                }

                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    strList[6] = "***:" + strList[6].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A31") //Mask Pan
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A31 hides fields 6, 7 and 8, showing only their lengths.
                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    strList[6] = "***:" + strList[6].Length;
                }
                if (strList.Length > 7 && !String.IsNullOrEmpty(strList[7]))
                {
                    strList[7] = "***:" + strList[7].Length;
                }
                if (strList.Length > 8 && !String.IsNullOrEmpty(strList[8]))
                {
                    strList[8] = "***:" + strList[8].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A37")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A37 hides field 5, showing only its length.
                if (strList.Length > 5 && !String.IsNullOrEmpty(strList[5]))
                {
                    strList[5] = "***:" + strList[5].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A41")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A41 hides fields 8, 9 and 10, showing only their lengths.
                if (strList.Length > 8 && !String.IsNullOrEmpty(strList[8]))
                {
                    strList[8] = "***:" + strList[8].Length;
                }
                if (strList.Length > 9 && !String.IsNullOrEmpty(strList[9]))
                {
                    strList[9] = "***:" + strList[9].Length;
                }
                if (strList.Length > 10 && !String.IsNullOrEmpty(strList[10]))
                {
                    strList[10] = "***:" + strList[10].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A47")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A47 hides fields 6 to 8, 12 to 14 and 19 by length, applies the six-and-four
                // mask to fields 9 and 10, and masks parts 1 to 3 of field 22.
                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    strList[6] = "***:" + strList[6].Length;
                }
                if (strList.Length > 7 && !String.IsNullOrEmpty(strList[7]))
                {
                    strList[7] = "***:" + strList[7].Length;
                }
                if (strList.Length > 8 && !String.IsNullOrEmpty(strList[8]))
                {
                    strList[8] = "***:" + strList[8].Length;
                }

                if (strList.Length > 9 && !String.IsNullOrEmpty(strList[9]))
                {
                    if (strList[9].Length > 10)
                    {
                        strList[9] = strList[9].Substring(0, 6) + new string('*', (strList[9].Length - 10)) + strList[9].Substring(strList[9].Length - 4, 4);
                    }
                    else
                    {
                        strList[9] = "***:" + strList[9].Length;
                    }
                }
                if (strList.Length > 10 && !String.IsNullOrEmpty(strList[10]))
                {
                    if (strList[10].Length > 10)
                    {
                        strList[10] = strList[10].Substring(0, 6) + new string('*', (strList[10].Length - 10)) + strList[10].Substring(strList[10].Length - 4, 4);
                    }
                    else
                    {
                        strList[10] = "***:" + strList[10].Length;
                    }
                }
                if (strList.Length > 12 && !String.IsNullOrEmpty(strList[12]))
                {
                    strList[12] = "***:" + strList[12].Length;
                }
                if (strList.Length > 13 && !String.IsNullOrEmpty(strList[13]))
                {
                    strList[13] = "***:" + strList[13].Length;
                }
                if (strList.Length > 14 && !String.IsNullOrEmpty(strList[14]))
                {
                    strList[14] = "***:" + strList[14].Length;
                }
                if (strList.Length > 19 && !String.IsNullOrEmpty(strList[19]))
                {
                    strList[19] = "***:" + strList[19].Length;
                }
                if (strList.Length > 22 && !String.IsNullOrEmpty(strList[22]))
                {
                    // Part 0 of field 22 stays visible; only the listed [1f] parts are replaced.
                    strListCopy = strList[22].Split(UNIT_SEPARATOR, StringSplitOptions.None);
                    if (strListCopy.Length > 1 && !String.IsNullOrEmpty(strListCopy[1]))
                    {
                        strListCopy[1] = "***:" + strListCopy[1].Length;
                    }
                    if (strListCopy.Length > 2 && !String.IsNullOrEmpty(strListCopy[2]))
                    {
                        strListCopy[2] = "***:" + strListCopy[2].Length;
                    }
                    if (strListCopy.Length > 3 && !String.IsNullOrEmpty(strListCopy[3]))
                    {
                        strListCopy[3] = "***:" + strListCopy[3].Length;
                    }

                    strList[22] = string.Join(UNIT_SEPARATOR[0], strListCopy);
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A51")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A51 hides fields 6 to 9, 13, 14, 19 and 21 by length, and the listed [1f] parts
                // of fields 22 and 28.
                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    strList[6] = "***:" + strList[6].Length;
                }
                if (strList.Length > 7 && !String.IsNullOrEmpty(strList[7]))
                {
                    strList[7] = "***:" + strList[7].Length;
                }
                if (strList.Length > 8 && !String.IsNullOrEmpty(strList[8]))
                {
                    strList[8] = "***:" + strList[8].Length;
                }
                if (strList.Length > 9 && !String.IsNullOrEmpty(strList[9]))
                {
                    strList[9] = "***:" + strList[9].Length;
                }
                if (strList.Length > 13 && !String.IsNullOrEmpty(strList[13]))
                {
                    strList[13] = "***:" + strList[13].Length;
                }
                if (strList.Length > 14 && !String.IsNullOrEmpty(strList[14]))
                {
                    strList[14] = "***:" + strList[14].Length;
                }
                if (strList.Length > 19 && !String.IsNullOrEmpty(strList[19]))
                {
                    strList[19] = "***:" + strList[19].Length;
                }
                if (strList.Length > 21 && !String.IsNullOrEmpty(strList[21]))
                {
                    strList[21] = "***:" + strList[21].Length;
                }
                if (strList.Length > 22 && !String.IsNullOrEmpty(strList[22]))
                {
                    strListCopy = strList[22].Split(UNIT_SEPARATOR, StringSplitOptions.None);
                    if (strListCopy.Length > 1 && !String.IsNullOrEmpty(strListCopy[1]))
                    {
                        strListCopy[1] = "***:" + strListCopy[1].Length;
                    }
                    if (strListCopy.Length > 2 && !String.IsNullOrEmpty(strListCopy[2]))
                    {
                        strListCopy[2] = "***:" + strListCopy[2].Length;
                    }

                    strList[22] = string.Join(UNIT_SEPARATOR[0], strListCopy);
                }
                if (strList.Length > 28 && !String.IsNullOrEmpty(strList[28]))
                {
                    // For field 28, part 0 is hidden as well, unlike field 22.
                    strListCopy = strList[28].Split(UNIT_SEPARATOR, StringSplitOptions.None);
                    if (strListCopy.Length > 0 && !String.IsNullOrEmpty(strListCopy[0]))
                    {
                        strListCopy[0] = "***:" + strListCopy[0].Length;
                    }
                    if (strListCopy.Length > 1 && !String.IsNullOrEmpty(strListCopy[1]))
                    {
                        strListCopy[1] = "***:" + strListCopy[1].Length;
                    }

                    strList[28] = string.Join(UNIT_SEPARATOR[0], strListCopy);
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A76")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A76 hides field 4, showing only its length.
                if (strList.Length > 4 && !String.IsNullOrEmpty(strList[4]))
                {
                    strList[4] = "***:" + strList[4].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A85") //Mask Pan
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A85 hides field 6 entirely by length, with no six-and-four form.
                if (strList.Length > 6 && !String.IsNullOrEmpty(strList[6]))
                {
                    strList[6] = "***:" + strList[6].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "A89")
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // A89 hides field 5, showing only its length.
                if (strList.Length > 5 && !String.IsNullOrEmpty(strList[5]))
                {
                    strList[5] = "***:" + strList[5].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "X00") //SecureFloatPayAuthCode
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // X00 hides field 2, showing only its length.
                if (strList.Length > 2 && !String.IsNullOrEmpty(strList[2]))
                {
                    strList[2] = "***:" + strList[2].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }
            else if (command == "X01") //SecureFloatPayCashout
            {
                lastIdx = msg.IndexOf("[03]");
                msg = msg.Substring(0, lastIdx);
                strList = msg.Split(TAB_CONTROL_CODE, StringSplitOptions.None);

                // X01 hides field 5, showing only its length.
                if (strList.Length > 5 && !String.IsNullOrEmpty(strList[5]))
                {
                    strList[5] = "***:" + strList[5].Length;
                }

                msg = string.Join(TAB_CONTROL_CODE[0], strList);
                msg = msg + ETX[0];
            }

            // Codes that are not listed return msg exactly as it was received.
            return msg;
        }
        /// <summary>
        /// Only UpdateResourceFile is masked: each "data":"value" string is replaced by ***: and
        /// its length. Any other command returns the body unchanged.
        /// </summary>
        private string HideJsonSensitiveData(string command, string msg)
        {
            if (command == "UpdateResourceFile")
            {
                string searchWord = "\"data\":\"[^\"]*\"";
                MatchCollection matches = Regex.Matches(msg, searchWord);

                foreach (Match match in matches)
                {
                    // Skips the 8 characters of "data":" and drops the closing quote, so
                    // "data":"abcd" yields abcd.
                    string originvalue = match.Value.Substring(8, match.Value.Length - 9);
                    // Replace changes every occurrence of that value in the body, so identical
                    // text elsewhere in the JSON is masked too.
                    msg = msg.Replace(originvalue, "***:" + originvalue.Length);
                }
            }

            return msg;
        }
    }
}
