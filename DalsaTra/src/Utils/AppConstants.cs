namespace DalsaTra.Utils
{
    /// <summary>
    /// Constants shared by the application's layers.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// The kind of a TortatiaMessage.
        /// </summary>
        public enum TortatiaMessageType
        {
            Success,
            Warning,
            Error,
            INFO,
            ERRORMESSAGE
        }

        /// <summary>
        /// The kind of a message detail.
        /// </summary>
        public enum MessageType
        {
            ERROR
        }
    }
}
