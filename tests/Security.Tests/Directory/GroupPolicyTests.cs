/*
 * Exercises GPMGMTManager against one GPO container that the constructor writes straight into
 * CN=Policies and links to a new OU. Every operation therefore starts from a known id, display
 * name and extension list. Each test renames, copies, backs up, restores, imports, reports on or
 * filters that GPO. It then checks the outcome in the directory, the backup folder, the written
 * HTML or the audit rows. Dispose runs both before setup and after each test, removing every GPO
 * whose name starts with the class name, the OU and the backup folder.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using ActiveDs;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Group policy (GPMGMTManager over the GPMC stand-in): GPOs renamed, copied, backed up,
    /// restored and imported, their reports, security filtering, Resultant Set of Policy and the
    /// registry values of PowerShell (GPOEDITING_POWERSHELL), each checked in the directory or the
    /// files written. The GPOs are named after this class and linked to an OU of its own.
    /// </summary>
    public class GroupPolicyTests : IDisposable
    {
        private const string Ou = "OU=GroupPolicyTests";
        private const string OuDn = Ou + "," + TestDomain.Dn;
        private const string Policies = "CN=Policies,CN=System";
        private const string Name = "GroupPolicyTests Base";
        private const string Extensions = "[{35378EAC-683F-11D2-A89A-00C04FBBCFA2}{0F6B957E-509E-11D1-A7CC-0000F87571E3}]";
        /// <summary>
        /// Backup folder for this class; it is removed in Dispose so backup listings start empty.
        /// </summary>
        private readonly string backups = Path.Combine(TestPaths.BaseDir, "GroupPolicyTests");
        private readonly string id;
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own manager and its own GPO
        /// id.
        /// </summary>
        private readonly GPMGMTManager manager = new GPMGMTManager(TestDomain.Id, TestDomain.Admin());

        public GroupPolicyTests()
        {
            // Clears what an interrupted earlier run may have left before anything is created.
            Dispose();
            TestDomain.Add("", Ou, "organizationalUnit");
            TestDomain.AddUser(Ou, "gp.user", "GpUser!Pass1");
            TestDomain.Add(Ou, "CN=gp.filter", "group", "sAMAccountName", "gp.filter");
            // Braced upper-case GUID; it is the cn of the container and the id passed to every
            // manager call.
            id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            // The extension list set here is the value that copy, restore and import are later
            // expected to carry.
            TestDomain.Add(Policies, "CN=" + id, "groupPolicyContainer", "displayName", Name, "flags", 0, "versionNumber", 0,
                "gPCFileSysPath", @"\\test.local\SysVol\test.local\Policies\" + id, "gPCUserExtensionNames", Extensions);
            using (DirectoryEntry ou = TestDomain.Entry(OuDn))
            {
                // Linking the GPO to the OU is what puts it into the reports' link list and into
                // the RSoP of gp.user.
                ou.Properties["gPLink"].Value = "[LDAP://cn=" + id + ",cn=policies,cn=system," + TestDomain.Dn + ";0]";
                ou.CommitChanges();
            }
        }

        public void Dispose()
        {
            // The wildcard also catches the renamed, copied and newly created GPOs of the tests.
            foreach (string gpo in Find("GroupPolicyTests*"))
            {
                TestDomain.Delete("CN=" + gpo + "," + Policies);
            }
            // A COMException from the delete is ignored, so Dispose can run before the OU exists,
            // as it does from the constructor.
            try
            {
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            if (Directory.Exists(backups))
            {
                Directory.Delete(backups, true);
            }
        }

        /// <summary>
        /// The ids of the GPOs with the display name (wildcards allowed).
        /// </summary>
        private static List<string> Find(string displayName)
        {
            // The display name goes into the filter as given, which is what lets a trailing * act
            // as a wildcard; the cn read back is the braced GPO id.
            using (DirectoryEntry root = TestDomain.Entry(Policies + "," + TestDomain.Dn))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=groupPolicyContainer)(displayName=" + displayName + "))", new[] { "cn" }))
            {
                return searcher.FindAll().Cast<SearchResult>().Select(r => (string)r.Properties["cn"][0]).ToList();
            }
        }

        private static object Attribute(string gpo, string name)
        {
            using (DirectoryEntry entry = TestDomain.Entry("CN=" + gpo + "," + Policies + "," + TestDomain.Dn))
            {
                // Returns the attribute's value, or null when it is not set.
                return entry.Properties[name].Value;
            }
        }

        private GPMGMT Gpo(string description = null)
        {
            // The description is what BackUp later uses to tell backups of the same GPO apart.
            return new GPMGMT { GPOId = id, GPOName = Name, BackupPath = backups, Description = description };
        }

        private GPOBackup BackUp(string description)
        {
            Assert.False(manager.BackUpGPO(new List<GPMGMT> { Gpo(description) }).IsError);
            // Single throws when two backups share a description, so each call within a test uses
            // a distinct one.
            return manager.GetBackupGPOs(id, backups).Single(b => b.Description == description);
        }

        [Fact]
        public void GpoIsRenamedBackedUpDeletedAndRestored()
        {
            TortatiaMessage renamed = manager.RenameGPO(Gpo(), "GroupPolicyTests Renamed");
            // Renaming changes the display name in place: the same id is found under the new name.
            Assert.Equal(new[] { id }, Find("GroupPolicyTests Renamed"));

            GPOBackup backup = BackUp("before delete");
            Assert.Equal("GroupPolicyTests Renamed", backup.Name);
            Assert.Equal("test.local", backup.Domain);
            Assert.Equal(id, backup.GPOID);

            // Removes the container directly, so the restore has to recreate it from the backup
            // alone.
            TestDomain.Delete("CN=" + id + "," + Policies);
            Assert.Empty(Find("GroupPolicyTests Renamed"));

            // Audit rows are counted before and after, so the check holds whatever earlier tests
            // logged.
            int restores = TestDomain.AuditRows("GPMGMT", "Restore");
            TortatiaMessage restored = manager.RestoreBackupGPOs(new GPMGMT { GPOId = id, GPOName = backup.Name, BackupPath = backups, BackupID = backup.ID });

            Assert.Equal("", renamed.Code);
            Assert.False(restored.IsError);
            Assert.Equal(new[] { id }, Find("GroupPolicyTests Renamed"));
            // The extension list coming back shows the restore used the backup's content.
            Assert.Equal(Extensions, Attribute(id, "gPCUserExtensionNames"));
            Assert.Equal(restores + 1, TestDomain.AuditRows("GPMGMT", "Restore"));
        }

        [Fact]
        public void BackupsAreListedAndDeletedByTheirId()
        {
            GPOBackup first = BackUp("first");
            GPOBackup second = BackUp("second");

            // An empty id lists every backup in the folder; a lower-case id still matches, so the
            // id comparison ignores case.
            Assert.Equal(2, manager.GetBackupGPOs("", backups).Count);
            Assert.Equal(2, manager.GetBackupGPOs(id.ToLowerInvariant(), backups).Count);

            // DeleteBackupGPO identifies the backup by GPO id and backup id, and DeleteBackups by
            // GPO name and backup id. After both, the folder lists nothing, here asked with a null
            // id.
            manager.DeleteBackupGPO(new List<GPMGMT> { new GPMGMT { GPOId = id, BackupID = first.ID, BackupPath = backups } });
            Assert.Equal(new[] { second.ID }, manager.GetBackupGPOs(id, backups).Select(b => b.ID));

            TortatiaMessage deleted = manager.DeleteBackups(new List<GPMGMT> { new GPMGMT { GPOName = Name, BackupID = second.ID, BackupPath = backups } });
            Assert.False(deleted.IsError);
            Assert.Empty(manager.GetBackupGPOs(null, backups));
        }

        [Fact]
        public void CopyAndImportCarryTheSettings()
        {
            TortatiaMessage copied = manager.CopyGPO(Gpo(), "GroupPolicyTests Copy");

            string copy = Find("GroupPolicyTests Copy").Single();
            Assert.False(copied.IsError);
            // The copy is a new container with its own id but the source's extension list.
            Assert.NotEqual(id, copy);
            Assert.Equal(Extensions, Attribute(copy, "gPCUserExtensionNames"));

            // The backup is taken before the live GPO's extension list is cleared and its flags
            // set to 1, so the import must put back both values from the backup.
            GPOBackup backup = BackUp("settings");
            using (DirectoryEntry entry = TestDomain.Entry("CN=" + id + "," + Policies + "," + TestDomain.Dn))
            {
                entry.Properties["gPCUserExtensionNames"].Value = null;
                entry.Properties["flags"].Value = 1;
                entry.CommitChanges();
            }

            TortatiaMessage imported = manager.ImportGpoSetting(new GPMGMT { GPOId = id, GPOName = Name, BackupPath = backups, BackupID = backup.ID });

            Assert.False(imported.IsError);
            Assert.Equal(Extensions, Attribute(id, "gPCUserExtensionNames"));
            // flags comes back as 0 from the backup, replacing the 1 set above.
            Assert.Equal(0, Attribute(id, "flags"));
        }

        [Fact]
        public void ReportsShowTheGpoItsLinkAndItsBackup()
        {
            GPMGMT gpo = Gpo("for the report");
            gpo.FilePathHtml = Path.Combine(TestPaths.BaseDir, "GroupPolicyTests.html");
            // Removing an older report first ensures the file read below is the one ViewSettings
            // wrote.
            File.Delete(gpo.FilePathHtml);
            gpo.BackupID = BackUp("for the report").ID;

            TortatiaMessage viewed = manager.ViewSettings(gpo);

            Assert.Equal("", viewed.Code);
            string file = File.ReadAllText(gpo.FilePathHtml);
            Assert.Contains(Name, file);
            // The HTML lists the OU the constructor linked the GPO to.
            Assert.Contains(OuDn, file);
            Assert.Contains(Extensions, manager.GetGpoSettings(gpo));
            Assert.Contains(id, manager.GetGPOReportHTML(gpo));
            Assert.Contains("for the report", manager.GetBackupReport(gpo));
        }

        [Fact]
        public void PowerShellScriptLinesEditTheDomainsGpos()
        {
            // Shared key and value name; the third script asks for Enabled2, which was never set.
            string key = " -Key 'HKLM\\Software\\Policies\\GroupPolicyTests' -ValueName Enabled";

            // Each script runs on its own GPOEDITING_POWERSHELL. The result is Success when the
            // cmdlet did its work and empty when the value does not exist.
            string set = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "Set-GPRegistryValue -Name '" + Name + "'" + key + " -Type DWord -Value 1" });
            string read = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "Get-GPRegistryValue -Name '" + Name + "'" + key });
            string missing = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "Get-GPRegistryValue -Name '" + Name + "'" + key + "2" });
            string created = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "New-GPO -Name 'GroupPolicyTests New'" });

            Assert.Equal("Success", set);
            Assert.Equal("Success", read);
            Assert.Equal("", missing);
            Assert.Equal("Success", created);
            // New-GPO made a real container, found here by display name and later removed by the
            // wildcard in Dispose.
            Assert.Contains("GroupPolicyTests New", manager.GetGPOReportHTML(new GPMGMT { GPOId = Find("GroupPolicyTests New").Single() }));
        }

        [Fact]
        public void SecurityFilterShowsInThePermissions()
        {
            int audits = TestDomain.AuditRows("GroupPolicyObject", "Update");

            TortatiaMessage message = manager.ApplySecurityFilter(new GPO { GPOID = id, DisplayName = Name }, "CN=gp.filter," + OuDn);

            Assert.False(message.IsError);
            using (DirectoryEntry entry = TestDomain.Entry("CN=" + id + "," + Policies + "," + TestDomain.Dn))
            {
                // ntSecurityDescriptor is read as an ADSI security descriptor so its discretionary
                // ACL can be walked entry by entry.
                IADsAccessControlList acl = (IADsAccessControlList)((SecurityDescriptor)entry.Properties["ntSecurityDescriptor"].Value).DiscretionaryAcl;
                // The filter group's entries carry its trustee name in domain-prefixed form.
                List<IADsAccessControlEntry> filter = acl.Cast<IADsAccessControlEntry>().Where(e => e.Trustee == "TEST\\gp.filter").ToList();
                // The filter must show as an entry with this object type and access mask for the
                // group.
                Assert.Contains(filter, e => e.ObjectType == "{EDACFD8F-FFB3-11D1-B41D-00A0C968F939}" && e.AccessMask == 0x100);
            }
            // Exactly one GroupPolicyObject update is audited for the filter.
            Assert.Equal(audits + 1, TestDomain.AuditRows("GroupPolicyObject", "Update"));
        }

        [Fact]
        public void RsopListsTheGpoLinkedToTheUsersOu()
        {
            string planned = Path.Combine(TestPaths.BaseDir, "GroupPolicyTests.planning.html");
            string logged = Path.Combine(TestPaths.BaseDir, "GroupPolicyTests.logging.html");

            // Both modes run for the same user, each into its own file, so both reports can be
            // checked for the linked GPO.
            TortatiaMessage planning = manager.GetRSOPData(new RSOP { Mode = RSoPMode.Planning, UserName = "gp.user", ComputerName = "", FilePath = planned });
            TortatiaMessage logging = manager.GetRSOPData(new RSOP { Mode = RSoPMode.Logging, UserName = "gp.user", ComputerName = "", FilePath = logged });

            Assert.False(planning.IsError);
            Assert.False(logging.IsError);
            Assert.Contains(Name, File.ReadAllText(planned));
            Assert.Contains(Name, File.ReadAllText(logged));
            // Only the planning report is also expected to name Default Domain Policy.
            Assert.Contains("Default Domain Policy", File.ReadAllText(planned));
        }

        [Fact]
        public void UnknownGpoOrBackupChangesNothing()
        {
            int updates = TestDomain.AuditRows("GPMGMT", "Update");

            // A random braced GUID matches no GPO, so the rename must create nothing.
            manager.RenameGPO(new GPMGMT { GPOId = Guid.NewGuid().ToString("B") }, "GroupPolicyTests Nothing");
            TortatiaMessage restored = manager.RestoreBackupGPOs(new GPMGMT { GPOId = id, GPOName = Name, BackupPath = backups, BackupID = Guid.NewGuid().ToString("B") });

            Assert.Empty(Find("GroupPolicyTests Nothing"));
            // Neither call may add a GPMGMT update audit row; the restore with an unknown backup
            // id reports an error instead.
            Assert.Equal(updates, TestDomain.AuditRows("GPMGMT", "Update"));
            Assert.True(restored.IsError);
        }
    }
}
