using System.Data;
using System.Web.UI.WebControls;
using MireVo.ADM.Common.Utils;

namespace ActiveDirectoryManager.Common
{
    /// <summary>
    /// Base of the pages that list a search result in a grid: the result, and the column and order
    /// it is sorted by (kept in ViewState).
    /// </summary>
    public class ADMSearchPage : ADMBasePage
    {
        private PageDataHelper pageDataHelper;

        /// <summary>
        /// The page's search result.
        /// </summary>
        public PageDataHelper PageDataHelper
        {
            get { return pageDataHelper ?? (pageDataHelper = new PageDataHelper(this)); }
        }

        public string SortColumn
        {
            get { return ViewState["SortColumn"] as string; }
            set { ViewState["SortColumn"] = value; }
        }

        public AppConstants.SortOrder SortOrder
        {
            get { return ViewState["SortOrder"] == null ? AppConstants.SortOrder.ASC : (AppConstants.SortOrder)ViewState["SortOrder"]; }
            set { ViewState["SortOrder"] = value; }
        }

        /// <summary>
        /// Binds the grid to the search result, sorted by SortColumn and SortOrder and narrowed by
        /// the row filter (none when null), with the page size given. The grid keeps the source for
        /// a later DataBind in the same request.
        /// </summary>
        public void BindDataSource(GridView grid, int pageSize, string rowFilter)
        {
            DataView view = new DataView(PageDataHelper.PageData);
            view.RowFilter = rowFilter;
            if (!string.IsNullOrEmpty(SortColumn))
            {
                view.Sort = SortColumn + " " + SortOrder;
            }
            grid.PageSize = pageSize;
            grid.DataSource = view;
            grid.DataBind();
        }
    }
}
