using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;
using ActiveDs;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Filters;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;

namespace MireVo.Reports.ReportBase.Providers
{
    /// <summary>
    /// Builds report rows from the security descriptors (ntSecurityDescriptor) of directory
    /// objects: one row per entry of an object's access control list, with objectname,
    /// distinguishedname, trustee, permissions, acetype (Allow or Deny) and inherited. The objects
    /// are those the report's filter finds in the domains, for the access control list of the
    /// forest (page RPT_ACLOFFOREST) the heads of the domain, configuration and schema partitions.
    /// The entries are those granting full control (RPT_FULLCTRLPERMOBJ), those of the objects
    /// whose list inherits nothing from the parent (RPT_NONINHOBJ), those of the trustees named
    /// among the filter parameters as DOMAIN\name or name (RPT_LSTALLPERMOFGRP), those granting the
    /// extended rights Send As or Allowed To Authenticate (RPT_SENDASALLOWAUTH, the right as the
    /// permissions), else all.
    /// </summary>
    public class AclProvider : ReportProvider
    {
        /// <summary>
        /// The control flag of a security descriptor whose list inherits nothing from the parent.
        /// </summary>
        private const int SE_DACL_PROTECTED = 0x1000;

        /// <summary>
        /// The extended rights of the Send As report by their rightsGuid.
        /// </summary>
        private static readonly Dictionary<string, string> ExtendedRights = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "{AB721A54-1E2F-11D0-9819-00AA0040529B}", "Send As" }, { "{68B1D179-0D15-4D4F-AB71-46152E79A7BC}", "Allowed To Authenticate" }
        };

        public override DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            List<string> trustees = (reportParameters.FilterParameters ?? new List<string>()).Where(p => !p.StartsWith("(", StringComparison.Ordinal)).ToList();
            foreach (int domainId in reportParameters.Domains)
            {
                if (reportParameters.PageCode == "RPT_ACLOFFOREST")
                {
                    foreach (string[] partition in new[] { new string[0], new[] { "Configuration" }, new[] { "Schema", "Configuration" } })
                    {
                        EntryPathBuilder path = new EntryPathBuilder();
                        foreach (string cn in partition)
                        {
                            path.AddAttribute("CN", FilterOperator.Equal, cn);
                        }
                        using (ActiveDirectoryAccess access = partition.Length == 0 ? new ActiveDirectoryAccess(domainId, reportParameters.IUser) : new ActiveDirectoryAccess(domainId, path, reportParameters.IUser))
                        {
                            Read(access.DirectoryEntry, reportParameters.PageCode, trustees, rows);
                        }
                    }
                    continue;
                }
                foreach (ActiveDirectorySearcher searcher in new SearchManager(domainId, reportParameters.IUser).GetResultCollection(ParseReportFilter(reportParameters), domainId, reportParameters.OUs, new List<string> { "distinguishedname" }))
                {
                    using (searcher)
                    {
                        foreach (SearchResult result in searcher.FindAll())
                        {
                            using (DirectoryEntry entry = result.GetDirectoryEntry())
                            {
                                Read(entry, reportParameters.PageCode, trustees, rows);
                            }
                        }
                    }
                }
            }
            return Table(reportParameters.ReportAttributes, rows);
        }

        /// <summary>
        /// Adds the rows of the object's entries that the report keeps.
        /// </summary>
        private static void Read(DirectoryEntry entry, string pageCode, List<string> trustees, List<Dictionary<string, object>> rows)
        {
            IADsSecurityDescriptor sd = (IADsSecurityDescriptor)entry.Properties["ntSecurityDescriptor"].Value;
            if (pageCode == "RPT_NONINHOBJ" && (sd.Control & SE_DACL_PROTECTED) == 0)
            {
                return;
            }
            foreach (IADsAccessControlEntry ace in (IADsAccessControlList)sd.DiscretionaryAcl)
            {
                bool allow = ace.AceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED || ace.AceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT;
                bool objectType = (ace.Flags & (int)ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT) != 0;
                string permissions = ((ActiveDirectoryRights)ace.AccessMask).ToString();
                switch (pageCode)
                {
                    case "RPT_FULLCTRLPERMOBJ":
                        if (!allow || objectType || ((ace.AccessMask & (int)ActiveDirectoryRights.GenericAll) != (int)ActiveDirectoryRights.GenericAll && (ace.AccessMask & ACLManager.ACLRIGHTS._ADS_RIGHT_GENERIC_ALL) == 0))
                        {
                            continue;
                        }
                        break;
                    case "RPT_LSTALLPERMOFGRP":
                        if (!trustees.Any(t => t.Equals(ace.Trustee, StringComparison.OrdinalIgnoreCase) || ace.Trustee.EndsWith("\\" + t, StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }
                        break;
                    case "RPT_SENDASALLOWAUTH":
                        if (!objectType || (ace.AccessMask & ACLManager.ACLRIGHTS._ADS_RIGHT_DS_CONTROL_ACCESS) == 0 || !ExtendedRights.TryGetValue(ace.ObjectType, out permissions))
                        {
                            continue;
                        }
                        break;
                }
                rows.Add(new Dictionary<string, object>
                {
                    { "objectname", entry.Properties["name"].Value },
                    { "distinguishedname", entry.Properties["distinguishedName"].Value },
                    { "trustee", ace.Trustee },
                    { "permissions", permissions },
                    { "acetype", allow ? "Allow" : "Deny" },
                    { "inherited", (ace.AceFlags & (int)AceFlags.Inherited) != 0 }
                });
            }
        }
    }
}
