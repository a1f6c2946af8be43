/*
 * Creates each group of a list in one directory container. A fresh ActiveDirectoryAccess on the
 * container is opened for each group. A success is audited and gives a create message; a failure
 * gives an error message and does not stop the remaining groups. One group yields its own message;
 * any other count yields a bulk-create message.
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
    /// Creates groups in the directory.
    /// </summary>
    public class BulkGroupDL
    {
        /// <summary>
        /// Creates each group in the container (objectGUID) with the attributes set on it; one
        /// message per group, combined for more than one.
        /// </summary>
        public TortatiaMessage Create(List<DalsaTra.ActiveDirectory.Objects.Group> groups, int domainId, string containerGuid, IUser iUser)
        {
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            foreach (DalsaTra.ActiveDirectory.Objects.Group group in groups)
            {
                try
                {
                    // The container is opened inside the try, so a bad containerGuid fails each
                    // group separately instead of the whole call.
                    using (ActiveDirectoryAccess container = new ActiveDirectoryAccess(domainId, containerGuid, iUser))
                    {
                        container.CreateObject(group, true);
                    }
                    // The group is audited after the container is released and only once creation
                    // has succeeded; a failing audit still turns this group's message into an
                    // error.
                    AuditManager.AuditObject(group, domainId, ActiveDirectoryConstants.ActionType.Create, iUser);
                    messages.Add(ADOperationValidator.ParseTortatiaMessage(group.Name, ActiveDirectoryConstants.ADOperation.Create));
                }
                catch (Exception ex)
                {
                    messages.Add(ADOperationValidator.ProcessException(ex, group.Name));
                }
            }
            // For example, three groups with one failure give a bulk message over two success
            // messages and one error message.
            return messages.Count == 1 ? messages[0] : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Groups", messages, ActiveDirectoryConstants.ADOperation.BulkCreate);
        }
    }
}
