// Part of the SQL Server stand-in (see Program.cs): splits a T-SQL batch into statements and
// rewrites the T-SQL constructs that the project's statements use and SQLite does not take.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    /// <summary>
    /// Statement splitting and the table of T-SQL to SQLite rewrites.
    /// </summary>
    internal static class SqlRewriter
    {
        // The rewrite table: pattern (case-insensitive), replacement; applied in this order.
        private static readonly string[,] Rules =
        {
            // INT IDENTITY(1,1) PRIMARY KEY: an auto-numbered key (SQLite's rowid alias)
            { @"\b(?:BIG)?INT(?:EGER)?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY(?:\s+CLUSTERED)?", "INTEGER PRIMARY KEY AUTOINCREMENT" },
            // NVARCHAR(MAX), VARCHAR(MAX), VARBINARY(MAX): length -1 marks MAX in the declared type
            { @"\b((?:N?VAR)?(?:CHAR|BINARY))\s*\(\s*MAX\s*\)", "$1(-1)" },
            // DEFAULT GETDATE(): SQLite wants an expression default in parentheses
            { @"\bDEFAULT\s+(GETDATE\s*\(\s*\))", "DEFAULT ($1)" },
            // GETDATE(): local time in the canonical stored form
            { @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')" },
            // SCOPE_IDENTITY(), @@IDENTITY
            { @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()" },
            // SELECT [DISTINCT] TOP n ... -> SELECT ... LIMIT n
            { @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+(.*)$", "$1$3 LIMIT $2" },
            // CAST(x AS DATE) <op> @p|'text': both sides as dates
            { @"\bCAST\s*\(\s*([^()]+?)\s+AS\s+DATE\s*\)\s*(=|<>|!=|<=|>=|<|>)\s*(@\w+|'[^']*')", "TSQL_DATETIME($1,'yyyy-MM-dd') $2 TSQL_DATETIME($3,'yyyy-MM-dd')" },
            // datetime columns of CREATE TABLE compare as dates (texts converted as SQL Server does)
            { @"(?<=^\s*CREATE\s+TABLE\b.*[\w\]""]\s+)(SMALLDATETIME|DATETIME2?|DATE)(\s*\(\s*\d+\s*\))?(?=[\s,)])", "$1$2 COLLATE TSQLDT" },
            // bit column = 'True' / 'False'
            { @"(?<![<>!])=\s*'True'", " IN (1,'True')" },
            { @"(?<![<>!])=\s*'False'", " IN (0,'False')" },
        };

        private static readonly Regex[] Patterns = Compile();

        /// <summary>Applies the rewrite table to one statement.</summary>
        public static string Rewrite(string statement)
        {
            for (int i = 0; i < Patterns.Length; i++)
            {
                statement = Patterns[i].Replace(statement, Rules[i, 1]);
            }
            return statement;
        }

        /// <summary>Splits a batch at the semicolons outside texts, names and comments; drops comments and empty statements.</summary>
        public static List<string> Split(string batch)
        {
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i <= batch.Length; i++)
            {
                char c = i < batch.Length ? batch[i] : ';';
                char next = i + 1 < batch.Length ? batch[i + 1] : '\0';
                if (c == '\'' || c == '"' || c == '[')
                {
                    int end = batch.IndexOf(c == '[' ? ']' : c, i + 1);
                    end = end < 0 ? batch.Length - 1 : end;
                    current.Append(batch, i, end - i + 1);
                    i = end;
                }
                else if ((c == '-' && next == '-') || (c == '/' && next == '*'))
                {
                    int end = c == '-' ? batch.IndexOf('\n', i) : batch.IndexOf("*/", i + 2);
                    i = end < 0 ? batch.Length - 1 : (c == '-' ? end : end + 1);
                    current.Append(' ');
                }
                else if (c == ';')
                {
                    string statement = current.ToString().Trim();
                    if (statement.Length > 0)
                    {
                        statements.Add(statement);
                    }
                    current.Length = 0;
                }
                else
                {
                    current.Append(c);
                }
            }
            return statements;
        }

        private static Regex[] Compile()
        {
            Regex[] patterns = new Regex[Rules.GetLength(0)];
            for (int i = 0; i < patterns.Length; i++)
            {
                patterns[i] = new Regex(Rules[i, 0], RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return patterns;
        }
    }
}
