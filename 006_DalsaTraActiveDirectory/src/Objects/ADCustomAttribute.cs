using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// An attributeSchema object as the custom-attribute lookup reads it.
    /// </summary>
    [DirectoryType("attributeSchema")]
    public class ADCustomAttribute : EntryObject
    {
        [DirectoryProperty("systemOnly", true)]
        public string SYSTEMONLY { get; set; }

        [DirectoryProperty("cn", true)]
        public string CN { get; set; }

        [DirectoryProperty("lDAPDisplayName", true)]
        public string LDAPDISPLAYNAME { get; set; }
    }
}
