/*
 * Holds the logging options that Log reads: base file name, folder, retention days, the on/off
 * switch and the level. The defaults are POSLog in the current folder, 30 days, enabled, and
 * Debug.
 */
using System;

namespace POSLink2
{
    public class LogSetting
    {
        /// <summary>
        /// Error keeps only ERROR lines; Debug also lets DEBUG lines through.
        /// </summary>
        public enum LogLevel
        {
            Error,
            Debug
        }
        private String _fileName;
        private String _filePath;
        private int _days;
        private Boolean _enabled;
        private LogLevel _mode;

        public LogSetting()
        {
            _fileName = "POSLog";
            _filePath = ".\\";
            _days = 30;
            _enabled = true;
            _mode = LogLevel.Debug;
        }
        public String FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public String FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        /// <summary>
        /// A value of zero or less turns off age-based deletion.
        /// </summary>
        public int Days
        {
            get { return _days; }
            set { _days = value; }
        }
        public Boolean Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
        public LogLevel Level
        {
            get { return _mode; }
            set { _mode = value; }
        }

    }
}
