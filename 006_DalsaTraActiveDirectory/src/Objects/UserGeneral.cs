/*
 * Maps two User attributes, msCOM-UserPartitionSetLink and logonHours, onto properties. Each
 * setter stores the value and reports the attribute name to NotifyPropertyChanged, along with
 * whether the new value is null.
 */
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Utils;


namespace DalsaTra.ActiveDirectory.Objects
{
   [DirectoryType("User")]
   public class UserGeneral : EntryObject
    {
       private object _userPartitionSetLink;
       private byte[] _logonHours;

       #region "Properties"

       [DirectoryProperty("msCOM-UserPartitionSetLink")]
       public object UserPartitionSetLink
       {
           get { return _userPartitionSetLink; }
           set
           {
               _userPartitionSetLink = value;
               NotifyPropertyChanged("msCOM-UserPartitionSetLink", (null == value));
           }
       }

       [DirectoryProperty("logonHours")]
       public byte[] UserLogonHours
       {
           get { return _logonHours; }
           set
           {
               _logonHours = value;
               NotifyPropertyChanged("logonHours", (null == value));
           }
       }


       #endregion
       

    }
}
