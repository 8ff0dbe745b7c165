/*
 * Shows one stop of a route (customer, address, odometer readings, visit result and a "work done"
 * box) with two more tabs listing the stop's orders and payments. The caller constructs the form,
 * then calls FormRoutesLoad before showing it. FormRoutesLoad loads the RoutePointAction and
 * Customer, InitForm fills the controls once while suspendEvents is raised, and UpdateForm
 * recomputes sums, captions and enabled states. UpdateForm runs again after every action that can
 * change documents. Order, payment and debt actions open modal dialogs, guarded by InProgress and
 * by saving and restoring the tab buttons' Enabled values, and set NeedRefresh.ReestrRoutes when
 * data may have changed. Closing reads the odometer boxes back and saves the stop.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlServerCe;
using SollaVan.Business;
using SollaVan.Resources;

namespace SollaVan.UI
{
    /// <summary>
    /// Holds a 240x268 layout for a small screen. All state for the stop lives in pointAction; the
    /// form only reads it for display and writes user choices back into it.
    /// </summary>
    public class FormRoute : Form
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Container passed to both BindingSources in InitializeComponent, so disposing it in
        /// Dispose also disposes those two sources.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mmRoute;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.TabControl tabControlRoute;
        private System.Windows.Forms.TabPage tabPageCommon;
        private System.Windows.Forms.Label labelSummaPlatByDoc;
        private System.Windows.Forms.Label labelSummaPayment;
        private System.Windows.Forms.Label labelSummaOrder;
        private System.Windows.Forms.ComboBox comboRejection;
        private System.Windows.Forms.Button btnMakePlatByDoc;
        private System.Windows.Forms.Button btnMakePayment;
        private System.Windows.Forms.Button btnMakeOrder;
        private System.Windows.Forms.TextBox tbFinish;
        private System.Windows.Forms.TextBox tbStart;
        private System.Windows.Forms.Label labelOdometerCaption;
        private System.Windows.Forms.Label labelAddress;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelCustomer;
        private System.Windows.Forms.TabPage tabPageOrder;
        private System.Windows.Forms.Button btnOrderDelete;
        private System.Windows.Forms.Button btnOrderEdit;
        private System.Windows.Forms.Button btnOrderNew;
        private System.Windows.Forms.DataGrid gridRouteOrder;
        private System.Windows.Forms.CheckBox cbWorkDone;
        private System.Windows.Forms.BindingSource bsRoutePointOrder;
        private System.Windows.Forms.TabPage tabPagePayment;
        private System.Windows.Forms.Button btnPaymentDelete;
        private System.Windows.Forms.Button btnPaymentEdit;
        private System.Windows.Forms.Button btnPaymentNew;
        private System.Windows.Forms.DataGrid gridRoutePayment;
        private System.Windows.Forms.BindingSource bsRoutePointPayment;
        private Microsoft.WindowsCE.Forms.InputPanel sipRoute;
        private System.Windows.Forms.Label lDebug;

        /// <summary>
        /// The controls are released by base.Dispose through the form's Controls collection; only
        /// the component container needs disposing here.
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
        /// Designer layout and event wiring. cbWorkDone has AutoCheck off, so a click does not
        /// toggle it; cbWorkDone_Click decides the checked state itself. Each grid is bound to its
        /// own BindingSource, and the sources' CurrentChanged handlers keep the tab buttons in step
        /// with the selected row. The order source has AllowNew off.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mmRoute = new System.Windows.Forms.MainMenu();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.tabControlRoute = new System.Windows.Forms.TabControl();
            this.tabPageCommon = new System.Windows.Forms.TabPage();
            this.lDebug = new System.Windows.Forms.Label();
            this.labelSummaPlatByDoc = new System.Windows.Forms.Label();
            this.labelSummaPayment = new System.Windows.Forms.Label();
            this.labelSummaOrder = new System.Windows.Forms.Label();
            this.comboRejection = new System.Windows.Forms.ComboBox();
            this.btnMakePlatByDoc = new System.Windows.Forms.Button();
            this.btnMakePayment = new System.Windows.Forms.Button();
            this.btnMakeOrder = new System.Windows.Forms.Button();
            this.tbFinish = new System.Windows.Forms.TextBox();
            this.tbStart = new System.Windows.Forms.TextBox();
            this.labelOdometerCaption = new System.Windows.Forms.Label();
            this.labelAddress = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelCustomer = new System.Windows.Forms.Label();
            this.cbWorkDone = new System.Windows.Forms.CheckBox();
            this.tabPageOrder = new System.Windows.Forms.TabPage();
            this.btnOrderDelete = new System.Windows.Forms.Button();
            this.btnOrderEdit = new System.Windows.Forms.Button();
            this.btnOrderNew = new System.Windows.Forms.Button();
            this.bsRoutePointOrder = new System.Windows.Forms.BindingSource(this.components);
            this.gridRouteOrder = new System.Windows.Forms.DataGrid();
            this.tabPagePayment = new System.Windows.Forms.TabPage();
            this.btnPaymentDelete = new System.Windows.Forms.Button();
            this.btnPaymentEdit = new System.Windows.Forms.Button();
            this.btnPaymentNew = new System.Windows.Forms.Button();
            this.bsRoutePointPayment = new System.Windows.Forms.BindingSource(this.components);
            this.gridRoutePayment = new System.Windows.Forms.DataGrid();
            this.sipRoute = new Microsoft.WindowsCE.Forms.InputPanel();
            this.tabControlRoute.SuspendLayout();
            this.tabPageCommon.SuspendLayout();
            this.tabPageOrder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsRoutePointOrder)).BeginInit();
            this.tabPagePayment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsRoutePointPayment)).BeginInit();
            this.SuspendLayout();
            // 
            // mmRoute
            // 
            this.mmRoute.MenuItems.Add(this.miClose);
            // 
            // miClose
            // 
            this.miClose.Text = "Закрыть";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // tabControlRoute
            // 
            this.tabControlRoute.Controls.Add(this.tabPageCommon);
            this.tabControlRoute.Controls.Add(this.tabPageOrder);
            this.tabControlRoute.Controls.Add(this.tabPagePayment);
            this.tabControlRoute.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlRoute.Location = new System.Drawing.Point(0, 0);
            this.tabControlRoute.Name = "tabControlRoute";
            this.tabControlRoute.SelectedIndex = 0;
            this.tabControlRoute.Size = new System.Drawing.Size(240, 268);
            this.tabControlRoute.TabIndex = 36;
            // 
            // tabPageCommon
            // 
            this.tabPageCommon.Controls.Add(this.lDebug);
            this.tabPageCommon.Controls.Add(this.labelSummaPlatByDoc);
            this.tabPageCommon.Controls.Add(this.labelSummaPayment);
            this.tabPageCommon.Controls.Add(this.labelSummaOrder);
            this.tabPageCommon.Controls.Add(this.comboRejection);
            this.tabPageCommon.Controls.Add(this.btnMakePlatByDoc);
            this.tabPageCommon.Controls.Add(this.btnMakePayment);
            this.tabPageCommon.Controls.Add(this.btnMakeOrder);
            this.tabPageCommon.Controls.Add(this.tbFinish);
            this.tabPageCommon.Controls.Add(this.tbStart);
            this.tabPageCommon.Controls.Add(this.labelOdometerCaption);
            this.tabPageCommon.Controls.Add(this.labelAddress);
            this.tabPageCommon.Controls.Add(this.label3);
            this.tabPageCommon.Controls.Add(this.labelCustomer);
            this.tabPageCommon.Controls.Add(this.cbWorkDone);
            this.tabPageCommon.Location = new System.Drawing.Point(0, 0);
            this.tabPageCommon.Name = "tabPageCommon";
            this.tabPageCommon.Size = new System.Drawing.Size(240, 245);
            this.tabPageCommon.Text = "Точка";
            // 
            // lDebug
            // 
            this.lDebug.Location = new System.Drawing.Point(170, 211);
            this.lDebug.Name = "lDebug";
            this.lDebug.Size = new System.Drawing.Size(67, 23);
            // 
            // labelSummaPlatByDoc
            // 
            this.labelSummaPlatByDoc.Location = new System.Drawing.Point(146, 157);
            this.labelSummaPlatByDoc.Name = "labelSummaPlatByDoc";
            this.labelSummaPlatByDoc.Size = new System.Drawing.Size(85, 20);
            this.labelSummaPlatByDoc.Text = "Summa";
            this.labelSummaPlatByDoc.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSummaPayment
            // 
            this.labelSummaPayment.Location = new System.Drawing.Point(146, 131);
            this.labelSummaPayment.Name = "labelSummaPayment";
            this.labelSummaPayment.Size = new System.Drawing.Size(85, 20);
            this.labelSummaPayment.Text = "Summa";
            this.labelSummaPayment.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSummaOrder
            // 
            this.labelSummaOrder.Location = new System.Drawing.Point(146, 105);
            this.labelSummaOrder.Name = "labelSummaOrder";
            this.labelSummaOrder.Size = new System.Drawing.Size(85, 20);
            this.labelSummaOrder.Text = "Summa";
            this.labelSummaOrder.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboRejection
            // 
            this.comboRejection.Location = new System.Drawing.Point(7, 183);
            this.comboRejection.Name = "comboRejection";
            this.comboRejection.Size = new System.Drawing.Size(224, 22);
            this.comboRejection.TabIndex = 38;
            this.comboRejection.SelectedIndexChanged += new System.EventHandler(this.comboRejection_SelectedIndexChanged);
            // 
            // btnMakePlatByDoc
            // 
            this.btnMakePlatByDoc.Location = new System.Drawing.Point(7, 157);
            this.btnMakePlatByDoc.Name = "btnMakePlatByDoc";
            this.btnMakePlatByDoc.Size = new System.Drawing.Size(133, 22);
            this.btnMakePlatByDoc.TabIndex = 37;
            this.btnMakePlatByDoc.Text = "Отгрузки";
            this.btnMakePlatByDoc.Click += new System.EventHandler(this.btnMakePlatByDoc_Click);
            // 
            // btnMakePayment
            // 
            this.btnMakePayment.Location = new System.Drawing.Point(7, 131);
            this.btnMakePayment.Name = "btnMakePayment";
            this.btnMakePayment.Size = new System.Drawing.Size(133, 22);
            this.btnMakePayment.TabIndex = 36;
            this.btnMakePayment.Text = "Новый платеж";
            this.btnMakePayment.Click += new System.EventHandler(this.btnMakePayment_Click);
            // 
            // btnMakeOrder
            // 
            this.btnMakeOrder.Location = new System.Drawing.Point(7, 105);
            this.btnMakeOrder.Name = "btnMakeOrder";
            this.btnMakeOrder.Size = new System.Drawing.Size(133, 22);
            this.btnMakeOrder.TabIndex = 35;
            this.btnMakeOrder.Text = "Новый заказ";
            this.btnMakeOrder.Click += new System.EventHandler(this.btnMakeOrder_Click);
            // 
            // tbFinish
            // 
            this.tbFinish.Location = new System.Drawing.Point(167, 77);
            this.tbFinish.Name = "tbFinish";
            this.tbFinish.Size = new System.Drawing.Size(66, 21);
            this.tbFinish.TabIndex = 29;
            this.tbFinish.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbFinish_KeyDown);
            this.tbFinish.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbFinish_KeyPress);
            // 
            // tbStart
            // 
            this.tbStart.Location = new System.Drawing.Point(89, 77);
            this.tbStart.Name = "tbStart";
            this.tbStart.Size = new System.Drawing.Size(66, 21);
            this.tbStart.TabIndex = 28;
            this.tbStart.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbStart_KeyDown);
            this.tbStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbStart_KeyPress);
            // 
            // labelOdometerCaption
            // 
            this.labelOdometerCaption.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelOdometerCaption.Location = new System.Drawing.Point(7, 78);
            this.labelOdometerCaption.Name = "labelOdometerCaption";
            this.labelOdometerCaption.Size = new System.Drawing.Size(77, 20);
            this.labelOdometerCaption.Text = "Спидометр";
            // 
            // labelAddress
            // 
            this.labelAddress.Location = new System.Drawing.Point(7, 44);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(224, 30);
            this.labelAddress.Text = "Адрес";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(7, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(213, 20);
            this.label3.Text = "Адрес:";
            // 
            // labelCustomer
            // 
            this.labelCustomer.Location = new System.Drawing.Point(7, 4);
            this.labelCustomer.Name = "labelCustomer";
            this.labelCustomer.Size = new System.Drawing.Size(224, 20);
            this.labelCustomer.Text = "Клиент";
            // 
            // cbWorkDone
            // 
            this.cbWorkDone.AutoCheck = false;
            this.cbWorkDone.Location = new System.Drawing.Point(7, 211);
            this.cbWorkDone.Name = "cbWorkDone";
            this.cbWorkDone.Size = new System.Drawing.Size(157, 20);
            this.cbWorkDone.TabIndex = 56;
            this.cbWorkDone.Text = "Работа завершена";
            this.cbWorkDone.Click += new System.EventHandler(this.cbWorkDone_Click);
            // 
            // tabPageOrder
            // 
            this.tabPageOrder.Controls.Add(this.btnOrderDelete);
            this.tabPageOrder.Controls.Add(this.btnOrderEdit);
            this.tabPageOrder.Controls.Add(this.btnOrderNew);
            this.tabPageOrder.Controls.Add(this.gridRouteOrder);
            this.tabPageOrder.Location = new System.Drawing.Point(0, 0);
            this.tabPageOrder.Name = "tabPageOrder";
            this.tabPageOrder.Size = new System.Drawing.Size(240, 245);
            this.tabPageOrder.Text = "Заказы";
            // 
            // btnOrderDelete
            // 
            this.btnOrderDelete.Location = new System.Drawing.Point(163, 219);
            this.btnOrderDelete.Name = "btnOrderDelete";
            this.btnOrderDelete.Size = new System.Drawing.Size(70, 22);
            this.btnOrderDelete.TabIndex = 3;
            this.btnOrderDelete.Text = "Удалить";
            this.btnOrderDelete.Click += new System.EventHandler(this.btnOrderDelete_Click);
            // 
            // btnOrderEdit
            // 
            this.btnOrderEdit.Location = new System.Drawing.Point(85, 219);
            this.btnOrderEdit.Name = "btnOrderEdit";
            this.btnOrderEdit.Size = new System.Drawing.Size(72, 22);
            this.btnOrderEdit.TabIndex = 2;
            this.btnOrderEdit.Text = "Изменить";
            this.btnOrderEdit.Click += new System.EventHandler(this.btnOrderEdit_Click);
            // 
            // btnOrderNew
            // 
            this.btnOrderNew.Location = new System.Drawing.Point(7, 219);
            this.btnOrderNew.Name = "btnOrderNew";
            this.btnOrderNew.Size = new System.Drawing.Size(72, 22);
            this.btnOrderNew.TabIndex = 1;
            this.btnOrderNew.Text = "Новый";
            this.btnOrderNew.Click += new System.EventHandler(this.btnOrderNew_Click);
            // 
            // bsRoutePointOrder
            // 
            this.bsRoutePointOrder.AllowNew = false;
            this.bsRoutePointOrder.CurrentChanged += new System.EventHandler(this.bsRoutePointOrder_CurrentChanged);
            // 
            // gridRouteOrder
            // 
            this.gridRouteOrder.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.gridRouteOrder.DataSource = this.bsRoutePointOrder;
            this.gridRouteOrder.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridRouteOrder.Location = new System.Drawing.Point(0, 0);
            this.gridRouteOrder.Name = "gridRouteOrder";
            this.gridRouteOrder.RowHeadersVisible = false;
            this.gridRouteOrder.Size = new System.Drawing.Size(240, 213);
            this.gridRouteOrder.TabIndex = 0;
            this.gridRouteOrder.DoubleClick += new System.EventHandler(this.gridRouteOrder_DoubleClick);
            // 
            // tabPagePayment
            // 
            this.tabPagePayment.Controls.Add(this.btnPaymentDelete);
            this.tabPagePayment.Controls.Add(this.btnPaymentEdit);
            this.tabPagePayment.Controls.Add(this.btnPaymentNew);
            this.tabPagePayment.Controls.Add(this.gridRoutePayment);
            this.tabPagePayment.Location = new System.Drawing.Point(0, 0);
            this.tabPagePayment.Name = "tabPagePayment";
            this.tabPagePayment.Size = new System.Drawing.Size(240, 245);
            this.tabPagePayment.Text = "Платежи";
            // 
            // btnPaymentDelete
            // 
            this.btnPaymentDelete.Location = new System.Drawing.Point(163, 219);
            this.btnPaymentDelete.Name = "btnPaymentDelete";
            this.btnPaymentDelete.Size = new System.Drawing.Size(70, 22);
            this.btnPaymentDelete.TabIndex = 6;
            this.btnPaymentDelete.Text = "Удалить";
            this.btnPaymentDelete.Click += new System.EventHandler(this.btnPaymentDelete_Click);
            // 
            // btnPaymentEdit
            // 
            this.btnPaymentEdit.Location = new System.Drawing.Point(85, 219);
            this.btnPaymentEdit.Name = "btnPaymentEdit";
            this.btnPaymentEdit.Size = new System.Drawing.Size(72, 22);
            this.btnPaymentEdit.TabIndex = 5;
            this.btnPaymentEdit.Text = "Изменить";
            this.btnPaymentEdit.Click += new System.EventHandler(this.btnPaymentEdit_Click);
            // 
            // btnPaymentNew
            // 
            this.btnPaymentNew.Location = new System.Drawing.Point(7, 219);
            this.btnPaymentNew.Name = "btnPaymentNew";
            this.btnPaymentNew.Size = new System.Drawing.Size(72, 22);
            this.btnPaymentNew.TabIndex = 4;
            this.btnPaymentNew.Text = "Новый";
            this.btnPaymentNew.Click += new System.EventHandler(this.btnPaymentNew_Click);
            // 
            // bsRoutePointPayment
            // 
            this.bsRoutePointPayment.CurrentChanged += new System.EventHandler(this.bsRoutePointPayment_CurrentChanged);
            // 
            // gridRoutePayment
            // 
            this.gridRoutePayment.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.gridRoutePayment.DataSource = this.bsRoutePointPayment;
            this.gridRoutePayment.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridRoutePayment.Location = new System.Drawing.Point(0, 0);
            this.gridRoutePayment.Name = "gridRoutePayment";
            this.gridRoutePayment.RowHeadersVisible = false;
            this.gridRoutePayment.Size = new System.Drawing.Size(240, 213);
            this.gridRoutePayment.TabIndex = 0;
            this.gridRoutePayment.DoubleClick += new System.EventHandler(this.gridRoutePayment_DoubleClick);
            // 
            // FormRoute
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControlRoute);
            this.Menu = this.mmRoute;
            this.Name = "FormRoute";
            this.Text = "Точка маршрута";
            this.Load += new System.EventHandler(this.FormRoutes_Load);
            this.Closed += new System.EventHandler(this.FormRoute_Closed);
            this.Activated += new System.EventHandler(this.FormRoute_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormRoute_Closing);
            this.tabControlRoute.ResumeLayout(false);
            this.tabPageCommon.ResumeLayout(false);
            this.tabPageOrder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bsRoutePointOrder)).EndInit();
            this.tabPagePayment.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bsRoutePointPayment)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The stop being shown. Every sum, count, permission flag and odometer value comes from
        /// it, and FormRoute_Closing saves it.
        /// </summary>
        private RoutePointAction pointAction;
        /// <summary>
        /// Loaded from the stop's SalesPoint.IdCustomer. Its name is shown on the first tab and
        /// passed on to FormOrder and FormDocuments.
        /// </summary>
        private Customer customer;
        /// <summary>
        /// One-shot prompt flags for cbWorkDone_Click. showDontSetResultInfo starts true, so the
        /// "change result?" question is asked at most once per form. showSetResultInfo starts false
        /// and flips on each qualifying click, so the "result required" message appears on every
        /// second such click.
        /// </summary>
        private bool showSetResultInfo = false, showDontSetResultInfo = true;
        /// <summary>
        /// Set on KeyDown so the KeyPress that follows for Backspace is let through by the digit
        /// filter. Without it that key would be swallowed and a digit field could not be edited.
        /// The flag is cleared by that one KeyPress; Delete raises none, so it does not set it.
        /// </summary>
        private bool backspaceOrDeleteChar; // нажата ли клавиша Backspace при вводе данных в поля с ограничениями. Без этого нельзя использовать эту клавишу, т.к. срабатывает KeyPress (Delete его не вызывает).    

        /// <summary>
        /// True only when FormRoutesLoad receives DocActions.Read. It disables every editing
        /// control, but not the debt button.
        /// </summary>
        private bool readOnly; // режим работы: чтение данных
        /// <summary>
        /// Set by the first UpdateForm in read mode. From then on UpdateForm and both SetEnabled
        /// methods return at once, because nothing can change.
        /// </summary>
        private bool updated;  // форма уже обновлена в режиме чтения
        /// <summary>
        /// InProgress stops a second order or payment action from starting while one is running.
        /// throwInvalidEnabledSequence is raised by NotEnabledInOrderPage and cleared by
        /// RestoreEnabledInOrderPage, so two disables in a row without a restore throw.
        /// </summary>
        private bool InProgress, throwInvalidEnabledSequence;
        /// <summary>
        /// Enabled values saved by NotEnabledIn*Page and written back by RestoreEnabledIn*Page
        /// around a modal action.
        /// </summary>
        private bool btnOrderNewEnabled, btnOrderEditEnabled, btnOrderDeleteEnabled, btnPaymentNewEnabled, btnPaymentEditEnabled, btnPaymentDeleteEnabled;

        #region Создание формы
        /// <summary>
        /// Starts true so SelectedIndexChanged raised while the combo is being bound in InitForm
        /// does not write to pointAction. It is false only after InitForm ends.
        /// </summary>
        private bool suspendEvents = true;
        /// <summary>
        /// Column styles for the two grids. Each maps a column of the RowView list by MappingName,
        /// and all are read-only.
        /// </summary>
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsOrderNomer = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsOrderSumma = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsDateDelivery = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsOrderPrim = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridTableStyle dgtsRouteOrder = new DataGridTableStyle();

        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsPaymentNomer = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridCustomColumns.DataGridCustomTextBoxColumn dgcsPaymentSumma = new DataGridCustomColumns.DataGridCustomTextBoxColumn();
        private DataGridTableStyle dgtsRoutePayment = new DataGridTableStyle();

        /// <summary>
        /// Column widths come from Services.GetUserGridOptions, keyed by grid name plus column
        /// name, with a default used when no user setting is stored. Most defaults are a percentage
        /// of the grid width: with a 240-pixel grid and a percentage of 25, the default would be
        /// 240 * 0.25 = 60 pixels.
        /// </summary>
        public FormRoute()
        {
            InitializeComponent();

            this.dgcsOrderNomer.Owner = this.gridRouteOrder; this.dgcsOrderNomer.HeaderText = SollaVan.Business.Translator.GetString("No");
            this.dgcsOrderNomer.MappingName = "NDoc"; this.dgcsOrderNomer.ReadOnly = true;
            // Unlike the other columns, the order number's default width is a fixed 40 pixels
            // rather than a share of the grid.
            this.dgcsOrderNomer.Width = Services.GetUserGridOptions(this.gridRouteOrder.Name + "dgcsNomer", 40);
            dgtsRouteOrder.GridColumnStyles.Add(this.dgcsOrderNomer);

            this.dgcsOrderSumma.Owner = this.gridRouteOrder; this.dgcsOrderSumma.HeaderText = SollaVan.Business.Translator.GetString("Summa");
            // A null sum is displayed as GlobalCache.cZERO instead of a blank.
            this.dgcsOrderSumma.MappingName = "Summa"; this.dgcsOrderSumma.ReadOnly = true; this.dgcsOrderSumma.NullText = GlobalCache.cZERO;
            this.dgcsOrderSumma.Alignment = System.Windows.Forms.HorizontalAlignment.Right; this.dgcsOrderSumma.Format = GlobalCache.cFORMATMONEY;
            this.dgcsOrderSumma.Width = Services.GetUserGridOptions(this.gridRouteOrder.Name + "dgcsSumma", (Int32)(this.gridRouteOrder.Width * (GlobalCache.cpcSUMMAWIDTH / 100.0)));
            dgtsRouteOrder.GridColumnStyles.Add(this.dgcsOrderSumma);

            this.dgcsDateDelivery.Owner = this.gridRouteOrder; this.dgcsDateDelivery.HeaderText = "Дата дост.";
            this.dgcsDateDelivery.MappingName = "DateDelivery"; this.dgcsDateDelivery.NullText = string.Empty; this.dgcsDateDelivery.ReadOnly = true;
            this.dgcsDateDelivery.Width = Services.GetUserGridOptions(this.gridRouteOrder.Name + "dgcsDateDelivery", (Int32)(this.gridRouteOrder.Width * (GlobalCache.cpcDATEWIDTH / 100.0)));
            dgtsRouteOrder.GridColumnStyles.Add(this.dgcsDateDelivery);

            // No width is set for the note column, so it keeps the style's default width.
            this.dgcsOrderPrim.Owner = this.gridRouteOrder; this.dgcsOrderPrim.HeaderText = "Примечание";
            this.dgcsOrderPrim.MappingName = "Prim"; this.dgcsOrderPrim.ReadOnly = true; 
            dgtsRouteOrder.GridColumnStyles.Add(this.dgcsOrderPrim);

            // Mono's BindingSource names its list after the item type. Its DataGrid takes a
            // current row only once its window exists, as it does on the device from the start.
            dgtsRouteOrder.MappingName = typeof(RowView).Name;
            dgtsRoutePayment.MappingName = typeof(RowView).Name;
            // Handle is read only for its side effect of creating the window; the string is
            // discarded.
            gridRouteOrder.Handle.ToString();
            gridRoutePayment.Handle.ToString();
            // The table style is added after its MappingName is set, so the grid matches it to the
            // RowView list.
            gridRouteOrder.TableStyles.Add(this.dgtsRouteOrder);


            //------
            this.dgcsPaymentNomer.Owner = this.gridRoutePayment; this.dgcsPaymentNomer.HeaderText = SollaVan.Business.Translator.GetString("No");
            // Empty payment numbers show GlobalCache.cZERO, while the order number column keeps
            // its default NullText.
            this.dgcsPaymentNomer.MappingName = "NDoc"; this.dgcsPaymentNomer.NullText = GlobalCache.cZERO; this.dgcsPaymentNomer.ReadOnly = true;
            this.dgcsPaymentNomer.Width = Services.GetUserGridOptions(this.gridRoutePayment.Name + "dgcsPaymentNomer", (Int32)(this.gridRoutePayment.Width * (GlobalCache.cpcNODOCWIDTH / 100.0)));
            dgtsRoutePayment.GridColumnStyles.Add(this.dgcsPaymentNomer);

            this.dgcsPaymentSumma.Owner = this.gridRoutePayment; this.dgcsPaymentSumma.HeaderText = SollaVan.Business.Translator.GetString("Summa");
            this.dgcsPaymentSumma.MappingName = "Summa"; this.dgcsPaymentSumma.NullText = GlobalCache.cZERO; this.dgcsPaymentSumma.ReadOnly = true;
            this.dgcsPaymentSumma.Width = Services.GetUserGridOptions(this.gridRoutePayment.Name + "dgcsPaymentSumma", (Int32)(this.gridRoutePayment.Width * (GlobalCache.cpcSUMMAWIDTH / 100.0)));
            dgtsRoutePayment.GridColumnStyles.Add(this.dgcsPaymentSumma);

            // The payment table style is attached last, after both of its columns are added.
            gridRoutePayment.TableStyles.Add(this.dgtsRoutePayment);
        }
        #endregion Создание формы

        #region Работа с формой
        /// <summary>
        /// Deliberately empty. All setup needs a stop id, so it happens in FormRoutesLoad, which
        /// the caller must call before ShowDialog.
        /// </summary>
        private void FormRoutes_Load(object sender, EventArgs e)
        {

        }

        //-----------------------------------------------------
        public void FormRoutesLoad(Int32 idRoutePoint, DocActions action)
        {
            // Only Read switches to read mode. New, Edit and any other action all open the stop
            // for editing.
            if (action == DocActions.Read)
                readOnly = true;

            // The stop must be loaded before the customer, since the customer id comes from its
            // SalesPoint. Both must exist before InitForm, which reads them.
            pointAction = new RoutePointAction(idRoutePoint);
            customer = new Customer(pointAction.SalesPoint.IdCustomer);

            // InitForm binds data and sets visibility once; UpdateForm then derives the enabled
            // states and captions from that data.
            InitForm();
            UpdateForm();
        }

        //-----------------------------------------------------
        private void InitForm()
        {
            // Setting DataSource and SelectedValue below raises SelectedIndexChanged. The flag
            // makes the handler ignore those events.
            suspendEvents = true;

            // ValueMember is ResultIndex, so assigning pointAction.ResultVisit to SelectedValue
            // selects the list entry with the same index.
            comboRejection.DataSource = RoutePointAction.PointRejectionList;
            comboRejection.DisplayMember = "Name";
            comboRejection.ValueMember = "ResultIndex";
            comboRejection.SelectedValue = pointAction.ResultVisit;

            // Клиент\Адрес
            labelCustomer.Text = customer.Name;

            // Текст для кнопки долгов
            btnMakePlatByDoc.Text = Strings.Debitorka;

            // Кнопки отчетов действий
            btnMakeOrder.Visible = pointAction.MakeOrder;
            // The stop's permissions decide which action buttons, tab buttons and sum labels exist
            // at all. Enabling is decided later in UpdateForm.
            btnMakePayment.Visible = pointAction.MakePayment;
            btnMakePlatByDoc.Visible = pointAction.MakePlatByDoc;

            btnOrderNew.Visible = pointAction.MakeOrder;
            btnOrderEdit.Visible = pointAction.MakeOrder;
            btnOrderDelete.Visible = pointAction.MakeOrder;

            btnPaymentNew.Visible = pointAction.MakePayment;
            btnPaymentEdit.Visible = pointAction.MakePayment;
            btnPaymentDelete.Visible = pointAction.MakePayment;

            // Суммы по отчетам действий
            labelSummaOrder.Visible = pointAction.MakeOrder;
            labelSummaPayment.Visible = pointAction.MakePayment;
            labelSummaPlatByDoc.Visible = pointAction.MakePlatByDoc;

            labelAddress.Text = pointAction.SalesPoint.Address;

            // The grids are filled before UpdateForm so that the BindingSource positions tested in
            // SetEnabledIn*Page reflect real data.
            RebuildResultSetOrder();
            RebuildResultSetPayment();

            // Спидометр
            if (GlobalCache.I.UseOdometer)
            {
                labelOdometerCaption.Visible = true;
                tbStart.Visible = true;
                tbFinish.Visible = true;

                // A stop with no saved start reading is prefilled from the global odometer
                // counter. For example, O_start 0 and a counter of 12345 show 12345.
                if (pointAction.O_start > 0)
                    tbStart.Text = pointAction.O_start.ToString();
                else
                    tbStart.Text = GlobalCache.I.OdometerCounter.ToString();
                // The finish reading is shown as stored, so an unset value appears as 0.
                tbFinish.Text = pointAction.O_finish.ToString();
            }
            else
            {
                labelOdometerCaption.Visible = false;
                tbStart.Visible = false;
                tbFinish.Visible = false;
            }
            // Работа завершена
            cbWorkDone.Checked = pointAction.Closed;

            // From here on, combo changes come from the user and are written to pointAction.
            suspendEvents = false;

        }

        //-----------------------------------------------------
        private void UpdateForm()
        {
            // In read mode only the first call does any work; later calls return because nothing
            // can change.
            if (readOnly && updated)
                return;

            // Layout is suspended while many controls change, then resumed once at the end.
            SuspendLayout();

            // Сумма по отчетам
            labelSummaOrder.Text = pointAction.SummaOrder.ToString("C");
            // Format "C" renders the sums in the current culture's currency format.
            labelSummaPayment.Text = pointAction.SummaCash.ToString("C");
            labelSummaPlatByDoc.Text = pointAction.SummaPlatByDoc.ToString("C");

            #region Кнопка заказа
            // The order button is enabled only if orders are allowed, the stop is open, the form
            // is editable and at most one order exists. With two or more orders it is disabled and
            // orders are handled on the Orders tab.
            bool closed = pointAction.Closed;
            if (!pointAction.MakeOrder)
                // Если заказы запрещены в этой точке - деактивиируем btnMakeOrder.
                btnMakeOrder.Enabled = false;
            else
                if (closed || readOnly)
                    btnMakeOrder.Enabled = false;
                else
                    btnMakeOrder.Enabled = pointAction.CountOrders <= 1;

            // Кнопка платежа
            if (!pointAction.MakePayment)
                btnMakePayment.Enabled = false;
            else
                if (closed || readOnly)
                    btnMakePayment.Enabled = false;
                else
                    btnMakePayment.Enabled = pointAction.CountCash <= 1;

            // The debt button ignores readOnly; read mode is passed to FormDocuments instead. Only
            // a closed stop or a stop without that permission disables it.
            if (closed)
            {
                btnMakePlatByDoc.Enabled = false;
            }
            else
            {
                btnMakePlatByDoc.Enabled = pointAction.MakePlatByDoc;
            }
            #endregion

            #region Кнопки на закладах Заказы и Платежи
            // The tab buttons follow the same closed and read-only rules, plus whether a row is
            // selected.
            SetEnabledInOrderPage();
            SetEnabledInPaymentPage();
            #endregion

            #region Текст для кнопок заказов и платежей
            // The caption follows the count. 0 orders offers a new order, 1 offers editing it, and
            // 2 or more gives a plain caption on a disabled button.
            if (pointAction.CountOrders == 0)
                btnMakeOrder.Text = "Новый заказ";
            else if (pointAction.CountOrders == 1)
                btnMakeOrder.Text = "Править заказ";
            else btnMakeOrder.Text = "Заказ";

            if (pointAction.CountCash == 0)
                btnMakePayment.Text = "Новый платеж";
            else if (pointAction.CountCash == 1)
                btnMakePayment.Text = "Править платеж";
            else btnMakePayment.Text = "Платеж";
            #endregion

            // Спидометр
            if (GlobalCache.I.UseOdometer)
            {
                // Odometer boxes can be edited only on an open, editable stop. When the odometer
                // is not used they stay hidden and are not touched.
                if (closed || readOnly)
                {
                    tbStart.Enabled = false;
                    tbFinish.Enabled = false;
                }
                else
                {
                    tbStart.Enabled = true;
                    tbFinish.Enabled = true;
                }
            }

            //---
            comboRejection.Enabled = !(closed || readOnly);
            // The work-done box stays enabled on a closed stop, so the user can click it to reopen
            // the stop.
            cbWorkDone.Enabled = !readOnly;
            ResumeLayout();

            // Marks read mode as done, so later calls skip the whole method.
            if (readOnly) updated = true;
        }
        #endregion Работа с формой

        //==================================
        #region Обработка кнопок
        private void btnMakeOrder_Click(object sender, EventArgs e)
        {
            // Two or more orders mean there is no single order to open. This matches the disabled
            // button state from UpdateForm.
            if (pointAction.CountOrders > 1)
                return;

            if (pointAction.CountOrders == 0)
            {
                OrderActions(DocActions.New);
            }
            else
                if (pointAction.CountOrders == 1)
                    OrderActions(DocActions.Edit);
        }

        //-----------------------------------------------------
        private void btnMakePayment_Click(object sender, EventArgs e)
        {
            // Same rule as for orders: none gives New, exactly one gives Edit, more does nothing.
            if (pointAction.CountCash > 1)
                return;

            if (pointAction.CountCash == 0)
            {
                PaymentActions(DocActions.New);
            }
            else
                if (pointAction.CountCash == 1)
                    PaymentActions(DocActions.Edit);
        }

        //-----------------------------------------------------
        private void btnMakePlatByDoc_Click(object sender, EventArgs e)
        {

            // FormDocuments gets the customer id and name and the read-only flag.
            FormDocuments formDocuments = new FormDocuments();
            formDocuments.FormDocuments_Load(pointAction.SalesPoint.IdCustomer, customer.Name, null, readOnly);
            formDocuments.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed
            // explicitly.
            formDocuments.Dispose();
            // The dialog result is not checked, so the route list is always marked for refresh and
            // the sums are recomputed.
            NeedRefresh.ReestrRoutes = true;
            UpdateForm();

        }

        //---------------------------------------------------------------
        // События формы
        //---------------------------------------------------------------

        private void miClose_Click(object sender, EventArgs e)
        {
            // Closing raises FormRoute_Closing, which saves the stop.
            Close();
        }

        //-----------------------------------------------------
        private void FormRoute_Closing(object sender, CancelEventArgs e)
        {
            // Readings are taken only while the stop is open and the form is not read-only. A
            // closed stop keeps the values saved when it was closed.
            if (GlobalCache.I.UseOdometer)
                if (!pointAction.Closed && !readOnly)
                    GetOdometer();
            // The stop is saved on every close, read-only or not, after any odometer values have
            // been copied into it.
            pointAction.Save();
        }

        //-----------------------------------------------------
        private void FormRoute_Closed(object sender, EventArgs e)
        {
            // Turns the soft input panel off so it does not stay open after the form is gone.
            sipRoute.Enabled = false;
        }

        /// <summary>
        /// Only Backspace sets the flag. Delete produces no KeyPress, so it needs no pass-through.
        /// </summary>
        private void tbStart_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back)
                backspaceOrDeleteChar = true;

        }

        /// <summary>
        /// The KeyPress after a Backspace KeyDown is let through and clears the flag. Any other
        /// character that is not an ASCII digit is marked handled and never reaches the box.
        /// </summary>
        private void tbStart_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (backspaceOrDeleteChar)
            {
                backspaceOrDeleteChar = false;
                return;
            }
            // Minus signs, spaces and letters are all rejected here, so typed text holds digits
            // only.
            if ("0123456789".IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }
        /// <summary>
        /// Same Backspace handling as tbStart_KeyDown. The flag is shared, but only one box has
        /// focus at a time.
        /// </summary>
        private void tbFinish_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back)
                backspaceOrDeleteChar = true;

        }

        /// <summary>
        /// Same digit-only filter as tbStart_KeyPress.
        /// </summary>
        private void tbFinish_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (backspaceOrDeleteChar)
            {
                backspaceOrDeleteChar = false;
                return;
            }
            if ("0123456789".IndexOf(e.KeyChar) == -1)
                e.Handled = true;
        }

        //-----------------------------------------------------
        private void comboRejection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores changes made while InitForm binds the combo.
            if (suspendEvents)
                return;

            // Writes the chosen entry's ResultIndex to the stop. It is kept in memory until
            // pointAction.Save on closing.
            pointAction.ResultVisit = ((PointResultElement)comboRejection.SelectedItem).ResultIndex;
        }

        //-----------------------------------------------------
        private void cbWorkDone_Click(object sender, EventArgs e)
        {
            // With AutoCheck off, Checked still holds the state from before the click. Checked
            // means the user is reopening the stop; unchecked means they are closing it.
            if (cbWorkDone.Checked)
            {
                //----- Отмена Работа завершена -------------
                pointAction.ResumeWork();
                cbWorkDone.Checked = false;
                NeedRefresh.ReestrRoutes = true;
            }
            else
            {
                //====== Указать Работа завершена =================
                if (GlobalCache.I.UseOdometer)
                    if (!GetAndValidOdometer()) return;

                // Блок "Именение результата"
                bool changeResult = false;
                // The branch depends on Complete's result and on whether a result is set. Complete
                // true with no result closes the stop. Complete true with a result asks once
                // whether to change it; Yes reopens and sends the user to the combo. Complete
                // false with a result closes the stop. Complete false with no result keeps it
                // open.
                if (pointAction.Complete())
                {
                    // Операции завершены
                    if (pointAction.ResultVisit != PointResult.Undefined)
                    {
                        // After the first answer this question is never asked again for this form,
                        // so later clicks close the stop without asking.
                        if (showDontSetResultInfo)
                        {
                            showDontSetResultInfo = false;
                            if (MessageBox.Show("Если задания выполнены полностью, то необязательно указывать результат работы\nИзменить результат?"
                                                , Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                pointAction.ResumeWork();
                                changeResult = true;
                            }
                        }
                    }
                }
                else
                {
                    // Операции не завершены, не установлен результат
                    if (pointAction.ResultVisit == PointResult.Undefined)
                    {
                        changeResult = true;
                        // The flag starts false. The first such click only arms it, the second
                        // shows the message and disarms it, and so on. Every click in this branch
                        // leaves the box unchecked.
                        if (showSetResultInfo)
                        {
                            showSetResultInfo = false;
                            MessageBox.Show("Работа выполнена не полностью, поэтому необходимо указать результат"
                                , Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                        else
                        {
                            showSetResultInfo = true;
                        }
                    }
                }
                // Завершение изменения результата
                if (changeResult)
                {
                    // Moves focus to the result combo so the user can pick a result, and leaves
                    // the stop open.
                    comboRejection.Focus();
                    cbWorkDone.Checked = false;
                }
                else
                {
                    cbWorkDone.Checked = true;
                    NeedRefresh.ReestrRoutes = true;
                }
            }
            // Recomputes every enabled state from the stop's new Closed value.
            UpdateForm();
        }

        //-----------------------------------------------------
        private void GetOdometer()
        {
            // Получение начального и конечного значения одометра
            Int32 start_km = 0;
            // Lenient read used on closing. Text that fails to parse, including an empty box,
            // becomes 0. A negative value is made positive, so -120 is stored as 120.
            try { start_km = Convert.ToInt32(tbStart.Text); }
            catch (FormatException) { }
            // The digit filter blocks a typed minus sign, so a negative value can only come from
            // text set some other way.
            if (start_km < 0) start_km *= -1;

            pointAction.O_start = start_km;
            Int32 finish_km = 0;
            try { finish_km = Convert.ToInt32(tbFinish.Text); }
            catch (FormatException) { }
            if (finish_km < 0) finish_km *= -1;

            pointAction.O_finish = finish_km;
         }
        //-----------------------------------------------------
        private bool GetAndValidOdometer()
        {
            // Проверка одометра
            Int32 start_km = -1;
            // An empty start box asks whether to abort. Answering No goes on with start_km still
            // -1, so the mileage check below is skipped and -1 is written to O_start.
            if (tbStart.Text == string.Empty)
            {
                if (MessageBox.Show("Не указано начальное значение спидометра. Прервать операцию?"
                                    , Strings.CheckValues, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    tbStart.Focus(); return false;
                }
            }
            else
            {
                // Unparsable start text leaves start_km at -1 and fails the check below. "0"
                // passes and also skips the mileage check.
                try { start_km = Convert.ToInt32(tbStart.Text); }
                catch (FormatException) { }
                if (start_km < 0)
                {
                    MessageBox.Show("Неправильные показания спидометра", Strings.CheckValues, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    tbStart.SelectAll();
                    tbStart.Focus();
                    return false;
                }
            }

            // The finish reading is required: an empty box, unparsable text or 0 all fail.
            if (tbFinish.Text == string.Empty)
            {
                MessageBox.Show("Не заполнены показания спидометра", Strings.CheckValues, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                tbFinish.Focus();
                return false;
            }
            else
            {
                Int32 finish_km = 0;
                try { finish_km = Convert.ToInt32(tbFinish.Text); }
                catch (FormatException) { }
                if (finish_km < 1)
                {
                    MessageBox.Show("Неправильные показания спидометра", Strings.CheckValues, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    tbFinish.SelectAll();
                    tbFinish.Focus();
                    return false;
                }
                // Проверка показаний спидометра на пустой пробег
                if (start_km > 0)
                    if (start_km >= finish_km)
                    {
                        MessageBox.Show("Пробег отсутствует, исправьте значения.\nДопускается не указывать начальное значение", Strings.CheckValues, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return false;
                    }

                // Всё хорошо!
                pointAction.O_start = start_km;
                pointAction.O_finish = finish_km;
                // The global counter only moves forward and is persisted under CurrentOdometer.
                // For example, a counter of 5000 and a finish of 5040 makes both 5040, and the
                // next new stop is prefilled with 5040.
                if (finish_km > GlobalCache.I.OdometerCounter)
                {
                    GlobalCache.I.OdometerCounter = finish_km;
                    Services.SaveAppOptions("CurrentOdometer", finish_km.ToString(), true);
                }
                return true;
            }
        }

        //-----------------------------------------------------
        #endregion Обработка кнопок

        //---- Заказы и Платежи -------------------------------
        private void RebuildResultSetOrder()
        {
            // Rebinds the grid and its source to a fresh order list from the stop, so rows added
            // or deleted by the dialogs show up.
            Services.SetGridList(gridRouteOrder, bsRoutePointOrder, pointAction.GetRouteOrderResultSet().ResultSetView);
            // After a rebind the current row is highlighted again so it matches the binding's
            // position. Here and below the binding source's Position tells the current row: it
            // is -1 on an empty list, where Mono's DataGrid.CurrentRowIndex gives 0.
            if (bsRoutePointOrder.Position != -1)
                gridRouteOrder.Select(bsRoutePointOrder.Position);
        }

        //-----------------------------------------------------
        private void RebuildResultSetPayment()
        {
            // Same rebind for payments, with the same reselect of the current row.
            Services.SetGridList(gridRoutePayment, bsRoutePointPayment, pointAction.GetRoutePaymentResultSet().ResultSetView);
            if (bsRoutePointPayment.Position != -1)
                gridRoutePayment.Select(bsRoutePointPayment.Position);
        }

        //-----------------------------------------------------
        private void bsRoutePointOrder_CurrentChanged(object sender, EventArgs e)
        {
            // Keeps the highlighted row equal to the source position whenever it changes, then
            // re-derives the Edit and Delete states for the new selection.
            if (bsRoutePointOrder.Position != -1)
                gridRouteOrder.Select(bsRoutePointOrder.Position);
            SetEnabledInOrderPage();
        }

        //-----------------------------------------------------
        private void bsRoutePointPayment_CurrentChanged(object sender, EventArgs e)
        {
            if (bsRoutePointPayment.Position != -1)
                gridRoutePayment.Select(bsRoutePointPayment.Position);
            SetEnabledInPaymentPage();

        }

        //-----------------------------------------------------
        private void SetEnabledInOrderPage()
        {
            // Same read-mode short cut as UpdateForm. Once updated, the disabled state stays as it
            // is.
            if (readOnly && updated)
                return;

            if (pointAction.Closed || readOnly)
            {
                btnOrderNew.Enabled = false;
                btnOrderEdit.Enabled = false;
                btnOrderDelete.Enabled = false;
            }
            else
            {
                btnOrderNew.Enabled = true;
                // Position -1 means the list is empty, so there is nothing to edit or delete; New
                // stays available.
                if (bsRoutePointOrder.Position == -1)
                {
                    btnOrderEdit.Enabled = false;
                    btnOrderDelete.Enabled = false;
                }
                else
                {
                    btnOrderEdit.Enabled = true;
                    btnOrderDelete.Enabled = true;
                }
            }
        }

        //-------------------------------------------------
        private void SetEnabledInPaymentPage()
        {
            // Payment counterpart of SetEnabledInOrderPage, with the same rules.
            if (readOnly && updated)
                return;

            if (pointAction.Closed || readOnly)
            {
                btnPaymentNew.Enabled = false;
                btnPaymentEdit.Enabled = false;
                btnPaymentDelete.Enabled = false;
            }
            else
            {
                btnPaymentNew.Enabled = true;
                if (bsRoutePointPayment.Position == -1)
                {
                    btnPaymentEdit.Enabled = false;
                    btnPaymentDelete.Enabled = false;
                }
                else
                {
                    btnPaymentEdit.Enabled = true;
                    btnPaymentDelete.Enabled = true;
                }
            }
        }



        //-----------------------------------------------------

        private void gridRouteOrder_DoubleClick(object sender, EventArgs e)
        {
            // A double click always opens the selected order for viewing. A Read action never
            // triggers a refresh.
            OrderActions(DocActions.Read);
        }

        private void gridRoutePayment_DoubleClick(object sender, EventArgs e)
        {
            // Opens the selected payment in read mode.
            PaymentActions(DocActions.Read);
        }

        //-----------------------------------------------------
        // Заказы и Платежи

        private void btnOrderNew_Click(object sender, EventArgs e)
        {
            // Unlike the first tab's button, the tab's New is not limited by the order count.
            OrderActions(DocActions.New);
        }

        private void btnOrderEdit_Click(object sender, EventArgs e)
        {
            OrderActions(DocActions.Edit);
        }

        private void btnOrderDelete_Click(object sender, EventArgs e)
        {
            // Guards against re-entry and disables the tab buttons while the confirmation dialog
            // is open.
            if (InProgress)
                return;
            InProgress = true;
            NotEnabledInOrderPage();

            int position = bsRoutePointOrder.Position;
            if (position == -1)
                return;
            // The order id is read from the current row's "Id" column, not from its grid position.
            SqlCeUpdatableRecord row = ((RowView)bsRoutePointOrder.Current).UpdatableRecord;
            int orderId = row.GetInt32(row.GetOrdinal("Id"));
            if (MessageBox.Show("Удалить заказ?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // The order is opened with DocActions.Undefine only so it can be deleted.
                Order order = new Order(orderId, DocActions.Undefine);
                order.Delete();
                // Buttons are restored before the rebuild; UpdateForm then recomputes them from
                // the new list and count.
                RestoreEnabledInOrderPage();
                NeedRefresh.ReestrRoutes = true;
                RebuildResultSetOrder();
                UpdateForm();
            }
            else
                RestoreEnabledInOrderPage();
            InProgress = false;
        }

        //-----------------------------------------------------
        // Order handler
        private void OrderActions(DocActions docActions)
        {
            // Every order action goes through here. The flag and the disable/restore pair keep a
            // second tap from opening a second dialog.
            if (InProgress)
                return;
            InProgress = true;
            NotEnabledInOrderPage();

            // In demo mode a new order is refused once Services.GetCountOrder reports more than 5.
            if (GlobalCache.I.Demo && docActions == DocActions.New && Services.GetCountOrder() > 5)
            {
                MessageBox.Show("В демонстрационной версии число заказов ограничено.\nОбратитесь к разработчику", "Демо-версия", MessageBoxButtons.OK, MessageBoxIcon.Information); return;
            }

            // New orders use id 0. Other actions need a selected row.
            Int32 orderId;
            if (docActions == DocActions.New)
                orderId = 0;
            else
            {
                // The position is used only to test for an empty list, then replaced by the
                // record's Id.
                orderId = bsRoutePointOrder.Position;
                if (orderId == -1)
                {
                    RestoreEnabledInOrderPage();
                    InProgress = false;
                    return;
                }
                SqlCeUpdatableRecord row = ((RowView)bsRoutePointOrder.Current).UpdatableRecord;
                orderId = row.GetInt32(row.GetOrdinal("Id"));
            }

            // Курсор ожидания
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();

            FormOrder frmOrder = new FormOrder();
            // The dialog receives the customer and sales point so a new order can be linked to
            // this stop.
            frmOrder.FormOrder_Load(orderId, customer, pointAction.SalesPoint, docActions);
            DialogResult result = frmOrder.ShowDialog();
            frmOrder.Dispose();

            RestoreEnabledInOrderPage();
            // Lists, sums and captions are refreshed only when a change was confirmed with OK.
            if (docActions != DocActions.Read && result == DialogResult.OK)
            {
                NeedRefresh.ReestrRoutes = true;
                RebuildResultSetOrder();
                UpdateForm();
            }

            InProgress = false;
        }

        //-----------------------------------------------------
        private void NotEnabledInOrderPage()
        {
            // Enforces a strict disable-then-restore pairing; a second disable without a restore
            // throws.
            if (throwInvalidEnabledSequence)
                throw new InvalidOperationException("Не восстановлено состояние после предыдущего вызова");
            throwInvalidEnabledSequence = true;

            btnOrderNewEnabled = btnOrderNew.Enabled;
            btnOrderEditEnabled = btnOrderEdit.Enabled;
            btnOrderDeleteEnabled = btnOrderDelete.Enabled;

            btnOrderNew.Enabled = false;
            btnOrderEdit.Enabled = false;
            btnOrderDelete.Enabled = false;
        }

        //-----------------------------------------------------
        private void RestoreEnabledInOrderPage()
        {
            // Clears the pairing flag, so the next NotEnabledInOrderPage is allowed.
            throwInvalidEnabledSequence = false;

            btnOrderNew.Enabled = btnOrderNewEnabled;
            btnOrderEdit.Enabled = btnOrderEditEnabled;
            btnOrderDelete.Enabled = btnOrderDeleteEnabled;
        }

        //-----------------------------------------------------

        private void btnPaymentNew_Click(object sender, EventArgs e)
        {
            // Payment New on the tab, not limited by the payment count.
            PaymentActions(DocActions.New);
        }

        private void btnPaymentEdit_Click(object sender, EventArgs e)
        {
            PaymentActions(DocActions.Edit);
        }

        //-----------------------------------------------------
        private void btnPaymentDelete_Click(object sender, EventArgs e)
        {
            // Same guard and disable sequence as btnOrderDelete_Click.
            if (InProgress)
                return;
            InProgress = true;
            NotEnabledInPaymentPage();

            int position = bsRoutePointPayment.Position;
            if (position == -1)
                return;

            SqlCeUpdatableRecord row = ((RowView)bsRoutePointPayment.Current).UpdatableRecord;
            int paymentId = row.GetInt32(row.GetOrdinal("Id"));
            if (MessageBox.Show("Удалить платеж?", Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // The payment is loaded by the Id from the current row's record and deleted.
                Payment payment = new Payment(paymentId);
                payment.Delete();
                NeedRefresh.ReestrRoutes = true;
                RebuildResultSetPayment();
                // The buttons are not restored on this path; UpdateForm recomputes them through
                // SetEnabledInPaymentPage.
                UpdateForm();
            }
            else
                RestoreEnabledInPaymentPage();
            InProgress = false;
        }

        //-----------------------------------------------------
        // Payment handler
        private void PaymentActions(DocActions docActions)
        {
            // Payment counterpart of OrderActions, without the wait cursor.
            if (InProgress)
                return;
            InProgress = true;
            NotEnabledInPaymentPage();

            // In demo mode a new payment is refused once Services.GetCountPayment reports more
            // than 5.
            if (GlobalCache.I.Demo && docActions == DocActions.New && Services.GetCountPayment() > 5)
            {
                MessageBox.Show("В демонстрационной версии число платежей ограничено.\nОбратитесь к разработчику", "Демо-версия", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            int paymentId;
            if (docActions == DocActions.New)
                paymentId = 0;
            else
            {
                paymentId = bsRoutePointPayment.Position;
                if (paymentId == -1)
                {
                    RestoreEnabledInPaymentPage();
                    InProgress = false;
                    return;
                }
                SqlCeUpdatableRecord row = ((RowView)bsRoutePointPayment.Current).UpdatableRecord;
                paymentId = row.GetInt32(row.GetOrdinal("Id"));
            }

            FormPayment frmPayment = new FormPayment();
            // The Payment is created before the dialog; id 0 gives the object for a new payment.
            Payment payment = new Payment(paymentId);
            frmPayment.FormPayment_Load(payment, pointAction.SalesPoint.IdCustomer, docActions);
            DialogResult result = frmPayment.ShowDialog();
            frmPayment.Dispose();
            // On a confirmed change UpdateForm recomputes the buttons. Otherwise the saved Enabled
            // values are written back.
            if (docActions != DocActions.Read && result == DialogResult.OK)
            {
                NeedRefresh.ReestrRoutes = true;
                RebuildResultSetPayment();
                UpdateForm();
            }
            else
            {
                RestoreEnabledInPaymentPage();
            }

            InProgress = false;
        }

        //-----------------------------------------------------
        private void NotEnabledInPaymentPage()
        {
            // Unlike the order version, this keeps no pairing flag, so calling it twice in a row
            // does not throw.
            btnPaymentNewEnabled = btnPaymentNew.Enabled;
            btnPaymentEditEnabled = btnPaymentEdit.Enabled;
            btnPaymentDeleteEnabled = btnPaymentDelete.Enabled;

            btnPaymentNew.Enabled = false;
            btnPaymentEdit.Enabled = false;
            btnPaymentDelete.Enabled = false;
        }

        //-----------------------------------------------------
        private void RestoreEnabledInPaymentPage()
        {
            // Writes back the values saved by NotEnabledInPaymentPage.
            btnPaymentNew.Enabled = btnPaymentNewEnabled;
            btnPaymentEdit.Enabled = btnPaymentEditEnabled;
            btnPaymentDelete.Enabled = btnPaymentDeleteEnabled;
        }
        //-----------------------------------------------------
        private void FormRoute_Activated(object sender, EventArgs e)
        {
            // Returning from a modal dialog reactivates this form, which resets the wait cursor
            // set in OrderActions.
            Cursor.Current = Cursors.Default;
            Application.DoEvents();
        }
    }
}
