namespace MireVo.Reports.ReportBase.Entities
{
    /// <summary>
    /// Where a report's rows come from; selects the provider that generates it: the directory
    /// (LDAP), the domain controllers' event logs (EventLog), the domains' computers through WMI
    /// (WMI) or the security descriptors of directory objects (ACL).
    /// </summary>
    public enum ReportType
    {
        LDAP,
        EventLog,
        WMI,
        ACL
    }
}
