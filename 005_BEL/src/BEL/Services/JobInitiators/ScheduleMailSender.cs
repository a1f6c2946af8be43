#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Mail;
using System.Text;

#endregion using statements

namespace BEL.Services.JobInitiators
{
    /// <summary>
    /// Sends the scheduler's mails as HTML through the server of the mail settings
    /// (SCHEDULE_SMTP_SETTINGS), from the settings' address.
    /// </summary>
    internal static class ScheduleMailSender
    {
        /// <summary>
        /// Sends the mail to the recipients with the first row of the mail settings.
        /// </summary>
        public static void Send(DataTable smtpSettings, IEnumerable<string> recipients, string subject, string body)
        {
            DataRow settings = smtpSettings.Rows[0];
            using (MailMessage msg = new MailMessage())
            using (SmtpClient client = new SmtpClient(settings["SMTP_SERVER"].ToString()))
            {
                msg.From = new MailAddress(settings["EMAIL_ADDRESS"].ToString());
                foreach (string recipient in recipients)
                {
                    msg.To.Add(recipient);
                }
                msg.Subject = subject;
                msg.Body = body;
                msg.IsBodyHtml = true;
                msg.SubjectEncoding = Encoding.UTF8;
                if (settings["PORT_NUMBER"] != DBNull.Value)
                {
                    client.Port = Convert.ToInt32(settings["PORT_NUMBER"]);
                }
                client.Send(msg);
            }
        }

        /// <summary>
        /// The address the mail settings name, where the mails go that have no recipients of
        /// their own.
        /// </summary>
        public static string SettingsAddress(DataTable smtpSettings)
        {
            return smtpSettings.Rows[0]["EMAIL_ADDRESS"].ToString();
        }

        /// <summary>
        /// The rows of the table as an HTML table: one column per entry of columns (column name,
        /// header text); a column the table lacks stays empty.
        /// </summary>
        public static string ToHtml(DataTable table, IEnumerable<KeyValuePair<string, string>> columns)
        {
            StringBuilder html = new StringBuilder("<table border=\"1\"><tr>");
            foreach (KeyValuePair<string, string> column in columns)
            {
                html.Append("<th>").Append(WebUtility.HtmlEncode(column.Value)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (DataRow row in table.Rows)
            {
                html.Append("<tr>");
                foreach (KeyValuePair<string, string> column in columns)
                {
                    html.Append("<td>").Append(table.Columns.Contains(column.Key) ? WebUtility.HtmlEncode(row[column.Key].ToString()) : string.Empty).Append("</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }
    }
}
