/*
 * Holds the organization attributes of a directory user: title, department, manager and company.
 * Each setter stores the value and then calls NotifyPropertyChanged with the directory attribute
 * name and a flag that is true when the value was set to null.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Organization tab of a user.
    /// </summary>
    [DirectoryType("User")]
    public class UserOrganization : EntryObject
    {
        #region Properties
        private string _title;
        private string _department;
        private string _manager;
        private string _company;

        /// <summary>
        /// Each setter repeats its DirectoryProperty name by hand, so the attribute and the
        /// notification name must be changed together.
        /// </summary>
        [DirectoryProperty("title")]
        public string Title { get { return _title; } set { _title = value; NotifyPropertyChanged("title", null == value); } }
        [DirectoryProperty("department")]
        public string Department { get { return _department; } set { _department = value; NotifyPropertyChanged("department", null == value); } }
        [DirectoryProperty("manager")]
        public string Manager { get { return _manager; } set { _manager = value; NotifyPropertyChanged("manager", null == value); } }
        [DirectoryProperty("company")]
        public string Company { get { return _company; } set { _company = value; NotifyPropertyChanged("company", null == value); } }
        #endregion
    }
}
