// Stand-ins for System.Management.Automation.Runspaces.Runspace, RunspaceFactory and
// RunspaceConfiguration (Windows PowerShell, which has no counterpart on this platform): the state a
// session's commands share, and the commands available in it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Engine;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// A PowerShell session: its variables, aliases, the snap-ins and modules loaded, the commands
    /// imported from remote sessions, and what its commands keep (a preferred domain controller, the
    /// Office 365 tenant signed in to).
    /// </summary>
    public class Runspace : IDisposable
    {
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> Modules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, PSSession> Imported = new Dictionary<string, PSSession>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string> State = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal Runspace(IEnumerable<string> snapIns)
        {
            Modules.UnionWith(snapIns);
        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }

        /// <summary>
        /// A pipeline of the script text.
        /// </summary>
        public Pipeline CreatePipeline(string command)
        {
            Pipeline pipeline = new Pipeline(this);
            pipeline.Commands.Add(new Command(command, true));
            return pipeline;
        }

        /// <summary>
        /// Runs the commands as a pipeline, each taking the output of the one before; the errors they
        /// write go to errors, an error stopping a command is thrown.
        /// </summary>
        internal Collection<PSObject> Invoke(IEnumerable<Command> commands, List<ErrorRecord> errors)
        {
            List<object> flow = null;
            foreach (Command command in commands)
            {
                flow = command.IsScript
                    ? Script.Run(this, command.CommandText, errors)
                    : Cmdlets.Run(this, command.CommandText, command.Parameters.Select(p => new Argument(p.Name.TrimStart('-'), p.Value, p.Value != null)).ToList(), flow, errors);
            }
            return new Collection<PSObject>((flow ?? new List<object>()).Select(o => o as PSObject ?? new PSObject(o)).ToList());
        }
    }

    /// <summary>
    /// Creates runspaces.
    /// </summary>
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace(new string[0]);
        }

        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            return new Runspace(runspaceConfiguration.SnapIns);
        }
    }

    /// <summary>
    /// The snap-ins a new runspace loads.
    /// </summary>
    public class RunspaceConfiguration
    {
        internal readonly List<string> SnapIns = new List<string>();

        private RunspaceConfiguration()
        {
        }

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        /// <summary>
        /// Adds an installed snap-in (here: the Exchange management snap-in); an unknown one fails.
        /// </summary>
        public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            if (!Cmdlets.IsSnapIn(name))
            {
                throw new ArgumentException("The Windows PowerShell snap-in '" + name + "' is not installed on this computer.");
            }
            SnapIns.Add(name);
            return new PSSnapInInfo(name);
        }
    }
}
