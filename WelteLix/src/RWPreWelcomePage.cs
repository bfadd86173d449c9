using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using WelteLix.Properties;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// User control that defines the first page of the restore wizard.  This page allows
    /// the user to select local and remote restore drives to use in the wizard.
    /// </summary>
    public class RWPreWelcomePage : ZalmeliaBaseWizardPage
    {
        #region Fields (10) 

        private bool _deletedScanComplete;
        private bool _firstActivation;
        private bool _firstDriveMap;
        private bool _remoteRestoreConfigNeeded;
        private IContainer components;
        private Label labelTitle;
        private Label labelWelcomeText;
        private ToolTip toolTipPreWelcomePage;
        private RadioButton radioButtonLocal;
        private RadioButton radioButtonRemote;
        private Button buttonAddLocal;
        private Label labelLocalDrives;
        private ComboBox comboBoxRemotePartners;
        private Button buttonRefreshPartners;
        private Label labelRemoteDrives;
        private ListView listViewLocal;
        private ListView listViewPartner;
        private ImageList smallImageList;
        private BackgroundWorker worker;
        private Label labelDownloading;
        private ProgressBar progressDownloading;
        private CheckBox checkBoxForceDownload;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Constructor.
        /// </summary>
        public RWPreWelcomePage()
        {
            InitializeComponent();

            _firstActivation = true;
            _firstDriveMap = true;
            _remoteRestoreConfigNeeded = true;
        }

        #endregion Constructors 

        #region Methods (25) 
        /// <summary>
        /// Performs initialization when the page is loaded.
        /// </summary>
        public override void  PageActivated()
        {
 	         base.PageActivated();

             // Columns, the radio state and the local list are set up only once, so going back to
             // this page does not add extra columns.
             if (_firstActivation)
             {
                _firstActivation = false;

                // A single column without a header that spans the list width, less ten pixels of
                // margin, so no horizontal scroll bar shows.
                listViewLocal.Columns.Add(string.Empty, listViewLocal.Width - 10);
                listViewPartner.Columns.Add(string.Empty, listViewPartner.Width - 10);

                // Get rid of interim RW dialogs.  The final page (RWFinalWelcomePage) is not
                // where the dialogs existed before successive restores.
                DisableWizardPage("RWFilesPage");

                // Based on the saved settings, set the initial UI state.  There's a special
                // case where remote is selected but we can't connect to the certificate server
                // to get the partner list, so the probability is that when the user clicks
                // next, we want to remember that remote is selected even though the first time
                // we attempt to get the partner list we fail.
                if (UserSettings.Settings.RestoreIsRemote)
                {
                    radioButtonRemote.Checked = true;
                }
                else
                {
                    radioButtonLocal.Checked = true;
                }

                PopulateLocalDriveList();
             }

             // Force download is cleared on every activation so it covers only one Next press.
             checkBoxForceDownload.Checked = false;
        }

        /// <summary>
        /// Performs scans and executes preliminary tasks when the user clicks next on
        /// this page.
        /// </summary>
        /// <returns>True if wizard steps forward; false otherwise.</returns>
        public override bool AllowNextNavigation()
        {
            // Whether local or remote, we need at least one drive to be in the shelter and
            // mapped.  This routine will make those things happen if they aren't true and
            // return false if there's a problem.
            if(UserSettings.Settings.RestoreIsRemote)
            {
                return RemoteAllowNext();
            }
            else
            {
                return LocalAllowNext();
            }
        }

        /// <summary>
        /// Performs operations when next is selected and local drives are used.  These
        /// include performing any scanning necessary and redirecting local drives.
        /// </summary>
        /// <returns>True if the page passes muster, false otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool LocalAllowNext()
        {
            // Each step below runs only while retVal is still true, so a cancelled dialog stops
            // the remaining steps.
            bool retVal = true;

            try
            {
                // The wizard buttons are disabled while the scan and mapping dialogs run, and the
                // finally block always turns them back on.
                ButtonStates = WizardButtonStates.NextDisabled |
                    WizardButtonStates.BackDisabled |
                    WizardButtonStates.CancelDisabled;

                bool quickScanNeeded = false;

                List<BackupIndexLocation> locationList =
                    UserSettings.Settings.BackupIndexManager.GetKnownLocations();

                // If there aren't any known locations, it probably means they're just getting
                // started, so we want to do a quick scan anyway.
                if (locationList.Count > 0)
                {
                    foreach (BackupIndexLocation location in locationList)
                    {
                        BackupIndexStatus status =
                            UserSettings.Settings.BackupIndexManager.GetIndexStatus(
                                location.Serial, false);

                        // We don't check staleness for local stuff because it never gets old
                        // (and fast drives are a pain).
                        if ((status == BackupIndexStatus.Mismatch) ||
                            (status == BackupIndexStatus.Offline))
                        {
                            quickScanNeeded = true;
                            // One drive in a bad state is enough to scan, so there is no need to
                            // check the rest.
                            break;
                        }
                    }
                }
                else
                {
                    quickScanNeeded = true;
                }

                if(quickScanNeeded)
                {
                    using (BackupIndexDialog dialog = new BackupIndexDialog())
                    {
                        if(dialog.ShowDialog(this) != DialogResult.OK)
                        {
                            retVal = false;
                        }
                    }
                }

                // The deleted scan runs at most once per page instance; a cancel leaves the flag
                // false so it is offered again on the next Next.
                if(retVal && !_deletedScanComplete)
                {
                    using (DeletedScanDialog dialog = new DeletedScanDialog(false))
                    {
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            _deletedScanComplete = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }

                if (retVal)
                {
                    int unmappedCount = 0;

                    // The first mapping clears and maps every drive; after that only the count of
                    // unmapped indexes is taken, so mappings made earlier are kept.
                    if (_firstDriveMap)
                    {
                        unmappedCount =
                            UserSettings.Settings.RedirectorManager.ClearAndMapDrives(
                                UserSettings.Settings.BackupIndexManager);

                        _firstDriveMap = false;
                    }
                    else
                    {
                        unmappedCount =
                            UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(
                                UserSettings.Settings.BackupIndexManager);
                    }

                   // Any unmapped index sends the user to the map update dialog, and cancelling it
                   // keeps the wizard on this page.
                   if (unmappedCount > 0)
                   {
                       using (DriveMapUpdateDialog dialog = new DriveMapUpdateDialog())
                       {
                           if(dialog.ShowDialog(this) != DialogResult.OK)
                           {
                               retVal = false;
                           }
                       }
                   }
                }
            }
            finally
            {
                ButtonStates = WizardButtonStates.None;
            }

            return retVal;
        }

        /// <summary>
        /// Performs operations when next is selected and remote drives are used.  These
        /// include any squatter list downloading and redirecting remote drives.
        /// </summary>
        /// <returns>True if the page passes muster, false otherwise.</returns>
        private bool RemoteAllowNext()
        {
            bool retVal = false;

            ButtonStates = WizardButtonStates.NextDisabled |
                WizardButtonStates.BackDisabled |
                WizardButtonStates.CancelDisabled;

            // With no partner selected, retVal stays false and no mapping is attempted, so the
            // wizard does not move forward.
            if (comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner partner = comboBoxRemotePartners.SelectedItem as BackupPartner;

                Queue<PeerCommDriveMessage> driveList = new Queue<PeerCommDriveMessage>();

                foreach (ListViewItem item in listViewPartner.CheckedItems)
                {
                    PeerCommDriveMessage message = item.Tag as PeerCommDriveMessage;
                    bool isCurrentRestoreIndex = false;

                    // Ticking the force download box skips the cached index check entirely, so
                    // every checked drive is queued for download.
                    if (!checkBoxForceDownload.Checked &&
                        UserSettings.Settings.BackupIndexManager.HasLocationForSerial(
                            message.Serial, partner.Id, BackupIndexType.Restore))
                    {
                        isCurrentRestoreIndex =
                            UserSettings.Settings.BackupIndexManager.GetLocationForSerial(
                                message.Serial, partner.Id, BackupIndexType.Restore).RemoteIsCurrent;

                        // If remote staleness checking says the index is current, we still want to
                        // check staleness and general usability on our own.
                        if (isCurrentRestoreIndex)
                        {
                            BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(
                                message.Serial, partner.Id, BackupIndexType.Restore, false);

                            // It could be copied from last time and really be out of date, which would
                            // make remote check show it as current, so we need to check here.  For whatever
                            // reason, offline indexes could list as current also, so we have to check that
                            // status as well.
                            if ((status == BackupIndexStatus.Old) ||
                                (status == BackupIndexStatus.Mismatch) ||
                                (status == BackupIndexStatus.Offline))
                            {
                                isCurrentRestoreIndex = false;
                            }
                        }
                    }

                    // Next is allowed if at least one checked drive already has a usable index,
                    // even when the download of the others is cancelled below.
                    if(isCurrentRestoreIndex)
                    {
                        retVal = true;
                    }
                    else
                    {
                        driveList.Enqueue(message);
                    }
                }

                // Only drives without a usable index are fetched; a cancelled dialog leaves retVal
                // as it was, not forced to false.
                if (driveList.Count > 0)
                {
                    using (IndexGetDialog dialog = new IndexGetDialog(partner, driveList))
                    {
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            retVal = true;
                        }
                    }
                }
            }

            if (retVal)
            {
                int unmappedCount = 0;

                // The first mapping clears existing mappings and maps from scratch; later passes
                // only count unmapped indexes so earlier mappings are kept.
                if (_firstDriveMap)
                {
                    unmappedCount =
                        UserSettings.Settings.RedirectorManager.ClearAndMapDrives(
                            UserSettings.Settings.BackupIndexManager,
                            UserSettings.Settings.RemoteRestorePartnerId,
                            BackupIndexType.Restore);

                    _firstDriveMap = false;
                }
                else
                {
                    unmappedCount =
                        UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(
                            UserSettings.Settings.BackupIndexManager,
                            UserSettings.Settings.RemoteRestorePartnerId,
                            BackupIndexType.Restore);
                }

                if (unmappedCount > 0)
                {
                    using (DriveMapUpdateDialog dialog = new DriveMapUpdateDialog())
                    {
                        if (dialog.ShowDialog(this) != DialogResult.OK)
                        {
                            retVal = false;
                        }
                    }
                }
            }

            // Unlike LocalAllowNext this reset is not in a finally block, so an exception above
            // leaves Next, Back and Cancel disabled.
            ButtonStates = WizardButtonStates.None;

            return retVal;
        }

        /// <summary>
        /// Updates UI state to reflect current selections and updates persisted settings.
        /// </summary>
        private void UpdateStateAndSettings()
        {
            // This writes the current mode and partner back into UserSettings, which
            // AllowNextNavigation and RemoteAllowNext read later.
            if (radioButtonRemote.Checked)
            {
                labelLocalDrives.Enabled = false;
                buttonAddLocal.Enabled = false;
                listViewLocal.Enabled = false;

                // While the download runs the partner can't be changed, because
                // PopulatePartnerDriveList won't start a second run while the worker is busy.
                if (worker.IsBusy)
                {
                    buttonRefreshPartners.Enabled = false;
                    comboBoxRemotePartners.Enabled = false;
                    labelDownloading.Visible = true;
                    progressDownloading.Visible = true;
                }
                else
                {
                    buttonRefreshPartners.Enabled = true;
                    comboBoxRemotePartners.Enabled = true;
                    labelDownloading.Visible = false;
                    progressDownloading.Visible = false;
                }

                labelRemoteDrives.Enabled = true;
                listViewPartner.Enabled = true;

                UserSettings.Settings.RestoreIsRemote = true;

                if (comboBoxRemotePartners.SelectedItem != null)
                {
                    BackupPartner partner = comboBoxRemotePartners.SelectedItem as BackupPartner;

                    UserSettings.Settings.RemoteRestorePartnerId = partner.Id;
                }
                else
                {
                    // A value of -1 is saved when no partner is selected.
                    UserSettings.Settings.RemoteRestorePartnerId = -1;
                }

                // Remote mode needs at least one checked drive before Next is enabled; local mode
                // needs at least one known drive.
                if (listViewPartner.CheckedItems.Count > 0)
                {
                    ButtonStates = WizardButtonStates.None;
                    checkBoxForceDownload.Enabled = true;
                }
                else
                {
                    ButtonStates = WizardButtonStates.NextDisabled;
                    checkBoxForceDownload.Enabled = false;
                }
            }
            else
            {
                checkBoxForceDownload.Enabled = false;

                labelLocalDrives.Enabled = true;
                buttonAddLocal.Enabled = true;
                listViewLocal.Enabled = true;

                comboBoxRemotePartners.Enabled = false;
                buttonRefreshPartners.Enabled = false;
                labelRemoteDrives.Enabled = false;
                listViewPartner.Enabled = false;
                labelDownloading.Visible = false;
                progressDownloading.Visible = false;

                UserSettings.Settings.RestoreIsRemote = false;

                if (listViewLocal.Items.Count > 0)
                {
                    ButtonStates = WizardButtonStates.None;
                }
                else
                {
                    ButtonStates = WizardButtonStates.NextDisabled;
                }
            }

        }

        /// <summary>
        /// Populates the partner selection drop down.
        /// </summary>
        private void PopulatePartnerComboBox()
        {
            // The current selection is remembered before the items are cleared so it can be chosen
            // again when the refreshed list contains it.
            BackupPartner selectedPartner = null;

            if (comboBoxRemotePartners.SelectedItem != null)
            {
                selectedPartner = comboBoxRemotePartners.SelectedItem as BackupPartner;
            }

            comboBoxRemotePartners.Items.Clear();

            // This should be it's own function but for time's sake we're putting it here.
            if (_remoteRestoreConfigNeeded)
            {
                using (RemoteRestoreInitializeDialog dialog = new RemoteRestoreInitializeDialog())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _remoteRestoreConfigNeeded = false;
                    }
                }
            }

            // Partners are listed only when the Skype API is attached; if not, the combo stays
            // empty.
            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                // Initialize the selected partner to the last one used in the backup wizard if it
                // wasn't already set.
                if (selectedPartner == null)
                {
                    selectedPartner = UserSettings.Settings.BackupPartnerManager.GetActivePartner(
                        LocalCommsType.Skype,
                        UserSettings.Settings.Skype.CurrentUser.Handle);
                }

                DateTime lastBackup = DateTime.MinValue;

                List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetPartners(
                    LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                foreach (BackupPartner partner in partners)
                {
                    comboBoxRemotePartners.Items.Add(partner);

                    // With no selection carried over and no active partner, the partner with the
                    // latest LastBackup is chosen; ">=" makes the last of equal dates win, and a
                    // MinValue date still gets picked.
                    if((selectedPartner == null) && (partner.LastBackup >= lastBackup))
                    {
                        lastBackup = partner.LastBackup;
                        selectedPartner = partner;
                    }
                }

                if ((selectedPartner != null) && comboBoxRemotePartners.Items.Contains(selectedPartner))
                {
                    // Setting SelectedItem raises SelectedIndexChanged, which starts the drive
                    // list download.
                    comboBoxRemotePartners.SelectedItem = selectedPartner;
                }
            }
        }

        /// <summary>
        /// Populates the drive membership list to be downloaded.
        /// </summary>
        private void PopulatePartnerDriveList()
        {
            // The list is cleared before the worker starts, and the worker's results are only
            // appended to it.
            listViewPartner.Items.Clear();

            if (comboBoxRemotePartners.SelectedItem != null)
            {
                BackupPartner selectedPartner = comboBoxRemotePartners.SelectedItem as BackupPartner;

                // Put the results of this in a background thread and let it update the state
                // and settings when itt's done.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync(selectedPartner);
                }
            }

            UpdateStateAndSettings();
        }

        /// <summary>
        /// Populates the known local drives list.
        /// </summary>
        private void PopulateLocalDriveList()
        {
            listViewLocal.Items.Clear();

            List<BackupIndexLocation> locationList = UserSettings.Settings.BackupIndexManager.GetKnownLocations(
                BackupIndexType.Backup);

            foreach (BackupIndexLocation location in locationList)
            {
                ListViewItem item = new ListViewItem(location.ToString());

                string key = AddRestoreDriveImage(location.HintLetter);

                if (key != null)
                {
                    item.ImageKey = key;
                }

                listViewLocal.Items.Add(item);
            }

            UpdateStateAndSettings();
        }

        /// <summary>
        /// Adds a drive image to the image list, or gets the image list key of an existing match.
        /// </summary>
        /// <param name="drive">The letter of the drive.</param>
        /// <returns>The key in the image list of the matching image if it exists, or null if
        /// it fails.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string AddRestoreDriveImage(char drive)
        {
            string key = null;

            try
            {
                // Only ASCII letters get an icon; any other hint letter gives null and the item is
                // shown without an image.
                if (((drive >= 'a') && (drive <= 'z')) ||
                        ((drive >= 'A') && (drive <= 'Z')))
                {
                    // The key is the drive root, for example 'c' gives "c:\", and the same key is
                    // passed for the icon lookup so each drive is loaded only once.
                    key = String.Format(CultureInfo.InvariantCulture, "{0}:\\", drive);

                    if (!smallImageList.Images.ContainsKey(key))
                    {
                        smallImageList.Images.Add(
                            key,
                            Win32Helper.GetSmallIcon(key));
                    }
                }
            }
            catch
            {
                key = null;
            }

            return key;
        }
        #endregion Methods 

        #region Event Handlers (7) 

        private void buttonAddLocal_Click(object sender, EventArgs e)
        {
            using (BackupIndexDialog dialog = new BackupIndexDialog())
            {
                // The result is ignored because the local list is rebuilt either way.
                dialog.ShowDialog(this);
            }

            PopulateLocalDriveList();
        }

        /// <summary>
        /// Forces a reload of the remote partner drive data.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        private void buttonRefreshPartners_Click(object sender, EventArgs e)
        {
            PopulatePartnerComboBox();
        }

        /// <summary>
        /// Checked event handler for the remote drives radio button.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        private void radioButtonRemote_CheckedChanged(object sender, EventArgs e)
        {
            // The partner combo is filled only when remote is checked; the unchecked event from
            // the other button is handled by UpdateStateAndSettings alone.
            if (radioButtonRemote.Checked)
            {
                // The drive list will be populated when the wizard next button is pushed as well
                // as when the combo box changes.
                PopulatePartnerComboBox();
            }

            UpdateStateAndSettings(); 
        }

        /// <summary>
        /// Checked event handler for the local drives radio button.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        private void radioButtonLocal_CheckedChanged(object sender, EventArgs e)
        {
            UpdateStateAndSettings();
        }

        /// <summary>
        /// Selected index change event handler for the remote partner drop down.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        private void comboBoxRemotePartners_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulatePartnerDriveList();
        }

        /// <summary>
        /// Item checked event handler for the remote drive list.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        private void listViewPartner_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateStateAndSettings();
        }

        /// <summary>
        /// Collects squatter list from remote peer.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackupPartner partner = e.Argument as BackupPartner;

                // This assumes a partner was passed in; a null argument throws below and ends up as
                // a null Result through the catch below.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = String.Format(CultureInfo.InvariantCulture,
                        "RWPreWelcomePage.worker.{0}", partner.Handle);
                }

                DiagHelper.LogThreadStart(Thread.CurrentThread);

                // Delay this a bit because we want to make sure the UI is responsive.
                Thread.Sleep(5000);

                // The drive list is handed to worker_RunWorkerCompleted on the UI thread through
                // Result, because controls must not be touched from this thread.
                e.Result = UserSettings.Settings.PeerCommManager.GetSquatterIndexLocations(partner.Id);
            }
            catch (Exception ex)
            {
                // If we throw here, we just end up with a useless and opaque exception thrown
                // into the RunWorkerComplete which we might miss, so we handle it right away
                // and set the result to null.  We'll check that in the RunWorkerComplete.
                e.Result = null;
                DiagHelper.LogException(DiagSeverity.Moderate,
                    "Failed to get squatter list in RWPreWelcomePage.worker", ex);
            }
            finally
            {
                // The thread end is logged whether the download succeeded or failed, matching the
                // start logged above.
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Cleans up after remote squatter list downloading is done.
        /// </summary>
        /// <param name="sender">Event sender (unused).</param>
        /// <param name="e">Event arguments (unused).</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool hasError = false;
            
            // This RunWorkerCompleted thing (or the beginInvoke it does) can definitely
            // execute after this form is destroyed, so we need to do some checks to make
            // sure we haven't been destroyed.  The InvokeRequired check stuff doesn't
            // handle this for asynchronous invokes (which this is), so we just do a few
            // checks.
            if (this.IsDisposed)
            {
                return;
            }

            if (!this.Visible)
            {
                return;
            }

            // Note that the tests for remote check and visible state might be redundant...

            if (!radioButtonRemote.Checked)
            {
                return;
            }

            try
            {
                // A failed download comes back here as a null Result rather than an exception,
                // because worker_DoWork catches and logs its own errors; both cases end in the
                // same warning box.
                if (e.Error != null)
                {
                    hasError = true;
                }
                else if(e.Result == null)
                {
                    hasError = true;
                }
                else
                {
                    List<PeerCommDriveMessage> driveList = e.Result as List<PeerCommDriveMessage>;

                    foreach (PeerCommDriveMessage message in driveList)
                    {
                        ListViewItem item = new ListViewItem(message.ToString());

                        string key = AddRestoreDriveImage(message.HintLetter);

                        if (key != null)
                        {
                            item.ImageKey = key;
                        }

                        // Every downloaded drive starts checked, so Next becomes available as soon
                        // as the list arrives unless the user unchecks them all.
                        item.Checked = true;
                        // RemoteAllowNext reads the drive message back from Tag, so each partner
                        // item has to carry it.
                        item.Tag = message;
                        
                        listViewPartner.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                hasError = true;
                DiagHelper.LogException(DiagSeverity.Moderate,
                    "Exception in RWPreWelcomePage.worker_RunWorkerCompleted", ex);
            }

            if(hasError)
            {
                string partnerDisplayName = String.Empty;

                if(comboBoxRemotePartners.SelectedItem != null)
                {
                    BackupPartner partner = comboBoxRemotePartners.SelectedItem as BackupPartner;

                    partnerDisplayName = partner.DisplayName;
                }

                ZalmeliaMessageBox.Show(this,
                    Resources.RWPreWelcomePage_DownloadFailedTitle,
                    String.Format(CultureInfo.CurrentCulture,
                    Resources.RWPreWelcomePage_DownloadFailedMessage, partnerDisplayName),
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Warning);
            }

            // This runs even after a failure so the refresh button and partner combo are enabled
            // again and the downloading marquee is hidden now that the worker is idle.
            UpdateStateAndSettings();
        }

        #endregion Event Handlers 

        #region Clean-up code (2) 

        /// <summary>
        /// Disposes of unmanaged and managed resources.
        /// </summary>
        /// <param name="disposing">True to cleanup unmanaged resources also, false to cleanup
        /// only managed resources.</param>
        protected override void Dispose(
            bool disposing)
        {
            if (disposing &&
                    (null != this.components))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// UI construction and layout.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWPreWelcomePage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelWelcomeText = new System.Windows.Forms.Label();
            this.toolTipPreWelcomePage = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxForceDownload = new System.Windows.Forms.CheckBox();
            this.radioButtonLocal = new System.Windows.Forms.RadioButton();
            this.radioButtonRemote = new System.Windows.Forms.RadioButton();
            this.buttonAddLocal = new System.Windows.Forms.Button();
            this.labelLocalDrives = new System.Windows.Forms.Label();
            this.comboBoxRemotePartners = new System.Windows.Forms.ComboBox();
            this.buttonRefreshPartners = new System.Windows.Forms.Button();
            this.labelRemoteDrives = new System.Windows.Forms.Label();
            this.listViewLocal = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.listViewPartner = new System.Windows.Forms.ListView();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.labelDownloading = new System.Windows.Forms.Label();
            this.progressDownloading = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelWelcomeText
            // 
            resources.ApplyResources(this.labelWelcomeText, "labelWelcomeText");
            this.labelWelcomeText.Name = "labelWelcomeText";
            // 
            // checkBoxForceDownload
            // 
            resources.ApplyResources(this.checkBoxForceDownload, "checkBoxForceDownload");
            this.checkBoxForceDownload.Name = "checkBoxForceDownload";
            this.toolTipPreWelcomePage.SetToolTip(this.checkBoxForceDownload, resources.GetString("checkBoxForceDownload.ToolTip"));
            this.checkBoxForceDownload.UseVisualStyleBackColor = true;
            // 
            // radioButtonLocal
            // 
            resources.ApplyResources(this.radioButtonLocal, "radioButtonLocal");
            this.radioButtonLocal.Name = "radioButtonLocal";
            this.radioButtonLocal.TabStop = true;
            this.radioButtonLocal.UseVisualStyleBackColor = true;
            this.radioButtonLocal.CheckedChanged += new System.EventHandler(this.radioButtonLocal_CheckedChanged);
            // 
            // radioButtonRemote
            // 
            resources.ApplyResources(this.radioButtonRemote, "radioButtonRemote");
            this.radioButtonRemote.Name = "radioButtonRemote";
            this.radioButtonRemote.TabStop = true;
            this.radioButtonRemote.UseVisualStyleBackColor = true;
            this.radioButtonRemote.CheckedChanged += new System.EventHandler(this.radioButtonRemote_CheckedChanged);
            // 
            // buttonAddLocal
            // 
            resources.ApplyResources(this.buttonAddLocal, "buttonAddLocal");
            this.buttonAddLocal.Name = "buttonAddLocal";
            this.toolTipPreWelcomePage.SetToolTip(this.buttonAddLocal, resources.GetString("buttonAddLocal.ToolTip"));
            this.buttonAddLocal.UseVisualStyleBackColor = true;
            this.buttonAddLocal.Click += new System.EventHandler(this.buttonAddLocal_Click);
            // 
            // labelLocalDrives
            // 
            resources.ApplyResources(this.labelLocalDrives, "labelLocalDrives");
            this.labelLocalDrives.Name = "labelLocalDrives";
            // 
            // comboBoxRemotePartners
            // 
            this.comboBoxRemotePartners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRemotePartners.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxRemotePartners, "comboBoxRemotePartners");
            this.comboBoxRemotePartners.Name = "comboBoxRemotePartners";
            this.comboBoxRemotePartners.SelectedIndexChanged += new System.EventHandler(this.comboBoxRemotePartners_SelectedIndexChanged);
            // 
            // buttonRefreshPartners
            // 
            resources.ApplyResources(this.buttonRefreshPartners, "buttonRefreshPartners");
            this.buttonRefreshPartners.Name = "buttonRefreshPartners";
            this.toolTipPreWelcomePage.SetToolTip(this.buttonRefreshPartners, resources.GetString("buttonRefreshPartners.ToolTip"));
            this.buttonRefreshPartners.UseVisualStyleBackColor = true;
            this.buttonRefreshPartners.Click += new System.EventHandler(this.buttonRefreshPartners_Click);
            // 
            // labelRemoteDrives
            // 
            resources.ApplyResources(this.labelRemoteDrives, "labelRemoteDrives");
            this.labelRemoteDrives.Name = "labelRemoteDrives";
            // 
            // listViewLocal
            // 
            this.listViewLocal.FullRowSelect = true;
            this.listViewLocal.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.listViewLocal, "listViewLocal");
            this.listViewLocal.Name = "listViewLocal";
            this.listViewLocal.SmallImageList = this.smallImageList;
            this.listViewLocal.UseCompatibleStateImageBehavior = false;
            this.listViewLocal.View = System.Windows.Forms.View.Details;
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listViewPartner
            // 
            this.listViewPartner.CheckBoxes = true;
            this.listViewPartner.FullRowSelect = true;
            this.listViewPartner.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.listViewPartner, "listViewPartner");
            this.listViewPartner.Name = "listViewPartner";
            this.listViewPartner.SmallImageList = this.smallImageList;
            this.listViewPartner.UseCompatibleStateImageBehavior = false;
            this.listViewPartner.View = System.Windows.Forms.View.Details;
            this.listViewPartner.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewPartner_ItemChecked);
            // 
            // worker
            // 
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            // 
            // labelDownloading
            // 
            resources.ApplyResources(this.labelDownloading, "labelDownloading");
            this.labelDownloading.Name = "labelDownloading";
            // 
            // progressDownloading
            // 
            resources.ApplyResources(this.progressDownloading, "progressDownloading");
            this.progressDownloading.Name = "progressDownloading";
            this.progressDownloading.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // RWPreWelcomePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxForceDownload);
            this.Controls.Add(this.progressDownloading);
            this.Controls.Add(this.labelDownloading);
            this.Controls.Add(this.listViewPartner);
            this.Controls.Add(this.listViewLocal);
            this.Controls.Add(this.labelRemoteDrives);
            this.Controls.Add(this.buttonRefreshPartners);
            this.Controls.Add(this.comboBoxRemotePartners);
            this.Controls.Add(this.labelLocalDrives);
            this.Controls.Add(this.buttonAddLocal);
            this.Controls.Add(this.radioButtonRemote);
            this.Controls.Add(this.radioButtonLocal);
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.RWWelcome;
            this.Name = "RWPreWelcomePage";
            this.ProgressLabelText = "Welcome";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

#endregion Clean-up code

    } // class

    #region Declarations (2) 


    /// <summary>
    /// Define event handler delegate for the SystemScanCanceled event.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void SystemScanCanceledEventHandler(
        object sender,
        EventArgs e);

    #endregion Declarations
} // namespace
