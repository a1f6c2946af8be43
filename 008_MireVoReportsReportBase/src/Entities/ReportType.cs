namespace MireVo.Reports.ReportBase.Entities
{
    /// <summary>
    /// Where a report's rows come from; selects the provider that generates it: the directory
    /// (LDAP) or the domain controllers' event logs (EventLog).
    /// </summary>
    public enum ReportType
    {
        LDAP,
        EventLog
    }
}
