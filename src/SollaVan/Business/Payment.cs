/*
 * Records customer cash payments in the Cash table and links each one to an invoice (Waybill),
 * whose paid sum (SummaCash in Document) it keeps in step. A payment is built either empty, loaded
 * by id through Get, or from a Waybill that supplies its customer, subject and amount. Valid is
 * meant to run before Create or Save. Create, Save and Delete each run in one transaction with the
 * customer's saldo update, commit only if SaveSaldo succeeds, and then raise the static
 * PaymentListChangedEvent.
 */
using System;
using System.Collections;
using System.Text;
using SollaVan.Data;
using System.Data.SqlServerCe;
using System.Data.Common;

namespace SollaVan.Business {
	public class Payment : Document {
        /// <summary>
        /// Shared by all instances: Valid writes the reason for the last failed check here, and it
        /// is never cleared on success.
        /// </summary>
        public static string ErrorMessage = String.Empty;

        private string _paySlipNumber = String.Empty;

        // values from waybill
        private int _doc_Id;
        /// <summary>
        /// _doc_Id, _doc_IdOwner and _doc_IdInOwner are filled only by Get from the stored row;
        /// Create takes these ids from Waybill instead, and Save and Delete use _doc_Id.
        /// </summary>
        private int _doc_IdOwner;
        private int _doc_IdInOwner;

        /// <summary>
        /// Associated commodity document
        /// </summary>
		public Waybill Waybill;

        /// <summary>
        /// Statically event for updating cash lists
        /// </summary>
        public static event System.EventHandler PaymentListChangedEvent;

