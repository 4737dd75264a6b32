/*
 * Serializable host, port and timeout triple; no range checks are applied to Port or TimeOut.
 */
using System;

namespace telviRo.Model
{
    [System.Serializable]
    public class IPAddressModel
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public int TimeOut { get; set; }
    }
}
