/*
 * A form where the user chooses a customer and one of its delivery addresses, with a survey button
 * whose state depends on that choice. On load it reads the shared point from GlobalCache, resolves
 * the customer through CustomerPoint and passes both to SetCustomerPoint. SetCustomerPoint refills
 * the address list, settles the chosen address, rebuilds the survey collection, writes the point
 * back to GlobalCache and calls UpdateForm. Picking another customer or address goes through the
 * same steps, and a finished import drops the cached surveys.
 */
using System;
using System.Windows.Forms;
using SollaVan.Business;
using System.Data.SqlServerCe;

namespace SollaVan.UI {
	public class FormActionCenter : Form {
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mmActionCenter;
		private System.Windows.Forms.MenuItem miClose;
		private System.Windows.Forms.LinkLabel linkCustomer;
		private System.Windows.Forms.ComboBox comboDeliveryAddress;
		private System.Windows.Forms.Label label1;
		private SollaVan.dsOrdersTableAdapters.dtDeliveryAddressTableAdapter dtDeliveryAddressTableAdapter1;
		private SollaVan.dsOrders dsOrders1;
		private System.Windows.Forms.BindingSource dtDeliveryAddressBindingSource;
		private System.Windows.Forms.Button btnMakeSurvey;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;

		private const string cCUSTOMERTEXT = "Клиент";
        private SollaVan.Business.SurveyCollection surveys;

		private CustomerPointId customerPoint;
		private Customer currentCustomer;
		/// <summary>
		/// Set while SetCustomerPoint refills and reselects the combo, so SelectedIndexChanged
		/// ignores those intermediate selections.
		/// </summary>
		private bool suspendEvents;

		
		
