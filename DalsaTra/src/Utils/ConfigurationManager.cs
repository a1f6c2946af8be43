using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Application properties of the running program: the appSettings of its own .config file
    /// (App.config of each exe, web.config of the site).
    /// </summary>
    public static class ConfigurationManager
    {
        private static NameValueCollection appProps;

        /// <summary>
        /// Loads (or loads again) the application properties from the program's .config file.
        /// </summary>
        public static void LoadAppProps()
        {
            NameValueCollection props = new NameValueCollection();
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (File.Exists(configFile))
            {
                XmlDocument config = new XmlDocument();
                config.Load(configFile);
                foreach (XmlElement setting in config.SelectNodes("/configuration/appSettings/add"))
                {
                    props[setting.GetAttribute("key")] = setting.GetAttribute("value");
                }
            }
            appProps = props;
        }

        /// <summary>
        /// Returns the value of the named property, or null when it is not set. The properties are
        /// loaded on first use.
        /// </summary>
        public static string GetProperty(string name)
        {
            if (appProps == null)
            {
                LoadAppProps();
            }
            return appProps[name];
        }
    }
}
