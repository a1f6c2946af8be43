using System;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using SoldeVik.Logger;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Records the operations done on directory and server objects in the table AD_AUDIT.
    /// </summary>
    public static class AuditManager
    {
        private const string InsertAuditSQL = "INSERT INTO AD_AUDIT (DOMAIN_ID, USER_NAME, ACTION_TYPE, OBJECT_TYPE, OBJECT_DATA) VALUES (@DOMAIN_ID, @USER_NAME, @ACTION_TYPE, @OBJECT_TYPE, @OBJECT_DATA)";

        /// <summary>
        /// Adds one audit row: the domain, the acting user, the action, the object's type and its
        /// values as XML. A failure is logged and does not undo the operation.
        /// </summary>
        public static void AuditObject<T>(T obj, int domainId, ActiveDirectoryConstants.ActionType actionType, IUser user)
        {
            try
            {
                DBAccess.ExecuteNonQuery(InsertAuditSQL,
                    new DBParameter("DOMAIN_ID", domainId),
                    new DBParameter("USER_NAME", user.UserName),
                    new DBParameter("ACTION_TYPE", actionType.ToString()),
                    new DBParameter("OBJECT_TYPE", typeof(T).Name),
                    new DBParameter("OBJECT_DATA", Serializer.SerializeObjectToXml<T>(obj)));
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
        }
    }
}
