/*
 * Decrypts base64 RSA ciphertext with a PEM private key, such as the text RSACache.PrivateKey
 * returns.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace telviRo.Common.Helper
{
    public static class RSAEncrypt2
    {
        /// <summary>
        /// Base64 密文用 PEM 私钥解密
        /// </summary>
        public static string RSADecrypt(string content, string privateKey)
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(privateKey);
            // Uses PKCS#1 v1.5 padding, so the sender must encrypt with it too. Bad base64, a PEM
            // with no key or the wrong key throw instead of returning.
            return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(content), RSAEncryptionPadding.Pkcs1));
        }
    }
}
