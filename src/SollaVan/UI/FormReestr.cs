/*
 * Runs the main register screen: one DataGrid that shows, one at a time, today's orders or
 * payments, their archives, route points or a debtor list, plus the menus that act on the selected
 * row. UpdateForm is the hub: it sets the view, adjusts menus, reloads data only when a
 * NeedRefresh flag marks it stale, swaps table styles and column widths, rebinds the grid, then
 * refreshes per-row state. The CurrentChanged handlers of the orders, payments and routes sources
 * run that same per-row step. Menu handlers open modal dialogs and mostly call UpdateForm
 * afterwards. Column widths saved on close use the keys CreateGrid reads.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Microsoft.WindowsMobile.Status;
using System.Data.SqlServerCe;
using SollaVan.Business;
using SollaVan.dsOrdersTableAdapters;
using SollaVan;
using SollaVan.UI;
using Microsoft.WindowsCE.Forms;
using DataGridCustomColumns;
using System.Reflection;
using SollaVan.Resources;
using PrireLor;
using Services = SollaVan.Business.Services;

#endregion

namespace SollaVan.UI
{
    public partial class FormReestr : Form
    {
        #region Типы перечислений и структуры

        /// <summary>
        /// Holds the current view and the active filter. Every derived flag and text below is
        /// computed from View on each read, so setting View is the only step needed to switch them
        /// all. Orders and Payments never hold at once. Documents is true for the four order and
        /// payment views and false for route points and debtors.
        /// </summary>
        class ReestrState
        {
            public ReestrType View;
            /// <summary>
            /// True for both today's list and the archive. Handlers that test Orders therefore act
            /// on either order view, unlike code that compares View with ReestrType.Orders exactly.
            /// </summary>
            public bool Orders
            {
                get
                {
                    return View == ReestrType.Orders || View == ReestrType.ArcOrders;
                }
            }
            public bool Payments
            {
                get
                {
                    return View == ReestrType.Payments || View == ReestrType.ArcPayments;
                }
            }
            public bool Archive
            {
                get
                {
                    return View == ReestrType.ArcOrders || View == ReestrType.ArcPayments;
                }
            }
            public bool Documents
            {
                get
                {
                    return Orders || Payments;
                }
            }
            public bool Points
            {
                get
                {
                    return View == ReestrType.RoutePoints || View == ReestrType.PlatByDoc;
                }
            }
            public bool PlatByDoc
            {
                get
                {
                    return View == ReestrType.PlatByDoc;
                }
            }
            public bool RoutePoints
            {
                get
                {
                    return View == ReestrType.RoutePoints;
                }
            }
            /// <summary>
            /// The switch picks the caption text for the view, and the debtor view takes its
            /// caption from Strings.Debitorka. When any filter is set, the caption is wrapped in
            /// square brackets, so a filtered payment list shows "[...]" in the title bar that
            /// UpdateForm assigns to Text.
            /// </summary>
            public string FormCaption
            {
                get
                {
                    string caption = string.Empty;
                    switch (View)
                    {
                        case ReestrType.Orders:
                            caption = "Заказы";
                            break;
                        case ReestrType.Payments:
                            caption = "Платежи";
                            break;
                        case ReestrType.ArcOrders:
                            caption = "Архив заказов";
                            break;
                        case ReestrType.ArcPayments:
                            caption = "Архив платежей";
                            break;
                        case ReestrType.PlatByDoc:
                            caption = Strings.Debitorka;
                            break;
                        case ReestrType.RoutePoints:
                            caption = "Маршруты";
                            break;
                        default:
                            caption = string.Empty;
                            break;
                    }
                    if (!Filter.IsEmpty)
                        caption = "[" + caption + "]";
                    return caption;
                }
            }
            /// <summary>
            /// Text for miReestrOrder. While today's orders are shown it offers the archive; from
            /// any other view it offers today's orders, matching the toggle in miReestrOrder_Click.
            /// </summary>
            public string MenuItemOrderText
            {
                get
                {
                    if (View != ReestrType.Orders)
                        return "Заказы";
                    return "Архив заказов";
                }
            }
            /// <summary>
            /// Same pattern as MenuItemOrderText for the payments item and miReestrPayment_Click.
            /// </summary>
            public string MenuItemPaymentText
            {
                get
                {
                    if (View != ReestrType.Payments)
                        return "Платежи";
                    return "Архив платежей";
                }
            }
            /// <summary>
            /// The debtor view gets a longer caption for the New item, because New there goes down
            /// the payment path in miNew_Click.
            /// </summary>
            public string MenuItemNewText
            {
                get
                {
                    if (!PlatByDoc)
                        return "Новый";
                    return "Новый платеж";
                }
            }
            /// <summary>
            /// Kept for the life of the form and not cleared when views switch. A subject or
            /// document filter set in payments still applies when the user comes back to payments.
            /// </summary>
            public FilterDefinition Filter = new FilterDefinition();
        }

        /// <summary>
        /// Collects the three user filters and turns them into DataView filter expressions for the
        /// two document binding sources. The due date is not part of those strings; UpdateForm
        /// passes it to the debtor result set query instead.
        /// </summary>
        public class FilterDefinition
        {
            private const string cSUBJECT = "IdSubject=";
            private string _OrdersFilter;
            private string _PaymentFilter;
            private DateTime? _dueDate = null;

            /// <summary>
            /// Only a real change marks the debtor list stale. Assigning the same date, or null
            /// twice, triggers no reload. Clear goes through this setter when it resets the date.
            /// </summary>
            public DateTime? DueDate
            {
                get
                {
                    return _dueDate;
                }
                set
                {
                    if (_dueDate != value)
                    {
                        NeedRefresh.ReestrDebtor = true;
                        _dueDate = value;
                    }
                }
            }
            /// <summary>
            /// Tri-state. Null means no filter, true keeps payments whose document id is above
            /// zero, and false keeps those with id zero. Only the payment filter string uses it.
            /// </summary>
            public bool? ByDocuments = null;
            /// <summary>
            /// Values of zero or below mean no subject filter; -1 is the value Clear restores.
            /// </summary>
            public int IdSubject = -1;
            /// <summary>
            /// Any of the three filters makes it non-empty, including a due date that only affects
            /// the debtor view. That is why FormCaption brackets the caption in every view once a
            /// date is set.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (IdSubject > 0 || ByDocuments.HasValue || DueDate.HasValue)
                        return false;
                    return true;
                }
            }
            /// <summary>
            /// Both getters rebuild the strings on each read, so they always reflect the current
            /// fields without any explicit invalidation.
            /// </summary>
            public string OrderFilterString
            {
                get
                {
                    CreateFilterStrings();
                    return _OrdersFilter;
                }
            }
            public string PaymentFilterString
            {
                get
                {
                    CreateFilterStrings();
                    return _PaymentFilter;
                }
            }
            /// <summary>
            /// Builds the subject clause first and stores it as the order filter, then appends the
            /// document clause for payments only. Example: IdSubject 7 and ByDocuments true give
            /// "IdSubject=7" for orders and "IdSubject=7 AND Doc_Id&gt;0" for payments. IdSubject
            /// -1 and ByDocuments false give an empty order filter and "Doc_Id=0".
            /// </summary>
            private void CreateFilterStrings()
            {
                string s = string.Empty;
                if (IdSubject > 0)
                    s = cSUBJECT + IdSubject.ToString();

                _OrdersFilter = s;
                if (ByDocuments.HasValue)
                {
                    if (s != string.Empty)
                        s += " AND ";
                    s += cDOCID + (ByDocuments.Value ? ">0" : "=0");
                }
                _PaymentFilter = s;
            }
            /// <summary>
            /// Resets all three filters. Because DueDate is set through its property, the debtor
            /// list is flagged for reload whenever a date had been set.
            /// </summary>
            public void Clear()
            {
                ByDocuments = null;
                DueDate = null;
                IdSubject = -1;
            }
        }
        /// <summary>
        /// The six views the grid can show; UpdateForm has one case for each value.
        /// </summary>
        public enum ReestrType
        {
            Orders,
            Payments,
            ArcOrders,
            ArcPayments,
            RoutePoints,
            PlatByDoc
        }
        /// <summary>
        /// Outcome of ProcessFTPExchange, with separate flags for receiving and sending. Several
        /// can be true at once, such as Received together with ErrorDuringSend.
        /// </summary>
        struct ResultFTPExchange
        {
            public Boolean ErrorDuringSend;
            public Boolean ErrorDuringReceive;
            public Boolean InProgress;
            public Boolean SendNotFound;
            public Boolean ReceiveNotFound;
            public Boolean Sended;
            public Boolean Received;
        }
        enum ResultFTPExchangeError
        {
            Error,
            Done,
            InProgress
        }
        #endregion

        #region constants

        /// <summary>
        /// Column compared in the payment filter built by FilterDefinition, which reads this
        /// constant of FormReestr as a nested class.
        /// </summary>
        const string cDOCID = "Doc_Id";

        #endregion

        #region fields

        /// <summary>
        /// Re-entry guard for MenuOrderActionClick and MenuPaymentActionClick. A second tap or
        /// double-click while a document dialog is being prepared or shown does nothing.
        /// </summary>
        bool InProgress;
        /// <summary>
        /// Created only on platform major version 5 or later and held for the life of the form
        /// together with its Changed subscription.
        /// </summary>
        SystemState systemState;
        ReestrState reestrState = new ReestrState();
        /// <summary>
        /// The result set currently bound to the debtor list. UpdateForm replaces it when the list
        /// is stale and disposes the previous one after rebinding.
        /// </summary>
        SqlCeResultSet rsPlatByDoc;
        /// <summary>
        /// Row of the current view, set by GetCurrentRow: a dtOrdersRow, dtCashRow or dtRouteRow,
        /// or the SqlCeUpdatableRecord of a debtor. It is null when the grid has no current row.
        /// Callers cast it to the type that matches the view they checked.
        /// </summary>
        object currentRow;
        FormOrder formOrder;
        FormPayment formPayment;
        /// <summary>
        /// Point to the shared instances the constructor stores in GlobalCache. They are reused
        /// across openings and disposed in FormReestr_Closing.
        /// </summary>
        FormCustomers formCustomers;
        FormProducts formProducts;
        FormRoute formRoute;
        FormActionCenter formActionCenter;

        public int FilterIdSubject = -1;
        public bool? FilterPlatByDoc = null;

        #region dataGrid columns

        /// <summary>
        /// Column styles for the three table styles. CreateGrid configures them once, UpdateForm
        /// shows or hides some by setting MappingName, and FormReestr_Closed saves each text
        /// column's width under the grid name plus the field name.
        /// </summary>
        DataGridCustomTextBoxColumn dgcsNoOrder = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsDateOrder = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsCust = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsSummaOrder = new DataGridCustomTextBoxColumn();
        DataGridTableStyle dgtsOrders = new DataGridTableStyle();

        DataGridCustomTextBoxColumn dgcsNoPayment = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsDatePayment = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsCustPayment = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsSummaPayment = new DataGridCustomTextBoxColumn();
        DataGridTableStyle dgtsPayments = new DataGridTableStyle();

        DataGridCustomCheckBoxColumn dgcsPbdClosed = new DataGridCustomCheckBoxColumn();
        DataGridCustomTextBoxColumn dgcsPbdCustomer = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsPbdAddress = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgcsPbdSaldo = new DataGridCustomTextBoxColumn();
        DataGridTableStyle dgtsPlatByDoc = new DataGridTableStyle();
        #endregion

        #region ta
        // table adapters
        dtOrdersTableAdapter taOrders = new dtOrdersTableAdapter();
        /// <summary>
        /// The adapters fill tables of the shared dsOrders data set. Orders and payments each use
        /// one table for both the current list and the archive, so only one of the two is loaded at
        /// a time.
        /// </summary>
        dtCashTableAdapter taPayments = new dtCashTableAdapter();
        dtRouteTableAdapter taRoutes = new dtRouteTableAdapter();
        #endregion
        #endregion

        // constructor ---------------------------------------------------------
        public FormReestr()
        {
            InitializeComponent();

            // When GlobalCache.I.NoBase is zero, FormOnce is shown first with a normal cursor. Any
            // result other than OK ends the process through Environment.Exit before this form is
            // ever shown. On OK the wait cursor is restored for the rest of startup.
            if (GlobalCache.I.NoBase == 0)
            {
                FormOnce formOnce = new FormOnce();
                Cursor.Current = Cursors.Default;
                if (formOnce.ShowDialog() != DialogResult.OK)
                {
                    Environment.Exit(0);
                }
                formOnce.Dispose();
                Cursor.Current = Cursors.WaitCursor;
                Application.DoEvents();
            }

            // A failed licence check does not stop startup. It only sets Demo, which
            // MenuOrderActionClick and MenuPaymentActionClick later use to cap document counts.
            if (!Services.CheckLicense())
                GlobalCache.I.Demo = true;

            Services.RestoreInFail();

            // Data older than DeleteAfter days is purged on every start, without the confirmation
            // that miDeleteOldDocuments_Click asks for. With DeleteAfter set to 30, anything
            // created before today minus 30 days goes.
            DateTime deleteBy = DateTime.Today.AddDays(-GlobalCache.I.DeleteAfter);
            Services.DeleteOldData(deleteBy);
            Services.DeleteOldFTPLogs();

            // Runs before the form's Load handler, where InitForm and UpdateMenu read the
            // ApplicationMode flags.
            ApplicationMode.Check();

            // The product and customer forms are created once and stored both in GlobalCache and
            // in this form's fields, so the same instances serve every later opening.
            GlobalCache.formProducts = new FormProducts();
            GlobalCache.formCustomers = new FormCustomers();
            formCustomers = GlobalCache.formCustomers;
            formProducts = GlobalCache.formProducts;
            // The cellular-network watcher is set up only on platform major version 5 or higher;
            // on older platforms systemState stays null.
            if (GlobalCache.I.PlatformVersionMajor >= 5)
            {
                systemState = new SystemState(SystemProperty.PhoneCellularNetwork);
                systemState.Changed += new ChangeEventHandler(systemState_Changed);
            }
        }

        /// <summary>
        /// Fires when the cellular network property changes. Resetting the NeedRefresh flags is all
        /// it does; nothing reloads until the next UpdateForm.
        /// </summary>
        void systemState_Changed(object sender, ChangeEventArgs args)
        {
            NeedRefresh.ResetFlags();
        }

        #region form events
        /// <summary>
        /// InitForm must run before UpdateForm, because it picks the starting view and builds the
        /// table styles that UpdateForm switches between. Passing null keeps the view InitForm
        /// chose.
        /// </summary>
        private void FormReestr_Load(object sender, EventArgs e)
        {
            InitForm();
            UpdateForm(null);
        }

        #endregion

        #region init form
        private void InitForm()
        {
            this.SuspendLayout();
            // The starting view follows the mode. Route mode opens route points. Payments-only
            // mode opens the debtor list when that list is enabled and at least one payment exists
            // today, and today's payments otherwise. Any other mode opens today's orders.
            if (ApplicationMode.UseRoute)
                reestrState.View = ReestrType.RoutePoints;
            else
                if (ApplicationMode.PaymentsOnly)
                {
                    if (ApplicationMode.UsePlatByDoc && Services.CountPaymentToday() > 0)
                        reestrState.View = ReestrType.PlatByDoc;
                    else
                        reestrState.View = ReestrType.Payments;
                }
                else
                    reestrState.View = ReestrType.Orders;

            CreateContextMenuForSubject();

            // The two status bar items act as a radio pair, restored from the saved
            // ShowDefaultStatusBar option.
            miSBDefaultStatusBar.Checked = GlobalCache.I.ShowDefaultStatusBar;
            miSBShowSubject.Checked = !miSBDefaultStatusBar.Checked;

            CreateGrid();
            this.ResumeLayout();
        }

        /// <summary>
        /// Builds the three table styles once. Each width comes from the saved user option keyed by
        /// grid name plus field name, and falls back to a share of the current grid width: a
        /// 240-pixel grid and a percentage of 20 give 48. The customer columns are sized afterwards
        /// from the space that is left.
        /// </summary>
        private void CreateGrid()
        {
            #region orders grid
            dgcsNoOrder.Owner = gridReestr;
            dgcsNoOrder.HeaderText = Translator.GetString("No");
            dgcsNoOrder.MappingName = "NDoc";
            dgcsNoOrder.ReadOnly = true;
            dgcsNoOrder.NullText = string.Empty;
            dgcsNoOrder.Alignment = HorizontalAlignment.Center;
            dgcsNoOrder.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsNoOrder", (int)(gridReestr.Width * (GlobalCache.cpcNODOCWIDTH / 100.0)));
            dgtsOrders.GridColumnStyles.Add(dgcsNoOrder);

            dgcsDateOrder.Owner = gridReestr;
            dgcsDateOrder.HeaderText = Translator.GetString("Date");
            // The date column starts hidden with an empty mapping name. UpdateForm gives it the
            // DateDoc column only in the archive views.
            dgcsDateOrder.MappingName = string.Empty;
            dgcsDateOrder.ReadOnly = true;
            dgcsDateOrder.NullText = string.Empty;
            dgcsDateOrder.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsDateOrder", (int)(gridReestr.Width * (GlobalCache.cpcDATEWIDTH / 100.0)));
            dgtsOrders.GridColumnStyles.Add(dgcsDateOrder);

            dgcsCust.Owner = gridReestr;
            dgcsCust.HeaderText = Translator.GetString("Customer");
            dgcsCust.MappingName = "Name";
            dgcsCust.ReadOnly = true;
            dgcsCust.NullText = GlobalCache.cEMPTY;
            dgtsOrders.GridColumnStyles.Add(dgcsCust);

            dgcsSummaOrder.Owner = gridReestr;
            dgcsSummaOrder.HeaderText = Translator.GetString("Summa");
            dgcsSummaOrder.MappingName = "Summa";
            dgcsSummaOrder.ReadOnly = true;
            dgcsSummaOrder.NullText = GlobalCache.cZERO;
            dgcsSummaOrder.Alignment = HorizontalAlignment.Center;
            dgcsSummaOrder.Format = GlobalCache.cFORMATMONEY;
            dgcsSummaOrder.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsSummaOrder", (int)(gridReestr.Width * (GlobalCache.cpcSUMMAWIDTH / 100.0)));
            dgtsOrders.GridColumnStyles.Add(dgcsSummaOrder);
            // The grid matches a table style to its list by MappingName; UpdateForm later swaps
            // this value for the view being shown.
            dgtsOrders.MappingName = "dtOrders";
            gridReestr.TableStyles.Add(dgtsOrders);
            Services.RecomputeColumnWidth(dgcsCust, gridReestr.Name + "dgcsCust", "dtOrders");
            #endregion

            #region payments grid
            dgcsNoPayment.Owner = gridReestr;
            dgcsNoPayment.HeaderText = Translator.GetString("No");
            dgcsNoPayment.MappingName = "NDoc";
            dgcsNoPayment.ReadOnly = true;
            dgcsNoPayment.NullText = string.Empty;
            dgcsNoPayment.Alignment = HorizontalAlignment.Center;
            dgcsNoPayment.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsNoPayment", (int)(gridReestr.Width * (GlobalCache.cpcNODOCWIDTH / 100.0)));
            dgtsPayments.GridColumnStyles.Add(dgcsNoPayment);

            dgcsDatePayment.Owner = gridReestr;
            dgcsDatePayment.HeaderText = Translator.GetString("Date");
            dgcsDatePayment.MappingName = string.Empty;
            dgcsDatePayment.ReadOnly = true;
            dgcsDatePayment.NullText = string.Empty;
            dgcsDatePayment.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsDatePayment", (int)(gridReestr.Width * (GlobalCache.cpcDATEWIDTH / 100.0)));
            dgtsPayments.GridColumnStyles.Add(dgcsDatePayment);

            dgcsCustPayment.Owner = gridReestr;
            dgcsCustPayment.HeaderText = Translator.GetString("Customer");
            dgcsCustPayment.MappingName = "Name";
            dgcsCustPayment.ReadOnly = true;
            dgcsCustPayment.NullText = GlobalCache.cEMPTY;
            dgtsPayments.GridColumnStyles.Add(dgcsCustPayment);

            dgcsSummaPayment.Owner = gridReestr;
            dgcsSummaPayment.HeaderText = Translator.GetString("Summa");
            dgcsSummaPayment.MappingName = "Summa";
            dgcsSummaPayment.ReadOnly = true;
            dgcsSummaPayment.NullText = GlobalCache.cZERO;
            dgcsSummaPayment.Alignment = HorizontalAlignment.Center;
            dgcsSummaPayment.Format = GlobalCache.cFORMATMONEY;
            dgcsSummaPayment.Width = Services.GetUserGridOptions(dgcsSummaPayment.Owner.Name + "dgcsSummaPayment", (int)(gridReestr.Width * (GlobalCache.cpcSUMMAWIDTH / 100.0)));
            dgtsPayments.GridColumnStyles.Add(dgcsSummaPayment);
            dgtsPayments.MappingName = "dtCash";
            gridReestr.TableStyles.Add(dgtsPayments);
            Services.RecomputeColumnWidth(dgcsCustPayment, dgcsCustPayment.Owner.Name + "dgcsCustPayment", "dtCash");
            #endregion

            #region Debtor grid
            dgcsPbdClosed.Owner = gridReestr;
            dgcsPbdClosed.HeaderText = string.Empty;
            // In route mode the debtor style starts with the Closed check column and the address
            // mapped and the saldo hidden; otherwise it starts in the debtor layout. UpdateForm
            // flips these three columns whenever it switches between the two views.
            if (ApplicationMode.UseRoute)
                dgcsPbdClosed.MappingName = "Closed";
            else
                dgcsPbdClosed.MappingName = string.Empty;
            dgcsPbdClosed.ReadOnly = true;
            dgcsPbdClosed.ReverseNullAndZero = true;
            // Fixed fallback width of 18 pixels for the check column. Its width is saved
            // separately in FormReestr_Closed because it is not a text column.
            dgcsPbdClosed.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsPbdClosed", 18);
            dgtsPlatByDoc.GridColumnStyles.Add(dgcsPbdClosed);

            dgcsPbdCustomer.Owner = gridReestr;
            dgcsPbdCustomer.HeaderText = Translator.GetString("Customer");
            dgcsPbdCustomer.MappingName = "Name";
            dgcsPbdCustomer.ReadOnly = true;
            dgcsPbdCustomer.NullText = GlobalCache.cNOTASSIGNED_S;
            dgcsPbdCustomer.Alignment = HorizontalAlignment.Left;
            dgtsPlatByDoc.GridColumnStyles.Add(dgcsPbdCustomer);

            dgcsPbdAddress.Owner = gridReestr;
            dgcsPbdAddress.HeaderText = "Адрес доставки";
            if (ApplicationMode.UseRoute)
                dgcsPbdAddress.MappingName = "Address";
            else
                dgcsPbdAddress.MappingName = string.Empty;
            dgcsPbdAddress.ReadOnly = true;
            dgcsPbdAddress.NullText = GlobalCache.cNOTASSIGNED_S;
            dgcsPbdAddress.Alignment = HorizontalAlignment.Left;
            dgcsPbdAddress.Width = Services.GetUserGridOptions(dgcsPbdAddress.Owner.Name + "dgcsPbdAddress", (int)(dgcsPbdAddress.Owner.Width * (GlobalCache.cpcADDRESSWIDTH / 100.0)));
            dgtsPlatByDoc.GridColumnStyles.Add(dgcsPbdAddress);

            dgcsPbdSaldo.Owner = gridReestr;
            dgcsPbdSaldo.HeaderText = Translator.GetString("Saldo");
            if (ApplicationMode.UseRoute)
                dgcsPbdSaldo.MappingName = string.Empty;
            else
                dgcsPbdSaldo.MappingName = "CurrentSaldo";
            dgcsPbdSaldo.ReadOnly = true;
            dgcsPbdSaldo.NullText = GlobalCache.cZERO;
            dgcsPbdSaldo.Alignment = HorizontalAlignment.Center;
            dgcsPbdSaldo.Format = GlobalCache.cFORMATMONEY;
            dgcsPbdSaldo.Width = Services.GetUserGridOptions(gridReestr.Name + "dgcsPbdSaldo", (int)(gridReestr.Width * (GlobalCache.cpcSUMMAWIDTH / 100.0)));
            dgtsPlatByDoc.GridColumnStyles.Add(dgcsPbdSaldo);

            gridReestr.TableStyles.Add(dgtsPlatByDoc);
            // The customer column takes the width left after the saldo column and the scrollbar.
            // UpdateForm then adds or subtracts the widths of other columns as they are shown or
            // hidden.
            dgcsPbdCustomer.Width = gridReestr.Width - dgcsPbdSaldo.Width - GlobalCache.cSCROLLWIDTH;
            #endregion
        }

        /// <summary>
        /// Fills miFilterSubject from SubjectCollection only when subjects are in use. Every
        /// generated item is hooked to itemSubject_Click, which maps the item back to its subject
        /// by its index.
        /// </summary>
        private void CreateContextMenuForSubject()
        {
            if (ApplicationMode.UseSubject)
            {
                SubjectCollection.CreateContextMenu(miFilterSubject);
                foreach (MenuItem mi in miFilterSubject.MenuItems)
                    mi.Click += new EventHandler(itemSubject_Click);
            }
        }
        #endregion

        /// <summary>
        /// Central refresh, called after every action that can change what is shown. Passing a view
        /// switches to it; null redraws the current view. The order matters: menus and caption come
        /// first, then filter strings. The grid is then unbound and the table styles renamed, and
        /// only after that is data reloaded and rebound, before the per-row state is refreshed.
        /// </summary>
        private void UpdateForm(ReestrType? newState)
        {
            this.SuspendLayout();
            Cursor.Current = Cursors.WaitCursor;
            // DoEvents lets the wait cursor appear before the reload, which can take a while.
            Application.DoEvents();

            if (newState != null)
                reestrState.View = (ReestrType)newState;
            UpdateMenu();
            Text = reestrState.FormCaption;

            #region - обновление интерфейса -
            miReestrOrder.Text = reestrState.MenuItemOrderText;
            miReestrPayment.Text = reestrState.MenuItemPaymentText;

            // Both filters are reapplied on every refresh, so any change to reestrState.Filter
            // shows the next time this method runs.
            dsOrdersBindingSource.Filter = reestrState.Filter.OrderFilterString;
            dsPaymentsBindingSource.Filter = reestrState.Filter.PaymentFilterString;

            // Only the debtor view writes the status bar here. The else belongs to the inner test,
            // so a due-date filter shows its date and no filter clears the text. Other views get
            // their text from ShowInfo.
            if (reestrState.View == ReestrType.PlatByDoc)
            if (reestrState.Filter.DueDate != null)
                statusBarReestr.Text = "Фильтр по сроку оплаты " + ((DateTime)reestrState.Filter.DueDate).ToShortDateString();
            else
                statusBarReestr.Text = string.Empty;

            // Selections of the list about to be replaced are cleared before it is unbound.
            if (gridReestr.DataSource is BindingSource shown)
                Services.UnSelectRows(gridReestr, shown);
            // Mono's DataGrid looks a table style up by the type name of the list's items, which is
            // the same for these lists, so the style of the view shown takes that name.
            gridReestr.DataSource = null;
            // Example: in the Payments view the payments style is named after DataRowView while
            // the orders style keeps dtOrders, so only the payments style matches the bound list.
            dgtsOrders.MappingName = reestrState.Orders ? typeof(DataRowView).Name : "dtOrders";
            dgtsPayments.MappingName = reestrState.Payments ? typeof(DataRowView).Name : "dtCash";
            // The debtor style also serves route points. Its name is RowView for the debtor result
            // set, DataRowView for the route table, and empty in the document views.
            dgtsPlatByDoc.MappingName = reestrState.PlatByDoc ? typeof(RowView).Name : reestrState.RoutePoints ? typeof(DataRowView).Name : string.Empty;

            switch (reestrState.View)
            {
                case ReestrType.Orders:
                    // Today's orders and the archive share dtOrders, so showing one marks the
                    // other for reload on its next visit. The table is filled only when this
                    // view's own flag is set.
                    NeedRefresh.ReestrArcOrder = true;
                    if (NeedRefresh.ReestrOrder)
                    {
                        taOrders.Fill(dsOrders.dtOrders, DateTime.Today);
                        NeedRefresh.ReestrOrder = false;
                    }
                    // Hiding the date column gives its width plus one pixel to the customer
                    // column. The guard makes the transfer happen only once, however often the
                    // view is redrawn. A 60-pixel date column widens the customer column by 61.
                    if (dgcsDateOrder.MappingName != string.Empty)
                    {
                        dgcsDateOrder.MappingName = string.Empty;
                        dgcsCust.Width += (dgcsDateOrder.Width + 1);
                    }
                    Services.RecomputeColumnWidth(dgcsCust, null, dsOrdersBindingSource.DataMember);
                    gridReestr.DataSource = dsOrdersBindingSource;
                    break;
                case ReestrType.Payments:
                    // Same pairing as for orders, applied to dtCash and the payment columns.
                    NeedRefresh.ReestrArcPayments = true;
                    if (NeedRefresh.ReestrPayments)
                    {
                        taPayments.Fill(dsOrders.dtCash, DateTime.Today);
                        NeedRefresh.ReestrPayments = false;
                    }
                    if (dgcsDatePayment.MappingName != string.Empty)
                    {
                        dgcsDatePayment.MappingName = string.Empty;
                        dgcsCustPayment.Width += (dgcsDatePayment.Width + 1);
                    }
                    Services.RecomputeColumnWidth(dgcsCustPayment, null, dsPaymentsBindingSource.DataMember);
                    gridReestr.DataSource = dsPaymentsBindingSource;
                    break;
                case ReestrType.ArcOrders:
                    NeedRefresh.ReestrOrder = true;
                    if (NeedRefresh.ReestrArcOrder)
                    {
                        taOrders.FillArchive(dsOrders.dtOrders, DateTime.Today);
                        NeedRefresh.ReestrArcOrder = false;
                    }
                    // The archive shows the date, so the customer column gives back the same width
                    // plus one before DateDoc is mapped. This undoes the transfer made for today's
                    // list.
                    if (dgcsDateOrder.MappingName == string.Empty)
                    {
                        dgcsCust.Width -= (dgcsDateOrder.Width + 1);
                        dgcsDateOrder.MappingName = "DateDoc";
                    }
                    Services.RecomputeColumnWidth(dgcsCust, null, dsOrdersBindingSource.DataMember);
                    gridReestr.DataSource = dsOrdersBindingSource;
                    break;
                case ReestrType.ArcPayments:
                    NeedRefresh.ReestrPayments = true;
                    if (NeedRefresh.ReestrArcPayments)
                    {
                        taPayments.FillArchive(dsOrders.dtCash, DateTime.Today);
                        NeedRefresh.ReestrArcPayments = false;
                    }
                    if (dgcsDatePayment.MappingName == string.Empty)
                    {
                        dgcsCustPayment.Width -= (dgcsDatePayment.Width + 1);
                        dgcsDatePayment.MappingName = "DateDoc";
                    }
                    Services.RecomputeColumnWidth(dgcsCustPayment, null, dsPaymentsBindingSource.DataMember);
                    gridReestr.DataSource = dsPaymentsBindingSource;
                    break;
                case ReestrType.PlatByDoc:
                    // Entering the debtor view marks route points for reload, and the route view
                    // does the reverse, so each one reloads after a visit to the other.
                    NeedRefresh.ReestrRoutes = true;
                    if (NeedRefresh.ReestrDebtor)
                    {
                        // Binding is suspended while the data source is swapped, so the grid reads
                        // nothing from the new result set until ResumeBinding. The due-date filter
                        // goes into the query itself.
                        dsPlatByDocBindingSource.SuspendBinding();
                        SqlCeResultSet rsShown = rsPlatByDoc;
                        rsPlatByDoc = Services.GetPlatByDocResultSet(reestrState.Filter.DueDate);
                        dsPlatByDocBindingSource.DataSource = rsPlatByDoc.ResultSetView;
                        dsPlatByDocBindingSource.ResumeBinding();
                        // The grid and the binding source have let go of the result set shown
                        // before, so it is closed now.
                        if (rsShown != null)
                            rsShown.Dispose();
                        NeedRefresh.ReestrDebtor = false;
                    }
                    // The debtor layout shows saldo and hides the check and address columns. Each
                    // step moves width to or from the customer column once, guarded by the
                    // column's current mapping name.
                    if (dgcsPbdSaldo.MappingName == string.Empty)
                    {
                        dgcsPbdCustomer.Width -= (dgcsPbdSaldo.Width + 1);
                        dgcsPbdSaldo.MappingName = "CurrentSaldo";
                    }
                    if (dgcsPbdClosed.MappingName != string.Empty)
                    {
                        dgcsPbdClosed.MappingName = string.Empty;
                        dgcsPbdCustomer.Width += (dgcsPbdClosed.Width + 1);
                    }
                    if (dgcsPbdAddress.MappingName != string.Empty)
                    {
                        dgcsPbdAddress.MappingName = string.Empty;
                        dgcsPbdCustomer.Width += (dgcsPbdAddress.Width + 1);
                    }
                    gridReestr.DataSource = dsPlatByDocBindingSource;
                    break;
                case ReestrType.RoutePoints:
                    NeedRefresh.ReestrDebtor = true;
                    if (NeedRefresh.ReestrRoutes)
                    {
                        // Routes are loaded for today and for today's day of week, passed as a
                        // byte: Sunday gives 0 and Monday 1.
                        taRoutes.FillRoutes(dsOrders.dtRoute, DateTime.Today, (byte)DateTime.Now.DayOfWeek);
                        NeedRefresh.ReestrRoutes = false;
                    }
                    // The route layout mirrors the debtor layout: saldo hidden, check and address
                    // shown, with the customer column adjusted by each width plus one.
                    if (dgcsPbdSaldo.MappingName != string.Empty)
                    {
                        dgcsPbdSaldo.MappingName = string.Empty;
                        dgcsPbdCustomer.Width += (dgcsPbdSaldo.Width + 1);
                    }
                    if (dgcsPbdClosed.MappingName == string.Empty)
                    {
                        dgcsPbdClosed.MappingName = "Closed";
                        dgcsPbdCustomer.Width -= (dgcsPbdClosed.Width + 1);
                    }
                    if (dgcsPbdAddress.MappingName == string.Empty)
                    {
                        dgcsPbdAddress.MappingName = "Address";
                        dgcsPbdCustomer.Width -= (dgcsPbdAddress.Width + 1);
                    }
                    Services.RecomputeColumnWidth(dgcsPbdCustomer, null, dsRoutesBindingSource.DataMember);
                    gridReestr.DataSource = dsRoutesBindingSource;
                    break;
            }
            // Reads the new current row, then updates menu states and the status bar for the list
            // just bound.
            UpdateFormByCurrentRow();
            this.ResumeLayout();
            Cursor.Current = Cursors.Default;
            Application.DoEvents();
            #endregion
        }

        /// <summary>
        /// Fits the main menu to the program mode and rebuilds the grid's context menu for the
        /// current view. The main-menu part runs only while NeedRefresh.Menu_FormReestrRecreate is
        /// set, and it clears that flag at the end. The context-menu and status-bar parts run on
        /// every call.
        /// </summary>
        private void UpdateMenu()
        {
            #region update main menu


            if (NeedRefresh.Menu_FormReestrRecreate)
            {
                #region block current to application mode
                // Payments-only mode drops the orders register item from the selection menu.
                if (ApplicationMode.PaymentsOnly)
                {
                    if (miSelection.MenuItems.Contains(miReestrOrder))
                        miSelection.MenuItems.Remove(miReestrOrder);
                }

                miActionCenter.Enabled = ApplicationMode.UseSurveys;

                #region block ftp transfer
                // With FTP on, the separator and the session item are appended to the end of the
                // exchange menu if they are missing. With FTP off, both are removed.
                if (GlobalCache.I.UseFTP)
                {
                    if (!miDataExchange.MenuItems.Contains(miFTPSession))
                    {
                        miDataExchange.MenuItems.Add(misDataExchange2);
                        miDataExchange.MenuItems.Add(miFTPSession);
                    }
                }
                else
                {
                    if (miDataExchange.MenuItems.Contains(miFTPSession))
                    {
                        miDataExchange.MenuItems.Remove(misDataExchange2);
                        miDataExchange.MenuItems.Remove(miFTPSession);
                    }
                }
                #endregion

                #region user operations
                // When a needed item is missing, the service menu is rebuilt from scratch so its
                // items keep a fixed order. Otherwise only items the mode no longer needs are
                // removed. Example: turning route mode on puts the odometer item back at the top
                // rather than at the end.
                bool NeedChange = false;
                if (ApplicationMode.UseRoute)
                {
                    if (!miService.MenuItems.Contains(miSaveOdometer))
                        NeedChange = true;
                }
                if (GlobalCache.I.UseFTP)
                {
                    if (!miService.MenuItems.Contains(miOptionsFTP))
                        NeedChange = true;
                }
                if (NeedChange)
                {
                    miService.MenuItems.Clear();
                    if (ApplicationMode.UseRoute) miService.MenuItems.Add(miSaveOdometer);
                    miService.MenuItems.Add(miDeleteOldDocuments);
                    miService.MenuItems.Add(misService1);
                    miService.MenuItems.Add(miOptions);
                    if (GlobalCache.I.UseFTP) miService.MenuItems.Add(miOptionsFTP);
                    miService.MenuItems.Add(misService2);
                    miService.MenuItems.Add(miAbout);
                }
                else
                {
                    if (!ApplicationMode.UseRoute && miService.MenuItems.Contains(miSaveOdometer))
                        miService.MenuItems.Remove(miSaveOdometer);
                    if (!GlobalCache.I.UseFTP && miService.MenuItems.Contains(miOptionsFTP))
                        miService.MenuItems.Remove(miOptionsFTP);
                }
                #endregion

                #region additional
                // The selection menu uses the same rebuild-or-remove approach. The separator
                // before the two register items is added only when the debtor or route item is
                // present, and the orders item is left out in payments-only mode.
                NeedChange = false;
                if (ApplicationMode.UsePlatByDoc && !miSelection.MenuItems.Contains(miPlatByDoc))
                    NeedChange = true;
                if (ApplicationMode.UseRoute && !miSelection.MenuItems.Contains(miReestrRoute))
                    NeedChange = true;

                if (NeedChange)
                {
                    miSelection.MenuItems.Clear();
                    miSelection.MenuItems.Add(miReferences);
                    miSelection.MenuItems.Add(menuItemReports);
                    miSelection.MenuItems.Add(misMenu1);
                    miSelection.MenuItems.Add(miDataExchange);
                    miSelection.MenuItems.Add(miService);
                    miSelection.MenuItems.Add(misMenu2);
                    if (ApplicationMode.UsePlatByDoc) miSelection.MenuItems.Add(miPlatByDoc);
                    if (ApplicationMode.UseRoute) miSelection.MenuItems.Add(miReestrRoute);
                    if (ApplicationMode.UsePlatByDoc
                        || ApplicationMode.UseRoute)
                        miSelection.MenuItems.Add(misMenu3);
                    if (!ApplicationMode.PaymentsOnly)
                        miSelection.MenuItems.Add(miReestrOrder);
                    miSelection.MenuItems.Add(miReestrPayment);
                }
                else
                {
                    if (!ApplicationMode.UsePlatByDoc && miSelection.MenuItems.Contains(miPlatByDoc))
                        miSelection.MenuItems.Remove(miPlatByDoc);
                    if (!ApplicationMode.UseRoute && miSelection.MenuItems.Contains(miReestrRoute))
                        miSelection.MenuItems.Remove(miReestrRoute);
                    if (!ApplicationMode.UsePlatByDoc && !ApplicationMode.UseRoute && miSelection.MenuItems.Contains(misMenu3))
                        miSelection.MenuItems.Remove(misMenu3);
                }
                #endregion

                NeedRefresh.Menu_FormReestrRecreate = false;
                #endregion
            }
            #endregion

            #region update context menu
            // Decides which groups the context menu gets. Payment views get the payment-mode pair
            // when debtors are in use, any document view gets sorting, payment views get the
            // subject filter when subjects are in use, and the debtor view gets the due-date
            // filter. The clear item appears whenever a filter group or the debtor view is
            // present.
            bool PaymentFilterIsPresent = false;
            if (ApplicationMode.UsePlatByDoc
                && reestrState.Payments)
                PaymentFilterIsPresent = true;
            bool DocFilterIsPresent = false;
            if (reestrState.Documents)
                DocFilterIsPresent = true;
            bool SubjectFilterIsPresent = false;
            if (ApplicationMode.UseSubject
                && reestrState.Payments)
                SubjectFilterIsPresent = true;
            bool isPointsList = false;
            if (reestrState.View == ReestrType.PlatByDoc)
                isPointsList = true;
            // The menu is emptied and refilled in a fixed order, and a separator goes before a
            // group only when an earlier group was added. Example: in the Orders view with nothing
            // else enabled, the menu holds just the two sort items and no separator. In the debtor
            // view it holds clear, a separator and the due-date item.
            contextMenuReestr.MenuItems.Clear();
            bool NeedSeparator = false;
            #region clear all filters
            if (PaymentFilterIsPresent || SubjectFilterIsPresent || isPointsList)
            {
                if (!contextMenuReestr.MenuItems.Contains(miClearFilter))
                    contextMenuReestr.MenuItems.Add(miClearFilter);
                NeedSeparator = true;
            }
            else
                if (contextMenuReestr.MenuItems.Contains(miClearFilter))
                    contextMenuReestr.MenuItems.Remove(miClearFilter);
            #endregion
            #region for payments
            if (PaymentFilterIsPresent)
            {
                if (NeedSeparator && !contextMenuReestr.MenuItems.Contains(miCmSeparator_PaymentMode))
                    contextMenuReestr.MenuItems.Add(miCmSeparator_PaymentMode);
                if (!contextMenuReestr.MenuItems.Contains(miFilterPlatByDoc))
                {
                    contextMenuReestr.MenuItems.Add(miFilterPlatByDoc);
                    contextMenuReestr.MenuItems.Add(miFilterPlatWithoutDoc);
                }
                // The two items mirror ByDocuments: null leaves both unchecked, true checks the
                // first and false checks the second.
                miFilterPlatByDoc.Checked = reestrState.Filter.ByDocuments ?? false;
                miFilterPlatWithoutDoc.Checked = !reestrState.Filter.ByDocuments ?? false;
                NeedSeparator = true;
            }
            else
            {
                if (contextMenuReestr.MenuItems.Contains(miCmSeparator_PaymentMode))
                    contextMenuReestr.MenuItems.Remove(miCmSeparator_PaymentMode);
                if (contextMenuReestr.MenuItems.Contains(miFilterPlatByDoc))
                {
                    contextMenuReestr.MenuItems.Remove(miFilterPlatByDoc);
                    contextMenuReestr.MenuItems.Remove(miFilterPlatWithoutDoc);
                }
            }
            #endregion
            #region sort for documents
            if (DocFilterIsPresent)
            {
                if (NeedSeparator && !contextMenuReestr.MenuItems.Contains(miCmSeparator_Sort))
                    contextMenuReestr.MenuItems.Add(miCmSeparator_Sort);
                if (!contextMenuReestr.MenuItems.Contains(miSortByCustomer))
                {
                    contextMenuReestr.MenuItems.Add(miSortByCustomer);
                    contextMenuReestr.MenuItems.Add(miSortByNDoc);
                }
                NeedSeparator = true;
            }
            else
            {
                if (contextMenuReestr.MenuItems.Contains(miCmSeparator_Sort))
                    contextMenuReestr.MenuItems.Remove(miCmSeparator_Sort);
                if (contextMenuReestr.MenuItems.Contains(miSortByCustomer))
                {
                    contextMenuReestr.MenuItems.Remove(miSortByCustomer);
                    contextMenuReestr.MenuItems.Remove(miSortByNDoc);
                }
            }
            #endregion
            #region filter by subject for payments
            if (SubjectFilterIsPresent)
            {
                if (NeedSeparator && !contextMenuReestr.MenuItems.Contains(miCmSeparator_Subject))
                    contextMenuReestr.MenuItems.Add(miCmSeparator_Subject);
                if (!contextMenuReestr.MenuItems.Contains(miFilterSubject))
                {
                    contextMenuReestr.MenuItems.Add(miFilterSubject);
                }
                NeedSeparator = true;
            }
            else
            {
                if (contextMenuReestr.MenuItems.Contains(miCmSeparator_Subject))
                    contextMenuReestr.MenuItems.Remove(miCmSeparator_Subject);
                if (contextMenuReestr.MenuItems.Contains(miFilterSubject))
                {
                    contextMenuReestr.MenuItems.Remove(miCmSeparator_Subject);
                    contextMenuReestr.MenuItems.Remove(miFilterSubject);
                }
            }
            #endregion
            #region set filter for d.q.
            if (reestrState.View == ReestrType.PlatByDoc)
            {
                if (NeedSeparator && !contextMenuReestr.MenuItems.Contains(miCmSeparator_SetFilter))
                    contextMenuReestr.MenuItems.Add(miCmSeparator_SetFilter);
                if (!contextMenuReestr.MenuItems.Contains(miFilterPaymentDate))
                {
                    contextMenuReestr.MenuItems.Add(miFilterPaymentDate);
                }
                // Checked while a due date is set.
                miFilterPaymentDate.Checked = reestrState.Filter.DueDate != null;
            }
            else
            {
                if (contextMenuReestr.MenuItems.Contains(miCmSeparator_SetFilter))
                    contextMenuReestr.MenuItems.Remove(miCmSeparator_SetFilter);
                if (contextMenuReestr.MenuItems.Contains(miFilterPaymentDate))
                {
                    contextMenuReestr.MenuItems.Remove(miFilterPaymentDate);
                }
            }
            #endregion
            #endregion

            #region var statusBar.contextMenu
            // The status bar menu is offered only in document views when subjects are in use.
            // Without subjects the default status text is forced back on, so ShowInfo never shows
            // the subject name.
            if (ApplicationMode.UseSubject)
            {
                if (reestrState.Documents)
                    statusBarReestr.ContextMenu = contextMenuStatusBar;
                else
                    statusBarReestr.ContextMenu = null;
            }
            else
            {
                GlobalCache.I.ShowDefaultStatusBar = true;
                statusBarReestr.ContextMenu = null;
            }
            #endregion
        }

        /// <summary>
        /// Writes the status bar line for the selected row. With needGetCurrentRow false it uses
        /// currentRow as already read, which is how UpdateFormByCurrentRow calls it; the status bar
        /// menu passes true. Document views with no row clear the text and return early.
        /// </summary>
        private void ShowInfo(bool needGetCurrentRow)
        {
            // Reselecting the current row makes the grid highlight it after a rebind. The list's
            // position tells whether there is a row: Mono's DataGrid reports row 0 for an empty list.
            if (gridReestr.DataSource is BindingSource list && list.Position != -1)
                gridReestr.Select(list.Position);

            dsOrders.dtOrdersRow selectedOrder = null;
            dsOrders.dtCashRow selectedPayment = null;

            if (reestrState.Orders)
            {
                if (needGetCurrentRow) GetCurrentRow();
                if (currentRow == null)
                {
                    statusBarReestr.Text = string.Empty;
                    return;
                }
                selectedOrder = (dsOrders.dtOrdersRow)currentRow;
            }

            if (reestrState.Payments)
            {
                if (needGetCurrentRow) GetCurrentRow();
                if (currentRow == null)
                {
                    statusBarReestr.Text = string.Empty;
                    return;
                }
                selectedPayment = (dsOrders.dtCashRow)currentRow;
            }

            // The text follows the radio choice. The default shows delivery date and address for
            // orders, saldo for payments and nothing for the order archive; the other choice shows
            // the subject name. The debtor view is left alone so the due-date text from UpdateForm
            // stays, and route points clear the text.
            switch (reestrState.View)
            {
                case ReestrType.Orders:
                    if (GlobalCache.I.ShowDefaultStatusBar)
                        if (selectedOrder.DeliveryAddress == string.Empty)
                            statusBarReestr.Text = selectedOrder.DateDelivery.ToShortDateString() + Translator.GetString("AddressNotSpecified");
                        else
                            statusBarReestr.Text = selectedOrder.DateDelivery.ToShortDateString() + " " + selectedOrder.DeliveryAddress;
                    else
                        statusBarReestr.Text = selectedOrder.NameSubject;
                    break;
                case ReestrType.Payments:
                    if (GlobalCache.I.ShowDefaultStatusBar)
                        statusBarReestr.Text = Translator.GetString("Saldo") + " " + selectedPayment.CurrentSaldo.ToString("C", Translator.Culture);
                    else
                        statusBarReestr.Text = selectedPayment.NameSubject;
                    break;
                case ReestrType.ArcOrders:
                    if (GlobalCache.I.ShowDefaultStatusBar)
                        statusBarReestr.Text = string.Empty;
                    else
                        statusBarReestr.Text = selectedOrder.NameSubject;
                    break;
                case ReestrType.ArcPayments:
                    if (GlobalCache.I.ShowDefaultStatusBar)
                        statusBarReestr.Text = Translator.GetString("Saldo") + " " + selectedPayment.CurrentSaldo.ToString("C", Translator.Culture);
                    else
                        statusBarReestr.Text = selectedPayment.NameSubject;
                    break;
                case ReestrType.PlatByDoc:
                    break;
                default:
                    statusBarReestr.Text = string.Empty;
                    break;
            }
        }

        #region object events

        /// <summary>
        /// The three CurrentChanged handlers run the same per-row refresh when the user moves
        /// through the grid or the list is rebound.
        /// </summary>
        private void dsOrdersBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            UpdateFormByCurrentRow();
        }

        private void dsPaymentsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            UpdateFormByCurrentRow();
        }

        private void dsRoutesBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            UpdateFormByCurrentRow();
        }

        /// <summary>
        /// Order matters: currentRow is read first, and the menu and status bar steps then use it.
        /// </summary>
        private void UpdateFormByCurrentRow()
        {
            GetCurrentRow();
            ChangeEnabledInMainMenu();
            ShowInfo(false);
        }

        private void ChangeEnabledInMainMenu()
        {
            // The list has a row when its position is not -1, the same test ShowInfo uses. Open,
            // Edit, Delete and Copy depend on it.
            bool GridHasItems = gridReestr.DataSource is BindingSource list && list.Position != -1;

            // The "new" item is always available for payments, the debtors' view included. For
            // orders it is off in route mode. Otherwise it follows the view being a document list.
            if (reestrState.Payments || reestrState.PlatByDoc)
                miNew.Enabled = true;       // для платежей новый всегда, независимо от режима программы
            else
                if (ApplicationMode.UseRoute)
                    miNew.Enabled = false;  // для заказов, если это маршрут, новый не нужен
                else
                    miNew.Enabled = reestrState.Documents;  // для заказвов, это не маршрут, новый если заказ или платеж в одном из режимов

            miNew.Text = reestrState.MenuItemNewText;
            miOpen.Enabled = GridHasItems;

            // In route mode only today's payments can be edited, deleted or copied. Otherwise the
            // four document views allow edit, delete and copy whenever a row exists.
            if (ApplicationMode.UseRoute)
            {
                if (reestrState.View == ReestrType.Payments)
                {
                    miEdit.Enabled = GridHasItems;
                    miDelete.Enabled = GridHasItems;
                    miCopy.Enabled = GridHasItems;
                }
                else
                {      // для маршрутов нет работы
                    miEdit.Enabled = false;
                    miDelete.Enabled = false;
                    miCopy.Enabled = false;
                }
            }
            else
            {
                if (reestrState.Documents)
                {
                    miEdit.Enabled = GridHasItems;
                    miDelete.Enabled = GridHasItems;
                }
                else
                {
                    miEdit.Enabled = false;
                    miDelete.Enabled = false;
                }
                miCopy.Enabled = reestrState.Documents && GridHasItems;
            }

            // The route and debtor items are disabled while their own view is shown.
            miReestrRoute.Enabled = reestrState.View != ReestrType.RoutePoints;
            miPlatByDoc.Enabled = reestrState.View != ReestrType.PlatByDoc;
        }

        #region main menu
        /// <summary>
        /// The action center form is created on first use and reused afterwards; it is disposed
        /// when the main form closes.
        /// </summary>
        private void miActionCenter_Click(object sender, EventArgs e)
        {
            if (formActionCenter == null)
                formActionCenter = new FormActionCenter();
            formActionCenter.ShowDialog();
        }
        /// <summary>
        /// New in the debtor view goes down the payment path, so it creates a payment. In the route
        /// view it does nothing.
        /// </summary>
        private void miNew_Click(object sender, EventArgs e)
        {
            if (reestrState.Orders)
            {
                MenuOrderActionClick(DocActions.New);
                return;
            }
            if (reestrState.Payments
                || reestrState.View == ReestrType.PlatByDoc)
            {
                MenuPaymentActionClick(DocActions.New);
                return;
            }
        }

        /// <summary>
        /// Open dispatches by view. Documents open read-only, the debtor view lists the selected
        /// customer's waybills, and route points open the point form.
        /// </summary>
        private void miOpen_Click(object sender, EventArgs e)
        {
            if (reestrState.Orders)
            {
                MenuOrderActionClick(DocActions.Read);
                return;
            }
            if (reestrState.Payments)
            {
                MenuPaymentActionClick(DocActions.Read);
                return;
            }
            if (reestrState.View == ReestrType.PlatByDoc)
            {
                ShowWaybillList();
                return;
            }
            if (reestrState.View == ReestrType.RoutePoints)
            {
                ShowRoutePoint();
                return;
            }
        }

        /// <summary>
        /// Edit compares View exactly, so it acts only on today's orders and payments, never on
        /// archives. Copy below uses the wider checks and works in archives too.
        /// </summary>
        private void miEdit_Click(object sender, EventArgs e)
        {
            if (reestrState.View == ReestrType.Orders)
            {
                MenuOrderActionClick(DocActions.Edit);
                return;
            }
            if (reestrState.View == ReestrType.Payments)
            {
                MenuPaymentActionClick(DocActions.Edit);
                return;
            }
        }

        private void miCopy_Click(object sender, EventArgs e)
        {
            if (reestrState.Orders)
            {
                MenuOrderActionClick(DocActions.Copy);
                return;
            }
            if (reestrState.Payments)
            {
                MenuPaymentActionClick(DocActions.Copy);
                return;
            }
        }

        /// <summary>
        /// Delete also acts only on today's lists, never on archives.
        /// </summary>
        private void miDelete_Click(object sender, EventArgs e)
        {
            if (reestrState.View == ReestrType.Orders
                || reestrState.View == ReestrType.Payments)
                DeleteDocument();
        }

        /// <summary>
        /// Opens an order in FormOrder for the given action. Id 0 stands for a new order; otherwise
        /// the selected row's Id is used, and with no selection nothing happens. Each early return
        /// resets InProgress so the guard does not stay set.
        /// </summary>
        private void MenuOrderActionClick(DocActions menuAction)
        {
            if (InProgress)
                return;

            InProgress = true;

            // In demo mode every action, opening included, is refused once more than five orders
            // exist, that is from the sixth order on.
            if (GlobalCache.I.Demo)
                if (Services.GetCountOrder() > 5)
                {
                    MessageBox.Show("В демонстрационной версии число заказов ограничено.\nОбратитесь к разработчику", "Демо-версия", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    InProgress = false;
                    return;
                }

            int id_ord;

            if (menuAction == DocActions.New)
                id_ord = 0;
            else
            {
                dsOrders.dtOrdersRow selectedOrder = GetSelectedGridRowOrder();
                if (selectedOrder != null)
                    id_ord = selectedOrder.Id;
                else
                {
                    InProgress = false;
                    return;
                }
            }
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            formOrder = new FormOrder();
            // FormOrder_Load runs before ShowDialog so the dialog opens already loaded; the form
            // is disposed right after it closes.
            formOrder.FormOrder_Load(id_ord, null, null, menuAction);
            DialogResult dr = formOrder.ShowDialog();
            formOrder.Dispose();
            // On OK the register switches to today's orders, even when the dialog was started from
            // the archive.
            if (dr == DialogResult.OK) UpdateForm(ReestrType.Orders);
            InProgress = false;
        }

        /// <summary>
        /// The payment counterpart of MenuOrderActionClick, with the same guard and the same demo
        /// cap applied to payments.
        /// </summary>
        private void MenuPaymentActionClick(DocActions menuAction)
        {
            if (InProgress)
                return;

            InProgress = true;

            if (GlobalCache.I.Demo)
                if (Services.GetCountPayment() > 5)
                {
                    MessageBox.Show("В демонстрационной версии число платежей ограничено.\nОбратитесь к разработчику", "Демо-версия", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    InProgress = false;
                    return;
                }

            int id_pay;

            if (menuAction == DocActions.New)
                id_pay = 0;
            else
            {
                GetCurrentRow();
                if (currentRow != null)
                    id_pay = ((dsOrders.dtCashRow)currentRow).Id;
                else
                {
                    InProgress = false;
                    return;
                }
            }

            // A Payment is loaded for the id, 0 for new, before the dialog so its Waybill link can
            // be checked. Linked payments can be opened but not edited or copied here, and the
            // message points to the debtor view.
            Payment payment = new Payment(id_pay);
            if (payment.Waybill != null)
            {
                if (menuAction == DocActions.Edit)
                {
                    MessageBox.Show("Платеж связан с накладной, изменить его можно в режиме \"" + Strings.Debitorka + "\"",
                        Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    InProgress = false;
                    return;
                }
                if (menuAction == DocActions.Copy)
                {
                    MessageBox.Show("Платеж связан с накладной, его копирование невозможно.", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    InProgress = false;
                    return;
                }
            }

            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            formPayment = new FormPayment();
            formPayment.FormPayment_Load(payment, 0, menuAction);
            DialogResult dr = formPayment.ShowDialog();
            formPayment.Dispose();
            // After OK the debtor view stays and is redrawn; from other views the register moves
            // to today's payments.
            if (dr == DialogResult.OK)
            {
                if (reestrState.View == ReestrType.PlatByDoc)
                    UpdateForm(null);
                else
                    UpdateForm(ReestrType.Payments);
            }
            InProgress = false;
        }

        /// <summary>
        /// Toggles between today's orders and the archive; from any other view it goes to today's
        /// orders. The menu text set through MenuItemOrderText names the target.
        /// </summary>
        private void miReestrOrder_Click(object sender, EventArgs e)
        {
            if (reestrState.View == ReestrType.Orders)
                UpdateForm(ReestrType.ArcOrders);
            else
                UpdateForm(ReestrType.Orders);
        }

        private void miReestrPayment_Click(object sender, EventArgs e)
        {
            if (reestrState.View == ReestrType.Payments)
                UpdateForm(ReestrType.ArcPayments);
            else
                UpdateForm(ReestrType.Payments);
        }

        #endregion

        #region argument menu

        /// <summary>
        /// Double-click does what Open does, for the same views.
        /// </summary>
        private void gridReestr_DoubleClick(object sender, EventArgs e)
        {
            if (reestrState.Orders)
            {
                MenuOrderActionClick(DocActions.Read);
                return;
            }
            if (reestrState.Payments)
            {
                MenuPaymentActionClick(DocActions.Read);
                return;
            }
            if (reestrState.View == ReestrType.RoutePoints)
            {
                ShowRoutePoint();
                return;
            }
            if (reestrState.View == ReestrType.PlatByDoc)
            {
                ShowWaybillList();
                return;
            }
        }

        private void miPlatByDoc_Click(object sender, EventArgs e)
        {
            UpdateForm(ReestrType.PlatByDoc);
        }

        private void miReestrRoute_Click(object sender, EventArgs e)
        {
            UpdateForm(ReestrType.RoutePoints);
        }

        /// <summary>
        /// Opens the selected route point in FormRoute. The action stays Undefine unless exact
        /// route execution is on and CanWorkHere refuses, in which case the point opens read-only.
        /// The register is redrawn after the dialog, whatever its result.
        /// </summary>
        private void ShowRoutePoint()
        {
            if (reestrState.View != ReestrType.RoutePoints)
                return;
            dsOrders.dtRouteRow selectedRoute = GetSelectedGridRowRoute();
            if (selectedRoute == null)
                return;

            DocActions routeAction = DocActions.Undefine;

            if (ApplicationMode.ExactRouteExecution) // в этом режиме права на изменение маршрутной точки зависят от предыдущих операций, которые нужно проверить
            {
                if (!CanWorkHere()) // если у нас нет прав на изменение, то мы все равно можем просмотреть точку. Но точку действия не видим.
                    routeAction = DocActions.Read;
            }

            Cursor.Current = Cursors.WaitCursor;
            formRoute = new FormRoute();
            formRoute.FormRoutesLoad(selectedRoute.Id, routeAction);
            formRoute.ShowDialog();
            formRoute.Dispose();
            UpdateForm(null);
        }

        /// <summary>
        /// Проверяет, можно ли работать с текущей маршрутной точкой действия.
        /// Работа запрещена (доступен только просмотр), если предыдущая точка с тем же номером
        /// не закрыта и имеет результат визита "Замена поставщика".
        /// </summary>
        private bool CanWorkHere()
        {
            bool Ok = false;
            // нужно проверить предыдущую маршрутную точку действия с этим же номером
            int currentPosition = dsRoutesBindingSource.Position;
            int id_route = ((dsOrders.dtRouteRow)dsOrders.dtRoute.Rows[currentPosition]).Id;
            RoutePointAction point = new RoutePointAction(id_route, true);
            RoutePointAction previousPoint = new RoutePointAction(id_route, true);
            
            int Nomer = point.Nomer;
            // Number zero marks a directive, which is always allowed.
            if (Nomer == 0)     // это директива, всегда работаем
                return true;

            // находим точку (не директиву) предыдущую с таким же номером
            int i;
            // Walks back from the row above the current one until it finds a row whose number
            // differs, and that row becomes previousPoint. Example: numbers 1, 1, 2, 2 with the
            // current row at position 3 stop at position 1, number 1. If every earlier row shares
            // the number, or the current row is first, i ends at -1.
            for (i = dsRoutesBindingSource.Position - 1; i > -1; i--)
            {
                id_route = ((dsOrders.dtRouteRow)dsOrders.dtRoute.Rows[i]).Id;
                previousPoint = new RoutePointAction(id_route, true);
                if (previousPoint.Nomer != Nomer)
                    break;
            }

            // Work is refused only when an earlier point was found that has a non-zero number, is
            // not closed and has SupplierChange as its visit result. Every other case returns
            // true.
            if (i == -1)        // это нулевая точка действия, всегда работаем
                Ok = true;
            else
                if (previousPoint.Nomer == 0)     // это директива, ее никогда не трогаем, всегда работаем
                    Ok = true;
                else
                    if (previousPoint.Closed)  // предыдущая точка закрыта, работаем
                        Ok = true;
                    else
                        if (!previousPoint.Closed && previousPoint.ResultVisit != PointResult.SupplierChange)
                            Ok = true;          // предыдущая маршрутная точка действия есть, но она не закрыта и имеет результат визита не Замена поставщика

            return Ok;
        }

        /// <summary>
        /// Opens the document list for the selected debtor, passing its Id and Name from the record
        /// along with the current due-date filter, then redraws the register.
        /// </summary>
        private void ShowWaybillList()
        {
            if (reestrState.View != ReestrType.PlatByDoc)
                return;
            SqlCeUpdatableRecord selectedPoint = (SqlCeUpdatableRecord)GetSelectedGridRowPlatByDoc();
            if (selectedPoint == null)
                return;

            FormDocuments formDocuments = new FormDocuments();
            formDocuments.FormDocuments_Load(selectedPoint.GetInt32(selectedPoint.GetOrdinal("Id")),
                selectedPoint.GetString(selectedPoint.GetOrdinal("Name")), reestrState.Filter.DueDate, false);
            formDocuments.ShowDialog();
            formDocuments.Dispose();
            UpdateForm(null);
        }

        /// <summary>
        /// Asks before purging data older than DeleteAfter days, with Cancel as the default button.
        /// DeleteOldData answers null when nothing was found, true on success and false on error,
        /// and each answer gets its own message.
        /// </summary>
        private void miDeleteOldDocuments_Click(object sender, EventArgs e)
        {
            DateTime deleteBy = DateTime.Today.AddDays(-GlobalCache.I.DeleteAfter);
            if (MessageBox.Show("Удалить данные, созданные ранее " + deleteBy.ToString("d") + "?", "Подтверждение", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.OK)
                return;
            bool? ret = Services.DeleteOldData(deleteBy);
            if (ret == null)
                MessageBox.Show("Устаревших данных не найдено", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            else
                if ((bool)ret)
                    MessageBox.Show("Устаревшие данные удалены", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                else
                    MessageBox.Show("Ошибка при удалении устаревших данных", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            UpdateForm(null);
        }
        /// <summary>
        /// Deletes the selected order or payment after checks. Exported documents are refused, a
        /// payment linked to a waybill gets an extra line in the confirmation, and No is the
        /// default answer. The register is redrawn whether the deletion succeeded or not.
        /// </summary>
        private void DeleteDocument()
        {
            ExportStatus status = ExportStatus.NotExported;
            dsOrders.dtOrdersRow ord = null;
            dsOrders.dtCashRow pay = null;
            GetCurrentRow();
            if (currentRow == null)
                return;

            if (reestrState.View == ReestrType.Orders)
            {
                ord = (dsOrders.dtOrdersRow)currentRow;
                status = (ExportStatus)ord.Status;
            }

            if (reestrState.View == ReestrType.Payments)
            {
                pay = (dsOrders.dtCashRow)currentRow;
                status = (ExportStatus)pay.Status;
            }

            if (status == ExportStatus.Exported)
            {
                MessageBox.Show("Документ экспортирован, его удаление запрещено", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            string deleteMessage = string.Empty;
            Payment payment = null;
            Order order = null;
            switch (reestrState.View)
            {
                case ReestrType.Orders:
                    order = new Order(ord.Id, DocActions.Undefine);
                    break;
                case ReestrType.Payments:
                    payment = new Payment(pay.Id);
                    if (payment.Waybill != null)
                        deleteMessage = "Документ создан по накладной\n";
                    break;
            }

            if (MessageBox.Show(deleteMessage + "Удалить документ?", "Подтверждение",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;

            bool Success = false;
            switch (reestrState.View)
            {
                case ReestrType.Orders:
                    Success = order.Delete();
                    break;
                case ReestrType.Payments:
                    Success = payment.Delete();
                    break;
            }

            if (!Success)
                MessageBox.Show("Ошибка при удалении документа", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            UpdateForm(null); 
        }

        private void miSaveOdometer_Click(object sender, EventArgs e)
        {
            FormOdometer formOdometer = new FormOdometer();
            formOdometer.ShowDialog();
            formOdometer.Dispose();
        }

        private void menuItemReports_Click(object sender, EventArgs e)
        {
            FormReports formReport = new FormReports();
            formReport.ShowDialog();
            formReport.Dispose();
        }

        /// <summary>
        /// The shared customer form is loaded and shown but not disposed here; FormReestr_Closing
        /// disposes it.
        /// </summary>
        private void miCustomers_Click(object sender, EventArgs e)
        {
            formCustomers.Customers_Load(true);
            formCustomers.ShowDialog();
        }

        private void miProducts_Click(object sender, EventArgs e)
        {
            formProducts.Products_Load(null);
            formProducts.ShowDialog();
        }

        private void miAbout_Click(object sender, EventArgs e)
        {
            FormAbout formAbout = new FormAbout();
            formAbout.ShowDialog();
            formAbout.Dispose();
        }

        /// <summary>
        /// показывает FormOptions
        /// далее UpdateForm()
        /// </summary>
        private void miOptions_Click(object sender, EventArgs e)
        {
            FormOptions formOptions = new FormOptions();
            formOptions.ShowDialog();
            formOptions.Dispose();
            UpdateForm(null);
        }

        private void miOptionsFTP_Click(object sender, EventArgs e)
        {
            FormSettings settingsFTP = new FormSettings();
            settingsFTP.ShowDialog();
            settingsFTP.Dispose();
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Sorting is set on both document sources at once, so the choice also holds after
        /// switching between orders and payments. The two items act as a radio pair. Sorting by
        /// customer orders rows by name, then by document date.
        /// </summary>
        private void miSortByCustomer_Click(object sender, EventArgs e)
        {
            miSortByCustomer.Checked = true;
            miSortByNDoc.Checked = false;
            dsOrdersBindingSource.Sort = "Name, DateDoc";
            dsPaymentsBindingSource.Sort = "Name, DateDoc";
        }

        private void miSortByNDoc_Click(object sender, EventArgs e)
        {
            miSortByCustomer.Checked = false;
            miSortByNDoc.Checked = true;
            dsOrdersBindingSource.Sort = "NDoc";
            dsPaymentsBindingSource.Sort = "NDoc";
        }

        /// <summary>
        /// Treats the subject items as a radio group that can be cleared. All checks are removed,
        /// then the clicked item is checked unless it was checked before. The item at index 0 is
        /// never left checked, so clicking it clears the subject filter. Example: clicking item 3
        /// sets IdSubject from GetIdByMenuIndex(3), and clicking it again sets -1.
        /// </summary>
        private void itemSubject_Click(object sender, EventArgs e)
        {
            MenuItem subjectItem = (MenuItem)sender;
            int i = miFilterSubject.MenuItems.IndexOf(subjectItem);
            bool StateBeforeClick = subjectItem.Checked;

            foreach (MenuItem mi in miFilterSubject.MenuItems)
                mi.Checked = false;

            if (i != 0) subjectItem.Checked = !StateBeforeClick;

            if (subjectItem.Checked)
                reestrState.Filter.IdSubject = SubjectCollection.GetIdByMenuIndex(i);
            else
                reestrState.Filter.IdSubject = -1;

            UpdateForm(null);
        }

        /// <summary>
        /// Swaps the two radio items, saves the choice in GlobalCache, and redraws the status bar
        /// after reading the current row again.
        /// </summary>
        private void miSBContextMenu_Click(object sender, EventArgs e)
        {
            if (((MenuItem)sender).Checked) return; // выбранный пункт нельзя снять, можно выбрать другой, чтобы сменить на него

            miSBDefaultStatusBar.Checked = !miSBDefaultStatusBar.Checked;
            miSBShowSubject.Checked = !miSBDefaultStatusBar.Checked;
            GlobalCache.I.ShowDefaultStatusBar = miSBDefaultStatusBar.Checked;
            ShowInfo(true);
        }

        /// <summary>
        /// Sets the caption of the default item for the kind of document shown. The menu is
        /// attached only in document views, so one of the two branches always applies.
        /// </summary>
        private void contextMenuStatusBar_Popup(object sender, EventArgs e)
        {
            if (reestrState.Orders)
                miSBDefaultStatusBar.Text = "Адрес доставки";
            else
                if (reestrState.Payments)
                    miSBDefaultStatusBar.Text = "Сальдо";
        }
        #endregion
        #endregion

        #region helper methods

        /// <summary>
        /// Fills currentRow from the binding source of the current view, but only when the grid
        /// reports a current row; otherwise it stays null. The views are exclusive, so at most one
        /// assignment runs.
        /// </summary>
        private void GetCurrentRow()
        {
            currentRow = null;
            if (gridReestr.CurrentRowIndex != -1)
            {
                if (reestrState.Orders)
                    currentRow = GetSelectedGridRowOrder();

                if (reestrState.Payments)
                    currentRow = GetSelectedGridRowPayment();

                if (reestrState.View == ReestrType.RoutePoints)
                    currentRow = GetSelectedGridRowRoute();

                if (reestrState.View == ReestrType.PlatByDoc)
                    currentRow = GetSelectedGridRowPlatByDoc();
            }
        }

        /// <summary>
        /// Returns the record wrapped by the RowView that the debtor list reports as Current.
        /// </summary>
        private object GetSelectedGridRowPlatByDoc()
        {
            // With no current row (an empty debtor list) there is no record.
            SqlCeUpdatableRecord result = null;
            if (dsPlatByDocBindingSource.Current != null)
                result = ((RowView)dsPlatByDocBindingSource.Current).UpdatableRecord;
            return result;
        }

        /// <summary>
        /// Each of these helpers unwraps the DataRowView that its binding source reports as Current
        /// into the typed row, and returns null when there is none.
        /// </summary>
        private dsOrders.dtOrdersRow GetSelectedGridRowOrder()
        {
            dsOrders.dtOrdersRow gotRow = null;
            if (dsOrdersBindingSource.Current != null)
            {
                DataRowView selectedrowView = (DataRowView)dsOrdersBindingSource.Current;
                gotRow = (dsOrders.dtOrdersRow)selectedrowView.Row;
            }
            return gotRow;
        }

        private dsOrders.dtCashRow GetSelectedGridRowPayment()
        {
            dsOrders.dtCashRow gotRow = null;
            if (dsPaymentsBindingSource.Current != null)
            {
                DataRowView selectedrowView = (DataRowView)dsPaymentsBindingSource.Current;
                gotRow = (dsOrders.dtCashRow)selectedrowView.Row;
            }
            return gotRow;
        }

        private dsOrders.dtRouteRow GetSelectedGridRowRoute()
        {
            dsOrders.dtRouteRow gotRow = null;
            if (dsRoutesBindingSource.Current != null)
            {
                DataRowView selectedrowView = (DataRowView)dsRoutesBindingSource.Current;
                gotRow = (dsOrders.dtRouteRow)selectedrowView.Row;
            }
            return gotRow;
        }

        #endregion

        /// <summary>
        /// Asks for confirmation with No as the default, and No cancels the close. On Yes the
        /// shared forms kept for the session are disposed and their fields cleared.
        /// </summary>
        private void FormReestr_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // предложение выхода из системы
            if (MessageBox.Show("Закончить работу?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            statusBarReestr.Text = "Завершение работы...";
            Application.DoEvents();

            if (formCustomers != null)
            {
                formCustomers.Dispose();
                formCustomers = null;
            }
            if (formProducts != null)
            {
                formProducts.Dispose();
                formProducts = null;
            }
            if (formActionCenter != null)
            {
                formActionCenter.Dispose();
                formActionCenter = null;
            }
        }

        /// <summary>
        /// Saves settings after the window has closed: the status bar choice, the check column
        /// width, and the width of every DataGridCustomTextBoxColumn, found by reflection over
        /// private instance fields. Each key is the owner grid's name plus the field name, the same
        /// key CreateGrid reads, so renaming a field loses its saved width.
        /// </summary>
        private void FormReestr_Closed(object sender, EventArgs e)
        {
            Services.SaveAppOptions("ShowDefaultStatusBar", GlobalCache.I.ShowDefaultStatusBar.ToString(), true);
            Services.SaveAppOptions(gridReestr.Name + "dgcsPbdClosed", dgcsPbdClosed.Width.ToString(), true);
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            DataGridCustomTextBoxColumn testType = new DataGridCustomTextBoxColumn();
            Type t = testType.GetType();
            foreach (FieldInfo fi in fields)
            {
                // Only fields of exactly that type match. The check column has another type, which
                // is why its width is saved on its own above.
                if (fi.FieldType.Equals(t))
                {
                    testType = (DataGridCustomTextBoxColumn)fi.GetValue(this);
                    Services.SaveAppOptions(testType.Owner.Name + fi.Name, testType.Width.ToString(), true);
                }
            }
        }

        /// <summary>
        /// With FTP on, the user can fetch files first. If nothing was received, the import goes on
        /// only when the user confirms, with No as the default and an extra line when the server is
        /// busy. After the import dialog, route mode returns to the route view, the subject menu is
        /// rebuilt and the register redrawn.
        /// </summary>
        private void miImport_Click(object sender, EventArgs e)
        {
            // обмен данными
            if (GlobalCache.I.UseFTP)
            {
                if (MessageBox.Show("Получить файлы с FTP-сервера?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    ResultFTPExchange result = ProcessFTPExchange(true, false);
                    if (!result.Received)
                    {
                        string inProgress = string.Empty;
                        if (result.InProgress)
                            inProgress = "На сервере идет обработка, повторите позже.\n";
                        if (MessageBox.Show(inProgress + "Файлы не получены.\nПродолжить импорт?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                            return;
                    }
                }
            }

            // начинаем сеанс импорта
            FormImport formImport = new FormImport();
            formImport.ShowDialog();
            formImport.Dispose();

            if (ApplicationMode.UseRoute)
                reestrState.View = ReestrType.RoutePoints;

            CreateContextMenuForSubject();
            UpdateForm(null);
        }

        private void miExportNotExported_Click(object sender, EventArgs e)
        {
            Export(ExportFilter.NotExported);
        }

        private void miExportToday_Click(object sender, EventArgs e)
        {
            Export(ExportFilter.Today);
        }

        /// <summary>
        /// Exports through Services.Export and reports the count, with a notice when no documents
        /// were found. With FTP on, the user may send the files right away, and a success message
        /// follows only when ProcessFTPExchange reports them sent. ProcessFTPExchange itself shows
        /// the errors.
        /// </summary>
        private void Export(ExportFilter exportFilter)
        {
            Cursor.Current = Cursors.WaitCursor;
            int exportedCount = Services.Export(exportFilter);
            Cursor.Current = Cursors.Default;

            if (exportedCount == 0)
                MessageBox.Show(Translator.GetString("NotFoundDocumentsToExport"), Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            else
            {
                if (!GlobalCache.I.UseFTP)
                    MessageBox.Show(Translator.GetString("CountExportedDocuments") + exportedCount.ToString(),
                        Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                else
                {
                    if (MessageBox.Show(Translator.GetString("CountExportedDocuments") + exportedCount.ToString()
                        + "\nОтправить файлы на FTP-сервер?",
                        Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        Services.WriteFTPLog(Services.LogMsgCategory.Question, "Отправить файлы на FTP-сервер? -> DialogResult.Yes");
                        if (ProcessFTPExchange(false, true).Sended)
                        {
                            Services.WriteFTPLog(Services.LogMsgCategory.Info, "Файлы отправлены");
                            MessageBox.Show("Файлы отправлены", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a full receive-and-send exchange and summarises it. A general line is written when
        /// both directions agree: both done, both failed, or both found nothing. One status line
        /// per direction follows, checked in the order error, not found, server busy, done.
        /// </summary>
        private void miFTPSession_Click(object sender, EventArgs e)
        {
            // обмен
            ResultFTPExchange serverExchangeResult = ProcessFTPExchange(true, true);

            string importStatusMsg = "Импорт: ";
            string exportStatusMsg = "Экспорт: ";
            string msg = string.Empty;

            if (serverExchangeResult.Sended && serverExchangeResult.Received)
            {
                Services.WriteFTPLog(Services.LogMsgCategory.Info, "Обмен данными выполнен успешно");
                msg = "Обмен данными выполнен успешно";
            }
            if (serverExchangeResult.ErrorDuringSend && serverExchangeResult.ErrorDuringReceive)
            {
                Services.WriteFTPLog(Services.LogMsgCategory.Info, "Ошибка при обмене данными");
                msg = "Ошибка при обмене данными";
            }
            if (serverExchangeResult.SendNotFound && serverExchangeResult.ReceiveNotFound)
            {
                Services.WriteFTPLog(Services.LogMsgCategory.Info, "Не найдено файлов обмена");
                msg = "Не найдено файлов обмена";
            }
            if (serverExchangeResult.ErrorDuringReceive) importStatusMsg += "ошибка";
            else if (serverExchangeResult.ReceiveNotFound) importStatusMsg += "файлы не найдены";
            else if (serverExchangeResult.InProgress) importStatusMsg += "сервер обрабатывает файлы, повторите обмен позже";
            else if (serverExchangeResult.Received) importStatusMsg += "файлы получены";
            if (serverExchangeResult.ErrorDuringSend) exportStatusMsg += "ошибка";
            else if (serverExchangeResult.SendNotFound) exportStatusMsg += "файлы не найдены";
            else if (serverExchangeResult.Sended) exportStatusMsg += "файлы отправлены";
            if (importStatusMsg != string.Empty || exportStatusMsg != string.Empty)
                msg += (importStatusMsg + "\n" + exportStatusMsg);

            // When files arrived, the summary doubles as a question about starting the import.
            // Otherwise it is shown with an error icon if either direction failed.
            if (serverExchangeResult.Received)
            {
                if (MessageBox.Show(msg += "\nЗапустить импорт?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    Services.WriteFTPLog(Services.LogMsgCategory.None, "Запускается импорт файлов");
                    FormImport formImport = new FormImport();
                    formImport.ShowDialog();
                    formImport.Dispose();
                    Services.WriteFTPLog(Services.LogMsgCategory.None, "Импорт завершен");
                    return;
                }
            }
            else
            {
                MessageBoxIcon mbicon;
                if (serverExchangeResult.ErrorDuringSend || serverExchangeResult.ErrorDuringReceive)
                    mbicon = MessageBoxIcon.Error;
                else
                    mbicon = MessageBoxIcon.Information;
                MessageBox.Show(msg, Strings.Zenritor, MessageBoxButtons.OK, mbicon, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Алгоритм обмена: при выключенном многопользовательском режиме проверить наличие соединений и закрыть для переподключения,
        /// после чего обработать файлы для отправки, соединиться с сервером и отправить, после чего соединиться (если не требуется переподключиться)
        /// для поиска файлов на сервере, если найдены, то загрузить.
        /// При включении многопользовательского режима соединение есть всегда и нужно только проверить нужно ли перегрузиться (если происходит смена 
        /// сервера ПК, или пользователя при смене аккаунта выделенного (или нет) интернет соединения
        /// </summary>
        /// <param name="_doReceive">Нужно ли получить файлы с сервера</param>
        /// <param name="_doSend">Нужно ли отправлять файлы на сервер</param>
        /// <returns>структура с данными результата</returns>
        private ResultFTPExchange ProcessFTPExchange(bool _doReceive, bool _doSend)
        {
            Services.WriteFTPLog(Services.LogMsgCategory.None, "Начало обмена данными");
            string StatusBarText = statusBarReestr.Text;
            ResultFTPExchange result = new ResultFTPExchange();
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            try
            {
                // Receiving runs first. A failed connection throws at once, while a download error
                // ends the exchange only when no send follows. Busy-server results set InProgress
                // without throwing.
                if (_doReceive)
                {
                    Services.WriteFTPLog(Services.LogMsgCategory.None, "Старт сессии: прием файлов");
                    if (!ConnectSuccess(DirectionType.Import))      // получение файлов с ftp-сервера, соединение с ftp закрываем, т.к. для отправки нужно переподключиться
                    {
                        result.ErrorDuringReceive = true;
                        throw new CommonFTPException(Strings.ConnectionFail);
                    }
                    Services.WriteFTPLog(Services.LogMsgCategory.Info, "Поиск и получение файлов с сервера...");
                    statusBarReestr.Text = "Получение файлов...";
                    Application.DoEvents();
                    switch (FtpServices.GetFiles(statusBarReestr))
                    {
                        case FtpServices.GetFilesResult.NoErrors:
                            Services.WriteFTPLog(Services.LogMsgCategory.None, "Файлы получены");
                            result.Received = true;
                            break;
                        case FtpServices.GetFilesResult.FilesNotFound:
                            Services.WriteFTPLog(Services.LogMsgCategory.Warning, "На сервере не найдены файлы для получения");
                            result.ReceiveNotFound = true;
                            break;
                        case FtpServices.GetFilesResult.AnyError:
                            Services.WriteFTPLog(Services.LogMsgCategory.Error, "Файлы не приняты");
                            result.ErrorDuringReceive = true;
                            if (!_doSend)       // если не будет сессии на отправку, то заканчиваем обмен
                                throw new CommonFTPException("Файлы не приняты");
                            break;
                        case FtpServices.GetFilesResult.InProgressGlobal:
                            Services.WriteFTPLog(Services.LogMsgCategory.Info, "На сервере идет обновление файлов (глобальная блокировка)");
                            result.InProgress = true;
                            break;
                        case FtpServices.GetFilesResult.InProgressLocal:
                            Services.WriteFTPLog(Services.LogMsgCategory.Info, "На сервере идет обновление файлов (локальная блокировка)");
                            result.InProgress = true;
                            break;
                    }
                }

                if (_doSend)
                {
                    Services.WriteFTPLog(Services.LogMsgCategory.Info, "Старт сессии: отправка файлов");
                    // The receive connection is dropped before sending when a reconnect is
                    // required or single-session mode is off, so ConnectSuccess opens a fresh one
                    // for export.
                    if (FTPConfig.NeedReconnectToServer || !GlobalCache.I.SingleFTPSession)
                    {
                        Services.WriteFTPLog(Services.LogMsgCategory.None, "Закрытие подключения (требуется повторное подключение)");
                        FtpServices.InternetCloseHandle();
                    }
                    Services.WriteFTPLog(Services.LogMsgCategory.Info, "Поиск файлов для отправки");
                    statusBarReestr.Text = "Поиск файлов для отправки...";
                    Application.DoEvents();
                    // Nothing to send is not an error: SendNotFound is set and no connection is
                    // opened.
                    if (!FtpServices.FindFilesToSend())
                    {
                        Services.WriteFTPLog(Services.LogMsgCategory.Warning, "Файлы для отправки не найдены");
                        result.SendNotFound = true;
                    }
                    else
                    {
                        Services.WriteFTPLog(Services.LogMsgCategory.None, "Файлы для отправки найдены, отправляем...");
                        if (!ConnectSuccess(DirectionType.Export))  // на отправку файлов соединяемся заново
                        {
                            result.ErrorDuringSend = true;
                            throw new CommonFTPException(Strings.ConnectionFail);
                        }
                        // файлы найдены - начинаем отправку
                        Services.WriteFTPLog(Services.LogMsgCategory.Info, "Отправка файлов");
                        statusBarReestr.Text = "Отправка файлов...";
                        Application.DoEvents();
                        if (!FtpServices.SendFiles())
                        {
                            Services.WriteFTPLog(Services.LogMsgCategory.Error, "Ошибка при отправке файлов");
                            result.ErrorDuringSend = true;
                            if (!_doReceive)       // если не будет сессии на прием, то заканчиваем обмен
                                throw new CommonFTPException("Отправка файлов не выполнена");
                        }
                        else
                        {
                            Services.WriteFTPLog(Services.LogMsgCategory.None, "Файлы отправлены");
                            result.Sended = true;
                        }
                    }
                }
                // Returning inside try still runs finally, which releases the connection, restores
                // the status bar text saved at the start, and saves the FTP log.
                return result;
            }
            catch (Exception ex)
            {
                // An exception (an FTP one, or an IO or network error) that happened before either
                // direction set its own error flag marks both directions as failed. Callers then
                // never read the result as a partial success.
                if (!result.ErrorDuringSend && !result.ErrorDuringReceive)
                {
                    result.ErrorDuringSend = true;
                    result.ErrorDuringReceive = true;
                }
                Services.WriteFTPLog(Services.LogMsgCategory.Exception, ex.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
                // An empty exception message is logged but not shown to the user.
                if (ex.Message != string.Empty)
                    MessageBox.Show(ex.Message, Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Services.WriteFTPLog(Services.LogMsgCategory.None, "Закрытие всех подключений");
                FtpServices.ConnMgrReleaseConnection();
                Cursor.Current = Cursors.Default;
                statusBarReestr.Text = StatusBarText;
                Services.SaveFTPLog();
                Application.DoEvents();
            }
            // Reached only after an exception was caught.
            return result;
        }

        /// <summary>
        /// Connects in two stages, internet first and then the FTP server, and skips a stage that
        /// is already connected. The first failure is logged and returns false; ProcessFTPExchange
        /// then sets an error flag and throws.
        /// </summary>
        private bool ConnectSuccess(DirectionType directionTransfer)
        {
            if (!FtpServices.AlreadyConnectedToInternet())
            {
                Services.WriteFTPLog(Services.LogMsgCategory.None, "Нет подключения к интернет: попытка соединения...");
                statusBarReestr.Text = "Соединение с интернет...";
                Application.DoEvents();
                if (!FtpServices.ConnectToInternet())
                {
                    Services.WriteFTPLog(Services.LogMsgCategory.Error, "Не удалось выйти в интернет");
                    return false;
                }
                Services.WriteFTPLog(Services.LogMsgCategory.None, "Подключение к интернет установлено");
            }
            if (!FtpServices.AlreadyConnectedToFTP())
            {
                Services.WriteFTPLog(Services.LogMsgCategory.None, "Нет соединения с ftp-сервером: попытка соединения...");
                statusBarReestr.Text = "Соединение с сервером...";
                Application.DoEvents();
                if (!FtpServices.ConnectToFTP(directionTransfer, FTPMode.NotSelected))
                {
                    Services.WriteFTPLog(Services.LogMsgCategory.Error, "Не удалось соединиться с сервером");
                    return false;
                }
                Services.WriteFTPLog(Services.LogMsgCategory.None, "Соединение с сервером установлено");
            }
            return true;
        }

        /// <summary>
        /// Disposes the notification that raised the event once its balloon is no longer visible.
        /// </summary>
        private void surveyNotif_BalloonChanged(object sender, BalloonChangedEventArgs e)
        {
            if (!e.Visible)
                ((Notification)sender).Dispose();
        }

        #region filter
        /// <summary>
        /// Shared by the set-filter and due-date items. The filter form from GlobalCache is loaded
        /// with the current date and returns the chosen one in Tag. The register is redrawn only on
        /// OK with a different date, where null also counts as a date.
        /// </summary>
        private void miSetFilter_Click(object sender, EventArgs e)
        {
            GlobalCache.I.FormFilterDebtor.FormFilter_Load(reestrState.Filter.DueDate);
            GlobalCache.I.FormFilterDebtor.ShowDialog();
            if (GlobalCache.I.FormFilterDebtor.DialogResult == DialogResult.OK)
                if (reestrState.Filter.DueDate != (DateTime?)GlobalCache.I.FormFilterDebtor.Tag)
                {
                    reestrState.Filter.DueDate = (DateTime?)GlobalCache.I.FormFilterDebtor.Tag;
                    NeedRefresh.ReestrDebtor = true;
                    UpdateForm(null);
                }
        }

        /// <summary>
        /// Clears every filter and unchecks all filter items, including the subject items, then
        /// redraws.
        /// </summary>
        private void miClearFilter_Click(object sender, EventArgs e)
        {
            reestrState.Filter.Clear();
            miFilterPlatByDoc.Checked = false;
            miFilterPlatWithoutDoc.Checked = false;
            foreach (MenuItem mi in miFilterSubject.MenuItems)
                mi.Checked = false;
            UpdateForm(null);
        }

        /// <summary>
        /// The two payment-mode items are mutually exclusive but can both be off. Checking one
        /// unchecks the other and sets ByDocuments; unchecking it sets null.
        /// </summary>
        private void miFilterPlatByDoc_Click(object sender, EventArgs e)
        {
            //контекстное меню документов
            miFilterPlatByDoc.Checked = !miFilterPlatByDoc.Checked;
            if (miFilterPlatByDoc.Checked)
            {
                miFilterPlatWithoutDoc.Checked = false;
                reestrState.Filter.ByDocuments = true;
            }
            else
                reestrState.Filter.ByDocuments = null;
            UpdateForm(null);
        }

        private void miFilterPlatWithoutDoc_Click(object sender, EventArgs e)
        {
            //контекстное меню документов
            miFilterPlatWithoutDoc.Checked = !miFilterPlatWithoutDoc.Checked;
            if (miFilterPlatWithoutDoc.Checked)
            {
                miFilterPlatByDoc.Checked = false;
                reestrState.Filter.ByDocuments = false;
            }
            else
                reestrState.Filter.ByDocuments = null;
            UpdateForm(null);
        }
        #endregion

        private void gridReestr_MouseDown(object sender, MouseEventArgs e)
        {
            DataGrid.HitTestInfo hti = gridReestr.HitTest(e.X, e.Y);
        }

    }

}
