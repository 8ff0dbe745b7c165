/*
 * Reads typed document fields from whatever item is current in a BindingSource, treating that item
 * as a RowView and reading from its UpdatableRecord. The column names are the same set that
 * DocumentsResultSet exposes. Every property getter first calls GetRecord, so each read reflects
 * the binding position at the moment of the call rather than a cached row. Columns are located by
 * name with GetOrdinal on every read.
 */
#region

using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;

#endregion

namespace SollaVan.DataSource
{
    public sealed class DocBindingSourceHelper
    {
        #region Constructor

        public DocBindingSourceHelper(BindingSource bindingSource)
        {
            if (null == bindingSource)
            {
                // The helper cannot work without a source, so a null argument is rejected at
                // construction.
                throw new ArgumentException();
            }

            _bindingSource = bindingSource;
        }

        #endregion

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

        private BindingSource _bindingSource;
        /// <summary>
        /// Текущая запись
        /// </summary>
        private SqlCeUpdatableRecord _ur;

        #endregion

        /// <summary>
        /// Refreshes _ur from the current binding item and throws InvalidOperationException if
        /// there is no current item. Every property calls this first, so _ur is only valid until
        /// the binding position changes.
        /// </summary>
        private void GetRecord()
        {
            if (null == _bindingSource || null == _bindingSource.Current)
            {
                throw new InvalidOperationException("Текущий элемент пуст");
            }
            try
            {
                // A failed cast to RowView or a failure while getting the record is reported as
                // the same InvalidOperationException, and the original exception is not kept.
                _ur = ((RowView)_bindingSource.Current).UpdatableRecord;
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Ошибка при получении текущей записи");
            }
        }

        #region Properties

        /// <summary>
        /// Внутренний код документа
        /// </summary>
        public int Id
        {
            get
            {
                GetRecord();
                // The ordinal is looked up by column name, so the column order of the underlying
                // query does not matter, but the names in the constants must match its column
                // names.
                return _ur.GetInt32(_ur.GetOrdinal(cId));
            }
        }

        /// <summary>
        /// Срок оплаты
        /// </summary>
        public DateTime SrokOpl
        {
            get
            {
                GetRecord();
                return _ur.GetDateTime(_ur.GetOrdinal(cSrokOpl));
            }
        }

        /// <summary>
        /// Сумма фактических оплат
        /// </summary>
        public Decimal SummaCash
        {
            get
            {
                GetRecord();
                return _ur.GetDecimal(_ur.GetOrdinal(cSummaCash));
            }
        }

        /// <summary>
        /// Сумма плановых оплат
        /// </summary>
        public Decimal SummaOpl
        {
            get
            {
                GetRecord();
                return _ur.GetDecimal(_ur.GetOrdinal(cSummaOpl));
            }
        }

        /// <summary>
        /// Сумма возврата
        /// </summary>
        public Decimal SummaReturn
        {
            get
            {
                GetRecord();
                return _ur.GetDecimal(_ur.GetOrdinal(cSummaReturn));
            }
        }

        /// <summary>
        /// Сумма Сальдо
        /// </summary>
        public Decimal SummaSaldo
        {
            get
            {
                GetRecord();
                return _ur.GetDecimal(_ur.GetOrdinal(cSummaSaldo));
            }
        }

        /// <summary>
        /// Примечание
        /// </summary>
        public String Note
        {
            get
            {
                GetRecord();
                return _ur.GetString(_ur.GetOrdinal(cNote));
            }
        }

        #endregion
    }
}
