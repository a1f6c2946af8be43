/*
 * Runs ACL_Delegation, bDelegationOU and ACLManager against a live directory. It grants rights on
 * a test OU, reads back the OU's access-control entries through ADSI and binds as the trustee to
 * see whether writes and password resets really work. Each test starts from a fresh OU with a
 * trustee user and a target user, and Dispose deletes the OU and clears any HttpContext a test
 * set. The owner tests read and change the OU's owner, and the template test removes delegation
 * templates from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using ActiveDs;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Persistance;
using DataClasses.Entities;
using SoldeVik.BEL;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Permissions on directory objects: the delegations of ACL_Delegation and bDelegationOU written
    /// through EntityFacade and ACLManager into the object's security descriptor, read back as ADSI
    /// entries and tried with the trustee's own account; owners; delegation templates.
    /// </summary>
    public class DelegationTests : IDisposable
    {
        private const string Ou = "OU=Delegation";
        private const string OuDn = Ou + "," + TestDomain.Dn;
        /// <summary>
        /// Trustee names are compared with the ACE Trustee strings in DOMAIN\name form.
        /// </summary>
        private const string Trustee = "TEST\\deleg.user";
        private const string TrusteePassword = "Deleg!Pass1";
        private const string UserClass = "{BF967ABA-0DE6-11D0-A285-00AA003049E2}";
        private readonly Guid ou;

        public DelegationTests()
        {
            // Removes an OU a failed earlier run may have left, so the Add below does not collide.
            Dispose();
            ou = TestDomain.Add("", Ou, "organizationalUnit");
            TestDomain.AddUser(Ou, "deleg.user", TrusteePassword);
            TestDomain.AddUser(Ou, "deleg.target", "Target!Pass1");
        }

        public void Dispose()
        {
            // Clears the web context that the password-reset test installs, so later tests run
            // outside a request again.
            HttpContext.Current = null;
            try
            {
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        private List<IADsAccessControlEntry> Aces(string trustee)
        {
            // Reads the whole ACL of the test OU by its GUID and keeps the entries whose trustee
            // string matches exactly.
            IADsAccessControlList acl = new ACLManager(TestDomain.Id, TestDomain.Admin()).GetAllDelegatePermissions(ou.ToString());
            return acl.Cast<IADsAccessControlEntry>().Where(e => e.Trustee == trustee).ToList();
        }

        /// <summary>
        /// Sets the target user's description with the trustee's own account.
        /// </summary>
        private static bool TrusteeCanWrite()
        {
            // Binding with the trustee's own credentials means the directory enforces the
            // trustee's rights, not the admin's.
            using (DirectoryEntry target = new DirectoryEntry("LDAP://127.0.0.1/CN=deleg.target," + OuDn, "deleg.user@test.local", TrusteePassword))
            {
                try
                {
                    target.Properties["description"].Value = "set by the trustee";
                    target.CommitChanges();
                    return true;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// One column, one row per value: the shape the delegation calls take for rights, trustees
        /// and task names.
        /// </summary>
        private static DataTable Table(string column, params string[] values)
        {
            DataTable table = new DataTable();
            table.Columns.Add(column);
            foreach (string value in values)
            {
                table.Rows.Add(value);
            }
            return table;
        }

        [Fact]
        public void ReadWriteOnAnOuIsDelegatedAndRemoved()
        {
            // Without a delegation the trustee must not be able to write, or the checks after
            // granting would prove nothing.
            Assert.False(TrusteeCanWrite());

            TortatiaMessage delegated = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOU(new List<string> { Trustee }, ou.ToString(), "Delegation", Table("RIGHTS", "Read", "Write"));

            Assert.False(delegated.IsError);
            // Read and Write produce two entries, masks 40 and 131092, both inheritable to child
            // objects.
            Assert.Equal(new[] { 40, 131092 }, Aces(Trustee).Select(e => e.AccessMask).OrderBy(m => m));
            Assert.All(Aces(Trustee), e => Assert.Equal((int)ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE, e.AceFlags));
            Assert.True(TrusteeCanWrite());

            // Removal is by trustee and object, so only this trustee's entries should go.
            TortatiaMessage removed = new ACL_Delegation().DeleteADroles(TestDomain.Id, new List<string> { Trustee }, ou.ToString(), "Delegation", TestDomain.Admin());

            Assert.False(removed.IsError);
            Assert.Empty(Aces(Trustee));
            Assert.False(TrusteeCanWrite());
            // Entries for other trustees must survive the removal.
            Assert.NotEmpty(Aces("TEST\\Domain Admins"));
        }

        [Fact]
        public void RemovingRolesFromAMissingObjectIsReported()
        {
            // A random GUID names no object, so the call must report an error instead of
            // succeeding quietly.
            TortatiaMessage removed = new ACL_Delegation().DeleteADroles(TestDomain.Id, new List<string> { Trustee }, Guid.NewGuid().ToString(), "Gone", TestDomain.Admin());

            Assert.True(removed.IsError);
        }

        [Fact]
        public void ChildRightsOnABracedClassIdAreDelegated()
        {
            DataSet attributesAndRights = new DataSet();
            // The class id is given in braces and upper case, the same form as the ObjectType read
            // back from the ACE.
            DataTable attributes = Table("ATTRIBUTES_ID", UserClass);
            attributes.TableName = "ATTRIBUTES";
            DataTable rights = Table("RIGHTS", "Create Child", "Delete Child");
            rights.TableName = "RIGHTS";
            attributesAndRights.Tables.Add(attributes);
            attributesAndRights.Tables.Add(rights);

            TortatiaMessage message = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOU(new List<string> { Trustee }, ou.ToString(), attributesAndRights, "Delegation");

            Assert.False(message.IsError);
            // Each child right gets its own entry scoped to the user class: masks 1 and 2.
            Assert.Equal(new[] { 1, 2 }, Aces(Trustee).Where(e => e.ObjectType == UserClass).Select(e => e.AccessMask).OrderBy(m => m));
        }

        [Fact]
        public void TaskWhoseRightsCannotBeLookedUpIsReportedAndNothingIsWritten()
        {
            // Empties the shared rights map; outside a web request it cannot be loaded again.
            new ACLManager(TestDomain.Id, TestDomain.Admin()).getAllPopupClasses();

            // This call takes the OU's distinguished name, not its GUID.
            TortatiaMessage message = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOUCustomTask(new List<string> { Trustee }, OuDn,
                Table("PERMISSION_NAME", "Read All User Information"), "Delegation");

            Assert.True(message.IsError);
            // With the task's rights unknown, no entry may be written for the trustee.
            Assert.Empty(Aces(Trustee));
        }

        [Fact]
        public void UnknownTrusteeIsReportedAndNothingIsWritten()
        {
            // The ACL size before the call; an all-or-nothing failure must leave it unchanged.
            int before = new ACLManager(TestDomain.Id, TestDomain.Admin()).GetAllDelegatePermissions(ou.ToString()).Cast<object>().Count();

            // One unknown trustee makes the whole call fail, so the known trustee gets nothing
            // either.
            TortatiaMessage message = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOU(new List<string> { Trustee, "TEST\\nobody" }, ou.ToString(), "Delegation", Table("RIGHTS", "Read"));

            Assert.True(message.IsError);
            Assert.Empty(Aces(Trustee));
            Assert.Equal(before, new ACLManager(TestDomain.Id, TestDomain.Admin()).GetAllDelegatePermissions(ou.ToString()).Cast<object>().Count());
        }

        [Fact]
        public void WellKnownTrusteesAreReadAndDelegatedByName()
        {
            // The OU's default ACL is expected to list this well-known group under its NT
            // AUTHORITY name.
            Assert.NotEmpty(Aces("NT AUTHORITY\\Authenticated Users"));

            // The well-known group is passed with no domain prefix and is matched under that bare
            // name below.
            TortatiaMessage delegated = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOU(new List<string> { "Everyone" }, ou.ToString(), "Delegation", Table("RIGHTS", "Read"));

            Assert.False(delegated.IsError);
            Assert.NotEmpty(Aces("Everyone"));
        }

        [Fact]
        public void FullControlIsGrantedToTheTrusteesOfEachObject()
        {
            DataTable applyTo = new DataTable();
            applyTo.Columns.Add("Path");
            applyTo.Columns.Add("Name");
            applyTo.Rows.Add(OuDn, "Delegation");

            // Here trustees are given as directory paths rather than DOMAIN\name, and the objects
            // as Path and Name rows.
            TortatiaMessage message = new ACL_Delegation().DelegateAll(null, applyTo, Table("Path", "CN=deleg.user," + OuDn), TestDomain.Id.ToString(), TestDomain.Admin());

            Assert.False(message.IsError);
            // Full control shows up as one access-allowed entry with mask 0xF01FF.
            Assert.Contains(Aces(Trustee), e => e.AccessMask == 0xF01FF && e.AceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED);
            Assert.True(TrusteeCanWrite());
        }

        [Fact]
        public void ResetPasswordTaskLetsTheTrusteeResetPasswordsInTheOu()
        {
            // A request of the web application at "/" in the test folder, whose cache the rights lookup uses.
            AppDomain.CurrentDomain.SetData(".appDomain", "*");
            AppDomain.CurrentDomain.SetData(".appPath", TestPaths.BaseDir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));

            // The task name must match an entry in the rights map that is loaded through the web
            // cache set up above.
            TortatiaMessage message = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DelegateOUCustomTask(new List<string> { Trustee }, OuDn,
                Table("PERMISSION_NAME", "Reset Userpassword and force password change after next logon"), "Delegation");

            Assert.False(message.IsError);
            List<IADsAccessControlEntry> aces = Aces(Trustee);
            // Both task entries apply only to user objects below the OU, through
            // InheritedObjectType equal to UserClass.
            Assert.Contains(aces, e => e.AccessMask == 256 && e.ObjectType == "{00299570-246D-11D0-A768-00AA006E0529}" && e.InheritedObjectType == UserClass);
            Assert.Contains(aces, e => e.AccessMask == 48 && e.ObjectType == "{BF967A0A-0DE6-11D0-A285-00AA003049E2}" && e.InheritedObjectType == UserClass);
            using (DirectoryEntry target = new DirectoryEntry("LDAP://127.0.0.1/CN=deleg.target," + OuDn, "deleg.user@test.local", TrusteePassword))
            {
                // Invoke throws if the trustee lacks the right, so reaching the end of the block
                // is the pass condition.
                target.Invoke("SetPassword", "Reset!Pass2");
            }
        }

        [Fact]
        public void RolesApplyTheirObjectTypes()
        {
            DataTable roles = new DataTable();
            foreach (string column in new[] { "PERMISSION_TYPE", "PERMISSION_CODE", "PERMISSION_VALUE", "OBJECT_GUID" })
            {
                roles.Columns.Add(column);
            }
            // An OBJECT_GUID of "0" gives no object type; the CT row gives the user class.
            roles.Rows.Add("Allow", "AL", "", "0");
            roles.Rows.Add("Allow", "CT", "", "bf967aba-0de6-11d0-a285-00aa003049e2");
            // For a Deny row the object type comes from PERMISSION_VALUE; it is given in lower
            // case without braces and read back in upper case with braces.
            roles.Rows.Add("Deny", "WR", "77b5b886-944a-11d1-aebd-0000f80367c1", "0");
            DataTable applyTo = new DataTable();
            applyTo.Columns.Add("Path");
            applyTo.Columns.Add("Name");
            applyTo.Rows.Add(OuDn, "Delegation");

            TortatiaMessage message = new ACL_Delegation().DelegateForServerNew(roles, applyTo, Table("Path", Trustee), TestDomain.Id.ToString(), TestDomain.Admin());

            Assert.False(message.IsError);
            List<IADsAccessControlEntry> aces = Aces(Trustee);
            // Create Child is scoped to the user class both as object type and as inherited object
            // type.
            Assert.Contains(aces, e => e.AccessMask == ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CREATE_CHILD && e.ObjectType == UserClass && e.InheritedObjectType == UserClass);
            // A deny with an object type is written as an object-specific access-denied entry.
            Assert.Contains(aces, e => e.AccessMask == ACLManager.ACLRIGHTS._ADS_RIGHT_DS_WRITE_PROP && e.ObjectType == "{77B5B886-944A-11D1-AEBD-0000F80367C1}"
                && e.AceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED_OBJECT);
        }

        [Fact]
        public void OwnerIsReadAndChanged()
        {
            ACLManager manager = new ACLManager(TestDomain.Id, TestDomain.Admin());
            Delegation delegation = new Delegation { ApplyToGuid = ou.ToString(), Owner = Trustee };
            string before = manager.GetOwner(delegation);

            TortatiaMessage message = manager.SetOwner(delegation);

            // A fresh OU is owned by Domain Admins, so the later check shows SetOwner made a real
            // change.
            Assert.Equal("TEST\\Domain Admins", before);
            Assert.False(message.IsError);
            Assert.Equal(Trustee, manager.GetOwner(delegation));
        }

        [Fact]
        public void DeletingTemplatesRemovesTheirRowsOnly()
        {
            Database.EnsureCreated();
            // Two templates, each with one row in every child table, so the check below can see
            // that only one of them went away.
            foreach (string template in new[] { "Helpdesk", "Auditors" })
            {
                DBAccess.ExecuteNonQuery("INSERT INTO OU_DELEGATION_TMPLT (TEMPLATE_DESC) VALUES (@D)", new DBParameter("D", template));
                // MAX right after the insert picks the template just added, assuming no parallel
                // writer.
                object id = DBAccess.ExecuteScalar("SELECT MAX(TEMPLATE_ID) FROM OU_DELEGATION_TMPLT");
                foreach (string table in new[] { "OU_DELEGATION_TMPLT_ATTR", "OU_DELEGATION_TMPLT_OPTIONS", "OU_DELEGATION_TMPLT_PERMS" })
                {
                    DBAccess.ExecuteNonQuery("INSERT INTO " + table + " (TEMPLATE_ID) VALUES (@ID)", new DBParameter("ID", id));
                }
            }
            string[] tables = { "OU_DELEGATION_TMPLT", "OU_DELEGATION_TMPLT_ATTR", "OU_DELEGATION_TMPLT_OPTIONS", "OU_DELEGATION_TMPLT_PERMS" };
            // Loads all four tables in one batch, each result set named after its table;
            // DeleteTemplate is given this DataSet.
            DataSet ds = DBAccess.GetDataSet(string.Join(";", tables.Select(t => "SELECT * FROM " + t)), tables);
            string helpdesk = DBAccess.ExecuteScalar("SELECT MAX(TEMPLATE_ID) FROM OU_DELEGATION_TMPLT WHERE TEMPLATE_DESC='Helpdesk'").ToString();

            string result = new bDelegationOU(TestDomain.Id, TestDomain.Admin()).DeleteTemplate(ds, new List<string> { helpdesk }, new GenericPrincipal(new GenericIdentity("Administrator"), null));

            Assert.Equal("Success", result);
            foreach (string table in tables)
            {
                Assert.Equal(0, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM " + table + " WHERE TEMPLATE_ID=@ID", new DBParameter("ID", helpdesk))));
                // Rows of the other template must remain in every table.
                Assert.NotEqual(0, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM " + table)));
            }
        }
    }
}
