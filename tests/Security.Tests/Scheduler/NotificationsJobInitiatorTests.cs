/*
 * Creates a user with a fresh password and a mail address under a throwaway OU. It then files a
 * due password expiry notifier for the test domain, fires the notifications handler once and reads
 * the mail log from its earlier length. The random id keeps account names and addresses unique
 * between runs.
 */
using System;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's notifications timer: a due password expiry notifier mails the users of its
    /// domain whose password expires within its days.
    /// </summary>
    public class NotificationsJobInitiatorTests : IDisposable
    {
        private const string Ou = "OU=NotificationsJobInitiatorTests";
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public NotificationsJobInitiatorTests()
        {
            Dispose();
            TestDomain.Add("", Ou, "organizationalUnit");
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
        public void AUserWhosePasswordExpiresSoonIsNotifiedOnce()
        {
            object service = Scheduler.Service();
            // Active Directory takes unicodePwd as the password in double quotes, encoded as
            // UTF-16.
            TestDomain.Add(Ou, "CN=pwd." + id, "user", "sAMAccountName", "pwd." + id, "mail", "pwd." + id + "@test.local",
                "unicodePwd", System.Text.Encoding.Unicode.GetBytes("\"Notify!Pass1\""));
            // Sixty days and a start time one minute ago make the notifier due at the next tick.
            Scheduler.Sql("INSERT INTO PWD_EXPIRY_NOTIFIER (DOMAIN_ID, NO_OF_DAYS, START_TIME, STATUS) VALUES (@D, 60, @T, '0')", "D", TestDomain.Id, "T", DateTime.Now.AddMinutes(-1));
            long mailLength = TestPaths.Length(Notifier.MailLog);

            Scheduler.Tick(service, "_Notifications_Elapsed");

            string mails = Scheduler.Mails(mailLength, "To: pwd." + id + "@test.local");
            Assert.Contains("To: pwd." + id + "@test.local", mails);
            Assert.Contains("The password of your account pwd." + id + " expires on", mails);
            // Afterwards no notifier may remain at STATUS '0' with a start time already passed, so
            // the tick must handle every due one.
            Assert.Equal(0, Convert.ToInt32(Scheduler.Sql("SELECT COUNT(*) FROM PWD_EXPIRY_NOTIFIER WHERE STATUS='0' AND START_TIME<@T", "T", DateTime.Now)));
        }
    }
}
