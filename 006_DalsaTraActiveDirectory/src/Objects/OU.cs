/*
 * Same shape as Computer, but the name maps to ou instead of cn. The Guid setter always passes
 * false because a Guid cannot be null, and DomainId has no attribute, so setting it reports
 * nothing.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// An organizational unit, identified by its GUID within a domain.
    /// </summary>
    [DirectoryType("organizationalUnit")]
    public class OU : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _name;

        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("ou")]
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("ou", null == value); } }

        public int DomainId { get; set; }
        #endregion
    }
}
