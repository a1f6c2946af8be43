// Stand-ins for the errors of System.Management.Automation (Windows PowerShell, which has no
// counterpart on this platform), raised with PowerShell's own texts.
namespace System.Management.Automation
{
    /// <summary>
    /// An error that stops a command: an unknown command or parameter, a wrong argument.
    /// </summary>
    [Serializable]
    public class RuntimeException : SystemException
    {
        public RuntimeException(string message) : base(message)
        {
        }

        public RuntimeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A command name that is no cmdlet, alias or command of the runspace.
    /// </summary>
    [Serializable]
    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string commandName)
            : base("The term '" + commandName + "' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.")
        {
        }
    }

    /// <summary>
    /// The warning of a snap-in that loaded only in part (RunspaceConfiguration.AddPSSnapIn).
    /// </summary>
    [Serializable]
    public class PSSnapInException : RuntimeException
    {
        public PSSnapInException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An error a command wrote without stopping (the pipeline's error stream, -ErrorVariable).
    /// </summary>
    public class ErrorRecord
    {
        internal ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }
}
