using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections;

using SollaVan.Data;

namespace SollaVan.Business
{
	/// <summary>
	/// Класс точки маршрута. 
	/// 2 неотрицательных идентификатора
	/// 1 - Клиент
	/// 2 - Адрес (для этого клиента) в таблице DeliveryAddress (б.б 0)
	/// Конструктор инициализирует переменные - клиент и адрес точки маршрута.
	/// Причем адрес, всегда из таблицы DeliveryAddress для отображения в визе
	/// </summary>
	internal class CustomerPoint
	{
		const string cADDRESSNOTSPECIFY = "<Адрес не указан>";

		// идентификатор клиента точки
		int _idCustomer = 0;
		// сам клиент
		Customer _customer = null;

		// идентификатор точки (не физического адреса)
		int _idPointAddress = 0;

		/// <summary>
		/// Если true - то id-клиента и id-адреса не соответствую друг-другу, 
		/// </summary>
		bool _customerDontCorrespondWithAddress = false;

		// адрес точки для отображения и печати
		string _pointAddress = cADDRESSNOTSPECIFY;



		/// <summary>
		/// Zero means "not given"; -1 is rejected outright, while other negative ids are let
		/// through. A nonzero address wins over the customer id.
		/// </summary>
		public CustomerPoint( int _idAddr, int _idCust )
		{
			// !! ВАЖНО, т.к. в базе ссылочные поля в маршруте имеют тип int, то
			// нулевые идентификаторы - неправильные. Отрицательные - правильные и определенные 
			// для фиктивных записей в маршруте (обед, работа с документами и т.д.) (см.VisitForMap)
			
			if (_idAddr == -1 || _idCust == -1)
				throw new ArgumentException( "Debug CustomerPoint constructor" );

			if( _idAddr == 0 && _idCust == 0 )
			{
				throw new ArgumentException( "Не указаны ни адрес, ни клиент точки маршрута" );
			}

			// Stored before GetAddress, which reads this field and throws if it is zero.
			this._idPointAddress = _idAddr;

			// При инициализации конструктора - проверим, неправильные сочетания

			// Если указан идентификатор адреса
			if( _idAddr != 0 )
			{
				// То при корректных значениях в базе, это соответствует лишь 
				// одному, единственному формату и лишь одному клиенту.
				// Но т.к. базы у пользователей случайны, то ...
				// Получаем адрес точки (
				this.GetAddress();

				// Если идентификатор клиента, переданный в конструкторе не соотв.. идентификатору клиента, 
				// который указан в выбранной строке таблицы DeliveryAddress, 
				// то сообщаем об этом вызывающей функции через bool-свойство.
				if( _idCustomer != _idCust )
				{
					// The customer id and address come from the DeliveryAddress row, not from the
					// caller. Callers must check CustomerDontCorrespondWithAddress, since no
					// exception is thrown.
					this._customerDontCorrespondWithAddress = true;
					return;
				}
			}
			else // _idAddr == 0
			{
				// Тогда правильно полагать, что мы вызвали конструктор с идентификатором клиента
				// И такой конструктор ДОЛЖЕН вызываться только, когда нет адреса. (по использовании класса в Маршруте в любой из его форм)

				// Тогда нужно назначить адрес точки как адрес из Customer.. 
				// Но ! К сожалению, если в базе реквизиты минимальны и нет расширенных адресов (это проверяет cell phone, а не TC), 
				// то мы опираемся на одно ячеистое значение - Customer.Address, но там встречаются сложные адреса! Объединенные в несколько строк!...
				// В этом случае начинаем разбирать адрес, запятая, минус, симфвол новой строки ... Так делает TC.
				this._idCustomer = _idCust;

				// The address falls back to the customer's own Address text, and the placeholder
				// is used when that text is empty.
				this.GetAddressByCustomer();
			}
		}


		public int IdCustomer { get{ return _idCustomer; } }
		internal Customer Customer
		{
			get
			{
				// Loaded lazily on first access and cached. If the address row was missing,
				// _idCustomer stays 0 and Customer(0) is built.
				if (this._customer == null)
					this._customer = new Customer(this._idCustomer);
				return this._customer;
			}
		}

		public int IdAddress { get { return this._idPointAddress; } }
		public string Address { get { return this._pointAddress; } }

		public bool CustomerDontCorrespondWithAddress { get{ return this._customerDontCorrespondWithAddress; } }











		// Получение адреса из CUSTOMER при ПРОПУСКЕ ВЫЗОВА этого метода в устройстве, 
		// Предполагается, что используется для TC, и на тот случай, если из... CELL-PHONE база не заполнена деталями!
		private void GetAddressByCustomer()
		{
			this._pointAddress = new Customer( this._idCustomer ).Address;
			// An empty address is shown as the placeholder, so Address never returns an empty
			// string from this path.
			if (this._pointAddress == String.Empty)
				this._pointAddress = cADDRESSNOTSPECIFY;
		}



		private void GetAddress()
		{
			if( this._idPointAddress == 0 )
				// недопустимо, так в таблице маршрута адреса-ссылки должны быть хоть на какую-то параметру!
				throw new ArgumentException( );

			// ОКАЗЫВАЕТСЯ !! что есть случаи, когда данный метод вызывается для слабозаполненной базы ТС 
			// и пользователь еще ничего не ввел - не указан адрес и после update базы - он может даже отсутствовать!
			// В этом случае, только Адрес клиента только для отображения на визе.
			
			SqlCeCommand sc_cmd = null;
			try
			{
				// Reads at most one row. If no row exists, the placeholder address stays and
				// _idCustomer remains 0.
				sc_cmd = new SqlCeCommand("SELECT Name, IdCustomer FROM DeliveryAddress WHERE Id = @id");
				sc_cmd.Parameters.Add("@id", SqlDbType.Int).Value = this._idPointAddress;
				ArrayList alAddress = Database.ReadValues(sc_cmd, 1);

				if (alAddress.Count > 0)
				{
					object[] values = (object[])alAddress[0];

					// так как поле Name в Адреса не обязательное
					if (values[0] != DBNull.Value)
						this._pointAddress = Convert.ToString(values[0]);

					// A NULL Name leaves the earlier placeholder in place, and an empty Name is
					// replaced by it. Either way the display text is non-empty.
					if (this._pointAddress == String.Empty)
						this._pointAddress = cADDRESSNOTSPECIFY;

					// если id равно нулю, значит не записан, в этом случае
					// можно считать что режим TC и идентификатор клиента можно
					// замещать адесом
					// поле обязательное, т.к. по нему же читать базу клиентов
					if (values[1] != DBNull.Value)
					{
						// The customer id is required, because the customer is later read by it.
						// Zero or NULL throws DataException, while the address text has already
						// been set.
						this._idCustomer = Convert.ToInt32(values[1]);

						if (this._idCustomer == 0)
							throw new System.Data.DataException("Для адреса доставки " + this._idPointAddress.ToString() + " идентификатор клиента равен нулю");
								
					}else
						throw new System.Data.DataException("Для адреса доставки " + this._idPointAddress.ToString() + " не указан клиент");
				}
			}
			finally
			{
				// sc_cmd is assigned on the first statement of the try, so by here it is non-null
				// unless that constructor threw.
				sc_cmd.Dispose();
			}
		}
	}
}
