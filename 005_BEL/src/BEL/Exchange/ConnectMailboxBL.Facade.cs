/*
 * Fills in the members of the partial ConnectMailboxBL that connecting mailboxes has no use for:
 * Create, Delete and PerformOperation on mailbox lists, and the DataSet-based Create, Delete and
 * Update. Each one throws NotSupportedException at once, without looking at its arguments, so a
 * caller reaching any of them fails immediately instead of silently doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using DalsaTra.ActiveDirectory.Objects.Exchange;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace BEL.Exchange
{
    /// <summary>
    /// The operations connecting mailboxes does not offer.
    /// </summary>
    public partial class ConnectMailboxBL
    {
        public TortatiaMessage Create(List<ConnectMailbox> entity, int domianId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        public TortatiaMessage Delete(List<ConnectMailbox> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        public TortatiaMessage PerformOperation(List<ConnectMailbox> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The DataSet overloads throw before the transaction is touched, so a transaction passed
        /// in is left for the caller to commit or roll back.
        /// </summary>
        public string Create(DataSet ds, string tableName, IDbTransaction transation, IPrincipal user)
        {
            throw new NotSupportedException();
        }

        public string Delete(DataSet ds, string tableName, IDbTransaction transation, string whereCondition, IPrincipal user)
        {
            throw new NotSupportedException();
        }

        public string Update(DataSet ds, string tableName, IDbTransaction transation, IPrincipal user)
        {
            throw new NotSupportedException();
        }
    }
}
