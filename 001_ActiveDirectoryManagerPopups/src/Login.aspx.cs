using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ActiveDirectoryManager.Common;
using ActiveDirectoryManager.Controls;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using SoldeVik.QueryHelper;

namespace ActiveDirectoryManager.Popups
{
    /// <summary>
    /// Signs a console user in: UserAuthenticationManager checks the account in the chosen domain
    /// and its delegation (SECURITY_USERS); the user goes into the session where ADMBasePage reads
    /// it with the OUs it may manage, and the browser back to the page that sent it here.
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
                IUser user = new UserAuthenticationManager().IsAuthenticated(txtUserName.Text, txtPassword.Text, Convert.ToInt32(ddlDomain.SelectedValue));
                // The OUs saved for the user (frmOUPrivilages) restrict it; without any it sees every OU.
                DataTable ous = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_SECURITY_USER_OU_PERMISSIONS"), new DBParameter("@USER_GUID", user.UserGuid)).Tables[0];
                if (ous.Rows.Count > 0)
                {
                    user.UserPermissionOUs = ous.Rows.Cast<DataRow>().Select(row => new UserPermissionOU { DomainId = Convert.ToInt32(row["DOMAIN_ID"]), Guid = row["OU_GUID"].ToString(), Name = row["OU_NAME"].ToString() }).ToList();
                }
                Session[ADMBasePage.IUserSessionKey] = user;
                if (Request.QueryString["ReturnUrl"] != null)
                {
                    Response.Redirect(Request.QueryString["ReturnUrl"], false);
                }
                else
                {
                    lblMessage.Text = Server.HtmlEncode("Signed in as " + user.UserDomainName + "\\" + user.UserName);
                }
            }
            catch (Exception ex)
            {
                // The refusal's message is its resource key (LOGIN_FAILED_HDR, USER_NOT_EXIST_IN_AD ...).
                lblMessage.Text = Server.HtmlEncode(ex.Message);
            }
        }
    }
}
