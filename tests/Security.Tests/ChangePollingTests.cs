/*
 * Runs the ADChangeNotifierService poll against the domain controller and checks the audit lines
 * and report mail it writes. Each test calls Notifier.Reset first. The polling tests then start a
 * service whose existing changes have already been drained, make directory changes, and poll until
 * the expected lines appear. One test calls the notifier's Utils formatting methods by reflection
 * on a raw LDAP search entry. Another rewrites settings.xml to switch off auditing for users and
 * writes the original text back in finally.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using ADChangeNotifierService;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The change notifier's poll (timer, run, endPollDirectory) against the domain controller,
    /// with the mail going to the mail sink.
    /// </summary>
    public class ChangePollingTests
    {
        private const string Domain = Notifier.Domain;
        /// <summary>
        /// Folder of audit files; right after the service starts it must be missing or empty.
        /// </summary>
        private static readonly string AuditLog = Notifier.AuditLog;
        private static readonly string MailLog = Notifier.MailLog;

        [Fact]
        public void ChangesAfterTheBaselineAreAuditedAndMailedOnce()
        {
            Notifier.Reset();
            // The OU is created before the service starts, so it is part of the baseline and only
            // its later deletion is reported.
            using (DirectoryEntry root = Notifier.Entry(Domain))
            using (DirectoryEntry ou = root.Children.Add("OU=PollGone", "organizationalUnit"))
            {
                ou.CommitChanges();
            }
            // The assertion after this shows that changes made before the start, such as the OU
            // above, produced no audit file.
            Service1 service = Notifier.StartDrained();
            Assert.False(Directory.Exists(AuditLog) && Directory.GetFiles(AuditLog).Length > 0);
            // Only mail written after this offset belongs to this poll.
            long mailLength = TestPaths.Length(MailLog);

            Notifier.CreateUser("polluser");
            using (DirectoryEntry group = Notifier.Entry("CN=Domain Guests,CN=Users," + Domain))
            {
                Notifier.WaitPastAddWindow(group);
                group.Properties["member"].Add("CN=polluser,CN=Users," + Domain);
                group.CommitChanges();
            }
            using (DirectoryEntry ou = Notifier.Entry("OU=PollGone," + Domain))
            {
                ou.DeleteTree();
            }

            // Polling goes on until the output holds a DELETE entry and names both polluser and
            // Domain Guests.
            string[] lines = Notifier.PollForLines(service, t => t.Contains("\tDELETE\t") && t.Contains("polluser") && t.Contains("Domain Guests"));

            // DirSync gives only what changed after the cookie: the header and these three lines.
            Assert.Equal(5, lines.Length);
            // Fields are tab-separated with some left empty; each expected line ends with
            // TEST\System as the account that made the change.
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tADD\t\tuser\t\ttest\.local/CN=Users/CN=polluser\t.*\tTEST\\System$"));
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tMODIFY\t\tgroup\t\ttest\.local/CN=Users/CN=Domain Guests\t.*polluser.*\tTEST\\System$"));
            // The deleted OU is reported under its DEL: name in the Deleted Objects container
            // rather than its old path.
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tDELETE\t\torganizationalUnit\t\tOU=PollGone.*DEL:.*,CN=Deleted Objects,DC=test,DC=local\t"));
            string mail = TestPaths.WaitForWrite(MailLog, mailLength, 10).Substring((int)mailLength);
            // Exactly one MESSAGE FOLLOWS marker past the saved offset shows all three changes
            // went out in a single HTML mail.
            Assert.Equal(1, Regex.Matches(mail, "MESSAGE FOLLOWS").Count);
            Assert.Contains("text/html", mail);
            Assert.Contains("Active Directory Change Report", mail);
            Assert.Contains("CN=polluser,CN=Users,DC=test,DC=local", mail);
        }

        [Fact]
        public void LogonTimesAndTheAccountExpiryOfAChangeAreShown()
        {
            Notifier.Reset();
            Notifier.CreateUser("expiring");
            string dn = "CN=expiring,CN=Users," + Domain;
            // The low 32 bits of this expiry have their high bit set.
            long expires = 0x01DCC00080000000;
            using (DirectoryEntry user = Notifier.Entry(dn))
            {
                // accountExpires is written as a 64-bit file time.
                user.Properties["accountExpires"].Value = expires;
                user.CommitChanges();
            }
            SearchResultEntry entry;
            // Read through System.DirectoryServices.Protocols to get the raw SearchResultEntry
            // that the Utils methods take, with just the three time attributes.
            using (LdapConnection connection = new LdapConnection("127.0.0.1"))
            {
                connection.Credential = new NetworkCredential("Administrator", TestDomain.Password, "TEST");
                SearchRequest request = new SearchRequest(dn, "(objectClass=*)", System.DirectoryServices.Protocols.SearchScope.Base, "lastLogoff", "badPasswordTime", "accountExpires");
                entry = connection.EndSendRequest(connection.BeginSendRequest(request, TimeSpan.FromMinutes(1), PartialResultProcessing.NoPartialResultSupport, null, null)).Entries[0];
            }
            // Utils is reached by reflection on the service's assembly; both methods below get the
            // raw entry together with the DirectoryEntry of the same user.
            object utils = Activator.CreateInstance(typeof(Service1).Assembly.GetType("ADChangeNotifierService.Utils"));
            using (DirectoryEntry user = Notifier.Entry(dn))
            {
                string details = utils.GetType().GetMethod("ChangedDetails").Invoke(utils, new object[] { entry, user }).ToString();
                string html = utils.GetType().GetMethod("SpecialCaseAttr").Invoke(utils, new object[] { entry, user }).ToString();
                // The expected text is the expiry turned into local time by DateTime.FromFileTime
                // and formatted month first.
                string shown = DateTime.FromFileTime(expires).ToString("MM/dd/yyyy HH:mm:ss");
                Assert.Contains("Account Expires: " + shown + ", ", details);
                // For this new user lastLogoff is shown as Never while badPasswordTime stays the
                // raw 0; the HTML shows the same Never and must not mark a changed value.
                Assert.Contains("lastlogoff: Never, ", details);
                Assert.Contains("badpasswordtime: 0, ", details);
                Assert.Contains("<b>Account Expires</b>: " + shown + "<", html);
                Assert.Contains("<b>lastlogoff</b>: Never<", html);
                Assert.DoesNotContain("Value Changed", html);
            }
        }

        [Fact]
        public void AnObjectTypeWhoseAuditIsOffGetsNoLine()
        {
            // The service reads settings.xml from the test base folder, so its original text is
            // kept here and written back in finally.
            string settings = Path.Combine(TestPaths.BaseDir, "settings.xml");
            string sample = File.ReadAllText(settings);
            // The class rule and the container rule add up, so both are turned off for users.
            File.WriteAllText(settings, sample.Replace("<OBJECT_NAME>User</OBJECT_NAME><IS_CRT_ENABLED>Y", "<OBJECT_NAME>User</OBJECT_NAME><IS_CRT_ENABLED>N")
                .Replace("<OBJECT_NAME>Users</OBJECT_NAME><IS_CRT_ENABLED>Y", "<OBJECT_NAME>Users</OBJECT_NAME><IS_CRT_ENABLED>N"));
            try
            {
                Notifier.Reset();
                // The service is started only after the edited settings are in place.
                Service1 service = Notifier.StartDrained();

                Notifier.CreateUser("unaudited");
                using (DirectoryEntry users = Notifier.Entry("CN=Users," + Domain))
                using (DirectoryEntry group = users.Children.Add("CN=auditedgroup", "group"))
                {
                    // A group is created next to the user so there is an audited line to wait for;
                    // once it appears, the user's creation has been polled too.
                    group.CommitChanges();
                }

                string[] lines = Notifier.PollForLines(service, t => t.Contains("auditedgroup"));
                Assert.Contains(lines, l => l.Contains("\tADD\t\tgroup\t\ttest.local/CN=Users/CN=auditedgroup\t"));
                // With auditing off for users, the user's creation leaves no line while the
                // group's creation does.
                Assert.DoesNotContain(lines, l => l.Contains("unaudited"));
            }
            finally
            {
                File.WriteAllText(settings, sample);
            }
        }
    }
}
