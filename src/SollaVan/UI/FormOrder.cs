/*
 * Lets the user create, edit, copy or view one customer order, with a header tab (customer,
 * delivery address, price list, payment type, delivery date, note) and a lines tab that shows the
 * order items in a DataGrid. The internal FormOrder_Load overload must run before the form is
 * shown: it builds currOrder and records whether the caller fixed the customer or the address. The
 * Load event handler then fills the combos and sets the read-only state, and
 * UpdateFormByNewCustomer and UpdateForm keep the controls in step with currOrder. Line changes go
 * through the shared products dialog and a quantity dialog, and stock is adjusted through
 * Services. With surveys on and routes off, SurveyList caches for each delivery point whether a
 * survey is still incomplete; part of it is filled on a background thread under a lock. Closing
 * either confirms the cancel and calls Services.RestoreStock, or validates the order, checks the
 * survey and saves.
 */
namespace SollaVan.UI
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Drawing;
  using System.Text;
  using System.Threading;
  using System.Windows.Forms;
  using Business;
  using SollaVan;
  using Microsoft.WindowsCE.Forms;

  public class FormOrder : Form
  {
    /// <summary>
    /// Button caption shown once the selected point has no incomplete survey; it is set by
    /// StartFillSurvey and by the address combo handler.
    /// </summary>
    private const string cSURVEYCOMPLETED = "Анкета заполнена";

    /// <summary>
    /// Button caption shown while the selected point still has a survey to fill.
    /// </summary>
    private const string cFILLSURVEY = "Заполнить анкету";

    /// <summary>
    /// Feeds the lines grid and labelProductInfo; Services.SetGridList points it at the order's
    /// details collection in the Load handler.
    /// </summary>
    private BindingSource orderItemBindingSource;
    private dsOrderDetails dsOrderDetails;
    private dsOrderDetailsTableAdapters.OrderItemTableAdapter orderItemTableAdapter;

    // Это клиент кликабелен или нет
    private bool linkCustomerClick_Enabled = true;
    /// <summary>
    /// Original font and colour of the customer link, captured in the constructor;
    /// linkCustomerSetEnabled builds the underlined or plain font from these values each time.
    /// </summary>
    private Font linkCustomerFont;
    private Color linkCustomerColor;


    /// <summary>
    /// Column widths as loaded from the user options. FormOrder_Closed compares the current widths
    /// with these to save only the ones the user changed. The sum and stock values also keep the
    /// last visible width while their column is hidden at width 0.
    /// </summary>
    private int cColNameWidth;
    private int cColKolWidth;
    private int cColPriceWidth;
    private int cColSummaWidth;
    private int cColStockWidth;
    /// <summary>
    /// Index of the product name column; gridOrderDetails_Click ignores taps on this column.
    /// </summary>
    private const int cNUMBERCOLUMNNAME = 0;

    /// <summary>
    /// Stays null until the internal FormOrder_Load overload runs; the Load event handler throws if
    /// it is still null.
    /// </summary>
    private Order currOrder = null;

    /// <summary>
    /// Marks the customer and/or delivery address as fixed by the caller. Fixed values disable the
    /// customer link and hide the address combo, and they stop UpdateSurveyList from scanning at
    /// all.
    /// </summary>
    private EditConstraint UseConstraint = new EditConstraint();

    /// <summary>
    /// Set in the Load handler when the form opens with DocActions.Read; it hides editors, shows
    /// labels and makes ChangePriceColumn do nothing.
    /// </summary>
    private bool readOnly = false;

    /// <summary>
    /// Survey state of one delivery point: a null surveyCollection is read as "nothing left to
    /// fill", and a non-null one as a survey still to fill.
    /// </summary>
    internal class PointSurvey
    {
      internal SurveyCollection surveyCollection;
    }
    /// <summary>
    /// Keyed by delivery point id. It is created in the Load handler only when surveys are on,
    /// routes are off and the form is editable.
    /// </summary>
    private Dictionary<int, PointSurvey> SurveyList = null;
    /// <summary>
    /// Last background scan started by UpdateSurveyList; the address combo handler joins it when
    /// the selected point is not in SurveyList yet.
    /// </summary>
    private Thread thSurveyScan;

    /// <summary>
    /// Set when the lines tab has already asked about the survey; the address combo handler clears
    /// it, so the question comes at most once per selected address.
    /// </summary>
    private bool UserAskedAboutSurveys = false;
    
    #region Создание формы и просмотр
    public FormOrder()
    {
      InitializeComponent();

      // Each of the five columns gets a translated header, the OrderItem column it maps, read-only
      // mode and a width read from the user options under the grid name plus the column field
      // name, with a default such as 240 for the name.
      dgtbName.Owner = gridOrderDetails;
      dgtbName.HeaderText = Translator.GetString("ProductName");
      dgtbName.MappingName = "Name";
      dgtbName.ReadOnly = true;
      dgtbName.Width = Services.GetUserGridOptions(this.gridOrderDetails.Name + "dgtbName", 240);
      dgtsOrderDetails.GridColumnStyles.Add(dgtbName);

      dgtbKol.Owner = gridOrderDetails;
      dgtbKol.HeaderText = Translator.GetString("QuantityShort");
      dgtbKol.MappingName = "Quantity";
      dgtbKol.Format = GlobalCache.cFORMATQUANTITY;
      dgtbKol.Alignment = HorizontalAlignment.Center;
      dgtbKol.ReadOnly = true;
      dgtbKol.Width = Services.GetUserGridOptions(this.gridOrderDetails.Name + "dgtbKol", 80);
      dgtsOrderDetails.GridColumnStyles.Add(dgtbKol);

      dgtbPrice.Owner = gridOrderDetails;
      dgtbPrice.HeaderText = Translator.GetString("Price");
      dgtbPrice.MappingName = "Price";
      dgtbPrice.Format = GlobalCache.cFORMATMONEY;
      dgtbPrice.Alignment = HorizontalAlignment.Center;
      dgtbPrice.ReadOnly = true;
      dgtbPrice.Width = Services.GetUserGridOptions(this.gridOrderDetails.Name + "dgtbPrice", 88);
      dgtsOrderDetails.GridColumnStyles.Add(dgtbPrice);

      dgtbSummaRow.Owner = gridOrderDetails;
      dgtbSummaRow.HeaderText = Translator.GetString("Summa");
      dgtbSummaRow.MappingName = "SummaRow";
      dgtbSummaRow.Format = GlobalCache.cFORMATMONEY;
      dgtbSummaRow.Alignment = HorizontalAlignment.Center;
      dgtbSummaRow.ReadOnly = true;
      dgtbSummaRow.Width = Services.GetUserGridOptions(this.gridOrderDetails.Name + "dgtbSummaRow", 102);
      dgtsOrderDetails.GridColumnStyles.Add(dgtbSummaRow);

      dgtbStock.Owner = gridOrderDetails;
      dgtbStock.HeaderText = Translator.GetString("Stock");
      dgtbStock.MappingName = "Stock";
      dgtbStock.Format = GlobalCache.cFORMATQUANTITY;
      dgtbStock.Alignment = HorizontalAlignment.Center;
      dgtbStock.ReadOnly = true;
      dgtbStock.Width = Services.GetUserGridOptions(this.gridOrderDetails.Name + "dgtbStock", 80);
      dgtsOrderDetails.GridColumnStyles.Add(dgtbStock);

      // Mono's BindingSource names its list after the item type, not the table. Its DataGrid
      // also offers a row for adding, which the device's DataGrid has not.
      this.dgtsOrderDetails.MappingName = typeof(DataRowView).Name;
      orderItemBindingSource.AllowNew = false;

      gridOrderDetails.TableStyles.Clear();
      gridOrderDetails.TableStyles.Add(this.dgtsOrderDetails);

      // Starting widths are recorded here so that FormOrder_Closed can tell which widths the user
      // changed.
      this.cColNameWidth = dgtbName.Width;
      this.cColKolWidth = dgtbKol.Width;
      this.cColPriceWidth = dgtbPrice.Width;
      this.cColSummaWidth = dgtbSummaRow.Width;
      this.cColStockWidth = dgtbStock.Width;

      // The input panel's height is how far panelPrim moves up while the on-screen keyboard is
      // shown, and panelPrimColor restores the panel's colour afterwards.
      BoundsRect = sipOrder.Bounds;
      panelPrimColor = panelPrim.BackColor;

      linkCustomerColor = linkCustomer.ForeColor;

      // Read is the default until the internal FormOrder_Load overload sets the real mode.
      this.FormOrderState = DocActions.Read;

      // Labels whose font UpdateForm sizes through Services.SetFontForLabels, so long address,
      // date and payment texts fit.
      this.labels = new Label[] {
        lblDeliveryAddress,
        labelDateDelivery,
        labelTypePayment };

      this.linkCustomerFont = this.linkCustomer.Font;
    }

    /// <summary>
    /// Must be called before the form is shown. It accepts only New, Edit, Read or Copy, and a
    /// non-zero id unless the action is New; for example, Copy with id 0 throws. A passed customer
    /// marks the customer as fixed but is set on the order only when idOrder is 0, so an existing
    /// or copied order keeps its own customer. A passed point marks the address as fixed and always
    /// sets it on the order.
    /// </summary>
    internal void FormOrder_Load(int idOrder, Customer customer, CustomerPoint customerPoint,
      DocActions docAction)
    {
      if (docAction != DocActions.New && docAction != DocActions.Edit && docAction != DocActions.Read && docAction != DocActions.Copy)
        throw new InvalidOperationException();
      if (idOrder == 0 && docAction != DocActions.New)
        throw new InvalidOperationException();
      // DialogResult starts as None; only a successful save in FormOrder_Closing sets it to OK.
      this.DialogResult = DialogResult.None;
      this.FormOrderState = docAction;

      // Order is built with the form's mode, so Order itself can treat New, Copy, Edit and Read
      // differently.
      this.currOrder = new Order(idOrder, this.FormOrderState);
      if (customer != null)
      {
        UseConstraint.Customer = true;

        if (idOrder == 0)
          currOrder.Customer = customer;
      }
      if (customerPoint != null)
      {
        UseConstraint.DeliveryAddress = true;
        this.currOrder.IdDeliveryAddress = customerPoint.IdAddress;
      }
    }

    private void FormOrder_Load(object sender, EventArgs e)
    {
      if (currOrder == null)
        throw new InvalidOperationException("Order is null");

      this.SuspendLayout();

      // Every later step branches on readOnly, so it must be set first.
      this.readOnly = this.FormOrderState == DocActions.Read;

      // SurveyList is created only here; with surveys off, routes on or a read-only form it stays
      // null and the survey code paths return before touching it.
      if (ApplicationMode.UseSurveys && !ApplicationMode.UseRoute && !this.readOnly)
      {
        btnSurveys.Visible = true;
        this.SurveyList = new Dictionary<int, PointSurvey>();
      }
      else
        btnSurveys.Visible = false;
      
      // Mono's DataGrid takes a current row only once its window exists, as it does on the
      // device from the start; the lines tab is not shown yet.
      gridOrderDetails.Handle.ToString();
      // Binds the grid to the order's details collection; the grid's window must already exist at
      // this point.
      Services.SetGridList(gridOrderDetails, orderItemBindingSource, currOrder.OrderDetailsCollection);

      // A new order with no caller-fixed customer takes the customer and address from the global
      // current point; for example, IdCustomer 12 loads new Customer(12), and an IdAddress of 0
      // leaves the order's address unset.
      if ((this.FormOrderState == DocActions.New) && (!UseConstraint.Customer))
      {
        if (GlobalCache.I.customerPoint.IdCustomer > 0)
          this.currOrder.Customer = new Customer(GlobalCache.I.customerPoint.IdCustomer);
        if ((!UseConstraint.DeliveryAddress) && (GlobalCache.I.customerPoint.IdAddress > 0))
          this.currOrder.IdDeliveryAddress = GlobalCache.I.customerPoint.IdAddress;
      }

      if (!readOnly)
      {
        // suspendEvents keeps the combo handlers from repricing the order while the table is
        // refilled and the order's own price list is selected.
        suspendEvents = true;
        this.dtPriceNameTableAdapter.Fill(this.dsOrders.dtPriceName);
        if (comboPrice.Items.Count == 0)
          comboPrice.SelectedIndex = -1;
        else
        {
          // Selects the order's price list; if that id is not in the list, the first entry is used
          // instead.
          comboPrice.SelectedValue = currOrder.IdPrice;
          if (comboPrice.SelectedIndex == -1)
            comboPrice.SelectedIndex = 0;
        }
        suspendEvents = false;
      }

      this.comboTypePayment.Visible = !this.readOnly;
      this.comboTypePayment.Enabled = !this.readOnly;

      this.labelTypePayment.Visible = this.readOnly;
      if (this.readOnly)
        this.labelTypePayment.Text = currOrder.NameTypePayment;
      else
      {
        // Same pattern as the price list: the order's payment type is selected, or the first row
        // if that id is not found.
        suspendEvents = true;
        this.dtTypePaymentTableAdapter.Fill(this.dsOrders.dtTypePayment);
        if (comboTypePayment.Items.Count == 0)
          comboTypePayment.SelectedIndex = -1;
        else
        {
          comboTypePayment.SelectedValue = currOrder.IdTypePayment;
          if (comboTypePayment.SelectedIndex == -1)
            comboTypePayment.SelectedIndex = 0;
        }
        suspendEvents = false;
      }

      // A copied order takes stock again for its lines; a failure only warns and the form still
      // opens.
      if (this.FormOrderState == DocActions.Copy)
      {
        // Сам пересчитаем
        if (!Services.RecomputeStock(this.currOrder))
          MessageBox.Show("Остаток не пересчитан", Translator.GetString("Error"),
            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
      }

      miShowSumm.Checked = GlobalCache.I.ShowRowSumma;
      miShowStock.Checked = GlobalCache.I.ShowStockInOrder;
      // Width 0 hides a column, so the menu checks decide which of the sum and stock columns are
      // visible.
      this.dgtbSummaRow.Width = miShowSumm.Checked ? this.cColSummaWidth : 0;
      this.dgtbStock.Width = miShowStock.Checked ? this.cColStockWidth : 0;

      // The address label is shown with the order's address text when the caller fixed the address
      // or the form is read-only; otherwise the combo is used.
      bool bUseConstraint;
      if (UseConstraint.DeliveryAddress)
      {
        this.comboDeliveryAddress.Visible = false;
        this.comboDeliveryAddress.Enabled = false;
        this.lblDeliveryAddress.Visible = true;
        bUseConstraint = true;
      }
      else
      {
        this.comboDeliveryAddress.Visible = !readOnly;
        this.comboDeliveryAddress.Enabled = !readOnly;
        this.lblDeliveryAddress.Visible = readOnly;
        bUseConstraint = readOnly;
      }
      if (bUseConstraint)
        this.lblDeliveryAddress.Text = currOrder.DeliveryAddress;

      // The customer can be changed only on a new or copied order whose customer the caller did
      // not fix.
      if (FormOrderState == DocActions.Read || FormOrderState == DocActions.Edit)
        linkCustomerSetEnabled(false);
      else if (FormOrderState == DocActions.New || FormOrderState == DocActions.Copy)
        linkCustomerSetEnabled(!UseConstraint.Customer);

      dtpDateDelivery.Visible = !readOnly;
      dtpDateDelivery.Enabled = !readOnly;
      this.labelDateDelivery.Visible = readOnly;
      if (readOnly)
        labelDateDelivery.Text = currOrder.DateDelivery.ToString("D", Translator.Culture);
      else
        dtpDateDelivery.Value = currOrder.DateDelivery;

      if (this.FormOrderState == DocActions.New)
        this.Text = "Новый заказ";
      else if (this.FormOrderState == DocActions.Copy)
        this.Text = "Новый заказ";
      else
        this.Text = "Заказ №" + currOrder.InternalNDoc.ToString();

      // Панель кнопок
      miCancel.Text = readOnly ? "Закрыть" : "Отмена";
      tbPrim.ReadOnly = readOnly;
      panelButton.Visible = !readOnly;
      miSave.Enabled = !readOnly;

      tbPrim.Text = currOrder.Prim;

      this.ResumeLayout();

      // UpdateFormByNewCustomer runs first because ChangePriceColumn inside it may reprice the
      // lines, and UpdateForm then shows the new sum and line count.
      UpdateFormByNewCustomer();
      UpdateForm();
    }

    /// <summary>
    /// Refreshes the status text, rebinds the grid and sets the editing buttons from the current
    /// customer and line count.
    /// </summary>
    private void UpdateForm()
    {
      this.SuspendLayout();
      // Информационная строка
      StringBuilder strStatus = new StringBuilder(Translator.GetString("Summa"));
      strStatus.Append(" ");
      strStatus.Append(currOrder.Summa.ToString("C", Translator.Culture));
      strStatus.Append(" / ");
      strStatus.Append(Translator.GetString("Strok"));
      strStatus.Append(" ");
      strStatus.Append(currOrder.DetailsCount.ToString());
      this.labelStatus.Text = strStatus.ToString();
      // Mono's DataGrid misses lines added to or removed from the table; this redraws them.
      gridOrderDetails.DataSource = null;
      gridOrderDetails.DataSource = orderItemBindingSource;

      // A Graphics object is created for each call and disposed, only to measure label fonts.
      using (Graphics graphics = this.CreateGraphics())
        Services.SetFontForLabels(graphics, this.labels, 7);

      // Saving needs a chosen customer and at least one line; adding needs a customer; deleting
      // and changing need a customer and at least one line.
      if (!readOnly)
      {
        this.miSave.Enabled = currOrder.Customer.Id != 0;
        if (currOrder.DetailsCount == 0)
          miSave.Enabled = false;

        this.btnAddProduct.Enabled = currOrder.Customer.Id != 0;
        if (currOrder.Customer.Id == 0)
        {
          btnDeleteProduct.Enabled = false;
          btnChangeProduct.Enabled = false;
        }
        else
        {
          btnDeleteProduct.Enabled = (currOrder.DetailsCount > 0);
          btnChangeProduct.Enabled = (currOrder.DetailsCount > 0);
        }
      }
      this.ResumeLayout();
    }

    /// <summary>
    /// Brings the header in line with currOrder.Customer: link text, the global current point, the
    /// address list and survey scan, and price list visibility. It is called after load and after a
    /// different customer is picked.
    /// </summary>
    private void UpdateFormByNewCustomer()
    {
      this.SuspendLayout();
      // Наименование клиента в подсказке к кнопке выбора клиента,
      // состояние доступбости кнопок, привязанных к выбранному клиенту
      if (currOrder.Customer.Id > 0)
      {
        linkCustomer.Text = currOrder.Customer.Name;
      }
      else
      {
        linkCustomer.Text = GlobalCache.cCUSTOMERTEXT;
      }

      // The global point follows the customer, and its address is cleared here; the address combo
      // handler writes it again when an address is selected.
      GlobalCache.I.customerPoint.IdCustomer = currOrder.Customer.Id;
      GlobalCache.I.customerPoint.IdAddress = 0;

      if (!UseConstraint.DeliveryAddress)
      {
        if (!readOnly)
        {
          suspendEvents = true;
          // Reloads the address combo with this customer's points. Events stay suspended so that
          // the refill does not run the survey logic against a half-filled list.
          this.dtDeliveryAddressTableAdapter.Fill(this.dsOrders.dtDeliveryAddress, currOrder.Customer.Id);
          // Mono's combo does not follow the list's position, which the device's combo shows.
          comboDeliveryAddress.SelectedIndex = deliveryAddressBindingSource.Position;
          suspendEvents = false;
          // For example, with address rows 5, 9 and 14 and an order address of 9, i ends at 1 and
          // UpdateSurveyList(1) scans that point first; an address of 20 leaves i at 3, which
          // equals the row count, so -1 is passed.
          if (ApplicationMode.UseSurveys && !ApplicationMode.UseRoute)
          {
            // Finds the combo row index of the order's current address. If the address is not
            // found, i equals the row count, and the scan starts from the first point instead.
            if (currOrder.IdDeliveryAddress > 0)
            {
              int i = 0;
              foreach (dsOrders.dtDeliveryAddressRow row in this.dsOrders.dtDeliveryAddress.Rows)
              {
                if (row.id == currOrder.IdDeliveryAddress)
                  break;
                i++;
              }
              UpdateSurveyList(i < this.dsOrders.dtDeliveryAddress.Rows.Count ? i : -1);
            }
            else
              UpdateSurveyList(-1);
          }
          // Events are active again here, so selecting the order's address runs the address combo
          // handler and sets the survey button.
          if (currOrder.IdDeliveryAddress > 0)
            comboDeliveryAddress.SelectedValue = currOrder.IdDeliveryAddress;
        }
      }
      if (!readOnly)
      {
        if (UseConstraint.DeliveryAddress)
          comboDeliveryAddress.Enabled = false;
        else
          comboDeliveryAddress.Enabled = (currOrder.Customer.Id > 0);
      }
      // The price combo is shown only when the customer has no price list of its own (IdPrice 0);
      // otherwise ChangePriceColumn uses the customer's list.
      bool bIsVisible = (currOrder.Customer.IdPrice == 0);
      comboPrice.Visible = bIsVisible;
      labelPrice_cap.Visible = bIsVisible;
      ChangePriceColumn();

      this.ResumeLayout();
    }

    /// <summary>
    /// Opens the shared customer picker and, if a different customer is chosen, resets the address
    /// and rebuilds the header.
    /// </summary>
    private void linkCustomer_Click(object sender, EventArgs e)
    {
      if (!linkCustomerClick_Enabled)
        return;

      if (UseConstraint.Customer)
        throw new InvalidOperationException();

      // Disabling the link first makes repeated taps return at the top until the picker has
      // closed.
      linkCustomerSetEnabled(false);

      // The keyboard handler is detached while the modal picker is open so that keyboard changes
      // there do not move panelPrim; it is attached again afterwards.
      sipOrder.EnabledChanged -= new EventHandler(sipOrder_EnabledChanged);
      formCustomers.Customers_Load(false);
      formCustomers.ShowDialog();

      // The picker returns its choice in Tag; null means nothing was chosen, and the order is left
      // as it was.
      Customer customerSelected = (Customer)formCustomers.Tag;

      sipOrder.EnabledChanged += new EventHandler(sipOrder_EnabledChanged);
      Cursor.Current = Cursors.WaitCursor;
      Application.DoEvents();

      // Picking the same customer changes nothing; a new customer drops the old address, which
      // belonged to the previous customer.
      if (customerSelected != null && currOrder.Customer.Id != customerSelected.Id)
      {
        currOrder.Customer = customerSelected;
        currOrder.IdDeliveryAddress = 0;

        UpdateFormByNewCustomer();
      }
      linkCustomerSetEnabled(true);
      Cursor.Current = Cursors.Default;
      Application.DoEvents();

      UpdateForm();
    }

    /// <summary>
    /// Shared instances from GlobalCache that are reused between openings, so each use reloads them
    /// first (Customers_Load, Products_Load).
    /// </summary>
    private FormCustomers formCustomers = GlobalCache.formCustomers;

    private FormProducts formProducts = GlobalCache.formProducts;

    private DataGridCustomColumns.DataGridCustomTextBoxColumn dgtbName = new DataGridCustomColumns.DataGridCustomTextBoxColumn();

    private DataGridCustomColumns.DataGridCustomTextBoxColumn dgtbKol = new DataGridCustomColumns.DataGridCustomTextBoxColumn();

    private DataGridCustomColumns.DataGridCustomTextBoxColumn dgtbPrice = new DataGridCustomColumns.DataGridCustomTextBoxColumn();

    private DataGridCustomColumns.DataGridCustomTextBoxColumn dgtbSummaRow = new DataGridCustomColumns.DataGridCustomTextBoxColumn();

    private DataGridCustomColumns.DataGridCustomTextBoxColumn dgtbStock = new DataGridCustomColumns.DataGridCustomTextBoxColumn();

    private DataGridTableStyle dgtsOrderDetails = new DataGridTableStyle();

    /// <summary>
    /// Row under the grid's current position, or null when the binding source has no current item,
    /// for example on an empty order.
    /// </summary>
    private dsOrderDetails.OrderItemRow SelectedOrderDetailsRow
    {
      get
      {
        dsOrderDetails.OrderItemRow row = null;
        if (this.orderItemBindingSource.Current != null)
        {
          DataRowView drv = (DataRowView)this.orderItemBindingSource.Current;
          row = (dsOrderDetails.OrderItemRow)drv.Row;
        }
        return row;
      }
    }

    #endregion

    #region Изменение состава заказа
    /// <summary>
    /// Reprices all lines for the new price list through Services.RecomputePrice, which returns how
    /// many lines ended up without a price, and offers to delete those lines.
    /// </summary>
    private void RecomputeOrderDetails()
    {
      int countNull = 0;
      if (currOrder.DetailsCount > 0)
      {
        // Пересчитываемся
        countNull = Services.RecomputePrice(currOrder);
      }
      // The cursor may still be the wait cursor set in linkCustomer_Click, so it is reset before
      // any message box.
      Cursor.Current = Cursors.Default;
      Application.DoEvents();
      if (countNull > 0)
      {
        if (MessageBox.Show("В заказе появились строки без цен. Они не будут сохранены. Удалить их сейчас?",
          Resources.Strings.Zenritor, MessageBoxButtons.YesNo,
          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
        {
          if (Services.DeleteNullRow(currOrder))
            MessageBox.Show("Строки удалены", Resources.Strings.Zenritor, MessageBoxButtons.OK,
              MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
          else
            MessageBox.Show("Ошибка при удалении строк", Resources.Strings.Zenritor,
              MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
      }
    }

    #region SurveyList

    /// <summary>
    /// doFirst is an index into the customer's delivery point list, or -1. One point is scanned at
    /// once on the UI thread: index 0 for -1, otherwise the given index. If the customer has more
    /// than one point, the rest go to a background thread.
    /// </summary>
    private void UpdateSurveyList(int doFirst)
    {
      if (!ApplicationMode.UseSurveys)
        return;

      // With a fixed customer or address nothing is scanned, so SurveyList stays empty and the
      // closing and tab checks treat the point as filled.
      if (UseConstraint.Customer || UseConstraint.DeliveryAddress)
        return;

      if (doFirst == -1)
      {
        // Только первый пункт + планирование остальных в параллель
        this.SurveyScanIndex = 0;
        ScanSurveysForCustomerPoints();

        // Если пунктов доставки больше одного,
        // запустить проверку остальных в параллель
        if (this.currOrder.Customer.IdDeliveryAddressList.Count > 1)
        {
          // The background scan skips the first point, which was just scanned.
          this.SurveyScanIndex = -1;
          this.thSurveyScan = new Thread(new ThreadStart(ScanSurveysForCustomerPoints));
          this.thSurveyScan.IsBackground = true;
          this.thSurveyScan.Start();
        }
      }
      else
      {
        // Тот, который задан + планирование остальных в параллель
        this.SurveyScanIndex = doFirst;
        ScanSurveysForCustomerPoints();

        // Если пунктов доставки больше одного,
        // запустить проверку остальных в параллель
        if (this.currOrder.Customer.IdDeliveryAddressList.Count > 1)
        {
          // The background scan covers all points; the point already scanned is skipped because it
          // is already a key in SurveyList.
          this.SurveyScanIndex = -2;
          this.thSurveyScan = new Thread(new ThreadStart(ScanSurveysForCustomerPoints));
          this.thSurveyScan.IsBackground = true;
          this.thSurveyScan.Start();
        }
      }
    }

    // -2 - все, -1 - все, кроме первого, неотрицательный - только указанный
    private int SurveyScanIndex = -1;

    /// <summary>
    /// Adds SurveyList entries for the points chosen by SurveyScanIndex. For example, with 3
    /// points, -2 checks indices 0 to 2, -1 checks 1 and 2, and 1 checks only index 1. Points
    /// already in the dictionary are not queried again, so each point is looked up once until
    /// StartFillSurvey removes it.
    /// </summary>
    private void ScanSurveysForCustomerPoints()
    {
      int counter_first = 0;
      int counter_last = 0;

      // The lock guards against this method running on the UI thread and the background scan
      // thread at once, and StartFillSurvey takes it too. Other readers of SurveyList (the closing
      // check, the tab switch, the address combo) read without the lock.
      lock (this.SurveyList)
      {
        // Пересчитаем
        if (this.currOrder.Customer.IdDeliveryAddressList.Count == 0)
          return;

        // Определим границы для перебора
        if (this.SurveyScanIndex == -2)
        {
          // Все
          counter_first = 0;
          counter_last = this.currOrder.Customer.IdDeliveryAddressList.Count;
        }
        else if (this.SurveyScanIndex == -1)
        {
          // Без первого
          counter_first = 1;
          counter_last = this.currOrder.Customer.IdDeliveryAddressList.Count;
        }
        else
        {
          // Только указанный
          counter_first = this.SurveyScanIndex;
          counter_last = this.SurveyScanIndex + 1;
        }

        for (int i = counter_first; i < counter_last; i++)
        {
          // The result of GetIfHaveIncompleted is stored as it is; the rest of the form reads null
          // as "no survey left to fill".
          int idPoint = this.currOrder.Customer.IdDeliveryAddressList[i];
          if (!this.SurveyList.ContainsKey(idPoint))
          {
            PointSurvey survey = new PointSurvey();
            survey.surveyCollection = SurveyCollection.GetIfHaveIncompleted(idPoint);

            this.SurveyList.Add(idPoint, survey);
          }
        }
      } // lock
    }

    #endregion
    #endregion

    #region Обработчики событий на форме

    private void btnSurveys_Click(object sender, EventArgs e)
    {
      StartFillSurvey();
    }

    /// <summary>
    /// Opens the survey for the selected address and updates that point's entry from the outcome.
    /// </summary>
    private void StartFillSurvey()
    {
      // The survey id is the address combo's value, that is, a delivery point id.
      int idToFill = (int)this.comboDeliveryAddress.SelectedValue;

      if (idToFill == -1)
        throw new InvalidOperationException();
      FormSurvey frmSurvey = new FormSurvey();
      frmSurvey.FormSurveyLoad(idToFill);
      frmSurvey.ShowDialog();

      // FormSurvey reports in Tag whether the survey was completed; Tag is read before the form is
      // disposed.
      bool bAnketFilled = (bool)frmSurvey.Tag;
      frmSurvey.Dispose();

      // Если заполнили - смахнуть из планируемых этот пункт
      // Если нет - заново запланировать проверку
      // Хотя проще все-таки было бы просто обнулить, потом проверка все-равно идет
      // The lock waits for a background scan that is still adding points.
      lock (this.SurveyList)
      {
        // Because a C# lock can be entered again by the thread that holds it, the
        // ScanSurveysForCustomerPoints call below does not block on this same lock.
        if (bAnketFilled)
        {
          this.SurveyList[idToFill].surveyCollection = null;
        }
        else
        {
          // An unfinished survey is removed and its point queried again right away, using the
          // combo index as the scan index.
          if (SurveyList.ContainsKey(idToFill))
            SurveyList.Remove(idToFill);
          SurveyScanIndex = comboDeliveryAddress.SelectedIndex;
          ScanSurveysForCustomerPoints();
        }
      }
      // Смена надписи на кнопке
      btnSurveys.Text = bAnketFilled ? cSURVEYCOMPLETED : cFILLSURVEY;
    }

    /// <summary>
    /// Returns true when the order may be dropped: either nothing changed, or the user confirmed.
    /// The default button is No.
    /// </summary>
    private bool UserWantToCancelOrder()
    {
      // Header controls are copied into currOrder first, so Changed is checked with the user's
      // latest entries.
      ComplementOrder();
      if (currOrder.Changed && (MessageBox.Show("Прервать изменение заказа?", "Подтверждение", MessageBoxButtons.YesNo,
        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Copies the header controls into currOrder. An empty combo gives 0, and the address is left
    /// alone when the caller fixed it.
    /// </summary>
    private void ComplementOrder()
    {
      currOrder.DateDelivery = this.dtpDateDelivery.Value;
      // DeliveryAddress
      if (!UseConstraint.DeliveryAddress)
      {
        currOrder.IdDeliveryAddress = (this.comboDeliveryAddress.SelectedValue == null ? 0 : (int)this.comboDeliveryAddress.SelectedValue);
      }

      // Type of payment
      currOrder.IdTypePayment = (this.comboTypePayment.SelectedValue == null ? 0 : (int)this.comboTypePayment.SelectedValue);

      currOrder.Prim = this.tbPrim.Text;
    }

    /// <summary>
    /// The flag sends FormOrder_Closing down the save path.
    /// </summary>
    private void miSave_Click(object sender, EventArgs e)
    {
      SaveClick = true;
      this.Close();
    }

    /// <summary>
    /// Setting DialogResult closes the modal form, which raises FormOrder_Closing with SaveClick
    /// false, so the cancel path runs.
    /// </summary>
    private void miCancel_Click(object sender, EventArgs e)
    {
      // OrderDetails всегда откатываются
      this.SaveClick = false;
      DialogResult = DialogResult.Cancel;
    }


    /// <summary>
    /// Decides whether the form may close. A read-only form closes at once. The cancel path asks
    /// for confirmation and calls Services.RestoreStock. The save path validates, checks the survey
    /// for the selected point, then saves. Any refusal sets e.Cancel and DialogResult None, so the
    /// form stays open.
    /// </summary>
    private void FormOrder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.FormOrderState == DocActions.Read)
        return;

      if (this.SaveClick == false)
        if (UserWantToCancelOrder())
        {
          // переделка или заказ считается исключительным из других производных документов,
          // поэтому остатки восстановим
          Services.RestoreStock();
        }
        else
        {
          e.Cancel = true;
          this.DialogResult = DialogResult.None;
        }
      else
      {
        // CheckForSaving has already copied the header into currOrder and shown any validation
        // message.
        if (CheckForSaving())
        {
          bool cancel = false;
          if (!ApplicationMode.UseRoute && ApplicationMode.UseSurveys)
          {
            // Будем только для случая, когда у нас имеется заполнение анкет
            // И проверим, не заполнена ли анкета
            if (this.comboDeliveryAddress.SelectedIndex != -1)
            {
              try
              {
                    // A point missing from SurveyList raises KeyNotFoundException, which the catch
                    // below treats as a filled survey.
                    if (this.SurveyList[(int)this.comboDeliveryAddress.SelectedValue].surveyCollection != null)
                {
                  // Анкета не заполнена; выдать сообщение и не дать закрыть форму,
                  // если анкета обязательна, или выдать сообщение со спросом о продолжении
                  if (ApplicationMode.SurveysObligatory)
                  {
                    cancel = true;
                    MessageBox.Show("Необходимо заполнить анкету", Resources.Strings.Zenritor,
                      MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                  }
                  else
                  {
                    string strcap = "Анкеты";
                    if (MessageBox.Show("Анкета не заполнена. Всё-равно выйти?",
                          strcap, MessageBoxButtons.YesNo,
                          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                      cancel = true;
                  }
                }
              }
              catch (KeyNotFoundException)
              {
                // Шибка чтения списка анкет для данного клиента
                // Считаем, что она заполнена
              }
            }
          }
          if (cancel)
            e.Cancel = true;
          else
          {
            // The products list is flagged for refresh before the save, whatever the outcome.
            NeedRefresh.Products = true;
            // A failed save has shown its error and keeps the form open with the entered order.
            if (SaveOrder())
              this.DialogResult = DialogResult.OK;
            else
            {
              DialogResult = DialogResult.None;
              e.Cancel = true;
            }
          }
        }
        else
        {
          DialogResult = DialogResult.None;
          e.Cancel = true;
        }
      }
      // Reset so that the next close attempt goes through the cancel path unless Save is chosen
      // again.
      this.SaveClick = false;
    }

    /// <returns>true - если можно сохранять заказ</returns>
    private bool CheckForSaving()
    {
      bool returnValue = true;
      ComplementOrder();
      switch (this.FormOrderState)
      {
        case (DocActions.Edit):
          if (currOrder.Changed == true && currOrder.Valid() == false)
          {
            // На форме уже должен быть заполнен заказ
            MessageBox.Show(CheckOrder.ErrorMessage, CheckOrder.MessageTitle,
              MessageBoxButtons.OK, CheckOrder.icon, MessageBoxDefaultButton.Button1);
            returnValue = false;
          }
          break;
        case (DocActions.New):
        case (DocActions.Copy):
          if (currOrder.Valid() == false)
          {
            // На форме уже должен быть заполнен заказ
            MessageBox.Show(CheckOrder.ErrorMessage, CheckOrder.MessageTitle,
              MessageBoxButtons.OK, CheckOrder.icon, MessageBoxDefaultButton.Button1);
            if (CheckOrder.Status == CheckStatus.Error)
              returnValue = false;
          }
          break;
      }
      return returnValue;
    }

    /// <summary>
    /// Edit saves the existing order and New or Copy creates a new one. For any other mode success
    /// stays true and nothing is written.
    /// </summary>
    private bool SaveOrder()
    {
      bool success = true;

      switch (this.FormOrderState)
      {
        case (DocActions.Edit):
          success = currOrder.Save();
          break;
        case (DocActions.New):
        case (DocActions.Copy):
          success = currOrder.Create();
          break;
      }
      if (success == false)
        MessageBox.Show("Ошибка при сохранении заказа", "Ошибка",
          MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
      return success;
    }

    #endregion


    /// <summary>
    /// Disposes the input panel and stores the display toggles and any column widths that changed.
    /// </summary>
    private void FormOrder_Closed(object sender, EventArgs e)
    {
      sipOrder.Dispose();

      if (GlobalCache.I.ShowRowSumma != this.miShowSumm.Checked)
      {
        GlobalCache.I.ShowRowSumma = this.miShowSumm.Checked;
        Services.SaveAppOptions("ShowRowSumma", this.miShowSumm.Checked.ToString(), true);
      }
      if (GlobalCache.I.ShowStockInOrder != this.miShowStock.Checked)
      {
        GlobalCache.I.ShowStockInOrder = this.miShowStock.Checked;
        Services.SaveAppOptions("ShowStockInOrder", this.miShowStock.Checked.ToString(), true);
      }

      if (this.cColNameWidth != dgtbName.Width)
      {
        Services.SaveAppOptions(gridOrderDetails.Name + "dgtbName", dgtbName.Width.ToString(), true);
      }
      if (this.cColKolWidth != dgtbKol.Width)
      {
        Services.SaveAppOptions(gridOrderDetails.Name + "dgtbKol", dgtbKol.Width.ToString(), true);
      }
      if (this.cColPriceWidth != dgtbPrice.Width)
      {
        Services.SaveAppOptions(gridOrderDetails.Name + "dgtbPrice", dgtbPrice.Width.ToString(), true);
      }
      // A hidden column has width 0; it is skipped here so that 0 is never saved as its width.
      if (dgtbSummaRow.Width != 0 && this.cColSummaWidth != dgtbSummaRow.Width)
      {
        Services.SaveAppOptions(gridOrderDetails.Name + "dgtbSummaRow", dgtbSummaRow.Width.ToString(), true);
      }
      if (dgtbStock.Width != 0 && this.cColStockWidth != dgtbStock.Width)
      {
        Services.SaveAppOptions(gridOrderDetails.Name + "dgtbStock", dgtbStock.Width.ToString(), true);
      }
    }

    #region Работа с OrderDetails
    /// <summary>
    /// The shared products dialog adds lines directly to currOrder; after OK, UpdateForm rebinds
    /// the grid and refreshes the totals and buttons.
    /// </summary>
    private void btnAddProduct_Click(object sender, EventArgs e)
    {
      formProducts.Products_Load(currOrder);

      sipOrder.EnabledChanged -= new EventHandler(sipOrder_EnabledChanged);
      // Mono's DataGrid fails when its list goes from no rows to some, so it lets go of the list
      // while the picker adds lines.
      gridOrderDetails.DataSource = null;
      if (formProducts.ShowDialog() == DialogResult.OK)
      {
        UpdateForm();
      }
      else
        gridOrderDetails.DataSource = orderItemBindingSource;
      sipOrder.EnabledChanged += new EventHandler(sipOrder_EnabledChanged);
    }

    /// <summary>
    /// Deletes the selected line after confirmation; Cancel is the default button.
    /// </summary>
    private void btnDeleteProduct_Click(object sender, EventArgs e)
    {
      dsOrderDetails.OrderItemRow currRow = SelectedOrderDetailsRow;
      if (currRow == null)
        return;

      if (MessageBox.Show(Translator.GetString("QDeleteRow"),
        Resources.Strings.Zenritor, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
        != DialogResult.OK)
        return;

      // The row's product and stock are read before the row is deleted, because the row is gone
      // afterwards; the order's CurrentStock is passed on after the change.
      Services.SafeStock(currRow.IdProduct, currRow.Stock, null);
      currOrder.DeleteOrderDetails(currRow);
      Services.SetNewStock(currOrder.CurrentStock, null);
      NeedRefresh.Products = true;

      UpdateForm();
    }

    private void btnChangeProduct_Click(object sender, EventArgs e)
    {
      ChangeProduct();
    }

    /// <summary>
    /// Lets the user change the quantity of the selected line. BeginEditOrderDetails and
    /// EndEditOrderDetails frame the edit, and EndEditOrderDetails runs whether the dialog returns
    /// OK or not.
    /// </summary>
    private void ChangeProduct()
    {
      dsOrderDetails.OrderItemRow currRow = SelectedOrderDetailsRow;
      if (currRow == null)
        return;

      OrderDetails currOrderDetails = currOrder.BeginEditOrderDetails(currRow.IdProduct);
      decimal retValue = 0;
      sipOrder.EnabledChanged -= new EventHandler(sipOrder_EnabledChanged);
      formQuantity = new FormQuantity();
      formQuantity.FormQuantity_Load(currOrderDetails, currOrder.Summa);
      if (formQuantity.ShowDialog() == DialogResult.OK)
      {
        // A quantity of 0 from the dialog deletes the line; any other value replaces its quantity.
        retValue = (decimal)formQuantity.Tag;
        Services.SafeStock(currOrderDetails.Product.idProduct, currOrderDetails.Product.Stock, null);
        if (retValue == 0)
          currOrder.DeleteOrderDetailsCurrent();
        else
          currOrder.SetNewQuantity(retValue);
        Services.SetNewStock(currOrder.CurrentStock, null);
        NeedRefresh.Products = true;

        UpdateForm();
      }
      currOrder.EndEditOrderDetails();
      formQuantity.Dispose();
      sipOrder.EnabledChanged += new EventHandler(sipOrder_EnabledChanged);
    }

    /// <summary>
    /// In an editable order, a tap on any column except the name opens the quantity dialog for that
    /// line.
    /// </summary>
    private void gridOrderDetails_Click(object sender, EventArgs e)
    {
      if (this.FormOrderState != DocActions.Read)
      {
        if (gridOrderDetails.CurrentCell.ColumnNumber != cNUMBERCOLUMNNAME)
        {
          ChangeProduct();
          return;
        }
        // По клику на наименовании товара ничего не нужно делать
      }
    }
    #endregion


    /// <summary>
    /// When the on-screen keyboard appears while the editable note box has focus, panelPrim moves
    /// up by the keyboard height and turns gold; when the keyboard hides it moves back. PrimMoved
    /// makes sure a move is undone only once.
    /// </summary>
    private void sipOrder_EnabledChanged(object sender, EventArgs e)
    {
      if (sipOrder.Enabled)
      {// Показали экранную клаву
        // Если это показ и есть фокус ввода - на прим - передвинем контрол
        bool bMove = (tbPrim.Focused && !tbPrim.ReadOnly);
        if (bMove)
        {
          PrimMoved = true;
          panelPrim.Top -= BoundsRect.Height;
          panelPrim.BackColor = Color.Gold;
        }
      }
      else
      {// Спрятали экранную клаву
        // Если перемещали прим - вернем на место
        if (PrimMoved == true)
        {
          panelPrim.Top += BoundsRect.Height;
          PrimMoved = false;
          panelPrim.BackColor = panelPrimColor;
        }
      }
    }

    /// <summary>
    /// Leaving the note box or pressing Enter hides the keyboard, which also moves the note panel
    /// back.
    /// </summary>
    private void tbPrim_LostFocus(object sender, EventArgs e)
    {
      sipOrder.Enabled = false;
    }

    private void tbPrim_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
        sipOrder.Enabled = false;
    }

    // Связанное всякое с выбором клиента
    private void linkCustomerSetEnabled(bool _enabled)
    {
      this.linkCustomerClick_Enabled = _enabled;
      if (_enabled)
      {// активно
        this.linkCustomer.Font = new Font(this.linkCustomerFont.Name,
          this.linkCustomerFont.Size, FontStyle.Underline);
        this.linkCustomer.ForeColor = this.linkCustomerColor;
      }
      else
      {// неактивно
        this.linkCustomer.Font = new Font(this.linkCustomerFont.Name,
          this.linkCustomerFont.Size, FontStyle.Regular);
        this.linkCustomer.ForeColor = SystemColors.ControlText;
      }
    }

    /// <summary>
    /// Hiding the column first saves a width the user changed, so it can be restored later. For
    /// example, saved 102 and dragged to 120: hiding stores 120 and sets the width to 0, and
    /// showing again restores 120.
    /// </summary>
    private void miShowSumm_Click(object sender, EventArgs e)
    {
      this.miShowSumm.Checked = !this.miShowSumm.Checked;
      if (this.miShowSumm.Checked)
        this.dgtbSummaRow.Width = this.cColSummaWidth;
      else
      {// Прячем
        // Перед тем как изменить, посмотрим, надо ли сохранять
        if (this.cColSummaWidth != dgtbSummaRow.Width)
        {
          Services.SaveAppOptions(gridOrderDetails.Name + "dgtbSummaRow", dgtbSummaRow.Width.ToString(), true);
          this.cColSummaWidth = dgtbSummaRow.Width;
        }
        
        this.dgtbSummaRow.Width = 0;
      }
    }

    private void miShowStock_Click(object sender, EventArgs e)
    {
      this.miShowStock.Checked = !this.miShowStock.Checked;
      if (this.miShowStock.Checked)
        this.dgtbStock.Width = this.cColStockWidth;
      else
      {// Прячем
        // Перед тем как изменить, посмотрим, надо ли сохранять
        if (this.cColStockWidth != dgtbStock.Width)
        {
          Services.SaveAppOptions(gridOrderDetails.Name + "dgtbStock", dgtbStock.Width.ToString(), true);
          this.cColStockWidth = dgtbStock.Width;
        }

        this.dgtbStock.Width = 0;
      }
    }

    private void tbPrim_GotFocus(object sender, EventArgs e)
    {
      if (!tbPrim.ReadOnly)
        sipOrder.Enabled = true;
    }

    /// <summary>
    /// Resets a wait cursor left over from dialogs once the form is active again.
    /// </summary>
    private void FormOrder_Activated(object sender, EventArgs e)
    {
      Application.DoEvents();
      Cursor.Current = Cursors.Default;
      Application.DoEvents();
    }

    /// <summary>
    /// Starts true so that combo events raised during designer setup and data filling are ignored;
    /// the Load handler clears it only on an editable form, so on a read-only form the combo
    /// handlers never act.
    /// </summary>
    private bool suspendEvents = true;

    private void comboPrice_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (suspendEvents)
        return;
      ChangePriceColumn();
      UpdateForm();
    }

    /// <summary>
    /// Works out the order's price list and reprices the lines if it changed. A customer's own
    /// price list (non-zero IdPrice) overrides the combo; an empty combo gives 0. For example, a
    /// customer price of 3 on an order priced at 1 switches it to 3 and runs RecomputeOrderDetails.
    /// </summary>
    private void ChangePriceColumn()
    {
      if (this.readOnly)
        return;

      int idOldPrice = currOrder.IdPrice;

      if (currOrder.Customer.IdPrice == 0)
      {
        if (comboPrice.SelectedIndex == -1)
          currOrder.IdPrice = 0;
        else
          currOrder.IdPrice = (int)comboPrice.SelectedValue;
      }
      else
      {
        currOrder.IdPrice = currOrder.Customer.IdPrice;
      }

      if (currOrder.IdPrice != idOldPrice)
      {// Изменилась цена
        RecomputeOrderDetails();
        NeedRefresh.Products = true;
      }
    }

    /// <summary>
    /// True while panelPrim sits raised above the on-screen keyboard.
    /// </summary>
    private bool PrimMoved = false;
    private Color panelPrimColor = new Color();
    private Rectangle BoundsRect = new Rectangle();
    /// <summary>
    /// Set only by miSave_Click; it tells FormOrder_Closing to save rather than cancel.
    /// </summary>
    private bool SaveClick = false;
    private Label[] labels = null;
    /// <summary>
    /// Mode the form was opened in; it decides read-only state, the title and whether Save or
    /// Create is called.
    /// </summary>
    private DocActions FormOrderState;
    /// <summary>
    /// Created for each quantity edit in ChangeProduct and disposed there.
    /// </summary>
    private FormQuantity formQuantity = null;

    /// <summary>
    /// Updates the global current address and the survey button for the newly selected point.
    /// </summary>
    private void comboDeliveryAddress_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (suspendEvents)
        return;
      // SurveyList exists only with surveys on and routes off.
      if (!ApplicationMode.UseSurveys || ApplicationMode.UseRoute)
        return;
      this.UserAskedAboutSurveys = false;
      // Два способа проверки заполнения анкеты
      // 1. вызывать анкету для данной точки и смотреть, заполнена она или нет
      // 2. построить список таких анкет заранее 

      // Имеет смысл использовать оба способа сразу:
      // 1. Уже была построена процедурой *List* какая-та информация для данных пунктов.
      // 2. Если оказалось, что для данного пункта заполнено созданием *List*, то все.
      // 3. Если для данного пункта данные не были найдены либо уже были найдены,
      // либо еще не рассмотрены, то запустить проверку для данного пункта.

      if (this.comboDeliveryAddress.SelectedIndex == -1)
      {
        btnSurveys.Enabled = false;
        return;
      }
      // Restores the global address that UpdateFormByNewCustomer cleared.
      GlobalCache.I.customerPoint.IdAddress = (int)this.comboDeliveryAddress.SelectedValue;

      // Проверка попытки поиска для еще не проверенного пункта
      PointSurvey p;
      // A point not yet scanned may still be in the background thread's range, so the handler
      // waits for that thread before looking again.
      if (!this.SurveyList.TryGetValue((int)this.comboDeliveryAddress.SelectedValue, out p))
      {
        if (this.thSurveyScan != null)
          this.thSurveyScan.Join();
      }

      if (this.SurveyList.TryGetValue((int)this.comboDeliveryAddress.SelectedValue, out p))
      {
        if (p.surveyCollection == null)
        {
          // Заполнена
          this.btnSurveys.Text = cSURVEYCOMPLETED;
        }
        else
        {
          // Не заполнена - предлагаем заполнить
          this.btnSurveys.Enabled = true;
          btnSurveys.Text = cFILLSURVEY;
        }
      }
      else
        // Не найден - запрещаем кнопку.
        btnSurveys.Enabled = false;
    }

    /// <summary>
    /// Index 1 is the lines tab. On opening it, the user is asked once per selected address to fill
    /// an incomplete survey.
    /// </summary>
    private void tabControlOrder_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.tabControlOrder.SelectedIndex != 1)
        // На другую вкладку переключились
        return;
      if (!ApplicationMode.UseSurveys)
        return;
      if (ApplicationMode.UseRoute)
        return;
      if (UserAskedAboutSurveys)
        return;
      if (this.comboDeliveryAddress.SelectedIndex == -1)
        return;
      // Проверим, не заполнена ли анкета
      // A point that was never scanned (the caller fixed the customer) is taken as filled, as in
      // FormOrder_Closing.
      PointSurvey p;
      if (this.SurveyList.TryGetValue((int)this.comboDeliveryAddress.SelectedValue, out p) && p.surveyCollection != null)
      {
        // Анкета не заполнена
        // Выдать сообщение со спросом о заполнении
        UserAskedAboutSurveys = true;
        string strcap = "Незаполненная анкета";
        if (MessageBox.Show("Нужно заполнить анкету. Сделать это сейчас?",
              strcap, MessageBoxButtons.YesNo,
              MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1)
              == DialogResult.Yes)
          StartFillSurvey();
      }
    }

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Disposes the designer container and its components; the form's own fields are not handled
    /// here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the controls and binds the price, payment and address combos to dsOrders tables
    /// through binding sources. The address combo uses the lowercase "id" column as its value,
    /// matching row.id in UpdateFormByNewCustomer. It also binds labelProductInfo to the FullName
    /// of the current line and wires every event handler.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOrder));
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.miSave = new System.Windows.Forms.MenuItem();
      this.miCancel = new System.Windows.Forms.MenuItem();
      this.tabControlOrder = new System.Windows.Forms.TabControl();
      this.tabPageHead = new System.Windows.Forms.TabPage();
      this.btnSurveys = new System.Windows.Forms.Button();
      this.linkCustomer = new System.Windows.Forms.LinkLabel();
      this.dtPriceNameBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.comboPrice = new System.Windows.Forms.ComboBox();
      this.dsOrders = new dsOrders();
      this.labelPrice_cap = new System.Windows.Forms.Label();
      this.panelPrim = new System.Windows.Forms.Panel();
      this.tbPrim = new System.Windows.Forms.TextBox();
      this.lblPrim = new System.Windows.Forms.Label();
      this.lblVidOplat = new System.Windows.Forms.Label();
      this.lblDeliveryAddress_cap = new System.Windows.Forms.Label();
      this.lblDateDelivery_cap = new System.Windows.Forms.Label();
      this.typePaymentBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.comboTypePayment = new System.Windows.Forms.ComboBox();
      this.deliveryAddressBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.comboDeliveryAddress = new System.Windows.Forms.ComboBox();
      this.lblDeliveryAddress = new System.Windows.Forms.Label();
      this.labelTypePayment = new System.Windows.Forms.Label();
      this.dtpDateDelivery = new System.Windows.Forms.DateTimePicker();
      this.labelDateDelivery = new System.Windows.Forms.Label();
      this.tabPageDetails = new System.Windows.Forms.TabPage();
      this.panelGrid = new System.Windows.Forms.Panel();
      this.orderItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.gridOrderDetails = new System.Windows.Forms.DataGrid();
      this.contextMenuGrid = new System.Windows.Forms.ContextMenu();
      this.miShowSumm = new System.Windows.Forms.MenuItem();
      this.miShowStock = new System.Windows.Forms.MenuItem();
      this.dsOrderDetails = new dsOrderDetails();
      this.panelStatus = new System.Windows.Forms.Panel();
      this.labelProductInfo = new System.Windows.Forms.Label();
      this.labelStatus = new System.Windows.Forms.Label();
      this.panelButton = new System.Windows.Forms.Panel();
      this.btnAddProduct = new System.Windows.Forms.Button();
      this.btnDeleteProduct = new System.Windows.Forms.Button();
      this.btnChangeProduct = new System.Windows.Forms.Button();
      this.sipOrder = new Microsoft.WindowsCE.Forms.InputPanel();
      this.dtDeliveryAddressTableAdapter = new SollaVan.dsOrdersTableAdapters.dtDeliveryAddressTableAdapter();
      this.orderItemTableAdapter = new SollaVan.dsOrderDetailsTableAdapters.OrderItemTableAdapter();
      this.dtTypePaymentTableAdapter = new SollaVan.dsOrdersTableAdapters.dtTypePaymentTableAdapter();
      this.dtPriceNameTableAdapter = new SollaVan.dsOrdersTableAdapters.dtPriceNameTableAdapter();
      this.miShowProductCode = new System.Windows.Forms.MenuItem();
      this.tabControlOrder.SuspendLayout();
      this.tabPageHead.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dtPriceNameBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).BeginInit();
      this.panelPrim.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.typePaymentBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.deliveryAddressBindingSource)).BeginInit();
      this.tabPageDetails.SuspendLayout();
      this.panelGrid.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.orderItemBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsOrderDetails)).BeginInit();
      this.panelStatus.SuspendLayout();
      this.panelButton.SuspendLayout();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.miSave);
      this.mainMenu1.MenuItems.Add(this.miCancel);
      // 
      // miSave
      // 
      resources.ApplyResources(this.miSave, "miSave");
      this.miSave.Click += new System.EventHandler(this.miSave_Click);
      // 
      // miCancel
      // 
      resources.ApplyResources(this.miCancel, "miCancel");
      this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
      // 
      // tabControlOrder
      // 
      this.tabControlOrder.Controls.Add(this.tabPageHead);
      this.tabControlOrder.Controls.Add(this.tabPageDetails);
      resources.ApplyResources(this.tabControlOrder, "tabControlOrder");
      this.tabControlOrder.Name = "tabControlOrder";
      this.tabControlOrder.SelectedIndex = 0;
      this.tabControlOrder.SelectedIndexChanged += new System.EventHandler(this.tabControlOrder_SelectedIndexChanged);
      // 
      // tabPageHead
      // 
      this.tabPageHead.Controls.Add(this.btnSurveys);
      this.tabPageHead.Controls.Add(this.linkCustomer);
      this.tabPageHead.Controls.Add(this.comboPrice);
      this.tabPageHead.Controls.Add(this.labelPrice_cap);
      this.tabPageHead.Controls.Add(this.panelPrim);
      this.tabPageHead.Controls.Add(this.lblVidOplat);
      this.tabPageHead.Controls.Add(this.lblDeliveryAddress_cap);
      this.tabPageHead.Controls.Add(this.lblDateDelivery_cap);
      this.tabPageHead.Controls.Add(this.comboTypePayment);
      this.tabPageHead.Controls.Add(this.comboDeliveryAddress);
      this.tabPageHead.Controls.Add(this.lblDeliveryAddress);
      this.tabPageHead.Controls.Add(this.labelTypePayment);
      this.tabPageHead.Controls.Add(this.dtpDateDelivery);
      this.tabPageHead.Controls.Add(this.labelDateDelivery);
      resources.ApplyResources(this.tabPageHead, "tabPageHead");
      this.tabPageHead.Name = "tabPageHead";
      // 
      // btnSurveys
      // 
      resources.ApplyResources(this.btnSurveys, "btnSurveys");
      this.btnSurveys.Name = "btnSurveys";
      this.btnSurveys.Click += new System.EventHandler(this.btnSurveys_Click);
      // 
      // linkCustomer
      // 
      resources.ApplyResources(this.linkCustomer, "linkCustomer");
      this.linkCustomer.Name = "linkCustomer";
      this.linkCustomer.Click += new System.EventHandler(this.linkCustomer_Click);
      // 
      // dtPriceNameBindingSource
      // 
      this.dtPriceNameBindingSource.DataMember = "dtPriceName";
      this.dtPriceNameBindingSource.DataSource = this.dsOrders;
      // 
      // comboPrice
      // 
      this.comboPrice.DataSource = this.dtPriceNameBindingSource;
      this.comboPrice.DisplayMember = "Name";
      resources.ApplyResources(this.comboPrice, "comboPrice");
      this.comboPrice.Name = "comboPrice";
      this.comboPrice.ValueMember = "Id";
      this.comboPrice.SelectedIndexChanged += new System.EventHandler(this.comboPrice_SelectedIndexChanged);
      // 
      // dsOrders
      // 
      this.dsOrders.DataSetName = "dsOrders";
      this.dsOrders.Prefix = "dsOrdersFrmOrder";
      this.dsOrders.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
      // 
      // labelPrice_cap
      // 
      resources.ApplyResources(this.labelPrice_cap, "labelPrice_cap");
      this.labelPrice_cap.Name = "labelPrice_cap";
      // 
      // panelPrim
      // 
      this.panelPrim.Controls.Add(this.tbPrim);
      this.panelPrim.Controls.Add(this.lblPrim);
      resources.ApplyResources(this.panelPrim, "panelPrim");
      this.panelPrim.Name = "panelPrim";
      // 
      // tbPrim
      // 
      resources.ApplyResources(this.tbPrim, "tbPrim");
      this.tbPrim.Name = "tbPrim";
      this.tbPrim.GotFocus += new System.EventHandler(this.tbPrim_GotFocus);
      this.tbPrim.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbPrim_KeyPress);
      this.tbPrim.LostFocus += new System.EventHandler(this.tbPrim_LostFocus);
      // 
      // lblPrim
      // 
      resources.ApplyResources(this.lblPrim, "lblPrim");
      this.lblPrim.Name = "lblPrim";
      // 
      // lblVidOplat
      // 
      resources.ApplyResources(this.lblVidOplat, "lblVidOplat");
      this.lblVidOplat.Name = "lblVidOplat";
      // 
      // lblDeliveryAddress_cap
      // 
      resources.ApplyResources(this.lblDeliveryAddress_cap, "lblDeliveryAddress_cap");
      this.lblDeliveryAddress_cap.Name = "lblDeliveryAddress_cap";
      // 
      // lblDateDelivery_cap
      // 
      resources.ApplyResources(this.lblDateDelivery_cap, "lblDateDelivery_cap");
      this.lblDateDelivery_cap.Name = "lblDateDelivery_cap";
      // 
      // typePaymentBindingSource
      // 
      this.typePaymentBindingSource.DataMember = "dtTypePayment";
      this.typePaymentBindingSource.DataSource = this.dsOrders;
      // 
      // comboTypePayment
      // 
      this.comboTypePayment.DataSource = this.typePaymentBindingSource;
      this.comboTypePayment.DisplayMember = "Name";
      resources.ApplyResources(this.comboTypePayment, "comboTypePayment");
      this.comboTypePayment.Name = "comboTypePayment";
      this.comboTypePayment.ValueMember = "Id";
      // 
      // deliveryAddressBindingSource
      // 
      this.deliveryAddressBindingSource.DataMember = "dtDeliveryAddress";
      this.deliveryAddressBindingSource.DataSource = this.dsOrders;
      // 
      // comboDeliveryAddress
      // 
      this.comboDeliveryAddress.DataSource = this.deliveryAddressBindingSource;
      this.comboDeliveryAddress.DisplayMember = "Name";
      resources.ApplyResources(this.comboDeliveryAddress, "comboDeliveryAddress");
      this.comboDeliveryAddress.Name = "comboDeliveryAddress";
      this.comboDeliveryAddress.ValueMember = "id";
      this.comboDeliveryAddress.SelectedIndexChanged += new System.EventHandler(this.comboDeliveryAddress_SelectedIndexChanged);
      // 
      // lblDeliveryAddress
      // 
      resources.ApplyResources(this.lblDeliveryAddress, "lblDeliveryAddress");
      this.lblDeliveryAddress.Name = "lblDeliveryAddress";
      // 
      // labelTypePayment
      // 
      resources.ApplyResources(this.labelTypePayment, "labelTypePayment");
      this.labelTypePayment.Name = "labelTypePayment";
      // 
      // dtpDateDelivery
      // 
      resources.ApplyResources(this.dtpDateDelivery, "dtpDateDelivery");
      this.dtpDateDelivery.Name = "dtpDateDelivery";
      // 
      // labelDateDelivery
      // 
      resources.ApplyResources(this.labelDateDelivery, "labelDateDelivery");
      this.labelDateDelivery.Name = "labelDateDelivery";
      // 
      // tabPageDetails
      // 
      this.tabPageDetails.Controls.Add(this.panelGrid);
      resources.ApplyResources(this.tabPageDetails, "tabPageDetails");
      this.tabPageDetails.Name = "tabPageDetails";
      // 
      // panelGrid
      // 
      this.panelGrid.Controls.Add(this.gridOrderDetails);
      this.panelGrid.Controls.Add(this.panelStatus);
      this.panelGrid.Controls.Add(this.panelButton);
      resources.ApplyResources(this.panelGrid, "panelGrid");
      this.panelGrid.Name = "panelGrid";
      // 
      // orderItemBindingSource
      // 
      this.orderItemBindingSource.DataMember = "OrderItem";
      this.orderItemBindingSource.DataSource = this.dsOrderDetails;
      // 
      // gridOrderDetails
      // 
      this.gridOrderDetails.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
      this.gridOrderDetails.ContextMenu = this.contextMenuGrid;
      this.gridOrderDetails.DataSource = this.orderItemBindingSource;
      resources.ApplyResources(this.gridOrderDetails, "gridOrderDetails");
      this.gridOrderDetails.Name = "gridOrderDetails";
      this.gridOrderDetails.RowHeadersVisible = false;
      this.gridOrderDetails.Click += new System.EventHandler(this.gridOrderDetails_Click);
      // 
      // contextMenuGrid
      // 
      this.contextMenuGrid.MenuItems.Add(this.miShowSumm);
      this.contextMenuGrid.MenuItems.Add(this.miShowStock);
      this.contextMenuGrid.MenuItems.Add(this.miShowProductCode);
      // 
      // miShowSumm
      // 
      this.miShowSumm.Checked = true;
      resources.ApplyResources(this.miShowSumm, "miShowSumm");
      this.miShowSumm.Click += new System.EventHandler(this.miShowSumm_Click);
      // 
      // miShowStock
      // 
      this.miShowStock.Checked = true;
      resources.ApplyResources(this.miShowStock, "miShowStock");
      this.miShowStock.Click += new System.EventHandler(this.miShowStock_Click);
      // 
      // dsOrderDetails
      // 
      this.dsOrderDetails.DataSetName = "dsOrderDetails";
      this.dsOrderDetails.Prefix = "dsOrderDetailsFrmOrder";
      this.dsOrderDetails.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
      // 
      // panelStatus
      // 
      this.panelStatus.Controls.Add(this.labelProductInfo);
      this.panelStatus.Controls.Add(this.labelStatus);
      resources.ApplyResources(this.panelStatus, "panelStatus");
      this.panelStatus.Name = "panelStatus";
      // 
      // labelProductInfo
      // 
      this.labelProductInfo.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.orderItemBindingSource, "FullName", true));
      resources.ApplyResources(this.labelProductInfo, "labelProductInfo");
      this.labelProductInfo.Name = "labelProductInfo";
      // 
      // labelStatus
      // 
      resources.ApplyResources(this.labelStatus, "labelStatus");
      this.labelStatus.Name = "labelStatus";
      // 
      // panelButton
      // 
      this.panelButton.Controls.Add(this.btnAddProduct);
      this.panelButton.Controls.Add(this.btnDeleteProduct);
      this.panelButton.Controls.Add(this.btnChangeProduct);
      resources.ApplyResources(this.panelButton, "panelButton");
      this.panelButton.Name = "panelButton";
      // 
      // btnAddProduct
      // 
      resources.ApplyResources(this.btnAddProduct, "btnAddProduct");
      this.btnAddProduct.Name = "btnAddProduct";
      this.btnAddProduct.Click += new System.EventHandler(this.btnAddProduct_Click);
      // 
      // btnDeleteProduct
      // 
      resources.ApplyResources(this.btnDeleteProduct, "btnDeleteProduct");
      this.btnDeleteProduct.Name = "btnDeleteProduct";
      this.btnDeleteProduct.Click += new System.EventHandler(this.btnDeleteProduct_Click);
      // 
      // btnChangeProduct
      // 
      resources.ApplyResources(this.btnChangeProduct, "btnChangeProduct");
      this.btnChangeProduct.Name = "btnChangeProduct";
      this.btnChangeProduct.Click += new System.EventHandler(this.btnChangeProduct_Click);
      // 
      // sipOrder
      // 
      this.sipOrder.EnabledChanged += new System.EventHandler(this.sipOrder_EnabledChanged);
      // 
      // dtDeliveryAddressTableAdapter
      // 
      this.dtDeliveryAddressTableAdapter.ClearBeforeFill = true;
      // 
      // orderItemTableAdapter
      // 
      this.orderItemTableAdapter.ClearBeforeFill = true;
      // 
      // dtTypePaymentTableAdapter
      // 
      this.dtTypePaymentTableAdapter.ClearBeforeFill = true;
      // 
      // dtPriceNameTableAdapter
      // 
      this.dtPriceNameTableAdapter.ClearBeforeFill = true;
      // 
      // miShowProductCode
      // 
      resources.ApplyResources(this.miShowProductCode, "miShowProductCode");
      // 
      // FormOrder
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.tabControlOrder);
      this.Menu = this.mainMenu1;
      this.MinimizeBox = false;
      this.Name = "FormOrder";
      this.Load += new System.EventHandler(this.FormOrder_Load);
      this.Closed += new System.EventHandler(this.FormOrder_Closed);
      this.Activated += new System.EventHandler(this.FormOrder_Activated);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.FormOrder_Closing);
      this.tabControlOrder.ResumeLayout(false);
      this.tabPageHead.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dtPriceNameBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).EndInit();
      this.panelPrim.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.typePaymentBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.deliveryAddressBindingSource)).EndInit();
      this.tabPageDetails.ResumeLayout(false);
      this.panelGrid.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.orderItemBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsOrderDetails)).EndInit();
      this.panelStatus.ResumeLayout(false);
      this.panelButton.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.TabControl tabControlOrder;
    private System.Windows.Forms.TabPage tabPageHead;
    private System.Windows.Forms.DateTimePicker dtpDateDelivery;
    private System.Windows.Forms.Label lblDateDelivery_cap;
    private System.Windows.Forms.MenuItem miSave;
    private System.Windows.Forms.MenuItem miCancel;
    private System.Windows.Forms.TabPage tabPageDetails;
    private System.Windows.Forms.Button btnDeleteProduct;
    private System.Windows.Forms.Button btnAddProduct;
    private System.Windows.Forms.DataGrid gridOrderDetails;
    private System.Windows.Forms.Button btnChangeProduct;
    private System.Windows.Forms.Panel panelButton;
    private System.Windows.Forms.Panel panelGrid;
    private System.Windows.Forms.Panel panelStatus;
    private System.Windows.Forms.ComboBox comboDeliveryAddress;
    private System.Windows.Forms.Label lblPrim;
    private System.Windows.Forms.Label lblVidOplat;
    private System.Windows.Forms.Label lblDeliveryAddress_cap;
    private System.Windows.Forms.TextBox tbPrim;
    private System.Windows.Forms.ComboBox comboTypePayment;
    private dsOrders dsOrders;
    private System.Windows.Forms.Label labelDateDelivery;
    private System.Windows.Forms.Panel panelPrim;
    /// <summary>
    /// On-screen keyboard whose EnabledChanged event moves the note panel; several dialogs detach
    /// that handler while they are open.
    /// </summary>
    private Microsoft.WindowsCE.Forms.InputPanel sipOrder;
    private System.Windows.Forms.BindingSource deliveryAddressBindingSource;
    private System.Windows.Forms.Label lblDeliveryAddress;
    private SollaVan.dsOrdersTableAdapters.dtDeliveryAddressTableAdapter dtDeliveryAddressTableAdapter;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.Label labelProductInfo;
    private System.Windows.Forms.BindingSource typePaymentBindingSource;
    private SollaVan.dsOrdersTableAdapters.dtTypePaymentTableAdapter dtTypePaymentTableAdapter;
    private System.Windows.Forms.Label labelTypePayment;
    private System.Windows.Forms.ContextMenu contextMenuGrid;
    private System.Windows.Forms.MenuItem miShowSumm;
    private System.Windows.Forms.MenuItem miShowStock;
    private System.Windows.Forms.ComboBox comboPrice;
    private System.Windows.Forms.Label labelPrice_cap;
    private System.Windows.Forms.BindingSource dtPriceNameBindingSource;
    private SollaVan.dsOrdersTableAdapters.dtPriceNameTableAdapter dtPriceNameTableAdapter;
    private System.Windows.Forms.LinkLabel linkCustomer;
    private System.Windows.Forms.Button btnSurveys;
    private System.Windows.Forms.MenuItem miShowProductCode;

    #endregion
  }
}
