// Part of the WMI stand-in (stubs/Management): the local accounts (SAM) of a computer in the data file, kept
// as its Win32_UserAccount and Win32_Group instances (Domain = the computer's name) and Win32_GroupUser links,
// a user's password as a SHA-256 hash in the attribute PasswordHash (no WMI property), for the ADSI WinNT
// provider and AccountManagement of the System.DirectoryServices stand-in. Failures are the COMExceptions
// ADSI gives on Windows (HRESULTs of the network management errors).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

[assembly: InternalsVisibleTo("Stub.DirectoryServices")]

namespace System.Management
{
    /// <summary>
    /// Reads and changes the local users and groups of a computer of the data file.
    /// </summary>
    internal static class LocalAccounts
    {
        /// <summary>
        /// Name and Description of a local "user" or "group", or null when the computer has none of that name.
        /// </summary>
        internal static Dictionary<string, object> Find(string computer, string name, string className)
        {
            lock (WmiStore.Sync)
            {
                XmlElement account = Account(Computer(computer), name, className);
                return account == null ? null : new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Name", account.GetAttribute("Name") },
                    { "Description", WmiStore.Get(account, "Description") }
                };
            }
        }

        /// <summary>
        /// Creates a user whose SID is the machine SID with the next relative id from 1000 on.
        /// </summary>
        internal static void CreateUser(string computer, string name, string password, string description)
        {
            lock (WmiStore.Sync)
            {
                XmlElement c = Computer(computer);
                if (Account(c, name, "user") != null || Account(c, name, "group") != null)
                {
                    throw Error(0x8B0, "The account already exists.");
                }
                string[] sids = WmiStore.Instances(c, WmiClass.Find("Win32_UserAccount")).Select(a => WmiStore.Get(a, "SID") ?? string.Empty)
                    .Where(s => s.StartsWith("S-1-5-21-")).ToArray();
                if (sids.Length == 0)
                {
                    throw Error(0x54B, "The specified domain either does not exist or could not be contacted.");
                }
                string machine = sids[0].Substring(0, sids[0].LastIndexOf('-'));
                long rid = Math.Max(999, sids.Where(s => s.StartsWith(machine + "-")).Max(s => long.Parse(s.Substring(machine.Length + 1)))) + 1;
                XmlElement user = WmiStore.Add(c, "Win32_UserAccount");
                user.SetAttribute("Domain", c.GetAttribute("Name"));
                user.SetAttribute("Name", name);
                user.SetAttribute("Caption", c.GetAttribute("Name") + "\\" + name);
                user.SetAttribute("SID", machine + "-" + rid);
                user.SetAttribute("SIDType", "1");
                user.SetAttribute("LocalAccount", "True");
                user.SetAttribute("Status", "OK");
                WmiStore.WriteProperty(user, "Description", "s", description);
                user.SetAttribute("PasswordHash", Hash(password));
                WmiStore.Save();
            }
        }

        /// <summary>
        /// Sets a user's password (kept as a hash, as the SAM does).
        /// </summary>
        internal static void SetPassword(string computer, string name, string password)
        {
            Change(computer, name, "user", a => a.SetAttribute("PasswordHash", Hash(password)));
        }

        /// <summary>
        /// Sets the description of a user or group.
        /// </summary>
        internal static void SetDescription(string computer, string name, string className, string description)
        {
            Change(computer, name, className, a => WmiStore.WriteProperty(a, "Description", "s", description));
        }

        /// <summary>
        /// Renames a user or group; its group links follow it.
        /// </summary>
        internal static void Rename(string computer, string name, string className, string newName)
        {
            Change(computer, name, className, a =>
            {
                XmlElement c = (XmlElement)a.ParentNode;
                if (!newName.Equals(name, StringComparison.OrdinalIgnoreCase) && (Account(c, newName, "user") != null || Account(c, newName, "group") != null))
                {
                    throw Error(0x8B0, "The account already exists.");
                }
                string old = Reference(a);
                a.SetAttribute("Name", newName);
                a.SetAttribute("Caption", a.GetAttribute("Domain") + "\\" + newName);
                foreach (XmlElement link in WmiStore.Instances(c, WmiClass.Find("Win32_GroupUser")))
                {
                    foreach (string end in new[] { "GroupComponent", "PartComponent" })
                    {
                        if (link.GetAttribute(end).Equals(old, StringComparison.OrdinalIgnoreCase))
                        {
                            link.SetAttribute(end, Reference(a));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds (or with add false removes) a user of a computer to a local group.
        /// </summary>
        internal static void SetMember(string computer, string group, string memberComputer, string memberName, bool add)
        {
            lock (WmiStore.Sync)
            {
                XmlElement c = Computer(computer);
                XmlElement g = Account(c, group, "group");
                if (g == null)
                {
                    throw Error(0x8AC, "The group name could not be found.");
                }
                XmlElement m = Account(Computer(memberComputer), memberName, "user");
                if (m == null)
                {
                    throw Error(0x534, "No mapping between account names and security IDs was done.");
                }
                XmlElement link = WmiStore.Instances(c, WmiClass.Find("Win32_GroupUser")).FirstOrDefault(l =>
                    l.GetAttribute("GroupComponent").Equals(Reference(g), StringComparison.OrdinalIgnoreCase)
                    && l.GetAttribute("PartComponent").Equals(Reference(m), StringComparison.OrdinalIgnoreCase));
                if (add && link != null)
                {
                    throw Error(0x562, "The specified account name is already a member of the group.");
                }
                if (!add && link == null)
                {
                    throw Error(0x561, "The specified account name is not a member of the group.");
                }
                if (add)
                {
                    link = WmiStore.Add(c, "Win32_GroupUser");
                    link.SetAttribute("GroupComponent", Reference(g));
                    link.SetAttribute("PartComponent", Reference(m));
                }
                else
                {
                    c.RemoveChild(link);
                }
                WmiStore.Save();
            }
        }

        private static void Change(string computer, string name, string className, Action<XmlElement> change)
        {
            lock (WmiStore.Sync)
            {
                XmlElement account = Account(Computer(computer), name, className);
                if (account == null)
                {
                    throw className == "group" ? Error(0x8AC, "The group name could not be found.") : Error(0x8AD, "The user name could not be found.");
                }
                change(account);
                WmiStore.Save();
            }
        }

        private static XmlElement Computer(string name)
        {
            XmlElement computer = WmiStore.FindComputer(name);
            if (computer == null)
            {
                throw Error(0x35, "The network path was not found.");
            }
            return computer;
        }

        private static XmlElement Account(XmlElement computer, string name, string className)
        {
            return WmiStore.Instances(computer, WmiClass.Find(className == "group" ? "Win32_Group" : "Win32_UserAccount")).FirstOrDefault(a =>
                a.GetAttribute("Name").Equals(name, StringComparison.OrdinalIgnoreCase)
                && a.GetAttribute("Domain").Equals(computer.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// WMI's reference to an account, e.g. \\WS01\root\cimv2:Win32_Group.Domain="WS01",Name="Users".
        /// </summary>
        private static string Reference(XmlElement account)
        {
            return string.Format(@"\\{0}\root\cimv2:{1}.Domain=""{2}"",Name=""{3}""", ((XmlElement)account.ParentNode).GetAttribute("Name"),
                account.LocalName, account.GetAttribute("Domain"), account.GetAttribute("Name"));
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.Unicode.GetBytes(password ?? string.Empty))).Replace("-", string.Empty);
            }
        }

        private static COMException Error(int win32, string message)
        {
            return new COMException(message, unchecked((int)0x80070000) | win32);
        }
    }
}
