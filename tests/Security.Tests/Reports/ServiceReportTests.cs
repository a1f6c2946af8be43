/*
 * Checks the report pipeline of the service. A request row in REPORTS_FROM_SERVICE with its saved
 * domain rows is picked up by a named timer handler. The handler writes result rows, then sets the
 * request's flags and each domain's IS_SYNC_COMPLETED. The fixture creates an OU with two users
 * whose lastLogonTimestamp is 100 and 2 days old, so a 30-day filter separates them. The last test
 * instead starts the real process with the service script and watches what start-up does to
 * waiting and half-done requests.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The service reports of 004 (ADRMBoxSizeNotifier): a requested report is generated on the
    /// timer tick for each saved domain into its result table and the request marked done;
    /// start-up marks the requests a stopped service left half done as failed.
    /// </summary>
    public class ServiceReportTests : IDisposable
    {
        private const string Ou = "OU=ServiceReportTests";
        /// <summary>
        /// Object GUID returned when the OU is created. The result row must carry it as
        /// CONTAINERGUID.
        /// </summary>
        private readonly Guid ou;

        public ServiceReportTests()
        {
            Dispose();
            ou = TestDomain.Add("", Ou, "organizationalUnit");
            ServiceReports.AddUser(Ou, "sr.stale", "lastLogonTimestamp", ServiceReports.DaysAgo(100));
            ServiceReports.AddUser(Ou, "sr.recent", "lastLogonTimestamp", ServiceReports.DaysAgo(2));
        }

        public void Dispose()
        {
            try
            {
                TestDomain.Delete(Ou);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Id of the domain saved under the name OTHER. Convert accepts whatever numeric type the
        /// scalar comes back as.
        /// </summary>
        private static int OtherDomain()
        {
            return Convert.ToInt32(DBAccess.ExecuteScalar("SELECT DOMAIN_ID FROM DOMAIN WHERE DOMAIN_NAME='OTHER'"));
        }

        [Fact]
        public void TickGeneratesTheScheduledReportForEachSavedDomainAndMarksTheRequestsDone()
        {
            // Two saved domains: the test domain and the configured one whose controller is down.
            string period = "(!(lastLogonTimestamp>=" + ServiceReports.DaysAgo(30) + "))";
            // With a 30-day cut, sr.stale (100 days) matches the filter and sr.recent (2 days)
            // does not.
            int request = ServiceReports.Request(40301, "RPT_INACTUSR", "owner", "Y", new[] { TestDomain.Id, OtherDomain() }, period);
            // A second waiting request for the same code, with its own user and no saved domains.
            // It shows that one tick settles every request of the code, not just the first.
            DBAccess.ExecuteNonQuery("INSERT INTO REPORTS_FROM_SERVICE (REPORT_ID, REPORT_CODE, USER_GUID, IS_SCHEDULED, REPORT_STATUS) VALUES (40301, 'RPT_INACTUSR', 'second', 'Y', 'N')");

            // Dates reach the database as dates, not as text of the service's culture.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE puts the day before the month, so a date sent as culture text would be misread
            // or rejected. The saved culture is restored in finally so later tests keep their own.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                ServiceReports.Tick("_inActiveUsers_Elapsed");
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // Reading only rows under this test's OU keeps other runs and the OTHER domain out.
            // Exactly one row, sr.stale, must match.
            DataTable rows = ServiceReports.Rows("SELECT * FROM USER_LOGON_REPORTS WHERE REPORT_CODE='RPT_INACTUSR' AND OUNAME=@OU", new DBParameter("OU", Ou + "," + TestDomain.Dn));
            DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
            Assert.Equal("sr.stale", row["SAMACCOUNTNAME"]);
            Assert.Equal(ou.ToString(), row["CONTAINERGUID"]);
            Assert.Equal("user", row["OBJECTCLASS"]);
            // The row also records the request's domain, report id, owner and today's creation
            // date.
            Assert.Equal(TestDomain.Id, row["DOMAIN_ID"]);
            Assert.Equal(40301, row["REPORT_ID"]);
            Assert.Equal("owner", row["CREATED_BY"]);
            Assert.Equal(DateTime.Today, ((DateTime)row["CREATED_DATE"]).Date);
            // Every request of the report is claimed and done, each keeping its own user.
            Assert.Equal(new[] { "owner N Y", "second N Y" }, ServiceReports.Rows("SELECT * FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE='RPT_INACTUSR' ORDER BY REPORTS_FROM_SERVICE_ID")
                .Rows.Cast<DataRow>().Select(r => r["USER_GUID"] + " " + r["IS_SCHEDULED"] + " " + r["REPORT_STATUS"]));
            // Both saved domains of the first request end as Y, including OTHER, so a domain that
            // cannot be reached still gets its flag set.
            Assert.Equal(new[] { "Y", "Y" }, ServiceReports.Rows("SELECT IS_SYNC_COMPLETED FROM RPT_SERVICE_SAVED_DOMAINS WHERE REPORTS_FROM_SERVICE_ID=@R", new DBParameter("R", request))
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void TickOfAnUnscheduledReportDoesNothing()
        {
            // IS_SCHEDULED N makes the tick skip this request. Afterwards there are no result
            // rows, status stays N and the sync flag stays N.
            ServiceReports.Request(40307, "RPT_ACTUSR", "owner", "N", new[] { TestDomain.Id });

            ServiceReports.Tick("_activeUsers_Elapsed");

            Assert.Equal(0, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM USER_LOGON_REPORTS WHERE REPORT_CODE='RPT_ACTUSR'")));
            Assert.Equal("N N", ServiceReports.Rows("SELECT * FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE='RPT_ACTUSR'").Rows.Cast<DataRow>()
                .Select(r => r["IS_SCHEDULED"] + " " + r["REPORT_STATUS"]).Single());
            Assert.Equal("N", DBAccess.ExecuteScalar("SELECT IS_SYNC_COMPLETED FROM RPT_SERVICE_SAVED_DOMAINS WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE='RPT_ACTUSR')"));
        }

        [Fact]
        public void ServiceStartedFromTheReadmeCommandMarksHalfDoneReportsFailed()
        {
            // Claimed but never finished, finished, and still waiting.
            ServiceReports.Request(1, "RPT_TSTARTHALF", "owner", "N", new int[0]);
            // The first test shows claiming turns IS_SCHEDULED from Y to N, so the request above,
            // N with status N, looks claimed but unfinished. This one is then marked done by hand.
            ServiceReports.Request(1, "RPT_TSTARTDONE", "owner", "N", new int[0]);
            DBAccess.ExecuteNonQuery("UPDATE REPORTS_FROM_SERVICE SET REPORT_STATUS='Y' WHERE REPORT_CODE='RPT_TSTARTDONE'");
            // Scheduled and not started. Start-up must leave it at N.
            ServiceReports.Request(1, "RPT_TSTARTWAIT", "owner", "Y", new int[0]);
            Func<string, string> status = code => Convert.ToString(DBAccess.ExecuteScalar("SELECT REPORT_STATUS FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@C", new DBParameter("C", code)));

            Assert.Contains("adrm started", TestPaths.Run("scripts/service.sh adrm start"));
            try
            {
                // Polled with a limit of 30 instead of checked once, since the status changes some
                // time after the script returns.
                Assert.True(TestPaths.WaitFor(() => status("RPT_TSTARTHALF") == "F", 30));
            }
            finally
            {
                // Stopped in finally so a failed wait cannot leave the service running for later
                // tests.
                Assert.Contains("adrm stopped", TestPaths.Run("scripts/service.sh adrm stop"));
            }
            Assert.Equal("Y", status("RPT_TSTARTDONE"));
            Assert.Equal("N", status("RPT_TSTARTWAIT"));
        }
    }
}
