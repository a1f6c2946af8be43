using System;

namespace DalsaTra.ActiveDirectory.Attributes
{
    /// <summary>
    /// Marks a property that holds a sub-entity mapped from the same directory object (e.g. a
    /// contact's address); it names no attribute of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntryCollectionPropertyAttribute : DirectoryPropertyAttribute
    {
        public EntryCollectionPropertyAttribute() : base(null) { }
    }
}
