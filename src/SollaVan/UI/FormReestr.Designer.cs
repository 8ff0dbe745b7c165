namespace SollaVan.UI
{
    partial class FormReestr
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mmReestr;
        private System.Windows.Forms.MenuItem miAction;
        private System.Windows.Forms.MenuItem miSelection;
        private System.Windows.Forms.MenuItem miDelete;
        private System.Windows.Forms.MenuItem miEdit;
        private System.Windows.Forms.MenuItem miNew;
        private System.Windows.Forms.MenuItem miOpen;
        private System.Windows.Forms.MenuItem miCustomers;
        private System.Windows.Forms.MenuItem miProducts;
        private System.Windows.Forms.MenuItem miExportToday;
        private System.Windows.Forms.MenuItem miExportNotExported;
        private System.Windows.Forms.MenuItem miAbout;
        private System.Windows.Forms.MenuItem miOptions;
        private System.Windows.Forms.MenuItem menuItem28;
        private System.Windows.Forms.MenuItem miDeleteOldDocuments;
        private System.Windows.Forms.BindingSource dsPaymentsBindingSource;
        private System.Windows.Forms.DataGrid gridReestr;
        private System.Windows.Forms.BindingSource dsOrdersBindingSource;
        private dsOrders dsOrders;
        private System.Windows.Forms.MenuItem miImport;
        private System.Windows.Forms.MenuItem miCopy;
        private System.Windows.Forms.ContextMenu contextMenuReestr;
        private System.Windows.Forms.MenuItem miSortByCustomer;
        private System.Windows.Forms.MenuItem miSortByNDoc;
        private System.Windows.Forms.MenuItem misMenu2;
        private System.Windows.Forms.StatusBar statusBarReestr;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem misMenu1;
        private System.Windows.Forms.MenuItem miClearFilter;
        private System.Windows.Forms.MenuItem miCmSeparator_PaymentMode;
        private System.Windows.Forms.MenuItem miPlatByDoc;
        private System.Windows.Forms.BindingSource dsRoutesBindingSource;
        private System.Windows.Forms.MenuItem miFilterPlatByDoc;
        private System.Windows.Forms.MenuItem miFilterPlatWithoutDoc;
        private System.Windows.Forms.MenuItem miCmSeparator_Sort;
        private System.Windows.Forms.MenuItem miReferences;
        private System.Windows.Forms.MenuItem miCmSeparator_Subject;
        private System.Windows.Forms.MenuItem miFilterSubject;
        private System.Windows.Forms.ContextMenu contextMenuStatusBar;
        private System.Windows.Forms.MenuItem miSBDefaultStatusBar;
        private System.Windows.Forms.MenuItem miSBShowSubject;
        private System.Windows.Forms.MenuItem miFTPSession;
        private System.Windows.Forms.MenuItem miOptionsFTP;
        private System.Windows.Forms.MenuItem menuItemReports;
        private System.Windows.Forms.MenuItem miReestrRoute;
        private System.Windows.Forms.MenuItem miSaveOdometer;
        private System.Windows.Forms.MenuItem miDataExchange;
        private System.Windows.Forms.MenuItem misDataExchange1;
        private System.Windows.Forms.MenuItem misDataExchange2;
        private System.Windows.Forms.MenuItem miService;
        private System.Windows.Forms.MenuItem misService1;
        private System.Windows.Forms.MenuItem misService2;
        private System.Windows.Forms.MenuItem misMenu3;
        private System.Windows.Forms.MenuItem miReestrOrder;
        private System.Windows.Forms.MenuItem miReestrPayment;
        private System.Windows.Forms.MenuItem miActionCenter;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem miSetFilter;
        private System.Windows.Forms.MenuItem miCmSeparator_SetFilter;
        private System.Windows.Forms.MenuItem miFilterPaymentDate;
        private System.Windows.Forms.BindingSource dsPlatByDocBindingSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReestr));
            this.mmReestr = new System.Windows.Forms.MainMenu();
            this.miAction = new System.Windows.Forms.MenuItem();
            this.miActionCenter = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miNew = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.miOpen = new System.Windows.Forms.MenuItem();
            this.miEdit = new System.Windows.Forms.MenuItem();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.miSelection = new System.Windows.Forms.MenuItem();
            this.miReferences = new System.Windows.Forms.MenuItem();
            this.miCustomers = new System.Windows.Forms.MenuItem();
            this.miProducts = new System.Windows.Forms.MenuItem();
            this.menuItemReports = new System.Windows.Forms.MenuItem();
            this.misMenu1 = new System.Windows.Forms.MenuItem();
            this.miDataExchange = new System.Windows.Forms.MenuItem();
            this.miImport = new System.Windows.Forms.MenuItem();
            this.misDataExchange1 = new System.Windows.Forms.MenuItem();
            this.miExportNotExported = new System.Windows.Forms.MenuItem();
            this.miExportToday = new System.Windows.Forms.MenuItem();
            this.misDataExchange2 = new System.Windows.Forms.MenuItem();
            this.miFTPSession = new System.Windows.Forms.MenuItem();
            this.miService = new System.Windows.Forms.MenuItem();
            this.miSaveOdometer = new System.Windows.Forms.MenuItem();
            this.miDeleteOldDocuments = new System.Windows.Forms.MenuItem();
            this.misService1 = new System.Windows.Forms.MenuItem();
            this.miOptions = new System.Windows.Forms.MenuItem();
            this.miOptionsFTP = new System.Windows.Forms.MenuItem();
            this.misService2 = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.misMenu2 = new System.Windows.Forms.MenuItem();
            this.miPlatByDoc = new System.Windows.Forms.MenuItem();
            this.miReestrRoute = new System.Windows.Forms.MenuItem();
            this.misMenu3 = new System.Windows.Forms.MenuItem();
            this.miReestrOrder = new System.Windows.Forms.MenuItem();
            this.miReestrPayment = new System.Windows.Forms.MenuItem();
            this.menuItem28 = new System.Windows.Forms.MenuItem();
            this.gridReestr = new System.Windows.Forms.DataGrid();
            this.contextMenuReestr = new System.Windows.Forms.ContextMenu();
            this.miClearFilter = new System.Windows.Forms.MenuItem();
            this.miCmSeparator_PaymentMode = new System.Windows.Forms.MenuItem();
            this.miFilterPlatByDoc = new System.Windows.Forms.MenuItem();
            this.miFilterPlatWithoutDoc = new System.Windows.Forms.MenuItem();
            this.miCmSeparator_Sort = new System.Windows.Forms.MenuItem();
            this.miSortByCustomer = new System.Windows.Forms.MenuItem();
            this.miSortByNDoc = new System.Windows.Forms.MenuItem();
            this.miCmSeparator_Subject = new System.Windows.Forms.MenuItem();
            this.miFilterSubject = new System.Windows.Forms.MenuItem();
            this.miCmSeparator_SetFilter = new System.Windows.Forms.MenuItem();
            this.miFilterPaymentDate = new System.Windows.Forms.MenuItem();
            this.miSetFilter = new System.Windows.Forms.MenuItem();
            this.statusBarReestr = new System.Windows.Forms.StatusBar();
            this.contextMenuStatusBar = new System.Windows.Forms.ContextMenu();
            this.miSBDefaultStatusBar = new System.Windows.Forms.MenuItem();
            this.miSBShowSubject = new System.Windows.Forms.MenuItem();
            this.dsPaymentsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dsOrders = new dsOrders();
            this.dsOrdersBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dsRoutesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dsPlatByDocBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dsPaymentsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrdersBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsRoutesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsPlatByDocBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // mmReestr
            // 
            this.mmReestr.MenuItems.Add(this.miAction);
            this.mmReestr.MenuItems.Add(this.miSelection);
            // 
            // miAction
            // 
            this.miAction.MenuItems.Add(this.miActionCenter);
            this.miAction.MenuItems.Add(this.menuItem1);
            this.miAction.MenuItems.Add(this.miNew);
            this.miAction.MenuItems.Add(this.menuItem3);
            this.miAction.MenuItems.Add(this.miOpen);
            this.miAction.MenuItems.Add(this.miEdit);
            this.miAction.MenuItems.Add(this.miCopy);
            this.miAction.MenuItems.Add(this.miDelete);
            resources.ApplyResources(this.miAction, "miAction");
            // 
            // miActionCenter
            // 
            resources.ApplyResources(this.miActionCenter, "miActionCenter");
            this.miActionCenter.Click += new System.EventHandler(this.miActionCenter_Click);
            // 
            // menuItem1
            // 
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // miNew
            // 
            resources.ApplyResources(this.miNew, "miNew");
            this.miNew.Click += new System.EventHandler(this.miNew_Click);
            // 
            // menuItem3
            // 
            resources.ApplyResources(this.menuItem3, "menuItem3");
            // 
            // miOpen
            // 
            resources.ApplyResources(this.miOpen, "miOpen");
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // miEdit
            // 
            resources.ApplyResources(this.miEdit, "miEdit");
            this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
            // 
            // miCopy
            // 
            resources.ApplyResources(this.miCopy, "miCopy");
            this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
            // 
            // miDelete
            // 
            resources.ApplyResources(this.miDelete, "miDelete");
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            // 
            // miSelection
            // 
            this.miSelection.MenuItems.Add(this.miReferences);
            this.miSelection.MenuItems.Add(this.menuItemReports);
            this.miSelection.MenuItems.Add(this.misMenu1);
            this.miSelection.MenuItems.Add(this.miDataExchange);
            this.miSelection.MenuItems.Add(this.miService);
            this.miSelection.MenuItems.Add(this.misMenu2);
            this.miSelection.MenuItems.Add(this.miPlatByDoc);
            this.miSelection.MenuItems.Add(this.miReestrRoute);
            this.miSelection.MenuItems.Add(this.misMenu3);
            this.miSelection.MenuItems.Add(this.miReestrOrder);
            this.miSelection.MenuItems.Add(this.miReestrPayment);
            resources.ApplyResources(this.miSelection, "miSelection");
            // 
            // miReferences
            // 
            this.miReferences.MenuItems.Add(this.miCustomers);
            this.miReferences.MenuItems.Add(this.miProducts);
            resources.ApplyResources(this.miReferences, "miReferences");
            // 
            // miCustomers
            // 
            resources.ApplyResources(this.miCustomers, "miCustomers");
            this.miCustomers.Click += new System.EventHandler(this.miCustomers_Click);
            // 
            // miProducts
            // 
            resources.ApplyResources(this.miProducts, "miProducts");
            this.miProducts.Click += new System.EventHandler(this.miProducts_Click);
            // 
            // menuItemReports
            // 
            resources.ApplyResources(this.menuItemReports, "menuItemReports");
            this.menuItemReports.Click += new System.EventHandler(this.menuItemReports_Click);
            // 
            // misMenu1
            // 
            resources.ApplyResources(this.misMenu1, "misMenu1");
            // 
            // miDataExchange
            // 
            this.miDataExchange.MenuItems.Add(this.miImport);
            this.miDataExchange.MenuItems.Add(this.misDataExchange1);
            this.miDataExchange.MenuItems.Add(this.miExportNotExported);
            this.miDataExchange.MenuItems.Add(this.miExportToday);
            this.miDataExchange.MenuItems.Add(this.misDataExchange2);
            this.miDataExchange.MenuItems.Add(this.miFTPSession);
            resources.ApplyResources(this.miDataExchange, "miDataExchange");
            // 
            // miImport
            // 
            resources.ApplyResources(this.miImport, "miImport");
            this.miImport.Click += new System.EventHandler(this.miImport_Click);
            // 
            // misDataExchange1
            // 
            resources.ApplyResources(this.misDataExchange1, "misDataExchange1");
            // 
            // miExportNotExported
            // 
            resources.ApplyResources(this.miExportNotExported, "miExportNotExported");
            this.miExportNotExported.Click += new System.EventHandler(this.miExportNotExported_Click);
            // 
            // miExportToday
            // 
            resources.ApplyResources(this.miExportToday, "miExportToday");
            this.miExportToday.Click += new System.EventHandler(this.miExportToday_Click);
            // 
            // misDataExchange2
            // 
            resources.ApplyResources(this.misDataExchange2, "misDataExchange2");
            // 
            // miFTPSession
            // 
            resources.ApplyResources(this.miFTPSession, "miFTPSession");
            this.miFTPSession.Click += new System.EventHandler(this.miFTPSession_Click);
            // 
            // miService
            // 
            this.miService.MenuItems.Add(this.miSaveOdometer);
            this.miService.MenuItems.Add(this.miDeleteOldDocuments);
            this.miService.MenuItems.Add(this.misService1);
            this.miService.MenuItems.Add(this.miOptions);
            this.miService.MenuItems.Add(this.miOptionsFTP);
            this.miService.MenuItems.Add(this.misService2);
            this.miService.MenuItems.Add(this.miAbout);
            resources.ApplyResources(this.miService, "miService");
            // 
            // miSaveOdometer
            // 
            resources.ApplyResources(this.miSaveOdometer, "miSaveOdometer");
            this.miSaveOdometer.Click += new System.EventHandler(this.miSaveOdometer_Click);
            // 
            // miDeleteOldDocuments
            // 
            resources.ApplyResources(this.miDeleteOldDocuments, "miDeleteOldDocuments");
            this.miDeleteOldDocuments.Click += new System.EventHandler(this.miDeleteOldDocuments_Click);
            // 
            // misService1
            // 
            resources.ApplyResources(this.misService1, "misService1");
            // 
            // miOptions
            // 
            resources.ApplyResources(this.miOptions, "miOptions");
            this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
            // 
            // miOptionsFTP
            // 
            resources.ApplyResources(this.miOptionsFTP, "miOptionsFTP");
            this.miOptionsFTP.Click += new System.EventHandler(this.miOptionsFTP_Click);
            // 
            // misService2
            // 
            resources.ApplyResources(this.misService2, "misService2");
            // 
            // miAbout
            // 
            resources.ApplyResources(this.miAbout, "miAbout");
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // misMenu2
            // 
            resources.ApplyResources(this.misMenu2, "misMenu2");
            // 
            // miPlatByDoc
            // 
            resources.ApplyResources(this.miPlatByDoc, "miPlatByDoc");
            this.miPlatByDoc.Click += new System.EventHandler(this.miPlatByDoc_Click);
            // 
            // miReestrRoute
            // 
            resources.ApplyResources(this.miReestrRoute, "miReestrRoute");
            this.miReestrRoute.Click += new System.EventHandler(this.miReestrRoute_Click);
            // 
            // misMenu3
            // 
            resources.ApplyResources(this.misMenu3, "misMenu3");
            // 
            // miReestrOrder
            // 
            resources.ApplyResources(this.miReestrOrder, "miReestrOrder");
            this.miReestrOrder.Click += new System.EventHandler(this.miReestrOrder_Click);
            // 
            // miReestrPayment
            // 
            resources.ApplyResources(this.miReestrPayment, "miReestrPayment");
            this.miReestrPayment.Click += new System.EventHandler(this.miReestrPayment_Click);
            // 
            // menuItem28
            // 
            resources.ApplyResources(this.menuItem28, "menuItem28");
            // 
            // gridReestr
            // 
            this.gridReestr.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.gridReestr.ContextMenu = this.contextMenuReestr;
            resources.ApplyResources(this.gridReestr, "gridReestr");
            this.gridReestr.Name = "gridReestr";
            this.gridReestr.RowHeadersVisible = false;
            this.gridReestr.DoubleClick += new System.EventHandler(this.gridReestr_DoubleClick);
            this.gridReestr.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridReestr_MouseDown);
            // 
            // contextMenuReestr
            // 
            this.contextMenuReestr.MenuItems.Add(this.miClearFilter);
            this.contextMenuReestr.MenuItems.Add(this.miCmSeparator_PaymentMode);
            this.contextMenuReestr.MenuItems.Add(this.miFilterPlatByDoc);
            this.contextMenuReestr.MenuItems.Add(this.miFilterPlatWithoutDoc);
            this.contextMenuReestr.MenuItems.Add(this.miCmSeparator_Sort);
            this.contextMenuReestr.MenuItems.Add(this.miSortByCustomer);
            this.contextMenuReestr.MenuItems.Add(this.miSortByNDoc);
            this.contextMenuReestr.MenuItems.Add(this.miCmSeparator_Subject);
            this.contextMenuReestr.MenuItems.Add(this.miFilterSubject);
            this.contextMenuReestr.MenuItems.Add(this.miCmSeparator_SetFilter);
            this.contextMenuReestr.MenuItems.Add(this.miFilterPaymentDate);
            this.contextMenuReestr.MenuItems.Add(this.miSetFilter);
            // 
            // miClearFilter
            // 
            resources.ApplyResources(this.miClearFilter, "miClearFilter");
            this.miClearFilter.Click += new System.EventHandler(this.miClearFilter_Click);
            // 
            // miCmSeparator_PaymentMode
            // 
            resources.ApplyResources(this.miCmSeparator_PaymentMode, "miCmSeparator_PaymentMode");
            // 
            // miFilterPlatByDoc
            // 
            resources.ApplyResources(this.miFilterPlatByDoc, "miFilterPlatByDoc");
            this.miFilterPlatByDoc.Click += new System.EventHandler(this.miFilterPlatByDoc_Click);
            // 
            // miFilterPlatWithoutDoc
            // 
            resources.ApplyResources(this.miFilterPlatWithoutDoc, "miFilterPlatWithoutDoc");
            this.miFilterPlatWithoutDoc.Click += new System.EventHandler(this.miFilterPlatWithoutDoc_Click);
            // 
            // miCmSeparator_Sort
            // 
            resources.ApplyResources(this.miCmSeparator_Sort, "miCmSeparator_Sort");
            // 
            // miSortByCustomer
            // 
            resources.ApplyResources(this.miSortByCustomer, "miSortByCustomer");
            this.miSortByCustomer.Click += new System.EventHandler(this.miSortByCustomer_Click);
            // 
            // miSortByNDoc
            // 
            this.miSortByNDoc.Checked = true;
            resources.ApplyResources(this.miSortByNDoc, "miSortByNDoc");
            this.miSortByNDoc.Click += new System.EventHandler(this.miSortByNDoc_Click);
            // 
            // miCmSeparator_Subject
            // 
            resources.ApplyResources(this.miCmSeparator_Subject, "miCmSeparator_Subject");
            // 
            // miFilterSubject
            // 
            resources.ApplyResources(this.miFilterSubject, "miFilterSubject");
            // 
            // miCmSeparator_SetFilter
            // 
            resources.ApplyResources(this.miCmSeparator_SetFilter, "miCmSeparator_SetFilter");
            // 
            // miFilterPaymentDate
            // 
            resources.ApplyResources(this.miFilterPaymentDate, "miFilterPaymentDate");
            this.miFilterPaymentDate.Click += new System.EventHandler(this.miSetFilter_Click);
            // 
            // miSetFilter
            // 
            resources.ApplyResources(this.miSetFilter, "miSetFilter");
            this.miSetFilter.Click += new System.EventHandler(this.miSetFilter_Click);
            // 
            // statusBarReestr
            // 
            resources.ApplyResources(this.statusBarReestr, "statusBarReestr");
            this.statusBarReestr.Name = "statusBarReestr";
            // 
            // contextMenuStatusBar
            // 
            this.contextMenuStatusBar.MenuItems.Add(this.miSBDefaultStatusBar);
            this.contextMenuStatusBar.MenuItems.Add(this.miSBShowSubject);
            this.contextMenuStatusBar.Popup += new System.EventHandler(this.contextMenuStatusBar_Popup);
            // 
            // miSBDefaultStatusBar
            // 
            this.miSBDefaultStatusBar.Checked = true;
            resources.ApplyResources(this.miSBDefaultStatusBar, "miSBDefaultStatusBar");
            this.miSBDefaultStatusBar.Click += new System.EventHandler(this.miSBContextMenu_Click);
            // 
            // miSBShowSubject
            // 
            resources.ApplyResources(this.miSBShowSubject, "miSBShowSubject");
            this.miSBShowSubject.Click += new System.EventHandler(this.miSBContextMenu_Click);
            // 
            // dsPaymentsBindingSource
            // 
            this.dsPaymentsBindingSource.DataMember = "dtCash";
            this.dsPaymentsBindingSource.DataSource = this.dsOrders;
            this.dsPaymentsBindingSource.CurrentChanged += new System.EventHandler(this.dsPaymentsBindingSource_CurrentChanged);
            // 
            // dsOrders
            // 
            this.dsOrders.DataSetName = "dsOrders";
            this.dsOrders.Prefix = "DMdsOrders";
            this.dsOrders.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // dsOrdersBindingSource
            // 
            this.dsOrdersBindingSource.DataMember = "dtOrders";
            this.dsOrdersBindingSource.DataSource = this.dsOrders;
            this.dsOrdersBindingSource.CurrentChanged += new System.EventHandler(this.dsOrdersBindingSource_CurrentChanged);
            // 
            // dsRoutesBindingSource
            // 
            this.dsRoutesBindingSource.DataMember = "dtRoute";
            this.dsRoutesBindingSource.DataSource = this.dsOrders;
            this.dsRoutesBindingSource.CurrentChanged += new System.EventHandler(this.dsRoutesBindingSource_CurrentChanged);
            // 
            // dsPlatByDocBindingSource
            // 
            this.dsPlatByDocBindingSource.AllowNew = false;
            // 
            // FormReestr
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.gridReestr);
            this.Controls.Add(this.statusBarReestr);
            this.Menu = this.mmReestr;
            this.Name = "FormReestr";
            this.Load += new System.EventHandler(this.FormReestr_Load);
            this.Closed += new System.EventHandler(this.FormReestr_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormReestr_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.dsPaymentsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrdersBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsRoutesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsPlatByDocBindingSource)).EndInit();
            // Mono refuses Sort while a BindingSource is being initialised. Its DataGrid also offers
            // a row for adding, which the device's DataGrid has not.
            this.dsPaymentsBindingSource.Sort = "NDoc";
            this.dsOrdersBindingSource.Sort = "NDoc";
            this.dsPaymentsBindingSource.AllowNew = false;
            this.dsOrdersBindingSource.AllowNew = false;
            this.dsRoutesBindingSource.AllowNew = false;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
