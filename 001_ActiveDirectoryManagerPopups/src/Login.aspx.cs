using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using ActiveDirectoryManager.Common;
using ActiveDirectoryManager.Controls;
using DalsaTra.ActiveDirectory.Managers;

namespace ActiveDirectoryManager.Popups
{
    /// <summary>
    /// Signs a console user in: UserAuthenticationManager checks the account in the chosen domain
    /// and its delegation (SECURITY_USERS); the user goes into the session where ADMBasePage reads
    /// it, and the browser back to the page that sent it here.
    /// </summary>
    public class Login : Page
    {
        protected SelectDomainControl ddlDomain;
        protected TextBox txtUserName;
        protected TextBox txtPassword;
        protected Button btnLogin;
        protected Label lblMessage;

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                Session[ADMBasePage.IUserSessionKey] = new UserAuthenticationManager().IsAuthenticated(txtUserName.Text, txtPassword.Text, Convert.ToInt32(ddlDomain.SelectedValue));
                Response.Redirect(Request.QueryString["ReturnUrl"] ?? "~/", false);
            }
            catch (Exception ex)
            {
                // The refusal's message is its resource key (LOGIN_FAILED_HDR, USER_NOT_EXIST_IN_AD ...).
                lblMessage.Text = Server.HtmlEncode(ex.Message);
            }
        }
    }
}
