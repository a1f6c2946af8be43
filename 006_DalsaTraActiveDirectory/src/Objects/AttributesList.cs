/*
 * Holds one schema attribute's name and GUID as a plain data object; it inherits from EntryObject
 * and adds no logic to either property.
 */
using System;

namespace DalsaTra.ActiveDirectory.Objects
{
    public class AttributesList : EntryObject
    {
        #region Properties

        private String _name;
        private Guid _guid;

        /// <summary>
        /// Schema attribute name
        /// </summary>
        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Schema attribute Guid
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        #endregion
    }
}
