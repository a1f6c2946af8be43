using System.Collections.Generic;

namespace DalsaTra.Filters
{
    /// <summary>
    /// Builds a directory path from its parts, leaf first: CN=IP, then CN=Inter-Site Transports ...
    /// gives "CN=IP,CN=Inter-Site Transports,...". A part with FilterOperator.None is taken as it
    /// is, e.g. "RootDSE" or a whole DN.
    /// </summary>
    public class EntryPathBuilder
    {
        private readonly List<string> parts = new List<string>();

        /// <summary>
        /// Appends a part below which the parts added before it lie.
        /// </summary>
        public void AddAttribute(string attribute, FilterOperator filterOperator, string value)
        {
            parts.Add(filterOperator == FilterOperator.None ? value : attribute + "=" + value);
        }

        /// <summary>
        /// The path, e.g. "CN=Schema,CN=Configuration".
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", parts);
        }
    }
}
