using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyveNix;
using System.Globalization;
using System.IO;

namespace WelteLix
{
    public partial class RWOptionsPage : ZalmeliaBaseWizardPage
    {
        private bool _specialFoldersChecked;
        private bool _previousOverwriteState;
        private bool _firstActivation;

        /// <summary>
        /// Purpose: Constructor
        /// </summary>
        public RWOptionsPage()
        {
            InitializeComponent();

            labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
            labelMoreOptions.Font = UserSettings.Settings.FontNormalBold;

            _firstActivation = true;
        }

        public override void PageActivated()
        {
            if (_firstActivation)
            {
                _firstActivation = false;

                // Seed the remembered overwrite state from the saved setting. Clearing the custom
                // date restores this value even if it was never checked during this visit.
                _previousOverwriteState = UserSettings.Settings.RestoreOverwritesExisting;

                checkBoxOverwrite.Visible = false;
                checkBoxCustomDate.Visible = false;
                dateTimeCustomDate.Visible = false;
                dateTimeCustomTime.Visible = false;
                linkDriveMap.Visible = false;
                labelMoreOptions.Visible = false;

                // Setting the pickers fires their ValueChanged handlers, which write
                // CustomRestoreDate. Opening the page therefore stores the current date and time.
                // The date is set first, so the first handler briefly pairs today's date with the
                // time picker's old time. The next line corrects it.
                dateTimeCustomDate.Value = DateTime.Now;
                dateTimeCustomTime.Value = DateTime.Now;

                // Set initial values
                checkBoxCustomDate.Checked = UserSettings.Settings.UseCustomRestoreDate;
                checkBoxOverwrite.Checked = UserSettings.Settings.RestoreOverwritesExisting;
                if (UserSettings.Settings.UseCustomRestorePath)
                {
                    radioButtonDifferent.Checked = true;
                }
                else
                {
                    radioButtonOriginal.Checked = true;
                }
                UpdateCustomLocationState();
                UpdateCustomDateState();

                // Determine a default restore path
                string restorePathSuggestion = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Properties.Settings.Default.RestorePathRoot);
                int restorePathCount = 0;
                // Pick the first free folder name on the desktop. For example, if Root and Root1
                // already exist, the result is Root2. The number is appended directly, with no
                // separator.
                while (Directory.Exists(restorePathSuggestion))
                {
                    restorePathCount++;
                    restorePathSuggestion = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                        Properties.Settings.Default.RestorePathRoot + restorePathCount.ToString(CultureInfo.InvariantCulture));
                }
                // The setting receives the suggestion, and the text box is refreshed from the
                // location state so it shows the path when "different location" is selected.
                UserSettings.Settings.CustomRestorePath = restorePathSuggestion;
                UpdateCustomLocationState();
            }
        }

        /// <summary>
        /// Runs the special folder check and the restore size scan as modal steps. Navigation is
        /// allowed only when the size scan returns OK.
        /// </summary>
        public override bool AllowNextNavigation()
        {
            bool result = false;
            try
            {
                // Lock all wizard buttons while the modal steps run. The finally block clears them
                // again even if a step throws.
                ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

                // Find out whether we're working remotely on a restore
                int partner;
                BackupIndexType restoreType;
                if (UserSettings.Settings.RestoreIsRemote)
                {
                    partner = UserSettings.Settings.RemoteRestorePartnerId;
                    restoreType = BackupIndexType.Remote;
                }
                else
                {
                    // -1 marks a local restore. Further down it matches every known index location
                    // regardless of partner.
                    partner = -1;
                    restoreType = BackupIndexType.Local;
                }

                // Check to see if special folders have changed location.
                // This should only apply to My Pictures, My Music, Favorites, etc.,
                // which can be redirected but which do not seem to be configurable
                // through the GUI.
                if (!_specialFoldersChecked)
                {
                    Cursor = Cursors.WaitCursor;
                    List<SpecialFolderMapping> changedFolders = SpecialFolderMapping.GetChangedMappings(partner, restoreType);
                    if (changedFolders.Count > 0)
                    {
                        using (RWSpecialFolderChanged changedFolderDialog = new RWSpecialFolderChanged(changedFolders))
                        {
                            // Reset the cursor before showing the dialog so the wait cursor does
                            // not stay up while the user decides.
                            Cursor = Cursors.Default;
                            if (changedFolderDialog.ShowDialog(this) == DialogResult.Yes)
                            {
                                foreach (SpecialFolderMapping changedFolder in changedFolders)
                                {
                                    // Each mapping goes to the redirector for the serial the
                                    // folder was expected on, mapping the expected path to the
                                    // actual one.
                                    UserSettings.Settings.RedirectorManager.GetRedirectorForSerial(changedFolder.ExpectedSerial).AddMapping(changedFolder.ExpectedPath, changedFolder.ActualPath);
                                }
                            }
                        }
                    }
                    _specialFoldersChecked = true;
                }

                // Show the restore size scan page
                List<BackupIndexLocation> smashItems = UserSettings.Settings.BackupIndexManager.GetKnownLocations(restoreType);
                foreach (BackupIndexLocation backupIndex in smashItems)
                {
                    // Push the current custom path and its on/off flag to the redirector of every
                    // index that belongs to this restore. This must happen before the size scan
                    // runs.
                    if ((-1 == partner) || (backupIndex.BackupPartnerId == partner))
                    {
                        // Change the restore dir on all existing redirect managers
                        UserSettings.Settings.RedirectorManager.UpdateCustomRestorePath(backupIndex.Serial, UserSettings.Settings.CustomRestorePath, UserSettings.Settings.UseCustomRestorePath);
                    }
                }

                using (RWRestoreSizeScan restoreSizeScanPage = new RWRestoreSizeScan())
                {
                    Cursor = Cursors.Default;
                    if (restoreSizeScanPage.ShowDialog(this) == DialogResult.OK)
                    {
                        result = true;
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
                ButtonStates = WizardButtonStates.None;
            }
            return result;
        }

        /// <summary>
        /// Purpose: Updates the custom location settings based on the radio buttons
        /// </summary>
        private void UpdateCustomLocationState()
        {
            // Both radio buttons call this on a switch. The result depends only on
            // radioButtonOriginal, so the order of the two events does not matter.
            if (radioButtonOriginal.Checked)
            {
                UserSettings.Settings.UseCustomRestorePath = false;
                // The custom path setting is kept when switching to the original location, so
                // switching back shows it again.
                textCustomLocation.Text = string.Empty;
                textCustomLocation.Enabled = false;
                buttonBrowseCustomLocation.Enabled = false;
            }
            else
            {
                UserSettings.Settings.UseCustomRestorePath = true;
                textCustomLocation.Text = UserSettings.Settings.CustomRestorePath;
                textCustomLocation.Enabled = true;
                buttonBrowseCustomLocation.Enabled = true;
            }
        }

        /// <summary>
        /// Purpose: Updates the custom date and overwrite settings based on the checkbox
        /// </summary>
        void UpdateCustomDateState()
        {
            if (checkBoxCustomDate.Checked)
            {
                // Remember the user's choice before forcing overwrite on, so that clearing the
                // custom date puts it back. While a custom date is active, overwriting is always
                // on and cannot be changed.
                _previousOverwriteState = checkBoxOverwrite.Checked;
                checkBoxOverwrite.Checked = true;
                checkBoxOverwrite.Enabled = false;

                UserSettings.Settings.UseCustomRestoreDate = true;
                dateTimeCustomDate.Enabled = true;
                dateTimeCustomTime.Enabled = true;
            }
            else
            {
                checkBoxOverwrite.Checked = _previousOverwriteState;
                checkBoxOverwrite.Enabled = true;

                UserSettings.Settings.UseCustomRestoreDate = false;
                dateTimeCustomDate.Enabled = false;
                dateTimeCustomTime.Enabled = false;
            }
        }

        /// <summary>
        /// Purpose: Updates the custom restore date settings based on the checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void checkBoxCustomDate_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCustomDateState();
        }

        /// <summary>
        /// Purpose: Updates the overwrite settings based on the checkbox
        /// </summary>
        private void checkBoxOverwrite_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxOverwrite.Checked)
            {
                UserSettings.Settings.RestoreOverwritesExisting = true;
            }
            else
            {
                UserSettings.Settings.RestoreOverwritesExisting = false;
            }
        }

        /// <summary>
        /// Purpose: Lets the user pick a custom restore location on a local drive
        /// </summary>
        private void buttonBrowseCustomLocation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();

            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.SelectedPath = UserSettings.Settings.CustomRestorePath;
            dlg.ShowNewFolderButton = true;
            dlg.Description = Properties.Resources.RWOptionsPage_CustomBrowseDescription;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                Cursor = Cursors.WaitCursor;
                List<char> localDrives = new List<char>();
                List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.Local);
                foreach (ZalmeliaDriveInfo drive in drives)
                {
                    // The first character of a drive root such as "C:\" is its drive letter.
                    localDrives.Add(drive.DriveInfo.RootDirectory.FullName[0]);
                }

                // An empty selection leaves the text box and the setting unchanged.
                if (dlg.SelectedPath.Length > 0)
                {
                    // Accept only paths whose first character is a local drive letter. A network
                    // path beginning with a backslash is rejected and a warning is shown.
                    if (localDrives.Contains(dlg.SelectedPath[0]))
                    {
                        textCustomLocation.Text = dlg.SelectedPath;
                        UserSettings.Settings.CustomRestorePath = dlg.SelectedPath;
                    }
                    else
                    {
                        Cursor = Cursors.Default;
                        string message = String.Format(CultureInfo.CurrentCulture, Properties.Resources.RWOptionsPage_BadLocation_Message, dlg.SelectedPath);
                        ZalmeliaMessageBox.Show(this, Properties.Resources.RWOptionsPage_BadLocation_Title, message, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Warning);
                    }
                }

                Cursor = Cursors.Default;
            }
            // If cancelled, don't change anything.
        }

        #region Start Time Modification
        /// <summary>
		/// Purpose: Fires when the custom date is changed
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">EventArgs</param>
		private void dateTimeCustomDate_ValueChanged(object sender, EventArgs e)
        {
            // Join the date part of the date picker with the time part of the time picker. Seconds
            // are kept and milliseconds are dropped. For example, 2/3 plus 14:05:09 gives 2/3
            // 14:05:09.
            UserSettings.Settings.CustomRestoreDate = new DateTime(
                dateTimeCustomDate.Value.Year,
                dateTimeCustomDate.Value.Month,
                dateTimeCustomDate.Value.Day,
                dateTimeCustomTime.Value.Hour,
                dateTimeCustomTime.Value.Minute,
                dateTimeCustomTime.Value.Second);
        }

        /// <summary>
		/// Purpose: Fires when the custom time is changed
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">EventArgs</param>
		private void dateTimeCustomTime_ValueChanged(object sender, EventArgs e)
        {
            // Same join as in the date handler, so a change to either picker produces the same
            // combined value.
            UserSettings.Settings.CustomRestoreDate = new DateTime(
                dateTimeCustomDate.Value.Year,
                dateTimeCustomDate.Value.Month,
                dateTimeCustomDate.Value.Day,
                dateTimeCustomTime.Value.Hour,
                dateTimeCustomTime.Value.Minute,
                dateTimeCustomTime.Value.Second);
        }
        #endregion

        /// <summary>
        /// Purpose: Show the extra options
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void linkShowMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // This is one-way. Once shown, the extra options stay visible for the life of the
            // page.
            linkShowMore.Visible = false;

            labelMoreOptions.Visible = true;
            checkBoxOverwrite.Visible = true;
            checkBoxCustomDate.Visible = true;
            dateTimeCustomDate.Visible = true;
            dateTimeCustomTime.Visible = true;
            linkDriveMap.Visible = true;
        }

        /// <summary>
        /// Purpose: Show the drivemap dialog
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void linkDriveMap_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (DriveMapUpdateDialog dlg = new DriveMapUpdateDialog())
            {
                dlg.SetInstructionText(Properties.Resources.DriveMapUpdateDialog_EditText);
                // The result of the dialog is not used. Any changes it makes take effect without a
                // check here.
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Purpose: Fires when the state of the original/different drop location
        /// radio buttons changes
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void radioButtonOriginal_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCustomLocationState();
        }

        /// <summary>
        /// Purpose: Fires when the state of the original/different drop location
        /// radio buttons changes
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void radioButtonDifferent_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCustomLocationState();
        }
    }
}
