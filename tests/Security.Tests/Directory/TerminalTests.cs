/*
 * Builds a small OU tree with four users, gives two of them Remote Desktop settings and a third a
 * home folder, then runs TerminalManager's reports over it. xUnit runs each test on its own
 * instance, and the constructor clears any leftover tree first, so every test starts from the same
 * data. Settings go through Terminal, which edits the user through ADsTSUserEx and hands the
 * resulting userParameters bytes to Store. The report tests then compare the users, columns and OU
 * names each report returns against what setup wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using TSUSEREXLib;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Remote Desktop user reports (TerminalManager) over users under OU=TerminalTests whose
    /// Terminal Services settings were made through the user object's ADsTSUserEx: trma (OU
    /// TerminalTests), trmb (OU Branch below it), trmc with only a home folder and trmd with nothing.
    /// Samba refuses writes of userParameters over LDAP, so the value the settings give is stored
    /// through the DC's own database (as SAMR would store it).
    /// </summary>
    public class TerminalTests : IDisposable
    {
        private const string Root = "OU=TerminalTests";
        /// <summary>
        /// Limits every report to users whose sAMAccountName starts with trm, so accounts made by
        /// other tests never appear in the results.
        /// </summary>
        private const string Filter = "(&(objectCategory=person)(sAMAccountName=trm*))";
        /// <summary>
        /// Object GUIDs of the two OUs, passed as strings wherever a report is limited to chosen
        /// OUs.
        /// </summary>
        private readonly Guid root, branch;

        /// <summary>
        /// Target type for the generic reports; each test's column map assigns attribute names to
        /// these properties.
        /// </summary>
        public class TerminalUser
        {
            public string Name { get; set; }
            public int MaxDisconnectionTime { get; set; }
            public int AllowLogon { get; set; }
            public string OU { get; set; }
            public string DomainName { get; set; }
        }

        public TerminalTests()
        {
            Dispose();
            root = TestDomain.Add("", Root, "organizationalUnit");
            branch = TestDomain.Add(Root, "OU=Branch", "organizationalUnit");
            TestDomain.AddUser(Root, "trma", "Terminal!Pass1");
            TestDomain.AddUser("OU=Branch," + Root, "trmb", "Terminal!Pass1");
            TestDomain.AddUser(Root, "trmc", "Terminal!Pass1");
            TestDomain.AddUser(Root, "trmd", "Terminal!Pass1");
            Terminal("CN=trma," + Root, ts =>
            {
                ts.MaxDisconnectionTime = 15;
                ts.MaxIdleTime = 30;
                ts.MaxConnectionTime = 60;
                ts.ReconnectionAction = 1;
                ts.BrokenConnectionAction = 1;
                ts.ConnectClientPrintersAtLogon = 0;
                ts.TerminalServicesProfilePath = @"\\srv\profiles\trma";
                ts.TerminalServicesHomeDirectory = @"\\srv\tshome\trma";
                ts.TerminalServicesHomeDrive = "T:";
                ts.TerminalServicesInitialProgram = @"C:\apps\start.exe";
                ts.TerminalServicesWorkDirectory = @"C:\apps";
            });
            Terminal("CN=trmb,OU=Branch," + Root, ts =>
            {
                ts.MaxDisconnectionTime = 5;
                ts.MaxIdleTime = 30;
                ts.ConnectClientDrivesAtLogon = 0;
                ts.DefaultToMainPrinter = 0;
                ts.AllowLogon = 0;
            });
            // trmc gets only homeDirectory, written over LDAP, and trmd gets nothing; the access
            // report test relies on this difference.
            using (DirectoryEntry trmc = TestDomain.Entry("CN=trmc," + Root + "," + TestDomain.Dn))
            {
                trmc.Properties["homeDirectory"].Value = @"\\srv\home\trmc";
                trmc.CommitChanges();
            }
        }

        public void Dispose()
        {
            // Delete throws when the OU is missing; the exception is swallowed so Dispose works
            // both before setup and after it.
            try
            {
                TestDomain.Delete(Root);
            }
            catch (Exception)
            {
                // Not there.
            }
        }

        /// <summary>
        /// Applies the settings to the entry's NativeObject cast to ADsTSUserEx. It then reads the
        /// userParameters value those settings leave on the same entry, without committing, and
        /// passes the bytes to Store.
        /// </summary>
        private static void Terminal(string dn, Action<ADsTSUserEx> settings)
        {
            using (DirectoryEntry user = TestDomain.Entry(dn + "," + TestDomain.Dn))
            {
                settings((ADsTSUserEx)user.NativeObject);
                Store(dn + "," + TestDomain.Dn, (byte[])user.Properties["userParameters"].Value);
            }
        }

        /// <summary>
        /// Writes userParameters with Samba's Python bindings into the database of the DC that
        /// scripts/dc.sh runs from this repository.
        /// </summary>
        private static void Store(string dn, byte[] value)
        {
            // Python source fed on standard input; it takes the smb.conf path, the DN and the
            // base64 value from its arguments and replaces userParameters with the decoded bytes.
            const string script = "import sys, base64, ldb\n"
                + "from samba.samdb import SamDB\nfrom samba.auth import system_session\nfrom samba.param import LoadParm\n"
                + "lp = LoadParm(); lp.load(sys.argv[1])\n"
                + "db = SamDB(url=lp.samdb_url(), session_info=system_session(), lp=lp)\n"
                + "m = ldb.Message(ldb.Dn(db, sys.argv[2]))\n"
                + "m['userParameters'] = ldb.MessageElement(base64.b64decode(sys.argv[3]), ldb.FLAG_MOD_REPLACE, 'userParameters')\n"
                + "db.modify(m)\n";
            string conf = Path.Combine(TestPaths.Repo, ".run", "dc", "etc", "smb.conf");
            // The dash makes python3 read its program from standard input. The value goes as
            // base64 so its raw bytes survive the command line, and the conf path and DN are
            // quoted so spaces keep each one a single argument.
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "- \"" + conf + "\" \"" + dn + "\" " + Convert.ToBase64String(value))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            using (Process python = Process.Start(info))
            {
                python.StandardInput.Write(script);
                // Closing standard input ends the script text so the interpreter can run it.
                python.StandardInput.Close();
                // Standard error is read to its end before waiting, so a large error output cannot
                // block the child process. A nonzero exit code fails the test and shows that
                // output.
                string error = python.StandardError.ReadToEnd();
                python.WaitForExit();
                Assert.True(python.ExitCode == 0, error);
            }
        }

        private static TerminalManager Manager()
        {
            return new TerminalManager(TestDomain.Id, null, TestDomain.Admin());
        }

        /// <summary>
        /// Maps lowercase attribute names to report column headers; the asserts read cells by these
        /// exact header strings, so both sides must change together.
        /// </summary>
        private static Dictionary<string, string> Columns()
        {
            return new Dictionary<string, string>
            {
                { "objectguid", "Guid" }, { "samaccountname", "Name" }, { "homedirectory", "Home Folder" }, { "homedrive", "Home Drive" },
                { "mstsmaxdisconnectiontime", "Max Disconnection Time" }, { "mstsmaxconnectiontime", "Max Connection Time" }, { "mstsallowlogon", "Allow Logon" },
                { "mstsprofilepath", "Terminal Server Profile Path" }, { "mstshomedirectory", "Terminal Server Home Directory" }, { "mstsinitialprogram", "Terminal Server Intitial Program" },
                { "mstsmaxidletime", "Ideal Session Limit" }, { "mstshomedrive", "Terminal Server Home Drive" }, { "mstsworkdirectory", "Terminal Server Working Directory" },
                { "mstsconnectclientdrives", "Connect client drives" }, { "mstsconnectprinterdrives", "Connect client printers" }, { "mstsreconnectionaction", "Reconnection settings" },
                { "ou", "OU Name" }
            };
        }

        /// <summary>
        /// Each code runs over the whole domain with the given time, and only trma and trmb have
        /// Terminal settings. Where both share a value, the report lists both: both have
        /// MaxIdleTime 30. Where they differ, it lists one, e.g. trma alone for 15, since trmb's
        /// MaxDisconnectionTime is 5.
        /// </summary>
        [Theory]
        [InlineData("RPT_DSCONSSTMBSRPT", 15, "trma")]
        [InlineData("RPT_IDLSSTMBSRPT", 30, "trma,trmb")]
        [InlineData("RPT_ACTSSTMBSRPT", 60, "trma")]
        [InlineData("RPT_SSRECONFRMANYCLTUSRRPT", 0, "trmb")]
        [InlineData("RPT_SSRCONFRMORGCLNTUSRRPT", 0, "trma")]
        [InlineData("RPT_DSCONSSUSRRPT", 0, "trmb")]
        [InlineData("RPT_ENDSSUSRRPT", 0, "trma")]
        [InlineData("RPT_ENBLCLNTDRVATLOGUSR", 0, "trma")]
        [InlineData("RPT_ENBLCLNTPRTATLOG", 0, "trmb")]
        [InlineData("RPT_ENBLMAINPRTATLOGUSR", 0, "trma")]
        public void ReportListsTheUsersWithTheSetting(string reportCode, int time, string expected)
        {
            List<TerminalUser> users = Manager().GetReport<TerminalUser>(reportCode, time, Filter, new Dictionary<string, string> { { "samaccountname", "Name" } });

            Assert.Equal(expected, string.Join(",", users.Select(u => u.Name).OrderBy(n => n)));
        }

        [Fact]
        public void ReportOverOusSearchesBelowThem()
        {
            // Limiting the search to the Branch OU leaves only trmb, although trma in the parent
            // OU also has MaxIdleTime 30.
            List<TerminalUser> users = Manager().GetReport<TerminalUser>("RPT_IDLSSTMBSRPT", 30, Filter, new List<string> { branch.ToString() }, new Dictionary<string, string> { { "samaccountname", "Name" } });

            Assert.Equal(new[] { "trmb" }, users.Select(u => u.Name));
        }

        [Fact]
        public void TerminalReportFillsTheSessionValuesOuAndDomain()
        {
            Dictionary<string, string> mapped = new Dictionary<string, string>
            {
                { "samaccountname", "Name" }, { "maxdisconnectiontime", "MaxDisconnectionTime" }, { "allowlogon", "AllowLogon" }, { "ou", "OU" }, { "domainname", "DomainName" }
            };
            // Over the root OU with time 0, only trmb is listed. OU holds the name of the user's
            // own unit, Branch rather than the root, and DomainName holds the domain's DNS name.
            List<TerminalUser> users = Manager().GetTreminalReport<TerminalUser>(mapped, TestDomain.Id, 0, Filter, new List<string> { root.ToString() }, "RPT_DSCONSSUSRRPT");

            TerminalUser trmb = users.Single();
            Assert.Equal("trmb", trmb.Name);
            Assert.Equal(5, trmb.MaxDisconnectionTime);
            Assert.Equal(0, trmb.AllowLogon);
            Assert.Equal("Branch", trmb.OU);
            Assert.Equal("test.local", trmb.DomainName);
        }

        [Fact]
        public void ReportTableHasARowOfSettingsPerUser()
        {
            // With no OU list the whole domain is searched, so all four trm users come back, with
            // or without settings.
            DataTable table = Manager().GetReportTable("RPT_USERSTERMINALSERV", 0, Filter, null, Columns(), new ResultTableMapper());

            Assert.Equal(new[] { "trma", "trmb", "trmc", "trmd" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));
            DataRow trma = table.Select("Name='trma'")[0];
            Assert.Equal("15", trma["Max Disconnection Time"]);
            Assert.Equal("60", trma["Max Connection Time"]);
            Assert.Equal("30", trma["Ideal Session Limit"]);
            Assert.Equal(@"\\srv\profiles\trma", trma["Terminal Server Profile Path"]);
            Assert.Equal(@"\\srv\tshome\trma", trma["Terminal Server Home Directory"]);
            Assert.Equal("T:", trma["Terminal Server Home Drive"]);
            Assert.Equal(@"C:\apps\start.exe", trma["Terminal Server Intitial Program"]);
            Assert.Equal(@"C:\apps", trma["Terminal Server Working Directory"]);
            // trma never set the client-drives flag yet reports 1 for it, while trmc, with no
            // Terminal settings at all, has DBNull for Max Disconnection Time.
            Assert.Equal("1", trma["Connect client drives"]);
            Assert.Equal("0", trma["Connect client printers"]);
            Assert.Equal("1", trma["Reconnection settings"]);
            Assert.Equal("1", trma["Allow Logon"]);
            Assert.Equal("TerminalTests", trma["OU Name"]);
            Assert.Equal("0", table.Select("Name='trmb'")[0]["Allow Logon"]);
            Assert.Equal(DBNull.Value, table.Select("Name='trmc'")[0]["Max Disconnection Time"]);
        }

        [Fact]
        public void AccessReportKeepsUsersWithTerminalOrHomeSettings()
        {
            DataTable table = Manager().GetReportTable("RPT_USERSTERMINALSERVACC", 0, Filter, new List<string> { root.ToString() }, Columns(), new ResultTableMapper());

            // trmd has neither Terminal settings nor a home folder and is left out; trmc stays in
            // on its homeDirectory alone.
            Assert.Equal(new[] { "trma", "trmb", "trmc" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));
            Assert.Equal(@"\\srv\home\trmc", table.Select("Name='trmc'")[0]["Home Folder"]);
        }

        [Fact]
        public void OuOfAUserNamedSurnameCommaGivenNameIsItsUnit()
        {
            // The cn holds an escaped comma, so the DN has one more comma than it has components.
            // The report must still name Branch as the OU, not a piece of the user's name.
            TestDomain.Add("OU=Branch," + Root, @"CN=Doe\, Jane", "user", "sAMAccountName", "doej");
            Terminal(@"CN=Doe\, Jane,OU=Branch," + Root, ts => ts.MaxIdleTime = 30);

            DataTable table = Manager().GetReportTable("RPT_USERSTERMINALSERV", 0, "(sAMAccountName=doej)", null, Columns(), new ResultTableMapper());
            Assert.Equal("Branch", table.Rows[0]["OU Name"]);
            // The same OU is checked through the second report path, GetTreminalReport over the
            // root OU.
            List<TerminalUser> users = Manager().GetTreminalReport<TerminalUser>(new Dictionary<string, string> { { "samaccountname", "Name" }, { "ou", "OU" } },
                TestDomain.Id, 30, "(sAMAccountName=doej)", new List<string> { root.ToString() }, "RPT_IDLSSTMBSRPT");
            Assert.Equal("Branch", users.Single().OU);
        }
    }
}
