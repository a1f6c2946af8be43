// Part of the System.DirectoryServices stand-in (ADSI's WinNT provider does not exist off Windows): the
// object of a "WinNT://" path, a computer ("WinNT://WS01,computer") or one of its local users and groups
// ("WinNT://WS01/name"), kept in the WMI stand-in's data file (stubs/Management, LocalAccounts).
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// A computer, local user or local group named by a WinNT path; a group is also its ActiveDs.IADsGroup.
    /// </summary>
    internal class WinNTObject : ActiveDs.IADsGroup
    {
        private string newPassword;

        /// <summary>
        /// The computer.
        /// </summary>
        internal string Computer;

        /// <summary>
        /// The account name; null for the computer itself.
        /// </summary>
        internal string Name;

        /// <summary>
        /// "computer", "user" or "group"; null when the path did not say.
        /// </summary>
        internal string ClassName;

        /// <summary>
        /// The object of a WinNT path ("WinNT://[domain/]computer[/name][,class]"), or null for another provider.
        /// </summary>
        internal static WinNTObject Parse(string path)
        {
            if (path == null || !path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string rest = path.Substring(8);
            int comma = rest.LastIndexOf(',');
            string[] parts = (comma < 0 ? rest : rest.Substring(0, comma)).Split('/');
            return new WinNTObject
            {
                Computer = parts[parts.Length == 1 ? 0 : parts.Length - 2],
                Name = parts.Length == 1 ? null : parts[parts.Length - 1],
                ClassName = comma >= 0 ? rest.Substring(comma + 1) : parts.Length == 1 ? "computer" : null
            };
        }

        /// <summary>
        /// The path of an account of this computer.
        /// </summary>
        internal string ChildPath(string name)
        {
            return "WinNT://" + Computer + "/" + name;
        }

        /// <summary>
        /// The existing account of that name and class ("user" or "group") below the computer entry.
        /// </summary>
        internal DirectoryEntry Find(DirectoryEntry parent, string name, string schemaClassName)
        {
            if (LocalAccounts.Find(Computer, name, schemaClassName) == null)
            {
                throw schemaClassName == "group" ? new COMException("The group name could not be found.", unchecked((int)0x800708AC))
                    : new COMException("The user name could not be found.", unchecked((int)0x800708AD));
            }
            DirectoryEntry child = new DirectoryEntry(ChildPath(name), parent.UserName, parent.PasswordText);
            child.WinNT.ClassName = schemaClassName;
            return child;
        }

        /// <summary>
        /// The account's properties (Name, Description) for the property cache.
        /// </summary>
        internal Dictionary<string, object> Load()
        {
            Dictionary<string, object> found = Name == null ? new Dictionary<string, object> { { "Name", Computer } }
                : LocalAccounts.Find(Computer, Name, ClassName) ?? LocalAccounts.Find(Computer, Name, "group");
            if (found == null)
            {
                throw new COMException("The user name could not be found.", unchecked((int)0x800708AD));
            }
            return found;
        }

        /// <summary>
        /// SetPassword(pwd) (kept for CommitChanges on a new user) and, on a group, Add(memberPath).
        /// </summary>
        internal object Invoke(bool isNew, string methodName, object[] args)
        {
            switch (methodName.ToLowerInvariant())
            {
                case "setpassword":
                    if (isNew)
                    {
                        newPassword = (string)args[0];
                    }
                    else
                    {
                        LocalAccounts.SetPassword(Computer, Name, (string)args[0]);
                    }
                    return null;
                case "add":
                    SetMember((string)args[0], true);
                    return null;
                default:
                    throw new COMException("Unknown name.", unchecked((int)0x80020006));
            }
        }

        /// <summary>
        /// Creates a new user with its password and description, or writes a changed description.
        /// </summary>
        internal void Commit(bool isNew, PropertyCollection properties)
        {
            PropertyValueCollection description = properties["Description"];
            if (isNew)
            {
                LocalAccounts.CreateUser(Computer, Name, newPassword, (string)description.Value);
            }
            else if (description.Replaced)
            {
                LocalAccounts.SetDescription(Computer, Name, ClassName, (string)description.Value);
            }
        }

        /// <summary>
        /// Renames the account; returns its new path.
        /// </summary>
        internal string Rename(string newName)
        {
            LocalAccounts.Rename(Computer, Name, ClassName, newName);
            Name = newName;
            return ChildPath(newName);
        }

        /// <summary>
        /// ADSI's COM object: the IADsGroup of a group.
        /// </summary>
        internal object Native()
        {
            if (ClassName != "group")
            {
                throw new NotSupportedException("ADSI COM objects do not exist on this platform; use Properties.");
            }
            return this;
        }

        /// <summary>
        /// Removes the member of that path from the group.
        /// </summary>
        public void Remove(string bstrItem)
        {
            SetMember(bstrItem, false);
        }

        private void SetMember(string memberPath, bool add)
        {
            WinNTObject member = Parse(memberPath);
            if (member == null || member.Name == null)
            {
                throw new COMException("An invalid directory pathname was passed.", unchecked((int)0x80005000));
            }
            LocalAccounts.SetMember(Computer, Name, member.Computer, member.Name, add);
        }
    }
}
