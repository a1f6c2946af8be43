/*
 * Exercises EntityFacade against a test directory. The constructor removes and re-adds the
 * OU=Business container, so each test starts with that container empty, and each test checks the
 * returned message plus the directory entries or database rows that should follow. Bulk group
 * creation is tried three ways: as the domain admin, as a user with a workflow role, and with an
 * unknown container GUID. For the workflow user the groups end up in the AD_GROUP and WORKFLOW
 * tables and a mail rather than in the directory. Deleted users are restored into the OU, a
 * disconnected Exchange mailbox is connected to another user, and a site-link bridge is created
 * under the IP inter-site transport.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using BEL;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Objects.Exchange;
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Exchange;
using DalsaTra.Persistance;
using DataClasses.Entities;
using Xunit;
using ADUser = DalsaTra.ActiveDirectory.Objects.User;

namespace Security.Tests
{
    /// <summary>
    /// Part 005's business facades through EntityFacade: groups created in bulk at once or, for a
    /// user with a workflow role, as stored requests announced by mail; a deleted user restored;
    /// a site-link bridge.
    /// </summary>
    public class BusinessFacadeTests : IDisposable
    {
        private const string Ou = "OU=Business";
        /// <summary>
        /// Distinguished name of the test container, used to build the expected DN of every object
        /// the facade creates or restores there.
        /// </summary>
        private const string OuDn = Ou + "," + TestDomain.Dn;
        /// <summary>
        /// GUID of the freshly added container; its string form is what the facade takes as the
        /// target container.
        /// </summary>
        private readonly Guid ou;

        public BusinessFacadeTests()
        {
            // Calling Dispose first clears an OU left over by an earlier run, so each test starts
            // from an empty container.
            Dispose();
            ou = TestDomain.Add("", Ou, "organizationalUnit");
        }

        public void Dispose()
        {
            try
            {
                // A COMException, as when the OU is already gone, is swallowed so both the
                // constructor's pre-clean and the call after the test go through when nothing is
                // there.
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        [Fact]
        public void GroupsAreCreatedInBulkAtOnce()
        {
            // The first group sets only a groupType and the second only a description, so one bulk
            // call covers both attributes.
            List<Group> groups = new List<Group> { new Group { Name = "bulk.one", GroupType = "-2147483646" }, new Group { Name = "bulk.two", Description = "second" } };

            // With the domain admin as the acting user, the groups are written straight to the
            // directory, as the entry lookups below show.
            TortatiaMessage message = new EntityFacade().Create("BULK_GROUP", groups, TestDomain.Id, ou.ToString(), TestDomain.Admin());

            Assert.False(message.IsError);
            using (DirectoryEntry two = TestDomain.Entry("CN=bulk.two," + OuDn))
            {
                Assert.Equal("second", two.Properties["description"].Value);
            }
            using (DirectoryEntry one = TestDomain.Entry("CN=bulk.one," + OuDn))
            {
                // The groupType given to the facade as a string must come back from the directory
                // as the matching integer.
                Assert.Equal(-2147483646, one.Properties["groupType"].Value);
            }
        }

        [Fact]
        public void GroupsOfAWorkflowUserBecomeMailedRequests()
        {
            // The requester's GUID is fresh, so the WORKFLOW row found below can only come from
            // this call.
            DalsaTra.Entities.User requester = new DalsaTra.Entities.User { UserName = "requester", UserGuid = Guid.NewGuid().ToString(), WorkflowRoleType = "Requester" };
            // A random eight-character suffix keeps the group name unique across runs, since
            // Dispose only removes the OU and not stored requests.
            string name = "wf." + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Length of the mail log before the call; only text written past this offset counts as
            // the request mail.
            long mailLength = TestPaths.Length(Notifier.MailLog);

            TortatiaMessage message = new EntityFacade().Create("BULK_GROUP", new List<Group> { new Group { Name = name, ContainerGuid = ou.ToString() } }, TestDomain.Id, ou.ToString(), requester,
                new Dictionary<string, object> { { "PAGE_ID", 5 } });

            Assert.False(message.IsError);
            // The stored group keeps the container GUID, and its WORKFLOW row starts at step 1
            // with the requester's GUID as REQUESTED_BY.
            Assert.Equal(ou.ToString(), DBAccess.ExecuteScalar("SELECT CONTAINER FROM AD_GROUP WHERE GROUP_NAME=@N", new DBParameter("N", name)));
            Assert.Equal("1", DBAccess.ExecuteScalar("SELECT WORKFLOW_STEP FROM WORKFLOW WHERE OBJECT_NAME=@N AND REQUESTED_BY=@U", new DBParameter("N", name), new DBParameter("U", requester.UserGuid)));
            // WaitForWrite gives the log up to 20 seconds to grow past the saved length before the
            // subject is matched.
            Assert.Contains("Request: Create Group " + name, TestPaths.WaitForWrite(Notifier.MailLog, mailLength, 20));
            // Refreshing an entry for the requested DN throws, showing no group was created in the
            // directory.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => TestDomain.Entry("CN=" + name + "," + OuDn).RefreshCache());
        }

        [Fact]
        public void GroupsInAMissingContainerGiveAnError()
        {
            // A random GUID names no container, so the facade must report an error instead of
            // creating the group.
            TortatiaMessage message = new EntityFacade().Create("BULK_GROUP", new List<Group> { new Group { Name = "bulk.lost" } }, TestDomain.Id, Guid.NewGuid().ToString(), TestDomain.Admin());

            Assert.True(message.IsError);
        }

        [Fact]
        public void DeletedUserIsRestoredWithItsAttributes()
        {
            Guid user = TestDomain.AddUser("CN=Users", "restore.me", "Restore!Pass1");
            TestDomain.Delete("CN=restore.me,CN=Users");

            // Only the GUID and a new description are given; the deleted object is expected to
            // come back in the test OU with that description.
            TortatiaMessage message = new EntityFacade().Create("RESTORE_USER", new List<ADUser> { new ADUser { Guid = user, Description = "restored" } }, TestDomain.Id, ou.ToString(), TestDomain.Admin());

            Assert.False(message.IsError);
            using (DirectoryEntry restored = TestDomain.Entry("CN=restore.me," + OuDn))
            {
                // The account name and GUID survive the delete, while the description is the one
                // passed in the call.
                Assert.Equal("restore.me", restored.Properties["sAMAccountName"].Value);
                Assert.Equal("restored", restored.Properties["description"].Value);
                Assert.Equal(user, restored.Guid);
            }
        }

        [Fact]
        public void RestoringAnUnknownUserBesideAKnownOneReportsTheFailure()
        {
            Guid user = TestDomain.AddUser("CN=Users", "restore.two", "Restore!Pass1");
            TestDomain.Delete("CN=restore.two,CN=Users");

            // The unknown GUID comes first, so the check below shows that its failure does not
            // stop the known user's restore, yet is still reported.
            TortatiaMessage message = new EntityFacade().Create("RESTORE_USER", new List<ADUser> { new ADUser { Guid = Guid.NewGuid() }, new ADUser { Guid = user } },
                TestDomain.Id, ou.ToString(), TestDomain.Admin());

            Assert.True(message.IsError);
            using (DirectoryEntry restored = TestDomain.Entry("CN=restore.two," + OuDn))
            {
                Assert.Equal(user, restored.Guid);
            }
        }

        [Fact]
        public void DisconnectedMailboxIsConnectedToAnotherUser()
        {
            // Its result is joined with the domain DN to form the expected homeMDB below.
            string org = ExchangeOrganization.Create("BusinessTests", "Version 14.3 (Build 123.4)");
            try
            {
                TestDomain.AddUser(Ou, "mbx.left", "Mbx!Pass1");
                TestDomain.AddUser(Ou, "mbx.heir", "Mbx!Pass1");
                // Enabling and at once disabling a mailbox for mbx.left leaves it disconnected in
                // DB1, ready to be connected to mbx.heir.
                new ExchangePSManager().ExecutePSCmdlets("Enable-Mailbox -Identity mbx.left -Database DB1; Disable-Mailbox -Identity mbx.left", "2010", false, null, null);
                List<ConnectMailbox> mailboxes = new List<ConnectMailbox> { new ConnectMailbox { Identity = "mbx.left", Database = "DB1", User = "mbx.heir" } };

                TortatiaMessage connected = new EntityFacade().Update("CONNECT_MAILBOX", mailboxes, TestDomain.Id, TestDomain.Admin(), null);
                // Repeating the same request after the mailbox has been connected must report an
                // error.
                TortatiaMessage again = new EntityFacade().Update("CONNECT_MAILBOX", mailboxes, TestDomain.Id, TestDomain.Admin(), null);

                Assert.False(connected.IsError);
                Assert.True(again.IsError);
                using (DirectoryEntry heir = TestDomain.Entry("CN=mbx.heir," + OuDn))
                {
                    // The heir's homeMDB points at DB1 under the organization's Databases
                    // container.
                    Assert.Equal("CN=DB1,CN=Databases," + org + "," + TestDomain.Dn, heir.Properties["homeMDB"].Value);
                }
            }
            finally
            {
                // Deleted in finally so a failed assertion does not leave the organization behind
                // for later tests.
                ExchangeOrganization.Delete();
            }
        }

        [Fact]
        public void SiteLinkBridgeIsCreated()
        {
            // DN of the IP inter-site transport container, parent both of the new bridge and of
            // the default site link it bridges.
            string ip = "CN=IP,CN=Inter-Site Transports,CN=Sites,CN=Configuration," + TestDomain.Dn;
            SiteLinkBridge bridge = new SiteLinkBridge { Folder = "IP", SiteLinkBridgeName = "BusinessBridge", SiteLinkList = new object[] { "CN=DEFAULTIPSITELINK," + ip } };

            // The bridge is passed as a single object rather than a list, and with a null
            // container.
            TortatiaMessage message = new EntityFacade().Create("SITE_LINK_BRIDGE", bridge, TestDomain.Id, null, TestDomain.Admin());

            Assert.False(message.IsError);
            using (DirectoryEntry created = TestDomain.Entry("CN=BusinessBridge," + ip))
            {
                Assert.Equal("CN=DEFAULTIPSITELINK," + ip, created.Properties["siteLinkList"].Value);
                // The bridge lies outside the test OU, so Dispose would not remove it; it is
                // deleted here, though only when the assertion above passes.
                created.DeleteTree();
            }
        }
    }
}
