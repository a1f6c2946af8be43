// Stand-in for System.DirectoryServices.Protocols.DirSyncResponseControl (Mono's S.DS.P cannot receive
// it): the DirSync control of a response.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The DirSync answer: SEQUENCE { moreData INTEGER, unused INTEGER, cookie OCTET STRING }.
    /// </summary>
    public class DirSyncResponseControl : DirectoryControl
    {
        internal DirSyncResponseControl(byte[] value) : base("1.2.840.113556.1.4.841", value, true)
        {
            Cookie = (byte[])Ber.Read(value)[2];
        }

        /// <summary>
        /// The cookie to send with the next request to get only later changes.
        /// </summary>
        public byte[] Cookie { get; private set; }
    }
}
