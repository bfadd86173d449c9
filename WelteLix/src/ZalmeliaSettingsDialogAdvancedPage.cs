/*
 * Loads advanced settings from UserSettings.Settings into the tabbed controls on the first
 * activation and writes them back only when the dialog closes with OK. Each activation refreshes
 * the partner combo boxes, sign-in text, test-button state, log-link states and proxy settings,
 * while the license label follows a LicenseChanged subscription made on first activation and
 * removed on close. Link and button handlers open login, key export/import, connection-test and
 * log-viewer dialogs, reset every setting, or build a diagnostic zip on the desktop. The zip path
 * pauses tasks, adds the settings folder, CSV listings of each backup index location and of drives
 * A to Z, and the desktop log, then always resumes tasks and deletes its temp files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

using WelteLix.Properties;

using CyveNix;

using ElvaTor;

using ICSharpCode.SharpZipLib.Zip;

namespace WelteLix
{
	public partial class ZalmeliaSettingsDialogAdvancedPage : ZalmeliaSettingsBasePage
	{
		#region Helper classes
		/// <summary>
		/// Pairs a RemoteTaskProgressDisplay value with its localized text so
		/// comboBoxRemoteProgress can show the text while SettingsClosing reads the enum back
		/// through ProgressDisplay.
		/// </summary>
		internal class RemoteProgressComboItem
		{
			private string _description;
			private RemoteTaskProgressDisplay _progressDisplay;

			public RemoteProgressComboItem(RemoteTaskProgressDisplay progressDisplay)
			{
				_progressDisplay = progressDisplay;

				// A value outside the three handled cases leaves _description null, so the combo
				// box entry has no text.
				switch (_progressDisplay)
				{
					case RemoteTaskProgressDisplay.KBPS:
						_description = Properties.Resources.RemoteProgressComboItem_KBPS;
						break;

					case RemoteTaskProgressDisplay.FileProgress:
						_description = Properties.Resources.RemoteProgressComboItem_FileProgress;
						break;

					case RemoteTaskProgressDisplay.TaskProgress:
						_description = Properties.Resources.RemoteProgressComboItem_TaskProgress;
						break;

					default:
						break;
				}
			}

			// Note: If ToString() is called with a format specifier and the object does not
			// implement IFormattable, it ignores the format specifier and returns the value
			// of the implicit call to ToString. 
			public override string ToString()
			{
				return _description;
			}

			public RemoteTaskProgressDisplay ProgressDisplay
			{
				get { return _progressDisplay; }
			}
		}
		#endregion


		/// <summary>
		/// True until SettingsPageActivated first runs; while true the controls still hold designer
		/// defaults, so SettingsClosing must not copy them into the settings.
		/// </summary>
		private bool _firstActivated;
		/// <summary>
		/// Partner id passed to the remote backup log viewer; -1 until comboBoxRemoteLogPartners
		/// gets a selection.
		/// </summary>
		private int _remoteLogPartnerId;
		/// <summary>
		/// Passed on to the login and key dialogs and used to pause and resume tasks while the
		/// settings zip is built.
		/// </summary>
		private IZalmeliaControl _zalmeliaControl;

		public ZalmeliaSettingsDialogAdvancedPage(IZalmeliaControl zalmeliaControl)
		{
			InitializeComponent();

			// Initialize fonts from metrics
			labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

			_firstActivated = true;
			_remoteLogPartnerId = -1;
			_zalmeliaControl = zalmeliaControl;
		}

		/// <summary>
		/// The first call subscribes to license changes and loads every control from the settings;
		/// later calls only re-sync the remember-login box, since its handler writes SaveLogin
		/// straight to the settings.
		/// </summary>
		public override void SettingsPageActivated(bool settingsFromCA)
		{
			if (_firstActivated)
			{
				_firstActivated = false;
				UserSettings.Settings.LicenseChanged += new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
				UpdateLicense();
				LoadPageSettings();
			}
			else
			{
				checkBoxRemember.Checked = UserSettings.Settings.SaveLogin;
			}

			PopulatePartnerComboBoxes();
			UpdateSigninText();
			UpdateState();
			UpdateLogs();
			proxyControl.ReloadSettings();
		}

		private void Settings_LicenseChanged(object sender, EventArgs e)
		{
			UpdateLicense();
		}

		/// <summary>
		/// LicenseChanged may be raised off the UI thread, so the method re-runs itself through
		/// Invoke on the control's thread before touching labelLicense.
		/// </summary>
		private void UpdateLicense()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(UpdateLicense));
				return;
			}

			if (UserSettings.Settings.IsPro)
			{
				labelLicense.Text = Resources.License_Pro;
			}
			else
			{
				labelLicense.Text = Resources.License_Free;
			}
		}

		/// <summary>
		/// Four cases: with SaveLogin on, a null Email asks for sign-in and otherwise the Email is
		/// shown; with SaveLogin off, a null token asks for sign-in and otherwise the anonymous
		/// text is shown.
		/// </summary>
		private void UpdateSigninText()
		{
			if (UserSettings.Settings.SaveLogin)
			{
				if (UserSettings.Settings.Email == null)
				{
					labelLoginDescription.Text = Resources.AdvancedPage_NeedSignin;
				}
				else
				{
					labelLoginDescription.Text = String.Format(CultureInfo.CurrentCulture, Resources.AdvancedPage_Signin, UserSettings.Settings.Email);
				}
			}
			else
			{
				if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
				{
					labelLoginDescription.Text = Resources.AdvancedPage_NeedSignin;
				}
				else
				{
					labelLoginDescription.Text = Resources.AdvancedPage_AnonSignin;
				}
			}
		}

		/// <summary>
		/// Must run once before SettingsClosing can save; setting checkBoxRemember.Checked here may
		/// fire its CheckedChanged handler, which writes the same value back and refreshes the
		/// sign-in text.
		/// </summary>
		private void LoadPageSettings()
		{
			checkBoxDesktopLog.Checked = UserSettings.Settings.DesktopLog;

			// Make sure our value is in range otherwise our assignment below will cause a runtime exception
			if (UserSettings.Settings.CommsTimeout < PeerCommManager.CommsTimeoutMin)
			{
				// The clamped value is written back into the settings, so the stored timeout
				// changes even if the dialog is cancelled.
				UserSettings.Settings.CommsTimeout = PeerCommManager.CommsTimeoutMin;
			}

			if (UserSettings.Settings.CommsTimeout > PeerCommManager.CommsTimeoutMax)
			{
				UserSettings.Settings.CommsTimeout = PeerCommManager.CommsTimeoutMax;
			}

			numericUpDownTimeout.Value = UserSettings.Settings.CommsTimeout;
			numericUpDownPeerConnections.Value = UserSettings.Settings.ConcurrentPeerConnections;
			// The setting holds seconds and the box shows minutes; a stored 600 shows as 10, and
			// SettingsClosing multiplies by 60 to store 600 again.
			numericUpDownIdle.Value = UserSettings.Settings.IdleWaitTime / 60;
			numericUpDownLocalVerify.Value = UserSettings.Settings.LocalVerifyDays;
			numericUpDownRemoteVerify.Value = UserSettings.Settings.RemoteVerifyDays;
			checkBoxRequestLocalVerify.Checked = UserSettings.Settings.LocalVerifyRequested;
			// Checked if any remote partner has a verify pending; on OK the one value is applied
			// to every active partner.
			checkBoxRequestRemoteVerify.Checked = UserSettings.Settings.RemoteTaskManager.AnyVerifyRequested();
			defaultDrivePickerLocal.SelectedDriveLetter = UserSettings.Settings.DefaultLocalIndexDrive;
			defaultDrivePickerPartner.SelectedDriveLetter = UserSettings.Settings.DefaultSquatterIndexDrive;
			numericUpDownFreeSpace.Value = UserSettings.Settings.MinFreeDriveSpacePercent;

			// Items are added in KBPS, FileProgress, TaskProgress order, and the switch below
			// selects whichever instance matches the saved display mode.
			RemoteProgressComboItem percentCompleteItem = new RemoteProgressComboItem(RemoteTaskProgressDisplay.KBPS);
			RemoteProgressComboItem kbpsItem = new RemoteProgressComboItem(RemoteTaskProgressDisplay.FileProgress);
			RemoteProgressComboItem fileProgressItem = new RemoteProgressComboItem(RemoteTaskProgressDisplay.TaskProgress);
			comboBoxRemoteProgress.Items.Clear();
			comboBoxRemoteProgress.Items.Add(percentCompleteItem);
			comboBoxRemoteProgress.Items.Add(kbpsItem);
			comboBoxRemoteProgress.Items.Add(fileProgressItem);

			switch (UserSettings.Settings.RemoteTaskProgressDisplay)
			{
				case RemoteTaskProgressDisplay.KBPS:
					comboBoxRemoteProgress.SelectedItem = percentCompleteItem;
					break;

				case RemoteTaskProgressDisplay.FileProgress:
					comboBoxRemoteProgress.SelectedItem = kbpsItem;
					break;

				case RemoteTaskProgressDisplay.TaskProgress:
					comboBoxRemoteProgress.SelectedItem = fileProgressItem;
					break;
			}

			checkBoxRemember.Checked = UserSettings.Settings.SaveLogin;
			checkBoxSendStatsToAccount.Checked = UserSettings.Settings.SendStatsToAccount;
			checkBoxStartAtBoot.Checked = UserSettings.Settings.StartAtBoot;
			checkBoxConnectIfOffline.Checked = UserSettings.Settings.ConnectIfOffline;
		}

		public override void SettingsClosing(DialogResult dialogResult)
		{
			// Nothing is saved on Cancel or Abort, nor if the page was never shown, because the
			// controls would then hold designer defaults rather than loaded values.
			if (dialogResult == DialogResult.OK && !_firstActivated)
			{
				UserSettings.Settings.DesktopLog = checkBoxDesktopLog.Checked;
				UserSettings.Settings.CommsTimeout = (int)numericUpDownTimeout.Value;
				UserSettings.Settings.IdleWaitTime = (int)(numericUpDownIdle.Value * 60);
				UserSettings.Settings.LocalVerifyDays = (int)numericUpDownLocalVerify.Value;
				UserSettings.Settings.RemoteVerifyDays = (int)numericUpDownRemoteVerify.Value;
				UserSettings.Settings.LocalVerifyRequested = checkBoxRequestLocalVerify.Checked;
				UserSettings.Settings.DefaultLocalIndexDrive = defaultDrivePickerLocal.SelectedDriveLetter;
				UserSettings.Settings.DefaultLocalIndexSerial = defaultDrivePickerLocal.SelectedSerial;
				UserSettings.Settings.DefaultSquatterIndexDrive = defaultDrivePickerPartner.SelectedDriveLetter;
				UserSettings.Settings.DefaultSquatterIndexSerial = defaultDrivePickerPartner.SelectedSerial;
				UserSettings.Settings.MinFreeDriveSpacePercent = (int)numericUpDownFreeSpace.Value;
				UserSettings.Settings.ConcurrentPeerConnections = (int)numericUpDownPeerConnections.Value;
				UserSettings.Settings.SendStatsToAccount = checkBoxSendStatsToAccount.Checked;
				UserSettings.Settings.StartAtBoot = checkBoxStartAtBoot.Checked;
				UserSettings.Settings.ConnectIfOffline = checkBoxConnectIfOffline.Checked;

				if (comboBoxRemoteProgress.SelectedItem != null)
				{
					RemoteProgressComboItem rpitem = comboBoxRemoteProgress.SelectedItem as RemoteProgressComboItem;
					UserSettings.Settings.RemoteTaskProgressDisplay = rpitem.ProgressDisplay;
				}

				UserSettings.Settings.SaveLogin = checkBoxRemember.Checked;

				// Turning remember-login off also clears the stored email and password.
				if (!UserSettings.Settings.SaveLogin)
				{
					UserSettings.Settings.Email = null;
					UserSettings.Settings.Password = null;
				}

				// Remote verify requests are written only while the Skype API is attached, one
				// call per active partner; otherwise the checkbox value is dropped.
				if (UserSettings.Settings.IsSkypeAPIAttached())
				{
					List<BackupPartner> backupPartners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);
					foreach (BackupPartner backupPartner in backupPartners)
					{
						UserSettings.Settings.RemoteTaskManager.SetVerifyRequested(backupPartner.Id, checkBoxRequestRemoteVerify.Checked);
					}
				}

				proxyControl.SaveSettings();
			}

			if (!_firstActivated)
			{
				// Removal with a new delegate works because delegates compare equal by target and
				// method; it runs only when the first activation made the subscription.
				UserSettings.Settings.LicenseChanged -= new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
			}
		}

		/// <summary>
		/// Validates the proxy tab before the host switches pages; valid settings are saved right
		/// away, so they persist even if the dialog is later cancelled.
		/// </summary>
		public override bool SettingsCanChangePage()
		{
			bool validateResult = proxyControl.ValidateSettings();
			if (validateResult)
			{
				// We validated so save the settings
				proxyControl.SaveSettings();
			}
			else
			{
				// Engage! (ie: shown the invalid tab and refresh) Connection tabpage is where the problem is

				if (tabControlAdvanced.SelectedTab != tabPageConnection)
				{
					// On failure the Connection tab is brought forward so the invalid fields are
					// visible, and the parent is repainted.
					tabControlAdvanced.SelectedTab = tabPageConnection;
				}

				this.Parent.Invalidate();
			}

			return validateResult;
		}

		/// <summary>
		/// Both combo boxes list every partner for the current Skype handle, but the default
		/// selection is the first active partner; selecting it raises SelectedIndexChanged, which
		/// updates the test button and the remote log link.
		/// </summary>
		private void PopulatePartnerComboBoxes()
		{
			comboBoxPartnerList.Items.Clear();
			comboBoxRemoteLogPartners.Items.Clear();

			// Without the Skype API both lists stay empty, which leads UpdateState to disable the
			// partner list and test button.
			if (UserSettings.Settings.IsSkypeAPIAttached())
			{
				BackupPartner defaultBackupPartner = null;

				List<BackupPartner> backupPartners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

				if (backupPartners.Count > 0)
				{
					defaultBackupPartner = backupPartners[0];
				}

				List<BackupPartner> allBackupPartners = UserSettings.Settings.BackupPartnerManager.GetPartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

				// BeginUpdate and EndUpdate suppress repaints while the items are added one by
				// one.
				comboBoxPartnerList.BeginUpdate();
				comboBoxRemoteLogPartners.BeginUpdate();

				foreach (BackupPartner b in allBackupPartners)
				{
					comboBoxPartnerList.Items.Add(b);
					comboBoxRemoteLogPartners.Items.Add(b);
				}

				comboBoxPartnerList.EndUpdate();
				comboBoxRemoteLogPartners.EndUpdate();

				if (defaultBackupPartner != null)
				{
					comboBoxPartnerList.SelectedItem = defaultBackupPartner;
					comboBoxRemoteLogPartners.SelectedItem = defaultBackupPartner;
				}
			}
		}

		/// <summary>
		/// An empty list disables both the combo box and the button; a filled list enables the
		/// combo box, and the button is enabled only when a partner is selected.
		/// </summary>
		private void UpdateState()
		{
			// Update the state of the "Test Connection" button.

			if (comboBoxPartnerList.Items.Count <= 0)
			{
				comboBoxPartnerList.Enabled = false;
				buttonTestConnection.Enabled = false;
			}
			else
			{
				comboBoxPartnerList.Enabled = true;

				if (comboBoxPartnerList.SelectedItem == null)
				{
					buttonTestConnection.Enabled = false;
				}
				else
				{
					buttonTestConnection.Enabled = true;
				}
			}
		}

		private void buttonTestConnection_Click(object sender, EventArgs e)
		{
			if (comboBoxPartnerList.SelectedItem != null)
			{
				// The selected item is passed as a BackupPartner, and the dialog is disposed when
				// it closes.
				using (TestConnectionDialog testConnectionDialog = new TestConnectionDialog(comboBoxPartnerList.SelectedItem as BackupPartner))
				{
					testConnectionDialog.ShowDialog(this.Parent);
				}
			}
		}

		private void comboBoxPartnerList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		/// <summary>
		/// Sets the ranges of the numeric boxes; NumericUpDown.Value throws when assigned outside
		/// Minimum and Maximum, which is why LoadPageSettings clamps the timeout.
		/// </summary>
		private void ZalmeliaSettingsDialogAdvancedPage_Load(object sender, EventArgs e)
		{
			numericUpDownTimeout.Minimum = PeerCommManager.CommsTimeoutMin;
			numericUpDownTimeout.Maximum = PeerCommManager.CommsTimeoutMax;

			// Idle limits are stored in seconds and divided by 60 to match the box, which shows
			// minutes.
			numericUpDownIdle.Minimum = UserSettings.MinIdleWaitTime / 60;
			numericUpDownIdle.Maximum = UserSettings.MaxIdleWaitTime / 60;

			numericUpDownLocalVerify.Minimum = UserSettings.MinVerifyDays;
			numericUpDownLocalVerify.Maximum = UserSettings.MaxVerifyDays;

			numericUpDownRemoteVerify.Minimum = UserSettings.MinVerifyDays;
			numericUpDownRemoteVerify.Maximum = UserSettings.MaxVerifyDays;

			numericUpDownPeerConnections.Minimum = UserSettings.MinConcurrentPeerConnections;
			numericUpDownPeerConnections.Maximum = UserSettings.MaxConcurrentPeerConnections;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void linkLabelManage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The wait cursor covers only the token page lookup; the default account-management
			// link is the fallback when GetSiteTokenPage returns false.
			Cursor = Cursors.WaitCursor;
			string url;
			bool tokened;
			if (!CwsHelper.GetSiteTokenPage(SiteTokenPage.Login, out url, out tokened))
			{
				url = global::WelteLix.Properties.Settings.Default.Link_ManageAccount;
			}
			Cursor = Cursors.Default;

			// An error box is shown if the URL cannot be launched.
			if (!HelpLauncher.ShowUrl(url))
			{
				ZalmeliaMessageBox.Show(this, Resources.UrlLaunchErrorMB_Title, string.Format(CultureInfo.InvariantCulture, Resources.UrlLaunchErrorMB_Message, Settings.Default.Link_ManageAccount), ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Key import is switched off for this login dialog; afterwards the checkbox and sign-in
		/// text are re-read because the dialog may change SaveLogin, Email or the token.
		/// </summary>
		private void linkLabelLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (LoginDialog loginDialog = new LoginDialog(_zalmeliaControl))
			{
				loginDialog.AllowKeyImport = false;
				loginDialog.ShowDialog(this.Parent);
			}

			// Reset to whatever the new / changed settings are
			checkBoxRemember.Checked = UserSettings.Settings.SaveLogin;

			UpdateSigninText();
		}

		/// <summary>
		/// Both tab handlers repaint the parent so the host area around the page redraws with the
		/// newly shown tab.
		/// </summary>
		private void tabControlAdvanced_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.Parent.Invalidate();
		}

		private void tabControlAdvanced_Leave(object sender, EventArgs e)
		{
			this.Parent.Invalidate();
		}

		private void buttonResetSettings_Click(object sender, EventArgs e)
		{
			// After a Yes, the defaults are saved with PersistItems.All and window placements are
			// cleared before the dialog closes, so the reset holds even though SettingsClosing
			// then sees Abort and saves no control values.
			if (ZalmeliaMessageBox.Show(
				this,
				Resources.AdvancedPage_ResetMBTitle,
				Resources.AdvancedPage_ResetMBMessage,
				ZalmeliaMessageBoxButtons.YesNo,
				ZalmeliaMessageBoxIcon.Question) == DialogResult.Yes)
			{
				UserSettings.Settings.ResetSettingsToDefault();
				UserSettings.Settings.Save(PersistItems.All);
				UserSettings.Settings.PlacementDictionary.Clear();

				this.ParentForm.DialogResult = DialogResult.Abort;	// Used by our host to determine that we need to reset
				this.ParentForm.Close();
			}
		}

		private void linkLabelExport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (KeyExportDialog keyExportDialog = new KeyExportDialog(_zalmeliaControl))
			{
				keyExportDialog.ShowDialog(this.Parent);
			}
		}

		private void linkLabelImport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (KeyImportDialog keyImportDialog = new KeyImportDialog(_zalmeliaControl))
			{
				keyImportDialog.ShowDialog(this.Parent);
			}
		}

		/// <summary>
		/// Writes SaveLogin immediately rather than waiting for OK, so the sign-in text reflects
		/// the new choice at once.
		/// </summary>
		private void checkBoxRemember_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxRemember.Checked)
			{
				UserSettings.Settings.SaveLogin = true;
			}
			else
			{
				UserSettings.Settings.SaveLogin = false;
			}

			UpdateSigninText();
		}

		/// <summary>
		/// Each local log link is enabled only when its log manager reports entries above zero for
		/// GetLogEntries(false).
		/// </summary>
		private void UpdateLogs()
		{
			if (UserSettings.Settings.BackupLogManager.GetLogEntries(false) > 0)
			{
				linkLabelLocalBackupLog.Enabled = true;
			}
			else
			{
				linkLabelLocalBackupLog.Enabled = false;
			}

			if (UserSettings.Settings.VerifyLogManager.GetLogEntries(false) > 0)
			{
				linkLabelLocalVerifyLog.Enabled = true;
			}
			else
			{
				linkLabelLocalVerifyLog.Enabled = false;
			}

			if (UserSettings.Settings.PurgeLogManager.GetLogEntries(false) > 0)
			{
				linkLabelRemoveFilesLog.Enabled = true;
			}
			else
			{
				linkLabelRemoveFilesLog.Enabled = false;
			}

			if (UserSettings.Settings.RestoreLogManager.GetLogEntries(false) > 0)
			{
				linkLabelRestoreLog.Enabled = true;
			}
			else
			{
				linkLabelRestoreLog.Enabled = false;
			}
		}

		/// <summary>
		/// Local logs are opened with partner id -1; only the remote backup log passes a real
		/// partner id.
		/// </summary>
		private void ShowLog(ViewLogDialogType type, int partnerId)
		{
			using (ViewLogDialog viewLogDialog = new ViewLogDialog(type, partnerId))
			{
				viewLogDialog.ShowDialog(this);
			}
		}

		private void linkLabelLocalBackupLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowLog(ViewLogDialogType.BackupLog, -1);
		}

		private void linkLabelLocalVerifyLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowLog(ViewLogDialogType.VerifyLog, -1);
		}

		private void linkLabelRemoteBackupLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Uses the partner last picked in comboBoxRemoteLogPartners, or -1 if none has been
			// picked.
			ShowLog(ViewLogDialogType.RemoteBackupLog, _remoteLogPartnerId);
		}

		private void linkLabelRemoveFilesLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowLog(ViewLogDialogType.PurgeLog, -1);
		}

		private void linkLabelRestoreLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowLog(ViewLogDialogType.RestoreLog, -1);
		}

		/// <summary>
		/// Stores the chosen partner's id for the remote log link and enables that link only when
		/// the partner's log manager has entries; with no selection the link is disabled.
		/// </summary>
		private void comboBoxRemoteLogPartners_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (comboBoxRemoteLogPartners.SelectedItem != null)
			{
				BackupPartner backupPartner = comboBoxRemoteLogPartners.SelectedItem as BackupPartner;
				_remoteLogPartnerId = backupPartner.Id;

				if (UserSettings.Settings.RemoteTaskManager.LogManager(_remoteLogPartnerId).GetLogEntries(false) > 0)
				{
					linkLabelRemoteBackupLog.Enabled = true;
				}
				else
				{
					linkLabelRemoteBackupLog.Enabled = false;
				}
			}
			else
			{
				linkLabelRemoteBackupLog.Enabled = false;
			}
		}

		/// <summary>
		/// Starts a new zip entry and copies the file into it in buffer-sized chunks until Read
		/// returns 0; the caller's buffer is reused across calls instead of being reallocated.
		/// </summary>
		private void AddEntryToZip(ZipOutputStream zip, ZipEntry entry, string pathToFile, ref byte[] buffer)
		{
			zip.PutNextEntry(entry);
			using (FileStream fileStream = File.OpenRead(pathToFile))
			{
				int bytesRead = 0;
				while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					zip.Write(buffer, 0, bytesRead);
				}
			}
		}

		/// <summary>
		/// Recurses through rootDir, adding each file under the ZalmeliaSettings\Settings entry
		/// path; a file that fails is logged and skipped, and a failure to list files still lets
		/// subfolders be tried.
		/// </summary>
		private void AddFolderToZip(ZipOutputStream zip, DirectoryInfo rootDir, string excludedPathPortion, ref byte[] buffer)
		{
			// Add files at the root

			try
			{
				FileInfo[] files = rootDir.GetFiles();
				ZipEntry entry;
				foreach (FileInfo file in files)
				{
					try
					{
						// Strips the base path and its trailing separator, so with base C:\Data,
						// C:\Data\a\b.xml is stored as ZalmeliaSettings\Settings\a\b.xml. This
						// assumes every file lies under excludedPathPortion.
						entry = new ZipEntry(Path.Combine("ZalmeliaSettings\\Settings", file.FullName.Substring(excludedPathPortion.Length + 1)));
						AddEntryToZip(zip, entry, file.FullName, ref buffer);
					}
					catch (Exception e)
					{
						DiagHelper.LogException(DiagSeverity.Warning, "AddFolderToZip failed to add " + file.FullName, e);
					}
				}
			}
			catch (Exception e)
			{
				DiagHelper.LogException(DiagSeverity.Warning, "AddFolderToZip failed to list files in " + rootDir.FullName, e);
			}

			try
			{
				DirectoryInfo[] subdirs = rootDir.GetDirectories();
				foreach (DirectoryInfo subdir in subdirs)
				{
					AddFolderToZip(zip, subdir, excludedPathPortion, ref buffer);
				}
			}
			catch (Exception e)
			{
				DiagHelper.LogException(DiagSeverity.Warning, "AddFolderToZip failed to list directories in " + rootDir.FullName, e);
			}
		}

		/// <summary>
		/// Writes one quoted CSV row per file, recursing into subfolders; listing errors are
		/// written into the CSV itself, so the output shows where the walk was incomplete.
		/// </summary>
		private void CreateDirList(DirectoryInfo rootDir, StreamWriter writer)
		{
			// Write files in the root

			try
			{
				FileInfo[] files = rootDir.GetFiles();
				foreach (FileInfo file in files)
				{
					// Values go through the writer's current-culture formatting, so the dates
					// follow the local date format.
					writer.WriteLine("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\"",
						file.FullName,
						file.Length,
						file.CreationTime,
						file.LastWriteTime,
						file.LastAccessTime,
						file.Attributes
						);
				}
			}
			catch (Exception e)
			{
				writer.WriteLine("CreateDirList failed to list files in {0}: {1}", rootDir, e);
			}

			try
			{
				DirectoryInfo[] subdirs = rootDir.GetDirectories();
				foreach (DirectoryInfo subdir in subdirs)
				{
					CreateDirList(subdir, writer);
				}
			}
			catch (Exception e)
			{
				writer.WriteLine("CreateDirList failed to list directories in {0}: {1}", rootDir, e);
			}
		}

		/// <summary>
		/// Records the temp path in tempFiles before writing, so the caller can delete it even if a
		/// later step throws; any failure here is logged and the zip carries on without this
		/// location.
		/// </summary>
		private void AddBackupLocationToZip(ZipOutputStream zip, BackupIndexLocation location, StringCollection tempFiles, ref byte[] buffer)
		{
			try
			{
				string tempPath = Path.GetTempFileName();
				tempFiles.Add(tempPath);

				using (StreamWriter writer = File.CreateText(tempPath))
				{
					// Write the header

					writer.WriteLine("\"FullName\",\"Length\",\"CreationTime\",\"LastWriteTime\",\"LastAccessTime\",\"Attributes\"");

					// The writer is closed by the using block before AddEntryToZip reopens the
					// file, so all rows are flushed and the file is no longer held for writing.
					CreateDirList(new DirectoryInfo(location.IndexBasePath), writer);
				}

				// Each location gets its own CSV named from its Key and InstanceGuid, so several
				// locations do not collide in the archive.
				ZipEntry entry = new ZipEntry(Path.Combine("ZalmeliaSettings\\Index Lists", String.Format(CultureInfo.InvariantCulture, "{0}-{1}.csv", location.Key, location.InstanceGuid)));
				AddEntryToZip(zip, entry, tempPath, ref buffer);
			}
			catch (Exception e)
			{
				DiagHelper.LogException(DiagSeverity.Warning, String.Format(CultureInfo.InvariantCulture, "AddBackupLocationToZip failed to add {0}", location), e);
			}
		}

		/// <summary>
		/// Writes one row for every letter A through Z whether or not the drive exists; every row
		/// has the first four columns, and ready drives get the eleven further columns named in the
		/// header.
		/// </summary>
		private void AddDriveInfoToZip(ZipOutputStream zip, StringCollection tempFiles, ref byte[] buffer)
		{
			try
			{
				string tempPath = Path.GetTempFileName();
				tempFiles.Add(tempPath);

				using (StreamWriter writer = File.CreateText(tempPath))
				{
					// Write the header

					writer.WriteLine("\"Drive\", \"Ready\", \"Type\", \"ZalmeliaType\", \"Serial\", \"Format\", \"Label\", \"Name\", \"Root\", \"Total Size\", \"Total Free\", \"Available Free\", \"Cluster Size\", \"Device:Partition\", \"PathUtils.GetPhyiscalPath\"");

					for (char letter = 'A'; letter <= 'Z'; letter++)
					{
						DriveInfo drive = new DriveInfo(letter + ":\\");

						string driveInfo = String.Format(CultureInfo.InvariantCulture, "\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
							drive.RootDirectory.FullName,
							drive.IsReady,
							drive.DriveType,
							Win32Helper.GetZalmeliaDriveType(drive.RootDirectory.FullName)
							);

						// Add more information only if we would get a valid serial number

						if (drive.IsReady)
						{
							int deviceNumber = -1;
							int partitionNumber;

							deviceNumber = Win32Helper.GetDeviceNumber(drive.RootDirectory.FullName[0], out partitionNumber);

							// Sizes use "n0" with the current culture, so 1234567 is written as
							// "1,234,567" under en-US; the quotes keep those commas inside one CSV
							// field.
							driveInfo += String.Format(CultureInfo.InvariantCulture, ",\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\"",
									MiscHelper.GetSerialDisplayString(LCFManager.GetCurrentSerialForPath(drive.RootDirectory.FullName)),
									drive.DriveFormat,
									drive.VolumeLabel,
									drive.Name,
									drive.RootDirectory,
									drive.TotalSize.ToString("n0") + " (" + MiscHelper.GetSizeString(drive.TotalSize, 2) + ")",
									drive.TotalFreeSpace.ToString("n0") + " (" + MiscHelper.GetSizeString(drive.TotalFreeSpace, 2) + ")",
									drive.AvailableFreeSpace.ToString("n0") + " (" + MiscHelper.GetSizeString(drive.AvailableFreeSpace, 2) + ")",
									Win32Helper.GetClusterSize(drive.RootDirectory.FullName[0]),
									String.Format("{0}:{1}", deviceNumber, partitionNumber),
									PathUtils.GetPhysicalPath(drive.RootDirectory.FullName));
						}

						writer.WriteLine(driveInfo);
					}
				}

				ZipEntry entry = new ZipEntry("ZalmeliaSettings\\Drive List\\drives.csv");
				AddEntryToZip(zip, entry, tempPath, ref buffer);
			}
			catch (Exception e)
			{
				DiagHelper.LogException(DiagSeverity.Warning, "AddDriveInfoToZip failed", e);
			}
		}

		/// <summary>
		/// After a Yes, tasks are paused, the zip is written to the desktop and a completion box is
		/// shown; the finally block always resumes tasks and deletes the temp files, whether or not
		/// the zip succeeded.
		/// </summary>
		private void linkLabelCopySettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (ZalmeliaMessageBox.Show(
				Parent,
				Resources.AdvancedPage_CopySettingsMBTitle,
				Resources.AdvancedPage_CopySettingsMBMessage,
				ZalmeliaMessageBoxButtons.YesNo,
				ZalmeliaMessageBoxIcon.Question) == DialogResult.Yes)
			{
				StringCollection tempFiles = new StringCollection();
				try
				{
					Cursor = Cursors.WaitCursor;

					DiagHelper.LogMessage(DiagSeverity.Info, "Copying settings to desktop...");

					// Attempt to stop ourselves from doing tasks and wait for the current one to stop

					_zalmeliaControl.PreventTasks();

					// Keeps pumping window messages while waiting for the current task to finish,
					// so the dialog stays responsive during the wait.
					while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
					{
						Application.DoEvents();
					}

					string desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ZalmeliaSettings.zip");

					// FileMode.Create overwrites any earlier ZalmeliaSettings.zip on the desktop;
					// FileShare.None keeps other processes out until the archive is finished.
					using (ZipOutputStream stream = new ZipOutputStream(File.Open(desktopPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None)))
					{
						stream.SetLevel(9); // 0 = no compression, 9 = max compression

						// 4k buffer for bytes read.

						byte[] buffer = new byte[4096];
						// Reused by the desktop log step below.
						ZipEntry entry = null;

						// Add our data/settings folder

						AddFolderToZip(stream, new DirectoryInfo(UserSettings.Settings.BasePath), UserSettings.Settings.BasePath, ref buffer);

						// Add a text version of our index lists

						List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetAllLocations();
						foreach (BackupIndexLocation location in locations)
						{
							AddBackupLocationToZip(stream, location, tempFiles, ref buffer);
						}

						// Add detailed drive information (assists when debugging problems later because the .lcf is binary)

						AddDriveInfoToZip(stream, tempFiles, ref buffer);

						// Add the diag log from the desktop

						try
						{
							// The desktop log is optional: it is added only if present, and a
							// failure to read it is logged without stopping the rest of the zip.
							string desktopLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), UserSettings.DesktopLogFile);
							if (System.IO.File.Exists(desktopLog))
							{
								entry = new ZipEntry(Path.Combine(@"ZalmeliaSettings\Desktop Log", Path.GetFileName(desktopLog)));
								AddEntryToZip(stream, entry, desktopLog, ref buffer);
							}
						}
						catch (Exception exc)
						{
							DiagHelper.LogException(DiagSeverity.Warning, "Failed to copy diagnostic log to desktop settings zip file - it's probably locked", exc);
						}
					}

					// On success the cursor is reset before the completion box; on an exception it
					// stays as the wait cursor until the finally block resets it.
					Cursor = Cursors.Default;

					ZalmeliaMessageBox.Show(
						Parent,
						Resources.AdvancedPage_CopySettingsCompleteMBTitle,
						Resources.AdvancedPage_CopySettingsCompleteMBMessage,
						ZalmeliaMessageBoxButtons.Ok,
						ZalmeliaMessageBoxIcon.Information);
				}
				catch (Exception exception)
				{
					DiagHelper.LogException(DiagSeverity.Error, "Copy settings to Desktop failed", exception);

					// Any failure outside the per-item catches ends up here and is shown through
					// the unexpected-error dialog.
					using (ZalmeliaErrorDialog error = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.CvcUnexpected, exception))
					{
						error.ShowDialog(Parent);
					}
				}
				finally
				{
					_zalmeliaControl.AllowTasks();

					Cursor = Cursors.WaitCursor;

					// Cleanup temp files

					try
					{
						// Delete errors are swallowed; because the catch wraps the whole loop, the
						// first failure ends cleanup of the remaining temp files.
						foreach (string tempFile in tempFiles)
						{
							File.Delete(tempFile);
						}
					}
					catch { }

					Cursor = Cursors.Default;
				}
			}
		}
	}
}
