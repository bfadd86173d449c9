using System;
using System.Text;

namespace WelteLix
{
	partial class SkypeConnectDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SkypeConnectDialog));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.pictureBoxSkypeStatus = new System.Windows.Forms.PictureBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelStatus = new System.Windows.Forms.Label();
			this.labelAction = new System.Windows.Forms.Label();
			this.linkOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.buttonOpenSkype = new System.Windows.Forms.Button();
			this.pictureBoxSkypeSnip = new System.Windows.Forms.PictureBox();
			this.labelInstructions = new System.Windows.Forms.Label();
			this.panelSkypeTip = new System.Windows.Forms.Panel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.linkLabelTroubleshooting = new System.Windows.Forms.LinkLabel();
			this.labelSep = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeSnip)).BeginInit();
			this.panelSkypeTip.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.toolTip.SetToolTip(this.buttonCancel, resources.GetString("buttonCancel.ToolTip"));
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// pictureBoxSkypeStatus
			// 
			resources.ApplyResources(this.pictureBoxSkypeStatus, "pictureBoxSkypeStatus");
			this.pictureBoxSkypeStatus.Name = "pictureBoxSkypeStatus";
			this.pictureBoxSkypeStatus.TabStop = false;
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			// 
			// labelStatus
			// 
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// labelAction
			// 
			resources.ApplyResources(this.labelAction, "labelAction");
			this.labelAction.Name = "labelAction";
			// 
			// linkOnlineHelp
			// 
			resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
			this.linkOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkOnlineHelp.Name = "linkOnlineHelp";
			this.linkOnlineHelp.TabStop = true;
			this.toolTip.SetToolTip(this.linkOnlineHelp, resources.GetString("linkOnlineHelp.ToolTip"));
			this.linkOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
			// 
			// buttonOpenSkype
			// 
			resources.ApplyResources(this.buttonOpenSkype, "buttonOpenSkype");
			this.buttonOpenSkype.Name = "buttonOpenSkype";
			this.toolTip.SetToolTip(this.buttonOpenSkype, resources.GetString("buttonOpenSkype.ToolTip"));
			this.buttonOpenSkype.UseVisualStyleBackColor = true;
			this.buttonOpenSkype.Click += new System.EventHandler(this.buttonOpenSkype_Click);
			// 
			// pictureBoxSkypeSnip
			// 
			this.pictureBoxSkypeSnip.Image = global::WelteLix.Properties.Resources.SkypeSnip;
			resources.ApplyResources(this.pictureBoxSkypeSnip, "pictureBoxSkypeSnip");
			this.pictureBoxSkypeSnip.Name = "pictureBoxSkypeSnip";
			this.pictureBoxSkypeSnip.TabStop = false;
			// 
			// labelInstructions
			// 
			resources.ApplyResources(this.labelInstructions, "labelInstructions");
			this.labelInstructions.Name = "labelInstructions";
			// 
			// panelSkypeTip
			// 
			this.panelSkypeTip.BackColor = System.Drawing.SystemColors.Info;
			this.panelSkypeTip.Controls.Add(this.pictureBoxSkypeSnip);
			this.panelSkypeTip.Controls.Add(this.labelInstructions);
			resources.ApplyResources(this.panelSkypeTip, "panelSkypeTip");
			this.panelSkypeTip.Name = "panelSkypeTip";
			// 
			// linkLabelTroubleshooting
			// 
			resources.ApplyResources(this.linkLabelTroubleshooting, "linkLabelTroubleshooting");
			this.linkLabelTroubleshooting.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelTroubleshooting.Name = "linkLabelTroubleshooting";
			this.linkLabelTroubleshooting.TabStop = true;
			this.linkLabelTroubleshooting.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTroubleshooting_LinkClicked);
			// 
			// labelSep
			// 
			resources.ApplyResources(this.labelSep, "labelSep");
			this.labelSep.BackColor = System.Drawing.Color.Transparent;
			this.labelSep.Name = "labelSep";
			// 
			// SkypeConnectDialog
			// 
			this.AcceptButton = this.buttonOpenSkype;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.linkLabelTroubleshooting);
			this.Controls.Add(this.labelSep);
			this.Controls.Add(this.panelSkypeTip);
			this.Controls.Add(this.buttonOpenSkype);
			this.Controls.Add(this.linkOnlineHelp);
			this.Controls.Add(this.labelAction);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.pictureBoxSkypeStatus);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SkypeConnectDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TitleStem = "Connecting to Skype";
			this.Load += new System.EventHandler(this.SkypeConnectDialog_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SkypeConnectDialog_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeSnip)).EndInit();
			this.panelSkypeTip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region Controls

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.PictureBox pictureBoxSkypeStatus;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.Label labelAction;
		private System.Windows.Forms.LinkLabel linkOnlineHelp;
		private System.Windows.Forms.Button buttonOpenSkype;
		private System.Windows.Forms.PictureBox pictureBoxSkypeSnip;
		private System.Windows.Forms.Label labelInstructions;
		private System.Windows.Forms.Panel panelSkypeTip;
		private System.Windows.Forms.ToolTip toolTip;
		#endregion
		private System.Windows.Forms.LinkLabel linkLabelTroubleshooting;
		private System.Windows.Forms.Label labelSep;

	}

}
