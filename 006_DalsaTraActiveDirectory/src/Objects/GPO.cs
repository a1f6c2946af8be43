using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A Group Policy object, identified by its GUID within a domain, or by its id and display
    /// name as Group Policy management gives them.
    /// </summary>
    [DirectoryType("groupPolicyContainer")]
    public class GPO : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _displayName;

        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("displayName")]
        public string DisplayName { get { return _displayName; } set { _displayName = value; NotifyPropertyChanged("displayName", null == value); } }

        public int DomainId { get; set; }

        /// <summary>
        /// The GPO's id, "{GUID}"
        /// </summary>
        public string GPOID { get; set; }
        #endregion
    }
}
