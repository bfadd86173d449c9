namespace WelteLix
{
  partial class CALoginPage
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CALoginPage));
      this.labelTitle = new System.Windows.Forms.Label();
      this.labelLoginText = new System.Windows.Forms.Label();
      this.toolTipCALoginPage = new System.Windows.Forms.ToolTip(this.components);
      this.linkLabelPrivacy = new System.Windows.Forms.LinkLabel();
      this.linkLabelTerms = new System.Windows.Forms.LinkLabel();
      this.checkBoxRemember = new System.Windows.Forms.CheckBox();
      this.linkLabelImport = new System.Windows.Forms.LinkLabel();
      this.loginControl = new LoginControl();
      this.labelSep = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.Name = "labelTitle";
      // 
      // labelLoginText
      // 
      resources.ApplyResources(this.labelLoginText, "labelLoginText");
      this.labelLoginText.Name = "labelLoginText";
      // 
      // linkLabelPrivacy
      // 
      resources.ApplyResources(this.linkLabelPrivacy, "linkLabelPrivacy");
      this.linkLabelPrivacy.Name = "linkLabelPrivacy";
      this.linkLabelPrivacy.TabStop = true;
      this.toolTipCALoginPage.SetToolTip(this.linkLabelPrivacy, resources.GetString("linkLabelPrivacy.ToolTip"));
      this.linkLabelPrivacy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelPrivacy_LinkClicked);
      // 
      // linkLabelTerms
      // 
      resources.ApplyResources(this.linkLabelTerms, "linkLabelTerms");
      this.linkLabelTerms.Name = "linkLabelTerms";
      this.linkLabelTerms.TabStop = true;
      this.toolTipCALoginPage.SetToolTip(this.linkLabelTerms, resources.GetString("linkLabelTerms.ToolTip"));
      this.linkLabelTerms.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTerms_LinkClicked);
      // 
      // checkBoxRemember
      // 
      resources.ApplyResources(this.checkBoxRemember, "checkBoxRemember");
      this.checkBoxRemember.Name = "checkBoxRemember";
      this.toolTipCALoginPage.SetToolTip(this.checkBoxRemember, resources.GetString("checkBoxRemember.ToolTip"));
      this.checkBoxRemember.UseVisualStyleBackColor = true;
      // 
      // linkLabelImport
      // 
      resources.ApplyResources(this.linkLabelImport, "linkLabelImport");
      this.linkLabelImport.Name = "linkLabelImport";
      this.linkLabelImport.TabStop = true;
      this.toolTipCALoginPage.SetToolTip(this.linkLabelImport, resources.GetString("linkLabelImport.ToolTip"));
      this.linkLabelImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelImport_LinkClicked);
      // 
      // loginControl
      // 
      this.loginControl.DefaultIsNewAccount = true;
      resources.ApplyResources(this.loginControl, "loginControl");
      this.loginControl.Name = "loginControl";
      this.loginControl.ShowNewAccount = true;
      // 
      // labelSep
      // 
      resources.ApplyResources(this.labelSep, "labelSep");
      this.labelSep.Name = "labelSep";
      // 
      // CALoginPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.checkBoxRemember);
      this.Controls.Add(this.linkLabelImport);
      this.Controls.Add(this.labelSep);
      this.Controls.Add(this.linkLabelTerms);
      this.Controls.Add(this.linkLabelPrivacy);
      this.Controls.Add(this.loginControl);
      this.Controls.Add(this.labelLoginText);
      this.Controls.Add(this.labelTitle);
      this.HelpTopic = CyveNix.HelpTopic.CALoginPage;
      this.Name = "CALoginPage";
      this.ProgressLabelText = "Sign in";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelTitle;
    private System.Windows.Forms.Label labelLoginText;
    private System.Windows.Forms.ToolTip toolTipCALoginPage;
    private LoginControl loginControl;
    private System.Windows.Forms.LinkLabel linkLabelPrivacy;
    private System.Windows.Forms.LinkLabel linkLabelTerms;
    private System.Windows.Forms.Label labelSep;
    private System.Windows.Forms.LinkLabel linkLabelImport;
    private System.Windows.Forms.CheckBox checkBoxRemember;
  }
}
