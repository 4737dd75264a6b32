using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    ///<summary> Get HardwareConfiguration </summary>
    [ComVisible(true)]
    [Guid("7B569E96-1E49-4CBD-9F6B-49D6A6D3E5FA")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class InitRsp : Response
    {
        /// <summary> Serial Number of the PED device </summary>
        public string Sn
        {
            get { return _sn; }
            set { _sn = value; }
        }

        /// <summary> Model number of the device </summary>
        public string ModelName
        {
            get { return _modelName; }
            set { _modelName = value; }
        }

        /// <summary> OS version number of the device </summary>
        public string OsVersion
        {
            get { return _osVersion; }
            set { _osVersion = value; }
        }

        /// <summary> MAC Address </summary>
        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        /// <summary> Number of lines of display area line </summary>
        public string LinesPerScreen
        {
            get { return _linesPerScreen; }
            set { _linesPerScreen = value; }
        }

        /// <summary> Number of characters per line of the display area </summary>
        public string CharsPerLine
        {
            get { return _charsPerLine; }
            set { _charsPerLine = value; }
        }

        /// <summary> App Name </summary>
        public string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        /// <summary> App Version </summary>
        public string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        /// <summary> Wifi Mac address </summary>
        public string WifiMac
        {
            get { return _wifiMac; }
            set { _wifiMac = value; }
        }

        /// <summary> False or true</summary>
        public string Touchscreen
        {
            get { return _touchscreen; }
            set { _touchscreen = value; }
        }

        /// <summary> 1 means support, 0 means not support </summary>
        public HardwareConfigurationBitmap HardwareConfigurationBitmap
        {
            get { return _hardwareConfigurationBitmap; }
            set { _hardwareConfigurationBitmap = value; }
        }

        /// <summary> Returns the Device information corresponding to the Connection Port </summary>
        [Obsolete]
        public DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }

        private string _sn;
        private string _modelName;
        private string _osVersion;
        private string _macAddress;
        private string _linesPerScreen;
        private string _charsPerLine;
        private string _appName;
        private string _appVersion;
        private string _wifiMac;
        private string _touchscreen;
        private HardwareConfigurationBitmap _hardwareConfigurationBitmap;
        private DeviceInfo _deviceInfo;
        /// <summary></summary>
        public InitRsp()
        {
            // Created here because UnPack fills this instance in place. If a caller sets the
            // property to null, UnPack throws NullReferenceException.
            _hardwareConfigurationBitmap = new HardwareConfigurationBitmap();
        }

        /// <summary>
        /// Fields 4 to 9 map directly. Field 10 is an additional-info block holding device info,
        /// app name, app version and Wi-Fi MAC, and fields 11 and 12 follow it.
        /// </summary>
        internal bool UnPack(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (str.Length < 5) return false;
            str = str.Substring(3, str.Length - 5);
            string[] strArry = str.Split(new[] { '\u001C' });
            strArry = Common.FillStringArray(strArry);
            _responseCode = strArry[2];
            _responseMessage = strArry[3];
            _sn = strArry[4];
            _modelName = strArry[5];
            _osVersion = strArry[6];
            _macAddress = strArry[7];
            // Screen dimensions are kept as text and not parsed.
            _linesPerScreen = strArry[8];
            _charsPerLine = strArry[9];
            // AppName, AppVersion and WifiMac have no positional fields of their own, so they come
            // only from this block.
            var add = new AdditionalInfoRspSplit();
            add.Unpack(strArry[10]);
            // DeviceInfo is marked Obsolete yet is still filled from the block.
            _deviceInfo = add.DeviceInfo;
            _appName = add.AppName;
            _appVersion = add.AppVersion;
            _wifiMac = add.WifiMac;
            // Kept as the raw text received, not converted to bool.
            _touchscreen = strArry[11];
            // Parsed into the existing bitmap object rather than stored as a string.
            _hardwareConfigurationBitmap.UnPack(strArry[12]);
            return true;
        }

        /// <summary>
        /// Always false; only the framed form is parsed.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
