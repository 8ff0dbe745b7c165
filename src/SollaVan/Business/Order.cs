/*
 * Holds a customer order: header fields such as delivery date, delivery address, payment type,
 * price list and note, plus its lines in a typed OrderItem DataTable. It reads and writes them in
 * a SQL Server Compact database. The constructor either loads an existing order through Get or
 * starts a new one due tomorrow; with DocActions.Copy it then clears the document id and resets
 * the dates, so the loaded data can be inserted again by Create. Line editing goes through
 * BeginEditOrderDetails, then SetNewQuantity or DeleteOrderDetailsCurrent, then
 * EndEditOrderDetails; these share the _editRow field and move quantity into or out of each row's
 * Stock column. Each line change calls ComputeOrder to refresh SummaDoc and _detailsCount. Create,
 * Save and Delete each run their statements in one transaction together with a customer balance
 * update, and raise OrderListChangedEvent only after the commit succeeds.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using SollaVan.UI;
using SollaVan.Data;
using SollaVan.dsOrderDetailsTableAdapters;


namespace SollaVan.Business
{
    /// <summary>
    /// Бизнес-сущность Заказ
    /// </summary>
    public class Order : Document
    {
        /// <summary>
        /// Number of days added to today for the default delivery date, so a value of 1 means
        /// tomorrow.
        /// </summary>
        private const int cTOMORROWDATEDELIVERY = 1;

        /// <summary>
        /// Static, so it is shared by all Order instances. Create, Save and Delete raise it after a
        /// successful commit, passing a new object as the sender rather than the order.
        /// </summary>
        internal static event EventHandler OrderListChangedEvent;

        /// <summary>
        /// Данные о детализации заказа
        /// </summary>
        private dsOrderDetails.OrderItemDataTable _orderDetailsCollection;

        /// <summary>
        /// Строка таблицы OrderDetailsCollection, в данный момент редактируемая 
        /// </summary>
        private SollaVan.dsOrderDetails.OrderItemRow _editRow;

        /// <summary>
        /// Дата доставки
        /// </summary>
        private DateTime _deliveryDate;

        /// <summary>
        /// Адрес доставки
        /// </summary>
        private string _deliveryAddress;

        /// <summary>
        /// Адрес доставки
        /// </summary>
        private int _idDeliveryAddress;

        /// <summary>
        /// Вид платежа – идентификатор
        /// </summary>
        private int _idTypePayment;

        /// <summary>
        /// Вид платежа - наименование
        /// </summary>
        private string _nameTypePayment;

        /// <summary>
        /// Примечание к заказу
        /// </summary>
        private string _prim = string.Empty;

        /// <summary>
        /// Прайс-лист по заказу
        /// </summary>
        private int _idPrice = -1;

        /// <summary>
        /// Запас остатка по текущей редактируемой строке
        /// </summary>
        private ProductStock _currentStock;

        /// <summary>
        /// Количество строк с непустой сумой
        /// </summary>
        private int _detailsCount;

        /// <summary>
        /// Customer id read from the header by Get. It stays 0 for a new order and is used both to
        /// build _customer and as a parameter when filling the line table.
        /// </summary>
        private int _idCust;

        /// <summary>
        /// The line table must exist before Get runs because Get fills it. _customer is built after
        /// Get so that it uses the loaded _idCust.
        /// </summary>
        public Order(int idOrder, DocActions _docactions)
            :base(idOrder)
		{
            _orderDetailsCollection = new dsOrderDetails.OrderItemDataTable();
            if (idOrder != 0) 
            {
                Get(); 
            }
            else
            {
                SetTomorrowDateDelivery();
            }

            // For a new order _idCust is still 0 here, so the customer is built with id 0.
            _customer = new Customer(this._idCust);

            // такс для операции Копировать
            if (_docactions == DocActions.Copy)
            {
                // A copy keeps the loaded header and lines but gets a new delivery date, no
                // document id and the current time as its document date, so a later Create stores
                // it as a new record.
                SetTomorrowDateDelivery();
                ClearIdDoc();
                _dateDoc = DateTime.Now;
            }
        }

        internal void SetTomorrowDateDelivery()
        {
            // Uses the date part only; for example, when run at any time on the 10th, this gives
            // the 11th at midnight.
            _deliveryDate = DateTime.Today.AddDays(cTOMORROWDATEDELIVERY);
        }

        public dsOrderDetails.OrderItemDataTable OrderDetailsCollection
        {
            get { return _orderDetailsCollection; }
        }

        /// <summary>
        /// Дата доставки
        /// </summary>
        public DateTime DateDelivery
        {
            // The change flag is only set once Loaded is true and the value actually differs; the
            // value is stored in every case.
            set
            {
                if (Loaded)
                {
                    if (_deliveryDate != value)
                    {
                        _changed = true;
                    }
                }
                _deliveryDate = value;
            }
            get
            {
                return _deliveryDate;
            }
        }

        /// <summary>
        /// Адрес доставки - идентификатор
        /// </summary>
        public int IdDeliveryAddress
        {
            set
            {
                // Setting the same id returns early, which skips the address-list check and keeps
                // the cached address text.
                if (value == _idDeliveryAddress)
                {
                    return;
                }
                // Zero or negative ids skip validation and mean no specific address.
                // DeliveryAddress then falls back to the customer's own address through
                // GetDeliveryAddress. Positive ids must appear in _customer.IdDeliveryAddressList,
                // otherwise ArgumentException is thrown and no field changes.
                if (value > 0)
                {
                    // Проверить соответствует ли выбранный адрес списку адресов клиента
                    bool ok = false;
                    foreach (int i in _customer.IdDeliveryAddressList)
                    {
                        if (i == value)
                        {
                            ok = true;
                            break;
                        }
                    }
                    if (!ok)
                    {
                        throw new ArgumentException("Адрес не соответствует списку адресов клиента");
                    }
                }
                if (Loaded)
                {
                    if (_idDeliveryAddress != value)
                    {
                        _changed = true;
                    }
                }
                _idDeliveryAddress = value;
                // Drops the cached text so the next DeliveryAddress read loads the name for the
                // new id.
                _deliveryAddress = null;
            }
            get
            {
                return _idDeliveryAddress;
            }
        }

        /// <summary>
        /// Адрес доставки - полный текст
        /// </summary>
        public string DeliveryAddress
        {
            get
            {
                // The text is loaded lazily. Get may already have filled it from the join, and the
                // IdDeliveryAddress setter resets it to null.
                if (_deliveryAddress == null)
                {
                    GetDeliveryAddress();
                }
                return _deliveryAddress;
            }
        }

        /// <summary>
        /// Вид платежа - идентификатор
        /// </summary>
        public int IdTypePayment
        {
            set 
            {
                if (Loaded)
                {
                    if (_idTypePayment != value)
                    {
                        _changed = true;
                    }
                }
                _idTypePayment = value;
                // Drops the cached name so NameTypePayment reloads it for the new id on the next
                // read.
                _nameTypePayment = null;
            }
            get
            {
                return _idTypePayment;
            }
        }

        /// <summary>
        /// Вид платежа - наименование
        /// </summary>
        public string NameTypePayment
        {
            get
            {
                if (_nameTypePayment == null)
                {
                    GetNameTypePayment();
                }
                return _nameTypePayment;
            }
        }

        public string Prim
        {
            set 
            {
                // This setter marks the order changed whenever the text differs and does not
                // consult Loaded.
                if (_prim != value)
                {
                    _changed = true;
                }
                _prim = value;
            }
            get
            {
                return _prim;
            }
        }

        /// <summary>
        /// Returns SummaDoc as it stood after the last ComputeOrder call; it does not recompute.
        /// </summary>
        public decimal Summa
        {
            get 
            {
                return SummaDoc;
            }

        }

        /// <summary>
        /// Количество строк с непустой сумой
        /// </summary>
        public int DetailsCount
        {
            // Counts every non-deleted row as of the last ComputeOrder, including rows whose price
            // is zero.
            get 
            {
                return _detailsCount;
            }

        }

        /// <summary>
        /// Остаток по текущей строке
        /// Самого товара и его количества
        /// </summary>
        internal ProductStock CurrentStock
        {
            get { return _currentStock; }
        }

        /// <summary>
        /// Returns a detached copy of the row being edited, or null when no row is open. Quantity
        /// is cast to int, which truncates toward zero, so a quantity of 2.7 becomes 2. Changing
        /// the returned object does not touch the row.
        /// </summary>
        internal OrderDetails CurrentOrderDetails()
        {
            if (_editRow == null)
            {
                return null;
            }
            OrderDetails od = new OrderDetails(_editRow);
            od.Quantity = (int)_editRow.Quantity;
            od.RowPrice = _editRow.Price;
            return od;
        }

        /// <summary>
        /// Builds a fresh Product snapshot from the edited row. Stock is also truncated to int, and
        /// fields not copied here keep Product's defaults.
        /// </summary>
        internal Product CurrentProduct()
        {
            if (_editRow == null)
            {
                return null;
            }
            Product product = new Product();
            product.idProduct = _editRow.IdProduct;
            product.FullName = _editRow.FullName;
            product.Name = _editRow.Name;
            product.Standard = _editRow.Standard;
            product.Stock = (int)_editRow.Stock;
            return product;
        }

        public int IdPrice
        {
            get
            {
                return _idPrice;
            }
            // Get assigns this through the property. The change flag is only set once Loaded is
            // true and the value differs.
            set
            {
                if (Loaded)
                    if (_idPrice != value)
                    {
                        _changed = true;
                    }
                _idPrice = value;
            }
        }

        /// <summary>
        /// Обновить реквизиты, вычисляемые по позициям заказа (сумму всего заказа и по всем строкам)
        /// Вернуть кол-во позиций где не указана цена
        /// </summary>
        public int Recompute()
        {
            return ComputeOrder();
        }

        /// <summary>
        /// Обновить реквизиты, вычисляемые по позициям заказа (сумму всего заказа и по всем строкам)
        /// Вернуть кол-во позиций где не указана цена
        /// </summary>
        private int ComputeOrder()
        {
            // Example: rows (price 10, qty 3) and (price 0, qty 2) give SummaRow 30 and 0, summa
            // 30, detailsCount 2 and a return of 1.
            decimal summa = 0;
            int detailsCount = 0;
            int noPrice = 0;

            foreach (dsOrderDetails.OrderItemRow orderRow in _orderDetailsCollection)
            {
                // Deleted rows must be skipped because reading a column of a row in the Deleted
                // state throws DeletedRowInaccessibleException.
                if (orderRow.RowState != DataRowState.Deleted)
                {
                    detailsCount++;
                    // SummaRow is rewritten for every live row, including zero-price rows. Only
                    // rows with a price add to the total; the rest are counted in noPrice.
                    orderRow.SummaRow = orderRow.Price * orderRow.Quantity;
                    if (orderRow.Price != 0)
                    {
                        summa += orderRow.SummaRow;
                    }
                    else
                    {
                        noPrice++;
                    }
                }
            }
            SummaDoc = summa;
            _detailsCount = detailsCount;
            return noPrice;
        }

        /// <summary>
        /// Установить значения для общего полей запаса текущей редактируемой строки
        /// </summary>
        /// <param name="od">Строка заказа, находящаяся в текущем редактировании</param>
        private void SetCurrentStock(OrderDetails od)
        {
            // Passing null resets the shared stock info to product 0 and stock 0.
            // EndEditOrderDetails relies on this.
            if (od != null)
            {
                _currentStock.IdProduct = od.Product.idProduct;
                _currentStock.Stock = od.Product.Stock;
            }
            else
            {
                _currentStock.IdProduct = 0;
                _currentStock.Stock = 0;
            }
        }

        /// <summary>
        /// Установить значения для общего полей запаса текущей редактируемой строки
        /// </summary>
        /// <param name="row">Строка заказа, находящаяся в текущем редактировании</param>
        private void SetCurrentStock(dsOrderDetails.OrderItemRow row)
        {
            // Same as the OrderDetails overload but reads the row's columns. With null it resets
            // both values to 0.
            if (row != null)
            {
                _currentStock.IdProduct = row.IdProduct;
                _currentStock.Stock = row.Stock;
            }
            else
            {
                _currentStock.IdProduct = 0;
                _currentStock.Stock = 0;
            }
        }

        /// <summary>
        /// Добавить строку детализации по заказу
        /// </summary>
        /// <param name="od">Строка детализации</param>
        internal void AddOrderDetails(OrderDetails od)
        {
            // The quantity is subtracted from the caller's Product before the row is built, so the
            // row stores the stock left after this line. For example, stock 10 and quantity 3 give
            // 7.
            od.Product.Stock = od.Product.Stock - od.Quantity; // Уменьшение запаса
            // The row gets the current idDoc, which is 0 for an unsaved order, and StockStart 0.
            // Its Summa is quantity times price, which ComputeOrder recomputes just below.
            _orderDetailsCollection.AddOrderItemRow(
                this.idDoc // int idDoc
                , od.Product.idProduct // int idProduct
                , od.Quantity // decimal Quantity
                , od.RowPrice // decimal Price
                , od.Product.Name // string Name
                , od.Product.FullName // string FullName
                , od.Product.Standard // decimal Standard
                , od.Product.Ed // string Ed
                , od.Product.EdLarge // string EdLarge
                , od.Quantity * od.RowPrice // decimal Summa
                , od.Product.Stock // decimal Stock
                , 0 // decimal StockStart
                , od.Product.QuantityRatio // decimal QuantityRatio
                );
            // The stock info is set before recomputing so it shows the reduced stock of the
            // product just added.
            SetCurrentStock(od);
            ComputeOrder();
            _changed = true;
        }

        /// <summary>
        /// Удалить строку детализации по заказу
        /// </summary>
        /// <param name="row">Строка детализации</param>
        internal void DeleteOrderDetails(dsOrderDetails.OrderItemRow row)
        {
            if (row != null)
            {
                // Stock is restored and the stock info read before Delete, because the row's
                // current values cannot be read once it is Deleted. For example, stock 7 with
                // quantity 3 goes back to 10.
                row.Stock = row.Stock + row.Quantity; // Восстановление запаса
                row.Quantity = 0; // Чтобы Summa стало равным 0
                SetCurrentStock(row);
                // Delete only marks the row. An Added row is removed from the table, while an
                // unchanged or modified row stays as Deleted so that adapter.Update in Save issues
                // a DELETE for it.
                row.Delete();
                _changed = true;
                ComputeOrder();
            }
            else
            {
                // With a null row nothing is deleted; only the shared stock info is reset to
                // zeros.
                SetCurrentStock(row);
            }
        }

        /// <summary>
        /// Полное удаление строки. Иначе она остаётся в редакторе,
        /// а при перечитывании rowState сбрасывается
        /// </summary>
        /// <param name="row"></param>
        internal void RemoveOrderDetails(dsOrderDetails.OrderItemRow row)
        {
            if (row != null)
            {
                // Unlike DeleteOrderDetails, the row is taken out of the table, so adapter.Update
                // issues no DELETE for it, and its stock is not restored here.
                this._orderDetailsCollection.RemoveOrderItemRow(row);
                ComputeOrder();
                _changed = true;
            }
        }

        /// <summary>
        /// Открыть строку заказа для редактирования
        /// Для каждой позиции может быть открыта только одна строка заказа на редактирование
        /// Пока что одновременно можно редактировать только одну строку
        /// </summary>
        /// <param name="idProduct"></param>
        internal OrderDetails BeginEditOrderDetails(int idProduct)
        {
            // _editRow is cleared first, so if the product is not in the order no row stays open
            // and null is returned. The first live row with a matching product id is the one
            // opened.
            OrderDetails od = null;
            _editRow = null;
            foreach (dsOrderDetails.OrderItemRow row in _orderDetailsCollection)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    if (row.IdProduct == idProduct)
                    {
                        od = new OrderDetails(row);
                        _editRow = row;
                        SetCurrentStock(od);
                        break;
                    }
                }
            }
            return od;
        }

        /// <summary>
        /// Удалить текущую строку - завершить ее редактирование и удалить ее
        /// </summary>
        internal void DeleteOrderDetailsCurrent()
        {
            if (_editRow != null)
            {
                // Does the same as DeleteOrderDetails but for the currently open row.
                _editRow.Stock = _editRow.Stock + _editRow.Quantity; // Восстановление запаса
                _editRow.Quantity = 0; // Чтобы Summa стало равным 0
                SetCurrentStock(_editRow);
                _editRow.Delete();
                ComputeOrder();
                _changed = true;
            }
        }

        internal void SetNewQuantity(decimal Quantity)
        {
            if (_editRow != null)
            {
                // Moves the difference between the old and new quantity into stock. For example,
                // stock 5, old quantity 2 and new quantity 4 give 5 + 2 - 4 = 3.
                _editRow.Stock = _editRow.Stock + _editRow.Quantity - Quantity; // Восстановление запаса
                _editRow.Quantity = Quantity;
                SetCurrentStock(_editRow);
                ComputeOrder();
                _changed = true;
            }
        }

        /// <summary>
        /// Закончить редактирование последней открытой строки заказа
        /// </summary>
        internal void EndEditOrderDetails()
        {
            // The field is cleared first, so the call below receives null and resets the stock
            // info to zeros.
            _editRow = null;
            SetCurrentStock(_editRow);
        }

        /// <summary>
        /// Проверить корректность заказа, выдавая в соответсвующих случашиях ошибку или предупреждение
        /// </summary>
        /// <returns>Вернуть результат в переменной svobja CheckOrder</returns>
        internal bool Valid()
        {
            // Проверить, что в заказе есть строки с положительным объемом
            if (DetailsCount == 0)
            {
                // The checks run in this order, and the first that fails fills CheckOrder and
                // returns false. DetailsCount and SummaDoc come from the last ComputeOrder, so
                // they reflect only the changes made through this class's line methods.
                CheckOrder.ErrorMessage = "В заказе нет ни одной строки товара";
                CheckOrder.Status = CheckStatus.Error;
                return false;
            }
            // Проверить, что сумма положительная
            if (SummaDoc == 0.0M)
            {
                CheckOrder.ErrorMessage = "Сумма в документе равна нулю";
                CheckOrder.Status = CheckStatus.Error;
                return false;
            }

            // Проверить, что указан клиент
            if (this._customer == null)
            {
                // Checks the _customer reference itself; a customer built from id 0 still passes
                // this check.
                CheckOrder.ErrorMessage = "Не выбран клиент";
                CheckOrder.Status = CheckStatus.Error;
                return false;
            }

            // Проверить, что в строках не нет нулевой цены
            foreach (dsOrderDetails.OrderItemRow row in this.OrderDetailsCollection)
            {
                // Deleted rows are skipped because their columns cannot be read.
                if (row.RowState != DataRowState.Deleted)
                {
                    if (row.Price == 0)
                    {
                        // A zero-price row gives Warning rather than Error but still returns
                        // false, so callers must look at CheckOrder.Status to tell the cases
                        // apart. Create skips such rows when inserting lines.
                        CheckOrder.ErrorMessage = "В заказе есть строки без цены, они не будут сохранены";
                        CheckOrder.Status = CheckStatus.Warning;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Прочитать заказ и его детализацию из базы данных
        /// </summary>
        private void Get()
        {
            // Reads the header row and then the lines. The indexes into vals follow the SELECT
            // column order: 0 DateDelivery, 1 IdCustomer, 2 Prim, 3 address name, 4
            // IdDeliveryAddress, 5 IdTypePayment, 6 payment name, 7 NDoc, 8 IdPrice, 9 DateDoc.
            using (SqlCeCommand com = new SqlCeCommand())
            {
                OrderItemTableAdapter adapter = new OrderItemTableAdapter();
                try
                {
                    object[] vals = null;
                    StringBuilder sb = new StringBuilder("SELECT ");
                    sb.Append("[Order].DateDelivery, [Order].IdCustomer, [Order].Prim, DeliveryAddress.Name, ");
                    sb.Append("[Order].IdDeliveryAddress, [Order].IdTypePayment, TypePayment.Name, [Order].NDoc ");
                    sb.Append(", [Order].IdPrice, [Order].DateDoc ");
                    sb.Append("FROM [Order] ");
                    sb.Append("LEFT OUTER JOIN DeliveryAddress ON DeliveryAddress.Id = [Order].IdDeliveryAddress ");
                    sb.Append("LEFT OUTER JOIN TypePayment ON TypePayment.Id = [Order].IdTypePayment ");
                    sb.Append("WHERE [Order].Id = @idOrder");
                    com.CommandText = sb.ToString();
                    com.Parameters.AddWithValue("@idOrder", idDoc);
                    ArrayList res = Database.ReadValues(com, 0);
                    // Takes the first result row. Nothing here handles an order id that returns no
                    // rows.
                    vals = (object[])res[0];
                    // Each DBNull check leaves the matching field at its default or initial value,
                    // for example Prim stays empty and IdPrice stays -1.
                    if (vals[0] != DBNull.Value)
                    {
                        _deliveryDate = Convert.ToDateTime(vals[0]);
                    }
                    if (vals[1] != DBNull.Value)
                    {
                        _idCust = Convert.ToInt32(vals[1]);
                    }
                    if (vals[2] != DBNull.Value)
                    {
                        _prim = Convert.ToString(vals[2]).Trim();
                    }
                    if (vals[3] != DBNull.Value)
                    {
                        // The LEFT JOINs give null names when the ids have no match. In that case
                        // the caches stay null and the lazy getters resolve them on first read.
                        _deliveryAddress = Convert.ToString(vals[3]).Trim();
                    }
                    if (vals[4] != DBNull.Value)
                    {
                        _idDeliveryAddress = Convert.ToInt32(vals[4]);
                    }
                    if (vals[5] != DBNull.Value)
                    {
                        _idTypePayment = Convert.ToInt32(vals[5]);
                    }
                    if (vals[6] != DBNull.Value)
                    {
                        _nameTypePayment = Convert.ToString(vals[6]).Trim();
                    }
                    if (vals[7] != DBNull.Value)
                    {
                        _internalNDoc = Convert.ToInt32(vals[7]);
                    }
                    if (vals[8] != DBNull.Value)
                    {
                        this.IdPrice = Convert.ToInt32(vals[8]);
                    }
                    if (vals[9] != DBNull.Value)
                    {
                        _dateDoc = Convert.ToDateTime(vals[9]);
                    }
                    // The lines are filled after the header because the fill needs the _idCust
                    // read above, as well as the order id.
                    adapter.Fill(_orderDetailsCollection, _idCust, idDoc);

                    // Recomputing sets SummaDoc from the loaded lines. Keeping it in
                    // SummaDocBeforeEdit lets Save post only the difference to the customer
                    // balance.
                    Recompute();
                    SummaDocBeforeEdit = SummaDoc;
                }
                finally
                {
                    adapter.Dispose();
                }
            }
        }

        internal bool Create()
        {
            SqlCeCommand ccom = null;
            // The header, the lines, the temporary-card cleanup and the balance change all share
            // this transaction, so a failure at any step rolls them back together.
            SqlCeTransaction ctr = Services.NewTransaction();
            try
            {
                ccom = new SqlCeCommand();
                ccom.Transaction = ctr;
                // Добавляем новую шапку заказа
                StringBuilder sb = new StringBuilder("INSERT INTO [Order] ");
                sb.Append("( NDoc, DateDoc, DateDelivery, IdCustomer, IdTypePayment, PercentDiscount, [RowCount], ");
                sb.Append("IdCurrency, SummaCurrency, Summa, Prim, Status, IdDeliveryAddress, IdPrice) ");
                // NDoc is inserted as 0 and set in a second statement, because its value depends
                // on the identity assigned by this insert.
                sb.Append("VALUES (0, @DateDoc, @DateDelivery, @IdCustomer, @IdTypePayment, @PercentDiscount, @RowCount_, ");
                sb.Append("@IdCurrency, @SummaCurrency, @Summa, @Prim, @Status, @IdDeliveryAddress, @IdPrice)");

                ccom.CommandText = sb.ToString();
                ccom.Parameters.AddWithValue("@DateDoc", DateDoc); // @DateDoc
                ccom.Parameters.AddWithValue("@DateDelivery", DateDelivery); // @DateDelivery
                ccom.Parameters.AddWithValue("@IdCustomer", _customer.Id); // @IdCustomer
                ccom.Parameters.AddWithValue("@IdTypePayment", IdTypePayment); // @IdTypePayment
                ccom.Parameters.AddWithValue("@PercentDiscount", 0); // 0 // @PercentDiscount
                ccom.Parameters.AddWithValue("@RowCount_", DetailsCount); // @RowCount_
                ccom.Parameters.AddWithValue("@IdCurrency", 0); // 0 // @IdCurrency
                ccom.Parameters.AddWithValue("@SummaCurrency", 0); // 0 // @SummaCurrency
                ccom.Parameters.AddWithValue("@Summa", Summa); // @Summa
                ccom.Parameters.AddWithValue("@Prim", Prim); // @Prim
                ccom.Parameters.AddWithValue("@Status", (int)ExportStatus.NotExported); // @Status
                ccom.Parameters.AddWithValue("@IdDeliveryAddress", IdDeliveryAddress); // @IdDeliveryAddress
                ccom.Parameters.AddWithValue("@IdPrice", IdPrice);
                Database.InsertUpdateDelete(ccom);
                // Узнать id добавленного заказа
                ccom.CommandText = "SELECT @@IDENTITY";
                // @@IDENTITY returns the last identity value produced on this connection, which is
                // the new order's Id.
                int idOrder = Convert.ToInt32(Database.ReadSingleValue(ccom));

                // A nonzero FirstOrder is used once: it becomes an offset between the identity and
                // the visible number, then is reset to 0. For example, FirstOrder 100 with
                // identity 7 gives offset 93 and NDoc 100, and the next identity 8 gives NDoc 101.
                // Both options are saved before the transaction commits.
                if (GlobalCache.I.FirstOrder != 0)
                {
                       GlobalCache.I.OffsetOrder = GlobalCache.I.FirstOrder - idOrder;
                    Services.SaveAppOptions("OffsetOrder", GlobalCache.I.OffsetOrder.ToString(), false);
                    GlobalCache.I.FirstOrder = 0;
                    Services.SaveAppOptions("FirstOrder", GlobalCache.I.FirstOrder.ToString(), false);
                }

                ccom.CommandText = "UPDATE [Order] SET NDoc = @NDoc WHERE Id = @idOrder";
                ccom.Parameters.Clear();
                // Parameters are cleared first because the header parameters added above are still
                // attached to the shared command.
                ccom.Parameters.AddWithValue("@NDoc", idOrder + GlobalCache.I.OffsetOrder);
                ccom.Parameters.AddWithValue("@idOrder", idOrder);
                Database.InsertUpdateDelete(ccom);
                // Обработать таблицу строк документа
                foreach (dsOrderDetails.OrderItemRow row in OrderDetailsCollection)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        // Zero-price lines are not stored; this matches the warning text in Valid.
                        if (row.Price == 0.0M)
                        {
                            continue;
                        }
                        // The builder and command are reused, so the text is rebuilt and the
                        // parameters cleared for every row.
                        sb.Length = 0;
                        sb.Append("INSERT INTO OrderItem ");
                        sb.Append("(IdOrder, IdProduct, Quantity, Price) ");
                        sb.Append("VALUES (@IdOrder, @IdProduct, @Quantity, @Price)");
                        ccom.CommandText = sb.ToString();
                        ccom.Parameters.Clear();
                        ccom.Parameters.AddWithValue("@IdOrder", idOrder); // @IdOrder
                        ccom.Parameters.AddWithValue("@IdProduct", row.IdProduct); // @IdProduct
                        ccom.Parameters.AddWithValue("@Quantity", row.Quantity); // @Quantity
                        ccom.Parameters.AddWithValue("@Price", row.Price); // @Price
                        Database.InsertUpdateDelete(ccom);
                    }
                }

                // Очистка темповой картотеки
                if (Services.ClearTempKart(ctr)
                    && _customer.SaveSaldo(Summa, ctr) // изменить сальдо доставки
                )
                {
                    // Commit only happens when both ClearTempKart and SaveSaldo return true.
                    // Because of &&, SaveSaldo is not called when the first one fails. For a new
                    // order the full order sum goes to the customer balance.
                    ctr.Commit();
                    OrderListChangedEvent(new object(), new EventArgs());
                }
                else
                {
                    ctr.Rollback();
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
                // Any exception rolls back the whole transaction and is reduced to a false result,
                // so the caller gets no error detail.
                ctr.Rollback();
                return false;
            }
            finally
            {
                ccom.Dispose();
            }
        }

        /// <summary>
        /// Saves an already stored order. The lines are written by the table adapter, which sends
        /// INSERT, UPDATE or DELETE per row according to RowState, and then the header is updated.
        /// Unlike Create, lines are not filtered by price here.
        /// </summary>
        internal bool Save()
        {
            SqlCeCommand ccom = null;
            SqlCeTransaction ctr = Services.NewTransaction();
            try
            {
                ccom = new SqlCeCommand();
                ccom.Transaction = ctr;

                // The lines are written in the same transaction as the header and the balance.
                using (OrderItemTableAdapter adapter = new OrderItemTableAdapter())
                {
                    adapter.Transaction = ctr;
                    adapter.Update(OrderDetailsCollection);
                }

                StringBuilder sb = new StringBuilder("UPDATE [Order] SET ");
                sb.Append("DateDelivery = @DateDelivery, IdCustomer = @IdCustomer, IdDeliveryAddress = @IdDeliveryAddress, [RowCount] = @RowCount_, ");
                sb.Append("Summa = @Summa, Prim = @Prim, IdTypePayment = @IdTypePayment, IdPrice = @IdPrice ");
                sb.Append("WHERE Id = @idOrder");
                ccom.CommandText = sb.ToString();

                // Parameters use the fields directly, except RowCount, Summa and IdPrice, which
                // come from the properties. Summa is whatever the last ComputeOrder left in
                // SummaDoc.
                ccom.Parameters.AddWithValue("@DateDelivery", _deliveryDate);
                ccom.Parameters.AddWithValue("@IdCustomer", _customer.Id);
                ccom.Parameters.AddWithValue("@IdDeliveryAddress", _idDeliveryAddress);
                ccom.Parameters.AddWithValue("@RowCount_", DetailsCount);
                ccom.Parameters.AddWithValue("@Summa", Summa);
                ccom.Parameters.AddWithValue("@Prim", _prim);
                ccom.Parameters.AddWithValue("@IdTypePayment", _idTypePayment);
                ccom.Parameters.AddWithValue("@IdPrice", IdPrice);
                ccom.Parameters.AddWithValue("@idOrder", idDoc);
                Database.InsertUpdateDelete(ccom);

                if (
                    Services.ClearTempKart(ctr) // Очистка темповой картотеки
                    && _customer.SaveSaldo(SummaDoc - SummaDocBeforeEdit, ctr) // изменить сальдо доставки
                )
                {
                    // Only the change in the sum is posted to the balance. For example, 500 before
                    // editing and 650 now gives +150.
                    ctr.Commit();
                    OrderListChangedEvent(new object(), new EventArgs());
                }
                else
                {
                    ctr.Rollback();
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ctr.Rollback();
                return false;
            }
            finally
            {
                ccom.Dispose();
            }
        }

        /// <summary>
        /// An unsaved order (idDoc 0) is not deleted and returns false. Stock is restored from the
        /// quantities stored in the database, not from the in-memory rows.
        /// </summary>
        internal bool Delete()
        {
            if (idDoc == 0)
            {
                return false;
            }
            // Восстановление остатка товара по каждой строке документа
            SqlCeCommand ccom = null;
            SqlCeCommand comUpdateStock = null;
            SqlCeCommand comReadStock = null;
            SqlCeTransaction ctr = Services.NewTransaction();
            object[] val = null;
            try
            {
                ccom = new SqlCeCommand();
                comUpdateStock = new SqlCeCommand();
                comReadStock = new SqlCeCommand();
                ccom.Transaction = ctr;
                comUpdateStock.Transaction = ctr;
                comReadStock.Transaction = ctr;


                ccom.Parameters.AddWithValue("@idOrder", idDoc);
                // The @idOrder parameter is added once and reused by the SELECT and both DELETE
                // statements that follow on this command.
                ccom.CommandText = "SELECT IdProduct, Quantity FROM OrderItem WHERE IdOrder = @idOrder";
                ArrayList vals = Database.ReadValues(ccom, 0);

                comReadStock.CommandText = "SELECT Quantity FROM Product WHERE Id = @idProduct";
                comReadStock.Parameters.Add("@idProduct", SqlDbType.Int);

                comUpdateStock.CommandText = "UPDATE Product SET Quantity = @quantity WHERE Id = @idProduct";
                comUpdateStock.Parameters.Add("@quantity", SqlDbType.Decimal);
                comUpdateStock.Parameters.Add("@idProduct", SqlDbType.Int);

                decimal currQuantity = 0;
                // Each line is added back to its product's stock. For example, a current Quantity
                // of 10 and an ordered 3 give 13. Lines with a null product or quantity are
                // skipped.
                for (int i = 0; i < vals.Count; i++)
                {
                    val = (object[])vals[i];
                    if (val[0] != DBNull.Value && val[1] != DBNull.Value)
                    {
                        // Read the current stock
                        comReadStock.Parameters["@idProduct"].Value = Convert.ToInt32(val[0]); // @idProduct
                        comUpdateStock.Parameters["@idProduct"].Value = Convert.ToInt32(val[0]); // @idProduct
                        // The direct cast to decimal needs the Product.Quantity column to come
                        // back as a decimal value.
                        currQuantity = (decimal)Database.ReadSingleValue(comReadStock);
                        // Increase the stock and store it to the database
                        comUpdateStock.Parameters["@quantity"].Value = currQuantity + Convert.ToDecimal(val[1]); // @Quantity
                        Database.InsertUpdateDelete(comUpdateStock);
                    }
                }
                // Удаление строк документа
                ccom.CommandText = "DELETE FROM OrderItem WHERE IdOrder = @idOrder";
                // The lines are removed before the header.
                Database.InsertUpdateDelete(ccom);
                // Удаление шапки документа
                ccom.CommandText = "DELETE FROM [Order] WHERE Id = @idOrder";
                Database.InsertUpdateDelete(ccom);

                // The whole order sum is taken off the customer balance by passing it negated. A
                // false result rolls back the stock and delete statements as well.
                if (_customer.SaveSaldo(-SummaDoc, ctr))
                // изменить сальдо доставки
                {
                    ctr.Commit();
                    OrderListChangedEvent(new object(), new EventArgs());
                }
                else
                {
                    ctr.Rollback();
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                ctr.Rollback();
                return false;
            }
            finally
            {
                ccom.Dispose();
                comUpdateStock.Dispose();
                comReadStock.Dispose();
            }
        }

        /// <summary>
        /// Получить адрес доставки по идентификатору из БД
        /// </summary>
        private void GetDeliveryAddress()
        {
            // A positive id whose address is missing from the database throws DataException,
            // whereas GetNameTypePayment stores placeholder text in that case. Zero or negative
            // ids use the customer's own address.
            if (_idDeliveryAddress > 0)
            {
                using (SqlCeCommand com = new SqlCeCommand())
                {
                    com.CommandText = "SELECT Name FROM DeliveryAddress WHERE Id = @idDeliveryAddress";
                    com.Parameters.AddWithValue("@idDeliveryAddress", _idDeliveryAddress);
                    object val = Database.ReadSingleValue(com);
                    if (val == null)
                    {
                        throw new DataException("<Адрес с id = " + _idDeliveryAddress.ToString() + " отсутствует в базе данных>");
                    }
                    else
                    {
                        _deliveryAddress = Convert.ToString(val);
                    }
                }
            }
            else
            {
                _deliveryAddress = _customer.Address;
            }
        }

        /// <summary>
        /// Получить наименование вида платежа по идентификатору из БД
        /// </summary>
        private void GetNameTypePayment()
        {
            // A positive id with no matching row gives placeholder text instead of an exception.
            // An id of zero or less gives the "not set" text.
            if (_idTypePayment > 0)
            {
                using (SqlCeCommand com = new SqlCeCommand())
                {
                    com.CommandText = "SELECT Name FROM TypePayment WHERE Id = @idTypePayment";
                    com.Parameters.AddWithValue("@idTypePayment", _idTypePayment);
                    object val = Database.ReadSingleValue(com);
                    if (val == null)
                    {
                        _nameTypePayment = "<Вид платежа с id = " + _idTypePayment.ToString() + " отсутствует в базе данных>";
                    }
                    else
                    {
                        _nameTypePayment = Convert.ToString(val);
                    }
                }
            }
            else
            {
                _nameTypePayment = "<не указан>";
            }
        }

        /// <summary>
        /// Fills the unit fields of the line's Product (Standard, Ed, EdLarge, QuantityRatio) from
        /// the Product table for the product id it already holds. It also empties the line's note.
        /// Columns that are NULL leave the existing values unchanged.
        /// </summary>
        internal void FillOrderDetails(OrderDetails _currOrderDet)
        {
            SqlCeCommand com = null;

            try
            {
                object[] vals = null;
                _currOrderDet.Prim = string.Empty;
                // Получить характеристики товара с данным Id (меньше, чем из кэша)
                com = new SqlCeCommand("SELECT Standard, Ed, EdLarge, QuantityRatio FROM Product WHERE Id = @idProduct");
                com.Parameters.AddWithValue("@idProduct", _currOrderDet.Product.idProduct);

                ArrayList res = Database.ReadValues(com, 0);
                // Takes the first result row, so the product id must exist in the Product table.
                vals = (object[])res[0];
                if (vals[0] != DBNull.Value)
                {
                    _currOrderDet.Product.Standard = Convert.ToDecimal(vals[0]);
                }
                if (vals[1] != DBNull.Value)
                {
                    _currOrderDet.Product.Ed = Convert.ToString(vals[1]).Trim();
                }
                if (vals[2] != DBNull.Value)
                {
                    _currOrderDet.Product.EdLarge = Convert.ToString(vals[2]).Trim();
                }
                if (vals[3] != DBNull.Value)
                {
                    _currOrderDet.Product.QuantityRatio = Convert.ToDecimal(vals[3]);
                }
            }
            finally
            {
                com.Dispose();
            }
        }
    }

    /// <summary>
    /// Строка детализации товаров в заказе
    /// </summary>
    public class OrderDetails
    {
        /// <summary>
        /// Kept alongside Product.Stock; the setter writes both, so the two match after every
        /// assignment through Stock.
        /// </summary>
        private decimal _stock;

        public decimal Stock
        {
            set 
            {
                Product.Stock = value;
                _stock = value;
            }
            get
            {
                return _stock;
            }
        }

        public decimal RowPrice;

        public decimal Quantity;

        /// <summary>
        /// Вернуть признак того, что запись пуста
        /// </summary>
        /// <returns></returns>
        public bool Empty()
        {
            // A line counts as empty when its product id is 0; quantity and price are not
            // considered.
            if (this.Product.idProduct == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string Prim = string.Empty;

        /// <summary>
        /// Initialized here so that Empty, Clear and the Stock setter can use Product on an
        /// instance made by the parameterless constructor.
        /// </summary>
        public Product Product = new Product();

        public OrderDetails()
        {

        }

        /// <summary>
        /// Product is created from the row before Stock is assigned, because the Stock setter
        /// writes into Product.
        /// </summary>
        public OrderDetails(dsOrderDetails.OrderItemRow _row)
        {
            this.Product = new Product(_row);
            RowPrice = _row.Price;
            Quantity = _row.Quantity;
            Stock = _row.Stock;
            Prim = string.Empty;
        }

        public void Clear()
        {
            Clear(0);
        }

        /// <summary>
        /// Resets the product and all values. Stock goes through its setter, so Product.Stock is
        /// also set to 0.
        /// </summary>
        public void Clear(int idOrder)
        {
            this.Product.Clear();
            this.Quantity = 0;
            this.RowPrice = 0;
            this.Stock = 0;
            this.Prim = string.Empty;
        }
    }

}
