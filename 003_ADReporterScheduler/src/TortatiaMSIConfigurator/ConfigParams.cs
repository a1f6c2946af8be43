/*
 * Builds the installer's ConfigurationParameters once, at construction, filling only DatabaseName
 * from the program's settings. Callers get that same object through the property, so any change
 * made through it stays on this instance.
 */
using DalsaTra.Utils;

namespace TortatiaMSIConfigurator
{
    /// <summary>
    /// The installer's configuration, read from the program's settings (DatabaseName).
    /// </summary>
    public class ConfigParams
    {
        private readonly ConfigurationParameters configurationParameters;

        public ConfigParams()
        {
            configurationParameters = new ConfigurationParameters();
            configurationParameters.DatabaseName = ConfigurationManager.GetProperty("DatabaseName");
        }

        public ConfigurationParameters ConfigurationParameters
        {
            get { return configurationParameters; }
        }
    }
}
