/*
 * Maps the address attributes of a user entry. Each setter stores the value and then calls
 * NotifyPropertyChanged with the attribute name and a flag that is true when the value is null,
 * or, for CountryCode, when it has no value. The class is marked with the type name User,
 * capitalised, unlike the user on User itself.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Address tab of a user.
    /// </summary>
    [DirectoryType("User")]
    public class UserAddress : EntryObject
    {
        #region Properties
        private string _streetAddress;
        private string _postBox;
        private string _city;
        private string _state;
        private string _zipOrPostalCode;
        private string _countryName;
        private string _countryId;
        /// <summary>
        /// Setting 0 passes a false flag, because only a missing value sets it; setting null passes
        /// true, so 0 and unset stay distinct.
        /// </summary>
        private Nullable<int> _countryCode;

        [DirectoryProperty("streetAddress")]
        public string StreetAddress { get { return _streetAddress; } set { _streetAddress = value; NotifyPropertyChanged("streetAddress", null == value); } }
        [DirectoryProperty("postOfficeBox")]
        public string PostBox { get { return _postBox; } set { _postBox = value; NotifyPropertyChanged("postOfficeBox", null == value); } }
        [DirectoryProperty("l")]
        public string City { get { return _city; } set { _city = value; NotifyPropertyChanged("l", null == value); } }
        [DirectoryProperty("st")]
        public string State { get { return _state; } set { _state = value; NotifyPropertyChanged("st", null == value); } }
        [DirectoryProperty("postalCode")]
        public string ZIPorPostalCode { get { return _zipOrPostalCode; } set { _zipOrPostalCode = value; NotifyPropertyChanged("postalCode", null == value); } }
        /// <summary>
        /// co, c and countryCode are three separate attributes set through three properties;
        /// nothing here keeps the name, the letter code and the number in step.
        /// </summary>
        [DirectoryProperty("co")]
        public string CountryName { get { return _countryName; } set { _countryName = value; NotifyPropertyChanged("co", null == value); } }
        /// <summary>
        /// The two-letter country code (c).
        /// </summary>
        [DirectoryProperty("c")]
        public string CountryId { get { return _countryId; } set { _countryId = value; NotifyPropertyChanged("c", null == value); } }
        /// <summary>
        /// The numeric country code (countryCode); 0 when none.
        /// </summary>
        [DirectoryProperty("countryCode")]
        public Nullable<int> CountryCode { get { return _countryCode; } set { _countryCode = value; NotifyPropertyChanged("countryCode", !value.HasValue); } }
        #endregion
    }
}
