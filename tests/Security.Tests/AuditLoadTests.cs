using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using ADChangeNotifierService;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The change notifier's load job (timer1, Save, inserting, InsertData) against the SQL
    /// Server stand-in, with SqlConfig.xml as shipped (loading on, database TORTATIA_AD_MANAGER_PRO).
    /// </summary>
    public class AuditLoadTests
    {
        private static readonly string AuditLog = Path.Combine(TestPaths.BaseDir, "AuditLog");
        private static readonly string Completed = Path.Combine(TestPaths.BaseDir, "Completed");

        private static void AddLog(DateTime date, string objectType, string changeType, string path, string details, string modifiedBy)
        {
            // AuditLogger is not public, so it is reached by reflection. Its first argument is the
            // date as text from DateTime.ToString in the current culture.
            typeof(Service1).Assembly.GetType("ADChangeNotifierService.AuditLogger").GetMethod("AddLog")
                .Invoke(null, new object[] { date.ToString(), objectType, changeType, path, details, modifiedBy });
        }

        private static void Load(Service1 service)
        {
            // Calls the private timer handler directly with a null sender and null event
            // arguments, so one load runs at once without a running timer.
            typeof(Service1).GetMethod("timer1_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null, null });
        }

        [Fact]
        public void AuditLinesLandInTheirColumnsAndTheFileMovesOnce()
        {
            Database.EnsureCreated();
            TestPaths.RestoreSample("SqlConfig.xml");
            // Deleting both folders first leaves the earlier runs' logs out of the file checks
            // below, so the Empty and Single assertions see only this run's file.
            foreach (string dir in new[] { AuditLog, Completed })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            DBAccess.ExecuteNonQuery("DELETE FROM ADCN_EVENTS");
            // The time has whole seconds, which the default DateTime.ToString keeps in full, so
            // the exact equality at the first row's CHANGED_DATE_TIME can hold.
            DateTime changed = new DateTime(2026, 3, 4, 15, 6, 7);
            AddLog(changed, "user", "ADD", "test.local/Sales Team/CN=Load User", "description: In Sales, sAMAccountName: load.user, ", "TEST\\System");
            // One minute later than the first line, so ORDER BY CHANGED_DATE_TIME puts this event
            // at index 1.
            AddLog(changed.AddMinutes(1), "groupPolicyContainer GPO Name: Default Domain Policy", "MODIFY", "test.local/CN=Policies/CN={31B2F340-016D-11D2-945F-00C04FB984F9}", "versionnumber: 2, ", "TEST\\Administrator");
            Service1 service = new Service1();

            Load(service);

            DataTable rows = DBAccess.GetDataSet("SELECT * FROM ADCN_EVENTS ORDER BY CHANGED_DATE_TIME").Tables[0];
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(changed, rows.Rows[0]["CHANGED_DATE_TIME"]);
            Assert.Equal("ADD", rows.Rows[0]["CHANGE_TYPE"]);
            Assert.Equal("user", rows.Rows[0]["OBJECT_TYPE"]);
            Assert.Equal("test.local/Sales Team/CN=Load User", rows.Rows[0]["OBJECT_PATH"]);
            Assert.Equal("description: In Sales, sAMAccountName: load.user, ", rows.Rows[0]["CHANGED_ATTRIBUTES"]);
            Assert.Equal("TEST\\System", rows.Rows[0]["MODIFIED_BY"]);
            Assert.Equal("groupPolicyContainer GPO Name: Default Domain Policy", rows.Rows[1]["OBJECT_TYPE"]);
            Assert.Equal("MODIFY", rows.Rows[1]["CHANGE_TYPE"]);
            Assert.Equal("TEST\\Administrator", rows.Rows[1]["MODIFIED_BY"]);
            Assert.Empty(Directory.GetFiles(AuditLog));
            string moved = Path.GetFileName(Assert.Single(Directory.GetFiles(Completed)));
            Assert.Matches(@"^\d\d-\d\d-\d{4}-Time\d\d-\d\d\.log$", moved);

            // The log file now sits in Completed, so this second load must find nothing and leave
            // the count at 2.
            Load(service);

            Assert.Equal(2, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM ADCN_EVENTS")));
            TestPaths.RestoreSample("SqlConfig.xml");
        }
    }
}
