using System;
using System.Data.SqlClient;
using TortatiaMSIConfigurator;
using Xunit;

namespace Security.Tests
{
    public class DatabaseInstallerTests
    {
        [Fact]
        public void CreatesTheConfiguredDatabaseFromTheSchemaAndReportsAMissingOne()
        {
            // A new database name per run, so the "does not exist yet" check holds on every run.
            ConfigurationParameters parameters = new ConfigurationParameters { DatabaseName = "INSTALL_" + Guid.NewGuid().ToString("N") };
            DatabaseInstaller installer = new DatabaseInstaller(parameters);
            string server = installer.PrepareConnectionString("127.0.0.1", 1, "sa", "Passw0rd!Test", "1433");

            Assert.True(installer.TestConnection(server));
            Assert.False(installer.CheckDatabaseExistence(server, parameters.DatabaseName));
            installer.CreateDatabase(server);
            Assert.True(installer.CheckDatabaseExistence(server, parameters.DatabaseName));

            // The installer's string names no database, so the catalog is appended to reach the
            // new one.
            using (SqlConnection connection = new SqlConnection(server + ";Initial Catalog=" + parameters.DatabaseName))
            using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM ADCN_EVENTS; SELECT COUNT(*) FROM DOMAIN_CTRL", connection))
            {
                connection.Open();
                // ExecuteScalar returns the first result set's value, the ADCN_EVENTS count; a
                // fresh database has no rows.
                Assert.Equal(0, command.ExecuteScalar());
            }
        }

        [Fact]
        public void AWrongLoginFailsTheConnectionTest()
        {
            DatabaseInstaller installer = new DatabaseInstaller(new ConfigParams().ConfigurationParameters);

            // TestConnection reports the failed login as false instead of throwing.
            Assert.False(installer.TestConnection(installer.PrepareConnectionString("127.0.0.1", 1, "sa", "wrong", "1433")));
            Assert.Throws<SqlException>(() => installer.CheckDatabaseExistence(installer.PrepareConnectionString("127.0.0.1", 1, "sa", "wrong", "1433"), "TORTATIA_AD_MANAGER_PRO"));
        }
    }
}
