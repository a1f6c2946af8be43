namespace ADReporterScheduler
{
    using System.ServiceProcess;

    static class Program
    {
        /// <summary>
        /// ServiceBase.Run blocks until the service stops and works only when started by the
        /// service control manager (here mono-service).
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new ADReporterSchedulerService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
