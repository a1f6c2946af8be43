using System;
using System.Web.UI.WebControls;

namespace ActiveDirectoryManager.Controls
{
    /// <summary>
    /// The choice of how many rows a grid shows per page; a new choice posts the page back.
    /// </summary>
    public class DisplayPageSize : DropDownList
    {
        public DisplayPageSize()
        {
            AutoPostBack = true;
            foreach (string size in new[] { "10", "25", "50", "100" })
            {
                Items.Add(size);
            }
        }

        public int PageSize
        {
            get { return Convert.ToInt32(SelectedValue); }
            set { SelectedValue = value.ToString(); }
        }
    }
}
