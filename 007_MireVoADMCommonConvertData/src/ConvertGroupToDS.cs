/*
 * Adds one group to the AD_GROUP, AD_GROUP_GENERAL and AD_GROUP_LIST tables of the given data set
 * and returns that same set. The tables must already exist with matching columns.
 */
using System;
using System.Data;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;

namespace MireVo.ADM.Common.ConvertData
{
    /// <summary>
    /// Turns a group into the rows of a stored group request (the reverse of
    /// ConvertDSToObject.ConvertGroupData), new rows in the tables of CommonQueries.dsGroupQuery.
    /// </summary>
    public class ConvertGroupToDS
    {
        public DataSet ConvertGroupData(DataSet ds, Group group, IUser iUser)
        {
            // A group with an empty GUID gets a fresh one, which then keys all three rows.
            string groupId = (group.Guid == Guid.Empty ? Guid.NewGuid() : group.Guid).ToString();
            ds.Tables["AD_GROUP"].Rows.Add(groupId, group.Name, group.ContainerGuid);
            // A missing type defaults to the sign bit plus 0x2, which is negative, giving
            // ISSECURITY and ISGLOBAL true. A type of "4" gives a domain-local distribution group.
            int type = group.GroupType == null ? unchecked((int)0x80000002) : int.Parse(group.GroupType);
            DataRow general = ds.Tables["AD_GROUP_GENERAL"].NewRow();
            general["GROUP_ID"] = groupId;
            general["EMAIL"] = (object)group.Mail ?? DBNull.Value;
            general["DESCRIPTION"] = (object)group.Description ?? DBNull.Value;
            general["NOTE"] = (object)group.Notes ?? DBNull.Value;
            general["MANAGEDBY"] = (object)group.ManagedBy ?? DBNull.Value;
            general["ISSECURITY"] = type < 0;
            general["ISDISTRIBUTION"] = type >= 0;
            general["ISGLOBAL"] = (type & 0x2) != 0;
            general["ISDOMAINLOCAL"] = (type & 0x4) != 0;
            general["ISUNIVERSAL"] = (type & 0x8) != 0;
            ds.Tables["AD_GROUP_GENERAL"].Rows.Add(general);
            // A null member list adds no rows.
            foreach (object member in group.Members ?? new object[0])
            {
                ds.Tables["AD_GROUP_LIST"].Rows.Add(groupId, 1, member.ToString());
            }
            return ds;
        }
    }
}
