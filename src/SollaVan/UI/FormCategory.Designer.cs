namespace SollaVan.UI
{
    partial class FormCategory
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.TreeView tvCategory;
        private System.Windows.Forms.MenuItem miSelect;
        private System.Windows.Forms.MenuItem miCancel;
        private dsProducts dsProducts;
        private SollaVan.dsProductsTableAdapters.ProductCategoryTableAdapter productCategoryTableAdapter;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCategory));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miSelect = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.tvCategory = new System.Windows.Forms.TreeView();
            this.dsProducts = new dsProducts();
            this.productCategoryTableAdapter = new SollaVan.dsProductsTableAdapters.ProductCategoryTableAdapter();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miSelect);
            this.mainMenu1.MenuItems.Add(this.miCancel);
            // 
            // miSelect
            // 
            resources.ApplyResources(this.miSelect, "miSelect");
            this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
            // 
            // miCancel
            // 
            resources.ApplyResources(this.miCancel, "miCancel");
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // tvCategory
            // 
            resources.ApplyResources(this.tvCategory, "tvCategory");
            this.tvCategory.Name = "tvCategory";
            // 
            // dsProducts
            // 
            this.dsProducts.DataSetName = "dsProducts";
            this.dsProducts.Prefix = "";
            this.dsProducts.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // productCategoryTableAdapter
            // 
            this.productCategoryTableAdapter.ClearBeforeFill = true;
            // 
            // FormCategory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tvCategory);
            this.Menu = this.mainMenu1;
            this.Name = "FormCategory";
            this.DoubleClick += new System.EventHandler(this.miSelect_Click);
            this.Load += new System.EventHandler(this.FormCategory_Load);
            this.ResumeLayout(false);
        }
    }
}
