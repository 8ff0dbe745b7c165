/*
 * Loads a waybill row from the Document table by id and derives the amount still to pay as the
 * balance minus the cash already taken. It also checks for, or deletes, the payments in the Cash
 * table linked to the waybill through Doc_Id, with each payment loaded and deleted through
 * Payment.
 */
using System;
using System.Collections;
using System.Data.SqlServerCe;
using System.Text;
using SollaVan.Data;

namespace SollaVan.Business {
	public class Waybill : Document {
		private int _idOwner;
		private int _idInOwner;
		private decimal _summaSaldo;
		private decimal _summaCash;
		private decimal _summaToOpl;

		public Waybill() { }

		/// <summary>
		/// The base constructor stores the id before Get fills the fields, so _summaToOpl is
		/// computed last; SummaSaldo 1500 and SummaCash 400 give 1100, and NULL sums count as 0.
		/// </summary>
		public Waybill(int Id) : base(Id) {
			Get(Id);
			_summaToOpl = _summaSaldo - _summaCash;
		}

		/// <summary>
		/// Throws ArgumentException when no row has the id; NULL columns leave the field defaults
		/// in place.
		/// </summary>
		private void Get(int Id) {
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT IdOwner, IdInOwner, DateDoc, IdCustomer, IdSubject, NDoc");
			sb.Append(", SummaCash, SummaSaldo");
			sb.Append(" FROM Document");
			sb.Append(" WHERE (Id = @iddoc)");
			using (SqlCeCommand cmd = new SqlCeCommand(sb.ToString())) {
				cmd.Parameters.AddWithValue("@iddoc", Id);
				ArrayList rows = Database.ReadValues(cmd, 1);
				if (rows.Count == 0) {
					throw new ArgumentException("Накладная с Id = " + Id.ToString() + " не найдена в базе данных");
				}
				object[] row = (object[])rows[0];
				if (row[0] != DBNull.Value) _idOwner = Convert.ToInt32(row[0]);
				if (row[1] != DBNull.Value) _idInOwner = Convert.ToInt32(row[1]);
				if (row[2] != DBNull.Value) _dateDoc = Convert.ToDateTime(row[2]);
				if (row[3] != DBNull.Value) _customer = new Customer(Convert.ToInt32(row[3]));
				// Goes through the property, which also clears the cached subdivision name.
				if (row[4] != DBNull.Value) IdSubject = Convert.ToInt32(row[4]);
				if (row[5] != DBNull.Value) _docNumber = Convert.ToString(row[5]);
				if (row[6] != DBNull.Value) _summaCash = Convert.ToDecimal(row[6]);
				if (row[7] != DBNull.Value) _summaSaldo = Convert.ToDecimal(row[7]);
			}
		}

		public int IdOwner {
			get { return _idOwner; }
		}

		public int IdInOwner {
			get { return _idInOwner; }
		}

		public decimal SummaToOpl {
			get { return _summaToOpl; }
		}

		/// <summary>
		/// Returns false only when the check finds an archived or exported payment, reported as
		/// null.
		/// </summary>
		internal bool DeletePaymentsAllow() {
			if (!TryDeletePayments(true).HasValue) return false;
			return true;
		}

		public bool DeletePayment() {
			bool? result = TryDeletePayments(false);
			// Only the check branch of TryDeletePayments returns null.
			if (!result.HasValue) throw new Exception();
			return result.Value;
		}

		/// <summary>
		/// Удаление (или проверка возможности удаления) платежей по накладной
		/// </summary>
		/// <returns>null - есть архивные или выгруженные платежи, false - ошибка базы данных</returns>
		private bool? TryDeletePayments(bool checkOnly) {
			// In check mode it returns null at the first archived or exported payment; otherwise
			// it deletes payments in row order, and a SqlCeException at any point returns false.
			using (SqlCeCommand cmd = new SqlCeCommand("SELECT Id FROM Cash WHERE Doc_Id = @idWaybill")) {
				try {
					cmd.Parameters.AddWithValue("@idWaybill", idDoc);
					ArrayList rows = Database.ReadValues(cmd, 0);
					for (int i = 0; i < rows.Count; i++) {
						object[] row = (object[])rows[i];
						// Cash rows with a NULL Id are skipped.
						if (row[0] == DBNull.Value) continue;
						Payment payment = new Payment(Convert.ToInt32(row[0]));
						if (checkOnly) {
							if (payment.IsArchive || payment.Export == ExportStatus.Exported) return null;
							continue;
						}
						payment.Delete();
					}
					return true;
				} catch (SqlCeException) {
					return false;
				}
			}
		}
	}
}
