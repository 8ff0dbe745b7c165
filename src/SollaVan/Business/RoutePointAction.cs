using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;

using SollaVan.Data;
using Microsoft.WindowsCE.Forms;

namespace SollaVan.Business {
	/// <summary>
	/// Класс предоставляет интегрированные действия, выполненные в рамках торговой точки.
	/// То, что было сделано в течении одного рабочего дня
	/// </summary>
	sealed class RoutePointAction : CustomerPointAction {
		/// <summary>
		/// Идентификатор строки плана маршрута
		/// </summary>
		private int _id;
		private int _nomer;
		private bool _makeOrder, _makePayment, _makePlatByDoc;
		private int _o_start, _o_finish;

		// список текстовых строк для возможных результатов посещения
		private static List<PointResultElement> _pointRejectionList;

		private PointResult _resultVisit;
		private bool _pointClosed;

		/// <param name="idRoutePoint">Идентификатор пункта маршрута</param>
		internal RoutePointAction( int idRoutePoint ) {
			Init( idRoutePoint );
			// The full constructor loads the totals and then subscribes to list-change events, so
			// the totals stay current; the Light overload does neither, and its sums stay at zero.
			GetOrderSummary( new object(), new EventArgs() );
			GetPaymentSummary( new object(), new EventArgs() );

			// Static events hold this instance for as long as they are subscribed, and nothing
			// shown unsubscribes.
			Payment.PaymentListChangedEvent += new EventHandler( GetPaymentSummary );
			Order.OrderListChangedEvent += new EventHandler( GetOrderSummary );
		}

		internal RoutePointAction( int idRoutePoint, bool Light ) {
			Init( idRoutePoint );
		}

		void Init( int idRoutePoint ) {
			_id = idRoutePoint;
			InitAttributes();
			Get();
		}

		private void InitAttributes() {
			using( SqlCeCommand comm = new SqlCeCommand() ) {
				object[] arr = null;
				comm.CommandText = "SELECT IdAddress, IdCustomer, Nomer, DayOfWeek, MakeOrder, MakeCash, MakePlat FROM RoutePoint WHERE Id = @id";
				comm.Parameters.AddWithValue( "@id", _id );

				ArrayList arrList = Database.ReadValues( comm, 0 );
				// This assumes the route row exists; a missing Id makes the indexing throw.
				arr = (object[])arrList[0];

				int idCustomer = 0, idAddress = 0;

				if( arr[0] != DBNull.Value )
					idAddress = Convert.ToInt32( arr[0] );
				else {
					// в таблице RoutePoint не должно быть нулевого значения адреса
					using( SqlCeCommand commUpdate = new SqlCeCommand() ) {
						// A NULL address is stored as 0 so that later equality queries can match
						// the row; the local idAddress stays 0 as well.
						commUpdate.CommandText = "UPDATE RoutePoint SET IdAddress = 0 WHERE Id = @id";
						commUpdate.Parameters.AddWithValue( "@id", _id );
						Database.InsertUpdateDelete( commUpdate );
					}
				}

				if( arr[1] != DBNull.Value )
					idCustomer = Convert.ToInt32( arr[1] );
				_salesPoint = new CustomerPoint( idAddress, idCustomer );

				// Похоже в таблице RoutePoint для данной строки в колонке IdCustomer хранится неверное значение
				if( _salesPoint.CustomerDontCorrespondWithAddress ) {
					using( SqlCeCommand commUpdate = new SqlCeCommand() ) {
						commUpdate.CommandText = "UPDATE RoutePoint SET IdCustomer = @idCustomer WHERE Id = @id";
						commUpdate.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
						commUpdate.Parameters.AddWithValue( "@id", _id );
						Database.InsertUpdateDelete( commUpdate );
					}
				}

				if( arr[2] != DBNull.Value )
					_nomer = Convert.ToInt32( arr[2] );

				// Column 3, DayOfWeek, is read but not used.
				if( arr[4] != DBNull.Value )
					_makeOrder = Convert.ToBoolean( arr[4] );
				if( arr[5] != DBNull.Value )
					_makePayment = Convert.ToBoolean( arr[5] );
				if( arr[6] != DBNull.Value )
					_makePlatByDoc = Convert.ToBoolean( arr[6] );
			}
		} // InitAttributes

		public bool MakeOrder { get { return _makeOrder; } } //MakeOrder
		public bool MakePayment { get { return _makePayment; } }
		public bool MakePlatByDoc { get { return _makePlatByDoc; } }

		public int Nomer { get { return _nomer; } } // Nomer

		public int O_start { get { return _o_start; } set { _o_start = value; } }
		public int O_finish { get { return _o_finish; } set { _o_finish = value; } }

		public decimal SummaOrder { get { return _summaOrder; } }
		public decimal SummaCash { get { return _summaCash; } }
		public decimal SummaPlatByDoc { get { return _summaPlatByDoc; } }

