/*
 * A Windows Forms screen lists one customer's documents in a grid, shows details of the selected
 * row in a panel below, and lets the user record or delete payments. FormDocuments_Load sets the
 * customer and the initial date filter, then UpdateForm builds a DocumentsResultSet from the
 * private Filter and binds its view to the grid through bsDocumentsBindingSource. Filter setters
 * mark the filter dirty only when a value really changes, so UpdateForm re-queries only on first
 * load or after a filter change and otherwise just rebinds and refreshes. Moving the current row
 * raises CurrentChanged, which refills the detail labels through the DocBindingSourceHelper
 * wrapper. Pay and delete actions save the binding position, change data through Business objects,
 * and call UpdateForm, which restores that position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SollaVan.DataSource;

namespace SollaVan.UI
{
    /// <summary>
    /// Data flows one way: Filter state to DocumentsResultSet to binding source to grid, with the
    /// detail panel driven by the binding source's current item.
    /// </summary>
    public class FormDocuments : System.Windows.Forms.Form
    {
        #region Controls
        private System.ComponentModel.IContainer components;

        private MainMenu mmDocuments;

        private MenuItem miAction;
        private MenuItem miClose;
        /// <summary>
        /// Replaced with a new instance on each reload in UpdateForm; its ResultSetView is what the
        /// grid shows.
        /// </summary>
        private DocumentsResultSet rsDocuments;
        /// <summary>
        /// Reads the fields of the binding source's current item (Id, sums, note, date) for the
        /// detail panel and the payment actions.
        /// </summary>
        private DocBindingSourceHelper docBindingHelper;
        private MenuItem miPay;
        private MenuItem miPayAll;
        private MenuItem menuItem1;
        private MenuItem miDeletePlat;
        private Panel panelDetail;
        private DataGrid gridDocuments;
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDocNDoc = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDocDateDoc = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsExpiredDays = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDocSumma = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDocSummaOst = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDocSummaCash = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridTableStyle dgtsDoc = new DataGridTableStyle();


        private Label labelSrokOpl;
        private Label labelSummaReturn;
        private Label label3;
        private Label labelSummaOpl;
        private Label label2;
        private Label labelNote;
        private Label labelSummaSaldo;
        private Label label5;
        private ContextMenu contextMenuFilter;
        private MenuItem miPayToday;
        private MenuItem miCM1;
        private MenuItem miFilterSubject;
        private System.Windows.Forms.BindingSource bsDocumentsBindingSource;
        private MenuItem miDueDate;
        private MenuItem miClearFilter;
        private MenuItem miCM2;
        /// <summary>
        /// Created on first single-document payment and reused for later ones; disposed and cleared
        /// when this form closes.
        /// </summary>
        private FormPayment formPayment;
        #endregion
        /// <summary>
        /// Customer whose documents are queried; set in FormDocuments_Load and passed to each new
        /// DocumentsResultSet.
        /// </summary>
        private int CurrentIdCustomer = 0;
        private System.DateTime? _currentDueDate = null;
        private string _currentFilterString = String.Empty;
        /// <summary>
        /// When true, the whole Action menu is disabled, so pay and delete cannot be reached from
        /// the main menu.
        /// </summary>
        private bool readOnly = false;
        /// <summary>
        /// Static, so the count is shared by every instance of this form. It tracks repeated pay
        /// clicks on the same fully paid document, so the "already paid" message appears only from
        /// the second click on.
        /// </summary>
        static class ClickCounter
        {
            public static int Id = -1;
            public static short Counter;
        }
        /// <summary>
        /// Фильтр для БД при загрузке данных
        /// </summary>
        private class Filter
        {
            /// <summary>
            /// Any value of zero or below is stored as -1, the "no subject" marker, so 0 and -5
            /// both mean no subject filter and do not count as a change from -1.
            /// </summary>
            public int IdSubject
            {
                get { return _idSubject; }
                set
                {
                    if (value <= 0)
                        value = -1;
                    if (value != _idSubject)
                    {
                        _filterIsApply = false;
                        _idSubject = value;
                    }
                }
            }
            public System.DateTime? DueDate
            {
                get { return _dueDate; }
                set
                {
                    // A change between null and a value, or between two different dates, counts
                    // as a change. Setting the same value does not force a reload.
                    if (_dueDate != value)
                    {
                        _filterIsApply = false;
                        _dueDate = value;
                    }
                }
            }

            private bool _payTodayOnly;
            /// <summary>
            /// Marks the filter dirty only when the flag actually flips.
            /// </summary>
            public bool PayTodayOnly
            {
                get { return _payTodayOnly; }
                set
                {
                    if (_payTodayOnly != value)
                    {
                        _filterIsApply = false;
                        _payTodayOnly = value;
                    }
                }
            }

            /// <summary>
            /// Starts true, but the constructor calls Clear, which sets it false, so a new Filter
            /// always forces the first UpdateForm to query.
            /// </summary>
            private bool _filterIsApply = true;
            /// <summary>
            /// Флаг необходимости переустановки фильтра данных
            /// </summary>
            public bool FilterIsApply
            {
                get { return _filterIsApply; }
                set { _filterIsApply = value; }
            }

            private int _idSubject = -1;
            private System.DateTime? _dueDate = null;
            /// <summary>
            /// Clear runs here, leaving the filter empty but marked as needing a reload.
            /// </summary>
            public Filter()
            {
                this.Clear();
            }
            /// <summary>
            /// Sets _payTodayOnly directly instead of through its setter; the dirty flag is already
            /// forced false on the first line, so a reload still follows.
            /// </summary>
            public void Clear()
            {
                _filterIsApply = false;
                this.ClearIdSubject();
                this.DueDate = null;
                _payTodayOnly = false;
            }
            /// <summary>
            /// Unlike the IdSubject setter, this marks the filter dirty even when no subject was
            /// set, so any caller of it forces a re-query on the next UpdateForm.
            /// </summary>
            public void ClearIdSubject()
            {
                _filterIsApply = false;
                _idSubject = -1;
            }
            /// <summary>
            /// True only when no subject, no due date and no pay-today flag are set; UpdateForm
            /// uses it to decide whether the window title gets square brackets.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (_idSubject != -1)
                        return false;
                    if (this.DueDate.HasValue)
                        return false;
                    if (_payTodayOnly)
                        return false;
                    return true;
                }
            }
        }
        /// <summary>
        /// Single filter instance for the form's lifetime; its dirty flag is the only thing that
        /// makes UpdateForm build a new result set.
        /// </summary>
        Filter filter = new Filter();

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes designer components; formPayment is disposed separately in
        /// FormDocuments_Closed.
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
        /// Designer layout: Action menu items and Close in the main menu, the filter items as the
        /// grid's context menu, and the grid bound to bsDocumentsBindingSource, whose
        /// CurrentChanged drives the detail panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDocuments));
            this.mmDocuments = new System.Windows.Forms.MainMenu();
            this.miAction = new System.Windows.Forms.MenuItem();
            this.miPay = new System.Windows.Forms.MenuItem();
            this.miPayAll = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miDeletePlat = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.panelDetail = new System.Windows.Forms.Panel();
            this.labelSummaSaldo = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelNote = new System.Windows.Forms.Label();
            this.labelSummaReturn = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelSummaOpl = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelSrokOpl = new System.Windows.Forms.Label();
            this.bsDocumentsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.gridDocuments = new System.Windows.Forms.DataGrid();
            this.contextMenuFilter = new System.Windows.Forms.ContextMenu();
            this.miPayToday = new System.Windows.Forms.MenuItem();
            this.miDueDate = new System.Windows.Forms.MenuItem();
            this.miCM1 = new System.Windows.Forms.MenuItem();
            this.miFilterSubject = new System.Windows.Forms.MenuItem();
            this.miClearFilter = new System.Windows.Forms.MenuItem();
            this.miCM2 = new System.Windows.Forms.MenuItem();
            this.panelDetail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsDocumentsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // mmDocuments
            // 
            this.mmDocuments.MenuItems.Add(this.miAction);
            this.mmDocuments.MenuItems.Add(this.miClose);
            // 
            // miAction
            // 
            this.miAction.MenuItems.Add(this.miPay);
            this.miAction.MenuItems.Add(this.miPayAll);
            this.miAction.MenuItems.Add(this.menuItem1);
            this.miAction.MenuItems.Add(this.miDeletePlat);
            resources.ApplyResources(this.miAction, "miAction");
            // 
            // miPay
            // 
            resources.ApplyResources(this.miPay, "miPay");
            this.miPay.Click += new System.EventHandler(this.miPay_Click);
            // 
            // miPayAll
            // 
            resources.ApplyResources(this.miPayAll, "miPayAll");
            this.miPayAll.Click += new System.EventHandler(this.miPayAll_Click);
            // 
            // menuItem1
            // 
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // miDeletePlat
            // 
            resources.ApplyResources(this.miDeletePlat, "miDeletePlat");
            this.miDeletePlat.Click += new System.EventHandler(this.miDeletePlat_Click);
            // 
            // miClose
            // 
            resources.ApplyResources(this.miClose, "miClose");
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // panelDetail
            // 
            this.panelDetail.Controls.Add(this.labelSummaSaldo);
            this.panelDetail.Controls.Add(this.label5);
            this.panelDetail.Controls.Add(this.labelNote);
            this.panelDetail.Controls.Add(this.labelSummaReturn);
            this.panelDetail.Controls.Add(this.label3);
            this.panelDetail.Controls.Add(this.labelSummaOpl);
            this.panelDetail.Controls.Add(this.label2);
            this.panelDetail.Controls.Add(this.labelSrokOpl);
            resources.ApplyResources(this.panelDetail, "panelDetail");
            this.panelDetail.Name = "panelDetail";
            // 
            // labelSummaSaldo
            // 
            resources.ApplyResources(this.labelSummaSaldo, "labelSummaSaldo");
            this.labelSummaSaldo.Name = "labelSummaSaldo";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // labelNote
            // 
            resources.ApplyResources(this.labelNote, "labelNote");
            this.labelNote.Name = "labelNote";
            // 
            // labelSummaReturn
            // 
            resources.ApplyResources(this.labelSummaReturn, "labelSummaReturn");
            this.labelSummaReturn.Name = "labelSummaReturn";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // labelSummaOpl
            // 
            resources.ApplyResources(this.labelSummaOpl, "labelSummaOpl");
            this.labelSummaOpl.Name = "labelSummaOpl";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // labelSrokOpl
            // 
            resources.ApplyResources(this.labelSrokOpl, "labelSrokOpl");
            this.labelSrokOpl.Name = "labelSrokOpl";
            // 
            // bsDocumentsBindingSource
            // 
            this.bsDocumentsBindingSource.CurrentChanged += new System.EventHandler(this.bsDocumentsBindingSource_CurrentChanged);
            // 
            // gridDocuments
            // 
            this.gridDocuments.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
            this.gridDocuments.ContextMenu = this.contextMenuFilter;
            this.gridDocuments.DataSource = this.bsDocumentsBindingSource;
            resources.ApplyResources(this.gridDocuments, "gridDocuments");
            this.gridDocuments.Name = "gridDocuments";
            this.gridDocuments.RowHeadersVisible = false;
            // 
            // contextMenuFilter
            // 
            this.contextMenuFilter.MenuItems.Add(this.miClearFilter);
            this.contextMenuFilter.MenuItems.Add(this.miCM2);
            this.contextMenuFilter.MenuItems.Add(this.miPayToday);
            this.contextMenuFilter.MenuItems.Add(this.miDueDate);
            this.contextMenuFilter.MenuItems.Add(this.miCM1);
            this.contextMenuFilter.MenuItems.Add(this.miFilterSubject);
            // 
            // miPayToday
            // 
            resources.ApplyResources(this.miPayToday, "miPayToday");
            this.miPayToday.Click += new System.EventHandler(this.miPayToday_Click);
            // 
            // miDueDate
            // 
            resources.ApplyResources(this.miDueDate, "miDueDate");
            this.miDueDate.Click += new System.EventHandler(this.miDueDate_Click);
            // 
            // miCM1
            // 
            resources.ApplyResources(this.miCM1, "miCM1");
            // 
            // miFilterSubject
            // 
            resources.ApplyResources(this.miFilterSubject, "miFilterSubject");
            // 
            // miClearFilter
            // 
            resources.ApplyResources(this.miClearFilter, "miClearFilter");
            this.miClearFilter.Click += new System.EventHandler(this.miClearFilter_Click);
            // 
            // miCM2
            // 
            resources.ApplyResources(this.miCM2, "miCM2");
            // 
            // FormDocuments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.gridDocuments);
            this.Controls.Add(this.panelDetail);
            this.Menu = this.mmDocuments;
            this.Name = "FormDocuments";
            this.Closed += new System.EventHandler(this.FormDocuments_Closed);
            this.Activated += new System.EventHandler(this.FormDocuments_Activated);
            this.panelDetail.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bsDocumentsBindingSource)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Column styles are built in code after InitializeComponent, so gridDocuments.Width
        /// already reflects the applied resources when widths are computed.
        /// </summary>
        public FormDocuments()
        {
            this.InitializeComponent();
            
            #region Grid Style Init
            this.dgcsDocNDoc.Owner = this.gridDocuments;
            this.dgcsDocNDoc.HeaderText = Resources.Strings.No;
            this.dgcsDocNDoc.MappingName = "NDoc";
            this.dgcsDocNDoc.ReadOnly = true;
            this.dgcsDocNDoc.Alignment = HorizontalAlignment.Right;
            // Width comes from a saved user option keyed by grid name plus mapping name, falling
            // back to a percentage of the grid width; the percentage is divided by 100.0 so the
            // product is not truncated to zero by integer division.
            this.dgcsDocNDoc.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsDocNDoc.MappingName, (int)(gridDocuments.Width * (Business.GlobalCache.cpcNODOCWIDTH / 100.0)));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsDocNDoc);

            this.dgcsDocDateDoc.Owner = this.gridDocuments;
            this.dgcsDocDateDoc.HeaderText = "Дата документа";
            this.dgcsDocDateDoc.MappingName = "DateDoc";
            this.dgcsDocDateDoc.ReadOnly = true;
            this.dgcsDocDateDoc.Alignment = HorizontalAlignment.Center;
            this.dgcsDocDateDoc.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsDocDateDoc.MappingName, (int)(gridDocuments.Width * (Business.GlobalCache.cpcDATEWIDTH / 100.0)));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsDocDateDoc);

            this.dgcsExpiredDays.Owner = this.gridDocuments;
            this.dgcsExpiredDays.HeaderText = "Дней пр.";
            this.dgcsExpiredDays.MappingName = "Expired";
            this.dgcsExpiredDays.ReadOnly = true;
            this.dgcsExpiredDays.Alignment = HorizontalAlignment.Right;
            // Fixed 16% fallback: a 240-pixel grid gives (int)(240 * 0.16) = 38 pixels.
            this.dgcsExpiredDays.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsExpiredDays.MappingName, (int)(gridDocuments.Width * 0.16));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsExpiredDays);

            this.dgcsDocSummaOst.Owner = this.gridDocuments;
            this.dgcsDocSummaOst.HeaderText = "К оплате";
            this.dgcsDocSummaOst.MappingName = "SummaOst";
            this.dgcsDocSummaOst.ReadOnly = true;
            this.dgcsDocSummaOst.Alignment = HorizontalAlignment.Right;
            this.dgcsDocSummaOst.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsDocSummaOst.MappingName, (int)(gridDocuments.Width * (Business.GlobalCache.cpcSUMMAWIDTH / 100.0)));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsDocSummaOst);

            this.dgcsDocSummaCash.Owner = this.gridDocuments;
            this.dgcsDocSummaCash.HeaderText = "Получено";
            this.dgcsDocSummaCash.MappingName = "SummaCash";
            this.dgcsDocSummaCash.ReadOnly = true;
            this.dgcsDocSummaCash.Alignment = HorizontalAlignment.Right;
            this.dgcsDocSummaCash.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsDocSummaCash.MappingName, (int)(gridDocuments.Width * (Business.GlobalCache.cpcSUMMAWIDTH / 100.0)));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsDocSummaCash);

            this.dgcsDocSumma.Owner = this.gridDocuments;
            this.dgcsDocSumma.HeaderText = Resources.Strings.Summa;
            this.dgcsDocSumma.MappingName = "Summa";
            this.dgcsDocSumma.ReadOnly = true;
            this.dgcsDocSumma.Alignment = HorizontalAlignment.Right;
            this.dgcsDocSumma.Width = Business.Services.GetUserGridOptions(this.gridDocuments.Name + this.dgcsDocSumma.MappingName, (int)(gridDocuments.Width * (Business.GlobalCache.cpcSUMMAWIDTH / 100.0)));
            this.dgtsDoc.GridColumnStyles.Add(this.dgcsDocSumma);

            // Mono's BindingSource names its list after the item type.
            this.dgtsDoc.MappingName = typeof(System.Data.SqlServerCe.RowView).Name;
            // Columns appear in the order they were added above, not the order the fields are
            // declared.
            this.gridDocuments.TableStyles.Add(this.dgtsDoc);
            #endregion

            // Инициализация обертки для источника данных документов
            this.docBindingHelper = new DocBindingSourceHelper(this.bsDocumentsBindingSource);

        }

        /// <summary>
        /// Binding position saved by the pay and delete actions; UpdateForm applies it once after
        /// rebinding and resets it to -1.
        /// </summary>
        private int Position = -1;

        /// <summary>
        /// Загрузка формы. Запуск метода отображения данных
        /// </summary>
        /// <param name="idCust"></param>
        /// <param name="customerName"></param>
        public void FormDocuments_Load(int idCust, string customerName, DateTime? dueDate, bool ReadOnly)
        {
            // The wait cursor is switched back to default in FormDocuments_Activated when the form
            // is shown.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            System.Windows.Forms.Application.DoEvents();

            this.CurrentIdCustomer = idCust;
            // A null name triggers a Customer lookup by id; an empty string is kept and used as
            // the title.
            if (customerName == null)
            {
                Business.Customer cust = new Business.Customer(idCust);
                customerName = cust.Name;
            }
            this.Text = customerName;
            // The setter marks the filter dirty only if this date differs from the one kept by the
            // previous load.
            this.filter.DueDate = dueDate;
            this.readOnly = ReadOnly;
            // Disables the Action menu itself, covering pay, pay all and delete payment together.
            miAction.Enabled = !this.readOnly;
            // Mono's DataGrid sets no current cell before its window exists.
            this.gridDocuments.Handle.ToString();

            // Must run before UpdateForm: it clears the subject filter, which always marks the
            // filter dirty, so every load re-queries the data.
            this.UpdateContextMenu();
            this.UpdateForm();
        }

        /// <summary>
        /// обновить отображаемую информацию по контрагенту
        /// </summary>
        private void UpdateForm()
        {
            // Binding is suspended while the data source may be replaced, so the grid does not
            // redraw against a half-updated list.
            this.SuspendLayout();
            this.bsDocumentsBindingSource.SuspendBinding();

            // A payment or deletion does not mark the filter dirty, so after those actions this
            // block is skipped and the existing result set is only rebound and refreshed.
            if (this.bsDocumentsBindingSource.DataSource == null || !this.filter.FilterIsApply)
            {
                // List change events are muted while the new view is attached, then reset in one
                // step by ResetBindings.
                this.bsDocumentsBindingSource.RaiseListChangedEvents = false;
                //основной вид таблицы
                this.rsDocuments = new DocumentsResultSet(this.CurrentIdCustomer, filter.DueDate, filter.PayTodayOnly, filter.IdSubject);
                this._currentDueDate = filter.DueDate;
                //Данные
                Business.Services.SetGridList(this.gridDocuments, this.bsDocumentsBindingSource, this.rsDocuments.ResultSetView);
                this.bsDocumentsBindingSource.RaiseListChangedEvents = true;
                this.bsDocumentsBindingSource.ResetBindings(true);
                // Marks the current filter as applied so later calls without a filter change skip
                // the query.
                this.filter.FilterIsApply = true;
            }

            if (!filter.DueDate.HasValue)
            {
                miDueDate.Checked = false;
            }
            else
            {
                miDueDate.Checked = true;
            }

            // Trim removes every leading and trailing bracket; a customer name that itself starts
            // with "[" is taken as already marked and is not wrapped again.
            if (filter.IsEmpty)
            {
                this.Text = this.Text.Trim("[]".ToCharArray());
            }
            else
            {
                if (!this.Text.StartsWith("["))
                    this.Text = "[" + this.Text + "]";
            }

            //обновим биндинг
            this.bsDocumentsBindingSource.ResumeBinding();
            //устанавливаем ранее сохраненную позицию 
            if (this.Position != -1)
            {
                // Set after ResumeBinding so the position applies to the rebound list; it is
                // cleared so later filter-only refreshes do not jump back to this row.
                this.bsDocumentsBindingSource.Position = this.Position;
                this.Position = -1;
            }

            this.ResumeLayout();
            this.gridDocuments.Refresh();
        }

        private void miClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Rebuilds the subject submenu from Business.SubjectCollection and shows or hides it with
        /// its separator depending on ApplicationMode.UseSubject.
        /// </summary>
        private void UpdateContextMenu()
        {
            // Any earlier subject choice is dropped because the submenu items are rebuilt and none
            // is checked.
            this.filter.ClearIdSubject();

            // Фильтр по подразделениям
            if (Business.ApplicationMode.UseSubject)
            {
                Business.SubjectCollection.CreateContextMenu(this.miFilterSubject);
                // An empty subject list leaves the submenu out of the context menu entirely.
                if (this.miFilterSubject.MenuItems.Count > 0)
                {
                    foreach (MenuItem m in this.miFilterSubject.MenuItems)
                    {
                        m.Click += new EventHandler(itemSubject_Click);
                    }
                    // The designer already adds both items, so they are re-added only after an
                    // earlier call with UseSubject off removed them.
                    if (!this.contextMenuFilter.MenuItems.Contains(this.miFilterSubject))
                    {
                        this.contextMenuFilter.MenuItems.Add(this.miCM1);
                        this.contextMenuFilter.MenuItems.Add(this.miFilterSubject);
                    }
                }
            }
            else
            {
                if (this.contextMenuFilter.MenuItems.Contains(this.miFilterSubject))
                {
                    this.contextMenuFilter.MenuItems.Remove(this.miCM1);
                    this.contextMenuFilter.MenuItems.Remove(this.miFilterSubject);
                }
            }

            // Resets the shared flag so other code can tell this menu is current.
            Business.NeedRefresh.ContextMenu_FormDocuments = false;
        }

        /// <summary>
        /// Fills the detail panel from the current row, formatting sums as currency in the current
        /// culture and describing the due date relative to today.
        /// </summary>
        private void ShowInfoByCurrentRow()
        {
            // No current row, such as an empty filtered list: all detail labels are blanked,
            // except that an active pay-today filter is explained in the date label.
            if (this.gridDocuments.CurrentRowIndex == -1)
            {
                this.labelSummaOpl.Text = string.Empty;
                this.labelSummaReturn.Text = string.Empty;
                this.labelSummaSaldo.Text = string.Empty;
                this.labelNote.Text = string.Empty;
                if (this.miPayToday.Checked)
                    this.labelSrokOpl.Text = "Установлен фильтр \"Оплата сегодня\"";
                else
                    this.labelSrokOpl.Text = string.Empty;
                return;
            }
            // The grid can report a row while the binding source has no current item yet; nothing
            // is shown in that case.
            if (this.bsDocumentsBindingSource.Current == null) return;


            this.labelSummaOpl.Text = this.docBindingHelper.SummaOpl.ToString("C");
            this.labelSummaReturn.Text = this.docBindingHelper.SummaReturn.ToString("C");
            this.labelSummaSaldo.Text = this.docBindingHelper.SummaSaldo.ToString("C");
            this.labelNote.Text = this.docBindingHelper.Note;

            DateTime curDate = this.docBindingHelper.SrokOpl;
            // Whole days between the stored date and today's date; negative means the date is in
            // the past.
            int daysDifference = curDate.Subtract(System.DateTime.Now.Date).Days;
            #region Корректировка строки Срок оплаты
            // Picks the day-word ending by the last digit, with 11 to 19 forced to the plural: 21
            // gives 1 (" день"), 23 gives 3 (" дня"), 12 gives 0 (" дней") because its tens digit
            // is 1.
            int lastDigit = (Math.Abs(daysDifference) % 100 / 10 == 1) ? 0 : Math.Abs(daysDifference) % 10;
            string suffix;
            switch (lastDigit)
            {
                case 1:
                    suffix = " день";
                    break;
                case 2:
                case 3:
                case 4:
                    suffix = " дня";
                    break;
                default:
                    suffix = " дней";
                    break;
            }
            // Past dates are shown in coral, today and future dates in the normal text colour.
            if (daysDifference < 0)
                this.labelSrokOpl.ForeColor = Color.Coral;
            else
                this.labelSrokOpl.ForeColor = System.Drawing.SystemColors.ControlText;
            // Values from -2 to 2 get fixed phrases; for example -1 reads "expired yesterday" and
            // 0 "expires today".
            switch (daysDifference)
            {
                case -1:
                    this.labelSrokOpl.Text = "Срок оплаты истек вчера";
                    break;
                case -2:
                    this.labelSrokOpl.Text = "Срок оплаты истек позавчера";
                    break;
                case 0:
                    this.labelSrokOpl.Text = "Срок оплаты истекает сегодня";
                    break;
                case 1:
                    this.labelSrokOpl.Text = "Срок оплаты истекает завтра";
                    break;
                case 2:
                    this.labelSrokOpl.Text = "Срок оплаты истекает послезавтра";
                    break;
                default:
                    // Older dates show days with the computed ending plus the date, for example
                    // -12 gives "12 дней назад" with the date in brackets; dates more than two
                    // days ahead show only the date and do not use the suffix.
                    if (daysDifference < 0)
                    {
                        daysDifference = Math.Abs(daysDifference);
                        this.labelSrokOpl.Text =
                        "Срок оплаты истек " + daysDifference.ToString() + suffix + " назад (" + curDate.ToShortDateString() + ")";
                    }
                    else
                        this.labelSrokOpl.Text = "Срок оплаты " + curDate.ToShortDateString();
                    break;
            }
            #endregion

        }
        #endregion Methods

        #region Events
        /// <summary>
        /// Выбор филиала для фильтрации документов в гриде
        /// </summary>
        private void itemSubject_Click(object sender, EventArgs e)
        {
            // Shared handler for every subject submenu item; the clicked item's index is mapped
            // back to a subject id.
            MenuItem mItem = (MenuItem)sender;
            
            int index = this.miFilterSubject.MenuItems.IndexOf(mItem);
            bool saveState = mItem.Checked;
            //сброс всех пометок меню
            foreach (MenuItem m in this.miFilterSubject.MenuItems)
            {
                m.Checked = false;
            }
            
            // Item 0 is never checked: clicking it only clears all marks, so the subject filter is
            // removed.
            if (index != 0)
                mItem.Checked = !saveState;

            // Clicking an already checked item unchecks it and clears the filter, so each item
            // toggles.
            if (mItem.Checked)
            {
                int idSubject = Business.SubjectCollection.GetIdByMenuIndex(index);
                // An id of zero or below from the lookup also clears the filter rather than
                // filtering by it.
                if (idSubject > 0)
                {
                    this.filter.IdSubject = idSubject;
                }
                else
                    this.filter.ClearIdSubject();
            }
            else
                this.filter.ClearIdSubject();

            // ClearIdSubject always marks the filter dirty, so even unchecking with no subject set
            // re-queries.
            this.UpdateForm();
        }

        private void miPay_Click(object sender, EventArgs e)
        {
            MenuPayActionClick(false);
        }

        private void miPayAll_Click(object sender, System.EventArgs e)
        {
            MenuPayActionClick(true);
        }

        /// <summary>
        /// PayAll creates a full payment straight from the Waybill; otherwise the payment dialog
        /// lets the user enter the payment.
        /// </summary>
        private void MenuPayActionClick(bool PayAll)
        {
            // Saved before the null check, so if there is no current item the value stays pending
            // and is applied by the next UpdateForm.
            this.Position = this.bsDocumentsBindingSource.Position;

            // The Waybill is reloaded by id, so its amount reflects current data rather than the
            // grid row.
            if (this.bsDocumentsBindingSource.Current == null) return;
            //создаем событие оплаты входящего документа
            Business.Waybill wb;
            wb = new Business.Waybill(this.docBindingHelper.Id);

            // Nothing is left to pay: the first click on such a document is silent, a repeat click
            // on the same document shows a message.
            if (wb.SummaToOpl == 0)
            {
                // Example: clicking document 7 sets Id to 7 and Counter to 0, silent; a second
                // click raises Counter to 1 and shows the message; clicking document 8 resets to
                // 0.
                if (ClickCounter.Id == wb.idDoc)
                    ClickCounter.Counter++;
                else
                {
                    ClickCounter.Id = wb.idDoc;
                    ClickCounter.Counter = 0;
                }
                if (ClickCounter.Counter > 0)
                    System.Windows.Forms.MessageBox.Show("Документ уже полностью оплачен", Resources.Strings.Zenritor, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }
            if (PayAll)
            {
                Business.Payment payment = new Business.Payment(wb);
                payment.Create();
            }
            else
            {
                // The dialog is reused across payments and loaded with the Waybill before each
                // modal show.
                if (formPayment == null)
                    formPayment = new FormPayment();
                formPayment.FormPayment_Load(wb);
                formPayment.ShowDialog();
            }

            // Reached only after a payment attempt; the early return above skips the refresh.
            this.UpdateForm();
        }

        /// <summary>
        /// Deletes payments on the current document after checking there is received cash, that the
        /// Waybill allows deletion, and that the user confirms.
        /// </summary>
        private void miDeletePlat_Click(object sender, System.EventArgs e)
        {
            if (this.bsDocumentsBindingSource.Current == null) return;
            // Saved after the null check, unlike the pay action, so a missing row leaves no
            // pending position.
            this.Position = this.bsDocumentsBindingSource.Position;
            // A zero or negative received sum means there is nothing to delete; this exits
            // silently but the position saved above is still applied at the next UpdateForm.
            if (this.docBindingHelper.SummaCash <= 0) return;

            Business.Waybill wb;
            wb = new Business.Waybill(this.docBindingHelper.Id);
            if (!wb.DeletePaymentsAllow())
            {
                System.Windows.Forms.MessageBox.Show("Удаление платежа невозможно - он уже экспортирован, либо перемещен в архив", Resources.Strings.Zenritor, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }
            // The default button is No, so pressing Enter cancels the deletion.
            if (System.Windows.Forms.MessageBox.Show("Удалить оплату по документу?", Resources.Strings.Zenritor, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No) return;

            // The grid is only rebound, not re-queried, since the filter is unchanged.
            wb.DeletePayment();
            this.UpdateForm();
        }
        /// <summary>
        /// Restores the default cursor after the wait cursor set in FormDocuments_Load.
        /// </summary>
        private void FormDocuments_Activated(object sender, System.EventArgs e)
        {
            Cursor.Current = System.Windows.Forms.Cursors.Default;
            Application.DoEvents();
        }

        /// <summary>
        /// Releases the cached payment dialog so a later payment creates a fresh one.
        /// </summary>
        private void FormDocuments_Closed(object sender, System.EventArgs e)
        {
            if (this.formPayment != null)
            {
                this.formPayment.Dispose();
                this.formPayment = null;
            }
        }

        /// <summary>
        /// Обновление панели при переключении записи в гриде
        /// </summary>
        private void bsDocumentsBindingSource_CurrentChanged(object sender, System.EventArgs e)
        {
            this.ShowInfoByCurrentRow();
        }

        /// <summary>
        /// Пункт контекстного меню - сброс фильтра данных
        /// </summary>
        private void miClearFilter_Click(object sender, System.EventArgs e)
        {
            // Сбрасываем пункты всехфильтров данных
            // Филиал
            foreach (MenuItem m in this.miFilterSubject.MenuItems)
            {
                // Menu checks are cleared by hand because filter.Clear only changes the filter
                // state, not the menu items.
                m.Checked = false;
            }
            // Оплата сегодня
            this.miPayToday.Checked = false;
            // Пункты паралельно
            this.miDueDate.Checked = false;

            // Clear always marks the filter dirty, so UpdateForm reloads the unfiltered list.
            this.filter.Clear();
            this.UpdateForm();
        }

        /// <summary>
        /// Фильтр данных по оплате сегодня
        /// </summary>
        private void miPayToday_Click(object sender, System.EventArgs e)
        {
            // The menu check is the source of truth; the filter copies it, so the two never
            // disagree.
            this.miPayToday.Checked = !this.miPayToday.Checked;
            this.filter.PayTodayOnly = this.miPayToday.Checked;
            this.UpdateForm();
        }

        /// <summary>
        /// Фильтр по данным на дату
        /// </summary>
        private void miDueDate_Click(object sender, System.EventArgs e)
        {

            // Uses the shared debtor filter dialog from GlobalCache, primed with the current date,
            // which may be null.
            Business.GlobalCache.I.FormFilterDebtor.FormFilter_Load(filter.DueDate);
            Business.GlobalCache.I.FormFilterDebtor.ShowDialog();
            if (Business.GlobalCache.I.FormFilterDebtor.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // The dialog returns its choice in Tag; a null Tag means no date, so the date
                // filter is removed.
                System.DateTime? newDate = (System.DateTime?)(Business.GlobalCache.I.FormFilterDebtor.Tag);
                // сравнение с учетом nullable
                if (newDate != filter.DueDate)
                {
                    // фильтр меняем только в том случае,
                    // если значения не совпадают
                    this.filter.DueDate = newDate;
                }
                // Runs on every OK, including when the date is unchanged; then the filter stays
                // applied and the grid is only rebound.
                this.UpdateForm();
            }
        }
        #endregion Events

    }
}
