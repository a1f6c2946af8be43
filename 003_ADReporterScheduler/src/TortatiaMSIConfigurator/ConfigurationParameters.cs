namespace TortatiaMSIConfigurator
{
    /// <summary>
    /// The values the installer configures the product with.
    /// </summary>
    public class ConfigurationParameters
    {
        /// <summary>
        /// Name of the product's database on the SQL server.
        /// </summary>
        public string DatabaseName { get; set; }
    }
}
