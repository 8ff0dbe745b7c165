using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows.Forms;

namespace SollaVan.dsDocumentsResultSets
{
    public class dtDocumentsResultSet : SqlCeResultSet
	{
        private bool disposed = false;

        /// <summary>
        ///ConnectionString for the processed database
        /// </summary>
        private string resultSetConnectionString;

        /// <summary>
        ///SqlCeConnection opened in the default constructor.

        /// </summary>
        private SqlCeConnection sqlCeConnection;
        private ResultSetOptions resultSetOptions;


        public dtDocumentsResultSet()
		{
			resultSetOptions = ResultSetOptions.Scrollable;
			resultSetOptions |= ResultSetOptions.Sensitive;
			resultSetOptions |= ResultSetOptions.Updatable;
			if (dsDocumentsUtil.DesignerUtil.IsDesignTime())
			{
				resultSetConnectionString = "Data Source=D:\\VS Projects\\SollaVan\\SollaVan\\SollaVan.sdf";
			}
			else
			{
				resultSetConnectionString = "Data Source =" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\SollaVan.sdf;";
			}

			this.Open();
        }

        public dtDocumentsResultSet(string connectionString, ResultSetOptions options)
        {
            resultSetConnectionString = connectionString;
            resultSetOptions = options;

            this.Open();
        }

        public SqlCeConnection Connection
        {
            get
            {
                return sqlCeConnection;
            }
        }



        public int Id 
        {
		    get
            {
                return GetInt32(GetOrdinal("Id"));
            }
		    set
            {
                SetInt32(GetOrdinal("Id"), value);
            }
        }

		public System.DateTime DateDoc 
        {
		    get
            {
                try
                {
                    return GetDateTime(GetOrdinal("DateDoc"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDateTime(GetOrdinal("DateDoc"), value);
            }
        }

		public System.DateTime SrokOpl 
        {
		    get
            {
                try
                {
                    return GetDateTime(GetOrdinal("SrokOpl"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDateTime(GetOrdinal("SrokOpl"), value);
            }
        }

		public decimal Summa 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("Summa"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("Summa"), value);
            }
        }

		public decimal SummaSaldo 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("SummaSaldo"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("SummaSaldo"), value);
            }
        }

		public decimal SummaOpl 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("SummaOpl"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("SummaOpl"), value);
            }
        }

