/*
 * An options dialog that edits settings held in GlobalCache.I. The constructor loads the current
 * values into the controls. OK writes back only the values that changed, saving each one through
 * Services.SaveAppOptions. The defaults button first moves the user config file aside to
 * ConfigFileUser + "tmp" as a backup, then shows the default values. OK discards that backup and
 * reloads user settings, while Cancel moves the backup back over the config file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SollaVan.Business;
using SollaVan.Resources;

namespace SollaVan.UI
{
    public class FormOptions : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by btnDefault_Click once the defaults are shown, so that miOK_Click reloads user
        /// settings after saving.
        /// </summary>
        bool beenSetToDefault;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mmOptions;
        private System.Windows.Forms.MenuItem miOK;
        private System.Windows.Forms.MenuItem miCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownDeleteAfter;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnDefault;
        private System.Windows.Forms.CheckBox cbUseFTP;
        private System.Windows.Forms.CheckBox cbSingleFTPSession;
        private System.Windows.Forms.CheckBox cbLogFtp;
        private System.Windows.Forms.CheckBox cbUseOdometer;

        public FormOptions()
        {
            InitializeComponent();
            ShowParams(false);
        }

        /// <summary>
        /// When showDefault is true the *Default values are shown, otherwise the current ones. In
        /// both cases the two FTP sub-options are enabled only while FTP is checked, and the
        /// odometer option only when ApplicationMode.UseRoute is set.
        /// </summary>
        private void ShowParams(bool showDefault)
        {
            if (showDefault)
            {
                numericUpDownDeleteAfter.Value = GlobalCache.I.DeleteAfterDefault;
                cbUseFTP.Checked = GlobalCache.I.UseFTPDefault;
                cbSingleFTPSession.Checked = GlobalCache.I.SingleFTPSessionDefault;
                cbLogFtp.Checked = GlobalCache.I.LogFTPSessionDefault;
                cbUseOdometer.Checked = GlobalCache.I.UseOdometerDefault;
            }
            else
            {
                numericUpDownDeleteAfter.Value = GlobalCache.I.DeleteAfter;
                cbUseFTP.Checked = GlobalCache.I.UseFTP;
                cbSingleFTPSession.Checked = GlobalCache.I.SingleFTPSession;
                cbLogFtp.Checked = GlobalCache.I.LogFTPSession;
                cbUseOdometer.Checked = GlobalCache.I.UseOdometer;
            }

            // CheckStateChanged fires only when the state actually changes, so these lines set the
            // enabled state for the case where cbUseFTP keeps its value.
            cbSingleFTPSession.Enabled = cbUseFTP.Checked;
            cbLogFtp.Enabled = cbUseFTP.Checked;
            cbUseOdometer.Enabled = ApplicationMode.UseRoute;
        }

        private void miOK_Click(object sender, EventArgs e)
        {
            // Each option is compared with the cache and saved only on a difference, so unchanged
            // settings are not rewritten. The spinner is limited to 1..31 before the short cast.
            if (GlobalCache.I.DeleteAfter != (short)numericUpDownDeleteAfter.Value)
            {
                GlobalCache.I.DeleteAfter = (short)numericUpDownDeleteAfter.Value;
                Services.SaveAppOptions("DeleteAfter", GlobalCache.I.DeleteAfter.ToString(), true);
            }

            if (GlobalCache.I.UseFTP != cbUseFTP.Checked)
            {
                GlobalCache.I.UseFTP = cbUseFTP.Checked;
                if (GlobalCache.I.UseFTP)
                {
                    // FTP is initialised only when it is being switched on. Switching it off just
                    // saves the flag.
                    Services.InitFTP();
                }
                Services.SaveAppOptions("UseFTP", GlobalCache.I.UseFTP.ToString(), false);

                // The flag is raised whenever UseFTP flips, in either direction.
                NeedRefresh.Menu_FormReestrRecreate = true;
            }

            if (GlobalCache.I.SingleFTPSession != cbSingleFTPSession.Checked)
            {
                GlobalCache.I.SingleFTPSession = cbSingleFTPSession.Checked;
                Services.SaveAppOptions("SingleFTPSession", GlobalCache.I.SingleFTPSession.ToString(), false);
            }

            if (GlobalCache.I.LogFTPSession != cbLogFtp.Checked)
            {
                GlobalCache.I.LogFTPSession = cbLogFtp.Checked;
                Services.SaveAppOptions("LogFTPSession", GlobalCache.I.LogFTPSession.ToString(), false);
            }

            if (GlobalCache.I.UseOdometer != cbUseOdometer.Checked)
            {
                GlobalCache.I.UseOdometer = cbUseOdometer.Checked;
                Services.SaveAppOptions("UseOdometer", GlobalCache.I.UseOdometer.ToString(), false);
            }

            // Accepting the dialog makes the backup taken by btnDefault_Click unnecessary, so it
            // is removed.
            if (File.Exists(GlobalCache.I.ConfigFileUser + "tmp"))
            {
                File.Delete(GlobalCache.I.ConfigFileUser + "tmp");
            }

            // если был произведен сброс настроек в значения по умолчанию, то перечитываем настройки
            if (beenSetToDefault)
            {
                Services.LoadUserSettings();
            }

            DialogResult = DialogResult.OK;
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            // Cancel restores the backup made by a defaults reset. The current file is deleted
            // first because File.Move throws when the destination already exists.
            if (File.Exists(GlobalCache.I.ConfigFileUser + "tmp"))
            {
                try
                {
                    if (File.Exists(GlobalCache.I.ConfigFileUser))
                    {
                        File.Delete(GlobalCache.I.ConfigFileUser);
                    }

                    File.Move(GlobalCache.I.ConfigFileUser + "tmp", GlobalCache.I.ConfigFileUser);
                }
                catch (IOException)
                {
                    // The user is told about the I/O error, but the dialog still closes with
                    // Cancel.
                    MessageBox.Show("Из-за ошибки ввода-вывода не удалось отменить часть изменений", Strings.Zenritor,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }

            DialogResult = DialogResult.Cancel;
        }

        private void btnDefault_Click(object sender, EventArgs e)
        {
            // Button2 (No) is the default, so pressing Enter aborts the reset.
            if (MessageBox.Show("Будут восстановлены значения по-умолчанию (некоторые параметры вступят в силу только после перезапуска приложения).\nПродолжить?"
                , Strings.Zenritor, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }


            // With no user config file there is nothing to back up, and the reset goes ahead
            // without a backup.
            if (File.Exists(GlobalCache.I.ConfigFileUser))
            {
                try
                {
                    // A leftover backup is removed first because File.Move cannot overwrite an
                    // existing file.
                    if (File.Exists(GlobalCache.I.ConfigFileUser + "tmp"))
                    {
                        File.Delete(GlobalCache.I.ConfigFileUser + "tmp");
                    }

                    File.Move(GlobalCache.I.ConfigFileUser, GlobalCache.I.ConfigFileUser + "tmp");
                }
                catch (IOException)
                {
                    // Yes aborts the reset. No continues without a backup, so a later Cancel has
                    // nothing to restore.
                    if (MessageBox.Show("Возникла ошибка при резервировании текущих настроек. Если продолжить, вы не сможете откатить изменения.\nПрервать операцию?"
                        , Strings.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        return;
                    }
                }
            }

            // Only the controls change here. GlobalCache and the saved options are updated only
            // when OK is pressed.
            beenSetToDefault = true;

            ShowParams(true);
        }

        /// <summary>
        /// Keeps the single-session and FTP-logging options usable only while FTP is turned on.
        /// </summary>
        private void cbUseFTP_CheckStateChanged(object sender, EventArgs e)
        {
            cbSingleFTPSession.Enabled = cbUseFTP.Checked;
            cbLogFtp.Enabled = cbUseFTP.Checked;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOptions));
            this.mmOptions = new System.Windows.Forms.MainMenu();
            this.miOK = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownDeleteAfter = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnDefault = new System.Windows.Forms.Button();
            this.cbUseFTP = new System.Windows.Forms.CheckBox();
            this.cbSingleFTPSession = new System.Windows.Forms.CheckBox();
            this.cbLogFtp = new System.Windows.Forms.CheckBox();
            this.cbUseOdometer = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mmOptions
            // 
            this.mmOptions.MenuItems.Add(this.miOK);
            this.mmOptions.MenuItems.Add(this.miCancel);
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // numericUpDownDeleteAfter
            // 
            resources.ApplyResources(this.numericUpDownDeleteAfter, "numericUpDownDeleteAfter");
            this.numericUpDownDeleteAfter.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
            this.numericUpDownDeleteAfter.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownDeleteAfter.Name = "numericUpDownDeleteAfter";
            this.numericUpDownDeleteAfter.Value = new decimal(new int[] { 7, 0, 0, 0 });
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
            // btnDefault
            // 
            resources.ApplyResources(this.btnDefault, "btnDefault");
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // cbUseFTP
            // 
            resources.ApplyResources(this.cbUseFTP, "cbUseFTP");
            this.cbUseFTP.Name = "cbUseFTP";
            this.cbUseFTP.CheckStateChanged += new System.EventHandler(this.cbUseFTP_CheckStateChanged);
            // 
            // cbSingleFTPSession
            // 
            resources.ApplyResources(this.cbSingleFTPSession, "cbSingleFTPSession");
            this.cbSingleFTPSession.Name = "cbSingleFTPSession";
            // 
            // cbLogFtp
            // 
            resources.ApplyResources(this.cbLogFtp, "cbLogFtp");
            this.cbLogFtp.Name = "cbLogFtp";
            // 
            // cbUseOdometer
            // 
            resources.ApplyResources(this.cbUseOdometer, "cbUseOdometer");
            this.cbUseOdometer.Name = "cbUseOdometer";
            // 
            // FormOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.cbUseOdometer);
            this.Controls.Add(this.cbLogFtp);
            this.Controls.Add(this.cbSingleFTPSession);
            this.Controls.Add(this.cbUseFTP);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownDeleteAfter);
            this.Controls.Add(this.label1);
            this.Menu = this.mmOptions;
            this.Name = "FormOptions";
            this.ResumeLayout(false);
        }

    }
}
