/*
 * Counts and totals a sales point's orders and payments for one day, reading rows from the local
 * SQL Server CE database through Database.ReadValues. Each handler zeroes its own counters and
 * recounts from scratch, so it can be called again whenever the underlying lists change. Payments
 * are split into plain cash and payments tied to a document, by whether Doc_Id is positive. Both
 * handlers return unchanged while _salesPoint is null, so a subclass must assign it before calling
 * them.
 */
using System;
using System.Collections;

using System.Data.SqlServerCe;
using Microsoft.WindowsCE.Forms;
using SollaVan.Data;

namespace SollaVan.Business {
	class CustomerPointAction {
		protected CustomerPoint _salesPoint;
		protected int _countOrders, _countCash, _countPlatByDoc;
		protected decimal _summaOrder, _summaCash, _summaPlatByDoc;

		/// <summary>
		/// The window runs from today's midnight to the next midnight, and BETWEEN includes both
		/// ends, so a document stamped exactly at the next midnight is counted too.
		/// </summary>
		protected DateTime _date = DateTime.Today;
		protected DateTime _dat2 = DateTime.Today.AddDays(1).Date;

		/// <summary>
		/// Действия в торговой точке может быть вызван любой формой. Необходимо его инициализировать
		/// </summary>
		internal CustomerPointAction() {
		}

		internal CustomerPoint SalesPoint { get { return _salesPoint; } }

		/// <summary>Возвращает кол-во заказов, размещенных в точке</summary>
		internal int CountOrders { get { return _countOrders; } }
		internal int CountCash { get { return _countCash; } }
		internal int CountPlatByDoc { get { return _countPlatByDoc; } }
		internal int CountDocuments { get { return _countOrders + _countCash + _countPlatByDoc; } }

		protected void GetOrderSummary( object sender, EventArgs e ) {
			if( _salesPoint == null ) return;

			_summaOrder = 0;
			_countOrders = 0;

			using( SqlCeCommand comm = new SqlCeCommand() ) {
				comm.CommandText = "SELECT Id, Summa FROM [Order] WHERE DateDoc BETWEEN @dat1 AND @dat2";

				// Orders are filtered by delivery address when one is known, otherwise by
				// customer; with address 0 every order of that customer in the window is counted.
				if( _salesPoint.IdAddress > 0 ) {
					comm.CommandText += " AND IdDeliveryAddress = @idAddress";
					comm.Parameters.AddWithValue( "@idAddress", _salesPoint.IdAddress );
				} else {
					comm.CommandText += " AND IdCustomer = @idCustomer";
					comm.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
				}

				comm.Parameters.AddWithValue( "@dat1", _date );
				comm.Parameters.AddWithValue( "@dat2", _dat2 );

				ArrayList arrList = Database.ReadValues(comm, 0);
				if( arrList.Count > 0 ) {
					foreach( object[] item in arrList ) {
						// A row with a null Id is skipped entirely, while a null Summa still
						// counts the order but adds nothing to the total.
						if( item[0] != DBNull.Value ) {
							++_countOrders;

							if( item[1] != DBNull.Value )
								_summaOrder += Convert.ToDecimal( item[1] );
						}
					}
				}
			}
		} // GetOrderSummary

		protected void GetPaymentSummary( object sender, EventArgs e ) {
			if( _salesPoint == null ) return;
			_summaCash = 0;
			_summaPlatByDoc = 0;
			_countCash = 0;
			_countPlatByDoc = 0;

			using( SqlCeCommand comm = new SqlCeCommand() ) {
				// Payments are filtered by customer only, so all delivery addresses of one
				// customer get the same payment totals.
				comm.CommandText = "SELECT Id, Doc_Id, Summa FROM Cash WHERE DateDoc BETWEEN @dat1 AND @dat2 AND IdCustomer = @idCustomer";
				comm.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
				comm.Parameters.AddWithValue( "@dat1", _date );
				comm.Parameters.AddWithValue( "@dat2", _dat2 );
				ArrayList arrList = Database.ReadValues(comm, 0);
				foreach( object[] item in arrList ) {
					if( item[0] != DBNull.Value ) {
						bool payedByDoc = false;
						// A null or non-positive Doc_Id counts as cash; for example Doc_Id 15 goes
						// to the by-document totals.
						if( item[1] != DBNull.Value && Convert.ToInt32( item[1] ) > 0 )
							payedByDoc = true;

						if( payedByDoc ) {
							++_countPlatByDoc;
							if( item[2] != DBNull.Value )
								_summaPlatByDoc += Convert.ToDecimal( item[2] );
						} else {
							++_countCash;
							if( item[2] != DBNull.Value )
								_summaCash += Convert.ToDecimal( item[2] );
						}
					}
				}
			}
		} // GetPaymentSummary
	}
}
