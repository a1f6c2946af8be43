/*
 * Drives ExchangeManager and related managers against an Exchange organisation written into the
 * configuration partition, checking each call by reading back the directory entries or shell
 * output it leaves. Every test instance creates the organisation with a 2010 version string, an OU
 * and two users, exch.user and exch.delegate; Dispose removes them all, and the constructor calls
 * it first to clear leftovers. Tests that need another version call SetVersion before using the
 * manager, since the version decides which path the manager takes. Several tests rely on earlier
 * calls in the same test, such as a mailbox existing before it is moved.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using ActiveDs;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Exchange;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;
using DalsaTra.ActiveDirectory.PowerShell;
using DalsaTra.Filters;
using DataClasses.Entities;
using Xunit;
using User = DalsaTra.ActiveDirectory.Objects.User;

namespace Security.Tests
{
    /// <summary>
    /// Exchange through ExchangeManager and its neighbours: the organisation and version read from the
    /// configuration partition, mailboxes (Exchange 2003 through CDOEXM, 2007 and 2010 through the
    /// management shell), query-based groups, the preferred domain controller, custom attributes, the
    /// group-member report, address lists and mailbox policies, and shell scripts.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        private const string Ou = "OU=ExchangeTests";
        /// <summary>
        /// Full DN of the test OU; Ou alone is the form that TestDomain.Add and Delete take.
        /// </summary>
        private const string OuDn = Ou + "," + TestDomain.Dn;
        private const string Exchange2010 = "Version 14.3 (Build 123.4)";
        /// <summary>
        /// Relative DN of the organisation returned by Create, without the domain part; Database
        /// and the address-list paths append TestDomain.Dn to it.
        /// </summary>
        private readonly string org;
        private readonly Guid user;
        /// <summary>
        /// One manager per test instance; as a field initializer it is built before the constructor
        /// body runs, so before the organisation exists.
        /// </summary>
        private readonly ExchangeManager manager = new ExchangeManager(TestDomain.Id, TestDomain.Admin());

        public ExchangeTests()
        {
            Dispose();
            org = ExchangeOrganization.Create("ExchangeTests", Exchange2010);
            TestDomain.Add("", Ou, "organizationalUnit");
            user = TestDomain.AddUser(Ou, "exch.user", "Exch!Pass1");
            TestDomain.AddUser(Ou, "exch.delegate", "Exch!Pass1");
        }

        public void Dispose()
        {
            try
            {
                TestDomain.Delete(Ou);
            }
            catch (COMException)
            {
            }
            // Placed after the try so the organisation is deleted even when the OU was missing and
            // its COMException was ignored.
            ExchangeOrganization.Delete();
        }

        /// <summary>
        /// DN of a mailbox database under the organisation: DB1 gives CN=DB1,CN=Databases, followed
        /// by org and the domain DN.
        /// </summary>
        private string Database(string name)
        {
            return "CN=" + name + ",CN=Databases," + org + "," + TestDomain.Dn;
        }

        private static DirectoryEntry UserEntry()
        {
            return TestDomain.Entry("CN=exch.user," + OuDn);
        }

        [Fact]
        public void VersionAndOrganizationComeFromTheConfiguration()
        {
            ExchangeOrganization.SetVersion(org, "Version 15.0 (Build 847.32)");
            // The only user carrying homeMDB and msExchHomeServerName; GetExchDomainDetails must
            // return it as its single entry, with both values.
            TestDomain.Add(Ou, "CN=SystemMailbox{1f05a927-3be2-4fb9-aa03-b59fe3b56f4c}", "user", "homeMDB", Database("DB2"), "msExchHomeServerName", "/o=ExchangeTests/cn=EX1");

            Assert.Equal("2013", manager.GetExchangeServerVersion(TestDomain.Id, TestDomain.Admin()));
            Assert.Equal(new List<string> { "ExchangeTests" }, manager.ExchngOrganizations());
            Assert.Equal(org + "," + TestDomain.Dn, manager.ExchngOrganizationDistinguishedName());
            UserExchGeneral systemMailbox = ExchangeManager.GetExchDomainDetails(TestDomain.Id, TestDomain.Admin()).Single();
            Assert.Equal(Database("DB2"), systemMailbox.MailboxStore);
            Assert.Equal("/o=ExchangeTests/cn=EX1", systemMailbox.MailboxServer);
        }

        /// <summary>
        /// The same mailbox user goes through create, move, delegate and delete in that order, and
        /// each step reads the entry back. Each step depends on the one before it, e.g. the move
        /// needs the homeMDB that the create wrote.
        /// </summary>
        [Theory]
        [InlineData("Version 6.5 (Build 7638.2: Service Pack 2)")]
        [InlineData("Version 8.3 (Build 83.6)")]
        [InlineData(Exchange2010)]
        public void MailboxIsCreatedMovedDelegatedAndDeleted(string version)
        {
            ExchangeOrganization.SetVersion(org, version);
            User mailboxUser = new User
            {
                Guid = user,
                UserName = "exch.user",
                UserLogonName = "exch.user@test.local",
                MailBoxRights = "FullAccess",
                ExchGeneral = new UserExchGeneral { MailboxStore = Database("DB1"), MailboxServer = "/o=ExchangeTests/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Configuration/cn=Servers/cn=EX1", MailAlias = "exchuser" }
            };
            List<User> users = new List<User> { mailboxUser };

            TortatiaMessage created = manager.CreateMailbox(users, Database("DB1"));
            using (DirectoryEntry entry = UserEntry())
            {
                Assert.Equal("SUCCESS_CREATED_MSG", created.Code);
                Assert.Equal(Database("DB1"), entry.Properties["homeMDB"].Value);
                Assert.Equal("exchuser", entry.Properties["mailNickname"].Value);
                // Only the trailing /cn=EX1 is checked, not the full path passed in MailboxServer.
                Assert.EndsWith("/cn=EX1", (string)entry.Properties["msExchHomeServerName"].Value);
            }

            TortatiaMessage moved = manager.MoveMailbox(users, Database("DB2"));
            using (DirectoryEntry entry = UserEntry())
            {
                Assert.Equal("MOVE_SUCCESS_MSG", moved.Code);
                Assert.Equal(Database("DB2"), entry.Properties["homeMDB"].Value);
            }

            TortatiaMessage delegated = manager.DelegateUserMailbox(mailboxUser, "exch.delegate", 1);
            using (DirectoryEntry entry = UserEntry())
            {
                Assert.Equal("OBJECT_MAILPERM_SUCCESSFULLY_MSG", delegated.Code);
                // The mailbox security descriptor is read through ADSI; the delegate must have an
                // ACE with mask 1, the value passed to DelegateUserMailbox, and AceType 0.
                IADsAccessControlList acl = (IADsAccessControlList)((SecurityDescriptor)entry.Properties["msExchMailboxSecurityDescriptor"].Value).DiscretionaryAcl;
                Assert.Contains(acl.Cast<IADsAccessControlEntry>(), e => e.Trustee == "TEST\\exch.delegate" && e.AccessMask == 1 && e.AceType == 0);
            }

            TortatiaMessage deleted = manager.DeleteMailbox(users);
            using (DirectoryEntry entry = UserEntry())
            {
                Assert.Equal("DELETE_SUCCESS_MSG", deleted.Code);
                Assert.False(entry.Properties.Contains("homeMDB"));
                Assert.False(entry.Properties.Contains("mailNickname"));
            }
        }

        [Fact]
        public void MailboxOfAUserWithoutOneCannotBeMoved()
        {
            // No mailbox was created for exch.user in this test, so the move must fail and give
            // the reason in its first parameter.
            TortatiaMessage moved = manager.MoveMailbox(new List<User> { new User { Guid = user, UserName = "exch.user" } }, Database("DB2"));

            Assert.True(moved.IsError);
            Assert.Contains("isn't a mailbox user", moved.Parameters[0]);
        }

        [Fact]
        public void QueryBasedGroupIsCreatedOnThePreferredDomainController()
        {
            // The preferred controller is set first, so the group creation that follows goes
            // through it.
            TortatiaMessage forced = manager.ForceExchangeToDC(new ForceExch { PreferredServer = "127.0.0.1" });
            TortatiaMessage created = manager.CreateQueryBasedGroup(new ExchQueryBasedGroup { QueryBasedGroupName = "Sales People", OrganizationalUnit = OuDn, RecipientFilter = "(Department -eq 'Sales')" });

            Assert.Equal("MODIFY_SUCCESS_MSG", forced.Code);
            Assert.Equal("SUCCESS_CREATED_MSG", created.Code);
            using (DirectoryEntry group = TestDomain.Entry("CN=Sales People," + OuDn))
            {
                Assert.Equal("(Department -eq 'Sales')", group.Properties["msExchQueryFilter"].Value);
                // mailNickname is derived from the group name with its space removed: Sales People
                // gives SalesPeople.
                Assert.Equal("SalesPeople", group.Properties["mailNickname"].Value);
            }
        }

        [Fact]
        public void PreferredDomainControllerFailureIsReported()
        {
            // Under this version string, the same ForceExchangeToDC call that succeeds with the
            // 2010 version must return an error.
            ExchangeOrganization.SetVersion(org, "Version 6.5 (Build 7638.2: Service Pack 2)");

            TortatiaMessage forced = manager.ForceExchangeToDC(new ForceExch { PreferredServer = "127.0.0.1" });

            Assert.True(forced.IsError);
        }

        [Fact]
        public void DelegationFailureIsNotHiddenByALaterDelegate()
        {
            // Gives exch.user a mailbox through the 2010 shell, so the delegation has a mailbox to
            // act on.
            new ExchangePSManager().ExecutePSCmdlets("Enable-Mailbox -Identity exch.user -Database DB1", "2010", false, null, null);
            // The unknown delegate comes first, so its ERROR_MSG must survive the success of
            // exch.delegate that follows.
            List<User> delegates = new List<User> { new User { UserName = "no.such.user" }, new User { UserName = "exch.delegate" } };

            TortatiaMessage delegated = manager.DelegateMailbox(new User { Guid = user, MailBoxRights = "FullAccess" }, delegates, 1);

            Assert.Equal("ERROR_MSG", delegated.Code);
        }

        [Fact]
        public void CustomAttributesAreWrittenAndRead()
        {
            User customized = new User { Guid = user, UserExchCustAttributes = new UserExchCustAttributes { UserName = "exch.user", ExtensionAttribute1 = "Cost center 7" } };
            // Keys are seeded with null; GetCustAttr fills in the values it finds through the ref
            // parameter, and extensionAttribute2, never written, stays null.
            Dictionary<string, string> attributes = new Dictionary<string, string> { { "extensionAttribute1", null }, { "extensionAttribute2", null } };

            TortatiaMessage message = manager.UpdateExchCustomAttributes(customized);
            manager.GetCustAttr(ref attributes, "CN=exch.user," + OuDn);

            Assert.Equal("MODIFY_SUCCESS_MSG", message.Code);
            Assert.Equal("Cost center 7", attributes["extensionAttribute1"]);
            Assert.Null(attributes["extensionAttribute2"]);
        }

        public class Member
        {
            public string Column1 { get; set; }
        }

        [Fact]
        public void GroupMemberReportListsEachUserOnce()
        {
            string[] members = { "CN=exch.user," + OuDn, "CN=exch.delegate," + OuDn };
            // exch.user is a member of both groups, so a report that lists each user once yields
            // two names, not three.
            TestDomain.Add(Ou, "CN=exch.group1", "group", "member", members);
            TestDomain.Add(Ou, "CN=exch.group2", "group", "member", members[0]);

            List<Member> report = manager.GetReport<Member>("RPT_GROUPMEMBERS", "(&(objectClass=group)(cn=exch.group*))", new Dictionary<string, string> { { "samaccountname", "Column1" } });

            Assert.Equal(new[] { "exch.delegate", "exch.user" }, report.Select(m => m.Column1).OrderBy(n => n));
        }

        [Fact]
        public void AddressListAndMailboxPolicyAreCreatedInTheConfiguration()
        {
            // The address-list and policy containers must exist before Create can place objects
            // under them.
            TestDomain.Add(org, "CN=Address Lists Container", "container");
            TestDomain.Add("CN=Address Lists Container," + org, "CN=All Address Lists", "addressBookContainer", "displayName", "All Address Lists");
            TestDomain.Add(org, "CN=System Policies", "container");
            EntryPathBuilder lists = new EntryPathBuilder();
            // An empty name with FilterOperator.None passes the whole relative DN as one
            // component.
            lists.AddAttribute("", FilterOperator.None, "CN=All Address Lists,CN=Address Lists Container," + org);
            EntryPathBuilder policies = new EntryPathBuilder();
            policies.AddAttribute("", FilterOperator.None, "CN=System Policies," + org);

            TortatiaMessage list = new ExchAddressListManager(TestDomain.Id, TestDomain.Admin()).Create(lists, new ExchAddressList { Name = "Sales", DisplayName = "Sales", Filter = "(department=Sales)" });
            TortatiaMessage policy = new ExchMailboxPolicyManager(TestDomain.Id, TestDomain.Admin()).Create(policies, new ExchMailboxPolicy { Name = "Limits", WarningStorageLimit = 90000, SendingStorageLimit = 100000 });

            Assert.Equal("SUCCESS_CREATED_MSG", list.Code);
            Assert.Equal("SUCCESS_CREATED_MSG", policy.Code);
            using (DirectoryEntry entry = TestDomain.Entry("CN=Sales,CN=All Address Lists,CN=Address Lists Container," + org + "," + TestDomain.Dn))
            {
                Assert.Equal("(department=Sales)", entry.Properties["purportedSearch"].Value);
            }
            using (DirectoryEntry entry = TestDomain.Entry("CN=Limits,CN=System Policies," + org + "," + TestDomain.Dn))
            {
                // WarningStorageLimit lands in mDBStorageQuota and SendingStorageLimit in
                // mDBOverQuotaLimit; no hard limit was given, so mDBOverHardQuotaLimit stays
                // absent.
                Assert.Equal(90000, entry.Properties["mDBStorageQuota"].Value);
                Assert.Equal(100000, entry.Properties["mDBOverQuotaLimit"].Value);
                Assert.False(entry.Properties.Contains("mDBOverHardQuotaLimit"));
            }
        }

        [Fact]
        public void ShellScriptsRunInTheExchangeRunspace()
        {
            // Two commands in one script string; the returned text holds the Get-Mailbox output
            // that the first assert searches.
            string enabled = new ExchangePSManager().ExecutePSCmdlets("Enable-Mailbox -Identity exch.user -Database DB1 -Alias exchps; Get-Mailbox -Database DB1", "2010", false, null, null);
            PowerShellCommand get = new PowerShellCommand("Get-Mailbox");
            get.AddParameter("Identity", "exch.user");
            // Runs one Get-Mailbox through ExchangeObjectsManager and expects exactly one object,
            // carrying the alias exchps set by the script above.
            PSObject read = new ExchangeObjectsManager().ExecuteCmdlets(new[] { get }).Single();

            Assert.Contains("Alias=exchps; Database=DB1; ServerName=EX1", enabled);
            Assert.Equal("exchps", read.Properties["Alias"].Value);
        }
    }
}
