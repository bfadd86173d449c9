using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using LocalCtrl;

using CyveNix;
using ElvaTor;

namespace WelteLix
{
    public partial class RWFilesPage : ZalmeliaBaseWizardPage
    {
        #region Construction

        public RWFilesPage()
        {
            InitializeComponent();

            // set fonts
            labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

            // do local init
            _restoreItemDictionary = new Dictionary<uint, RestoreItem>();
            _firstActivation = true;
        }

        #endregion // Construction

        #region Destruction

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion // Destruction

        #region ZalmeliaBaseWizardPage Overrides

        public override void WizardClosing()
        {
            base.WizardClosing();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public override void PageActivated()
        {
            // init wizard buttons
            base.PageActivated();

            // Refresh either the local or remote BackupItems
            if (UserSettings.Settings.RestoreIsRemote)
            {
                // For a remote restore the remote index and that partner's id are used; -1 with
                // Primary means local.
                _backupPartnerId = UserSettings.Settings.RemoteRestorePartnerId;
                _backupIndexType = BackupIndexType.RemotePrimary;
            }
            else
            {
                _backupPartnerId = -1;
                _backupIndexType = BackupIndexType.Primary;
            }
            _supressSizeStart = false;

            // Only the first activation builds columns and loads items; later activations keep the
            // user's list unless the local/remote mode has changed.
            if (_firstActivation)
            {
                // do one time picklist loading
                _firstActivation = false;

                this.Cursor = Cursors.WaitCursor;

                // init list view
                InitListView();

                // load the backup list
                LoadRestoreItemsFromIndexes();

                this.Cursor = Cursors.Default;

                // handle local vs. remote restore
                _restoreIsRemote = UserSettings.Settings.RestoreIsRemote;

            }
            else if (_restoreIsRemote != UserSettings.Settings.RestoreIsRemote)
            {
                // handle remote <--> local change
                _restoreIsRemote = UserSettings.Settings.RestoreIsRemote;

                // do complete reload
                LoadRestoreItemsFromIndexes();
            }
            else
            {
                // coming back to page, refresh view (user may have changed default options on options pages)
                AddRestoreItemsToListView();
            }

            UpdatePageState();
        }

        // Begin IZalmeliaWizardEvents

        public override Boolean AllowBackNavigation()
        {
            // guarantee the sequence
            ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;
            // Set before cancelling so nothing restarts the size calculation while the page is
            // being left.
            _supressSizeStart = true;
            CancelRestoreSize();
            ButtonStates = WizardButtonStates.None;
            return true;
        }

        public override Boolean AllowNextNavigation()
        {
            // guarantee the sequence
            ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;
            _supressSizeStart = true;
            CancelRestoreSize();

            // update the restore groups in the shared settings to match the list
            ConfigureRestoreGroups();
            ButtonStates = WizardButtonStates.None;
            return true;
        }

        // End IZalmeliaWizardEvents

        #endregion // ZalmeliaBaseWizardPage Overrides

        #region Constants

        internal const string BOSizeArgNameDefault = "Default";

        // names of column headers in the item list view - used to find columns
        internal const string ColumnItemKey = "Item";
        internal const string ColumnDescriptionKey = "Description";
        internal const string ColumnDefaultSortKey = "DefaultSort";

        // keys for images embedded in strp small list
        internal const string HeaderUpKey = "HeaderUp";
        internal const string HeaderDownKey = "HeaderDown";
        internal const string HeaderNoneKey = "HeaderNone";

        // pixel size of each column - if the contents are larger, windows will expand
        internal const Int32 ColumnDescriptionSize = 260;
        internal const Int32 ColumnItemSize = 180;

        // constants used to convert a value for each restored drive  in the range tnof PROGRESS_DRIVE_PERCENT .. PROGRESS_DRIVE_PERCENT+1
        // into a number in the range 0..progressBar.Maximum
        private const Int32 ProgressDrivePercent = 100;



        #endregion // Constants

        #region Data members

        private Boolean _firstActivation;

        // this list drives what the list view displays
        // strings are used as keys to ensure uniqueness when coming from option dropdowns
        // RestoreItemType limits itemnames the user to pick items we know about
        // see RestoreItem class for description of all associated types of associated data
        private Dictionary<UInt32, RestoreItem> _restoreItemDictionary;

        // sorter for the list view columns
        private ListViewSorter _listViewSorter;

        // data for execution args when doing archive size calcs - all must be serialized for thread entry rules
        // set from user action or the default option
        private Boolean _contextMenuRestoreItemCurrent;
        private RestoreItem _contextMenuRestoreItem;
        private UInt32 _nextUniqueId;
        private Int32 _backupPartnerId;
        private BackupIndexType _backupIndexType;
        private Queue<String> _sizeSerialQueue;
        private System.Threading.Thread _localTaskThread;
        private IZalmeliaThread _localTaskZalmeliaThread;
        private Int32 _currentProgressDrive;
        private Boolean _supressSizeStart;
        private Boolean _restoreIsRemote;
        private Boolean _folderViewShowFiles;
        private Boolean _itemSelectShowDeletedFiles;

        #endregion // Data members

        #region Worker Methods

        /// <summary>
        /// Set up the list view columns, header images and sorter
        /// </summary>
        private void InitListView()
        {
            // add the columns, keyed so they can be found later
            listViewBOs.Columns.Add(ColumnItemKey, Properties.Resources.RWFilesPage_ColumnNameItem);
            listViewBOs.Columns.Add(ColumnDescriptionKey, Properties.Resources.RWFilesPage_ColumnNameDescription);

            // header images showing the sort direction
            smallImageList.Images.Add(HeaderUpKey, Properties.Resources.header_ascending);
            smallImageList.Images.Add(HeaderDownKey, Properties.Resources.header_descending);
            smallImageList.Images.Add(HeaderNoneKey, Properties.Resources.HeaderNone);

            // column widths
            listViewBOs.Columns[ColumnItemKey].Width = ColumnItemSize;
            listViewBOs.Columns[ColumnDescriptionKey].Width = ColumnDescriptionSize;

            // attach the sorter
            _listViewSorter = new ListViewSorter(ColumnDefaultSortKey, SortOrder.Ascending);
            listViewBOs.ListViewItemSorter = _listViewSorter;
        }

        /// <summary>
        /// Load the list of Restore openBackups from all known Indexes
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LoadRestoreItemsFromIndexes()
        {
            try
            {
                // reset all data
                _restoreItemDictionary.Clear();

                // load openBackups from indexes
                List<BackupItemId> indexIdList = UserSettings.Settings.BackupIndexManager.GetNonEmptyBIIDList(_backupIndexType, _backupPartnerId);
                BackupItemType biType;
                string name;
                string description;
                Bitmap bitmap;
                string path;
                string serial;
                foreach (BackupItemId id in indexIdList)
                {
                    // load the individual item
                    if (GetBIInfoFromIndex(id, out biType, out name, out description, out bitmap, out path, out serial))
                    {
                        // add the new item to the list
                        RestoreItemType type = RestoreItemType.Unknown;
                        switch (biType)
                        {
                            case BackupItemType.File:
                                type = RestoreItemType.File;
                                break;

                            case BackupItemType.Folder:
                                type = RestoreItemType.Folder;
                                break;

                            case BackupItemType.EffectiveBomb:
                                type = RestoreItemType.Unknown;
                                break;
                        }
                        // Index items start unchecked; files and folders the user adds start
                        // checked.
                        RestoreItem item = new RestoreItem((UInt32)id, GetNextRestoreItemId(), type, bitmap, name, description, false);

                        // get specific data into the item for file or folder actions
                        switch (biType)
                        {
                            case BackupItemType.File:
                                item.FilePath = path;
                                item.Serial = serial;
                                break;

                            case BackupItemType.Folder:
                                // Folder items carry their own control file built from the indexed
                                // path, so the restore groups can later be given a clone.
                                item.FolderLcf = new LocalCtrlFile((UInt32)id);
                                item.FolderLcf.IncludePath(path, true, true);
                                item.FolderPath = path;
                                item.Serial = serial;
                                break;

                            case BackupItemType.EffectiveBomb:
                                // no secondary data
                                break;
                        }

                        // add this item to the list view
                        _restoreItemDictionary.Add(item.UniqueId, item);
                    }
                }

                // put the newly populated item dictionary in the list view
                AddRestoreItemsToListView();
                listViewBOs.Sort();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so whatever items loaded before the failure
                // stay in the list.
                DiagHelper.LogException(DiagSeverity.Error, "Failed to populate Backup Object list for restore", ex);
                // continue, better to do as much as possible
            }
        }

        /// <summary>
        /// Refresh the list of Backup Objects to restore
        /// </summary>
        private void AddRestoreItemsToListView()
        {
            // The view is rebuilt entirely from the dictionary, so the dictionary is the only
            // source of truth and every row's Tag is its RestoreItem.
            listViewBOs.BeginUpdate();
            listViewBOs.Items.Clear();

            foreach (RestoreItem item in _restoreItemDictionary.Values)
            {
                AddRestoreItemToListView(item);
            }

            listViewBOs.SelectedItems.Clear();
            listViewBOs.EndUpdate();

            // A single size run follows the full rebuild; the per-item adds above hold it back.
            StartRestoreSize();
        }

        /// <summary>
        /// Add a RestoreItem to the list view
        /// </summary>
        private void AddRestoreItemToListView(RestoreItem item)
        {
            // The flag keeps StartRestoreSize from running on each added row. It is cleared at the
            // end of this method, which also undoes a suppression the caller set before calling
            // it.
            _supressSizeStart = true;

            // map the drives here - just prior to display
            switch (item.Type)
            {
                case RestoreItemType.File:
                case RestoreItemType.DeletedFile:
                    // The stored path keeps its drive letter only as a placeholder. Character 0 is
                    // replaced with the letter currently mapped for the item's Serial, so
                    // "X:\a.txt" shows as "E:\a.txt" when that serial is mapped to E.
                    item.FilePath = String.Format(CultureInfo.InvariantCulture, "{0}{1}", UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(item.Serial), item.FilePath.Substring(1));
                    item.Description = item.FilePath;
                    break;

                case RestoreItemType.Folder:
                case RestoreItemType.DeletedFolder:
                    item.FolderLcf.SetDrive(UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(item.Serial));
                    item.FolderPath = String.Format(CultureInfo.InvariantCulture, "{0}{1}", UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(item.Serial), item.FolderPath.Substring(1));
                    // Only a description that looks like a full drive path ("C:\...") is replaced
                    // with the remapped folder path; other descriptions are left as they are. The
                    // Length > 2 check keeps the index reads in range.
                    if (item.Description.Length > 2 && item.Description[1] == ':' && item.Description[2] == '\\')
                    {
                        // use the default logic to show full path - other types of description may be provided
                        item.Description = item.FolderPath;
                    }
                    break;
            }


            // create the item for the list view, use the unique id so that we can udpate
            ListViewItem lvi;
            // The unique id is the row key, so handlers can parse Name back into the dictionary
            // key and one image-list entry exists per item.
            string lvkey = item.UniqueId.ToString(CultureInfo.InvariantCulture);

            // use the unique data to describe each entry
            lvi = new ListViewItem(item.Name);
            lvi.Name = lvkey;
            lvi.Tag = item;

            // any display of the unique id will not be sorted correctly, so use the more meaningful file path
            lvi.SubItems.Add(item.Description);
            lvi.Checked = item.Selected;

            // if we have an icon, add it to the bitmap list and tell the item about it
            if (item.SmallIcon != null)
            {
                // The image key is the item's unique id, so each item adds at most one image;
                // rebuilding the list reuses what is already there.
                if (!smallImageList.Images.ContainsKey(lvkey))
                {
                    smallImageList.Images.Add(lvkey, item.SmallIcon);
                }
                lvi.ImageKey = lvkey;
            }

            // add the new item to the list
            listViewBOs.Items.Add(lvi);
            // Clearing the flag here also ends any suppression the caller set; a caller that needs
            // a later size run must start it itself.
            _supressSizeStart = false;
        }

        /// <summary>
        /// Get next available restore item id
        /// </summary>
        private UInt32 GetNextRestoreItemId()
        {
            // get the next available id
            _nextUniqueId++;
            while (_restoreItemDictionary.ContainsKey(_nextUniqueId))
            {
                _nextUniqueId++;
            }
            return _nextUniqueId;
        }

        private void EditItemByUniqueId(UInt32 uniqueId)
        {
            // find the selected item in the dictionary
            if (_restoreItemDictionary.ContainsKey(uniqueId))
            {
                // find the selected Restore Item
                RestoreItem item = _restoreItemDictionary[uniqueId];
                switch (item.Type)
                {
                    case RestoreItemType.Unknown:
                        // show the contents of the backup object in the browser
                        Cursor = Cursors.WaitCursor;
                        DelegateFilesystemBKIND objectFilesystem = new DelegateFilesystemBKIND((BackupItemId)item.Id, true);

                        using (ZalmeliaItemSelectDialog viewDialog = new ZalmeliaItemSelectDialog())
                        {
                            viewDialog.SetBOVisualizationMode(item.Name, item.Description);
                            viewDialog.Initialize(null, null, objectFilesystem.Delegates);

                            this.Cursor = Cursors.Default;
                            if (!viewDialog.IsDisposed)
                            {
                                viewDialog.ShowDialog(this);
                            }
                        }
                        break;

                    case RestoreItemType.File:
                    case RestoreItemType.DeletedFile:
                        RestoreFileEditDialog editFileDialog = new RestoreFileEditDialog(item);
                        try
                        {
                            // An OK result means the dialog has already updated the item, so it is
                            // checked and the list is rebuilt to show the new values.
                            if (editFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                            {
                                // below here, make sure we don't exit early - the dialog should only return OK when it has updated successfully
                                // a big part of that would be to ensure that the buttons are all in the proper state

                                // select the item and refresh the list view
                                item.Selected = true;
                                AddRestoreItemsToListView();
                            }
                        }
                        finally
                        {
                            if (editFileDialog != null) ((IDisposable)editFileDialog).Dispose();
                        }
                        break;

                    case RestoreItemType.Folder:
                    case RestoreItemType.DeletedFolder:
                        // start building the folder tree
                        Cursor = Cursors.WaitCursor;
                        DelegateFilesystemBKIND local = new DelegateFilesystemBKIND(true);

                        // create a dialog initialized with the selected item, do *not* bypass validation
                        BackupFolderEditDialog dlg = new BackupFolderEditDialog(item, local.Delegates);
                        try
                        {
                            dlg.ShowFiles = _folderViewShowFiles;

                            this.Cursor = Cursors.Default;

                            if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                            {
                                // below here, make sure we don't exit early - the dialog should only return OK when it has updated successfully
                                // a big part of that would be to ensure that the buttons are all in the proper state

                                // select the item and refresh the list view
                                item.Selected = true;
                                AddRestoreItemsToListView();
                            }

                            // save user preferences
                            _folderViewShowFiles = dlg.ShowFiles;
                        }
                        finally
                        {
                            if (dlg != null) ((IDisposable) dlg).Dispose();
                        }
                        break;
                }
            }
        }

        private void RemoveItemByUniqueId(UInt32 uniqueId)
        {
            // remove the selected item from the dictionary
            if (_restoreItemDictionary.ContainsKey(uniqueId))
            {
                // find the selected Restore Item
                _restoreItemDictionary.Remove(uniqueId);
                AddRestoreItemsToListView();
            }
        }

        private void DoAddFile()
        {
            this.Cursor = Cursors.WaitCursor;

            // start building the folder tree
            DelegateFilesystemBKIND local = new DelegateFilesystemBKIND(true);

            // do *not* bypass validation, dialog cannot be closed OK with out of range version choice
            using (ZalmeliaItemSelectDialog dlg = new ZalmeliaItemSelectDialog())
            {
                // show the option for deleted files in this case
                dlg.ShowDeleted = _itemSelectShowDeletedFiles;
                dlg.SetBrowseMode(false, Properties.Resources.RWFilesPage_ChooseFileDescription);
                dlg.Initialize(null, null, local.Delegates);

                this.Cursor = Cursors.Default;
                if (!dlg.IsDisposed && dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // add selected file to the dictionary with new id
                    RestoreItemType restoreType = RestoreItemType.File;
                    // A deleted selection is restored through the deleted group rather than the
                    // normal restore group.
                    if (dlg.SelectedItemIsDeleted)
                    {
                        restoreType = RestoreItemType.DeletedFile;
                    }
                    // Id 0 marks an item the user added, unlike index items, which carry their
                    // backup item id.
                    RestoreItem item = new RestoreItem((UInt32)0, GetNextRestoreItemId(), restoreType, null, MiscHelper.GetPathName(dlg.SelectedPath), dlg.SelectedPath, true);
                    item.FilePath = dlg.SelectedPath;
                    item.Version = dlg.SelectedVersion;
                    item.Serial = dlg.SelectedSerial;
                    _restoreItemDictionary.Add(item.UniqueId, item);

                    // refresh list view
                    AddRestoreItemToListView(item);
                    UpdatePageState();
                    StartRestoreSize();
                }

                // save user preferences
                _itemSelectShowDeletedFiles = dlg.ShowDeleted;
            }
        }

        private void DoAddFolder()
        {
            this.Cursor = Cursors.WaitCursor;

            // start building the folder tree
            DelegateFilesystemBKIND local = new DelegateFilesystemBKIND(true);

            // do *not* bypass validation, dialog cannot be closed OK with out of range version choice
            using (ZalmeliaItemSelectDialog dlg = new ZalmeliaItemSelectDialog())
            {
                dlg.SetBrowseMode(true, Properties.Resources.RWFilesPage_ChooseFolderDescription);
                dlg.Initialize(null, null, local.Delegates);

                Cursor = Cursors.Default;
                if (!dlg.IsDisposed && dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // add selected file to the dictionary with new id
                    RestoreItemType restoreType = RestoreItemType.Folder;
                    if (dlg.SelectedItemIsDeleted)
                    {
                        restoreType = RestoreItemType.DeletedFolder;
                    }
                    RestoreItem item = new RestoreItem((UInt32)0, GetNextRestoreItemId(), restoreType, null, MiscHelper.GetPathName(dlg.SelectedPath), dlg.SelectedPath, true);
                    item.FolderPath = dlg.SelectedPath;
                    item.Serial = dlg.SelectedSerial;
                    item.FolderLcf = new LocalCtrlFile((UInt32)0);
                    item.FolderLcf.IncludePath(dlg.SelectedPath, true, true);
                    _restoreItemDictionary.Add(item.UniqueId, item);

                    // refresh list view
                    AddRestoreItemToListView(item);
                    UpdatePageState();
                    StartRestoreSize();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool GetBIInfoFromIndex(BackupItemId id, out BackupItemType type, out String name, out String description, out Bitmap bitmap, out String path, out String serial)
        {
            bool success = false;
            name = String.Empty;
            description = String.Empty;
            bitmap = null;
            path = null;
            // These defaults are what callers see when nothing is found or an exception occurs,
            // and the method then returns false.
            type = BackupItemType.EffectiveBomb;
            serial = null;
            try
            {

                // get the list of known locations
                List<BackupIndexLocation> locList = UserSettings.Settings.BackupIndexManager.GetKnownLocations(_backupIndexType);

                // iterate them to find the drive/serial and use it to get the rest of the inf
                foreach (BackupIndexLocation loc in locList)
                {
                    // A partner id of -1 means a local restore and accepts every location;
                    // otherwise only the matching remote partner's locations are read.
                    if (-1 == _backupPartnerId || loc.BackupPartnerId == _backupPartnerId)
                    {
                        // this is the local or this specific remote
                        name = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(loc.Serial, _backupPartnerId, _backupIndexType, BackupIndexRegistryId.BackupItemSpecific, (UInt32)id, (UInt32)BackupItemRegField.Name);
                        // An empty name means this location has no entry for the id, so the search
                        // moves on; the first location with a name wins and supplies the serial.
                        if (name.Length > 0)
                        {
                            string strtype = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(loc.Serial, _backupPartnerId, _backupIndexType, BackupIndexRegistryId.BackupItemSpecific, (UInt32)id, (UInt32)BackupItemRegField.Type);
                            // The type is stored as a decimal string; a value that fails to parse
                            // lands in the catch and the item is skipped.
                            type = (BackupItemType)Convert.ToUInt32(strtype, CultureInfo.InvariantCulture);

                            description = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(loc.Serial, _backupPartnerId, _backupIndexType, BackupIndexRegistryId.BackupItemSpecific, (UInt32)id, (UInt32)BackupItemRegField.Description);
                            bitmap = UserSettings.Settings.BackupIndexManager.GetIndexRegistryBitmap(loc.Serial, _backupPartnerId, _backupIndexType, BackupIndexRegistryId.BackupItemSpecific, (UInt32)id, (UInt32)BackupItemRegField.Bitmap);

                            switch (type)
                            {
                                case BackupItemType.File:
                                case BackupItemType.Folder:
                                    path = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(loc.Serial, _backupPartnerId, _backupIndexType, BackupIndexRegistryId.BackupItemSpecific, (UInt32)id, (UInt32)BackupItemRegField.Selector);
                                    break;
                            }

                            // this is the one - return it
                            success = true;
                            serial = loc.Serial;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                DiagHelper.LogException(DiagSeverity.Warning, "GetBOInfoFromIndex failed", ex);
            }
            return success;
        }

        /// <summary>
        /// Next is enabled only while at least one row is checked.
        /// </summary>
        private void UpdatePageState()
        {
            // ensure state consistency when changing selections
            bool itemsSelected = false;
            foreach (ListViewItem lvi in listViewBOs.Items)
            {
                if (lvi.Checked)
                {
                    itemsSelected = true;
                    break;
                }
            }

            if (!itemsSelected)
            {
                ButtonStates = WizardButtonStates.NextDisabled;
            }
            else
            {
                ButtonStates = WizardButtonStates.None;
            }

            // Focus is kept on the list so keyboard shortcuts keep working.
            if (this.ActiveControl != this.listViewBOs)
            {
                this.ActiveControl = this.listViewBOs;
            }
        }



        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private void ConfigureRestoreGroups()
        {
            // we need to save RestoreItems by drive during next steps
            UserSettings.Settings.RestoreLCFManager.ClearAll();
            UserSettings.Settings.DeletedLCFManager.ClearAll();

            // get all locations that we may possibly need to use
            List<BackupIndexLocation> backupLocationList = UserSettings.Settings.BackupIndexManager.GetKnownLocations(_backupIndexType);

            // all selected RestoreItems can be reduced to restore drive groups
            // all deletes go by *source* drive - get the data from the item directly, don't need a drive context
            foreach (ListViewItem lvi in listViewBOs.Items)
            {
                RestoreItem item = (RestoreItem)lvi.Tag;
                if (item.Selected)
                {
                    switch (item.Type)
                    {
                        // A whole backup object is restored to the root of every mapped drive of
                        // this partner (or every drive for a local restore). Unmapped serials are
                        // skipped.
                        case RestoreItemType.Unknown:
                            // do explicit drive selection
                            foreach (BackupIndexLocation loc in backupLocationList)
                            {
                                if (-1 == _backupPartnerId || loc.BackupPartnerId == _backupPartnerId)
                                {
                                    if (UserSettings.Settings.RedirectorManager.IsSerialMapped(loc.Serial))
                                    {
                                        LocalCtrlFile lcf = new LocalCtrlFile(item.Id);
                                        lcf.IncludePath(String.Format(CultureInfo.InvariantCulture, @"{0}:\", UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(loc.Serial)), true, true);
                                        UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(loc.Serial).AddLcf(lcf);
                                    }
                                }
                            }
                            break;

                        case RestoreItemType.File:
                            // references selected file to current restore options
                            if (!UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(item.Serial).IsLcfPresent(item.Id))
                            {
                                UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(item.Serial).AddLcf(new LocalCtrlFile(item.Id));
                            }

                            // Does this need to be a versioned file?
                            if (item.Version > 0)
                            {
                                UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(item.Serial).AddToIncludedVersionedFileList(item.Id, item.FilePath, item.Version);
                            }
                            else
                            {
                                UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(item.Serial).AddToIncludedFileList(item.Id, item.FilePath);
                            }
                            break;

                        case RestoreItemType.DeletedFile:
                            // references selected file to current restore options
                            if (!UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(item.Serial).IsLcfPresent(item.Id))
                            {
                                UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(item.Serial).AddLcf(new LocalCtrlFile(item.Id));
                            }

                            // Does this need to be a versioned file?
                            if (item.Version > 0)
                            {
                                UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(item.Serial).AddToIncludedVersionedFileList(item.Id, item.FilePath, item.Version);
                            }
                            else
                            {
                                UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(item.Serial).AddToIncludedFileList(item.Id, item.FilePath);
                            }
                            break;

                        case RestoreItemType.Folder:
                            // references selected folder to current restore options
                            UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(item.Serial).AddLcf((LocalCtrlFile)item.FolderLcf.Clone());
                            break;

                        case RestoreItemType.DeletedFolder:
                            // references selected folder to current restore options
                            UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(item.Serial).AddLcf((LocalCtrlFile)item.FolderLcf.Clone());
                            break;
                    }
                }
            }

            // The groups are persisted here; CompleteRestoreSize reads them back with Reload.
            UserSettings.Settings.Save(PersistItems.SaveOnClose);
        }

        #endregion // Worker Methods

        #region Event Handlers

        private void listViewBOs_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePageState();
        }

        private void listViewBOs_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // update restore selection when item changes
            if (e.Item != null)
            {
                RestoreItem item = (RestoreItem)e.Item.Tag;
                item.Selected = e.Item.Checked;
            }
            // When fewer than two rows are selected, the checked row becomes the selection so the
            // highlight follows the check. With a larger selection it is left as it is.
            if (listViewBOs.SelectedItems.Count < 2)
            {
                listViewBOs.SelectedItems.Clear();
                e.Item.Selected = true;
            }

            UpdatePageState();
            StartRestoreSize();
        }

        private void listViewBOs_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // sort the list view by the selected column
            SortColumn(e.Column);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SortColumn(int column)
        {
            try
            {
                // set the sort column & type to clicked column
                _listViewSorter.SortColumnKey = listViewBOs.Columns[column].Name;

                // update the header image
                for (int i = 0; i < listViewBOs.Columns.Count; i++)
                {
                    if (i == column)
                    {
                        if (SortOrder.Ascending == _listViewSorter.CurrentSortOrder)
                        {
                            listViewBOs.Columns[i].ImageKey = HeaderUpKey;
                        }
                        else
                        {
                            listViewBOs.Columns[i].ImageKey = HeaderDownKey;
                        }
                    }
                    else
                    {
                        listViewBOs.Columns[i].ImageKey = HeaderNoneKey;
                    }
                }

                // resort with the new settings
                listViewBOs.Sort();
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "SortColumn failed", ex);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void listViewBOs_ZalmeliaDoubleClick(object sender, CancelEventArgs e)
        {
            // Only a single selected row can be edited; otherwise the double-click is cancelled.
            if (listViewBOs.SelectedItems.Count == 1)
            {
                try
                {
                    EditItemByUniqueId(Convert.ToUInt32(listViewBOs.SelectedItems[0].Name, CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "listViewBOs_ZalmeliaDoubleClick failed", ex);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        #endregion // Event Handlers

        private void buttonAddFolder_Click(object sender, EventArgs e)
        {
            DoAddFolder();
        }

        private void buttonAddFile_Click(object sender, EventArgs e)
        {
            DoAddFile();
        }

        #region Inner classes

        // Implements the manual sorting of items by columns.
        private class ListViewSorter : IComparer
        {
            private string _sortColumnKey;
            private SortOrder _currentSortOrder;

            public ListViewSorter(string sortColumnKey, SortOrder currentSortOrder)
            {
                SortColumnKey = sortColumnKey;
                CurrentSortOrder = currentSortOrder;
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
            [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
            public int Compare(Object x, Object y)
            {
                int compareResult = 0;
                try
                {
                    RestoreItem itemX = (RestoreItem)((ListViewItem)x).Tag;
                    RestoreItem itemY = (RestoreItem)((ListViewItem)y).Tag;

                    // Compare the two items
                    switch (SortColumnKey)
                    {
                        case ColumnDefaultSortKey:
                        case ColumnItemKey:
                            // Both the default key and the item column sort by Name; an unknown
                            // key compares as equal. Any exception is logged and the pair is
                            // treated as equal.
                            compareResult = itemX.Name.CompareTo(itemY.Name);
                            break;

                        case ColumnDescriptionKey:
                            compareResult = itemX.Description.CompareTo(itemY.Description);
                            break;

                        default:
                            break;
                    }

                    // Reverse the comparison order if items are in reverse order
                    if (CurrentSortOrder == SortOrder.Descending)
                    {
                        compareResult = -compareResult;
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "ListViewSorter.Compare failed", ex);
                }
                return compareResult;
            }

            public string SortColumnKey
            {
                get
                {
                    return _sortColumnKey;
                }
                set
                {
                    // Picking the same column again flips the direction; a new column always
                    // starts ascending.
                    if (_sortColumnKey == value)
                    {
                        if (SortOrder.Ascending == CurrentSortOrder)
                        {
                            CurrentSortOrder = SortOrder.Descending;
                        }
                        else if (SortOrder.Descending == CurrentSortOrder)
                        {
                            CurrentSortOrder = SortOrder.Ascending;
                        }
                    }
                    else
                    {
                        CurrentSortOrder = SortOrder.Ascending;
                    }
                    _sortColumnKey = value;
                }
            }

            public SortOrder CurrentSortOrder
            {
                get
                {
                    return _currentSortOrder;
                }
                set
                {
                    _currentSortOrder = value;
                }
            }
        }

        #endregion // Inner classes

        #region Task Management

        private void StartRestoreSize()
        {
            // this function is expected to be called while running in the UI thread

            // ensure state consistency
            if (linkShowSize.Visible || _supressSizeStart)
            {
                // user has to ask for file size calc, or caller has requested to supress it for now
                return;
            }
            // Any calculation already running is cancelled first, so only one size thread exists
            // at a time.
            CancelRestoreSize();
            labelRestoreSize.Text = Properties.Resources.RWFilesPage_TotalSizePending;

            // get a queue we can enqueue drive letters to
            _sizeSerialQueue = new Queue<String>();

            // configure the storage drive zone
            ConfigureRestoreGroups();

            // set fixed data
            StringCollection nonEmptySerials = UserSettings.Settings.RestoreLCFManager.GetNonEmptySerialList();
            StringCollection nonEmptyDeletedSerials = UserSettings.Settings.DeletedLCFManager.GetNonEmptySerialList();

            // build a non-duplicated list of serials
            foreach (string serial in nonEmptySerials)
            {
                _sizeSerialQueue.Enqueue(serial);
            }
            // A serial can appear in both the restore and deleted groups; it is queued only once
            // so every drive gets a single progress band.
            foreach (string deletedSerial in nonEmptyDeletedSerials)
            {
                if (!_sizeSerialQueue.Contains(deletedSerial))
                {
                    _sizeSerialQueue.Enqueue(deletedSerial);
                }
            }


            // set up the state the thread expects
            if (_sizeSerialQueue.Count > 0)
            {
                // -1 marks that no drive has been counted yet; progress reported at this value is
                // clamped up to 1.
                _currentProgressDrive = -1;
                progressBar.Minimum = 0;
                // One band of ProgressDrivePercent steps per queued serial, for example 2 serials
                // give a Maximum of 200; RestoreTask_ProgressDelegate maps each drive's percent
                // into its band.
                progressBar.Maximum = ProgressDrivePercent * _sizeSerialQueue.Count;
                // Starts at 1 rather than 0, matching the lower clamp in
                // RestoreTask_ProgressDelegate, which never sets a value below 1.
                progressBar.Value = 1;
                progressBar.Visible = true;
            }

            // run the timer - starts running the thread from the main thread
            timer.Start();
        }

        private void CompleteRestoreSize()
        {
            // make sure the progress bar is all the way complete
            progressBar.Value = progressBar.Maximum;
            Application.DoEvents();

            // reload the settings from the archive (always modify the UserSettings in the UI thread)
            UserSettings.Settings.Reload(PersistItems.SaveOnClose);

            // get the drives to calculate size for
            StringCollection nonEmptySerials = UserSettings.Settings.RestoreLCFManager.GetNonEmptySerialList();
            StringCollection nonEmptyDeletedSerials = UserSettings.Settings.DeletedLCFManager.GetNonEmptySerialList();

            // build a non-duplicated list of serials
            StringCollection masterSerialList = new StringCollection();
            foreach (string serial in nonEmptySerials)
            {
                masterSerialList.Add(serial);
            }
            // The same de-duplication as in StartRestoreSize, so each serial's restore and deleted
            // sizes are added exactly once.
            foreach (string deletedSerial in nonEmptyDeletedSerials)
            {
                if (!masterSerialList.Contains(deletedSerial))
                {
                    masterSerialList.Add(deletedSerial);
                }
            }

            // long holds the combined total of both groups across every drive without overflowing.
            long bytes = 0;
            foreach (string serial in masterSerialList)
            {
                bytes += UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(serial).SizeToBackup;
                bytes += UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(serial).SizeToBackup;
            }
            labelRestoreSize.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.RWFilesPage_TotalSizeText, MiscHelper.GetSizeString(bytes, 2));

            // ready for next usage
            _sizeSerialQueue = null;
            _localTaskThread = null;
            _localTaskZalmeliaThread = null;
            _currentProgressDrive = -1;
            progressBar.Visible = false;
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private void CancelRestoreSize()
        {
            // this function is expected to be called while running in the UI thread

            if (_localTaskThread != null)
            {
                // the timer will reliably stop the next round of size calcs.
                timer.Stop();

                // the thread needs coaxing if it is in a long running operation (like LCF::GetTotalSizeToBackup())
                // let the task start and provide a handle - if we try and stop at unsafe time, the thread will tell us
                // and we keep waiting
                if (_localTaskZalmeliaThread != null)
                {
                    // The stop request comes first so that the Join loop below waits on a thread
                    // that has been asked to end.
                    _localTaskZalmeliaThread.Stop(true);
                }

                int totalWaitInMs = 0;
                // Waits in DefaultThreadExitWaitMS slices until the worker reports Stopped,
                // pumping messages between slices so the window stays responsive. The running
                // total is only an estimate, since each Join may return early.
                while ((_localTaskThread.ThreadState & System.Threading.ThreadState.Stopped) != System.Threading.ThreadState.Stopped)
                {
                    // process window events to keep the app responsive while waiting
                    Application.DoEvents();

                    // this thread spends a lot of time in external code (CALL GetTotalSizeToBackup()), and we want to catch it when
                    // it isn't things that canot be interrupted, like the filesystem extension.  (*need to krr and do blocking IOCTL stuff on the EXT*).
                    _localTaskThread.Join(Properties.Settings.Default.DefaultThreadExitWaitMS);
                    totalWaitInMs += Properties.Settings.Default.DefaultThreadExitWaitMS;
                    // Once the summed wait reaches DefaultThreadExitTimeoutMS this throws instead
                    // of returning, so callers such as the navigation handlers never continue
                    // while the size thread is still alive.
                    if (totalWaitInMs >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                    {
                        // this is a catastrophic failure, we want to live to diagnose it,
                        // so explicitly throw to launch an unhandled exception
                        throw new System.InvalidOperationException(
                            String.Format(CultureInfo.InvariantCulture,
                                "Failed to cancel {0} (Thread State: {1}, Zalmelia Thread State: {2})",
                                _localTaskThread.Name,
                                _localTaskThread.ThreadState,
                                _localTaskZalmeliaThread.GetState()
                                )
                            );
                    }
                }

                DiagHelper.LogThreadEnd(_localTaskThread);
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
            }
        }

        void RestoreTask_ProgressDelegate(UInt32 percentComplete)
        {
            // Each drive owns a band of ProgressDrivePercent (100) steps, so with three queued
            // serials the bar runs 0..300; drive index 1 at 40 percent maps to 100*1+40 = 140.
            // With _currentProgressDrive still at -1 the value goes negative and is clamped up to
            // 1 on the UI thread.
            int progress = ((int)(ProgressDrivePercent * _currentProgressDrive)) + (int)percentComplete;

            // the download thread won't wait for us to update the progress bar, so don't hang out
            progressBar.BeginInvoke(
                new MethodInvoker(
                    delegate()
                    {
                        if (progress < 1)
                        {
                            progress = 1;
                        }
                        if (progress > progressBar.Maximum)
                        {
                            progress = progressBar.Maximum;
                        }
                        progressBar.Value = progress;
                    }
                    ));
        }

        #endregion // Task Management

        private void RWFilesPage_Load(object sender, EventArgs e)
        {
            // find the height of the small image from some image
            System.Drawing.Icon defIcon = Win32Helper.GetSmallIcon("*.txt");
            if (defIcon != null)
            {
                // The image list size is taken from the system small icon, so row icons match the
                // shell's size.
                smallImageList.ImageSize = new Size(defIcon.Width, defIcon.Height);
            }

            // The size label stays hidden until the user clicks linkShowSize.
            labelRestoreSize.Visible = false;
            progressBar.Visible = false;
        }

        private void contextMenuListView_Opening(object sender, CancelEventArgs e)
        {
            // The edit and delete entries are shown only when the right-click landed on a row and
            // no more than one row is selected.
            if (!_contextMenuRestoreItemCurrent || listViewBOs.SelectedItems.Count > 1)
            {
                // clear the context menu
                editToolStripMenuItem.Visible = false;
                deleteToolStripMenuItem.Visible = false;
                sep1toolStripMenuItem.Visible = false;
            }
            else
            {
                // setup the context menu
                editToolStripMenuItem.Visible = true;
                deleteToolStripMenuItem.Visible = true;
                sep1toolStripMenuItem.Visible = true;

                // backup object is special case (it opens file system browser), rename method
                if (_contextMenuRestoreItem.Type == RestoreItemType.Unknown)
                {
                    editToolStripMenuItem.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.RWFilesPage_ViewMenuTemplate, _contextMenuRestoreItem.Name);
                }
                else
                {
                    editToolStripMenuItem.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.RWFilesPage_EditMenuTemplate, _contextMenuRestoreItem.Name);
                }
                deleteToolStripMenuItem.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.RWFilesPage_DeleteMenuTemplate, _contextMenuRestoreItem.Name);
            }
        }

        private void contextMenuListView_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            _contextMenuRestoreItemCurrent = false;
        }

        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_contextMenuRestoreItem != null)
            {
                EditItemByUniqueId(_contextMenuRestoreItem.UniqueId);
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_contextMenuRestoreItem != null)
            {
                RemoveItemByUniqueId(_contextMenuRestoreItem.UniqueId);
                AddRestoreItemsToListView();
            }
        }

        private void addFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAddFile();
        }

        private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoAddFolder();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // this is totally cosmetic, avoid background calc in this path
            _supressSizeStart = true;
            foreach (ListViewItem lvi in listViewBOs.Items)
            {
                lvi.Checked = true;
            }
            _supressSizeStart = false;

            // this causes the background calc
            StartRestoreSize();
        }

        private void selectNoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // this is totally cosmetic, avoid background calc in this path
            _supressSizeStart = true;
            foreach (ListViewItem lvi in listViewBOs.Items)
            {
                lvi.Checked = false;
            }
            _supressSizeStart = false;

            // this causes the background calc
            StartRestoreSize();
        }

        private void listViewBOs_MouseClick(object sender, MouseEventArgs e)
        {
            // cache the current item under the mouse when the user requests context menu
            if (e.Button == MouseButtons.Right)
            {
                ListViewHitTestInfo info = listViewBOs.HitTest(e.Location);
                if (info.Item == null)
                {
                    _contextMenuRestoreItem = null;
                    _contextMenuRestoreItemCurrent = false;
                }
                else
                {
                    _contextMenuRestoreItem = (RestoreItem)info.Item.Tag;
                    _contextMenuRestoreItemCurrent = true;
                }
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "lvi")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void listViewBOs_KeyDown(object sender, KeyEventArgs e)
        {
            bool handled = false;
            switch (e.KeyCode)
            {
                case Keys.Return:
                    if (listViewBOs.SelectedItems.Count == 1)
                    {
                        EditItemByUniqueId(Convert.ToUInt32(listViewBOs.SelectedItems[0].Name, CultureInfo.InvariantCulture));
                        handled = true;
                    }
                    break;

                case Keys.Back:
                case Keys.Delete:
                    // remove the selected items
                    handled = true;
                    // RemoveItemByUniqueId rebuilds the view on every call, which clears the
                    // selection collection being iterated, so only the first selected row may get
                    // removed.
                    foreach (ListViewItem selItem in listViewBOs.SelectedItems)
                    {
                        RemoveItemByUniqueId(Convert.ToUInt32(selItem.Name, CultureInfo.InvariantCulture));
                    }

                    // update display
                    AddRestoreItemsToListView();
                    break;

                case Keys.A:
                    if (e.Control)
                    {
                        try
                        {
                            // select all items
                            handled = true;
                            for (int i = 0; i < listViewBOs.Items.Count; i++)
                            {
                                // Ctrl+A selects the rows without checking them; any error while
                                // selecting is ignored.
                                listViewBOs.SelectedIndices.Add(i);
                            }
                        }
                        catch
                        {
                        }
                    }
                    break;
            }
            e.Handled = handled;
        }

        private void linkShowSize_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Hiding the link is what lets StartRestoreSize run from now on.
            linkShowSize.Visible = false;
            labelRestoreSize.Visible = true;
            StartRestoreSize();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWFilesPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelFilesText = new System.Windows.Forms.Label();
            this.listViewBOs = new ZalmeliaSetSelectListView();
            this.contextMenuListView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sep1toolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.addFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sep2toolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectNoneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.labelRestoreSize = new System.Windows.Forms.Label();
            this.buttonAddFolder = new System.Windows.Forms.Button();
            this.buttonAddFile = new System.Windows.Forms.Button();
            this.toolTipRWFilesPage = new System.Windows.Forms.ToolTip(this.components);
            this.linkShowSize = new System.Windows.Forms.LinkLabel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.contextMenuListView.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelFilesText
            // 
            resources.ApplyResources(this.labelFilesText, "labelFilesText");
            this.labelFilesText.Name = "labelFilesText";
            // 
            // listViewBOs
            // 
            this.listViewBOs.CheckBoxes = true;
            this.listViewBOs.ContextMenuStrip = this.contextMenuListView;
            this.listViewBOs.FullRowSelect = true;
            this.listViewBOs.GridLines = true;
            this.listViewBOs.HideSelection = false;
            resources.ApplyResources(this.listViewBOs, "listViewBOs");
            this.listViewBOs.Name = "listViewBOs";
            this.listViewBOs.SmallImageList = this.smallImageList;
            this.listViewBOs.UseCompatibleStateImageBehavior = false;
            this.listViewBOs.View = System.Windows.Forms.View.Details;
            this.listViewBOs.ZalmeliaDoubleClick += new ZalmeliaSetSelectListView.ZalmeliaDoubleClickEventHandler(this.listViewBOs_ZalmeliaDoubleClick);
            this.listViewBOs.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewBOs_ItemChecked);
            this.listViewBOs.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listViewBOs_MouseClick);
            this.listViewBOs.SelectedIndexChanged += new System.EventHandler(this.listViewBOs_SelectedIndexChanged);
            this.listViewBOs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewBOs_KeyDown);
            this.listViewBOs.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewBOs_ColumnClick);
            // 
            // contextMenuListView
            // 
            this.contextMenuListView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.sep1toolStripMenuItem,
            this.addFolderToolStripMenuItem,
            this.addFileToolStripMenuItem,
            this.sep2toolStripMenuItem,
            this.selectAllToolStripMenuItem,
            this.selectNoneToolStripMenuItem});
            this.contextMenuListView.Name = "contextMenuListView";
            this.contextMenuListView.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenuListView, "contextMenuListView");
            this.contextMenuListView.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuListView_Closed);
            this.contextMenuListView.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuListView_Opening);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // sep1toolStripMenuItem
            // 
            this.sep1toolStripMenuItem.Name = "sep1toolStripMenuItem";
            resources.ApplyResources(this.sep1toolStripMenuItem, "sep1toolStripMenuItem");
            // 
            // addFolderToolStripMenuItem
            // 
            this.addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
            resources.ApplyResources(this.addFolderToolStripMenuItem, "addFolderToolStripMenuItem");
            this.addFolderToolStripMenuItem.Click += new System.EventHandler(this.addFolderToolStripMenuItem_Click);
            // 
            // addFileToolStripMenuItem
            // 
            this.addFileToolStripMenuItem.Name = "addFileToolStripMenuItem";
            resources.ApplyResources(this.addFileToolStripMenuItem, "addFileToolStripMenuItem");
            this.addFileToolStripMenuItem.Click += new System.EventHandler(this.addFileToolStripMenuItem_Click);
            // 
            // sep2toolStripMenuItem
            // 
            this.sep2toolStripMenuItem.Name = "sep2toolStripMenuItem";
            resources.ApplyResources(this.sep2toolStripMenuItem, "sep2toolStripMenuItem");
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // selectNoneToolStripMenuItem
            // 
            this.selectNoneToolStripMenuItem.Name = "selectNoneToolStripMenuItem";
            resources.ApplyResources(this.selectNoneToolStripMenuItem, "selectNoneToolStripMenuItem");
            this.selectNoneToolStripMenuItem.Click += new System.EventHandler(this.selectNoneToolStripMenuItem_Click);
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // labelRestoreSize
            // 
            resources.ApplyResources(this.labelRestoreSize, "labelRestoreSize");
            this.labelRestoreSize.Name = "labelRestoreSize";
            // 
            // buttonAddFolder
            // 
            resources.ApplyResources(this.buttonAddFolder, "buttonAddFolder");
            this.buttonAddFolder.Name = "buttonAddFolder";
            this.toolTipRWFilesPage.SetToolTip(this.buttonAddFolder, resources.GetString("buttonAddFolder.ToolTip"));
            this.buttonAddFolder.UseVisualStyleBackColor = true;
            this.buttonAddFolder.Click += new System.EventHandler(this.buttonAddFolder_Click);
            // 
            // buttonAddFile
            // 
            resources.ApplyResources(this.buttonAddFile, "buttonAddFile");
            this.buttonAddFile.Name = "buttonAddFile";
            this.toolTipRWFilesPage.SetToolTip(this.buttonAddFile, resources.GetString("buttonAddFile.ToolTip"));
            this.buttonAddFile.UseVisualStyleBackColor = true;
            this.buttonAddFile.Click += new System.EventHandler(this.buttonAddFile_Click);
            // 
            // linkShowSize
            // 
            resources.ApplyResources(this.linkShowSize, "linkShowSize");
            this.linkShowSize.Name = "linkShowSize";
            this.linkShowSize.TabStop = true;
            this.toolTipRWFilesPage.SetToolTip(this.linkShowSize, resources.GetString("linkShowSize.ToolTip"));
            this.linkShowSize.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowSize_LinkClicked);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // timer
            // 
            this.timer.Interval = 250;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // RWFilesPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listViewBOs);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.linkShowSize);
            this.Controls.Add(this.buttonAddFile);
            this.Controls.Add(this.buttonAddFolder);
            this.Controls.Add(this.labelFilesText);
            this.Controls.Add(this.labelRestoreSize);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.ManageExistingBackups;
            this.Name = "RWFilesPage";
            this.ProgressLabelText = "Restore Items";
            this.Load += new System.EventHandler(this.RWFilesPage_Load);
            this.contextMenuListView.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelFilesText;
        private ZalmeliaSetSelectListView listViewBOs;
        private System.Windows.Forms.ImageList smallImageList;
        private ToolTip toolTipRWFilesPage;
        private Label labelRestoreSize;
        private ContextMenuStrip contextMenuListView;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem addFileToolStripMenuItem;
        private ToolStripMenuItem addFolderToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem selectNoneToolStripMenuItem;
        private Button buttonAddFolder;
        private Button buttonAddFile;
        private LinkLabel linkShowSize;
        private ToolStripSeparator sep1toolStripMenuItem;
        private ToolStripSeparator sep2toolStripMenuItem;
        private ProgressBar progressBar;
        private System.Windows.Forms.Timer timer;

    
        /// <summary>
        /// Runs the queued serials one at a time, one task per serial on its own thread: while a
        /// task runs nothing happens; when it ends the next serial starts, and after the last one
        /// the pass completes.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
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
            if (_sizeSerialQueue == null || _sizeSerialQueue.Count == 0)
            {
                timer.Stop();
                CompleteRestoreSize();
                return;
            }
            string serial = _sizeSerialQueue.Dequeue();
            _currentProgressDrive++;
            long restoreDate = UserSettings.Settings.UseCustomRestoreDate ? UserSettings.Settings.CustomRestoreDate.ToUniversalTime().Ticks : 0;
            // Size only (first argument), run on this task's own thread (useLcf false).
            BackupTasks.RestoreTask task = new BackupTasks.RestoreTask(true, false, false, false,
                UserSettings.Settings.RestoreLCFManager.GetGroupPathForSerial(serial),
                UserSettings.Settings.DeletedLCFManager.GetGroupPathForSerial(serial),
                UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(serial, UserSettings.Settings.RestoreIsRemote ? UserSettings.Settings.RemoteRestorePartnerId : -1, UserSettings.Settings.RestoreIsRemote ? BackupIndexType.Remote : BackupIndexType.Local),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(serial, UserSettings.Settings.RestoreIsRemote ? UserSettings.Settings.RemoteRestorePartnerId : -1, UserSettings.Settings.RestoreIsRemote ? BackupIndexType.Remote : BackupIndexType.Local),
                UserSettings.Settings.ZalmeliaSecrets, true, UserSettings.Settings.RestoreOverwritesExisting, restoreDate,
                null, null,
                new BackupTasks.RestoreTask.ProgressDelegate(RestoreTask_ProgressDelegate),
                UserSettings.Settings.RedirectorManager.IsSerialMapped(serial) ? UserSettings.Settings.RedirectorManager.GetRedirectorForSerial(serial) : null,
                UserSettings.Settings.XDeltaPath);
            _localTaskZalmeliaThread = task;
            _localTaskThread = new System.Threading.Thread(new System.Threading.ThreadStart(task.Start));
            _localTaskThread.Name = "RWFilesPage.RestoreTask";
            _localTaskThread.IsBackground = true;
            DiagHelper.LogThreadStart(_localTaskThread);
            _localTaskThread.Start();
        }
}
}
