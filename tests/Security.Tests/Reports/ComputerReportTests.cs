/*
 * Runs the service's computer reports through their timer handlers against one computer object
 * whose dNSHostName is ws01.test.local, then reads back the rows stored for that computer. The
 * constructor removes any OU left by an earlier run, resets the WMI data and builds the OU with
 * its computer. Run files a report request for the test domain, fires the handler and returns the
 * chosen columns of each row as sorted strings.
 */
using System;
using System.Data;
using System.Linq;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The computer reports of the 004 service, run through the service's timer handlers: each
    /// computer object of the saved domain is read through WMI by its DNS name (the stand-in's
    /// WS01): its registry, installed products and the security of its folders and files.
    /// </summary>
    public class ComputerReportTests : IDisposable
    {
        private const string Ou = "OU=ComputerReportTests";
        private const string Computer = "ws01.test.local";
        private readonly Guid ou;

        public ComputerReportTests()
        {
            // Calling Dispose first clears an OU left behind by a run that stopped before cleaning
            // up.
            Dispose();
            Wmi.Reset();
            ou = TestDomain.Add("", Ou, "organizationalUnit");
            TestDomain.Add(Ou, "CN=CRT-WS01", "computer", "sAMAccountName", "CRT-WS01$", "dNSHostName", Computer);
        }

        public void Dispose()
        {
            // Deleting a missing OU throws COMException, which is ignored so that setup and
            // cleanup both work when nothing is there.
            try
            {
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        private static string[] Run(string handler, int reportId, string code, string table, string columns)
        {
            ServiceReports.Request(reportId, code, "owner", "Y", new[] { TestDomain.Id });
            ServiceReports.Tick(handler);
            // Rows are filtered by domain and DNS name, each row's columns are joined with spaces
            // in the order given, and the strings are sorted so the expected arrays can be written
            // in a fixed order.
            return ServiceReports.Rows("SELECT * FROM " + table + " WHERE DOMAIN_ID=@D AND COMPUTERNAME=@N", new DBParameter("D", TestDomain.Id), new DBParameter("N", Computer))
                .Rows.Cast<DataRow>().Select(r => string.Join(" ", columns.Split(',').Select(c => r[c]))).OrderBy(s => s).ToArray();
        }

        [Theory]
        [InlineData("_ieDetails_Elapsed", 40413, "RPT_IEDETAILS", "IE_DETAILS_REPORT", "11.0.19041.0 TEST")]
        [InlineData("_javaDetails_Elapsed", 40414, "RPT_JAVASETTINGS", "JAVA_DETAILS_REPORT", "1.8 TEST")]
        public void VersionReportListsTheVersionInTheComputersRegistry(string handler, int reportId, string code, string table, string row)
        {
            Assert.Equal(new[] { row }, Run(handler, reportId, code, table, "VERSION,DOMAINNAME"));
        }

        [Fact]
        public void DetailsOfApplicationsListsTheInstalledProducts()
        {
            Assert.Equal(new[] { "7-Zip 22.01 (x64 edition) 22.01.00.0 Igor Pavlov 20240915", "Java 8 Update 351 8.0.3510.10 Oracle Corporation 20241120" },
                Run("_detailsofApplications_Elapsed", 40416, "RPT_LSTAPPSPATCHESDTLS", "DETAILSOF_APPLICATIONS_PATCHES_REPORT", "NAME,VERSION,VENDOR,INSTALLDATE"));
        }

        [Fact]
        public void ListOfApplicationsReplacesTheDomainsRowsAndKeepsTheComputersContainer()
        {
            // The second run's rows replace the first run's.
            Run("_listofApplications_Elapsed", 40415, "RPT_LSTAPPSPATCHES", "LISTOF_APPLICATIONS_PATCHES_REPORT", "NAME");

            string[] rows = Run("_listofApplications_Elapsed", 40415, "RPT_LSTAPPSPATCHES", "LISTOF_APPLICATIONS_PATCHES_REPORT", "NAME,CONTAINERGUID,CREATED_BY");

            // Two rows, not four, show that the rerun replaced the first run's rows; CONTAINERGUID
            // is the OU's GUID from the constructor, and CREATED_BY is the requesting owner.
            Assert.Equal(new[] { "7-Zip 22.01 (x64 edition) " + ou + " owner", "Java 8 Update 351 " + ou + " owner" }, rows);
            // The request's status reads Y once the handler has run.
            Assert.Equal("Y", DBAccess.ExecuteScalar("SELECT REPORT_STATUS FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE='RPT_LSTAPPSPATCHES'"));
        }

        [Fact]
        public void NonInheritableFoldersOrFilesListsTheEntriesOfTheProtectedFolders()
        {
            // c:\users inherits its entry; c:\users\public does not.
            Assert.Equal(new[] { @"c:\users\public BUILTIN\Administrators FullControl Allow False", @"c:\users\public Everyone ReadAndExecute, Synchronize Allow False" },
                Run("_nonInheritableFoldersOrFiles_Elapsed", 40805, "RPT_NONINHFLDRFILES", "SECURITY_STATUS_NTFS_REPORTS", "NAME,TRUSTEE,PERMISSIONS,ACETYPE,INHERITED"));
        }
    }
}
