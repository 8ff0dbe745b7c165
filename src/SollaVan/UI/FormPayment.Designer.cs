namespace SollaVan.UI
{
    partial class FormPayment
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPayment));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miSave = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.label2 = new System.Windows.Forms.Label();
            this.labelCustomer = new System.Windows.Forms.Label();
            this.tbSumma = new System.Windows.Forms.TextBox();
            this.sipPayment = new Microsoft.WindowsCE.Forms.InputPanel();
            this.btnPayAll = new System.Windows.Forms.Button();
            this.subjectBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dsOrders = new SollaVan.dsOrders();
            this.comboSubject = new System.Windows.Forms.ComboBox();
            this.labelSubjectCap = new System.Windows.Forms.Label();
            this.dtSubjectTableAdapter = new SollaVan.dsOrdersTableAdapters.dtSubjectTableAdapter();
            this.labelSubject = new System.Windows.Forms.Label();
            this.labelPaySlip = new System.Windows.Forms.Label();
            this.tbPaySlip = new System.Windows.Forms.TextBox();
            this.linkCustomer = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.subjectBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).BeginInit();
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
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // labelCustomer
            // 
            resources.ApplyResources(this.labelCustomer, "labelCustomer");
            this.labelCustomer.Name = "labelCustomer";
            // 
            // tbSumma
            // 
            resources.ApplyResources(this.tbSumma, "tbSumma");
            this.tbSumma.Name = "tbSumma";
            this.tbSumma.GotFocus += new System.EventHandler(this.tbSumma_GotFocus);
            this.tbSumma.LostFocus += new System.EventHandler(this.tbSumma_LostFocus);
            // 
            // btnPayAll
            // 
            resources.ApplyResources(this.btnPayAll, "btnPayAll");
            this.btnPayAll.Name = "btnPayAll";
            this.btnPayAll.Click += new System.EventHandler(this.btnPayAll_Click);
            // 
            // subjectBindingSource
            // 
            this.subjectBindingSource.DataMember = "dtSubject";
            this.subjectBindingSource.DataSource = this.dsOrders;
            // 
            // dsOrders
            // 
            this.dsOrders.DataSetName = "dsOrders";
            this.dsOrders.Prefix = "dsOrdersFrmPayment";
            this.dsOrders.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // comboSubject
            // 
            this.comboSubject.DataSource = this.subjectBindingSource;
            this.comboSubject.DisplayMember = "Name";
            resources.ApplyResources(this.comboSubject, "comboSubject");
            this.comboSubject.Name = "comboSubject";
            this.comboSubject.ValueMember = "Id";
            this.comboSubject.SelectedValueChanged += new System.EventHandler(this.comboSubject_SelectedValueChanged);
            // 
            // labelSubjectCap
            // 
            resources.ApplyResources(this.labelSubjectCap, "labelSubjectCap");
            this.labelSubjectCap.Name = "labelSubjectCap";
            // 
            // dtSubjectTableAdapter
            // 
            this.dtSubjectTableAdapter.ClearBeforeFill = true;
            // 
            // labelSubject
            // 
            resources.ApplyResources(this.labelSubject, "labelSubject");
            this.labelSubject.Name = "labelSubject";
            // 
            // labelPaySlip
            // 
            resources.ApplyResources(this.labelPaySlip, "labelPaySlip");
            this.labelPaySlip.Name = "labelPaySlip";
            // 
            // tbPaySlip
            // 
            resources.ApplyResources(this.tbPaySlip, "tbPaySlip");
            this.tbPaySlip.Name = "tbPaySlip";
            this.tbPaySlip.TextChanged += new System.EventHandler(this.tbPaySlip_TextChanged);
            this.tbPaySlip.GotFocus += new System.EventHandler(this.tbPaySlip_GotFocus);
            this.tbPaySlip.LostFocus += new System.EventHandler(this.tbPaySlip_LostFocus);
            // 
            // linkCustomer
            // 
            resources.ApplyResources(this.linkCustomer, "linkCustomer");
            this.linkCustomer.Name = "linkCustomer";
            this.linkCustomer.Click += new System.EventHandler(this.linkCustomer_Click);
            // 
            // FormPayment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.linkCustomer);
            this.Controls.Add(this.tbPaySlip);
            this.Controls.Add(this.labelPaySlip);
            this.Controls.Add(this.comboSubject);
            this.Controls.Add(this.btnPayAll);
            this.Controls.Add(this.tbSumma);
            this.Controls.Add(this.labelCustomer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelSubjectCap);
            this.Controls.Add(this.labelSubject);
            this.Menu = this.mainMenu1;
            this.Name = "FormPayment";
            this.Load += new System.EventHandler(this.FormPayment_Load);
            this.Closed += new System.EventHandler(this.FormPayment_Closed);
            this.Activated += new System.EventHandler(this.FormPayment_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPayment_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.subjectBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsOrders)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelCustomer;
        private System.Windows.Forms.MenuItem miSave;
        private System.Windows.Forms.MenuItem miCancel;
        private System.Windows.Forms.TextBox tbSumma;
        private Microsoft.WindowsCE.Forms.InputPanel sipPayment;
        private System.Windows.Forms.Button btnPayAll;
        private System.Windows.Forms.ComboBox comboSubject;
        private System.Windows.Forms.Label labelSubjectCap;
        private System.Windows.Forms.BindingSource subjectBindingSource;
        private SollaVan.dsOrders dsOrders;
        private SollaVan.dsOrdersTableAdapters.dtSubjectTableAdapter dtSubjectTableAdapter;
        private System.Windows.Forms.Label labelSubject;
        private System.Windows.Forms.Label labelPaySlip;
        private System.Windows.Forms.TextBox tbPaySlip;
        private System.Windows.Forms.LinkLabel linkCustomer;
    }
}
