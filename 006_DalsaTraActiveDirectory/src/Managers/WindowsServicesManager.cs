/*
 * Starts, stops, pauses, resumes, reconfigures and lists Windows services on the local or a remote
 * machine through WMI's Win32_Service class, for the domain given by the stored domain id. Each
 * public method builds a ManagementScope from a computer name, or from the domain's WMI server
 * when that name is empty, queries Win32_Service by name, and turns the outcome into a
 * TortatiaMessage. Update and ConfigureService work on each service inside its own try, so one
 * failing service still lets the rest run. Successes are audited with the stored user before their
 * message is recorded. With more than one service the collected messages are folded into one bulk
 * message; otherwise the single message is returned. EscapeWqlValue prepares every name put into a
 * query, and GetErrorMessage turns a nonzero WMI status into text.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.CompilerServices;

using System.Collections.ObjectModel;
using System.Management;


using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using System.DirectoryServices.AccountManagement;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;


namespace DalsaTra.ActiveDirectory.Managers
{
    public class WindowsServicesManager : BaseManager
    {
        /// <summary>
        /// Stores the domain id, which is used to look up the WMI connection options and the
        /// domain's server, and the user that is recorded in audit entries.
        /// </summary>
        public WindowsServicesManager(int domainId, IUser iUser)
        {
            this.DomainId = domainId;
            this.IUser = iUser;
        }

        /// <summary>
        /// Runs one service control method, named by Operation, on each service in the list, all on
        /// the machine of the first entry. Operation must equal "StopService", "PauseService",
        /// "StartService" or "ResumeService" exactly, case included; any other value invokes
        /// nothing and adds no message for that service. mgmtPath is the WMI namespace appended to
        /// the server, such as \root\CIMV2. The list must hold at least one entry, since its first
        /// element is read both here and in the outer catch.
        /// </summary>
        public TortatiaMessage Update(List<ServicesObject> lstserviceObj, string mgmtPath, string Operation)
        {
            TortatiaMessage message = MessageBuilder.CreateMessage();
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            ManagementScope Scope = null;
            ConnectionOptions Options = null;
            ManagementObjectSearcher Search = null;
            ManagementObjectCollection Collection = null;

            try
            {
                ActiveDirectoyWMIAccess actDirAccess = new ActiveDirectoyWMIAccess(DomainId);
                Options = actDirAccess.GetConnectionOptions();
                string domainNameFriendly = ValidValuesFinder.GetFriendlyDomainName(DomainId);
                // Only the first entry's ComputerName picks the target, so every service in the
                // list is looked up on that one machine. An empty name falls back to the domain's
                // configured WMI server.
                string server = string.IsNullOrEmpty(lstserviceObj[0].ComputerName) ? actDirAccess.Server : lstserviceObj[0].ComputerName;
                // Both names are compared upper-cased, so "host1" and "HOST1" both count as this
                // machine. WMI refuses user credentials on a local connection, so the connection
                // options are attached only for a remote server.
                if (server.ToUpper() != Environment.MachineName.ToUpper())
                {
                    // Example: server "SRV01" with mgmtPath @"\root\CIMV2" gives the scope path
                    // \\SRV01\root\CIMV2.
                    Scope = new ManagementScope(@"\\" + server + mgmtPath, Options);
                }
                else
                {
                    Scope = new ManagementScope(@"\\" + server + mgmtPath);
                }
                
                uint resultCode;

                foreach (ServicesObject serviceObj in lstserviceObj)
                {
                    // An exception for one service becomes that service's message, and the loop
                    // goes on with the next service.
                    try
                    {
                        resultCode = 1;
                        // Name is the key of Win32_Service, so this exact match finds at most one
                        // service.
                        ObjectQuery Query = new ObjectQuery("SELECT * FROM Win32_Service where  Name = '" + EscapeWqlValue(serviceObj.ServiceName) + "'");
                        Search = new ManagementObjectSearcher(Scope, Query);
                        // Reading Count runs the query, so a connection or access failure surfaces
                        // here and lands in the per-service catch.
                        Collection = Search.Get();
                        if (Collection.Count > 0)
                        {
                            foreach (ManagementObject mo in Collection)
                            {
                                // Each branch invokes the Win32_Service method of the same name
                                // with no arguments. Its return value is a uint32 status, where 0
                                // means success.
                                if (Operation == "StopService")
                                {
                                    resultCode = (uint)mo.InvokeMethod("StopService", new object[0]);
                                    // Comparing the string form with "0" is the same as testing
                                    // resultCode == 0.
                                    if (resultCode.ToString() == "0")
                                    {
                                        // The audit runs before the success message is added. If
                                        // the audit throws, no success message is added and the
                                        // failure is reported through the per-service catch
                                        // instead.
                                        AuditManager.AuditObject<ServicesObject>(serviceObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                        messages.Add(ADOperationValidator.ParseTortatiaMessage(serviceObj, serviceObj.ServiceName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                    }
                                    else
                                    {
                                        message = GetErrorMessage(Convert.ToInt32(resultCode));
                                        List<string> str = new List<string>();
                                        str.Add(serviceObj.ServiceName);
                                        // The message added for a failed call is built from the
                                        // service name alone under the
                                        // UNABLE_TO_PERFORM_OPERATION_MSG key, and it is marked as
                                        // an error.
                                        message = MessageBuilder.CreateMessage("UNABLE_TO_PERFORM_OPERATION_MSG", str, AppConstants.TortatiaMessageType.Error);
                                        message.IsError = true;
                                        messages.Add(message);
                                    }
                                }
                                else if (Operation == "PauseService")
                                {
                                    resultCode = (uint)mo.InvokeMethod("PauseService", new object[0]);
                                    if (resultCode.ToString() == "0")
                                    {
                                        AuditManager.AuditObject<ServicesObject>(serviceObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                        messages.Add(ADOperationValidator.ParseTortatiaMessage(serviceObj, serviceObj.ServiceName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                    }
                                    else
                                    {
                                        message = GetErrorMessage(Convert.ToInt32(resultCode));
                                        List<string> str = new List<string>();
                                        str.Add(serviceObj.ServiceName);
                                        message = MessageBuilder.CreateMessage("UNABLE_TO_PERFORM_OPERATION_MSG", str, AppConstants.TortatiaMessageType.Error);
                                        message.IsError = true;
                                        messages.Add(message);
                                    }
                                }
                                else if (Operation == "StartService")
                                {
                                    resultCode = (uint)mo.InvokeMethod("StartService", new object[0]);
                                    if (resultCode.ToString() == "0")
                                    {
                                        AuditManager.AuditObject<ServicesObject>(serviceObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                        messages.Add(ADOperationValidator.ParseTortatiaMessage(serviceObj, serviceObj.ServiceName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                    }
                                    else
                                    {
                                        message = GetErrorMessage(Convert.ToInt32(resultCode));
                                        List<string> str = new List<string>();
                                        str.Add(serviceObj.ServiceName);
                                        message = MessageBuilder.CreateMessage("UNABLE_TO_PERFORM_OPERATION_MSG", str, AppConstants.TortatiaMessageType.Error);
                                        message.IsError = true;
                                        messages.Add(message);
                                    }
                                }
                                else if (Operation == "ResumeService")
                                {
                                    resultCode = (uint)mo.InvokeMethod("ResumeService", new object[0]);
                                    if (resultCode.ToString() == "0")
                                    {
                                        AuditManager.AuditObject<ServicesObject>(serviceObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                        messages.Add(ADOperationValidator.ParseTortatiaMessage(serviceObj, serviceObj.ServiceName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                    }
                                    else
                                    {
                                        message = GetErrorMessage(Convert.ToInt32(resultCode));
                                        List<string> str = new List<string>();
                                        str.Add(serviceObj.ServiceName);
                                        message = MessageBuilder.CreateMessage("UNABLE_TO_PERFORM_OPERATION_MSG", str, AppConstants.TortatiaMessageType.Error);
                                        message.IsError = true;
                                        messages.Add(message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No service has that name. The current message is marked as an error
                            // with a path text and added, and the loop moves on to the next
                            // service.
                            message.IsError = true;
                            message.Description = "Specified path could not be found, please enter valid path";
                            messages.Add(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        message = ADOperationValidator.ProcessException(ex, serviceObj.ServiceName);
                        messages.Add(message);
                    }
                }
            }
            catch (Exception ex)
            {

                // This catch is reached when building the scope fails, for example when
                // ActiveDirectoyWMIAccess or GetConnectionOptions throws. This message is not
                // added to messages, so it is returned only for a single-service call that
                // collected nothing.
                message = ADOperationValidator.ProcessException(ex, lstserviceObj[0].ComputerName);
                message.IsError = true;
                message.Description = ex.Message;
            }
            finally
            {
                if (Scope != null)
                {
                    Scope = null;
                }
                if (Options != null)
                {
                    Options = null;
                }
                if (Search != null)
                {
                    Search.Dispose();
                }
                if (Collection != null)
                {
                    Collection.Dispose();
                }
            }
            // With several services, the per-service messages are combined into one bulk result
            // labelled "Computers". With one service, its own message is returned, or the outer
            // error message when none was collected.
            if (lstserviceObj.Count > 1)
            {
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Computers", messages, ActiveDirectoryConstants.ADOperation.BulkUpdate);
            }
            else
            {
                return messages.Count > 0 ? messages[0] : message;
            }
        }

        /// <summary>
        /// Applies the display name, start mode, desktop interaction, logon account and password of
        /// each entry to the service of the same name through Win32_Service.Change, on the machine
        /// of the first entry. Connection, lookup, per-service error handling and the returned
        /// message follow the same path as in Update, and the list must not be empty.
        /// </summary>
        public TortatiaMessage ConfigureService(List<ServicesObject> lstserviceObj, string mgmtPath)
        {
            TortatiaMessage message = MessageBuilder.CreateMessage();
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            ManagementScope Scope = null;
            ConnectionOptions Options = null;
            ManagementObjectSearcher Search = null;
            ManagementObjectCollection Collection = null;

            try
            {
                ActiveDirectoyWMIAccess actDirAccess = new ActiveDirectoyWMIAccess(DomainId);
                Options = actDirAccess.GetConnectionOptions();
                string domainNameFriendly = ValidValuesFinder.GetFriendlyDomainName(DomainId);
                // As in Update, only the first entry chooses the machine for every service in the
                // list.
                string server = string.IsNullOrEmpty(lstserviceObj[0].ComputerName) ? actDirAccess.Server : lstserviceObj[0].ComputerName;
                if (server.ToUpper() != Environment.MachineName.ToUpper())
                {
                    Scope = new ManagementScope(@"\\" + server + mgmtPath, Options);
                }
                else
                {
                    Scope = new ManagementScope(@"\\" + server + mgmtPath);
                }
                
                uint resultCode;

                foreach (ServicesObject serviceObj in lstserviceObj)
                {
                    try
                    {
                        resultCode = 1;
                        ObjectQuery Query = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name = '" + EscapeWqlValue(serviceObj.ServiceName) + "'");
                        Search = new ManagementObjectSearcher(Scope, Query);
                        Collection = Search.Get();
                        if (Collection.Count > 0)
                        {
                            foreach (ManagementObject mo in Collection)
                            {
                                // The arguments follow the order of Change: DisplayName, PathName,
                                // ServiceType, ErrorControl, StartMode, DesktopInteract,
                                // StartName, StartPassword, LoadOrderGroup,
                                // LoadOrderGroupDependencies, ServiceDependencies. A null argument
                                // leaves that setting unchanged. StartMode reads "Auto" where Change
                                // takes "Automatic".
                                resultCode = (uint)mo.InvokeMethod("Change", new object[] { serviceObj.DisplayName, null, null, null, serviceObj.StartUpType == "Auto" ? "Automatic" : serviceObj.StartUpType, serviceObj.DesktopInteract, serviceObj.LogOnAs, serviceObj.StartPassword, null, null, null });
                                // A nonzero status is turned into its text by GetErrorMessage and
                                // added as this service's error, so the caller sees which status
                                // Change returned.
                                if (resultCode.ToString() == "0")
                                {
                                    AuditManager.AuditObject<ServicesObject>(serviceObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    messages.Add(ADOperationValidator.ParseTortatiaMessage(serviceObj, serviceObj.ServiceName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                }
                                else
                                {
                                    // Convert.ToInt32 throws OverflowException for a uint above
                                    // int.MaxValue. That exception is caught by the per-service
                                    // catch.
                                    message = GetErrorMessage(Convert.ToInt32(resultCode));
                                    messages.Add(message);
                                }
                            }
                        }
                        else
                        {
                            message.IsError = true;
                            message.Description = "Specified path could not be found, please enter valid path";
                            messages.Add(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        message = ADOperationValidator.ProcessException(ex, serviceObj.ServiceName);
                        messages.Add(message);
                    }
                }
            }
            catch (Exception ex)
            {

                message = ADOperationValidator.ProcessException(ex, lstserviceObj[0].ComputerName);
                message.IsError = true;
                message.Description = ex.Message;
            }
            finally
            {
                if (Scope != null)
                {
                    Scope = null;
                }
                if (Options != null)
                {
                    Options = null;
                }
                if (Search != null)
                {
                    Search.Dispose();
                }
                if (Collection != null)
                {
                    Collection.Dispose();
                }
            }
            if (lstserviceObj.Count > 1)
            {
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Computers", messages, ActiveDirectoryConstants.ADOperation.BulkUpdate);
            }
            else
            {
                return messages.Count > 0 ? messages[0] : message;
            }
        }

        /// <summary>
        /// Lists the services on one machine whose name starts with serviceObj.ServiceName, or all
        /// services when that name is blank. It appends one new ServicesObject per match to
        /// lstServices without clearing the list first. It returns an error message when nothing
        /// matches or when connecting or querying throws; on success IsError is false.
        /// </summary>
        public TortatiaMessage GetWindowServicesDeatails(ServicesObject serviceObj, ref List<ServicesObject> lstServices)
        {
            TortatiaMessage message = MessageBuilder.CreateMessage();
            ServicesObject serviceDetailObj = null;
            ManagementScope Scope = null;
            ConnectionOptions Options = null;
            ManagementObjectSearcher Search = null;
            ManagementObjectCollection Collection = null;
            try
            {         
                // The namespace is fixed to root\CIMV2 here, while Update and ConfigureService
                // take the path from their caller.
                string mgmtPath = @"\root\CIMV2";
                ActiveDirectoyWMIAccess actDirAccess = new ActiveDirectoyWMIAccess(DomainId);
                Options = actDirAccess.GetConnectionOptions();
                string domainNameFriendly = ValidValuesFinder.GetFriendlyDomainName(DomainId);
                string server = string.IsNullOrEmpty(serviceObj.ComputerName) ? actDirAccess.Server : serviceObj.ComputerName;
                if (server.ToUpper() != Environment.MachineName.ToUpper())
                {
                    Scope = new ManagementScope(@"\\" + server + mgmtPath, Options);
                }
                else
                {
                    Scope = new ManagementScope(@"\\" + server + mgmtPath);
                }
                // Connecting explicitly makes a bad server name or refused credentials fail here,
                // before any query is built.
                Scope.Connect();
                ObjectQuery Query = null;
                // LIKE with a trailing % is a prefix match: "Win" finds "WinRM" and "Winmgmt". WQL
                // LIKE also treats _ and [ ] as wildcards, and EscapeWqlValue leaves those
                // characters unchanged.
                if (!string.IsNullOrWhiteSpace(serviceObj.ServiceName))
                { Query = new ObjectQuery("SELECT * FROM Win32_Service where Name LIKE '" + EscapeWqlValue(serviceObj.ServiceName) + "%'"); }
                else
                { Query = new ObjectQuery("SELECT * FROM Win32_Service"); }

                Search = new ManagementObjectSearcher(Scope, Query);
                Collection = Search.Get();
               
                // Reading Count runs the query. An empty result becomes the not-found error rather
                // than an empty list with success.
                if (Collection.Count > 0)
                {
                    foreach (ManagementObject mo in Collection)
                    {
                        serviceDetailObj = new ServicesObject(); //object initialization
                        // Convert.ToString turns a null WMI value into an empty string, so none of
                        // the mapped strings is null.
                        serviceDetailObj.Description = Convert.ToString(mo["Description"]);
                        serviceDetailObj.DisplayName = Convert.ToString(mo["DisplayName"]);
                        serviceDetailObj.InstallDate = Convert.ToString(mo["InstallDate"]);
                        serviceDetailObj.ServiceName = Convert.ToString(mo["Name"]);
                        serviceDetailObj.PathName = Convert.ToString(mo["PathName"]);
                        // StartMode comes back in WMI's own form, such as "Auto", "Manual" or
                        // "Disabled". ConfigureService maps "Auto" back to "Automatic" before it
                        // calls Change.
                        serviceDetailObj.StartUpType = Convert.ToString(mo["StartMode"]);
                        serviceDetailObj.LogOnAs = Convert.ToString(mo["StartName"]);
                        serviceDetailObj.State = Convert.ToString(mo["State"]);
                        // Convert.ToBoolean(null) yields false, so a missing DesktopInteract value
                        // reads as false.
                        serviceDetailObj.DesktopInteract = Convert.ToBoolean(mo["DesktopInteract"]);
                        // ComputerName is taken from SystemName, the machine that WMI reports, and
                        // is not copied from the request.
                        serviceDetailObj.ComputerName = Convert.ToString(mo["SystemName"]);

                        lstServices.Add(serviceDetailObj);
                        message.IsError = false;
                    }
                }
                else
                {
                    message.IsError = true;
                    message.Description = "Share folder does not exists";
                }
            }
            catch (Exception ex)
            {
                // The exception's message replaces the result. Services already appended to
                // lstServices before the failure stay in the list.
                message = ADOperationValidator.ProcessException(ex, serviceObj.ComputerName);
            }
            finally
            {
                if (Scope != null)
                {
                    Scope = null;
                }
                if (Options != null)
                {
                    Options = null;
                }
                if (Search != null)
                {
                    Search.Dispose();
                }
                if (Collection != null)
                {
                    Collection.Dispose();
                }
            }
            return message;


        }

        /// <summary>
        /// Escapes a value for a single-quoted WQL string. Backslashes are doubled first and quotes
        /// are prefixed afterwards, because the reverse order would double the backslash just
        /// placed before each quote. Example: a'b\c becomes a\'b\\c. Null is returned as is, and
        /// string concatenation then puts nothing between the quotes.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Maps a nonzero Win32_Service method status to a description. Codes 1 to 24 each have
        /// their own text, and every other value, 0 included, falls to the default text. Every
        /// message built here is marked as an error.
        /// </summary>
        private TortatiaMessage GetErrorMessage(int resultCode)
        {
            TortatiaMessage message = MessageBuilder.CreateMessage();
            switch (resultCode)
            {
                case 1:
                    message.Description = "Not Stopped";
                    message.IsError = true;
                    break;
                case 2:
                    message.Description = "Access Denied";
                    message.IsError = true;
                    break;
                case 3:
                    message.Description = "Dependent Services Running";
                    message.IsError = true;
                    break;
                case 4:
                    message.Description = "Invalid Service Control";
                    message.IsError = true;
                    break;
                case 5:
                    message.Description = "Service Cannot Accept Control";
                    message.IsError = true;
                    break;
                case 6:
                    message.Description = "Service Not Active";
                    message.IsError = true;
                    break;
                case 7:
                    message.Description = "Service Request Timeout";
                    message.IsError = true;
                    break;
                case 8:
                    message.Description = "Unknown Failure";
                    message.IsError = true;
                    break;
                case 9:
                    message.Description = "Path Not Found";
                    message.IsError = true;
                    break;
                case 10:
                    message.Description = "Service Already Running";
                    message.IsError = true;
                    break;
                case 11:
                    message.Description = "Service Database Locked";
                    message.IsError = true;
                    break;
                case 12:
                    message.Description = "Service Dependency Deleted";
                    message.IsError = true;
                    break;
                case 13:
                    message.Description = "Service Dependency Failure";
                    message.IsError = true;
                    break;
                case 14:
                    message.Description = "Service Disabled";
                    message.IsError = true;
                    break;
                case 15:
                    message.Description = "Service Logon Failure";
                    message.IsError = true;
                    break;
                case 16:
                    message.Description = "Service Marked For Deletion";
                    message.IsError = true;
                    break;
                case 17:
                    message.Description = "Service No Thread";
                    message.IsError = true;
                    break;
                case 18:
                    message.Description = "Status Circular Dependency";
                    message.IsError = true;
                    break;
                case 19:
                    message.Description = "Status Duplicate Name";
                    message.IsError = true;
                    break;
                case 20:
                    message.Description = "Status Invalid Name";
                    message.IsError = true;
                    break;
                case 21:
                    message.Description = "Status Invalid Parameter";
                    message.IsError = true;
                    break;
                case 22:
                    message.Description = "Status Invalid Service Account";
                    message.IsError = true;
                    break;
                case 23:
                    message.Description = "Status Service Exists";
                    message.IsError = true;
                    break;
                case 24:
                    message.Description = "Service Already Paused";
                    message.IsError = true;
                    break;
                default:
                    message.Description = "Folder cannot be shared.";
                    message.IsError = true;
                    break;
            }
            return message;
        }

    }
}
