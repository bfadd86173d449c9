namespace WelteLix
{
  partial class CABackupPage
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CABackupPage));
      this.labelTitle = new System.Windows.Forms.Label();
      this.labelBackupText = new System.Windows.Forms.Label();
      this.checkBoxRunContinuously = new System.Windows.Forms.CheckBox();
      this.linkAdvancedSettings = new System.Windows.Forms.LinkLabel();
      this.toolTipCABackupPage = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.Name = "labelTitle";
      // 
      // labelBackupText
      // 
      resources.ApplyResources(this.labelBackupText, "labelBackupText");
      this.labelBackupText.Name = "labelBackupText";
      // 
      // checkBoxRunContinuously
      // 
      resources.ApplyResources(this.checkBoxRunContinuously, "checkBoxRunContinuously");
      this.checkBoxRunContinuously.Name = "checkBoxRunContinuously";
      this.toolTipCABackupPage.SetToolTip(this.checkBoxRunContinuously, resources.GetString("checkBoxRunContinuously.ToolTip"));
      this.checkBoxRunContinuously.UseVisualStyleBackColor = true;
      this.checkBoxRunContinuously.CheckedChanged += new System.EventHandler(this.checkBoxRunContinuously_CheckedChanged);
      // 
      // linkAdvancedSettings
      // 
      resources.ApplyResources(this.linkAdvancedSettings, "linkAdvancedSettings");
      this.linkAdvancedSettings.Name = "linkAdvancedSettings";
      this.linkAdvancedSettings.TabStop = true;
      this.toolTipCABackupPage.SetToolTip(this.linkAdvancedSettings, resources.GetString("linkAdvancedSettings.ToolTip"));
      this.linkAdvancedSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAdvancedSettings_LinkClicked);
      // 
      // CABackupPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.linkAdvancedSettings);
      this.Controls.Add(this.checkBoxRunContinuously);
      this.Controls.Add(this.labelBackupText);
      this.Controls.Add(this.labelTitle);
      this.HelpTopic = CyveNix.HelpTopic.CABackupPage;
      this.Name = "CABackupPage";
      this.ProgressLabelText = "Backup";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelTitle;
    private System.Windows.Forms.Label labelBackupText;
    private System.Windows.Forms.CheckBox checkBoxRunContinuously;
    private System.Windows.Forms.LinkLabel linkAdvancedSettings;
    private System.Windows.Forms.ToolTip toolTipCABackupPage;
  }
}
