/*
 * Lets a user move Active Directory organizational units between two tree views: the left tree
 * holds available OUs and the right tree holds selected ones. Every OU of one domain is loaded
 * once into session as a flat table with OU_GUID, PARENT_GUID and OU_NAME columns, under a
 * synthetic root row "1" named after the domain. On first load Page_Load takes the mode from the
 * query string, drops the cached OU list and calls BindTreeview, which splits the OUs between the
 * two session-held DataSets by set difference. The select and deselect buttons walk the checked
 * nodes and move each row, with its ancestors, from one DataSet to the other, then rebind both
 * trees. OK either hands the right-side selection back through session, or inserts new permission
 * rows and deletes removed ones for the user in USERGUID, and then deletes that user's saved
 * report filters.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using SoldeVik.BFL;
using DalsaTra.Persistance;
using QH = SoldeVik.QueryHelper.QueryHelper;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using ActiveDirectoryManager.Common;
using System.Linq;

namespace ActiveDirectoryManager.Popups
{
    public partial class frmOUPrivilages : ADMSearchPage
    {
        #region Default Methods
        /// <summary>
        /// Answers true for every role name, so a role check that goes through this override never
        /// blocks the page.
        /// </summary>
        public override bool IsInRole(string role)
        {
            return true;
        }

        /// <summary>
        /// Holds the OUs the user already had permissions for, as loaded by GetRightTreeDS; btnOk
        /// checks it so it inserts only new OUs, and PrepareRowsToDelete checks it to find OUs that
        /// were removed. When nothing is stored, the getter returns a new empty table without
        /// storing it.
        /// </summary>
        protected DataTable dtPreSelectedOUS
        {
            get
            {
                DataTable dt = Session["DTPRESELECTEDOUS"] as DataTable;
                if (dt == null)
                {
                    dt = new DataTable();
                }
                return dt;
            }
            set
            {
                Session["DTPRESELECTEDOUS"] = value;
            }
        }

        /// <summary>
        /// Builds the domain's full OU list on first read and caches it in session; the Move
        /// methods treat it as the master copy for rows and parents. Reading it also sets DomainID
        /// and DomainName as a side effect. Page_Load assigns null so that each opening of the
        /// popup reloads it.
        /// </summary>
        protected DataTable AllOUs
        {
            get
            {
                if (Session["AllOUs"] == null)
                {
                    string roleid = Request.QueryString["RoleId"];
                    // Without a RoleId in the query string, the domain comes from session and both
                    // session keys must be set, since ToString on a missing entry throws a
                    // NullReferenceException; with a RoleId, the domain comes from DMNID and its
                    // name is looked up in the DOMAIN table.
                    if (roleid == null)
                    {
                        DomainID = Session["AddHDDmnId"].ToString();
                        DomainName = Session["DomainName"].ToString();
                    }
                    else
                    {
                        DomainID = Request.QueryString["DMNID"];
                        DomainName = DBAccess.ExecuteScalar("SELECT D.DOMAIN_NAME FROM DOMAIN D WHERE D.DOMAIN_ID='" + EscapeSqlValue(DomainID) + "'").ToString();
                    }
                    DataTable dtNew = new DataTable();
                    dtNew.Columns.Add("OU_GUID", typeof(string));
                    dtNew.Columns.Add("PARENT_GUID", typeof(string));
                    dtNew.Columns.Add("OU_NAME", typeof(string));
                    // The synthetic root has OU_GUID "1" and a DBNull PARENT_GUID, so
                    // HierarchicalDataSet shows it as the single top node, and the upward
                    // recursions in this page stop at it.
                    DataRow rootRow = dtNew.NewRow();
                    rootRow["OU_GUID"] = "1";
                    rootRow["OU_NAME"] = DomainName;
                    dtNew.Rows.Add(rootRow);
                    // int.Parse throws a FormatException when DomainID is not numeric.
                    // GetOUStoBind receives the table by ref, together with the root guid "1", and
                    // whatever the table holds afterwards is what gets cached.
                    PickerManager pickerManager = new PickerManager(int.Parse(DomainID), IUser);
                    pickerManager.GetOUStoBind(ref dtNew, dtNew.Rows[0]["OU_GUID"].ToString());
                    Session["AllOUs"] = dtNew;
                }
                return Session["AllOUs"] as DataTable;
            }
            set
            {
                Session["AllOUs"] = value;
            }
        }

        /// <summary>
        /// Kept in ViewState; because PageStatePersister is overridden with
        /// SessionPageStatePersister, this state is held in session rather than in the page's
        /// hidden field.
        /// </summary>
        protected string DomainID
        {
            get
            {
                return ViewState["DOMAINID"] as string;
            }
            set
            {
                ViewState["DOMAINID"] = value;
            }
        }

        protected string DomainName
        {
            get
            {
                return ViewState["DOMAINNAME"] as string;
            }
            set
            {
                ViewState["DOMAINNAME"] = value;
            }
        }

        /// <summary>
        /// Stored as the enum value and parsed back from its string form; when nothing has been
        /// stored, the getter returns Default.
        /// </summary>
        protected _Mode Mode
        {
            get
            {
                if (ViewState["Type"] != null)
                {
                    return (_Mode)Enum.Parse(typeof(_Mode), ViewState["Type"].ToString());
                }
                return _Mode.Default;
            }
            set
            {
                ViewState["Type"] = value;
            }
        }

        /// <summary>
        /// Backs tvLeft, and only Tables[0] is ever used. A fresh DataSet created here has no
        /// tables, so code that reads Tables[0] depends on BindTreeview having assigned a filled
        /// DataSet first.
        /// </summary>
        protected DataSet LeftTreeDataSource
        {
            get
            {
                if (Session["LEFTTREEDATASOURCE"] == null)
                {
                    Session["LEFTTREEDATASOURCE"] = new DataSet();
                }
                return Session["LEFTTREEDATASOURCE"] as DataSet;
            }
            set
            {
                Session["LEFTTREEDATASOURCE"] = value;
            }
        }

        /// <summary>
        /// Follows the same lazy session pattern as LeftTreeDataSource, under the key
        /// "SeletedOUsLeft".
        /// </summary>
        protected DataSet dsSelectedLeft
        {
            get
            {
                if (Session["SeletedOUsLeft"] == null)
                {
                    Session["SeletedOUsLeft"] = new DataSet();
                }
                return Session["SeletedOUsLeft"] as DataSet;
            }
            set
            {
                Session["SeletedOUsLeft"] = value;
            }
        }

        protected DataSet FilterRoleDataSet
        {
            get
            {
                if (Session["FILTERROLEDATASET"] == null)
                {
                    Session["FILTERROLEDATASET"] = new DataSet();
                }
                return Session["FILTERROLEDATASET"] as DataSet;
            }
            set
            {
                Session["FILTERROLEDATASET"] = value;
            }
        }

        /// <summary>
        /// Backs tvRight. Every read looks the domain name up in the database again, and the domain
        /// id comes from session or from the query string just as in AllOUs.
        /// </summary>
        protected DataSet RightTreeDataSource
        {
            get
            {
                string roleid = Request.QueryString["RoleId"];
                if (roleid == null)
                {
                    string domainid = Session["AddHDDmnId"].ToString();
                    DomainName = DBAccess.ExecuteScalar("SELECT D.DOMAIN_NAME FROM DOMAIN D WHERE D.DOMAIN_ID='" + EscapeSqlValue(domainid) + "'").ToString();
                }
                else
                {
                    string domainid = Request.QueryString["DMNID"];
                    DomainName = DBAccess.ExecuteScalar("SELECT D.DOMAIN_NAME FROM DOMAIN D WHERE D.DOMAIN_ID='" + EscapeSqlValue(domainid) + "'").ToString();
                }
                // When the entry is null, it is replaced with the root-only DsModel, so this
                // getter never returns null. Assigning null (as happens when GetRightTreeDS
                // returns null) therefore makes the next read return a tree that holds only the
                // domain root.
                if (Session["RIGHTTREEDATASOURCE"] == null)
                {
                    Session["RIGHTTREEDATASOURCE"] = DsModel;
                }
                return Session["RIGHTTREEDATASOURCE"] as DataSet;
            }
            set
            {
                Session["RIGHTTREEDATASOURCE"] = value;
            }
        }

        /// <summary>
        /// Builds a new DataSet on every call, holding one root row with OU_GUID "1" and the
        /// current DomainName. Changes to the result therefore never persist; callers either assign
        /// it to a source or copy its root row out.
        /// </summary>
        protected DataSet DsModel
        {
            get
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("OU_GUID", typeof(string));
                dt.Columns.Add("PARENT_GUID", typeof(string));
                dt.Columns.Add("OU_NAME", typeof(string));
                DataRow row = dt.NewRow();
                row["OU_GUID"] = "1";
                row["OU_NAME"] = DomainName;
                dt.Rows.Add(row);
                DataSet ds = new DataSet() { Tables = { dt } };
                return ds;
            }
        }

        /// <summary>
        /// Follows the same lazy session pattern, under the key "DBDATASET".
        /// </summary>
        protected DataSet dsRight
        {
            get
            {
                if (Session["DBDATASET"] == null)
                {
                    Session["DBDATASET"] = new DataSet();
                }
                return Session["DBDATASET"] as DataSet;
            }
            set
            {
                Session["DBDATASET"] = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Backed by session key "DT", and its getter returns an unstored empty table when the key
        /// is missing. The local variables named dt in BindTreeview and btnOk hide this property.
        /// </summary>
        protected DataTable dt
        {
            get
            {
                DataTable dt = Session["DT"] as DataTable;
                if (dt == null)
                {
                    dt = new DataTable();
                }
                return dt;
            }
            set
            {
                Session["DT"] = value;
            }
        }

        /// <summary>
        /// Backed by session key "rolePagesDS", and its getter returns an unstored empty DataSet
        /// when the key is missing.
        /// </summary>
        protected DataSet dsAllDomainsRole
        {
            get
            {
                DataSet dsRolePages = Session["rolePagesDS"] as DataSet;
                if (dsRolePages == null)
                {
                    dsRolePages = new DataSet();
                }
                return dsRolePages;
            }
            set
            {
                Session["rolePagesDS"] = value;
            }
        }

        #endregion

        /// <summary>
        /// Fills both trees from AllOUs. Default mode: left = AllOUs minus the user's saved OUs,
        /// and right = the saved OUs plus every missing ancestor. AddonMultiUsers mode: right = the
        /// selection kept in session, and left = AllOUs minus that selection. Example for Default:
        /// with 1 &gt; A &gt; B and B saved, left is {1, A} and right is {B, A, 1}, so A shows on
        /// both sides as structure.
        /// </summary>
        private void BindTreeview()
        {
            try
            {
                tvLeft.Nodes.Clear();
                tvRight.Nodes.Clear();
                DataSet ds = new DataSet();
                DataTable dt = AllOUs;
                // Works on a copy, so that row deletions in the left tree never reach the cached
                // AllOUs table that the Move methods use as their master list.
                ds.Tables.Add(dt.Copy());
                LeftTreeDataSource = ds;
                RightTreeDataSource = GetRightTreeDS();
                if (Mode == _Mode.AddonMultiUsers)
                {
                    #region Mode AddonMultiUsers
                    if (RightTreeDataSource == null)
                    {
                        LeftTreeDataSource.Tables.Add(dt);
                    }
                    else
                    {
                        // Anonymous types compare by property values, so Except removes entries by
                        // guid string. The join back to dt then recovers complete rows from
                        // AllOUs.
                        var l = from c in LeftTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = c["OU_GUID"].ToString() };
                        var r = from b in RightTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = b["OU_GUID"].ToString() };
                        var difference = l.Except(r);
                        var results = from c in dt.AsEnumerable() join cd in difference on c["OU_GUID"].ToString() equals cd.OUGuid select c;
                        DataTable dtResults = new DataTable();
                        // CopyToDataTable throws on an empty sequence, so the empty table created
                        // just above is kept when nothing matches.
                        if (results.Count() > 0)
                            dtResults = results.CopyToDataTable();
                        DataSet dsLeftTree = new DataSet();
                        dsLeftTree.Tables.Add(dtResults);
                        LeftTreeDataSource = dsLeftTree;
                        // When the left side ends up empty, it falls back to the root-only model
                        // so that the domain node still shows.
                        if (dsLeftTree == null || dsLeftTree.Tables == null || dsLeftTree.Tables[0].Rows == null || dsLeftTree.Tables[0].Rows.Count == 0)
                            LeftTreeDataSource = DsModel;
                        // A selection kept from an earlier save includes root "1", so the
                        // difference removes the root from the left side as well; the root is
                        // added back here so the left tree keeps a top node.
                        DataRow[] ouRow = LeftTreeDataSource.Tables[0].Select("OU_GUID='1'");
                        if (ouRow == null || ouRow.Length == 0)
                        {
                            LeftTreeDataSource.Tables[0].Rows.Add(DsModel.Tables[0].Rows[0].ItemArray);
                        }
                    }
                    // HierarchicalDataSet links each row to the row whose OU_GUID equals its
                    // PARENT_GUID; a row whose parent is absent from the same table has no place
                    // in the tree.
                    tvLeft.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(LeftTreeDataSource, "OU_GUID", "PARENT_GUID");
                    tvLeft.DataBind();
                    tvLeft.CollapseAll();
                    if (RightTreeDataSource != null)
                    {
                        DataRow[] ouRow = RightTreeDataSource.Tables[0].Select("OU_GUID='1'");
                        if (ouRow == null || ouRow.Length == 0)
                        {
                            RightTreeDataSource.Tables[0].Rows.Add(DsModel.Tables[0].Rows[0].ItemArray);
                        }
                        tvRight.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(RightTreeDataSource, "OU_GUID", "PARENT_GUID");
                        tvRight.DataBind();
                        tvRight.CollapseAll();
                    }
                    else
                    {
                        RightTreeDataSource = DsModel;
                        tvRight.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(RightTreeDataSource, "OU_GUID", "PARENT_GUID");
                        tvRight.DataBind();
                        tvRight.CollapseAll();
                    }
                    // Exceptions from Expand are ignored, for instance when a tree has no nodes.
                    try
                    {
                        tvRight.Nodes[0].Expand();
                        tvLeft.Nodes[0].Expand();
                    }
                    catch (Exception)
                    {
                    }
                    #endregion
                }
                else
                {
                    // The left side is computed first; the right side is then derived against this
                    // already-reduced left set.
                    var l = from c in LeftTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = c["OU_GUID"].ToString() };
                    var r = from b in RightTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = b["OU_GUID"].ToString() };
                    var difference = l.Except(r);
                    var results = from c in dt.AsEnumerable() join cd in difference on c["OU_GUID"].ToString() equals cd.OUGuid select c;
                    DataTable dtResults = new DataTable();
                    if (results.Count() > 0)
                        dtResults = results.CopyToDataTable();
                    DataSet dsLeftTree = new DataSet();
                    dsLeftTree.Tables.Add(dtResults);
                    LeftTreeDataSource = dsLeftTree;
                    if (dsLeftTree == null || dsLeftTree.Tables == null || dsLeftTree.Tables[0].Rows == null || dsLeftTree.Tables[0].Rows.Count == 0)
                        LeftTreeDataSource = DsModel;
                    tvLeft.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(LeftTreeDataSource, "OU_GUID", "PARENT_GUID");
                    tvLeft.DataBind();
                    tvLeft.CollapseAll();
                    if (RightTreeDataSource != null)
                    {
                        // This is the reverse difference: right rows not on the left, taken from
                        // AllOUs. Because left already excludes everything on the right, this
                        // keeps the saved rows that still exist in AllOUs.
                        l = from c in RightTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = c["OU_GUID"].ToString() };
                        r = from b in LeftTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = b["OU_GUID"].ToString() };
                        difference = l.Except(r);
                        results = from c in dt.AsEnumerable() join cd in difference on c["OU_GUID"].ToString() equals cd.OUGuid select c;
                        dtResults = new DataTable();
                        if (results.Count() > 0)
                            dtResults = results.CopyToDataTable();
                        DataSet dsRigTree = new DataSet();
                        dsRigTree.Tables.Add(dtResults);
                        // Saved OUs usually come without their ancestors, and without them they
                        // could not sit under root "1" in the tree; AttachMissingParents pulls the
                        // ancestors in from AllOUs.
                        AttachMissingParents(ref dsRigTree);
                        RightTreeDataSource = dsRigTree;
                        if (dsRigTree == null || dsRigTree.Tables == null || dsRigTree.Tables[0].Rows == null || dsRigTree.Tables[0].Rows.Count == 0)
                            RightTreeDataSource = DsModel;
                        try
                        {
                            DataRow[] ouRow = RightTreeDataSource.Tables[0].Select("OU_GUID='1'");
                            if (ouRow == null || ouRow.Length == 0)
                            {
                                RightTreeDataSource.Tables[0].Rows.Add(DsModel.Tables[0].Rows[0].ItemArray);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        tvRight.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(RightTreeDataSource, "OU_GUID", "PARENT_GUID");
                        tvRight.DataBind();
                        tvRight.CollapseAll();
                    }
                }
                // Expands only the first level, after the CollapseAll calls above, and does so
                // only when a tree actually has nodes.
                if (tvRight.Nodes != null && tvRight.Nodes.Count > 0)
                {
                    tvRight.Nodes[0].Expand();
                }
                if (tvLeft.Nodes != null && tvLeft.Nodes.Count > 0)
                {
                    tvLeft.Nodes[0].Expand();
                }
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
                // The message is reduced to one line and cut at its first period before it goes
                // into the client script string, e.g. "Cannot find table 0. More" becomes "Cannot
                // find table 0".
                string strErrorMsg = ex.Message.Replace("\n", "").Replace("\r", "");
                strErrorMsg = strErrorMsg.Contains(".") ? (strErrorMsg.Substring(0, strErrorMsg.IndexOf("."))) : strErrorMsg;
                string msg = string.Format(MireVo.ADM.Common.Utils.AppConstants.DisplayMessageFunction, MireVo.ADM.Common.Utils.AppConstants.DisplayMessageType.Error.ToString(), strErrorMsg);
                ScriptManager.RegisterStartupScript(this, GetType(), "DispMsg", msg, true);
            }
        }

        /// <summary>
        /// Adds to dsTree every ancestor that one of its rows lacks, copying each from AllOUs one
        /// level per pass and calling itself again while a pass adds rows. Example: starting from
        /// {B} with 1 &gt; A &gt; B, pass one adds A, pass two adds 1, and pass three adds nothing,
        /// which ends the recursion.
        /// </summary>
        private void AttachMissingParents(ref DataSet dsTree)
        {
            var missingParents = new List<DataRow>();
            DataTable dtAllOUs = AllOUs;
            try
            {
                foreach (DataRow dr in dsTree.Tables[0].Rows)
                {
                    try
                    {
                        // For the root, or for any row whose parent is missing from AllOUs, the
                        // [0] on the next line throws, and the inner catch skips that row.
                        DataRow[] parentRow = dsTree.Tables[0].Select("OU_GUID='" + dr["PARENT_GUID"] + "'");
                        if (parentRow == null || parentRow.Length == 0)
                        {
                            missingParents.Add(dtAllOUs.Select("OU_GUID='" + dr["PARENT_GUID"] + "'")[0]);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            {
            }
            // The row count is recorded before the adds; growth after them is the only condition
            // for another pass.
            int iRows = dsTree.Tables[0].Rows.Count;
            foreach (DataRow dtr in missingParents)
            {
                try
                {
                    // Siblings queue the same parent once each, so this check keeps that parent
                    // from being inserted twice.
                    DataRow[] ouRow = dsTree.Tables[0].Select("OU_GUID='" + dtr["OU_GUID"] + "'");
                    if (ouRow == null || ouRow.Length == 0)
                    {
                        dsTree.Tables[0].Rows.Add(dtr.ItemArray);
                    }
                }
                catch (Exception)
                {
                }
            }
            if (dsTree.Tables[0].Rows.Count > iRows)
            {
                AttachMissingParents(ref dsTree);
            }
        }

        /// <summary>
        /// Returns the right-side DataSet. In AddonMultiUsers mode this is the DataSet btnOk kept
        /// in session; otherwise it is the user's saved OUs from the named query
        /// GET_SELETED_OU_DETAILS, which are also stored in dtPreSelectedOUS for the later diff. It
        /// returns null when neither applies or when a call throws.
        /// </summary>
        private DataSet GetRightTreeDS()
        {
            try
            {
                if (Mode == _Mode.AddonMultiUsers)
                {
                    if (Session["SELECTEDOUPRIVILAGES"] != null)
                    {
                        return (DataSet)Session["SELECTEDOUPRIVILAGES"];
                    }
                }
                else
                {
                    string Id = Request.QueryString["USERGUID"];
                    DataSet ds = new DataSet();
                    if (Id != null)
                    {
                        DBParameter[] param = new DBParameter[2];
                        param[0] = new DBParameter("@USER_GUID", Id);
                        ds = DBAccess.GetDataSet(QH.GetQuery("GET_SELETED_OU_DETAILS"), param);
                        dtPreSelectedOUS = ds.Tables[0];
                        return ds;
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Walks every descendant of tn depth first, but not tn itself, and moves each checked node
        /// to the right side. The walk uses the bound TreeNode objects, which stay in place until
        /// the rebind, so data rows deleted during the walk do not change it.
        /// </summary>
        private void LeftTreeView(TreeNode tn)
        {
            foreach (TreeNode item in tn.ChildNodes)
            {
                if (item.Checked)
                {

                    MoveRightButtonAction(item.Value);
                }
                if (item.ChildNodes.Count > 0)
                    LeftTreeView(item);
            }
        }

        /// <summary>
        /// Copies the row into the right source when absent. It deletes the row from the left
        /// source only when no left row still names it as parent, so a parent stays available while
        /// it has children there. It then repeats for the parent, until it reaches root "1" and its
        /// DBNull parent.
        /// </summary>
        private void MoveRightButtonAction(string selectedNodeValue)
        {
            DataRow[] selectedRow = AllOUs.Select("OU_GUID='" + selectedNodeValue + "'");
            if (RightTreeDataSource.Tables[0].Select("OU_GUID='" + selectedRow[0]["OU_GUID"].ToString() + "'").Length == 0)
            {
                // LoadDataRow with acceptChanges true appends the values as an Unchanged row,
                // because the table has no primary key to match an existing row against.
                RightTreeDataSource.Tables[0].LoadDataRow(selectedRow[0].ItemArray, true);
            }

            // Select skips rows already marked Deleted. Example: when B, the only left child of A,
            // is moved, A's own pass finds no children, so A leaves the left side as well.
            if (LeftTreeDataSource.Tables[0].Select("PARENT_GUID='" + selectedNodeValue + "'").Length == 0)
            {
                LeftTreeDataSource.Tables[0].Select("OU_GUID='" + selectedNodeValue + "'")[0].Delete();
            }
            if (selectedRow[0]["PARENT_GUID"] != DBNull.Value)
            {
                MoveRightButtonAction(selectedRow[0]["PARENT_GUID"].ToString());
            }
        }

        /// <summary>
        /// Mirrors MoveRightButtonAction in the other direction: the row returns to the left side,
        /// leaves the right side only when no right row has it as parent, and then its ancestors go
        /// through the same steps.
        /// </summary>
        private void MoveLeftButtonAction(string selectedNodeValue)
        {
            DataRow[] selectedRow = AllOUs.Select("OU_GUID='" + selectedNodeValue + "'");
            if (LeftTreeDataSource.Tables[0].Select("OU_GUID='" + selectedRow[0]["OU_GUID"].ToString() + "'").Length == 0)
            {
                LeftTreeDataSource.Tables[0].LoadDataRow(selectedRow[0].ItemArray, true);
            }

            if (RightTreeDataSource.Tables[0].Select("PARENT_GUID='" + selectedNodeValue + "'").Length == 0)
            {
                // This stores a reference to the live right table rather than a snapshot, so it
                // also reflects the deletion that follows.
                Session["deletedous"] = RightTreeDataSource.Tables[0];
                RightTreeDataSource.Tables[0].Select("OU_GUID='" + selectedNodeValue + "'")[0].Delete();
            }

            if (selectedRow[0]["PARENT_GUID"] != DBNull.Value)
            {
                MoveLeftButtonAction(selectedRow[0]["PARENT_GUID"].ToString());
            }
        }

        /// <summary>
        /// Walks the right tree's descendants depth first and sends each checked node back to the
        /// left side.
        /// </summary>
        private void RightTreeView(TreeNode tn)
        {
            foreach (TreeNode item in tn.ChildNodes)
            {
                if (item.Checked)
                {
                    MoveLeftButtonAction(item.Value);
                }
                if (item.ChildNodes.Count > 0)
                    RightTreeView(item);
            }
        }

        /// <summary>
        /// Copies the row for ParentGuid and, through recursion on its PARENT_GUID, each of its
        /// ancestors from AllOUs into the right source, skipping rows that are already present.
        /// </summary>
        private void FillRightTreeview(string ParentGuid)
        {
            try
            {
                if (tvRight == null || tvRight.Nodes == null || tvRight.Nodes.Count > 0)
                {
                    DataRow dr = RightTreeDataSource.Tables[0].NewRow();
                    dr["OU_GUID"] = "1";
                    dr["OU_NAME"] = DomainName;
                    RightTreeDataSource.Tables[0].Rows.Add(dr);
                }
            }
            catch (Exception)
            {

            }
            DataRow[] ouRow = AllOUs.Select("OU_GUID='" + ParentGuid + "'");
            foreach (DataRow row in ouRow)
            {
                if (RightTreeDataSource.Tables[0].Select("OU_GUID='" + row["OU_GUID"].ToString() + "'").Length == 0)
                {
                    RightTreeDataSource.Tables[0].LoadDataRow(row.ItemArray, true);
                }
                if (ouRow[0]["PARENT_GUID"] != DBNull.Value)
                {
                    FillRightTreeview(ouRow[0]["PARENT_GUID"].ToString());
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // These no-cache headers make every opening of the popup fetch fresh page state
            // instead of a cached copy.
            Response.Expires = 0;
            Response.Cache.SetNoStore();
            Response.AppendHeader("Pragma", "no-cache");
            if (!IsPostBack)
            {
                // Only the exact enum name "AddonMultiUsers" in TYPE selects that mode; any other
                // value, or no value, gives Default.
                if (Request.QueryString["TYPE"] != null && Request.QueryString["TYPE"] == _Mode.AddonMultiUsers.ToString())
                {
                    Mode = _Mode.AddonMultiUsers;
                }
                else
                {
                    Mode = _Mode.Default;
                }
                // Clearing the cached list makes AllOUs rebuild from the current domain before
                // BindTreeview reads it.
                AllOUs = null;
                BindTreeview();
            }
        }

        protected void ddlDomain_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Drops the cached OU list, the domain id and both tree sources so that BindTreeview
            // rebuilds everything from the domain now in session or in the query string.
            Session["AllOUs"] = null;
            ViewState["DOMAINID"] = null;
            Session["LEFTTREEDATASOURCE"] = null;
            Session["FILTERROLEDATASET"] = null;
            Session["RIGHTTREEDATASOURCE"] = null;
            BindTreeview();
        }

        /// <summary>
        /// Saves the selection. The OUs that count as chosen are right rows that do not also appear
        /// on the left, so ancestors shown on both sides only as structure are excluded. Example:
        /// right {1, A, B} and left {1, A, C} give {B}.
        /// </summary>
        protected void btnOk_Click(object sender, EventArgs e)
        {

            try
            {

                // AcceptChanges removes the rows marked Deleted by the Move methods; reading a
                // field of a deleted row in the queries below would throw.
                LeftTreeDataSource.AcceptChanges();
                RightTreeDataSource.AcceptChanges();
                var l = from a in LeftTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = a["OU_GUID"].ToString() };
                var r = from b in RightTreeDataSource.Tables[0].AsEnumerable() select new { OUGuid = b["OU_GUID"].ToString() };
                var difference = r.Except(l);
                var results = from a in RightTreeDataSource.Tables[0].AsEnumerable() join ab in difference on a["OU_GUID"].ToString() equals ab.OUGuid select a;
                DataTable selectedOUs = new DataTable();
                if (results.Count() > 0)
                    selectedOUs = results.CopyToDataTable();
                if (selectedOUs.Rows.Count == 0)
                {
                    string Str = Resources.TortatiaResources.PLS_SELECT_ATLEAST_ONE_OU_MSG;
                    string msgfun = string.Format(MessageBuilder.DisplayMessageFunction, MessageBuilder.DisplayMessageType.Error.ToString(), Str);
                    ScriptManager.RegisterStartupScript(this, GetType(), "DispMsg", msgfun, true);
                    return;
                }
                if (Mode == _Mode.AddonMultiUsers)
                {

                    // The full right DataSet is stored so that GetRightTreeDS can show the same
                    // selection when the popup opens again; the flat selectedOUs table is stored
                    // for the parent page.
                    Session["SELECTEDOUPRIVILAGES"] = RightTreeDataSource;
                    Session["selectedOUs"] = selectedOUs;
                    ScriptManager.RegisterClientScriptBlock(this, GetType(), "SaveSuccess", "jPopUpParentClose()", true);

                }
                else
                {
                    string roleid = Request.QueryString["RoleId"];
                    string Id = Request.QueryString["USERGUID"];


                    if (roleid != null)
                    {
                        MasterFacade masterFacade = new MasterFacade();

                        // The condition 1=2 returns no rows, so only the table's column schema is
                        // read and cloned.
                        DataTable dt = DBAccess.GetDataSet("Select * from SECURITY_USER_OU_PERMISSIONS where 1=2", "SECURITY_USER_OU_PERMISSIONS").Tables[0].Clone();
                        // Making PERMISSION_ID an auto-increment key gives each new row a local id
                        // in the in-memory table.
                        dt.PrimaryKey = new DataColumn[] { dt.Columns["PERMISSION_ID"] };
                        dt.Columns["PERMISSION_ID"].AutoIncrement = true;
                        foreach (DataRow dtr in selectedOUs.Rows)
                        {
                            // Only OUs that the user did not already have become insert rows; OUs
                            // that were already held are left as they are.
                            DataRow[] drLst = dtPreSelectedOUS.Select("OU_GUID='" + dtr["OU_GUID"].ToString() + "'");
                            if (drLst == null || drLst.Length == 0)
                            {
                                DataRow dr = dt.NewRow();
                                dr["OU_GUID"] = dtr["OU_GUID"];
                                dr["OU_NAME"] = dtr["OU_NAME"];
                                dr["USER_GUID"] = Id.ToString();
                                dr["DOMAIN_ID"] = DomainID;
                                dr["CREATED_BY"] = this.Page.User.Identity.Name;
                                dr["CREATED_DATE"] = DateTime.Now;
                                dr["LAST_UPDT_BY"] = this.Page.User.Identity.Name;
                                dr["LAST_UPDT_DATE"] = DateTime.Now;
                                dt.Rows.Add(dr.ItemArray);
                            }
                        }


                        DataSet dsinsert = new DataSet();
                        dsinsert.Tables.Add(dt);

                        // Removals run only after the inserts report "Success";
                        // PrepareRowsToDelete then reuses the same DataSet for the rows to delete.
                        string result = masterFacade.Update(dsinsert, dsinsert.Tables["SECURITY_USER_OU_PERMISSIONS"].TableName, "TABLE_GENERAL", User);
                        if (result == "Success")
                        {
                            PrepareRowsToDelete(ref dsinsert, selectedOUs, dtPreSelectedOUS);
                            result = masterFacade.Delete(dsinsert, dsinsert.Tables["SECURITY_USER_OU_PERMISSIONS"].TableName, "TABLE_GENERAL", "", User);
                            try
                            {
                                // The user's saved report filters are deleted, with the child
                                // tables cleared before RPT_SAVED_FILTERS itself, so no child row
                                // is left referring to a removed filter id.
                                DataTable dsFilters = DBAccess.GetDataSet("SELECT RPT_SAVED_FILTER_ID FROM RPT_SAVED_FILTERS WHERE USER_GUID= '" + EscapeSqlValue(Convert.ToString(Request.QueryString["USERGUID"])) + "'").Tables[0];
                                foreach (DataRow drowFilter in dsFilters.Rows)
                                {
                                    string filterId = EscapeSqlValue(drowFilter["RPT_SAVED_FILTER_ID"].ToString());
                                    try
                                    {
                                        DBAccess.ExecuteNonQuery("DELETE FROM RPT_SAVED_DOMAINS WHERE RPT_SAVED_FILTER_ID =  '" + filterId + "'");
                                    }
                                    catch { }

                                    try
                                    {
                                        DBAccess.ExecuteNonQuery("DELETE FROM RPT_SAVED_FILTER_PARAMS WHERE RPT_SAVED_FILTER_ID = '" + filterId + "'");
                                    }
                                    catch { }

                                    try
                                    {
                                        DBAccess.ExecuteNonQuery("DELETE FROM RPT_SAVED_COLUMN_OPTIONS WHERE RPT_SAVED_FILTER_ID = '" + filterId + "'");
                                    }
                                    catch { }

                                    try
                                    {
                                        DBAccess.ExecuteNonQuery("DELETE FROM RPT_SAVED_FILTERS WHERE RPT_SAVED_FILTER_ID = '" + filterId + "'");
                                    }
                                    catch { }
                                }
                            }
                            catch { }

                            // The delete result is checked only after the filter cleanup; a
                            // failure is raised to the catch below, which shows it as an error
                            // message.
                            if (result != "Success")
                            {
                                throw new Exception(result);
                            }
                            string Str = Resources.TortatiaResources.SUCCESSFULLY_SAVED_MSG;
                            string msgfun = string.Format(MessageBuilder.DisplayMessageFunction, MessageBuilder.DisplayMessageType.Info.ToString(), Str);
                            ScriptManager.RegisterStartupScript(this, GetType(), "DispMsg", msgfun, true);
                            ScriptManager.RegisterClientScriptBlock(this, GetType(), "SaveSuccess", "jPopUpParentCallBack();jPopUpParentClose()", true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
                string strErrorMsg = ex.Message.Replace("\n", "").Replace("\r", "");
                strErrorMsg = strErrorMsg.Contains(".") ? (strErrorMsg.Substring(0, strErrorMsg.IndexOf("."))) : strErrorMsg;
                string msg = string.Format(MessageBuilder.DisplayMessageFunction, MessageBuilder.DisplayMessageType.Error.ToString(), strErrorMsg);
                ScriptManager.RegisterStartupScript(this, GetType(), "DispMsg", msg, true);
            }
        }


        /// <summary>
        /// Refills SecOURolesDS with one row for each previously held OU of the current domain that
        /// is no longer selected, or for all of them when nothing is selected. AcceptChanges
        /// followed by Delete leaves these rows in Deleted state with their original PERMISSION_ID.
        /// Example: pre {A, B in domain 5, C in domain 7}, post {A}, DomainID "5": only B is
        /// marked.
        /// </summary>
        private void PrepareRowsToDelete(ref DataSet SecOURolesDS, DataTable dtPostSelectedOUs, DataTable dtPreSelectedOus)
        {
            try
            {
                string Id = Request.QueryString["USERGUID"];
                List<DataRow> lstDr = new List<DataRow>();
                // Clear empties the rows of every table but keeps the schema, so the insert rows
                // just saved are not sent again with the delete.
                SecOURolesDS.Clear();
                foreach (DataRow dr in dtPreSelectedOus.Rows)
                {
                    DataRow[] drtemp = null;
                    if (dtPostSelectedOUs.Rows.Count > 0)
                    {
                        drtemp = dtPostSelectedOUs.Select("OU_GUID='" + dr["OU_GUID"].ToString() + "'");
                    }
                    if (Convert.ToString(dr["DOMAIN_ID"]) == DomainID && (dtPostSelectedOUs.Rows.Count == 0 || (drtemp != null && drtemp.Length == 0)))
                    {
                        DataRow drNew = SecOURolesDS.Tables["SECURITY_USER_OU_PERMISSIONS"].NewRow();
                        drNew["OU_GUID"] = dr["OU_GUID"];
                        drNew["PERMISSION_ID"] = dr["PERMISSION_ID"];
                        drNew["OU_NAME"] = dr["OU_NAME"];
                        drNew["USER_GUID"] = Id.ToString();
                        drNew["DOMAIN_ID"] = DomainID;
                        drNew["CREATED_BY"] = this.Page.User.Identity.Name;
                        drNew["CREATED_DATE"] = DateTime.Now;
                        drNew["LAST_UPDT_BY"] = this.Page.User.Identity.Name;
                        drNew["LAST_UPDT_DATE"] = DateTime.Now;
                        SecOURolesDS.Tables["SECURITY_USER_OU_PERMISSIONS"].Rows.Add(drNew);
                        lstDr.Add(dr);
                    }
                }
                SecOURolesDS.AcceptChanges();
                foreach (DataRow dr in lstDr)
                {
                    try
                    {
                        SecOURolesDS.Tables["SECURITY_USER_OU_PERMISSIONS"].Select("OU_GUID='" + dr["OU_GUID"] + "'")[0].Delete();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closes the popup on the client without changing any session state.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "SaveSuccess", "jPopUpParentClose()", true);
        }

        /// <summary>
        /// Moves every checked left node, together with its ancestors, to the right side and then
        /// rebinds both trees from the session sources. The left root's own check state is not
        /// read, because the walk starts below Nodes[0].
        /// </summary>
        protected void btnSelect_Click(object sender, EventArgs e)
        {
            //Moveing From Left Tree
            try
            {
                // An empty right tree is reseeded with the domain root so that moved rows have a
                // top node to attach to.
                if (tvRight.Nodes == null || tvRight.Nodes.Count == 0)
                {
                    RightTreeDataSource = DsModel;
                }
                LeftTreeView(tvLeft.Nodes[0]);
                tvRight.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(RightTreeDataSource, "OU_GUID", "PARENT_GUID");
                tvRight.DataBind();
                tvRight.CollapseAll();

                tvLeft.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(LeftTreeDataSource, "OU_GUID", "PARENT_GUID");
                tvLeft.DataBind();
                tvLeft.CollapseAll();
                if (tvLeft.Nodes != null && tvLeft.Nodes.Count > 0)
                {
                    tvLeft.Nodes[0].Expand();
                }
                if (tvRight.Nodes != null && tvRight.Nodes.Count > 0)
                {
                    tvRight.Nodes[0].Expand();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Moves every checked right node back to the left side, reseeding the left side with the
        /// root when that tree is empty, and then rebinds both trees.
        /// </summary>
        protected void btnDeSelect_Click(object sender, EventArgs e)
        {
            try
            {
                if (tvLeft.Nodes == null || tvLeft.Nodes.Count == 0)
                {
                    LeftTreeDataSource = DsModel;
                }
                RightTreeView(tvRight.Nodes[0]);
                tvRight.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(RightTreeDataSource, "OU_GUID", "PARENT_GUID");
                tvRight.DataBind();
                tvRight.CollapseAll();

                tvLeft.DataSource = new MireVo.ADM.Common.Utils.HierarchicalDataSet(LeftTreeDataSource, "OU_GUID", "PARENT_GUID");
                tvLeft.DataBind();

                if (tvLeft.Nodes != null && tvLeft.Nodes.Count > 0)
                {
                    tvLeft.Nodes[0].Expand();
                }
                if (tvRight.Nodes != null && tvRight.Nodes.Count > 0)
                {
                    tvRight.Nodes[0].Expand();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Keeps view state in session on the server rather than in the page, and this includes
        /// DomainID, DomainName and Mode.
        /// </summary>
        protected override PageStatePersister PageStatePersister
        {
            get
            {
                return new SessionPageStatePersister(this);
            }
        }

        /// <summary>
        /// Page_Load assigns only Default or AddonMultiUsers; the other code paths test for
        /// AddonMultiUsers and treat every other value as Default.
        /// </summary>
        public enum _Mode
        {
            Default = 0,
            AddonMultiUsers = 1,
            EditForSingleUser = 2
        }
    }
}
