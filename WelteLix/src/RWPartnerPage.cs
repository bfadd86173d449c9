/*
 * Implements a wizard page where the user picks a backup partner, sees that partner's restorable
 * drives, and confirms which to restore from. Filling the partner combo box can select an entry,
 * which triggers the partner-change handler. That handler starts the background worker, and its
 * completion handler fills the checked drive list, asking the user to settle drives that share a
 * serial. Every refresh of control state writes the selected partner's id (or -1) into the shared
 * user settings, and later drive-mapping calls read it. On Next, each checked drive is either
 * accepted as already indexed or queued for an index download dialog, and then a drive-mapping
 * step may ask the user to confirm drive letters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.ComponentModel;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    public class RWPartnerPage : ZalmeliaBaseWizardPage
    {
        #region Fields (3)

        /// <summary>
        /// Guards the one-time setup in PageActivated, so the list column is added and the combo
        /// box filled only on the first visit.
        /// </summary>
        private bool _firstActivated;
        /// <summary>
        /// True until the first successful Next clears and remaps drives for the current partner; a
        /// partner change sets it back to true so that partner's drives are remapped from scratch.
        /// </summary>
        private bool _firstDriveMap;
        /// <summary>
        /// Owns the image list and tooltip created with it in InitializeComponent, and is disposed
        /// in Dispose.
        /// </summary>
        private IContainer components;

        #endregion Fields

        #region Constructors (1)

        public RWPartnerPage()
        {
            InitializeComponent();

            // Set after InitializeComponent so the user's headline font replaces the fixed font
            // the designer assigns.
            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

            _firstActivated = true;
            _firstDriveMap = true;
        }

        #endregion Constructors

        #region Methods (12)

        // Public methods (2)

        public override void PageActivated()
        {
            if (_firstActivated)
            {
                _firstActivated = false;
               
                // Details view shows nothing without a column, so one header-less column almost as
                // wide as the list is added, only once, to avoid stacking extra columns on later
                // visits.
                listViewPartner.Columns.Add(String.Empty, listViewPartner.Width - 10);

                // Selecting an entry here raises SelectedIndexChanged, which starts fetching that
                // partner's drive list.
                PopulatePartnerComboBox();
            }

            // Force download is cleared on every visit, so it applies only to the Next press that
            // follows while the box is checked.
            this.checkBoxForceDownload.Checked = false;
        }

        /// <summary>
        /// Returns true when at least one checked drive already has a usable index or the download
        /// dialog ends with OK, and the later drive-map dialog, if shown, was not cancelled.
        /// </summary>
        public override bool AllowNextNavigation()
        {
            bool state = false;

            // All wizard buttons are locked while the modal dialogs below may run, and are
            // unlocked before returning.
            this.ButtonStates = WizardButtonStates.NextDisabled |
                                WizardButtonStates.BackDisabled |
                                WizardButtonStates.CancelDisabled;

            if (this.comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner remote = this.comboBoxRemotePartners.SelectedItem as BackupPartner;

                // Check to see if we already have the current index for the partner
                Queue<PeerCommDriveMessage> downloadQueue = new Queue<PeerCommDriveMessage>();

                // Each checked drive is either skipped as already indexed or queued for download;
                // a single skipped drive is enough to make state true.
                foreach (ListViewItem item in this.listViewPartner.CheckedItems)
                {
                    PeerCommDriveMessage message = item.Tag as PeerCommDriveMessage;
                    bool ignore = false;

                    // With force download checked the whole block is bypassed, so every checked
                    // drive is queued.
                    if (!this.checkBoxForceDownload.Checked &&
                        UserSettings.Settings.BackupIndexManager.HasLocationForSerial(message.Serial, remote.Id, BackupIndexType.Remote))
                    {
                        // We have this location in the database
                        ignore = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(message.Serial,
                                     remote.Id,
                                     BackupIndexType.Remote).RemoteIsCurrent;

                        if (ignore)
                        {
                            // Even an index marked current is re-downloaded when its status check
                            // reports it bad.
                            BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(message.Serial,
                                remote.Id,
                                BackupIndexType.Remote,
                                false,
                                false);

                            // If the status of the index says bad, then download it again
                            if (BackupIndexManager.IndexStatusIsBad(status))
                            {
                                ignore = false;
                            }
                        }

                        // if the index is current
                        if (ignore)
                        {
                            // Any failure reading or parsing the stored instance id sends the
                            // drive to the download queue rather than trusting the old index.
                            try
                            {
                                // Check to see if the instance GUID has changed
                                string existingInstance = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(
                                    message.Serial,
                                    remote.Id,
                                    BackupIndexType.Remote,
                                    BackupIndexRegistryId.InstanceGUID,
                                    0u,
                                    0u);

                                // force a re-download if the instance guids do not match
                                if (!String.IsNullOrEmpty(existingInstance))
                                {
                                    // The Guid constructor throws on a malformed string, which the
                                    // catch below turns into a re-download.
                                    Guid existingInstanceGuid = new Guid(existingInstance);

                                    // A different instance GUID means the partner's index was
                                    // rebuilt, so the local copy no longer matches.
                                    if (existingInstanceGuid != message.InstanceGuid)
                                    {
                                        ignore = false;
                                    }
                                }
                            }
                            catch
                            {
                                ignore = false;
                            }
                        }
                    }

                    if (ignore)
                    {
                        state = true;
                    }
                    else
                    {
                        downloadQueue.Enqueue(message);
                    }
                }

                // Show a dialog to download the index if we need to
                if (downloadQueue.Count > 0)
                {
                    // The dialog gets the partner and the whole queue; only an OK result turns
                    // state on here, while a cancelled dialog leaves any earlier true value as it
                    // was.
                    using (IndexGetDialog dlg = new IndexGetDialog(remote, downloadQueue))
                    {
                        if (dlg.ShowDialog(this) == DialogResult.OK)
                            state = true;
                    }
                }

            }

            // Show a dialog to find out if the drive letters should be taken
            if (state)
            {
                int unmappedCount = 0;

                // On the first pass for this partner the drive map is cleared and rebuilt; later
                // passes only count indexes still lacking a drive letter.
                if (_firstDriveMap)
                {
                    unmappedCount = UserSettings.Settings.RedirectorManager.ClearAndMapDrives(
                        UserSettings.Settings.BackupIndexManager,
                        UserSettings.Settings.RemoteRestorePartnerId,
                        BackupIndexType.Remote);
                    _firstDriveMap = false;
                }
                else
                {
                    unmappedCount = UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(
                        UserSettings.Settings.BackupIndexManager,
                        UserSettings.Settings.RemoteRestorePartnerId,
                        BackupIndexType.Remote);
                }

                // Any unmapped index brings up the drive map dialog, and anything but OK keeps the
                // wizard on this page.
                if (unmappedCount > 0)
                {
                    using (DriveMapUpdateDialog dlg = new DriveMapUpdateDialog())
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                        {
                            state = false;
                        }
                    }
                }
            }

            // Unlocks the buttons without checking the drive list, so this overrides any
            // NextDisabled state set earlier.
            this.ButtonStates = WizardButtonStates.None;

            return state;
        }

        // Private methods (10)

        private void UpdateStateAndSettings()
        {
            // Locks the refresh button and partner choice and shows the progress marquee while the
            // worker is running, so the partner cannot change in the middle of a fetch.
            if (this.worker.IsBusy)
            {
                this.buttonRefreshPartners.Enabled = false;
                this.comboBoxRemotePartners.Enabled = false;
                this.labelDownloading.Visible = true;
                this.progressDownloading.Visible = true;
            }
            else
            {
                this.buttonRefreshPartners.Enabled = true;
                this.comboBoxRemotePartners.Enabled = true;
                this.labelDownloading.Visible = false;
                this.progressDownloading.Visible = false;
            }

            // The chosen partner's id is stored in the shared settings, and AllowNextNavigation
            // passes it to the drive map calls.
            if (this.comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner remote = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
                UserSettings.Settings.RemoteRestorePartnerId = remote.Id;
            }
            else
            {
                // -1 marks that no partner is selected.
                UserSettings.Settings.RemoteRestorePartnerId = -1;
            }

            // Next and force download are enabled only while at least one drive is checked.
            if (listViewPartner.CheckedItems.Count > 0)
            {
                this.ButtonStates = WizardButtonStates.None;
                this.checkBoxForceDownload.Enabled = true;
            }
            else
            {
                this.ButtonStates = WizardButtonStates.NextDisabled;
                this.checkBoxForceDownload.Enabled = false;
            }
        }

        /// <summary>
        /// Always point at the last backup partner used.  Select the most
        /// recently connected backup partner if we don't have one.  Otherwise
        /// select the most recently used backup remote backup partner.
        /// </summary>
        private void PopulatePartnerComboBox()
        {
            // The previous selection is kept because Items.Clear below also clears SelectedItem.
            BackupPartner lastUsed = null;

            if (this.comboBoxRemotePartners.SelectedItem != null)
            {
                lastUsed = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
            }

            this.comboBoxRemotePartners.Items.Clear();

            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                DateTime mostRecent = DateTime.MinValue;

                // Without a previous choice, the active partner with the latest LastBackup is
                // tried first; the strict comparison keeps the first of equal times and never
                // picks a partner whose LastBackup is MinValue.
                if (lastUsed == null)
                {
                    List<BackupPartner> local = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                    foreach (BackupPartner remote in local)
                    {
                        if (remote.LastBackup > mostRecent)
                        {
                            mostRecent = remote.LastBackup;
                            lastUsed = remote;
                        }
                    }
                }

                // Fallback over all partners, used only if nothing was chosen yet; the >=
                // comparison means the last partner among equal times wins, and any non-empty list
                // yields a choice. For example, with A and B sharing the latest time, B is chosen.
                mostRecent = DateTime.MinValue;

                List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetPartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                foreach (BackupPartner remote in partners)
                {
                    this.comboBoxRemotePartners.Items.Add(remote);

                    if (lastUsed == null &&
                        remote.LastBackup >= mostRecent)
                    {
                        mostRecent = remote.LastBackup;
                        lastUsed = remote;
                    }
                }

                // Only select this item if it really exists
                if (lastUsed != null && this.comboBoxRemotePartners.Items.Contains(lastUsed))
                {
                    // This selection raises SelectedIndexChanged, which resets the drive map flag
                    // and starts a new drive list fetch.
                    this.comboBoxRemotePartners.SelectedItem = lastUsed;
                }
            }
        }

        private void PopulatePartnerDriveList()
        {
            // The old partner's drives are removed right away, so Next stays disabled until the
            // new list arrives.
            this.listViewPartner.Items.Clear();

            if (this.comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner remote = this.comboBoxRemotePartners.SelectedItem as BackupPartner;

                // Make sure we're not busy downloading the list from another thread
#pragma warning disable 1691
#pragma warning disable 0219
                if (!this.worker.IsBusy)
                {
                    this.worker.RunWorkerAsync(remote);
                }
#pragma warning restore 0219
#pragma warning restore 1691

            }

            // Called after starting the worker so the busy state locks the controls at once.
            this.UpdateStateAndSettings();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string AddRestoreDriveImage(char drive)
        {
            string key = null;

            try
            {
                if ((drive >= 'a' && drive <= 'z') ||
                    (drive >= 'A' && drive <= 'Z'))
                {
                    key = String.Format(CultureInfo.InvariantCulture, @"{0}:\", drive);

                    if (!this.smallImageList.Images.ContainsKey(key))
                    {
                        this.smallImageList.Images.Add(key, Win32Helper.GetSmallIcon(key));
                    }
                }
            }
            catch
            {
                key = null;
            }

            return key;
        }

        /// <summary>
        /// Counts drives by serial; if any serial appears more than once, the user picks one
        /// instance GUID for each such serial. For serials S1, S1, S2 with GUIDs g1, g2, g3,
        /// choosing g2 gives [S1/g2, S2/g3]. Order is preserved, and with no duplicates the same
        /// list object is returned.
        /// </summary>
        private List<PeerCommDriveMessage> ResolveSquatterDriveDuplicates(List<PeerCommDriveMessage> driveList)
        {
            List<PeerCommDriveMessage> resolvedList = null;

            Dictionary<string, int> duplicateList = new Dictionary<string, int>();

            foreach (PeerCommDriveMessage drive in driveList)
            {
                if (duplicateList.ContainsKey(drive.Serial))
                {
                    duplicateList[drive.Serial]++;
                }
                else
                {
                    duplicateList.Add(drive.Serial, 1);
                }
            }

            bool hasDuplicates = false;

            foreach (string serial in duplicateList.Keys)
            {
                if (duplicateList[serial] > 1)
                {
                    hasDuplicates = true;
                    break;
                }
            }

            if (hasDuplicates)
            {
                Dictionary<string, Guid> driveGuidMap = new Dictionary<string, Guid>();

                // Ask the user which ones to keep
                foreach (string serial in duplicateList.Keys)
                {
                    if (duplicateList[serial] > 1)
                    {
                        List<PeerCommDriveMessage> duplicates = new List<PeerCommDriveMessage>();
                        foreach (PeerCommDriveMessage drive in driveList)
                        {
                            if (drive.Serial == serial)
                            {
                                duplicates.Add(drive);
                            }
                        }

                        using (RWResolveDrive dlg = new RWResolveDrive(duplicates))
                        {
                            // The dialog result is not checked; SelectedGuid is used however the
                            // dialog closed.
                            dlg.ShowDialog(this.Parent);
                            // Keys come from the distinct dictionary keys, so Add never meets a
                            // repeated serial here.
                            driveGuidMap.Add(serial, dlg.SelectedGuid);
                        }
                    }
                }

                resolvedList = new List<PeerCommDriveMessage>();

                foreach (PeerCommDriveMessage drive in driveList)
                {
                    if (driveGuidMap.ContainsKey(drive.Serial))
                    {
                        if (drive.InstanceGuid == driveGuidMap[drive.Serial])
                        {
                            resolvedList.Add(drive);
                        }
                    }
                    else
                    {
                        resolvedList.Add(drive);
                    }
                }
            }
            else
            {
                resolvedList = driveList;
            }

            return resolvedList;
        }

        /// <summary>
        /// Runs on a worker thread and fetches the partner's drive index locations; any exception
        /// leaves Result null, which the completion handler reports as a failed download.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackupPartner remote = e.Argument as BackupPartner;

                // A pooled thread may already carry a name from an earlier run, and a thread's
                // name can be set only once, so it is named only while unnamed.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = String.Format(CultureInfo.InvariantCulture, "RWPreWelcomePage.worker.{0}", remote.Handle);
                }

                DiagHelper.LogThreadStart(Thread.CurrentThread);

                e.Result = UserSettings.Settings.PeerCommManager.GetSquatterIndexLocations(remote.Id);
            }
            catch (Exception ex)
            {
                e.Result = null;
                DiagHelper.LogException(DiagSeverity.Error, "Failed to get squatter list in RWPreWelcomePage.worker", ex);
            }
            finally
            {
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Runs after the fetch ends; it does nothing once the page is disposed, and only refreshes
        /// control state while the page is hidden.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool error = false;
            bool empty = false;

            if (this.IsDisposed)
            {
                return;
            }

            if (!this.Visible)
            {
                this.UpdateStateAndSettings();
                return;
            }

            try
            {
                // Error is checked first because reading Result throws when the worker ended with
                // an exception.
                if (e.Error != null)
                {
                    error = true;
                }
                else if (e.Result == null)
                {
                    error = true;
                }
                else
                {
                    // A result of another type gives null here, and the Count call then throws
                    // into the catch below, which reports it as an error.
                    List<PeerCommDriveMessage> driveList = e.Result as List<PeerCommDriveMessage>;

                    if (driveList.Count > 0)
                    {
                        List<PeerCommDriveMessage> resolvedDriveList = this.ResolveSquatterDriveDuplicates(driveList);

                        foreach (PeerCommDriveMessage drive in resolvedDriveList)
                        {
                            ListViewItem lvi = new ListViewItem(drive.ToString());
                            // A null key leaves the item without an icon rather than failing the
                            // whole list.
                            string key = this.AddRestoreDriveImage(drive.HintLetter);

                            if (key != null)
                            {
                                lvi.ImageKey = key;
                            }

                            // Every fetched drive starts checked, so Next is allowed as soon as
                            // the list is filled.
                            lvi.Checked = true;
                            lvi.Tag = drive;

                            this.listViewPartner.Items.Add(lvi);
                        }
                    }
                    else
                    {
                        empty = true;
                    }

                }
            }
            catch (Exception ex)
            {
                error = true;
                DiagHelper.LogException(DiagSeverity.Error, "Exception in RWPreWelcomePage.worker_RunWorkerCompleted", ex);
            }

            // The partner name stays empty when nothing is selected, and the message is still
            // shown with an empty name.
            string remoteUserName = String.Empty;

            if ((error || empty) && this.comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner remote = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
                remoteUserName = remote.DisplayName;
            }

            // An error message takes precedence; the empty-list message shows only when no error
            // occurred.
            if (error)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.RWPreWelcomePage_DownloadFailedTitle,
                    String.Format(CultureInfo.CurrentCulture, Properties.Resources.RWPreWelcomePage_DownloadFailedMessage,
                    remoteUserName),
                    ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Warning);
            }
            else if (empty)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.RWPreWelcomePage_DownloadEmptyTitle,
                    String.Format(CultureInfo.CurrentCulture, Properties.Resources.RWPreWelcomePage_DownloadEmptyMessage,
                    remoteUserName),
                    ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Warning);
            }

            this.UpdateStateAndSettings();
        }

        private void buttonRefreshPartners_Click(object sender, EventArgs e)
        {
            this.PopulatePartnerComboBox();
        }

        private void comboBoxRemotePartners_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new partner must have its drives cleared and remapped on the next Next, not just
            // counted.
            _firstDriveMap = true;
            this.PopulatePartnerDriveList();
        }

        private void listViewPartner_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Each check or uncheck re-evaluates whether Next and force download are enabled.
            this.UpdateStateAndSettings();
        }
        #endregion Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit dispose.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkBoxForceDownload = new System.Windows.Forms.CheckBox();
            this.progressDownloading = new System.Windows.Forms.ProgressBar();
            this.labelDownloading = new System.Windows.Forms.Label();
            this.listViewPartner = new System.Windows.Forms.ListView();
            this.labelRemoteDrives = new System.Windows.Forms.Label();
            this.buttonRefreshPartners = new System.Windows.Forms.Button();
            this.comboBoxRemotePartners = new System.Windows.Forms.ComboBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelWelcomeText = new System.Windows.Forms.Label();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.toolTipRWPartnerPage = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // checkBoxForceDownload
            // 
            this.checkBoxForceDownload.AutoSize = true;
            this.checkBoxForceDownload.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxForceDownload.Location = new System.Drawing.Point(31, 222);
            this.checkBoxForceDownload.Name = "checkBoxForceDownload";
            this.checkBoxForceDownload.Size = new System.Drawing.Size(390, 17);
            this.checkBoxForceDownload.TabIndex = 8;
            this.checkBoxForceDownload.Text = "&Force Download (overwrite index of files available for restore from this partner" +
                ")";
            this.toolTipRWPartnerPage.SetToolTip(this.checkBoxForceDownload, "Check to download the restore index from your partner even if you have the curre" +
                    "nt version.");
            this.checkBoxForceDownload.UseVisualStyleBackColor = true;
            // 
            // progressDownloading
            // 
            this.progressDownloading.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressDownloading.Location = new System.Drawing.Point(378, 136);
            this.progressDownloading.Name = "progressDownloading";
            this.progressDownloading.Size = new System.Drawing.Size(171, 13);
            this.progressDownloading.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressDownloading.TabIndex = 6;
            // 
            // labelDownloading
            // 
            this.labelDownloading.AutoSize = true;
            this.labelDownloading.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelDownloading.Location = new System.Drawing.Point(280, 136);
            this.labelDownloading.Name = "labelDownloading";
            this.labelDownloading.Size = new System.Drawing.Size(78, 13);
            this.labelDownloading.TabIndex = 5;
            this.labelDownloading.Text = "Downloading...";
            // 
            // listViewPartner
            // 
            this.listViewPartner.CheckBoxes = true;
            this.listViewPartner.FullRowSelect = true;
            this.listViewPartner.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewPartner.Location = new System.Drawing.Point(31, 152);
            this.listViewPartner.Name = "listViewPartner";
            this.listViewPartner.Size = new System.Drawing.Size(518, 64);
            this.listViewPartner.SmallImageList = this.smallImageList;
            this.listViewPartner.TabIndex = 7;
            this.listViewPartner.UseCompatibleStateImageBehavior = false;
            this.listViewPartner.View = System.Windows.Forms.View.Details;
            this.listViewPartner.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewPartner_ItemChecked);
            // 
            // labelRemoteDrives
            // 
            this.labelRemoteDrives.AutoSize = true;
            this.labelRemoteDrives.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelRemoteDrives.Location = new System.Drawing.Point(28, 136);
            this.labelRemoteDrives.Name = "labelRemoteDrives";
            this.labelRemoteDrives.Size = new System.Drawing.Size(80, 13);
            this.labelRemoteDrives.TabIndex = 4;
            this.labelRemoteDrives.Text = "Restore Drives:";
            // 
            // buttonRefreshPartners
            // 
            this.buttonRefreshPartners.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonRefreshPartners.Location = new System.Drawing.Point(474, 96);
            this.buttonRefreshPartners.Name = "buttonRefreshPartners";
            this.buttonRefreshPartners.Size = new System.Drawing.Size(75, 23);
            this.buttonRefreshPartners.TabIndex = 3;
            this.buttonRefreshPartners.Text = "&Refresh";
            this.toolTipRWPartnerPage.SetToolTip(this.buttonRefreshPartners, "Click to get the list of available restore drives from the selected partner.");
            this.buttonRefreshPartners.UseVisualStyleBackColor = true;
            this.buttonRefreshPartners.Click += new System.EventHandler(this.buttonRefreshPartners_Click);
            // 
            // comboBoxRemotePartners
            // 
            this.comboBoxRemotePartners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRemotePartners.FormattingEnabled = true;
            this.comboBoxRemotePartners.Location = new System.Drawing.Point(31, 96);
            this.comboBoxRemotePartners.Name = "comboBoxRemotePartners";
            this.comboBoxRemotePartners.Size = new System.Drawing.Size(437, 21);
            this.comboBoxRemotePartners.TabIndex = 2;
            this.comboBoxRemotePartners.SelectedIndexChanged += new System.EventHandler(this.comboBoxRemotePartners_SelectedIndexChanged);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Verdana", 14.25F);
            this.labelTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelTitle.Location = new System.Drawing.Point(11, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(259, 23);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Remote Restore Locations";
            // 
            // labelWelcomeText
            // 
            this.labelWelcomeText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelWelcomeText.Location = new System.Drawing.Point(28, 48);
            this.labelWelcomeText.Name = "labelWelcomeText";
            this.labelWelcomeText.Size = new System.Drawing.Size(521, 26);
            this.labelWelcomeText.TabIndex = 1;
            this.labelWelcomeText.Text = "Choose a backup partner to restore from and then click Next to continue.";
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // worker
            // 
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            // 
            // RWPartnerPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.checkBoxForceDownload);
            this.Controls.Add(this.progressDownloading);
            this.Controls.Add(this.labelDownloading);
            this.Controls.Add(this.listViewPartner);
            this.Controls.Add(this.labelRemoteDrives);
            this.Controls.Add(this.buttonRefreshPartners);
            this.Controls.Add(this.comboBoxRemotePartners);
            this.HelpTopic = CyveNix.HelpTopic.RWPartnerCommuncation;
            this.Name = "RWPartnerPage";
            this.ProgressLabelText = "Remote Locations";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox checkBoxForceDownload;
        private System.Windows.Forms.ProgressBar progressDownloading;
        private System.Windows.Forms.Label labelDownloading;
        private System.Windows.Forms.ListView listViewPartner;
        private System.Windows.Forms.Label labelRemoteDrives;
        private System.Windows.Forms.Button buttonRefreshPartners;
        private System.Windows.Forms.ComboBox comboBoxRemotePartners;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelWelcomeText;
        /// <summary>
        /// Caches one 16x16 icon per drive root key from AddRestoreDriveImage, and feeds the drive
        /// list's small icons.
        /// </summary>
        private System.Windows.Forms.ImageList smallImageList;
        /// <summary>
        /// Fetches the partner drive list off the UI thread; its IsBusy flag drives the locked
        /// state of the partner controls.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker;
        private System.Windows.Forms.ToolTip toolTipRWPartnerPage;

    }
}
