using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace DalsaTra.ActiveDirectory.Utils
{
    /// <summary>
    /// The table mapper for directory results: objectGUID and objectSid values as their usual
    /// text (a dashed Guid, "S-1-5-..."); the computed report columns "ouname" (the DN of the
    /// object's container, from distinguishedname) and "no_of_days_login" (whole days since the
    /// lastlogon time, empty when there is none).
    /// </summary>
    public class ResultTableMapper : DalsaTra.Utils.ResultTableMapper
    {
        protected override object AdditionalValue(string key, string attribute, ResultPropertyValueCollection values)
        {
            if (key == "ouname")
            {
                return Regex.Replace(values[0].ToString(), @"^(?:\\.|[^,])*,", string.Empty);
            }
            if (key == "no_of_days_login")
            {
                long fileTime = Convert.ToInt64(values[0]);
                return fileTime > 0 ? (object)(DateTime.UtcNow - DateTime.FromFileTimeUtc(fileTime)).Days : DBNull.Value;
            }
            return base.AdditionalValue(key, attribute, values);
        }

        protected override string Text(string attribute, object value)
        {
            if (attribute.Equals("objectguid", StringComparison.OrdinalIgnoreCase))
            {
                return new Guid((byte[])value).ToString();
            }
            if (attribute.Equals("objectsid", StringComparison.OrdinalIgnoreCase))
            {
                return new SecurityIdentifier((byte[])value, 0).Value;
            }
            return base.Text(attribute, value);
        }
    }
}
