namespace WelteLix
{
  partial class CAPartnerPage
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAPartnerPage));
      this.labelTitle = new System.Windows.Forms.Label();
      this.labelPartnerText = new System.Windows.Forms.Label();
      this.skypeContactPicker = new SkypeContactPicker();
      this.defaultDrivePickerPartner = new DefaultDrivePicker();
      this.labelChooseDefault = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.Name = "labelTitle";
      // 
      // labelPartnerText
      // 
      resources.ApplyResources(this.labelPartnerText, "labelPartnerText");
      this.labelPartnerText.Name = "labelPartnerText";
      // 
      // skypeContactPicker
      // 
      this.skypeContactPicker.BackColor = System.Drawing.SystemColors.Window;
      resources.ApplyResources(this.skypeContactPicker, "skypeContactPicker");
      this.skypeContactPicker.MaximumSize = new System.Drawing.Size(2000, 161);
      this.skypeContactPicker.MinimumSize = new System.Drawing.Size(200, 161);
      this.skypeContactPicker.Name = "skypeContactPicker";
      this.skypeContactPicker.SkypeHandle = null;
      // 
      // defaultDrivePickerPartner
      // 
      this.defaultDrivePickerPartner.BackColor = System.Drawing.SystemColors.Window;
      resources.ApplyResources(this.defaultDrivePickerPartner, "defaultDrivePickerPartner");
      this.defaultDrivePickerPartner.MaximumSize = new System.Drawing.Size(2000, 24);
      this.defaultDrivePickerPartner.MinimumSize = new System.Drawing.Size(200, 24);
      this.defaultDrivePickerPartner.Name = "defaultDrivePickerPartner";
      this.defaultDrivePickerPartner.SelectedDriveLetter = '*';
      // 
      // labelChooseDefault
      // 
      resources.ApplyResources(this.labelChooseDefault, "labelChooseDefault");
      this.labelChooseDefault.Name = "labelChooseDefault";
      // 
      // CAPartnerPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.labelChooseDefault);
      this.Controls.Add(this.defaultDrivePickerPartner);
      this.Controls.Add(this.skypeContactPicker);
      this.Controls.Add(this.labelPartnerText);
      this.Controls.Add(this.labelTitle);
      this.HelpTopic = CyveNix.HelpTopic.CAPartnerPage;
      this.Name = "CAPartnerPage";
      this.ProgressLabelText = "Backup Partner";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelTitle;
    private System.Windows.Forms.Label labelPartnerText;
    private SkypeContactPicker skypeContactPicker;
    private DefaultDrivePicker defaultDrivePickerPartner;
    private System.Windows.Forms.Label labelChooseDefault;
  }
}
