/*
 * Builds an OU pair in the test domain whose inner OU carries a hand-written protected DACL. Each
 * test then files a report request, fires one timer handler of the report service and reads back
 * the rows it wrote to the shared ACL report table for the test domain. The constructor runs
 * Dispose first, so leftovers from a run that died midway are removed before the tree is rebuilt.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The permission reports of the 004 service, run through the service's timer handlers: the
    /// entries of the security descriptors of the objects the saved filter finds, here an OU that
    /// inherits nothing from its parent and grants a group full control, Send As and Allowed To
    /// Authenticate.
    /// </summary>
    public class PermissionReportTests : IDisposable
    {
        private const string Ou = "OU=PermissionReportTests";
        /// <summary>
        /// LDAP filter that matches only the inner OU. The theories pass it as the saved report
        /// filter.
        /// </summary>
        private const string Closed = "(ou=prt.closed)";

        public PermissionReportTests()
        {
            Dispose();
            TestDomain.Add("", Ou, "organizationalUnit");
            TestDomain.Add(Ou, "CN=prt.group", "group", "sAMAccountName", "prt.group");
            SecurityIdentifier group;
            using (System.DirectoryServices.DirectoryEntry entry = TestDomain.Entry("CN=prt.group," + Ou + "," + TestDomain.Dn))
            {
                // The group's SID is read back from the directory because the descriptor below
                // must name the SID it was given on creation.
                group = new SecurityIdentifier((byte[])entry.Properties["objectSid"].Value, 0);
            }
            // In SDDL, D:P makes the DACL protected, so no entry is inherited and every row must
            // report INHERITED False. The first ACE gives GenericAll to the domain SID plus RID
            // 512, which the expected rows name TEST\Domain Admins. The two OA entries grant
            // control access for two extended rights.
            RawSecurityDescriptor sd = new RawSecurityDescriptor("D:P(A;;GA;;;" + group.AccountDomainSid + "-512)(A;;GA;;;" + group + ")(OA;;CR;ab721a54-1e2f-11d0-9819-00aa0040529b;;" + group
                + ")(OA;;CR;68b1d179-0d15-4d4f-ab71-46152e79a7bc;;" + group + ")");
            // GetBinaryForm fills a buffer sized to BinaryLength. The bytes become the new OU's
            // nTSecurityDescriptor.
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            TestDomain.Add(Ou, "OU=prt.closed", "organizationalUnit", "nTSecurityDescriptor", bytes);
        }

        public void Dispose()
        {
            try
            {
                // Deleting the outer OU removes the whole subtree. A COMException, as when nothing
                // exists yet, is swallowed so the constructor's cleanup cannot fail.
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        private static DataRow[] Run(string handler, int reportId, string code, params string[] filterParameters)
        {
            ServiceReports.Request(reportId, code, "owner", "Y", new[] { TestDomain.Id }, filterParameters);
            ServiceReports.Tick(handler);
            // Ordering by TRUSTEE then PERMISSIONS fixes the order the expected strings use. For
            // prt.group, for example, ExtendedRight sorts before GenericAll.
            return ServiceReports.Rows("SELECT * FROM SECURITY_STATUS_ACL_REPORTS WHERE REPORT_CODE=@C AND DOMAIN_ID=@D ORDER BY TRUSTEE, PERMISSIONS", new DBParameter("C", code), new DBParameter("D", TestDomain.Id))
                .Rows.Cast<DataRow>().ToArray();
        }

        [Theory]
        [InlineData("_fullControlPermissionObjects_Elapsed", 40801, "RPT_FULLCTRLPERMOBJ", Closed, "TEST\\Domain Admins GenericAll|TEST\\prt.group GenericAll")]
        [InlineData("_nonInheritableObjects_Elapsed", 40802, "RPT_NONINHOBJ", "(|" + Closed + "(ou=PermissionReportTests))",
            "TEST\\Domain Admins GenericAll|TEST\\prt.group ExtendedRight|TEST\\prt.group ExtendedRight|TEST\\prt.group GenericAll")]
        [InlineData("_listAllPermissionsOfGroup_Elapsed", 40804, "RPT_LSTALLPERMOFGRP", Closed, "TEST\\prt.group ExtendedRight|TEST\\prt.group ExtendedRight|TEST\\prt.group GenericAll", "TEST\\prt.group")]
        [InlineData("_SendAsAndAllowToAuthenticate_Elapsed", 40806, "RPT_SENDASALLOWAUTH", Closed, "TEST\\prt.group Allowed To Authenticate|TEST\\prt.group Send As")]
        public void ReportListsTheEntriesItKeeps(string handler, int reportId, string code, string filter, string entries, string group = null)
        {
            // Only the group report receives the group name, as a second filter parameter.
            DataRow[] rows = Run(handler, reportId, code, group == null ? new[] { filter } : new[] { filter, group });

            // Joining "trustee permissions" with '|' compares count, order and content in one
            // string. ExtendedRight appears twice because each object ACE yields its own row.
            Assert.Equal(entries, string.Join("|", rows.Select(r => r["TRUSTEE"] + " " + r["PERMISSIONS"])));
            Assert.All(rows, r => Assert.Equal("prt.closed Allow False OU=prt.closed," + Ou + "," + TestDomain.Dn,
                r["OBJECTNAME"] + " " + r["ACETYPE"] + " " + r["INHERITED"] + " " + r["DISTINGUISHEDNAME"]));
        }

        [Fact]
        public void AccessControlListOfTheForestListsTheEntriesOfThePartitions()
        {
            DataRow[] rows = Run("_accessControlListOfForest_Elapsed", 40803, "RPT_ACLOFFOREST");

            // The forest report needs no filter and must cover exactly three partitions. Ordering
            // by length gives domain, configuration, schema, because each name ends with the one
            // before it.
            Assert.Equal(new[] { TestDomain.Dn, "CN=Configuration," + TestDomain.Dn, "CN=Schema,CN=Configuration," + TestDomain.Dn },
                rows.Select(r => r["DISTINGUISHEDNAME"].ToString()).Distinct().OrderBy(d => d.Length));
            Assert.Contains(rows, r => r["DISTINGUISHEDNAME"].ToString() == TestDomain.Dn && r["TRUSTEE"].ToString() == "TEST\\Domain Admins");
        }
    }
}
