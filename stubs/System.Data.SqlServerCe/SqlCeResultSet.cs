// Stand-in for SqlCeResultSet, ResultSetOptions, ResultSetView, RowView and SqlCeUpdatableRecord of
// SQL Server Compact (System.Data.SqlServerCe), handing the work on to SQLite through Mono.Data.Sqlite.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// The library's enum also has None (0) and Insensitive (8), which this stub lacks.
    /// </summary>
    [Flags]
    public enum ResultSetOptions
    {
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4
    }

    /// <summary>
    /// The rows are read at once. A Sensitive result set reads them again when data has changed
    /// since, the next time it is read. While its view is bound, the Get methods and the indexer
    /// read the row that the bound BindingSource has as current.
    /// </summary>
    public class SqlCeResultSet : SqlCeDataReader
    {
        private SqlCeConnection _connection;
        private string _text;
        private KeyValuePair<string, object>[] _args;
        private bool _sensitive;
        private long _version;
        private ResultSetView _view;

        public SqlCeResultSet()
        {
        }

        public ResultSetView ResultSetView
        {
            get
            {
                if (_view == null)
                {
                    _view = new ResultSetView(this);
                }
                return _view;
            }
        }

        public override bool HasRows
        {
            get
            {
                Refresh();
                return base.HasRows;
            }
        }

        internal override object[] CurrentRow
        {
            get
            {
                Refresh();
                return Row(_view == null ? Position : _view.BoundPosition(Position));
            }
        }

        internal void Open(SqlCeConnection connection, SqlCeTransaction transaction, string text, KeyValuePair<string, object>[] args,
            ResultSetOptions options)
        {
            _connection = connection;
            _text = text;
            _args = args;
            _sensitive = (options & ResultSetOptions.Sensitive) != 0;
            _version = SqlCeDialect.Version;
            Load(connection, transaction, text, args);
        }

        internal object[] RowAt(int index)
        {
            Refresh();
            return Row(index);
        }

        private void Refresh()
        {
            if (_sensitive && _version != SqlCeDialect.Version)
            {
                _version = SqlCeDialect.Version;
                int count = RowCount;
                Load(_connection, null, _text, _args);
                if (_view != null && count != RowCount)
                {
                    _view.Fill();
                }
            }
        }
    }

    /// <summary>
    /// The rows as a list of RowView, bindable to a BindingSource and a DataGrid by column name.
    /// </summary>
    public sealed class ResultSetView : BindingList<RowView>, IBindingList, ITypedList
    {
        private readonly SqlCeResultSet _resultSet;
        private readonly List<object> _listeners = new List<object>();

        internal ResultSetView(SqlCeResultSet resultSet)
        {
            _resultSet = resultSet;
            // In this stub a bound grid cannot edit, add or remove rows through the view, while
            // the library's view of an Updatable result set lets it change, add and delete rows.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            Fill();
        }

        /// <summary>
        /// A BindingSource (or CurrencyManager) subscribes here when the view becomes its data
        /// source; its Position is the result set's current row.
        /// </summary>
        event ListChangedEventHandler IBindingList.ListChanged
        {
            add
            {
                _listeners.Add(value.Target);
                ListChanged += value;
            }
            remove
            {
                _listeners.Remove(value.Target);
                ListChanged -= value;
            }
        }

        internal void Fill()
        {
            RaiseListChangedEvents = false;
            ClearItems();
            for (int i = 0; i < _resultSet.RowCount; i++)
            {
                Add(new RowView(_resultSet, i));
            }
            RaiseListChangedEvents = true;
            ResetBindings();
        }

        internal int BoundPosition(int position)
        {
            for (int i = _listeners.Count - 1; i >= 0; i--)
            {
                PropertyInfo property = _listeners[i] == null ? null : _listeners[i].GetType().GetProperty("Position", typeof(int));
                if (property != null)
                {
                    return (int)property.GetValue(_listeners[i], null);
                }
            }
            return position;
        }

        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptor[] columns = new PropertyDescriptor[_resultSet.FieldCount];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new ColumnDescriptor(_resultSet.GetName(i), i, _resultSet.GetFieldType(i));
            }
            return new PropertyDescriptorCollection(columns);
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        private sealed class ColumnDescriptor : PropertyDescriptor
        {
            private readonly int _ordinal;
            private readonly Type _type;

            public ColumnDescriptor(string name, int ordinal, Type type) : base(name, null)
            {
                _ordinal = ordinal;
                _type = type;
            }

            public override Type ComponentType
            {
                get { return typeof(RowView); }
            }

            /// <summary>
            /// Every column is read-only here, and SetValue below throws, so a grid cell cannot
            /// write back to the row as it can with the library's view.
            /// </summary>
            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                get { return _type; }
            }

            public override object GetValue(object component)
            {
                return ((RowView)component).Value(_ordinal);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                throw new NotSupportedException();
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One row of a ResultSetView.
    /// </summary>
    public sealed class RowView
    {
        private readonly SqlCeResultSet _resultSet;
        private readonly int _index;

        internal RowView(SqlCeResultSet resultSet, int index)
        {
            _resultSet = resultSet;
            _index = index;
        }

        public SqlCeUpdatableRecord UpdatableRecord
        {
            get { return new SqlCeUpdatableRecord(_resultSet, _index); }
        }

        internal object Value(int ordinal)
        {
            return _resultSet.RowAt(_index)[ordinal];
        }
    }

    /// <summary>
    /// Reads the row of its RowView, as it is now in a Sensitive result set.
    /// </summary>
    public sealed class SqlCeUpdatableRecord
    {
        private readonly SqlCeResultSet _resultSet;
        private readonly int _index;

        /// <summary>
        /// Only getters exist in this stub, while the library's record also sets values, through
        /// SetValue, SetInt32 and the like, for the result set's Update and Insert.
        /// </summary>
        internal SqlCeUpdatableRecord(SqlCeResultSet resultSet, int index)
        {
            _resultSet = resultSet;
            _index = index;
        }

        public int GetOrdinal(string name)
        {
            return _resultSet.GetOrdinal(name);
        }

        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(Value(ordinal));
        }

        public decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(Value(ordinal));
        }

        public DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(Value(ordinal));
        }

        public string GetString(int ordinal)
        {
            return (string)Value(ordinal);
        }

        private object Value(int ordinal)
        {
            return _resultSet.RowAt(_index)[ordinal];
        }
    }
}
