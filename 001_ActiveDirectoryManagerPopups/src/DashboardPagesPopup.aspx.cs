/*
 * A popup page for editing one dashboard group of the logged-in user: its name, and which
 * dashboard pages it holds with their display names. On first load it reads the user's groups and
 * that group's pages into view-state datasets, then binds a grid of every dashboard-linkable page,
 * ticking and naming the rows already in the group. On save it checks the grid against the stored
 * pages, adding, renaming or deleting rows. It then writes the groups table and, only if that
 * succeeds, the pages table, and tells the opener to refresh and close.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using ADM_Schema;
using DalsaTra.Persistance;
using SoldeVik.BFL;
using SoldeVik.Logger;
using SoldeVik.QueryHelper;
using ActiveDirectoryManager.Common;


namespace ActiveDirectoryManager.Popups
{
    public class DashboardPagesPopup : ADMBasePage
    {
        protected MireVo.ADM.Common.Controls.Literal Literal1;
        protected MireVo.ADM.Common.Controls.Literal Literal2;
        protected TextBox txtGrpName;
        protected HtmlInputHidden hdnGrpId;
        protected MireVo.ADM.Common.Controls.Literal Literal3;
        protected GridView gvPages;
        protected Button btnSave;
        protected Button imgBtnCancel;

        /// <summary>
        /// Lives in ViewState so the loaded rows survive postbacks. When nothing is stored, the
        /// getter returns a new empty dataset without saving it, so changes to that instance are
        /// lost unless it is assigned back through the setter.
        /// </summary>
        protected Dashboard_DataSet dsDashboardNew
        {
            get
            {
                Dashboard_DataSet sTemp = this.ViewState["dsDashboardNew"] as Dashboard_DataSet;
                if (sTemp == null)
                {
                    sTemp = new Dashboard_DataSet();
                }
                return sTemp;
            }
            set { this.ViewState["dsDashboardNew"] = value; }
        }


        /// <summary>
        /// Holds the groups and pages that btnSave_Click edits and saves. It has the same
        /// unsaved-empty-instance behaviour as dsDashboardNew, which is why fillPageGrpsDataset
        /// must assign it before fillPagesDataset merges into it.
        /// </summary>
        protected Dashboard_DataSet dsDashboard
          {
              get
              {
                  Dashboard_DataSet sTemp = this.ViewState["dsDashboard"] as Dashboard_DataSet;
                  if (sTemp == null)
                  {
                      sTemp = new Dashboard_DataSet();
                  }
                  return sTemp;
              }
              set { this.ViewState["dsDashboard"] = value; }
          }

        protected DataSet PagesDataSet
        {
            get
            {
                DataSet sTemp = this.ViewState["PagesDataSet"] as DataSet;
                if (sTemp == null)
                {
                    sTemp = new DataSet();
                }
                return sTemp;
            }
            set { this.ViewState["PagesDataSet"] = value; }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and passes
        /// null through unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads the group's page rows into a fresh dsDashboardNew, where gvPages_RowDataBound
        /// finds them. It also merges them into dsDashboard alongside the groups.
        /// </summary>
        private void fillPagesDataset(string strUsrId, string strGrpId)
        {

            try
            {
                const String componentName = "DASHBOARD_PAGES";



                dsDashboardNew = new Dashboard_DataSet();
                dsDashboardNew.Merge(DBAccess.GetDataSet(QueryHelper.GetQuery("GET_ALL_DASHBOARD_PAGES", "page_group_id='" + SqlEscape(strGrpId) + "' and user_id='" + SqlEscape(strUsrId) + "'"),
                    componentName));
                // Merge changes the stored instance only if dsDashboard was set earlier in the
                // request. Page_Load guarantees this by calling fillPageGrpsDataset first.
                dsDashboard.Merge(dsDashboardNew);

            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces both datasets with the user's groups in sort order, so any pages merged before
        /// this call are dropped.
        /// </summary>
        private void fillPageGrpsDataset(string strUser)
        {

            try
            {
                const string componentName = "DASHBOARD_GROUPS";

                dsDashboardNew = new Dashboard_DataSet();
                dsDashboardNew.Merge(DBAccess.GetDataSet(QueryHelper.GetQuery("GET_ALL_DASHBOARD_GRPS", "user_id='" + SqlEscape(strUser) + "' order by sort_order"),
                    componentName));
                dsDashboard = dsDashboardNew;
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Binds every page flagged as a dashboard link, not only the group's pages. Each bound row
        /// raises gvPages_RowDataBound, which needs dsDashboardNew already filled.
        /// </summary>
        private void fillGrid()
        {

            try
            {
                const String componentName = "security_PAGES";

                DataSet dsPages = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_ALL_DASHBOARD_PAGES_EDIT", "IS_DASHBOARD_LINK='Y'")
                    , componentName);
                gvPages.DataSource = dsPages;
                gvPages.DataBind();
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Returns true for any role string, so role checks pass on this page.
        /// </summary>
        public override bool IsInRole(string role)
        {
            return true;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // These three headers stop browsers and proxies from caching the popup, so
                // reopening it always shows current data.
                Response.Expires = 0;
                Response.Cache.SetNoStore();
                Response.AppendHeader("Pragma", "no-cache");

                // Data is loaded only on the first request. Postbacks rely on the ViewState-held
                // datasets and the grid's own state.
                if (!Page.IsPostBack)
                {
                    fillPageGrpsDataset(Login_User_Id);
                    if (Request.QueryString["GrpId"] != null)
                    {
                        string grp = Request.QueryString["GrpId"];
                        hdnGrpId.Value = grp;
                        //Bind group Name
                        const String cmpnt = "DashBoard_Reports";

                        DataSet dsGrpName = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_PAGE_NAME", "group_id='" + SqlEscape(grp) + "' and user_id='" + SqlEscape(Login_User_Id) + "'"), cmpnt);

                        // Takes the first matching row. If the query returns no rows, the indexer
                        // throws and the catch below logs the error, leaving the page partly
                        // filled.
                        txtGrpName.Text = dsGrpName.Tables[0].Rows[0]["DESCRIPTION"].ToString();

                        // Order matters: groups first, because this call merges into dsDashboard,
                        // and this before fillGrid, because row binding reads dsDashboardNew.
                        fillPagesDataset(Login_User_Id, grp);
                        fillGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so the popup still renders.
                LogError.Publish(ex);
            }

        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                bool blChk;

                GridViewRowCollection gridRows = gvPages.Rows;
                Dashboard_DataSet.DASHBOARD_PAGESRow objDashboardPagesRow = null;

                Dashboard_DataSet.DASHBOARD_GROUPSRow objDashboardGrpRow =
                    (Dashboard_DataSet.DASHBOARD_GROUPSRow)
                        dsDashboard.DASHBOARD_GROUPS.Select(dsDashboard.DASHBOARD_GROUPS.GROUP_IDColumn.ColumnName + "='" + hdnGrpId.Value + "'")[0];
                objDashboardGrpRow.DESCRIPTION = txtGrpName.Text;

                // Iterates a copy because the loop adds and deletes rows in the live table, which
                // would break enumeration of its Rows. The copy is a snapshot of the pages present
                // before the save.
                DataTable dt = dsDashboard.DASHBOARD_PAGES.Copy();
                int iRows = dt.Rows.Count;
                if (iRows > 0)
                {
                    // Example: stored pages A and B, grid ticks A and C. On the pass for A, C is
                    // added and A's description is updated. On the pass for B, C already exists
                    // and B is unticked, so B is deleted.
                    foreach (DataRow dr in dt.Rows)
                    {
                        //On reload check for uncheck:
                        blChk = false;
                        foreach (GridViewRow currRow in gridRows)
                        {
                            var chkSelected = (CheckBox)currRow.FindControl("chksel");
                            if (chkSelected.Checked)
                            {

                                var hdnChkSelected = (HiddenField)currRow.FindControl("hdnPageId");
                                var txtDescription = (TextBox)currRow.FindControl("txtPage");
                                DataRow[] currDashboardPageRow = dsDashboard.DASHBOARD_PAGES.Select("page_id='" + hdnChkSelected.Value + "'");
                                // Select skips deleted rows and matches rows added on earlier
                                // passes. A ticked page therefore gets added only once, on the
                                // first pass of the outer loop.
                                if (currDashboardPageRow.Length == 0)
                                {
                                    objDashboardPagesRow = dsDashboard.DASHBOARD_PAGES.NewDASHBOARD_PAGESRow();
                                    objDashboardPagesRow.PAGE_ID = hdnChkSelected.Value;
                                    objDashboardPagesRow.DESCRIPTION = txtDescription.Text;
                                    objDashboardPagesRow.PAGE_GROUP_ID = hdnGrpId.Value;
                                    objDashboardPagesRow.USER_ID = Login_User_Id;
                                    dsDashboard.DASHBOARD_PAGES.AddDASHBOARD_PAGESRow(objDashboardPagesRow);
                                }

                                if (dr["PAGE_ID"].ToString() == hdnChkSelected.Value)
                                {
                                    objDashboardPagesRow = (Dashboard_DataSet.DASHBOARD_PAGESRow)
                                        dsDashboard.DASHBOARD_PAGES.Select("PAGE_ID='" + dr["PAGE_ID"] + "'")[0];
                                    objDashboardPagesRow.DESCRIPTION = txtDescription.Text;
                                    blChk = true;
                                }
                            }
                        }
                        // No ticked grid row matched this stored page, so it was unticked and is
                        // marked for deletion.
                        if (!blChk)
                        {
                            dsDashboard.DASHBOARD_PAGES.Select("PAGE_ID='" + dr["PAGE_ID"] + "'")[0].Delete();
                        }
                    }
                }
                else
                {
                    // With no stored pages, every ticked row is simply added.
                    foreach (GridViewRow currRow in gridRows)
                    {
                        if (((CheckBox)currRow.FindControl("chksel")).Checked)
                        {
                            objDashboardPagesRow = dsDashboard.DASHBOARD_PAGES.NewDASHBOARD_PAGESRow();
                            objDashboardPagesRow.PAGE_ID = ((HiddenField)currRow.FindControl("hdnPageId")).Value;
                            objDashboardPagesRow.DESCRIPTION = ((TextBox)currRow.FindControl("txtPage")).Text;
                            objDashboardPagesRow.PAGE_GROUP_ID = hdnGrpId.Value;
                            objDashboardPagesRow.USER_ID = Login_User_Id;
                            dsDashboard.DASHBOARD_PAGES.AddDASHBOARD_PAGESRow(objDashboardPagesRow);
                        }
                    }
                }

                bool hasEmptyDescription = false;
                for (int k = 0; k < dsDashboard.DASHBOARD_PAGES.Rows.Count; k++)
                {
                    // Deleted rows are skipped first because reading a field of a deleted row
                    // throws. The && keeps that order.
                    if (dsDashboard.DASHBOARD_PAGES.Rows[k].RowState.ToString() != "Deleted" && dsDashboard.DASHBOARD_PAGES.Rows[k]["DESCRIPTION"].ToString() == "")
                    {
                        hasEmptyDescription = true;
                    }
                }


                if (!hasEmptyDescription)
                {
                    var objMaster = new MasterFacade();
                    // Groups are written first. Pages are written only if that call returns
                    // "success" in any letter case, so a failed group update leaves the page
                    // changes unsaved.
                    string strupdResult = objMaster.Update(dsDashboard, dsDashboard.Tables["DASHBOARD_GROUPS"].TableName, "DASHBOARD_SETTINGS", User);
                    if (strupdResult.ToLower() == "success")
                        strupdResult = objMaster.Update(dsDashboard, dsDashboard.Tables["DASHBOARD_PAGES"].TableName, "DASHBOARD_SETTINGS", User);
                    if (strupdResult.ToLower() == "success")
                        ScriptManager.RegisterClientScriptBlock(this, GetType(), "SaveSuccess", "jPopUpParentCallBack();jPopUpParentClose()", true);
                    else
                        Page.RegisterStartupScript("expire", "<script>javascript:showMessage('alertbox','" + HttpUtility.JavaScriptStringEncode(strupdResult) + "');</script>");
                }
                else
                {
                    Page.RegisterStartupScript("expire", "<script>javascript:showMessage('alertbox','Names Visible As should not be Empty');</script>");
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                Page.RegisterStartupScript("expire", "<script>javascript:showMessage('alertbox','" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
            }
        }

        /// <summary>
        /// Ticks and fills the name of each grid row whose page id is in the group's loaded pages.
        /// Rows not in the group stay unticked with their default text.
        /// </summary>
        protected void gvPages_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var hdnPageId = (HiddenField)e.Row.FindControl("hdnPageId");
                DataRow[] dtFoundRows = dsDashboardNew.Tables["DASHBOARD_PAGES"].Select("page_id='" + hdnPageId.Value + "'");
                if (dtFoundRows.Length != 0)
                {
                    var txtDescription = (TextBox)e.Row.FindControl("txtPage");
                    txtDescription.Text = dtFoundRows[0]["DESCRIPTION"].ToString();
                    var chkSelected = (CheckBox)e.Row.FindControl("chksel");
                    chkSelected.Checked = true;
                }
            }
        }

        /// <summary>
        /// Only closes the popup through the parent window. Nothing is saved, and the parent gets
        /// no refresh callback.
        /// </summary>
        protected void imgBtnCancel_Click(object sender, EventArgs e)
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "Close", "jPopUpParentClose();", true);
        }
    }
}
