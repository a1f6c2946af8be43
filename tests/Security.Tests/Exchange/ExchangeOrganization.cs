using System.Runtime.InteropServices;

namespace Security.Tests
{
    /// <summary>
    /// An Exchange organisation in the test domain's configuration partition, as Exchange's setup
    /// leaves it: the organisation, its server EX1 (version in serialNumber) and mailbox databases DB1
    /// and DB2 owned by it. Delete removes the Microsoft Exchange container with it.
    /// </summary>
    internal static class ExchangeOrganization
    {
        public const string Services = "CN=Services,CN=Configuration";
        public const string Exchange = "CN=Microsoft Exchange," + Services;

        /// <summary>
        /// Creates the organisation anew; returns its DN below the domain's.
        /// </summary>
        public static string Create(string name, string serialNumber)
        {
            Delete();
            TestDomain.Add(Services, "CN=Microsoft Exchange", "container");
            string org = "CN=" + name + "," + Exchange;
            TestDomain.Add(Exchange, "CN=" + name, "msExchOrganizationContainer");
            TestDomain.Add(org, "CN=Servers", "container");
            TestDomain.Add("CN=Servers," + org, "CN=EX1", "msExchExchangeServer", "serialNumber", serialNumber,
                "legacyExchangeDN", "/o=" + name + "/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Configuration/cn=Servers/cn=EX1");
            TestDomain.Add(org, "CN=Databases", "container");
            foreach (string database in new[] { "DB1", "DB2" })
            {
                TestDomain.Add("CN=Databases," + org, "CN=" + database, "msExchPrivateMDB", "msExchOwningServer", "CN=EX1,CN=Servers," + org + "," + TestDomain.Dn);
            }
            return org;
        }

        public static void SetVersion(string org, string serialNumber)
        {
            using (var server = TestDomain.Entry("CN=EX1,CN=Servers," + org + "," + TestDomain.Dn))
            {
                server.Properties["serialNumber"].Value = serialNumber;
                server.CommitChanges();
            }
        }

        public static void Delete()
        {
            try
            {
                TestDomain.Delete(Exchange);
            }
            catch (COMException)
            {
            }
        }
    }
}
