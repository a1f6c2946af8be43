using System;
using System.Web.UI;

namespace ActiveDirectoryManager.Popups
{
    /// <summary>
    /// Keeps a page's view and control state in the session; the page carries only the state's key,
    /// in a hidden field. It stands in for System.Web.UI.SessionPageStatePersister, which Mono does
    /// not implement; the pages' name lookup finds this class first.
    /// </summary>
    public class SessionPageStatePersister : PageStatePersister
    {
        private const string KeyField = "__SESSIONSTATEKEY";

        public SessionPageStatePersister(Page page) : base(page)
        {
        }

        public override void Load()
        {
            string key = Page.Request.Form[KeyField];
            Pair state = key == null ? null : Page.Session[key] as Pair;
            if (state != null)
            {
                ViewState = state.First;
                ControlState = state.Second;
            }
        }

        /// <summary>
        /// Saves the state under the key the page was posted with, or a new one.
        /// </summary>
        public override void Save()
        {
            string key = Page.Request.Form[KeyField] ?? "PageState" + Guid.NewGuid().ToString("N");
            Page.Session[key] = new Pair(ViewState, ControlState);
            Page.ClientScript.RegisterHiddenField(KeyField, key);
        }
    }
}
