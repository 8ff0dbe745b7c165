/*
 * Shows a per-subject payments report on one tab, either for a single day or for a date range
 * chosen in a combo box. The combo box, both date pickers and the Refresh menu all route to
 * UpdateForm. UpdateForm shows or hides the second picker for the chosen mode and calls
 * ShowReportBySubject, which refills the typed dataset through the table adapter and totals the
 * sums under the grid. Setting the combo index in Load fires its change event, and that produces
 * the first report.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;


using SollaVan.Business;
using SollaVan.Business.Reports;
using SollaVan.Data;

namespace SollaVan.UI
{
    public class FormReports : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenuReports;
        private MenuItem menuItemRefresh;
        private MenuItem menuItemClose;
        private BindingSource bindingSourceSubject;
        private TabPage tabPageSubject;
        private Label labelSubjectItog;
        private Label label1;
        private DataGrid dataGridSubject;
        private DateTimePicker dtpSubject2;
        private DateTimePicker dtpSubject1;
        private ComboBox comboBoxRSubject;
        private TabControl tabControlReports;
        private DataGridTableStyle dataGridTableStyle1;
        private DataGridTextBoxColumn dataGridTextBoxColumn1;
        private DataGridTextBoxColumn dataGridTextBoxColumn2;
        private dsReports dsReports1;
        private SollaVan.Business.Reports.dsReportsTableAdapters.taSummaBySubject taSummaBySubject1;

        public FormReports()
        {
            InitializeComponent();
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
            this.components = new System.ComponentModel.Container();
            this.mainMenuReports = new MainMenu();
            this.menuItemRefresh = new MenuItem();
            this.menuItemClose = new MenuItem();
            this.tabPageSubject = new TabPage();
            this.labelSubjectItog = new Label();
            this.label1 = new Label();
            this.bindingSourceSubject = new BindingSource(this.components);
            this.dataGridSubject = new DataGrid();
            this.dsReports1 = new dsReports();
            this.dataGridTableStyle1 = new DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new DataGridTextBoxColumn();
            this.dtpSubject2 = new DateTimePicker();
            this.dtpSubject1 = new DateTimePicker();
            this.comboBoxRSubject = new ComboBox();
            this.tabControlReports = new TabControl();
            this.taSummaBySubject1 = new SollaVan.Business.Reports.dsReportsTableAdapters.taSummaBySubject();
            this.tabPageSubject.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceSubject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsReports1)).BeginInit();
            this.tabControlReports.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenuReports
            // 
            this.mainMenuReports.MenuItems.Add(this.menuItemRefresh);
            this.mainMenuReports.MenuItems.Add(this.menuItemClose);
            // 
            // menuItemRefresh
            // 
            this.menuItemRefresh.Text = "Обновить";
            this.menuItemRefresh.Click += new EventHandler(this.menuItemRefresh_Click);
            // 
            // menuItemClose
            // 
            this.menuItemClose.Text = "Закрыть";
            this.menuItemClose.Click += new EventHandler(this.menuItemClose_Click);
            // 
            // tabPageSubject
            // 
            this.tabPageSubject.Controls.Add(this.labelSubjectItog);
            this.tabPageSubject.Controls.Add(this.label1);
            this.tabPageSubject.Controls.Add(this.dataGridSubject);
            this.tabPageSubject.Controls.Add(this.dtpSubject2);
            this.tabPageSubject.Controls.Add(this.dtpSubject1);
            this.tabPageSubject.Controls.Add(this.comboBoxRSubject);
            this.tabPageSubject.Location = new Point(0, 0);
            this.tabPageSubject.Name = "tabPageSubject";
            this.tabPageSubject.Size = new Size(240, 245);
            this.tabPageSubject.Text = "СХ";
            // 
            // labelSubjectItog
            // 
            this.labelSubjectItog.Location = new Point(60, 225);
            this.labelSubjectItog.Name = "labelSubjectItog";
            this.labelSubjectItog.Size = new Size(173, 20);
            this.labelSubjectItog.Text = "(itog)";
            // 
            // label1
            // 
            this.label1.Location = new Point(3, 225);
            this.label1.Name = "label1";
            this.label1.Size = new Size(51, 20);
            this.label1.Text = "Итого:";
            // 
            // bindingSourceSubject
            // 
            this.bindingSourceSubject.AllowNew = false;
            this.bindingSourceSubject.DataMember = "dtSummaBySubject";
            this.bindingSourceSubject.DataSource = this.dsReports1;
            // 
            // dataGridSubject
            // 
            this.dataGridSubject.BackgroundColor = Color.FromArgb(128, 128, 128);
            this.dataGridSubject.DataSource = this.bindingSourceSubject;
            this.dataGridSubject.Location = new Point(0, 63);
            this.dataGridSubject.Name = "dataGridSubject";
            this.dataGridSubject.RowHeadersVisible = false;
            this.dataGridSubject.Size = new Size(240, 159);
            this.dataGridSubject.TabIndex = 3;
            this.dataGridSubject.TableStyles.Add(this.dataGridTableStyle1);
            // 
            // dsReports1
            // 
            this.dsReports1.DataSetName = "dsReports";
            this.dsReports1.Prefix = "";
            this.dsReports1.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
            // Mono's BindingSource names its list after the item type, not the table.
            this.dataGridTableStyle1.MappingName = typeof(System.Data.DataRowView).Name;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "Субъект хозяйствования";
            this.dataGridTextBoxColumn1.MappingName = "Name";
            this.dataGridTextBoxColumn1.NullText = "";
            this.dataGridTextBoxColumn1.Width = 170;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "Сумма";
            this.dataGridTextBoxColumn2.MappingName = "SummaBySubject";
            // 
            // dtpSubject2
            // 
            this.dtpSubject2.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.dtpSubject2.Location = new Point(124, 35);
            this.dtpSubject2.Name = "dtpSubject2";
            this.dtpSubject2.Size = new Size(109, 20);
            this.dtpSubject2.TabIndex = 2;
            this.dtpSubject2.ValueChanged += new EventHandler(this.dtpSubject2_ValueChanged);
            // 
            // dtpSubject1
            // 
            this.dtpSubject1.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.dtpSubject1.Location = new Point(7, 35);
            this.dtpSubject1.Name = "dtpSubject1";
            this.dtpSubject1.Size = new Size(111, 20);
            this.dtpSubject1.TabIndex = 1;
            this.dtpSubject1.ValueChanged += new EventHandler(this.dtpSubject1_ValueChanged);
            // 
            // comboBoxRSubject
            // 
            this.comboBoxRSubject.Items.Add("Сумма платежей за день");
            this.comboBoxRSubject.Items.Add("Сумма платежей за период");
            this.comboBoxRSubject.Location = new Point(7, 7);
            this.comboBoxRSubject.Name = "comboBoxRSubject";
            this.comboBoxRSubject.Size = new Size(226, 22);
            this.comboBoxRSubject.TabIndex = 0;
            this.comboBoxRSubject.SelectedIndexChanged += new EventHandler(this.comboBoxRSubject_SelectedIndexChanged);
            // 
            // tabControlReports
            // 
            this.tabControlReports.Controls.Add(this.tabPageSubject);
            this.tabControlReports.Dock = DockStyle.Fill;
            this.tabControlReports.Location = new Point(0, 0);
            this.tabControlReports.Name = "tabControlReports";
            this.tabControlReports.SelectedIndex = 0;
            this.tabControlReports.Size = new Size(240, 268);
            this.tabControlReports.TabIndex = 0;
            // 
            // taSummaBySubject1
            // 
            this.taSummaBySubject1.ClearBeforeFill = true;
            // 
            // FormReports
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.tabControlReports);
            this.Menu = this.mainMenuReports;
            this.Name = "FormReports";
            this.Text = "Отчеты";
            this.Load += new EventHandler(this.FormReports_Load);
            this.tabPageSubject.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceSubject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsReports1)).EndInit();
            this.tabControlReports.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Closing
        private void menuItemClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        private void FormReports_Load(object sender, EventArgs e)
        {
            // Changing the index raises SelectedIndexChanged, so the day report is built as soon
            // as the form loads.
            comboBoxRSubject.SelectedIndex = 0;
        }


        #region Update
        private void UpdateForm()
        {
            // Mode 0 is a single day and needs only the first picker, while mode 1 is a period and
            // needs both.
            switch (comboBoxRSubject.SelectedIndex)
            {
                case 0:
                    dtpSubject2.Visible = false;
                    break;
                case 1:
                    dtpSubject2.Visible = true;
                    break;

                // With no selection, visibility is left unchanged and the report is still built,
                // which follows the period branch below.
                default:
                    break;
            }

            ShowReportBySubject(comboBoxRSubject.SelectedIndex);           
        }
        #endregion

        private void ShowReportBySubject(int indexReport)
        {
            // Показывает отчет по субъектам хозяйствования

            DateTime d1, d2;
            decimal summa;

            // Time of day is dropped, so the range always starts at midnight.
            d1 = dtpSubject1.Value.Date;

            // The upper bound is the midnight after the last day. With the first picker at the
            // 10th, 15:30, the day mode gives the 10th 00:00 to the 11th 00:00. In period mode, an
            // end date of the 12th gives an upper bound of the 13th 00:00.
            if (indexReport == 0)
            {
                d2 = dtpSubject1.Value.Date.AddDays(1);
            }
            else
            {
                d2 = dtpSubject2.Value.Date.AddDays(1);
            }

            summa = 0;

            // The adapter has ClearBeforeFill set, so the previous report's rows are replaced
            // rather than appended.
            taSummaBySubject1.Fill(dsReports1.dtSummaBySubject, d1, d2);
            // Passing false refreshes the grid's values without rereading the column schema.
            bindingSourceSubject.ResetBindings(false);

            // The total is recomputed from the freshly filled rows, so it always matches what the
            // grid shows. It is 0 when the period has no payments.
            foreach (dsReports.dtSummaBySubjectRow r in dsReports1.dtSummaBySubject)
            {
                summa += r.SummaBySubject;
            }

            // The "C" format uses the current culture's currency symbol and decimal rules.
            labelSubjectItog.Text = summa.ToString("C");
        }

        private void menuItemRefresh_Click(object sender, EventArgs e)
        {
            UpdateForm();
        }

        #region Events
        private void comboBoxRSubject_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateForm();
        }

        private void dtpSubject1_ValueChanged(object sender, EventArgs e)
        {
            UpdateForm();
        }

        private void dtpSubject2_ValueChanged(object sender, EventArgs e)
        {
            UpdateForm();
        }
        #endregion
    }
}
