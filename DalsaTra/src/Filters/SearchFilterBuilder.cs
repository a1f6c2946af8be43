using System.Text;
using DalsaTra.Attributes;

namespace DalsaTra.Filters
{
    /// <summary>
    /// Builds an LDAP filter for objects of the entity T: its object class (DirectoryType) and
    /// every condition added, all of which must hold.
    /// </summary>
    public class SearchFilterBuilder<T>
    {
        private readonly StringBuilder conditions = new StringBuilder();

        /// <summary>
        /// Adds "(attribute=value)", or "(value)" for FilterOperator.None.
        /// </summary>
        public void AddAttribute(string attribute, FilterOperator filterOperator, string value)
        {
            conditions.Append("(").Append(filterOperator == FilterOperator.None ? value : attribute + "=" + value).Append(")");
        }

        /// <summary>
        /// The filter, e.g. "(&amp;(objectClass=classSchema)(objectcategory=classSchema))".
        /// </summary>
        public string GetSearchFilter()
        {
            object[] types = typeof(T).GetCustomAttributes(typeof(DirectoryTypeAttribute), true);
            string objectClass = types.Length == 0 ? "" : "(objectClass=" + ((DirectoryTypeAttribute)types[0]).Name + ")";
            return "(&" + objectClass + conditions + ")";
        }
    }
}
