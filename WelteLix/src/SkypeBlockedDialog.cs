/*
 * Shows a fixed-size modal notice that the Skype connection was blocked, with OK and Cancel
 * buttons and two links that both open the same help topic. InitializeComponent builds the
 * controls and pulls their text and layout from the form's resources, and the Load handler then
 * sets the window icon and the error picture. Callers read DialogResult after the dialog closes.
 */
using System;
using System.Windows.Forms;

using CyveNix;
using WelteLix.Properties;

namespace WelteLix
{
	/// <summary>
	/// Shown when the Skype connection has been blocked.
	/// </summary>
	public class SkypeBlockedDialog : ZalmeliaBaseForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.LinkLabel linkOnlineHelp;
		private System.Windows.Forms.PictureBox pictureBoxSkypeError;
		private System.Windows.Forms.Label labelIns1;
		private System.Windows.Forms.Label labelIns2;
		private System.Windows.Forms.Label labelIns3;
		private System.Windows.Forms.Label labelIns4;
		private System.Windows.Forms.Label labelIns5;
		private System.Windows.Forms.Label labelIns6;
		private System.Windows.Forms.Label labelIns7;
		private System.Windows.Forms.Label labelIns8;
		private System.Windows.Forms.Label labelSep;
		private System.Windows.Forms.LinkLabel linkLabelTroubleshooting;

		/// <summary>Create Skype blocked dialog</summary>
		public SkypeBlockedDialog()
		{
			// Must run before Load, since the Load handler writes to pictureBoxSkypeError and that
			// control is only created here.
			InitializeComponent();
		}

		private void SkypeBlockedDialog_Load(object sender, System.EventArgs e)
		{
			// Show the standard Zalmelia icon in the upper left corner
			Icon = Resources.ZalmeliaIcon16;
			pictureBoxSkypeError.Image = Resources.SkypeError;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// AcceptButton is this button, so pressing Enter also lands here.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Escape reaches here too, because CancelButton is this button.
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpLauncher.ShowTopic(HelpTopic.HTSkypeBlocked);
		}

		/// <summary>
		/// Opens the same topic as the online-help link, so either link gives the same page.
		/// </summary>
		private void linkLabelTroubleshooting_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpLauncher.ShowTopic(HelpTopic.HTSkypeBlocked);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The container may never be created, so this guard skips it; child controls are
				// released by base.Dispose.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SkypeBlockedDialog));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.linkOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.pictureBoxSkypeError = new System.Windows.Forms.PictureBox();
			this.labelIns1 = new System.Windows.Forms.Label();
			this.labelIns2 = new System.Windows.Forms.Label();
			this.labelIns3 = new System.Windows.Forms.Label();
			this.labelIns4 = new System.Windows.Forms.Label();
			this.labelIns5 = new System.Windows.Forms.Label();
			this.labelIns6 = new System.Windows.Forms.Label();
			this.labelIns7 = new System.Windows.Forms.Label();
			this.labelIns8 = new System.Windows.Forms.Label();
			this.labelSep = new System.Windows.Forms.Label();
			this.linkLabelTroubleshooting = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeError)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// linkOnlineHelp
			// 
			resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
			this.linkOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkOnlineHelp.Name = "linkOnlineHelp";
			this.linkOnlineHelp.TabStop = true;
			this.linkOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
			// 
			// pictureBoxSkypeError
			// 
			resources.ApplyResources(this.pictureBoxSkypeError, "pictureBoxSkypeError");
			this.pictureBoxSkypeError.Name = "pictureBoxSkypeError";
			this.pictureBoxSkypeError.TabStop = false;
			// 
			// labelIns1
			// 
			resources.ApplyResources(this.labelIns1, "labelIns1");
			this.labelIns1.Name = "labelIns1";
			// 
			// labelIns2
			// 
			resources.ApplyResources(this.labelIns2, "labelIns2");
			this.labelIns2.Name = "labelIns2";
			// 
			// labelIns3
			// 
			resources.ApplyResources(this.labelIns3, "labelIns3");
			this.labelIns3.Name = "labelIns3";
			// 
			// labelIns4
			// 
			resources.ApplyResources(this.labelIns4, "labelIns4");
			this.labelIns4.Name = "labelIns4";
			// 
			// labelIns5
			// 
			resources.ApplyResources(this.labelIns5, "labelIns5");
			this.labelIns5.Name = "labelIns5";
			// 
			// labelIns6
			// 
			resources.ApplyResources(this.labelIns6, "labelIns6");
			this.labelIns6.Name = "labelIns6";
			// 
			// labelIns7
			// 
			resources.ApplyResources(this.labelIns7, "labelIns7");
			this.labelIns7.Name = "labelIns7";
			// 
			// labelIns8
			// 
			resources.ApplyResources(this.labelIns8, "labelIns8");
			this.labelIns8.Name = "labelIns8";
			// 
			// labelSep
			// 
			resources.ApplyResources(this.labelSep, "labelSep");
			this.labelSep.BackColor = System.Drawing.Color.Transparent;
			this.labelSep.Name = "labelSep";
			// 
			// linkLabelTroubleshooting
			// 
			resources.ApplyResources(this.linkLabelTroubleshooting, "linkLabelTroubleshooting");
			this.linkLabelTroubleshooting.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelTroubleshooting.Name = "linkLabelTroubleshooting";
			this.linkLabelTroubleshooting.TabStop = true;
			this.linkLabelTroubleshooting.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTroubleshooting_LinkClicked);
			// 
			// SkypeBlockedDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.linkLabelTroubleshooting);
			this.Controls.Add(this.labelSep);
			this.Controls.Add(this.labelIns8);
			this.Controls.Add(this.labelIns7);
			this.Controls.Add(this.labelIns6);
			this.Controls.Add(this.labelIns5);
			this.Controls.Add(this.labelIns4);
			this.Controls.Add(this.labelIns3);
			this.Controls.Add(this.labelIns2);
			this.Controls.Add(this.labelIns1);
			this.Controls.Add(this.pictureBoxSkypeError);
			this.Controls.Add(this.linkOnlineHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SkypeBlockedDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TitleStem = "Skype Connection Blocked";
			this.Load += new System.EventHandler(this.SkypeBlockedDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeError)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
