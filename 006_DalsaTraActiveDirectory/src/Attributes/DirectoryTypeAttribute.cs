/*
 * Re-declares the shared directory-type class attribute in this namespace; both constructors pass
 * their arguments unchanged to the base.
 */
using System;
using DalsaTra.Attributes;

namespace DalsaTra.ActiveDirectory.Attributes
{
    /// <summary>
    /// Unset AllowMultiple and Inherited keep their defaults: one use per class, inherited by
    /// subclasses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DirectoryTypeAttribute : DalsaTra.Attributes.DirectoryTypeAttribute
    {
        public DirectoryTypeAttribute(string name) : base(name) { }
        public DirectoryTypeAttribute(string name, string schema) : base(name, schema) { }
    }
}
