/*
 * Fills in the members of the partial BulkGroupBL that bulk groups do not support: Delete and
 * Update on group lists, and the DataSet-based Create, Delete and Update. All of them throw
 * NotSupportedException at once and ignore their arguments, so a call fails visibly instead of
 * doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace BEL.Group
{
    /// <summary>
    /// The operations bulk groups do not offer.
    /// </summary>
    public partial class BulkGroupBL
    {
        public TortatiaMessage Delete(List<DalsaTra.ActiveDirectory.Objects.Group> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        public TortatiaMessage Update(List<DalsaTra.ActiveDirectory.Objects.Group> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The transaction passed in is never touched; the caller still owns it.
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
