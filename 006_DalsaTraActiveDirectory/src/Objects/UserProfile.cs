/*
 * Maps the profile attributes of a User directory object onto properties: profile path, logon
 * script, home drive and home directory. Each setter stores the value, then calls
 * NotifyPropertyChanged with the directory attribute name and a flag that is true when the value
 * is null. Property and attribute names can differ.
 */
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Utils;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("User")]
    public class UserProfile : EntryObject
    {
       private string _profilePath;
      
       private string _logonScript;

       private string _homeDrive;

       private string _homeDirectory;

       [DirectoryProperty("profilePath")]
       public string ProfilePath
       {
           get { return _profilePath; }
           set
           {
               _profilePath = value;
               NotifyPropertyChanged("profilePath", (null == value));
           }
       }

       /// <summary>
       /// The property is called LogonScript, but the attribute it maps to and reports is
       /// scriptPath.
       /// </summary>
       [DirectoryProperty("scriptPath")]
       public string LogonScript
       {
           get { return _logonScript; }
           set
           {
               _logonScript = value;
               NotifyPropertyChanged("scriptPath", (null == value));
           }
       }

       [DirectoryProperty("homeDrive")]
       public string HomeDrive
       {
           get { return _homeDrive; }
           set
           {
               _homeDrive = value;
               NotifyPropertyChanged("homeDrive", (null == value));
           }
       }

       [DirectoryProperty("homeDirectory")]
       public string HomeDirectory
       {
           get { return _homeDirectory; }
           set
           {
               _homeDirectory = value;
               NotifyPropertyChanged("homeDirectory", (null == value));
           }
       }
    }
}
