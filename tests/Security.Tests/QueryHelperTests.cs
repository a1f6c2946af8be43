/*
 * Tests how QueryHelper.GetQuery builds SQL from a named query: the text it returns for the
 * SqlClient provider, how it attaches a condition, and that it returns an empty string for an
 * unknown name or for another provider.
 */
using System.Configuration;
using System.Text.RegularExpressions;
using SoldeVik.QueryHelper;
using Xunit;

namespace Security.Tests
{
    public class QueryHelperTests
    {
        [Fact]
        public void NamedQueryGivesTheSqlOfTheSqlClientProvider()
        {
            string sql = QueryHelper.GetQuery("GET_OS_LIST");

            Assert.Contains("SELECT", sql.ToUpper());
            Assert.Contains("OPERATING_SYSTEMS", sql.ToUpper());
            Assert.Equal(string.Empty, QueryHelper.GetQuery("NO_SUCH_QUERY"));
        }

        [Fact]
        public void BareConditionGetsWhereAndAWhereConditionIsKept()
        {
            // A bare condition gets WHERE put in front of it.
            Assert.Equal("SELECT * FROM OPERATING_SYSTEMS WHERE OS_NAME=@OS_NAME", QueryHelper.GetQuery("GET_OS_LIST", "OS_NAME=@OS_NAME"));
            // A condition that already starts with where is appended as given, with its lowercase
            // kept.
            Assert.Equal("SELECT * FROM OPERATING_SYSTEMS where OS_NAME=@OS_NAME", QueryHelper.GetQuery("GET_OS_LIST", "where OS_NAME=@OS_NAME"));
        }

        [Theory]
        [InlineData("GET_PERMITTED_PAGES")]
        [InlineData("GET_NOT_PERMITTED_PAGES")]
        [InlineData("DISP_PWD_EXPIRY")]
        [InlineData("DISP_MAILBOX_NOTIFIER")]
        public void ConditionJoinsTheQuerysOwnWhere(string name)
        {
            string sql = QueryHelper.GetQuery(name, "STATUS='0'");

            Assert.Contains("STATUS='0'", sql);
            // These queries carry their own WHERE, so the condition must join it; the count of
            // WHERE is therefore the same with and without the condition.
            Assert.Equal(Regex.Matches(QueryHelper.GetQuery(name), "WHERE", RegexOptions.IgnoreCase).Count, Regex.Matches(sql, "WHERE", RegexOptions.IgnoreCase).Count);
        }

        [Fact]
        public void AnotherProviderGivesNoSql()
        {
            string configFile = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // The provider is changed in the test's own config file, and the change takes effect
            // only after LoadAppProps reloads the settings.
            config.AppSettings.Settings["ProviderName"].Value = "Npgsql";
            config.Save();
            try
            {
                DalsaTra.Utils.ConfigurationManager.LoadAppProps();
                Assert.Equal(string.Empty, QueryHelper.GetQuery("GET_OS_LIST"));
            }
            finally
            {
                // Restoring in finally keeps the changed provider from reaching later tests even
                // when the assertion fails; the last assertion confirms the reload took.
                config.AppSettings.Settings["ProviderName"].Value = "System.Data.SqlClient";
                config.Save();
                DalsaTra.Utils.ConfigurationManager.LoadAppProps();
            }
            Assert.NotEqual(string.Empty, QueryHelper.GetQuery("GET_OS_LIST"));
        }
    }
}
