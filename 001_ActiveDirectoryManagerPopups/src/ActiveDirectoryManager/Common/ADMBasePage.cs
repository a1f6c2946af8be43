using System;
using System.Web.UI;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace ActiveDirectoryManager.Common
{
    /// <summary>
    /// Base of the site's pages: the signed-in user, kept in the session by the sign-in page (a
    /// page opened without one sends the browser there), the page permission check and the
    /// messages shown to the user.
    /// </summary>
    public class ADMBasePage : Page
    {
        /// <summary>
        /// The session key of the signed-in user (an IUser).
        /// </summary>
        public const string IUserSessionKey = "IUser";

        private const string PersistantMessageSessionKey = "PersistantDisplayMessage";

        /// <summary>
        /// Sends a request without a signed-in user to the sign-in page, and refuses one whose user
        /// may not open the page (IsInRole of the page's name).
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (IUser == null)
            {
                Response.Redirect("~/Login.aspx?ReturnUrl=" + Server.UrlEncode(Request.RawUrl), true);
            }
            if (!IsInRole(GetType().BaseType.Name))
            {
                throw new System.Web.HttpException(403, "Access denied");
            }
        }

        /// <summary>
        /// Whether the request's user holds the role; a page that everyone may open overrides it.
        /// </summary>
        public virtual bool IsInRole(string role)
        {
            return User.IsInRole(role);
        }

        /// <summary>
        /// The signed-in user, null when nobody has signed in.
        /// </summary>
        public IUser IUser
        {
            get { return Session[IUserSessionKey] as IUser; }
        }

        /// <summary>
        /// objectGUID of the signed-in user (SECURITY_USERS.USER_GUID); "1" is the built-in user.
        /// </summary>
        public string Login_User_Id
        {
            get { return IUser.UserGuid; }
        }

        /// <summary>
        /// A message for the opening page to show once this popup has closed; kept in the session.
        /// </summary>
        public TortatiaMessage PersistantDisplayMessage
        {
            get { return Session[PersistantMessageSessionKey] as TortatiaMessage; }
            set { Session[PersistantMessageSessionKey] = value; }
        }

        /// <summary>
        /// Shows the message on this page: its text from the site's resources, by its code.
        /// </summary>
        public void DisplayMessage(TortatiaMessage message)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "DispMsg", MessageBuilder.GetDisplayMessage(MessageBuilder.FormatMessage(message)), true);
        }
    }
}
