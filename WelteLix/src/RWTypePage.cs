using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyveNix;
using UserSettings = CyveNix.UserSettings;

namespace WelteLix
{
	/// <summary>
	/// Restore wizard type choice page.
	/// </summary>
	public class RWTypePage : ZalmeliaBaseWizardPage
	{
		#region Private members

		/// <summary>
		/// Indicates whether the user still needs to do remote setup before
		/// Next is allowed.
		/// </summary>
		private bool _remoteRestoreConfigNeeded;

		#endregion

		#region Ctor

		/// <summary>
		/// Instantiate new restore wizard type choice page.
		/// </summary>
		public RWTypePage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

			// Set this flag once so that the user is forced to configure the
			// restore the first time they try to go to the next page.
			_remoteRestoreConfigNeeded = true;
		}

		#endregion

		#region Wizard specific overridden methods

		/// <summary>
		/// Gets whether to allow the wizard to advance to the next page.
		/// </summary>
		/// <returns>True to let wizard advance to next page, otherwise false.</returns>
		public override bool AllowNextNavigation()
		{
			bool allow = true;

			// The dialog is shown only while the flag is still set, so a successful setup is not
			// asked for again if the user returns here; a cancelled dialog leaves the flag set and
			// keeps the wizard on this page.
			if (_remoteRestoreConfigNeeded && UserSettings.Settings.RestoreIsRemote)
			{
				using (RemoteRestoreInitializeDialog dialog = new RemoteRestoreInitializeDialog())
				{
					// Any result other than OK, including closing the dialog, blocks navigation.
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						// User has successfully set up remote restore.
						_remoteRestoreConfigNeeded = false;
					}
					else
						allow = false;
				}
			}

