// Part of the WMI stand-in (stubs/Management): the WMI methods the code calls, acting on the stored instances
// and returning the documented return values: Win32_Share Create/Delete, Win32_LogicalShareSecuritySetting
// Get/SetSecurityDescriptor, Win32_LogicalFileSecuritySetting GetSecurityDescriptor, Win32_Service
// Start/Stop/Pause/ResumeService and Change, the Win32_Printer methods without arguments,
// Win32_Process.Create; files in FileMethods, StdRegProv in RegistryMethods.
using System.Linq;
using System.Security.Principal;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// Runs WMI methods on the data file.
    /// </summary>
    internal static class WmiMethods
    {
        private static readonly Random Ids = new Random();

        /// <summary>
        /// Runs a method (instance null for a static method), fills its out-parameters and returns its ReturnValue.
        /// </summary>
        internal static uint Invoke(ManagementScope scope, XmlElement computer, WmiClass cls, XmlElement instance, string method,
            ManagementBaseObject input, ManagementBaseObject output)
        {
            switch (cls.Name)
            {
                case "Win32_Share":
                    return method == "Create" ? CreateShare(computer, input) : DeleteShare(computer, instance);
                case "Win32_LogicalShareSecuritySetting":
                case "Win32_LogicalFileSecuritySetting":
                    return ShareSecurity(instance, method, input, output);
                case "Win32_Service":
                    return method == "Change" ? ChangeService(instance, input) : ControlService(instance, method);
                case "Win32_Printer":
                    return ControlPrinter(scope, computer, instance, method);
                case "Win32_Process":
                    return CreateProcess(computer, input, output);
                case "StdRegProv":
                    return RegistryMethods.Invoke(computer, method, input, output);
                default:
                    return FileMethods.Invoke(computer, instance, method, input);
            }
        }

        private static uint CreateShare(XmlElement computer, ManagementBaseObject input)
        {
            string name = (string)input["Name"], path = (string)input["Path"];
            uint type = (uint)(input["Type"] ?? 0u);
            if (string.IsNullOrEmpty(name) || (type & 0x7FFFFFFF) > 3 || (type == 0 && string.IsNullOrEmpty(path)))
            {
                return 21;
            }
            if (WmiStore.FindInstance(computer, WmiClass.Find("Win32_Share"), k => name) != null)
            {
                return 22;
            }
            if (type == 0 && (FileMethods.Find(computer, path) == null || FileMethods.Find(computer, path).LocalName != "Win32_Directory"))
            {
                return 24;
            }
            XmlElement share = WmiStore.Add(computer, "Win32_Share");
            share.SetAttribute("Name", name);
            share.SetAttribute("Path", path ?? string.Empty);
            share.SetAttribute("Type", WmiStore.Text(type));
            WmiStore.WriteProperty(share, "Description", "s", input["Description"]);
            WmiStore.WriteProperty(share, "Caption", "s", input["Description"]);
            WmiStore.WriteProperty(share, "MaximumAllowed", "u32", input["MaximumAllowed"]);
            share.SetAttribute("AllowMaximum", (input["MaximumAllowed"] == null).ToString());
            share.SetAttribute("Status", "OK");
            XmlElement security = WmiStore.Add(computer, "Win32_LogicalShareSecuritySetting");
            security.SetAttribute("Name", name);
            security.SetAttribute("Caption", "Security settings of " + name);
            security.SetAttribute("Description", "Security settings of " + name);
            security.SetAttribute("ControlFlags", "32772");
            WmiStore.WriteProperty(security, "Descriptor", "o", input["Access"] ?? EveryoneRead());
            return 0;
        }

        private static uint DeleteShare(XmlElement computer, XmlElement share)
        {
            string name = share.GetAttribute("Name");
            computer.RemoveChild(share);
            XmlElement security = WmiStore.FindInstance(computer, WmiClass.Find("Win32_LogicalShareSecuritySetting"), k => name);
            if (security != null)
            {
                computer.RemoveChild(security);
            }
            return 0;
        }

        private static uint ShareSecurity(XmlElement setting, string method, ManagementBaseObject input, ManagementBaseObject output)
        {
            if (method == "GetSecurityDescriptor")
            {
                // When nothing has been stored, share and file settings alike return the one-ACE
                // Everyone descriptor with no Owner or Group. WMI instead reads the object's
                // actual security descriptor, owner included.
                output["Descriptor"] = WmiStore.ReadProperty(setting, "Descriptor", "o") ?? EveryoneRead();
                return 0;
            }
            ManagementBaseObject descriptor = input["Descriptor"] as ManagementBaseObject;
            if (descriptor == null || descriptor.ClassName != "Win32_SecurityDescriptor")
            {
                return 21;
            }
            foreach (ManagementBaseObject ace in (ManagementBaseObject[])descriptor["DACL"] ?? new ManagementBaseObject[0])
            {
                ManagementBaseObject trustee = ace == null || ace.ClassName != "Win32_ACE" ? null : ace["Trustee"] as ManagementBaseObject;
                if (trustee == null || ace["AccessMask"] == null || (trustee["SID"] == null && trustee["SIDString"] == null && trustee["Name"] == null))
                {
                    return 21;
                }
            }
            WmiStore.WriteProperty(setting, "Descriptor", "o", descriptor);
            return 0;
        }

        private static ManagementBaseObject EveryoneRead()
        {
            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            byte[] sid = new byte[everyone.BinaryLength];
            everyone.GetBinaryForm(sid, 0);
            ManagementBaseObject trustee = WmiClass.Find("Win32_Trustee").NewObject();
            trustee["Name"] = "Everyone";
            trustee["SID"] = sid;
            trustee["SidLength"] = sid.Length;
            trustee["SIDString"] = everyone.Value;
            ManagementBaseObject ace = WmiClass.Find("Win32_ACE").NewObject();
            ace["AccessMask"] = 1179817;
            ace["AceFlags"] = 0;
            ace["AceType"] = 0;
            ace["Trustee"] = trustee;
            ManagementBaseObject descriptor = WmiClass.Find("Win32_SecurityDescriptor").NewObject();
            descriptor["ControlFlags"] = 32772;
            descriptor["DACL"] = new[] { ace };
            return descriptor;
        }

        private static uint ControlService(XmlElement service, string method)
        {
            string state = WmiStore.Get(service, "State") ?? "Stopped";
            string accepts = WmiStore.Get(service, method == "StopService" ? "AcceptStop" : "AcceptPause");
            if (method == "StartService")
            {
                if (state != "Stopped")
                {
                    return 10;
                }
                if ("Disabled".Equals(WmiStore.Get(service, "StartMode"), StringComparison.OrdinalIgnoreCase))
                {
                    return 14;
                }
                return SetState(service, "Running");
            }
            if (state == "Stopped")
            {
                return 5;
            }
            if ("False".Equals(accepts, StringComparison.OrdinalIgnoreCase))
            {
                return 4;
            }
            if (method == "PauseService" && state == "Paused")
            {
                return 24;
            }
            return SetState(service, method == "StopService" ? "Stopped" : method == "PauseService" ? "Paused" : "Running");
        }

        /// <summary>
        /// The state changes at once here. Windows instead reports Start Pending or Stop Pending
        /// while a service starts or stops.
        /// </summary>
        private static uint SetState(XmlElement service, string state)
        {
            service.SetAttribute("State", state);
            service.SetAttribute("Started", (state != "Stopped").ToString());
            if (state == "Stopped" || WmiStore.Get(service, "ProcessId") == null || WmiStore.Get(service, "ProcessId") == "0")
            {
                service.SetAttribute("ProcessId", state == "Stopped" ? "0" : NewProcessId().ToString());
            }
            return 0;
        }

        private static uint ChangeService(XmlElement service, ManagementBaseObject input)
        {
            string mode = (string)input["StartMode"];
            if (mode != null)
            {
                mode = new[] { "Boot", "System", "Automatic", "Manual", "Disabled" }
                    .FirstOrDefault(m => m.Equals(mode, StringComparison.OrdinalIgnoreCase));
                if (mode == null)
                {
                    return 21;
                }
                service.SetAttribute("StartMode", mode == "Automatic" ? "Auto" : mode);
            }
            // WMI's Change also applies ServiceType, ErrorControl, StartPassword, LoadOrderGroup
            // and the dependency lists. This stub ignores those arguments and still returns 0.
            foreach (string name in new[] { "DisplayName", "PathName", "DesktopInteract", "StartName" })
            {
                if (input[name] != null)
                {
                    service.SetAttribute(name, WmiStore.Text(input[name]));
                }
            }
            return 0;
        }

        private static uint ControlPrinter(ManagementScope scope, XmlElement computer, XmlElement printer, string method)
        {
            string name = printer.GetAttribute("Name");
            WmiClass jobs = WmiClass.Find("Win32_PrintJob");
            switch (method)
            {
                case "Pause":
                case "Resume":
                    printer.SetAttribute("PrinterStatus", method == "Pause" ? "1" : "3");
                    printer.SetAttribute("ExtendedPrinterStatus", method == "Pause" ? "8" : "3");
                    break;
                case "CancelAllJobs":
                    foreach (XmlElement job in WmiStore.Instances(computer, jobs).Where(j => j.GetAttribute("Name").StartsWith(name + ",")))
                    {
                        computer.RemoveChild(job);
                    }
                    break;
                case "PrintTestPage":
                    uint id = WmiStore.Instances(computer, jobs).Select(j => Convert.ToUInt32(WmiStore.Get(j, "JobId") ?? "0")).DefaultIfEmpty(0u).Max() + 1;
                    string user = scope.Options == null || string.IsNullOrEmpty(scope.Options.Username) ? Environment.UserName : scope.Options.Username;
                    // A real test page prints and then leaves the queue. This job stays stored
                    // until CancelAllJobs removes it.
                    XmlElement added = WmiStore.Add(computer, "Win32_PrintJob");
                    added.SetAttribute("Name", name + ", " + id);
                    added.SetAttribute("JobId", id.ToString());
                    added.SetAttribute("Document", "Test Page");
                    added.SetAttribute("DriverName", printer.GetAttribute("DriverName"));
                    added.SetAttribute("HostPrintQueue", @"\\" + computer.GetAttribute("Name"));
                    added.SetAttribute("Owner", user.Substring(user.IndexOf('\\') + 1));
                    added.SetAttribute("Status", "OK");
                    added.SetAttribute("TimeSubmitted", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now));
                    added.SetAttribute("TotalPages", "1");
                    break;
                case "SetDefaultPrinter":
                    foreach (XmlElement other in WmiStore.Instances(computer, WmiClass.Find("Win32_Printer")))
                    {
                        other.SetAttribute("Default", (other == printer).ToString());
                    }
                    break;
            }
            return 0;
        }

        private static uint CreateProcess(XmlElement computer, ManagementBaseObject input, ManagementBaseObject output)
        {
            string command = (string)input["CommandLine"], directory = (string)input["CurrentDirectory"];
            if (string.IsNullOrWhiteSpace(command))
            {
                return 21;
            }
            if (directory != null && (FileMethods.Find(computer, directory) == null || FileMethods.Find(computer, directory).LocalName != "Win32_Directory"))
            {
                return 9;
            }
            // WMI's Create applies ProcessStartupInformation, such as window state and
            // environment. This stub never reads that argument.
            FileMethods.RunCommand(computer, command, directory);
            output["ProcessId"] = NewProcessId();
            return 0;
        }

        private static int NewProcessId()
        {
            // Ids are drawn at random and can repeat, whereas Windows never gives two running
            // processes the same id.
            return Ids.Next(250, 16000) * 4;
        }
    }
}
