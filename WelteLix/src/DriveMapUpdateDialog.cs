namespace WelteLix
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Forms;

    using CyveNix;
    using ZalvoRix;

    // The DriveMapUpdateDialog handles mapping old remembered drives to new live drives.
    // Internally this sets up DriveMapControl objects within a FlowLayoutPanel
    // for each usable index of the current backup partner.
    public partial class DriveMapUpdateDialog : ZalmeliaBaseForm
    {
        // Identifies the backup partner for our drive maps
        private int _backupPartnerId;

        // Identifies the index type we are checking
        private BackupIndexType _indexType;

        #region Initialization

        /// <summary>
        /// For a remote restore, only that partner's indexes of RestoreType are shown. Locally, -1
        /// means indexes from every partner are accepted by the filter below.
        /// </summary>
        public DriveMapUpdateDialog()
        {
            InitializeComponent();

            // Figure out which drive maps we are supposed to provide based on local/remote config
            if (UserSettings.Settings.RestoreIsRemote)
            {
                _backupPartnerId = UserSettings.Settings.RemoteRestorePartnerId;
                _indexType = BackupIndexType.RestoreType;
            }
            else
            {
                _backupPartnerId = -1;
                _indexType = BackupIndexType.LocalBackupType;
            }
        }

        #endregion

        public void SetInstructionText(string text)
        {
            labelInstructions.Text = text;
        }

        private void UpdateOKState()
        {
            // The unmapped count comes from RedirectorManager, not from the controls in the panel.
            if (UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(UserSettings.Settings.BackupIndexManager, _backupPartnerId, _indexType) > 0)
            {
                buttonOK.Enabled = false;
            } 
            else
            {
                buttonOK.Enabled = true;
            }
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private void DriveMapUpdateDialog_Load(object sender, System.EventArgs e)
        {
            this.Icon = Properties.Resources.ZalmeliaIcon16;
            this.pictureBoxInfo.Image = System.Drawing.SystemIcons.Information.ToBitmap();

            // Find all the candidate drives which could back up this one
            System.Collections.Generic.List<DriveMapControlCandidate> candidateList = new System.Collections.Generic.List<DriveMapControlCandidate>();
            // Only fixed drives are offered. Each candidate's letter is the first character of its
            // root, e.g. "D:\" gives 'D'.
            System.Collections.Generic.List<ZalmeliaDriveInfo> restoreCandidates = Win32Helper.GetDrives(GetDrivesOfType.DriveTypeFixed);
            foreach (ZalmeliaDriveInfo restoreCandidate in restoreCandidates)
            {
                DriveMapControlCandidate dmcc = new DriveMapControlCandidate(
                    Win32Helper.GetLargeIcon(restoreCandidate.DriveInfo.RootDirectory.FullName),
                    MiscHelper.GetDriveDisplayString(restoreCandidate.DriveInfo.RootDirectory.FullName, restoreCandidate.DriveInfo.VolumeLabel, restoreCandidate.Serial, MiscHelper.LocalizedDriveType(restoreCandidate.DriveInfo.DriveType)),
                    restoreCandidate.DriveInfo.RootDirectory.FullName[0]);
                candidateList.Add(dmcc);
            }

            // for each known backup location
            System.Collections.Generic.List<BackupIndexLocation> knownLocations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(_indexType);
            foreach (BackupIndexLocation entry in knownLocations)
            {
                // Indexes with a bad status are skipped, as are those whose header cannot be read.
                BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(entry.Key, false, false);
                if (!BackupIndexManager.IndexStatusIsBad(status))
                {
                    // only include those associated with our partner id
                    if ((_backupPartnerId == -1) || (_backupPartnerId == entry.BackupPartnerId))
                    {
                        HeaderRecord indexHeader;
                        if (UserSettings.Settings.BackupIndexManager.GetBackupIndexForSerial(entry.Serial, _backupPartnerId, _indexType).GetHeader(out indexHeader))
                        {
                            DriveMapControl dmc = new DriveMapControl();
                            // The root is built from the header's hint letter, e.g. 'E' gives
                            // "E:\".
                            string driveRoot = string.Format(CultureInfo.InvariantCulture, "{0}:\\", indexHeader.HintDriveLetter);
                            dmc.Initialize(entry.Serial,
                                Win32Helper.GetLargeIcon(driveRoot),
                                MiscHelper.GetDriveDisplayString(driveRoot, indexHeader.VolumeLabel, entry.Serial, string.Empty),
                                candidateList);

                            // If a mapping already exists for this index then map it.  The device may not exist in the
                            // restore candidate list.
                            if (UserSettings.Settings.RedirectorManager.IsSerialMapped(entry.Serial))
                            {
                                // The existing mapping is applied before the handler is attached,
                                // so this pre-selection does not write back through MapSerial.
                                dmc.SetDriveMapping(UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(entry.Serial));
                            }

                            dmc.DriveMappingChanged += new DriveMappingChangedEventHandler(this.driveMap_DriveMappingChanged);
                            this.flowPanel.Controls.Add(dmc);
                        }
                    }
                }
            }

            // If all the mapped drives have mappings already, we can safely turn on the OK button to exit the dialog
            UpdateOKState();
        }

        // This is called by DriveMapControl whenever the drive letter dropdowns they contain change
        private void driveMap_DriveMappingChanged(object sender, DriveMappingChangedEventArgs e)
        {
            // Each change is stored immediately. Nothing in this dialog reverts it on Cancel.
            UserSettings.Settings.RedirectorManager.MapSerial(e.Serial, e.Drive);
            UpdateOKState();
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.Mapping);
        }
    }
}
