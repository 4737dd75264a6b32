namespace POSLink2.Util
{
    /// <summary>
    /// Class DeviceInfo.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The _application name
        /// </summary>
        private string _appName;

        /// <summary>
        /// The _application version
        /// </summary>
        private string _appVersion;

        /// <summary>
        /// The _wifi mac
        /// </summary>
        private string _wifiMac;

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        public string AppName
        {
            // AdditionalInfoRspSplit.Unpack writes APPNAME, APPVERSION and WIFIMAC here and to its
            // own matching properties at the same time. Setting a value here afterwards changes
            // only this copy.
            get
            {
                return this._appName;
            }
            set
            {
                this._appName = value;
            }
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public string AppVersion
        {
            get
            {
                return this._appVersion;
            }
            set
            {
                this._appVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the wifi mac.
        /// </summary>
        /// <value>
        /// The wifi mac.
        /// </value>
        public string WifiMac
        {
            get
            {
                return this._wifiMac;
            }
            set
            {
                this._wifiMac = value;
            }
        }
    } // End of Class DeviceInfo
}
