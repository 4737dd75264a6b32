/*
 * COM-visible TCP transport setting whose Ip, Port and Timeout properties map straight onto the
 * fields of the shared base class.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("622559A2-D77E-494A-A42B-1C65006B16EF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class TcpSetting : CommSetting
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
        /// Unset state: address null, port -1, and timeout at the int default of 0.
        /// </summary>
        public TcpSetting()
        {
            this._ip = null;
            this._port = -1;
        }

        /// <summary>
        /// Assigns all three fields directly; nothing here checks that the port or timeout is
        /// sensible or that the address is non-null.
        /// </summary>
        public TcpSetting(string ip, int port, int timeout)
        {
            this._ip = ip;
            this._port = port;
            this._timeout = timeout;
        }
    }
}
