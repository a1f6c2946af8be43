/*
 * Runs the service's user logon reports through their timer handlers over an OU of five users with
 * different logon data, and checks which users each report stores in USER_LOGON_REPORTS. Run files
 * a request with optional filter parameters, fires the handler and reads the rows for the report
 * code and the OU's distinguished name, sorted by account name. The logon history test instead
 * writes 4624 events for DC1 into wmi.test.xml and reads USER_LOGON_HISTORY_REPORT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The users each user logon report of the 004 service selects, run through the service's
    /// timer handlers: the page's filter narrowed by the request's saved period (logged on since,
    /// or not since, 30 days ago); the logon history from the logon events of the domain
    /// controller's Security log (WMI stand-in).
    /// </summary>
    public class LogonReportRuleTests : IDisposable
    {
        private const string Ou = "OU=LogonReportRuleTests";
        /// <summary>
        /// Since matches a last logon within 30 days and NotSince negates it; these become the
        /// request's saved period.
        /// </summary>
        private static readonly string Since = "(lastLogonTimestamp>=" + ServiceReports.DaysAgo(30) + ")";
        private static readonly string NotSince = "(!" + Since + ")";

        public LogonReportRuleTests()
        {
            // Dispose first removes an OU left by an earlier run.
            Dispose();
            TestDomain.Add("", Ou, "organizationalUnit");
            ServiceReports.AddUser(Ou, "lr.recent", "lastLogonTimestamp", ServiceReports.DaysAgo(2));
            ServiceReports.AddUser(Ou, "lr.stale", "lastLogonTimestamp", ServiceReports.DaysAgo(100), "lastLogon", ServiceReports.DaysAgo(100));
            ServiceReports.AddUser(Ou, "lr.never");
            ServiceReports.AddUser(Ou, "lr.disabled", "lastLogonTimestamp", ServiceReports.DaysAgo(2));
            // logonHours holds one bit per hour of the week in 21 bytes; this value is not all
            // ones, so lr.hours has restricted logon hours.
            ServiceReports.AddUser(Ou, "lr.hours", "lastLogonTimestamp", ServiceReports.DaysAgo(2), "logonHours", Enumerable.Repeat((byte)0x0f, 21).ToArray());
            using (System.DirectoryServices.DirectoryEntry disabled = TestDomain.Entry("CN=lr.disabled," + Ou + "," + TestDomain.Dn))
            {
                // 514 is a normal account (512) with the disabled flag (2) set.
                disabled.Properties["userAccountControl"].Value = 514;
                disabled.CommitChanges();
            }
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

        private static DataTable Run(string handler, int reportId, string code, params string[] filterParameters)
        {
            ServiceReports.Request(reportId, code, "owner", "Y", new[] { TestDomain.Id }, filterParameters);
            ServiceReports.Tick(handler);
            // OUNAME holds the OU's full distinguished name.
            return ServiceReports.Rows("SELECT * FROM USER_LOGON_REPORTS WHERE REPORT_CODE=@C AND OUNAME=@OU ORDER BY SAMACCOUNTNAME",
                new DBParameter("C", code), new DBParameter("OU", Ou + "," + TestDomain.Dn));
        }

        /// <summary>
        /// Recent logons include the disabled user, but active users leave it out; not logged on
        /// since leaves out lr.never, which has no timestamp at all; a null period passes no filter
        /// parameters.
        /// </summary>
        [Theory]
        [InlineData("_recentlyLoggedOnUsers_Elapsed", 40302, "RPT_RCNTLOGONUSR", true, "lr.disabled lr.hours lr.recent")]
        [InlineData("_recentlyNotLoggedOnUsers_Elapsed", 40303, "RPT_RCNTNOTLOGONUSR", false, "lr.stale")]
        [InlineData("_logonHourBasedReport_Elapsed", 40304, "RPT_LOGONHRBSDUSR", null, "lr.hours")]
        [InlineData("_usersNeverLoggedOn_Elapsed", 40305, "RPT_NVRLOGONUSR", null, "lr.never")]
        [InlineData("_activeUsers_Elapsed", 40307, "RPT_ACTUSR", true, "lr.hours lr.recent")]
        public void ReportSelectsItsUsers(string handler, int reportId, string code, bool? loggedOnSince, string users)
        {
            string[] period = loggedOnSince == null ? new string[0] : new[] { loggedOnSince.Value ? Since : NotSince };

            DataTable rows = Run(handler, reportId, code, period);

            Assert.Equal(users, string.Join(" ", rows.Rows.Cast<DataRow>().Select(r => r["SAMACCOUNTNAME"])));
        }

        [Fact]
        public void LastLogonReportsEveryUserWithTheDaysSinceTheLastLogon()
        {
            // Only lr.stale carries lastLogon, and only it gets a day count, 100; users with just
            // lastLogonTimestamp get null, shown as a dash.
            DataTable rows = Run("_lastLogon_Elapsed", 40308, "RPT_LSTLOGONUSR");

            Assert.Equal("lr.disabled - lr.hours - lr.never - lr.recent - lr.stale 100",
                string.Join(" ", rows.Rows.Cast<DataRow>().Select(r => r["SAMACCOUNTNAME"] + " " + (r["NO_OF_DAYS_LOGIN"] is DBNull ? "-" : r["NO_OF_DAYS_LOGIN"].ToString()))));
        }

        [Fact]
        public void LogonHistoryListsTheUserLogonsOfTheControllersSecurityLog()
        {
            // The data file is edited between two Wmi.Reset calls, the second in finally so it
            // runs even when an assertion fails.
            Wmi.Reset();
            try
            {
                string file = Path.Combine(TestPaths.BaseDir, "wmi.test.xml");
                XmlDocument data = new XmlDocument();
                data.Load(file);
                XmlElement dc = (XmlElement)data.SelectSingleNode("/Wmi/Computer[@Name='DC1']");
                LogonEvent(dc, "lr.recent", "WS01", "20250110080000.000000-000");
                LogonEvent(dc, "lr.recent", "WS02", "20250111090000.000000-000");
                // A logon by the machine account WS01$ is added but is not expected in the report.
                LogonEvent(dc, "WS01$", "WS01", "20250111090500.000000-000");
                data.Save(file);

                ServiceReports.Request(40306, "RPT_USR_LOG_HISTORY", "owner", "Y", new[] { TestDomain.Id });
                ServiceReports.Tick("_userLogonHistory_Elapsed");

                DataTable rows = ServiceReports.Rows("SELECT * FROM USER_LOGON_HISTORY_REPORT WHERE REPORT_CODE='RPT_USR_LOG_HISTORY' ORDER BY LOGONTIME");
                // Rows sort by LOGONTIME, so the WS01 logon comes before the WS02 one; DOMAINNAME
                // is the target domain from the event.
                Assert.Equal(new[] { "lr.recent WS01 TEST", "lr.recent WS02 TEST" }, rows.Rows.Cast<DataRow>().Select(r => r["USERNAME"] + " " + r["COMPUTERNAME"] + " " + r["DOMAINNAME"]));
                // LOGONTIME is the event's WMI time, converted the way ManagementDateTimeConverter
                // does it.
                Assert.Equal(ManagementDateTimeConverter.ToDateTime("20250110080000.000000-000"), rows.Rows[0]["LOGONTIME"]);
                Assert.Equal("Y", DBAccess.ExecuteScalar("SELECT REPORT_STATUS FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE='RPT_USR_LOG_HISTORY'"));
            }
            finally
            {
                Wmi.Reset();
            }
        }

        /// <summary>
        /// A successful logon (4624) of the account from the workstation, in the Security log.
        /// </summary>
        private static void LogonEvent(XmlElement computer, string account, string workstation, string time)
        {
            XmlElement logonEvent = computer.OwnerDocument.CreateElement("Win32_NTLogEvent");
            foreach (KeyValuePair<string, string> property in new Dictionary<string, string>
            {
                { "Logfile", "Security" }, { "EventCode", "4624" }, { "EventIdentifier", "4624" }, { "CategoryString", "Logon" }, { "TimeGenerated", time }
            })
            {
                logonEvent.SetAttribute(property.Key, property.Value);
            }
            XmlElement strings = computer.OwnerDocument.CreateElement("InsertionStrings");
            // The values follow the 4624 insertion string layout: the account is the sixth value,
            // its domain the seventh and the workstation the twelfth.
            foreach (string value in new[] { "S-1-5-18", "DC1$", "TEST", "0x3e7", "S-1-5-21-1", account, "TEST", "0x1", "3", "Kerberos", "Kerberos", workstation, "{00000000-0000-0000-0000-000000000000}", "-", "-", "0", "0x0", "-", "10.0.0.5", "49152" })
            {
                strings.AppendChild(computer.OwnerDocument.CreateElement("v")).InnerText = value;
            }
            logonEvent.AppendChild(strings);
            computer.AppendChild(logonEvent);
        }
    }
}
