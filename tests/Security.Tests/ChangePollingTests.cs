using System;
using System.DirectoryServices;
using System.IO;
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
        private const string Ldap = "LDAP://127.0.0.1/";
        private const string Domain = "DC=test,DC=local";
        private static readonly string AuditLog = Path.Combine(TestPaths.BaseDir, "AuditLog");
        private static readonly string MailLog = Path.Combine(TestPaths.Repo, ".run", "smtp", "mail.log");

        private static DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry(Ldap + dn, "Administrator@test.local", "Passw0rd!Test");
        }

        private static void CreateUser(string name)
        {
            using (DirectoryEntry users = Entry("CN=Users," + Domain))
            using (DirectoryEntry user = users.Children.Add("CN=" + name, "user"))
            {
                user.Properties["sAMAccountName"].Value = name;
                user.CommitChanges();
            }
        }

        private static void Reset()
        {
            TestPaths.Run("scripts/dc.sh reset");
            if (Directory.Exists(AuditLog))
            {
                Directory.Delete(AuditLog, true);
            }
        }

        /// <summary>
        /// Starts a service whose first poll drains the baseline.
        /// </summary>
        private static Service1 StartDrained()
        {
            Service1 service = new Service1();
            Poll(service);
            FieldInfo doAudit = typeof(Service1).GetField("doAudit", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(TestPaths.WaitFor(() => (bool)doAudit.GetValue(service), 60));
            return service;
        }

        private static void Poll(Service1 service)
        {
            typeof(Service1).GetMethod("_timer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null, null });
        }

        private static string[] PollForLines(Service1 service, Func<string, bool> until)
        {
            Poll(service);
            string text = string.Empty;
            TestPaths.WaitFor(() =>
            {
                string[] files = Directory.Exists(AuditLog) ? Directory.GetFiles(AuditLog) : new string[0];
                text = files.Length == 0 ? string.Empty : File.ReadAllText(files[0]);
                return until(text);
            }, 30);
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void ChangesAfterTheBaselineAreAuditedAndMailedOnce()
        {
            Reset();
            using (DirectoryEntry root = Entry(Domain))
            using (DirectoryEntry ou = root.Children.Add("OU=PollGone", "organizationalUnit"))
            {
                ou.CommitChanges();
            }
            Service1 service = StartDrained();
            Assert.False(Directory.Exists(AuditLog) && Directory.GetFiles(AuditLog).Length > 0);
            long mailLength = TestPaths.Length(MailLog);

            CreateUser("polluser");
            using (DirectoryEntry group = Entry("CN=Domain Guests,CN=Users," + Domain))
            {
                group.Properties["member"].Add("CN=polluser,CN=Users," + Domain);
                group.CommitChanges();
            }
            using (DirectoryEntry ou = Entry("OU=PollGone," + Domain))
            {
                ou.DeleteTree();
            }

            string[] lines = PollForLines(service, t => t.Contains("\tDELETE\t") && t.Contains("polluser") && t.Contains("Domain Guests"));

            // DirSync gives only what changed after the cookie: the header and these three lines.
            Assert.Equal(5, lines.Length);
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tADD\t\tuser\t\ttest\.local/CN=Users/CN=polluser\t.*\tTEST\\System$"));
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tMODIFY\t\tgroup\t\ttest\.local/CN=Users/CN=Domain Guests\t.*polluser.*\tTEST\\System$"));
            Assert.Contains(lines, l => Regex.IsMatch(l, @"\tDELETE\t\torganizationalUnit\t\tOU=PollGone.*DEL:.*,CN=Deleted Objects,DC=test,DC=local\t"));
            string mail = TestPaths.WaitForWrite(MailLog, mailLength, 10).Substring((int)mailLength);
            Assert.Equal(1, Regex.Matches(mail, "MESSAGE FOLLOWS").Count);
            Assert.Contains("text/html", mail);
            Assert.Contains("Active Directory Change Report", mail);
            Assert.Contains("CN=polluser,CN=Users,DC=test,DC=local", mail);
        }

        [Fact]
        public void AnObjectTypeWhoseAuditIsOffGetsNoLine()
        {
            string settings = Path.Combine(TestPaths.BaseDir, "settings.xml");
            string sample = File.ReadAllText(settings);
            // The class rule and the container rule add up, so both are turned off for users.
            File.WriteAllText(settings, sample.Replace("<OBJECT_NAME>User</OBJECT_NAME><IS_CRT_ENABLED>Y", "<OBJECT_NAME>User</OBJECT_NAME><IS_CRT_ENABLED>N")
                .Replace("<OBJECT_NAME>Users</OBJECT_NAME><IS_CRT_ENABLED>Y", "<OBJECT_NAME>Users</OBJECT_NAME><IS_CRT_ENABLED>N"));
            try
            {
                Reset();
                Service1 service = StartDrained();

                CreateUser("unaudited");
                using (DirectoryEntry users = Entry("CN=Users," + Domain))
                using (DirectoryEntry group = users.Children.Add("CN=auditedgroup", "group"))
                {
                    group.CommitChanges();
                }

                string[] lines = PollForLines(service, t => t.Contains("auditedgroup"));
                Assert.Contains(lines, l => l.Contains("\tADD\t\tgroup\t\ttest.local/CN=Users/CN=auditedgroup\t"));
                Assert.DoesNotContain(lines, l => l.Contains("unaudited"));
            }
            finally
            {
                File.WriteAllText(settings, sample);
            }
        }
    }
}
