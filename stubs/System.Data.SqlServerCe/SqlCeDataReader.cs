// Stand-in for SqlCeDataReader, SqlCeException and SqlCeInvalidDatabaseFormatException of
// SQL Server Compact (System.Data.SqlServerCe), handing the work on to SQLite through Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Holds the rows of one execution, read at once. Values have the types SQL Server Compact
    /// gives: INT and COUNT as Int32, MONEY and NUMERIC (and arithmetic on them) as Decimal,
    /// DATETIME as DateTime, NVARCHAR as String, NULL as DBNull.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        private string[] _names = new string[0];
        private Type[] _types = new Type[0];
        private List<object[]> _rows = new List<object[]>();
        private int _position = -1;
        private int _recordsAffected = -1;
        private bool _closed;

        internal SqlCeDataReader()
        {
        }

        public override int FieldCount
        {
            get { return _names.Length; }
        }

        public override bool HasRows
        {
            get { return _rows.Count > 0; }
        }

        public override bool IsClosed
        {
            get { return _closed; }
        }

        public override int RecordsAffected
        {
            get { return _recordsAffected; }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        internal int Position
        {
            get { return _position; }
        }

        internal int RowCount
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// The row the Get methods read.
        /// </summary>
        internal virtual object[] CurrentRow
        {
            get { return Row(_position); }
        }

        internal object[] Row(int index)
        {
            if (index < 0 || index >= _rows.Count)
            {
                throw new InvalidOperationException("No data exists for the row/column.");
            }
            return _rows[index];
        }

        public override bool Read()
        {
            if (_position < _rows.Count)
            {
                _position++;
            }
            return _position < _rows.Count;
        }

        public override bool NextResult()
        {
            return false;
        }

        public override void Close()
        {
            _closed = true;
        }

        public override string GetName(int ordinal)
        {
            return _names[ordinal];
        }

        /// <summary>
        /// The first column of that name, in any case.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(_names, n => string.Compare(n, name, StringComparison.OrdinalIgnoreCase) == 0);
            if (ordinal < 0)
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        public override Type GetFieldType(int ordinal)
        {
            return _types[ordinal];
        }

        public override string GetDataTypeName(int ordinal)
        {
            // This gives the .NET type's name, such as Int32 or Decimal, while the library's
            // reader gives the database type's name, such as int or nvarchar.
            return _types[ordinal].Name;
        }

        public override object GetValue(int ordinal)
        {
            return CurrentRow[ordinal];
        }

        public override int GetValues(object[] values)
        {
            object[] row = CurrentRow;
            int count = Math.Min(values.Length, row.Length);
            Array.Copy(row, values, count);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal));
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            // GetBytes always throws in this stub, while SQL Server Compact's reader copies the
            // binary data of a column into the buffer and returns how many bytes it copied.
            throw new NotSupportedException();
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal));
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            // GetChars always throws here too, while the library's reader copies the characters of
            // a text column into the buffer.
            throw new NotSupportedException();
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(GetValue(ordinal));
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal));
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal));
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal));
        }

        public override Guid GetGuid(int ordinal)
        {
            return (Guid)GetValue(ordinal);
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal));
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal));
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal));
        }

        public override string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public override DataTable GetSchemaTable()
        {
            // This stub throws here, while the library's reader returns a DataTable with one row
            // describing each column.
            throw new NotSupportedException();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        /// <summary>
        /// Runs the statement on the transaction's SQLite connection, or else on the connection's
        /// own one where it commits by itself, and keeps its rows. The lock makes each connection
        /// safe to use from several threads.
        /// </summary>
        internal void Load(SqlCeConnection connection, SqlCeTransaction transaction, string text, KeyValuePair<string, object>[] args)
        {
            if (connection == null || connection.Sqlite == null)
            {
                throw new InvalidOperationException("The command needs an open connection");
            }
            string sql = SqlCeDialect.Translate(text, connection.LastIdentity);
            string verb = sql.TrimStart().Split(' ', '\t', '\r', '\n', '(')[0].ToUpperInvariant();
            lock (transaction != null ? (object)transaction : connection)
            {
                SqliteConnection sqlite = transaction != null ? transaction.Sqlite : connection.Sqlite;
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, sqlite))
                    {
                        command.CommandTimeout = 5;
                        foreach (KeyValuePair<string, object> arg in args)
                        {
                            command.Parameters.Add(new SqliteParameter(arg.Key, arg.Value));
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            Fill(reader);
                            _recordsAffected = verb == "INSERT" || verb == "UPDATE" || verb == "DELETE" ? reader.RecordsAffected : -1;
                        }
                    }
                    if (verb == "INSERT" && _recordsAffected > 0)
                    {
                        connection.LastIdentity = Convert.ToInt32(SqlCeDialect.Execute(sqlite, "SELECT last_insert_rowid()"));
                    }
                    if (verb != "SELECT")
                    {
                        SqlCeDialect.Changed();
                        if (verb == "CREATE" || verb == "ALTER")
                        {
                            SqlCeDialect.AddDateTriggers(sqlite);
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new SqlCeException(ex.Message, ex);
                }
            }
        }

        private void Fill(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            string[] names = new string[count];
            Type[] types = new Type[count];
            List<object[]> rows = new List<object[]>();
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                types[i] = SqlCeDialect.ClrType(reader.GetDataTypeName(i));
            }
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = Value(reader, i, types[i]);
                }
                rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                if (types[i] == null)
                {
                    types[i] = ExpressionType(rows, i);
                }
            }
            _names = names;
            _types = types;
            _rows = rows;
        }

        private static object Value(SqliteDataReader reader, int i, Type type)
        {
            if (reader.IsDBNull(i))
            {
                return DBNull.Value;
            }
            if (type == typeof(DateTime))
            {
                object stored;
                try
                {
                    stored = reader.GetDouble(i);
                }
                catch (InvalidCastException)
                {
                    stored = reader.GetString(i);
                }
                DateTime? date = SqlCeDialect.ToDate(stored);
                return date == null ? (object)DBNull.Value : date.Value;
            }
            object value = reader.GetValue(i);
            if (type != null)
            {
                return value.GetType() == type || !(value is IConvertible) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                return (int)(long)value;
            }
            return value is double ? (object)Convert.ToDecimal((double)value) : value;
        }

        /// <summary>
        /// An expression column (SUM, a - b) is Decimal when any of its values came from SQLite
        /// as a double, its whole values then too; otherwise it has the type of its values.
        /// </summary>
        private static Type ExpressionType(List<object[]> rows, int i)
        {
            Type type = null;
            foreach (object[] row in rows)
            {
                if (row[i] is decimal)
                {
                    type = typeof(decimal);
                    break;
                }
                if (type == null && !(row[i] is DBNull))
                {
                    type = row[i].GetType();
                }
            }
            if (type == typeof(decimal))
            {
                foreach (object[] row in rows)
                {
                    if (row[i] is int || row[i] is long)
                    {
                        row[i] = Convert.ToDecimal(row[i]);
                    }
                }
            }
            return type ?? typeof(object);
        }
    }

    /// <summary>
    /// Every error of the engine reaches the program as this exception.
    /// </summary>
    public class SqlCeException : DbException
    {
        /// <summary>
        /// This stub keeps only the message and the inner SqliteException, so it has none of the
        /// Errors collection or NativeError that the library's SqlCeException carries.
        /// </summary>
        internal SqlCeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Caught by the program when it opens the database. A SQLite file has no older format, and a
    /// file that is no database gives a plain SqlCeException, so this one is never thrown.
    /// </summary>
    public sealed class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        private SqlCeInvalidDatabaseFormatException(string message) : base(message, null)
        {
        }
    }
}
