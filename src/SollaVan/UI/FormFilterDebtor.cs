/*
 * A modal filter dialog for picking a payment due date. The caller first calls FormFilter_Load
 * with an optional date, then shows the form. After it closes, the caller reads Tag, which holds
 * the chosen DateTime only when the user pressed OK and is null otherwise. The subject,
 * payment-type and clear controls are created hidden, so the date picker is the only input the
 * user can change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SollaVan.UI
{
    public class FormFilterDebtor : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miOk;
        private System.Windows.Forms.MenuItem miCancel;
        private System.Windows.Forms.Button btnClearSubject;
        private System.Windows.Forms.LinkLabel linkSubject;
        private System.Windows.Forms.DateTimePicker dtpPaymentDate;
        private System.Windows.Forms.CheckBox cbPlatByDoc;
        private System.Windows.Forms.CheckBox cbPlatWithoutDoc;
        private System.Windows.Forms.Button btnClearFilter;
        private System.Windows.Forms.Label label1;

        public FormFilterDebtor()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        ///  Обработка загрузки формы
        /// </summary>
        internal void FormFilter_Load(DateTime? dueDate)
        {
            // Tag is reset on each load so that a cancelled showing leaves it null rather than
            // holding the date from an earlier OK.
            Tag = null;
            DialogResult = DialogResult.None;
            // A null due date falls back to today. For example, FormFilter_Load(null) shows
            // today's date in the picker.
            dtpPaymentDate.Value = dueDate == null ? DateTime.Today : (DateTime) dueDate;
        }

        private void miOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, which raises Closing, where the
            // result is copied into Tag.
            DialogResult = DialogResult.OK;
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void FormFilterDebtor_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Tag receives the picker's date as a boxed DateTime. This happens only on OK, so
                // Cancel leaves the null set by FormFilter_Load.
                Tag = dtpPaymentDate.Value;
            }
        }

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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miOk = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.btnClearSubject = new System.Windows.Forms.Button();
            this.linkSubject = new System.Windows.Forms.LinkLabel();
            this.dtpPaymentDate = new System.Windows.Forms.DateTimePicker();
            this.cbPlatByDoc = new System.Windows.Forms.CheckBox();
            this.cbPlatWithoutDoc = new System.Windows.Forms.CheckBox();
            this.btnClearFilter = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miOk);
            this.mainMenu1.MenuItems.Add(this.miCancel);
            // 
            // miOk
            // 
            this.miOk.Text = "ОК";
            this.miOk.Click += new System.EventHandler(this.miOk_Click);
            // 
            // miCancel
            // 
            this.miCancel.Text = "Отмена";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // btnClearSubject
            // 
            this.btnClearSubject.Location = new System.Drawing.Point(3, 94);
            this.btnClearSubject.Name = "btnClearSubject";
            this.btnClearSubject.Size = new System.Drawing.Size(21, 19);
            this.btnClearSubject.TabIndex = 0;
            this.btnClearSubject.Text = "X";
            this.btnClearSubject.Visible = false;
            // 
            // linkSubject
            // 
            this.linkSubject.Location = new System.Drawing.Point(30, 94);
            this.linkSubject.Name = "linkSubject";
            this.linkSubject.Size = new System.Drawing.Size(207, 20);
            this.linkSubject.TabIndex = 1;
            this.linkSubject.Text = "Субъект хозяйствования";
            this.linkSubject.Visible = false;
            // 
            // dtpPaymentDate
            // 
            this.dtpPaymentDate.Location = new System.Drawing.Point(111, 55);
            this.dtpPaymentDate.Name = "dtpPaymentDate";
            this.dtpPaymentDate.Size = new System.Drawing.Size(126, 22);
            this.dtpPaymentDate.TabIndex = 3;
            // 
            // cbPlatByDoc
            // 
            this.cbPlatByDoc.Location = new System.Drawing.Point(3, 3);
            this.cbPlatByDoc.Name = "cbPlatByDoc";
            this.cbPlatByDoc.Size = new System.Drawing.Size(234, 20);
            this.cbPlatByDoc.TabIndex = 4;
            this.cbPlatByDoc.Text = "Платежи по документам";
            this.cbPlatByDoc.Visible = false;
            // 
            // cbPlatWithoutDoc
            // 
            this.cbPlatWithoutDoc.Location = new System.Drawing.Point(3, 29);
            this.cbPlatWithoutDoc.Name = "cbPlatWithoutDoc";
            this.cbPlatWithoutDoc.Size = new System.Drawing.Size(234, 20);
            this.cbPlatWithoutDoc.TabIndex = 5;
            this.cbPlatWithoutDoc.Text = "\"Простые\" платежи";
            this.cbPlatWithoutDoc.Visible = false;
            // 
            // btnClearFilter
            // 
            this.btnClearFilter.Location = new System.Drawing.Point(125, 245);
            this.btnClearFilter.Name = "btnClearFilter";
            this.btnClearFilter.Size = new System.Drawing.Size(112, 20);
            this.btnClearFilter.TabIndex = 7;
            this.btnClearFilter.Text = "Очистить";
            this.btnClearFilter.Visible = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(19, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 20);
            this.label1.Text = "Срок оплаты";
            // 
            // FormFilterDebtor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnClearFilter);
            this.Controls.Add(this.cbPlatWithoutDoc);
            this.Controls.Add(this.cbPlatByDoc);
            this.Controls.Add(this.dtpPaymentDate);
            this.Controls.Add(this.linkSubject);
            this.Controls.Add(this.btnClearSubject);
            this.Menu = this.mainMenu1;
            this.Name = "FormFilterDebtor";
            this.Text = "Фильтр";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormFilterDebtor_Closing);
            this.ResumeLayout(false);
        }

    }
}
