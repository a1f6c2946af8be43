using System;
using System.DirectoryServices;
using System.Text;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using DalsaTra.Utils;

namespace Security.Tests
{
    /// <summary>
    /// The test domain TEST (test.local) as the application knows it: its DOMAIN and DOMAIN_CTRL
    /// rows (the DC 127.0.0.1 with the stored Administrator account, after an unreachable domain),
    /// and direct LDAP access to it for preparing and checking the directory.
    /// </summary>
    internal static class TestDomain
    {
        public const string Dn = "DC=test,DC=local";
        public const string Password = "Passw0rd!Test";
        private static int id;

        /// <summary>
        /// DOMAIN_ID of the test domain; the rows are added on first use.
        /// </summary>
        public static int Id
        {
            get
            {
                if (id == 0)
                {
                    Database.EnsureCreated();
                    object found = DBAccess.ExecuteScalar("SELECT DOMAIN_ID FROM DOMAIN WHERE DOMAIN_NAME='TEST'");
                    if (found == null)
                    {
                        // A domain configured before it whose controller is down and that has no
                        // friendly name; lookups of TEST must pass over it.
                        DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN (DOMAIN_NAME, DFLT_NAMING_CONTEXT, STATUS) VALUES ('OTHER', 'DC=other,DC=invalid', 'Y')");
                        DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN_CTRL (DOMAIN_ID, DOMAIN_CTRL_NAME, IS_PRIMARY) SELECT DOMAIN_ID, '127.0.0.1:1', 'Y' FROM DOMAIN WHERE DOMAIN_NAME='OTHER'");
                        DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN (DOMAIN_NAME, FRNDLY_DOMAIN_NAME, DFLT_NAMING_CONTEXT, STATUS) VALUES ('TEST', 'test.local', @DN, 'Y')", new DBParameter("DN", Dn));
                        found = DBAccess.ExecuteScalar("SELECT DOMAIN_ID FROM DOMAIN WHERE DOMAIN_NAME='TEST'");
                        DBAccess.ExecuteNonQuery("INSERT INTO DOMAIN_CTRL (DOMAIN_ID, DOMAIN_CTRL_NAME, USER_NAME, PASSWORD, IS_PRIMARY, DISTINGUISHED_NAME) VALUES (@ID, '127.0.0.1', 'Administrator', @PWD, 'Y', @DC)",
                            new DBParameter("ID", found), new DBParameter("PWD", new EncryptionMgr().TripleDESEncrypt(Password)), new DBParameter("DC", "CN=DC1,OU=Domain Controllers," + Dn));
                    }
                    id = (int)found;
                }
                return id;
            }
        }

        /// <summary>
        /// A signed-in user who works with the stored account.
        /// </summary>
        public static IUser Admin()
        {
            return new User { UserName = "Administrator", UserGuid = "1", IsSuperAdmin = true, ImpersonationEnabled = true, UserDomainName = "test.local" };
        }

        public static DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry("LDAP://127.0.0.1/" + dn, "Administrator@test.local", Password);
        }

        public static void Reset()
        {
            TestPaths.Run("scripts/dc.sh reset");
        }

        /// <summary>
        /// Adds an object below parentDn ("" for the domain root) and returns its objectGUID.
        /// </summary>
        public static Guid Add(string parentDn, string rdn, string objectClass, params object[] attributeValuePairs)
        {
            using (DirectoryEntry parent = Entry(parentDn.Length == 0 ? Dn : parentDn + "," + Dn))
            using (DirectoryEntry child = parent.Children.Add(rdn, objectClass))
            {
                for (int i = 0; i < attributeValuePairs.Length; i += 2)
                {
                    child.Properties[(string)attributeValuePairs[i]].Value = attributeValuePairs[i + 1];
                }
                child.CommitChanges();
                child.RefreshCache();
                return child.Guid;
            }
        }

        /// <summary>
        /// Adds an enabled user with the password; returns its objectGUID.
        /// </summary>
        public static Guid AddUser(string parentDn, string name, string password)
        {
            return Add(parentDn, "CN=" + name, "user", "sAMAccountName", name, "userAccountControl", 512,
                "unicodePwd", Encoding.Unicode.GetBytes("\"" + password + "\""));
        }

        public static void Delete(string dn)
        {
            using (DirectoryEntry entry = Entry(dn + "," + Dn))
            {
                entry.DeleteTree();
            }
        }

        public static int AuditRows(string objectType, string actionType)
        {
            Database.EnsureCreated();
            return Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM AD_AUDIT WHERE OBJECT_TYPE=@T AND ACTION_TYPE=@A", new DBParameter("T", objectType), new DBParameter("A", actionType)));
        }
    }
}
