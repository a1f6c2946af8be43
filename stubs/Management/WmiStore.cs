// Part of the WMI stand-in (stubs/Management): the data file that holds each computer's WMI instances.
// Path: appSetting WmiDataFile of the running program (relative to its base directory), else wmi.xml beside it.
// <Wmi><Computer Name="DC1" Aliases="127.0.0.1 localhost"> holds one element per instance, named by its class:
// scalar properties as attributes (arrays of numbers comma-separated), strings with line breaks as child text,
// string arrays as <Prop><v>..</v></Prop>, embedded objects as <Prop><Class .../></Prop>; <Registry> holds
// StdRegProv's keys. The file is re-read when it changed and written back after every changing method.
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// Loads, searches and saves the WMI data file.
    /// </summary>
    internal static class WmiStore
    {
        /// <summary>
        /// Lock held by every read and change of the data.
        /// </summary>
        internal static readonly object Sync = new object();

        private static XmlDocument document;
        private static string loadedPath;
        private static DateTime loadedTime;

        /// <summary>
        /// The data file, loaded again when it changed on disk.
        /// </summary>
        internal static XmlDocument Document
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["WmiDataFile"];
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(setting) ? "wmi.xml" : setting);
                DateTime time = File.GetLastWriteTimeUtc(path);
                if (document == null || path != loadedPath || time != loadedTime)
                {
                    XmlDocument loaded = new XmlDocument();
                    loaded.Load(path);
                    document = loaded;
                    loadedPath = path;
                    loadedTime = time;
                }
                return document;
            }
        }

        /// <summary>
        /// Writes the data back to the file.
        /// </summary>
        internal static void Save()
        {
            using (XmlWriter writer = XmlWriter.Create(loadedPath, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                document.Save(writer);
            }
            loadedTime = File.GetLastWriteTimeUtc(loadedPath);
        }

        /// <summary>
        /// The computer of that name or alias ("." and this machine's name: the one aliased localhost), or null.
        /// </summary>
        internal static XmlElement FindComputer(string server)
        {
            if (string.IsNullOrEmpty(server) || server == ".")
            {
                server = Environment.MachineName;
            }
            return Named(server) ?? (server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? Named("localhost") : null);
        }

        /// <summary>
        /// The instances of a class and of its subclasses on a computer.
        /// </summary>
        internal static List<XmlElement> Instances(XmlElement computer, WmiClass cls)
        {
            return computer.ChildNodes.OfType<XmlElement>().Where(e =>
            {
                WmiClass c = WmiClass.Find(e.LocalName);
                return c != null && (c == cls || c.Parent == cls.Name);
            }).ToList();
        }

        /// <summary>
        /// The instance of a class whose keys have the given values (compared ignoring case), or null.
        /// </summary>
        internal static XmlElement FindInstance(XmlElement computer, WmiClass cls, Func<string, object> key)
        {
            return Instances(computer, cls).FirstOrDefault(e => cls.Keys.All(k =>
                string.Equals(Get(e, k), Text(key(k)), StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A new, empty instance element of a class on a computer.
        /// </summary>
        internal static XmlElement Add(XmlElement computer, string className)
        {
            return (XmlElement)computer.AppendChild(computer.OwnerDocument.CreateElement(className));
        }

        /// <summary>
        /// A scalar property of an instance element as stored, or null.
        /// </summary>
        internal static string Get(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        /// <summary>
        /// The WMI object of an instance element.
        /// </summary>
        internal static ManagementObject ToObject(XmlElement element, ManagementScope scope)
        {
            ManagementObject result = new ManagementObject(scope, WmiClass.Find(element.LocalName));
            Read(element, result);
            if (result.ClassName == "CIM_DataFile" || result.ClassName == "Win32_Directory")
            {
                FileMethods.Fill(result, ((XmlElement)element.ParentNode).GetAttribute("Name"));
            }
            return result;
        }

        /// <summary>
        /// Reads an element's property values into an object of its class.
        /// </summary>
        internal static void Read(XmlElement element, ManagementBaseObject target)
        {
            foreach (PropertyData p in target.Properties.Items)
            {
                p.Value = ReadProperty(element, p.Name, p.Type);
            }
        }

        /// <summary>
        /// A stored property value (text, text array or embedded objects), or null.
        /// </summary>
        internal static object ReadProperty(XmlElement element, string name, string type)
        {
            XmlAttribute attribute = element.Attributes[name];
            if (attribute != null)
            {
                return type.EndsWith("[]") ? (object)attribute.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : attribute.Value;
            }
            XmlElement child = element[name];
            if (child == null)
            {
                return null;
            }
            if (type == "o" || type == "o[]")
            {
                ManagementBaseObject[] objects = child.ChildNodes.OfType<XmlElement>().Select(e =>
                {
                    ManagementBaseObject o = WmiClass.Find(e.LocalName).NewObject();
                    Read(e, o);
                    return o;
                }).ToArray();
                return type == "o[]" ? (object)objects : objects.FirstOrDefault();
            }
            if (type.EndsWith("[]"))
            {
                return child.SelectNodes("v").Cast<XmlNode>().Select(v => Windows(v.InnerText)).ToArray();
            }
            return Windows(child.InnerText);
        }

        /// <summary>
        /// Stores a property value in an element (removes it when null).
        /// </summary>
        internal static void WriteProperty(XmlElement element, string name, string type, object value)
        {
            element.RemoveAttribute(name);
            if (element[name] != null)
            {
                element.RemoveChild(element[name]);
            }
            if (value == null)
            {
                return;
            }
            XmlDocument doc = element.OwnerDocument;
            if (type == "o" || type == "o[]" || type == "s[]" || (type == "s" && value.ToString().Contains("\n")))
            {
                XmlElement child = (XmlElement)element.AppendChild(doc.CreateElement(name));
                if (type == "s")
                {
                    child.InnerText = value.ToString().Replace("\r\n", "\n");
                }
                else if (type == "s[]")
                {
                    foreach (object v in (IEnumerable)value)
                    {
                        child.AppendChild(doc.CreateElement("v")).InnerText = Text(v);
                    }
                }
                else
                {
                    foreach (ManagementBaseObject o in type == "o" ? new[] { (ManagementBaseObject)value } : (ManagementBaseObject[])value)
                    {
                        XmlElement e = (XmlElement)child.AppendChild(doc.CreateElement(o.ClassName));
                        foreach (PropertyData p in o.Properties.Items)
                        {
                            WriteProperty(e, p.Name, p.Type, p.Value);
                        }
                    }
                }
            }
            else
            {
                element.SetAttribute(name, Text(value));
            }
        }

        /// <summary>
        /// Invariant text of a value; arrays comma-separated.
        /// </summary>
        internal static string Text(object value)
        {
            if (value is IEnumerable && !(value is string))
            {
                return string.Join(",", ((IEnumerable)value).Cast<object>().Select(Text));
            }
            return value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value == null ? null : value.ToString();
        }

        private static XmlElement Named(string name)
        {
            return Document.DocumentElement.SelectNodes("Computer").Cast<XmlElement>().FirstOrDefault(c =>
                (c.GetAttribute("Name") + " " + c.GetAttribute("Aliases")).Split(' ', ';').Any(a => a.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }

        private static string Windows(string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }
    }
}
