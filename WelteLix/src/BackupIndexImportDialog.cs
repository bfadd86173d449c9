/*
 * Lets the user pick an export information file, lists the backup locations it describes for known
 * partners, and imports the checked ones on a background worker. Browsing parses the XML into
 * ImportInfo items held directly in the checked list, and Import copies the checked items into a
 * list that becomes the worker argument. The worker registers each index with the index manager,
 * runs an ImportTask for it and then updates the stored location, reporting progress in blocks of
 * ProgressDrive per location. Tasks of the shared control are prevented when the form is shown and
 * allowed again when it closes, and closing waits for the worker to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using ElvaTor;
using CyveNix;

namespace WelteLix
{
    public partial class BackupIndexImportDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Progress units given to each location: the bar's maximum is the location count times
        /// this, and each finished location advances the base by it.
        /// </summary>
        private const int ProgressDrive = 100;

        #region Fields

        /// <summary>
        /// Shared control whose tasks are paused while the dialog is open; when null, the pause and
        /// resume steps are skipped.
        /// </summary>
        private IZalmeliaControl _zalmeliaControl = null;
        /// <summary>
        /// First failure seen, set by the file delegate on a failed file, by the worker when an
        /// import task ends with an exception, or from the worker's own error; any non-null value
        /// makes completion show the error dialog.
        /// </summary>
        private Exception _lastException = null;
        /// <summary>
        /// Progress already earned by finished locations; the running import task's percentage is
        /// added on top of it.
        /// </summary>
        private int _progressBase = 0;
        /// <summary>
        /// Display name of the last partner matched while parsing, used in the completion message.
        /// </summary>
        private String _importPartnerDisplayName = null;
        /// <summary>
        /// Import type of the last entry parsed, which selects the squatter or remote completion
        /// text.
        /// </summary>
        private BackupIndexType _importType = BackupIndexType.Local;
        /// <summary>
        /// True while FormClosing runs; the DoEvents in its wait loop can deliver another close
        /// request or the worker's completion, and both are turned away while this is set.
        /// </summary>
        private bool _formCloseInProgress = false;

        #endregion
        #region Dialog constructor

        public BackupIndexImportDialog(IZalmeliaControl zalmeliaControl)
            : base()
        {
            InitializeComponent();

            _zalmeliaControl = zalmeliaControl;
        }

        #endregion
        #region Form / dialog overrides

        /// <summary>
        /// Enable/disable buttons as appropriate
        /// </summary>
        private void UpdateImportState()
        {
            // Import is usable only with at least one checked location; this runs after load and
            // after every browse.
            if (checkedListBoxLocations.CheckedItems.Count > 0)
            {
                buttonImport.Enabled = true;
            }
            else
            {
                buttonImport.Enabled = false;
            }
        }

        private void BackupIndexImportDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;

            // The bar stays hidden until an import starts.
            progressBar.Visible = false;

            UpdateImportState();
        }

        private void BackupIndexImportDialog_Shown(object sender, EventArgs e)
        {
            //
            // First stop the currently running _zalmeliaControl instance from doing anything else
            //
            if (_zalmeliaControl != null)
            {
                // Tasks are prevented first, then the UI thread pumps messages until the control
                // reports Idle, so no other task is running on the backup indexes when an import
                // begins.
                _zalmeliaControl.PreventTasks();

                this.Cursor = Cursors.WaitCursor;

                while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
                {
                    Application.DoEvents();
                }

                this.Cursor = Cursors.Default;
            }
        }

        private void BackupIndexImportDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A second close arriving while the wait loop below pumps messages is cancelled
            // instead of re-entering this handler.
            if (_formCloseInProgress)
            {
                e.Cancel = true;
                return;
            }
            _formCloseInProgress = true;

            //
            // Only close in the background thread if the DoWork event has completed
            //
            try
            {
                // With no worker running the form closes at once; otherwise cancellation is
                // requested and the UI thread keeps pumping messages so the worker's events can
                // still be delivered.
                if (worker.IsBusy)
                {
                    worker.CancelAsync();

                    int waitForThreadExitMS = 0;

                    // Polls in DefaultThreadExitWaitMS steps until the worker exits or
                    // DefaultThreadExitTimeoutMS is reached. With 100 and 5000 it gives up after
                    // 50 passes and keeps the form open; completion closes it later.
                    while (worker.IsBusy)
                    {
                        Application.DoEvents();
                        Thread.Sleep(Properties.Settings.Default.DefaultThreadExitWaitMS);
                        waitForThreadExitMS += Properties.Settings.Default.DefaultThreadExitWaitMS;
                        if (waitForThreadExitMS >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                        {
                            DiagHelper.LogMessage(ElvaTor.DiagSeverity.Error, "BackupIndexImportDialog_FormClosing: Timeout waiting for Background Worker to exit");
                            e.Cancel = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                //
                // Restart the _zalmeliaControl instance thread
                //
                if (_zalmeliaControl != null && !e.Cancel)
                {
                    // In finally so tasks are allowed again whenever the form closes, paired with
                    // PreventTasks in the Shown handler.
                    _zalmeliaControl.AllowTasks();
                }

                // Cleared in every case so a later close attempt, such as the one after a timeout,
                // is not rejected by the guard above.
                _formCloseInProgress = false;
            }
        }

        #endregion
        #region Controls handling

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The file dialog opens on the previously chosen file, if any.
            openFileDialog.FileName = textBoxImportPath.Text;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The old list is cleared only when a new file is accepted; cancelling the file
                // dialog leaves it as it was.
                checkedListBoxLocations.Items.Clear();

                textBoxImportPath.Text = openFileDialog.FileName;

                List<ImportInfo> importInfos = new List<ImportInfo>();

                //
                // Parse the export information file
                //
                try
                {
                    // Only partners of the current Skype user are candidates for matching the
                    // handles in the file.
                    String skypeHandle = UserSettings.Settings.Skype.CurrentUser.Handle;

                    List<BackupPartner> availPartners = UserSettings.Settings.BackupPartnerManager.GetPartners(LocalCommsType.Skype, skypeHandle);

                    // Location subdirectories in the file are relative to the folder holding the
                    // export file, e.g. D:\Exp\x.ZalmeliaExport with subdir loc1 gives
                    // D:\Exp\loc1.
                    String rootPath = Path.GetDirectoryName(textBoxImportPath.Text);

                    // The reader checks characters, requires a whole document, skips comments,
                    // processing instructions and whitespace, and closes the file when disposed.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.CheckCharacters = true;
                    settings.CloseInput = true;
                    settings.ConformanceLevel = ConformanceLevel.Document;
                    settings.IgnoreComments = true;
                    settings.IgnoreProcessingInstructions = true;
                    settings.IgnoreWhitespace = true;

                    using (XmlReader reader = XmlReader.Create(textBoxImportPath.Text, settings))
                    {
                        while (reader.Read())
                        {
                            // Each node named export is treated as one location; all other nodes
                            // are passed over.
                            switch (reader.Name)
                            {
                                case ("export"):
                                    {
                                        //
                                        // Parse the export attributes
                                        //
                                        String subDir = reader.GetAttribute("subdir");
                                        String guid = reader.GetAttribute("guid");
                                        String handle = reader.GetAttribute("handle");
                                        String serial = reader.GetAttribute("serial");
                                        // The type attribute holds the numeric BackupIndexType
                                        // value, parsed with invariant culture.
                                        BackupIndexType type = (BackupIndexType)Convert.ToInt32(reader.GetAttribute("type"), CultureInfo.InvariantCulture);
                                        // A missing or empty hintletter leaves '\0', meaning no
                                        // drive letter; otherwise only its first character is
                                        // used.
                                        char hintLetter = '\0';
                                        string hintLetterS = reader.GetAttribute("hintletter");
                                        if (!string.IsNullOrEmpty(hintLetterS))
                                        {
                                            hintLetter = hintLetterS[0];
                                        }
                                        string volumeLabel = string.Empty;
                                        string volumeLabelS = reader.GetAttribute("volumelabel");
                                        if (!string.IsNullOrEmpty(volumeLabelS))
                                        {
                                            volumeLabel = volumeLabelS;
                                        }

                                        //
                                        // Find a partner id that matches the
                                        // current skype user and the Skype
                                        // handle in the exported index and
                                        // create an index to import with that
                                        // in it
                                        //
                                        int partnerId = -1;
                                        // Handles are compared ignoring case and the loop does not
                                        // stop at a match, so with several matches the last
                                        // partner's id and name are kept.
                                        foreach (BackupPartner partner in availPartners)
                                        {
                                            if (String.Compare(partner.Handle, handle, StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                partnerId = partner.Id;
                                                _importPartnerDisplayName = partner.DisplayName;
                                            }
                                        }

                                        //
                                        // If we have a known partner, create an import item
                                        //
                                        if (partnerId >= 0)
                                        {
                                            BackupIndexType importType;
                                            // An exported Local index is imported as a Squatter;
                                            // any other exported type is imported as Remote.
                                            if (type == BackupIndexType.Local)
                                            {
                                                importType = BackupIndexType.Squatter;
                                            }
                                            else
                                            {
                                                importType = BackupIndexType.Remote;
                                            }
                                            _importType = importType;

                                            // new Guid throws on a missing or malformed guid; the
                                            // catch below then ends parsing, but entries already
                                            // collected are still listed.
                                            importInfos.Add(new ImportInfo(partnerId, importType, serial, new Guid(guid), Path.Combine(rootPath, subDir), hintLetter, volumeLabel));
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any parse or lookup failure is only logged; what happens next depends solely
                    // on how many entries were collected.
                    ElvaTor.DiagHelper.LogException(DiagSeverity.Error, "Failed to read export information file", exception);
                }

                if (importInfos.Count > 0)
                {
                    foreach (ImportInfo info in importInfos)
                    {
                        // Every found location starts checked.
                        checkedListBoxLocations.Items.Add(info, true);
                    }
                }
                else
                {
                    // With nothing to import the user is told and the path is cleared, which
                    // leaves Import disabled.
                    ZalmeliaMessageBox.Show(this, Properties.Resources.BackupIndexImportDialog_ImportEmptyMBTitle, String.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupIndexImportDialog_ImportEmptyMBMessage, this.textBoxImportPath.Text), ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);

                    textBoxImportPath.Text = string.Empty;
                }
            }

            // Runs whether or not a file was chosen, keeping Import in step with the list.
            UpdateImportState();
        }

        private void checkedListBoxLocations_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the item's state changes, so CheckedItems still counts the
            // old state: unchecking with a count of 1 removes the last checked item, while two
            // checked and one unchecked gives a count of 2 and Import stays enabled.
            if (e.NewValue == CheckState.Unchecked && checkedListBoxLocations.CheckedItems.Count == 1)
            {
                buttonImport.Enabled = false;
            }
            else
            {
                buttonImport.Enabled = true;
            }
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CyveNix.HelpLauncher.ShowTopic(HelpTopic.BackupLocationImportDialogHelp);
        }

        #endregion
        #region Button handling

        private void buttonImport_Click(object sender, EventArgs e)
        {
            if (checkedListBoxLocations.CheckedItems.Count > 0)
            {
                // Checked items are copied into a plain list handed to the worker, so the worker
                // thread never reads the list control.
                List<ImportInfo> infos = new List<ImportInfo>(checkedListBoxLocations.CheckedItems.Count);
                foreach (ImportInfo info in checkedListBoxLocations.CheckedItems)
                {
                    infos.Add(info);
                }

                // Enq worker thread to do work
                worker.RunWorkerAsync(infos);

                // disable buttons while worker is going
                buttonImport.Enabled = false;
                buttonBrowse.Enabled = false;
                checkedListBoxLocations.Enabled = false;
                // The bar spans ProgressDrive units per location, e.g. three locations give a
                // maximum of 300; it starts at 1, and reports at or below 1 are ignored by the
                // progress handler.
                progressBar.Value = 1;
                progressBar.Maximum = infos.Count * ProgressDrive;
                progressBar.Visible = true;
            }
        }

        /// <summary>
        /// Cancel asks the worker to stop and closes; the FormClosing handler then waits for the
        /// worker to exit before the form goes away.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // disable cancel button for duration
            buttonCancel.Enabled = false;
            Win32Helper.FormMenuCloseButtonState(Handle, true);

            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion
        #region Backup delegate handling

        private void ImportTask_FileBkupDelegate(
            BackupTasks.ImportTask.FileProgress progress,
            String fullSrcPathAndFilename, string fullBkupPathAndFilename,
            System.Exception exception, long filesize)
        {
            // Called by the import task for each file; only failures are acted on, logging the
            // paths and size and keeping the exception so completion reports an error even if the
            // task itself ends without one.
            if (progress == BackupTasks.ImportTask.FileProgress.Failed)
            {
                DiagHelper.LogException(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "ImportTask_FileBkupDelegate failed: {0}, {1}, {2}", fullSrcPathAndFilename, fullBkupPathAndFilename, filesize), exception);
                _lastException = exception;
            }
        }

        private void ImportTask_ProgressDelegate(UInt32 percentageComplete)
        {
            // Maps the task's per-location percentage onto the whole bar, e.g. the second location
            // at 40 percent reports 100 + 40 = 140.
            worker.ReportProgress(_progressBase + (int)percentageComplete);
        }

        #endregion
        #region Worker event handlers

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread over the copied ImportInfo list, one location at a time; a
            // cancellation or an import failure ends the loop, and the remaining locations are not
            // imported.
            try
            {
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "BackupIndexExportDialog.worker_DoWork";
                DiagHelper.LogThreadStart(Thread.CurrentThread);

                BackgroundWorker workerThread = sender as BackgroundWorker;
                List<ImportInfo> infos = e.Argument as List<ImportInfo>;

                foreach (ImportInfo info in infos)
                {
                    // The key combines the exported serial, the matched partner, the import type
                    // and the guid, and identifies the index the import fills.
                    BackupIndexKey key = new BackupIndexKey(info.Serial, info.PartnerId, info.Type, info.Guid);

                    //
                    // If it's a new squatter or move, delete the old one if it exists
                    //
                    if (info.Type == BackupIndexType.Squatter)
                    {
                        // A squatter that already has a location for its key is left as it is;
                        // otherwise the index for the key is fetched, the Peers settings saved and
                        // the index unloaded before any data is copied.
                        bool createNew = false;
                        if (!UserSettings.Settings.BackupIndexManager.HasLocationForKey(key))
                        {
                            createNew = true;
                        }

                        if (createNew)
                        {
                            UserSettings.Settings.BackupIndexManager.GetBackupIndexForKey(key);
                            UserSettings.Settings.Save(PersistItems.Peers);
                            UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(key);
                        }
                    }
                    else
                    {
                        // For any other type an existing location for the key is deleted first,
                        // then the index is fetched, the Peers settings saved and the index
                        // unloaded.
                        if (UserSettings.Settings.BackupIndexManager.HasLocationForKey(key))
                        {
                            UserSettings.Settings.BackupIndexManager.DeleteIndex(UserSettings.Settings.BackupIndexManager.GetLocationForKey(key));
                        }

                        UserSettings.Settings.BackupIndexManager.GetBackupIndexForKey(key);
                        UserSettings.Settings.Save(PersistItems.Peers);
                        UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(key);
                    }

                    // Checked before the copy so a cancel during registration skips the import.
                    if (workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Import the actual data
                    BackupTasks.ImportTask importer =
                        new BackupTasks.ImportTask(
                        false,
                        true,
                        true,
                        UserSettings.Settings.AllFilesInIndexGroupPath,
                        UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
                        UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
                        info.ImportPath,
                        UserSettings.Settings.ZalmeliaSecrets,
                        ImportTask_FileBkupDelegate,
                        ImportTask_ProgressDelegate,
                        info.Type != BackupIndexType.Squatter,
                        false);

                    // The task runs on its own; the worker joins it in 250 ms slices so a cancel
                    // request can stop it, and keeps waiting until the task reports completion.
                    importer.Start();

                    while (!importer.TaskCompleted)
                    {
                        importer.Join(250);

                        if (workerThread.CancellationPending)
                        {
                            importer.Stop(true);
                        }
                    }

                    // A cancel sets e.Cancel, which completion turns into a Cancel result; the
                    // rest of the list is skipped.
                    if (workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // After a successful import the stored location takes the drive hint letter
                    // and volume label from the export file; settings are saved only if something
                    // changed.
                    if (importer.LastException == null)
                    {
                        // here we fix up the hint letter
                        bool locationNeedsChanging = false;
                        BackupIndexLocation location = UserSettings.Settings.BackupIndexManager.GetLocationForKey(key);
                        if (location.HintLetter != info.HintLetter)
                        {
                            location.HintLetter = info.HintLetter;
                            locationNeedsChanging = true;
                        }
                        if (location.VolumeLabel != info.VolumeLabel)
                        {
                            location.VolumeLabel = info.VolumeLabel;
                            locationNeedsChanging = true;
                        }

                        //
                        // Restores have to be forced current since we don't expect the Remote copy to have ever been seen
                        //
                        if (location.Type == BackupIndexType.Remote)
                        {
                            // Remote locations are always marked current and imported, so they are
                            // always saved.
                            location.RemoteIsCurrent = true;
                            location.RemoteIsImport = true;
                            locationNeedsChanging = true;
                        }

                        if (locationNeedsChanging)
                        {
                            UserSettings.Settings.Save(PersistItems.Peers);
                        }
                    }
                    else
                    {
                        // The failure is kept for the completion handler, which shows the error
                        // dialog and ends with Abort.
                        _lastException = importer.LastException;
                        // terminate import suite
                        return;
                    }

                    // Marks this location as done, e.g. after the first of three the bar reaches
                    // 100 of 300.
                    _progressBase += BackupIndexImportDialog.ProgressDrive;
                    worker.ReportProgress(_progressBase);
                }
            }
            finally
            {
                try
                {
                    // All indexes are unloaded even on cancel or failure; an error while unloading
                    // is swallowed so the thread-end log still runs.
                    UserSettings.Settings.BackupIndexManager.UnloadAll();
                }
                catch
                {
                    // ignored
                }
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Values of 1 or less and values past the maximum are skipped; any error while
                // setting the bar is only logged.
                if ((e.ProgressPercentage > 1) &&
                    (e.ProgressPercentage <= this.progressBar.Maximum))
                {
                    this.progressBar.Value = e.ProgressPercentage;
                }
            }
            catch (Exception exception)
            {
                ElvaTor.DiagHelper.LogException(DiagSeverity.Error, "Failed to update BackupIndexImportDialog progress", exception);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the form is disposed; nothing is touched then.
            if (this.IsDisposed)
            {
                return;
            }
            // While FormClosing is waiting on the worker, completion leaves the closing to that
            // handler.
            if (_formCloseInProgress)
            {
                return;
            }

            // An exception thrown out of DoWork counts as the import failure.
            if (e.Error != null)
            {
                _lastException = e.Error;
            }

            // Cancelled gives Cancel; no recorded exception gives a success message and OK; any
            // recorded exception gives the error dialog and Abort.
            if (e.Cancelled)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
            else if (_lastException == null)
            {
                // The wording follows the last parsed entry's type and names the last matched
                // partner.
                string fmt = null;
                if (_importType == BackupIndexType.Squatter)
                {
                    fmt = Properties.Resources.BackupIndexImportDialog_ImportCompleteSquatterMBMessage;
                }
                else
                {
                    fmt = Properties.Resources.BackupIndexImportDialog_ImportCompleteRemoteMBMessage;
                }
                string content = String.Format(CultureInfo.CurrentCulture, fmt, _importPartnerDisplayName);

                ZalmeliaMessageBox.Show(this, Properties.Resources.BackupIndexImportDialog_ImportCompleteMBTitle, content, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                using (ZalmeliaErrorDialog errorDlg = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.FailedToImportBackupIndex, _lastException))
                {
                    errorDlg.ShowDialog(this);
                }

                this.DialogResult = DialogResult.Abort;
                this.Close();
            }
        }

        #endregion

        #region Import info class definition

        /// <summary>
        /// Read-only description of one location to import, stored directly as a checked list item.
        /// </summary>
        private class ImportInfo
        {
            public ImportInfo(int partnerId, BackupIndexType type, String serial, Guid guid, String importPath, char hintLetter, string volumeLabel)
            {
                _partnerId = partnerId;
                _type = type;
                _serial = serial;
                _guid = guid;
                _importPath = importPath;
                _hintLetter = hintLetter;
                _volumeLabel = volumeLabel;
            }

            /// <summary>
            /// Supplies the text the checked list shows for this item.
            /// </summary>
            public override String ToString()
            {
                String serialOrDrive = null;
                // Without a hint letter the serial is shown; with one, e.g. E, the drive string is
                // built from E:\ together with the volume label and serial.
                if (HintLetter == '\0')
                {
                    serialOrDrive = CyveNix.MiscHelper.GetSerialDisplayString(_serial);
                }
                else
                {
                    serialOrDrive = CyveNix.MiscHelper.GetDriveDisplayString(String.Format(CultureInfo.CurrentCulture, "{0}:\\", HintLetter), _volumeLabel, _serial, string.Empty);
                }

                // The partner is looked up again at display time; if it no longer exists, only the
                // serial or drive text is shown.
                if (UserSettings.Settings.BackupPartnerManager.HasPartner(_partnerId))
                {
                    String partnerName = UserSettings.Settings.BackupPartnerManager.GetPartner(_partnerId).DisplayName;

                    String format = null;
                    if (_type == CyveNix.BackupIndexType.Squatter)
                    {
                        format = Properties.Resources.BackupIndexImportDialog_SquatterDescription;
                    }
                    else
                    {
                        format = Properties.Resources.BackupIndexImportDialog_RestoreDescription;
                    }

                    return String.Format(CultureInfo.CurrentCulture, format, serialOrDrive, partnerName);
                }
                else
                {
                    return serialOrDrive;
                }
            }

            int _partnerId;
            public int PartnerId { get { return _partnerId; } }
            BackupIndexType _type;
            public BackupIndexType Type { get { return _type; } }
            String _serial;
            public String Serial { get { return _serial; } }
            Guid _guid;
            public Guid Guid { get { return _guid; } }
            String _importPath;
            public String ImportPath { get { return _importPath; } }
            char _hintLetter;
            public char HintLetter { get { return _hintLetter; } }
            string _volumeLabel;
            public string VolumeLabel { get { return _volumeLabel; } }
        } // End class ImportInfo

        #endregion
    }
}
