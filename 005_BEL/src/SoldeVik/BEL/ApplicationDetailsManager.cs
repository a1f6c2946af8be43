/*
 * Collects the host's machine name, operating system, configured database name, and each managed
 * domain with its domain controllers into a two-column DETAIL/VALUE table. It then mails the table
 * as HTML to the address held in the SMTP schedule settings. Rows keep the order in which they
 * were added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BEL.Services.JobInitiators;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Persistance;

namespace SoldeVik.BEL
{
    /// <summary>
    /// Sends the application's details to the mail settings' address: the computer it runs on,
    /// its database and the domains it manages with their controllers.
    /// </summary>
    public class ApplicationDetailsManager
    {
        public void SendApplicationDetails()
        {
            DataTable details = new DataTable();
            details.Columns.Add("DETAIL");
            details.Columns.Add("VALUE");
            details.Rows.Add("Computer", Environment.MachineName);
            details.Rows.Add("Operating system", Environment.OSVersion.ToString());
            details.Rows.Add("Database", DalsaTra.Utils.ConfigurationManager.GetProperty("DatabaseName"));
            foreach (Domain domain in ValidValuesFinder.GetDomains())
            {
                // Gives one row per domain, with its controllers joined by commas and the primary
                // one marked; for example, two controllers give "dc1 (primary), dc2".
                details.Rows.Add("Domain " + domain.DomainName + " (" + domain.FriendlyDomainName + ")",
                    string.Join(", ", domain.DomainControllers.Select(dc => dc.DomainControllerName + (dc.IsPrimary ? " (primary)" : string.Empty))));
            }
            // The first table of the settings query supplies both the send settings and the single
            // recipient. Any failure in the query or the send propagates to the caller.
            DataTable smtpSettings = DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_SMTP_SCHEMA"), "SCHEDULE_SMTP_SETTINGS").Tables[0];
            ScheduleMailSender.Send(smtpSettings, new[] { ScheduleMailSender.SettingsAddress(smtpSettings) }, "Application details of " + Environment.MachineName,
                ScheduleMailSender.ToHtml(details, new Dictionary<string, string> { { "DETAIL", "Detail" }, { "VALUE", "Value" } }));
        }
    }
}
