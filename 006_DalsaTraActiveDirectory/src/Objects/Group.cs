using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A group with its Exchange and account settings as sub-objects. DomainId and ContainerGuid
    /// belong to the request, not to the directory.
    /// </summary>
    [DirectoryType("group")]
    public class Group : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _name;
        private string _mail;
        private string _description;
        private string _notes;
        private string _managedBy;
        private string _groupType;
        private string _displayName;
        private object[] _members;
        private object[] _memberOf;

        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("cn")]
        public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("cn", null == value); } }
        [DirectoryProperty("mail")]
        public string Mail { get { return _mail; } set { _mail = value; NotifyPropertyChanged("mail", null == value); } }
        [DirectoryProperty("description")]
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("description", null == value); } }
        [DirectoryProperty("info")]
        public string Notes { get { return _notes; } set { _notes = value; NotifyPropertyChanged("info", null == value); } }
        [DirectoryProperty("managedBy")]
        public string ManagedBy { get { return _managedBy; } set { _managedBy = value; NotifyPropertyChanged("managedBy", null == value); } }
        /// <summary>
        /// The groupType value as decimal text, e.g. "-2147483646" for a global security group.
        /// </summary>
        [DirectoryProperty("groupType")]
        public string GroupType { get { return _groupType; } set { _groupType = value; NotifyPropertyChanged("groupType", null == value); } }
        [DirectoryProperty("displayName")]
        public string DisplayName { get { return _displayName; } set { _displayName = value; NotifyPropertyChanged("displayName", null == value); } }
        [DirectoryProperty("member")]
        public object[] Members { get { return _members; } set { _members = value; NotifyPropertyChanged("member", null == value); } }
        [DirectoryProperty("memberOf", true)]
        public object[] MemberOf { get { return _memberOf; } set { _memberOf = value; NotifyPropertyChanged("memberOf", null == value); } }

        public int DomainId { get; set; }
        public string ContainerGuid { get; set; }

        /// <summary>
        /// The group's name (cn), as the business layer names it.
        /// </summary>
        public string CommonName { get { return Name; } set { Name = value; } }

        /// <summary>
        /// The users that a request about the group concerns (object[]).
        /// </summary>
        public object SecurityUsers { get; set; }
        #endregion

        [EntryCollectionProperty]
        public GroupExchangeMail ExchangeSettings { get; set; }
        [EntryCollectionProperty]
        public GroupAccountProperties AccountProperties { get; set; }
    }
}
