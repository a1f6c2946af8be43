// Part of the WMI stand-in (stubs/Management): the definitions of the WMI classes that the code uses, as
// documented for Windows (property CIM types, keys, method parameters), and the CIM type conversions.
// Types: s string, dt DMTF datetime (a string), b boolean, u8/u16/u32/u64 unsigned, o embedded object,
// a trailing [] an array.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// One WMI class: namespace, keys, typed properties and methods.
    /// </summary>
    internal sealed class WmiClass
    {
        /// <summary>
        /// WMI's Win32_UserAccount has properties of its own, such as Disabled, FullName, Lockout
        /// and PasswordRequired. Here both subclasses carry only the Win32_Account list.
        /// </summary>
        private const string Account = "|Domain,Name|Caption Description Domain LocalAccount:b Name SID SIDType:u8 Status";
        /// <summary>
        /// WMI's CIM_DataFile and Win32_Directory also offer methods such as TakeOwnerShip,
        /// ChangeSecurityPermissions, Compress and Uncompress. Only Copy, Rename and Delete are
        /// defined here.
        /// </summary>
        private const string File = "|Name|AccessMask:u32 Archive:b Caption Compressed:b CreationDate:dt CSName Description Drive"
            + " EightDotThreeFileName Encrypted:b Extension FileName FileSize:u64 FileType FSName Hidden:b InstallDate:dt"
            + " LastAccessed:dt LastModified:dt Name Path Readable:b Status System:b Writeable:b|Copy(FileName) Rename(FileName) Delete()";
        private const string RegKey = "hDefKey:u32 sSubKeyName sValueName";

        /// <summary>
        /// Most classes here hold only part of what WMI defines. Win32_Process lacks properties
        /// such as ExecutablePath and ParentProcessId and the Terminate and GetOwner methods,
        /// Win32_Service lacks Delete and ChangeStartMode, and Win32_GroupUser's components are
        /// plain strings rather than object references. Only the two account subclasses name a
        /// parent, though in WMI other classes here also derive from other classes, such as
        /// Win32_Process from CIM_Process and Win32_Directory from CIM_Directory.
        /// </summary>
        private static readonly string[] Definitions =
        {
            "Win32_NTLogEvent|Logfile,RecordNumber|Category:u16 CategoryString ComputerName Data:u8[] EventCode:u16 EventIdentifier:u32"
                + " EventType:u8 InsertionStrings:s[] Logfile Message RecordNumber:u32 SourceName TimeGenerated:dt TimeWritten:dt Type User",
            "Win32_Share|Name|AccessMask:u32 AllowMaximum:b Caption Description InstallDate:dt MaximumAllowed:u32 Name Path Status Type:u32"
                + "|Create(Path Name Type:u32 MaximumAllowed:u32 Description Password Access:o) Delete()",
            "Win32_LogicalShareSecuritySetting|Name|Caption ControlFlags:u32 Description Name SettingID"
                + "|GetSecurityDescriptor(>Descriptor:o) SetSecurityDescriptor(Descriptor:o)",
            "Win32_LogicalFileSecuritySetting|Path|Caption ControlFlags:u32 Description OwnerPermissions:b Path SettingID"
                + "|GetSecurityDescriptor(>Descriptor:o)",
            "Win32_SecurityDescriptor||ControlFlags:u32 DACL:o[] Group:o Owner:o SACL:o[] TIME_CREATED:u64",
            "Win32_ACE||AccessMask:u32 AceFlags:u32 AceType:u32 GuidInheritedObjectType GuidObjectType TIME_CREATED:u64 Trustee:o",
            "Win32_Trustee||Domain Name SID:u8[] SidLength:u32 SIDString TIME_CREATED:u64",
            "Win32_Service|Name|AcceptPause:b AcceptStop:b Caption Description DesktopInteract:b DisplayName ErrorControl InstallDate:dt"
                + " Name PathName ProcessId:u32 ServiceType Started:b StartMode StartName State Status SystemName"
                + "|StartService() StopService() PauseService() ResumeService() Change(DisplayName PathName ServiceType:u8 ErrorControl:u8"
                + " StartMode DesktopInteract:b StartName StartPassword LoadOrderGroup LoadOrderGroupDependencies:s[] ServiceDependencies:s[])",
            "Win32_Printer|DeviceID|Caption Default:b DeviceID DriverName ExtendedPrinterStatus:u16 Location Name PortName PrinterStatus:u16"
                + " Shared:b ShareName Status SystemName WorkOffline:b|Pause() Resume() CancelAllJobs() PrintTestPage() Reset() SetDefaultPrinter()",
            "Win32_PrintJob|Name|Document DriverName HostPrintQueue JobId:u32 JobStatus Name Owner Status TimeSubmitted:dt TotalPages:u32",
            "CIM_DataFile" + File,
            "Win32_Directory" + File,
            "Win32_Product|IdentifyingNumber,Name,Version|Caption Description IdentifyingNumber InstallDate InstallLocation Name Vendor Version",
            "Win32_Process|Handle|CommandLine Handle Name ProcessId:u32|Create(CommandLine CurrentDirectory ProcessStartupInformation:o>ProcessId:u32)",
            "Win32_Account" + Account,
            "Win32_UserAccount:Win32_Account" + Account,
            "Win32_Group:Win32_Account" + Account,
            "Win32_GroupUser|GroupComponent,PartComponent|GroupComponent PartComponent",
            "Win32_SID|SID|AccountName BinaryRepresentation:u8[] ReferencedDomainName SID SidLength:u32",
            "StdRegProv||"
                + "|GetStringValue(" + RegKey + ">sValue) SetStringValue(" + RegKey + " sValue)"
                + " GetDWORDValue(" + RegKey + ">uValue:u32) SetDWORDValue(" + RegKey + " uValue:u32)"
                + " GetMultiStringValue(" + RegKey + ">sValue:s[]) SetMultiStringValue(" + RegKey + " sValue:s[])"
        };

        private static readonly Dictionary<string, WmiClass> Classes = Definitions.Select(Parse)
            .ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Class name.
        /// </summary>
        internal string Name;

        /// <summary>
        /// Name of the parent class whose queries also return this class, or null.
        /// </summary>
        internal string Parent;

        /// <summary>
        /// WMI namespace of the class.
        /// </summary>
        internal string Namespace;

        /// <summary>
        /// Key property names.
        /// </summary>
        internal string[] Keys;

        /// <summary>
        /// Property names and types, in order.
        /// </summary>
        internal List<KeyValuePair<string, string>> Properties;

        /// <summary>
        /// Methods by name: [0] in-parameters, [1] out-parameters.
        /// </summary>
        internal Dictionary<string, List<KeyValuePair<string, string>>[]> Methods;

        /// <summary>
        /// The class of that name, or null.
        /// </summary>
        internal static WmiClass Find(string name)
        {
            WmiClass result;
            return name != null && Classes.TryGetValue(name, out result) ? result : null;
        }

        /// <summary>
        /// Type of a property, or null when the class has none of that name.
        /// </summary>
        internal string TypeOf(string property)
        {
            return Properties.Where(p => string.Equals(p.Key, property, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value).FirstOrDefault();
        }

        /// <summary>
        /// A new embedded object of this class with every property null.
        /// </summary>
        internal ManagementBaseObject NewObject()
        {
            return new ManagementBaseObject(Name, Properties);
        }

        /// <summary>
        /// Converts a value to a CIM type as WMI does when a property is set.
        /// </summary>
        internal static object Convert(string type, object value)
        {
            if (value == null)
            {
                return null;
            }
            if (type.EndsWith("[]"))
            {
                string element = type.Substring(0, type.Length - 2);
                if (!(value is IEnumerable) || value is string)
                {
                    throw new ManagementException("Type mismatch ");
                }
                object[] items = ((IEnumerable)value).Cast<object>().Select(v => Convert(element, v)).ToArray();
                Array array = Array.CreateInstance(ClrType(element), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "b": return System.Convert.ToBoolean(value, inv);
                case "u8": return System.Convert.ToByte(value, inv);
                case "u16": return System.Convert.ToUInt16(value, inv);
                case "u32": return System.Convert.ToUInt32(value, inv);
                case "u64": return System.Convert.ToUInt64(value, inv);
                case "o":
                    if (value is ManagementBaseObject)
                    {
                        return value;
                    }
                    throw new ManagementException("Type mismatch ");
                case "dt":
                    return value is DateTime ? ManagementDateTimeConverter.ToDmtfDateTime((DateTime)value) : value.ToString();
                default:
                    return value is IFormattable ? ((IFormattable)value).ToString(null, inv) : value.ToString();
            }
        }

        private static Type ClrType(string type)
        {
            switch (type)
            {
                case "b": return typeof(bool);
                case "u8": return typeof(byte);
                case "u16": return typeof(ushort);
                case "u32": return typeof(uint);
                case "u64": return typeof(ulong);
                case "o": return typeof(ManagementBaseObject);
                default: return typeof(string);
            }
        }

        private static WmiClass Parse(string definition)
        {
            string[] parts = definition.Split('|');
            string[] names = parts[0].Split(':');
            WmiClass result = new WmiClass
            {
                Name = names[0],
                Parent = names.Length > 1 ? names[1] : null,
                Namespace = names[0] == "StdRegProv" ? @"root\default" : @"root\CIMV2",
                Keys = parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                Properties = ParseList(parts[2]),
                Methods = new Dictionary<string, List<KeyValuePair<string, string>>[]>(StringComparer.OrdinalIgnoreCase)
            };
            if (parts.Length > 3)
            {
                foreach (Match m in Regex.Matches(parts[3], @"(\w+)\(([^>)]*)>?([^)]*)\)"))
                {
                    List<KeyValuePair<string, string>> outs = ParseList("ReturnValue:u32 " + m.Groups[3].Value);
                    result.Methods[m.Groups[1].Value] = new[] { ParseList(m.Groups[2].Value), outs };
                }
            }
            return result;
        }

        private static List<KeyValuePair<string, string>> ParseList(string list)
        {
            return list.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':'))
                .Select(p => new KeyValuePair<string, string>(p[0], p.Length > 1 ? p[1] : "s")).ToList();
        }
    }
}
