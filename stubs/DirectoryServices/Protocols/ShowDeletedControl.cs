// Stand-in for System.DirectoryServices.Protocols.ShowDeletedControl (Mono's S.DS.P cannot send
// requests): the control that lets a request see deleted objects (tombstones).
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// LDAP_SERVER_SHOW_DELETED_OID, critical.
    /// </summary>
    public class ShowDeletedControl : DirectoryControl
    {
        public ShowDeletedControl() : base(LdapSession.ShowDeletedOid, null, true)
        {
        }
    }
}
