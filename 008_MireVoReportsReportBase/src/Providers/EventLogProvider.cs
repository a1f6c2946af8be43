using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;

namespace MireVo.Reports.ReportBase.Providers
{
    /// <summary>
    /// Builds report rows from the Security event logs of the domains' controllers, read through
    /// WMI: the logon history, one row per logon event (4624) of a user account (names ending in
    /// "$" are computer accounts), with the attributes username, logontime, computername (the
    /// workstation logged on from) and domainname in the columns the report attributes name.
    /// </summary>
    public class EventLogProvider : ReportProvider
    {
        public override DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            DataTable dataTable = new DataTable();
            foreach (KeyValuePair<string, string> attribute in reportParameters.ReportAttributes)
            {
                dataTable.Columns.Add(attribute.Value, attribute.Key == "logontime" ? typeof(DateTime) : typeof(string));
            }
            foreach (int domainId in reportParameters.Domains)
            {
                ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(domainId);
                ConnectionOptions options = wmiAccess.GetConnectionOptions();
                ManagementScope scope = new ManagementScope(@"\\" + wmiAccess.Server + @"\root\CIMV2", options);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM Win32_NTLogEvent WHERE Logfile='Security' AND EventCode=4624")))
                {
                    foreach (ManagementObject logonEvent in searcher.Get())
                    {
                        // 4624: TargetUserName, TargetDomainName and WorkstationName are the
                        // insertion strings 5, 6 and 11.
                        object[] strings = (object[])logonEvent["InsertionStrings"];
                        if (strings[5].ToString().EndsWith("$"))
                        {
                            continue;
                        }
                        Dictionary<string, object> values = new Dictionary<string, object>
                        {
                            { "username", strings[5] },
                            { "logontime", ManagementDateTimeConverter.ToDateTime(logonEvent["TimeGenerated"].ToString()) },
                            { "computername", strings[11] },
                            { "domainname", strings[6] }
                        };
                        DataRow row = dataTable.NewRow();
                        foreach (KeyValuePair<string, string> attribute in reportParameters.ReportAttributes)
                        {
                            if (values.ContainsKey(attribute.Key))
                            {
                                row[attribute.Value] = values[attribute.Key];
                            }
                        }
                        dataTable.Rows.Add(row);
                    }
                }
            }
            return dataTable;
        }
    }
}
