// Part of the SQL Server stand-in (see Program.cs): an error to be sent to the client as a SQL
// Server error (number, class 16), so that SqlClient throws SqlException with that Number.
using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>
    /// A SQL Server error raised while running a request.
    /// </summary>
    internal sealed class SqlError : Exception
    {
        /// <summary>Creates an error with the SQL Server error number and message.</summary>
        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }

        /// <summary>The SQL Server error number.</summary>
        public int Number { get; private set; }

        /// <summary>Maps a SQLite error to the SQL Server error that the same mistake gives.</summary>
        public static SqlError FromSqlite(SqliteException error)
        {
            string text = error.Message;
            Match m;
            if ((m = Regex.Match(text, @"no such table: (?:\w+\.)?(\S+)")).Success)
            {
                return new SqlError(208, "Invalid object name '" + m.Groups[1].Value + "'.");
            }
            if ((m = Regex.Match(text, @"no such column: (?:\S+\.)?(\S+)")).Success)
            {
                return new SqlError(207, "Invalid column name '" + m.Groups[1].Value + "'.");
            }
            if ((m = Regex.Match(text, @"near ""([^""]*)"": syntax error")).Success)
            {
                return new SqlError(102, "Incorrect syntax near '" + m.Groups[1].Value + "'.");
            }
            if (Regex.IsMatch(text, "syntax error|incomplete input"))
            {
                return new SqlError(102, "Incorrect syntax near the end of the statement.");
            }
            if ((m = Regex.Match(text, @"UNIQUE constraint failed: (\w+)\.")).Success)
            {
                return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + m.Groups[1].Value + "'.");
            }
            if ((m = Regex.Match(text, "Conversion failed.*")).Success)
            {
                return new SqlError(241, m.Value.Trim());
            }
            return new SqlError(50000, text.Replace("\r\n", ": ").Replace('\n', ' '));
        }
    }
}
