/*
 * Creates, changes and renames a local account on WS01 through ComputerLocalUserAccount, and
 * checks group membership by reading Win32_GroupUser from the WMI data, which the constructor
 * resets.
 */
using System.Linq;
using DalsaTra.ActiveDirectory.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Local accounts of the stand-in's computer WS01 through WinNT paths (ComputerLocalUserAccount).
    /// </summary>
    public class LocalAccountTests
    {
        private readonly ComputerLocalUserAccount accounts = new ComputerLocalUserAccount();

        public LocalAccountTests()
        {
            Wmi.Reset();
        }

        /// <summary>
        /// For GroupComponent Win32_Group.Domain="WS01",Name="Users", splitting on quotes gives
        /// ["Win32_Group.Domain=", "WS01", ",Name=", "Users", ""], so index 3 is the group name.
        /// </summary>
        private static string[] Groups(string user)
        {
            return Wmi.Query("WS01", "SELECT * FROM Win32_GroupUser").Where(l => l["PartComponent"].ToString().EndsWith("Name=\"" + user + "\""))
                .Select(l => l["GroupComponent"].ToString().Split('"')[3]).ToArray();
        }

        [Fact]
        public void ALocalAccountIsCreatedFoundAndChanged()
        {
            // Success comes back as a message key; failure comes back as the error text, as the
            // last test shows.
            Assert.Equal("NON_AD_USER_CREATED_MSG", accounts.CreateLocalComp("WS01", "i11user", "Pa55word!", "made by i11", "Users"));
            Assert.Equal(new[] { "Users" }, Groups("i11user"));

            // The account is found under its name on WS01, so the earlier name is not used.
            Assert.Equal("MODIFIED_SUCESFULY_MSG", accounts.ChangeGroup("WS01", "moved by i11", "i11user", "Users,", "Administrators", "i11admin", "i11earlier"));
            // After the change the account is named i11admin, carries the new description and
            // belongs only to Administrators, so Users was dropped.
            Assert.Equal("moved by i11", Wmi.Query("WS01", "SELECT * FROM Win32_UserAccount WHERE Name='i11admin'").Single()["Description"]);
            Assert.Equal(new[] { "Administrators" }, Groups("i11admin"));

            Assert.Equal("RENAMED_SUCCESSFULLY_MSG", accounts.RenameLocalComp("WS01", "i11admin", "i11final"));
            // Group membership follows the account through the rename.
            Assert.Equal(new[] { "Administrators" }, Groups("i11final"));
        }

        [Fact]
        public void AnUnknownComputerGivesTheErrorText()
        {
            // An unknown computer returns the system's error text instead of a message key.
            Assert.Equal("The network path was not found.", accounts.CreateLocalComp("GHOST", "i11user", "Pa55word!", "", "Users"));
        }
    }
}
