namespace DalsaTra.Entities
{
    /// <summary>
    /// An OU a user is permitted to manage.
    /// </summary>
    public class UserPermissionOU
    {
        public int DomainId { get; set; }
        /// <summary>
        /// objectGUID of the OU in its dashed string form.
        /// </summary>
        public string Guid { get; set; }
        public string Name { get; set; }
    }
}
