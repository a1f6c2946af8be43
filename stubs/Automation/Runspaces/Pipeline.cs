// Stand-ins for System.Management.Automation.Runspaces.Pipeline and PipelineReader (Windows PowerShell,
// which has no counterpart on this platform).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// Commands run one after another in a runspace, each getting the output of the one before.
    /// </summary>
    public class Pipeline : IDisposable
    {
        private readonly Runspace runspace;

        internal Pipeline(Runspace runspace)
        {
            this.runspace = runspace;
            Commands = new CommandCollection();
            Error = new PipelineReader<object>(new List<object>());
        }

        public CommandCollection Commands { get; private set; }

        /// <summary>
        /// The errors the commands wrote (ErrorRecord objects), filled by Invoke.
        /// </summary>
        public PipelineReader<object> Error { get; private set; }

        /// <summary>
        /// Runs the commands; an error that stops a command (an unknown command or parameter) is thrown,
        /// the others are left in Error.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();
            try
            {
                return runspace.Invoke(Commands, errors);
            }
            finally
            {
                Error = new PipelineReader<object>(errors.ConvertAll(e => (object)e));
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads the objects of a pipeline's stream in order.
    /// </summary>
    public class PipelineReader<T>
    {
        private readonly Queue<T> items;

        internal PipelineReader(IEnumerable<T> items)
        {
            this.items = new Queue<T>(items);
        }

        /// <summary>
        /// The next object, or null (default) at the end of the stream.
        /// </summary>
        public T Read()
        {
            return items.Count == 0 ? default(T) : items.Dequeue();
        }
    }

    /// <summary>
    /// The commands of a pipeline.
    /// </summary>
    public class CommandCollection : Collection<Command>
    {
    }
}
