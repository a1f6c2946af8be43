using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A site link of an inter-site transport (CN=IP or CN=SMTP under CN=Inter-Site Transports).
    /// </summary>
    [DirectoryType("siteLink")]
    public class SiteLink : EntryObject
    {
        private Guid _guid;
        private string _cn;
        private object[] _siteList;
        private int? _cost;
        private int? _replInterval;
        private string _description;

        [DirectoryProperty("objectGUID", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectGUID", false); } }

        /// <summary>
        /// The transport container, e.g. "IP".
        /// </summary>
        public string Folder { get; set; }

        public string SiteLinkName { get; set; }

        [DirectoryProperty("cn")]
        public string cn { get { return _cn; } set { _cn = value; NotifyPropertyChanged("cn", null == value); } }

        /// <summary>
        /// DNs of the sites the link connects.
        /// </summary>
        [DirectoryProperty("siteList")]
        public object[] SiteList { get { return _siteList; } set { _siteList = value; NotifyPropertyChanged("siteList", null == value); } }

        [DirectoryProperty("cost")]
        public int? Cost { get { return _cost; } set { _cost = value; NotifyPropertyChanged("cost", !value.HasValue); } }

        /// <summary>
        /// Minutes between replications.
        /// </summary>
        [DirectoryProperty("replInterval")]
        public int? ReplInterval { get { return _replInterval; } set { _replInterval = value; NotifyPropertyChanged("replInterval", !value.HasValue); } }

        [DirectoryProperty("description")]
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("description", null == value); } }
    }
}