		internal DateTime DateAction { get { return _date; } }

		/// <summary>
		/// Причины отказа продавать в торговой точке
		/// </summary>
		public static List<PointResultElement> PointRejectionList {
			get {
				// Если список не создан, то необходимо заполнить список
				if( _pointRejectionList == null ) {
					_pointRejectionList = new List<PointResultElement>( 3 );
					_pointRejectionList.Add( new PointResultElement( PointResult.Undefined, String.Empty ) );
					_pointRejectionList.Add( new PointResultElement( PointResult.Cancel, "Отказ" ) );
					_pointRejectionList.Add( new PointResultElement( PointResult.ManagerAbsent, "Отсутствует менеджер" ) );
				}
				return _pointRejectionList;
			}
		}


		/// <summary>
		/// Результат посещения торговой точки, если произошел отказ в обслуживании
		/// </summary>
		internal PointResult ResultVisit {
			get { return _resultVisit; }
			set { _resultVisit = value; }
		}

		public bool Closed { get { return _pointClosed; } }
		internal void ResumeWork() { _pointClosed = false; }

		internal bool Complete() {
			// если все, что планировалось было выполнено, то выполнение закончено
			if( CheckCompleted() ) {
				_pointClosed = true;
				return true;
			}

			// если отказ
			if( _resultVisit == PointResult.Undefined ) return false;

			_pointClosed = true;
			return false;
		} // Complete

		/// <summary>
		/// Работа в торговой точке считается завершенной, если обязательные документы уже были созданы. Работа с клиентом может быть продолжена. 
		/// </summary>
		private bool CheckCompleted() {
			if( _makeOrder && _countOrders == 0 ) return false;
			if( _makePayment && _countCash == 0 ) return false;
			if( _makePlatByDoc && _countPlatByDoc == 0 ) return false;

			return true;
		} //CheckCompleted

		/// <summary>
		/// Получить информацию по торговой точке, завершена ли она, кол-во выполненных документов, время выполнения работ
		/// </summary>
		private void Get() {
			SqlCeCommand comm = null;

			try {
				comm = new SqlCeCommand();
				// DateAction is compared as a yyyyMMdd string, so today is matched as for example
				// "20240105", not as a DateTime.
				comm.Parameters.AddWithValue( "@dateAction", _date.Date.ToString("yyyyMMdd") );
				StringBuilder commText = new StringBuilder("SELECT O_Start, O_Finish, ResultVisit, Closed FROM RoutePointAction WHERE DateAction = @dateAction");
				// Keyed on the address when there is one, else on the customer, as Save keys the row.
				if( _salesPoint.IdAddress > 0 ) {
					commText.Append(" AND IdAddress = @idAddress");
					comm.Parameters.AddWithValue( "@idAddress", _salesPoint.IdAddress );
				} else {
					commText.Append(" AND IdCustomer = @idCustomer");
					comm.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
				}

				comm.CommandText = commText.ToString();
				ArrayList arrList = Database.ReadValues(comm, 0);
				object[] arr;
				if( arrList.Count > 0 )
					arr = (object[])arrList[0];
				else
					return;

				if( arr[0] != DBNull.Value )
					_o_start = Convert.ToInt32( arr[0] );
				if( arr[1] != DBNull.Value )
					_o_finish = Convert.ToInt32( arr[1] );
				if( arr[2] != DBNull.Value )
					_resultVisit = (PointResult)( Convert.ToInt32( arr[2] ) - 127 );
				if( arr[3] != DBNull.Value )
					_pointClosed = Convert.ToBoolean( arr[3] );
			} finally {
				comm.Dispose();
			}
		} // Get

