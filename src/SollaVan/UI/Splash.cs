/*
 * A splash form that runs the startup sequence once, on its first activation. It loads resources,
 * device data and settings, then connects to the database, converting it first if needed, and
 * updates it. It runs an import and FTP setup when needed, then shows the registry form modally.
 * When that form closes, it shrinks the database. Any failure is appended to error.txt, and the
 * splash closes in both cases.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using System.IO; // Подключили...
using SollaVan;
using SollaVan.Business;
using SollaVan.Data;
using SollaVan.UI;
using SollaVan.Resources;

namespace SollaVan.UI
{
    public class Splash : Form
    {
        private MainMenu mainMenu1;
        private StatusBar statusbarSplash;
        private Label labelMessage;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Keeps the startup sequence from running again when Activated fires later, such as when a
        /// modal dialog returns focus.
        /// </summary>
        private bool appLoaded;

        public Splash()
        {
            // Required for Windows Form Designer support
            this.InitializeComponent();
        }

        private void Splash_Load(object sender, EventArgs e)
        {
            appLoaded = false;
        }
        
        private void Splash_Activated(object sender, EventArgs e)
        {
            if (!appLoaded)
            {
                try
                {
                    // Set before any work, so activations raised by DoEvents or by closing the
                    // dialogs skip the block.
                    appLoaded = true;

                    // DoEvents lets the form paint and the wait cursor appear before the blocking
                    // calls start.
                    Application.DoEvents();
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    Application.DoEvents();

                    // Must come before anything that calls Translator.GetString, because that
                    // method reads ResMgr.
                    Translator.ResMgr = new ResourceManager("SollaVan.Resources.LStrings", this.GetType().Assembly);

                    Services.LoadDeviceData();

                    Application.DoEvents();
                    statusbarSplash.Text = Strings.LoadingConfig;
                    Application.DoEvents();
                    Services.LoadSettings();

                    Application.DoEvents();
                    statusbarSplash.Text = "Соединение с базой данных...";
                    Application.DoEvents();
                    // A result of -1 triggers conversion and then a second connection attempt,
                    // whose result is not checked.
                    int result = Services.CacheDataSourceConnection();
                    if (result == -1) // База достарая - обновляем!
                    {
                        statusbarSplash.Text = "Обновление базы, подождите...";
                        Application.DoEvents();

                        Services.ConvertDatabase();

                        statusbarSplash.Text = "Обновление закончено, соединение...";
                        Application.DoEvents();
                        Services.CacheDataSourceConnection();
                    }

                    // Runs after either path, whether the database was just converted or not.
                    Services.UpdateDatabase ();

                    appLoaded = true;
                    statusbarSplash.Text = "Поиск файлов импорта...";
                    Application.DoEvents();
                    Import.Initialize();
                    // The import dialog is shown only when Import.Initialize found at least one
                    // file.
                    if (Import.CountFiles > 0)
                    {
                        FormImport formImport = new FormImport();
                        formImport.ShowDialog();
                        formImport.Dispose();
                    }
                    if (GlobalCache.I.UseFTP == true) {
                      statusbarSplash.Text = "Инициализация FTP-модуля...";
                      Application.DoEvents ();
                      Services.InitFTP ();
                    }
                    Application.DoEvents();
                    statusbarSplash.Text = "Подготовка данных...";
                    Application.DoEvents();
                    // The registry form is built while the wait cursor is still shown. The cursor
                    // is reset just before ShowDialog, which blocks until the user closes the
                    // registry.
                    FormReestr form = new FormReestr(); 
                    Application.DoEvents();
                    statusbarSplash.Text = "Создается реестр документов...";
                    Application.DoEvents();
                    Cursor.Current = System.Windows.Forms.Cursors.Default;
                    Application.DoEvents();
                    form.ShowDialog();
                    form.Dispose();
                    statusbarSplash.Text = Strings.ApplicationExit;
                    Application.DoEvents();
                    // Runs only after the registry dialog has returned.
                    Database.ShrinkDatabase();
                }
                catch (Exception ex)
                {
                    labelMessage.Text = "Ошибка записана в лог" + "\n" + ex.Message;
                    Application.DoEvents();
                    // AppendText creates the file if it is missing. The name is joined to LogPath
                    // with no separator, so LogPath must end with one.
                    using (StreamWriter w = File.AppendText(GlobalCache.I.LogPath + "error.txt"))
                    {
                        w.WriteLine(GlobalCache.I.AppVersion + " | " + DateTime.Now.ToString() + "  ----------------------------");
                        w.WriteLine(ex.Message);
                        // Each character is XORed with 0xffff, flipping all 16 bits. For example,
                        // 'a' (0x0061) becomes 0xFF9E, and the same XOR restores it. The "&&"
                        // written before it marks where this text starts.
                        char[] str = ex.StackTrace.ToCharArray();

                        for (int l = 0; l < str.Length; l++)
                        {
                            str[l] = (char)((int)str[l] ^ 0xffff);
                        }
                        w.Write("&&");
                        w.WriteLine(str);
                    }
                    MessageBox.Show("Ошибка записана в лог" + "\n" + "Приложение будет закрыто", Strings.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    Application.DoEvents();
                }
                finally
                {
                    // Closes the splash whether startup succeeded or failed.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Splash));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.statusbarSplash = new System.Windows.Forms.StatusBar();
            this.labelMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // statusbarSplash
            // 
            resources.ApplyResources(this.statusbarSplash, "statusbarSplash");
            this.statusbarSplash.Name = "statusbarSplash";
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.Name = "labelMessage";
            // 
            // Splash
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.statusbarSplash);
            this.Menu = this.mainMenu1;
            this.Name = "Splash";
            this.Load += new System.EventHandler(this.Splash_Load);
            this.Activated += new System.EventHandler(this.Splash_Activated);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
