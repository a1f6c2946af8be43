namespace DalsaTra.Entities
{
    /// <summary>
    /// A configured domain controller (table DOMAIN_CTRL) and the account the application uses on it.
    /// </summary>
    public class DomainController
    {
        public int DomainControllerId { get; set; }
        public string DomainControllerGUID { get; set; }
        /// <summary>
        /// Host name or address of the controller.
        /// </summary>
        public string DomainControllerName { get; set; }
        public string EntryPath { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The password in plain text (stored TripleDES-encrypted).
        /// </summary>
        public string Password { get; set; }
        public bool IsPrimary { get; set; }
        public string DistinguishedName { get; set; }
    }
}
