namespace WelteLix
{
  partial class CAFilesPage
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAFilesPage));
      this.labelTitle = new System.Windows.Forms.Label();
      this.backupSetControl = new BackupSetControl();
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.Name = "labelTitle";
      // 
      // backupSetControl
      // 
      this.backupSetControl.BackColor = System.Drawing.SystemColors.Window;
      resources.ApplyResources(this.backupSetControl, "backupSetControl");
      this.backupSetControl.MinimumSize = new System.Drawing.Size(357, 178);
      this.backupSetControl.Name = "backupSetControl";
      // 
      // CAFilesPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.backupSetControl);
      this.Controls.Add(this.labelTitle);
      this.HelpTopic = CyveNix.HelpTopic.CAFilesPage;
      this.Name = "CAFilesPage";
      this.ProgressLabelText = "Backup Items";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelTitle;
    private BackupSetControl backupSetControl;
  }
}
