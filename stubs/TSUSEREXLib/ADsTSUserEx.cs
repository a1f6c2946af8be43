// Stand-in for the COM interop interface TSUSEREXLib.ADsTSUserEx (tsuserex.dll, the ADSI extension of
// Remote Desktop Services), which has no counterpart off Windows: the Terminal Services settings of a
// user, as its DirectoryEntry.NativeObject hands them out.
namespace TSUSEREXLib
{
    /// <summary>
    /// The Terminal Services settings of a user account. Times are in minutes (0: no limit), switches
    /// are 0 or 1. Reading a setting of a user without Terminal Services settings throws a
    /// COMException (0x8000500D, "The directory property cannot be found in the cache.").
    /// </summary>
    public interface ADsTSUserEx
    {
        string TerminalServicesProfilePath { get; set; }

        string TerminalServicesHomeDirectory { get; set; }

        string TerminalServicesHomeDrive { get; set; }

        /// <summary>
        /// 1: the user may log on to a terminal server.
        /// </summary>
        int AllowLogon { get; set; }

        int MaxDisconnectionTime { get; set; }

        int MaxConnectionTime { get; set; }

        int MaxIdleTime { get; set; }

        /// <summary>
        /// 0: a disconnected session may be resumed from any client; 1: only from the client it
        /// started on.
        /// </summary>
        int ReconnectionAction { get; set; }

        /// <summary>
        /// 0: a broken or timed-out session is disconnected; 1: it is ended.
        /// </summary>
        int BrokenConnectionAction { get; set; }

        int ConnectClientDrivesAtLogon { get; set; }

        int ConnectClientPrintersAtLogon { get; set; }

        /// <summary>
        /// 1: print to the client's default printer by default.
        /// </summary>
        int DefaultToMainPrinter { get; set; }

        string TerminalServicesWorkDirectory { get; set; }

        string TerminalServicesInitialProgram { get; set; }
    }
}
