using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A classSchema object: its name and schemaIDGUID.
    /// </summary>
    [DirectoryType("classSchema")]
    public class Schema : EntryObject
    {
        [DirectoryProperty("lDAPDisplayName", true)]
        public string DisplayName { get; set; }

        [DirectoryProperty("schemaIDGUID", true)]
        public Guid Guid { get; set; }
    }
}
