/*
 * Table adapters that fill typed DataTables of the dsOrders dataset from a local SQL Server
 * Compact file, plus a helper that tells two runtimes apart by the core library's assembly name.
 * Each adapter builds its SqlCeDataAdapter, its own SqlCeConnection and its array of SELECT
 * commands lazily, on first use of the matching property. Each Fill method installs one of those
 * commands as the adapter's SelectCommand, sets its parameters, clears the target table if
 * ClearBeforeFill is true, and returns the row count from DataAdapter.Fill. Unless Connection is
 * assigned, the connection points to an .sdf file in the executing assembly's directory.
 */
namespace SollaVan.dsOrdersTableAdapters
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Reflection;

    #region Class dtRouteTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtRouteTableAdapter : global::System.ComponentModel.Component
    {
        /// <summary>
        /// Created by InitAdapter on the first read of Adapter. It holds only the table mapping
        /// until a Fill method sets SelectCommand.
        /// </summary>
        private SqlCeDataAdapter _adapter;

        /// <summary>
        /// Null until Connection is read or set. Reading it first builds the default file
        /// connection.
        /// </summary>
        private SqlCeConnection _connection;

        /// <summary>
        /// Index 0 is the route query used by FillRoutes, and index 1 is the query used by
        /// FillDebtors.
        /// </summary>
        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// When true, which the constructor sets, each Fill clears the DataTable first, so rows are
        /// replaced rather than added to.
        /// </summary>
        private bool _clearBeforeFill;
        /// <summary>
        /// Only sets ClearBeforeFill. The adapter, connection and commands are built on first use.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtRouteTableAdapter()
        {
            this.ClearBeforeFill = true;
        }
        /// <summary>
        /// The first read calls InitAdapter, so the table mapping is in place before any Fill.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                if ((this._adapter == null))
                {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SqlCeConnection Connection
        {
            get
            {
                if ((this._connection == null))
                {
                    this.InitConnection();
                }
                return this._connection;
            }
            // The field is set first, and then reading CommandCollection may build the commands.
            // Building them reads Connection, which already returns the new value, so every
            // command ends up on it.
            set
            {
                this._connection = value;
                if ((Adapter.InsertCommand != null))
                {
                    Adapter.InsertCommand.Connection = value;
                }
                if ((Adapter.DeleteCommand != null))
                {
                    Adapter.DeleteCommand.Connection = value;
                }
                if ((Adapter.UpdateCommand != null))
                {
                    Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1))
                {
                    if ((this.CommandCollection[i] != null))
                    {
                        this.CommandCollection[i].Connection = value;
                    }
                }
            }
        }
        /// <summary>
        /// The first read builds the commands, and building them reads Connection, so reading this
        /// property can also create the default connection.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected SqlCeCommand[] CommandCollection
        {
            get
            {
                if ((this._commandCollection == null))
                {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ClearBeforeFill
        {
            get
            {
                return this._clearBeforeFill;
            }
            set
            {
                this._clearBeforeFill = value;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitAdapter()
        {
            this._adapter = new SqlCeDataAdapter();
            DataTableMapping tableMapping = new DataTableMapping();
            // This one mapping serves both queries. The route query supplies Id, CurrentSaldo,
            // Name, Address, Nomer and Closed, and the debtor query supplies Name, CurrentSaldo,
            // Id and SrokOpl, so each fill leaves the other query's columns unfilled.
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "dtRoute";
            tableMapping.ColumnMappings.Add("Name", "Name");
            tableMapping.ColumnMappings.Add("CurrentSaldo", "CurrentSaldo");
            tableMapping.ColumnMappings.Add("Address", "Address");
            tableMapping.ColumnMappings.Add("Nomer", "Nomer");
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("Closed", "Closed");
            tableMapping.ColumnMappings.Add("SrokOpl", "SrokOpl");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // CodeBase gives the assembly's location, GetDirectoryName drops the file name, and
            // the database file name is appended after a backslash. The connection is only created
            // here, not opened, and DataAdapter.Fill opens and closes a closed connection itself.
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            this._commandCollection = new SqlCeCommand[2];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // Returns route points for the given weekday plus those with no weekday, in Nomer
            // order. The left joins keep a point even without a matching action, address or
            // customer. An action joins only when its date equals @today, so Closed is null for
            // points with no action that day. For example, @day_of_week 3 returns rows whose
            // DayOfWeek is 3 or null.
            this._commandCollection[0].CommandText = @"SELECT     RoutePoint.Id, Customer.CurrentSaldo, Customer.Name, DeliveryAddress.Name AS Address, RoutePoint.Nomer, RoutePointAction.Closed
FROM         RoutePoint LEFT OUTER JOIN
                      RoutePointAction ON RoutePointAction.IdAddress = RoutePoint.IdAddress AND RoutePointAction.IdCustomer = RoutePoint.IdCustomer AND 
                      RoutePointAction.DateAction = @today LEFT OUTER JOIN
                      DeliveryAddress ON RoutePoint.IdAddress = DeliveryAddress.id LEFT OUTER JOIN
                      Customer ON Customer.Id = RoutePoint.IdCustomer
WHERE     (RoutePoint.DayOfWeek = @day_of_week) OR
                      (RoutePoint.DayOfWeek IS NULL)
ORDER BY RoutePoint.Nomer";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // FillRoutes sets parameters by position, with 0 for @today and 1 for @day_of_week, so
            // this order must stay the same.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@today", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateAction", System.Data.DataRowVersion.Current, null));
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@day_of_week", System.Data.SqlDbType.TinyInt, 1, System.Data.ParameterDirection.Input, true, 0, 0, "DayOfWeek", System.Data.DataRowVersion.Current, null));
            this._commandCollection[1] = new SqlCeCommand();
            this._commandCollection[1].Connection = this.Connection;
            // DISTINCT covers all four columns, so a customer appears once for each different
            // SrokOpl among its documents. Customers without a document are not returned.
            this._commandCollection[1].CommandText = @"SELECT DISTINCT Customer.Name, Customer.CurrentSaldo, Customer.Id, Document.SrokOpl
FROM            Document INNER JOIN
                         Customer ON Document.IdCustomer = Customer.Id";
            this._commandCollection[1].CommandType = System.Data.CommandType.Text;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int FillRoutes(dsOrders.dtRouteDataTable dataTable, System.Nullable<System.DateTime> today, System.Nullable<byte> day_of_week)
        {
            // SelectCommand is swapped on each call, so FillRoutes and FillDebtors share one
            // adapter and one table mapping.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((today.HasValue == true))
            {
                this.Adapter.SelectCommand.Parameters[0].Value = today.Value;
            }
            else
            {
                this.Adapter.SelectCommand.Parameters[0].Value = global::System.DBNull.Value;
            }
            if ((day_of_week.HasValue == true))
            {
                this.Adapter.SelectCommand.Parameters[1].Value = day_of_week.Value;
            }
            else
            {
                this.Adapter.SelectCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // The row count reported by Fill is passed straight back to the caller.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, false)]
        public virtual int FillDebtors(dsOrders.dtRouteDataTable dataTable)
        {
            this.Adapter.SelectCommand = this.CommandCollection[1];
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion

    #region Class dtPriceNameTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtPriceNameTableAdapter : global::System.ComponentModel.Component
    {

        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// Same default and effect as in the route adapter: true clears the table before each Fill.
        /// </summary>
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtPriceNameTableAdapter()
        {
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                if ((this._adapter == null))
                {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }
        /// <summary>
        /// The getter builds the default file connection on first read. Each adapter instance owns
        /// its own SqlCeConnection object.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SqlCeConnection Connection
        {
            get
            {
                if ((this._connection == null))
                {
                    this.InitConnection();
                }
                return this._connection;
            }
            // Setting the connection also moves the single PriceName command onto it, building the
            // command first if needed.
            set
            {
                this._connection = value;
                if ((Adapter.InsertCommand != null))
                {
                    Adapter.InsertCommand.Connection = value;
                }
                if ((Adapter.DeleteCommand != null))
                {
                    Adapter.DeleteCommand.Connection = value;
                }
                if ((Adapter.UpdateCommand != null))
                {
                    Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1))
                {
                    if ((this.CommandCollection[i] != null))
                    {
                        this.CommandCollection[i].Connection = value;
                    }
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected SqlCeCommand[] CommandCollection
        {
            get
            {
                if ((this._commandCollection == null))
                {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ClearBeforeFill
        {
            get
            {
                return this._clearBeforeFill;
            }
            set
            {
                this._clearBeforeFill = value;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitAdapter()
        {
            this._adapter = new SqlCeDataAdapter();
            DataTableMapping tableMapping = new DataTableMapping();
            tableMapping.SourceTable = "Table";
            // Maps the Id and Name columns of the first result set into the dtPriceName table.
            tableMapping.DataSetTable = "dtPriceName";
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("Name", "Name");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            this._commandCollection = new SqlCeCommand[1];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // Reads every PriceName row without a filter or ORDER BY, so row order is whatever the
            // engine returns.
            this._commandCollection[0].CommandText = "SELECT [Id], [Name] FROM [PriceName]";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtPriceNameDataTable dataTable)
        {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion

    #region Class dtSubjectTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtSubjectTableAdapter : global::System.ComponentModel.Component
    {

        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// Same default and effect as in the other adapters: true clears the table before each
        /// Fill.
        /// </summary>
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtSubjectTableAdapter()
        {
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                if ((this._adapter == null))
                {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SqlCeConnection Connection
        {
            get
            {
                if ((this._connection == null))
                {
                    this.InitConnection();
                }
                return this._connection;
            }
            // Setting the connection also moves the single Subject command onto it, building the
            // command first if needed.
            set
            {
                this._connection = value;
                if ((Adapter.InsertCommand != null))
                {
                    Adapter.InsertCommand.Connection = value;
                }
                if ((Adapter.DeleteCommand != null))
                {
                    Adapter.DeleteCommand.Connection = value;
                }
                if ((Adapter.UpdateCommand != null))
                {
                    Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1))
                {
                    if ((this.CommandCollection[i] != null))
                    {
                        this.CommandCollection[i].Connection = value;
                    }
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected SqlCeCommand[] CommandCollection
        {
            get
            {
                if ((this._commandCollection == null))
                {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ClearBeforeFill
        {
            get
            {
                return this._clearBeforeFill;
            }
            set
            {
                this._clearBeforeFill = value;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitAdapter()
        {
            this._adapter = new SqlCeDataAdapter();
            DataTableMapping tableMapping = new DataTableMapping();
            tableMapping.SourceTable = "Table";
            // Maps the Name and Id columns of the first result set into the dtSubject table.
            tableMapping.DataSetTable = "dtSubject";
            tableMapping.ColumnMappings.Add("Name", "Name");
            tableMapping.ColumnMappings.Add("Id", "Id");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            this._commandCollection = new SqlCeCommand[1];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // The CR LF inside the text is only whitespace to SQL. This is the same unfiltered Id
            // and Name read of Subject that SubjectCollection runs.
            this._commandCollection[0].CommandText = "SELECT     Id, Name\r\nFROM         Subject";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtSubjectDataTable dataTable)
        {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion
}

namespace dsOrdersUtil
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Both checks read the full name of the assembly that defines System.Int32 and compare its
    /// upper-cased end with a fixed string. The two methods use different strings, so at most one
    /// returns true, and both can return false.
    /// </summary>
    public class DesignerUtil
    {
        public static bool IsDesignTime()
        {
            // I am using the "Int32"-Assembly to acquire the containing assembly.
            // Any other assembly of a .NET Compact Framework will do.
            Assembly systemAssembly = typeof(System.Int32).Assembly;
            if (systemAssembly != null)
            {
                // Upper-casing makes the comparison independent of the case of the name's ending.
                if (systemAssembly.FullName.ToUpper().EndsWith("B77A5C561934E089"))
                {
                    return true;
                }
            }
            // Any other ending, including the one IsRunTime looks for, gives false.
            return false;
        }

        public static bool IsRunTime()
        {
            // I am using the "Int32"-Assembly to acquire the containing assembly.
            // Any other assembly of a .NET Compact Framework will do.
            Assembly systemAssembly = typeof(System.Int32).Assembly;
            if (systemAssembly != null)
            {
                if (systemAssembly.FullName.ToUpper().EndsWith("969DB8053D3322AC"))
                {
                    return true;
                }
            }
            // Any other ending, including the one IsDesignTime looks for, gives false.
            return false;
        }

    }
}
