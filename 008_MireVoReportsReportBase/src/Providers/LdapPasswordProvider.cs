using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ActiveDs;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;

namespace MireVo.Reports.ReportBase.Providers
{
    /// <summary>
    /// The password reports: users whose password has expired (page PRT_PWDEXPUSR), or expires
    /// within the number of days given among the filter parameters (RPT_SNTOEXPUSRPWD). A password
    /// expires the domain's maxPwdAge after pwdLastSet.
    /// </summary>
    public class LdapPasswordProvider : ReportProvider
    {
        public DataTable GetReportData(ReportParameters reportParameters, string filter, IResultMapper resultMapper)
        {
            string ldapFilter = string.IsNullOrEmpty(filter) ? ParseReportFilter(reportParameters) : filter;
            int days = reportParameters.FilterParameters.Select(p => { int n; return int.TryParse(p, out n) ? n : 0; }).FirstOrDefault(n => n > 0);
            ResultTableMapper mapper = resultMapper as ResultTableMapper ?? new ResultTableMapper();
            foreach (int domainId in reportParameters.Domains)
            {
                long maxPwdAge;
                using (ActiveDirectoryAccess domain = new ActiveDirectoryAccess(domainId, reportParameters.IUser))
                {
                    LargeInteger age = (LargeInteger)domain.DirectoryEntry.Properties["maxPwdAge"].Value;
                    maxPwdAge = ((long)age.HighPart << 32) | (uint)age.LowPart;
                }
                // Set before this time, the password has expired; the soon-to-expire window ends
                // the given days later.
                long expiredBefore = DateTime.UtcNow.ToFileTimeUtc() + maxPwdAge;
                string range = reportParameters.PageCode == "PRT_PWDEXPUSR"
                    ? "(pwdLastSet<=" + expiredBefore + ")"
                    : "(pwdLastSet>=" + (expiredBefore + 1) + ")(pwdLastSet<=" + (expiredBefore + TimeSpan.FromDays(days).Ticks) + ")";
                new ReportManager(domainId, reportParameters.IUser).GetReportData("(&" + ldapFilter + range + ")", reportParameters.ReportAttributes,
                    new List<int> { domainId }, mapper, reportParameters.OUs, false);
            }
            return mapper.ResultMappedTable;
        }
    }
}
