namespace SollaVan.UI
{
    partial class FormCustomers
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCustomers));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miSelect = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.gridCustomers = new System.Windows.Forms.DataGrid();
            this.customerBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.gridCust = new System.Windows.Forms.DataGrid();
            this.contextMenuSort = new System.Windows.Forms.ContextMenu();
            this.miSortName = new System.Windows.Forms.MenuItem();
            this.miSortSaldo = new System.Windows.Forms.MenuItem();
            this.labelCustDetails = new System.Windows.Forms.Label();
            this.sipCustomers = new Microsoft.WindowsCE.Forms.InputPanel();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.labelSearch = new System.Windows.Forms.Label();
            this.btnClearQuickSearch = new System.Windows.Forms.Button();
            this.tbQuickSearch = new System.Windows.Forms.TextBox();
            this.panelInfoCustomer = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.customerBindingSource)).BeginInit();
            this.panelSearch.SuspendLayout();
            this.panelInfoCustomer.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miSelect);
            this.mainMenu1.MenuItems.Add(this.miClose);
            // 
            // miSelect
            // 
            resources.ApplyResources(this.miSelect, "miSelect");
            this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
            // 
            // miClose
            // 
            resources.ApplyResources(this.miClose, "miClose");
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // gridCustomers
            // 
            this.gridCustomers.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            resources.ApplyResources(this.gridCustomers, "gridCustomers");
            this.gridCustomers.Name = "gridCustomers";
            this.gridCustomers.RowHeadersVisible = false;
            this.customerBindingSource.CurrentChanged += new System.EventHandler(this.customerBindingSource_CurrentChanged);
            // Mono's BindingSource tells a list that became empty by its position alone.
            this.customerBindingSource.PositionChanged += new System.EventHandler(this.customerBindingSource_CurrentChanged);
            // 
            // gridCust
            // 
            this.gridCust.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.gridCust.ContextMenu = this.contextMenuSort;
            this.gridCust.DataSource = this.customerBindingSource;
            resources.ApplyResources(this.gridCust, "gridCust");
            this.gridCust.Name = "gridCust";
            this.gridCust.RowHeadersVisible = false;
            this.gridCust.DoubleClick += new System.EventHandler(this.gridCust_DoubleClick);
            // 
            // contextMenuSort
            // 
            this.contextMenuSort.MenuItems.Add(this.miSortName);
            this.contextMenuSort.MenuItems.Add(this.miSortSaldo);
            // 
            // miSortName
            // 
            this.miSortName.Checked = true;
            resources.ApplyResources(this.miSortName, "miSortName");
            this.miSortName.Click += new System.EventHandler(this.miSortName_Click);
            // 
            // miSortSaldo
            // 
            resources.ApplyResources(this.miSortSaldo, "miSortSaldo");
            this.miSortSaldo.Click += new System.EventHandler(this.miSortSaldo_Click);
            // 
            // labelCustDetails
            // 
            resources.ApplyResources(this.labelCustDetails, "labelCustDetails");
            this.labelCustDetails.Name = "labelCustDetails";
            // 
            // sipCustomers
            // 
            this.sipCustomers.EnabledChanged += new System.EventHandler(this.sipCustomers_EnabledChanged);
            // 
            // panelSearch
            // 
            this.panelSearch.Controls.Add(this.labelSearch);
            this.panelSearch.Controls.Add(this.btnClearQuickSearch);
            this.panelSearch.Controls.Add(this.tbQuickSearch);
            resources.ApplyResources(this.panelSearch, "panelSearch");
            this.panelSearch.Name = "panelSearch";
            // 
            // labelSearch
            // 
            resources.ApplyResources(this.labelSearch, "labelSearch");
            this.labelSearch.Name = "labelSearch";
            // 
            // btnClearQuickSearch
            // 
            resources.ApplyResources(this.btnClearQuickSearch, "btnClearQuickSearch");
            this.btnClearQuickSearch.Name = "btnClearQuickSearch";
            this.btnClearQuickSearch.Click += new System.EventHandler(this.btnClearQuickSearch_Click);
            // 
            // tbQuickSearch
            // 
            resources.ApplyResources(this.tbQuickSearch, "tbQuickSearch");
            this.tbQuickSearch.Name = "tbQuickSearch";
            this.tbQuickSearch.TextChanged += new System.EventHandler(this.tbQuickSearch_TextChanged);
            this.tbQuickSearch.GotFocus += new System.EventHandler(this.tbQuickSearch_GotFocus);
            this.tbQuickSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbQuickSearch_KeyPress);
            this.tbQuickSearch.LostFocus += new System.EventHandler(this.tbQuickSearch_LostFocus);
            // 
            // panelInfoCustomer
            // 
            this.panelInfoCustomer.Controls.Add(this.labelCustDetails);
            resources.ApplyResources(this.panelInfoCustomer, "panelInfoCustomer");
            this.panelInfoCustomer.Name = "panelInfoCustomer";
            // 
            // FormCustomers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.gridCust);
            this.Controls.Add(this.panelInfoCustomer);
            this.Controls.Add(this.panelSearch);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "FormCustomers";
            this.Activated += new System.EventHandler(this.FormCustomers_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.customerBindingSource)).EndInit();
            this.panelSearch.ResumeLayout(false);
            this.panelInfoCustomer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miSelect;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.DataGrid gridCustomers;
        private System.Windows.Forms.DataGrid gridCust;
        private System.Windows.Forms.Label labelCustDetails;
        private System.Windows.Forms.ContextMenu contextMenuSort;
        private System.Windows.Forms.MenuItem miSortName;
        private System.Windows.Forms.MenuItem miSortSaldo;
        private System.Windows.Forms.BindingSource customerBindingSource;
        private Microsoft.WindowsCE.Forms.InputPanel sipCustomers;
        private System.Windows.Forms.Panel panelSearch;
        private System.Windows.Forms.TextBox tbQuickSearch;
        private System.Windows.Forms.Button btnClearQuickSearch;
        private System.Windows.Forms.Panel panelInfoCustomer;
        private System.Windows.Forms.Label labelSearch;
    }
}
