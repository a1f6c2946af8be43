namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Decides, on each tick of its service timer, whether a service report is requested and runs
    /// its processor if so.
    /// </summary>
    public interface IReportInitiator
    {
        void ProcessServiceReport();

        bool IsReportScheduled();
    }
}
