/*
 * Runs a one-time file import when the form is first activated and reports progress in its status
 * bar, label and progress bar. It drives Business.Import in order: Initialize, then one Execute
 * per found file, then Commit or Dispose, then ImportDone. A failed file or a thrown exception
 * triggers Rollback. The close menu item is enabled only once the whole sequence has ended,
 * including an early return.
 */
using System;
using System.Windows.Forms;
using ApplicationData = SollaVan.Data.FileAccess;

namespace SollaVan.UI
{
	///<summary>
	///Окно импорта.
	///</summary>
	public class FormImport : System.Windows.Forms.Form
	{
		///<summary>
		///Запуск был произведен.
		///</summary>
		private bool Started;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.StatusBar StatusBarImport;
		private System.Windows.Forms.MenuItem miClose;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.ProgressBar progressBarImport;

		///<summary>
		///Конструктор окна.
		///</summary>
		public FormImport()
		{
			//
			// Требуемый метод для поддержки конструктора
			//
			InitializeComponent();
		}

		///<summary>
		///Активизация окна.
		///</summary>
		private void FormImport_Activated(object sender, EventArgs e)
		{
			// Activated fires again whenever the form regains focus, for example after a message
			// box closes, so this flag limits the import to the first activation.
			if (Started)
			{
				return;
			}
			Started = true;
			int countImport = 0;
			Cursor.Current = Cursors.WaitCursor;
			// Everything runs synchronously on the UI thread, so DoEvents is pumped after each UI
			// change to let the cursor and text actually repaint.
			Application.DoEvents();
			try
			{
				Business.Import.Initialize();
				if (Business.Import.CountFiles > 0)
				{
					string mesTemp;
					// Chooses the Russian noun form by count: 11–19 always take "файлов",
					// otherwise the last digit decides. For example, 21 ends in 1 and gives
					// "файл", 23 gives "файла", and 12 gives "файлов".
					if (Business.Import.CountFiles > 10 && Business.Import.CountFiles < 20)
					{
						mesTemp = "Найдено " + Business.Import.CountFiles.ToString() + " файлов";
					}
					else
					{
						string cur = Business.Import.CountFiles.ToString();
						switch (cur.Substring(cur.Length - 1, 1))
						{
							case "1":
								mesTemp = "Найден " + Business.Import.CountFiles.ToString() + " файл";
								break;
							case "2":
							case "3":
							case "4":
								mesTemp = "Найдено " + Business.Import.CountFiles.ToString() + " файла";
								break;
							default:
								mesTemp = "Найдено " + Business.Import.CountFiles.ToString() + " файлов";
								break;
						}
					}
					mesTemp = mesTemp + ", загрузка...";
					this.StatusBarImport.Text = mesTemp;
					Application.DoEvents();
					try
					{
						for (int currNum = 0; currNum < Business.Import.CountFiles; ++currNum)
						{
							// The warning is checked before every file. Answering No disposes the
							// import and returns at once, skipping the consistency check,
							// ImportDone and the final summary.
							if (Business.Import.WarningMessage != string.Empty)
							{
								if (MessageBox.Show(Business.Import.WarningMessage + "\nВыполнить импорт сейчас?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
								{
									Business.Import.Dispose();
									return;
								}
							}
							this.labelInfo.Text = "Импорт выполняется";
							Application.DoEvents();
							// Execute reports success as a bool and updates the progress bar
							// itself, while countImport counts only successful files.
							if (Business.Import.Execute(this.progressBarImport))
							{
								countImport++;
								if (countImport == 1)
								{
									this.StatusBarImport.Text = "Файл загружен";
								}
								else
								{
									this.StatusBarImport.Text = "Загружено " + countImport.ToString() + " из " + Business.Import.CountFiles.ToString();
								}
								Application.DoEvents();
							}
							else
							{
								// The failing file's name comes from the data layer's last
								// imported file, so it must be read before Rollback.
								labelInfo.Text = "Ошибка в файле \"" + ApplicationData.GetLastImportedFile + "\"";
								Application.DoEvents();
								Business.Import.Rollback();
								break;
							}
						}
					}
					catch
					{
						// Any exception from the loop is swallowed here after a rollback, so the
						// consistency check and summary below still run.
						Business.Import.Rollback();
					}
					// This check runs whether the import succeeded, failed or threw. It shows its own
					// message, and data that fails it is not committed.
					bool consistent = true;
					try
					{
						Business.Services.CheckConsistenceData();
					}
					catch (System.Data.DataException)
					{
						consistent = false;
					}
					// Commit happens only when every found file succeeded. A single failure leaves
					// the whole import rolled back, and so does data that fails the check.
					if (consistent && countImport == Business.Import.CountFiles){
						Business.Import.Commit();
						this.labelInfo.Text = "Импорт успешно завершен";
					}
					else
					{
						Business.Import.Dispose();
					}
					Business.Import.ImportDone();
					// Refresh flags are reset only when at least one file loaded. With zero loaded
					// nothing changed.
					if (countImport > 0)
					{
						Business.NeedRefresh.ResetFlags();
					}
					Business.ApplicationMode.Check();

					// Builds a summary such as "Импортировано 2 из 3 файл(а, ов)", using a fixed
					// neutral plural instead of the count-based wording above.
					System.Text.StringBuilder res = new System.Text.StringBuilder("Импортировано ");
					res.Append(countImport);
					res.Append(" из ");
					res.Append(Business.Import.CountFiles);
					res.Append(" файл(а, ов)");
					this.StatusBarImport.Text = res.ToString();
					Application.DoEvents();
				}
				else
				{
					this.StatusBarImport.Text = "Файлы не найдены";
					Application.DoEvents();
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
				// Runs in every case, including the early return and exceptions, so the user can
				// always close the form.
				this.miClose.Enabled = true;
			}
		}

		///<summary>
		///Выход.
		///</summary>
		private void miClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		///<summary>
		///Освобождение ресурсов.
		///</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		///<summary>
		///Обязательный метод для поддержки конструктора: 
		///не измените содержимое этого метода в редакторе кода.
		///</summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImport));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miClose = new System.Windows.Forms.MenuItem();
			this.StatusBarImport = new System.Windows.Forms.StatusBar();
			this.labelInfo = new System.Windows.Forms.Label();
			this.progressBarImport = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			//
			// mainMenu1
			//
			this.mainMenu1.MenuItems.Add(this.miClose);
			//
			// miClose
			//
			resources.ApplyResources(this.miClose, "miClose");
			this.miClose.Click += new System.EventHandler(this.miClose_Click);
			//
			// StatusBarImport
			//
			resources.ApplyResources(this.StatusBarImport, "StatusBarImport");
			this.StatusBarImport.Name = "StatusBarImport";
			//
			// labelInfo
			//
			resources.ApplyResources(this.labelInfo, "labelInfo");
			this.labelInfo.Name = "labelInfo";
			//
			// progressBarImport
			//
			resources.ApplyResources(this.progressBarImport, "progressBarImport");
			this.progressBarImport.Name = "progressBarImport";
			//
			// FormImport
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.progressBarImport);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.StatusBarImport);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FormImport";
			this.Activated += new System.EventHandler(this.FormImport_Activated);
			this.ResumeLayout(false);
		}
	}
}