        /// <summary>
        /// Creates new empty payment
        /// </summary>
        public Payment() {
        }
        /// <summary>
        /// Loads payment from db
        /// </summary>
        public Payment(int idPayment)
			: base(idPayment) {
			// A zero id after the base constructor means no row to read, so the object stays
			// empty.
			if(idDoc != 0) {
				Get();
                // An empty Waybill is attached only as a marker that the stored row names an
                // invoice, so Delete's Waybill check passes and it adjusts that invoice through
                // _doc_Id.
                if (Waybill == null && _doc_Id != 0) {
                    Waybill = new Waybill();
                }
            }
		}
        /// <summary>
        /// Create paymant document for existing waybill
        /// </summary>
        /// <param name="_waybill">waybill</param>
		public Payment(Waybill _waybill) {
			Waybill = _waybill;
			// The customer is reloaded by id rather than shared with the waybill; the amount
			// defaults to the waybill's outstanding sum.
			_customer = new Customer(Waybill.Customer.Id);
			IdSubject = Waybill.IdSubject;
			Summa = Waybill.SummaToOpl;
		}
        /// <summary>
        /// SummaDoc of payment document
        /// </summary>
        public Decimal Summa {
			get {
				return SummaDoc;
			}
			set {
				// The change flag is raised only for a loaded document and only when the value
				// really differs, so assigning during loading or assigning the same sum marks
				// nothing.
				if (Loaded && SummaDoc != value) {
					_changed = true;
				}
				SummaDoc = value;
			}
		}
        /// <summary>
        /// Serial & Number of the bank pay slip
        /// </summary>
        public String PaySlipNumber {
            get {
                return _paySlipNumber;
            }
            set {
                // Same rule as Summa: only a differing value on a loaded document marks it
                // changed.
                if (Loaded && _paySlipNumber != value) {
                    _changed = true;
                }
                _paySlipNumber = value;
            }
        }
        /// <summary>
        /// Проверяет заполнение обязательных полей.
        /// </summary>
        /// <returns></returns>
        internal bool Valid() {
            // Checks run in order and stop at the first failure, so ErrorMessage holds only that
            // one reason.
            if (SummaDoc == 0) {
                ErrorMessage = "Сумма не может быть равна нулю";
                return false;
            }
            if (SummaDoc < 0) {
                ErrorMessage = "Сумма не может быть отрицательной";
                return false;
            }
            // The cap applies only when the waybill has a nonzero amount to pay: with SummaToOpl
            // 1000, a sum of 1200 fails and 1000 passes; with SummaToOpl 0 any positive sum
            // passes.
            if (Waybill != null && Waybill.SummaToOpl != 0 && Waybill.SummaToOpl < SummaDoc) {
                ErrorMessage = "Сумма оплаты превышает сумму по накладной";
                return false;
            }
            return true;
        }
        private void Get() {
            SqlCeCommand cmd = null;

            try {
                cmd = new SqlCeCommand();

                StringBuilder query = new StringBuilder();
                query.Append("SELECT IdCustomer, NDoc, Summa, Doc_Id, Doc_IdOwner, Doc_IdInOwner, ");
                query.Append("Status, IdSubject, PaySlip, DateDoc ");
                query.Append("FROM Cash ");
                query.Append("WHERE Cash.Id = @idPayment");
                cmd.CommandText = query.ToString();
                cmd.Parameters.AddWithValue("@idPayment", idDoc);

                // The first row is taken; its columns follow the SELECT order, which the indexes
                // below rely on.
                ArrayList resCollection = Database.ReadValues(cmd, 0);
                object[] resValue = (object[])resCollection[0];

                if(resValue[0] != DBNull.Value) {
                    int idCustomer = Convert.ToInt32(resValue[0]);
                    _customer = new Customer(idCustomer);
                }
                if(resValue[1] != DBNull.Value) {
                    _internalNDoc = Convert.ToInt32(resValue[1]);
                }
                if(resValue[2] != DBNull.Value) {
                    SummaDoc = Convert.ToDecimal(resValue[2]);
                    // The loaded sum is kept as SummaDocBeforeEdit so Save can move the invoice
                    // and saldo by the edit difference only.
                    SummaDocBeforeEdit = SummaDoc;
                }
                if(resValue[3] != DBNull.Value) {
                    _doc_Id = Convert.ToInt32(resValue[3]);
                }
                if(resValue[4] != DBNull.Value) {
                    _doc_IdOwner = Convert.ToInt32(resValue[4]);
                }
                if(resValue[5] != DBNull.Value) {
                    _doc_IdInOwner = Convert.ToInt32(resValue[5]);
                }
				if (resValue[6] != DBNull.Value) {
					// The stored status is what Delete tests to refuse removing an exported
					// payment.
					Export = (ExportStatus)Convert.ToInt32(resValue[6]);
				}
                if(resValue[7] != DBNull.Value) {
                    IdSubject = Convert.ToInt32(resValue[7]);
                }
                if(resValue[8] != DBNull.Value) {
                    _paySlipNumber = Convert.ToString(resValue[8]);
                }
                if(resValue[9] != DBNull.Value) {
                    _dateDoc = Convert.ToDateTime(resValue[9]);
                }
            } finally {
                cmd.Dispose();
            }
        }
        internal bool Create() {
            SqlCeCommand cmd = null;
            // One transaction covers the insert, numbering, invoice update and saldo change, so
            // any failure leaves none of them applied.
            SqlCeTransaction t = Services.NewTransaction();
            StringBuilder query = new StringBuilder();

            try {
                cmd = new SqlCeCommand();
                cmd.Transaction = t;

                query.Append("INSERT INTO Cash ");
                query.Append("(DateDoc, IdCustomer, IdDeliveryAddress, IdCurrency, SummaCurrency, Summa, Status, ");
                query.Append("Doc_Id, Doc_IdOwner, Doc_IdInOwner, IdSubject, PaySlip) ");
                query.Append("VALUES (@DateDoc, @IdCustomer, @IdDeliveryAddress, @IdCurrency, @SummaCurrency, @Summa, @Status, ");
                query.Append("@Doc_Id, @Doc_IdOwner, @Doc_IdInOwner, @IdSubject, @PaySlip) ");
                cmd.CommandText = query.ToString();
                cmd.Parameters.AddWithValue("@DateDoc", DateDoc);
                cmd.Parameters.AddWithValue("@IdCustomer", _customer.Id);
                // Delivery address, currency and currency sum are always written as zero for
                // payments.
                cmd.Parameters.AddWithValue("@IdDeliveryAddress", 0);
                cmd.Parameters.AddWithValue("@IdCurrency", 0);
                cmd.Parameters.AddWithValue("@SummaCurrency", 0);
                cmd.Parameters.AddWithValue("@Summa", Summa);
                // New payments always start as not exported, whatever Export holds.
                cmd.Parameters.AddWithValue("@Status", (int)ExportStatus.NotExported);
                cmd.Parameters.AddWithValue("@IdSubject", IdSubject);
                cmd.Parameters.AddWithValue("@PaySlip", _paySlipNumber);

                // save waybill if attached
                if(Waybill != null) {
                    cmd.Parameters.AddWithValue("@Doc_Id", Waybill.idDoc);
                    cmd.Parameters.AddWithValue("@Doc_IdOwner", Waybill.IdOwner);
                    cmd.Parameters.AddWithValue("@Doc_IdInOwner", Waybill.IdInOwner);
                } else {
                    // Without a waybill the link columns are zeroed, so a later load sees _doc_Id
                    // 0 and attaches no waybill.
                    cmd.Parameters.AddWithValue("@Doc_Id", 0);
                    cmd.Parameters.AddWithValue("@Doc_IdOwner", 0);
                    cmd.Parameters.AddWithValue("@Doc_IdInOwner", 0);
                }
                Database.InsertUpdateDelete(cmd);
                
                // return last inserted primary field
                cmd.CommandText = "SELECT @@IDENTITY";
                // The identity is read on the same command and transaction right after the insert.
                int idPayment = Convert.ToInt32(Database.ReadSingleValue(cmd));
                // A nonzero FirstPayment is consumed once: with FirstPayment 500 and identity 3
                // the offset becomes 497, so this payment gets NDoc 500 and later identity 4 gets
                // 501; FirstPayment is then saved as 0 so the offset stays fixed.
                if (GlobalCache.I.FirstPayment != 0) {
                    GlobalCache.I.OffsetPayment = GlobalCache.I.FirstPayment - idPayment;
                    Services.SaveAppOptions("OffsetPayment", GlobalCache.I.OffsetPayment.ToString(), false);
                    GlobalCache.I.FirstPayment = 0;
                    Services.SaveAppOptions("FirstPayment", GlobalCache.I.FirstPayment.ToString(), false);
                }
                cmd.CommandText = "UPDATE Cash SET NDoc = @NDoc WHERE Id = @idOrder";
                cmd.Parameters.Clear();
                // The visible document number is the identity plus the stored offset, which is
                // zero unless set above.
                cmd.Parameters.AddWithValue("@NDoc", idPayment + GlobalCache.I.OffsetPayment);
                cmd.Parameters.AddWithValue("@idOrder", idPayment);
                Database.InsertUpdateDelete(cmd);

                // apply summ paid to the waybill
                if(Waybill != null && Waybill.idDoc != 0) {
                    // The payment is added to the invoice's paid sum; a waybill with id 0 is not
                    // stored yet and is skipped.
                    cmd.CommandText = "UPDATE Document SET SummaCash = SummaCash + @SummaCash WHERE Id = @Id";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@SummaCash", Summa);
                    cmd.Parameters.AddWithValue("@Id", Waybill.idDoc);
                    Database.InsertUpdateDelete(cmd);
                    NeedRefresh.ReestrWaybill = true;
                }

                // move saldo
                if(_customer.SaveSaldo(-SummaDoc, t)) {
                    t.Commit();
                    PaymentListChangedEvent(new Object(), new EventArgs());
                } else {
                    t.Rollback();
                    return false;
                }
                return true;
            } catch(Exception) {
                t.Rollback();
                return false;
            } finally {
                cmd.Dispose();
            }
        }
        internal bool Save() {
            SqlCeCommand cmd = null;
            SqlCeTransaction t = Services.NewTransaction();
            StringBuilder query = null;
            try { 
                cmd = new SqlCeCommand();
                cmd.Transaction = t;
                query = new StringBuilder();
                query.Append("UPDATE Cash ");
                // Only customer, sum, subject and pay slip can be changed; date, status and
                // invoice link stay as stored.
                query.Append("SET IdCustomer = @idCustomer, Summa = @Summa, IdSubject = @IdSubject, PaySlip = @PaySlip ");
                query.Append("WHERE Id = @idPayment");
                cmd.CommandText = query.ToString();
                cmd.Parameters.AddWithValue("@idCustomer", _customer.Id);
                cmd.Parameters.AddWithValue("@Summa", SummaDoc);
                cmd.Parameters.AddWithValue("@IdSubject", IdSubject);
                cmd.Parameters.AddWithValue("@PaySlip", _paySlipNumber);
                cmd.Parameters.AddWithValue("@idPayment", idDoc);
                Database.InsertUpdateDelete(cmd);
                // The invoice's paid sum moves by the edit difference as well; the stored invoice
                // id is used, as in Delete.
                if(_doc_Id != 0) {
                    cmd.CommandText = "UPDATE Document SET SummaCash = SummaCash + @SummaCash WHERE Id = @Id";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@SummaCash", SummaDoc - SummaDocBeforeEdit);
                    cmd.Parameters.AddWithValue("@Id", _doc_Id);
                    Database.InsertUpdateDelete(cmd);
                    NeedRefresh.ReestrWaybill = true;
                }
                // Saldo moves opposite to the edit: a sum cut from 100 to 80 adds -20 to the
                // invoice's SummaCash above and passes +20 here.
                if(_customer.SaveSaldo(SummaDocBeforeEdit - SummaDoc, t)) {
                    t.Commit();
                    PaymentListChangedEvent(new Object(), new EventArgs());
                } else {
                    t.Rollback();
                    return false;
                }
                return true;
            } catch(Exception) {
                t.Rollback();
                return false;
            } finally {
                cmd.Dispose();
            }

        }
        internal bool Delete() {
            SqlCeCommand cmd = null;
            // The transaction is opened before the export and archive checks, so an early return
            // rolls it back.
            SqlCeTransaction t = Services.NewTransaction();

            // Exported and archived payments cannot be deleted; both refusals roll back the
            // transaction opened above.
            if(Export == ExportStatus.Exported) {
                t.Rollback();
                return false;
            }
            if(IsArchive) {
                t.Rollback();
                return false;
            }

            try {
                cmd = new SqlCeCommand("DELETE FROM Cash WHERE Id = @idPayment");
                cmd.Parameters.AddWithValue("@idPayment", idDoc);
                cmd.Transaction = t;
                Database.InsertUpdateDelete(cmd);
                // The Waybill check is only a marker; the invoice is found by _doc_Id from the
                // loaded row.
                if(Waybill != null) {
                    cmd.CommandText = "SELECT SummaCash FROM Document WHERE Id = @id";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", _doc_Id);

                    Decimal summaCash;
                    object resultObj = Database.ReadSingleValue(cmd);
                    // No row (null) when the invoice is no longer in Document.
                    if(resultObj != null && resultObj != DBNull.Value) {
                        summaCash = (Decimal)resultObj;
                        // The paid sum is reduced only while it is still positive, and the full
                        // payment sum is subtracted; the @id parameter from the select is reused.
                        if(summaCash > 0) {
                            cmd.CommandText = "UPDATE Document SET SummaCash = SummaCash - @summa WHERE Id = @id";
                            cmd.Parameters.AddWithValue("@summa", SummaDoc);
                            // The waybill register is flagged for refresh only when a row was
                            // actually updated.
                            if(Database.InsertUpdateDelete(cmd) > 0) {
                                NeedRefresh.ReestrWaybill = true;
                            }
                        }
                    }
                }

                // return customer's saldo
                if(_customer.SaveSaldo(SummaDoc, t)) {
                    t.Commit();
                    PaymentListChangedEvent(new Object(), new EventArgs());
                } else {
                    t.Rollback();
                    return false;
                }
                return true;
            } catch(SqlCeException) {
                t.Rollback();
                return false;
            } finally {
                cmd.Dispose();
            }
        }
	}
}
