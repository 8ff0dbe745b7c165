#pragma warning disable 1591
namespace SollaVan.dsDocumentsTableAdapters {
    
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class dtDocumentsTableAdapter : global::System.ComponentModel.Component {
        private global::System.Data.SqlServerCe.SqlCeDataAdapter _adapter;
        private global::System.Data.SqlServerCe.SqlCeConnection _connection;
        private global::System.Data.SqlServerCe.SqlCeCommand[] _commandCollection;
        private bool _clearBeforeFill;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public dtDocumentsTableAdapter() {
            this.ClearBeforeFill = true;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private global::System.Data.SqlServerCe.SqlCeDataAdapter Adapter {
            get {
                if ((this._adapter == null)) {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal global::System.Data.SqlServerCe.SqlCeConnection Connection {
            get {
                if ((this._connection == null)) {
                    this.InitConnection();
                }
                return this._connection;
            }
            set {
                this._connection = value;
                if ((this.Adapter.InsertCommand != null)) {
                    this.Adapter.InsertCommand.Connection = value;
                }
                if ((this.Adapter.DeleteCommand != null)) {
                    this.Adapter.DeleteCommand.Connection = value;
                }
                if ((this.Adapter.UpdateCommand != null)) {
                    this.Adapter.UpdateCommand.Connection = value;
                }
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1)) {
                    if ((this.CommandCollection[i] != null)) {
                        this.CommandCollection[i].Connection = value;
                    }
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected global::System.Data.SqlServerCe.SqlCeCommand[] CommandCollection {
            get {
                if ((this._commandCollection == null)) {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ClearBeforeFill {
            get {
                return this._clearBeforeFill;
            }
            set {
                this._clearBeforeFill = value;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitAdapter() {
            this._adapter = new global::System.Data.SqlServerCe.SqlCeDataAdapter();
            global::System.Data.Common.DataTableMapping tableMapping = new global::System.Data.Common.DataTableMapping();
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "dtDocuments";
            tableMapping.ColumnMappings.Add("Id", "Id");
            tableMapping.ColumnMappings.Add("DateDoc", "DateDoc");
            tableMapping.ColumnMappings.Add("SrokOpl", "SrokOpl");
            tableMapping.ColumnMappings.Add("Summa", "Summa");
            tableMapping.ColumnMappings.Add("SummaSaldo", "SummaSaldo");
            tableMapping.ColumnMappings.Add("SummaOpl", "SummaOpl");
            tableMapping.ColumnMappings.Add("SummaReturn", "SummaReturn");
            tableMapping.ColumnMappings.Add("SummaCash", "SummaCash");
            tableMapping.ColumnMappings.Add("Note", "Note");
            tableMapping.ColumnMappings.Add("SummaOst", "SummaOst");
            tableMapping.ColumnMappings.Add("IdOwner", "IdOwner");
            tableMapping.ColumnMappings.Add("IdInOwner", "IdInOwner");
            tableMapping.ColumnMappings.Add("NDoc", "NDoc");
            tableMapping.ColumnMappings.Add("IdSubject", "IdSubject");
            tableMapping.ColumnMappings.Add("Expired", "Expired");
            this._adapter.TableMappings.Add(tableMapping);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitConnection() {
            this._connection = new global::System.Data.SqlServerCe.SqlCeConnection();
            this._connection.ConnectionString = ("Data Source =" 
                        + (global::System.IO.Path.GetDirectoryName(global::System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\SollaVan.sdf;"));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitCommandCollection() {
            this._commandCollection = new global::System.Data.SqlServerCe.SqlCeCommand[3];
            this._commandCollection[0] = new global::System.Data.SqlServerCe.SqlCeCommand();
            this._commandCollection[0].Connection = this.Connection;
            this._commandCollection[0].CommandText = "SELECT Id, DateDoc, NDoc, SrokOpl, DATEDIFF(d, SrokOpl, GETDATE()) AS Expired, Summ" +
                "a, SummaSaldo, SummaOpl, SummaReturn, SummaCash, SummaSaldo - SummaCash AS Summ" +
                "aOst, Note, IdOwner, IdInOwner, IdSubject FROM Document WHERE (IdCustomer = @idCu" +
                "stomer)";
            this._commandCollection[0].CommandType = global::System.Data.CommandType.Text;
            this._commandCollection[0].Parameters.Add(new global::System.Data.SqlServerCe.SqlCeParameter("@idCustomer", global::System.Data.SqlDbType.Int, 4, global::System.Data.ParameterDirection.Input, true, 0, 0, "IdCustomer", global::System.Data.DataRowVersion.Current, null));
            this._commandCollection[1] = new global::System.Data.SqlServerCe.SqlCeCommand();
            this._commandCollection[1].Connection = this.Connection;
            this._commandCollection[1].CommandText = "SELECT     DateDoc, Id, IdInOwner, IdOwner, IdSubject, NDoc, Note, SrokOpl, DATED" +
                "IFF(d, SrokOpl, GETDATE()) AS Expired, Summa, SummaCash, SummaOpl, \r\n         " +
                "             SummaSaldo - SummaCash AS SummaOst, SummaReturn, SummaSaldo" +
                "\r\nFROM         Document\r\nWHERE     (IdCustomer = @idCustomer) AND (PayToday" +
                " = @payToday)";
            this._commandCollection[1].CommandType = global::System.Data.CommandType.Text;
            this._commandCollection[1].Parameters.Add(new global::System.Data.SqlServerCe.SqlCeParameter("@idCustomer", global::System.Data.SqlDbType.Int, 4, global::System.Data.ParameterDirection.Input, true, 0, 0, "IdCustomer", global::System.Data.DataRowVersion.Current, null));
            this._commandCollection[1].Parameters.Add(new global::System.Data.SqlServerCe.SqlCeParameter("@payToday", global::System.Data.SqlDbType.TinyInt, 1, global::System.Data.ParameterDirection.Input, true, 0, 0, "PayToday", global::System.Data.DataRowVersion.Current, null));
            this._commandCollection[2] = new global::System.Data.SqlServerCe.SqlCeCommand();
            this._commandCollection[2].Connection = this.Connection;
            this._commandCollection[2].CommandText = "SELECT Id, DateDoc, NDoc, SrokOpl, DATEDIFF(d, SrokOpl, GETDATE()) AS Expired, Summ" +
                "a, SummaSaldo, SummaOpl, SummaReturn, SummaCash, SummaSaldo - SummaCash AS Summ" +
                "aOst, Note, IdOwner, IdInOwner, IdSubject FROM Document WHERE (IdCustomer = @idCu" +
                "stomer) AND (SrokOpl <= @dueDate)";
            this._commandCollection[2].CommandType = global::System.Data.CommandType.Text;
            this._commandCollection[2].Parameters.Add(new global::System.Data.SqlServerCe.SqlCeParameter("@idCustomer", global::System.Data.SqlDbType.Int, 4, global::System.Data.ParameterDirection.Input, true, 0, 0, "IdCustomer", global::System.Data.DataRowVersion.Current, null));
            this._commandCollection[2].Parameters.Add(new global::System.Data.SqlServerCe.SqlCeParameter("@dueDate", global::System.Data.SqlDbType.DateTime, 8, global::System.Data.ParameterDirection.Input, true, 0, 0, "SrokOpl", global::System.Data.DataRowVersion.Current, null));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Fill, true)]
        public virtual int Fill(dsDocuments.dtDocumentsDataTable dataTable, System.Nullable<int> idCustomer) {
            this.Adapter.SelectCommand = this.CommandCollection[0];
            if ((idCustomer.HasValue == true)) {
                this.Adapter.SelectCommand.Parameters[0].Value = idCustomer.Value;
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = global::System.DBNull.Value;
            }
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Fill, false)]
        public virtual int FillBy(dsDocuments.dtDocumentsDataTable dataTable, System.Nullable<int> idCustomer, System.Nullable<byte> payToday) {
            this.Adapter.SelectCommand = this.CommandCollection[1];
            if ((idCustomer.HasValue == true)) {
                this.Adapter.SelectCommand.Parameters[0].Value = idCustomer.Value;
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = global::System.DBNull.Value;
            }
            if ((payToday.HasValue == true)) {
                this.Adapter.SelectCommand.Parameters[1].Value = payToday.Value;
            }
            else {
                this.Adapter.SelectCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Fill, false)]
        public virtual int FillByDueDate(dsDocuments.dtDocumentsDataTable dataTable, System.Nullable<int> idCustomer, System.Nullable<System.DateTime> dueDate) {
            this.Adapter.SelectCommand = this.CommandCollection[2];
            if ((idCustomer.HasValue == true)) {
                this.Adapter.SelectCommand.Parameters[0].Value = idCustomer.Value;
            }
            else {
                this.Adapter.SelectCommand.Parameters[0].Value = global::System.DBNull.Value;
            }
            if ((dueDate.HasValue == true)) {
                this.Adapter.SelectCommand.Parameters[1].Value = dueDate.Value;
            }
            else {
                this.Adapter.SelectCommand.Parameters[1].Value = global::System.DBNull.Value;
            }
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }
            int returnValue = this.Adapter.Fill(dataTable);
            return returnValue;
        }
    }
}

#pragma warning restore 1591
