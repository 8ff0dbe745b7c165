/*
 * Holds the lines of one order in a typed table and moves them between that table and the
 * OrderItem table of the local SQL Server Compact file. OrderItemTableAdapter.Fill loads the lines
 * of one order of one customer, joined with their product data. The typed row has setters for
 * Quantity, Price, SummaRow, Stock and NewPrice. Update writes back only IdOrder, IdProduct,
 * Quantity and Price, and finds a line by its original order and product ids. Setting Transaction
 * first moves the insert, update and delete commands onto that transaction and its connection. The
 * adapter builds its data adapter, connection and command on first use and reuses them.
 */
namespace SollaVan
{
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the lines of one order. Order keeps its own standalone OrderItemDataTable,
    /// and the grid's TableStyle is mapped to the name "OrderItem".
    /// </summary>
    public class dsOrderDetails : DataSet
    {
        /// <summary>
        /// Created once in the constructor; the OrderItem property always returns this same
        /// instance.
        /// </summary>
        private OrderItemDataTable _orderItem;

        public dsOrderDetails()
        {
            this.DataSetName = "dsOrderDetails";
            this._orderItem = new OrderItemDataTable();
            // Adding the table here gives it the name "OrderItem" inside the DataSet, which is the
            // name the adapter's table mapping and the grid's TableStyle look for.
            this.Tables.Add(this._orderItem);
        }

        public OrderItemDataTable OrderItem
        {
            get { return this._orderItem; }
        }

        /// <summary>
        /// Lines of an order. IdOrder, IdProduct, Quantity and Price are stored in the OrderItem
        /// table; the product columns come from Product; SummaRow, Stock, StockStart and NewPrice
        /// are worked out and written by the code, so none of them is an Expression column.
        /// </summary>
        public class OrderItemDataTable : DataTable, IEnumerable
        {
            /// <summary>
            /// AddOrderItemRow fills a row by position, so the order of these 14 columns and its
            /// value array have to change together.
            /// </summary>
            public OrderItemDataTable()
            {
                this.TableName = "OrderItem";
                this.Columns.Add("IdOrder", typeof(int));
                this.Columns.Add("IdProduct", typeof(int));
                this.Columns.Add("Quantity", typeof(decimal));
                this.Columns.Add("Price", typeof(decimal));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("FullName", typeof(string));
                this.Columns.Add("Standard", typeof(decimal));
                this.Columns.Add("Ed", typeof(string));
                this.Columns.Add("EdLarge", typeof(string));
                this.Columns.Add("SummaRow", typeof(decimal));
                this.Columns.Add("Stock", typeof(decimal));
                // StockStart has no column mapping in the adapter and no typed accessor, so after
                // Fill it is DBNull; only AddOrderItemRow gives it a value.
                this.Columns.Add("StockStart", typeof(decimal));
                this.Columns.Add("QuantityRatio", typeof(decimal));
                this.Columns.Add("NewPrice", typeof(decimal));
            }

            /// <summary>
            /// The cast works because NewRowFromBuilder makes every row an OrderItemRow; an index
            /// outside 0 to Rows.Count - 1 throws IndexOutOfRangeException.
            /// </summary>
            public OrderItemRow this[int index]
            {
                get { return (OrderItemRow)this.Rows[index]; }
            }

            /// <summary>
            /// The values follow the column order above; NewPrice stays empty.
            /// </summary>
            public void AddOrderItemRow(int IdOrder, int IdProduct, decimal Quantity, decimal Price, string Name, string FullName,
                decimal Standard, string Ed, string EdLarge, decimal SummaRow, decimal Stock, decimal StockStart, decimal QuantityRatio)
            {
                // NewRow creates the row with this table's schema but does not add it; ItemArray
                // then sets every column at once, in column order.
                OrderItemRow row = (OrderItemRow)this.NewRow();
                row.ItemArray = new object[] { IdOrder, IdProduct, Quantity, Price, Name, FullName,
                    Standard, Ed, EdLarge, SummaRow, Stock, StockStart, QuantityRatio, null };
                // Rows.Add gives the row the state Added, so the next Update sends an INSERT for
                // it.
                this.Rows.Add(row);
            }

