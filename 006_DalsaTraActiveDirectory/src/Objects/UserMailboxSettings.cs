/*
 * Maps a user entry's mailbox limits, deleted item settings and forwarding. Every directory-backed
 * property is nullable, so having no value, not zero or false, is what sets the flag passed to
 * NotifyPropertyChanged after the field is stored. DeletedItemsRetention carries no
 * DirectoryProperty and is an auto-property, so it is never mapped and setting it reports nothing.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Storage limits, deleted item retention and delivery options of a user's mailbox.
    /// </summary>
    [DirectoryType("User")]
    public class UserMailboxSettings : EntryObject
    {
        #region Properties
        /// <summary>
        /// UseDefaultStorageLimits and the three limits are separate attributes. Nothing here
        /// clears the limits when defaults are switched on, or the reverse.
        /// </summary>
        private Nullable<bool> _useDefaultStorageLimits;
        /// <summary>
        /// These limits are Nullable&lt;int&gt;, while ExchMailboxPolicy holds the same three
        /// attributes as int, so a null here has no matching value there.
        /// </summary>
        private Nullable<int> _warningStorageLimit;
        private Nullable<int> _sendingStorageLimit;
        private Nullable<int> _sendingReceiveStorageLimit;
        /// <summary>
        /// deletedItemFlags is held as Nullable&lt;int&gt;, so any integer is stored as given;
        /// nothing here restricts it to a set of values.
        /// </summary>
        private Nullable<int> _dontDeleteUntilBackUpExchStore;
        private Nullable<int> _keepDeletedItemsUptoNoOfDays;
        private Nullable<int> _maximumRecipents;
        private string _forwardMailsTo;
        private Nullable<bool> _deliverToForwardAddrAndMainMailbox;

        [DirectoryProperty("mDBUseDefaults")]
        public Nullable<bool> UseDefaultStorageLimits { get { return _useDefaultStorageLimits; } set { _useDefaultStorageLimits = value; NotifyPropertyChanged("mDBUseDefaults", !value.HasValue); } }
        [DirectoryProperty("mDBStorageQuota")]
        public Nullable<int> WarningStorageLimit { get { return _warningStorageLimit; } set { _warningStorageLimit = value; NotifyPropertyChanged("mDBStorageQuota", !value.HasValue); } }
        [DirectoryProperty("mDBOverQuotaLimit")]
        public Nullable<int> SendingStorageLimit { get { return _sendingStorageLimit; } set { _sendingStorageLimit = value; NotifyPropertyChanged("mDBOverQuotaLimit", !value.HasValue); } }
        [DirectoryProperty("mDBOverHardQuotaLimit")]
        public Nullable<int> SendingReceiveStorageLimit { get { return _sendingReceiveStorageLimit; } set { _sendingReceiveStorageLimit = value; NotifyPropertyChanged("mDBOverHardQuotaLimit", !value.HasValue); } }
        [DirectoryProperty("deletedItemFlags")]
        public Nullable<int> DontDeleteUntilBackUpExchStore { get { return _dontDeleteUntilBackUpExchStore; } set { _dontDeleteUntilBackUpExchStore = value; NotifyPropertyChanged("deletedItemFlags", !value.HasValue); } }
        [DirectoryProperty("garbageCollPeriod")]
        public Nullable<int> KeepDeletedItemsUptoNoOfDays { get { return _keepDeletedItemsUptoNoOfDays; } set { _keepDeletedItemsUptoNoOfDays = value; NotifyPropertyChanged("garbageCollPeriod", !value.HasValue); } }
        [DirectoryProperty("msExchRecipLimit")]
        public Nullable<int> MaximumRecipents { get { return _maximumRecipents; } set { _maximumRecipents = value; NotifyPropertyChanged("msExchRecipLimit", !value.HasValue); } }
        /// <summary>
        /// altRecipient and deliverAndRedirect are set separately. With a forward address set and
        /// DeliverToForwardAddrAndMainMailbox left unset, the second property's flag is true,
        /// meaning no value was given.
        /// </summary>
        [DirectoryProperty("altRecipient")]
        public string ForwardMailsTo { get { return _forwardMailsTo; } set { _forwardMailsTo = value; NotifyPropertyChanged("altRecipient", null == value); } }
        [DirectoryProperty("deliverAndRedirect")]
        public Nullable<bool> DeliverToForwardAddrAndMainMailbox { get { return _deliverToForwardAddrAndMainMailbox; } set { _deliverToForwardAddrAndMainMailbox = value; NotifyPropertyChanged("deliverAndRedirect", !value.HasValue); } }

        /// <summary>
        /// The deleted item retention choice; 0 keeps the mailbox store's defaults.
        /// </summary>
        public Nullable<int> DeletedItemsRetention { get; set; }
        #endregion
    }
}
