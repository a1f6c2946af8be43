/*
 * Creates and updates site links and bridges under the IP transport and checks the resulting
 * directory entries, then sets a controller's site coverage and checks the registry data file.
 * Each test starts from TestDomain.Reset and a fresh copy of wmi.xml, both made in the
 * constructor, which xUnit runs once per test. Load finds a created link again by cn through
 * ActiveDirectorySearcher, so the test can edit it and pass it back to UpdateSiteLink.
 */
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Xml;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Filters;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Site links and site-link bridges in the configuration partition (SiteLinkManager,
    /// SiteLinkBridgeManager), and the sites a domain controller covers (Netlogon's SiteCoverage
    /// registry value, through the WMI stand-in's data file wmi.test.xml).
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Relative DN of the IP transport container without the domain part; callers append
        /// TestDomain.Dn.
        /// </summary>
        private const string Ip = "CN=IP,CN=Inter-Site Transports,CN=Sites,CN=Configuration";
        /// <summary>
        /// Full DN of the one site that every link and coverage test uses.
        /// </summary>
        private const string Site = "CN=Default-First-Site-Name,CN=Sites,CN=Configuration," + TestDomain.Dn;
        private static readonly string WmiFile = Path.Combine(TestPaths.BaseDir, "wmi.test.xml");

        public SiteTests()
        {
            TestDomain.Reset();
            File.Copy(Path.Combine(TestPaths.BaseDir, "wmi.xml"), WmiFile, true);
        }

        /// <summary>
        /// Searches the IP container for the link whose cn equals name; Single throws if the search
        /// finds none or more than one, so link names must be unique.
        /// </summary>
        private static SiteLink Load(string name)
        {
            EntryPathBuilder path = new EntryPathBuilder();
            // Components are added in the same order as in Ip, innermost container first.
            foreach (string cn in new[] { "IP", "Inter-Site Transports", "Sites", "Configuration" })
            {
                path.AddAttribute("CN", FilterOperator.Equal, cn);
            }
            using (ActiveDirectoryAccess ip = new ActiveDirectoryAccess(TestDomain.Id, path, TestDomain.Admin()))
            using (ActiveDirectorySearcher searcher = new ActiveDirectorySearcher(ip, "(cn=" + name + ")"))
            {
                return searcher.ParseSearchResults<SiteLink>(searcher.FindAll()).Single();
            }
        }

        [Fact]
        public void SiteLinkIsCreatedAndUpdated()
        {
            SiteLinkManager manager = new SiteLinkManager(TestDomain.Id, TestDomain.Admin());
            TortatiaMessage created = manager.CreateSiteLink(new SiteLink { Folder = "IP", SiteLinkName = "HQ-Branch", SiteList = new object[] { Site }, Cost = 50, ReplInterval = 60, Description = "WAN" });

            SiteLink link = Load("HQ-Branch");
            // The loaded link gets its name set again, a lower cost and a cleared description
            // before the update. The asserts then expect cost 30, the replInterval 60 kept from
            // creation, and description removed from the entry rather than set to an empty value.
            link.SiteLinkName = "HQ-Branch";
            link.Cost = 30;
            link.Description = null;
            TortatiaMessage updated = manager.UpdateSiteLink(link);

            Assert.False(created.IsError);
            Assert.Equal("SUCCESS_CREATED_MSG", created.Code);
            Assert.False(updated.IsError);
            using (DirectoryEntry entry = TestDomain.Entry("CN=HQ-Branch," + Ip + "," + TestDomain.Dn))
            {
                Assert.Equal(30, entry.Properties["cost"].Value);
                Assert.Equal(60, entry.Properties["replInterval"].Value);
                // With one value in siteList, Value returns that single string, so it compares
                // directly with Site.
                Assert.Equal(Site, entry.Properties["siteList"].Value);
                Assert.False(entry.Properties.Contains("description"));
            }
        }

        [Fact]
        public void SiteLinkBridgeIsCreatedAndAudited()
        {
            string defaultLink = "CN=DEFAULTIPSITELINK," + Ip + "," + TestDomain.Dn;
            new SiteLinkManager(TestDomain.Id, TestDomain.Admin()).CreateSiteLink(new SiteLink { Folder = "IP", SiteLinkName = "Second", SiteList = new object[] { Site } });
            string second = "CN=Second," + Ip + "," + TestDomain.Dn;
            int audits = TestDomain.AuditRows("SiteLinkBridge", "Create");

            TortatiaMessage message = new SiteLinkBridgeManager(TestDomain.Id, TestDomain.Admin()).CreateSiteLinkManager(
                new SiteLinkBridge { Folder = "IP", SiteLinkBridgeName = "Bridge1", Description = "both links", SiteLinkList = new object[] { defaultLink, second } });

            Assert.False(message.IsError);
            using (DirectoryEntry entry = TestDomain.Entry("CN=Bridge1," + Ip + "," + TestDomain.Dn))
            {
                // With two links, Value is an object array; both sides are sorted so the check
                // does not depend on the order the directory returns them in.
                Assert.Equal(new[] { defaultLink, second }.OrderBy(l => l), ((object[])entry.Properties["siteLinkList"].Value).Cast<string>().OrderBy(l => l));
                Assert.Equal("both links", entry.Properties["description"].Value);
            }
            Assert.Equal(audits + 1, TestDomain.AuditRows("SiteLinkBridge", "Create"));
        }

        [Fact]
        public void ControllerIsSetToCoverSites()
        {
            int audits = TestDomain.AuditRows("SiteLinkBridge", "Update");
            TortatiaMessage message = new SiteLinkBridgeManager(TestDomain.Id, TestDomain.Admin()).CreateControltoCoverSite(
                new SiteLinkBridge { SiteLinkList = new object[] { "Branch1", "Branch2" } });

            XmlDocument wmi = new XmlDocument();
            wmi.Load(WmiFile);
            // Each v child under the MultiString value is one covered site, expected in the order
            // the sites were passed.
            XmlNodeList values = wmi.SelectNodes("/Wmi/Computer[@Name='DC1']/Registry/Key[@Path='HKLM\\SYSTEM\\CurrentControlSet\\Services\\Netlogon\\Parameters']/Value[@Name='SiteCoverage'][@Type='MultiString']/v");
            Assert.False(message.IsError);
            Assert.Equal(new[] { "Branch1", "Branch2" }, values.Cast<XmlNode>().Select(v => v.InnerText));
            Assert.Equal(audits + 1, TestDomain.AuditRows("SiteLinkBridge", "Update"));
        }

        [Fact]
        public void CoverageThatCannotBeSetIsAnError()
        {
            // A bridge with no SiteLinkList gives nothing to cover, so the call must return an
            // error message with a description rather than throw.
            TortatiaMessage message = new SiteLinkBridgeManager(TestDomain.Id, TestDomain.Admin()).CreateControltoCoverSite(new SiteLinkBridge());

            Assert.True(message.IsError);
            Assert.NotEmpty(message.Description);
        }
    }
}
