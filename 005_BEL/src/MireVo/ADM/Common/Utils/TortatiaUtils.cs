using System.Web.UI.WebControls;

namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// Helpers of the web pages.
    /// </summary>
    public class TortatiaUtils
    {
        /// <summary>
        /// Rebuilds the list box from the hidden field that the client fills as
        /// "name♠…♠value♥name♠…♠value♥": one item per non-empty entry, in order, its text the part
        /// before the first ♠ and its value the part after the last ♠.
        /// </summary>
        public void ListBoxViewStateNew(ref ListBox listBox, string hiddenValue)
        {
            listBox.Items.Clear();
            foreach (string entry in hiddenValue.Split('♥'))
            {
                if (entry != "")
                {
                    listBox.Items.Add(new ListItem(entry.Split('♠')[0], entry.Substring(entry.LastIndexOf('♠') + 1)));
                }
            }
        }
    }
}
