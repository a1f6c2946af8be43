namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// Constants of the web pages: the client call that shows a message, the kinds of message and
    /// the sort orders of the search grids.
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
    }
}
