using System.Collections.Generic;
using System.DirectoryServices;
using System.Reflection;

namespace DalsaTra.ActiveDirectory.Utils
{
    /// <summary>
    /// Maps a search result to a report object: MappedProperties names, per attribute (lower case),
    /// the property of the object that takes its values.
    /// </summary>
    public class ReportObjectResultMapper : DalsaTra.Utils.ResultMapper
    {
        public Dictionary<string, string> MappedProperties { get; set; }

        protected override void MapProperty(object mappedObject, PropertyInfo property, SearchResult result)
        {
            foreach (KeyValuePair<string, string> mapping in MappedProperties)
            {
                if (mapping.Value == property.Name)
                {
                    SetValue(mappedObject, property, result.Properties[mapping.Key]);
                }
            }
        }
    }
}
