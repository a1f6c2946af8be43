// Stand-in for System.ServiceProcess.ServiceController (Mono's throws NotImplementedException): the
// Windows service control manager for the services that scripts/service.sh runs under mono-service. The
// appSetting "Service.<service name>" of the running program names the service's service.sh target,
// "ServiceScript" the path of service.sh (relative to the program's base directory). A service runs while
// its lock file .run/<target>/service.lock (beside the scripts folder) holds the pid of a live process.
// Compiled into the programs that use it (ServiceController.projitems), where it takes the place of the
// framework's class, whose assembly they keep for ServiceBase.
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
    /// <summary>
    /// A service, to start and stop.
    /// </summary>
    public class ServiceController
    {
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Starts the service; throws InvalidOperationException when it runs already or is not
        /// installed.
        /// </summary>
        public void Start()
        {
            if (IsRunning())
            {
                throw new InvalidOperationException("Cannot start service " + name + " on computer '.'. An instance of the service is already running.");
            }
            Run("start");
        }

        /// <summary>
        /// Stops the service; throws InvalidOperationException when it does not run or is not
        /// installed.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning())
            {
                throw new InvalidOperationException("Cannot stop " + name + " service on computer '.'. The service has not been started.");
            }
            Run("stop");
        }

        public void Close()
        {
        }

        private string Target
        {
            get
            {
                string target = ConfigurationManager.AppSettings["Service." + name];
                if (string.IsNullOrEmpty(target))
                {
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                }
                return target;
            }
        }

        private static string Script
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ServiceScript"])); }
        }

        private bool IsRunning()
        {
            string lockFile = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Script)), ".run", Target, "service.lock");
            int pid;
            if (!File.Exists(lockFile) || !int.TryParse(File.ReadAllText(lockFile).Trim(), out pid))
            {
                return false;
            }
            try
            {
                using (Process process = Process.GetProcessById(pid))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private void Run(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Script + "\" " + Target + " " + command)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("Cannot " + command + " service " + name + " on computer '.'. " + output);
                }
            }
        }
    }
}
