/*
 * Dialog for entering a new odometer reading. Load fills the box from
 * GlobalCache.I.OdometerCounter when it is above zero. OK rejects readings below 1 and asks for
 * confirmation when the reading is lower than the current one. A changed value is written both to
 * the cache and, through Services.SaveAppOptions, under "CurrentOdometer".
 */
using System;
using System.Windows.Forms;
using SollaVan.Resources;
using SollaVan.Business;

namespace SollaVan.UI
{
	public class FormOdometer : Form
	{
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private Label label1;
		private TextBox tbOdometer;
		private MenuItem miOk;
		private MenuItem miCancel;
		private Microsoft.WindowsCE.Forms.InputPanel sipOdometer;

		public FormOdometer()
		{
			InitializeComponent();
		}

		private void FormOdometer_Load(Object sender, EventArgs e)
		{
			// With no positive stored reading, the box keeps the designer's "0".
			if (GlobalCache.I.OdometerCounter > 0)
			{
				this.tbOdometer.Text = GlobalCache.I.OdometerCounter.ToString();
			}
		}

		private void miCancel_Click(Object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Text that is not a number or exceeds Int32 leaves counter at 0, so it is rejected by
		/// the check below.
		/// </summary>
		private void miOk_Click(Object sender, EventArgs e)
		{
			int counter = 0;
			
			try
			{
				counter = System.Convert.ToInt32(this.tbOdometer.Text);
			}
			catch (FormatException)
			{
				//nop
			}
			catch (OverflowException)
			{
			}

			// Zero and negatives are refused, and the dialog stays open.
			if (counter < 1)
			{
				MessageBox.Show("Недопустимое значение", Strings.CheckValues , MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}

			// Example: current 1500, entry 1400 shows the warning with 1500. Cancel, the default
			// button, keeps the dialog open, and OK goes on to store 1400.
			if (counter < GlobalCache.I.OdometerCounter)
			{
				String sMsg = "Новое значение меньше текущего (" + GlobalCache.I.OdometerCounter.ToString() + ")";

				if (MessageBox.Show(sMsg, Strings.CheckValues, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
				{
					return;
				}
			}

			// Re-entering the current value skips both the cache write and the save.
			if (counter != GlobalCache.I.OdometerCounter)
			{
				GlobalCache.I.OdometerCounter = counter;
				Services.SaveAppOptions("CurrentOdometer", counter.ToString(), true);
			}

			// Setting DialogResult ends a modally shown form with OK.
			this.DialogResult = DialogResult.OK;
		}

		private void tbOdometer_GotFocus(Object sender, EventArgs e)
		{
			// The soft input panel is shown only while the reading box has focus.
			this.sipOdometer.Enabled = true;
		}

		private void tbOdometer_LostFocus(Object sender, EventArgs e)
		{
			this.sipOdometer.Enabled = false;
		}

		#region Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miOk = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.tbOdometer = new System.Windows.Forms.TextBox();
			this.sipOdometer = new Microsoft.WindowsCE.Forms.InputPanel();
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
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(37, 51);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(166, 20);
			this.label1.Text = "Новое показание счетчика";
			// 
			// tbOdometer
			// 
			this.tbOdometer.Location = new System.Drawing.Point(124, 74);
			this.tbOdometer.Name = "tbOdometer";
			this.tbOdometer.Size = new System.Drawing.Size(69, 21);
			this.tbOdometer.TabIndex = 1;
			this.tbOdometer.Text = "0";
			this.tbOdometer.GotFocus += new System.EventHandler(this.tbOdometer_GotFocus);
			this.tbOdometer.LostFocus += new System.EventHandler(this.tbOdometer_LostFocus);
			// 
			// FormOdometer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tbOdometer);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "FormOdometer";
			this.Text = "Спидометр";
			this.Load += new System.EventHandler(this.FormOdometer_Load);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
