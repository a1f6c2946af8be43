/*
 * Directory entity of the "User" type that carries a PowerShell script's file name, path and
 * content. All three are plain get/set properties without any directory property attribute.
 */
using DalsaTra.ActiveDirectory.Attributes;
using System.DirectoryServices;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("User")]
    public class UserPowerShell : EntryObject
    {

        #region ctor
        public UserPowerShell()
        { }

        private string _fileName;
        private string _filePath;
        private string _psFileContent;

        public string PSFileName { get { return _fileName; } set { _fileName = value; } }
        public string PSFilePath { get { return _filePath; } set { _filePath = value; } }
        public string PSFileContent { get { return _psFileContent; } set { _psFileContent = value; } }
        #endregion
    }
}
