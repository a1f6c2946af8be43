namespace ActiveDirectoryManager.Popups
{
    public partial class ExchFeatures
    {
        protected global::MireVo.ADM.Common.Controls.Literal Literal6;
        protected global::MireVo.ADM.Common.Controls.Literal Literal7;
        protected global::System.Web.UI.WebControls.RadioButton rbtnOutLookMobAccessEnable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnOutLookMobAccessDisable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnNotifiEnable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnNotifiDisable;
        protected global::MireVo.ADM.Common.Controls.Literal Literal9;
        protected global::System.Web.UI.WebControls.RadioButton rbtnInitSyncEnable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnInitSyncDisable;
        protected global::MireVo.ADM.Common.Controls.Literal Literal8;
        protected global::System.Web.UI.WebControls.RadioButton rbtnOutLookWebEnable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnOutLookWebDisable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnPOP3Enable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnPOP3Disable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnIMAP4Enable;
        protected global::System.Web.UI.WebControls.RadioButton rbtnIMAP4Disable;
        protected global::System.Web.UI.WebControls.Button imgbtnExchFeatures;
        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