            /// <summary>
            /// Takes the row out of the table at once, so no DELETE is sent for it by Update.
            /// </summary>
            public void RemoveOrderItemRow(OrderItemRow row)
            {
                this.Rows.Remove(row);
            }

            /// <summary>
            /// Lets foreach run over the table directly; it yields the rows in Rows order.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return this.Rows.GetEnumerator();
            }

            protected override Type GetRowType()
            {
                return typeof(OrderItemRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes NewRow and the adapter's Fill create
            /// OrderItemRow objects.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new OrderItemRow(builder);
            }
        }

        /// <summary>
        /// The product columns come from an outer join and give ""/0 when they are NULL.
        /// </summary>
        public class OrderItemRow : DataRow
        {
            internal OrderItemRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            /// <summary>
            /// Read-only here. Together with IdOrder it is the key that the update and delete
            /// commands take from the row's original version.
            /// </summary>
            public int IdProduct
            {
                get { return (int)this["IdProduct"]; }
            }

            public decimal Quantity
            {
                // Has no DBNull check, unlike the product columns: a NULL Quantity throws
                // InvalidCastException on read.
                get { return (decimal)this["Quantity"]; }
                set { this["Quantity"] = value; }
            }

            public decimal Price
            {
                get { return (decimal)this["Price"]; }
                set { this["Price"] = value; }
            }

            public string Name
            {
                get { return this.IsNull("Name") ? string.Empty : (string)this["Name"]; }
            }

            public string FullName
            {
                get { return this.IsNull("FullName") ? string.Empty : (string)this["FullName"]; }
            }

            public decimal Standard
            {
                get { return this.IsNull("Standard") ? 0 : (decimal)this["Standard"]; }
            }

            public string Ed
            {
                get { return this.IsNull("Ed") ? string.Empty : (string)this["Ed"]; }
            }

            public string EdLarge
            {
                get { return this.IsNull("EdLarge") ? string.Empty : (string)this["EdLarge"]; }
            }

            /// <summary>
            /// Only a starting value after Fill. For example, Quantity 3 and Price 12.50 load
            /// SummaRow 37.50. Setting Quantity to 4 leaves it at 37.50 until SummaRow itself is
            /// set. A NULL Quantity or Price gives a NULL SummaRow, and this getter then throws.
            /// </summary>
            public decimal SummaRow
            {
                get { return (decimal)this["SummaRow"]; }
                set { this["SummaRow"] = value; }
            }

            public decimal Stock
            {
                // The setter only changes the value in the DataSet: Stock has no parameter in any
                // of the adapter's write commands, so it never reaches the database.
                get { return this.IsNull("Stock") ? 0 : (decimal)this["Stock"]; }
                set { this["Stock"] = value; }
            }

            public decimal QuantityRatio
            {
                get { return this.IsNull("QuantityRatio") ? 0 : (decimal)this["QuantityRatio"]; }
            }

            public decimal NewPrice
            {
                // NewPrice is DBNull after Fill and after AddOrderItemRow, and this getter casts
                // without a check, so it must be set before it is read.
                get { return (decimal)this["NewPrice"]; }
                set { this["NewPrice"] = value; }
            }
        }
    }
}

