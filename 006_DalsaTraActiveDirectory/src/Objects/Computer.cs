/*
 * Maps a computer entry's objectguid and cn: each setter stores the value, then calls
 * NotifyPropertyChanged with the attribute name and a flag that is true only for a null value, so
 * the Guid setter always passes false. DomainId has no directory attribute and reports nothing
 * when set.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A computer account, identified by its GUID within a domain.
    /// </summary>
    [DirectoryType("computer")]
    public class Computer : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _name;

        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("cn")]
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("cn", null == value); } }

        public int DomainId { get; set; }
        #endregion
    }
}
