/*
 * Checks the dashboard group popup against rows seeded into SECURITY_PAGES, DASHBOARD_GROUPS and
 * DASHBOARD_PAGES for the admin user. The constructor clears leftovers, then seeds two pages and
 * two groups, keeping the page IDs the database assigned in users and groups. Tests load the popup
 * and build the save postback from Row and Form, using the field names found in the returned HTML.
 * They then read the stored group name and pages back with Description and Pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// DashboardPagesPopup: renames a dashboard group of the signed-in user and chooses the pages it
    /// shows, each under its own name. The dashboard pages are DPP_USERS and DPP_GROUPS; the user's
    /// group 9101 has no pages, group 9102 shows DPP_USERS as "First".
    /// </summary>
    [Collection("Web")]
    public class DashboardPagesPopupTests : IDisposable
    {
        private readonly WebSite site;
        /// <summary>
        /// PAGE_ID values read back after insert; they are needed both for the expected stored-page
        /// strings and to find each page's row in the grid.
        /// </summary>
        private readonly string users, groups;

        public DashboardPagesPopupTests(WebSite site)
        {
            this.site = site;
            Dispose();
            users = AddPage("DPP_USERS", "Users");
            groups = AddPage("DPP_GROUPS", "Groups");
            AddGroup(9101, "Reports");
            AddGroup(9102, "Mine");
            DBAccess.ExecuteNonQuery("INSERT INTO DASHBOARD_PAGES (PAGE_ID, PAGE_GROUP_ID, USER_ID, DESCRIPTION, SORT_ORDER) VALUES (@PAGE, '9102', @USER, 'First', '1')",
                new DBParameter("PAGE", users), new DBParameter("USER", site.AdminGuid));
        }

        public void Dispose()
        {
            DBAccess.ExecuteNonQuery("DELETE FROM DASHBOARD_PAGES WHERE PAGE_GROUP_ID IN ('9101', '9102')");
            DBAccess.ExecuteNonQuery("DELETE FROM DASHBOARD_GROUPS WHERE GROUP_ID IN (9101, 9102)");
            DBAccess.ExecuteNonQuery("DELETE FROM SECURITY_PAGES WHERE PAGE_CODE LIKE 'DPP%'");
        }

        private static string AddPage(string code, string description)
        {
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_PAGES (PAGE_CODE, PAGE_DESC, IS_DASHBOARD_LINK) VALUES (@CODE, @DESC, 'Y')", new DBParameter("CODE", code), new DBParameter("DESC", description));
            // Converted to text because it is matched against hidden-field values in the HTML and
            // joined into expected strings.
            return DBAccess.ExecuteScalar("SELECT PAGE_ID FROM SECURITY_PAGES WHERE PAGE_CODE=@CODE", new DBParameter("CODE", code)).ToString();
        }

        private void AddGroup(int id, string description)
        {
            // The one description fills both PAGE_GROUP_NAME and DESCRIPTION.
            DBAccess.ExecuteNonQuery("INSERT INTO DASHBOARD_GROUPS (GROUP_ID, USER_ID, PAGE_GROUP_NAME, DESCRIPTION, SORT_ORDER) VALUES (@ID, @USER, @DESC, @DESC, '1')",
                new DBParameter("ID", id), new DBParameter("USER", site.AdminGuid), new DBParameter("DESC", description));
        }

        /// <summary>
        /// The form fields of the grid row that shows the page: ticked or not, under the name.
        /// </summary>
        private static Dictionary<string, string> Row(string html, string pageId, bool ticked, string name)
        {
            // Finds the hidden field whose name ends in hdnPageId and whose value is the page ID,
            // and keeps the part of its name before hdnPageId. For name="grid$ctl03$hdnPageId"
            // value="6" the prefix is "grid$ctl03$", giving the fields grid$ctl03$chksel and
            // grid$ctl03$txtPage. With no such field the prefix is empty, and the name attribute
            // must come before value in the tag.
            string prefix = Regex.Match(html, "name=\"([^\"]*)hdnPageId\"[^>]*value=\"" + pageId + "\"").Groups[1].Value;
            // An unticked row gets a null value instead of "on".
            return new Dictionary<string, string> { { prefix + "chksel", ticked ? "on" : null }, { prefix + "txtPage", name } };
        }

        private static Dictionary<string, string> Form(params Dictionary<string, string>[] parts)
        {
            // ToDictionary throws on a repeated key, so the parts must not share a field name.
            return parts.SelectMany(p => p).ToDictionary(p => p.Key, p => p.Value);
        }

        private string Description(int group)
        {
            return (string)DBAccess.ExecuteScalar("SELECT DESCRIPTION FROM DASHBOARD_GROUPS WHERE GROUP_ID=@ID AND USER_ID=@USER", new DBParameter("ID", group), new DBParameter("USER", site.AdminGuid));
        }

        private static string Pages(string group)
        {
            // Ordered by DESCRIPTION so the joined "id:name" list comes out the same on every run.
            DataTable pages = DBAccess.GetDataSet("SELECT PAGE_ID, DESCRIPTION FROM DASHBOARD_PAGES WHERE PAGE_GROUP_ID=@ID ORDER BY DESCRIPTION", new DBParameter("ID", group)).Tables[0];
            return string.Join(",", pages.Rows.Cast<DataRow>().Select(r => r["PAGE_ID"] + ":" + r["DESCRIPTION"]));
        }

        [Fact]
        public void RenamingTheGroupStoresItsNameAndChosenPages()
        {
            Browser browser = site.SignIn();
            string html = browser.Get("DashboardPagesPopup.aspx?GrpId=9101");
            // The name box starts with the stored description.
            Assert.Contains("value=\"Reports\"", html);

            html = browser.Post("btnSave", Form(new Dictionary<string, string> { { "txtGrpName", "Audit reports" } },
                Row(html, users, true, "All users"), Row(html, groups, true, "All groups")));

            Assert.Equal("Audit reports", Description(9101));
            // Sorted by name, "All groups" comes before "All users".
            Assert.Equal(groups + ":All groups," + users + ":All users", Pages("9101"));
            Assert.Contains("jPopUpParentCallBack();jPopUpParentClose()", html);
        }

        [Fact]
        public void AnEmptyPageNameIsRefusedAndThePopupStaysOpen()
        {
            Browser browser = site.SignIn();
            string html = browser.Get("DashboardPagesPopup.aspx?GrpId=9102");
            Assert.Contains("value=\"First\"", html);

            html = browser.Post("btnSave", Form(new Dictionary<string, string> { { "txtGrpName", "Changed" } },
                Row(html, users, true, ""), Row(html, groups, true, "Groups")));

            // An empty page name rejects the whole save: neither the group name nor its pages
            // change.
            Assert.Equal("Mine", Description(9102));
            Assert.Equal(users + ":First", Pages("9102"));
            Assert.Contains("showMessage('alertbox'", html);
            Assert.DoesNotContain("jPopUpParentCallBack();jPopUpParentClose()", html);
        }

        [Fact]
        public void ASaveThatFailsIsShownAndThePopupStaysOpen()
        {
            // Another window stored the same page in the group first.
            Browser browser = site.SignIn(), other = site.SignIn();
            string html = browser.Get("DashboardPagesPopup.aspx?GrpId=9101");
            string otherHtml = other.Get("DashboardPagesPopup.aspx?GrpId=9101");
            other.Post("btnSave", Form(Row(otherHtml, users, true, "Theirs")));
            html = browser.Post("btnSave", Form(Row(html, users, true, "Mine")));
            // The second save fails and leaves the first window's "Theirs" in place.
            Assert.Equal(users + ":Theirs", Pages("9101"));
            Assert.Contains("showMessage('alertbox'", html);
            Assert.DoesNotContain("jPopUpParentCallBack();jPopUpParentClose()", html);

            // A group that is not the user's.
            html = browser.Get("DashboardPagesPopup.aspx?GrpId=9199");
            // Group 9199 is never seeded, so only the group name is posted, and the save must fail
            // with an alert.
            html = browser.Post("btnSave", new Dictionary<string, string> { { "txtGrpName", "Other" } });
            Assert.Contains("showMessage('alertbox'", html);
            Assert.DoesNotContain("jPopUpParentCallBack();jPopUpParentClose()", html);
        }
    }
}