namespace SollaVan.dsOrderDetailsTableAdapters
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Reflection;

    #region Class OrderItemTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class OrderItemTableAdapter : global::System.ComponentModel.Component
    {

        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// Set to true by the constructor, so Fill replaces the table's rows by default.
        /// </summary>
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public OrderItemTableAdapter()
        {
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                // Built on first use, which happens in Fill, in Update or in the Transaction
                // setter, whichever runs first.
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
        /// <summary>
        /// Runs the insert, update and delete commands in the given transaction, on its connection.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SqlCeTransaction Transaction
        {
            set
            {
                // Reading Adapter builds the adapter and its three write commands if they are not
                // there yet. The select command is left alone, so Fill keeps the adapter's own
                // connection. The value must not be null, and nothing here moves the commands back
                // off the transaction afterwards.
                foreach (SqlCeCommand command in new SqlCeCommand[] { this.Adapter.InsertCommand, this.Adapter.UpdateCommand, this.Adapter.DeleteCommand })
                {
                    command.Connection = (SqlCeConnection)value.Connection;
                    command.Transaction = value;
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
            // "Table" is the name the data adapter gives the first result set, so this mapping
            // applies to what Fill reads.
            tableMapping.SourceTable = "Table";
            // Maps the order lines joined with Product to OrderItem by column name; Update finds
            // this mapping by the table name "OrderItem".
            tableMapping.DataSetTable = "OrderItem";
            tableMapping.ColumnMappings.Add("IdOrder", "IdOrder");
            tableMapping.ColumnMappings.Add("IdProduct", "IdProduct");
            tableMapping.ColumnMappings.Add("Quantity", "Quantity");
            tableMapping.ColumnMappings.Add("Price", "Price");
            tableMapping.ColumnMappings.Add("Name", "Name");
            tableMapping.ColumnMappings.Add("FullName", "FullName");
            tableMapping.ColumnMappings.Add("Standard", "Standard");
            tableMapping.ColumnMappings.Add("Ed", "Ed");
            tableMapping.ColumnMappings.Add("EdLarge", "EdLarge");
            tableMapping.ColumnMappings.Add("SummaRow", "SummaRow");
            tableMapping.ColumnMappings.Add("Stock", "Stock");
            // StockStart and NewPrice have no mapping because the query returns no such columns.
            tableMapping.ColumnMappings.Add("QuantityRatio", "QuantityRatio");
            this._adapter.TableMappings.Add(tableMapping);
            // Only the stored columns are written. A line is keyed by its order and product,
            // since a product occurs once per order.
            this._adapter.InsertCommand = new SqlCeCommand();
            this._adapter.InsertCommand.Connection = this.Connection;
            // Each parameter takes its value from the named column of the row's current version
            // when Update inserts an Added row.
            this._adapter.InsertCommand.CommandText = "INSERT INTO OrderItem (IdOrder, IdProduct, Quantity, Price) VALUES (@IdOrder, @IdProduct, @Quantity, @Price)";
            this._adapter.InsertCommand.CommandType = System.Data.CommandType.Text;
            this._adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@IdOrder", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdOrder", System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@IdProduct", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdProduct", System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@Quantity", System.Data.SqlDbType.Decimal, 0, System.Data.ParameterDirection.Input, true, 0, 0, "Quantity", System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@Price", System.Data.SqlDbType.Decimal, 0, System.Data.ParameterDirection.Input, true, 0, 0, "Price", System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand = new SqlCeCommand();
            this._adapter.UpdateCommand.Connection = this.Connection;
            // Quantity and Price come from the current version, the key from the original version.
            // For example, a line loaded with order 5 and product 7 whose Quantity changes from 2
            // to 3 becomes: SET Quantity 3 WHERE IdOrder 5 AND IdProduct 7.
            this._adapter.UpdateCommand.CommandText = "UPDATE OrderItem SET Quantity = @Quantity, Price = @Price WHERE (IdOrder = @Original_IdOrder) AND (IdProduct = @Original_IdProduct)";
            this._adapter.UpdateCommand.CommandType = System.Data.CommandType.Text;
            this._adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@Quantity", System.Data.SqlDbType.Decimal, 0, System.Data.ParameterDirection.Input, true, 0, 0, "Quantity", System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@Price", System.Data.SqlDbType.Decimal, 0, System.Data.ParameterDirection.Input, true, 0, 0, "Price", System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@Original_IdOrder", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdOrder", System.Data.DataRowVersion.Original, null));
            this._adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@Original_IdProduct", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdProduct", System.Data.DataRowVersion.Original, null));
            this._adapter.DeleteCommand = new SqlCeCommand();
            this._adapter.DeleteCommand.Connection = this.Connection;
            // Runs only for rows marked deleted with Delete; rows taken out with
            // RemoveOrderItemRow are no longer in the table, so Update never sees them.
            this._adapter.DeleteCommand.CommandText = "DELETE FROM OrderItem WHERE (IdOrder = @Original_IdOrder) AND (IdProduct = @Original_IdProduct)";
            this._adapter.DeleteCommand.CommandType = System.Data.CommandType.Text;
            this._adapter.DeleteCommand.Parameters.Add(new SqlCeParameter("@Original_IdOrder", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdOrder", System.Data.DataRowVersion.Original, null));
            this._adapter.DeleteCommand.Parameters.Add(new SqlCeParameter("@Original_IdProduct", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdProduct", System.Data.DataRowVersion.Original, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // Same database file as the other adapters: SollaVan.sdf beside the running assembly.
            // The connection is opened and closed by the data adapter as it needs.
            this._connection.ConnectionString = "Data Source =" +
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().
                GetName().CodeBase) + "\\SollaVan.sdf;";
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection()
        {
            // A single query, reached as index 0 by Fill.
            this._commandCollection = new SqlCeCommand[1];
            this._commandCollection[0] = new SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            // SummaRow and Stock are only starting values: the order recomputes SummaRow and
            // keeps Stock as the product's remaining stock while it is edited. The LEFT join
            // keeps a line whose product is gone.
            this._commandCollection[0].CommandText = @"SELECT     OrderItem.IdOrder, OrderItem.IdProduct, OrderItem.Quantity, OrderItem.Price, Product.Name, Product.FullName, Product.Standard, Product.Ed, Product.EdLarge, 
                      OrderItem.Quantity * OrderItem.Price AS SummaRow, Product.Quantity AS Stock, Product.QuantityRatio
FROM         OrderItem INNER JOIN
                      [Order] ON [Order].Id = OrderItem.IdOrder LEFT OUTER JOIN
                      Product ON Product.Id = OrderItem.IdProduct
WHERE     ([Order].IdCustomer = @idCustomer) AND (OrderItem.IdOrder = @idOrder)";
            // Because of the inner join with [Order] and the customer filter, an order id that
            // belongs to another customer yields no rows and Fill returns 0.
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // Parameter 0 is @idCustomer and parameter 1 is @idOrder. Fill sets them by position.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@idCustomer", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdCustomer", System.Data.DataRowVersion.Current, null));
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@idOrder", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, true, 0, 0, "IdOrder", System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsOrderDetails.OrderItemDataTable dataTable, int idCustomer, int idOrder)
        {
            // The select command and both parameter values are set again on every call.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            this.Adapter.SelectCommand.Parameters[0].Value = idCustomer;
            this.Adapter.SelectCommand.Parameters[1].Value = idOrder;
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // The table has no primary key, so with ClearBeforeFill false a second Fill appends
            // duplicate lines instead of merging them. Returns the number of rows loaded.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        /// <summary>
        /// Writes the added, changed and deleted lines with the table's own connection, or in the
        /// transaction once Transaction is set.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Update, true)]
        public virtual int Update(dsOrderDetails.OrderItemDataTable dataTable)
        {
            // Sends an INSERT, UPDATE or DELETE for each row by its state and then accepts the
            // changes on each row it wrote. It returns the number of rows affected. An UPDATE or
            // DELETE that matches no database row makes the data adapter throw
            // DBConcurrencyException.
            return this.Adapter.Update(dataTable);
        }
    }
    #endregion
}
