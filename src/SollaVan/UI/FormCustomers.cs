using System;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using DataGridCustomColumns;
using DM_Business = SollaVan.Business;

namespace SollaVan.UI
{
    public partial class FormCustomers : Form
    {
        private string SqlLikeString = string.Empty;
        DataGridCustomTextBoxColumn dgtbName = new DataGridCustomTextBoxColumn();
        DataGridCustomTextBoxColumn dgtbSaldo = new DataGridCustomTextBoxColumn();
        bool ReadOnly;
        DataGridTableStyle dgtsCustomer = new DataGridTableStyle();
        DM_Business.Customer currCust;
        SqlCeResultSet rsCustomers;
        static string Sort;
        private bool quickSearchMoved;
        private System.Drawing.Rectangle BoundsRect;

        /// <summary>
        /// Воизбежание срабатывания события при программном изменении текста в поиске
        /// </summary>
        private bool DontStartSearch;

        public FormCustomers()
        {
            InitializeComponent();

            Sort = "Name";
            BoundsRect = this.sipCustomers.Bounds;
            
            dgtbName.Owner = gridCust;
            dgtbName.HeaderText = DM_Business.Translator.GetString("CustomerName");
            dgtbName.MappingName = "Name";
            dgtbName.ReadOnly = true;
            dgtsCustomer.GridColumnStyles.Add(dgtbName);

            dgtbSaldo.Owner = gridCust;
            dgtbSaldo.HeaderText = DM_Business.Translator.GetString("Saldo");
            dgtbSaldo.MappingName = "CurrentSaldo";
            dgtbSaldo.Alignment = HorizontalAlignment.Right;
            dgtbSaldo.Format = DM_Business.GlobalCache.cFORMATMONEY;
            dgtbSaldo.ReadOnly = true;
            dgtsCustomer.GridColumnStyles.Add(dgtbSaldo);

            // Mono's BindingSource names its list after the item type.
            dgtsCustomer.MappingName = typeof(RowView).Name;
            gridCust.TableStyles.Add(dgtsCustomer);
            
            // The balance column takes about a quarter of the grid; the name gets the rest minus
            // 34 pixels. Example: width 240 gives 57 and 149.
            dgtbSaldo.Width = (int)(gridCust.Width * (DM_Business.GlobalCache.cpcSUMMAWIDTH / 100.0));
            dgtbName.Width = gridCust.Width - dgtbSaldo.Width - DM_Business.GlobalCache.cSCROLLWIDTH;

        }

        public void Customers_Load(bool readOnly)
        {
            Application.DoEvents();
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();

            // Mono's DataGrid takes a current row only once its window exists, as it does on the
            // device from the start; Mono also drops the window when the dialog closes.
            gridCust.Handle.ToString();

            // The flag keeps restoring the saved text from starting another search. The search
            // box shows the wildcard as the user typed it.
            DontStartSearch = true;
            this.tbQuickSearch.Text = SqlLikeString.Replace("%", "*"); // Поле может быть пустым
            DontStartSearch = false;

            // The result set is reused across calls unless it is flagged stale or has never been
            // built; the search text is restored above so the filter matches it.
            if (DM_Business.NeedRefresh.Customers || rsCustomers == null)
            {
                RebuildResultSet(false);
                DM_Business.NeedRefresh.Customers = false;
            }

            // A fresh customer object is filled from the current row; Tag hands this same
            // instance to the caller. A list given again raises no row change, so it is filled
            // here too.
            currCust = new DM_Business.Customer();
            DM_Business.Services.SetGridList(gridCust, customerBindingSource, rsCustomers.ResultSetView);
            SelectCurrent();
            GetCustomerAndShowInfo();
            ReadOnly = readOnly;
            if (ReadOnly)
            {
                this.miSelect.Enabled = false;
                this.miClose.Text = "Закрыть";
            }
            else
            {
                this.miSelect.Enabled = true;
                this.miClose.Text = "Отмена";
            }//if (ReadOnly)
        }

        private void miClose_Click(object sender, System.EventArgs e)
        {
            // A null Tag tells the caller that no customer was chosen.
            this.Tag = null;
            this.Close();
        }

        private void GetCustomerAndShowInfo()
        {
            // With no current row the details label is cleared and no customer is loaded. The
            // list's position tells it: Mono's DataGrid gives row 0 for an empty list.
            if (customerBindingSource.Position == -1)
            {
                labelCustDetails.Text = string.Empty;
                return;
            }

            // While SetGridList gives the source a new list the grid holds none; SelectCurrent
            // selects the row once it does.
            if (this.gridCust.DataSource != null)
            {
                this.gridCust.Select(customerBindingSource.Position);
            }

            SqlCeUpdatableRecord rec =
                ((RowView)customerBindingSource.Current).UpdatableRecord;

            var custId = rec.GetInt32(rec.GetOrdinal("Id"));
            currCust.Get(custId);
            // A phone value that is only a comma is treated as empty, so no separator is shown.
            string phone = currCust.Phone.Trim() == "," ? string.Empty : currCust.Phone;
            if (phone != string.Empty)
            {
                phone = " / " + phone;
            }
            labelCustDetails.Text = currCust.Address + phone;
        }

