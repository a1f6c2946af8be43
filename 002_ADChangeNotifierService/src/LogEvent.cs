/*
 * Writes a message to the Application event log under a fixed source, registering that source on
 * first use.
 */
using System.Diagnostics;

namespace ADChangeNotifierService
{
    class LogEvent
    {
        public static void Message(string message, EventLogEntryType et)
        {
            string sSource  = "ADChangeNotifier";
            string sLog     = "Application";
            
            if(!EventLog.SourceExists(sSource))
                EventLog.CreateEventSource(sSource, sLog);

            // Every entry carries the same event ID, 234.
            EventLog.WriteEntry(sSource, message, et, 234);
        }

    }
}
