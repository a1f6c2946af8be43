namespace ActiveDirectoryManager.Popups
{
    public partial class frmOUPrivilages
    {
        protected global::MireVo.ADM.Common.Controls.Literal Literal5;

        protected global::System.Web.UI.WebControls.Label lblNote;

        protected global::MireVo.ADM.Common.Controls.Literal Literal1;

        protected global::System.Web.UI.WebControls.TreeView tvLeft;

        protected global::System.Web.UI.WebControls.Button btnSelect;

        protected global::System.Web.UI.WebControls.Button btnDeSelect;

        protected global::System.Web.UI.WebControls.TreeView tvRight;

        protected global::System.Web.UI.WebControls.Button btnOk;

        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
