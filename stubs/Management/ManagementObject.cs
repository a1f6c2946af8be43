// Stand-in for System.Management.ManagementObject (Mono's Get and InvokeMethod throw NotImplementedException):
// a WMI instance of a computer in the data file. Methods run on the stored instance (WmiMethods) and change
// the file; the object in hand keeps the values it was read with, as in WMI.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// A WMI instance.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        private readonly Dictionary<string, string> pathKeys;

        /// <summary>
        /// Creates an empty object.
        /// </summary>
        public ManagementObject() : base(null, null)
        {
        }

        /// <summary>
        /// Creates the object of an instance path (local computer unless the path names one); Get reads it.
        /// </summary>
        public ManagementObject(string path) : base(null, null)
        {
            ManagementPath p = new ManagementPath(path);
            Scope = new ManagementScope(p);
            ClassName = p.ClassName;
            pathKeys = p.Keys;
        }

        internal ManagementObject(ManagementScope scope, WmiClass cls) : base(cls.Name, cls.Properties)
        {
            Scope = scope;
        }

        /// <summary>
        /// Scope the object belongs to.
        /// </summary>
        internal ManagementScope Scope { get; set; }

        /// <summary>
        /// Reads the instance named by the path; "Not found " when there is none.
        /// </summary>
        public void Get()
        {
            lock (WmiStore.Sync)
            {
                XmlElement computer = Scope.Bind();
                WmiClass cls = Scope.ClassOf(ClassName);
                ManagementBaseObject result = cls.NewObject();
                XmlElement element = WmiStore.FindInstance(computer, cls, KeyValue);
                if (element != null)
                {
                    result = WmiStore.ToObject(element, Scope);
                }
                else if (cls.Name == "Win32_SID" && KeyValue("SID") != null)
                {
                    FillSid(computer, result, KeyValue("SID").ToString());
                }
                else
                {
                    throw new ManagementException("Not found ");
                }
                CopyFrom(result);
            }
        }

        /// <summary>
        /// A new in-parameters object of a method; null when the method takes none.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            lock (WmiStore.Sync)
            {
                Scope.Bind();
                List<KeyValuePair<string, string>> parameters = FindMethod(Scope.ClassOf(ClassName), methodName).Value[0];
                return parameters.Count == 0 ? null : new ManagementBaseObject("__PARAMETERS", parameters);
            }
        }

        /// <summary>
        /// Calls a method with its in-parameters in order; returns its ReturnValue.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            lock (WmiStore.Sync)
            {
                Scope.Bind();
                List<KeyValuePair<string, string>> parameters = FindMethod(Scope.ClassOf(ClassName), methodName).Value[0];
                ManagementBaseObject input = new ManagementBaseObject("__PARAMETERS", parameters);
                for (int i = 0; args != null && i < args.Length && i < parameters.Count; i++)
                {
                    input[parameters[i].Key] = args[i];
                }
                return InvokeMethod(methodName, input, null)["ReturnValue"];
            }
        }

        /// <summary>
        /// Calls a method; returns its out-parameters with ReturnValue.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            lock (WmiStore.Sync)
            {
                XmlElement computer = Scope.Bind();
                WmiClass cls = Scope.ClassOf(ClassName);
                KeyValuePair<string, List<KeyValuePair<string, string>>[]> method = FindMethod(cls, methodName);
                ManagementBaseObject input = new ManagementBaseObject("__PARAMETERS", method.Value[0]);
                foreach (PropertyData p in input.Properties.Items)
                {
                    PropertyData given = inParameters == null ? null : inParameters.Properties.Find(p.Name);
                    p.Value = given == null ? null : given.Value;
                }
                XmlElement instance = null;
                if (!(this is ManagementClass))
                {
                    instance = WmiStore.FindInstance(computer, cls, KeyValue);
                    if (instance == null)
                    {
                        throw new ManagementException("Not found ");
                    }
                }
                ManagementBaseObject output = new ManagementBaseObject("__PARAMETERS", method.Value[1]);
                output["ReturnValue"] = WmiMethods.Invoke(Scope, computer, cls, instance, method.Key, input, output);
                if (!method.Key.StartsWith("Get"))
                {
                    WmiStore.Save();
                }
                return output;
            }
        }

        private object KeyValue(string key)
        {
            string value;
            if (pathKeys != null && pathKeys.TryGetValue(key, out value))
            {
                return value;
            }
            PropertyData p = Properties.Find(key);
            return p == null ? null : p.Value;
        }

        private static KeyValuePair<string, List<KeyValuePair<string, string>>[]> FindMethod(WmiClass cls, string name)
        {
            KeyValuePair<string, List<KeyValuePair<string, string>>[]> method = cls.Methods
                .FirstOrDefault(m => m.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (method.Key == null)
            {
                throw new ManagementException("Not found ");
            }
            return method;
        }

        private static void FillSid(XmlElement computer, ManagementBaseObject result, string sid)
        {
            SecurityIdentifier identifier;
            try
            {
                identifier = new SecurityIdentifier(sid);
            }
            catch (ArgumentException)
            {
                throw new ManagementException("Not found ");
            }
            byte[] binary = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(binary, 0);
            XmlElement account = WmiStore.Instances(computer, WmiClass.Find("Win32_Account"))
                .FirstOrDefault(a => sid.Equals(WmiStore.Get(a, "SID"), StringComparison.OrdinalIgnoreCase));
            result["SID"] = identifier.Value;
            result["BinaryRepresentation"] = binary;
            result["SidLength"] = binary.Length;
            result["AccountName"] = account == null ? null : WmiStore.Get(account, "Name");
            result["ReferencedDomainName"] = account == null ? null : WmiStore.Get(account, "Domain");
        }
    }
}
