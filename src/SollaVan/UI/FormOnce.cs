/*
 * Runs a first-launch dialog that asks for a base number and a starting document number and
 * accepts only positive integers. The OK handler checks each text box in turn. On bad input it
 * shows an error, refocuses that field with its text selected and returns, leaving the form open.
 * When both values pass, it passes them to Services.SaveAppOptions, copies them into GlobalCache.I
 * and sets DialogResult to OK. The second button cancels through its own DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;
using SollaVan.Business;

namespace SollaVan.UI
{
	/// <summary>
	/// Форма для ввода номеров документов (первый раз запуска)
	/// </summary>
	public class FormOnce : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbNoBase;
		private System.Windows.Forms.TextBox tbNDoc;
		private System.Windows.Forms.Label label4;

		// SIP на клавиатуре
		private InputPanel softInputPanel;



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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOnce));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.tbNoBase = new System.Windows.Forms.TextBox();
			this.tbNDoc = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.softInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// tbNoBase
			// 
			resources.ApplyResources(this.tbNoBase, "tbNoBase");
			this.tbNoBase.Name = "tbNoBase";
			// 
			// tbNDoc
			// 
			resources.ApplyResources(this.tbNDoc, "tbNDoc");
			this.tbNDoc.Name = "tbNDoc";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// FormOnce
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.label4);
			this.Controls.Add(this.tbNDoc);
			this.Controls.Add(this.tbNoBase);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FormOnce";
			this.Load += new System.EventHandler(this.FormOnce_Load);
			this.Closed += new System.EventHandler(this.FormOnce_Closed);
			this.ResumeLayout(false);

		}
		#endregion
		public FormOnce()
		{
			InitializeComponent();
		}



		#region события формы

		private void FormOnce_Load(object sender, System.EventArgs e)
		{
			// Selecting the existing text lets the first keystroke replace it.
			this.tbNoBase.Focus();
			this.tbNoBase.SelectAll();
		}
		#endregion


		#region события кнопок
		/// <summary>
		/// The base field is checked first, so when both values are bad only the base error is
		/// shown.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			int base_id = 0;
			int doc_id  = 0;

			// проверка№1 - целое положительное BaseID
			try
			{
				// Text such as "12a" or "" throws FormatException, and a value above int.MaxValue
				// throws OverflowException; both derive from SystemException and are caught below.
				base_id = System.Convert.ToInt32( this.tbNoBase.Text );
				if( base_id < 1 )
				{
					MessageBox.Show( "Значение должно быть положительным", "Ошибка", MessageBoxButtons.OK, 
						MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1  );
					this.tbNoBase.Focus();
					this.tbNoBase.SelectAll();
					return;
				}
			}
			catch(SystemException)
			{
				MessageBox.Show( "Значение введено неправильно", "Ошибка", MessageBoxButtons.OK, 
					MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1  );
				this.tbNoBase.Focus();
				this.tbNoBase.SelectAll();
				return;
			}


			// проверка №2 - целое положительное doc
			try
			{
				doc_id = Convert.ToInt32( this.tbNDoc.Text );
				if( doc_id < 1 )
				{
					MessageBox.Show( "Значение должно быть положительным", "Ошибка", MessageBoxButtons.OK, 
						MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1  );
					this.tbNDoc.Focus();
					this.tbNDoc.SelectAll();
					return;
				}
			}
			catch(SystemException)
			{
				MessageBox.Show( "Значение введено неправильно", "Ошибка", MessageBoxButtons.OK, 
					MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1  );
				this.tbNDoc.Focus();
				this.tbNDoc.SelectAll();
				return;
			}


			// записываем в базу
			Services.SaveAppOptions( "NoBase", base_id.ToString(), false );
			GlobalCache.I.NoBase = base_id;

			// The one document number seeds both FirstOrder and FirstPayment, so entering 5 starts
			// both sequences at 5.
			Services.SaveAppOptions( "FirstOrder", doc_id.ToString(), false );
			GlobalCache.I.FirstOrder = doc_id;

			Services.SaveAppOptions( "FirstPayment", doc_id.ToString(), false );
			GlobalCache.I.FirstPayment = doc_id;

			// This is set only after all three options are saved; it closes the modal form.
			this.DialogResult = DialogResult.OK;
		}
		#endregion


		private void FormOnce_Closed(object sender, System.EventArgs e)
		{
			// Disabling the input panel hides the on-screen keyboard once the form closes.
			this.softInputPanel.Enabled = false;
		}

		
	}
}
