/*
 * Assigns the users picked in this popup to a security role, then makes sure each of them has
 * dashboard settings. The user list arrives twice. lstMembers supplies the display names, and the
 * hidden field hdnLstMembers holds '♥'-separated entries with each user's GUID after the last '♠'.
 * After the role rows are created with the RoleId kept in ViewState, each user's dashboard tables
 * are loaded. Any table with no rows for that user is filled by copying the rows stored for
 * USER_ID "1". Outcomes are shown through client-side message scripts, and the popup's div is
 * hidden after every save attempt.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.DirectoryServices;
using BFL_Masters = SoldeVik.BFL.MasterFacade;
using TortatiaResources = Resources.TortatiaResources;
using TortatiaConstants = MireVo.ADM.Common.Utils.AppConstants;
using DalsaTra = DalsaTra.Persistance;
using ADM_Schema;
using QueryConstants = SoldeVik.QueryHelper;
using TortatiaUtils = MireVo.ADM.Common.Utils.TortatiaUtils;
using ActiveDirectoryManager.Common;
using BEL;
using DalsaTra.Persistance;
///<summary>
/// frmSecurityAddUsers-->Saving the users into DB
///</summary>
namespace ActiveDirectoryManager.Popups
{
    public partial class frmSecurityAddUsers : ADMBasePage
    {
        /// <summary>
        /// Reading RoleId refreshes this field from ViewState every time, so it carries no value of
        /// its own between postbacks.
        /// </summary>
        private int _roleId;
        /// <summary>
        /// These row fields are reused for each copied default row, and each loop creates a fresh
        /// row before filling it.
        /// </summary>
        private Dashboard_DataSet.DASHBOARD_SETTINGS_NEWRow NewPageRow;
        private Dashboard_DataSet.DASHBOARD_GROUPSRow NewGroupsRow;
        private Dashboard_DataSet.DASHBOARD_PAGESRow NewGrpPagesRow;
        private Dashboard_DataSet dsDashboardNew;

        /// <summary>
        /// Returns true for every role name, so role checks made through this override never turn
        /// this page away.
        /// </summary>
        public override bool IsInRole(string role)
        {
            return true;
        }

        /// <summary>
        /// Kept in ViewState so it survives postbacks. Reads give 0 until Page_Load stores the
        /// query-string value on the first request.
        /// </summary>
        private Int32 RoleId
        {
            get
            {
                _roleId = ViewState["roleId"] == null ? 0 : Convert.ToInt32(ViewState["roleId"]);

                return _roleId;
            }
            set
            {
                ViewState["roleId"] = value;
            }
        }

        /// <summary>
        /// This property used to store the dataset in view state
        /// </summary>
        protected Dashboard_DataSet dsDashboard
        {
            // When ViewState holds no dataset, the getter returns a new empty one without storing
            // it, so rows added to it would be lost. The save loop therefore assigns dsDashboard
            // first, and every later read returns that same stored instance.
            get
            {
                Dashboard_DataSet result = ViewState["dsDashboard"] as Dashboard_DataSet;
                if (result == null)
                {
                    result = new Dashboard_DataSet();
                }
                return result;
            }
            set
            {
                ViewState["dsDashboard"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request reads the query string, and Convert.ToInt32 gives 0 if RoleId
            // is missing there. Later postbacks keep the ViewState value.
            if (!IsPostBack)
                RoleId = Convert.ToInt32(Request.QueryString["RoleId"]);
            TortatiaUtils utils = new TortatiaUtils();
            // This runs on every request before the click handlers, so imgSaveUsers_Click sees
            // lstMembers as ListBoxViewStateNew left it for the current hidden-field text.
            if (hdnLstMembers.Value.Length > 0)
            {
                utils.ListBoxViewStateNew(ref lstMembers, hdnLstMembers.Value);
            }
        }

        /// <summary>
        /// This event use for save user role
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void imgSaveUsers_Click(object sender, ImageClickEventArgs e)
        {
            string Result = string.Empty;
            string Message = string.Empty;
            BFL_Masters objBFLMasters = null;
            try
            {
                // Only USER_GUID, ROLE_ID and USER_NAME are filled in below; the audit columns
                // stay empty in these rows.
                DataSet dset = new DataSet();
                DataTable dt = new DataTable();
                dt.TableName = "SECURITY_USER_ROLES";
                dt.Columns.Add("USER_GUID");
                dt.Columns.Add("ROLE_ID");
                dt.Columns.Add("USER_NAME");
                dt.Columns.Add("CREATED_BY");
                dt.Columns.Add("CREATED_DATE");
                dt.Columns.Add("LAST_UPDT_BY");
                dt.Columns.Add("LAST_UPDT_DATE");
                string[] hdnlist;
                // Entries pair with lstMembers items by position: entry i gives the GUID for item
                // i's text. For "Name♠abc" the GUID is "abc". An entry with no '♠' yields the
                // whole entry, because LastIndexOf returns -1 and -1 + 1 is 0. Empty entries, such
                // as the one after a trailing '♥', are skipped.
                hdnlist = hdnLstMembers.Value.Split('♥');
                // The loop runs to lstMembers.Items.Count, so hdnlist must hold at least that many
                // entries, in the same order as the list.
                for (int rowId = 0; rowId < lstMembers.Items.Count; rowId++)
                {
                    if (hdnlist[rowId] != "")
                    {
                        DataRow dr = dt.NewRow();
                        dr["USER_GUID"] = hdnlist[rowId].Substring(hdnlist[rowId].LastIndexOf('♠') + 1);
                        dr["ROLE_ID"] = RoleId;
                        dr["USER_NAME"] = lstMembers.Items[rowId].Text;
                        dt.Rows.Add(dr);
                    }

                }

                dset.Tables.Add(dt);

                objBFLMasters = new SoldeVik.BFL.MasterFacade();

                // Create returns a status string. "Success" leads to the dashboard set-up,
                // "Exists" to an information message, and any other text is shown as the error
                // message itself.
                Result = objBFLMasters.Create(dset, "SECURITY_USER_ROLES", "TABLE_GENERAL", User);


                if (Result.Equals("Success"))
                {
                    // Unlike the loop above, this one walks every hidden entry rather than
                    // stopping at lstMembers.Items.Count, and checks the dashboard for each
                    // non-empty entry.
                    for (int j = 0; j < hdnlist.Length; j++)
                    {
                        if (hdnlist[j] != "")
                        {
                            #region CheckExistense
                            string[] strar = new string[] { "DASHBOARD_SETTINGS_NEW", "DASHBOARD_GROUPS", "DASHBOARD_PAGES" };
                            DBParameter paramSecurity = new DBParameter("USER_ID", hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1));
                            dsDashboardNew = new Dashboard_DataSet();
                            // One query fills all three tables for this user's GUID. The result is
                            // stored through dsDashboard, so the default rows added below and the
                            // Update calls all work on that one dataset.
                            dsDashboardNew.Merge(DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_DASH_ALL_GRAPHS_USR", null), strar, paramSecurity));
                            this.dsDashboard = dsDashboardNew;//Assgin dsHomeDashboard to dsDashboard dataset
                            // These copies are used only to count the user's existing rows before
                            // any defaults are added.
                            DataTable dsHomePage = dsDashboard.DASHBOARD_SETTINGS_NEW.Copy();
                            DataTable dsHomeGroup = dsDashboard.DASHBOARD_GROUPS.Copy();
                            DataTable dsHomePages = dsDashboard.DASHBOARD_PAGES.Copy();
                            int homePageCount = dsHomePage.Rows.Count;
                            int groupCount = dsHomeGroup.Rows.Count;
                            int pageCount = dsHomePages.Rows.Count;
                            //This code for if user have not Home Page
                            if (homePageCount == 0)
                            {
                                // The defaults are the rows held for USER_ID "1". Each copy takes
                                // the new user's GUID as USER_ID, CREATED_BY and LAST_UPDT_BY, and
                                // the current time as both dates.
                                DBParameter paramHomePage = new DBParameter("USER_ID", "1");
                                DataSet dsNewHomePage = DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_DASH_GRAPHS_USR", null), strar[0], paramHomePage);
                                for (int i = 0; i < dsNewHomePage.Tables[strar[0]].Rows.Count; i++)
                                {
                                    NewPageRow = dsDashboard.DASHBOARD_SETTINGS_NEW.NewDASHBOARD_SETTINGS_NEWRow();
                                    NewPageRow.PAGE_CODE = dsNewHomePage.Tables[strar[0]].Rows[i]["PAGE_CODE"].ToString();
                                    NewPageRow.PARENT_ID = dsNewHomePage.Tables[strar[0]].Rows[i]["PARENT_ID"].ToString();
                                    NewPageRow.USER_ID = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewPageRow.CREATED_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewPageRow.CREATED_DATE = DateTime.Now;
                                    NewPageRow.LAST_UPDT_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewPageRow.LAST_UPDT_DATE = DateTime.Now;
                                    dsDashboard.DASHBOARD_SETTINGS_NEW.AddDASHBOARD_SETTINGS_NEWRow(NewPageRow);
                                }
                                objBFLMasters = new SoldeVik.BFL.MasterFacade();
                                // Each table is saved in its own Update call. These calls
                                // overwrite Result, but it is not checked again because the
                                // success branch has already been chosen.
                                Result = objBFLMasters.Update(dsDashboard, "DASHBOARD_SETTINGS_NEW", "DASHBOARD_SETTINGS", User);
                            }
                            //This code for if user have not Group
                            if (groupCount == 0)
                            {
                                // Groups are checked independently of home-page settings, so a
                                // user who has settings but no groups receives only the default
                                // groups.
                                DBParameter paramGrp = new DBParameter("USER_ID", "1");
                                DataSet dsDefaultGroups = DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_ALL_DASHBOARD_GRPS_USR", null), strar[1], paramGrp);
                                for (int i = 0; i < dsDefaultGroups.Tables[strar[1]].Rows.Count; i++)
                                {
                                    NewGroupsRow = dsDashboard.DASHBOARD_GROUPS.NewDASHBOARD_GROUPSRow();
                                    NewGroupsRow.PAGE_GROUP_NAME = dsDefaultGroups.Tables[strar[1]].Rows[i]["PAGE_GROUP_NAME"].ToString();
                                    NewGroupsRow.DESCRIPTION = dsDefaultGroups.Tables[strar[1]].Rows[i]["DESCRIPTION"].ToString();
                                    // The value is turned into text and then parsed, so a
                                    // non-numeric GROUP_ID throws and stops all processing through
                                    // the general catch.
                                    NewGroupsRow.GROUP_ID = Convert.ToInt32(dsDefaultGroups.Tables[strar[1]].Rows[i]["GROUP_ID"].ToString());
                                    NewGroupsRow.USER_ID = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGroupsRow.CREATED_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGroupsRow.CREATED_DATE = DateTime.Now;
                                    NewGroupsRow.LAST_UPDT_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGroupsRow.LAST_UPDT_DATE = DateTime.Now;
                                    //Gets the recent sort order
                                    NewGroupsRow.SORT_ORDER = dsDefaultGroups.Tables[strar[1]].Rows[i]["SORT_ORDER"].ToString();
                                    dsDashboard.DASHBOARD_GROUPS.AddDASHBOARD_GROUPSRow(NewGroupsRow);
                                }
                                objBFLMasters = new SoldeVik.BFL.MasterFacade();
                                Result = objBFLMasters.Update(dsDashboard, "DASHBOARD_GROUPS", "DASHBOARD_SETTINGS", User);
                            }
                            // Pages follow the same pattern, again independently of the other two
                            // tables.
                            if (pageCount == 0)
                            {
                                DBParameter paramBP = new DBParameter("USER_ID", "1");
                                DataSet dsDefaultPages = DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_ALL_DASHBOARD_PAGES_USR", null), strar[2], paramBP);
                                for (int i = 0; i < dsDefaultPages.Tables[strar[2]].Rows.Count; i++)
                                {
                                    NewGrpPagesRow = dsDashboard.DASHBOARD_PAGES.NewDASHBOARD_PAGESRow();
                                    NewGrpPagesRow.PAGE_ID = dsDefaultPages.Tables[strar[2]].Rows[i]["PAGE_ID"].ToString();
                                    NewGrpPagesRow.DESCRIPTION = dsDefaultPages.Tables[strar[2]].Rows[i]["DESCRIPTION"].ToString();
                                    NewGrpPagesRow.PAGE_GROUP_ID = dsDefaultPages.Tables[strar[2]].Rows[i]["PAGE_GROUP_ID"].ToString();
                                    NewGrpPagesRow.USER_ID = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGrpPagesRow.CREATED_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGrpPagesRow.CREATED_DATE = DateTime.Now;
                                    NewGrpPagesRow.LAST_UPDT_BY = hdnlist[j].Substring(hdnlist[j].LastIndexOf('♠') + 1);
                                    NewGrpPagesRow.LAST_UPDT_DATE = DateTime.Now;
                                    //Set Sequence we get from dataset
                                    NewGrpPagesRow.SORT_ORDER = dsDefaultPages.Tables[strar[2]].Rows[i]["SORT_ORDER"].ToString();
                                    dsDashboard.DASHBOARD_PAGES.AddDASHBOARD_PAGESRow(NewGrpPagesRow);
                                }
                                objBFLMasters = new SoldeVik.BFL.MasterFacade();
                                Result = objBFLMasters.Update(dsDashboard, "DASHBOARD_PAGES", "DASHBOARD_SETTINGS", User);
                            }
                            #endregion
                        }
                    }
                    Message = TortatiaResources.SAVED_SUCCESSFULLY_MSG;
                    string disply = string.Format(MireVo.ADM.Common.Utils.AppConstants.DisplayMessageFunction, MireVo.ADM.Common.Utils.AppConstants.DisplayMessageType.SUCCESS.ToString(), Message);
                    ScriptManager.RegisterStartupScript(Page, GetType(), "DispMsg", disply, true);
                }
                else if (Result.Equals("Exists"))
                {
                    // An existing assignment gives an information message and skips the dashboard
                    // set-up.
                    string msgboxResult = TortatiaResources.ALREADY_EXISTS_MSG;
                    string disply = string.Format(MireVo.ADM.Common.Utils.AppConstants.DisplayMessageFunction, MireVo.ADM.Common.Utils.AppConstants.DisplayMessageType.INFORMATION.ToString(), msgboxResult);
                    ScriptManager.RegisterStartupScript(Page, GetType(), "DispMsg", disply, true);
                }
                else
                {
                    // Any other status text from Create becomes the displayed error message
                    // unchanged.
                    Message = Result;
                    string disply = string.Format(MireVo.ADM.Common.Utils.AppConstants.DisplayMessageFunction, MireVo.ADM.Common.Utils.AppConstants.DisplayMessageType.Error.ToString(), Message);
                    ScriptManager.RegisterStartupScript(Page, GetType(), "DispMsg", disply, true);
                }

            }
            catch (System.TimeoutException)
            {
                this.Response.Redirect("~/Logout.aspx", true);
            }
            catch (Exception ex)
            {
                // Other exceptions are only logged. No message script is registered, so the user
                // sees no error text.
                SoldeVik.Logger.LogError.Publish(ex);
            }
            finally
            {
                objBFLMasters = null;
                // The list is cleared and the div hidden whatever the outcome, including after an
                // exception.
                lstMembers.Items.Clear();
                Page.RegisterStartupScript("", "<Script>divInVisible();</Script>");
            }
        }

        protected void uCtrlSelectDomain_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selected domain makes the div visible again through client script.
            Page.RegisterStartupScript("", "<Script>divVisible();</Script>");
        }
    }
}
