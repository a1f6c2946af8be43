/*
 * Maps a user entry's message size limits and sender restrictions. The sizes and the
 * authentication switch are nullable, so having no value, not zero or false, is what sets the flag
 * passed to NotifyPropertyChanged. GroupExchangeMail maps the same attributes, but there
 * delivContLength is a string.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Message size limits and delivery restrictions of a user's mailbox.
    /// </summary>
    [DirectoryType("User")]
    public class UserExchMailFlowSettings : EntryObject
    {
        #region Properties
        private Nullable<int> _sendingMessageSize;
        private Nullable<int> _receivingMessageSize;
        private Nullable<bool> _acceptMsgsFromAuthUsersOnly;
        /// <summary>
        /// authOrig and unauthOrig each hold their own list. A null array sets the flag, an empty
        /// array does not, and nothing here checks that the two lists differ.
        /// </summary>
        private object[] _acceptMsgsOnlyFrom;
        private object[] _acceptMsgsExceptFrom;

        [DirectoryProperty("submissionContLength")]
        public Nullable<int> SendingMessageSize { get { return _sendingMessageSize; } set { _sendingMessageSize = value; NotifyPropertyChanged("submissionContLength", !value.HasValue); } }
        [DirectoryProperty("delivContLength")]
        public Nullable<int> ReceivingMessageSize { get { return _receivingMessageSize; } set { _receivingMessageSize = value; NotifyPropertyChanged("delivContLength", !value.HasValue); } }
        [DirectoryProperty("msExchRequireAuthToSendTo")]
        public Nullable<bool> AcceptMsgsFromAuthUsersOnly { get { return _acceptMsgsFromAuthUsersOnly; } set { _acceptMsgsFromAuthUsersOnly = value; NotifyPropertyChanged("msExchRequireAuthToSendTo", !value.HasValue); } }
        [DirectoryProperty("authOrig")]
        public object[] AcceptMsgsOnlyFrom { get { return _acceptMsgsOnlyFrom; } set { _acceptMsgsOnlyFrom = value; NotifyPropertyChanged("authOrig", null == value); } }
        [DirectoryProperty("unauthOrig")]
        public object[] AcceptMsgsExceptFrom { get { return _acceptMsgsExceptFrom; } set { _acceptMsgsExceptFrom = value; NotifyPropertyChanged("unauthOrig", null == value); } }
        #endregion
    }
}
