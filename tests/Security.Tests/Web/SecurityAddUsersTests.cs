/*
 * Checks adding users to security role 7, along with the copy of template user "1"'s dashboard
 * that each new user gets. The constructor clears role 7 and the SAU rows, then seeds one settings
 * row, group 9201 and page SAU1 for user "1". Save signs in, opens the page and posts the member
 * list in its hidden field. Rows reads query results back as sorted "a:b:c" strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// frmSecurityAddUsers: adds the users listed in the page (name♠objectGUID♥ ...) to the security
    /// role of ?RoleId and gives each new user a copy of the template user "1"'s dashboard (home page
    /// SAU_HOME, group 9201 "Home" showing page SAU1).
    /// </summary>
    [Collection("Web")]
    public class SecurityAddUsersTests : IDisposable
    {
        private readonly WebSite site;
        private readonly string ann = Guid.NewGuid().ToString(), bob = Guid.NewGuid().ToString();

        public SecurityAddUsersTests(WebSite site)
        {
            this.site = site;
            Dispose();
            DBAccess.ExecuteNonQuery("INSERT INTO DASHBOARD_SETTINGS_NEW (PAGE_CODE, PARENT_ID, USER_ID) VALUES ('SAU_HOME', '0', '1')");
            DBAccess.ExecuteNonQuery("INSERT INTO DASHBOARD_GROUPS (GROUP_ID, USER_ID, PAGE_GROUP_NAME, DESCRIPTION, SORT_ORDER) VALUES (9201, '1', 'Home', 'Home', '1')");
            DBAccess.ExecuteNonQuery("INSERT INTO DASHBOARD_PAGES (PAGE_ID, PAGE_GROUP_ID, USER_ID, DESCRIPTION, SORT_ORDER) VALUES ('SAU1', '9201', '1', 'Start', '1')");
        }

        public void Dispose()
        {
            DBAccess.ExecuteNonQuery("DELETE FROM SECURITY_USER_ROLES WHERE ROLE_ID=7");
            DBAccess.ExecuteNonQuery("DELETE FROM DASHBOARD_SETTINGS_NEW WHERE PAGE_CODE='SAU_HOME'");
            DBAccess.ExecuteNonQuery("DELETE FROM DASHBOARD_GROUPS WHERE GROUP_ID=9201");
            // The copies made for new users keep the same page code, group ID and page group, so
            // these deletes remove them along with the template.
            DBAccess.ExecuteNonQuery("DELETE FROM DASHBOARD_PAGES WHERE PAGE_GROUP_ID='9201'");
        }

        private string Save(string members)
        {
            Browser browser = site.SignIn();
            browser.Get("frmSecurityAddUsers.aspx?RoleId=7");
            // An image button's click arrives as its name with ".x" appended.
            return browser.Post("imgSaveUsers.x", new Dictionary<string, string> { { "hdnLstMembers", members } });
        }

        private static string Rows(string sql)
        {
            // Rows are sorted after joining, so the result does not depend on database row order;
            // an empty result gives "".
            return string.Join(",", DBAccess.GetDataSet(sql).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)).OrderBy(r => r));
        }

        [Fact]
        public void AddingTwoUsersStoresBothWithTheirDashboards()
        {
            // Each entry is name, ♠, objectGUID and ♥, so the list ends with ♥.
            string html = Save("ann♠" + ann + "♥bob♠" + bob + "♥");

            Assert.Equal(string.Join(",", new[] { ann + ":7:ann", bob + ":7:bob" }.OrderBy(r => r)), Rows("SELECT USER_GUID, ROLE_ID, USER_NAME FROM SECURITY_USER_ROLES WHERE ROLE_ID=7"));
            foreach (string user in new[] { ann, bob })
            {
                // The copied settings row names the new user in CREATED_BY, with page code and
                // parent unchanged.
                Assert.Equal("SAU_HOME:0:" + user, Rows("SELECT PAGE_CODE, PARENT_ID, CREATED_BY FROM DASHBOARD_SETTINGS_NEW WHERE USER_ID='" + user + "'"));
                // The group keeps the template's ID 9201, description and sort order.
                Assert.Equal("9201:Home:1", Rows("SELECT GROUP_ID, DESCRIPTION, SORT_ORDER FROM DASHBOARD_GROUPS WHERE USER_ID='" + user + "'"));
                Assert.Equal("SAU1:9201:Start", Rows("SELECT PAGE_ID, PAGE_GROUP_ID, DESCRIPTION FROM DASHBOARD_PAGES WHERE USER_ID='" + user + "'"));
            }
            Assert.Contains("DisplayMessage('SUCCESS','Saved successfully.')", html);
        }

        [Fact]
        public void AUserAlreadyInTheRoleIsReportedAndGetsNoDashboard()
        {
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USER_ROLES (USER_GUID, ROLE_ID, USER_NAME) VALUES (@GUID, 7, 'ann')", new DBParameter("GUID", ann));

            string html = Save("ann♠" + ann + "♥");

            Assert.Contains("DisplayMessage('INFORMATION','Already exists.')", html);
            // A user already in the role gets no copied dashboard group.
            Assert.Equal("", Rows("SELECT GROUP_ID FROM DASHBOARD_GROUPS WHERE USER_ID='" + ann + "'"));
        }
    }
}
