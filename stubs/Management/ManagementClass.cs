// Stand-in for System.Management.ManagementClass (Mono's constructors throw NotImplementedException): a WMI
// class of the stand-in (WmiClass) on a computer of the data file: its instances, new instances, and its
// static methods (Win32_Share.Create, Win32_Process.Create, StdRegProv).
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// A WMI class.
    /// </summary>
    public class ManagementClass : ManagementObject
    {
        /// <summary>
        /// Creates the class of a path (local computer, root\CIMV2, unless the path names them).
        /// </summary>
        public ManagementClass(string path) : base(path)
        {
        }

        /// <summary>
        /// Creates the class named by a path in a scope.
        /// </summary>
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            Scope = scope;
            ClassName = path.ClassName;
        }

        /// <summary>
        /// All instances of the class and its subclasses.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            lock (WmiStore.Sync)
            {
                XmlElement computer = Scope.Bind();
                ManagementObjectCollection result = new ManagementObjectCollection();
                foreach (XmlElement element in WmiStore.Instances(computer, Scope.ClassOf(ClassName)))
                {
                    result.Items.Add(WmiStore.ToObject(element, Scope));
                }
                return result;
            }
        }

        /// <summary>
        /// A new instance of the class with every property null; it is stored only where a method stores it.
        /// </summary>
        public ManagementObject CreateInstance()
        {
            WmiClass cls = WmiClass.Find(ClassName);
            if (cls == null)
            {
                throw new ManagementException("Not found ");
            }
            return new ManagementObject(Scope, cls);
        }
    }
}
