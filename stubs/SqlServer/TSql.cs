// Part of the SQL Server stand-in: turns the T-SQL constructs that the project's statements use
// and SQLite lacks into SQLite, and registers getdate, dateadd and convert as SQLite functions.
using Mono.Data.Sqlite;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class TSql
    {
        private static readonly string[,] Rules =
        {
            { @"\bTOP\s+(100\s+PERCENT|1)\b", "" },
            { @"\bDELETE\s+(\w+)\s+FROM\s+(\w+)\s+\1\b", "DELETE FROM $2 AS $1" },
            { @"\bUPDATE\s+(\w+)\s+SET\b(.*?)\bFROM\s+(\w+)\s+\1\b", "UPDATE $3 AS $1 SET$2" },
            { @"\bISNULL\s*\(", "IFNULL(" },
            { @"\+(\s*')", "||$1" },
            { @"\b((DATEADD|CONVERT)\s*\(\s*)(\w+(\(\d+\))?)", "$1'$3'" },
        };

        public static string Translate(string sql)
        {
            for (int i = 0; i < Rules.GetLength(0); i++)
            {
                sql = Regex.Replace(sql, Rules[i, 0], Rules[i, 1], RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return sql;
        }

        /// <summary>
        /// Dates are kept as text in one sortable form, so SQLite compares them as SQL Server would.
        /// </summary>
        public static string Format(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static DateTime Parse(object value)
        {
            return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        public static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(DateAdd));
            SqliteFunction.RegisterFunction(typeof(ConvertTo));
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Returns the local time as text in Format's layout, where SQL Server's GETDATE
                // returns a datetime value.
                return Format(DateTime.Now);
            }
        }

        /// <summary>
        /// DATEADD(part, number, date) for the parts day, month and year.
        /// </summary>
        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime date = Parse(args[2]);
                int number = Convert.ToInt32(args[1]);
                // Only day, month and year are handled; any other part throws here, whereas SQL
                // Server's DATEADD also takes hour, minute, week and more.
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "day": return Format(date.AddDays(number));
                    case "month": return Format(date.AddMonths(number));
                    case "year": return Format(date.AddYears(number));
                    default: throw new NotSupportedException("DATEADD " + args[0]);
                }
            }
        }

        /// <summary>
        /// CONVERT(datetime, text) and CONVERT(char(n), date, 111), style 111 being yyyy/mm/dd.
        /// </summary>
        [SqliteFunction(Name = "CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string type = args[0].ToString().ToLowerInvariant();
                if (type == "datetime")
                {
                    return Format(Parse(args[1]));
                }
                // Styles other than 111 leave the value's plain text here, whereas SQL Server
                // formats a date by each style code.
                string text = args.Length > 2 && Convert.ToInt32(args[2]) == 111
                    ? Parse(args[1]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) : args[1].ToString();
                Match size = Regex.Match(type, @"\((\d+)\)");
                return size.Success && text.Length > int.Parse(size.Groups[1].Value) ? text.Substring(0, int.Parse(size.Groups[1].Value)) : text;
            }
        }
    }
}
