/*
 * Builds a fixed tree of OUs, users and a group under OU=PickerTests and checks what PickerManager
 * returns for the administrator and for a user permitted only OU Sales. It covers the OU table
 * used for binding, tree levels filled one node at a time, flat tables of users and groups, and
 * permission checks. The restricted user must see only the permitted OU, its contents and the
 * chain of parents leading to it. A second OU named Sales and an OU moved after creation check
 * that results follow GUID and current parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Web.UI.WebControls;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.Entities;
using DalsaTra.Filters;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The object picker (PickerManager): the OU table of the OU privileges page, the picker
    /// tables and tree levels, for a user with full rights and for one restricted to OU Sales.
    /// Objects live under OU=PickerTests: Sales (user pkann, group pkteam with member pkann, OU
    /// East), Hidden (users pkhal and pkuser, the restricted user's own account) and Later, with
    /// OU Moved created first and then moved under Later.
    /// </summary>
    public class PickerTests : IDisposable
    {
        private const string Root = "OU=PickerTests";
        private const string Sales = "OU=Sales," + Root;
        private const string UserPassword = "Picker!Pass1";
        /// <summary>
        /// Tree levels hold OUs, users and groups only.
        /// </summary>
        private const string Tree = "(|(objectClass=organizationalUnit)(objectClass=user)(objectClass=group))";
        private readonly Guid root, moved, sales, east, hidden, later, ann, team;
        private readonly IUser restricted;

        public PickerTests()
        {
            // Removes a tree left by an interrupted run before building the new one.
            Dispose();
            root = TestDomain.Add("", Root, "organizationalUnit");
            // Moved is created under the root and moved under Later below, so the OU table must
            // report its current parent.
            moved = TestDomain.Add(Root, "OU=Moved", "organizationalUnit");
            sales = TestDomain.Add(Root, "OU=Sales", "organizationalUnit");
            east = TestDomain.Add(Sales, "OU=East", "organizationalUnit");
            hidden = TestDomain.Add(Root, "OU=Hidden", "organizationalUnit");
            later = TestDomain.Add(Root, "OU=Later", "organizationalUnit");
            using (DirectoryEntry entry = TestDomain.Entry("OU=Moved," + Root + "," + TestDomain.Dn))
            using (DirectoryEntry parent = TestDomain.Entry("OU=Later," + Root + "," + TestDomain.Dn))
            {
                entry.MoveTo(parent);
            }
            ann = TestDomain.AddUser(Sales, "pkann", UserPassword);
            // The group gets pkann as a member, which the tree shows as a child of the group node.
            team = TestDomain.Add(Sales, "CN=pkteam", "group", "sAMAccountName", "pkteam", "member", "CN=pkann," + Sales + "," + TestDomain.Dn);
            TestDomain.AddUser("OU=Hidden," + Root, "pkhal", UserPassword);
            TestDomain.AddUser("OU=Hidden," + Root, "pkuser", UserPassword);
            // The restricted user's permissions name only Sales, by its GUID; its own account
            // pkuser sits in Hidden, outside that OU.
            restricted = new User { UserName = "pkuser", Password = UserPassword, UserDomainName = "test.local", UserGuid = Guid.NewGuid().ToString(), UserPermissionOUs = new List<UserPermissionOU> { new UserPermissionOU { DomainId = TestDomain.Id, Guid = sales.ToString(), Name = "Sales" } } };
        }

        public void Dispose()
        {
            // Any exception is ignored, so Dispose can run before the tree exists.
            try
            {
                TestDomain.Delete(Root);
            }
            catch (Exception)
            {
                // Not there.
            }
        }

        private static DataTable OuTable(IUser user)
        {
            DataTable table = new DataTable();
            table.Columns.Add("OU_GUID", typeof(string));
            table.Columns.Add("PARENT_GUID", typeof(string));
            table.Columns.Add("OU_NAME", typeof(string));
            // The seed row with id 1 is the domain node; GetOUStoBind is given that id, and
            // top-level OUs get it as their parent.
            table.Rows.Add("1", null, "TEST");
            new PickerManager(TestDomain.Id, user).GetOUStoBind(ref table, "1");
            return table;
        }

        private static string Parent(DataTable table, Guid ou)
        {
            // Returns null when the OU is not in the table.
            DataRow[] rows = table.Select("OU_GUID='" + ou + "'");
            return rows.Length == 0 ? null : (string)rows[0]["PARENT_GUID"];
        }

        private static List<string> Level(PickerManager picker, Guid parent)
        {
            // An empty value asks for the top level under the domain; otherwise the node's value
            // is the parent OU's GUID.
            TreeNode node = new TreeNode { Value = parent == Guid.Empty ? "" : parent.ToString() };
            picker.FillTreeView(Tree, new ArrayList { "USER", "GROUP" }, ref node, false, true, false);
            return node.ChildNodes.Cast<TreeNode>().Select(n => n.Text).ToList();
        }

        [Fact]
        public void OuTableHoldsEveryOuUnderItsOwnParent()
        {
            DataTable table = OuTable(TestDomain.Admin());

            Assert.Equal("1", Parent(table, root));
            Assert.Equal(root.ToString(), Parent(table, sales));
            Assert.Equal(sales.ToString(), Parent(table, east));
            Assert.Equal(root.ToString(), Parent(table, hidden));
            // Moved is under Later, where it was moved, not under the root where it was created.
            Assert.Equal(later.ToString(), Parent(table, moved));
            Assert.Equal("Moved", table.Select("OU_GUID='" + moved + "'")[0]["OU_NAME"]);
        }

        [Fact]
        public void OuTableOfARestrictedUserHoldsThePermittedOusAndTheirParents()
        {
            DataTable table = OuTable(restricted);

            Assert.Equal("1", Parent(table, root));
            Assert.Equal(root.ToString(), Parent(table, sales));
            Assert.Null(Parent(table, hidden));
            Assert.Null(Parent(table, later));
            Assert.Null(Parent(table, moved));
            // Three rows: the domain seed row, PickerTests and Sales; East, though inside Sales,
            // is not listed.
            Assert.Equal(3, table.Rows.Count);
        }

        [Fact]
        public void TreeLevelsShowChildrenAndGroupMembers()
        {
            PickerManager picker = new PickerManager(TestDomain.Id, TestDomain.Admin());
            TreeNode node = new TreeNode { Value = sales.ToString() };
            picker.FillTreeView(Tree, new ArrayList { "USER", "GROUP" }, ref node, false, true, false);

            Assert.Equal(new[] { "Hidden", "Later", "Sales" }, Level(picker, root).OrderBy(t => t));
            Assert.Contains("PickerTests", Level(picker, Guid.Empty));
            TreeNode teamNode = node.ChildNodes.Cast<TreeNode>().Single(n => n.Text == "pkteam");
            Assert.Equal(team.ToString(), teamNode.Value);
            // The group node's child is its member, with the user's GUID as its value.
            Assert.Equal(ann.ToString(), teamNode.ChildNodes[0].Value);
            Assert.Equal("pkann", teamNode.ChildNodes[0].Text);
            Assert.Equal("../Resources/Images/group.gif", teamNode.ImageUrl);
            // Child OUs are left empty and marked to load their children when expanded.
            Assert.True(node.ChildNodes.Cast<TreeNode>().Single(n => n.Text == "East").PopulateOnDemand);
        }

        [Fact]
        public void TreeLevelsOfARestrictedUserShowOnlyThePathToPermittedOus()
        {
            PickerManager picker = new PickerManager(TestDomain.Id, restricted);

            Assert.Equal(new[] { "PickerTests" }, Level(picker, Guid.Empty));
            Assert.Equal(new[] { "Sales" }, Level(picker, root));
            // Inside the permitted OU everything shows: the child OU, the user and the group.
            Assert.Equal(new[] { "East", "pkann", "pkteam" }, Level(picker, sales).OrderBy(t => t));
        }

        [Fact]
        public void ARestrictedUserSeesItsOuBehindASameNamedOneAndNoLeavesOfOtherOus()
        {
            // A user straight under the root is a leaf of an OU that is not permitted; the root
            // level below must not list it.
            TestDomain.AddUser(Root, "pkroot", UserPassword);
            // Another OU Sales, not permitted, that the directory finds first.
            while (true)
            {
                // Each pass creates a new unpermitted Sales under Hidden and keeps it only if a
                // subtree search by name returns it first; otherwise it is deleted and created
                // again.
                Guid other = TestDomain.Add("OU=Hidden," + Root, "OU=Sales", "organizationalUnit");
                using (DirectoryEntry entry = TestDomain.Entry(Root + "," + TestDomain.Dn))
                using (DirectorySearcher searcher = new DirectorySearcher(entry, "(&(objectclass=organizationalunit)(|(name=Sales)))"))
                {
                    if (searcher.FindOne().GetDirectoryEntry().Guid == other)
                    {
                        break;
                    }
                }
                TestDomain.Delete("OU=Sales,OU=Hidden," + Root);
            }
            PickerManager picker = new PickerManager(TestDomain.Id, restricted);

            // The permitted Sales is still placed under the root, despite the same-named OU the
            // directory finds first.
            Assert.Equal(root.ToString(), Parent(OuTable(restricted), sales));
            Assert.Equal(new[] { "PickerTests" }, Level(picker, Guid.Empty));
            Assert.Equal(new[] { "Sales" }, Level(picker, root));
        }

        [Fact]
        public void TreeLevelsThroughAControllerNameObjectsByDn()
        {
            DomainController controller = new DomainController { DomainControllerName = "127.0.0.1", UserName = "Administrator", Password = TestDomain.Password, DistinguishedName = TestDomain.Dn };
            // With a controller given, node values are distinguished names instead of GUIDs.
            TreeNode node = new TreeNode { Value = Sales + "," + TestDomain.Dn };
            new PickerManager(TestDomain.Id, restricted).FillTreeView(Tree, new ArrayList { "USER", "GROUP" }, ref node, false, false, false, controller);
            // An empty value again asks for the domain's top level, where the restricted user sees
            // only the root.
            TreeNode top = new TreeNode { Value = "" };
            new PickerManager(TestDomain.Id, restricted).FillTreeView(Tree, new ArrayList { "USER", "GROUP" }, ref top, false, false, false, controller);

            Assert.Equal(new[] { "East", "pkann", "pkteam" }, node.ChildNodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            Assert.Equal("CN=pkann," + Sales + "," + TestDomain.Dn, node.ChildNodes.Cast<TreeNode>().Single(n => n.Text == "pkann").Value);
            Assert.Equal(new[] { "PickerTests" }, top.ChildNodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void SchemaTreeListsClassesByLdapName()
        {
            EntryPathBuilder path = new EntryPathBuilder();
            path.AddAttribute("CN", FilterOperator.Equal, "Schema");
            path.AddAttribute("CN", FilterOperator.Equal, "Configuration");
            TreeNode node = new TreeNode();
            new PickerManager(TestDomain.Id, TestDomain.Admin()).FillTreeView(path, "(&(objectClass=classSchema)(lDAPDisplayName=organizationalUnit))", ref node);

            Assert.Equal("organizationalUnit", node.ChildNodes.Cast<TreeNode>().Single().Text);
            // Schema nodes carry, as their value, a full LDAP path through the controller's
            // address.
            Assert.StartsWith("LDAP://127.0.0.1/CN=Organizational-Unit,CN=Schema,CN=Configuration,", node.ChildNodes[0].Value);
        }

        [Fact]
        public void PickerTablesListUsersAndGroups()
        {
            const string users = "(&(objectCategory=person)(sAMAccountName=pk*))";
            // The administrator sees all three pk users, while the restricted user sees only
            // pkann, not even its own account in Hidden.
            DataTable all = new PickerManager(TestDomain.Id, TestDomain.Admin()).getDataTable(users, new ArrayList { "USER" });
            DataTable permitted = new PickerManager(TestDomain.Id, restricted).getDataTable(users, new ArrayList { "USER" });
            DataTable groups = new PickerManager(TestDomain.Id, restricted).getDataTable("(&(objectClass=group)(sAMAccountName=pk*))", new ArrayList { "GROUP" });
            EntryPathBuilder path = new EntryPathBuilder();
            path.AddAttribute("OU", FilterOperator.Equal, "Sales");
            path.AddAttribute("OU", FilterOperator.Equal, "PickerTests");
            // Path parts are added from the leaf upward, so the search base is
            // OU=Sales,OU=PickerTests; only pkann is a user below it.
            DataTable below = new PickerManager(TestDomain.Id, TestDomain.Admin()).getDataTable(path, "(objectClass=user)");

            Assert.Equal(new[] { "pkann", "pkhal", "pkuser" }, all.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));
            DataRow annRow = permitted.Rows.Cast<DataRow>().Single();
            Assert.Equal(ann.ToString(), annRow["ID"]);
            Assert.Equal("CN=pkann," + Sales + "," + TestDomain.Dn, annRow["Path"]);
            Assert.Equal(team.ToString(), groups.Rows.Cast<DataRow>().Single()["ID"]);
            Assert.Equal(ann.ToString(), below.Rows.Cast<DataRow>().Single()["ID"]);
        }

        [Fact]
        public void DomainGuidAndPermittedOus()
        {
            PickerManager picker = new PickerManager(TestDomain.Id, restricted);
            using (DirectoryEntry domain = TestDomain.Entry(TestDomain.Dn))
            {
                // The domain GUID is compared in its Guid.ToString form.
                Assert.Equal(domain.Guid.ToString(), picker.GetDomainGuid());
            }
            Assert.True(picker.IsOUPermitted(sales.ToString()));
            Assert.False(picker.IsOUPermitted(hidden.ToString()));
            // The administrator is permitted any OU, Hidden included.
            Assert.True(new PickerManager(TestDomain.Id, TestDomain.Admin()).IsOUPermitted(hidden.ToString()));
        }
    }
}
