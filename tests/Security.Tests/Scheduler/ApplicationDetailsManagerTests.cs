/*
 * Fires the scheduler's details handler twice at a faked Monday 09:00, then reads the mail log
 * from its earlier length. It checks the recipient, the domain row and that exactly one details
 * mail went out.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's hourly timer that sends the application's details on Mondays.
    /// </summary>
    public class ApplicationDetailsManagerTests
    {
        [Fact]
        public void TheDetailsAreSentOnceOnAMonday()
        {
            object service = Scheduler.Service();
            int domain = TestDomain.Id;
            DateTime today = DateTime.Today;
            // Days to the next Monday, today included. On a Thursday (4): (1 - 4 + 7) % 7 = 4. On
            // a Monday it is 0, so today is used.
            DateTime monday = today.AddDays(((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7).AddHours(9);
            long mailLength = TestPaths.Length(Notifier.MailLog);

            using (Scheduler.At(monday))
            {
                Scheduler.Tick(service, "_SendApplicationConfigDetails_Elapsed");
                Scheduler.Tick(service, "_SendApplicationConfigDetails_Elapsed");
            }

            string mails = Scheduler.Mails(mailLength, "Subject: Application details of " + Environment.MachineName);
            Assert.Contains("To: scheduler@test.local", mails);
            Assert.Contains("<td>Domain TEST (test.local)</td><td>127.0.0.1 (primary)</td>", mails);
            Assert.Single(Regex.Matches(mails, "Subject: Application details of "));
        }
    }
}
