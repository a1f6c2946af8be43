namespace DalsaTra.ActiveDirectory.Objects.Exchange
{
    /// <summary>
    /// A disconnected mailbox (by its display name, in its mailbox database) to connect to a user.
    /// </summary>
    public class ConnectMailbox
    {
        public string Identity { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Alias { get; set; }
    }
}
