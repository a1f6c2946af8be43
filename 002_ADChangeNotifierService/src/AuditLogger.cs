using System;
using System.IO;
using CryptoXML;
using System.IO.Pipes;
using System.DirectoryServices.Protocols;
using System.DirectoryServices;
using System.Text;
using System.Security;

namespace ADChangeNotifierService
{
    class AuditLogger
    {
        public static void AddLog(string Date, string ObjectType, string ChangeType, string Path, string ChangedDetails, string strModBy)
        {
            StringBuilder strLogMsg = new StringBuilder();
            //Log Directory of Service
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            string strLogFileDir = @"AuditLog\";
            // There is one file per day under AuditLog. It is named MM-dd-yyyy.log from the local
            // clock at write time, not from the Date argument.
            string strLogPath = System.IO.Path.Combine(strDir, strLogFileDir + DateTime.Now.ToString("MM-dd-yyyy") + ".log");

            FileStream objFilestream = null;
            //Check If File Already Exists
            bool isFileExisted = false;
            //Check if Directory Exists
            if (!Directory.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuditLog")))
            {
                Directory.CreateDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AuditLog"));
            }
            // The header is written only when this call creates the file, so it appears once at
            // the top of each day's file.
            if (!File.Exists(strLogPath))
            {
                //If File doesnt exist. Create new file for later use         
                objFilestream = File.Create(strLogPath, 2048, FileOptions.None);
            }
            else
            {
                //Mark file as Already Existed
                isFileExisted = true;
                //Open Existing File Present in Service directory
                objFilestream = File.Open(strLogPath, FileMode.Append, FileAccess.Write);
            }
            //If Log File doenst exist Create Header to specify the Log For subsequent Entries                
            if (!isFileExisted)
            {
                strLogMsg.AppendFormat("{0}", Environment.NewLine);
                strLogMsg.AppendFormat("Change Date and Time\tChange Type\tObject Type\tObject Name\t\t\t\tChanged Details\t\tModified By", Environment.NewLine);
                strLogMsg.AppendFormat("{0}-----------------------------------------------------------------------------------------------------------------------------", Environment.NewLine);
            }
            //Append Value to be written to Log file
            strLogMsg.AppendFormat("{0}{1}\t{2}\t\t{3}\t\t{4}\t{5}\t{6}", Environment.NewLine, Date, ChangeType, ObjectType, Path, ChangedDetails, strModBy);

            //Wrap the File Stream with StreamWriter
            StreamWriter writer = new StreamWriter(objFilestream);
            //Perform writing operation to Log File
            writer.Write(strLogMsg.ToString());
            //Close the Writer Object
            writer.Close();
            writer.Dispose();
            //Close the Filestream Object
            objFilestream.Close();
            objFilestream.Dispose();
        }
    }
}
