/*
 * Checks the Exchange features popup against two users created in a test OU of the directory. The
 * constructor removes any earlier OU, recreates it and adds exfann and exfbob, keeping their
 * objectGUIDs. A test first visits Opener.aspx with "guid:name" pairs to put the users in the
 * session, then opens ExchFeatures and posts the radio choices. It reads the result message back
 * from Opener.aspx and inspects each user's attributes through TestDomain.Entry.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// ExchFeatures: sets the Exchange mobile services (msExchOmaAdminWirelessEnable) and protocols
    /// (protocolSettings) of the users the opening page put in the session, exfann and exfbob under
    /// OU=ExchFeaturesTests. The attributes belong to Exchange's schema extension.
    /// </summary>
    [Collection("Web")]
    public class ExchFeaturesTests : IDisposable
    {
        private const string Root = "OU=ExchFeaturesTests";
        private readonly WebSite site;
        private readonly Guid ann, bob;

        public ExchFeaturesTests(WebSite site)
        {
            this.site = site;
            Dispose();
            TestDomain.Add("", Root, "organizationalUnit");
            ann = TestDomain.AddUser(Root, "exfann", "Exf!Pass1");
            bob = TestDomain.AddUser(Root, "exfbob", "Exf!Pass1");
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
        }

        [Fact]
        public void SettingFeaturesOnTwoUsersWritesTheirAttributes()
        {
            Browser browser = site.SignIn();
            browser.Get("Opener.aspx?users=" + ann + ":exfann," + bob + ":exfbob");
            browser.Get("ExchFeatures.aspx?tmp=" + TestDomain.Id);

            // Mobile access and synchronization off, notifications on (6); web access and IMAP4 off.
            string html = browser.Post("imgbtnExchFeatures", new Dictionary<string, string>
            {
                { "OutLookMobAccess", "rbtnOutLookMobAccessDisable" }, { "InitSync", "rbtnInitSyncDisable" },
                { "OutLookWeb", "rbtnOutLookWebDisable" }, { "IMAP4", "rbtnIMAP4Disable" }
            });
            // Opener.aspx answers with the message the save left behind: its resource key and a
            // flag, here False.
            string message = browser.Get("Opener.aspx").Trim();

            Assert.Contains("jPopUpParentCallBack('');jPopUpParentClose()", html);
            Assert.Equal("MODIFY_SUCCESS_MSG|False", message);
            foreach (string user in new[] { "exfann", "exfbob" })
            {
                using (DirectoryEntry entry = TestDomain.Entry("CN=" + user + "," + Root + "," + TestDomain.Dn))
                {
                    Assert.Equal("6", entry.Properties["msExchOmaAdminWirelessEnable"].Value.ToString());
                    // protocolSettings holds several values, and sorting them makes the check
                    // independent of the order the directory returns them in.
                    Assert.Equal(new[] { "HTTP§0§1§§§§§§", "IMAP4§0§1§4§ISO-8859-1§0§1§0§0", "POP3§1§1§4§ISO-8859-1§0§§§" },
                        entry.Properties["protocolSettings"].Cast<object>().Select(v => v.ToString()).OrderBy(v => v));
                }
            }
        }

        [Fact]
        public void AnErrorIsShownInThePopupWithItsResourceText()
        {
            Browser browser = site.SignIn();
            // Without the Opener.aspx step, no users are put in the session.
            browser.Get("ExchFeatures.aspx?tmp=" + TestDomain.Id);

            // Posting no radio choices makes the save fail. The page shows the resource text
            // "Delivery Features" followed by the exception message, and it does not close the
            // popup.
            string html = browser.Post("imgbtnExchFeatures", new Dictionary<string, string>());

            Assert.Contains("DisplayMessage('ALERT_MESSAGE','Delivery Features: Object reference not set", html);
            Assert.DoesNotContain("jPopUpParentCallBack(", html);
        }
    }
}
