namespace WelteLix
{
    partial class ConsolePartnerControl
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsolePartnerControl));
            this.pictureBoxPartner = new System.Windows.Forms.PictureBox();
            this.labelPartnerDescription = new System.Windows.Forms.Label();
            this.labelLocalStatus = new System.Windows.Forms.Label();
            this.labelPeerStatus = new System.Windows.Forms.Label();
            this.labelLocalRate = new System.Windows.Forms.Label();
            this.labelPeerRate = new System.Windows.Forms.Label();
            this.toolTipConsolePartnerControl = new System.Windows.Forms.ToolTip(this.components);
            this.linkLabelStartRemoteBackup = new System.Windows.Forms.LinkLabel();
            this.linkConnectToSkype = new System.Windows.Forms.LinkLabel();
            this.consoleButtonBack = new WelteLix.ConsoleButton();
            this.consoleButtonNext = new WelteLix.ConsoleButton();
            this.pictureBoxLocalPC = new System.Windows.Forms.PictureBox();
            this.pictureBoxPeerPC = new System.Windows.Forms.PictureBox();
            this.imageListStatus = new System.Windows.Forms.ImageList(this.components);
            this.labelPartnerNum = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLocalPC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPeerPC)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxPartner
            // 
            this.pictureBoxPartner.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBoxPartner, "pictureBoxPartner");
            this.pictureBoxPartner.Name = "pictureBoxPartner";
            this.pictureBoxPartner.TabStop = false;
            // 
            // labelPartnerDescription
            // 
            resources.ApplyResources(this.labelPartnerDescription, "labelPartnerDescription");
            this.labelPartnerDescription.BackColor = System.Drawing.Color.Transparent;
            this.labelPartnerDescription.Name = "labelPartnerDescription";
            // 
            // labelLocalStatus
            // 
            resources.ApplyResources(this.labelLocalStatus, "labelLocalStatus");
            this.labelLocalStatus.AutoEllipsis = true;
            this.labelLocalStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelLocalStatus.Name = "labelLocalStatus";
            // 
            // labelPeerStatus
            // 
            resources.ApplyResources(this.labelPeerStatus, "labelPeerStatus");
            this.labelPeerStatus.AutoEllipsis = true;
            this.labelPeerStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelPeerStatus.Name = "labelPeerStatus";
            // 
            // labelLocalRate
            // 
            resources.ApplyResources(this.labelLocalRate, "labelLocalRate");
            this.labelLocalRate.BackColor = System.Drawing.Color.Transparent;
            this.labelLocalRate.Name = "labelLocalRate";
            this.labelLocalRate.Click += new System.EventHandler(this.labelLocalRate_Click);
            // 
            // labelPeerRate
            // 
            resources.ApplyResources(this.labelPeerRate, "labelPeerRate");
            this.labelPeerRate.BackColor = System.Drawing.Color.Transparent;
            this.labelPeerRate.Name = "labelPeerRate";
            // 
            // linkLabelStartRemoteBackup
            // 
            resources.ApplyResources(this.linkLabelStartRemoteBackup, "linkLabelStartRemoteBackup");
            this.linkLabelStartRemoteBackup.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelStartRemoteBackup.Name = "linkLabelStartRemoteBackup";
            this.linkLabelStartRemoteBackup.TabStop = true;
            this.toolTipConsolePartnerControl.SetToolTip(this.linkLabelStartRemoteBackup, resources.GetString("linkLabelStartRemoteBackup.ToolTip"));
            this.linkLabelStartRemoteBackup.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelStartRemoteBackup_LinkClicked);
            // 
            // linkConnectToSkype
            // 
            resources.ApplyResources(this.linkConnectToSkype, "linkConnectToSkype");
            this.linkConnectToSkype.BackColor = System.Drawing.Color.Transparent;
            this.linkConnectToSkype.Name = "linkConnectToSkype";
            this.linkConnectToSkype.TabStop = true;
            this.toolTipConsolePartnerControl.SetToolTip(this.linkConnectToSkype, resources.GetString("linkConnectToSkype.ToolTip"));
            this.linkConnectToSkype.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkConnectToSkype_LinkClicked);
            // 
            // consoleButtonBack
            // 
            resources.ApplyResources(this.consoleButtonBack, "consoleButtonBack");
            this.consoleButtonBack.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.BackgroundImage = global::WelteLix.Properties.Resources.left_normal_15x15;
            this.consoleButtonBack.ColdImage = global::WelteLix.Properties.Resources.left_normal_15x15;
            this.consoleButtonBack.FlatAppearance.BorderSize = 0;
            this.consoleButtonBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FocusImage = global::WelteLix.Properties.Resources.left_selected_15x15;
            this.consoleButtonBack.HotImage = global::WelteLix.Properties.Resources.left_hover_15x15;
            this.consoleButtonBack.Name = "consoleButtonBack";
            this.toolTipConsolePartnerControl.SetToolTip(this.consoleButtonBack, resources.GetString("consoleButtonBack.ToolTip"));
            this.consoleButtonBack.UseVisualStyleBackColor = true;
            this.consoleButtonBack.Click += new System.EventHandler(this.consoleButtonBack_Click);
            // 
            // consoleButtonNext
            // 
            resources.ApplyResources(this.consoleButtonNext, "consoleButtonNext");
            this.consoleButtonNext.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.BackgroundImage = global::WelteLix.Properties.Resources.right_normal_15x15;
            this.consoleButtonNext.ColdImage = global::WelteLix.Properties.Resources.right_normal_15x15;
            this.consoleButtonNext.FlatAppearance.BorderSize = 0;
            this.consoleButtonNext.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FocusImage = global::WelteLix.Properties.Resources.right_selected_15x15;
            this.consoleButtonNext.HotImage = global::WelteLix.Properties.Resources.right_hover_15x15;
            this.consoleButtonNext.Name = "consoleButtonNext";
            this.toolTipConsolePartnerControl.SetToolTip(this.consoleButtonNext, resources.GetString("consoleButtonNext.ToolTip"));
            this.consoleButtonNext.UseVisualStyleBackColor = true;
            this.consoleButtonNext.Click += new System.EventHandler(this.consoleButtonNext_Click);
            // 
            // pictureBoxLocalPC
            // 
            this.pictureBoxLocalPC.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBoxLocalPC, "pictureBoxLocalPC");
            this.pictureBoxLocalPC.Name = "pictureBoxLocalPC";
            this.pictureBoxLocalPC.TabStop = false;
            // 
            // pictureBoxPeerPC
            // 
            this.pictureBoxPeerPC.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBoxPeerPC, "pictureBoxPeerPC");
            this.pictureBoxPeerPC.Name = "pictureBoxPeerPC";
            this.pictureBoxPeerPC.TabStop = false;
            // 
            // imageListStatus
            // 
            this.imageListStatus.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageListStatus, "imageListStatus");
            this.imageListStatus.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // labelPartnerNum
            // 
            resources.ApplyResources(this.labelPartnerNum, "labelPartnerNum");
            this.labelPartnerNum.BackColor = System.Drawing.Color.Transparent;
            this.labelPartnerNum.Name = "labelPartnerNum";
            // 
            // ConsolePartnerControl
            // 
            this.Controls.Add(this.labelPartnerNum);
            this.Controls.Add(this.consoleButtonNext);
            this.Controls.Add(this.consoleButtonBack);
            this.Controls.Add(this.linkConnectToSkype);
            this.Controls.Add(this.labelLocalRate);
            this.Controls.Add(this.pictureBoxPeerPC);
            this.Controls.Add(this.pictureBoxLocalPC);
            this.Controls.Add(this.labelPeerRate);
            this.Controls.Add(this.labelPeerStatus);
            this.Controls.Add(this.labelLocalStatus);
            this.Controls.Add(this.labelPartnerDescription);
            this.Controls.Add(this.pictureBoxPartner);
            this.Controls.Add(this.linkLabelStartRemoteBackup);
            resources.ApplyResources(this, "$this");
            this.MaximumSize = new System.Drawing.Size(2000, 103);
            this.Name = "ConsolePartnerControl";
            this.PanelBackground = global::WelteLix.Properties.Resources._2_panel;
            this.Load += new System.EventHandler(this.ConsolePartnerControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLocalPC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPeerPC)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxPartner;
        private System.Windows.Forms.Label labelPartnerDescription;
        private System.Windows.Forms.Label labelLocalStatus;
        private System.Windows.Forms.Label labelPeerStatus;
        private System.Windows.Forms.Label labelLocalRate;
        private System.Windows.Forms.Label labelPeerRate;
        private System.Windows.Forms.ToolTip toolTipConsolePartnerControl;
        private System.Windows.Forms.PictureBox pictureBoxLocalPC;
        private System.Windows.Forms.PictureBox pictureBoxPeerPC;
        private System.Windows.Forms.ImageList imageListStatus;
        private System.Windows.Forms.LinkLabel linkConnectToSkype;
        private System.Windows.Forms.LinkLabel linkLabelStartRemoteBackup;
        private ConsoleButton consoleButtonBack;
        private ConsoleButton consoleButtonNext;
        private System.Windows.Forms.Label labelPartnerNum;
    }
}
