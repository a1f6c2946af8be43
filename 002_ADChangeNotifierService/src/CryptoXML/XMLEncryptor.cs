using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CryptoXML
{
    /// <summary>
    /// Encrypts the service's settings files. An encrypted file is a signature, a random IV and
    /// the DataSet's XML encrypted with AES, its key derived from the user and password strings.
    /// A file without the signature is read as plain XML, so a settings file written by hand is
    /// taken on first read and encrypted when it is written back.
    /// </summary>
    public class XMLEncryptor
    {
        private static readonly byte[] signature = Encoding.ASCII.GetBytes("CryptoXML:AES256");
        private readonly byte[] key;

        public XMLEncryptor(string user, string pass)
        {
            byte[] salt;
            using (SHA256 sha = SHA256.Create())
            {
                salt = sha.ComputeHash(Encoding.UTF8.GetBytes(user));
            }
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(pass, salt, 10000))
            {
                key = derive.GetBytes(32);
            }
        }

        /// <summary>
        /// Writes the DataSet's XML encrypted over path.
        /// </summary>
        public void WriteEncryptedXML(DataSet ds, string path)
        {
            byte[] plain;
            using (MemoryStream ms = new MemoryStream())
            {
                ds.WriteXml(ms);
                plain = ms.ToArray();
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(signature, 0, signature.Length);
                    fs.Write(aes.IV, 0, aes.IV.Length);
                    fs.Write(cipher, 0, cipher.Length);
                }
            }
        }

        /// <summary>
        /// Returns the document of an encrypted or a plain file. Whitespace between elements is
        /// dropped, so child positions are those of the elements.
        /// </summary>
        public XmlDocument ReadEncryptedXML(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            XmlDocument doc = new XmlDocument();
            if (!IsEncrypted(data))
            {
                using (MemoryStream plainFile = new MemoryStream(data))
                {
                    doc.Load(plainFile);
                }
                return doc;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, signature.Length, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = signature.Length + iv.Length;
                byte[] plain;
                try
                {
                    plain = aes.CreateDecryptor().TransformFinalBlock(data, offset, data.Length - offset);
                }
                catch (CryptographicException ex)
                {
                    throw new CryptographicException("The file " + path + " can not be decrypted with the given user and password.", ex);
                }
                using (MemoryStream ms = new MemoryStream(plain))
                {
                    doc.Load(ms);
                }
            }
            return doc;
        }

        private static bool IsEncrypted(byte[] data)
        {
            if (data.Length < signature.Length)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
