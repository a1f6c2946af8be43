// Stand-in for System.DirectoryServices.ActiveDirectory.ActiveDirectorySchemaClass (Mono's namespace is
// not implemented): a classSchema object with the attributes it and its super and auxiliary classes
// must or may have.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// A schema class.
    /// </summary>
    public class ActiveDirectorySchemaClass
    {
        internal ActiveDirectorySchemaClass(string name, List<ActiveDirectorySchemaProperty> mandatory, List<ActiveDirectorySchemaProperty> optional)
        {
            Name = name;
            MandatoryProperties = mandatory.AsReadOnly();
            OptionalProperties = optional.AsReadOnly();
        }

        /// <summary>
        /// The lDAPDisplayName.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// (system)mustContain of the class and of its super and auxiliary classes.
        /// </summary>
        public ReadOnlyCollection<ActiveDirectorySchemaProperty> MandatoryProperties { get; private set; }

        /// <summary>
        /// (system)mayContain of the class and of its super and auxiliary classes.
        /// </summary>
        public ReadOnlyCollection<ActiveDirectorySchemaProperty> OptionalProperties { get; private set; }

        /// <summary>
        /// The mandatory, then the optional properties.
        /// </summary>
        public ReadOnlyCollection<ActiveDirectorySchemaProperty> GetAllProperties()
        {
            List<ActiveDirectorySchemaProperty> all = new List<ActiveDirectorySchemaProperty>(MandatoryProperties);
            all.AddRange(OptionalProperties);
            return all.AsReadOnly();
        }
    }
}
