/*
 * Checks DeleteObjectManager's report of deleted directory objects. Each test starts from a reset
 * domain in which alice, created in OU=Sales, and bob, created in CN=Users, have been deleted, so
 * both are tombstones. Results come back as typed items mapped from directory attributes or as
 * DataTable rows. The set is limited by an explicit OU list or by the permission OUs of the user
 * the manager runs as. The tests also check that the count matches the rows and that impersonation
 * is off afterwards, even when a domain cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The deleted-objects report (DeleteObjectManager): tombstones under CN=Deleted Objects,
    /// for the whole domain or for objects last seen in given OUs, as report objects or rows.
    /// </summary>
    public class DeletedObjectsTests
    {
        /// <summary>
        /// Matches deleted user objects only, so the deleted OU contents and other classes stay
        /// out.
        /// </summary>
        private const string Filter = "(&(isDeleted=TRUE)(objectClass=user))";
        private readonly Guid sales;
        private readonly Guid alice;
        private readonly Guid bob;

        /// <summary>
        /// Items are filled by property name from the attribute map, and DomainName is filled even
        /// though no attribute maps to it.
        /// </summary>
        public class DeletedItem
        {
            public string Name { get; set; }
            public Guid Guid { get; set; }
            public string LastKnownParent { get; set; }
            public string DomainName { get; set; }
        }

        public DeletedObjectsTests()
        {
            TestDomain.Reset();
            sales = TestDomain.Add("", "OU=Sales", "organizationalUnit");
            alice = TestDomain.AddUser("OU=Sales", "alice", "Alice!Pass1");
            bob = TestDomain.AddUser("CN=Users", "bob", "Bob!Pass1");
            // Deleting alice and bob leaves tombstones for them in the domain.
            TestDomain.Delete("CN=alice,OU=Sales");
            TestDomain.Delete("CN=bob,CN=Users");
        }

        private static Dictionary<string, string> Mapped()
        {
            // Keys are lower-case directory attribute names and values are DeletedItem property
            // names.
            return new Dictionary<string, string> { { "name", "Name" }, { "objectguid", "Guid" }, { "lastknownparent", "LastKnownParent" } };
        }

        [Fact]
        public void TombstonesOfTheDomainAreReported()
        {
            List<DeletedItem> items = new DeleteObjectManager(TestDomain.Id, TestDomain.Admin()).DeletedObjects<DeletedItem>(new List<int> { TestDomain.Id }, Filter, Mapped(), null);

            DeletedItem deletedAlice = items.Single(i => i.Guid == alice);
            // A tombstone's name keeps the original name followed by a newline and "DEL:".
            Assert.StartsWith("alice\nDEL:", deletedAlice.Name);
            // lastKnownParent keeps the OU alice was in, which is what the OU filter below relies
            // on.
            Assert.Equal("OU=Sales," + TestDomain.Dn, deletedAlice.LastKnownParent);
            Assert.Equal("test.local", deletedAlice.DomainName);
            Assert.Contains(items, i => i.Guid == bob);
        }

        [Fact]
        public void OuListKeepsTheObjectsLastSeenThere()
        {
            DeleteObjectManager manager = new DeleteObjectManager(TestDomain.Id, TestDomain.Admin());
            // Passing the Sales GUID keeps only objects last seen in Sales: alice, not bob.
            List<DeletedItem> items = manager.DeletedObjects<DeletedItem>(new List<int> { TestDomain.Id }, Filter, Mapped(), new List<string> { sales.ToString() });

            IUser restricted = new User { UserName = "jdoe", UserGuid = Guid.NewGuid().ToString(), UserPermissionOUs = new List<UserPermissionOU> { new UserPermissionOU { DomainId = TestDomain.Id, Guid = sales.ToString() } } };
            // Here no OU list is passed; the restriction comes from the user's single permission
            // OU, Sales.
            DataTable table = new DeleteObjectManager(TestDomain.Id, restricted).DeletedObjects(new List<int> { TestDomain.Id }, Filter, new Dictionary<string, string> { { "objectguid", "Guid" }, { "name", "Name" } }, new ResultTableMapper());

            Assert.Equal(new[] { alice }, items.Select(i => i.Guid));
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(alice.ToString(), table.Rows[0]["Guid"]);
            // The table gains a "Domain Name" column beside the mapped Guid column.
            Assert.Equal("test.local", table.Rows[0]["Domain Name"]);
            // The manager must not leave impersonation switched on once the report is done.
            Assert.False(restricted.ImpersonationEnabled);
        }

        [Fact]
        public void PermissionOnTheWholeDomainReportsEveryTombstone()
        {
            // The test expects a permission entry with Guid "1" to cover the whole domain, so bob
            // under CN=Users is reported.
            IUser user = new User { UserName = "jdoe", UserGuid = Guid.NewGuid().ToString(), UserPermissionOUs = new List<UserPermissionOU> { new UserPermissionOU { DomainId = TestDomain.Id, Guid = "1" } } };
            DeleteObjectManager manager = new DeleteObjectManager(TestDomain.Id, user);
            DataTable table = manager.DeletedObjects(new List<int> { TestDomain.Id }, Filter, new Dictionary<string, string> { { "objectguid", "Guid" } }, new ResultTableMapper());

            Assert.Contains(table.Rows.Cast<DataRow>(), r => (string)r["Guid"] == bob.ToString());
            // DeletedObjectsCount returns a string, so the row count is compared as text.
            Assert.Equal(manager.DeletedObjectsCount(new List<int> { TestDomain.Id }, Filter), table.Rows.Count.ToString());
        }

        [Fact]
        public void CountOverAnUnreachableDomainFailsAndEndsImpersonation()
        {
            IUser restricted = new User { UserName = "jdoe", UserGuid = Guid.NewGuid().ToString(), UserPermissionOUs = new List<UserPermissionOU> { new UserPermissionOU { DomainId = TestDomain.Id, Guid = sales.ToString() } } };
            // Adds the domain named OTHER from the database, which the test expects cannot be
            // reached.
            List<int> domains = new List<int> { TestDomain.Id, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT DOMAIN_ID FROM DOMAIN WHERE DOMAIN_NAME='OTHER'")) };

            Assert.ThrowsAny<Exception>(() => new DeleteObjectManager(TestDomain.Id, restricted).DeletedObjectsCount(domains, Filter));
            // Impersonation is off again even though the count threw.
            Assert.False(restricted.ImpersonationEnabled);
        }
    }
}
