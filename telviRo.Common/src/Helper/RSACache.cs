/*
 * Exposes the text of a PEM private key file kept beside the program.
 */
using System;
using System.IO;

namespace telviRo.Common.Helper
{
    /// <summary>
    /// 内部调用的私钥(程序目录下的 rsa_private.pem)
    /// </summary>
    public static class RSACache
    {
        private static readonly string KeyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rsa_private.pem");

        /// <summary>
        /// Reads the file again on every access and returns null when it does not exist.
        /// </summary>
        public static string PrivateKey => File.Exists(KeyFile) ? File.ReadAllText(KeyFile) : null;
    }
}
