/*
 * Reads orders, payments, one customer's delivery addresses and the payment types from the
 * SollaVan.sdf database into tables of dsOrders. All four adapter classes follow one pattern. The
 * Adapter, Connection and CommandCollection properties each build their object on first use, so
 * the first Fill call sets up the connection string, the column mapping and the SELECT commands.
 * After that, a Fill method installs its command as the adapter's SelectCommand, sets the
 * command's parameter, clears the target table when ClearBeforeFill is true, and lets the adapter
 * read the rows. The classes share no state; each one builds its own connection to the same file.
 */
namespace SollaVan.dsOrdersTableAdapters
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Reflection;

    #region Class dtOrdersTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtOrdersTableAdapter : global::System.ComponentModel.Component
    {

        /// <summary>
        /// Created by InitAdapter the first time Adapter is read. Fill and FillArchive both use
        /// this one instance and swap its SelectCommand on every call, so neither method can assume
        /// the command left by the other.
        /// </summary>
        private SqlCeDataAdapter _adapter;

        /// <summary>
        /// Built lazily by InitConnection. Both commands of this class are bound to this single
        /// connection, so orders of either kind are read through it.
        /// </summary>
        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// When true, each fill empties the target table before reading. When false, new rows are
        /// added to or merged with those already present.
        /// </summary>
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtOrdersTableAdapter()
        {
            // The default is to replace the table's rows on every fill. Callers that want several
            // reads gathered in one table must set this to false after construction.
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                // The mapping is built only when a fill first needs the adapter, not when the
                // component is created.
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
                // The connection string is worked out on first use from where the running assembly
                // lives, not in the constructor.
                if ((this._connection == null))
                {
                    this.InitConnection();
                }
                return this._connection;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected SqlCeCommand[] CommandCollection
        {
            get
            {
                // Reading this also forces Connection into existence, because
                // InitCommandCollection binds each command to it.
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
            // The mapping sends the unnamed result set, which the adapter calls "Table", into the
            // typed table, keeping every column under its own name.
            DataTableMapping tableMapping = new DataTableMapping();
            tableMapping.SourceTable = "Table";
            // Today's orders and the archive share this mapping and the table dtOrders.
            tableMapping.DataSetTable = "dtOrders";
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("NDoc", "NDoc");
            tableMapping.ColumnMappings.Add("DateDoc", "DateDoc");
            tableMapping.ColumnMappings.Add("DateDelivery", "DateDelivery");
            tableMapping.ColumnMappings.Add("Summa", "Summa");
            tableMapping.ColumnMappings.Add("Status", "Status");
            tableMapping.ColumnMappings.Add("Name", "Name");
            tableMapping.ColumnMappings.Add("DeliveryAddress", "DeliveryAddress");
            tableMapping.ColumnMappings.Add("IdSubject", "IdSubject");
            tableMapping.ColumnMappings.Add("NameSubject", "NameSubject");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // The database file is looked for in the directory part of the executing assembly's
            // CodeBase. Nothing here opens the file, so a missing database shows up only when a
            // fill opens the connection.
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            // Index 0 is today's orders and index 1 is the archive. Fill and FillArchive pick them
            // by these indexes.
            this._commandCollection = new SqlCeCommand[2];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // DateDoc holds the time of creation, so today's orders are those from midnight on
            // and the archive is everything before. Orders carry no subject: IdSubject is 0 and
            // NameSubject empty, so the register's filter by subject leaves no orders. The LEFT
            // joins keep orders whose customer or address row is missing.
            this._commandCollection[0].CommandText = @"SELECT     [Order].Id, [Order].NDoc, [Order].DateDoc, [Order].DateDelivery, [Order].Summa, [Order].Status, Customer.Name, DeliveryAddress.Name AS DeliveryAddress, 
                      0 AS IdSubject, '' AS NameSubject
FROM         [Order] LEFT OUTER JOIN
                      Customer ON Customer.Id = [Order].IdCustomer LEFT OUTER JOIN
                      DeliveryAddress ON DeliveryAddress.Id = [Order].IdDeliveryAddress
WHERE     ([Order].DateDoc >= @today)";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // @today is an 8-byte DateTime input with no value yet; Fill or FillArchive assigns it
            // before each read. The source column and row version only matter when a command
            // writes rows back, and this class has no writing commands.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@today", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
            // Same joins and columns as index 0; only the comparison flips to <. The two commands
            // therefore split the orders at @today with no overlap and no gap.
            this._commandCollection[1] = new SqlCeCommand();
            this._commandCollection[1].Connection = this.Connection;
            this._commandCollection[1].CommandText = @"SELECT     [Order].Id, [Order].NDoc, [Order].DateDoc, [Order].DateDelivery, [Order].Summa, [Order].Status, Customer.Name, DeliveryAddress.Name AS DeliveryAddress, 
                      0 AS IdSubject, '' AS NameSubject
FROM         [Order] LEFT OUTER JOIN
                      Customer ON Customer.Id = [Order].IdCustomer LEFT OUTER JOIN
                      DeliveryAddress ON DeliveryAddress.Id = [Order].IdDeliveryAddress
WHERE     ([Order].DateDoc < @today)";
            this._commandCollection[1].CommandType = System.Data.CommandType.Text;
            this._commandCollection[1].Parameters.Add(new SqlCeParameter("@today", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtOrdersDataTable dataTable, DateTime today)
        {
            // Points the shared adapter at today's command. The parameter is set after this
            // because Parameters[0] is reached through the SelectCommand just assigned.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            // The caller picks the cut-off. Passing midnight gives the whole current day; passing
            // a time such as 14:00 moves orders made that morning into the archive instead.
            this.Adapter.SelectCommand.Parameters[0].Value = today;
            // Clearing comes before the read. With ClearBeforeFill false, reading today and then
            // the archive into one table leaves both sets in it.
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // The adapter opens the connection if it is closed and closes it again afterwards. The
            // return value is the number of rows added or refreshed in dataTable.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, false)]
        public virtual int FillArchive(dsOrders.dtOrdersDataTable dataTable, DateTime today)
        {
            // Index 1 selects orders strictly before today. The adapter and connection are the
            // same objects Fill uses; only the command changes.
            this.Adapter.SelectCommand = this.CommandCollection[1];
            // Passing FillArchive the same value given to Fill makes the two lists complementary,
            // so every order lands in exactly one of them.
            this.Adapter.SelectCommand.Parameters[0].Value = today;
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion

    #region Class dtCashTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtCashTableAdapter : global::System.ComponentModel.Component
    {

        /// <summary>
        /// Shared by Fill and FillArchive, which each install their own SelectCommand before
        /// reading.
        /// </summary>
        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        /// <summary>
        /// Holds the two Cash SELECT commands. Both are bound to Connection when they are first
        /// built.
        /// </summary>
        private SqlCeCommand[] _commandCollection;

        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtCashTableAdapter()
        {
            // As with orders, each fill replaces the payments already in the table unless a caller
            // sets this to false.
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
            // Today's payments and the archive share this mapping and the table dtCash.
            tableMapping.DataSetTable = "dtCash";
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("NDoc", "NDoc");
            tableMapping.ColumnMappings.Add("DateDoc", "DateDoc");
            tableMapping.ColumnMappings.Add("Summa", "Summa");
            tableMapping.ColumnMappings.Add("Status", "Status");
            tableMapping.ColumnMappings.Add("IdSubject", "IdSubject");
            tableMapping.ColumnMappings.Add("Doc_Id", "Doc_Id");
            tableMapping.ColumnMappings.Add("Name", "Name");
            // CurrentSaldo comes from the joined Customer row. It is the customer's balance at the
            // moment of reading, not a value stored with the payment.
            tableMapping.ColumnMappings.Add("CurrentSaldo", "CurrentSaldo");
            // NameSubject is Subject.Name renamed in the query. Unlike orders, payments carry a
            // real subject taken from Cash.IdSubject.
            tableMapping.ColumnMappings.Add("NameSubject", "NameSubject");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // Each adapter class builds its own connection with the same string. Payments and
            // orders therefore come from the same file, but over separate connections.
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            // Index 0 is today's payments and index 1 is the archive. Fill and FillArchive pick
            // them by these indexes.
            this._commandCollection = new SqlCeCommand[2];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // Today's payments are those from midnight on and the archive is everything before.
            // The LEFT joins keep payments whose customer or subject row is missing.
            this._commandCollection[0].CommandText = @"SELECT     Cash.Id, Cash.NDoc, Cash.DateDoc, Cash.Summa, Cash.Status, Cash.IdSubject, Cash.Doc_Id, Customer.Name, Customer.CurrentSaldo, Subject.Name AS NameSubject
FROM         Cash LEFT OUTER JOIN
                      Customer ON Customer.Id = Cash.IdCustomer LEFT OUTER JOIN
                      Subject ON Subject.Id = Cash.IdSubject
WHERE     (Cash.DateDoc >= @today)";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // The same @today name and type as in the order commands, so one date splits payments
            // exactly as it splits orders.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@today", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
            this._commandCollection[1] = new SqlCeCommand();
            this._commandCollection[1].Connection = this.Connection;
            // Identical to index 0 except for <. A payment dated exactly at @today belongs to
            // today and never to the archive.
            this._commandCollection[1].CommandText = @"SELECT     Cash.Id, Cash.NDoc, Cash.DateDoc, Cash.Summa, Cash.Status, Cash.IdSubject, Cash.Doc_Id, Customer.Name, Customer.CurrentSaldo, Subject.Name AS NameSubject
FROM         Cash LEFT OUTER JOIN
                      Customer ON Customer.Id = Cash.IdCustomer LEFT OUTER JOIN
                      Subject ON Subject.Id = Cash.IdSubject
WHERE     (Cash.DateDoc < @today)";
            this._commandCollection[1].CommandType = System.Data.CommandType.Text;
            this._commandCollection[1].Parameters.Add(new SqlCeParameter("@today", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtCashDataTable dataTable, DateTime today)
        {
            // Today's payments are the Cash rows whose DateDoc is at or after the given moment.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            this.Adapter.SelectCommand.Parameters[0].Value = today;
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // Because of the LEFT joins, a payment whose customer row is gone still comes back,
            // with Name and CurrentSaldo null in the table.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, false)]
        public virtual int FillArchive(dsOrders.dtCashDataTable dataTable, DateTime today)
        {
            // Archive payments are those strictly before the given moment. The command and adapter
            // objects are reused across calls.
            this.Adapter.SelectCommand = this.CommandCollection[1];
            this.Adapter.SelectCommand.Parameters[0].Value = today;
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion

    #region Class dtDeliveryAddressTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtDeliveryAddressTableAdapter : global::System.ComponentModel.Component
    {

        /// <summary>
        /// Serves a single query: the addresses of one customer.
        /// </summary>
        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtDeliveryAddressTableAdapter()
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
            // Maps the customer's addresses to dtDeliveryAddress; its key column is the lower-case id.
            tableMapping.DataSetTable = "dtDeliveryAddress";
            // The query renames Id to id, so its result column lines up with this mapping.
            tableMapping.ColumnMappings.Add("id", "id");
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
            // Only one command exists, and Fill always uses index 0.
            this._commandCollection = new SqlCeCommand[1];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // No ORDER BY: the order form takes the combo's positions to be those of the
            // customer's address list, which is read in the same stored order.
            this._commandCollection[0].CommandText = "SELECT     Id AS id, Name\r\nFROM         DeliveryAddress\r\nWHERE     (IdCustomer = @idCustomer)";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // @idCustomer is a 4-byte Int input. Fill sets it before every read.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@idCustomer", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdCustomer", System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtDeliveryAddressDataTable dataTable, int idCustomer)
        {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            // Switching customers works because ClearBeforeFill, true by default, wipes the
            // previous customer's addresses first. An id with no addresses leaves the table empty.
            this.Adapter.SelectCommand.Parameters[0].Value = idCustomer;
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // Returns the count of addresses read, which is 0 when the customer has none.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion

    #region Class dtTypePaymentTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtTypePaymentTableAdapter : global::System.ComponentModel.Component
    {

        /// <summary>
        /// Built on first use and used for the single unfiltered query only.
        /// </summary>
        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtTypePaymentTableAdapter()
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
            // Maps the TypePayment query result to dtTypePayment by column name.
            tableMapping.DataSetTable = "dtTypePayment";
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
            // There is no WHERE and no ORDER BY, so every payment type comes back in whatever
            // order the database returns them.
            this._commandCollection[0].CommandText = "SELECT     Id, Name\r\nFROM         TypePayment";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrders.dtTypePaymentDataTable dataTable)
        {
            // There is no parameter to set; each call rereads the whole TypePayment table.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // With the default clearing, repeated calls give the same rows again rather than
            // adding duplicates.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion
}
