/*
 * COM-visible HTTP transport setting that publishes the base class's address, port and timeout
 * fields as read-write properties.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("CFA95343-983C-4FF7-BBE1-F17ABEC49B49")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class HttpSetting : CommSetting
    {
        public string Ip
        {
            set
            {
                this._ip = value;
            }

            get
            {
                return this._ip;
            }
        }

        public int Port
        {
            set
            {
                this._port = value;
            }

            get
            {
                return this._port;
            }
        }

        public int Timeout
        {
            get
            {
                return this._timeout;
            }

            set
            {
                this._timeout = value;
            }
        }

        /// <summary>
        /// Default leaves the setting unset: null address and port -1, while the timeout keeps the
        /// int default of 0.
        /// </summary>
        public HttpSetting()
        {
            this._ip = null;
            this._port = -1;
        }

        /// <summary>
        /// Copies the arguments as given; no range check is made on the port or timeout, and a null
        /// address is accepted.
        /// </summary>
        public HttpSetting(string ip, int port, int timeout)
        {
            this._ip = ip;
            this._port = port;
            this._timeout = timeout;
        }
    }
}
