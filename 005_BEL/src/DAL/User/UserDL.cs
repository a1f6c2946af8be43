/*
 * Restores deleted users and stores the rows of user requests. For each user, the restore searches
 * the deleted objects for the tombstone with that objectGUID. It revives the tombstone with an
 * LDAP modify that removes isDeleted and sets a new distinguished name, then binds again by GUID
 * to write the user's attributes and audits the restore. Each user has its own try, so a failure
 * becomes an error message and the rest continue; one user gives its own message, more users give
 * a bulk message. The DataSet Create hands the whole write to MasterFacade.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Security.Principal;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using SoldeVik.BFL;
using ADUser = DalsaTra.ActiveDirectory.Objects.User;

namespace DAL.User
{
    /// <summary>
    /// Deleted users brought back from the domain's Deleted Objects, and the rows of user requests.
    /// </summary>
    public class UserDL
    {
        /// <summary>
        /// Restores each deleted user (by objectGUID): the tombstone is revived into the container
        /// (objectGUID; its last known parent when none is given) under its last name, then gets the
        /// attributes set on the user object. One message per user, combined for more than one.
        /// </summary>
        public TortatiaMessage Create(List<ADUser> users, int domainId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams)
        {
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            foreach (ADUser user in users)
            {
                try
                {
                    using (ActiveDirectoryAccess domain = new ActiveDirectoryAccess(domainId, iUser))
                    using (DirectorySearcher searcher = new DirectorySearcher(domain.DirectoryEntry, "(objectGUID=" + string.Concat(user.Guid.ToByteArray().Select(b => "\\" + b.ToString("x2"))) + ")",
                        new[] { "distinguishedName", "name", "lastKnownParent" }) { Tombstone = true })
                    {
                        SearchResult tombstone = searcher.FindOne();
                        // When no deleted object matches, this user's restore fails with a message
                        // naming the GUID.
                        if (tombstone == null)
                        {
                            throw new InvalidOperationException("There is no deleted object with the GUID " + user.Guid + ".");
                        }
                        // By default the user goes back to its last known parent; a tombstone
                        // without that attribute makes the [0] index throw.
                        string parent = tombstone.Properties["lastKnownParent"][0].ToString();
                        if (!string.IsNullOrEmpty(containerGuid))
                        {
                            // A given container replaces the default parent with its own
                            // distinguished name.
                            using (ActiveDirectoryAccess container = new ActiveDirectoryAccess(domainId, containerGuid, iUser))
                            {
                                parent = container.DirectoryEntry.Properties["distinguishedName"].Value.ToString();
                            }
                        }
                        // Removing isDeleted and replacing distinguishedName in one modify request
                        // is the directory's restore operation for a tombstone. ShowDeletedControl
                        // lets the request address the deleted object.
                        DirectoryAttributeModification isDeleted = new DirectoryAttributeModification { Name = "isDeleted", Operation = DirectoryAttributeOperation.Delete };
                        DirectoryAttributeModification dn = new DirectoryAttributeModification { Name = "distinguishedName", Operation = DirectoryAttributeOperation.Replace };
                        // The tombstone's name is cut at its first line break, which drops the
                        // suffix added on deletion. The new DN is that name under the parent, and
                        // it always uses CN= as the naming attribute.
                        dn.Add("CN=" + tombstone.Properties["name"][0].ToString().Split('\n')[0] + "," + parent);
                        ModifyRequest revive = new ModifyRequest(tombstone.Properties["distinguishedName"][0].ToString(), isDeleted, dn);
                        revive.Controls.Add(new ShowDeletedControl());
                        using (LdapConnection connection = domain.Connection())
                        {
                            // A refused request makes SendRequest throw, and the catch turns it
                            // into this user's error message.
                            connection.SendRequest(revive);
                        }
                    }
                    // The revived object is found again by GUID, and UpdateObject writes the
                    // attributes set on the user object onto it.
                    using (ActiveDirectoryAccess restored = new ActiveDirectoryAccess(domainId, user.Guid.ToString(), iUser))
                    {
                        restored.UpdateObject(user, true);
                    }
                    // The audit records a restore, while the message reports a create.
                    AuditManager.AuditObject(user, domainId, ActiveDirectoryConstants.ActionType.Restore, iUser);
                    messages.Add(ADOperationValidator.ParseTortatiaMessage(user.UserName, ActiveDirectoryConstants.ADOperation.Create));
                }
                catch (Exception ex)
                {
                    messages.Add(ADOperationValidator.ProcessException(ex, user.UserName));
                }
            }
            return messages.Count == 1 ? messages[0] : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Users", messages, ActiveDirectoryConstants.ADOperation.BulkCreate);
        }

        /// <summary>
        /// Stores the new rows of the table (and its child tables) of a user request.
        /// </summary>
        public string Create(DataSet ds, string tableName, IDbTransaction transation, IPrincipal user)
        {
            // Returns what MasterFacade.Create returns; its exceptions propagate to the caller,
            // unlike failures in the per-user restore.
            return new MasterFacade().Create(ds, tableName, "TABLE_GENERAL", user);
        }
    }
}
