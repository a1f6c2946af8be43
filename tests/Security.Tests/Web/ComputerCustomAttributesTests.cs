/*
 * Checks the computer custom-attribute grid against rows seeded straight into CUSTOM_ATTRIBUTES.
 * The constructor first clears every "cca" row, then adds twelve computer attributes and one user
 * attribute, and Dispose clears them again after each test. Tests read the grid through Names,
 * which picks the attribute names out of the HTML in page order, and they drive sorting and paging
 * by posting the grid's postback events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// frmComputerCustomAttributes: the custom attributes of the domain's computer class in a
    /// sortable, paged grid (ten rows a page). The domain has twelve, cca01 ... cca12 with minimum
    /// 12 ... 1, and a user attribute that is not listed.
    /// </summary>
    [Collection("Web")]
    public class ComputerCustomAttributesTests : IDisposable
    {
        private readonly WebSite site;

        public ComputerCustomAttributesTests(WebSite site)
        {
            this.site = site;
            Dispose();
            for (int i = 1; i <= 12; i++)
            {
                // i=1 gives cca01 with minimum "12" and i=12 gives cca12 with minimum "01", so
                // name order and minimum order run opposite ways.
                Add("COMPUTER", "cca" + i.ToString("00"), (13 - i).ToString("00"));
            }
            Add("USER", "ccaUser", "01");
        }

        public void Dispose()
        {
            DBAccess.ExecuteNonQuery("DELETE FROM CUSTOM_ATTRIBUTES WHERE ATTR_NAME LIKE 'cca%'");
        }

        private static void Add(string className, string name, string minimum)
        {
            DBAccess.ExecuteNonQuery("INSERT INTO CUSTOM_ATTRIBUTES (DOMAIN_ID, CLASS_NAME, ATTR_NAME, ATTR_DATA_TYPE, MINIMUM, MAXIMUM) VALUES (@ID, @CLASS, @NAME, 'Integer', @MIN, '99')",
                new DBParameter("ID", TestDomain.Id), new DBParameter("CLASS", className), new DBParameter("NAME", name), new DBParameter("MIN", minimum));
        }

        private static List<string> Names(string html)
        {
            // Only cells whose whole text is a "cca" name match, so the other columns are ignored.
            return Regex.Matches(html, "<td>(cca\\w+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void GridListsTheDomainsComputerAttributes()
        {
            Browser browser = site.SignIn();
            string html = browser.Get("frmComputerCustomAttributes.aspx?tmp=" + TestDomain.Id);

            Assert.Equal(Enumerable.Range(1, 10).Select(i => "cca" + i.ToString("00")), Names(html));
            // Twelve records means the user-class row is left out, while the count still covers
            // both pages.
            Assert.Contains("Records: 12 <select name=\"uclDsplayPageSize\"", html);
        }

        [Fact]
        public void SortedColumnStaysWhenPaging()
        {
            Browser browser = site.SignIn();
            browser.Get("frmComputerCustomAttributes.aspx?tmp=" + TestDomain.Id);
            browser.Post(null, new Dictionary<string, string> { { "__EVENTTARGET", "gridCustomAttributes" }, { "__EVENTARGUMENT", "Sort$MINIMUM" } });
            Assert.Equal(new[] { "cca01", "cca02" }, Names(browser.Html).Take(2));

            browser.Post(null, new Dictionary<string, string> { { "__EVENTTARGET", "gridCustomAttributes" }, { "__EVENTARGUMENT", "Page$2" } });

            // Page 2 holds the last two rows of the sort, cca11 and cca12 with minimum 02 and 01,
            // which shows the sort survived the page change.
            Assert.Equal(new[] { "cca11", "cca12" }, Names(browser.Html));
        }

        [Fact]
        public void PageOpenedWithoutSigningInAsksToSignIn()
        {
            // A fresh Browser has no session, so the page must show the sign-in form and no grid
            // data.
            string html = new Browser().Get("frmComputerCustomAttributes.aspx?tmp=" + TestDomain.Id);

            Assert.Contains("txtPassword", html);
            Assert.DoesNotContain("cca01", html);
        }
    }
}
