/*
 * Checks the OU permission popup against a test OU tree in the directory and rows in
 * SECURITY_USER_OU_PERMISSIONS. Each test gets a new console user GUID, and the constructor clears
 * that user's rows and any earlier OU tree, then creates oupA, oupB and oupC and keeps their
 * GUIDs. Open loads the popup for that user, and Tick moves OUs between the left and right trees
 * by ticking their boxes and posting a button. btnOk saves, and Saved reads the stored rows back
 * as "guid:name:domain" in name order.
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
    /// frmOUPrivilages: the OUs a console user may manage, chosen between two trees of the domain's
    /// OUs (from the directory) and saved in SECURITY_USER_OU_PERMISSIONS. The OUs are oupA, oupB
    /// and oupC under OU=OUPrivilagesTests; the console user is a new GUID.
    /// </summary>
    [Collection("Web")]
    public class OUPrivilagesTests : IDisposable
    {
        private const string Root = "OU=OUPrivilagesTests";
        private readonly WebSite site;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test works with its own user GUID.
        /// </summary>
        private readonly string user = Guid.NewGuid().ToString();
        private readonly Guid a, b, c;

        public OUPrivilagesTests(WebSite site)
        {
            this.site = site;
            Dispose();
            TestDomain.Add("", Root, "organizationalUnit");
            a = TestDomain.Add(Root, "OU=oupA", "organizationalUnit");
            b = TestDomain.Add(Root, "OU=oupB", "organizationalUnit");
            c = TestDomain.Add(Root, "OU=oupC", "organizationalUnit");
        }

        public void Dispose()
        {
            try
            {
                TestDomain.Delete(Root);
            }
            catch (Exception)
            {
                // Not there.
            }
            // Both tables are keyed by the test user's GUID, so only this test's rows are removed.
            DBAccess.ExecuteNonQuery("DELETE FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID=@GUID", new DBParameter("GUID", user));
            DBAccess.ExecuteNonQuery("DELETE FROM RPT_SAVED_FILTERS WHERE USER_GUID=@GUID", new DBParameter("GUID", user));
        }

        private Browser Open(Browser browser = null)
        {
            // Reusing a passed-in browser keeps its session, which the sign-in test needs.
            browser = browser ?? site.SignIn();
            browser.Get("frmOUPrivilages.aspx?RoleId=3&DMNID=" + TestDomain.Id + "&USERGUID=" + user);
            return browser;
        }

        private static void Tick(Browser browser, string button, string tree, params string[] ous)
        {
            // Each OU maps to its checkbox field in the named tree, found by TreeCheckBox in the
            // current HTML; naming the same OU twice makes ToDictionary throw.
            browser.Post(button, ous.ToDictionary(ou => browser.TreeCheckBox(tree, ou), ou => "on"));
        }

        private string Saved()
        {
            DataTable rows = DBAccess.GetDataSet("SELECT OU_GUID, OU_NAME, DOMAIN_ID FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID=@GUID ORDER BY OU_NAME", new DBParameter("GUID", user)).Tables[0];
            return string.Join(",", rows.Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)));
        }

        [Fact]
        public void ChoosingTwoOusSavesThem()
        {
            Browser browser = Open();
            Tick(browser, "btnSelect", "tvLeft", "oupA", "oupB");
            // TreeCheckBox gives "" for an OU that is not in the tree, so a non-empty result shows
            // oupB moved to the right.
            Assert.NotEqual("", browser.TreeCheckBox("tvRight", "oupB"));

            // btnOk posts no fields of its own; what gets saved is the set of OUs already moved
            // right by the earlier postbacks.
            browser.Post("btnOk", new Dictionary<string, string>());

            Assert.Equal(a + ":oupA:" + TestDomain.Id + "," + b + ":oupB:" + TestDomain.Id, Saved());
            Assert.Contains("jPopUpParentCallBack();jPopUpParentClose()", browser.Html);
        }

        [Fact]
        public void AnOuMovedBackIsDeletedAndTheUsersSavedFiltersAreDropped()
        {
            // Seeds oupC as already permitted, so it starts in the right tree.
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USER_OU_PERMISSIONS (OU_GUID, OU_NAME, USER_GUID, DOMAIN_ID) VALUES (@OU, 'oupC', @GUID, @ID)",
                new DBParameter("OU", c.ToString()), new DBParameter("GUID", user), new DBParameter("ID", TestDomain.Id));
            DBAccess.ExecuteNonQuery("INSERT INTO RPT_SAVED_FILTERS (USER_GUID) VALUES (@GUID)", new DBParameter("GUID", user));
            Browser browser = Open();
            Assert.NotEqual("", browser.TreeCheckBox("tvRight", "oupC"));

            Tick(browser, "btnSelect", "tvLeft", "oupA");
            Tick(browser, "btnDeSelect", "tvRight", "oupC");
            browser.Post("btnOk", new Dictionary<string, string>());

            Assert.Equal(a + ":oupA:" + TestDomain.Id, Saved());
            // Changing the user's OUs also deletes every saved filter of that user.
            Assert.Equal(0, Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM RPT_SAVED_FILTERS WHERE USER_GUID=@GUID", new DBParameter("GUID", user))));
        }

        [Fact]
        public void AnOuSavedDeepBelowTheRootShowsUnderIt()
        {
            // oupDeep sits under oupA, two levels below the root OU rather than directly under it.
            Guid deep = TestDomain.Add("OU=oupA," + Root, "OU=oupDeep", "organizationalUnit");
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USER_OU_PERMISSIONS (OU_GUID, OU_NAME, USER_GUID, DOMAIN_ID) VALUES (@OU, 'oupDeep', @GUID, @ID)",
                new DBParameter("OU", deep.ToString()), new DBParameter("GUID", user), new DBParameter("ID", TestDomain.Id));

            Browser browser = Open();

            Assert.NotEqual("", browser.TreeCheckBox("tvRight", "oupDeep"));
        }

        [Fact]
        public void SavingTheOusOfOneDomainKeepsThoseOfAnother()
        {
            Guid elsewhere = Guid.NewGuid();
            // A row under a domain ID other than the test domain's, which saving for the test
            // domain must leave alone.
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USER_OU_PERMISSIONS (OU_GUID, OU_NAME, USER_GUID, DOMAIN_ID) VALUES (@OU, 'elsewhere', @GUID, @ID)",
                new DBParameter("OU", elsewhere.ToString()), new DBParameter("GUID", user), new DBParameter("ID", TestDomain.Id + 1000));
            Browser browser = Open();
            Tick(browser, "btnSelect", "tvLeft", "oupA");
            browser.Post("btnOk", new Dictionary<string, string>());

            // "elsewhere" sorts before "oupA", so the other domain's row comes first.
            Assert.Equal(elsewhere + ":elsewhere:" + (TestDomain.Id + 1000) + "," + a + ":oupA:" + TestDomain.Id, Saved());
        }

        [Fact]
        public void AConsoleUserWithSavedOusSeesOnlyThoseAfterSigningIn()
        {
            foreach (KeyValuePair<string, Guid> ou in new Dictionary<string, Guid> { { "oupA", a }, { "oupB", b } })
            {
                // These rows are for the signed-in admin, not for the test user.
                DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USER_OU_PERMISSIONS (OU_GUID, OU_NAME, USER_GUID, DOMAIN_ID) VALUES (@OU, @NAME, @GUID, @ID)",
                    new DBParameter("OU", ou.Value.ToString()), new DBParameter("NAME", ou.Key), new DBParameter("GUID", site.AdminGuid), new DBParameter("ID", TestDomain.Id));
            }
            Browser browser;
            try
            {
                browser = site.SignIn();
                Assert.Contains("Signed in as test.local\\Administrator", browser.Html);
                Open(browser);
            }
            finally
            {
                // The admin's rows are removed before any assertion can fail, so later sign-ins
                // are not limited; the page has already been loaded with the limit in place.
                DBAccess.ExecuteNonQuery("DELETE FROM SECURITY_USER_OU_PERMISSIONS WHERE USER_GUID=@GUID", new DBParameter("GUID", site.AdminGuid));
            }
            Assert.NotEqual("", browser.TreeCheckBox("tvLeft", "oupA"));
            Assert.NotEqual("", browser.TreeCheckBox("tvLeft", "oupB"));
            Assert.Equal("", browser.TreeCheckBox("tvLeft", "oupC"));
            // Only saved OUs appear in the left tree, so Domain Controllers, which has no row, is
            // absent too.
            Assert.Equal("", browser.TreeCheckBox("tvLeft", "Domain Controllers"));

            // Without saved OUs every OU is there.
            browser = Open(site.SignIn());
            Assert.NotEqual("", browser.TreeCheckBox("tvLeft", "oupC"));
            Assert.NotEqual("", browser.TreeCheckBox("tvLeft", "Domain Controllers"));
        }
    }
}
