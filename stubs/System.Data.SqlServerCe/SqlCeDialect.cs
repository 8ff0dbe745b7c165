// Stand-in for the SQL dialect and storage of SQL Server Compact (System.Data.SqlServerCe), on top of
// SQLite through Mono.Data.Sqlite. Not part of the vendor's API: the other files of this stand-in use it.
//
// Dates are stored as numbers yyyyMMdd plus the fraction of the day (2024-01-05 12:00 is 20240105.5),
// so that a 'yyyyMMdd' string written to or compared with a DATETIME column (NUMERIC affinity in
// SQLite) is the same value as that day's midnight, and <, >=, BETWEEN and = compare dates right.
// Text written to a DATETIME column as a literal is turned into that number by a trigger.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private static readonly string[] _dateFormats =
        {
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm"
        };

        /// <summary>
        /// Goes up on every statement that may change data, in any connection of the process;
        /// Sensitive result sets read their rows again when it has moved.
        /// </summary>
        private static long _version;

        static SqlCeDialect()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
            SqliteFunction.RegisterFunction(typeof(UpperFunction));
            SqliteFunction.RegisterFunction(typeof(LikeFunction));
            SqliteFunction.RegisterFunction(typeof(CeDateFunction));
        }

        internal static long Version
        {
            get { return Interlocked.Read(ref _version); }
        }

        internal static void Changed()
        {
            Interlocked.Increment(ref _version);
        }

        /// <summary>
        /// Opens the file in WAL mode, so that other connections to it read while one writes, and
        /// with a lock wait like the engine's lock timeout. A missing file is created empty.
        /// </summary>
        internal static SqliteConnection Open(string path)
        {
            SqliteConnection sqlite = new SqliteConnection("Data Source=" + path + ";Journal Mode=WAL");
            try
            {
                sqlite.Open();
                Execute(sqlite, "PRAGMA busy_timeout=5000");
            }
            catch (SqliteException ex)
            {
                sqlite.Dispose();
                throw new SqlCeException(ex.Message, ex);
            }
            return sqlite;
        }

        internal static object Execute(SqliteConnection sqlite, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, sqlite))
            {
                command.CommandTimeout = 5;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Rewrites what SQLite lacks: @@IDENTITY becomes the connection's last identity, the
        /// datepart of DATEDIFF a string and a Unicode literal N'..' a plain one. In DDL an
        /// IDENTITY column becomes a key that never reuses an id, and MONEY and NUMERIC columns
        /// store doubles (REAL affinity), so that sums and arithmetic on them come back as
        /// doubles, read as Decimal, even for whole amounts.
        /// </summary>
        internal static string Translate(string text, object identity)
        {
            string sql = Regex.Replace(text, @"@@IDENTITY\b", identity == null ? "NULL" : identity.ToString(), RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bDATEDIFF\s*\(\s*(\w+)\s*,", "DATEDIFF('$1',", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"'(?:[^']|'')*'|\bN(?=')", m => m.Length == 1 ? string.Empty : m.Value,
                RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s", RegexOptions.IgnoreCase))
            {
                sql = Regex.Replace(sql, @"\b(MONEY|NUMERIC|DECIMAL)\b", "$1 REAL", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bINT(EGER)?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?",
                    "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            }
            return sql;
        }

        /// <summary>
        /// The .NET type SQL Server Compact gives for a declared column type; null for an
        /// expression, which has none.
        /// </summary>
        internal static Type ClrType(string declared)
        {
            string name = declared.Trim().Split('(', ' ')[0].ToUpperInvariant();
            if (name.Length == 0)
            {
                return null;
            }
            if (name.Contains("DATE") || name.Contains("TIME"))
            {
                return typeof(DateTime);
            }
            if (name.Contains("CHAR") || name.Contains("TEXT"))
            {
                return typeof(string);
            }
            switch (name)
            {
                case "INT":
                case "INTEGER":
                    return typeof(int);
                case "BIGINT":
                    return typeof(long);
                case "SMALLINT":
                    return typeof(short);
                case "TINYINT":
                    return typeof(byte);
                case "BIT":
                    return typeof(bool);
                case "MONEY":
                case "NUMERIC":
                case "DECIMAL":
                    return typeof(decimal);
                case "FLOAT":
                    return typeof(double);
                case "REAL":
                    return typeof(float);
            }
            return null;
        }

        /// <summary>
        /// The stored number of a date, to the millisecond.
        /// </summary>
        internal static double ToNumber(DateTime value)
        {
            DateTime date = new DateTime((value.Ticks + 5000) / 10000 * 10000);
            return date.Year * 10000 + date.Month * 100 + date.Day + date.TimeOfDay.TotalMilliseconds / 86400000d;
        }

        internal static DateTime FromNumber(double value)
        {
            int day = (int)Math.Floor(value);
            return new DateTime(day / 10000, day / 100 % 100, day % 100).AddMilliseconds(Math.Round((value - day) * 86400000d));
        }

        internal static bool TryParse(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text.Trim(), _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        /// <summary>
        /// A parameter's value for a DATETIME parameter: a DateTime or a date written as text.
        /// </summary>
        internal static DateTime ToDateTime(object value)
        {
            DateTime date;
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            if (TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out date))
            {
                return date;
            }
            throw new FormatException("Not a date: " + value);
        }

        /// <summary>
        /// A stored date (number or text) as DateTime, or null when it is none.
        /// </summary>
        internal static DateTime? ToDate(object value)
        {
            DateTime date;
            if ((value is long || value is double) && Convert.ToDouble(value) >= 10101)
            {
                return FromNumber(Convert.ToDouble(value));
            }
            if (value is string && TryParse((string)value, out date))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// Adds, for every DATETIME column, triggers that turn text written to it into the stored
        /// number. Run after each CREATE or ALTER statement.
        /// </summary>
        internal static void AddDateTriggers(SqliteConnection sqlite)
        {
            List<string[]> columns = new List<string[]>();
            using (SqliteCommand command = new SqliteCommand(
                "SELECT m.name, c.name, c.type FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table'", sqlite))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (ClrType(reader.GetString(2)) == typeof(DateTime))
                    {
                        columns.Add(new string[] { reader.GetString(0), reader.GetString(1) });
                    }
                }
            }
            foreach (string[] c in columns)
            {
                string body = " ON [" + c[0] + "] WHEN typeof(NEW.[" + c[1] + "]) = 'text' BEGIN UPDATE [" + c[0] + "] SET [" + c[1]
                    + "] = CEDATE(NEW.[" + c[1] + "]) WHERE rowid = NEW.rowid; END";
                Execute(sqlite, "CREATE TRIGGER IF NOT EXISTS [sqlce_" + c[0] + "_" + c[1] + "_i] AFTER INSERT" + body);
                Execute(sqlite, "CREATE TRIGGER IF NOT EXISTS [sqlce_" + c[0] + "_" + c[1] + "_u] AFTER UPDATE OF [" + c[1] + "]" + body);
            }
        }

        /// <summary>
        /// GETDATE(): the local date and time.
        /// </summary>
        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDateFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return ToNumber(DateTime.Now);
            }
        }

        /// <summary>
        /// DATEDIFF('d', a, b): the number of day boundaries from a to b.
        /// </summary>
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiffFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? start = ToDate(args[1]);
                DateTime? end = ToDate(args[2]);
                string part = Convert.ToString(args[0]).ToLowerInvariant();
                if (start == null || end == null || (part != "d" && part != "dd" && part != "day"))
                {
                    return DBNull.Value;
                }
                return (end.Value.Date - start.Value.Date).Days;
            }
        }

        /// <summary>
        /// UPPER with the case of every alphabet, Cyrillic included.
        /// </summary>
        [SqliteFunction(Name = "UPPER", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class UpperFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is DBNull ? args[0] : Convert.ToString(args[0], CultureInfo.InvariantCulture).ToUpperInvariant();
            }
        }

        /// <summary>
        /// LIKE that ignores case in every alphabet, as the engine's default collation does.
        /// SQLite calls it as like(pattern, value).
        /// </summary>
        [SqliteFunction(Name = "LIKE", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class LikeFunction : SqliteFunction
        {
            private string _pattern;
            private Regex _regex;

            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull)
                {
                    return DBNull.Value;
                }
                string pattern = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                if (pattern != _pattern)
                {
                    _regex = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$",
                        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
                    _pattern = pattern;
                }
                return _regex.IsMatch(Convert.ToString(args[1], CultureInfo.InvariantCulture)) ? 1 : 0;
            }
        }

        /// <summary>
        /// CEDATE(text): the stored number of a date written as text; other text stays as it is.
        /// </summary>
        [SqliteFunction(Name = "CEDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class CeDateFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? date = ToDate(args[0]);
                return date == null ? args[0] : ToNumber(date.Value);
            }
        }
    }
}
