using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using DalsaTra.Persistance;

namespace Security.Tests
{
    /// <summary>
    /// The service reports of 004 as the tests drive them: a request as the web page leaves it
    /// (REPORTS_FROM_SERVICE with its saved domains and filter parameters) and one tick of a timer
    /// handler of the service.
    /// </summary>
    internal static class ServiceReports
    {
        /// <summary>
        /// Removes the report's earlier requests and result rows; adds a request and returns its id.
        /// </summary>
        public static int Request(int reportId, string code, string userGuid, string scheduled, int[] domains, params string[] filterParameters)
        {
            Clear(code);
            DBAccess.ExecuteNonQuery("INSERT INTO REPORTS_FROM_SERVICE (REPORT_ID, REPORT_CODE, USER_GUID, IS_SCHEDULED, REPORT_STATUS) VALUES (@ID, @C, @U, @S, 'N')",
                new DBParameter("ID", reportId), new DBParameter("C", code), new DBParameter("U", userGuid), new DBParameter("S", scheduled));
            int request = Convert.ToInt32(DBAccess.ExecuteScalar("SELECT MAX(REPORTS_FROM_SERVICE_ID) FROM REPORTS_FROM_SERVICE"));
            foreach (int domain in domains)
            {
                DBAccess.ExecuteNonQuery("INSERT INTO RPT_SERVICE_SAVED_DOMAINS (REPORTS_FROM_SERVICE_ID, DOMAIN_ID, IS_SYNC_COMPLETED) VALUES (@R, @D, 'N')",
                    new DBParameter("R", request), new DBParameter("D", domain));
            }
            foreach (string value in filterParameters)
            {
                DBAccess.ExecuteNonQuery("INSERT INTO REPORT_FILTER_PARAMETERS (FILTER_CONTROL_TYPE) VALUES ('TextBox')");
                DBAccess.ExecuteNonQuery("INSERT INTO RPT_SERVICE_SAVED_FILTER_PARAMS (REPORTS_FROM_SERVICE_ID, FILTER_PARAMETER_ID, PARAM_VALUE, UI_PARAM_VALUE) SELECT @R, MAX(FILTER_PARAMETER_ID), @V, @V FROM REPORT_FILTER_PARAMETERS",
                    new DBParameter("R", request), new DBParameter("V", value));
            }
            return request;
        }

        public static void Clear(string code)
        {
            Database.EnsureCreated();
            foreach (string table in new[] { "RPT_SERVICE_SAVED_DOMAINS", "RPT_SERVICE_SAVED_FILTER_PARAMS" })
            {
                DBAccess.ExecuteNonQuery("DELETE FROM " + table + " WHERE REPORTS_FROM_SERVICE_ID IN (SELECT REPORTS_FROM_SERVICE_ID FROM REPORTS_FROM_SERVICE WHERE REPORT_CODE=@C)", new DBParameter("C", code));
            }
            foreach (string table in new[] { "REPORTS_FROM_SERVICE", "USER_LOGON_REPORTS", "USER_LOGON_HISTORY_REPORT" })
            {
                DBAccess.ExecuteNonQuery("DELETE FROM " + table + " WHERE REPORT_CODE=@C", new DBParameter("C", code));
            }
        }

        /// <summary>
        /// Runs the service's Elapsed handler of a report timer once, as its one-minute tick does.
        /// </summary>
        public static void Tick(string handler)
        {
            Type service = Type.GetType("ADRMBoxSizeNotifier.ADRMBoxSizeNotifier, ADRMBoxSizeNotifier", true);
            service.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(service), new object[] { null, null });
        }

        public static DataTable Rows(string sql, params DBParameter[] parameters)
        {
            return DBAccess.GetDataSet(sql, "ROWS", parameters).Tables["ROWS"];
        }

        /// <summary>
        /// Adds an enabled user with a password and the given attributes below parentDn.
        /// </summary>
        public static void AddUser(string parentDn, string name, params object[] attributeValuePairs)
        {
            TestDomain.Add(parentDn, "CN=" + name, "user", new object[] { "sAMAccountName", name, "userAccountControl", 512, "unicodePwd", Encoding.Unicode.GetBytes("\"Report!Pass1\"") }
                .Concat(attributeValuePairs).ToArray());
        }

        /// <summary>
        /// The directory's time stamp (lastLogon, lastLogonTimestamp) of the given days ago.
        /// </summary>
        public static string DaysAgo(int days)
        {
            return DateTime.UtcNow.AddDays(-days).ToFileTimeUtc().ToString();
        }
    }
}
