/*
 * Loads one customer row and its delivery address ids from a SQL Server Compact database through
 * Database.ReadValues, and writes a new balance back inside a caller's transaction. A Customer is
 * filled either by the int constructor or by Get, and both key on the public Id. Id 0 means no
 * customer: Get returns without a query and Assigned reports false. SaveSaldo adds an increment to
 * the balance loaded by Get and raises the static SaldoChangedEvent once the update has run.
 * CustomerPointId pairs a customer id with an address id and compares both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SollaVan.Data;
using System.Data.SqlServerCe;

namespace SollaVan.Business
{
    public class Customer
    {
        /// <summary>
        /// Zero means unassigned. Get and Assigned test this value, and Clear sets it back to zero.
        /// </summary>
        public int Id;
        private decimal _saldo;
        /// <summary>
        /// Static, so every attached handler hears balance saves from all Customer instances.
        /// SaveSaldo raises it with a fresh object as sender and empty EventArgs.
        /// </summary>
        internal static event EventHandler SaldoChangedEvent;
        /// <summary>
        /// Get sets this to the loaded balance. It is a separate public field, so changing it does
        /// not change _saldo, which is the value SaveSaldo adds to.
        /// </summary>
        public decimal SaldoOnForm = 0;  
        /// <summary>
        /// Stays -1 until Get reads a non-null IdPrice. HavePrice treats both -1 and 0 as no price.
        /// </summary>
        protected int _idPrice = -1;
        private string _name = string.Empty;
        private string _address = string.Empty;
        private string _phone = string.Empty;
        private List<int> _idDeliveryAddressList = new List<int>();
        
        public Customer()
        {}

        /// <summary>
        /// A nonzero id causes an immediate database read, which throws if no Customer row has that
        /// id. An id of 0 leaves every field at its default.
        /// </summary>
        public Customer(int _idCust)
        {
            Id = _idCust;
            if (Id != 0)
                Get();
        }

        public decimal Saldo
        {
            get { return _saldo; }
        }
        public string Name
        {
            get
            {
                // Get trims the name, so a name that was null or only spaces in the database
                // arrives here as empty and also yields the placeholder text.
                if (_name != string.Empty)
                    return _name;
                else
                    return "<наименование не указано>";
            }
        }
        public string Address
        {
            get { return _address; }
        }
        public string Phone
        {
            get { return _phone; }
        }
        public List<int> IdDeliveryAddressList
        {
            get { return _idDeliveryAddressList; }
        }
        public void Get(int _id)
        {
            Id = _id;
            Get();
        }
        /// <summary>
        /// Columns are read by position, so the SELECT list order must match indexes 0 to 4 below.
        /// A null column leaves that field as it was before the call.
        /// </summary>
        public void Get()
        {
            if (Id == 0)
            {
                return;
            }
            else
            {
                using (SqlCeCommand command = new SqlCeCommand())
                {
                    object[] _values = null;
                    
                    command.CommandText = "SELECT Name, Phone, CurrentSaldo, Address, IdPrice FROM Customer WHERE Id = @idCustomer";
                    command.Parameters.AddWithValue("@idCustomer", Id);
                    // A row limit of 0 never equals the running count inside ReadValues, so every
                    // matching row is read. Only the first one is used.
                    ArrayList rc = Database.ReadValues(command, 0);
                    
                    if (rc.Count == 0)
                        throw new Exception("Не найден клиент с идентификатором " + Id);

                    _values = (object[])rc[0];

                    if (_values[0] != DBNull.Value)
                        _name = Convert.ToString(_values[0]).Trim();
                    if (_values[1] != DBNull.Value)
                        _phone = Convert.ToString(_values[1]).Trim();
                    if (_values[2] != DBNull.Value)
                    {
                        _saldo = Convert.ToDecimal(_values[2]);
                        SaldoOnForm = _saldo;
                    }
                    if (_values[3] != DBNull.Value)
                        _address = Convert.ToString(_values[3]).Trim();
                    if (_values[4] != DBNull.Value)
                        _idPrice = Convert.ToInt32(_values[4]);

                    // The list is replaced rather than cleared, so a list obtained earlier from
                    // IdDeliveryAddressList keeps its old contents.
                    _idDeliveryAddressList = new List<int>();
                    // The same command and its @idCustomer parameter are reused for this second
                    // query.
                    command.CommandText = "SELECT Id FROM DeliveryAddress WHERE IdCustomer = @idCustomer";
                    rc = Database.ReadValues(command, 0);
                    foreach (object[] row in rc)
                    {
                        if (row[0] != DBNull.Value)
                        {
                            _idDeliveryAddressList.Add(Convert.ToInt32(row[0]));
                        }
                    }
                }
            }
        }
        public int IdPrice
        {
            get { return _idPrice; }
        }
        public bool HavePrice
        {
            get
            {
                // Example: a customer whose IdPrice column was null keeps -1 and gets false, while
                // IdPrice 5 gives true.
                return (_idPrice != -1 && _idPrice != 0);
            }
        }
        public void Clear()
        {
            Id = 0;
        }
        public bool Assigned()
        {
            return (Id != 0);
        }

        /// <summary>
        /// Stores _saldo plus IncrementSaldo. For example, a loaded 100 with an increment of -30
        /// stores 70, while _saldo itself still reads 100. Any exception, whether from the update
        /// or from the event, produces false instead of propagating, and commit or rollback of tx
        /// is left to the caller.
        /// </summary>
        internal bool SaveSaldo(decimal IncrementSaldo, System.Data.SqlServerCe.SqlCeTransaction tx)
        {
            SqlCeCommand command = null;
            try
            {
                command = new System.Data.SqlServerCe.SqlCeCommand();
                command.Transaction = tx;
                command.CommandText = "UPDATE Customer SET CurrentSaldo = @Saldo WHERE Id = @idCust";
                command.Parameters.AddWithValue("@Saldo", _saldo + IncrementSaldo);
                command.Parameters.AddWithValue("@idCust", Id);
                Database.InsertUpdateDelete(command);
                SaldoChangedEvent(new object(), new EventArgs());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                command.Dispose();
            }
        }
    }

    internal struct CustomerPointId
    {
        public int IdCustomer;
        public int IdAddress;
        /// <summary>
        /// The parameter order is address first, then customer, and both fields must match.
        /// </summary>
        public bool Equal(int idAddress, int idCustomer)
        {
            if (idAddress == IdAddress && idCustomer == IdCustomer)
                return true;
            else
                return false;
        }
    }

}
