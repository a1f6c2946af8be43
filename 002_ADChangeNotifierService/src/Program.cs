using System.ServiceProcess;
using System.Configuration.Install;

namespace ADChangeNotifierService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until every listed service has stopped.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 

				new Service1() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