		public decimal SummaReturn 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("SummaReturn"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("SummaReturn"), value);
            }
        }

		public decimal SummaCash 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("SummaCash"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("SummaCash"), value);
            }
        }

		public string Note 
        {
		    get
            {
                try
                {
                    return GetString(GetOrdinal("Note"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetString(GetOrdinal("Note"), value);
            }
        }

		public decimal SummaOst 
        {
		    get
            {
                try
                {
                    return GetDecimal(GetOrdinal("SummaOst"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetDecimal(GetOrdinal("SummaOst"), value);
            }
        }

		public int IdOwner 
        {
		    get
            {
                try
                {
                    return GetInt32(GetOrdinal("IdOwner"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetInt32(GetOrdinal("IdOwner"), value);
            }
        }

		public int IdInOwner 
        {
		    get
            {
                try
                {
                    return GetInt32(GetOrdinal("IdInOwner"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetInt32(GetOrdinal("IdInOwner"), value);
            }
        }

		public string NDoc 
        {
		    get
            {
                try
                {
                    return GetString(GetOrdinal("NDoc"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetString(GetOrdinal("NDoc"), value);
            }
        }

		public int IdSubject 
        {
		    get
            {
                try
                {
                    return GetInt32(GetOrdinal("IdSubject"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetInt32(GetOrdinal("IdSubject"), value);
            }
        }

		public int Expired 
        {
		    get
            {
                try
                {
                    return GetInt32(GetOrdinal("Expired"));
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("StrongTyping_CananotAccessDBNull", e);
                }
        }
		    set
            {
                SetInt32(GetOrdinal("Expired"), value);
            }
        }

        public void Open()
        {
            SqlCeCommand command = null;

            try
            {
                // A second call lets go of the connection the first one opened.
                if (sqlCeConnection != null) { sqlCeConnection.Dispose(); }
                sqlCeConnection = new SqlCeConnection(resultSetConnectionString);

                sqlCeConnection.Open();
                command = sqlCeConnection.CreateCommand();

                command.CommandText = "dtDocuments";
                command.CommandType = System.Data.CommandType.TableDirect;

                command.ExecuteResultSet(resultSetOptions, this);
            }
            catch
            {
                // A constructor that fails here hands no set back to be disposed.
                if (sqlCeConnection != null) { sqlCeConnection.Dispose(); }
                throw;
            }
            finally
            {
                if (command != null) { command.Dispose(); }
            }
        }

        public void MoveToRow(int Row)
        {
            this.ReadAbsolute(Row);
        }

        public void DeleteRecord()
        {
            this.Delete();
        }

		public bool IsDateDocNull() 
        {
            return IsDBNull(GetOrdinal("DateDoc"));
        }

		public void SetDateDocNull() 
        {
            SetValue(GetOrdinal("DateDoc"), System.DBNull.Value);
        }

		public bool IsSrokOplNull() 
        {
            return IsDBNull(GetOrdinal("SrokOpl"));
        }

		public void SetSrokOplNull() 
        {
            SetValue(GetOrdinal("SrokOpl"), System.DBNull.Value);
        }

		public bool IsSummaNull() 
        {
            return IsDBNull(GetOrdinal("Summa"));
        }

		public void SetSummaNull() 
        {
            SetValue(GetOrdinal("Summa"), System.DBNull.Value);
        }

		public bool IsSummaSaldoNull() 
        {
            return IsDBNull(GetOrdinal("SummaSaldo"));
        }

		public void SetSummaSaldoNull() 
        {
            SetValue(GetOrdinal("SummaSaldo"), System.DBNull.Value);
        }

		public bool IsSummaOplNull() 
        {
            return IsDBNull(GetOrdinal("SummaOpl"));
        }

		public void SetSummaOplNull() 
        {
            SetValue(GetOrdinal("SummaOpl"), System.DBNull.Value);
        }

		public bool IsSummaReturnNull() 
        {
            return IsDBNull(GetOrdinal("SummaReturn"));
        }

		public void SetSummaReturnNull() 
        {
            SetValue(GetOrdinal("SummaReturn"), System.DBNull.Value);
        }

		public bool IsSummaCashNull() 
        {
            return IsDBNull(GetOrdinal("SummaCash"));
        }

		public void SetSummaCashNull() 
        {
            SetValue(GetOrdinal("SummaCash"), System.DBNull.Value);
        }

		public bool IsNoteNull() 
        {
            return IsDBNull(GetOrdinal("Note"));
        }

		public void SetNoteNull() 
        {
            SetValue(GetOrdinal("Note"), System.DBNull.Value);
        }

		public bool IsSummaOstNull() 
        {
            return IsDBNull(GetOrdinal("SummaOst"));
        }

		public void SetSummaOstNull() 
        {
            SetValue(GetOrdinal("SummaOst"), System.DBNull.Value);
        }

		public bool IsIdOwnerNull() 
        {
            return IsDBNull(GetOrdinal("IdOwner"));
        }

		public void SetIdOwnerNull() 
        {
            SetValue(GetOrdinal("IdOwner"), System.DBNull.Value);
        }

		public bool IsIdInOwnerNull() 
        {
            return IsDBNull(GetOrdinal("IdInOwner"));
        }

		public void SetIdInOwnerNull() 
        {
            SetValue(GetOrdinal("IdInOwner"), System.DBNull.Value);
        }

		public bool IsNDocNull() 
        {
            return IsDBNull(GetOrdinal("NDoc"));
        }

		public void SetNDocNull() 
        {
            SetValue(GetOrdinal("NDoc"), System.DBNull.Value);
        }

		public bool IsIdSubjectNull() 
        {
            return IsDBNull(GetOrdinal("IdSubject"));
        }

		public void SetIdSubjectNull() 
        {
            SetValue(GetOrdinal("IdSubject"), System.DBNull.Value);
        }

		public bool IsExpiredNull() 
        {
            return IsDBNull(GetOrdinal("Expired"));
        }

		public void SetExpiredNull() 
        {
            SetValue(GetOrdinal("Expired"), System.DBNull.Value);
        }

		public void AdddtDocumentsRecord(System.DateTime DateDoc, System.DateTime SrokOpl, decimal Summa, decimal SummaSaldo, decimal SummaOpl, decimal SummaReturn, decimal SummaCash, string Note, decimal SummaOst, int IdOwner, int IdInOwner, string NDoc, int IdSubject, int Expired) 
        {
            SqlCeUpdatableRecord record1 = this.CreateRecord();
            record1["DateDoc"] = DateDoc;
            record1["SrokOpl"] = SrokOpl;
            record1["Summa"] = Summa;
            record1["SummaSaldo"] = SummaSaldo;
            record1["SummaOpl"] = SummaOpl;
            record1["SummaReturn"] = SummaReturn;
            record1["SummaCash"] = SummaCash;
            record1["Note"] = Note;
            record1["SummaOst"] = SummaOst;
            record1["IdOwner"] = IdOwner;
            record1["IdInOwner"] = IdInOwner;
            record1["NDoc"] = NDoc;
            record1["IdSubject"] = IdSubject;
            record1["Expired"] = Expired;
            this.Insert(record1);
        }

		/// <summary>
		/// Bind BindingSource to the ResultSet
		/// </summary>
		/// <param name="bindingSource">The BindingSource object to be bound</param>
		public void Bind(BindingSource bindingSource)
		{
			bindingSource.DataSource = this.ResultSetView;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            try
            {
                if (disposing)
                {
                    this.sqlCeConnection.Dispose();
                }

                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
