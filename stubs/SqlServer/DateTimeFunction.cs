// Part of the SQL Server stand-in (see Program.cs): the SQLite function TSQL_DATETIME(value [, format])
// that does SQL Server's implicit text-to-datetime conversion (us_english, month/day/year) and gives
// the canonical sortable text in which datetimes are stored; NULL when the text is no date.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>
    /// TSQL_DATETIME(value [, format]): a date/time text in any form SQL Server takes, as canonical text.
    /// </summary>
    [SqliteFunction(Name = "TSQL_DATETIME", Arguments = -1, FuncType = FunctionType.Scalar)]
    public sealed class DateTimeFunction : SqliteFunction
    {
        /// <summary>The form in which datetime values are stored.</summary>
        public const string Canonical = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly CultureInfo UsEnglish = new CultureInfo("en-US");

        /// <summary>Converts args[0]; args[1], when given, is the .NET format of the result.</summary>
        public override object Invoke(object[] args)
        {
            DateTime value;
            if (args.Length == 0 || !TryParse(args[0], out value))
            {
                return null;
            }
            return value.ToString(args.Length > 1 ? Convert.ToString(args[1], CultureInfo.InvariantCulture) : Canonical, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses a text as SQL Server does with language us_english (mdy, ISO, 12-hour times).</summary>
        public static bool TryParse(object text, out DateTime value)
        {
            string s = text as string;
            value = DateTime.MinValue;
            return s != null && DateTime.TryParse(s.Trim(), UsEnglish, DateTimeStyles.AllowWhiteSpaces, out value);
        }
    }
}
