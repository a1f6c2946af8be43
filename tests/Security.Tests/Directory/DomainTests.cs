/*
 * Checks read-only discovery against the configured test domain. It covers the forest's domain
 * list and forest entry from DomainManager, the forest functional level read through the
 * Partitions container, and a raise of that level that must be refused. It also checks the WMI
 * connection options built from the domain's stored primary controller and account.
 */
using System.Collections.Generic;
using System.Management;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Filters;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Forest and domain discovery, the forest functional level and the WMI connection options of
    /// the configured test domain; nothing here changes the directory.
    /// </summary>
    public class DomainTests
    {
        [Fact]
        public void DiscoveryFindsTheForestAndItsConfiguredDomain()
        {
            DomainManager manager = new DomainManager(TestDomain.Id, TestDomain.Admin());

            // Keyed by distinguished name and valued by DNS name, so TestDomain.Dn must map to
            // test.local.
            Dictionary<string, string> domains = manager.GetDomainsinForest();
            // Find returns null when no forest has that name, and the next assertion would then
            // throw a NullReferenceException.
            DomainForest forest = manager.GetForests().Find(f => f.ForestName == "test.local");

            Assert.Equal("test.local", domains[TestDomain.Dn]);
            Assert.Equal(TestDomain.Id.ToString(), forest.Domains["test.local"]);
        }

        [Fact]
        public void ForestLevelIsReadAndTheRaiseIsSentToThePartitionsContainer()
        {
            // Path parts are added from the leaf upward, giving CN=Partitions,CN=Configuration
            // under the domain.
            EntryPathBuilder partitions = new EntryPathBuilder();
            partitions.AddAttribute("CN", FilterOperator.Equal, "Partitions");
            partitions.AddAttribute("CN", FilterOperator.Equal, "Configuration");
            ForestFunctionalLevelManager manager = new ForestFunctionalLevelManager(TestDomain.Id, TestDomain.Admin());

            int level = manager.GetForestFunctionLevel(partitions, TestDomain.Admin());
            // Asks for one level above the one read, so with level 4 the request is 5.
            TortatiaMessage raise = manager.SetForestFunctionLevel(partitions, new ForestFunLevel { MmsDSBehaviorVersion = level + 1 }, TestDomain.Admin());

            // Samba's DC provisions level 4 (2008 R2) and lets only itself change
            // msDS-Behavior-Version, so the raise comes back as the directory's refusal.
            Assert.Equal(4, level);
            Assert.True(raise.IsError);
            Assert.Contains("msDS-Behavior-Version", raise.Description);
            // This is an absolute count: no ForestFunLevel update may have been audited at all,
            // not just in this test.
            Assert.Equal(0, TestDomain.AuditRows("ForestFunLevel", "Update"));
        }

        [Fact]
        public void WmiConnectionUsesThePrimaryControllerAndItsStoredAccount()
        {
            ActiveDirectoyWMIAccess access = new ActiveDirectoyWMIAccess(TestDomain.Id);

            ConnectionOptions options = access.GetConnectionOptions();

            Assert.Equal("127.0.0.1", access.Server);
            // The user name carries the domain prefix, not the bare account name.
            Assert.Equal("TEST\\Administrator", options.Username);
            Assert.Equal(TestDomain.Password, options.Password);
            Assert.Equal(AuthenticationLevel.PacketPrivacy, options.Authentication);
            Assert.Equal(ImpersonationLevel.Impersonate, options.Impersonation);
        }
    }
}
