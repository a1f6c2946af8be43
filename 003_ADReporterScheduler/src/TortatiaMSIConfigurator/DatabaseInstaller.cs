using System.Data.SqlClient;
using System.IO;

namespace TortatiaMSIConfigurator
{
    /// <summary>
    /// Connects the installer to the SQL server and creates the product's database from the schema
    /// file Schema.sql beside this assembly.
    /// </summary>
    public class DatabaseInstaller
    {
        /// <summary>
        /// SQL Server's error for a login to a database that does not exist.
        /// </summary>
        private const int CannotOpenDatabase = 4060;

        private readonly ConfigurationParameters configurationParameters;

        public DatabaseInstaller(ConfigurationParameters configurationParameters)
        {
            this.configurationParameters = configurationParameters;
        }

        /// <summary>
        /// Builds the connection string to the server: authType 0 is Windows authentication, 1 is
        /// SQL Server authentication with userId and password. An empty port means the default.
        /// </summary>
        public string PrepareConnectionString(string server, int authType, string userId, string password, string port)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = string.IsNullOrEmpty(port) ? server : server + "," + port;
            if (authType == 0)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userId;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// True when a connection with the string can be opened.
        /// </summary>
        public bool TestConnection(string connStr)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                }
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the server has the database: a login to it succeeds. Other errors than a
        /// missing database reach the caller.
        /// </summary>
        public bool CheckDatabaseExistence(string connStr, string dbName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connStr);
            builder.InitialCatalog = dbName;
            builder.Pooling = false;
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }
                return true;
            }
            catch (SqlException ex)
            {
                if (ex.Number == CannotOpenDatabase)
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Creates the configured database on the server and its tables from Schema.sql.
        /// </summary>
        public void CreateDatabase(string connStr)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connStr);
            builder.InitialCatalog = string.Empty;
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            using (SqlCommand command = new SqlCommand("CREATE DATABASE [" + configurationParameters.DatabaseName.Replace("]", "]]") + "]", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            string schemaFile = Path.Combine(Path.GetDirectoryName(typeof(DatabaseInstaller).Assembly.Location), "Schema.sql");
            builder.InitialCatalog = configurationParameters.DatabaseName;
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            using (SqlCommand command = new SqlCommand(File.ReadAllText(schemaFile), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
