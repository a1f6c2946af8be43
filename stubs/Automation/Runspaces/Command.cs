// Stand-ins for System.Management.Automation.Runspaces.Command and CommandParameter (Windows
// PowerShell, which has no counterpart on this platform).
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// A command of a pipeline: a command name with its parameters, or a script text.
    /// </summary>
    public class Command
    {
        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }

        public bool IsScript { get; private set; }

        public CommandParameterCollection Parameters { get; private set; }
    }

    /// <summary>
    /// A parameter of a command: a name (a leading '-' is allowed) with its value, or a switch.
    /// </summary>
    public class CommandParameter
    {
        public CommandParameter(string name) : this(name, null)
        {
        }

        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>
    /// The parameters of a command, in order.
    /// </summary>
    public class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }
    }
}
