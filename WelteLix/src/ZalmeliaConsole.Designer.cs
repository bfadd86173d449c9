namespace WelteLix
{
/// <summary>
/// Summary description for ZalmeliaConsole.
/// </summary>
public partial class ZalmeliaConsole
{
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaConsole));
            this.buttonClose = new System.Windows.Forms.Button();
            this.pictureBoxZalmelia = new System.Windows.Forms.PictureBox();
            this.userMessageControl = new WelteLix.UserMessageControl();
            this.labelMessages = new System.Windows.Forms.Label();
            this.consoleProgressControl = new WelteLix.ConsoleProgressControl();
            this.labelProgress = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonPauseResume = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.consoleButtonBackup = new WelteLix.ConsoleButton();
            this.consoleButtonRestore = new WelteLix.ConsoleButton();
            this.consoleButtonSettings = new WelteLix.ConsoleButton();
            this.consoleButtonHelp = new WelteLix.ConsoleButton();
            this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
            this.linkLabelUpgrade = new System.Windows.Forms.LinkLabel();
            this.consolePartnerControl = new WelteLix.ConsolePartnerControl();
            this.labelPartnerStatus = new System.Windows.Forms.Label();
            this.pictureBoxZalmeliaBackup = new System.Windows.Forms.PictureBox();
            this.labelSep = new System.Windows.Forms.Label();
            this.linkLabelToDo = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmelia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmeliaBackup)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.toolTip.SetToolTip(this.buttonClose, resources.GetString("buttonClose.ToolTip"));
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // pictureBoxZalmelia
            // 
            this.pictureBoxZalmelia.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxZalmelia.Image = global::WelteLix.Properties.Resources.logo;
            resources.ApplyResources(this.pictureBoxZalmelia, "pictureBoxZalmelia");
            this.pictureBoxZalmelia.Name = "pictureBoxZalmelia";
            this.pictureBoxZalmelia.TabStop = false;
            this.pictureBoxZalmelia.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pictureBoxZalmelia_MouseDoubleClick);
            // 
            // userMessageControl
            // 
            resources.ApplyResources(this.userMessageControl, "userMessageControl");
            this.userMessageControl.BackColor = System.Drawing.SystemColors.Window;
            this.userMessageControl.MinimumSize = new System.Drawing.Size(300, 100);
            this.userMessageControl.Name = "userMessageControl";
            this.userMessageControl.PanelBackground = ((System.Drawing.Bitmap)(resources.GetObject("userMessageControl.PanelBackground")));
            // 
            // labelMessages
            // 
            resources.ApplyResources(this.labelMessages, "labelMessages");
            this.labelMessages.BackColor = System.Drawing.Color.Transparent;
            this.labelMessages.Name = "labelMessages";
            // 
            // consoleProgressControl
            // 
            resources.ApplyResources(this.consoleProgressControl, "consoleProgressControl");
            this.consoleProgressControl.BackColor = System.Drawing.SystemColors.Window;
            this.consoleProgressControl.MaximumSize = new System.Drawing.Size(2000, 102);
            this.consoleProgressControl.MinimumSize = new System.Drawing.Size(300, 102);
            this.consoleProgressControl.Name = "consoleProgressControl";
            this.consoleProgressControl.PanelBackground = ((System.Drawing.Bitmap)(resources.GetObject("consoleProgressControl.PanelBackground")));
            // 
            // labelProgress
            // 
            resources.ApplyResources(this.labelProgress, "labelProgress");
            this.labelProgress.BackColor = System.Drawing.Color.Transparent;
            this.labelProgress.Name = "labelProgress";
            // 
            // timer
            // 
            this.timer.Interval = 10000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // buttonPauseResume
            // 
            resources.ApplyResources(this.buttonPauseResume, "buttonPauseResume");
            this.buttonPauseResume.Image = global::WelteLix.Properties.Resources.pause_blue;
            this.buttonPauseResume.Name = "buttonPauseResume";
            this.toolTip.SetToolTip(this.buttonPauseResume, resources.GetString("buttonPauseResume.ToolTip"));
            this.buttonPauseResume.UseVisualStyleBackColor = true;
            this.buttonPauseResume.Click += new System.EventHandler(this.buttonPause_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Image = global::WelteLix.Properties.Resources.cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.toolTip.SetToolTip(this.buttonCancel, resources.GetString("buttonCancel.ToolTip"));
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // consoleButtonBackup
            // 
            resources.ApplyResources(this.consoleButtonBackup, "consoleButtonBackup");
            this.consoleButtonBackup.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBackup.ColdImage = null;
            this.consoleButtonBackup.FlatAppearance.BorderSize = 0;
            this.consoleButtonBackup.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBackup.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBackup.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBackup.FocusImage = global::WelteLix.Properties.Resources.bnt_focused;
            this.consoleButtonBackup.HotImage = global::WelteLix.Properties.Resources.button;
            this.consoleButtonBackup.Image = global::WelteLix.Properties.Resources.backup;
            this.consoleButtonBackup.Name = "consoleButtonBackup";
            this.toolTip.SetToolTip(this.consoleButtonBackup, resources.GetString("consoleButtonBackup.ToolTip"));
            this.consoleButtonBackup.UseVisualStyleBackColor = true;
            this.consoleButtonBackup.Click += new System.EventHandler(this.consoleButtonBackup_Click);
            // 
            // consoleButtonRestore
            // 
            resources.ApplyResources(this.consoleButtonRestore, "consoleButtonRestore");
            this.consoleButtonRestore.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonRestore.ColdImage = null;
            this.consoleButtonRestore.FlatAppearance.BorderSize = 0;
            this.consoleButtonRestore.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonRestore.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonRestore.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonRestore.FocusImage = global::WelteLix.Properties.Resources.bnt_focused;
            this.consoleButtonRestore.HotImage = global::WelteLix.Properties.Resources.button;
            this.consoleButtonRestore.Image = global::WelteLix.Properties.Resources.restore_files_icon;
            this.consoleButtonRestore.Name = "consoleButtonRestore";
            this.toolTip.SetToolTip(this.consoleButtonRestore, resources.GetString("consoleButtonRestore.ToolTip"));
            this.consoleButtonRestore.UseVisualStyleBackColor = true;
            this.consoleButtonRestore.Click += new System.EventHandler(this.consoleButtonRestore_Click);
            // 
            // consoleButtonSettings
            // 
            resources.ApplyResources(this.consoleButtonSettings, "consoleButtonSettings");
            this.consoleButtonSettings.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonSettings.ColdImage = null;
            this.consoleButtonSettings.FlatAppearance.BorderSize = 0;
            this.consoleButtonSettings.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonSettings.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonSettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonSettings.FocusImage = global::WelteLix.Properties.Resources.bnt_focused;
            this.consoleButtonSettings.HotImage = global::WelteLix.Properties.Resources.button;
            this.consoleButtonSettings.Image = global::WelteLix.Properties.Resources.advanced;
            this.consoleButtonSettings.Name = "consoleButtonSettings";
            this.toolTip.SetToolTip(this.consoleButtonSettings, resources.GetString("consoleButtonSettings.ToolTip"));
            this.consoleButtonSettings.UseVisualStyleBackColor = true;
            this.consoleButtonSettings.Click += new System.EventHandler(this.consoleButtonSettings_Click);
            // 
            // consoleButtonHelp
            // 
            resources.ApplyResources(this.consoleButtonHelp, "consoleButtonHelp");
            this.consoleButtonHelp.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonHelp.ColdImage = null;
            this.consoleButtonHelp.FlatAppearance.BorderSize = 0;
            this.consoleButtonHelp.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonHelp.FocusImage = global::WelteLix.Properties.Resources.bnt_focused;
            this.consoleButtonHelp.HotImage = global::WelteLix.Properties.Resources.button;
            this.consoleButtonHelp.Image = global::WelteLix.Properties.Resources.about;
            this.consoleButtonHelp.Name = "consoleButtonHelp";
            this.toolTip.SetToolTip(this.consoleButtonHelp, resources.GetString("consoleButtonHelp.ToolTip"));
            this.consoleButtonHelp.UseVisualStyleBackColor = true;
            this.consoleButtonHelp.Click += new System.EventHandler(this.consoleButtonHelp_Click);
            // 
            // linkLabelOnlineHelp
            // 
            resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
            this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.TabStop = true;
            this.toolTip.SetToolTip(this.linkLabelOnlineHelp, resources.GetString("linkLabelOnlineHelp.ToolTip"));
            this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // linkLabelUpgrade
            // 
            resources.ApplyResources(this.linkLabelUpgrade, "linkLabelUpgrade");
            this.linkLabelUpgrade.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelUpgrade.Name = "linkLabelUpgrade";
            this.linkLabelUpgrade.TabStop = true;
            this.toolTip.SetToolTip(this.linkLabelUpgrade, resources.GetString("linkLabelUpgrade.ToolTip"));
            this.linkLabelUpgrade.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUpgrade_LinkClicked);
            // 
            // consolePartnerControl
            // 
            resources.ApplyResources(this.consolePartnerControl, "consolePartnerControl");
            this.consolePartnerControl.BackColor = System.Drawing.SystemColors.Window;
            this.consolePartnerControl.MaximumSize = new System.Drawing.Size(2000, 103);
            this.consolePartnerControl.Name = "consolePartnerControl";
            this.consolePartnerControl.PanelBackground = ((System.Drawing.Bitmap)(resources.GetObject("consolePartnerControl.PanelBackground")));
            // 
            // labelPartnerStatus
            // 
            resources.ApplyResources(this.labelPartnerStatus, "labelPartnerStatus");
            this.labelPartnerStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelPartnerStatus.Name = "labelPartnerStatus";
            // 
            // pictureBoxZalmeliaBackup
            // 
            this.pictureBoxZalmeliaBackup.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxZalmeliaBackup.Image = global::WelteLix.Properties.Resources.ZalmeliaBackup133;
            resources.ApplyResources(this.pictureBoxZalmeliaBackup, "pictureBoxZalmeliaBackup");
            this.pictureBoxZalmeliaBackup.Name = "pictureBoxZalmeliaBackup";
            this.pictureBoxZalmeliaBackup.TabStop = false;
            // 
            // labelSep
            // 
            resources.ApplyResources(this.labelSep, "labelSep");
            this.labelSep.BackColor = System.Drawing.Color.Transparent;
            this.labelSep.Name = "labelSep";
            // 
            // linkLabelToDo
            // 
            resources.ApplyResources(this.linkLabelToDo, "linkLabelToDo");
            this.linkLabelToDo.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelToDo.Name = "linkLabelToDo";
            this.linkLabelToDo.TabStop = true;
            this.toolTip.SetToolTip(this.linkLabelToDo, resources.GetString("linkLabelToDo.ToolTip"));
            this.linkLabelToDo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelToDo_LinkClicked);
            // 
            // ZalmeliaConsole
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonClose;
            this.Controls.Add(this.linkLabelToDo);
            this.Controls.Add(this.labelSep);
            this.Controls.Add(this.linkLabelUpgrade);
            this.Controls.Add(this.pictureBoxZalmeliaBackup);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.consoleButtonHelp);
            this.Controls.Add(this.consoleButtonSettings);
            this.Controls.Add(this.consoleButtonRestore);
            this.Controls.Add(this.consoleButtonBackup);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonPauseResume);
            this.Controls.Add(this.labelPartnerStatus);
            this.Controls.Add(this.consolePartnerControl);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.consoleProgressControl);
            this.Controls.Add(this.labelMessages);
            this.Controls.Add(this.userMessageControl);
            this.Controls.Add(this.pictureBoxZalmelia);
            this.Controls.Add(this.buttonClose);
            this.DrawGradientBackground = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ZalmeliaConsole";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.WizardDividerColor = System.Drawing.SystemColors.ControlDark;
            this.Load += new System.EventHandler(this.ZalmeliaConsole_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZalmeliaConsole_FormClosing);
            this.Resize += new System.EventHandler(this.ZalmeliaConsole_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmelia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmeliaBackup)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

	}
	#endregion
	
	#region Fields
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Button buttonClose;
	private System.Windows.Forms.PictureBox pictureBoxZalmelia;
	private UserMessageControl userMessageControl;
	private System.Windows.Forms.Label labelMessages;
	private ConsoleProgressControl consoleProgressControl;
	private System.Windows.Forms.Label labelProgress;
	private System.Windows.Forms.Timer timer;
	private System.Windows.Forms.ToolTip toolTip;
	private ConsolePartnerControl consolePartnerControl;
	private System.Windows.Forms.Label labelPartnerStatus;
	private System.Windows.Forms.Button buttonPauseResume;
	private System.Windows.Forms.Button buttonCancel;
	private ConsoleButton consoleButtonBackup;
	private ConsoleButton consoleButtonRestore;
	private ConsoleButton consoleButtonSettings;
	private ConsoleButton consoleButtonHelp;
	private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
	private System.Windows.Forms.PictureBox pictureBoxZalmeliaBackup;
	private System.Windows.Forms.LinkLabel linkLabelUpgrade;
	private System.Windows.Forms.Label labelSep;
	private System.Windows.Forms.LinkLabel linkLabelToDo;
	#endregion
}	
}
