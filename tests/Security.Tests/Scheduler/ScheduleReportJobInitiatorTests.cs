/*
 * Puts in the database everything one scheduled report needs: a page code, its filter, two chosen
 * attributes, and a weekly schedule with a domain, an extra filter and a recipient. It adds one
 * audit event, then fires the scheduler's minute handler once at a faked 10:21:30. Both the weekly
 * report and the daily audit mail must appear in the mail log past its earlier length, and the
 * schedule time must move forward. The random id keeps names, page codes and addresses distinct
 * across runs.
 */
using System;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's minute timer: the scheduled reports that are due (ScheduleReportValidator)
    /// and, at 10:21, the day's audit report (DailyAuditReportValidator), mailed to the sink.
    /// </summary>
    public class ScheduleReportJobInitiatorTests : IDisposable
    {
        private const string Ou = "OU=ScheduleReportJobInitiatorTests";
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public ScheduleReportJobInitiatorTests()
        {
            Dispose();
            TestDomain.Add("", Ou, "organizationalUnit");
            // The user the report must list. Its description is the text of the second cell
            // expected in the mail.
            TestDomain.Add(Ou, "CN=sched." + id, "user", "sAMAccountName", "sched." + id, "description", "scheduled user");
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

        [Fact]
        public void ADueWeeklyScheduleAndTheDailyAuditAreMailedAtTheTick()
        {
            object service = Scheduler.Service();
            string page = "RPT_SCHED" + id;
            Scheduler.Sql("INSERT INTO SECURITY_PAGES (PAGE_CODE, PAGE_DESC) VALUES (@C, @D)", "C", page, "D", "Users of " + id);
            Scheduler.Sql("INSERT INTO REPORT_FILTER (REPORT_CODE, FILTER_VALUE) VALUES (@C, '(&(objectCategory=person)(objectClass=user))')", "C", page);
            foreach (string attribute in new[] { "sAMAccountName", "description" })
            {
                Scheduler.Sql("INSERT INTO RPT_ATTRIBUTES (ATTRIBUTE_TEXT, ATTRIBUTE_VALUE) VALUES (@T, @A)", "T", "Header " + attribute, "A", attribute);
                // MAX(ATTRIBUTE_ID) relies on the attribute just inserted having the highest id.
                // It is linked to the new page for user '1'.
                Scheduler.Sql("INSERT INTO USER_CUSTMIZED_ATTR (ATTRIBUTE_ID, PAGE_ID, USER_GUID) SELECT MAX(ATTRIBUTE_ID), (SELECT PAGE_ID FROM SECURITY_PAGES WHERE PAGE_CODE=@C), '1' FROM RPT_ATTRIBUTES", "C", page);
            }
            // 'Wly' is the weekly frequency this test's name and expected step depend on.
            Scheduler.Sql("INSERT INTO SCHEDULE_SETTINGS (SCHEDULE_NAME, FREQUENCY_TYPE) VALUES (@N, 'Wly')", "N", "Weekly " + id);
            int schedule = Convert.ToInt32(Scheduler.Sql("SELECT SCHEDULE_ID FROM SCHEDULE_SETTINGS WHERE SCHEDULE_NAME=@N", "N", "Weekly " + id));
            Scheduler.Sql("INSERT INTO SCHEDULE_REPORTS (SCHEDULE_ID, PAGE_CODE) VALUES (@S, @C)", "S", schedule, "C", page);
            Scheduler.Sql("INSERT INTO SCHEDULE_DOMAINS (SCHEDULE_ID, DOMAIN_ID) VALUES (@S, @D)", "S", schedule, "D", TestDomain.Id);
            // The schedule's own filter selects only this run's user, so only sched.id is expected
            // in the mail.
            Scheduler.Sql("INSERT INTO SCHEDULE_FILTERS (SCHEDULE_ID, PAGE_CODE, PARAM_VALUE) VALUES (@S, @C, @F)", "S", schedule, "C", page, "F", "(sAMAccountName=sched." + id + ")");
            Scheduler.Sql("INSERT INTO RPT_USERS (SCHEDULE_ID, MAIL_ID) VALUES (@S, @M)", "S", schedule, "M", "reports." + id + "@test.local");
            long mailLength = TestPaths.Length(Notifier.MailLog);

            // The zone's offset is whole minutes, so the clock reads 10:21:30 give or take 30 s.
            using (Scheduler.At(DateTime.Today.AddHours(10).AddMinutes(21).AddSeconds(30)))
            {
                DateTime now = DateTime.Now;
                // Last due eight days ago: the tick sends it once and moves it past now.
                DateTime due = now.AddDays(-8).AddMinutes(-1);
                Scheduler.Sql("INSERT INTO RPT_SHCEDULER_SETTINGS (SCHEDULE_ID, STATUS, SCHEDULE_TIME, LAST_UPDATE_BY) VALUES (@S, 'T', @T, 'owner')", "S", schedule, "T", due);
                // Stamped now so it falls in today's audit report. Its object path is also the
                // text handed to Mails below.
                Scheduler.Sql("INSERT INTO ADCN_EVENTS (CHANGED_DATE_TIME, CHANGE_TYPE, OBJECT_TYPE, OBJECT_PATH, CHANGED_ATTRIBUTES, MODIFIED_BY) VALUES (@T, 'Modified', 'user', @P, 'description', 'TEST\\Administrator')",
                    "T", now, "P", "CN=audit." + id + ",DC=test,DC=local");

                Scheduler.Tick(service, "_timer_Elapsed");

                string mails = Scheduler.Mails(mailLength, "CN=audit." + id);
                Assert.Contains("To: reports." + id + "@test.local", mails);
                Assert.Contains("Subject: Weekly " + id, mails);
                Assert.Contains("<td>sched." + id + "</td><td>scheduled user</td>", mails);
                Assert.Contains("<th>Header description</th>", mails);
                Assert.Contains("Subject: Active Directory Daily Audit Report", mails);
                // One weekly step from due still lands one day in the past, so the time must move
                // two weeks to due + 14 days, the first weekly slot after now. One second of
                // tolerance allows for the precision of the stored time.
                Assert.Equal(due.AddDays(14), Convert.ToDateTime(Scheduler.Sql("SELECT SCHEDULE_TIME FROM RPT_SHCEDULER_SETTINGS WHERE SCHEDULE_ID=@S", "S", schedule)), TimeSpan.FromSeconds(1));
            }
        }
    }
}
