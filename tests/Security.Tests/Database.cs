using TortatiaMSIConfigurator;

namespace Security.Tests
{
    /// <summary>
    /// The application database on the SQL Server stand-in, created by the installer's own
    /// DatabaseInstaller the first time a test needs it.
    /// </summary>
    internal static class Database
    {
        public const string Server = "Data Source=127.0.0.1,1433;uid=sa;pwd=Passw0rd!Test;";

        private static readonly object created = new object();

        public static void EnsureCreated()
        {
            lock (created)
            {
                ConfigurationParameters parameters = new ConfigParams().ConfigurationParameters;
                DatabaseInstaller installer = new DatabaseInstaller(parameters);
                if (!installer.CheckDatabaseExistence(Server, parameters.DatabaseName))
                {
                    installer.CreateDatabase(Server);
                }
            }
        }
    }
}
