namespace MireVo.ADM.Common.Controls
{
    /// <summary>
    /// A text of the site's pages.
    /// </summary>
    public class Literal : System.Web.UI.WebControls.Literal
    {
    }
}
