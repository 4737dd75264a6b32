/*
 * Loads and checks license.lic in the application's base directory. The JSON is read into a
 * License, its MachineHash must equal this machine's Computer hash, and the issuer's RSA signature
 * must verify over the signed fields. GetLicense returns the license only when all three hold,
 * otherwise null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using telviRo.Model;

namespace telviRo.LicenseBase
{
    /// <summary>
    /// 本机的授权: 程序目录下的 license.lic, 由发行方签名并绑定本机序列号
    /// </summary>
    public class License
    {
        private const string LicenseFile = "license.lic";

        private const string IssuerPublicKey = @"
-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnyMwCIwrHBd8abptmcYX
WKSjmuXkMUFwzxNpV4NAAkjSgXTVpgQc/+NkMAWK+tR9dO1Pv7GSsIVtkJOybmRy
sHKh0PCaUnFywbdN/5F+zmsk4eHkYof5m17S0ZCW1GcrQQ+gW7MoasZtm0gZLBYJ
2/CsoRHjjmWD0ROsgN+7t0E9+gTIG6wteFPt8oxQWHGBS3Lir/41YyVeXeAYTeRi
Lf0GUFVqkkRsUF/zQ8Uw0Q4ipJMQI61zgY0DtYkcaz3BhuVH+cmX48rXfWf42X+X
A76McepF9YeGAwOgHIPIUTf6mkmKuvPzjwIVDkJzhqc4eJxtcTiIFvR0J74vZYci
YwIDAQAB
-----END PUBLIC KEY-----
";

        public string MachineHash { get; set; }
        public string LicenseType { get; set; }
        public StoreInformationModel StoreInformation { get; set; }

        /// <summary>
        /// 发行方对 MachineHash|LicenseType|StoreInformation 的 RSA-SHA256 签名(Base64)
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// 为本机签发的授权, 未安装或无效时为 null
        /// </summary>
        public static License GetLicense()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenseFile);
            if (!File.Exists(path)) return null;
            try
            {
                var license = JsonConvert.DeserializeObject<License>(File.ReadAllText(path));
                // Ordinal string equality, so the stored hash must match the uppercase hex form
                // exactly.
                if (license == null || license.MachineHash != new Computer().GetMachineHash()) return null;
                using var rsa = RSA.Create();
                rsa.ImportFromPem(IssuerPublicKey);
                // The signed text is MachineHash|LicenseType|store JSON, with the store serialized
                // under default Newtonsoft settings. The issuer must produce the same bytes,
                // including the property order Name, Address, Phone, or verification fails.
                byte[] data = Encoding.UTF8.GetBytes(license.MachineHash + "|" + license.LicenseType + "|" + JsonConvert.SerializeObject(license.StoreInformation));
                return rsa.VerifyData(data, Convert.FromBase64String(license.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? license : null;
            }
            catch
            {
                // Unreadable JSON, a missing or malformed Base64 signature, or a key import
                // failure all end here as no license.
                return null;
            }
        }
    }
}
