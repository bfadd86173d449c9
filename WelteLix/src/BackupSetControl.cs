/*
 * Shows the backup items held by UserSettings.Settings.BackupItemManager in a checkable list view
 * and lets the user add files, folders and file-type lists, edit, delete, check, sort and restore
 * defaults, writing each change straight to the manager. Any change that can alter the backup set
 * calls StartBackupSize, which does nothing until the size link has been clicked. A size pass
 * rebuilds the temporary LCF groups, queues every serial that has a non-empty group, and starts
 * the timer. timer_Tick then runs one BkupTask per serial on a background thread, and
 * CompleteBackupSize writes per-item, per-serial and total sizes back. The pass state
 * (_sizeSerialQueue, _localTaskThread, _localTaskZalmeliaThread, _currentProgressDrive) is changed
 * on the UI thread; the task's progress callback marshals onto it with BeginInvoke.
 */
namespace WelteLix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using System.Threading;
    using System.Diagnostics.CodeAnalysis;
    using CyveNix;
    using ElvaTor;

    public partial class BackupSetControl : UserControl
    {
        #region Constants and fields

        /// <summary>
        /// Pixel widths applied in BackupSetControl_Load; ColumnSizeSize is reused when
        /// linkShowSize_LinkClicked reveals the size column.
        /// </summary>
        private const int ColumnSizeSize = 50;
        private const int ColumnDescriptionSize = 220;
        private const int ColumnDrivesSize = 85;
        /// <summary>
        /// Each queued serial owns a 100-unit band of the progress bar: with 3 serials Maximum is
        /// 300, and the second serial (index 1) at 40% shows 140.
        /// </summary>
        private const int ProgressDrivePercent = 100;
        private const int SizeColumn = 1;

        /// <summary>
        /// Image keys for the header sort arrows; AddItemsToListView clears smallImageList, so it
        /// re-adds these three before any item icons.
        /// </summary>
        internal const string HeaderUpKey = "HeaderUp";
        internal const string HeaderDownKey = "HeaderDown";
        internal const string HeaderNoneKey = "HeaderNone";
        /// <summary>
        /// Each key is both the ListView column Name and the value ListViewSorter.Compare switches
        /// on.
        /// </summary>
        internal const string ColumnItemKey = "Item";
        internal const string ColumnSizeKey = "Size";
        internal const string ColumnDescriptionKey = "Description";
        internal const string ColumnDrivesKey = "Drives";

        /// <summary>
        /// Created in BackupSetControl_Load and installed as the list view's ListViewItemSorter.
        /// </summary>
        private ListViewSorter _listViewSorter;
        /// <summary>
        /// Backup item under the pointer at the last right-click, set by listView_MouseClick; null
        /// when that click missed every row.
        /// </summary>
        private BackupItem _contextMenuBackupItem;
        /// <summary>
        /// True only from a right-click that hit a row until the context menu closes; the Opening
        /// handler uses it to decide whether Edit and Delete appear.
        /// </summary>
        private bool _contextMenuBackupItemCurrent;
        /// <summary>
        /// Serials still waiting for a size task in the current pass; CompleteBackupSize sets it
        /// back to null.
        /// </summary>
        private Queue<string> _sizeSerialQueue;
        /// <summary>
        /// Thread running the current BkupTask; non-null until timer_Tick sees it stopped or
        /// CancelBackupSize or CompleteBackupSize drops it.
        /// </summary>
        private Thread _localTaskThread;
        /// <summary>
        /// The same task as _localTaskThread runs, held to call Stop and GetState on it.
        /// </summary>
        private IZalmeliaThread _localTaskZalmeliaThread;
        /// <summary>
        /// Zero-based index of the serial being sized, used to pick its progress band; -1 until the
        /// first tick increments it to 0.
        /// </summary>
        private int _currentProgressDrive;
        /// <summary>
        /// While true, StartBackupSize returns at once and listView_ItemChecked skips starting a
        /// pass.
        /// </summary>
        private bool _supressSizeStart;
        private int _selectedItems;
        /// <summary>
        /// Carries the folder edit dialog's ShowFiles choice from one folder edit to the next.
        /// </summary>
        private bool _showFolderEditFiles;
        #endregion Constants and fields

        #region Public Events

        /// <summary>
        /// Raised by the SelectedItems setter on every assignment, even when the count is
        /// unchanged.
        /// </summary>
        [Category("Behavior")]
        [Description("Occurs when the number of selected backup items changes")]
        public event SelectedItemCountChangedEventHandler SelectedItemCountChanged;
        #endregion Public Events

        #region User constructor and methods section.

        /// <summary>
        /// Builds only the designer controls; columns, sorter and items are set up in
        /// BackupSetControl_Load.
        /// </summary>
        public BackupSetControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets suppression before cancelling so nothing that runs afterwards starts a new pass;
        /// only the select all and select none handlers set the flag back to false.
        /// </summary>
        public void CancelSizeThread()
        {
            _supressSizeStart = true;
            CancelBackupSize();
        }

        /// <summary>
        /// Rebuilds every row from the manager, which also restarts the size pass if sizes are
        /// shown.
        /// </summary>
        public void RefreshItems()
        {
            AddItemsToListView();
        }

        // Property to get count of selected backup items.
        public int SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            private set
            {
                // The new count is stored before the event fires, so handlers that read
                // SelectedItems see it.
                _selectedItems = value;
                if (SelectedItemCountChanged != null)
                {
                    SelectedItemCountChanged((BackupSetControl)this, new BackupSetSelectedItemCountEventArgs(_selectedItems));
                }
            }
        }

        /// <summary>
        /// Counts checked rows and assigns through the setter so SelectedItemCountChanged fires.
        /// </summary>
        private void UpdateSelectedItems()
        {
            int selectedItems = 0;

            foreach (ListViewItem item in this.listView.Items)
            {
                if (item.Checked)
                {
                    selectedItems++;
                }
            }

            SelectedItems = selectedItems;
        }

        /// <summary>
        /// Rebuilds the list from scratch: the image list is cleared too, so the three header
        /// arrows are re-added first and each item icon is added again under its Id key.
        /// </summary>
        private void AddItemsToListView()
        {
            this.listView.Items.Clear();
            this.smallImageList.Images.Clear();
            this.smallImageList.Images.Add(HeaderUpKey, Properties.Resources.header_ascending);
            this.smallImageList.Images.Add(HeaderDownKey, Properties.Resources.header_descending);
            this.smallImageList.Images.Add(HeaderNoneKey, Properties.Resources.HeaderNone);
            
            // BeginUpdate and EndUpdate keep the list from redrawing once per added row.
            this.listView.BeginUpdate();

            List<BackupItem> backupItems = UserSettings.Settings.BackupItemManager.GetBackupItems();

            foreach (BackupItem item in backupItems)
            {
                this.AddBackupItemToListView(item);
            }

            this.listView.EndUpdate();
            // Clearing selection after EndUpdate leaves the rebuilt list with no selected rows.
            this.listView.SelectedIndices.Clear();
            this.UpdateSelectedItems();
            // Any rebuild may change the backup set, so sizes are recomputed; this is a no-op
            // while the size link is still visible.
            this.StartBackupSize();
        }

        /// <summary>
        /// Adds one row for a backup item without touching the manager; the caller has already
        /// stored the item there.
        /// </summary>
        private void AddBackupItemToListView(BackupItem backupItem)
        {
            ListViewItem item = new ListViewItem(backupItem.Name);
            // Tag holds the uint Id, which every handler casts back to look the item up in the
            // manager.
            item.Tag = backupItem.Id;
            // The Id string as Name lets CompleteBackupSize find the row with Items[key]; the same
            // string is the image key for the item's icon.
            item.Name = backupItem.Id.ToString(CultureInfo.InvariantCulture);
            this.smallImageList.Images.Add(backupItem.Id.ToString(CultureInfo.InvariantCulture), backupItem.SmallIcon);
            item.ImageKey = backupItem.Id.ToString(CultureInfo.InvariantCulture);
            // Sub-item 1 is the size column that listView_ItemChecked and CompleteBackupSize
            // rewrite; it is formatted with 0 decimals.
            item.SubItems.Add(CyveNix.MiscHelper.GetSizeString(backupItem.Size, 0));
            item.SubItems.Add(backupItem.Description);
            item.SubItems.Add(backupItem.GetDriveListDisplayString());
            // Checked is set before the row is added to the list view.
            item.Checked = backupItem.Selected;

            this.listView.Items.Add(item);
        }

        /// <summary>
        /// Opens the editor for the item's type, and reloads the list when the edit is accepted. An
        /// unknown id, or any type other than File, Folder or TypeList, does nothing.
        /// </summary>
        private void EditItemByID(uint id)
        {
            BackupItem backupItem = UserSettings.Settings.BackupItemManager.GetBackupItem(id);

            if (backupItem != null)
            {
                switch (backupItem.Type)
                {
                    case BackupItemType.File:
                        // File items have no edit dialog; this asks a yes/no question, and Yes
                        // removes the item and rebuilds the list.
                        DialogResult result = ZalmeliaMessageBox.Show(
                                this,
                                Properties.Resources.BackupSetControl_EditFileMBTitle, 
                                string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_EditFileMBMessage, backupItem.Name),
                                ZalmeliaMessageBoxButtons.YesNo,
                                ZalmeliaMessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            RemoveItemByID(backupItem.Id);
                            AddItemsToListView();
                        }
                        break;
                    case BackupItemType.Folder:
                        DelegateFilesystemFilesystem filesystem = new DelegateFilesystemFilesystem();
                        using (BackupFolderEditDialog dialog = new BackupFolderEditDialog(backupItem, filesystem.Delegates))
                        {
                            dialog.ShowFiles = _showFolderEditFiles;

                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                // An accepted folder edit also checks the item.
                                backupItem.Selected = true;
                                AddItemsToListView();
                            }
                            // Kept whether the dialog was accepted or cancelled.
                            _showFolderEditFiles = dialog.ShowFiles;
                        }
                        break;
                    case BackupItemType.TypeList:
                        using (BackupTypeListEditDialog dialog = new BackupTypeListEditDialog(backupItem))
                        {
                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                AddItemsToListView();
                            }
                        }
                        break;
                    default:
                        // do nothing;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the item only from the manager; every caller then rebuilds the list with
        /// AddItemsToListView.
        /// </summary>
        private static void RemoveItemByID(uint id)
        {
            UserSettings.Settings.BackupItemManager.RemoveBackupItem(id);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "Logging statement")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Generic UI function with multiple underlying libraries")]
        private void SortColumn(int column)
        {
            try
            {
                this._listViewSorter.SortColumnKey = this.listView.Columns[column].Name;

                for (int i = 0; i < this.listView.Columns.Count; i++)
                {
                    if (i == column)
                    {
                        if (SortOrder.Ascending == this._listViewSorter.CurrentSortOrder)
                        {
                            this.listView.Columns[i].ImageKey = HeaderUpKey;
                        }
                        else
                        {
                            this.listView.Columns[i].ImageKey = HeaderDownKey;
                        }
                    }
                    else
                    {
                        this.listView.Columns[i].ImageKey = HeaderNoneKey;
                    }
                }

                this.listView.Sort();
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "SortColumn failed", e);
            }
        }

        /// <summary>
        /// Adds a single file as a checked File item, named by its file name, after the drive
        /// check. The row is appended directly without a full rebuild.
        /// </summary>
        private void DoAddFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.Filter = Properties.Resources.AllFilesFilter;
            dialog.Multiselect = false;
            dialog.ShowReadOnly = false;
            dialog.Title = Properties.Resources.BackupSetControl_OpenFileDialogTitle;

            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                // Files on drives that IsDriveBackupTarget rejects get only a warning naming the
                // path root; nothing is added.
                if (UserSettings.IsDriveBackupTarget(dialog.FileName) == true)
                {
                    BackupItem item = new BackupItem(UserSettings.Settings.BackupItemManager.GetNextUserId(),
                        BackupItemType.File, null, Path.GetFileName(dialog.FileName), null, true);
                    item.SetFilePath(dialog.FileName);

                    UserSettings.Settings.BackupItemManager.AddBackupItem(item);
                    this.AddBackupItemToListView(item);
                    UpdateSelectedItems();

                    StartBackupSize();
                }
                else
                {
                    ZalmeliaMessageBox.Show(
                        this,
                        Properties.Resources.BackupSetControl_DriveNotSupportedMBTitle,
                        string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_DriveNotSupportedMBMessage, Path.GetPathRoot(dialog.FileName)),
                        ZalmeliaMessageBoxButtons.Ok,
                        ZalmeliaMessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Adds a folder as a checked Folder item backed by a new LCF that includes the chosen
        /// path. The same drive check and warning are used as for files.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "Logging statement")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Invalid user selection")]
        private void DoAddFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Properties.Resources.BackupSetControl_OpenFolderDescription;
                dialog.RootFolder = Environment.SpecialFolder.Desktop;
                dialog.ShowNewFolderButton = false;

                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    if (UserSettings.IsDriveBackupTarget(dialog.SelectedPath) == true)
                    {
                        // See if folder can be accessed.
                        try
                        {
                            // Listing the folder's files is a probe only; if it throws, the error
                            // is logged and the user chooses whether to add the folder anyway, and
                            // No leaves without adding.
                            DirectoryInfo testInfo = new DirectoryInfo(dialog.SelectedPath);
                            testInfo.GetFiles();
                        }
                        catch (Exception ex)
                        {
                            DiagHelper.LogException(DiagSeverity.Error, "Error trying to access folder in DoAddFolder", ex);

                            if (DialogResult.Yes != ZalmeliaMessageBox.Show(
                                    this,
                                    Properties.Resources.BackupSetControl_FolderAccessErrorMBTitle,
                                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_FolderAccessErrorMBMessage, dialog.SelectedPath, ex.Message),
                                    ZalmeliaMessageBoxButtons.YesNo,
                                    ZalmeliaMessageBoxIcon.Question))
                            {
                                return;
                            }
                        }

                        // Create the BackupItem.
                        BackupItem item = new BackupItem(UserSettings.Settings.BackupItemManager.GetNextUserId(),
                            BackupItemType.Folder, null, MiscHelper.GetPathName(dialog.SelectedPath), null, true);

                        // Add the folder to a new LCF file.
                        LocalCtrl.LocalCtrlFile lcf = new LocalCtrl.LocalCtrlFile(item.Id);
                        // The LCF is created with the new item's Id and the folder path is
                        // included in it before it is attached with SetFolderLcf.
                        lcf.IncludePath(dialog.SelectedPath, true, true);
                        item.SetFolderLcf(dialog.SelectedPath, lcf);

                        UserSettings.Settings.BackupItemManager.AddBackupItem(item);
                        this.AddBackupItemToListView(item);
                        UpdateSelectedItems();

                        StartBackupSize();
                    }
                    else
                    {
                        ZalmeliaMessageBox.Show(
                            this,
                            Properties.Resources.BackupSetControl_DriveNotSupportedMBTitle,
                            string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_DriveNotSupportedMBMessage, Path.GetPathRoot(dialog.SelectedPath)),
                            ZalmeliaMessageBoxButtons.Ok,
                            ZalmeliaMessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unchecked TypeList item with the default fileset name and hands it to the edit
        /// dialog.
        /// </summary>
        private void DoAddTypeList()
        {
            BackupItem item = new BackupItem(UserSettings.Settings.BackupItemManager.GetNextUserId(),
                BackupItemType.TypeList, null, Properties.Resources.BackupSetControl_NewFilesetName, null, false);

            using (BackupTypeListEditDialog dialog = new BackupTypeListEditDialog(item))
            {
                // Cancel discards the item; it reaches the manager and the list only on OK.
                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    // Add the item to the user settings only if OK pressed.
                    UserSettings.Settings.BackupItemManager.AddBackupItem(item);
                    this.AddBackupItemToListView(item);
                    UpdateSelectedItems();

                    StartBackupSize();
                }
            }
        }

        /// <summary>
        /// Starts a fresh size pass, cancelling any pass still running. It returns at once while
        /// the size link is visible or starts are suppressed.
        /// </summary>
        private void StartBackupSize()
        {
            if (this.linkShowSize.Visible || _supressSizeStart)
            {
                return;
            }

            CancelBackupSize();

            // The label shows the pending text until CompleteBackupSize replaces it with the
            // total.
            this.labelSize.Text = Properties.Resources.BackupSetControl_TotalSizePending;

            _sizeSerialQueue = new Queue<string>();

            // The temporary LCF groups are freed and rebuilt from the current backup items, then
            // the items are saved; CompleteBackupSize reloads what is saved here.
            UserSettings.Settings.FreeTempLcfManager();
            UserSettings.Settings.BackupItemManager.ConfigureLCFAndIndexes(UserSettings.Settings.TempLCFManager, null);
            UserSettings.Settings.Save(PersistItems.BackupItems);

            StringCollection serialKeys = UserSettings.Settings.TempLCFManager.GetNonEmptySerialList();

            foreach (string serialNumber in serialKeys)
            {
                _sizeSerialQueue.Enqueue(serialNumber);
            }

            // With no non-empty serial the bar stays hidden, but the timer still starts: the first
            // tick finds the queue empty and completes at once, which updates the label and sizes.
            if (_sizeSerialQueue.Count > 0)
            {
                _currentProgressDrive = -1;
                progressBar.Minimum = 0;
                // Two serials give Maximum 200; the value starts at 1, the same floor
                // BkupTask_ProgressDelegate clamps to.
                progressBar.Maximum = ProgressDrivePercent * _sizeSerialQueue.Count;
                progressBar.Value = 1;
                progressBar.Visible = true;
            }
            // The designer sets the interval to 250 ms, so each tick reaps a finished task and
            // starts the next one.
            this.timer.Start();
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops", Justification = "Logging debug enum display")]
        private void CancelBackupSize()
        {
            try
            {
                if (_localTaskThread != null)
                {
                    // The timer stops and the queue empties before the task is told to stop, so no
                    // tick can start the next serial meanwhile.
                    this.timer.Stop();
                    if (_sizeSerialQueue != null)
                    {
                        _sizeSerialQueue.Clear();
                    }

                    if (_localTaskZalmeliaThread != null)
                    {
                        _localTaskZalmeliaThread.Stop(true);
                    }

                    int elapsedMS = 0;

                    // Loops until the Stopped flag is set, pumping messages so queued progress
                    // updates and the UI keep running. Each round joins for the wait setting and
                    // adds it to the elapsed count, so a wait of 100 ms and a timeout of 1000 ms
                    // gives at most ten rounds. After that the thread is logged as not cancelled
                    // and dropped.
                    while ((_localTaskThread.ThreadState & System.Threading.ThreadState.Stopped) != System.Threading.ThreadState.Stopped)
                    {
                        Application.DoEvents();

                        _localTaskThread.Join(Properties.Settings.Default.DefaultThreadExitWaitMS);
                        elapsedMS += Properties.Settings.Default.DefaultThreadExitWaitMS;

                        if (elapsedMS >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                        {
                            DiagHelper.LogMessage(DiagSeverity.Warning, string.Format(CultureInfo.InvariantCulture, "Failed to cancel {0} (Thread State: {1}, Zalmelia Thread State: {2})", _localTaskThread.Name, _localTaskThread.ThreadState, _localTaskZalmeliaThread.GetState()));
                            break;
                        }
                    }

                    DiagHelper.LogThreadEnd(_localTaskThread);
                    _localTaskThread = null;
                    _localTaskZalmeliaThread = null;
                }
            }
            catch (Exception ex)
            {
                // On any error the references are still cleared, so the next StartBackupSize does
                // not try to cancel the same thread again.
                DiagHelper.LogException(DiagSeverity.Warning, "CancelBackupSize Failed", ex);
                _localTaskZalmeliaThread = null;
                _localTaskThread = null;
            }
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops", Justification = "Logging debug enum display")]
        private void CompleteBackupSize()
        {
            try
            {
                this.progressBar.Value = this.progressBar.Maximum;
                Application.DoEvents();
                // The items saved by StartBackupSize are read back before their sizes are written.
                UserSettings.Settings.Reload(PersistItems.BackupItems);
                StringCollection serialList = UserSettings.Settings.TempLCFManager.GetNonEmptySerialList();

                foreach (ListViewItem listViewItem in this.listView.Items)
                {
                    BackupItem backupItem = UserSettings.Settings.BackupItemManager.GetBackupItem((uint)listViewItem.Tag);

                    // Unchecked rows keep the size text listView_ItemChecked last wrote.
                    if (backupItem.Selected == true)
                    {
                        backupItem.Size = 0;

                        foreach (string serialNumber in serialList)
                        {
                            if (UserSettings.Settings.TempLCFManager.GetGroupForSerial(serialNumber).IsLcfPresent(backupItem.Id))
                            {
                                // An item in serial A's group with 10 MB and in serial B's with 5
                                // MB ends with Size 15 MB.
                                backupItem.Size += UserSettings.Settings.TempLCFManager.GetGroupForSerial(serialNumber).GetLcf(backupItem.Id).SizeToBackup;
                            }
                        }
                        this.listView.Items[backupItem.Id.ToString(CultureInfo.InvariantCulture)].SubItems[1].Text = CyveNix.MiscHelper.GetSizeString(backupItem.Size, 0);
                        Application.DoEvents();
                    }
                }

                // Per-serial sizes are cleared, then each serial gets the sum of all its LCFs,
                // which feeds GetTotalBackupSize shown with 2 decimals.
                UserSettings.Settings.BackupItemManager.ClearBackupSizes();

                foreach (string serialNumber in serialList)
                {
                    SortedList<uint, LocalCtrl.LocalCtrlFile> lcfList = UserSettings.Settings.TempLCFManager.GetGroupForSerial(serialNumber).LcfList;

                    long totalSize = 0;

                    foreach (LocalCtrl.LocalCtrlFile lcf in lcfList.Values)
                    {
                        totalSize += lcf.SizeToBackup;
                    }
                    UserSettings.Settings.BackupItemManager.SetBackupSizeForSerial(serialNumber, totalSize);
                }

                this.labelSize.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_TotalSize, CyveNix.MiscHelper.GetSizeString(UserSettings.Settings.BackupItemManager.GetTotalBackupSize(), 2));
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "CompleteBackupSize Failed", ex);
            }
            finally
            {
                // Reset whether or not sizing succeeded, so the next StartBackupSize sees no
                // running pass; hiding the bar has its own catch so nothing escapes the finally.
                _sizeSerialQueue = null;
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
                _currentProgressDrive = -1;
                try
                {
                    this.progressBar.Visible = false;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Called from the task thread with the current serial's percent; the value is offset into
        /// that serial's band and clamped to [1, Maximum] on the UI thread. For drive 1 at 40% it
        /// sets 140.
        /// </summary>
        private void BkupTask_ProgressDelegate(uint percentComplete)
        {
            int progress = ProgressDrivePercent * _currentProgressDrive + (int)percentComplete;
            this.progressBar.BeginInvoke(new MethodInvoker(() =>
            {
                if (progress < 1)
                {
                    progress = 1;
                }

                if (progress > this.progressBar.Maximum)
                {
                    progress = this.progressBar.Maximum;
                }

                this.progressBar.Value = progress;
            }));
        }

        /// <summary>
        /// Skipped in the designer. Otherwise it sizes the image list to the shell's small icon for
        /// *.txt, sets tooltips, installs the sorter, adds the four keyed columns and loads the
        /// items.
        /// </summary>
        private void BackupSetControl_Load(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                // Setup icons and tool tips.
                Icon icon = Win32Helper.GetSmallIcon("*.txt");
                this.smallImageList.ImageSize = new Size(icon.Width, icon.Height);
                this.toolTipBackupSetControl.SetToolTip(this.buttonAddFile, Properties.Resources.BackupSetControl_ToolTipAddFile);
                this.toolTipBackupSetControl.SetToolTip(this.buttonAddFolder, Properties.Resources.BackupSetControl_ToolTipAddFolder);
                this.toolTipBackupSetControl.SetToolTip(this.linkShowSize, Properties.Resources.BackupSetControl_ToolTipShowSize);

                // Create the sorter.
                this._listViewSorter = new ListViewSorter("Default", SortOrder.Ascending);
                this.listView.ListViewItemSorter = this._listViewSorter;

                // Setup the columns.
                this.listView.Columns.Add(ColumnItemKey, Properties.Resources.BackupSetControl_ColumnItem);
                this.listView.Columns.Add(ColumnSizeKey, Properties.Resources.BackupSetControl_ColumnSize);
                this.listView.Columns.Add(ColumnDescriptionKey, Properties.Resources.BackupSetControl_ColumnDescription);
                this.listView.Columns.Add(ColumnDrivesKey, Properties.Resources.BackupSetControl_ColumnDrives);
                this.listView.Columns[ColumnSizeKey].TextAlign = HorizontalAlignment.Right;
                this.AddItemsToListView();


                // Setup the column sizes.
                this.listView.Columns[ColumnItemKey].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                this.listView.Columns[ColumnSizeKey].Width = ColumnSizeSize;
                this.listView.Columns[ColumnDescriptionKey].Width = ColumnDescriptionSize;
                this.listView.Columns[ColumnDrivesKey].Width = ColumnDrivesSize;
                // The size column ends at width 0, hidden together with labelSize until the size
                // link is clicked.
                this.listView.Columns[ColumnSizeKey].Width = 0;

                this.progressBar.Visible = false;
                this.labelSize.Visible = false;
                this.labelSize.Text = string.Empty;
            }
        }

        private void buttonAddFolder_Click(object sender, EventArgs e)
        {
            DoAddFolder();
        }

        private void buttonAddFile_Click(object sender, EventArgs e)
        {
            DoAddFile();
        }

        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            SortColumn(e.Column);
        }

        /// <summary>
        /// Edits only when exactly one row is selected, and always sets Cancel on the list view's
        /// event args.
        /// </summary>
        private void listView_ZalmeliaDoubleClick(object sender, CancelEventArgs e)
        {
            if (this.listView.SelectedItems.Count == 1)
            {
                EditItemByID((uint)this.listView.SelectedItems[0].Tag);
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Edit and Delete, with their separator, appear only when the last right-click hit a row
        /// and no more than one row is selected; their text includes that item's name.
        /// </summary>
        private void contextMenuListView_Opening(object sender, CancelEventArgs e)
        {
            if (!_contextMenuBackupItemCurrent || this.listView.SelectedItems.Count > 1)
            {
                this.editToolStripMenuItem.Visible = false;
                this.deleteToolStripMenuItem.Visible = false;
                this.sep1toolStripMenuItem.Visible = false;
            }
            else
            {
                this.editToolStripMenuItem.Visible = true;
                this.deleteToolStripMenuItem.Visible = true;
                this.sep1toolStripMenuItem.Visible = true;

                this.editToolStripMenuItem.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_EditMenuTemplate, this._contextMenuBackupItem.Name);
                this.deleteToolStripMenuItem.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupSetControl_DeleteMenuTemplate, this._contextMenuBackupItem.Name);
            }
        }

        private void contextMenuListView_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Cleared on close so a later menu opened without a right-click on a row hides the
            // item commands.
            _contextMenuBackupItemCurrent = false;
        }
            
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._contextMenuBackupItem != null)
            {
                EditItemByID(_contextMenuBackupItem.Id);
            }
        }
        
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Deletes only the right-clicked item, not every selected row, then rebuilds the list.
            if (this._contextMenuBackupItem != null)
            {
                RemoveItemByID(this._contextMenuBackupItem.Id);
                this.AddItemsToListView();
            }
        }

        private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAddFolder();
        }

        private void addFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAddFile();
        }

        private void addFilesetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAddTypeList();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Suppression stops each row's ItemChecked handler from restarting a pass; a single
            // pass starts once every row has been changed.
            _supressSizeStart = true;
            foreach (ListViewItem item in this.listView.Items)
            {
                item.Checked = true;
            }
            _supressSizeStart = false;
            StartBackupSize();
        }

        private void selectNoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _supressSizeStart = true;
            foreach (ListViewItem item in this.listView.Items)
            {
                item.Checked = false;
            }
            _supressSizeStart = false;
            StartBackupSize();
        }

        private void restoreDefaultItemsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Resets the manager's items, then rebuilds the list, which also restarts sizing.
            UserSettings.Settings.BackupItemManager.RestoreDefaultItems();
            AddItemsToListView();
        }

        /// <summary>
        /// Records which item a right-click hit before the context menu's Opening handler runs.
        /// </summary>
        private void listView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ListViewHitTestInfo hitInfo = this.listView.HitTest(e.Location);

                if (hitInfo.Item == null)
                {
                    _contextMenuBackupItem = null;
                    _contextMenuBackupItemCurrent = false;
                }
                else
                {
                    _contextMenuBackupItem = UserSettings.Settings.BackupItemManager.GetBackupItem((uint)hitInfo.Item.Tag);
                    _contextMenuBackupItemCurrent = true;
                }
            }
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops", Justification = "Logging debug enum display")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "AddCheck")]
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            bool keyHandled = false;

            switch (e.KeyCode)
            {
                case Keys.Enter:
                    if (this.listView.SelectedItems.Count == 1)
                    {
                        EditItemByID((uint)this.listView.SelectedItems[0].Tag);
                        keyHandled = true;
                    }
                    break;

                case Keys.Back:
                case Keys.Delete:
                    keyHandled = true;
                    // Only the manager is changed inside the loop, so SelectedItems is not
                    // modified while it is enumerated; the list is rebuilt afterwards, even when
                    // nothing was selected.
                    foreach (ListViewItem item in this.listView.SelectedItems)
                    {
                        RemoveItemByID((uint)item.Tag);
                    }
                    AddItemsToListView();
                    break;

                case Keys.A:
                    if (e.Control)
                    {
                        try
                        {
                            keyHandled = true;
                            for (int i = 0; i < this.listView.Items.Count; i++)
                            {
                                // Errors while adding indices are ignored, leaving whatever was
                                // selected so far.
                                this.listView.SelectedIndices.Add(i);
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                    break;

                default:
                    // do nothing
                    break;
            }

            e.Handled = keyHandled;
        }

        /// <summary>
        /// Copies the row's check state to the backup item and sets its Size to -1, which the size
        /// column then shows until the next pass fills it.
        /// </summary>
        private void listView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            BackupItem item = UserSettings.Settings.BackupItemManager.GetBackupItem((uint)e.Item.Tag);
            item.Selected = e.Item.Checked;
            item.Size = -1;
            e.Item.SubItems[1].Text = CyveNix.MiscHelper.GetSizeString(item.Size, 0);

            // The selected item might get automatically selected when checking
            // so clear selection. OK to leave singly selected item selected.
            if (this.listView.SelectedItems.Count < 2)
            {
                // Clears selection and selects just the changed row unless two or more rows are
                // selected.
                this.listView.SelectedItems.Clear();
                e.Item.Selected = true;
            }

            this.UpdateSelectedItems();

            // listView selects all items when it gets control
            // Trap that and keep focus without selection change.
            if (this.ActiveControl != this.listView)
            {
                this.ActiveControl = this.listView;
            }

            // Skipped during select all or none, which start one pass themselves.
            if (!_supressSizeStart)
            {
                this.StartBackupSize();
            }
        }

        /// <summary>
        /// Reveals the size column and label and hides the link, so StartBackupSize is no longer
        /// blocked by the link check.
        /// </summary>
        private void linkShowSize_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.linkShowSize.Visible = false;
            this.labelSize.Visible = true;
            this.listView.Columns[ColumnSizeKey].Width = ColumnSizeSize;
            this.StartBackupSize();
        }
        #endregion User constructor and methods section.

        #region ListViewSorter support

        /// <summary>
        /// Orders rows by the backup items their Tags point to, not by the row text. Item sorts by
        /// Name and Description by Description; any other key, including Size, Drives and
        /// "Default", sorts by Type in reverse and then Name.
        /// </summary>
        private class ListViewSorter : IComparer
        {
            private string _sortColumnKey;
            private SortOrder _currentSortOrder;

            public ListViewSorter(string sortColumnKey, SortOrder currentSortOrder)
            {
                this.SortColumnKey = sortColumnKey;
                this.CurrentSortOrder = currentSortOrder;
            }

            public string SortColumnKey
            {
                get
                {
                    return this._sortColumnKey;
                }

                set
                {
                    // Repeating a key flips the order: setting "Item" twice gives Ascending then
                    // Descending. A new key always resets to Ascending.
                    if (this._sortColumnKey == value)
                    {
                        if (SortOrder.Ascending == this.CurrentSortOrder)
                        {
                            this.CurrentSortOrder = SortOrder.Descending;
                        }
                        else if (SortOrder.Descending == this.CurrentSortOrder)
                        {
                            this.CurrentSortOrder = SortOrder.Ascending;
                        }
                    }
                    else
                    {
                        this.CurrentSortOrder = SortOrder.Ascending;
                    }
                    this._sortColumnKey = value;
                }
            }

            public SortOrder CurrentSortOrder
            {
                get
                {
                    return this._currentSortOrder;
                }
                set
                {
                    this._currentSortOrder = value;
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "UI")]
            [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "Logging statement")]
            public int Compare(object x, object y)
            {
                int result = 0;

                try
                {
                    ListViewItem item1 = (ListViewItem)x;
                    ListViewItem item2 = (ListViewItem)y;
                    BackupItem backupItem1 = UserSettings.Settings.BackupItemManager.GetBackupItem((uint)item1.Tag);
                    BackupItem backupItem2 = UserSettings.Settings.BackupItemManager.GetBackupItem((uint)item2.Tag);

                    switch (this.SortColumnKey)
                    {
                        case ColumnItemKey:
                            result = backupItem1.Name.CompareTo(backupItem2.Name);
                            break;

                        case ColumnDescriptionKey:
                            result = backupItem1.Description.CompareTo(backupItem2.Description);
                            break;

                        default:
                            // Negated so higher Type values come first; ties fall back to Name.
                            result = -backupItem1.Type.CompareTo(backupItem2.Type);
                            if (result == 0)
                            {
                                result = backupItem1.Name.CompareTo(backupItem2.Name);
                            }
                            break;
                    }

                    // Descending negates whichever comparison was chosen.
                    if (this.CurrentSortOrder == SortOrder.Descending)
                    {
                        result = 0 - result;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure counts the pair as equal and is logged, so one bad row does not
                    // stop the sort.
                    result = 0;
                    DiagHelper.LogException(DiagSeverity.Error, "Compare failed", ex);
                }

                return result;
            }
        }
        #endregion ListViewSorter support
    
        /// <summary>
        /// Runs the queued serials one at a time, one task per serial on its own thread: while a
        /// task runs nothing happens; when it ends the next serial starts, and after the last one
        /// the pass completes.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // A thread without the Stopped flag is still running, so the tick waits; a finished
            // one is logged and dropped before the queue is checked.
            if (_localTaskThread != null)
            {
                if ((_localTaskThread.ThreadState & System.Threading.ThreadState.Stopped) != System.Threading.ThreadState.Stopped)
                {
                    return;
                }
                DiagHelper.LogThreadEnd(_localTaskThread);
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
            }
            // An empty or null queue ends the pass; the timer stops first so CompleteBackupSize
            // runs only once.
            if (_sizeSerialQueue == null || _sizeSerialQueue.Count == 0)
            {
                timer.Stop();
                CompleteBackupSize();
                return;
            }
            string serial = _sizeSerialQueue.Dequeue();
            // Incremented before the task starts, so the first serial reports progress in band 0.
            _currentProgressDrive++;
            // Size only: the task stores the sizes in the temporary LCF group, which CompleteBackupSize reads back.
            BackupTasks.BkupTask task = new BackupTasks.BkupTask(true, false, true, false,
                UserSettings.Settings.TempLCFManager.GetGroupPathForSerial(serial),
                UserSettings.Settings.NoCompressGroupPath,
                UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(serial),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(serial),
                UserSettings.Settings.ZalmeliaSecrets, false, null, null,
                new BackupTasks.BkupTask.ProgressDelegate(BkupTask_ProgressDelegate),
                UserSettings.Settings.XDeltaPath);
            // Kept so CancelBackupSize can call Stop on the running task.
            _localTaskZalmeliaThread = task;
            _localTaskThread = new System.Threading.Thread(new System.Threading.ThreadStart(task.Start));
            _localTaskThread.Name = "BackupSetControl.BkupTask";
            // A background thread does not keep the process alive if the application exits during
            // a pass.
            _localTaskThread.IsBackground = true;
            DiagHelper.LogThreadStart(_localTaskThread);
            _localTaskThread.Start();
        }
}
}