		protected override void Dispose( bool disposing ) {
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			// Removing a fresh delegate works because delegates compare equal by target and
			// method.
			SollaVan.Business.Import.ImportDoneEvent -= new EventHandler(Import_ImportDoneEvent);
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.mmActionCenter = new System.Windows.Forms.MainMenu();
			this.miClose = new System.Windows.Forms.MenuItem();
			this.linkCustomer = new System.Windows.Forms.LinkLabel();
			this.dtDeliveryAddressBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.dsOrders1 = new SollaVan.dsOrders();
			this.comboDeliveryAddress = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.dtDeliveryAddressTableAdapter1 = new SollaVan.dsOrdersTableAdapters.dtDeliveryAddressTableAdapter();
			this.btnMakeSurvey = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dtDeliveryAddressBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsOrders1)).BeginInit();
			this.SuspendLayout();
			// 
			// mmActionCenter
			// 
			this.mmActionCenter.MenuItems.Add(this.miClose);
			// 
			// miClose
			// 
			this.miClose.Text = "Закрыть";
			this.miClose.Click += new System.EventHandler(this.miClose_Click);
			// 
			// linkCustomer
			// 
			this.linkCustomer.Location = new System.Drawing.Point(3, 13);
			this.linkCustomer.Name = "linkCustomer";
			this.linkCustomer.Size = new System.Drawing.Size(234, 38);
			this.linkCustomer.TabIndex = 0;
			this.linkCustomer.Text = "Клиент";
			this.linkCustomer.Click += new System.EventHandler(this.linkCustomer_Click);
			// 
			// dtDeliveryAddressBindingSource
			// 
			this.dtDeliveryAddressBindingSource.DataMember = "dtDeliveryAddress";
			this.dtDeliveryAddressBindingSource.DataSource = this.dsOrders1;
			// 
			// dsOrders1
			// 
			this.dsOrders1.DataSetName = "dsOrders";
			this.dsOrders1.Prefix = "dsOrders1frmActionCenter";
			this.dsOrders1.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
			// 
			// comboDeliveryAddress
			// 
			this.comboDeliveryAddress.DataSource = this.dtDeliveryAddressBindingSource;
			this.comboDeliveryAddress.DisplayMember = "Name";
			this.comboDeliveryAddress.Location = new System.Drawing.Point(3, 90);
			this.comboDeliveryAddress.Name = "comboDeliveryAddress";
			this.comboDeliveryAddress.Size = new System.Drawing.Size(234, 22);
			this.comboDeliveryAddress.TabIndex = 1;
			this.comboDeliveryAddress.ValueMember = "id";
			this.comboDeliveryAddress.SelectedIndexChanged += new System.EventHandler(this.comboDeliveryAddress_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 67);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 20);
			this.label1.Text = "Адрес доставки";
			// 
			// dtDeliveryAddressTableAdapter1
			// 
			this.dtDeliveryAddressTableAdapter1.ClearBeforeFill = true;
			// 
			// btnMakeSurvey
			// 
			this.btnMakeSurvey.Location = new System.Drawing.Point(3, 118);
			this.btnMakeSurvey.Name = "btnMakeSurvey";
			this.btnMakeSurvey.Size = new System.Drawing.Size(135, 22);
			this.btnMakeSurvey.TabIndex = 2;
			this.btnMakeSurvey.Text = "Заполнить анкету";
			this.btnMakeSurvey.Click += new System.EventHandler(this.btnMakeSurvey_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(3, 144);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(135, 20);
			this.button1.TabIndex = 4;
			this.button1.Text = "Новый заказ";
			this.button1.Visible = false;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(3, 170);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(135, 20);
			this.button2.TabIndex = 5;
			this.button2.Text = "Новый платеж";
			this.button2.Visible = false;
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(3, 196);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(135, 20);
			this.button3.TabIndex = 6;
			this.button3.Text = "Отгрузки";
			this.button3.Visible = false;
			// 
			// FormActionCenter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnMakeSurvey);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboDeliveryAddress);
			this.Controls.Add(this.linkCustomer);
			this.Menu = this.mmActionCenter;
			this.Name = "FormActionCenter";
			this.Text = "Торговая точка";
			this.Load += new System.EventHandler(this.FormActionCenter_Load);
			((System.ComponentModel.ISupportInitialize)(this.dtDeliveryAddressBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsOrders1)).EndInit();
			this.ResumeLayout(false);

        }

		#endregion


		public FormActionCenter() {
			InitializeComponent();
			// Subscribes to a static event, so the static event keeps a reference to this form for
			// as long as the subscription stands, until Dispose; an import drops the cached surveys
			// so they are not shown stale.
			SollaVan.Business.Import.ImportDoneEvent += new EventHandler(Import_ImportDoneEvent);

            comboDeliveryAddress.Focus();
		}

		void Import_ImportDoneEvent(object sender, EventArgs e) {
			surveys = null;
		}

		private void miClose_Click( object sender, EventArgs e ) {
			Close();
		}

		private void linkCustomer_Click( object sender, EventArgs e ) {
			// The customer list form is a shared instance; on OK its Tag carries the chosen
			// Customer, and on cancel the previous customer stays.
			FormCustomers frm = GlobalCache.formCustomers;
			frm.Customers_Load(false);
			frm.ShowDialog();

			if( frm.DialogResult == DialogResult.OK )
				currentCustomer = (Customer)frm.Tag;

			int id = ( currentCustomer == null ) ? 0 : currentCustomer.Id;
			// Only a changed customer id resets the point, with address 0; picking the same
			// customer again reloads nothing.
			if( id != customerPoint.IdCustomer )
				SetCustomerPoint(currentCustomer, 0);
		}


		void SetCustomerPoint( Customer _newCustomer, int _newIdAddress ) {
			int id = (_newCustomer == null) ? 0 : _newCustomer.Id;
			// Any id of zero or below is treated as no customer.
			if( id <= 0 ) {
				id = 0;
				_newCustomer = null;
			}

			customerPoint.IdAddress = _newIdAddress;
			customerPoint.IdCustomer = id;

			this.SuspendLayout();
			suspendEvents = true;
			dsOrders1.Clear();
			if( customerPoint.IdCustomer > 0 ) {
				dtDeliveryAddressTableAdapter1.Fill(dsOrders1.dtDeliveryAddress, customerPoint.IdCustomer);
				// если несколько точек продаж, устанавливаю по умолчанию выбранную
				if( this.comboDeliveryAddress.Items.Count > 0 ) {
					// Tries to keep the previous address; when it is not in the list SelectedValue
					// stays null and the first address is taken, e.g. address 0 after a new
					// customer.
					comboDeliveryAddress.SelectedValue = customerPoint.IdAddress;
					if( comboDeliveryAddress.SelectedValue == null )
						comboDeliveryAddress.SelectedIndex = 0; // Выбираю первую точку продаж
				} else
					this.comboDeliveryAddress.SelectedIndex = -1;

				// this.comboDeliveryAddress.SelectedValue может сброситься отдельно от SelectedIndex
				customerPoint.IdAddress = (comboDeliveryAddress.SelectedValue == null) ? 0 : (int)comboDeliveryAddress.SelectedValue;
				this.comboDeliveryAddress.Enabled = true;
			} else {
				// Without a customer the combo is cleared and disabled.
				this.comboDeliveryAddress.SelectedIndex = -1;
				this.comboDeliveryAddress.Enabled = false;
			}
			suspendEvents = false;
			this.ResumeLayout();

			// Publishes the settled point to GlobalCache before the surveys are rebuilt.
			GlobalCache.I.customerPoint = customerPoint;
            // Without an address there are no surveys, so the button is off.
            if (customerPoint.IdAddress > 0)
            {
                surveys = new SurveyCollection(customerPoint.IdAddress);
            }
            else
            {
                surveys = null;
            }

			UpdateForm();
		}

		void UpdateForm() {
			this.SuspendLayout();

			linkCustomer.Text = (currentCustomer == null)
				? cCUSTOMERTEXT
				: currentCustomer.Name;

            if (surveys == null)
            {
                btnMakeSurvey.Enabled = false;
                btnMakeSurvey.Text = "Анкеты";
            }
            else
            {
                // With no survey items the button is disabled, but its text still reflects
                // Completed.
                btnMakeSurvey.Enabled = surveys.Items.Count > 0;
                if (!surveys.Completed())
                {
                    btnMakeSurvey.Text = "Заполнить анкеты";
                }
                else
                {
                    btnMakeSurvey.Text = "Готовые анкеты";
                }
            }

			this.ResumeLayout();
		}

		private void FormActionCenter_Load( object sender, EventArgs e ) {
			// Zero means no address; only negative values are rejected.
			if( GlobalCache.I.customerPoint.IdAddress < 0 )
				throw new ArgumentException("Значение адреса не может быть отрицательным");

			// set CustomerPoint values from Global Variable 
			CustomerPointId cp = GlobalCache.I.customerPoint;
			currentCustomer = null;

			if( cp.IdAddress > 0 || cp.IdCustomer > 0 ) {
				CustomerPoint cpnt = new CustomerPoint(cp.IdAddress, cp.IdCustomer);
				currentCustomer = cpnt.Customer;
				// The address is taken back from CustomerPoint so SetCustomerPoint starts from the
				// value it settled on.
				cp.IdAddress = cpnt.IdAddress;
			}
			SetCustomerPoint(currentCustomer, cp.IdAddress);
		} //FormActionCenter_Load

		private void comboDeliveryAddress_SelectedIndexChanged( object sender, EventArgs e ) {
			if( suspendEvents ) return;

			// Reached only for user selections, since suspendEvents is false then; surveys are
			// rebuilt only for a positive address.
			customerPoint.IdAddress = (int)comboDeliveryAddress.SelectedValue;
            if (customerPoint.IdAddress > 0)
            {
                surveys = new SurveyCollection(customerPoint.IdAddress);
            }

			UpdateForm();
			// The point is published after UpdateForm has refreshed the button.
			GlobalCache.I.customerPoint = customerPoint;
        }

        private void btnMakeSurvey_Click(object sender, EventArgs e)
        {
            FormSurvey fs = new FormSurvey();
            // The survey form works on this same collection, so its changes show up in the
            // Completed check that UpdateForm runs afterwards.
            fs.FormSurveyLoad(surveys);
            fs.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            fs.Dispose();
            UpdateForm();
        }
	}
}
