/*
 * Controls printers and lists print jobs over WMI on a print server, using the Win32_Printer and
 * Win32_PrintJob classes. Both methods take the target machine from the printer object, or from
 * the domain's WMI access server when the object names none. They connect a ManagementScope there,
 * run a WQL query with the printer name escaped, and turn the outcome or any exception into
 * TortatiaMessage results. Update invokes a named WMI method on each printer and audits the
 * successes; GetPrinterJobs appends one PrinterObject per pending job to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Management;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using DalsaTra.Utils;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class PrinterManager : BaseManager
    {
        public PrinterManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order, the backslash
        /// added before a quote would itself be doubled. For example, Bob's\Laser becomes
        /// Bob\'s\\Laser. Null stays null, which string concatenation turns into an empty name.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public TortatiaMessage Update(List<PrinterObject> lstPrinters, string mgmtPath)
        {
            var cMessage = MessageBuilder.CreateMessage();
            var lstCMessages = new List<TortatiaMessage>();
            ManagementScope mgmtScope = null;
            ConnectionOptions connSettings = null;
            ManagementObjectSearcher mgmtObjSearcher = null;
            ManagementObjectCollection mgmtObjCollection = null;
            try
            {
                var wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                connSettings = wmiAccess.GetConnectionOptions();
                ValidValuesFinder.GetFriendlyDomainName(DomainId);
                // The first printer's computer name, or the WMI server when it is empty, is used
                // for every printer in the list.
                var computerName = string.IsNullOrEmpty(lstPrinters[0].ComputerName) ? wmiAccess.Server : lstPrinters[0].ComputerName;
                // WMI rejects credentials on a connection to the local machine, so connection
                // options go only to a remote computer; names are compared case-insensitively via
                // ToUpper. With mgmtPath \root\CIMV2 the scope path is, for example,
                // \\PRINTSRV\root\CIMV2.
                if (computerName.ToUpper() != System.Environment.MachineName.ToUpper())
                    mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath, connSettings);
                else
                    mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath);


                // Each printer runs in its own try, so one failure adds an error message and the
                // loop moves on to the next printer.
                foreach (var printer in lstPrinters)
                {
                    try
                    {

                        ObjectQuery queryObj = new ObjectQuery("SELECT * FROM Win32_Printer where Name = '" + EscapeWqlValue(printer.PrinterName) + "'");
                        mgmtObjSearcher = new ManagementObjectSearcher(mgmtScope, queryObj);
                        mgmtObjCollection = mgmtObjSearcher.Get();


                        if (mgmtObjCollection.Count > 0)
                        {
                            foreach (ManagementObject obj in mgmtObjCollection)
                            {
                                // printer.Operation names a Win32_Printer method, invoked without
                                // parameters. Only a return value of 0 counts as success; any
                                // other value is reported as Access Denied.
                                uint result = (uint)obj.InvokeMethod(printer.Operation, null);
                                if (result.ToString() == "0")
                                {
                                    // Only successful invocations are audited, once per matching
                                    // WMI object.
                                    AuditManager.AuditObject(printer, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    lstCMessages.Add(ADOperationValidator.ParseTortatiaMessage(printer, printer.PrinterName + "  Service", ActiveDirectoryConstants.ADOperation.Update));
                                }
                                else
                                {
                                    cMessage.Description = "Access Denied";
                                    cMessage.IsError = true;
                                    lstCMessages.Add(cMessage);
                                }
                            }
                        }
                        else
                        {
                            // No printer by that name exists on the target machine.
                            cMessage.IsError = true;
                            cMessage.Description = "Specified path could not be found, please enter valid path";
                            lstCMessages.Add(cMessage);
                        }

                    }
                    catch (Exception exp)
                    {
                        cMessage = ADOperationValidator.ProcessException(exp, printer.ComputerName);
                        lstCMessages.Add(cMessage);
                    }
                }
            }
            catch (Exception exp)
            {
                cMessage = ADOperationValidator.ProcessException(exp, lstPrinters[0].ComputerName);
                cMessage.IsError = true;
                cMessage.Description = exp.Message;
            }
            finally
            {
                if (mgmtScope != null)
                    mgmtScope = null;
                if (connSettings != null)
                    connSettings = null;
                if (mgmtObjSearcher != null)
                    mgmtObjSearcher.Dispose();
                if (mgmtObjCollection != null)
                    mgmtObjCollection.Dispose();
            }

            // With several printers, all collected messages are merged into one bulk-update
            // result. With one printer, its own message is returned, or cMessage if none was
            // collected, as after a failure before the loop.
            if (lstPrinters.Count > 1)
                return (ADOperationValidator.ParseTortatiaMessageForBulkOperation("Computers", lstCMessages, ActiveDirectoryConstants.ADOperation.BulkUpdate));
            else
                return lstCMessages.Count > 0 ? lstCMessages[0] : cMessage;

        }

        public TortatiaMessage GetPrinterJobs(PrinterObject printerObj, ref List<PrinterObject> lstPrinterJobs)
        {
            var cMessage = MessageBuilder.CreateMessage();
            PrinterObject printer = null;
            ManagementScope mgmtScope = null;

            var mgmtPath = @"\root\CIMV2";

            ManagementObjectCollection mgmtObjCollection = null;
            ManagementObjectSearcher mgmtObjSearcher = null;
            ConnectionOptions connSettings = null;
            try
            {
                var wmiAccess = new ActiveDirectoyWMIAccess(DomainId);
                connSettings = wmiAccess.GetConnectionOptions();
                ValidValuesFinder.GetFriendlyDomainName(DomainId);
                // The target machine and scope are chosen as in Update, but the namespace is fixed
                // to root\CIMV2.
                var computerName = string.IsNullOrEmpty(printerObj.ComputerName) ? wmiAccess.Server : printerObj.ComputerName;
                if (computerName.ToUpper() != System.Environment.MachineName.ToUpper())
                    mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath, connSettings);
                else
                    mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath);

                // Connecting up front makes an unreachable machine or a refused login fail here,
                // before the query, and land in the catch below.
                mgmtScope.Connect();

                // A job's Name is "<printer name>, <job id>"; without a printer name every job is listed.
                ObjectQuery queryObj = new ObjectQuery("SELECT * FROM Win32_PrintJob" + (string.IsNullOrEmpty(printerObj.PrinterName) ? "" : " where Name LIKE '" + EscapeWqlValue(printerObj.PrinterName) + ", %'"));
                mgmtObjSearcher = new ManagementObjectSearcher(mgmtScope, queryObj);
                mgmtObjCollection = mgmtObjSearcher.Get();


                if (mgmtObjCollection.Count > 0)
                {
                    foreach (var obj in mgmtObjCollection)
                    {
                        printer = new PrinterObject();
                        var Name = obj.Properties["Name"].Value.ToString();
                        // Keeps the text before the first comma, so a job Name of LaserJet, 17
                        // yields LaserJet.
                        var tempName = Name.Split(Convert.ToChar(","))[0];
                        printer.PrinterName = tempName;
                        // ToString on a missing property value throws. The catch then turns the
                        // whole call into an error, while jobs added so far stay in the caller's
                        // list.
                        printer.Document = obj.Properties["Document"].Value.ToString();
                        printer.DriverName = obj.Properties["DriverName"].Value.ToString();
                        printer.Owner = obj.Properties["Owner"].Value.ToString();
                        // Jobs are appended to the list the caller passed in; the method never
                        // clears it.
                        lstPrinterJobs.Add(printer);
                        cMessage.IsError = false;
                    }
                }
                else
                {
                    // An empty queue is reported as an error message, not an exception.
                    cMessage.IsError = true;
                    cMessage.Description = "There are not pending jobs";
                }
            }
            catch (Exception exp)
            {
                cMessage = ADOperationValidator.ProcessException(exp, printerObj.ComputerName);
                cMessage.IsError = true;
                cMessage.Description = exp.Message;
            }
            finally
            {
                if (mgmtScope != null)
                    mgmtScope = null;
                if (connSettings != null)
                    connSettings = null;
                if (mgmtObjSearcher != null)
                    mgmtObjSearcher.Dispose();
                if (mgmtObjCollection != null)
                    mgmtObjCollection.Dispose();
            }

            return cMessage;
        }
    }
}
