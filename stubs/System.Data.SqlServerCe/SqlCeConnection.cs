// Stand-in for SqlCeConnection, SqlCeTransaction and SqlCeEngine of SQL Server Compact
// (System.Data.SqlServerCe), handing the work on to SQLite through Mono.Data.Sqlite.
//
// The connection string's Password and Encrypt Database are accepted and have no effect: SQLite here
// has no encryption, so the database file is neither encrypted nor protected by the password.
// Data Source may be a file: URI and may use backslashes; Open creates an empty database when the
// file is missing.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private string _path;
        private SqliteConnection _sqlite;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return FilePath(_connectionString); }
        }

        public override string ServerVersion
        {
            get { return string.Empty; }
        }

        public override ConnectionState State
        {
            get { return _sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>
        /// The open SQLite connection on which commands without a transaction run, each committed
        /// on its own.
        /// </summary>
        internal SqliteConnection Sqlite
        {
            get { return _sqlite; }
        }

        internal string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// The last identity inserted on this connection, for SELECT @@IDENTITY; null before the
        /// first insert.
        /// </summary>
        internal object LastIdentity { get; set; }

        public override void Open()
        {
            if (_sqlite == null)
            {
                _path = FilePath(_connectionString);
                _sqlite = SqlCeDialect.Open(_path);
            }
        }

        public override void Close()
        {
            if (_sqlite != null)
            {
                _sqlite.Dispose();
                _sqlite = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Transactions on one connection are independent of each other and of the commands that
        /// have none.
        /// </summary>
        public new SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(this);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = this;
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The full path named by Data Source: "file:/dir\x.sdf", "file:///dir/x.sdf" and
        /// "/dir/x.sdf" name the same file.
        /// </summary>
        internal static string FilePath(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && string.Compare(part.Substring(0, equals).Replace(" ", string.Empty), "DataSource", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string path = part.Substring(equals + 1).Trim().Replace('\\', '/');
                    if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        path = Uri.UnescapeDataString(path.Substring(5));
                        while (path.StartsWith("//"))
                        {
                            path = path.Substring(1);
                        }
                    }
                    return System.IO.Path.GetFullPath(path);
                }
            }
            throw new ArgumentException("Data Source is missing from the connection string");
        }
    }

    /// <summary>
    /// A transaction as SQL Server Compact has it: it takes its own SQLite connection and begins
    /// only at the first command that uses it, so one that no command uses changes and locks
    /// nothing; once committed or rolled back it no longer counts, and a command still holding it
    /// runs on its own.
    /// </summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        private SqliteConnection _sqlite;
        private bool _done;

        internal SqlCeTransaction(SqlCeConnection connection)
        {
            _connection = connection;
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.ReadCommitted; }
        }

        internal bool Active
        {
            get { return !_done; }
        }

        /// <summary>
        /// The SQLite connection of the transaction, begun at the first use. Callers hold the lock
        /// on this transaction.
        /// </summary>
        internal SqliteConnection Sqlite
        {
            get
            {
                if (_sqlite == null)
                {
                    SqliteConnection sqlite = SqlCeDialect.Open(_connection.Path);
                    try
                    {
                        SqlCeDialect.Execute(sqlite, "BEGIN IMMEDIATE");
                    }
                    catch (SqliteException ex)
                    {
                        sqlite.Dispose();
                        throw new SqlCeException(ex.Message, ex);
                    }
                    _sqlite = sqlite;
                }
                return _sqlite;
            }
        }

        public override void Commit()
        {
            End("COMMIT");
        }

        public override void Rollback()
        {
            End("ROLLBACK");
        }

        private void End(string sql)
        {
            lock (this)
            {
                _done = true;
                if (_sqlite == null)
                {
                    return;
                }
                try
                {
                    SqlCeDialect.Execute(_sqlite, sql);
                }
                catch (SqliteException ex)
                {
                    throw new SqlCeException(ex.Message, ex);
                }
                finally
                {
                    // Closing also rolls back what a failed COMMIT left.
                    _sqlite.Dispose();
                    _sqlite = null;
                    SqlCeDialect.Changed();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_done)
            {
                Rollback();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Maintenance of the database file, done beside any open connection: Shrink compacts it,
    /// and Upgrade, as a SQLite file has no older format, only checks that it is a database.
    /// </summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void Shrink()
        {
            Run("VACUUM");
        }

        public void Upgrade()
        {
            Run("SELECT COUNT(*) FROM sqlite_master");
        }

        public void Dispose()
        {
        }

        private void Run(string sql)
        {
            using (SqliteConnection sqlite = SqlCeDialect.Open(SqlCeConnection.FilePath(_connectionString)))
            {
                try
                {
                    SqlCeDialect.Execute(sqlite, sql);
                }
                catch (SqliteException ex)
                {
                    throw new SqlCeException(ex.Message, ex);
                }
            }
        }
    }
}
