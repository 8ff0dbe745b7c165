/*
 * Shows a searchable product list in a grid backed by a SQL Server CE result set, and lets the
 * user add, change or remove order lines by clicking a product. Products_Load prepares each
 * showing: it stores the order, clears both filters, and reuses or rebuilds rsProducts. A null
 * order means browse-only, with the price and ordered columns hidden. The search box and the
 * category picker fill the two SqlWhereString slots, and CreateProductsResultSet swaps in a new
 * result set and disposes the one shown before. Moving the grid's current row copies that row into
 * CurrentOrderDetails, which AddProduct edits through the quantity dialog. Column visibility and
 * widths live in GlobalCache, and changed options are saved on close.
 */
namespace SollaVan.UI
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Data.SqlServerCe;
    using SollaVan.Business;
    using DataGridCustomColumns;
    using Microsoft.WindowsCE.Forms;

    public class FormProducts : Form
    {
        private DataGridCustomTextBoxColumn dgcsCode = new DataGridCustomTextBoxColumn();
        private DataGridCustomTextBoxColumn dgcsName = new DataGridCustomTextBoxColumn();
        private DataGridCustomTextBoxColumn dgcsPrice = new DataGridCustomTextBoxColumn();
        private DataGridCustomTextBoxColumn dgcsStock = new DataGridCustomTextBoxColumn();
        private DataGridCustomTextBoxColumn dgcsOrdered = new DataGridCustomTextBoxColumn();
        private DataGridTableStyle dgtsProduct = new DataGridTableStyle();
        private string lFullName = string.Empty;
        /// <summary>
        /// Holds the product under the grid's current row, refilled by
        /// productsBindingSource_CurrentChanged and consumed by AddProduct.
        /// </summary>
        private OrderDetails CurrentOrderDetails = new OrderDetails();
        /// <summary>
        /// Captured from the input panel in the constructor; its height is how far the search panel
        /// moves up when the panel opens.
        /// </summary>
        private Rectangle BoundsRect;
        /// <summary>
        /// Set while handleGridClick runs, so a second click (a double click also raises Click)
        /// does not open another quantity dialog.
        /// </summary>
        private bool InProcess = false;
        /// <summary>
        /// While true, TextChanged on the search box starts no search, so code can clear the text
        /// without rebuilding the result set.
        /// </summary>
        private bool DontStartSearch = true;
        private Order CurrOrder;
        /// <summary>
        /// Static, so it outlives this form instance; a customer other than the one last loaded
        /// forces the product set to be rebuilt.
        /// </summary>
        private static int LastIdCustomer = 0;
        /// <summary>
        /// Set on creation, after an import, and while a filter is active, so that the next
        /// browse-only load rebuilds the product set.
        /// </summary>
        private bool NeedRefreshProducts = true;
        /// <summary>
        /// True only when an order was passed to Products_Load; without one, clicks do nothing and
        /// the price and ordered columns stay hidden.
        /// </summary>
        private bool CanSelectProducts = false;
        /// <summary>
        /// Stays None until a quantity change is confirmed in AddProduct; miClose_Click returns it
        /// as the form's DialogResult.
        /// </summary>
        private DialogResult DialogRes;
        /// <summary>
        /// Index of the Name column in dgtsProduct (Code, Name, Price, Ordered, Stock); a single
        /// click on it does not open the quantity dialog.
        /// </summary>
        private const int cNUMBERCOLUMNNAME = 1;
        private bool quickSearchMoved = false;
        /// <summary>
        /// Number of characters kept from a long category name on the category button before "..."
        /// is appended.
        /// </summary>
        private const int cLENGTHFILTERTEXT = 18;
        /// <summary>
        /// False when the search text starts with * or %, in which case the search waits for Enter
        /// instead of running on every keystroke.
        /// </summary>
        private bool SearchImmediately = false;
        /// <summary>
        /// Slot 0 holds the name filter and slot 1 the category filter; an empty string means no
        /// filter, and both go to Services.GetProductsResultSet.
        /// </summary>
        private string[] SqlWhereString = new string[2];
        /// <summary>
        /// The result set the grid currently shows; each replacement disposes the previous one only
        /// after the grid has been pointed at the new one.
        /// </summary>
        private SqlCeResultSet rsProducts = null;
        public FormCategory formCategory;
        private IContainer components;
        private MainMenu mmProducts;
        private MenuItem miClose;
        private Panel panelSearch;
        private Button btnCategory;
        private TextBox tbQuickSearch;
        private DataGrid gridProducts;
        private ContextMenu contextMenuProducts;
        private Button btnClearQuickSearch;
        private InputPanel sipProducts;
        private Panel panelInfoProduct;
        private Label labelProductInfo;
        private MenuItem miShowStock;
		private BindingSource productsBindingSource;
        private MenuItem miShowOrdered;
        private MenuItem miShowProductCode;
        private dsProducts dsProducts;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProducts));
            this.mmProducts = new System.Windows.Forms.MainMenu();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.btnClearQuickSearch = new System.Windows.Forms.Button();
            this.btnCategory = new System.Windows.Forms.Button();
            this.tbQuickSearch = new System.Windows.Forms.TextBox();
            this.productsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.gridProducts = new System.Windows.Forms.DataGrid();
            this.contextMenuProducts = new System.Windows.Forms.ContextMenu();
            this.miShowStock = new System.Windows.Forms.MenuItem();
            this.miShowOrdered = new System.Windows.Forms.MenuItem();
            this.miShowProductCode = new System.Windows.Forms.MenuItem();
            this.sipProducts = new Microsoft.WindowsCE.Forms.InputPanel();
            this.panelInfoProduct = new System.Windows.Forms.Panel();
            this.labelProductInfo = new System.Windows.Forms.Label();
            this.dsProducts = new dsProducts();
            this.panelSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productsBindingSource)).BeginInit();
            this.panelInfoProduct.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dsProducts)).BeginInit();
            this.SuspendLayout();
            // 
            // mmProducts
            // 
            this.mmProducts.MenuItems.Add(this.miClose);
            // 
            // miClose
            // 
            resources.ApplyResources(this.miClose, "miClose");
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // panelSearch
            // 
            this.panelSearch.Controls.Add(this.btnClearQuickSearch);
            this.panelSearch.Controls.Add(this.btnCategory);
            this.panelSearch.Controls.Add(this.tbQuickSearch);
            resources.ApplyResources(this.panelSearch, "panelSearch");
            this.panelSearch.Name = "panelSearch";
            // 
            // btnClearQuickSearch
            // 
            resources.ApplyResources(this.btnClearQuickSearch, "btnClearQuickSearch");
            this.btnClearQuickSearch.Name = "btnClearQuickSearch";
            this.btnClearQuickSearch.Click += new System.EventHandler(this.btnClearQuickSearch_Click);
            // 
            // btnCategory
            // 
            resources.ApplyResources(this.btnCategory, "btnCategory");
            this.btnCategory.Name = "btnCategory";
            this.btnCategory.Click += new System.EventHandler(this.btnCategory_Click);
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
            // productsBindingSource
            // 
            this.productsBindingSource.CurrentChanged += new System.EventHandler(this.productsBindingSource_CurrentChanged);
            // 
            // gridProducts
            // 
            this.gridProducts.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.gridProducts.ContextMenu = this.contextMenuProducts;
            this.gridProducts.DataSource = this.productsBindingSource;
            resources.ApplyResources(this.gridProducts, "gridProducts");
            this.gridProducts.Name = "gridProducts";
            this.gridProducts.RowHeadersVisible = false;
            this.gridProducts.DoubleClick += new System.EventHandler(this.gridProducts_DoubleClick);
            this.gridProducts.Click += new System.EventHandler(this.gridProducts_Click);
            // 
            // contextMenuProducts
            // 
            this.contextMenuProducts.MenuItems.Add(this.miShowStock);
            this.contextMenuProducts.MenuItems.Add(this.miShowOrdered);
            this.contextMenuProducts.MenuItems.Add(this.miShowProductCode);
            // 
            // miShowStock
            // 
            resources.ApplyResources(this.miShowStock, "miShowStock");
            this.miShowStock.Click += new System.EventHandler(this.miShowStock_Click);
            // 
            // miShowOrdered
            // 
            resources.ApplyResources(this.miShowOrdered, "miShowOrdered");
            this.miShowOrdered.Click += new System.EventHandler(this.miShowOrdered_Click);
            // 
            // miShowProductCode
            // 
            resources.ApplyResources(this.miShowProductCode, "miShowProductCode");
            this.miShowProductCode.Click += new System.EventHandler(this.miShowProductCode_Click);
            // 
            // sipProducts
            // 
            this.sipProducts.EnabledChanged += new System.EventHandler(this.sipProducts_EnabledChanged);
            // 
            // panelInfoProduct
            // 
            this.panelInfoProduct.BackColor = System.Drawing.SystemColors.HighlightText;
            this.panelInfoProduct.Controls.Add(this.labelProductInfo);
            resources.ApplyResources(this.panelInfoProduct, "panelInfoProduct");
            this.panelInfoProduct.Name = "panelInfoProduct";
            // 
            // labelProductInfo
            // 
            resources.ApplyResources(this.labelProductInfo, "labelProductInfo");
            this.labelProductInfo.Name = "labelProductInfo";
            // 
            // dsProducts
            // 
            this.dsProducts.DataSetName = "dsProducts";
            this.dsProducts.Prefix = "dsProductsFrmProducts";
            this.dsProducts.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // FormProducts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.gridProducts);
            this.Controls.Add(this.panelInfoProduct);
            this.Controls.Add(this.panelSearch);
            this.Menu = this.mmProducts;
            this.Name = "FormProducts";
            this.Closed += new System.EventHandler(this.FormProducts_Closed);
            this.Activated += new System.EventHandler(this.FormProducts_Activated);
            this.panelSearch.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.productsBindingSource)).EndInit();
            this.panelInfoProduct.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dsProducts)).EndInit();
            this.ResumeLayout(false);

        }

        public FormProducts()
        {
            InitializeComponent();
            #region Initialize object for this app
            // The category dialog is created once and shared through GlobalCache, so it keeps its
            // state between uses.
            formCategory = new FormCategory();
            GlobalCache.formCategory = formCategory;
            this.BoundsRect = this.sipProducts.Bounds;
            this.miShowStock.Checked = GlobalCache.I.ShowStock;
            this.miShowOrdered.Checked = GlobalCache.I.ShowOrdered;
            this.miShowProductCode.Checked = GlobalCache.I.ShowProductCode;
            #endregion
            
            // An import marks the browse-only product set stale; the next Products_Load then
            // rebuilds it.
            Import.ImportDoneEvent += new EventHandler(Import_ImportDoneEvent);
            #region DataGrid initialize
            // Columns are added in the order Code, Name, Price, Ordered, Stock; cNUMBERCOLUMNNAME
            // relies on Name being at index 1.
            this.dgcsCode.Owner = this.gridProducts;
            this.dgcsCode.HeaderText = "Код";
            this.dgcsCode.MappingName = "Code";
            this.dgcsCode.ReadOnly = true;
            this.dgtsProduct.GridColumnStyles.Add(dgcsCode);

            this.dgcsName.Owner = this.gridProducts;
            this.dgcsName.HeaderText = Translator.GetString("ProductName");
            this.dgcsName.MappingName = "Name";
            this.dgcsName.ReadOnly = true;
            this.dgtsProduct.GridColumnStyles.Add(dgcsName);

            this.dgcsPrice.Owner = this.gridProducts;
            this.dgcsPrice.HeaderText = Translator.GetString("Price");
            this.dgcsPrice.MappingName = "Price";
            this.dgcsPrice.Format = GlobalCache.cFORMATMONEY;
            this.dgcsPrice.Alignment = HorizontalAlignment.Right;
            this.dgcsPrice.ReadOnly = true;
            this.dgtsProduct.GridColumnStyles.Add(dgcsPrice);

            this.dgcsOrdered.Owner = this.gridProducts;
            this.dgcsOrdered.HeaderText = Translator.GetString("Ordered");
            this.dgcsOrdered.MappingName = "Ordered";
            this.dgcsOrdered.Format = GlobalCache.cFORMATQUANTITY;
            this.dgcsOrdered.Alignment = HorizontalAlignment.Right;
            this.dgcsOrdered.ReadOnly = true;
            this.dgtsProduct.GridColumnStyles.Add(dgcsOrdered);
            
            this.dgcsStock.Owner = this.gridProducts;
            this.dgcsStock.HeaderText = Translator.GetString("Stock");
            this.dgcsStock.MappingName = "Stock";
            this.dgcsStock.Format = GlobalCache.cFORMATQUANTITY;
            this.dgcsStock.Alignment = HorizontalAlignment.Right;
            this.dgcsStock.ReadOnly = true;
            this.dgtsProduct.GridColumnStyles.Add(dgcsStock);
            
            // Mono's BindingSource names its list after the item type.
            this.dgtsProduct.MappingName = typeof(RowView).Name;
            this.gridProducts.TableStyles.Add(this.dgtsProduct);
            // A stored width of -1 means none was saved yet, so one is derived from the grid width
            // and stored. Example: a 240-pixel grid gives price 43 (43.2 truncated), stock 40,
            // ordered 38 and code 43.
            if (GlobalCache.I.ColumnPriceWidth > -1)
            {
                this.dgcsPrice.Width = GlobalCache.I.ColumnPriceWidth;
            }
            else
            {
                this.dgcsPrice.Width = (int)(this.gridProducts.Width * 0.18);
                GlobalCache.I.ColumnPriceWidth = this.dgcsPrice.Width;
            }
            if (GlobalCache.I.ColumnStockWidth > -1)
            {
                this.dgcsStock.Width = GlobalCache.I.ColumnStockWidth;
            }
            else
            {
                this.dgcsStock.Width = (int)(this.gridProducts.Width * 0.17);
                GlobalCache.I.ColumnStockWidth = this.dgcsStock.Width;
            }
            if (GlobalCache.I.ColumnOrderedWidth > -1)
            {
                this.dgcsOrdered.Width = GlobalCache.I.ColumnOrderedWidth;
            }
            else
            {
                this.dgcsOrdered.Width = (int)(this.gridProducts.Width * 0.16);
                GlobalCache.I.ColumnOrderedWidth = this.dgcsOrdered.Width;
            }
            if (GlobalCache.I.ColumnCodeWidth > -1)
            {
                this.dgcsCode.Width = GlobalCache.I.ColumnCodeWidth;
            }
            else
            {
                this.dgcsCode.Width = (int)(this.gridProducts.Width * 0.18);
                GlobalCache.I.ColumnCodeWidth = this.dgcsCode.Width;
            }
            // Name gets what Price, Stock and Ordered leave plus the scroll allowance;
            // ChangeColumnVisible recomputes it on every load, then also taking Code and hidden
            // columns into account.
            this.dgcsName.Width = this.gridProducts.Width - this.dgcsPrice.Width - this.dgcsStock.Width - this.dgcsOrdered.Width - GlobalCache.cSCROLLWIDTH;
            #endregion
        }
        private void Import_ImportDoneEvent(object sender, EventArgs e)
        {
            NeedRefreshProducts = true;
        }
        /// <summary>
        /// Method for load form
        /// </summary>
        /// <param name="_currOrder"></param>
        public void Products_Load(Order _currOrder)
        {
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            // Mono's DataGrid takes a current row only once its window exists, as it does on the
            // device from the start; Mono also drops the window when the dialog closes.
            this.gridProducts.Handle.ToString();
            // Reset so that closing without confirming any quantity reports None to the caller.
            this.DialogRes = DialogResult.None;
            // The search box is cleared with searching suppressed, so no result set is built here
            // for the empty text.
            this.DontStartSearch = true;
            this.tbQuickSearch.Text = string.Empty;
            this.DontStartSearch = false;
            this.btnCategory.Text = FormCategory.cALLCATEGORIES;
            // Both filters are dropped on every load, so the list always opens unfiltered and with
            // all categories.
            this.SqlWhereString[0] = string.Empty;
            this.SqlWhereString[1] = string.Empty;
            this.CurrOrder = _currOrder;
            this.CanSelectProducts = CurrOrder != null;
            this.miShowOrdered.Enabled = this.CanSelectProducts;
            // Kept so the result set in use before the rebuild below can be disposed once the grid
            // shows the new one.
            SqlCeResultSet rsShown = rsProducts;
            if (CanSelectProducts)
            {
                // The set is rebuilt only for a different customer or when flagged; otherwise the
                // one built for the same customer is shown again.
                if (CurrOrder.Customer.Id != LastIdCustomer || NeedRefresh.Products)
                {   //создаем результсет
                    Services.PrepareColumnOrdered(this.CurrOrder.OrderDetailsCollection);  // подготавливаем поле Заказывается
                    rsProducts = Services.GetProductsResultSet(CurrOrder.IdPrice, SqlWhereString);
                    NeedRefresh.Products = false;
                    LastIdCustomer = CurrOrder.Customer.Id;
                }
            }
            else
            {
                // Resetting the remembered customer makes the next load with an order, for any
                // customer with a non-zero Id, rebuild its product set.
                LastIdCustomer = 0;
                if (NeedRefreshProducts)
                {
                    rsProducts = Services.GetProductsResultSet(0, SqlWhereString);
                    NeedRefreshProducts = false;
                }
            }
            // Binds the grid to the result set chosen above, whether it was just built or kept
            // from an earlier load.
            Services.SetGridList(this.gridProducts, this.productsBindingSource, this.rsProducts.ResultSetView);
            // A result set replaced above is closed once the grid has let go of it.
            if (rsShown != null && rsShown != rsProducts)
                rsShown.Dispose();
            // Applies the menu checks and the order mode to column widths, since the mode may have
            // changed since the last load.
            this.ChangeColumnVisible();

            Cursor.Current = Cursors.Default;
            Application.DoEvents();
        }
        /// <summary>
        /// Activate form
        /// </summary>
        private void FormProducts_Activated(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            Application.DoEvents();
        }
        /// <summary>
        /// Hides a column by giving it width 0; shown columns take their width from GlobalCache and
        /// Name takes whatever is left.
        /// </summary>
        private void ChangeColumnVisible()
        {
            this.dgcsStock.Width = this.miShowStock.Checked ? GlobalCache.I.ColumnStockWidth : 0;
            // Ordered can only be shown when there is an order, whatever the menu check says.
            if (CanSelectProducts)
            {
                this.dgcsOrdered.Width = this.miShowOrdered.Checked ? GlobalCache.I.ColumnOrderedWidth : 0;
            }
            else
            {
                this.dgcsOrdered.Width = 0;
            }
            // Price is shown only in order mode, with no menu option of its own.
            this.dgcsPrice.Width = CanSelectProducts ? GlobalCache.I.ColumnPriceWidth : 0;
            this.dgcsCode.Width = this.miShowProductCode.Checked ? GlobalCache.I.ColumnCodeWidth : 0;
            // Name gets the leftover width after Price, Stock, Ordered and Code plus 34 pixels of
            // margin; a hidden column has width 0. Example: grid 240, price 43, stock 40, the
            // others hidden gives name 240 - 117 = 123.
            this.dgcsName.Width = this.gridProducts.Width - (dgcsPrice.Width + dgcsStock.Width + dgcsOrdered.Width + dgcsCode.Width + GlobalCache.cSCROLLWIDTH);
        }
        /// <summary>
        /// Text starting with * or % turns the box gray and waits for Enter; any other text,
        /// including empty text, searches on every change.
        /// </summary>
        private void tbQuickSearch_TextChanged(object sender, EventArgs e)
        {
            if (DontStartSearch) return;
            if ((tbQuickSearch.Text.StartsWith("*")) || (tbQuickSearch.Text.StartsWith("%")))
            {
                SearchImmediately = false;
                this.tbQuickSearch.BackColor = SystemColors.GrayText;
            }
            else
            {
                SearchImmediately = true;
                this.tbQuickSearch.BackColor = SystemColors.Window;
            }
            // a lone * waits for more input
            if (this.tbQuickSearch.Text == "*") 
            {
                return;
            }
            if (SearchImmediately) StartSearch();
        }
        /// <summary>
        /// Builds the name filter from the search text and rebuilds the product set. Example:
        /// "*o'k" becomes "%O''K" and then "Product.Name LIKE '%O''K%' ".
        /// </summary>
        private void StartSearch()
        {
            System.Text.StringBuilder sbReq = new System.Text.StringBuilder();
            // Quotes are doubled so the text stays inside the SQL string literal, and * is turned
            // into the SQL LIKE wildcard %.
            string filter = this.tbQuickSearch.Text.Replace("'","''");
            filter = filter.Replace("*", "%");
            // Empty text clears the name filter instead of producing a LIKE that matches every
            // name.
            if (filter != string.Empty)
            {
                sbReq.Append("Product.Name LIKE '");
                // The filter is upper-cased while the column is not converted, so matching depends
                // on how names are stored and compared by the database.
                sbReq.Append(filter.ToUpper());
                sbReq.Append("%' ");
                SqlWhereString[0] = sbReq.ToString();
            }
            else
            {
                SqlWhereString[0] = string.Empty;
            }

            CreateProductsResultSet();
        }
        private void tbQuickSearch_GotFocus(object sender, EventArgs e)
        {
            // Opening the input panel raises sipProducts_EnabledChanged, which moves the search
            // panel above the keyboard.
            this.sipProducts.Enabled = true;  
        }
        /// <summary>
        /// Hides the input panel unless focus moved to a search panel button
        /// </summary>
        private void tbQuickSearch_LostFocus(object sender, EventArgs e)
        {
            if ((!this.btnClearQuickSearch.Focused) && (!this.btnCategory.Focused))
            {
                this.sipProducts.Enabled = false;   
            }
        }
        private void tbQuickSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter starts the search only in deferred mode; in immediate mode the text change has
            // already searched.
            if ((e.KeyChar == '\r') && (!SearchImmediately))
            {
                StartSearch();
            }
        }
        private void btnStartSearch_Click(object sender, EventArgs e)
        {
            StartSearch();
        }
        private void btnClearQuickSearch_Click(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which in immediate mode drops the name filter
            // and rebuilds the list.
            this.tbQuickSearch.Text = string.Empty;
            this.tbQuickSearch.Focus();
        }
        /// <summary>
        /// Moves the search panel above the opened input panel and shrinks the grid; on close,
        /// restores docking only if the panel was moved.
        /// </summary>
        private void sipProducts_EnabledChanged(object sender, EventArgs e)
        {
            if (this.sipProducts.Enabled)
            {
                quickSearchMoved = true;
                this.gridProducts.Dock = DockStyle.Top;
                // Example: an input panel 80 high and an info panel 20 high shrink the grid by 60,
                // while the search panel moves up by 80.
                this.gridProducts.Height = this.gridProducts.Height - (BoundsRect.Height - this.panelInfoProduct.Height);
                this.panelSearch.Dock = DockStyle.None;
                this.panelSearch.Top = this.panelSearch.Top - BoundsRect.Height;
            }
            else
            {
                if (quickSearchMoved)
                {
                    quickSearchMoved = false;              
                    this.panelSearch.Dock = DockStyle.Bottom;
                    this.gridProducts.Dock = DockStyle.Fill;
                }
            }
        }
        private void btnCategory_Click(object sender, EventArgs e)
        {
            this.ChangeCategory(); 
        }
        /// <summary>
        /// Shows the category dialog; on OK the name filter is dropped and the category filter is
        /// set from the dialog's Tag, an array of category id and display name.
        /// </summary>
        private void ChangeCategory()
        {
            if (this.formCategory.ShowDialog() == DialogResult.OK)
            {
                // The button stays disabled while the product set is rebuilt, and the search text
                // is cleared with searching suppressed, so only one rebuild runs.
                this.btnCategory.Enabled = false;
                this.DontStartSearch = true;
                this.tbQuickSearch.Text = string.Empty;
                this.SqlWhereString[0] = string.Empty;
                this.DontStartSearch = false;

                if (this.formCategory.Tag != null)
                {
                    object[] category = (object[])this.formCategory.Tag;
                    // Category id 0 stands for all categories and clears the category filter.
                    if ((int)category[0] == 0)
                    {
                        this.SqlWhereString[1] = string.Empty;
                    }
                    else
                    {
                        this.SqlWhereString[1] = "IdCategory = " + category[0].ToString();
                    }

                    // Example: a 25-character name shows as its first 18 characters, trimmed, plus
                    // "..."; a name of 19 characters or fewer is shown whole.
                    if (category[1].ToString().Length > 19)
                    {
                        this.btnCategory.Text = category[1].ToString().Substring(0, cLENGTHFILTERTEXT).Trim() + "...";
                    }
                    else
                    {
                        this.btnCategory.Text = category[1].ToString();
                    }

                    CreateProductsResultSet();
                }
                this.btnCategory.Enabled = true;

            }
            // Focus returns to the grid whether the dialog was confirmed or cancelled.
            this.gridProducts.Focus();

        }
        /// <summary>
        /// Opens the quantity dialog for the current product: a new line when the order lacks it,
        /// otherwise an edit of the existing line.
        /// </summary>
        private void AddProduct()
        {
            // Nothing happens without a current product, and a product whose price is 0 (also the
            // value used for a null price) is refused with a message.
            if (CurrentOrderDetails == null) return;
            if (this.CurrentOrderDetails.Empty()) return;
            if (CurrentOrderDetails.RowPrice == 0)
            {
                MessageBox.Show(Translator.GetString("ProductWithoutPrice"),
                                Translator.GetString("Error"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand,
                                MessageBoxDefaultButton.Button1
                                );
                return;
            }
            // Returns the order's existing line for this product, or null when the order has none,
            // in which case the current product becomes the candidate line.
            OrderDetails newOrderDetails = CurrOrder.BeginEditOrderDetails(CurrentOrderDetails.Product.idProduct);
            // Stock is read before the dialog so SafeStock receives the value the product had
            // before the change.
            decimal CurrentStock = CurrentOrderDetails.Product.Stock;
            decimal newQuantity = 0;
            FormQuantity frmQuantity = new FormQuantity();
            if (newOrderDetails != null)
            {
                frmQuantity.FormQuantity_Load(newOrderDetails, CurrOrder.Summa);
            }
            else
            {
                CurrOrder.FillOrderDetails(CurrentOrderDetails);
                frmQuantity.FormQuantity_Load(CurrentOrderDetails, CurrOrder.Summa);
            }

            if (frmQuantity.ShowDialog() == DialogResult.OK)
            {
                // The dialog returns the chosen quantity as a boxed decimal in its Tag.
                newQuantity = (decimal)frmQuantity.Tag;

                if (newOrderDetails == null)
                {   //добавляем новый элемент заказа
                    // A new line with quantity 0 is not added.
                    if (newQuantity != 0)
                    {
                        CurrentOrderDetails.Quantity = newQuantity;
                        Services.SafeStock(CurrentOrderDetails.Product.idProduct, CurrentStock, null);
                        CurrOrder.AddOrderDetails(CurrentOrderDetails);
                    }
                }
                else
                {   
                    if (newQuantity == 0)
                    {   // удаляем элемент заказа
                        Services.SafeStock(CurrentOrderDetails.Product.idProduct, CurrentStock, null);
                        CurrOrder.DeleteOrderDetailsCurrent();
                    }
                    else
                    {   // изменяем количество в элементе заказа
                        Services.SafeStock(CurrentOrderDetails.Product.idProduct, CurrentStock, null);
                        CurrOrder.SetNewQuantity((decimal)frmQuantity.Tag);
                    }
                }
                // Writes the new stock and ordered quantity back into the grid's result set for
                // the order's current product.
                Services.UpdateProductGridColumns(CurrOrder.CurrentStock.IdProduct, CurrOrder.CurrentStock.Stock, newQuantity);
                // Moving away and back leaves the position unchanged but raises CurrentChanged, so
                // CurrentOrderDetails is reloaded from the updated row; a list with one row is
                // rebound instead.
                if (this.productsBindingSource.Count > 1)
                {
                    if (this.productsBindingSource.Position == 0)
                    {
                        this.productsBindingSource.MoveNext();
                        this.productsBindingSource.MovePrevious();                        
                    }
                    else
                    {   
                        this.productsBindingSource.MovePrevious();
                        this.productsBindingSource.MoveNext();
                    }
                }
                else
                {
                    this.productsBindingSource.DataSource = this.rsProducts.ResultSetView;
                }
                this.gridProducts.Refresh();
                // Marks that the order changed, so closing the form reports OK.
                this.DialogRes = DialogResult.OK;
            }
            // Called on both OK and cancel, pairing with BeginEditOrderDetails above.
            CurrOrder.EndEditOrderDetails();
            frmQuantity.Dispose();
        }
        /// <summary>
        /// Rebuilds rsProducts from both filters for the current mode, binds it to the grid, then
        /// disposes the result set that was shown before.
        /// </summary>
        private void CreateProductsResultSet()
        {
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            // With any filter active, both refresh flags are set; since Products_Load drops the
            // filters, its next call then builds an unfiltered set instead of reusing this
            // filtered one.
            if ((SqlWhereString[0] != string.Empty) || (SqlWhereString[1] != string.Empty))
            {
                NeedRefreshProducts = true;
                NeedRefresh.Products = true;
            }
            SqlCeResultSet rsShown = rsProducts;
            if (this.CanSelectProducts)
            {
                rsProducts = Services.GetProductsResultSet(CurrOrder.IdPrice, SqlWhereString);
            }
            else
            {
                rsProducts = Services.GetProductsResultSet(0, SqlWhereString);
            }

            if (!rsProducts.HasRows)
            {  
                // With no rows there is no current product, so the selection is cleared to stop
                // AddProduct acting on a stale product. Mono's BindingSource reports no current
                // change for a list that became empty, so its details line is cleared here.
                this.CurrentOrderDetails.Clear();
                this.labelProductInfo.Text = string.Empty;
            }
            Services.SetGridList(this.gridProducts, this.productsBindingSource, this.rsProducts.ResultSetView);
            // The grid has let go of the result set shown before, so it is closed now.
            rsShown.Dispose();
            
            Cursor.Current = Cursors.Default;
            Application.DoEvents();
        }
        private void gridProducts_Click(object sender, EventArgs e)
        {
            handleGridClick(1);
        }
        private void gridProducts_DoubleClick(object sender, EventArgs e)
        {
            handleGridClick(2);
        }
        /// <summary>
        /// clickCount 1 is a single click and 2 a double click; a single click on the Name column
        /// is ignored, while clicks elsewhere and double clicks open the quantity dialog.
        /// </summary>
        private void handleGridClick(int clickCount)
        {
            if (!CanSelectProducts) return;
            if (clickCount == 1)
            {
                if (this.gridProducts.CurrentCell.ColumnNumber == cNUMBERCOLUMNNAME)
                {
                    return;
                }
            }
            if (InProcess) return;
            InProcess = true;

            // Suppresses searching while the dialog runs, and the grid is disabled so it takes no
            // input until AddProduct returns.
            DontStartSearch = true;

            this.btnClearQuickSearch.Focus();
            this.gridProducts.Enabled = false;
            AddProduct();
            this.gridProducts.Enabled = true;
            this.gridProducts.Focus();
            DontStartSearch = false;
            InProcess = false;
                                          
        }
        /// <summary>
        /// Each show/hide menu item toggles its own check and re-applies all column widths; the
        /// checks are saved only when the form closes.
        /// </summary>
        private void miShowStock_Click(object sender, EventArgs e)
        {
            this.miShowStock.Checked = !this.miShowStock.Checked;
            this.ChangeColumnVisible();
        }
        private void miShowOrdered_Click(object sender, EventArgs e)
        {
            this.miShowOrdered.Checked = !this.miShowOrdered.Checked;
            this.ChangeColumnVisible();
        }
        private void miShowProductCode_Click(object sender, EventArgs e)
        {
            this.miShowProductCode.Checked = !this.miShowProductCode.Checked;
            this.ChangeColumnVisible();   
        }
        /// <summary>
        /// Copies the row now under the cursor into the info label and, in order mode, into
        /// CurrentOrderDetails.
        /// </summary>
        private void productsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            lFullName = string.Empty;
            try
            {
                lFullName = this.rsProducts.GetString(this.rsProducts.GetOrdinal("FullName"));
            }
            catch (System.InvalidOperationException)
            {
                // When the row cannot be read, the finally block still clears the label and
                // CurrentOrderDetails keeps its previous contents.
                return;
            }
            finally
            {
                this.labelProductInfo.Text = lFullName;
            }

            if (CanSelectProducts)
            {
                this.CurrentOrderDetails.Clear();
                this.CurrentOrderDetails.Product.FullName = lFullName;
                this.CurrentOrderDetails.Product.idProduct = this.rsProducts.GetInt32(this.rsProducts.GetOrdinal("Id"));
                this.CurrentOrderDetails.Product.Name = this.rsProducts.GetString(this.rsProducts.GetOrdinal("Name"));
                this.CurrentOrderDetails.Stock = this.rsProducts.GetDecimal(this.rsProducts.GetOrdinal("Stock"));
                this.CurrentOrderDetails.Quantity = this.rsProducts.GetDecimal(this.rsProducts.GetOrdinal("Ordered"));
                // A null price is stored as 0, which AddProduct refuses with its no-price message.
                if (this.rsProducts["Price"] == DBNull.Value)
                {
                    this.CurrentOrderDetails.RowPrice = 0;
                }
                else
                {
                    this.CurrentOrderDetails.RowPrice = this.rsProducts.GetDecimal(this.rsProducts.GetOrdinal("Price"));
                }
            }


        }
        private void miClose_Click(object sender, EventArgs e)
        {
            // Returns OK if any quantity was confirmed during this showing, otherwise None.
            this.DialogResult = DialogRes;
            this.Close();
        }
        /// <summary>
        /// Writes back only the options that differ from GlobalCache, updating the cache and saving
        /// each changed option by name.
        /// </summary>
        private void FormProducts_Closed(object sender, EventArgs e)
        {
            if (this.miShowStock.Checked != GlobalCache.I.ShowStock)
            {
                GlobalCache.I.ShowStock = this.miShowStock.Checked;
                Services.SaveAppOptions("ShowStock", this.miShowStock.Checked.ToString(), true);
            }
            if (this.miShowOrdered.Checked != GlobalCache.I.ShowOrdered)
            {
                GlobalCache.I.ShowOrdered = this.miShowOrdered.Checked;
                Services.SaveAppOptions("ShowOrdered", this.miShowOrdered.Checked.ToString(), true);
            }
            if (this.miShowProductCode.Checked != GlobalCache.I.ShowProductCode)
            {
                GlobalCache.I.ShowProductCode = this.miShowProductCode.Checked;
                Services.SaveAppOptions("ShowProductCode", this.miShowProductCode.Checked.ToString(), true);    
            }
        }
    }
}
