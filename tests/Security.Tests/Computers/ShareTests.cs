/*
 * Tests ShareOperationManager on the I11Docs share of WS01 in the WMI data reset by the
 * constructor. Share builds a share on C:\Users that gives Administrator one access mask, with an
 * optional operation for Update. Permissions lists the share's access entries as table rows. Tests
 * create, read, search and delete the share, replace and then remove a permission, and tell apart
 * two shares whose names share a prefix. They also check the errors for unknown shares or
 * computers and for permissions that cannot be set.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Shares and their permissions on the stand-in's computer WS01 (ShareOperationManager); the
    /// trustee's SID comes from the test domain.
    /// </summary>
    public class ShareTests
    {
        private readonly ShareOperationManager manager = new ShareOperationManager(TestDomain.Id, TestDomain.Admin());

        public ShareTests()
        {
            Wmi.Reset();
        }

        private ShareObject Share(string accessMask, string operation = null)
        {
            // Administrator is resolved in the test domain, so its entries list the domain as
            // test.
            return new ShareObject { ComputerName = "WS01", ShareName = "I11Docs", ShareFolderPath = @"C:\Users", Description = "Team documents",
                UsersOrGroups = new object[] { "Administrator" }, AccessMask = accessMask, Allow = true, Operation = operation };
        }

        private List<DataRow> Permissions()
        {
            DataTable table = new DataTable();
            // Fails the test if the listing errors.
            Assert.False(manager.GetSharesDeatails(new ShareObject { ComputerName = "WS01", ShareName = "I11Docs" }, ref table).IsError);
            return table.Rows.Cast<DataRow>().ToList();
        }

        [Fact]
        public void AShareIsCreatedWithItsPermissionListedAndDeleted()
        {
            Assert.False(manager.Create(Share("FullControl"), Wmi.Namespace).IsError);

            // The entry for Administrator shows its domain, the access mask name and Allow as its
            // ACE type.
            DataRow ace = Permissions().Single(r => (string)r["User/GroupName"] == "Administrator");
            Assert.Equal("test", ace["Domain"]);
            Assert.Equal("FullControl", ace["Access Mask"]);
            Assert.Equal("Allow", ace["Ace Type"]);
            ShareObject single = manager.GetSingleSharesDeatails("I11Docs", "WS01");
            // Single-share details list Everyone ahead of the account that was granted access, so
            // the new share also holds an Everyone entry.
            Assert.Equal(new object[] { "Everyone", "Administrator" }, single.UsersOrGroups);
            DataTable found = new DataTable();
            Assert.False(manager.SearchSahres(new ShareObject { ComputerName = "WS01", ShareName = "I11" }, ref found).IsError);
            // The search matches on the I11 prefix and joins trustees as domain\name, each
            // followed by a comma and a space; Everyone has an empty domain, hence the leading
            // backslash.
            Assert.Equal(@"\Everyone, test\Administrator, ", found.Rows[0]["User/GroupName"]);

            // The share is deleted by a name in a different letter case, and the delete still
            // succeeds.
            TortatiaMessage deleted = manager.Delete(new List<ShareObject> { new ShareObject { ComputerName = "WS01", ShareName = "i11docs" } }, Wmi.Namespace);
            Assert.False(deleted.IsError);
            Assert.Empty(Wmi.Query("WS01", "SELECT * FROM Win32_Share WHERE Name='I11Docs'"));
        }

        [Fact]
        public void ReplacingAPermissionLeavesOnlyTheNewOneAndRemovingItLeavesNone()
        {
            manager.Create(Share("FullControl"), Wmi.Namespace);

            // ChangePermission replaces Administrator's FullControl entry with Read.
            Assert.False(manager.Update(Share("Read", "ChangePermission"), Wmi.Namespace).IsError);
            Assert.Equal("Read", Permissions().Single(r => (string)r["User/GroupName"] == "Administrator")["Access Mask"]);
            Assert.Equal("Read", manager.GetUserAccessMaskAndACEType("I11Docs", "WS01", "Administrator").AccessMask);

            Assert.False(manager.Update(Share("Read", "RemovePermission"), Wmi.Namespace).IsError);
            // After RemovePermission only the Everyone entry is left.
            Assert.Equal(new[] { "Everyone" }, Permissions().Select(r => (string)r["User/GroupName"]));
        }

        [Fact]
        public void OneShareIsReadByItsExactName()
        {
            manager.Create(Share("FullControl"), Wmi.Namespace);
            ShareObject other = Share("Read");
            other.ShareName = "I11Docs2";
            other.Description = "Other documents";
            manager.Create(other, Wmi.Namespace);

            // I11Docs2 shares the prefix, yet the description names I11Docs and the mask is
            // FullControl rather than I11Docs2's Read, so the lookup keeps to the exact name.
            Assert.Equal("Security settings of I11Docs", manager.GetSingleSharesDeatails("I11Docs", "WS01").Description);
            Assert.Equal("FullControl", manager.GetUserAccessMaskAndACEType("I11Docs", "WS01", "Administrator").AccessMask);
        }

        [Fact]
        public void AnUnknownShareOrComputerGivesAnError()
        {
            TortatiaMessage deleted = manager.Delete(new List<ShareObject> { new ShareObject { ComputerName = "WS01", ShareName = "NoSuchShare" } }, Wmi.Namespace);
            Assert.True(deleted.IsError);
            // Deleting an unknown share passes the reason text through as the Description.
            Assert.Equal("Net Name Not Found", deleted.Description);

            DataTable table = new DataTable();
            TortatiaMessage listed = manager.GetSharesDeatails(new ShareObject { ComputerName = "GHOST", ShareName = "" }, ref table);
            Assert.True(listed.IsError);
            // An unreachable computer gives the RPC error inside the description.
            Assert.Contains("RPC server is unavailable", listed.Description);
        }

        [Fact]
        public void PermissionsThatCannotBeSetGiveAnError()
        {
            // Changing a permission on a share that was never created fails, and so does creating
            // a share with no access mask.
            Assert.True(manager.Update(Share("Read", "ChangePermission"), Wmi.Namespace).IsError);
            Assert.True(manager.Create(Share(null), Wmi.Namespace).IsError);
        }
    }
}
