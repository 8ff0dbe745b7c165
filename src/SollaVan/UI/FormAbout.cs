/*
 * Shows the program version and the device identifier, both read from GlobalCache.I when the form
 * is built, and closes through its single menu item with the result OK.
 */
using System;
using System.Windows.Forms;
using SollaVan.Business;

namespace SollaVan.UI
{
    /// <summary>
    /// О программе: версия программы и идентификатор КПК.
    /// </summary>
    public class FormAbout : Form
    {
        private MainMenu mainMenu1;
        private MenuItem miOk;
        private Label labelVersion;
        private Label labelDeviceId;

        public FormAbout()
        {
            InitializeComponent();
            this.labelVersion.Text = "Версия: " + GlobalCache.I.AppVersion;
            this.labelDeviceId.Text = "Идентификатор КПК:\n" + GlobalCache.I.DeviceIdString;
        }

        private void miOk_Click(Object sender, EventArgs e)
        {
            // Setting DialogResult closes a form that was opened with ShowDialog, and the caller
            // receives OK.
            this.DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miOk = new System.Windows.Forms.MenuItem();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelDeviceId = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miOk);
            // 
            // miOk
            // 
            this.miOk.Text = "ОК";
            this.miOk.Click += new System.EventHandler(this.miOk_Click);
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new System.Drawing.Point(8, 40);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(224, 20);
            // 
            // labelDeviceId
            // 
            this.labelDeviceId.Location = new System.Drawing.Point(8, 68);
            this.labelDeviceId.Name = "labelDeviceId";
            this.labelDeviceId.Size = new System.Drawing.Size(224, 60);
            // 
            // FormAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelDeviceId);
            this.Controls.Add(this.labelVersion);
            this.Menu = this.mainMenu1;
            this.Name = "FormAbout";
            this.Text = "О программе";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
