/*
 * Deletes each group of a list by binding to it through its objectGUID and removing it with
 * DeleteTree, which takes every object beneath it as well. Each success is audited and reported.
 * Each failure becomes an error message, and the loop continues. One group gives its own message;
 * other counts give a bulk-delete message.
 */
using System;
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace DAL.Group
{
    /// <summary>
    /// Deletes groups from the directory.
    /// </summary>
    public class GroupDAL
    {
        /// <summary>
        /// Deletes each group (by objectGUID); one message per group, combined for more than one.
        /// </summary>
        public TortatiaMessage Delete(List<DalsaTra.ActiveDirectory.Objects.Group> groups, int domainId, IUser iUser, Dictionary<string, object> miscParams)
        {
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            foreach (DalsaTra.ActiveDirectory.Objects.Group group in groups)
            {
                try
                {
                    // The bind uses only the group's Guid; other properties of the group object
                    // play no part in finding it.
                    using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(domainId, group.Guid.ToString(), iUser))
                    {
                        access.DirectoryEntry.DeleteTree();
                    }
                    // The audit receives the group object that was passed in, since the directory
                    // entry no longer exists at this point.
                    AuditManager.AuditObject(group, domainId, ActiveDirectoryConstants.ActionType.Delete, iUser);
                    messages.Add(ADOperationValidator.ParseTortatiaMessage(group.Name, ActiveDirectoryConstants.ADOperation.Delete));
                }
                catch (Exception ex)
                {
                    messages.Add(ADOperationValidator.ProcessException(ex, group.Name));
                }
            }
            return messages.Count == 1 ? messages[0] : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Groups", messages, ActiveDirectoryConstants.ADOperation.BulkDelete);
        }
    }
}
