// Stand-in for the search criteria of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: conditions on GPOs and backups.
using System;
using System.Collections.Generic;

namespace GPMGMTLib
{
    /// <summary>
    /// Conditions that all must hold; none matches everything.
    /// </summary>
    public class GPMSearchCriteria
    {
        private readonly List<string> gpoIds = new List<string>();

        /// <summary>
        /// Adds a condition: the GPO id equals the value ("{GUID}", braces optional).
        /// </summary>
        public void Add(GPMSearchProperty searchProperty, GPMSearchOperation searchOperation, object value)
        {
            gpoIds.Add(Id(Convert.ToString(value)));
        }

        /// <summary>
        /// Whether a GPO id meets the conditions.
        /// </summary>
        internal bool Matches(string gpoId)
        {
            return gpoIds.TrueForAll(id => id.Equals(Id(gpoId), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A GUID in braces.
        /// </summary>
        internal static string Id(string guid)
        {
            return "{" + guid.Trim('{', '}') + "}";
        }
    }
}
