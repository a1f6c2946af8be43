/*
 * Tests the change notifier's lookup of who made a change by writing Security-log events into
 * wmi.test.xml, the WMI data file Service1 reads, and then reading Service1.ADEvents or the
 * notifier's output. The constructor gives every test a fresh copy of wmi.xml. AddEvent appends
 * one Win32_NTLogEvent under computer DC1 and saves at once, so each event is on disk before the
 * service is asked.
 */
using System;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.Xml;
using ADChangeNotifierService;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The change notifier's "modified by" lookup: the Security log of the domain controller read
    /// through WMI (GetEvents), here from the WMI stand-in's data file wmi.test.xml.
    /// </summary>
    public class ModifierLookupTests
    {
        private static readonly string WmiFile = Path.Combine(TestPaths.BaseDir, "wmi.test.xml");
        private static readonly string Config = Path.Combine(TestPaths.BaseDir, "config.xml");

        private XmlDocument events;

        /// <summary>
        /// xUnit builds a new instance per test, so each test overwrites wmi.test.xml with the
        /// unchanged wmi.xml and sees none of another test's events.
        /// </summary>
        public ModifierLookupTests()
        {
            events = new XmlDocument();
            events.Load(Path.Combine(TestPaths.BaseDir, "wmi.xml"));
            events.Save(WmiFile);
        }

        /// <summary>
        /// Stores a Security-log event of the domain controller DC1 in the data file.
        /// </summary>
        private void AddEvent(int id, string category, DateTime utc, string user, string message, params string[] insertionStrings)
        {
            XmlElement e = events.CreateElement("Win32_NTLogEvent");
            e.SetAttribute("Logfile", "Security");
            e.SetAttribute("EventCode", id.ToString());
            e.SetAttribute("EventIdentifier", id.ToString());
            e.SetAttribute("CategoryString", category);
            // TimeGenerated is written in the WMI datetime form, with +000 as the offset in
            // minutes from UTC.
            e.SetAttribute("TimeGenerated", utc.ToString("yyyyMMddHHmmss.ffffff") + "+000");
            // A null user leaves the User attribute off, which is the case where the modifier must
            // come from the message text.
            if (user != null)
            {
                e.SetAttribute("User", user);
            }
            XmlElement strings = (XmlElement)e.AppendChild(events.CreateElement("InsertionStrings"));
            foreach (string value in insertionStrings)
            {
                strings.AppendChild(events.CreateElement("v")).InnerText = value;
            }
            e.AppendChild(events.CreateElement("Message")).InnerText = message;
            // Events go only under DC1, so the data file must already hold that Computer element;
            // otherwise SelectSingleNode returns null and the append throws.
            events.SelectSingleNode("/Wmi/Computer[@Name='DC1']").AppendChild(e);
            events.Save(WmiFile);
        }

        private static DateTime WhenChanged(string dn)
        {
            using (DirectoryEntry entry = Notifier.Entry(dn))
            {
                return (DateTime)entry.Properties["whenChanged"].Value;
            }
        }

        [Fact]
        public void GetEventsReadsTheEventsOfTheLastMinutes()
        {
            DateTime now = DateTime.UtcNow;
            AddEvent(4720, "User Account Management", now.AddMinutes(-1), null,
                "A user account was created.\r\n\r\nSubject:\r\n\tAccount Name:\t\tAdministrator\r\n\tAccount Domain:\t\tTEST", "newuser", "TEST");
            AddEvent(4740, "User Account Management", now.AddMinutes(-2), "TEST\\DC1$", "A user account was locked out.", "jdoe", "WS01");
            // Ten minutes back lies outside the window ADEvents reads, so only the first two
            // events are expected.
            AddEvent(4726, "User Account Management", now.AddMinutes(-10), "TEST\\Administrator", "A user account was deleted.", "olduser", "TEST");

            DataTable table = new Service1().ADEvents;

            Assert.Equal(2, table.Rows.Count);
            DataRow created = table.Select("EVENT_CODE='4720'")[0];
            Assert.Equal("newuser", created["USERNAME"]);
            // This event carries no User, so the modifier is taken from the Account Name line of
            // its message.
            Assert.Equal("Administrator", created["MODIFIED_BY"]);
            Assert.Equal(now.AddMinutes(-1).ToLocalTime().ToString("hh mm ss"), created["DATETIME"]);
            DataRow locked = table.Select("EVENT_CODE='4740'")[0];
            // With a User on the event, that value is the modifier, and the second insertion
            // string gives the workstation.
            Assert.Equal("TEST\\DC1$", locked["MODIFIED_BY"]);
            Assert.Equal("WS01", locked["WORKSTN_NAME"]);
        }

        [Fact]
        public void AnAuditedChangeShowsTheModifierOfTheEventAtItsTime()
        {
            Notifier.Reset();
            Service1 service = Notifier.StartDrained();
            // The mail log length is recorded before any change, so only mail written by this test
            // is searched at the end.
            long mailLength = TestPaths.Length(Notifier.MailLog);

            Notifier.CreateUser("wmiuser");
            // The event is stamped with the user's own whenChanged, which ties it to this
            // creation.
            AddEvent(4720, "User Account Management", WhenChanged("CN=wmiuser,CN=Users," + Notifier.Domain), "TEST\\Administrator", "A user account was created.", "wmiuser", "TEST");
            // whenChanged holds whole seconds, so waiting over a second keeps the Guest change at
            // a later time than the user's creation.
            System.Threading.Thread.Sleep(1100);
            using (DirectoryEntry guest = Notifier.Entry("CN=Guest,CN=Users," + Notifier.Domain))
            {
                Notifier.WaitPastAddWindow(guest);
                guest.Properties["description"].Value = "changed by the lockout test";
                guest.CommitChanges();
            }
            AddEvent(4740, "User Account Management", WhenChanged("CN=Guest,CN=Users," + Notifier.Domain), "TEST\\DC1$", "A user account was locked out.", "Guest", "WS01");

            // Polls the service until its output names both the new user and Guest, and returns
            // those lines.
            string[] lines = Notifier.PollForLines(service, t => t.Contains("wmiuser") && t.Contains("CN=Guest"));

            // Each line ends with the modifier, which is the User of the event stamped at that
            // object's change time.
            Assert.Contains(lines, l => l.Contains("\tADD\t\tuser\t\ttest.local/CN=Users/CN=wmiuser\t") && l.EndsWith("\tTEST\\Administrator"));
            Assert.Contains(lines, l => l.Contains("\tMODIFY\t\tuser\t\ttest.local/CN=Users/CN=Guest\t") && l.EndsWith("\tTEST\\DC1$"));
            // Only the text after the recorded length is searched, so earlier mail cannot satisfy
            // the check.
            Assert.Contains("<b>Work station: </b>WS01", TestPaths.WaitForWrite(Notifier.MailLog, mailLength, 10).Substring((int)mailLength));
        }

        [Fact]
        public void AComputerTheStandInLacksGivesNoEventsAndAnErrorEntry()
        {
            string sample = File.ReadAllText(Config);
            string log = Path.Combine(TestPaths.BaseDir, "Logs", "Log_ApplicationLog.log");
            long length = TestPaths.Length(log);
            // Renaming the monitored computer to a host with no data makes the WMI query fail.
            File.WriteAllText(Config, sample.Replace("Name=\"127.0.0.1\"", "Name=\"ghost.test.local\""));
            try
            {
                // The failure yields an empty table and an RPC error entry in the application log,
                // not an exception.
                Assert.Equal(0, new Service1().ADEvents.Rows.Count);
                Assert.Contains("The RPC server is unavailable", TestPaths.WaitForWrite(log, length, 10));
            }
            finally
            {
                // The finally block puts the original config back even when an assertion fails,
                // since other tests read the same file.
                File.WriteAllText(Config, sample);
            }
        }
    }
}
