namespace ActiveDirectoryManager.Popups
{
    public partial class frmSecurityAddUsers
    {
        protected global::MireVo.ADM.Common.Controls.Literal Literal10;
        protected global::ActiveDirectoryManager.Controls.SelectDomainControl uCtrlSelectDomain;
        protected global::MireVo.ADM.Common.Controls.Literal Literal11;
        protected global::System.Web.UI.WebControls.ListBox lstMembers;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnLstMembers;
        protected global::System.Web.UI.WebControls.ImageButton imgSaveUsers;
        protected global::System.Web.UI.WebControls.ImageButton btnCancel2;
    }
}
