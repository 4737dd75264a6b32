/*
 * Builds a machine fingerprint. It takes the trimmed text of /etc/machine-id, or the machine name
 * where that file is absent, and hashes it with SHA-256 into 64 uppercase hex characters. License
 * compares its MachineHash with this value.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace telviRo.LicenseBase
{
    /// <summary>
    /// 本机标识
    /// </summary>
    public class Computer
    {
        private const string MachineIdFile = "/etc/machine-id";

        /// <summary>
        /// 本机的序列号(机器标识的 SHA-256)
        /// </summary>
        public string GetMachineHash()
        {
            string id = File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : Environment.MachineName;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
        }
    }
}
