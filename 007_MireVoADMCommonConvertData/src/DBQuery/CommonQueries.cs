namespace MireVo.ADM.Common.ConvertData.DBQuery
{
    /// <summary>
    /// Batches that load the tables of a user or group request into a DataSet, one statement per
    /// table, in the order of the matching table names (DBAccess.GetDataSet(sql, names, ...)).
    /// </summary>
    public class CommonQueries
    {
        #region Group request
        /// <summary>
        /// The tables of dsGroupQuery and dsGroupRequestQuery, in order.
        /// </summary>
        public static readonly string[] groupTables = { "AD_GROUP", "AD_GROUP_GENERAL", "AD_GROUP_EXCHANGE", "AD_GROUP_LIST" };

        /// <summary>
        /// The group tables without rows, to be filled with a new request.
        /// </summary>
        public const string dsGroupQuery = "SELECT * FROM AD_GROUP WHERE 1=0;SELECT * FROM AD_GROUP_GENERAL WHERE 1=0;SELECT * FROM AD_GROUP_EXCHANGE WHERE 1=0;SELECT * FROM AD_GROUP_LIST WHERE 1=0";

        /// <summary>
        /// The group tables of the stored request @GROUP_ID.
        /// </summary>
        public const string dsGroupRequestQuery = "SELECT * FROM AD_GROUP WHERE GROUP_ID=@GROUP_ID;SELECT * FROM AD_GROUP_GENERAL WHERE GROUP_ID=@GROUP_ID;SELECT * FROM AD_GROUP_EXCHANGE WHERE GROUP_ID=@GROUP_ID;SELECT * FROM AD_GROUP_LIST WHERE GROUP_ID=@GROUP_ID";
        #endregion

        #region User request
        /// <summary>
        /// The tables of dsCreateUserObjects and dsUserRequestQuery, in order.
        /// </summary>
        public static readonly string[] CreateUserTable = { "AD_USER", "AD_USER_GENERAL", "AD_USER_ACCOUNT", "AD_USER_CONTACT", "AD_USER_EXCH_MBOX", "AD_USER_TERMINAL", "AD_USER_OTHER_SETTINGS", "AD_USER_CUSTATTR", "AD_USER_LIST", "USER_PROFILE" };

        /// <summary>
        /// The user tables without rows, to be filled with a new request.
        /// </summary>
        public const string dsCreateUserObjects = "SELECT * FROM AD_USER WHERE 1=0;SELECT * FROM AD_USER_GENERAL WHERE 1=0;SELECT * FROM AD_USER_ACCOUNT WHERE 1=0;SELECT * FROM AD_USER_CONTACT WHERE 1=0;SELECT * FROM AD_USER_EXCH_MBOX WHERE 1=0;SELECT * FROM AD_USER_TERMINAL WHERE 1=0;SELECT * FROM AD_USER_OTHER_SETTINGS WHERE 1=0;SELECT * FROM AD_USER_CUSTATTR WHERE 1=0;SELECT * FROM AD_USER_LIST WHERE 1=0;SELECT * FROM USER_PROFILE WHERE 1=0";

        /// <summary>
        /// The user tables of the stored request @USER_ID.
        /// </summary>
        public const string dsUserRequestQuery = "SELECT * FROM AD_USER WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_GENERAL WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_ACCOUNT WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_CONTACT WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_EXCH_MBOX WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_TERMINAL WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_OTHER_SETTINGS WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_CUSTATTR WHERE USER_ID=@USER_ID;SELECT * FROM AD_USER_LIST WHERE USER_ID=@USER_ID;SELECT * FROM USER_PROFILE WHERE USER_GUID=@USER_ID";
        #endregion
    }
}