		internal void Save() {
			SqlCeCommand comm = null;
			try {
				int count = 0;
				using( SqlCeCommand commExist = new SqlCeCommand() ) {
					StringBuilder commText = new StringBuilder();
					commText.Append("SELECT Count(*) FROM RoutePointAction");
					commText.Append(" WHERE DateAction = @dateAction");
					commExist.Parameters.AddWithValue( "@dateAction", _date.Date.ToString("yyyyMMdd") );
					// The existence check keys on the address when there is one, and the UPDATE
					// keys the same way, so a row of the address that holds another IdCustomer is
					// updated and takes the point's customer.
					if( _salesPoint.IdAddress > 0 ) {
						commText.Append(" AND IdAddress = @idAddress");
						commExist.Parameters.AddWithValue( "@idAddress", _salesPoint.IdAddress );
					} else {
						commText.Append(" AND IdCustomer = @idCustomer");
						commExist.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
					}
					commExist.CommandText = commText.ToString();
					count = (int)Database.ReadSingleValue( commExist );
				}

				comm = new SqlCeCommand();
				if( count == 0 )
					comm.CommandText = "INSERT INTO RoutePointAction (IdCustomer, IdAddress, DateAction, O_Start, O_Finish, " +
						"SummaOrder, SummaCash, SummaPay, Closed, ResultVisit) VALUES (@idCustomer, @idAddress, @dateAction, " +
						"@o_start, @o_finish, @summaOrder, @summaCash, @summaPlatByDoc, @pointClosed, @resultVisit)";
				else
					comm.CommandText = "UPDATE RoutePointAction SET IdCustomer = @idCustomer, O_Start = @o_start, O_Finish = @o_finish, SummaOrder = @summaOrder, " +
						"SummaCash = @summaCash, SummaPay = @summaPlatByDoc, Closed = @pointClosed, ResultVisit = @resultVisit " +
						"WHERE DateAction = @dateAction AND " + ( _salesPoint.IdAddress > 0 ? "IdAddress = @idAddress" : "IdCustomer = @idCustomer" );

				comm.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
				comm.Parameters.AddWithValue( "@idAddress", _salesPoint.IdAddress );
				comm.Parameters.AddWithValue( "@dateAction", _date.ToString("yyyyMMdd") );
				comm.Parameters.AddWithValue( "@o_start", _o_start.ToString() );
				comm.Parameters.AddWithValue( "@o_finish", _o_finish.ToString() );
				comm.Parameters.AddWithValue( "@summaOrder", _summaOrder );
				comm.Parameters.AddWithValue( "@summaCash", _summaCash );
				comm.Parameters.AddWithValue( "@summaPlatByDoc", _summaPlatByDoc );

				// Closed is three-valued: 1 closed, NULL nothing done yet, 0 work started but
				// unfinished.
				if( _pointClosed )
					comm.Parameters.AddWithValue( "@pointClosed", 1 ); // В данной торговой точке более ничего не нужно делать
				else if( CountDocuments == 0 )
					comm.Parameters.AddWithValue( "@pointClosed", DBNull.Value ); // В данной торговой точке еще ничего не делалось
				else
					comm.Parameters.AddWithValue( "@pointClosed", 0 ); // В данной торговой точке есть незавершенные работы

				comm.Parameters.AddWithValue( "@resultVisit", (int)_resultVisit + 127 );

				Database.InsertUpdateDelete( comm );
			} finally {
				comm.Dispose();
			}
		} // Save


		/// <summary>
		/// Получить список заказов в торговой точке
		/// </summary>
		internal SqlCeResultSet GetRouteOrderResultSet() {
			using( SqlCeCommand comm = new SqlCeCommand() ) {
				StringBuilder commText = new StringBuilder();
				commText.Append("SELECT Id, NDoc, Summa, DateDelivery, Prim FROM [Order]");
				commText.Append(" WHERE IdCustomer = @idCustomer");
				commText.Append(" AND DateDoc BETWEEN @dat1 AND @dat2 AND IdDeliveryAddress = @idAddress");
				comm.CommandText = commText.ToString();
				comm.Parameters.AddWithValue( "@idCustomer", _salesPoint.IdCustomer );
				comm.Parameters.AddWithValue( "@idAddress", _salesPoint.IdAddress );
				comm.Parameters.AddWithValue( "@dat1", _date );
				comm.Parameters.AddWithValue( "@dat2", _dat2 );

				return Database.GetResultSet( comm, ResultSetOptions.Scrollable );
			}
		} // GetRouteOrderResultSet

		internal SqlCeResultSet GetRoutePaymentResultSet() {
			SqlCeCommand comm = null;
			try {
				// Only cash payments (Doc_Id = 0) are listed, ordered by Id; the result set is
				// updatable so payments can be edited in place.
				comm = new SqlCeCommand("SELECT Id, NDoc, Summa FROM Cash WHERE IdCustomer = @idCustomer AND DateDoc BETWEEN @dat1 AND @dat2 AND Doc_Id = 0 ORDER BY Id");
				comm.Parameters.AddWithValue("@idCustomer", _salesPoint.IdCustomer);
				comm.Parameters.AddWithValue( "@dat1", _date );
				comm.Parameters.AddWithValue( "@dat2", _dat2 );

				return Database.GetResultSet(comm, ResultSetOptions.Sensitive | ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
			} finally {
				comm.Dispose();
			}
		} // GetRoutePaymentResultSet
	}

	/// <summary>
	/// Класс для работы с ComboBox. Характеризует возможный результат посещения торговой точки
	/// </summary>
	public class PointResultElement {
		/// <summary>
		/// This pairs a result value with the text a ComboBox shows; Undefined has empty text so
		/// that "no refusal" can be selected.
		/// </summary>
		private PointResult _index;
		private string _name;

		public PointResult ResultIndex { get { return _index; } }
		public string Name { get { return _name; } }

		public PointResultElement( PointResult indexResult, string nameResult ) {
			_index = indexResult;
			_name = nameResult;
		}
	}
}
