/*
 * COM-visible HTTPS transport setting exposing the inherited address, port and timeout fields as
 * public read-write properties.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("379066B7-448C-45F0-8B80-63972F262412")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class HttpsSetting : CommSetting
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
        /// With no arguments the address is null and the port -1, marking both as not yet set; the
        /// timeout stays 0.
        /// </summary>
        public HttpsSetting()
        {
            this._ip = null;
            this._port = -1;
        }

        /// <summary>
        /// Stores the three values unchanged, with no validation of the address, port or timeout.
        /// </summary>
        public HttpsSetting(string ip, int port, int timeout)
        {
            this._ip = ip;
            this._port = port;
            this._timeout = timeout;
        }
    }
}
