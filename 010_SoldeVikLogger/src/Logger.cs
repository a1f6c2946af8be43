using System;
using System.IO;
using System.Text;
using DalsaTra.Utils;
using System.Linq;

namespace SoldeVik.Logger
{
    /// <summary>
    /// This Class is used to create Logger process for writing log files
    /// </summary>
    internal class Logger
    {
        private string errtype;
        private string message;
        private Exception exception;
        /// <summary>
        /// This is one static lock shared by every Logger, so only one thread at a time appends to
        /// or trims the log file.
        /// </summary>
        private static object publishLock = "Publishing Object for Locking";

        /// <summary>
        /// This constructor is used to access the instance data members while functions call 
        /// </summary>
        /// <param name="type">Error Type Information</param>
        /// <param name="msg">Message to be appended to log file</param>
        public Logger(string type, string msg)
        {
            this.errtype = type;
            this.message = msg;
        }

        /// <summary>
        /// This constructor is used to access the instance data members while functions call 
        /// </summary>
        /// <param name="type">Error Type Information</param>
        /// <param name="ex">Error Information</param>
        public Logger(string type, Exception ex)
        {
            this.errtype = type;
            this.exception = ex;
        }

        /// <summary>
        /// This method is used to write an exception/error message to a seperate
        /// log file for debugging and tracking purposes.
        /// </summary>
        public virtual void Publish()
        {
            // Every failure is swallowed, including missing configuration or an unparseable
            // number, so a broken logger never disturbs the caller and nothing gets written.
            try
            {
                // The append and the trim must happen under the same lock, otherwise one thread
                // could rewrite the file while another is appending to it.
                lock (publishLock)
                {
                    string fileName = "ApplicationLog";

                    // The configured folder is a path relative to the base directory.
                    string folderLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.GetProperty("LogFileFolder"));
                    string maxSizeInMB = ConfigurationManager.GetProperty("logFileMaxSizeInMB").ToString();
                    string NoOfLines = ConfigurationManager.GetProperty("NoOfLinesToRemoveInLogFile").ToString();

                    string filePath = folderLocation + "\\Log_" + fileName + ".log";
                                        

                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("{0}", Environment.NewLine);
                    sb.AppendFormat("------- Exception Log Entry ------- ");
                    sb.AppendFormat("{0}------- Entry Time : " + System.DateTime.Now.ToString() + "------- ", Environment.NewLine);
                    // An exception entry records its message and stack trace, and a plain message
                    // is written in the same line format.
                    if (exception != null)
                    {
                        sb.AppendFormat("{0}Exception Information {1}", Environment.NewLine, exception.Message.ToString());
                        sb.AppendFormat("{0}Stack Trace: {1}", Environment.NewLine, exception.StackTrace);
                    }
                    else
                    {
                        sb.AppendFormat("{0}Exception Information {1}", Environment.NewLine, message);
                    }

                    FileStream file = null;

                    // The folder is created only when the file is missing, so an existing file
                    // implies the folder already exists.
                    if (!File.Exists(filePath))
                    {
                        if (!Directory.Exists(folderLocation))
                            Directory.CreateDirectory(folderLocation);
                        file = File.Create(filePath, 2048, FileOptions.None);
                    }
                    else
                    {
                        file = File.Open(filePath, FileMode.Append, FileAccess.Write);
                    }

                    StreamWriter sw = new StreamWriter(file);
                    sw.Write(sb.ToString());
                    sw.Close();
                    sw.Dispose();
                    file.Close();
                    file.Dispose();

                    // The size in megabytes becomes bytes here, for example 5 gives 5 * 1048576 =
                    // 5242880. Int32 overflows above 2047 MB.
                    int maxSizeInBytes = Convert.ToInt32(maxSizeInMB) * 1048576;
                    FileInfo fi = new FileInfo(filePath);

                    // The size is checked only after writing, so the file can end up slightly
                    // larger than the limit.
                    if (fi.Length > maxSizeInBytes)
                    {
                        // This drops the configured number of oldest lines, not entries. Each
                        // entry spans several lines, so the first entry left can be partial. If
                        // that number is larger than the line count, the file is left empty.
                        File.WriteAllLines(filePath, File.ReadAllLines(filePath).Skip(int.Parse(NoOfLines)).ToArray());
                    }

                }
            }
            catch (Exception) { }
        }
    }
}
