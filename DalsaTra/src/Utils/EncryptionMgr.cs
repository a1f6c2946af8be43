using System;
using System.Security.Cryptography;
using System.Text;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Encrypts and decrypts stored secrets (e.g. DOMAIN_CTRL.PASSWORD) with TripleDES (ECB, PKCS7)
    /// under the product's fixed key, the MD5 hash of KeyText; cipher texts are Base64.
    /// </summary>
    public class EncryptionMgr
    {
        private const string KeyText = "DalsaTra.EncryptionMgr";

        public string TripleDESEncrypt(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            using (TripleDES tripleDes = Create())
            using (ICryptoTransform encryptor = tripleDes.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The plain text; a missing (null or empty) secret stays as it is.
        /// </summary>
        public string TripleDESDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            byte[] data = Convert.FromBase64String(cipherText);
            using (TripleDES tripleDes = Create())
            using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static TripleDES Create()
        {
            TripleDES tripleDes = new TripleDESCryptoServiceProvider();
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(KeyText));
            }
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            return tripleDes;
        }
    }
}
