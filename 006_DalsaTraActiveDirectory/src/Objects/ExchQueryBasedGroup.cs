namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A query-based (dynamic) distribution group to create: its members are the recipients its
    /// filter finds.
    /// </summary>
    public class ExchQueryBasedGroup : EntryObject
    {
        public string QueryBasedGroupName { get; set; }
        /// <summary>
        /// DN or name of the organizational unit to create the group in.
        /// </summary>
        public string OrganizationalUnit { get; set; }
        /// <summary>
        /// The recipient filter, e.g. "(Department -eq 'Sales')".
        /// </summary>
        public string RecipientFilter { get; set; }
    }
}
