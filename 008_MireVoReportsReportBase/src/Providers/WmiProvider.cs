using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Security.AccessControl;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;
using SoldeVik.Logger;

namespace MireVo.Reports.ReportBase.Providers
{
    /// <summary>
    /// Builds report rows from the computers the report's filter finds in the domains, read through
    /// WMI by their DNS name (else their name) with the account of the domain's controller: the
    /// version of Internet Explorer (page RPT_IEDETAILS) or of Java (RPT_JAVASETTINGS) from the
    /// registry; the installed applications (RPT_LSTAPPSPATCHES, RPT_LSTAPPSPATCHESDTLS: name,
    /// version, vendor, installdate); or, for the folders and files whose permissions are not
    /// inherited from their parent (RPT_NONINHFLDRFILES), each entry of their access control lists
    /// (name, trustee, permissions, acetype Allow or Deny, inherited). Every row also holds
    /// computername, ouname (the computer object's container) and domainname. A computer that
    /// cannot be read is logged and left out.
    /// </summary>
    public class WmiProvider : ReportProvider
    {
        /// <summary>
        /// The registry root key HKEY_LOCAL_MACHINE for StdRegProv.
        /// </summary>
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;

        /// <summary>
        /// The control flag of a security descriptor whose list inherits nothing from the parent.
        /// </summary>
        private const uint SE_DACL_PROTECTED = 0x1000;

        public override DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            string filter = ParseReportFilter(reportParameters);
            foreach (int domainId in reportParameters.Domains)
            {
                ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(domainId);
                ConnectionOptions options = wmiAccess.GetConnectionOptions();
                DalsaTra.ActiveDirectory.Utils.ResultTableMapper mapper = new DalsaTra.ActiveDirectory.Utils.ResultTableMapper();
                mapper.AdditionalProperties.Add("ouname", new KeyValuePair<string, string>("distinguishedname", "ouname"));
                DataTable computers = new ReportManager(domainId, reportParameters.IUser).GetReportData(filter, new Dictionary<string, string> { { "cn", "cn" }, { "dnshostname", "dnshostname" } },
                    new List<int> { domainId }, mapper, reportParameters.OUs, false);
                foreach (DataRow computer in computers.Rows)
                {
                    string computerName = (computer["dnshostname"] == DBNull.Value ? computer["cn"] : computer["dnshostname"]).ToString();
                    try
                    {
                        foreach (Dictionary<string, object> values in Read(reportParameters.PageCode, computerName, options))
                        {
                            values["computername"] = computerName;
                            values["ouname"] = computer["ouname"];
                            values["domainname"] = wmiAccess.DomainName;
                            rows.Add(values);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError.Publish(ex);
                    }
                }
            }
            return Table(reportParameters.ReportAttributes, rows);
        }

        /// <summary>
        /// The report's values of one computer, one dictionary per row.
        /// </summary>
        private static List<Dictionary<string, object>> Read(string pageCode, string computerName, ConnectionOptions options)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            ManagementScope scope = new ManagementScope(@"\\" + computerName + @"\root\CIMV2", options);
            switch (pageCode)
            {
                case "RPT_IEDETAILS":
                case "RPT_JAVASETTINGS":
                    // Internet Explorer 10 and later keep their version in svcVersion.
                    string version = pageCode == "RPT_JAVASETTINGS"
                        ? RegistryValue(computerName, options, @"SOFTWARE\JavaSoft\Java Runtime Environment", "CurrentVersion")
                        : RegistryValue(computerName, options, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion") ?? RegistryValue(computerName, options, @"SOFTWARE\Microsoft\Internet Explorer", "Version");
                    if (version != null)
                    {
                        rows.Add(new Dictionary<string, object> { { "version", version } });
                    }
                    break;
                case "RPT_NONINHFLDRFILES":
                    foreach (ManagementObject setting in Query(scope, "SELECT * FROM Win32_LogicalFileSecuritySetting"))
                    {
                        if ((Convert.ToUInt32(setting["ControlFlags"]) & SE_DACL_PROTECTED) == 0)
                        {
                            continue;
                        }
                        ManagementBaseObject descriptor = (ManagementBaseObject)setting.InvokeMethod("GetSecurityDescriptor", null, null)["Descriptor"];
                        foreach (ManagementBaseObject ace in (ManagementBaseObject[])descriptor["DACL"] ?? new ManagementBaseObject[0])
                        {
                            ManagementBaseObject trustee = (ManagementBaseObject)ace["Trustee"];
                            rows.Add(new Dictionary<string, object>
                            {
                                { "name", setting["Path"] },
                                { "trustee", string.IsNullOrEmpty((string)trustee["Domain"]) ? trustee["Name"] : trustee["Domain"] + "\\" + trustee["Name"] },
                                { "permissions", ((FileSystemRights)Convert.ToUInt32(ace["AccessMask"])).ToString() },
                                { "acetype", Convert.ToUInt32(ace["AceType"]) == 0 ? "Allow" : "Deny" },
                                { "inherited", (Convert.ToUInt32(ace["AceFlags"]) & (uint)AceFlags.Inherited) != 0 }
                            });
                        }
                    }
                    break;
                default:
                    foreach (ManagementObject product in Query(scope, "SELECT * FROM Win32_Product"))
                    {
                        rows.Add(new Dictionary<string, object>
                        {
                            { "name", product["Name"] }, { "version", product["Version"] }, { "vendor", product["Vendor"] }, { "installdate", product["InstallDate"] }
                        });
                    }
                    break;
            }
            return rows;
        }

        private static ManagementObjectCollection Query(ManagementScope scope, string wql)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql)))
            {
                return searcher.Get();
            }
        }

        /// <summary>
        /// A string value below HKEY_LOCAL_MACHINE of the computer's registry (StdRegProv), or null
        /// when the key or value is missing.
        /// </summary>
        private static string RegistryValue(string computerName, ConnectionOptions options, string key, string valueName)
        {
            ManagementClass registry = new ManagementClass(new ManagementScope(@"\\" + computerName + @"\root\default", options), new ManagementPath("StdRegProv"), null);
            ManagementBaseObject inParams = registry.GetMethodParameters("GetStringValue");
            inParams["hDefKey"] = HKEY_LOCAL_MACHINE;
            inParams["sSubKeyName"] = key;
            inParams["sValueName"] = valueName;
            ManagementBaseObject outParams = registry.InvokeMethod("GetStringValue", inParams, null);
            return Convert.ToUInt32(outParams["ReturnValue"]) == 0 ? (string)outParams["sValue"] : null;
        }
    }
}
