/*
 * Lists the computer objects of each domain with a directory query, reads each computer's share
 * permissions over WMI and replaces that computer's rows in SHARED_FOLDER_PERMISSIONS with them.
 * Stored rows are keyed by domain and computer name, and each computer is deleted and refilled
 * before the next one is read. A computer whose share read reports an error is skipped and keeps
 * its old rows. An exception is logged and ends the rest of that domain, and the next domain still
 * runs.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using SoldeVik.Logger;

#endregion using statements

namespace BEL.Services.JobInitiators
{
    /// <summary>
    /// Collects the permissions of the shared folders of the domains' computers (through WMI)
    /// into SHARED_FOLDER_PERMISSIONS, which GET_SHARED_FOLDER_PERMISSIONS reads.
    /// </summary>
    public class ShareFolderPermissionsJobInitiator
    {
        /// <summary>
        /// For each computer object of each domain (by its DNS name, else its name) replaces the
        /// computer's rows by one row per entry of its shares' access control lists. A computer
        /// whose shares cannot be read keeps its rows.
        /// </summary>
        public void GetShareFolderPermissions()
        {
            // One impersonating super-admin identity serves every directory and share call of the
            // run.
            IUser iUser = new DalsaTra.Entities.User { UserName = "admin", IsSuperAdmin = true, ImpersonationEnabled = true, UserGuid = "1" };
            foreach (Domain domain in ValidValuesFinder.GetDomains())
            {
                // The try wraps one domain at a time, so an unreachable domain stops only its own
                // computers.
                try
                {
                    // The attribute map puts cn into Column1 and dnshostname into Column2, the two
                    // columns read below.
                    DataTable computers = new ReportManager(domain.DomainId, iUser).GetReportData("(objectCategory=computer)", new Dictionary<string, string> { { "cn", "Column1" }, { "dnshostname", "Column2" } },
                        new List<int> { domain.DomainId }, new ResultTableMapper(), null, false);
                    foreach (DataRow computer in computers.Rows)
                    {
                        // The DNS name wins when present. A computer with cn PC1 and no
                        // dnshostname is addressed as PC1.
                        string computerName = (computer["Column2"] == DBNull.Value ? computer["Column1"] : computer["Column2"]).ToString();
                        DataTable permissions = new DataTable();
                        if (new ShareOperationManager(domain.DomainId, iUser).GetSharesDeatails(new ShareObject { ComputerName = computerName }, ref permissions).IsError)
                        {
                            // Skipping before the delete is what leaves the computer's stored rows
                            // untouched.
                            continue;
                        }
                        // Both parameters are reused by the delete and by every insert for this
                        // computer.
                        DBParameter domainId = new DBParameter("DOMAIN_ID", domain.DomainId);
                        DBParameter computerParameter = new DBParameter("COMPUTER_NAME", computerName);
                        DBAccess.ExecuteNonQuery("DELETE FROM SHARED_FOLDER_PERMISSIONS WHERE DOMAIN_ID=@DOMAIN_ID AND COMPUTER_NAME=@COMPUTER_NAME", domainId, computerParameter);
                        foreach (DataRow ace in permissions.Rows)
                        {
                            // Each row of the permissions table becomes one stored row. The column
                            // names are those filled by the share manager.
                            DBAccess.ExecuteNonQuery("INSERT INTO SHARED_FOLDER_PERMISSIONS (DOMAIN_ID, COMPUTER_NAME, SHARE_NAME, TRUSTEE_DOMAIN, TRUSTEE_NAME, ACCESS_MASK, ACE_TYPE) VALUES (@DOMAIN_ID, @COMPUTER_NAME, @SHARE_NAME, @TRUSTEE_DOMAIN, @TRUSTEE_NAME, @ACCESS_MASK, @ACE_TYPE)",
                                domainId, computerParameter, new DBParameter("SHARE_NAME", ace["ShareName"]), new DBParameter("TRUSTEE_DOMAIN", ace["Domain"]),
                                new DBParameter("TRUSTEE_NAME", ace["User/GroupName"]), new DBParameter("ACCESS_MASK", ace["Access Mask"]), new DBParameter("ACE_TYPE", ace["Ace Type"]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError.Publish(ex);
                }
            }
        }
    }
}
