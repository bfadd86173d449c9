namespace WelteLix
{
  partial class ViewLogDialog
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewLogDialog));
      this.buttonClose = new System.Windows.Forms.Button();
      this.checkBoxFailuresOnly = new System.Windows.Forms.CheckBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.buttonBrowseIndex = new System.Windows.Forms.Button();
      this.labelNoErrors = new System.Windows.Forms.Label();
      this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
      this.viewLogControl = new WelteLix.ViewLogControl();
      this.SuspendLayout();
      // 
      // buttonClose
      // 
      resources.ApplyResources(this.buttonClose, "buttonClose");
      this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // checkBoxFailuresOnly
      // 
      resources.ApplyResources(this.checkBoxFailuresOnly, "checkBoxFailuresOnly");
      this.checkBoxFailuresOnly.Name = "checkBoxFailuresOnly";
      this.toolTip.SetToolTip(this.checkBoxFailuresOnly, resources.GetString("checkBoxFailuresOnly.ToolTip"));
      this.checkBoxFailuresOnly.UseVisualStyleBackColor = true;
      this.checkBoxFailuresOnly.CheckedChanged += new System.EventHandler(this.checkBoxFailuresOnly_CheckedChanged);
      // 
      // buttonBrowseIndex
      // 
      resources.ApplyResources(this.buttonBrowseIndex, "buttonBrowseIndex");
      this.buttonBrowseIndex.Name = "buttonBrowseIndex";
      this.toolTip.SetToolTip(this.buttonBrowseIndex, resources.GetString("buttonBrowseIndex.ToolTip"));
      this.buttonBrowseIndex.UseVisualStyleBackColor = true;
      this.buttonBrowseIndex.Click += new System.EventHandler(this.buttonBrowseIndex_Click);
      // 
      // labelNoErrors
      // 
      resources.ApplyResources(this.labelNoErrors, "labelNoErrors");
      this.labelNoErrors.Name = "labelNoErrors";
      // 
      // linkLabelOnlineHelp
      // 
      resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
      this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
      this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
      this.linkLabelOnlineHelp.TabStop = true;
      this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
      // 
      // viewLogControl
      // 
      resources.ApplyResources(this.viewLogControl, "viewLogControl");
      this.viewLogControl.FailuresOnly = false;
      this.viewLogControl.Name = "viewLogControl";
      // 
      // ViewLogDialog
      // 
      this.AcceptButton = this.buttonClose;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.BottomMarginControl = this.buttonClose;
      this.CancelButton = this.buttonClose;
      this.Controls.Add(this.viewLogControl);
      this.Controls.Add(this.linkLabelOnlineHelp);
      this.Controls.Add(this.labelNoErrors);
      this.Controls.Add(this.buttonBrowseIndex);
      this.Controls.Add(this.checkBoxFailuresOnly);
      this.Controls.Add(this.buttonClose);
      this.MinimizeBox = false;
      this.Name = "ViewLogDialog";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.TitleStem = "Zalmelia Backup";
      this.Load += new System.EventHandler(this.ViewLogDialog_Load);
      this.Shown += new System.EventHandler(this.ViewLogDialog_Shown);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ViewLogDialog_FormClosed);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.CheckBox checkBoxFailuresOnly;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.Button buttonBrowseIndex;
    private System.Windows.Forms.Label labelNoErrors;
    private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
    private ViewLogControl viewLogControl;
    

  }
}
