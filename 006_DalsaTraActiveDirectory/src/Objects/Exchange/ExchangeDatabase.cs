/*
 * Holds an Exchange database's GUID, as text, and its name. Neither property has a directory
 * attribute, and neither setter calls NotifyPropertyChanged.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects.Exchange
{
    [DirectoryType("ExchangeDatabase")]
    public class ExchangeDatabase: EntryObject
    {
        private string _guid;
        public string Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }
}
