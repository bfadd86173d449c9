using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using CyveNix;
using static CyveNix.UserSettings;
using Resources = WelteLix.Properties.Resources;
using ElvaTor;

namespace WelteLix
{
	/// <summary>
	/// Summary description for CAWelcomePage.
	/// </summary>
	public partial class CAWelcomePage : ZalmeliaBaseWizardPage
	{
		public CAWelcomePage() :
			base ()
		{
			InitializeComponent();
			this.labelTitle.Font = Settings.FontWizardHeadline;
		}

		/// <summary>
		/// Initialize Dialog Values
		/// </summary>
		public override void PageActivated()
		{
			// defaults
			checkUseSkype.Checked = Settings.RemoteBackupEnabled;
			UpdateSkypePicture();
			// Setting this triggers the radio handler, which re-enables the chat service controls
			// every time the page is shown.
			radioButtonSetup.Checked = true;
			this.UpdatePartnerPageState();
		}

		/// <summary>
		/// Controls whether next button will be enabled or not
		/// </summary>
		/// <returns>indicates whether next button will be enabled or not</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public override bool AllowNextNavigation()
		{
			bool retValue = false;

			if( radioButtonSetup.Checked )
			{
				if( checkUseSkype.Checked == false )
				{
					retValue = true;
				}
				else
				{
					// A dialog is shown only when the chat service is not yet attached; if it is
					// attached already, the page advances without one.
					if( Settings.IsSkypeAPIAttached() == false )
					{
						try
						{
							using( SkypeConnectDialog skypeConnectDialog = new SkypeConnectDialog( Settings.Skype ) )
							{
								if( DialogResult.OK == skypeConnectDialog.ShowDialog( this ) )
								{
									retValue = true;
								}
							}
						}
						catch( Exception ex )
						{
							DiagHelper.LogException( DiagSeverity.Error, "Failed to create SkypeConnectDialog (CAWelcomePage)", ex );
							
							using( ZalmeliaErrorDialog zalmeliaErrorDlg = new ZalmeliaErrorDialog( ZalmeliaErrorNumber.SkypeUnknownError, ex ) )
							{
								zalmeliaErrorDlg.ShowDialog( this );
							}
							
							// Any failure while creating or showing the connect dialog keeps the
							// user on this page after the error dialog.
							retValue = false;
						}
					}
					else
					{
						retValue = true;
					}
				}
			}
			else
			{
				retValue = false;
				// Choosing restore never advances the wizard: the restore wizard runs here, and
				// this method still returns false even when restore completes and the setup wizard
				// is aborted.
				DoRestore();
			}

			return retValue;
		}

		/// <summary>
		/// switch between Skype-Icons depending on checkUseSkype
		/// </summary>
		private void UpdateSkypePicture()
		{
			if( checkUseSkype.Checked )
			{
				pictureBoxSkype.Image = Resources.SkypeBlue_16x16;
			}
			else
			{
				pictureBoxSkype.Image = Resources.StatusOffline_16x16;
			}
		}

		/// <summary>
		/// enable or disable the Skype controls depending on radioButtonSetup
		/// </summary>
		private void UpdateSkypeState()
		{
			if( radioButtonSetup.Checked )
			{
				pictureBoxSkype.Enabled = true;
				checkUseSkype.Enabled = true;
			}
			else
			{
				pictureBoxSkype.Enabled = false;
				checkUseSkype.Enabled = false;
			}
		}

		/// <summary>
		/// Disable the CAPartnerPage if the user doesn't want to use skype
		/// </summary>
		private void UpdatePartnerPageState()
		{
			// The checkbox drives both backup flags, so unchecking it turns off both, not just the
			// partner page.
			Settings.RemoteBackupEnabled = checkUseSkype.Checked;
			Settings.SquatterBackupEnabled = checkUseSkype.Checked;

			if( checkUseSkype.Checked )
			{
				this.EnableWizardPage( "CAPartnerPage" );
			}
			else
			{
				this.DisableWizardPage( "CAPartnerPage" );
			}

			UpdateSkypePicture();
		}

		/// <summary>
		/// Event handler for OnCheckedChanged-Event
		/// </summary>
		private void checkSkipSkype_CheckedChanged( object sender, EventArgs e )
		{
			UpdatePartnerPageState();
		}

		/// <summary>
		/// Show Login Page and open RestoreWizard
		/// </summary>
		private void DoRestore()
		{
			if( Settings.ZalmeliaSecrets == null )
			{
				using( LoginDialog loginDlg = new LoginDialog( null ) ) 
				{
					if( loginDlg.ShowDialog( this ) != DialogResult.OK )
					{
						// A cancelled login ends the restore here; the user stays on this page.
						return;
					}
				}
			}

			// With no known locations, orphaned ones are searched for first so the restore wizard
			// has something to list.
			if( Settings.BackupIndexManager.LocationCount == 0 )
			{
				Settings.BackupIndexManager.FindOrphanedLocations();
			}

			using( RestoreWizard restoreWizard = new RestoreWizard() )
			{
				if( restoreWizard.ShowDialog( this ) == DialogResult.OK )
				{
					// The settings are saved and the tray properties reloaded before the wizard is
					// aborted.
					Settings.RestoreRequested = true;
					Settings.Save();
					Settings.Reload( PersistItems.TrayProperties );

					this.AbortWizard( DialogResult.OK );
				}
				else
				{
					// Cancelling the restore unloads every index that was loaded for it, so they
					// do not stay in memory while setup continues.
					Settings.BackupIndexManager.UnloadAll();
				}
			}
		}

		/// <summary>
		/// Event handler for CheckedChanged-Event from radioButtonSetup
		/// </summary>
		private void radioButtonSetup_CheckedChanged( object sender, EventArgs e )
		{
			this.UpdateSkypeState();
		}

		/// <summary>
		/// Event handler for CheckedChanged-Event from radioButtonRestore
		/// </summary>
		private void radioButtonRestore_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdateSkypeState();
		}
	}
}
