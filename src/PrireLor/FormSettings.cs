/*
 * Edits the import and export server settings held in the static FTPConfig, plus the transfer
 * method choice. The constructor selects the method, FormSettings_Load copies the stored values
 * into the two tab pages, and miSave_Click writes them back, checks both ports and persists them
 * through FTPConfig.SaveAppSettings. miCancel_Click reloads the stored settings so that edits
 * already copied into FTPConfig are dropped. Both buttons close the form by setting DialogResult.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
namespace PrireLor
{
  /// <summary>
  /// FTP server settings form.
  /// </summary>
  public class FormSettings : System.Windows.Forms.Form
  {
    private System.Windows.Forms.MainMenu mainMenu1;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox tbServerImp;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label labelPasswordImp;
    private System.Windows.Forms.TextBox tbUserImp;
    private System.Windows.Forms.TextBox tbPasswordImp;
    private System.Windows.Forms.MenuItem miSave;
    private System.Windows.Forms.MenuItem miCancel;
    /// <summary>
    /// Disabled in FormSettings_Closing. No other code here enables it.
    /// </summary>
    private Microsoft.WindowsCE.Forms.InputPanel sipSettings;
    private Label label4;
    private Label label5;
    /// <summary>
    /// Read-only and filled from the first import task. miSave_Click never writes it back, and the
    /// same holds for tbExportDir.
    /// </summary>
    private TextBox tbImportDir;
    private TextBox tbExportDir;
    private Label label6;
    private TextBox tbFtpPortImp;
    private TabControl tabControlServerParams;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private TextBox tbPasswordExp;
    private TextBox tbFtpPortExp;
    private Label label8;
    private Label label9;
    private TextBox tbServerExp;
    private Label label10;
    private Label labelPasswordExp;
    private TextBox tbUserExp;
    private ComboBox comboMethod;
    private Label label3;
    private Label label7;
    private ComboBox comboImpMode;
    private Label label11;
    private ComboBox comboExpMode;

    #region Windows Form Designer generated code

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
    #region
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrireLor.FormSettings));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miSave = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.tbServerImp = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelPasswordImp = new System.Windows.Forms.Label();
            this.tbUserImp = new System.Windows.Forms.TextBox();
            this.tbPasswordImp = new System.Windows.Forms.TextBox();
            this.sipSettings = new Microsoft.WindowsCE.Forms.InputPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbImportDir = new System.Windows.Forms.TextBox();
            this.tbExportDir = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbFtpPortImp = new System.Windows.Forms.TextBox();
            this.tabControlServerParams = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.comboImpMode = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.comboExpMode = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.tbPasswordExp = new System.Windows.Forms.TextBox();
            this.tbFtpPortExp = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbServerExp = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.labelPasswordExp = new System.Windows.Forms.Label();
            this.tbUserExp = new System.Windows.Forms.TextBox();
            this.comboMethod = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tabControlServerParams.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miSave);
            this.mainMenu1.MenuItems.Add(this.miCancel);
            // 
            // miSave
            // 
            resources.ApplyResources(this.miSave, "miSave");
            this.miSave.Click += new System.EventHandler(this.miSave_Click);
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
            // tbServerImp
            // 
            resources.ApplyResources(this.tbServerImp, "tbServerImp");
            this.tbServerImp.Name = "tbServerImp";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // labelPasswordImp
            // 
            resources.ApplyResources(this.labelPasswordImp, "labelPasswordImp");
            this.labelPasswordImp.Name = "labelPasswordImp";
            // 
            // tbUserImp
            // 
            resources.ApplyResources(this.tbUserImp, "tbUserImp");
            this.tbUserImp.Name = "tbUserImp";
            this.tbUserImp.TextChanged += new System.EventHandler(this.tbUserImp_TextChanged);
            // 
            // tbPasswordImp
            // 
            resources.ApplyResources(this.tbPasswordImp, "tbPasswordImp");
            this.tbPasswordImp.Name = "tbPasswordImp";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // tbImportDir
            // 
            resources.ApplyResources(this.tbImportDir, "tbImportDir");
            this.tbImportDir.Name = "tbImportDir";
            this.tbImportDir.ReadOnly = true;
            // 
            // tbExportDir
            // 
            resources.ApplyResources(this.tbExportDir, "tbExportDir");
            this.tbExportDir.Name = "tbExportDir";
            this.tbExportDir.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tbFtpPortImp
            // 
            resources.ApplyResources(this.tbFtpPortImp, "tbFtpPortImp");
            this.tbFtpPortImp.Name = "tbFtpPortImp";
            // 
            // tabControlServerParams
            // 
            this.tabControlServerParams.Controls.Add(this.tabPage1);
            this.tabControlServerParams.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.tabControlServerParams, "tabControlServerParams");
            this.tabControlServerParams.Name = "tabControlServerParams";
            this.tabControlServerParams.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.comboImpMode);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.tbPasswordImp);
            this.tabPage1.Controls.Add(this.tbFtpPortImp);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.tbServerImp);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.labelPasswordImp);
            this.tabPage1.Controls.Add(this.tbUserImp);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // comboImpMode
            // 
            this.comboImpMode.Items.Add(resources.GetString("comboImpMode.Items"));
            this.comboImpMode.Items.Add(resources.GetString("comboImpMode.Items1"));
            this.comboImpMode.Items.Add(resources.GetString("comboImpMode.Items2"));
            resources.ApplyResources(this.comboImpMode, "comboImpMode");
            this.comboImpMode.Name = "comboImpMode";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.comboExpMode);
            this.tabPage2.Controls.Add(this.label11);
            this.tabPage2.Controls.Add(this.tbPasswordExp);
            this.tabPage2.Controls.Add(this.tbFtpPortExp);
            this.tabPage2.Controls.Add(this.label8);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Controls.Add(this.tbServerExp);
            this.tabPage2.Controls.Add(this.label10);
            this.tabPage2.Controls.Add(this.labelPasswordExp);
            this.tabPage2.Controls.Add(this.tbUserExp);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            // 
            // comboExpMode
            // 
            this.comboExpMode.Items.Add(resources.GetString("comboExpMode.Items"));
            this.comboExpMode.Items.Add(resources.GetString("comboExpMode.Items1"));
            this.comboExpMode.Items.Add(resources.GetString("comboExpMode.Items2"));
            resources.ApplyResources(this.comboExpMode, "comboExpMode");
            this.comboExpMode.Name = "comboExpMode";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // tbPasswordExp
            // 
            resources.ApplyResources(this.tbPasswordExp, "tbPasswordExp");
            this.tbPasswordExp.Name = "tbPasswordExp";
            // 
            // tbFtpPortExp
            // 
            resources.ApplyResources(this.tbFtpPortExp, "tbFtpPortExp");
            this.tbFtpPortExp.Name = "tbFtpPortExp";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tbServerExp
            // 
            resources.ApplyResources(this.tbServerExp, "tbServerExp");
            this.tbServerExp.Name = "tbServerExp";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // labelPasswordExp
            // 
            resources.ApplyResources(this.labelPasswordExp, "labelPasswordExp");
            this.labelPasswordExp.Name = "labelPasswordExp";
            // 
            // tbUserExp
            // 
            resources.ApplyResources(this.tbUserExp, "tbUserExp");
            this.tbUserExp.Name = "tbUserExp";
            this.tbUserExp.TextChanged += new System.EventHandler(this.tbUserExp_TextChanged);
            // 
            // comboMethod
            // 
            this.comboMethod.Items.Add(resources.GetString("comboMethod.Items"));
            this.comboMethod.Items.Add(resources.GetString("comboMethod.Items1"));
            resources.ApplyResources(this.comboMethod, "comboMethod");
            this.comboMethod.Name = "comboMethod";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // FormSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboMethod);
            this.Controls.Add(this.tabControlServerParams);
            this.Controls.Add(this.tbExportDir);
            this.Controls.Add(this.tbImportDir);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Menu = this.mainMenu1;
            this.Name = "FormSettings";
            this.Load += new System.EventHandler(this.FormSettings_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSettings_Closing);
            this.tabControlServerParams.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        #endregion
    #endregion

    public FormSettings()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // Index 1 stands for socket transfer and 0 for the other method. Setting it here, before
      // Load, shows the stored choice; miSave_Click stores a change.
      comboMethod.SelectedIndex = FTPConfig.UseSocket ? 1 : 0;
    }

    /// <summary>
    /// The mode mapping Active=0, Passive=1, NotSelected=2 must match the index order of the combo
    /// items and the reverse switches in miSave_Click. An FTPMode value outside these three throws,
    /// so the form fails to load.
    /// </summary>
    private void FormSettings_Load(object sender, System.EventArgs e)
    {
      tbServerImp.Text = FTPConfig.ImportServer.ServerName;
      tbFtpPortImp.Text = FTPConfig.ImportServer.Port.ToString();
      tbUserImp.Text = FTPConfig.ImportServer.User;
      tbPasswordImp.Text = FTPConfig.ImportServer.Password;
      switch (FTPConfig.ImportServer.FTPMode)
      {
        case FTPMode.Active:
          comboImpMode.SelectedIndex = 0;
          break;
        case FTPMode.Passive:
          comboImpMode.SelectedIndex = 1;
          break;
        case FTPMode.NotSelected:
          comboImpMode.SelectedIndex = 2;
          break;
        default:
          throw new Exception("Ошибка при установке режима импорта");
      }

      tbServerExp.Text = FTPConfig.ExportServer.ServerName;
      tbFtpPortExp.Text = FTPConfig.ExportServer.Port.ToString();
      tbUserExp.Text = FTPConfig.ExportServer.User;
      tbPasswordExp.Text = FTPConfig.ExportServer.Password;
      switch (FTPConfig.ExportServer.FTPMode)
      {
        case FTPMode.Active:
          comboExpMode.SelectedIndex = 0;
          break;
        case FTPMode.Passive:
          comboExpMode.SelectedIndex = 1;
          break;
        case FTPMode.NotSelected:
          comboExpMode.SelectedIndex = 2;
          break;
        default:
          throw new Exception("Ошибка при установке режима импорта");
      }

      // Assumes each task list holds at least one entry. The first entry is the only one shown.
      tbImportDir.Text = FTPConfig.ListImportTask[0].ImportDir;
      tbExportDir.Text = FTPConfig.ListExportTasks[0].ExportDir;

      // Puts the cursor in the server box with its text selected, so typing replaces the stored
      // name.
      tbServerImp.Focus();
      tbServerImp.SelectAll();
    }

    /// <summary>
    /// Copies the controls into FTPConfig in a fixed order: host, user, password and mode for each
    /// server, then both ports, then the method. It saves only if both ports pass, and otherwise
    /// keeps the form open.
    /// </summary>
    private void miSave_Click(object sender, System.EventArgs e)
    {
      FTPConfig.ImportServer.ServerName = tbServerImp.Text;
      FTPConfig.ImportServer.User = tbUserImp.Text;
      FTPConfig.ImportServer.Password = tbPasswordImp.Text;
      // The reverse of the mapping in FormSettings_Load. For example, index 1 stores Passive.
      // SelectedIndex is -1 when nothing is chosen, which reaches the default branch and throws.
      switch (comboImpMode.SelectedIndex)
      {
        case 0:
          FTPConfig.ImportServer.FTPMode = FTPMode.Active;
          break;
        case 1:
          FTPConfig.ImportServer.FTPMode = FTPMode.Passive;
          break;
        case 2:
          FTPConfig.ImportServer.FTPMode = FTPMode.NotSelected;
          break;
        default:
          throw new Exception("Ошибка при установке режима импорта");
      }

      FTPConfig.ExportServer.ServerName = tbServerExp.Text;
      FTPConfig.ExportServer.User = tbUserExp.Text;
      FTPConfig.ExportServer.Password = tbPasswordExp.Text;
      switch (comboExpMode.SelectedIndex)
      {
        case 0:
          FTPConfig.ExportServer.FTPMode = FTPMode.Active;
          break;
        case 1:
          FTPConfig.ExportServer.FTPMode = FTPMode.Passive;
          break;
        case 2:
          FTPConfig.ExportServer.FTPMode = FTPMode.NotSelected;
          break;
        default:
          throw new Exception("Ошибка при установке режима импорта");
      }

      // Ports are parsed after the host, user, password and mode have already been written to
      // FTPConfig, so a bad port returns with those fields changed in memory but not saved;
      // miCancel_Click reads the saved ones back.
      try
      {
        // An empty box warns the user and falls back to 21. Other text goes through
        // Convert.ToInt32: "2121" gives 2121, "abc" raises FormatException and "99999999999"
        // raises OverflowException, and both exceptions are caught below.
        if (tbFtpPortImp.Text == string.Empty)
        {
          MessageBox.Show("Порт сервера импорта не задан. Будет установлен порт по умолчанию (21).",
            GlobalCacheFTP.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          FTPConfig.ImportServer.Port = 21;
        }
        else
          FTPConfig.ImportServer.Port = Convert.ToInt32(tbFtpPortImp.Text);
      }
      catch (Exception ex) when (ex is FormatException || ex is OverflowException)
      {
        MessageBox.Show("Порт сервера импорта задан неправильно", GlobalCacheFTP.Zenritor,
          MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        // Returning without setting DialogResult leaves the dialog open, with the faulty port
        // selected for correction.
        tbFtpPortImp.Focus();
        tbFtpPortImp.SelectAll();
        return;
      }

      try
      {
        // The export port is checked only after the import port has been stored. A bad export
        // value therefore leaves the new import port in FTPConfig as well.
        if (tbFtpPortExp.Text == string.Empty)
        {
          MessageBox.Show("Порт сервера экспорта не задан. Будет установлен порт по умолчанию (21).", 
            GlobalCacheFTP.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
          FTPConfig.ExportServer.Port = 21;
        }
        else
          FTPConfig.ExportServer.Port = Convert.ToInt32(tbFtpPortExp.Text);
      }
      catch (Exception ex) when (ex is FormatException || ex is OverflowException)
      {
        MessageBox.Show("Порт сервера экспорта задан неправильно",
          GlobalCacheFTP.Zenritor, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        tbFtpPortExp.Focus();
        tbFtpPortExp.SelectAll();
        return;
      }
      // Reached only when both ports have parsed. Index 1 means socket transfer.
      FTPConfig.UseSocket = comboMethod.SelectedIndex == 1;
      // On a modal form, setting DialogResult closes it. A failed save reports Cancel, so the
      // caller cannot tell it apart from the Cancel menu.
      if (FTPConfig.SaveAppSettings())
        DialogResult = DialogResult.OK;
      else DialogResult = DialogResult.Cancel;
    }

    private void miCancel_Click(object sender, System.EventArgs e)
    {
      // Rereads the stored settings, discarding any values a failed miSave_Click already wrote
      // into FTPConfig.
      FTPConfig.LoadAppSettings(false);
      DialogResult = DialogResult.Cancel;
    }

    private void FormSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      sipSettings.Enabled = false;   // если включено, то SIP остается при закрытии формы
    }

    private void tbUserImp_TextChanged(object sender, EventArgs e)
    {
      // The password box and its label are enabled only while a user name is entered. Setting
      // tbUserImp.Text in FormSettings_Load raises this event when the text changes, so the state
      // follows the loaded user.
      tbPasswordImp.Enabled = tbUserImp.Text != string.Empty;
      labelPasswordImp.Enabled = tbPasswordImp.Enabled;
    }

    private void tbUserExp_TextChanged(object sender, EventArgs e)
    {
      // Same rule for the export page, driven by tbUserExp.
      tbPasswordExp.Enabled = tbUserExp.Text != string.Empty;
      labelPasswordExp.Enabled = tbPasswordExp.Enabled;
    }
  }
}
