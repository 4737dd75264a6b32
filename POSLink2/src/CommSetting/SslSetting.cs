/*
 * COM-visible SSL transport setting; its properties read and write the address, port and timeout
 * fields held by the base class.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("A346AF89-6CB4-4D3E-8301-028138CC6FD1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class SslSetting : CommSetting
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
        /// The parameterless form sets a null address and port -1 as unset markers and leaves the
        /// timeout at 0.
        /// </summary>
        public SslSetting()
        {
            this._ip = null;
            this._port = -1;
        }

        /// <summary>
        /// Takes the address, port and timeout verbatim; out-of-range or null values are stored
        /// without complaint.
        /// </summary>
        public SslSetting(string ip, int port, int timeout)
        {
            this._ip = ip;
            this._port = port;
            this._timeout = timeout;
        }
    }
}
