using System;

namespace DalsaTra.Attributes
{
    /// <summary>
    /// Maps a property of an entity to the directory attribute Name. ReadOnly properties are read
    /// but never written, WriteOnly ones never read; IsPrimaryKey marks the attribute that
    /// identifies the object, IsSpecial one the directory derives (e.g. distinguishedName).
    /// </summary>
    public class DirectoryPropertyAttribute : Attribute
    {
        public DirectoryPropertyAttribute(string name, bool readOnly, PropertySetType propertySetType)
            : this(name, readOnly, false, propertySetType)
        {
        }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, PropertySetType propertySetType)
            : this(name, readOnly, isSpecial, false, propertySetType)
        {
        }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, bool isPrimaryKey, PropertySetType propertySetType)
            : this(name, readOnly, isSpecial, isPrimaryKey, false, propertySetType)
        {
        }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, bool isPrimaryKey, bool writeOnly, PropertySetType propertySetType)
        {
            Name = name;
            ReadOnly = readOnly;
            IsSpecial = isSpecial;
            IsPrimaryKey = isPrimaryKey;
            WriteOnly = writeOnly;
            PropertySetType = propertySetType;
        }

        public string Name { get; set; }
        public bool ReadOnly { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool WriteOnly { get; set; }
        public PropertySetType PropertySetType { get; set; }
    }
}
