/*
 * Checks that settings files are stored encrypted and read back unchanged. The first test encrypts
 * a scratch copy of config.xml through Driver with the two key strings, looks for the password in
 * the raw bytes, decrypts and compares values and element order, then expects Service1.Decrypt
 * with a wrong password to return null. The second runs Service1's private Save twice on a
 * restored plain SqlConfig.xml and decrypts the result.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using ADChangeNotifierService;
using Xunit;

namespace Security.Tests
{
    public class SettingsEncryptionTests
    {
        private const string User = "CONFIG_KEY_USER";
        private const string Pass = "CONFIG_KEY_PASSWORD";

        [Fact]
        public void EncryptThenDecryptGivesBackTheSettings()
        {
            string path = Path.Combine(TestPaths.BaseDir, "config.test.xml");
            // Overwrite is on, so a copy left by an earlier failed run does not make Copy throw.
            File.Copy(Path.Combine(TestPaths.BaseDir, "config.xml"), path, true);

            Driver.Encrypt(path, User, Pass);

            // "Passw0rd" is a prefix of the stored "Passw0rd!Test", so any plaintext copy of the
            // password would contain it.
            Assert.DoesNotContain("Passw0rd", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
            XmlDocument doc = Driver.Decrypt(path, User, Pass);
            XmlNode server = doc.GetElementsByTagName("Server")[0];
            Assert.Equal("Passw0rd!Test", server.Attributes["Pass"].InnerText);
            Assert.Equal("DC=test,DC=local", server.Attributes["DefContext"].InnerText);
            // Service1.run reads the notification switch as the fourth child of <Email>.
            Assert.Equal("Notification", doc.GetElementsByTagName("Email")[0].ChildNodes[3].Name);
            Assert.Null(Service1.Decrypt(path, User, "wrong password"));
            File.Delete(path);
        }

        [Fact]
        public void SaveEncryptsAPlainSqlConfigInPlaceAndKeepsItReadable()
        {
            string path = Path.Combine(TestPaths.BaseDir, "SqlConfig.xml");
            TestPaths.RestoreSample("SqlConfig.xml");
            Directory.CreateDirectory(Path.Combine(TestPaths.BaseDir, "AuditLog"));
            // Save is a private instance method with no parameters, hence the Instance|NonPublic
            // lookup and the null argument array.
            MethodInfo save = typeof(Service1).GetMethod("Save", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                save.Invoke(new Service1(), null);
                Assert.DoesNotContain("<SQL>", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
                // A second Save on the now-encrypted file must still leave it decryptable with the
                // same keys.
                save.Invoke(new Service1(), null);

                XmlNode sql = Driver.Decrypt(path, User, Pass).DocumentElement.GetElementsByTagName("SQL")[0];
                Assert.Equal("sa", sql.ChildNodes[1].InnerText);
                Assert.Equal("ADMPro", sql.ChildNodes[5].InnerText);
            }
            finally
            {
                TestPaths.RestoreSample("SqlConfig.xml");
            }
        }
    }
}
