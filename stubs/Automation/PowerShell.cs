// Stand-ins for System.Management.Automation.PowerShell and PSCommand (Windows PowerShell, which has no
// counterpart on this platform): commands built in code and run in a runspace.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// Runs its commands as one pipeline in its runspace (a new one when none is set); the errors they
    /// write gather in Streams.Error.
    /// </summary>
    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
            Commands = new PSCommand();
            Streams = new PSDataStreams();
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PSCommand Commands { get; set; }

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; private set; }

        public Collection<PSObject> Invoke()
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();
            try
            {
                return (Runspace ?? (Runspace = RunspaceFactory.CreateRunspace())).Invoke(Commands.Commands, errors);
            }
            finally
            {
                errors.ForEach(Streams.Error.Add);
            }
        }

        /// <summary>
        /// Invoke, with the output objects as T.
        /// </summary>
        public Collection<T> Invoke<T>()
        {
            return new Collection<T>(Invoke().Select(o => (T)(o.BaseObject ?? o)).ToList());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The commands of a PowerShell object; parameters go to the command added last.
    /// </summary>
    public class PSCommand
    {
        internal readonly List<Command> Commands = new List<Command>();

        public PSCommand AddCommand(string command)
        {
            Commands.Add(new Command(command));
            return this;
        }

        public PSCommand AddScript(string script)
        {
            Commands.Add(new Command(script, true));
            return this;
        }

        public PSCommand AddParameter(string parameterName, object value)
        {
            Commands[Commands.Count - 1].Parameters.Add(parameterName, value);
            return this;
        }

        /// <summary>
        /// A switch parameter.
        /// </summary>
        public PSCommand AddParameter(string parameterName)
        {
            Commands[Commands.Count - 1].Parameters.Add(new CommandParameter(parameterName));
            return this;
        }
    }

    /// <summary>
    /// The streams of a PowerShell object besides its output.
    /// </summary>
    public class PSDataStreams
    {
        internal PSDataStreams()
        {
            Error = new PSDataCollection<ErrorRecord>();
        }

        public PSDataCollection<ErrorRecord> Error { get; private set; }
    }

    /// <summary>
    /// The objects of a stream.
    /// </summary>
    public class PSDataCollection<T> : Collection<T>
    {
    }
}
