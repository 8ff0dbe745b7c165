/*
 * Totals the payments of a date range per subject and keeps the totals in a typed DataSet with a
 * single table, dtSummaBySubject, which has a name column and a decimal sum. taSummaBySubject
 * reads them from the local SQL Server Compact file. Its Fill puts the two range bounds into the
 * query's parameters, clears the table if ClearBeforeFill is set, and lets the data adapter load
 * the grouped result. The table mapping sends that result into dtSummaBySubject by name. The
 * adapter, the connection and the command are each built on first access and then reused for later
 * fills.
 */
namespace SollaVan.Business.Reports
{
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the reports form.
    /// </summary>
    public class dsReports : DataSet
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the property below always returns
        /// the same instance that sits in Tables.
        /// </summary>
        private dtSummaBySubjectDataTable _dtSummaBySubject;

        public dsReports()
        {
            this.DataSetName = "dsReports";
            // The table is added to Tables here, so it can be found by its name "dtSummaBySubject"
            // as soon as the DataSet exists, which the adapter's table mapping relies on.
            this._dtSummaBySubject = new dtSummaBySubjectDataTable();
            this.Tables.Add(this._dtSummaBySubject);
        }

        public dtSummaBySubjectDataTable dtSummaBySubject
        {
            get { return this._dtSummaBySubject; }
        }

        /// <summary>
        /// Sum of the payments of a period per subject (Name).
        /// </summary>
        public class dtSummaBySubjectDataTable : DataTable, IEnumerable
        {
            /// <summary>
            /// Name is NULL for payments whose subject is missing, because of the outer join in the
            /// query, and this table has no typed accessor for it.
            /// </summary>
            public dtSummaBySubjectDataTable()
            {
                this.TableName = "dtSummaBySubject";
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("SummaBySubject", typeof(decimal));
            }

            /// <summary>
            /// Lets foreach run over the table itself; the items are the table's rows in Rows
            /// order, typed as dtSummaBySubjectRow by the two overrides below.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return this.Rows.GetEnumerator();
            }

            protected override Type GetRowType()
            {
                return typeof(dtSummaBySubjectRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes NewRow and the adapter's Fill create
            /// dtSummaBySubjectRow objects, so casting a row of this table to that type does not
            /// fail.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new dtSummaBySubjectRow(builder);
            }
        }

        public class dtSummaBySubjectRow : DataRow
        {
            internal dtSummaBySubjectRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public decimal SummaBySubject
            {
                // A subject whose payments all have a NULL Summa gets a NULL SUM from the query,
                // and this getter reads that as 0.
                get { return this.IsNull("SummaBySubject") ? 0 : (decimal)this["SummaBySubject"]; }
            }
        }
    }
}

namespace SollaVan.Business.Reports.dsReportsTableAdapters
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Reflection;

    #region Class taSummaBySubject
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class taSummaBySubject : global::System.ComponentModel.Component
    {

        private SqlCeDataAdapter _adapter;

        private SqlCeConnection _connection;

        private SqlCeCommand[] _commandCollection;

        /// <summary>
        /// Set to true by the constructor, so by default each Fill replaces the table's rows
        /// instead of appending to them.
        /// </summary>
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public taSummaBySubject()
        {
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private SqlCeDataAdapter Adapter
        {
            get
            {
                // Building on first use means InitAdapter runs at most once per instance; it sets
                // only the table mapping, and Fill supplies the select command.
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
            // Maps the per-subject sums to dtSummaBySubject by column name.
            tableMapping.DataSetTable = "dtSummaBySubject";
            tableMapping.ColumnMappings.Add("Name", "Name");
            tableMapping.ColumnMappings.Add("SummaBySubject", "SummaBySubject");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection()
        {
            this._connection = new SqlCeConnection();
            // Data Source names SollaVan.sdf in the folder of the running assembly. The connection
            // is not opened here; the data adapter opens it for Fill and closes it again when it
            // found it closed.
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
            // Payments from @dateBegin up to, but not including, @dateEnd. Payments without a
            // subject are summed under an empty name.
            this._commandCollection[0].CommandText = @"SELECT     Subject.Name, SUM(Cash.Summa) AS SummaBySubject
FROM         Cash LEFT OUTER JOIN
                      Subject ON Subject.Id = Cash.IdSubject
WHERE     (Cash.DateDoc >= @dateBegin) AND (Cash.DateDoc < @dateEnd)
GROUP BY Subject.Name";
            // Because the end bound is exclusive, midnight of one day as @dateBegin and midnight
            // of the next day as @dateEnd cover exactly that one day, with no payment counted
            // twice across neighbouring ranges.
            this._commandCollection[0].CommandType = System.Data.CommandType.Text;
            // Parameter 0 is @dateBegin and parameter 1 is @dateEnd. Fill sets them by position.
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@dateBegin", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
            this._commandCollection[0].Parameters.Add(new SqlCeParameter("@dateEnd", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, true, 0, 0, "DateDoc", System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsReports.dtSummaBySubjectDataTable dataTable, DateTime dateBegin, DateTime dateEnd)
        {
            // The select command is assigned again on every call, and the parameter values from
            // the previous call are overwritten.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            this.Adapter.SelectCommand.Parameters[0].Value = dateBegin;
            this.Adapter.SelectCommand.Parameters[1].Value = dateEnd;
            // With ClearBeforeFill false the table has no primary key to merge on, so a second
            // fill appends a second set of rows for the same subjects.
            if ((this.ClearBeforeFill == true))
            {
                dataTable.Clear();
            }
            // Returns the number of rows loaded, which is one per distinct subject name, a NULL
            // name included.
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
    #endregion
}
