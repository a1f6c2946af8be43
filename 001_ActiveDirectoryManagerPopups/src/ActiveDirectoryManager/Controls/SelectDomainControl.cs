using System;
using System.Web.UI.WebControls;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;

namespace ActiveDirectoryManager.Controls
{
    /// <summary>
    /// The choice of one of the configured domains (the table DOMAIN), by DOMAIN_ID; a new choice
    /// posts the page back and raises SelectedIndexChanged.
    /// </summary>
    public class SelectDomainControl : DropDownList
    {
        public SelectDomainControl()
        {
            AutoPostBack = true;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            foreach (Domain domain in ValidValuesFinder.GetDomains())
            {
                Items.Add(new ListItem(domain.DomainName, domain.DomainId.ToString()));
            }
        }
    }
}
