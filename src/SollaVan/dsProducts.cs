/*
 * Holds the product category list in a typed DataSet and loads it from SollaVan.sdf. dsProducts
 * creates and owns one ProductCategory table with Id, IdParent and Name columns. The table's row
 * factory makes each row a ProductCategoryRow, whose read-only properties read those columns by
 * name. ProductCategoryTableAdapter builds its connection, column mapping and SELECT command on
 * first use. Its Fill clears the table by default and then reads every category into it.
 */
namespace SollaVan
{
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the product catalogue; the category tree is built from ProductCategory.
    /// </summary>
    public class dsProducts : DataSet
    {
        /// <summary>
        /// Created in the constructor and added to Tables, so the ProductCategory property and the
        /// Tables collection refer to the same object.
        /// </summary>
        private ProductCategoryDataTable _productCategory;

        public dsProducts()
        {
            this.DataSetName = "dsProducts";
            this._productCategory = new ProductCategoryDataTable();
            this.Tables.Add(this._productCategory);
        }

        public ProductCategoryDataTable ProductCategory
        {
            get { return this._productCategory; }
        }

        /// <summary>
        /// Product categories in the order the query returns them. IdParent 0 is a top-level
        /// category.
        /// </summary>
        public class ProductCategoryDataTable : DataTable, IEnumerable
        {
            public ProductCategoryDataTable()
            {
                this.TableName = "ProductCategory";
                // These names must match the adapter's column mapping and the row properties. A
                // rename here alone would leave Fill and the typed accessors pointing at a column
                // that does not exist.
                this.Columns.Add("Id", typeof(int));
                this.Columns.Add("IdParent", typeof(int));
                this.Columns.Add("Name", typeof(string));
            }

            /// <summary>
            /// Enumerates Rows directly, so foreach over the table yields the ProductCategoryRow
            /// objects. The enumerator is untyped, so each item has to be cast.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return this.Rows.GetEnumerator();
            }

            protected override Type GetRowType()
            {
                return typeof(ProductCategoryRow);
            }

            /// <summary>
            /// Every row this table creates, including those the adapter adds during Fill, is made
            /// here. That is what makes the typed properties usable on them.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ProductCategoryRow(builder);
            }
        }

        public class ProductCategoryRow : DataRow
        {
            internal ProductCategoryRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public int Id
            {
                // Casts directly, so a null Id throws InvalidCastException.
                get { return (int)this["Id"]; }
            }

            /// <summary>
            /// A category without a parent gives 0, so it hangs under the root of the tree.
            /// </summary>
            public int IdParent
            {
                get { return this.IsNull("IdParent") ? 0 : (int)this["IdParent"]; }
            }

            public string Name
            {
                // There is no null check, unlike IdParent: a null Name throws InvalidCastException
                // when read.
                get { return (string)this["Name"]; }
            }
        }
    }
}

namespace SollaVan.dsProductsTableAdapters
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Reflection;

    #region Class ProductCategoryTableAdapter
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class ProductCategoryTableAdapter : global::System.ComponentModel.Component
    {

        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ProductCategoryTableAdapter()
        {
            // By default each fill replaces the categories already loaded.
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
            // Maps the ProductCategory query result to ProductCategory by column name.
            tableMapping.DataSetTable = "ProductCategory";
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("IdParent", "IdParent");
            tableMapping.ColumnMappings.Add("Name", "Name");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // Points at the same database file as the order adapters, in the executing assembly's
            // directory. The connection is built once and kept for the adapter's lifetime.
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
            // No ORDER BY: the tree is built in the order the rows are stored.
            this._commandCollection[0].CommandText = "SELECT     Id, IdParent, Name\r\nFROM         ProductCategory";
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsProducts.ProductCategoryDataTable dataTable)
        {
            // With ClearBeforeFill true the earlier load is dropped, so a refill gives a fresh
            // source for the tree rather than adding the categories again.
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
