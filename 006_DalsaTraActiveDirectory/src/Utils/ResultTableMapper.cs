using System;
using System.Security.Principal;

namespace DalsaTra.ActiveDirectory.Utils
{
    /// <summary>
    /// The table mapper for directory results: objectGUID and objectSid values as their usual
    /// text (a dashed Guid, "S-1-5-...").
    /// </summary>
    public class ResultTableMapper : DalsaTra.Utils.ResultTableMapper
    {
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
