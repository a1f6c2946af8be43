using System;
using System.Threading;
using DalsaTra.Utils;

namespace SoldeVik.Logger
{
    /// <summary>
    /// This Class is used to create Log Manager object of log writing
    /// </summary>
    internal class LogManager
    {
        /// <summary>
        /// This function is used to Publish a log message or exception data to log file
        /// This function is used when a exception object is passed
        /// </summary>
        /// <param name="type">Category of error to be logged</param>
        /// <param name="ex">Exception object</param>
        public static void Publish(string type, Exception ex)
        {
            // The Logger instance carries its own type and exception, so concurrent publishes do
            // not share state until the static lock.
            Logger logger = new Logger(type, ex);
            startThread(logger);
        }

        /// <summary>
        /// This function is used to Publish a log message or exception data to log file
        /// This function is used when a exception error message is passed
        /// </summary>
        /// <param name="type">Category of error to be logged</param>
        /// <param name="msg">Exception error message</param>
        public static void Publish(string type, string msg)
        {
            Logger logger = new Logger(type, msg);
            startThread(logger);
        }

        /// <summary>
        /// This function is used to start new thread to write the log data to log file
        /// </summary>
        /// <param name="logger">Logger object to write the log file</param>
        private static void startThread(Logger logger)
        {
            // Each published entry gets its own new thread, so the caller never waits for file
            // I/O. There is no pooling or queue, so a burst of errors starts one thread per entry.
            Thread thread = new System.Threading.Thread(logger.Publish);
            // The thread is a foreground thread by default, so the process stays alive until every
            // pending entry has been written.
            thread.Start();
        }
    }

    /// <summary>
    /// Publisher class for writing an error
    /// </summary>
    public class LogError
    {
        
        /// <summary>
        /// This function is used to Publish a log message or exception data to log file
        /// This function is used when a exception object is passed
        /// </summary>
        /// <param name="type">Category of error to be logged</param>
        /// <param name="ex">Exception object</param>
        public static void Publish(string type, Exception ex)
        {
            LogManager.Publish(type, ex);
        }

        /// <summary>
        /// This function is used to Publish a log message or exception data to default log file 
        /// This function is used when a exception object is passed
        /// </summary>
        /// <param name="ex">Exception object</param>
        public static void Publish(Exception ex)
        {
            // This overload uses "Error" as the category when none is given.
            LogManager.Publish("Error", ex);
        }

        /// <summary>
        /// This function is used to Publish a log message or exception data to log file
        /// This function is used when a exception message is passed
        /// </summary>
        /// <param name="type">Category of error to be logged</param>
        /// <param name="errorMessage">Exception error message</param>
        public static void Publish(string type, string errorMessage)
        {
            LogManager.Publish(type, errorMessage);
        }

        /// <summary>
        /// This function is used to Publish a log message or exception data to default log file 
        /// This function is used when a exception message is passed
        /// </summary>
        /// <param name="errorMessage">Exception error message</param>
        public static void Publish(string errorMessage)
        {
            // This overload uses "Error" as the category when none is given.
            LogManager.Publish("Error", errorMessage);
        }
    }
}