        private void gridCust_DoubleClick(object sender, System.EventArgs e)
        {
            // In read-only mode a double tap only browses; nothing is returned.
            if (!ReadOnly)
            {
                this.Tag = currCust;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }//if ReadOnly
        }

        private void miSelect_Click(object sender, System.EventArgs e)
        {
            this.Tag = currCust;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void FormCustomers_Activated(object sender, EventArgs e)
        {
            Application.DoEvents();
            Cursor.Current = Cursors.Default;
            // The result is reset on each activation so a reused form does not carry over the last
            // OK.
            DialogResult = DialogResult.None;
            Application.DoEvents();
        }
        private void miSortName_Click(object sender, EventArgs e)
        {
            miSortName.Checked = true;
            miSortSaldo.Checked = false;
            Sort = "Name";
            RebuildResultSet(true);
        }

        private void miSortSaldo_Click(object sender, EventArgs e)
        {
            miSortName.Checked = false;
            miSortSaldo.Checked = true;
            // Balance sort is descending, so the largest balances come first.
            Sort = "CurrentSaldo DESC";
            RebuildResultSet(true);
        }

        private void customerBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            GetCustomerAndShowInfo();
        }

        private void btnClearQuickSearch_Click(object sender, EventArgs e)
        {
            this.tbQuickSearch.Text = string.Empty;
            this.tbQuickSearch.Focus();
        }

        private void tbQuickSearch_TextChanged(object sender, EventArgs e)
        {
            if (DontStartSearch)
            {
                return;
            }

            // A lone asterisk is ignored so typing the start of a wildcard pattern does not
            // trigger a query; the previous filter stays active.
            if (this.tbQuickSearch.Text == "*")
            {
                return;
            }

            // The text goes to the query as a parameter, so quotes stay as typed; * becomes the
            // SQL % wildcard. Example: O'Br* becomes O'Br%.
            string likeText = this.tbQuickSearch.Text;
            likeText = likeText.Replace("*", "%");

            if (likeText != string.Empty)
            {
                SqlLikeString = likeText;
            }
            else
            {
                SqlLikeString = string.Empty;
            }

            RebuildResultSet(true);
        }

        private void tbQuickSearch_GotFocus(object sender, EventArgs e)
        {
            this.sipCustomers.Enabled = true;
        }

        private void tbQuickSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.sipCustomers.Enabled = false;
            }
        }

        private void tbQuickSearch_LostFocus(object sender, EventArgs e)
        {
            // The keyboard stays up when focus moves to the clear button, because that button puts
            // focus back into the search box.
            if (!btnClearQuickSearch.Focused)
            {
                this.sipCustomers.Enabled = false;
            }
        }

        private void sipCustomers_EnabledChanged(object sender, EventArgs e)
        {
            if (this.sipCustomers.Enabled)
            {
                quickSearchMoved = true;
                this.gridCust.Dock = DockStyle.Top;
                // Shrinks the grid by the input panel height minus the info panel height, so the
                // grid bottom lands where the raised search panel begins. Example: panel 80, info
                // panel 30 gives a grid 50 pixels shorter.
                this.gridCust.Height -= BoundsRect.Height - this.panelInfoCustomer.Height;
                this.panelSearch.Dock = DockStyle.None;
                // Lifts the search panel by the full input panel height so the text box stays
                // visible above the on-screen keyboard; the grid is docked Top first so Fill does
                // not reclaim the space.
                this.panelSearch.Top -= BoundsRect.Height;
            }
            else
            {
                // Docking is restored only if the layout was actually moved, so hiding the
                // keyboard without it ever showing leaves the layout untouched.
                if (quickSearchMoved)
                {
                    quickSearchMoved = false;
                    this.panelSearch.Dock = DockStyle.Bottom;
                    this.gridCust.Dock = DockStyle.Fill;
                }
            }
        }

        private void RebuildResultSet(bool doBinding)
        {
            // Binding is suspended while the result set is replaced so the grid does not read from
            // the old set mid-swap.
            this.customerBindingSource.SuspendBinding();
            SqlCeResultSet rsShown = rsCustomers;
            rsCustomers = DM_Business.Services.GetCustomerResultSet(Sort, SqlLikeString);
            // When doBinding is false the caller assigns the data source itself, as the load
            // method does right after.
            if (doBinding)
            {
                DM_Business.Services.SetGridList(gridCust, customerBindingSource, rsCustomers.ResultSetView);
                SelectCurrent();
                // The grid has let go of the result set shown before, so it is closed now.
                rsShown.Dispose();
            }
            this.customerBindingSource.ResumeBinding();
        }

        private void SelectCurrent()
        {
            if (customerBindingSource.Position != -1)
            {
                this.gridCust.Select(customerBindingSource.Position);
            }
        }

        
    }
}
