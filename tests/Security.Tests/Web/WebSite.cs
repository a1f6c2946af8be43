/*
 * Copies the popup site beside the tests, points the copied web.config at the tests' database,
 * registers the domain's Administrator in SECURITY_USERS and starts the site with scripts/web.sh,
 * stopping it on dispose. WebCollection builds one WebSite for the whole "Web" collection. Browser
 * talks to that site over HTTP: Get and Post both go through Send, which keeps the cookies and the
 * last response's URL and HTML. Post rebuilds the form from that HTML, so a Get must load the page
 * before the first Post.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DalsaTra.Persistance;
using DalsaTra.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The popup site, served by scripts/web.sh (nginx + mono-fastcgi-server4) from a copy beside
    /// the tests whose web.config points at the tests' database, with the test page Opener.aspx
    /// (the session values the opening pages set). The domain's Administrator may sign in.
    /// </summary>
    public class WebSite : IDisposable
    {
        /// <summary>
        /// nginx listens on Port and the FastCGI server on Port + 1; Send builds its first URL from
        /// Port.
        /// </summary>
        public const int Port = 18419;
        private readonly string run = Path.Combine(TestPaths.BaseDir, "web");

        public WebSite()
        {
            int domainId = TestDomain.Id;
            using (var admin = TestDomain.Entry("CN=Administrator,CN=Users," + TestDomain.Dn))
            {
                // Deleting first keeps a single row for this GUID when the fixture is built again
                // against the same database.
                DBAccess.ExecuteNonQuery("DELETE FROM SECURITY_USERS WHERE USER_GUID=@GUID", new DBParameter("GUID", admin.Guid.ToString()));
                DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USERS (USER_GUID, DOMAIN_ID) VALUES (@GUID, @ID)", new DBParameter("GUID", admin.Guid.ToString()), new DBParameter("ID", domainId));
                AdminGuid = admin.Guid.ToString();
            }
            string source = Path.Combine(TestPaths.Repo, "001_ActiveDirectoryManagerPopups");
            string site = Path.Combine(run, "site");
            // The folder is emptied first because the File.Copy calls below do not overwrite and
            // would throw on files left from an earlier run.
            if (Directory.Exists(site))
            {
                Directory.Delete(site, true);
            }
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (string file in Directory.GetFiles(source, "*.aspx").Concat(Directory.GetFiles(source, "*.js")))
            {
                File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
            }
            foreach (string file in Directory.GetFiles(Path.Combine(source, "bin")))
            {
                File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(TestPaths.Repo, "tests", "Security.Tests", "Web", "Opener.aspx"), Path.Combine(site, "Opener.aspx"));
            // Only a ConnectionString key written as key="..." value="..." is matched; with no
            // match the source text is written unchanged.
            File.WriteAllText(Path.Combine(site, "web.config"), Regex.Replace(File.ReadAllText(Path.Combine(source, "web.config")),
                "key=\"ConnectionString\" value=\"[^\"]*\"", "key=\"ConnectionString\" value=\"" + ConfigurationManager.GetProperty("ConnectionString") + "\""));
            // The settings reach scripts/web.sh as environment variables; Run's output is not
            // checked here.
            TestPaths.Run("-c 'WEB_SITE=" + site + " WEB_RUN=" + run + " WEB_PORT=" + Port + " WEB_FCGI_PORT=" + (Port + 1) + " scripts/web.sh start'");
        }

        /// <summary>
        /// objectGUID of the domain's Administrator, the console user the tests sign in as.
        /// </summary>
        public string AdminGuid { get; private set; }

        /// <summary>
        /// A new browser, signed in as the domain's Administrator.
        /// </summary>
        public Browser SignIn()
        {
            Browser browser = new Browser();
            // The login page must be loaded first so Post can read its hidden fields and its form
            // action.
            browser.Get("Login.aspx");
            browser.Post("btnLogin", new Dictionary<string, string> { { "ddlDomain", TestDomain.Id.ToString() }, { "txtUserName", "Administrator" }, { "txtPassword", TestDomain.Password } });
            return browser;
        }

        public void Dispose()
        {
            TestPaths.Run("-c 'WEB_RUN=" + run + " scripts/web.sh stop'");
        }
    }

    /// <summary>
    /// xUnit creates the WebSite once for every test class marked with this collection and disposes
    /// it after they all finish.
    /// </summary>
    [CollectionDefinition("Web")]
    public class WebCollection : ICollectionFixture<WebSite>
    {
    }

    /// <summary>
    /// A browser of the site: keeps the session cookie and the last page, and posts the page's
    /// form back as a browser does (its hidden fields, text boxes, selected options and ticked
    /// boxes, with the test's own values).
    /// </summary>
    public class Browser
    {
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// URL of the last response; relative paths and the form's action resolve against it.
        /// </summary>
        private string url;

        public string Html { get; private set; }

        public string Get(string path)
        {
            return Send(path, null);
        }

        /// <summary>
        /// Posts the form with the button's click (an image button when its name is given as
        /// "name.x"); a null value in fields removes the field.
        /// </summary>
        public string Post(string button, IDictionary<string, string> fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
                // Unnamed inputs and buttons are skipped; a check box or radio button is posted
                // only if its tag contains "checked", and a check box with no value posts "on".
                if (name != null && type != "submit" && type != "image" && type != "button" && ((type != "checkbox" && type != "radio") || input.Value.Contains("checked")))
                {
                    form[name] = HttpUtility.HtmlDecode(Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : ""));
                }
            }
            foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The two alternatives cover selected before or after value; only one group
                // matches, so joining both groups gives the value. A select with no selected
                // option posts nothing.
                Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                if (option.Success)
                {
                    form[select.Groups[1].Value] = HttpUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
                }
            }
            if (button != null)
            {
                // For "btnGo.x" the form gets btnGo.x=1 and btnGo.y=1, the click position an image
                // button sends.
                if (button.EndsWith(".x"))
                {
                    form[button] = "1";
                    form[button.Replace(".x", ".y")] = "1";
                }
                else
                {
                    form[button] = Attribute(Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(button) + "\"[^>]*>").Value, "value") ?? "";
                }
            }
            // The test's values are applied last, so they override what was read from the page.
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (field.Value == null)
                {
                    form.Remove(field.Key);
                }
                else
                {
                    form[field.Key] = field.Value;
                }
            }
            // Only the first form on the page is used; its action becomes the relative path passed
            // to Send.
            return Send(Attribute(Regex.Match(Html, "<form[^>]*>").Value, "action"), string.Join("&", form.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        /// <summary>
        /// The name of the tree view's check box whose node shows the text.
        /// </summary>
        public string TreeCheckBox(string tree, string text)
        {
            // For tree "tvOU" this matches a name such as "tvOU_cs_0_3"; with no match it returns
            // an empty string. The tree name goes into the pattern unescaped.
            return Regex.Match(Html, "<input name=\"(" + tree + "_cs_[0-9_]+)\" type=\"checkbox\"[^>]*><a[^>]*>" + Regex.Escape(text) + "</a>").Groups[1].Value;
        }

        private static string Attribute(string tag, string name)
        {
            // The leading whitespace keeps "name" from matching the end of another attribute name;
            // null means the attribute is absent.
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private string Send(string path, string body)
        {
            Uri uri = new Uri(url == null ? new Uri("http://127.0.0.1:" + WebSite.Port + "/") : new Uri(url), path);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = cookies;
            // 300000 ms, five minutes.
            request.Timeout = 300000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // ResponseUri is the address after any redirect, so the next relative path
                // resolves from the page actually shown.
                url = response.ResponseUri.ToString();
                Html = reader.ReadToEnd();
            }
            return Html;
        }
    }
}
