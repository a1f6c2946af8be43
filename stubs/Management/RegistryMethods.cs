// Part of the WMI stand-in (stubs/Management): StdRegProv (root\default) Get/Set String, DWORD and MultiString
// values on a computer's <Registry><Key Path="HKLM\..."><Value Name=".." Type="DWORD">1</Value></Key> (MultiString:
// <v> children). As on
// Windows: a missing key gives 2, a missing value 1, a value of another type 2147749893 (type mismatch); Set
// needs an existing key (a key exists when listed or when a listed key lies below it).
using System.Linq;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// StdRegProv methods on the data file.
    /// </summary>
    internal static class RegistryMethods
    {
        /// <summary>
        /// Runs Get{Type}Value or Set{Type}Value; returns the method's ReturnValue.
        /// </summary>
        internal static uint Invoke(XmlElement computer, string method, ManagementBaseObject input, ManagementBaseObject output)
        {
            string kind = method.Substring(3, method.Length - 8);
            string parameter = kind == "DWORD" ? "uValue" : "sValue";
            string[] hives = { "HKCR", "HKCU", "HKLM", "HKU", null, "HKCC" };
            uint root = (uint)(input["hDefKey"] ?? 0x80000002u) - 0x80000000u;
            if (root >= hives.Length || hives[root] == null)
            {
                return 6;
            }
            string path = (hives[root] + "\\" + ((string)input["sSubKeyName"] ?? string.Empty).Trim('\\')).TrimEnd('\\');
            XmlElement registry = computer["Registry"] ?? (XmlElement)computer.AppendChild(computer.OwnerDocument.CreateElement("Registry"));
            XmlElement[] keys = registry.ChildNodes.OfType<XmlElement>().ToArray();
            XmlElement key = keys.FirstOrDefault(k => k.GetAttribute("Path").Equals(path, StringComparison.OrdinalIgnoreCase));
            if (key == null)
            {
                if (path.Contains("\\") && !keys.Any(k => k.GetAttribute("Path").StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)))
                {
                    return 2;
                }
                key = (XmlElement)registry.AppendChild(computer.OwnerDocument.CreateElement("Key"));
                key.SetAttribute("Path", path);
            }
            string name = (string)input["sValueName"] ?? string.Empty;
            XmlElement value = key.ChildNodes.OfType<XmlElement>().FirstOrDefault(v => v.GetAttribute("Name").Equals(name, StringComparison.OrdinalIgnoreCase));
            if (method.StartsWith("Get"))
            {
                if (value == null)
                {
                    return 1;
                }
                if (value.GetAttribute("Type") != kind)
                {
                    return 2147749893;
                }
                output[parameter] = kind == "MultiString" ? (object)value.SelectNodes("v").Cast<XmlNode>().Select(v => v.InnerText).ToArray() : value.InnerText;
                return 0;
            }
            if (input[parameter] == null)
            {
                return 2147749896;
            }
            if (value != null)
            {
                key.RemoveChild(value);
            }
            value = (XmlElement)key.AppendChild(computer.OwnerDocument.CreateElement("Value"));
            value.SetAttribute("Name", name);
            value.SetAttribute("Type", kind);
            if (kind == "MultiString")
            {
                foreach (string line in (string[])input[parameter])
                {
                    value.AppendChild(computer.OwnerDocument.CreateElement("v")).InnerText = line;
                }
            }
            else
            {
                value.InnerText = WmiStore.Text(input[parameter]);
            }
            return 0;
        }
    }
}
