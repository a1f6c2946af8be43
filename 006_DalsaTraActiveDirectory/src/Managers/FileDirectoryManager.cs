/*
 * Reads, lists, creates, deletes, copies and renames folders and files on a remote or local
 * Windows computer through WMI. Every public method builds a ManagementScope from the domain's
 * ActiveDirectoyWMIAccess settings, aimed at the given computer or, when none is given, at that
 * access object's Server. It then queries Win32_Directory or CIM_Datafile by a path escaped with
 * EscapeWqlValue. The two Get methods fill a caller's DataTable and return a status string.
 * Create, Delete and Update work through a list item by item, audit each success, and return one
 * TortatiaMessage, or a bulk summary when several messages build up. DomainId and IUser, set once
 * by the constructor, are used by every call.
 */
#region Dependencies
using System;
using System.Collections.Generic;
using System.Data;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using System.Management;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DalsaTra.Entities;
using DataClasses.Entities;
#endregion

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Failures inside the try blocks reach callers only through the returned string or message,
    /// not as exceptions; besides the two error-code tables, the instance holds only DomainId and
    /// IUser.
    /// </summary>
    public class FileDirectoryManager : BaseManager
    {


        //Error Codes for directory/folder
        Dictionary<int, string> dicErrorCodes = new Dictionary<int, string>() { { 0, "Success" }, { 2, "Access denied" }, { 8, "Unknown failure" }, { 9, "Invalid name" }, 
                { 10, "Invalid level" },{ 21, "Invalid parameter" }, { 22, "Duplicate share" }, { 23, "Redirected path" }, { 24, "Unknown device or directory" }, 
                { 25, "Net name not found" }};

        //Error Codes for copying of directory/folder
        Dictionary<int, string> dicCopyDirectoryErrorCodes = new Dictionary<int, string>() { { 0, "The request was successful." }, { 2, "Access was denied." }, 
            { 8, "An unspecified failure occurred." }, { 9, "The name specified was not valid." }, { 10, "The object specified already exists." }, { 11, "The file system is not NTFS." },
            { 12, "The platform is not Windows." }, { 13, "The drive is not the same." }, { 14, "The directory is not empty." }, { 15, "There has been a sharing violation." },
            { 16, "The start file specified was not valid." }, { 17, "A privilege required for the operation is not held." }, { 21, "A parameter specified is not valid." }};

        #region Constructors
        /// <summary>
        /// domainId picks the WMI connection settings each call loads; iUser is handed to
        /// AuditManager with every audited create, delete or update.
        /// </summary>
        public FileDirectoryManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// To view directory/folder information of the source path on the specific server
        /// </summary>
        /// <param name="sourceFolderPath">pass source path</param>
        /// <param name="mgmtPath">pass server name and namespace of wmi object</param>
        /// <param name="dtDirectoryFile">return the directory/file information in the datatable</param>
        /// <returns>status message</returns>
        public string GetDirectoryAndFileInfo(string sourceFolderPath, string mgmtPath, string ComputerName, string actionType, ref DataTable dtDirectoryFile)
        {
            // Ends as "Success" when the query matches, as the not-found text when it matches
            // nothing, or as the exception's message if any step throws.
            string strMessage = string.Empty;
            ManagementScope scope = null;
            ConnectionOptions co = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection col = null;
            Dictionary<string, string> getProps = new Dictionary<string, string>();
            try
            {
                // Columns are added on every call, so the caller must pass a table without them:
                // adding a name that already exists throws, and the call returns that error text
                // instead of data.
                dtDirectoryFile.Columns.Add("AccessMask", typeof(string));
                dtDirectoryFile.Columns.Add("Archive", typeof(string));
                dtDirectoryFile.Columns.Add("Caption", typeof(string));
                dtDirectoryFile.Columns.Add("Compressed", typeof(string));
                dtDirectoryFile.Columns.Add("CreationDate", typeof(string));
                dtDirectoryFile.Columns.Add("CSName", typeof(string));
                dtDirectoryFile.Columns.Add("Description", typeof(string));
                dtDirectoryFile.Columns.Add("Drive", typeof(string));
                dtDirectoryFile.Columns.Add("EightDotThreeFileName", typeof(string));
                dtDirectoryFile.Columns.Add("Encrypted", typeof(string));
                dtDirectoryFile.Columns.Add("Extension", typeof(string));
                dtDirectoryFile.Columns.Add("FileName", typeof(string));
                // Only the exact, case-sensitive "FileInfo" means a file and adds FileSize; every
                // other value is treated as a directory.
                if (actionType.Equals("FileInfo"))
                {
                    dtDirectoryFile.Columns.Add("FileSize", typeof(string));
                }
                dtDirectoryFile.Columns.Add("FileType", typeof(string));
                dtDirectoryFile.Columns.Add("FSName", typeof(string));
                dtDirectoryFile.Columns.Add("Hidden", typeof(string));
                dtDirectoryFile.Columns.Add("InstallDate", typeof(string));
                dtDirectoryFile.Columns.Add("LastAccessed", typeof(string));
                dtDirectoryFile.Columns.Add("LastModified", typeof(string));
                dtDirectoryFile.Columns.Add("Name", typeof(string));
                dtDirectoryFile.Columns.Add("Path", typeof(string));
                dtDirectoryFile.Columns.Add("Readable", typeof(string));
                dtDirectoryFile.Columns.Add("Status", typeof(string));
                dtDirectoryFile.Columns.Add("System", typeof(string));
                dtDirectoryFile.Columns.Add("Writeable", typeof(string));

                // A new access object per call supplies both the connection options and the
                // default server.
                ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                co = wmiAccess.GetConnectionOptions();

                // A null or empty ComputerName falls back to the domain's server from wmiAccess.
                string computerName = string.IsNullOrEmpty(ComputerName) ? wmiAccess.Server : ComputerName;

                // The name check ignores case; connection options go only to remote scopes,
                // because WMI does not accept explicit user credentials on a local connection.
                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    // mgmtPath is appended straight after the server name, so it must begin with a
                    // backslash: "\root\cimv2" on server SRV1 gives "\\SRV1\root\cimv2".
                    scope = new ManagementScope(@"\\" + computerName + mgmtPath, co);
                }
                else
                {
                    scope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                ObjectQuery oQuery = null;

                // The same actionType test picks the WMI class: CIM_Datafile for "FileInfo",
                // Win32_Directory for anything else.
                if (actionType.Equals("FileInfo"))
                {
                    // Name holds the full path, and a WQL literal needs its backslashes doubled,
                    // so C:\Temp\a.txt is sent as C:\\Temp\\a.txt.
                    oQuery = new ObjectQuery("SELECT * FROM CIM_Datafile Where Name = '" + EscapeWqlValue(sourceFolderPath) + "'");
                }
                else
                {
                    oQuery = new ObjectQuery("SELECT * FROM Win32_Directory WHERE Name = '" + EscapeWqlValue(sourceFolderPath) + "'");
                }

                searcher = new ManagementObjectSearcher(scope, oQuery);
                col = searcher.Get();

                DataRow drDirectory = dtDirectoryFile.NewRow();

                // Counting enumerates the results; a zero count yields the not-found message and
                // adds no row.
                if (col.Count > 0)
                {
                    foreach (ManagementObject mo in col)
                    {
                        drDirectory["AccessMask"] = mo["AccessMask"];
                        drDirectory["Archive"] = mo["Archive"];
                        drDirectory["Caption"] = mo["Caption"];
                        drDirectory["Compressed"] = mo["Compressed"];
                        // WMI returns dates as DMTF datetime strings, which are converted to
                        // DateTime; a null date stays null.
                        drDirectory["CreationDate"] = mo["CreationDate"] != null ? ManagementDateTimeConverter.ToDateTime(mo["CreationDate"].ToString()) : mo["CreationDate"];
                        drDirectory["CSName"] = mo["CSName"];
                        drDirectory["Description"] = mo["Description"];
                        drDirectory["Drive"] = mo["Drive"];
                        drDirectory["EightDotThreeFileName"] = mo["EightDotThreeFileName"];
                        drDirectory["Encrypted"] = mo["Encrypted"];
                        drDirectory["Extension"] = mo["Extension"];
                        drDirectory["FileName"] = mo["FileName"];
                        if (actionType.Equals("FileInfo"))
                        {
                            // The size gets a " bytes" suffix, so 2048 becomes "2048 bytes"; a
                            // null size leaves just " bytes".
                            drDirectory["FileSize"] = mo["FileSize"] + " bytes";
                        }
                        drDirectory["FileType"] = mo["FileType"];
                        drDirectory["FSName"] = mo["FSName"];
                        drDirectory["Hidden"] = mo["Hidden"];
                        drDirectory["InstallDate"] = mo["InstallDate"] != null ? ManagementDateTimeConverter.ToDateTime(mo["InstallDate"].ToString()) : mo["InstallDate"];
                        drDirectory["LastAccessed"] = mo["LastAccessed"] != null ? ManagementDateTimeConverter.ToDateTime(mo["LastAccessed"].ToString()) : mo["LastAccessed"];
                        drDirectory["LastModified"] = mo["LastModified"] != null ? ManagementDateTimeConverter.ToDateTime(mo["LastModified"].ToString()) : mo["LastModified"];
                        drDirectory["Name"] = mo["Name"];
                        // Path is filled from Name, the full path, rather than from WMI's own Path
                        // property.
                        drDirectory["Path"] = mo["Name"];
                        drDirectory["Readable"] = mo["Readable"];
                        drDirectory["Status"] = mo["Status"];
                        drDirectory["System"] = mo["System"];
                        drDirectory["Writeable"] = mo["Writeable"];

                        dtDirectoryFile.Rows.Add(drDirectory);
                        strMessage = "Success";
                    }
                }
                else
                {
                    strMessage = "The specified source path could not find, please enter valid path";
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the column adds through the query, becomes the returned text;
                // columns already added stay on the table.
                strMessage = ex.Message;
            }
            finally
            {
                // The scope and options are released only by nulling the locals, while the
                // searcher and collection are disposed.
                if (scope != null)
                {
                    scope = null;
                }
                if (co != null)
                {
                    co = null;
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                }
                if (col != null)
                {
                    col.Dispose();
                }
            }

            return strMessage;
        }

        /// <summary>
        /// To view the list of folders and files based on the source path enter
        /// </summary>
        /// <param name="sourceFolderPath">pass the source path</param>
        /// <param name="mgmtPath">pass server name and namespace of wmi object</param>
        /// <param name="dtDirectoryFile">return the directory/folder list in datatable based on source path</param>
        public string GetDirectoryAndFileList(string sourceFolderPath, string mgmtPath, string ComputerName, string actionType, ref DataTable dtDirectoryFile)
        {
            // Returns "Success" once any row is added, the not-found text when the source is not a
            // directory, an exception's message, or an empty string when the directory exists but
            // the listing finds nothing.
            string strMessage = string.Empty;
            // These adds run before the try, so a table that already has one of these columns
            // throws to the caller instead of producing a returned message.
            dtDirectoryFile.Columns.Add("Name", typeof(string));
            dtDirectoryFile.Columns.Add("FileName", typeof(string));
            dtDirectoryFile.Columns.Add("FSName", typeof(string));
            dtDirectoryFile.Columns.Add("CSName", typeof(string));
            dtDirectoryFile.Columns.Add("FileType", typeof(string));
            // "FilesList" lists files and adds an Extension column; any other value lists
            // subdirectories.
            if (actionType.Equals("FilesList"))
            {
                dtDirectoryFile.Columns.Add("Extension", typeof(string));
            }
            dtDirectoryFile.Columns.Add("CreationDate", typeof(string));
            ManagementScope scope = null;
            ConnectionOptions co = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection col = null;
            ManagementObjectSearcher searcher1 = null;
            ManagementObjectCollection col1 = null;
            try
            {
                ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                co = wmiAccess.GetConnectionOptions();
                // As in GetDirectoryAndFileInfo, a null or empty ComputerName falls back to the
                // domain's server, and only a remote scope gets the connection options.
                string computerName = string.IsNullOrEmpty(ComputerName) ? wmiAccess.Server : ComputerName;
                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    scope = new ManagementScope(@"\\" + computerName + mgmtPath, co);
                }
                else
                {
                    scope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                ObjectQuery oQuery = null;
                ObjectQuery oQuery1 = null;
                string driveNameVal = string.Empty;
                string pathNameVal = string.Empty;
                // The source must first exist as a directory; only then is the listing query
                // built, so a file path gets the not-found text.
                oQuery1 = new ObjectQuery(string.Format("SELECT * FROM Win32_Directory Where Name ='{0}' ", EscapeWqlValue(sourceFolderPath)));

                searcher1 = new ManagementObjectSearcher(scope, oQuery1);
                col1 = searcher1.Get();
                if (col1.Count > 0)
                {
                    if (actionType.Equals("FilesList"))
                    {
                        // Splitting on ':' separates drive and folder: "C:\Data\Logs" gives "C"
                        // and "\Data\Logs", and the drive becomes "C:". A path with no colon has
                        // no second part, so the indexer throws and its message is returned.
                        string[] arrPaths = sourceFolderPath.Split(':');
                        driveNameVal = arrPaths[0] + ":";
                        if (!string.IsNullOrWhiteSpace(arrPaths[1]))
                        {
                            // WMI's Path property holds the folder with leading and trailing
                            // backslashes. A missing trailing one is added as a doubled backslash,
                            // which EscapeWqlValue first collapses: "\Data\Logs" becomes
                            // "\Data\Logs\\" and is sent as \\Data\\Logs\\. A root "\" stays as is
                            // and matches items at the drive root.
                            pathNameVal = arrPaths[1].Substring(arrPaths[1].Length - 1, 1) != @"\" ? arrPaths[1] + @"\\" : arrPaths[1];
                        }
                        // With no folder part, as for "C:", only the drive filters the query, so
                        // every file on that drive is listed.
                        if (!string.IsNullOrWhiteSpace(pathNameVal))
                        {
                            // Filtering on Drive and Path returns only the files directly inside
                            // the folder, not those in its subfolders.
                            oQuery = new ObjectQuery(string.Format("SELECT * FROM CIM_Datafile Where Drive='{0}' AND Path='{1}' ", EscapeWqlValue(driveNameVal), EscapeWqlValue(pathNameVal)));

                        }
                        else
                        {
                            oQuery = new ObjectQuery(string.Format("SELECT * FROM CIM_Datafile Where Drive='{0}'", EscapeWqlValue(driveNameVal)));
                        }
                    }
                    else
                    {
                        string[] arrPaths = sourceFolderPath.Split(':');
                        driveNameVal = arrPaths[0] + ":";
                        if (!string.IsNullOrWhiteSpace(arrPaths[1]))
                        {
                            pathNameVal = arrPaths[1].Substring(arrPaths[1].Length - 1, 1) != @"\" ? arrPaths[1] + @"\\" : arrPaths[1];
                        }
                        if (!string.IsNullOrWhiteSpace(pathNameVal))
                        {
                            // The same Drive and Path filter on Win32_Directory returns the
                            // folder's immediate subdirectories.
                            oQuery = new ObjectQuery(string.Format("SELECT * FROM Win32_Directory Where Drive='{0}' AND Path='{1}' ", EscapeWqlValue(driveNameVal), EscapeWqlValue(pathNameVal)));

                        }
                        else
                        {
                            // Drive alone matches every directory on that drive.
                            oQuery = new ObjectQuery(string.Format("SELECT * FROM Win32_Directory Where Drive='{0}'" , EscapeWqlValue(driveNameVal)));
                        }
                    }

                    // One of the four branches above always sets oQuery.
                    searcher = new ManagementObjectSearcher(scope, oQuery);

                    col = searcher.Get();

                    DataRow drDirectory = null;

                    // With no matches strMessage stays empty rather than becoming the not-found
                    // text, since the source itself exists.
                    if (col.Count > 0)
                    {
                        foreach (ManagementObject mo in col)
                        {
                            // Each object gets its own row; Extension is set only when the table
                            // has that column.
                            drDirectory = dtDirectoryFile.NewRow();
                            drDirectory["FileName"] = mo["FileName"];
                            drDirectory["Name"] = mo["Name"];
                            drDirectory["FSName"] = mo["FSName"];
                            drDirectory["CSName"] = mo["CSName"];
                            if (actionType.Equals("FilesList"))
                            {
                                drDirectory["Extension"] = mo["Extension"];
                            }
                            drDirectory["FileType"] = mo["FileType"];
                            // Same DMTF-to-DateTime conversion as in GetDirectoryAndFileInfo; a
                            // null date stays null.
                            drDirectory["CreationDate"] = mo["CreationDate"] != null ? ManagementDateTimeConverter.ToDateTime(mo["CreationDate"].ToString()) : mo["CreationDate"];

                            dtDirectoryFile.Rows.Add(drDirectory);
                            strMessage = "Success";
                        }
                    }
                }
                else
                {
                    strMessage = "The specified source path could not find, please enter valid path";
                }

            }
            catch (Exception ex)
            {
                // Errors after the columns exist, a failed connection included, come back as the
                // message; rows added before the failure remain.
                strMessage = ex.Message;
            }
            finally
            {
                // Both searcher and collection pairs are disposed; the scope and options are only
                // dropped.
                if (scope != null)
                {
                    scope = null;
                }
                if (co != null)
                {
                    co = null;
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                }
                if (col != null)
                {
                    col.Dispose();
                }
                if (searcher1 != null)
                {
                    searcher1.Dispose();
                }
                if (col1 != null)
                {
                    col1.Dispose();
                }
            }
            return strMessage;
        }

        /// <summary>
        /// To create folders in specific servers and cluster
        /// </summary>
        /// <param name="lstDirectory">pass list of folder source paths</param>
        /// <param name="mgmtPath">pass server name and namespace of wmi object</param>
        /// <returns>tortatia message</returns>
        public TortatiaMessage Create(List<FileDirectory> lstDirectory, string mgmtPath)
        {
            // With an empty list the loop never runs, and this blank Error message is returned as
            // is.
            TortatiaMessage tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
            List<TortatiaMessage> lstMessages = new List<TortatiaMessage>();
            ManagementScope scope = null;
            ConnectionOptions co = null;
            string strDriveName = string.Empty;
            string dirName = string.Empty;
            ManagementPath methodPath = null;
            ManagementScope methodScope = null;
            try
            {
                // Items run in order; an exception in any item ends the loop, so later items get
                // no message of their own.
                foreach (FileDirectory objDirFile in lstDirectory)
                {
                    // Each item gets its own message; a list's messages are summed up at the end.
                    tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
                    // SourcePath is split on ':' into drive and folder. "C:\Data\New" gives drive
                    // "C" and, after trimming leading backslashes and removing double quotes,
                    // Data\New wrapped in double quotes for the command line.
                    string[] strSplit = objDirFile.SourcePath.Split(':');
                    strDriveName = strSplit[0];
                    dirName = "\"" + strSplit[1].TrimStart('\\').Replace("\"", string.Empty) + "\"";
                    int indexDuplicateDrive = dirName.IndexOf(":");
                    if (indexDuplicateDrive != -1)
                    {
                        string[] driveParts = dirName.Split(':');
                        strDriveName = driveParts[0];
                        dirName = dirName.Substring((indexDuplicateDrive + 2));
                    }
                    //to establish connection options
                    ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                    // Connection options and the target computer are worked out afresh for each
                    // item, falling back to the domain's server when the item names none.
                    co = wmiAccess.GetConnectionOptions();
                    string computerName = string.IsNullOrEmpty(objDirFile.ComputerName) ? wmiAccess.Server : objDirFile.ComputerName;
                    if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath, co);
                    }
                    else
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath);
                    }
                    // Connecting here makes an unreachable or refusing computer throw before any
                    // query, which ends the whole loop through the catch.
                    scope.Connect();
                    //to check specified directory is exists or  not
                    string strSourcePath = objDirFile.SourcePath;

                    // The existence check matches the untouched SourcePath by Name, and mkdir runs
                    // only when no directory has that name.
                    ObjectQuery oQuery = new ObjectQuery("select Name from Win32_Directory where Name = '" + EscapeWqlValue(strSourcePath) + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oQuery);
                    // The same searcher is reused for the check after the process call and
                    // disposed when this block ends.
                    using (searcher)
                    {
                        //checking directory existance from searcher object
                        if (searcher.Get().Count == 0)
                        {
                            // The process is created through Win32_Process in root\CIMV2 on the
                            // same computer, whatever namespace mgmtPath names.
                            methodPath = new ManagementPath();
                            methodPath.Server = computerName;
                            methodPath.ClassName = "Win32_Process";
                            methodPath.NamespacePath = @"root\CIMV2";
                            methodScope = null;
                            // Same rule as the query scope: only a remote computer gets the
                            // connection options.
                            if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                            {
                                methodScope = new ManagementScope(methodPath, co);
                            }
                            else
                            {
                                methodScope = new ManagementScope(methodPath);
                            }

                            ManagementClass objManagementClass = new ManagementClass(methodScope, methodPath, null);
                            using (objManagementClass)
                            {
                                string folderPath;
                                // Any "@" + drive + "\" text is removed from the quoted name; a
                                // name without it passes unchanged.
                                folderPath = dirName.Replace("@" + strDriveName + @"\", "");
                                // The command runs as, for example, cmd /C  mkdir "Data\New" with
                                // current directory "C:", so the relative name resolves on the
                                // source drive.
                                string strCmdLine = string.Format("cmd /C  mkdir {0} ", folderPath);
                                using (ManagementBaseObject inParameters = objManagementClass.GetMethodParameters("Create"))
                                {
                                    // Fill in input parameters
                                    inParameters["CommandLine"] = strCmdLine;
                                    inParameters["CurrentDirectory"] = strDriveName + ":";
                                    // A null startup object leaves the new process with default
                                    // startup settings.
                                    inParameters["ProcessStartupInformation"] = null;

                                    using (ManagementBaseObject outParameters = objManagementClass.InvokeMethod("Create", inParameters, null))
                                    {
                                        // ReturnValue is the status code from
                                        // Win32_Process.Create.
                                        Int32 retValue = Convert.ToInt32(outParameters.Properties["ReturnValue"].Value);
                                        // 0 only says cmd.exe started: the folder must exist afterwards.
                                        if (retValue.ToString() == "0" && searcher.Get().Count > 0)
                                        {
                                            //Adding Audit History

                                            AuditManager.AuditObject<FileDirectory>(objDirFile, DomainId, ActiveDirectoryConstants.ActionType.Create, IUser);

                                            // The audit entry is written first and only when the
                                            // folder is found after the call; the success message
                                            // then replaces the blank one.
                                            tortatiaMsgDetails = ADOperationValidator.ParseTortatiaMessage(objDirFile.SourcePath, ActiveDirectoryConstants.ADOperation.Create);
                                            tortatiaMsgDetails.IsError = false;
                                        }
                                        else
                                        {
                                            tortatiaMsgDetails.IsError = true;
                                            // A nonzero code is looked up in dicErrorCodes, so 2
                                            // gives "Access denied". A code of 0 with the folder
                                            // still missing, or a code not in the table, gives the
                                            // generic invalid-path text.
                                            tortatiaMsgDetails.Description = retValue != 0 && dicErrorCodes.ContainsKey(retValue) ? dicErrorCodes[retValue] : "Specified path is not valid ";
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An existing directory is reported as an error, and no process is
                            // started.
                            tortatiaMsgDetails.IsError = true;
                            tortatiaMsgDetails.Description = "Specified directory is already exists.";
                        }
                    }

                    // Each item that completes adds exactly one message, whether it succeeded or
                    // failed.
                    lstMessages.Add(tortatiaMsgDetails);
                }
            }
            catch (Exception ex)
            {
                // The exception's message is tied to the first item's SourcePath, whichever item
                // threw, and added after the messages already collected.
                tortatiaMsgDetails = ADOperationValidator.ProcessException(ex, lstDirectory[0].SourcePath);
                tortatiaMsgDetails.IsError = true;
                tortatiaMsgDetails.Description = ex.Message;
                lstMessages.Add(tortatiaMsgDetails);
            }
            finally
            {
                // The scope and options are only dropped; the searchers and classes were disposed
                // by their using blocks.
                if (scope != null)
                    scope = null;

                if (co != null)
                    co = null;
            }
            // Two or more messages, for example one success and one failure, become one bulk
            // message labelled "Folders"; a single message is returned unchanged.
            return lstMessages.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Folders", lstMessages, ActiveDirectoryConstants.ADOperation.BulkCreate) : tortatiaMsgDetails;
        }

        /// <summary>
        /// To delete folder in specific servers and cluster
        /// </summary>
        /// <param name="lstDirectory">pass list of folder source paths</param>
        /// <param name="mgmtPath">pass server name and namespace of wmi object</param>
        /// <returns>tortatia message</returns>
        public TortatiaMessage Delete(List<FileDirectory> lstDirectory, string mgmtPath)
        {
            // An empty list skips the loop and returns this blank Error message.
            TortatiaMessage tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
            List<TortatiaMessage> lstMessages = new List<TortatiaMessage>();
            ManagementScope scope = null;
            ConnectionOptions co = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection col = null;
            try
            {
                // Items run in order, and an exception in any item ends the loop through the
                // catch.
                foreach (FileDirectory objDirFile in lstDirectory)
                {
                    // Each item gets its own message; a list's messages are summed up at the end.
                    tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);

                    ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                    co = wmiAccess.GetConnectionOptions();

                    // A null or empty ComputerName on the item falls back to the domain's server;
                    // only a remote scope gets the connection options.
                    string computerName = string.IsNullOrEmpty(objDirFile.ComputerName) ? wmiAccess.Server : objDirFile.ComputerName;

                    if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath, co);
                    }
                    else
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath);
                    }

                    // Each Delete call overwrites this before it is read.
                    uint result = 1;

                    ObjectQuery oQuery = null;
                    // Only an exact "DeleteFile" queries CIM_Datafile; any other ActionType, null
                    // included, deletes a directory.
                    if (objDirFile.ActionType == "DeleteFile")
                    {
                        oQuery = new ObjectQuery("SELECT * FROM CIM_Datafile WHERE name = '" + EscapeWqlValue(objDirFile.SourcePath) + "'");
                    }
                    else
                    {
                        oQuery = new ObjectQuery("SELECT * FROM Win32_Directory WHERE name = '" + EscapeWqlValue(objDirFile.SourcePath) + "'");
                    }


                    searcher = new ManagementObjectSearcher(scope, oQuery);
                    col = searcher.Get();

                    //checking directory existance from searcher object
                    if (col.Count > 0)
                    {
                        foreach (ManagementObject mo in col)
                        {
                            // Delete takes no arguments and returns its status as a boxed uint,
                            // which the cast unboxes.
                            result = (uint)mo.InvokeMethod("Delete", null);

                            // Zero means success: the item is audited as a Delete and given a
                            // success message.
                            if (result.ToString() == "0")
                            {
                                //Adding Audit History

                                AuditManager.AuditObject<FileDirectory>(objDirFile, DomainId, ActiveDirectoryConstants.ActionType.Delete, IUser);

                                tortatiaMsgDetails = ADOperationValidator.ParseTortatiaMessage(objDirFile.SourcePath, ActiveDirectoryConstants.ADOperation.Delete);
                                tortatiaMsgDetails.IsError = false;
                            }
                            else
                            {
                                // Nonzero codes use the copy-error table, so 2 gives "Access was
                                // denied."; codes not in the table fall back to the generic
                                // invalid-path text.
                                tortatiaMsgDetails.Description = dicCopyDirectoryErrorCodes.ContainsKey(Convert.ToInt32(result.ToString())) ? dicCopyDirectoryErrorCodes[Convert.ToInt32(result.ToString())] : "Specified path is not valid ";
                                tortatiaMsgDetails.IsError = true;
                            }
                        }
                    }
                    else
                    {
                        // A path that matches nothing is reported as not found, and nothing is
                        // deleted.
                        tortatiaMsgDetails.IsError = true;
                        tortatiaMsgDetails.Description = "Specified path could not be found, please enter valid path";
                    }

                    lstMessages.Add(tortatiaMsgDetails);
                }
            }
            catch (Exception ex)
            {
                // As in Create, the exception is tied to the first item's SourcePath and added
                // after the messages already collected.
                tortatiaMsgDetails = ADOperationValidator.ProcessException(ex, lstDirectory[0].SourcePath);
                tortatiaMsgDetails.IsError = true;
                tortatiaMsgDetails.Description = ex.Message;
                lstMessages.Add(tortatiaMsgDetails);
            }
            finally
            {
                if (scope != null)
                    scope = null;

                if (co != null)
                    co = null;

                if (searcher != null)
                    searcher.Dispose();

                if (col != null)
                    col.Dispose();
            }
            // Several messages are summed up under the label "Files and folders" as a bulk delete;
            // a single message is returned unchanged.
            return lstMessages.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Files and folders", lstMessages, ActiveDirectoryConstants.ADOperation.BulkDelete) : tortatiaMsgDetails;
        }
        /// <summary>
        /// To Update folders in specific servers and cluster
        /// </summary>
        /// <param name="lstDirectory">pass list of  folder paths</param>
        /// <param name="mgmtPath">pass server name and namespace of wmi object</param>
        /// <returns>tortatia message</returns>
        public TortatiaMessage Update(List<FileDirectory> lstDirectory, string mgmtPath)
        {
            // An empty list skips the loop and returns this blank Error message.
            TortatiaMessage tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
            List<TortatiaMessage> lstMessages = new List<TortatiaMessage>();
            ManagementScope scope = null;
            ConnectionOptions co = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection col = null;
            try
            {
                foreach (FileDirectory objDirFile in lstDirectory)
                {
                    // Each item gets its own message; a list's messages are summed up at the end.
                    tortatiaMsgDetails = MessageBuilder.CreateMessage(null, null, null, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);

                    ActiveDirectoyWMIAccess wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                    co = wmiAccess.GetConnectionOptions();

                    // A null or empty ComputerName on the item falls back to the domain's server;
                    // only a remote scope gets the connection options.
                    string computerName = string.IsNullOrEmpty(objDirFile.ComputerName) ? wmiAccess.Server : objDirFile.ComputerName;

                    if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath, co);
                    }
                    else
                    {
                        scope = new ManagementScope(@"\\" + computerName + mgmtPath);
                    }                   

                    uint result = 1;

                    ObjectQuery oQuery = null;
                    // An ActionType containing "Directory" (case-sensitive) acts on a directory,
                    // and anything else on a file; a null ActionType throws here and ends the loop
                    // through the catch.
                    if (objDirFile.ActionType.Contains("Directory"))
                    {
                        oQuery = new ObjectQuery("SELECT * FROM Win32_Directory WHERE name = '" + EscapeWqlValue(objDirFile.SourcePath) + "'");
                    }
                    else
                    {
                        oQuery = new ObjectQuery("SELECT * FROM CIM_Datafile WHERE name = '" + EscapeWqlValue(objDirFile.SourcePath) + "'");
                    }

                    searcher = new ManagementObjectSearcher(scope, oQuery);
                    col = searcher.Get();

                    //checking directory existance from searcher object
                    if (col.Count > 0)
                    {
                        foreach (ManagementObject mo in col)
                        {

                            // Copy is tested before Rename, so a type containing both words
                            // copies. With neither word no method runs, and the item keeps its
                            // blank Error message.
                            if (objDirFile.ActionType.Contains("Copy"))
                            {
                                // The destination path is passed as Copy's only argument, and the
                                // status comes back as a boxed uint.
                                result = (uint)mo.InvokeMethod("Copy", new object[] { 
                                    objDirFile.DestinationPath });
                                // Zero means success; copies and renames are both audited as
                                // Update.
                                if (result.ToString() == "0")
                                {
                                    //Adding Audit History

                                    AuditManager.AuditObject<FileDirectory>(objDirFile, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    tortatiaMsgDetails = ADOperationValidator.ParseTortatiaMessage(objDirFile.SourcePath, ActiveDirectoryConstants.ADOperation.Update);
                                    tortatiaMsgDetails.IsError = false;
                                }
                                else
                                {

                                    // Nonzero codes go through the copy-error table, so 10 gives
                                    // "The object specified already exists."; codes not in the
                                    // table give the generic text.
                                    tortatiaMsgDetails.Description = dicCopyDirectoryErrorCodes.ContainsKey(Convert.ToInt32(result.ToString())) ? dicCopyDirectoryErrorCodes[Convert.ToInt32(result.ToString())] : "Specified path is not valid ";
                                    tortatiaMsgDetails.IsError = true;
                                }
                            }
                            else if (objDirFile.ActionType.Contains("Rename"))
                            {
                                // Rename also takes the destination path as its only argument, so
                                // on success the item ends up at that path.
                                result = (uint)mo.InvokeMethod("Rename", new object[] {
                                    objDirFile.DestinationPath });
                                if (result.ToString() == "0")
                                {
                                    //Adding Audit History

                                    AuditManager.AuditObject<FileDirectory>(objDirFile, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    tortatiaMsgDetails = ADOperationValidator.ParseTortatiaMessage(objDirFile.SourcePath, ActiveDirectoryConstants.ADOperation.Update);
                                    tortatiaMsgDetails.IsError = false;
                                }
                                else
                                {

                                    tortatiaMsgDetails.Description = dicCopyDirectoryErrorCodes.ContainsKey(Convert.ToInt32(result.ToString())) ? dicCopyDirectoryErrorCodes[Convert.ToInt32(result.ToString())] : "Specified path is not valid ";
                                    tortatiaMsgDetails.IsError = true;
                                }
                            }

                        }
                    }
                    else
                    {
                        // A source that matches nothing is reported as not found, and no copy or
                        // rename is tried.
                        tortatiaMsgDetails.IsError = true;
                        tortatiaMsgDetails.Description = "Specified path could not be found, please enter valid path";
                    }

                    // One message per completed item, success or failure.
                    lstMessages.Add(tortatiaMsgDetails);
                }
            }
            catch (Exception ex)
            {
                // As in Create, the exception is tied to the first item's SourcePath.
                tortatiaMsgDetails = ADOperationValidator.ProcessException(ex, lstDirectory[0].SourcePath);
                tortatiaMsgDetails.IsError = true;
                tortatiaMsgDetails.Description = ex.Message;
                lstMessages.Add(tortatiaMsgDetails);
            }
            finally
            {
                if (scope != null)
                    scope = null;

                if (co != null)
                    co = null;
             
                if (searcher != null)
                    searcher.Dispose();

                if (col != null)
                    col.Dispose();
            }
            // Several messages become one bulk update summary labelled "Files and folders"; a
            // single message is returned unchanged.
            return lstMessages.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Files and folders", lstMessages, ActiveDirectoryConstants.ADOperation.BulkUpdate) : tortatiaMsgDetails;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Escapes backslashes and single quotes of a value placed inside a quoted WQL string; the
        /// value's doubled backslashes (as a WQL string writes them) are taken as single ones first
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            // Example: "C:\Temp" and the already doubled "C:\\Temp" both become "C:\\Temp", and
            // "O'Neil" becomes "O\'Neil". A null value is returned as null, which concatenates
            // into the query as an empty literal.
            return value == null ? value : value.Replace("\\\\", "\\").Replace("\\", "\\\\").Replace("'", "\\'");
        }
        #endregion
    }
}
