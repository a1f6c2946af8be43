namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// The values of workflow requests (what they ask for, about which object, and their state),
    /// the client call that shows a message with its kinds, and the sort orders of the search grids.
    /// </summary>
    public class AppConstants
    {
        /// <summary>
        /// The client call that shows a message: DisplayMessage(type, text).
        /// </summary>
        public static string DisplayMessageFunction = "DisplayMessage('{0}','{1}');";

        /// <summary>
        /// The kind of a message shown by DisplayMessageFunction.
        /// </summary>
        public enum DisplayMessageType
        {
            SUCCESS,
            INFORMATION,
            Error
        }

        /// <summary>
        /// The order of a sorted grid column.
        /// </summary>
        public enum SortOrder
        {
            ASC,
            DESC
        }

        public const string createOperation = "Create";
        public const string updateOperation = "Update";
        public const string groupObject = "Group";
        public const string userObject = "User";

        public static class WF_ACTION
        {
            public const string CREATE = "CREATE";
            public const string UPDATE = "UPDATE";
        }

        public static class WF_RequestType
        {
            public const string AD_GROUP_REQ = "AD_GROUP_REQ";
            public const string USER = "USER";
        }

        public static class WF_RequestDesc
        {
            public const string GROUP_CREATE_REQ = "Request to create a group";
            public const string GROUP_UPDATE_REQ = "Request to update a group";
            public const string REQUEST_FOR_RESTORE_USER_OBJECT = "Request to restore a user";
        }

        public static class WF_STATUS
        {
            public const string UN_ATTENDED = "UN_ATTENDED";
            public const string OPEN = "OPEN";
        }
    }
}