			return allow;
		}

		/// <summary>
		/// Handle a page being activated.
		/// </summary>
		public override void PageActivated()
		{
			// Re-applied on every activation so the settings and page set match the radios even if
			// they were changed elsewhere while this page was hidden.
			UpdateRestoreType();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Sets/disables wizard pages depending on restore type.
		/// </summary>
		private void UpdateRestoreType()
		{
			// Exactly one of the three source pages stays enabled, so the wizard never walks
			// through two source pages. Import also counts as remote in the settings, so it gets
			// the remote setup prompt in AllowNextNavigation.
			if (this.radioButtonLocal.Checked)
			{
				UserSettings.Settings.RestoreIsRemote = false;
				EnableWizardPage("RWLocalPage");
				DisableWizardPage("RWPartnerPage");
				DisableWizardPage("RWImportPage");
			}
			else if (this.radioButtonRemote.Checked)
			{
				UserSettings.Settings.RestoreIsRemote = true;
				DisableWizardPage("RWLocalPage");
				EnableWizardPage("RWPartnerPage");
				DisableWizardPage("RWImportPage");
			}
			else
			{
				UserSettings.Settings.RestoreIsRemote = true;
				DisableWizardPage("RWLocalPage");
				DisableWizardPage("RWPartnerPage");
				EnableWizardPage("RWImportPage");
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Each CheckedChanged fires both for the radio being cleared and the one being set;
		/// UpdateRestoreType reads all radios, so either call leaves the same final state.
		/// </summary>
		private void radioButtonLocal_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRestoreType();
		}

		private void radioButtonRemote_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRestoreType();
		}

		private void radioButtonImport_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRestoreType();
		}

		private void RWTypePage_Load(object sender, EventArgs e)
		{
			// Must set default here rather than constructor - for some reason
			// designer-generated code sets the radios again after constructor code.
			this.radioButtonLocal.Checked = true;
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelWelcomeText;
		private System.Windows.Forms.RadioButton radioButtonLocal;
		private System.Windows.Forms.RadioButton radioButtonRemote;
		private System.Windows.Forms.RadioButton radioButtonImport;
		private System.Windows.Forms.ToolTip toolTipRWTypePage;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelWelcomeText = new System.Windows.Forms.Label();
			this.radioButtonLocal = new System.Windows.Forms.RadioButton();
			this.radioButtonRemote = new System.Windows.Forms.RadioButton();
			this.radioButtonImport = new System.Windows.Forms.RadioButton();
			this.toolTipRWTypePage = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new System.Drawing.Font("Verdana", 14.25F);
			this.labelTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelTitle.Location = new System.Drawing.Point(11, 9);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(312, 23);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "Welcome to the Restore Wizard";
			// 
			// labelWelcomeText
			// 
			this.labelWelcomeText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelWelcomeText.Location = new System.Drawing.Point(28, 48);
			this.labelWelcomeText.Name = "labelWelcomeText";
			this.labelWelcomeText.Size = new System.Drawing.Size(521, 26);
			this.labelWelcomeText.TabIndex = 2;
			this.labelWelcomeText.Text = @"This wizard will help you restore files as quickly as possible. Choose where to restore files from below and then click Next to continue.";
			// 
			// radioButtonLocal
			// 
			this.radioButtonLocal.AutoSize = true;
			this.radioButtonLocal.Location = new System.Drawing.Point(31, 96);
			this.radioButtonLocal.Name = "radioButtonLocal";
			this.radioButtonLocal.Size = new System.Drawing.Size(158, 17);
			this.radioButtonLocal.TabIndex = 3;
			this.radioButtonLocal.TabStop = true;
			this.radioButtonLocal.Text = "Restore from a &local backup";
			this.toolTipRWTypePage.SetToolTip(this.radioButtonLocal, "Select to restore from you current local backup.");
			this.radioButtonLocal.UseVisualStyleBackColor = true;
			this.radioButtonLocal.CheckedChanged += new System.EventHandler(this.radioButtonLocal_CheckedChanged);
			// 
			// radioButtonRemote
			// 
			this.radioButtonRemote.AutoSize = true;
			this.radioButtonRemote.Location = new System.Drawing.Point(31, 119);
			this.radioButtonRemote.Name = "radioButtonRemote";
			this.radioButtonRemote.Size = new System.Drawing.Size(169, 17);
			this.radioButtonRemote.TabIndex = 4;
			this.radioButtonRemote.TabStop = true;
			this.radioButtonRemote.Text = "Restore from a backup &partner";
			this.toolTipRWTypePage.SetToolTip(this.radioButtonRemote, "Select to restore over the Internet from a backup partner.");
			this.radioButtonRemote.UseVisualStyleBackColor = true;
			this.radioButtonRemote.CheckedChanged += new System.EventHandler(this.radioButtonRemote_CheckedChanged);
			// 
			// radioButtonImport
			// 
			this.radioButtonImport.AutoSize = true;
			this.radioButtonImport.Location = new System.Drawing.Point(31, 142);
			this.radioButtonImport.Name = "radioButtonImport";
			this.radioButtonImport.Size = new System.Drawing.Size(182, 17);
			this.radioButtonImport.TabIndex = 5;
			this.radioButtonImport.TabStop = true;
			this.radioButtonImport.Text = "Restore from an &imported backup";
			this.toolTipRWTypePage.SetToolTip(this.radioButtonImport, "Select to restore from a backup that a partner has exported for you.");
			this.radioButtonImport.UseVisualStyleBackColor = true;
			this.radioButtonImport.CheckedChanged += new System.EventHandler(this.radioButtonImport_CheckedChanged);
			// 
			// RWTypePage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.radioButtonImport);
			this.Controls.Add(this.radioButtonRemote);
			this.Controls.Add(this.radioButtonLocal);
			this.Controls.Add(this.labelWelcomeText);
			this.Controls.Add(this.labelTitle);
			this.HelpTopic = CyveNix.HelpTopic.hidRestoreIntro;
			this.Name = "RWTypePage";
			this.ProgressLabelText = "Welcome";
			this.Load += new System.EventHandler(this.RWTypePage_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
