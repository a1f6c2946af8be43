/*
 * Maps a report page code to the Exchange PowerShell command that fetches its data.
 * GetPSCmdletToPageCode builds a new one-element PowerShellCommand array for each of the eleven
 * known codes and returns null for any other code, so callers must check for null before running
 * the result. Every command gets the ErrorVariable common parameter set to cmdlet_error, so the
 * cmdlet's non-terminating errors are also stored in a PowerShell variable of that name. Only the
 * AD permission code reads the optional valueToSearch argument.
 */
#region Namespaces
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.PowerShell;
using DalsaTra.ActiveDirectory.Utils;
using SoldeVik.QueryHelper;
#endregion

namespace MireVo.Reports.ReportBase.Utils
{
    /// <summary>
    /// ExchangePSCmdlet class contains properties and methods to execute cmdlet in Exchange
    /// </summary>
    public class ExchangePSCmdlet
    {
        /// <summary>
        /// To return list of cmdlets belongs to specific page code
        /// </summary>
        /// <param name="pageCode">pagecode</param>
        /// <returns>PowerShellCommand</returns>
        public static PowerShellCommand[] GetPSCmdletToPageCode(string pageCode, string valueToSearch = null)
        {
            // Stays null when no case matches, which is the result for an unknown page code and
            // also for a null one, since a switch on a null string matches no case.
            PowerShellCommand[] cmdlet = null;
            switch (pageCode)
            {
                #region To get the Exchange Organizational Configuration Information
                case "RPT_DMNCTRLEXCHUSRUSG_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        // Three page codes build this identical Get-ExchangeServer command with no
                        // filtering parameters: this one, RPT_EXDOMCONINFO_PS and
                        // RPT_EXSERVERINFO_PS.
                        cmdlet[0] = new PowerShellCommand("Get-ExchangeServer");
                        // The variable name is given without a $ sign, which is how PowerShell
                        // expects ErrorVariable to be set.
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To get the Exchange Organizational Configuration Information

                #region  Get the Mailbox status information for user in the domain.
                case "RPT_MALBXLGINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-Mailbox");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion  Get the Mailbox status information for user in the domain.

                #region To get the Receive Connector Info
                case "RPT_EXCONSTINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-ReceiveConnector");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To get the Receive Connector Info

                #region To Get Exchange Domain Controller Info
                case "RPT_EXDOMCONINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-ExchangeServer");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To Get Exchange Domain Controller Info

                #region Get the Public Folders Information
                case "RPT_EXFOLTREEINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-PublicFolder");
                        // The C# literal \\NON_IPM_SUBTREE holds a single backslash followed by
                        // the name, which gives a path rooted at the top of the public folder
                        // hierarchy.
                        cmdlet[0].AddParameter("Identity", "\\NON_IPM_SUBTREE");
                        // Recurse is passed by name with no value, the way a switch parameter is
                        // given, so the cmdlet also covers the folders below that identity.
                        cmdlet[0].AddParameter("Recurse");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion Get the Public Folders Information

                #region To get Exchange Link Info
                case "RPT_EXLINKINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-AdSiteLink");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To get Exchange Link Info

                #region To Get Public Folder Information
                case "RPT_EXPUBFOLDINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-PublicFolderStatistics");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To Get Public Folder Information

                #region To get the Queue Information of Server
                case "RPT_EXQUEUEINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        // Get-Queue runs with no server or identity parameter, so no target server
                        // is named by this command.
                        cmdlet[0] = new PowerShellCommand("Get-Queue");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To get the Queue Information

                #region To Get Exchange Servers Information
                case "RPT_EXSERVERINFO_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-ExchangeServer");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To Get Exchange Servers Information

                #region Mail BOx Database Information

                case "RPT_MAILBOXDB_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-MailboxDatabase");
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion Mail BOx Database Information

                #region To get the AD Permission Report
                case "RPT_AD_PERMISSION_PS":
                    {
                        cmdlet = new PowerShellCommand[1];
                        cmdlet[0] = new PowerShellCommand("Get-ADPermission");
                        // This is the only case that reads valueToSearch, and it is passed to
                        // Identity exactly as given, null included, so callers of this page code
                        // must supply it.
                        cmdlet[0].AddParameter("Identity", valueToSearch);
                        cmdlet[0].AddParameter("ErrorVariable", "cmdlet_error");
                    }
                    break;
                #endregion To get the AD Permission Report

            }
            // Each call builds new command objects, so a caller that adds parameters to the result
            // does not affect the commands returned by later calls.
            return cmdlet;
        }
    }
}
