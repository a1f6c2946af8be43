/*
 * Builds report pages in the database and runs them through LdapProvider against an OU of the test
 * domain holding three users, with a fourth user outside it. Page stores a page code, its LDAP
 * filter and a default layout. Parameters ties that page to the domain, the OU's GUID, the viewer,
 * any filter parameters and the columns ReportHelper.GetReportAttributes resolves for the viewer.
 * Results come back either as a DataTable through ResultTableMapper or as ReportObject rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using MireVo.Reports.ReportBase.Entities;
using MireVo.Reports.ReportBase.Providers;
using MireVo.Reports.ReportBase.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// LDAP reports (LdapProvider through ReportManager): a page's layout and filter from the
    /// database (SECURITY_PAGES, RPT_ATTRIBUTES, USER_CUSTMIZED_ATTR, REPORT_FILTER), run against
    /// the users of an OU of the test domain; the password reports.
    /// </summary>
    public class LdapReportTests : IDisposable
    {
        private const string Ou = "OU=Reports";
        private readonly Guid ou;

        public LdapReportTests()
        {
            Dispose();
            ou = TestDomain.Add("", Ou, "organizationalUnit");
            // unicodePwd takes the password in double quotes, encoded as UTF-16, as Active
            // Directory requires when setting it.
            byte[] password = System.Text.Encoding.Unicode.GetBytes("\"Report!Pass1\"");
            TestDomain.Add(Ou, "CN=r.one", "user", "sAMAccountName", "r.one", "description", "first", "unicodePwd", password);
            TestDomain.Add(Ou, "CN=r.two", "user", "sAMAccountName", "r.two", "description", "second", "unicodePwd", password);
            // pwdLastSet 0 marks the password as expired, and this user has no description, so
            // description filters leave it out.
            TestDomain.Add(Ou, "CN=r.expired", "user", "sAMAccountName", "r.expired", "pwdLastSet", 0);
            // This user sits under CN=Users, outside the reported OU, and must not appear in any
            // result here.
            TestDomain.Add("CN=Users", "CN=r.outside", "user", "sAMAccountName", "r.outside", "description", "outside");
        }

        public void Dispose()
        {
            foreach (string dn in new[] { Ou, "CN=r.outside,CN=Users" })
            {
                try
                {
                    TestDomain.Delete(dn);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
            }
        }

        /// <summary>
        /// A report page with its stored filter and the default layout (USER_GUID '1') of the given
        /// attributes.
        /// </summary>
        private static string Page(string filter, params string[] attributes)
        {
            Database.EnsureCreated();
            // A random suffix gives each call its own page code, so pages from different tests
            // don't collide in the shared database.
            string code = "RPT_T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_PAGES (PAGE_CODE) VALUES (@C)", new DBParameter("C", code));
            object page = DBAccess.ExecuteScalar("SELECT PAGE_ID FROM SECURITY_PAGES WHERE PAGE_CODE=@C", new DBParameter("C", code));
            DBAccess.ExecuteNonQuery("INSERT INTO REPORT_FILTER (REPORT_CODE, FILTER_VALUE) VALUES (@C, @F)", new DBParameter("C", code), new DBParameter("F", filter));
            foreach (string attribute in attributes)
            {
                DBAccess.ExecuteNonQuery("INSERT INTO RPT_ATTRIBUTES (ATTRIBUTE_TEXT, ATTRIBUTE_VALUE, ATTRIBUTE_TARGET) VALUES (@A, @A, 'user')", new DBParameter("A", attribute));
                // MAX(ATTRIBUTE_ID) relies on IDs rising to pick the attribute row just inserted,
                // so attributes are linked in the order given, and that order becomes Column1,
                // Column2 and so on.
                DBAccess.ExecuteNonQuery("INSERT INTO USER_CUSTMIZED_ATTR (ATTRIBUTE_ID, PAGE_ID, USER_GUID) SELECT MAX(ATTRIBUTE_ID), @P, '1' FROM RPT_ATTRIBUTES", new DBParameter("P", page));
            }
            return code;
        }

        private ReportParameters Parameters(string page, IUser user, params string[] filterParameters)
        {
            return new ReportParameters
            {
                Domains = new List<int> { TestDomain.Id }, OUs = new List<string> { ou.ToString() }, PageCode = page, IUser = user,
                FilterParameters = filterParameters.ToList(), ReportAttributes = ReportHelper.GetReportAttributes(page, user, false)
            };
        }

        [Fact]
        public void UsersOfAnOuAreReportedWithThePagesColumns()
        {
            User viewer = (User)TestDomain.Admin();
            // A fresh UserGuid means the viewer has no layout of its own, so the page's default
            // layout applies.
            viewer.UserGuid = Guid.NewGuid().ToString();
            string page = Page("(&(objectCategory=person)(objectClass=user))", "sAMAccountName", "description");

            // The filter parameter (description=*) narrows the page filter and drops r.expired.
            DataTable table = new LdapProvider().GenerateReport(Parameters(page, viewer, "(description=*)"), new DalsaTra.ActiveDirectory.Utils.ResultTableMapper());

            Assert.Equal(new[] { "r.one first", "r.two second" }, table.Rows.Cast<DataRow>().Select(r => r["Column1"] + " " + r["Column2"]).OrderBy(s => s));
        }

        [Fact]
        public void UsersOfAnOuAreReportedAsReportObjects()
        {
            string page = Page("(&(objectCategory=person)(objectClass=user)(description=*))", "sAMAccountName");

            List<ReportObject> rows = new LdapProvider().GenerateReport(Parameters(page, TestDomain.Admin()));

            Assert.Equal(new[] { "r.one", "r.two" }, rows.Select(r => r.Column1.ToString()).OrderBy(s => s));
        }

        [Fact]
        public void AFailedQueryIsNotAnEmptyReport()
        {
            // The filter lacks its closing parenthesis, so the query itself fails.
            string page = Page("(&(objectCategory=person)(objectClass=user)", "sAMAccountName");

            // The error must surface rather than come back as an empty report.
            Assert.ThrowsAny<Exception>(() => new LdapProvider().GenerateReport(Parameters(page, TestDomain.Admin())));
        }

        [Fact]
        public void PasswordReportsSplitExpiredAndSoonToExpireUsers()
        {
            string page = Page("(objectClass=user)", "sAMAccountName");
            Func<string[], IEnumerable<string>> report = p => new LdapProvider().GenerateReport(Parameters(page, TestDomain.Admin(), p), new DalsaTra.ActiveDirectory.Utils.ResultTableMapper())
                .Rows.Cast<DataRow>().Select(r => r["Column1"].ToString()).OrderBy(s => s);

            // passwordexpired selects only r.expired; with soontoexpirepasswords and a day count,
            // the two users whose passwords were just set are expected within 60 days but not
            // within 10.
            Assert.Equal(new[] { "r.expired" }, report(new[] { "passwordexpired" }));
            Assert.Equal(new[] { "r.one", "r.two" }, report(new[] { "soontoexpirepasswords", "60" }));
            Assert.Empty(report(new[] { "soontoexpirepasswords", "10" }));
        }

        [Fact]
        public void UsersOwnLayoutComesBeforeTheDefault()
        {
            string page = Page("(objectClass=user)", "sAMAccountName", "description");
            // A row for USER_GUID 'own' links only the newest attribute, description, to the page.
            DBAccess.ExecuteNonQuery("INSERT INTO USER_CUSTMIZED_ATTR (ATTRIBUTE_ID, PAGE_ID, USER_GUID) SELECT MAX(ATTRIBUTE_ID), PAGE_ID, 'own' FROM RPT_ATTRIBUTES, SECURITY_PAGES WHERE PAGE_CODE=@C GROUP BY PAGE_ID",
                new DBParameter("C", page));

            Dictionary<string, string> own = ReportHelper.GetReportAttributes(page, new User { UserGuid = "own" }, true);
            Dictionary<string, string> other = ReportHelper.GetReportAttributes(page, new User { UserGuid = "other" }, false);

            // With its own layout the user gets only description, as Column1; this call, made with
            // true, also holds objectguid under Guid.
            Assert.Equal("Column1", own["description"]);
            Assert.Equal("Guid", own["objectguid"]);
            // A user with no layout of its own gets the default, with keys lowercased and in
            // stored order.
            Assert.Equal(new[] { "samaccountname", "description" }, other.Keys);
        }
    }
}
