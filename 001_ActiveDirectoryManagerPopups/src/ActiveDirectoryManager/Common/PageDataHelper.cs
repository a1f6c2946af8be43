using System.Data;
using System.Web.UI;

namespace ActiveDirectoryManager.Common
{
    /// <summary>
    /// The search result of a page, kept in the session under the page's name.
    /// </summary>
    public class PageDataHelper
    {
        private readonly Page page;

        public PageDataHelper(Page page)
        {
            this.page = page;
        }

        public DataTable PageData
        {
            get { return page.Session[page.GetType().FullName + ".PageData"] as DataTable; }
            set { page.Session[page.GetType().FullName + ".PageData"] = value; }
        }
    }
}
