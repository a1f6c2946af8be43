/*
 * Defines two attributes that can only be placed on properties and that tag them with a directory
 * attribute name. Each constructor overload calls a base-class constructor directly rather than
 * another overload here. Where an overload leaves out a flag, it passes false for readOnly,
 * isSpecial, isPrimaryKey or writeOnly. Where it leaves out the set type, it passes
 * PropertySetType.System.
 */
using System;
using System.DirectoryServices;

namespace DalsaTra.ActiveDirectory.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DirectoryPropertyAttribute : DalsaTra.Attributes.DirectoryPropertyAttribute 
    {
        public DirectoryPropertyAttribute(string name) : base(name,false,DalsaTra.Attributes.PropertySetType.System) { }

        public DirectoryPropertyAttribute(string name, bool readOnly) :
            base(name, readOnly, DalsaTra.Attributes.PropertySetType.System) { }

        public DirectoryPropertyAttribute(string name, bool readOnly, DalsaTra.Attributes.PropertySetType propertySetType) :
            base(name, readOnly, false, propertySetType) { }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, DalsaTra.Attributes.PropertySetType propertySetType) :
            base(name, readOnly, isSpecial, false,  propertySetType) { }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, bool isPrimaryKey, DalsaTra.Attributes.PropertySetType propertySetType) :
            base(name, readOnly, isSpecial,isPrimaryKey,false, propertySetType) { }

        public DirectoryPropertyAttribute(string name, bool readOnly, bool isSpecial, 
            bool isPrimaryKey, bool writeOnly, DalsaTra.Attributes.PropertySetType propertySetType) :
            base(name, readOnly, isSpecial, isPrimaryKey, writeOnly, propertySetType) { }   
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class DirectoryCustomPropertyAttribute : DirectoryPropertyAttribute
    {
        #region Properties
        /// <summary>
        /// Scope is not set by the constructor, so it keeps the SearchScope default, Base, unless
        /// the attribute usage names another scope.
        /// </summary>
        public SearchScope Scope { get; set; }
        public string Name { get; private set; }
        #endregion
        #region ctor
        /// <summary>
        /// Only the name can be given, so the base gets readOnly false and PropertySetType.System.
        /// The name is also kept in this class's own Name, whose setter is private.
        /// </summary>
        public DirectoryCustomPropertyAttribute(string name) : base(name) { Name = name; }
        #endregion
    }
}
