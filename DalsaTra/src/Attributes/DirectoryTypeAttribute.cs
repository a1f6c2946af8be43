using System;

namespace DalsaTra.Attributes
{
    /// <summary>
    /// Maps an entity class to the directory object class Name (objectClass of new objects).
    /// </summary>
    public class DirectoryTypeAttribute : Attribute
    {
        public DirectoryTypeAttribute(string name) : this(name, null)
        {
        }

        public DirectoryTypeAttribute(string name, string schema)
        {
            Name = name;
            Schema = schema;
        }

        public string Name { get; private set; }
        public string Schema { get; private set; }
    }
}
