/*
 * Runs a filtered query over the Document table for one customer and holds its rows in a
 * scrollable, sensitive SqlCe result set. The constructor calls Generate once, and Generate hands
 * this very instance to Database.GetResultSet to be filled. The typed properties then read columns
 * of the row the set is currently positioned on. Besides the stored columns, the query computes
 * Expired and SummaOst.
 */
#region

using System;
using System.Data.SqlServerCe;
using System.Text;
using SollaVan.Data;

#endregion

namespace SollaVan.DataSource
{
    /// <summary>
    /// Inherits row navigation from SqlCeResultSet, so callers move through the documents with the
    /// base class methods and read each row through the properties below.
    /// </summary>
    public sealed class DocumentsResultSet : SqlCeResultSet
    {
        #region Column names

        /// <summary>
        /// Внутренний код документа
        /// </summary>
        private const string cId = "Id";

        /// <summary>
        /// Срок оплаты
        /// </summary>
        private const string cSrokOpl = "SrokOpl";

        /// <summary>
        /// Сумма фактических оплат
        /// </summary>
        private const string cSummaCash = "SummaCash";

        /// <summary>
        /// Сумма плановых оплат
        /// </summary>
        private const string cSummaOpl = "SummaOpl";

        /// <summary>
        /// Сумма возврата
        /// </summary>
        private const string cSummaReturn = "SummaReturn";

        /// <summary>
        /// Сумма Сальдо
        /// </summary>
        private const string cSummaSaldo = "SummaSaldo";

        /// <summary>
        /// Примечание
        /// </summary>
        private const string cNote = "Note";

        #endregion

        #region Fields

        /// <summary>
        /// Set only after the query has been attached, and it guards Generate against running twice
        /// on the same instance.
        /// </summary>
        private bool _initialized;

        #endregion

        #region Constructor

        public DocumentsResultSet(
            int idCustomer,
            DateTime? dueDate,
            bool payToday,
            int idSubject)
        {
            Generate(idCustomer, dueDate, payToday, idSubject);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Внутренний код документа
        /// </summary>
        public int Id
        {
            get { return GetInt32(GetOrdinal(cId)); }
        }

        /// <summary>
        /// Срок оплаты
        /// </summary>
        public DateTime SrokOpl
        {
            get { return GetDateTime(GetOrdinal(cSrokOpl)); }
        }

        /// <summary>
        /// Сумма фактических оплат
        /// </summary>
        public Decimal SummaCash
        {
            get { return GetDecimal(GetOrdinal(cSummaCash)); }
        }

        /// <summary>
        /// Сумма плановых оплат
        /// </summary>
        public Decimal SummaOpl
        {
            get { return GetDecimal(GetOrdinal(cSummaOpl)); }
        }

        /// <summary>
        /// Сумма возврата
        /// </summary>
        public Decimal SummaReturn
        {
            get { return GetDecimal(GetOrdinal(cSummaReturn)); }
        }

        /// <summary>
        /// Сумма Сальдо
        /// </summary>
        public Decimal SummaSaldo
        {
            get { return GetDecimal(GetOrdinal(cSummaSaldo)); }
        }

        /// <summary>
        /// Примечание
        /// </summary>
        public String Note
        {
            get { return GetString(GetOrdinal(cNote)); }
        }

        private void Generate(
            int idCustomer,
            DateTime? dueDate,
            bool payToday,
            int idSubject)
        {
            // Generate is called only from the constructor, so a second fill needs a new instance.
            if (_initialized)
            {
                throw new InvalidOperationException("ResultSet уже инициализирован. Используйте new");
            }

            // A customer is mandatory, and a zero or negative code throws before any command is
            // built.
            if (idCustomer <= 0)
            {
                throw new ArgumentException("Не указан покупатель");
            }

            using (SqlCeCommand command = new SqlCeCommand())
            {
                var commandText = new StringBuilder();
                commandText.Append("SELECT DateDoc, Id, IdInOwner, IdOwner, IdSubject, NDoc, Note, SrokOpl, PayToday");
                // Expired is the number of days from SrokOpl to now: a due date three days ago
                // gives 3, and a due date two days ahead gives -2.
                commandText.Append(", DATEDIFF(d, SrokOpl, GETDATE()) AS Expired, Summa, SummaCash, SummaOpl");
                // SummaOst is the saldo less the actual payments, so SummaSaldo 1000 with
                // SummaCash 400 gives 600.
                commandText.Append(", SummaSaldo - SummaCash AS SummaOst, SummaReturn, SummaSaldo");
                commandText.Append(" FROM Document");
                commandText.Append(" WHERE (IdCustomer = @IdCustomer)");

                command.Parameters.AddWithValue("@IdCustomer", idCustomer);

                // Without a due date, documents of every term are returned. With one, only
                // documents due on or before it are kept.
                if (dueDate.HasValue)
                {
                    commandText.Append(" AND (SrokOpl <= @DueDate)");

                    command.Parameters.AddWithValue("@DueDate", dueDate);
                }

                // When payToday is false this filter is left out, and documents are not limited to
                // PayToday = 0.
                if (payToday)
                {
                    commandText.Append(" AND (PayToday = 1)");
                }

                // A subject code of 0 or less means all subjects. Example: customer 5, no due
                // date, payToday true and subject 0 produce WHERE (IdCustomer = @IdCustomer) AND
                // (PayToday = 1) with one parameter.
                if (idSubject > 0)
                {
                    commandText.Append(" AND (IdSubject = @IdSubject)");

                    command.Parameters.AddWithValue("@IdSubject", idSubject);
                }

                command.CommandText = commandText.ToString();
                // The Scrollable option lets the set move both forward and backward. The Sensitive
                // option lets it see changes made to the underlying table after it was opened.
                Database.GetResultSet(
                    command,
                    ResultSetOptions.Scrollable | ResultSetOptions.Sensitive,
                    this);

                // The flag is set only after GetResultSet returns, so a failed query leaves the
                // instance uninitialized.
                _initialized = true;
            }
        }

        #endregion
    }
}
