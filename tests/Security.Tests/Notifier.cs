using System;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using ADChangeNotifierService;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Drives the change notifier's poll in this process: the directory reset, the baseline drain,
    /// one poll and the audit lines it writes.
    /// </summary>
    internal static class Notifier
    {
        public const string Domain = TestDomain.Dn;
        public static readonly string AuditLog = Path.Combine(TestPaths.BaseDir, "AuditLog");
        public static readonly string MailLog = Path.Combine(TestPaths.Repo, ".run", "smtp", "mail.log");

        public static DirectoryEntry Entry(string dn)
        {
            return TestDomain.Entry(dn);
        }

        public static void CreateUser(string name)
        {
            using (DirectoryEntry users = Entry("CN=Users," + Domain))
            using (DirectoryEntry user = users.Children.Add("CN=" + name, "user"))
            {
                user.Properties["sAMAccountName"].Value = name;
                user.CommitChanges();
            }
        }

        public static void Reset()
        {
            TestDomain.Reset();
            if (Directory.Exists(AuditLog))
            {
                Directory.Delete(AuditLog, true);
            }
        }

        /// <summary>
        /// Starts a service whose first poll drains the baseline.
        /// </summary>
        public static Service1 StartDrained()
        {
            Service1 service = new Service1();
            Poll(service);
            FieldInfo doAudit = typeof(Service1).GetField("doAudit", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(TestPaths.WaitFor(() => (bool)doAudit.GetValue(service), 60));
            return service;
        }

        public static void Poll(Service1 service)
        {
            typeof(Service1).GetMethod("_timer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null, null });
        }

        public static string[] PollForLines(Service1 service, Func<string, bool> until)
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


        /// <summary>
        /// A change within 30 seconds of an object's creation counts as its ADD; on a domain
        /// controller provisioned a moment ago, waits until the object is older than that.
        /// </summary>
        public static void WaitPastAddWindow(DirectoryEntry entry)
        {
            TimeSpan age = DateTime.UtcNow - (DateTime)entry.Properties["whenCreated"].Value;
            if (age.TotalSeconds < 32)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(32) - age);
            }
        }
    }
}
