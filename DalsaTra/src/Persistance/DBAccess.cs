using System;
using System.Data;
using System.Data.SqlClient;
using DalsaTra.Utils;

namespace DalsaTra.Persistance
{
    /// <summary>
    /// Runs statements against the application database, whose connection string is the
    /// ConnectionString property of the program's settings. Errors reach the caller. Null entries of
    /// a parameter array are skipped.
    /// </summary>
    public class DBAccess
    {
        private static SqlCommand CreateCommand(string sql, SqlConnection connection, DBParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            foreach (DBParameter parameter in parameters)
            {
                if (parameter == null)
                {
                    continue;
                }
                string name = parameter.Name.StartsWith("@") ? parameter.Name : "@" + parameter.Name;
                command.Parameters.AddWithValue(name, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        public static DataSet GetDataSet(string sql)
        {
            return GetDataSet(sql, new string[0]);
        }

        /// <summary>
        /// Fills one table per result set of the batch, named in order by tableNames.
        /// </summary>
        public static DataSet GetDataSet(string sql, params string[] tableNames)
        {
            return GetDataSet(sql, tableNames, new DBParameter[0]);
        }

        public static DataSet GetDataSet(string sql, params DBParameter[] parameters)
        {
            return GetDataSet(sql, new string[0], parameters);
        }

        public static DataSet GetDataSet(string sql, string tableName, params DBParameter[] parameters)
        {
            return GetDataSet(sql, new string[] { tableName }, parameters);
        }

        public static DataSet GetDataSet(string sql, string[] tableNames, params DBParameter[] parameters)
        {
            DataSet dataSet = new DataSet();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.GetProperty("ConnectionString")))
            using (SqlCommand command = CreateCommand(sql, connection, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                for (int i = 0; i < tableNames.Length; i++)
                {
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
                }
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        /// <summary>
        /// Returns the number of rows the statement changed.
        /// </summary>
        public static int ExecuteNonQuery(string sql, params DBParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.GetProperty("ConnectionString")))
            using (SqlCommand command = CreateCommand(sql, connection, parameters))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there is no row.
        /// </summary>
        public static object ExecuteScalar(string sql, params DBParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.GetProperty("ConnectionString")))
            using (SqlCommand command = CreateCommand(sql, connection, parameters))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
