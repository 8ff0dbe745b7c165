/*
 * Shows a modal dialog for entering one order line's quantity as whole boxes plus loose units, and
 * shows the line sum, order total and remaining stock while the user types. Call the public
 * FormQuantity_Load with the line and the current order total before the form is shown, because
 * the Load handler's UpdateForm reads the fields it sets. Each change to the inputs calls
 * UpdateForm, which rebuilds the labels from GetKolRow. On OK, a quantity that is not a multiple
 * of the ratio is rounded up and the dialog stays open; otherwise zero is confirmed and the
 * quantity is returned in Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SollaVan.Resources;
using SollaVan.Business;

namespace SollaVan.UI
{
	public class FormQuantity : Form
	{
		/// <summary>
		/// Box size in base units; negative values are clamped to 0, and 0 means the product has no
		/// box and numUpak is disabled.
		/// </summary>
		private decimal Standard;		// Кратность упаковки/коробки
		private decimal Price;			// Цена товара
		private decimal Summa;			// Итоговая сумма по заказу без учета текущей строки
		private decimal Stock;			// Остаток на складе
		private decimal QuantityRatio;	// Кратность количества
		private bool IntegerInputQuantity;	// Целочисленный ввод количества, без возможности ввода доли упаковки или десятичных знаков
		private bool showDeleteIfZero;		// Если true - выводить вопрос об удалении строки при нулевом количестве. Иначе - выводить сообщение о неуказанном количестве.

		private StringBuilder sbKol = new StringBuilder();
		private StringBuilder sbStock = new StringBuilder();
		
		private System.ComponentModel.IContainer components;

		private MainMenu mainMenu1;
		private Label labelEd;
		private Label labelEdLarge;
		private NumericUpDown numKol;
		private NumericUpDown numUpak;
		private Label labelSum;
		private Label labelProductInfo;
		private Label labelHistory;
		private Microsoft.WindowsCE.Forms.InputPanel sipQuantity;
		private Label labelStock;
		private MenuItem miOK;
		private MenuItem miCancel;
		private Label labelKol;
		private Label labelPrice;
		private Label labelPrice_cap;
		private Label labelStock_cap;
		private Label labelVsego;
		private Label labelSumma;
		private TextBox tbKol;

		public FormQuantity()
		{
			InitializeComponent();
			// Mono's NumericUpDown drops the first typed change after a value that left its text
			// as it was; a real change of the text here lets it take the user's first entry.
			numKol.Value = numUpak.Value = 1;
			numKol.Value = numUpak.Value = 0;
		}


		public void FormQuantity_Load(OrderDetails _orderDetails, decimal summa)
		{
			Cursor.Current = Cursors.WaitCursor;
			Application.DoEvents();

			Price = _orderDetails.RowPrice;
			decimal kol = _orderDetails.Quantity;

			// The line's current quantity is added back to stock so it counts as available again
			// while being edited.
			Stock = _orderDetails.Stock + kol;
			// Removes this line's old value from the order total, e.g. summa 500, kol 3, price 20
			// gives 440; UpdateForm adds the new line sum back.
			Summa = summa - kol * Price;
			// A line that already had a quantity is offered for deletion when set to zero; a new
			// line is only warned about.
			showDeleteIfZero = kol != 0;
			

			if (GlobalCache.I.IntegerQuantity) // Если установлен интегерный ввод кол-ва
			{
				IntegerInputQuantity = true; // Целочисленный ввод
			}
			else // Если НЕ установлен целочисленный ввод кол-ва
			{
				if (_orderDetails.Product.Weighting) // Если товар весовой
				{
					IntegerInputQuantity = false; // Десятичный ввод
				}
				else // Если товар штучный
				{
					IntegerInputQuantity = true; // Целочисленный ввод
				}
			}
			// Only one input is shown, and GetKolRow reads whichever one matches
			// IntegerInputQuantity.
			numKol.Visible = IntegerInputQuantity;
			tbKol.Visible = !IntegerInputQuantity;

			
			QuantityRatio = _orderDetails.Product.QuantityRatio;
			if (QuantityRatio < 0)
				QuantityRatio = 0;
			// E.g. ratio 6 and kol 10 becomes 12 before it is shown.
			if (QuantityRatio != 0)
			{
				// Если кратность количества задана, но кол-во не кратно, то округляем кол-во вверх
				if ((kol % QuantityRatio) != 0)
				{
					kol = GetDivisibleKol(kol);
				}
			}


			Standard = _orderDetails.Product.Standard;
			if (Standard < 0)
				Standard = 0;
			if (Standard == 0)
			{
				// Кратность упаковки не задана
				numUpak.Enabled = false;
			}
			else
			{
				// Кратность упаковки задана
				numUpak.Enabled = true;

				// With box-only entry, or a ratio equal to the box size, loose units are locked so
				// the quantity changes only in whole boxes.
				if (GlobalCache.I.BoxOnlyQuantity || QuantityRatio == Standard)
				{
					numKol.Enabled = tbKol.Enabled = false;
				}
			}

			
			DivideByBox(kol);


			labelEd.Text		= _orderDetails.Product.Ed;
			labelEdLarge.Text	= _orderDetails.Product.EdLarge;
			labelProductInfo.Text = _orderDetails.Product.FullName;
			labelHistory.Text	= _orderDetails.Prim;
			labelPrice.Text		= _orderDetails.RowPrice.ToString("C", Translator.Culture);
		}


		private void FormQuantity_Load(object sender, EventArgs e)
		{
			UpdateForm();
		}

		private void UpdateForm()
		{
			// Errors are ignored here so that unreadable text counts as zero units and the labels
			// still update.
			decimal kolrow = GetKolRow(true);
			decimal kolOvr = Stock - kolrow;
			decimal sbyr = Price * kolrow;
			decimal sbyrOvr = Summa + sbyr;
			
			labelSum.Text = sbyr.ToString("C", Translator.Culture) + " / " + sbyrOvr.ToString("C", Translator.Culture);

			decimal upakcnt; // Размер коробки в остатках на складе
			decimal ostupak; // кол-во товара в коробке
			// E.g. Standard 12 and kolOvr 30 gives 2 boxes and 6 loose units; without a box size
			// all remaining stock is shown as units.
			if (Standard != 0)
			{
				upakcnt = kolOvr / Standard;
				upakcnt = (int)(upakcnt);
				ostupak = kolOvr % Standard;
			}
			else
			{
				upakcnt = 0;
				ostupak = kolOvr;
			}

			sbKol.Length = 0;
			sbStock.Length = 0;
			string space = " ";

			// Produces the quantity and unit, then, when a box size exists, a translated phrase
			// naming the box unit and its size in base units, ending in ")".
			sbKol.Append(kolrow.ToString(GlobalCache.cFORMATQUANTITY));
			sbKol.Append(space);
			sbKol.Append(labelEd.Text);
			if (Standard != 0)
			{
				if (labelEdLarge.Text != string.Empty)
				{
					sbKol.Append(Translator.GetString("in"));
					sbKol.Append(labelEdLarge.Text);
				}
				else
				{
					sbKol.Append(Translator.GetString("Packed"));
				}
				sbKol.Append(space);
				sbKol.Append(Standard.ToString(GlobalCache.cFORMATQUANTITY));
				sbKol.Append(space);
				sbKol.Append(labelEd.Text + ")");
			}

			sbStock.Append(kolOvr.ToString(GlobalCache.cFORMATQUANTITY));
			sbStock.Append(space);
			sbStock.Append(labelEd.Text);
			if (Standard != 0)
			{
				sbStock.Append(" (");
				sbStock.Append(upakcnt.ToString());
				sbStock.Append(space);
				sbStock.Append(labelEdLarge.Text + " / ");
				sbStock.Append(ostupak.ToString(GlobalCache.cFORMATQUANTITY));
				sbStock.Append(space);
				sbStock.Append(labelEd.Text + ")");
			}

			labelKol.Text = sbKol.ToString();
			labelStock.Text = sbStock.ToString();
		}

		// Разложение введённого количества на упаковки и штуки
		private void DivideByBox(decimal kol)
		{
			// Without a box size the whole quantity goes to the unit inputs and the box count is
			// zero.
			if (Standard == 0)
			{
				numUpak.Value = 0;
				numKol.Value = kol;
				if (kol == 0)
				    tbKol.Text = "0";
				else
				    tbKol.Text = kol.ToString(GlobalCache.cFORMATQUANTITY);
				return;
			}

			// Есть упаковка
			numUpak.Value = (int)(kol / Standard);
			decimal kpack = kol % Standard;
			numKol.Value = kpack;
			if (kpack == 0)
			    tbKol.Text = "0";
			else
			    tbKol.Text = kpack.ToString(GlobalCache.cFORMATQUANTITY);
		}
		
		/// <summary>
		/// Returns units plus boxes times Standard. If IgnoreConvertError is false, unparsable or
		/// negative text returns -1; if it is true, such text counts as 0 units. The text box turns
		/// red only when parsing fails.
		/// </summary>
		private decimal GetKolRow(bool IgnoreConvertError)
		{
			decimal rezult = 0;
			bool convertError = false;
			if (IntegerInputQuantity)
			{
				// Интегерный ввод
				rezult = numKol.Value;
			}
			else
			{
				// Десятичный ввод
				tbKol.ForeColor = SystemColors.WindowText;
				try
				{
					// Parsing uses the current culture's number format.
					rezult = Convert.ToDecimal(tbKol.Text);
				}
				catch (FormatException)
				{
					tbKol.ForeColor = Color.Red;
					convertError = true;
				}
				if (rezult < 0)
				{
					rezult = 0;
					convertError = true;
				}
			}

			// When Standard is 0 the box count adds nothing.
			rezult = rezult + numUpak.Value * Standard;

			if (convertError && (!IgnoreConvertError))
				return -1;
			else
				return rezult;
		}

		// Округление количества вверх до ближайшего значения, кратного QuantityRatio
		private decimal GetDivisibleKol(decimal kol)
		{
			// Takes the floor of the quotient, then adds one more ratio step, e.g. kol 7 with
			// ratio 5 gives 1*5+5 = 10. Callers use it only after checking that kol is not a
			// multiple, because an exact multiple would also be raised by a full step.
			int cntPacked = (int)System.Math.Floor(Convert.ToDouble(kol/ QuantityRatio));
			kol = (decimal)cntPacked * QuantityRatio + QuantityRatio; // округление вверх
			return kol;
		}

		private void miOK_Click(object sender, EventArgs e)
		{
			// -1 marks text that is unreadable or negative.
			decimal rprow = GetKolRow(false);
			if (rprow < 0)
			{
				MessageBox.Show("Количество указано неверно", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return;
			}

			// A rounded quantity is written back into the inputs and redisplayed, and the dialog
			// stays open so the user sees it and presses OK again.
			if (QuantityRatio != 0)
			{
				if ((rprow % QuantityRatio) != 0)
				{
					rprow = GetDivisibleKol(rprow);
					DivideByBox(rprow);

					UpdateForm();
					return;
				}
			}


			// The caller reads the decimal result from Tag after DialogResult.OK.
			this.Tag = rprow;


			// A zero needs confirmation; Cancel is the default button and keeps the dialog open.
			if ((decimal)this.Tag == 0)
			{
				if (showDeleteIfZero)
				{
					// При нулевом количестве выводим сообщение об удалении
					if (MessageBox.Show("Вы ввели нулевое количество. Строка будет удалена.", Strings.Zenritor, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.OK)
						return;
				}
				else
				{
					// При неуказанном количестве выводим сообщение о неуказанном количестве
					if (MessageBox.Show("Количество не указано. Продолжить?", Strings.Zenritor, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.OK)
						return;
				}
			}

			// Setting DialogResult closes the modal dialog.
			this.DialogResult = DialogResult.OK;
		}

		private void miCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}


		/// <summary>
		/// Restores the cursor that the public load method set to waiting, and enables the input
		/// panel that Closed disables.
		/// </summary>
		private void FormQuantity_Activated(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Default;
			Application.DoEvents();

			sipQuantity.Enabled = true;
		}

		private void FormQuantity_Closed(object sender, EventArgs e)
		{
			sipQuantity.Enabled = false;
		}

		private void numKol_ValueChanged(object sender, EventArgs e)
		{
			UpdateForm();
		}

		private void numUpak_ValueChanged(object sender, EventArgs e)
		{
			UpdateForm();
		}

		/// <summary>
		/// Key releases also refresh the labels, so typing updates them alongside ValueChanged.
		/// </summary>
		private void numKol_KeyUp(object sender, KeyEventArgs e)
		{
			UpdateForm();
		}

		private void numUpak_KeyUp(object sender, KeyEventArgs e)
		{
			UpdateForm();
		}

		private void tbKol_TextChanged(object sender, EventArgs e)
		{
			UpdateForm();
		}

		private void tbUpak_TextChanged(object sender, EventArgs e)
		{
			UpdateForm();
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both spinners are capped at 32767; positions and texts come from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormQuantity));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miOK = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.labelEd = new System.Windows.Forms.Label();
			this.labelEdLarge = new System.Windows.Forms.Label();
			this.numKol = new System.Windows.Forms.NumericUpDown();
			this.numUpak = new System.Windows.Forms.NumericUpDown();
			this.labelSum = new System.Windows.Forms.Label();
			this.labelProductInfo = new System.Windows.Forms.Label();
			this.labelHistory = new System.Windows.Forms.Label();
			this.sipQuantity = new Microsoft.WindowsCE.Forms.InputPanel();
			this.labelStock = new System.Windows.Forms.Label();
			this.labelKol = new System.Windows.Forms.Label();
			this.labelPrice = new System.Windows.Forms.Label();
			this.labelPrice_cap = new System.Windows.Forms.Label();
			this.labelStock_cap = new System.Windows.Forms.Label();
			this.labelVsego = new System.Windows.Forms.Label();
			this.labelSumma = new System.Windows.Forms.Label();
			this.tbKol = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miOK);
			this.mainMenu1.MenuItems.Add(this.miCancel);
			// 
			// miOK
			// 
			resources.ApplyResources(this.miOK, "miOK");
			this.miOK.Click += new System.EventHandler(this.miOK_Click);
			// 
			// miCancel
			// 
			resources.ApplyResources(this.miCancel, "miCancel");
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// labelEd
			// 
			resources.ApplyResources(this.labelEd, "labelEd");
			this.labelEd.Name = "labelEd";
			// 
			// labelEdLarge
			// 
			resources.ApplyResources(this.labelEdLarge, "labelEdLarge");
			this.labelEdLarge.Name = "labelEdLarge";
			// 
			// numKol
			// 
			resources.ApplyResources(this.numKol, "numKol");
			this.numKol.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
			this.numKol.Name = "numKol";
			this.numKol.ValueChanged += new System.EventHandler(this.numKol_ValueChanged);
			this.numKol.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numKol_KeyUp);
			// 
			// numUpak
			// 
			resources.ApplyResources(this.numUpak, "numUpak");
			this.numUpak.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
			this.numUpak.Name = "numUpak";
			this.numUpak.ValueChanged += new System.EventHandler(this.numUpak_ValueChanged);
			this.numUpak.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numUpak_KeyUp);
			// 
			// labelSum
			// 
			resources.ApplyResources(this.labelSum, "labelSum");
			this.labelSum.Name = "labelSum";
			// 
			// labelProductInfo
			// 
			resources.ApplyResources(this.labelProductInfo, "labelProductInfo");
			this.labelProductInfo.Name = "labelProductInfo";
			// 
			// labelHistory
			// 
			resources.ApplyResources(this.labelHistory, "labelHistory");
			this.labelHistory.Name = "labelHistory";
			// 
			// labelStock
			// 
			resources.ApplyResources(this.labelStock, "labelStock");
			this.labelStock.Name = "labelStock";
			// 
			// labelKol
			// 
			resources.ApplyResources(this.labelKol, "labelKol");
			this.labelKol.Name = "labelKol";
			// 
			// labelPrice
			// 
			resources.ApplyResources(this.labelPrice, "labelPrice");
			this.labelPrice.Name = "labelPrice";
			// 
			// labelPrice_cap
			// 
			resources.ApplyResources(this.labelPrice_cap, "labelPrice_cap");
			this.labelPrice_cap.Name = "labelPrice_cap";
			// 
			// labelStock_cap
			// 
			resources.ApplyResources(this.labelStock_cap, "labelStock_cap");
			this.labelStock_cap.Name = "labelStock_cap";
			// 
			// labelVsego
			// 
			resources.ApplyResources(this.labelVsego, "labelVsego");
			this.labelVsego.Name = "labelVsego";
			// 
			// labelSumma
			// 
			resources.ApplyResources(this.labelSumma, "labelSumma");
			this.labelSumma.Name = "labelSumma";
			// 
			// tbKol
			// 
			resources.ApplyResources(this.tbKol, "tbKol");
			this.tbKol.Name = "tbKol";
			this.tbKol.TextChanged += new System.EventHandler(this.tbKol_TextChanged);
			// 
			// FormQuantity
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.labelSumma);
			this.Controls.Add(this.labelVsego);
			this.Controls.Add(this.labelStock_cap);
			this.Controls.Add(this.labelPrice_cap);
			this.Controls.Add(this.labelPrice);
			this.Controls.Add(this.labelKol);
			this.Controls.Add(this.labelStock);
			this.Controls.Add(this.labelHistory);
			this.Controls.Add(this.labelProductInfo);
			this.Controls.Add(this.labelSum);
			this.Controls.Add(this.numKol);
			this.Controls.Add(this.labelEdLarge);
			this.Controls.Add(this.labelEd);
			this.Controls.Add(this.tbKol);
			this.Controls.Add(this.numUpak);
			this.Menu = this.mainMenu1;
			this.Name = "FormQuantity";
			this.Load += new System.EventHandler(this.FormQuantity_Load);
			this.Closed += new System.EventHandler(this.FormQuantity_Closed);
			this.Activated += new System.EventHandler(this.FormQuantity_Activated);
			this.ResumeLayout(false);

		}
	}
}
