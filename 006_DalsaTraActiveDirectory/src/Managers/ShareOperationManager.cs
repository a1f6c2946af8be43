/*
 * Creates, deletes, lists and changes the permissions of Windows file shares on a domain computer
 * through WMI, and reports each outcome as a TortatiaMessage or a filled ShareObject or DataTable.
 * Every public method first picks the target computer (the request's computer name, else the
 * domain's WMI server) and builds a ManagementScope on it. It then works with Win32_Share for
 * create and delete, or with Win32_LogicalShareSecuritySetting for reading and writing security
 * descriptors. Permission changes go through AssignPermissions and RemovePermissions. Each one
 * reloads the share's descriptor, adds or drops one ACE in its DACL and writes the whole
 * descriptor back, so they can be called one after another for several users. The trustee for a
 * new ACE comes from a WMI account lookup or, failing that, an LDAP objectSid search. Create,
 * Delete and Update record their actions through AuditManager with the DomainId and IUser set in
 * the constructor.
 */
#region NameSpaces

using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Utils;
using SoldeVik.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Text;

#endregion
namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// contains methods which are used for creating new folder and shares
    /// </summary>
    public class ShareOperationManager : BaseManager
    {
        #region Constructors

        /// <summary>
        /// Parameterized consturctor
        /// 1> Setting DomainId
        /// 2> Setting IUser
        /// </summary>
        /// <param name="domainId"></param>
        /// <param name="iUser"></param>
        public ShareOperationManager(int domainId, IUser iUser)
        {
            // These BaseManager members feed every method: DomainId selects the WMI connection
            // options, the friendly domain name and the audit target, and IUser goes to the audit
            // calls and to the LDAP access used for trustee lookups.
            DomainId = domainId;
            IUser = iUser;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creats Share
        /// </summary>
        /// <param name="shareObj"></param>
        /// <param name="mgmtPath"></param>
        /// <returns></returns>
        public TortatiaMessage Create(ShareObject shareObj, string mgmtPath)
        {
            // The message starts as the builder's default and is replaced only on a failed status
            // or an exception; otherwise its IsError is set from the permission results after the
            // share exists.
            TortatiaMessage tortatiaMessage = MessageBuilder.CreateMessage();

            ManagementScope _mgmtScope = null;
            ConnectionOptions options = null;
            ManagementClass managementClass = null;
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;
            try
            {
                // The WMI access object supplies both the connection options and, through Server,
                // the computer used when the share names none.
                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                // Only the first dot-separated label of this name is used, as the domain passed
                // for each trustee: a friendly name "ab.cd.ef" gives "ab".
                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                // A null or empty ComputerName falls back to the domain's WMI server, so callers
                // may leave it blank to target that server.
                string computerName = string.IsNullOrEmpty(shareObj.ComputerName) ? activeDirectoyWMIAccess.Server : shareObj.ComputerName;


                // The names are compared ignoring case; the connection options go only to remote
                // computers, because WMI refuses user credentials on local connections, so the
                // local machine gets a scope without them.
                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }
                // Win32_Share is bound as a class rather than an instance because Create is a
                // static WMI method; its parameter object is filled below and passed to
                // InvokeMethod.
                managementClass = new ManagementClass(_mgmtScope, new ManagementPath("Win32_Share"), null);
                inParams = managementClass.GetMethodParameters("Create");
                // Path is the existing folder to share and Name the share name that the later
                // permission lookups query by exact match.
                inParams["Path"] = shareObj.ShareFolderPath;
                inParams["Name"] = shareObj.ShareName;
                inParams["Type"] = 0x0;
                inParams["MaximumAllowed"] = null;
                inParams["Description"] = shareObj.Description;
                // InvokeMethod returns the out-parameter object whose ReturnValue holds the status
                // code of Create.
                outParams = managementClass.InvokeMethod("Create", inParams, null);

                // The value is unboxed straight to uint, which matches the unsigned type WMI
                // reports for this ReturnValue; any other boxed type would throw and end in the
                // catch below.
                uint result = (uint)outParams.Properties["ReturnValue"].Value;

                // Only status 0 goes on to permissions and auditing; any other code is mapped by
                // GetErrorMessage, so 22 becomes "This share was already exists." and nothing is
                // audited.
                if (result == 0)
                {
                    bool assigned = true;
                    // Count() here is the LINQ count over UsersOrGroups; with no entries the loop
                    // does not run, assigned stays true and the share is reported as created with
                    // its default permissions.
                    for (int i = 0; i < shareObj.UsersOrGroups.Count(); i++)
                    {
                        // The non-short-circuit &= still calls AssignPermissions for every entry
                        // after one fails, so one unknown name does not block later grants; each
                        // entry's ToString() is taken as the trustee name, and every call reloads
                        // the descriptor so the new ACEs accumulate.
                        assigned &= this.AssignPermissions(domainName.Split('.')[0], shareObj.UsersOrGroups[i].ToString(), shareObj, _mgmtScope);
                    }

                    // Audited once the share is created, even if some permission assignments
                    // failed; those failures make the message an error.
                    AuditManager.AuditObject<ShareObject>(shareObj, DomainId, ActiveDirectoryConstants.ActionType.Create, IUser);

                    tortatiaMessage.IsError = !assigned;
                    if (!assigned)
                        tortatiaMessage.Description = "Share permissions could not be set.";
                }
                else
                {
                    tortatiaMessage = GetErrorMessage(Convert.ToInt32(result));
                }

            }
            catch (Exception ex)
            {
                // ProcessException builds the message for this share name, and its description is
                // then overwritten with the exception's own text so the caller sees the underlying
                // cause.
                tortatiaMessage = ADOperationValidator.ProcessException(ex, shareObj.ShareName);
                tortatiaMessage.IsError = true;
                tortatiaMessage.Description = ex.Message;
            }

            finally
            {
                if (_mgmtScope != null)
                    _mgmtScope = null;

                if (options != null)
                    options = null;

                // The class and both parameter objects are disposed on every exit path, including
                // after the catch, whether or not Create succeeded.
                if (managementClass != null)
                    managementClass.Dispose();


                if (inParams != null)
                    inParams.Dispose();


                if (outParams != null)
                    outParams.Dispose();
            }
            return tortatiaMessage;
        }

        /// <summary>
        /// Delete Share
        /// </summary>
        /// <param name="lstShareObj"></param>
        /// <param name="mgmtPath"></param>
        /// <returns></returns>
        public TortatiaMessage Delete(List<ShareObject> lstShareObj, string mgmtPath)
        {
            // This variable is only scratch space for error results; what the method returns
            // always comes from _tortatiaMessageList.
            TortatiaMessage _tortatiaMessage = MessageBuilder.CreateMessage();
            // Messages gather here in the order the shares are processed; the single-share return
            // reads element 0.
            List<TortatiaMessage> _tortatiaMessageList = new List<TortatiaMessage>();

            ManagementScope _mgmtScope = null;
            ConnectionOptions options = null;
            ManagementClass managementClass = null;
            ManagementObjectCollection shares = null;
            try
            {
                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);


                // The computer is taken from the first share and used for all of them, so one call
                // deletes shares on one computer only. An empty list throws here, and the outer
                // catch turns that into the message returned; a null list is not allowed, since
                // the final return reads its Count.
                string computerName = string.IsNullOrEmpty(lstShareObj[0].ComputerName) ? activeDirectoyWMIAccess.Server : lstShareObj[0].ComputerName;

                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }


                managementClass = new ManagementClass(_mgmtScope, new ManagementPath("Win32_Share"), null);
                // All shares on the computer are fetched once, and each requested name is matched
                // against this set.
                shares = managementClass.GetInstances();
                uint returnResponse = 0;

                foreach (ShareObject _share in lstShareObj)
                {
                    // A name that no share on the computer has gets "Net Name Not Found".
                    if (!shares.Cast<ManagementObject>().Any(share => Convert.ToString(share["Name"]).ToLower().Equals(_share.ShareName.ToLower())))
                    {
                        _tortatiaMessageList.Add(GetErrorMessage(25));
                    }
                    // Every share is scanned, not only up to the first match, and the inner try
                    // keeps one failing share from stopping the others.
                    foreach (ManagementObject share in shares)
                    {
                        try
                        {
                            // Names are compared ignoring case.
                            if (Convert.ToString(share["Name"]).ToLower().Equals(_share.ShareName.ToLower()))
                            {
                                // InvokeMethod with an argument array returns the method's
                                // ReturnValue directly, which is unboxed to uint.
                                returnResponse = (uint)share.InvokeMethod("Delete", new object[] { });
                                // A string form of "0" is the success test; only then is the
                                // deletion audited and a success message built through
                                // ParseTortatiaMessage with the share name.
                                if (returnResponse.ToString() == "0")
                                {
                                    AuditManager.AuditObject<ShareObject>(_share, this.DomainId, ActiveDirectoryConstants.ActionType.Delete, this.IUser);
                                    _tortatiaMessageList.Add(ADOperationValidator.ParseTortatiaMessage(_share, _share.ShareName + "  Share", ActiveDirectoryConstants.ADOperation.Delete));
                                }
                                else
                                {
                                    // Non-zero codes use the same mapping as Create, so 2 becomes
                                    // "Access Denied".
                                    _tortatiaMessage = GetErrorMessage(Convert.ToInt32(returnResponse));
                                    _tortatiaMessageList.Add(_tortatiaMessage);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _tortatiaMessage = ADOperationValidator.ProcessException(ex, _share.ShareName);
                            _tortatiaMessageList.Add(_tortatiaMessage);
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                // A failure outside the per-share loop (connection, enumeration or an empty list)
                // adds one message that carries no share name.
                _tortatiaMessage = ADOperationValidator.ProcessException(ex, null);
                _tortatiaMessageList.Add(_tortatiaMessage);
            }

            finally
            {
                if (_mgmtScope != null)
                    _mgmtScope = null;

                if (options != null)
                    options = null;

                if (managementClass != null)
                    managementClass.Dispose();


                if (shares != null)
                    shares.Dispose();

            }
            // A single-item list returns its one message directly.
            return lstShareObj.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Shares", _tortatiaMessageList, ActiveDirectoryConstants.ADOperation.BulkDelete) : _tortatiaMessageList[0];
        }

        /// <summary>
        /// Update Share
        /// </summary>
        /// <param name="shareObj"></param>
        /// <param name="mgmtPath"></param>
        /// <returns></returns>
        public TortatiaMessage Update(ShareObject shareObj, string mgmtPath)
        {
            // Update changes only permissions; the share's path and description are left as they
            // are.
            TortatiaMessage tortatiaMessage = MessageBuilder.CreateMessage();

            ManagementScope _mgmtScope = null;
            ConnectionOptions options = null;
            try
            {
                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                // Same computer choice as Create: an empty ComputerName means the domain's WMI
                // server.
                string computerName = string.IsNullOrEmpty(shareObj.ComputerName) ? activeDirectoyWMIAccess.Server : shareObj.ComputerName;

                // Same local-versus-remote rule for the connection options as in Create.
                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    _mgmtScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }
                // applied collects every RemovePermissions and AssignPermissions result with the
                // non-short-circuit &=, so each listed user or group is tried even after a
                // failure.
                bool applied = true;
                for (int i = 0; i < shareObj.UsersOrGroups.Count(); i++)
                {
                    // Operation is compared exactly and case-sensitively: "RemovePermission" only
                    // drops each listed entry, and any other value, null included, replaces it.
                    if (shareObj.Operation == "RemovePermission")
                    {
                        applied &= this.RemovePermissions(domainName.Split('.')[0], shareObj.UsersOrGroups[i].ToString(), shareObj, _mgmtScope);
                    }
                    else
                    {
                        // Removing first keeps one entry per name, since AssignPermissions only
                        // appends. RemovePermissions returns true when there was nothing to
                        // remove, so a first-time grant still counts as applied; a user holding
                        // Read who is now given Change loses the Read entry and then gets a Change
                        // entry.
                        applied &= this.RemovePermissions(domainName.Split('.')[0], shareObj.UsersOrGroups[i].ToString(), shareObj, _mgmtScope);

                        // The new entry takes its mask and allow or deny from shareObj.AccessMask
                        // and shareObj.Allow, the same for every listed user or group.
                        applied &= this.AssignPermissions(domainName.Split('.')[0], shareObj.UsersOrGroups[i].ToString(), shareObj, _mgmtScope);
                    }
                }

                // Audited and reported as success only when every permission call worked; the
                // calls log their own errors.
                if (applied)
                    AuditManager.AuditObject<ShareObject>(shareObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);

                tortatiaMessage.IsError = !applied;
                if (!applied)
                    tortatiaMessage.Description = "Share permissions could not be set.";
            }
            catch (Exception ex)
            {
                // As in Create, the processed message's description is replaced with the exception
                // text.
                tortatiaMessage = ADOperationValidator.ProcessException(ex, shareObj.ShareName);
                tortatiaMessage.IsError = true;
                tortatiaMessage.Description = ex.Message;
            }



            finally
            {
                if (_mgmtScope != null)
                    _mgmtScope = null;

                if (options != null)
                    options = null;
            }
            return tortatiaMessage;
        }

        /// <summary>
        /// Get share sredentails
        /// </summary>
        /// <param name="shareObj"></param>
        /// <param name="dtSharesInfo">DataTable to bind</param>
        /// <returns></returns>
        public TortatiaMessage GetSharesDeatails(ShareObject shareObj, ref DataTable dtSharesInfo)
        {
            #region Variables

            // An empty result or an exception turns this into an error; otherwise IsError is left
            // false.
            TortatiaMessage _tortatiaMessage = MessageBuilder.CreateMessage();

            // The columns are added before the try, so a table that already has any of these names
            // makes Columns.Add throw straight to the caller rather than produce a message; pass a
            // fresh DataTable.
            dtSharesInfo.Columns.Add("ShareName", typeof(String));
            dtSharesInfo.Columns.Add("Domain", typeof(String));
            dtSharesInfo.Columns.Add("User/GroupName", typeof(String));
            dtSharesInfo.Columns.Add("Access Mask", typeof(String));
            dtSharesInfo.Columns.Add("Ace Type", typeof(String));


            ManagementScope utilsRelatedWmiScope = null;
            ConnectionOptions options = null;
            ManagementObjectCollection managementObjCollection = null;
            ManagementObjectSearcher managementObjectSearcher = null;
            ManagementBaseObject outParams = null;
            ManagementBaseObject properties = null;
            ManagementBaseObject properties2 = null;
            // Unlike Create, Delete and Update, the read methods use this fixed namespace instead
            // of taking one from the caller.
            string mgmtPath = "\\root\\CIMV2";

            #endregion
            try
            {
                #region Intantiate UtilsRelatedWmiScope

                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                string computerName = string.IsNullOrEmpty(shareObj.ComputerName) ? activeDirectoyWMIAccess.Server : shareObj.ComputerName;

                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                // Connecting explicitly makes an unreachable computer or a refused login fail
                // here, inside the try, before any query runs.
                utilsRelatedWmiScope.Connect();

                #endregion

                ObjectQuery query = null;
                // A non-blank name becomes a prefix match: "Data" yields the pattern "Data%",
                // which also returns "Data2" and "DataOld". A blank or whitespace name lists every
                // share.
                if (!string.IsNullOrWhiteSpace(shareObj.ShareName))
                {
                    // EscapeWqlValue keeps a quote or backslash in the name from ending the string
                    // literal early.
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting where Name LIKE '" + EscapeWqlValue(shareObj.ShareName) + "%'");
                }
                else
                {
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                }

                managementObjectSearcher = new ManagementObjectSearcher(utilsRelatedWmiScope, query);
                managementObjCollection = managementObjectSearcher.Get();
                DataRow dr = null;

                if (managementObjCollection.Count > 0)
                {
                    foreach (ManagementObject managementObj in managementObjCollection)
                    {
                        var invokeMethodOptions = new InvokeMethodOptions();
                        // GetSecurityDescriptor hands back the share's descriptor in its
                        // Descriptor out-parameter; the DACL inside is an array of ACE objects,
                        // each holding a Trustee.
                        outParams = managementObj.InvokeMethod("GetSecurityDescriptor", null, invokeMethodOptions);
                        //Get the Descriptor from WMI Object
                        properties = outParams["Descriptor"] as ManagementBaseObject;
                        //Get the DACL from the Descriptor Object.
                        ManagementBaseObject[] accessControlList = properties["DACL"] as ManagementBaseObject[];

                        // One row is added per ACE, so a share with three entries gives three rows
                        // with the same ShareName. A descriptor without a DACL gives null from the
                        // cast, the foreach then throws and the catch reports that exception.
                        foreach (ManagementBaseObject ace in accessControlList)
                        {
                            properties2 = ace["Trustee"] as ManagementBaseObject;
                            dr = dtSharesInfo.NewRow();
                            dr["ShareName"] = managementObj["Name"].ToString();
                            dr["Domain"] = (String)properties2["Domain"];
                            dr["User/GroupName"] = (String)properties2["Name"];
                            // Only the three mapped codes get a name; any other mask shows as an
                            // empty string.
                            dr["Access Mask"] = GetAccessMaskFromCode(ace["AccessMask"].ToString());
                            // AceType "0" is shown as Allow and every other value as Deny,
                            // matching the 0 and 1 written by CreateAccessControlEntry.
                            dr["Ace Type"] = ((ace["AceType"].ToString() == "0") ? "Allow" : "Deny");
                            dtSharesInfo.Rows.Add(dr);

                        }
                        // IsError is cleared per share, so it stays false unless the catch
                        // replaces the whole message.
                        _tortatiaMessage.IsError = false;
                    }
                }
                else
                {
                    // Only an empty result counts as an error, so a misspelled name and a computer
                    // without shares look the same.
                    _tortatiaMessage.IsError = true;
                    _tortatiaMessage.Description = "Share folder does not exists";
                }
            }
            catch (Exception ex)
            {
                _tortatiaMessage = ADOperationValidator.ProcessException(ex, shareObj.ShareName);
                _tortatiaMessage.IsError = true;
                _tortatiaMessage.Description = ex.Message;
            }


            finally
            {
                if (utilsRelatedWmiScope != null)
                    utilsRelatedWmiScope = null;

                if (options != null)
                    options = null;

                if (managementObjCollection != null)
                    managementObjCollection.Dispose();

                if (managementObjectSearcher != null)
                    managementObjectSearcher.Dispose();

                if (outParams != null)
                    outParams.Dispose();

                if (properties != null)
                    properties.Dispose();

                if (properties2 != null)
                    properties2.Dispose();

                shareObj = null;

            }

            return _tortatiaMessage;
        }

        /// <summary>
        /// Get shares based on share name
        /// </summary>
        /// <param name="shareObj"></param>
        /// <param name="dtSharesInfo">DataTable to bind</param>
        /// <returns></returns>
        public TortatiaMessage SearchSahres(ShareObject shareObj, ref DataTable dtSharesInfo)
        {
            #region Variables

            TortatiaMessage _tortatiaMessage = MessageBuilder.CreateMessage();

            // These column names, including "Discription", are what callers bind to; as above,
            // they must not already exist in the table passed in.
            dtSharesInfo.Columns.Add("ShareName", typeof(String));
            dtSharesInfo.Columns.Add("Discription", typeof(String));
            dtSharesInfo.Columns.Add("ComputerName", typeof(String));
            dtSharesInfo.Columns.Add("User/GroupName", typeof(String));


            ManagementScope utilsRelatedWmiScope = null;
            ConnectionOptions options = null;
            ManagementObjectCollection managementObjCollection = null;
            ManagementObjectSearcher managementObjectSearcher = null;
            ManagementBaseObject outParams = null;
            ManagementBaseObject properties = null;
            ManagementBaseObject properties2 = null;
            string mgmtPath = "\\root\\CIMV2";

            #endregion
            try
            {
                #region Intantiate UtilsRelatedWmiScope

                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                string computerName = string.IsNullOrEmpty(shareObj.ComputerName) ? activeDirectoyWMIAccess.Server : shareObj.ComputerName;

                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                utilsRelatedWmiScope.Connect();

                #endregion

                ObjectQuery query = null;
                if (!string.IsNullOrWhiteSpace(shareObj.ShareName))
                {
                    // Same prefix match and escaping as GetSharesDeatails.
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting where Name LIKE '" + EscapeWqlValue(shareObj.ShareName) + "%'");
                }
                else
                {
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                }

                managementObjectSearcher = new ManagementObjectSearcher(utilsRelatedWmiScope, query);
                managementObjCollection = managementObjectSearcher.Get();
                DataRow dr = null;

                if (managementObjCollection.Count > 0)
                {
                    foreach (ManagementObject managementObj in managementObjCollection)
                    {
                        // Unlike GetSharesDeatails, this builds one row per share and puts all of
                        // its trustees in one cell.
                        dr = dtSharesInfo.NewRow();
                        var invokeMethodOptions = new InvokeMethodOptions();
                        outParams = managementObj.InvokeMethod("GetSecurityDescriptor", null, invokeMethodOptions);
                        //Get the Descriptor from WMI Object
                        properties = outParams["Descriptor"] as ManagementBaseObject;
                        //Get the DACL from the Descriptor Object.
                        ManagementBaseObject[] accessControlList = properties["DACL"] as ManagementBaseObject[];
                        dr["ShareName"] = managementObj["Name"].ToString();
                        dr["Discription"] = managementObj["Description"].ToString();
                        // The computer name is copied from the request as given, so it is empty
                        // when the search ran against the default server.
                        dr["ComputerName"] = shareObj.ComputerName;
                        string permissions = string.Empty;
                        foreach (ManagementBaseObject ace in accessControlList)
                        {
                            properties2 = ace["Trustee"] as ManagementBaseObject;
                            permissions += (String)properties2["Domain"] + @"\" + (String)properties2["Name"] + ", ";

                        }
                        dr["User/GroupName"] = permissions;
                        dtSharesInfo.Rows.Add(dr);

                        _tortatiaMessage.IsError = false;
                    }
                }
                else
                {
                    // As in GetSharesDeatails, finding no share is the only non-exception error.
                    _tortatiaMessage.IsError = true;
                    _tortatiaMessage.Description = "Share folder does not exists";
                }
            }
            catch (Exception ex)
            {
                _tortatiaMessage = ADOperationValidator.ProcessException(ex, shareObj.ShareName);
                _tortatiaMessage.IsError = true;
                _tortatiaMessage.Description = ex.Message;
            }


            finally
            {
                if (utilsRelatedWmiScope != null)
                    utilsRelatedWmiScope = null;

                if (options != null)
                    options = null;

                if (managementObjCollection != null)
                    managementObjCollection.Dispose();

                if (managementObjectSearcher != null)
                    managementObjectSearcher.Dispose();

                if (outParams != null)
                    outParams.Dispose();

                if (properties != null)
                    properties.Dispose();

                if (properties2 != null)
                    properties2.Dispose();

                shareObj = null;

            }

            return _tortatiaMessage;
        }


        /// <summary>
        /// Get single share sredentails
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="computerName"></param>
        /// <returns></returns>
        public ShareObject GetSingleSharesDeatails(string shareName, string computerName)
        {
            #region Variables

            // The result is always a ShareObject, never null: with no match, or when an exception
            // is swallowed below, it comes back with whatever fields were filled, possibly none.
            ShareObject _share = new ShareObject();

            ManagementScope utilsRelatedWmiScope = null;
            ConnectionOptions options = null;
            ManagementObjectSearcher managementObjectSearcher = null;
            ManagementObjectCollection managementObjCollection = null;
            ManagementBaseObject outParams = null;
            ManagementBaseObject properties = null;
            ManagementBaseObject properties2 = null;
            string mgmtPath = "\\root\\CIMV2";

            #endregion
            try
            {
                #region Intantiate UtilsRelatedWmiScope

                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                // A null or empty computerName falls back to the domain's WMI server; only the
                // local parameter is reassigned.
                computerName = string.IsNullOrEmpty(computerName) ? activeDirectoyWMIAccess.Server : computerName;

                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                utilsRelatedWmiScope.Connect();

                #endregion

                ObjectQuery query = null;
                if (!string.IsNullOrWhiteSpace(shareName))
                {
                    // Here the name must match exactly rather than as a prefix. A blank name lists
                    // every share, and each one overwrites the same object, so the last share
                    // enumerated wins.
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting where Name = '" + EscapeWqlValue(shareName) + "'");
                }
                else
                {
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                }

                managementObjectSearcher = new ManagementObjectSearcher(utilsRelatedWmiScope, query);
                managementObjCollection = managementObjectSearcher.Get();

                if (managementObjCollection.Count > 0)
                {
                    foreach (ManagementObject managementObj in managementObjCollection)
                    {
                        // Only Description, UsersOrGroups, AccessMask and Allow are set; the share
                        // name and computer are not copied onto the result.
                        _share.Description = managementObj["Description"].ToString();
                        var invokeMethodOptions = new InvokeMethodOptions();
                        outParams = managementObj.InvokeMethod("GetSecurityDescriptor", null, invokeMethodOptions);
                        //Get the Descriptor from WMI Object
                        properties = outParams["Descriptor"] as ManagementBaseObject;
                        //Get the DACL from the Descriptor Object.
                        ManagementBaseObject[] accessControlList = properties["DACL"] as ManagementBaseObject[];
                        // One slot per ACE, holding trustee names without their domain.
                        object[] usersOrgroups = new object[accessControlList.Count()];
                        int i = 0;
                        foreach (ManagementBaseObject ace in accessControlList)
                        {
                            properties2 = ace["Trustee"] as ManagementBaseObject;
                            usersOrgroups[i] = (String)properties2["Name"];
                            // AccessMask and Allow come from the first ACE only; later entries add
                            // just their names. Entries Read-allow for u1 and Change-deny for u2
                            // give AccessMask "Read", Allow true and UsersOrGroups {"u1", "u2"}.
                            if (i == 0)
                            {
                                _share.AccessMask = GetAccessMaskFromCode(ace["AccessMask"].ToString());
                                _share.Allow = Convert.ToInt32(ace["AceType"]) == 0;
                            }
                            i++;

                        }
                        _share.UsersOrGroups = usersOrgroups;
                    }
                }
            }
            catch (Exception)
            {


            }


            finally
            {
                if (utilsRelatedWmiScope != null)
                    utilsRelatedWmiScope = null;

                if (options != null)
                    options = null;

                if (managementObjCollection != null)
                    managementObjCollection.Dispose();

                if (managementObjectSearcher != null)
                    managementObjectSearcher.Dispose();

                if (outParams != null)
                    outParams.Dispose();

                if (properties != null)
                    properties.Dispose();

                if (properties2 != null)
                    properties2.Dispose();

            }

            return _share;
        }

        /// <summary>
        /// Get Accessmask and ACEType
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="computerName"></param>
        /// <param name="objName"></param>
        /// <returns></returns>
        public ShareObject GetUserAccessMaskAndACEType(string shareName, string computerName, string objName)
        {
            #region Variables

            // A new ShareObject whose AccessMask and Allow describe objName's entry; with no
            // match, a failed query or a swallowed exception both keep their defaults.
            ShareObject _share = new ShareObject();

            ManagementScope utilsRelatedWmiScope = null;
            ConnectionOptions options = null;
            ManagementObjectSearcher managementObjectSearcher = null;
            ManagementObjectCollection managementObjCollection = null;
            ManagementBaseObject outParams = null;
            ManagementBaseObject properties = null;
            ManagementBaseObject properties2 = null;
            string mgmtPath = "\\root\\CIMV2";

            #endregion
            try
            {
                #region Intantiate UtilsRelatedWmiScope

                ActiveDirectoyWMIAccess activeDirectoyWMIAccess = new ActiveDirectoyWMIAccess(DomainId);
                options = activeDirectoyWMIAccess.GetConnectionOptions();

                string domainName = ValidValuesFinder.GetFriendlyDomainName(DomainId);

                computerName = string.IsNullOrEmpty(computerName) ? activeDirectoyWMIAccess.Server : computerName;

                if (computerName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath, options);
                }
                else
                {
                    utilsRelatedWmiScope = new ManagementScope(@"\\" + computerName + mgmtPath);
                }

                utilsRelatedWmiScope.Connect();

                #endregion

                ObjectQuery query = null;
                if (!string.IsNullOrWhiteSpace(shareName))
                {
                    // Exact name match, escaped as in the other queries; a blank name searches
                    // every share.
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting where Name = '" + EscapeWqlValue(shareName) + "'");
                }
                else
                {
                    query = new ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                }

                managementObjectSearcher = new ManagementObjectSearcher(utilsRelatedWmiScope, query);
                managementObjCollection = managementObjectSearcher.Get();

                if (managementObjCollection.Count > 0)
                {
                    foreach (ManagementObject managementObj in managementObjCollection)
                    {
                        var invokeMethodOptions = new InvokeMethodOptions();
                        outParams = managementObj.InvokeMethod("GetSecurityDescriptor", null, invokeMethodOptions);
                        //Get the Descriptor from WMI Object
                        properties = outParams["Descriptor"] as ManagementBaseObject;
                        //Get the DACL from the Descriptor Object.
                        ManagementBaseObject[] accessControlList = properties["DACL"] as ManagementBaseObject[];

                        foreach (ManagementBaseObject ace in accessControlList)
                        {
                            properties2 = ace["Trustee"] as ManagementBaseObject;

                            // objName is compared with the trustee name by case-sensitive Equals,
                            // without the domain; a null objName throws here and the catch
                            // swallows it.
                            if (objName.Equals((String)properties2["Name"]))
                            {
                                _share.AccessMask = GetAccessMaskFromCode(ace["AccessMask"].ToString());
                                _share.Allow = Convert.ToInt32(ace["AceType"]) == 0;
                                // break leaves only the ACE loop, so when several shares are
                                // returned (blank shareName) a later share's matching entry
                                // overwrites these values.
                                break;
                            }


                        }

                    }
                }
            }
            catch (Exception)
            {


            }


            finally
            {
                if (utilsRelatedWmiScope != null)
                    utilsRelatedWmiScope = null;

                if (options != null)
                    options = null;

                if (managementObjCollection != null)
                    managementObjCollection.Dispose();

                if (managementObjectSearcher != null)
                    managementObjectSearcher.Dispose();

                if (outParams != null)
                    outParams.Dispose();

                if (properties != null)
                    properties.Dispose();

                if (properties2 != null)
                    properties2.Dispose();

            }

            return _share;
        }
        #endregion

        #region Private

        /// <summary>
        /// To assign permissiond
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="userName"></param>
        /// <param name="shareObj"></param>
        /// <param name="_mgmtScope"></param>
        /// <returns>false when the permission could not be written</returns>
        public bool AssignPermissions(string domain, string userName, ShareObject shareObj, ManagementScope _mgmtScope)
        {
            // Every WMI object is declared up front so the finally can dispose each one on every
            // return path, the early false returns included.
            ManagementObject shareSecuritySetting = null;
            ManagementBaseObject getDescriptorResult = null;
            ManagementBaseObject descriptor = null;
            ManagementObject userAccountObject = null;
            ManagementObject trustee = null;
            ManagementObject sidOfuser = null;
            ManagementObject accessControlEntry = null;
            ManagementBaseObject setDaclStepParameters = null;

            try
            {
                // The share must already exist; without its security setting the method returns
                // false and writes nothing.
                shareSecuritySetting = GetSharedFolderObject(shareObj.ShareName, _mgmtScope);
                if (shareSecuritySetting == null)
                    return false;

                getDescriptorResult = shareSecuritySetting.InvokeMethod("GetSecurityDescriptor", null, null);
                if (getDescriptorResult == null)
                    return false;
                // A non-zero ReturnValue from GetSecurityDescriptor ends the method as a failure.
                int returnValue = Convert.ToInt32(getDescriptorResult.Properties["ReturnValue"].Value);
                if (returnValue != 0)
                    return false;

                descriptor = getDescriptorResult.Properties["Descriptor"].Value as ManagementBaseObject;

                // newSizeDaclArray is the index of the slot for the new ACE: 0 when the share has
                // no DACL, otherwise the old length. A DACL of 3 entries is resized to 4 and the
                // new ACE written at index 3.
                int newSizeDaclArray = 0;

                var discretionaryAccessControlList = descriptor.Properties["DACL"].Value as ManagementBaseObject[];
                if (discretionaryAccessControlList == null)
                    discretionaryAccessControlList = new ManagementBaseObject[1];
                else
                {
                    newSizeDaclArray = discretionaryAccessControlList.Length;
                    // Array.Resize copies the existing entries into a longer array; earlier
                    // entries for the same user stay, so granting twice leaves two entries, which
                    // is why Update removes first.
                    Array.Resize(ref discretionaryAccessControlList, discretionaryAccessControlList.Length + 1);
                }

                // The account is first looked up through WMI on the machine running this code;
                // when found, its Win32_SID supplies the binary SID for the trustee.
                userAccountObject = GetUserAccountObject(domain, userName);
                if (userAccountObject != null)
                {
                    // The instance path is keyed by the SID string; Get() loads it so
                    // CreateTrustee can read BinaryRepresentation and SidLength.
                    sidOfuser = new ManagementObject(string.Format("Win32_SID.SID='{0}'", (string)userAccountObject.Properties["SID"].Value));
                    sidOfuser.Get();
                    trustee = CreateTrustee(domain, userName, sidOfuser);
                }
                else
                {
                    // Without a WMI account, CreateTrustee tries an LDAP lookup for the SID
                    // instead.
                    trustee = CreateTrustee(domain, userName, null);
                }

                //Assigning Codes based on selection.
                string accessMask = GetAccessMask(shareObj.AccessMask);
                // An AccessMask other than FullControl, Change or Read reaches the ACE as an empty
                // mask string.
                accessControlEntry = CreateAccessControlEntry(trustee, shareObj.Allow, accessMask);

                discretionaryAccessControlList[newSizeDaclArray] = accessControlEntry;
                // The extended array replaces the DACL on the descriptor read above, so every
                // existing entry is written back together with the new one.
                descriptor.Properties["DACL"].Value = discretionaryAccessControlList;

                // SetSecurityDescriptor takes the whole descriptor, so the parts other than the
                // DACL are sent back as they were read.
                setDaclStepParameters = shareSecuritySetting.GetMethodParameters("SetSecurityDescriptor");
                setDaclStepParameters["Descriptor"] = descriptor;
                // A non-zero ReturnValue of SetSecurityDescriptor is a refused write.
                return Convert.ToInt32(shareSecuritySetting.InvokeMethod("SetSecurityDescriptor", setDaclStepParameters, null)["ReturnValue"]) == 0;

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the caller reports the failure.
                LogError.Publish(ex);
                return false;
            }
            finally
            {
                if (shareSecuritySetting != null)
                    shareSecuritySetting.Dispose();

                if (getDescriptorResult != null)
                    getDescriptorResult.Dispose();

                if (descriptor != null)
                    descriptor.Dispose();

                if (userAccountObject != null)
                    userAccountObject.Dispose();

                if (trustee != null)
                    trustee.Dispose();

                if (sidOfuser != null)
                    sidOfuser.Dispose();

                if (accessControlEntry != null)
                    accessControlEntry.Dispose();

                if (setDaclStepParameters != null)
                    setDaclStepParameters.Dispose();
            }
        }

        /// <summary>
        /// Method to give access mask based on access
        /// </summary>
        /// <param name="accesMask"></param>
        /// <returns></returns>
        private string GetAccessMask(string accesMask)
        {
            // Maps the three permission names to their mask codes as strings, the exact inverse of
            // GetAccessMaskFromCode. Matching is case-sensitive and anything else, null included,
            // gives an empty string: "Change" gives "1245631", "change" gives "".
            string accessMaskCode = string.Empty;
            switch (accesMask)
            {
                case "FullControl":
                    accessMaskCode = "2032127";
                    break;
                case "Change":
                    accessMaskCode = "1245631";
                    break;
                case "Read":
                    accessMaskCode = "1179817";
                    break;
            }
            return accessMaskCode;
        }

        /// <summary>
        /// Method to give access based on access mask code
        /// </summary>
        /// <param name="accesMask"></param>
        /// <returns></returns>
        private string GetAccessMaskFromCode(string accesMask)
        {
            // The decimal mask text read from an ACE becomes FullControl, Change or Read; any
            // other mask, such as a combination of rights, becomes an empty string.
            string accessMaskCode = string.Empty;
            switch (accesMask)
            {
                case "2032127":
                    accessMaskCode = "FullControl";
                    break;
                case "1245631":
                    accessMaskCode = "Change";
                    break;
                case "1179817":
                    accessMaskCode = "Read";
                    break;
            }
            return accessMaskCode;
        }

        /// <summary>
        /// Retrives Shared File object
        /// </summary>
        /// <param name="sharedFolderName"></param>
        /// <returns></returns>
        private static ManagementObject GetSharedFolderObject(string sharedFolderName, ManagementScope _mgmtScope)
        {
            // Exact, escaped name match in the caller's scope; share names are unique on a
            // computer, so at most one result is expected.
            ObjectQuery objectQuery = new ObjectQuery("Select * from Win32_LogicalShareSecuritySetting where Name = '" + EscapeWqlValue(sharedFolderName) + "'");
            ManagementObject returnObject = null;
            ManagementObjectSearcher searchResult = new ManagementObjectSearcher(_mgmtScope, objectQuery);
            ManagementObjectCollection queryCollection = searchResult.Get();
            if (queryCollection.Count > 0)
            {
                foreach (ManagementObject item in queryCollection)
                {
                    // The first object found is returned, or null when there is none; the caller
                    // disposes it.
                    returnObject = item;
                    break;
                }
            }
            return returnObject;
        }

        /// <summary>
        /// User Account object
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        private static ManagementObject GetUserAccountObject(string domain, string alias)
        {
            ManagementObject winUserAccount = null;
            // The searcher has no scope, so the query runs on the machine running this code rather
            // than on the share's computer. Name and Domain are both escaped and must both match.
            ManagementObjectSearcher accountQueryResults = new ManagementObjectSearcher(string.Format("select * from Win32_Account where Name = '{0}' and Domain='{1}'", EscapeWqlValue(alias), EscapeWqlValue(domain)));
            ManagementObjectCollection userAccounts = accountQueryResults.Get();
            if (userAccounts.Count > 0)
            {
                foreach (ManagementObject item in userAccounts)
                {
                    // First match or null; null makes AssignPermissions build the trustee without
                    // a WMI SID.
                    winUserAccount = item;
                    break;
                }
            }
            return winUserAccount;
        }

        /// <summary>
        /// retrieves sid details
        /// </summary>
        /// <param name="userAccountObject"></param>
        /// <returns></returns>
        private static ManagementObject GetAccountSecurityIdentifier(ManagementBaseObject userAccountObject)
        {
            // Same Win32_SID lookup that AssignPermissions does inline: the path is keyed by the
            // account's SID string, and Get() loads the instance so its binary form and length can
            // be read.
            ManagementObject sid = new ManagementObject(string.Format("Win32_SID.SID='{0}'", (string)userAccountObject.Properties["SID"].Value));
            sid.Get();
            return sid;
        }

        /// <summary>
        /// Create Trust
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="userName"></param>
        /// <param name="securityIdentifierOfUser"></param>
        /// <returns></returns>
        private ManagementObject CreateTrustee(string domain, string userName, ManagementObject securityIdentifierOfUser)
        {
            // The Win32_Trustee instance only exists in memory; nothing reaches WMI until it is
            // placed in an ACE and set on a descriptor.
            ManagementClass trusteeClass = new ManagementClass("Win32_Trustee");
            ManagementObject trustee = trusteeClass.CreateInstance();
            trustee.Properties["Domain"].Value = domain;
            trustee.Properties["Name"].Value = userName;
            // With a Win32_SID object, the binary SID, its length and its string form are all
            // copied from that one account.
            if (securityIdentifierOfUser != null)
            {
                trustee.Properties["SID"].Value = securityIdentifierOfUser.Properties["BinaryRepresentation"].Value;
                trustee.Properties["SidLength"].Value = securityIdentifierOfUser.Properties["SidLength"].Value;
                trustee.Properties["SIDString"].Value = securityIdentifierOfUser.Properties["SID"].Value;
            }
            else
            {
                // Without one, the directory is searched for a user or group with this
                // samaccountname; any error is swallowed, and the trustee then carries only Domain
                // and Name.
                try
                {
                    SearchLdapManager ldapManager = new SearchLdapManager(DomainId, IUser);
                    List<string> lstProperties = new List<string>                {
                                    "objectSid"
                                };
                    using (ActiveDirectoryAccess _domainAccess = new ActiveDirectoryAccess(DomainId, IUser))
                    {
                        // The name is escaped so characters such as * or parentheses match
                        // literally; only objectSid is requested.
                        ActiveDirectorySearcher _directorySearcher = new ActiveDirectorySearcher(_domainAccess, "(&(|(objectclass=user)(objectclass=group))(samaccountname=" + EscapeLdapFilterValue(userName) + "))", lstProperties, SearchScope.Subtree);

                        // Each result overwrites the SID fields, so with several matches the last
                        // one returned wins, and with none the SID fields stay unset.
                        foreach (SearchResult entry in _directorySearcher.FindAll())
                        {
                            // The string form comes from SearchLdapManager.ObjectSidToString, and
                            // the binary form is the raw attribute, whose byte count becomes
                            // SidLength.
                            var sid = ldapManager.ObjectSidToString(entry.Properties["objectSid"][0] as byte[]);

                            var sidInBytes = entry.Properties["objectSid"][0] as byte[];

                            trustee.Properties["SID"].Value = sidInBytes;
                            trustee.Properties["SidLength"].Value = sidInBytes.Length;
                            trustee.Properties["SIDString"].Value = sid;
                        }
                    }
                }
                catch
                {

                }
            }
            return trustee;
        }

        /// <summary>
        /// Create access control entry
        /// </summary>
        /// <param name="trustee"></param>
        /// <param name="allow"></param>
        /// <param name="accessMask"></param>
        /// <returns></returns>
        private static ManagementObject CreateAccessControlEntry(ManagementObject trustee, bool allow, string accessMask)
        {
            ManagementClass aceClass = new ManagementClass("Win32_ACE");
            ManagementObject ace = aceClass.CreateInstance();
            // The mask arrives as the decimal string from GetAccessMask and is stored as given.
            ace.Properties["AccessMask"].Value = accessMask;
            // No ACE flags are set on the entry.
            ace.Properties["AceFlags"].Value = 0x0U;
            // 0 for allow and 1 for deny; the readers in this class show 0 as Allow and anything
            // else as Deny.
            ace.Properties["AceType"].Value = allow == true ? 0x0U : 0x1U;
            ace.Properties["Trustee"].Value = trustee;
            return ace;
        }

        /// <summary>
        /// Method to remove permissions
        /// </summary>
        /// <param name="_mgmtScope"></param>
        /// <returns>false when the permission could not be written</returns>
        private bool RemovePermissions(string domainName, string userName, ShareObject shareObj, ManagementScope _mgmtScope)
        {
            ManagementObject shareSecuritySetting = null;
            ManagementBaseObject getDescriptorResult = null;
            ManagementBaseObject descriptor = null;
            ManagementObject securityDescriptor = null;
            ManagementBaseObject setDaclStepParameters = null;

            try
            {
                // As in AssignPermissions, a missing share or a failed GetSecurityDescriptor
                // returns false before anything changes.
                shareSecuritySetting = GetSharedFolderObject(shareObj.ShareName, _mgmtScope);
                if (shareSecuritySetting == null)
                    return false;

                getDescriptorResult = shareSecuritySetting.InvokeMethod("GetSecurityDescriptor", null, null);
                if (getDescriptorResult == null)
                    return false;
                int returnValue = Convert.ToInt32(getDescriptorResult.Properties["ReturnValue"].Value);
                if (returnValue != 0)
                    return false;
                descriptor = getDescriptorResult.Properties["Descriptor"].Value as ManagementBaseObject;
                ManagementBaseObject[] accessArr = descriptor.Properties["DACL"].Value as ManagementBaseObject[];
                int matchIndex = -1;


                // The scan stops at the first ACE whose trustee name equals userName ignoring
                // case. Neither domainName nor the trustee's Domain takes part in the match, and
                // one call removes at most one entry even if the name appears twice.
                for (int i = 0; i < accessArr.Count(); i++)
                {
                    ManagementBaseObject entry = accessArr[i];

                    var objTrusteeProperty = entry["Trustee"] as ManagementBaseObject;

                    string objDomain = (string)objTrusteeProperty["Domain"];

                    // Entries whose trustee has a null Name are skipped rather than compared.
                    if (((ManagementBaseObject)accessArr[i].Properties["Trustee"].Value).Properties["Name"].Value != null && userName.ToLower() == ((ManagementBaseObject)accessArr[i].Properties["Trustee"].Value).Properties["Name"].Value.ToString().ToLower())
                    {
                        matchIndex = i;
                        break;
                    }

                }

                // No matching entry means there is nothing to remove, which counts as success so
                // Update can go on to assign.
                if (matchIndex < 0)
                    return true;

                if (accessArr == null)
                {
                    accessArr = new ManagementBaseObject[1];
                }
                else
                {
                    // The matched entry is left out, so the DACL is one entry shorter.
                    accessArr = accessArr.Where((ace, i) => i != matchIndex).ToArray();
                }

                // With a DACL of [A, B, C] and B matched at index 1, the array written back is [A,
                // C].
                descriptor.Properties["DACL"].Value = accessArr;

                setDaclStepParameters = shareSecuritySetting.GetMethodParameters("SetSecurityDescriptor");

                setDaclStepParameters["Descriptor"] = descriptor;

                // Success is a ReturnValue of 0 from SetSecurityDescriptor; exceptions are logged
                // and returned as false.
                return Convert.ToInt32(shareSecuritySetting.InvokeMethod("SetSecurityDescriptor", setDaclStepParameters, null)["ReturnValue"]) == 0;
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
                return false;
            }
            finally
            {
                if (shareSecuritySetting != null)
                    shareSecuritySetting.Dispose();

                if (getDescriptorResult != null)
                    getDescriptorResult.Dispose();

                if (descriptor != null)
                    descriptor.Dispose();

                if (securityDescriptor != null)
                    securityDescriptor.Dispose();

                if (setDaclStepParameters != null)
                    setDaclStepParameters.Dispose();
            }
        }

        /// <summary>
        /// Method to get error message
        /// </summary>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        private TortatiaMessage GetErrorMessage(int resultCode)
        {
            // Turns a Win32_Share status code into a message that is always an error. Codes not
            // listed, such as 1 or 100, fall to "Folder cannot be shared.". Callers check for 0
            // before calling, and Delete passes 25 itself for a name it did not find.
            TortatiaMessage _tortatiaMessage = MessageBuilder.CreateMessage();
            switch (resultCode)
            {
                case 2:
                    _tortatiaMessage.Description = "Access Denied";
                    _tortatiaMessage.IsError = true;
                    break;
                case 8:
                    _tortatiaMessage.Description = "Unknown Failure";
                    _tortatiaMessage.IsError = true;
                    break;
                case 9:
                    _tortatiaMessage.Description = "Please provide valid path and use only single slash.";
                    _tortatiaMessage.IsError = true;
                    break;
                case 10:
                    _tortatiaMessage.Description = "Invalid Level";
                    _tortatiaMessage.IsError = true;
                    break;
                case 21:
                    _tortatiaMessage.Description = "Invalid Parameter";
                    _tortatiaMessage.IsError = true;
                    break;
                case 22:
                    _tortatiaMessage.Description = "This share was already exists.";
                    _tortatiaMessage.IsError = true;
                    break;
                case 23:
                    _tortatiaMessage.Description = "Redirected Path";
                    _tortatiaMessage.IsError = true;
                    break;
                case 24:
                    _tortatiaMessage.Description = "Unknown Device or Directory";
                    _tortatiaMessage.IsError = true;
                    break;
                case 25:
                    _tortatiaMessage.Description = "Net Name Not Found";
                    _tortatiaMessage.IsError = true;
                    break;
                default:
                    _tortatiaMessage.Description = "Folder cannot be shared.";
                    _tortatiaMessage.IsError = true;
                    break;
            }

            return _tortatiaMessage;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeWqlValue(string value)
        {
            // Null and empty are returned unchanged, so a null name ends up as an empty quoted
            // literal in the query.
            if (string.IsNullOrEmpty(value))
                return value;
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a'b\c becomes a\'b\\c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty are returned unchanged and go into the filter as they are.
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder();
            // Each special character becomes a backslash followed by its two-digit hex code, and
            // every other character passes through unchanged: x(y)* becomes x\28y\29\2a.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }
        #endregion
    }
}
