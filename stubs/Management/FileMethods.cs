// Part of the WMI stand-in (stubs/Management): files and folders of a computer as CIM_DataFile and
// Win32_Directory instances keyed by their lower-case full Name ("c:\temp\a.txt"; WMI's Name form). Drive,
// Path, FileName, Extension, Caption, CSName ... are derived from Name; Copy/Rename/Delete act on a folder's
// whole subtree; "cmd /C mkdir|md path" run through Win32_Process.Create creates the folders.
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// CIM_DataFile and Win32_Directory on the data file.
    /// </summary>
    internal static class FileMethods
    {
        /// <summary>
        /// WMI's form of a path: lower case, single '\' separators (Windows takes "c:\\a" as "c:\a"), no trailing
        /// '\' except on a drive root ("c:\").
        /// </summary>
        internal static string Normalize(string path)
        {
            path = Regex.Replace((path ?? string.Empty).Replace('/', '\\'), @"\\+", @"\").ToLowerInvariant().TrimEnd('\\');
            return path.Length == 2 && path[1] == ':' ? path + "\\" : path;
        }

        /// <summary>
        /// The file or folder element of a path, or null.
        /// </summary>
        internal static XmlElement Find(XmlElement computer, string path)
        {
            path = Normalize(path);
            return Entries(computer).FirstOrDefault(e => Normalize(e.GetAttribute("Name")) == path);
        }

        /// <summary>
        /// Sets the properties derived from Name (and FSName, Status, FileType when not stored).
        /// </summary>
        internal static void Fill(ManagementBaseObject item, string computerName)
        {
            string name = (string)item["Name"] ?? string.Empty;
            bool folder = item.ClassName == "Win32_Directory";
            int slash = name.LastIndexOf('\\');
            string leaf = name.Substring(slash + 1);
            int dot = leaf.LastIndexOf('.');
            string extension = folder || dot < 0 ? string.Empty : leaf.Substring(dot + 1);
            item["Drive"] = name.Length >= 2 ? name.Substring(0, 2) : string.Empty;
            item["Path"] = slash < 2 ? "\\" : name.Substring(2, slash - 1);
            item["FileName"] = folder || dot < 0 ? leaf : leaf.Substring(0, dot);
            item["Extension"] = extension;
            item["Caption"] = item["Description"] = item["EightDotThreeFileName"] = name;
            item["CSName"] = computerName;
            item["FSName"] = item["FSName"] ?? "NTFS";
            item["Status"] = item["Status"] ?? "OK";
            item["FileType"] = item["FileType"] ?? (folder ? "File Folder" : extension.ToUpperInvariant() + " File");
        }

        /// <summary>
        /// Copy(FileName), Rename(FileName) or Delete() of a file or folder.
        /// </summary>
        internal static uint Invoke(XmlElement computer, XmlElement entry, string method, ManagementBaseObject input)
        {
            string source = Normalize(entry.GetAttribute("Name"));
            XmlElement[] subtree = Entries(computer).Where(e => Under(e, source)).ToArray();
            if (method == "Delete")
            {
                if ("False".Equals(WmiStore.Get(entry, "Writeable"), StringComparison.OrdinalIgnoreCase))
                {
                    return 2;
                }
                foreach (XmlElement e in subtree)
                {
                    computer.RemoveChild(e);
                }
                return 0;
            }
            string target = Normalize((string)input["FileName"]);
            XmlElement parent = Find(computer, Parent(target));
            if (Find(computer, target) != null)
            {
                return 10;
            }
            if (parent == null || parent.LocalName != "Win32_Directory" || target.StartsWith(source + "\\"))
            {
                return 9;
            }
            if (method == "Rename" && target.Substring(0, 2) != source.Substring(0, 2))
            {
                return 13;
            }
            if ("False".Equals(WmiStore.Get(entry, method == "Copy" ? "Readable" : "Writeable"), StringComparison.OrdinalIgnoreCase))
            {
                return 2;
            }
            string now = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
            foreach (XmlElement e in subtree)
            {
                XmlElement moved = method == "Copy" ? (XmlElement)computer.AppendChild(e.CloneNode(true)) : e;
                moved.SetAttribute("Name", target + Normalize(e.GetAttribute("Name")).Substring(source.Length));
                if (method == "Copy")
                {
                    moved.SetAttribute("CreationDate", now);
                    moved.SetAttribute("LastAccessed", now);
                }
            }
            return 0;
        }

        /// <summary>
        /// Carries out what a started command does to the file system: only "cmd /C mkdir|md path" creates folders,
        /// and only below a folder (mkdir fails below a file).
        /// </summary>
        internal static void RunCommand(XmlElement computer, string command, string directory)
        {
            Match m = Regex.Match(command, @"^\s*cmd(\.exe)?\s+/c\s+(mkdir|md)\s+""?([^""]+?)""?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return;
            }
            string path = m.Groups[3].Value;
            string current = Normalize(directory ?? "c:\\");
            path = Normalize(path.Length > 1 && path[1] == ':' ? path : path.StartsWith("\\") ? current.Substring(0, 2) + path : current.TrimEnd('\\') + "\\" + path);
            string existing = path;
            while (existing != null && Find(computer, existing) == null)
            {
                existing = Parent(existing);
            }
            if (existing == null || Find(computer, existing).LocalName != "Win32_Directory")
            {
                return;
            }
            for (string p = path; Find(computer, p) == null; p = Parent(p))
            {
                XmlElement folder = WmiStore.Add(computer, "Win32_Directory");
                string now = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
                folder.SetAttribute("Name", p);
                folder.SetAttribute("CreationDate", now);
                folder.SetAttribute("LastAccessed", now);
                folder.SetAttribute("LastModified", now);
                folder.SetAttribute("Readable", "True");
                folder.SetAttribute("Writeable", "True");
                folder.SetAttribute("Hidden", "False");
                folder.SetAttribute("System", "False");
            }
        }

        private static string Parent(string path)
        {
            int slash = path.LastIndexOf('\\');
            return path.EndsWith("\\") || slash < 0 ? null : Normalize(path.Substring(0, slash + 1));
        }

        private static bool Under(XmlElement e, string folder)
        {
            string name = Normalize(e.GetAttribute("Name"));
            return name == folder || name.StartsWith(folder.TrimEnd('\\') + "\\");
        }

        private static XmlElement[] Entries(XmlElement computer)
        {
            return computer.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "CIM_DataFile" || e.LocalName == "Win32_Directory").ToArray();
        }
    }
}
