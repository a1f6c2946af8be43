/*
 * Holds fixed lookups for the reports. The layouts built by Columns map each attribute name, by
 * position, to the ReportObject property that carries it. The lst dictionaries and the date and
 * object-type lists map the text shown in a filter to the value it passes on. Static fields are
 * built once and shared by every caller, while the methods build a fresh dictionary on each call.
 */
using System;
using System.Collections.Generic;

namespace MireVo.Reports.ReportBase.Utils
{
    /// <summary>
    /// The fixed layouts of the special reports (attribute, column) and the values of the report
    /// filter controls (text, value).
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The computed report attributes and the directory attribute each is made from.
        /// </summary>
        public static readonly Dictionary<string, string> AdditionalAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ouname", "distinguishedname" }, { "expirationtime", "pwdlastset" }, { "no_of_days_login", "lastlogon" }
        };

        /// <summary>
        /// role goes to Column1 and roleowner to Column2. Unlike AdditionalAttributes, these
        /// dictionaries use the default case-sensitive comparer, so a lookup of "Role" misses.
        /// </summary>
        public static readonly Dictionary<string, string> FSMOAttributes = Columns("role", "roleowner");

        /// <summary>
        /// The six attributes fill Column1 to Column6 in order, with inherited last.
        /// </summary>
        public static readonly Dictionary<string, string> AllPermissionsOfGroupAttributes = Columns("objectname", "distinguishedname", "trustee", "permissions", "acetype", "inherited");

        /// <summary>
        /// Text and value are identical here, so the filter passes the shown word itself.
        /// </summary>
        public static readonly Dictionary<string, string> lstgrouptype = new Dictionary<string, string> { { "Security", "Security" }, { "Distribution", "Distribution" } };

        /// <summary>
        /// The values are the scope bits that ConvertGroupToDS tests (4 domain local, 2 global, 8
        /// universal), kept as strings.
        /// </summary>
        public static readonly Dictionary<string, string> lstgroupScope = new Dictionary<string, string> { { "Domain Local", "4" }, { "Global", "2" }, { "Universal", "8" } };

        public static readonly Dictionary<string, string> lstClassType = new Dictionary<string, string> { { "Structural", "1" }, { "Abstract", "2" }, { "Auxiliary", "3" } };

        public static readonly Dictionary<string, string> lstAttributeType = new Dictionary<string, string> { { "Mandatory", "Mandatory" }, { "Optional", "Optional" }, { "CustomAttribute", "CustomAttribute" } };

        public static readonly Dictionary<string, string> lstClassAttr = new Dictionary<string, string> { { "User", "user" }, { "Group", "group" }, { "Computer", "computer" }, { "Contact", "contact" }, { "Organizational Unit", "organizationalUnit" } };

        public static readonly Dictionary<string, string> UserCreationdateAttributes = new Dictionary<string, string> { { "Created Date", "whenCreated" }, { "Modified Date", "whenChanged" } };

        /// <summary>
        /// The values are day counts as strings, with "0" for today.
        /// </summary>
        public static readonly Dictionary<string, string> DateRangeOptions = new Dictionary<string, string> { { "Today", "0" }, { "Last 7 Days", "7" }, { "Last 30 Days", "30" }, { "Last 90 Days", "90" } };

        /// <summary>
        /// Holds the same pairs as lstClassAttr, but as a separate instance.
        /// </summary>
        public static readonly Dictionary<string, string> Objectypes = new Dictionary<string, string> { { "User", "user" }, { "Group", "group" }, { "Computer", "computer" }, { "Contact", "contact" }, { "Organizational Unit", "organizationalUnit" } };

        /// <summary>
        /// Because a new dictionary is returned, a caller may change its copy without affecting the
        /// next report.
        /// </summary>
        public static Dictionary<string, string> AttributesofMandAndOptAttributes()
        {
            return Columns("name", "type", "description", "domainname");
        }

        public static Dictionary<string, string> AttributesofCustomAttributes()
        {
            return Columns("name", "type", "description", "domainname");
        }

        public static Dictionary<string, string> AttributesOfACL()
        {
            return Columns("name", "trustee", "permissions", "acetype", "inherited");
        }

        public static Dictionary<string, string> LogONHistory()
        {
            return Columns("username", "logontime", "computername", "domainname");
        }

        public static Dictionary<string, string> IEDetails()
        {
            return Columns("computername", "version", "domainname");
        }

        public static Dictionary<string, string> JavaDetails()
        {
            return Columns("computername", "version", "domainname");
        }

        public static Dictionary<string, string> ListofAppsPatches()
        {
            return Columns("computername", "name", "version", "vendor", "domainname");
        }

        public static Dictionary<string, string> ListofAppsPatchesDtls()
        {
            return Columns("computername", "name", "version", "vendor", "installdate", "domainname");
        }

        /// <summary>
        /// The attributes in the columns Column1, Column2 ... in order.
        /// </summary>
        private static Dictionary<string, string> Columns(params string[] attributes)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            for (int i = 0; i < attributes.Length; i++)
            {
                // Add throws on a repeated attribute name, so each layout must list distinct
                // names; the first name gets Column1.
                columns.Add(attributes[i], "Column" + (i + 1));
            }
            return columns;
        }
    }
}
