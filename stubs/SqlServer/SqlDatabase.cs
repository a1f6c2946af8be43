// Part of the SQL Server stand-in (see Program.cs): one session's database context, a SQLite
// file (or an empty in-memory database for master), running T-SQL batches statement by statement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>
    /// Runs batches against the session's database and writes their results as TDS tokens.
    /// </summary>
    internal sealed class SqlDatabase : IDisposable
    {
        private static readonly Regex CreateDatabase = new Regex(@"^CREATE\s+DATABASE\s+\[?(\w+)\]?$", RegexOptions.IgnoreCase);
        private static readonly Regex CreateTable = new Regex(@"^CREATE\s+TABLE\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
        private static readonly Regex SetOption = new Regex(@"^SET\s+\w+", RegexOptions.IgnoreCase);

        // Mono.Data.Sqlite converts values by the declared type; the storage class of the current
        // value is read from its internal column type so that the raw value can be taken.
        private static readonly MethodInfo GetSqliteType = typeof(SqliteDataReader).GetMethod("GetSQLiteType", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly string dataFolder;
        private readonly SqliteConnection connection;

        /// <summary>Opens the database file; null file for master (an empty in-memory database).</summary>
        public SqlDatabase(string dataFolder, string file)
        {
            this.dataFolder = dataFolder;
            connection = new SqliteConnection("Data Source=" + (file ?? ":memory:") + ";Version=3;");
            connection.Open();
        }

        /// <summary>The file of an existing database, matched without regard to case; null when there is none.</summary>
        public static string Find(string dataFolder, string name)
        {
            foreach (string file in Directory.GetFiles(dataFolder, "*.db"))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a batch; parameters (name with @, value) are those of sp_executesql. In a procedure call
        /// statements end with DONEINPROC, else with DONE, the last one final. On an error writes ERROR
        /// (and in a batch the final DONE with the error flag) and returns false.
        /// </summary>
        public bool Execute(string batch, IList<KeyValuePair<string, object>> parameters, TdsResponse response, bool inProc)
        {
            List<string> statements = SqlRewriter.Split(batch);
            byte token = inProc ? TdsResponse.DoneInProcToken : TdsResponse.DoneToken;
            for (int i = 0; i < statements.Count; i++)
            {
                try
                {
                    // Any error ends the batch here and skips the statements after it; in SQL
                    // Server many errors end only the failing statement and the batch goes on.
                    Run(statements[i], parameters, response, token, inProc || i < statements.Count - 1 ? 1 : 0);
                }
                catch (Exception e)
                {
                    SqlError error = e as SqlError ?? (e is SqliteException ? SqlError.FromSqlite((SqliteException)e) : new SqlError(50000, e.Message));
                    Console.WriteLine("error {0}: {1} in: {2}", error.Number, error.Message, statements[i]);
                    response.Error(error.Number, 16, error.Message);
                    if (!inProc)
                    {
                        response.Done(token, 2, 0, 0);
                    }
                    return false;
                }
            }
            if (statements.Count == 0 && !inProc)
            {
                response.Done(token, 0, 0, 0);
            }
            return true;
        }

        /// <summary>Closes the SQLite connection.</summary>
        public void Dispose()
        {
            connection.Dispose();
        }

        private void Run(string statement, IList<KeyValuePair<string, object>> parameters, TdsResponse response, byte token, int more)
        {
            // Only a bare database name matches the pattern. SQL Server also accepts file and
            // collation clauses, but such statements here go on to SQLite instead.
            Match create = CreateDatabase.Match(statement);
            if (create.Success)
            {
                string name = create.Groups[1].Value;
                if (name.Equals("master", StringComparison.OrdinalIgnoreCase) || Find(dataFolder, name) != null)
                {
                    throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                }
                SqliteConnection.CreateFile(Path.Combine(dataFolder, name + ".db"));
                response.Done(token, more, 0, 0);
                return;
            }
            // A SET statement only gets a DONE. Unlike SQL Server, which changes the session
            // option, the option is never applied.
            if (SetOption.IsMatch(statement))
            {
                response.Done(token, more, 0, 0);
                return;
            }
            using (SqliteCommand command = new SqliteCommand(SqlRewriter.Rewrite(statement), connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters ?? new KeyValuePair<string, object>[0])
                {
                    command.Parameters.Add(new SqliteParameter(parameter.Key, ToSqlite(parameter.Value)));
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        reader.Close();
                        string verb = statement.Split(' ', '\t', '\r', '\n')[0].ToUpperInvariant();
                        int curCmd = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
                        response.Done(token, more | (curCmd != 0 ? 0x10 : 0), curCmd, curCmd != 0 ? reader.RecordsAffected : 0);
                    }
                    else
                    {
                        Result(reader, response);
                        response.Done(token, more | 0x10, 0xC1, 0);
                    }
                }
            }
            Match table = CreateTable.Match(statement);
            if (table.Success)
            {
                AddConversionTriggers(table.Groups[1].Value);
            }
        }

        private void Result(SqliteDataReader reader, TdsResponse response)
        {
            int count = reader.FieldCount;
            string[] names = new string[count];
            string[] declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                declared[i] = reader.GetDataTypeName(i);
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = Raw(reader, i);
                }
                rows.Add(row);
            }
            List<ResultColumn> columns = new List<ResultColumn>();
            for (int i = 0; i < count; i++)
            {
                columns.Add(ResultColumn.Resolve(names[i], declared[i], rows, i));
            }
            foreach (object[] row in rows)
            {
                for (int i = 0; i < count; i++)
                {
                    row[i] = columns[i].Convert(row[i]);
                }
            }
            response.Columns(columns);
            foreach (object[] row in rows)
            {
                response.Row(columns, row);
            }
        }

        private static object Raw(SqliteDataReader reader, int i)
        {
            object type = GetSqliteType.Invoke(reader, new object[] { i });
            switch ((TypeAffinity)type.GetType().GetField("Affinity", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(type))
            {
                case TypeAffinity.Int64:
                    return reader.GetInt64(i);
                case TypeAffinity.Double:
                    return reader.GetDouble(i);
                case TypeAffinity.Text:
                    return reader.GetString(i);
                case TypeAffinity.Blob:
                    byte[] value = new byte[reader.GetBytes(i, 0, null, 0, 0)];
                    reader.GetBytes(i, 0, value, 0, value.Length);
                    return value;
                default:
                    return null;
            }
        }

        private static object ToSqlite(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DateTimeFunction.Canonical, CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            if (value is Guid)
            {
                return value.ToString().ToUpperInvariant();
            }
            if (value is decimal || value is float)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return value ?? DBNull.Value;
        }

        // SQL Server converts a text stored into a datetime or bit column; SQLite does not, so after
        // CREATE TABLE the stand-in adds triggers that store such values in canonical form.
        private void AddConversionTriggers(string table)
        {
            List<string> checks = new List<string>();
            List<string> sets = new List<string>();
            List<string> columns = new List<string>();
            using (SqliteCommand info = new SqliteCommand("PRAGMA table_info([" + table + "])", connection))
            using (SqliteDataReader reader = info.ExecuteReader())
            {
                while (reader.Read())
                {
                    string column = "[" + reader.GetString(1) + "]";
                    string type = Regex.Match(reader.GetString(2), @"^\w*").Value.ToUpperInvariant();
                    if (type == "BIT")
                    {
                        // Only 1, '1' and 'true' in any case become 1, and every other value
                        // becomes 0. So 2 and 'abc' both give 0 here, whereas SQL Server turns any
                        // nonzero number into 1 and rejects non-numeric strings other than TRUE
                        // and FALSE.
                        sets.Add(column + "=CASE WHEN NEW." + column + " IS NULL THEN NULL WHEN NEW." + column + " IN (1,'1') OR upper(NEW." + column + ")='TRUE' THEN 1 ELSE 0 END");
                    }
                    else if (Regex.IsMatch(type, "^(SMALLDATETIME|DATETIME2?|DATE)$"))
                    {
                        checks.Add("(NEW." + column + " IS NOT NULL AND TSQL_DATETIME(NEW." + column + ") IS NULL)");
                        sets.Add(column + "=TSQL_DATETIME(NEW." + column + (type == "DATE" ? ",'yyyy-MM-dd'" : string.Empty) + ")");
                    }
                    else
                    {
                        continue;
                    }
                    columns.Add(column);
                }
            }
            if (columns.Count == 0)
            {
                return;
            }
            string body = " ON [" + table + "] FOR EACH ROW BEGIN SELECT RAISE(ABORT,'Conversion failed when converting date and/or time from character string.') WHERE "
                + (checks.Count > 0 ? string.Join(" OR ", checks) : "0") + "; UPDATE [" + table + "] SET " + string.Join(",", sets) + " WHERE rowid=NEW.rowid; END";
            using (SqliteCommand command = new SqliteCommand("CREATE TRIGGER [" + table + "__tsql_ins] AFTER INSERT" + body
                + "; CREATE TRIGGER [" + table + "__tsql_upd] AFTER UPDATE OF " + string.Join(",", columns) + body, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
