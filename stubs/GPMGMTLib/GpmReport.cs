// Part of the GPMGMTLib stand-in (the Group Policy Management Console renders its reports from its
// own XML and style sheets): the HTML of GPO, backup and Resultant Set of Policy reports, one table
// per section.
using System.Net;
using System.Text;

namespace GPMGMTLib
{
    /// <summary>
    /// An HTML report under construction: a title, then sections of rows.
    /// </summary>
    internal class GpmReport
    {
        private readonly StringBuilder html = new StringBuilder();
        private bool inTable;

        internal GpmReport(string title)
        {
            html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head><body><h1>")
                .Append(WebUtility.HtmlEncode(title)).Append("</h1>");
        }

        /// <summary>
        /// Starts a section.
        /// </summary>
        internal GpmReport Section(string heading)
        {
            EndTable();
            html.Append("<h2>").Append(WebUtility.HtmlEncode(heading)).Append("</h2><table>");
            inTable = true;
            return this;
        }

        /// <summary>
        /// A row of the current section.
        /// </summary>
        internal GpmReport Row(params object[] cells)
        {
            html.Append("<tr>");
            foreach (object cell in cells)
            {
                html.Append("<td>").Append(WebUtility.HtmlEncode(cell == null ? "" : cell.ToString())).Append("</td>");
            }
            html.Append("</tr>");
            return this;
        }

        public override string ToString()
        {
            EndTable();
            return html + "</body></html>";
        }

        private void EndTable()
        {
            if (inTable)
            {
                html.Append("</table>");
                inTable = false;
            }
        }
    }
}
