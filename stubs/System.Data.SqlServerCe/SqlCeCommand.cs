// Stand-in for SqlCeCommand, SqlCeParameter, SqlCeParameterCollection and SqlCeDataAdapter of
// SQL Server Compact (System.Data.SqlServerCe), handing the work on to SQLite through Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Each execution reads its rows at once into the reader it returns, so several readers of one
    /// command or connection stay open beside later commands and no SQLite statement is left open.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();
        private string _commandText = string.Empty;
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText)
        {
            _commandText = commandText;
        }

        public override string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Execute(new SqlCeDataReader()).RecordsAffected;
        }

        /// <summary>
        /// The first column of the first row; null when there is no row.
        /// </summary>
        public override object ExecuteScalar()
        {
            SqlCeDataReader reader = Execute(new SqlCeDataReader());
            return reader.Read() ? reader.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return Execute(new SqlCeDataReader());
        }

        /// <summary>
        /// The behavior argument is ignored in this stub, so flags such as
        /// CommandBehavior.CloseConnection or SingleRow change nothing and the connection stays
        /// open after the reader is closed, whereas SQL Server Compact honours them as other
        /// ADO.NET providers do.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader();
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return ExecuteResultSet(options, new SqlCeResultSet());
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options, SqlCeResultSet resultSet)
        {
            resultSet.Open(_connection, ActiveTransaction, _commandText, _parameters.Values(), options);
            return resultSet;
        }

        private SqlCeTransaction ActiveTransaction
        {
            get { return _transaction != null && _transaction.Active ? _transaction : null; }
        }

        private SqlCeDataReader Execute(SqlCeDataReader reader)
        {
            reader.Load(_connection, ActiveTransaction, _commandText, _parameters.Values());
            return reader;
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        private string _parameterName = string.Empty;
        private string _sourceColumn = string.Empty;
        private SqlDbType _sqlDbType = SqlDbType.NVarChar;
        private bool _typed;

        public SqlCeParameter()
        {
            SourceVersion = DataRowVersion.Current;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType) : this()
        {
            _parameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value) : this(parameterName, dbType)
        {
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            _sourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
            Value = value;
        }

        /// <summary>
        /// Once set, the value is converted to this type when the command runs: a decimal in an Int
        /// parameter is stored as an integer.
        /// </summary>
        public SqlDbType SqlDbType
        {
            get { return _sqlDbType; }
            set
            {
                _sqlDbType = value;
                _typed = true;
            }
        }

        /// <summary>
        /// In this stub DbType is stored on its own, apart from SqlDbType: setting it neither
        /// changes SqlDbType nor marks the parameter as typed, so it has no effect on the
        /// conversion in StoredValue. In SQL Server Compact, setting either of the two sets the
        /// other.
        /// </summary>
        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return _sourceColumn; }
            set { _sourceColumn = value; }
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _typed = false;
        }

        /// <summary>
        /// The value as SQLite stores it: numbers as integers or doubles, dates as the number
        /// yyyyMMdd plus the fraction of the day, NULL for null and DBNull.
        /// </summary>
        internal object StoredValue()
        {
            object value = Value;
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            if (_typed)
            {
                switch (_sqlDbType)
                {
                    case SqlDbType.Int:
                    case SqlDbType.BigInt:
                    case SqlDbType.SmallInt:
                    case SqlDbType.TinyInt:
                        return (long)Math.Truncate(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                    case SqlDbType.Bit:
                        return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0 ? 1L : 0L;
                    case SqlDbType.Decimal:
                    case SqlDbType.Money:
                    case SqlDbType.SmallMoney:
                    case SqlDbType.Float:
                    case SqlDbType.Real:
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case SqlDbType.DateTime:
                    case SqlDbType.SmallDateTime:
                        return SqlCeDialect.ToNumber(SqlCeDialect.ToDateTime(value));
                    case SqlDbType.NVarChar:
                    case SqlDbType.NChar:
                    case SqlDbType.NText:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            if (value is DateTime)
            {
                return SqlCeDialect.ToNumber((DateTime)value);
            }
            if (value is decimal || value is float)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            return value;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        internal SqlCeParameterCollection()
        {
        }

        public new SqlCeParameter this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public new SqlCeParameter this[string parameterName]
        {
            get { return _items[CheckedIndex(parameterName)]; }
            set { _items[CheckedIndex(parameterName)] = value; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override object SyncRoot
        {
            get { return ((ICollection)_items).SyncRoot; }
        }

        public SqlCeParameter Add(SqlCeParameter value)
        {
            _items.Add(value);
            return value;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            return Add(new SqlCeParameter(parameterName, type));
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            return Add(parameter);
        }

        public override int Add(object value)
        {
            Add((SqlCeParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return _items.Contains(value as SqlCeParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return _items.IndexOf(value as SqlCeParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => string.Compare(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, (SqlCeParameter)value);
        }

        public override void Remove(object value)
        {
            _items.Remove(value as SqlCeParameter);
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            _items.RemoveAt(CheckedIndex(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return this[parameterName];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = (SqlCeParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            this[parameterName] = (SqlCeParameter)value;
        }

        private int CheckedIndex(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException("No parameter named " + parameterName);
            }
            return index;
        }

        /// <summary>
        /// The names and stored values the command binds, taken when it runs.
        /// </summary>
        internal KeyValuePair<string, object>[] Values()
        {
            return _items.ConvertAll(p => new KeyValuePair<string, object>(p.ParameterName, p.StoredValue())).ToArray();
        }
    }

    /// <summary>
    /// The typed table adapters' DbDataAdapter: Fill and Update work through the commands above.
    /// </summary>
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new SqlCeCommand InsertCommand
        {
            get { return (SqlCeCommand)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        public new SqlCeCommand UpdateCommand
        {
            get { return (SqlCeCommand)base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        public new SqlCeCommand DeleteCommand
        {
            get { return (SqlCeCommand)base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }
    }
}
