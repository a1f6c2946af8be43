/*
 * A popup listing the custom attributes defined for the COMPUTER class in the domain given by the
 * query string, in a sortable, pageable grid. The attributes are queried again on every request,
 * postbacks included, and placed in the base page's shared PageData. BindDataSource then binds
 * that data to the grid using the selected page size and the sort column and order. The page-size
 * selector starts at 10 and is shown only when more than ten rows exist.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ActiveDirectoryManager.Controls;
using DalsaTra.Persistance;
using MireVo.ADM.Common.Utils;
using SoldeVik.BFL;
using SoldeVik.Logger;
using SoldeVik.QueryHelper;
using DalsaTra.Utils;
using AppConstants = MireVo.ADM.Common.Utils.AppConstants;
using ActiveDirectoryManager.Common;

namespace ActiveDirectoryManager.Popups
{
    public class frmComputerCustomAttributes : ADMSearchPage
    {
        protected HtmlGenericControl divhead;
        protected MireVo.ADM.Common.Controls.Literal Literal1;
        protected System.Web.UI.WebControls.Literal lblNoOfRecords;
        protected GridView gridCustomAttributes;
        protected DisplayPageSize uclDsplayPageSize;

        public override bool IsInRole(string role)
        {
            return true;
        }

        /// <summary>
        /// Reads and writes the base page's PageDataHelper.PageData, which is where BindDataSource
        /// gets its rows.
        /// </summary>
        public System.Data.DataTable SearchPageDataSource
        {
            get { return PageDataHelper.PageData; } set { PageDataHelper.PageData = value; }
        }

        public int DmnId
        {
            get
            {
                // A missing "tmp" parameter converts to 0, while a non-numeric value throws a
                // FormatException.
                return Convert.ToInt32(Request.QueryString["tmp"]);
           }
        }
        

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                uclDsplayPageSize.Visible = false;
                this.uclDsplayPageSize.PageSize = 10;
            }
            // This is not guarded by IsPostBack, so each sort or page postback binds fresh rows.
            SearchPageDataSource = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_CUSTOM_ATTRIBUTES", " CLASS_NAME='COMPUTER' AND DOMAIN_ID=" + DmnId)).Tables[0];
            if (!IsPostBack)
                SortColumn = "ATTR_NAME";
            if (SearchPageDataSource != null && SearchPageDataSource.Rows != null)
            {
                BindDataSource(this.gridCustomAttributes, this.uclDsplayPageSize.PageSize,null);
                lblNoOfRecords.Text = SearchPageDataSource.Rows.Count.ToString();
                // With ten or fewer rows everything fits on one default-sized page, so the
                // selector stays hidden.
                if(SearchPageDataSource.Rows.Count >10)
                    uclDsplayPageSize.Visible = true;
            }
            else
            {
                this.uclDsplayPageSize.Visible = false;
                this.lblNoOfRecords.Text = "0";
            }
        }

        /// <summary>
        /// The order flips on every sort click, even when a different column is chosen. A new
        /// column can therefore start descending.
        /// </summary>
        protected void gridCustomAttributes_Sorting(object sender, GridViewSortEventArgs e)
        {
            SortColumn = e.SortExpression;
            if (SortOrder == AppConstants.SortOrder.ASC)
                SortOrder = AppConstants.SortOrder.DESC;
            else
                SortOrder = AppConstants.SortOrder.ASC;
            BindDataSource(this.gridCustomAttributes, this.uclDsplayPageSize.PageSize, null);
        }

        protected void gridCustomAttributes_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            this.gridCustomAttributes.PageIndex = e.NewPageIndex;
            // Rebinds without calling BindDataSource again, so it relies on the data source the
            // grid already has in this request.
            this.gridCustomAttributes.DataBind();
        }
    }
}
