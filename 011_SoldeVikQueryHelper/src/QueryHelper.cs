/*
 * Builds a query text through a helper chosen by the configured ProviderName; the one-argument
 * overload passes a null where condition.
 */
using DalsaTra.Utils;

namespace SoldeVik.QueryHelper
{
    public class QueryHelper
    {
        public static string GetQuery(string strQuery, string whereCondition)
        {
            string finalQuery = string.Empty;
            
            //Get the Provider Name....

            string ProviderName = ConfigurationManager.GetProperty("ProviderName");

            // Only System.Data.SqlClient is matched, so any other or missing provider name returns
            // an empty string.
            switch(ProviderName)
            {
                case ("System.Data.SqlClient"):
                {
                    finalQuery = SqlHelper.GetQuery(strQuery, whereCondition);
                    break;
                }
            }
            return finalQuery;
        }

        public static string GetQuery(string strQuery)
        {
            return GetQuery(strQuery, null);
        }
    }
}
