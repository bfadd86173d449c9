/*
 * Works out how much disk space a pending restore needs on each local drive, and decides whether
 * it fits. Loading the form fills a list of fixed and removable drives, each row tagged with a
 * per-drive accumulator. It then queues backup serials and starts a 250 ms timer, and each tick
 * launches at most one size-only restore task on a background thread. That task reports each file
 * through a callback that adds its allocated size to the destination drive's accumulator, and
 * reports percentages that are marshalled onto the progress bar. When the queue empties, the form
 * closes with OK if every listed drive has room, closes with Cancel after warning about an
 * overlong path, or grows to show the drives that lack space.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix {

    public partial class RWRestoreSizeScan : ZalmeliaBaseForm {

        /// <summary>
        /// Per-drive accumulator attached to each list row and looked up by drive letter in
        /// _tagsByDrive. RestoreSize is written from the restore task's worker thread and read on
        /// the UI thread, so it goes through a reader/writer lock. The drive and cluster size are
        /// fixed at construction.
        /// </summary>
        class ListViewTag {
            private DriveInfo _driveInfo;
            private long _restoreSize;
            private ReaderWriterLock _rwLock;
            private uint _clusterSize;

            public ListViewTag(DriveInfo driveInfo, uint clusterSize) {
                _rwLock = new ReaderWriterLock();
                _driveInfo = driveInfo;
                _clusterSize = clusterSize;
            }

            public DriveInfo DriveInfo {
                get { return _driveInfo; }
            }

            public long RestoreSize {
                get {
                    // Waits up to TimeHelper.SixMinutesInMS for the lock; ReaderWriterLock throws
                    // rather than proceeding unlocked if that wait times out.
                    _rwLock.AcquireReaderLock(TimeHelper.SixMinutesInMS);
                    long size = _restoreSize;
                    _rwLock.ReleaseReaderLock();
                    return size;
                }
                set {
                    _rwLock.AcquireWriterLock(TimeHelper.SixMinutesInMS);
                    _restoreSize = value;
                    _rwLock.ReleaseWriterLock();
                }
            }

            public uint ClusterSize {
                get { return _clusterSize; }
            }
        }

        /// <summary>
        /// Index of the needed-size sub-item: Load adds the columns as drive (0), type (1) and
        /// needed size (2).
        /// </summary>
        private const int SizeNeededColumn = 2;
        /// <summary>
        /// Progress units per queued serial; the bar's maximum is this times the queue length, so
        /// each serial fills an equal slice.
        /// </summary>
        private const int ProgressDrivePercent = 100;
        /// <summary>
        /// Characters per line when the overlong path is wrapped for the warning message.
        /// </summary>
        private const int LongFileLineSplit = 60;

        private int _backupPartnerId;
        private BackupIndexType _backupIndexType;
        /// <summary>
        /// Serials still to be sized; one is dequeued each time a task starts, and null or empty
        /// means the pass is over.
        /// </summary>
        private Queue<String> _sizeSerialQueue;
        /// <summary>
        /// The running worker thread, paired with the task it runs in the next field; both are null
        /// between tasks, so cancel can ask the task to stop and then wait on the thread.
        /// </summary>
        private Thread _localTaskThread;
        private IZalmeliaThread _localTaskZalmeliaThread;
        /// <summary>
        /// Zero-based index of the serial being sized, -1 before the first task starts; it is the
        /// offset used for progress.
        /// </summary>
        private int _currentProgressDrive;

        /// <summary>
        /// Keyed by the first character of a drive's root path, e.g. 'C' for C:\, which the file
        /// callback matches against the first character of each destination path.
        /// </summary>
        private Dictionary<char, ListViewTag> _tagsByDrive;

        /// <summary>
        /// Destination path of the latest file that failed with PathTooLongException in this pass;
        /// a non-null value makes completion warn and close with Cancel.
        /// </summary>
        private String _lastLongFile;

        /// <summary>
        /// Set while FormClosing waits for the worker, so a second close request arriving through
        /// message pumping is refused and completion leaves the closing form alone.
        /// </summary>
        private bool _formCloseInProgress;

        private System.ComponentModel.IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private Label labelDescription;
        private ProgressBar progressBar;
        private ListView listView;
        private ImageList imageList;
        private Label labelSpaceWarning;
        private LinkLabel linkOnlineHelp;
        private LinkLabel linkScanAgain;
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// A partner id and progress index of -1 mean that no partner is chosen and no task has
        /// started yet.
        /// </summary>
        public RWRestoreSizeScan() {
            InitializeComponent();

            _backupPartnerId = -1;
            _backupIndexType = BackupIndexType.Local;
            _currentProgressDrive = -1;

            _tagsByDrive = new Dictionary<char, ListViewTag>();

        }

        /// <summary>
        /// Fits the form's height to end below the given control: its bottom, plus the caption, the
        /// top and bottom 3D borders, the OK button height and five times the description label's
        /// top margin. It then recenters the form on its parent.
        /// </summary>
        private void SetHeightFromControl(int bottomOfControl) {
            Height = bottomOfControl + SystemInformation.CaptionHeight + SystemInformation.Border3DSize.Height * 2 + buttonOK.Height + labelDescription.Top * 5;
            CenterToParent();
        }

        private void RWRestoreSizeScan_Load(object sender, EventArgs e) {

            Icon = Properties.Resources.ZalmeliaIcon16;

            buttonOK.Enabled = false;
            labelSpaceWarning.Visible = false;

            // Starts compact, showing only down to the progress bar; the list, OK button and help
            // link appear only if the scan finds a drive short of space.
            SetHeightFromControl(progressBar.Bottom);
            listView.Visible = false;
            buttonOK.Visible = false;
            linkOnlineHelp.Visible = false;

            // Each column is added with its header text as key, so the same resource string also
            // indexes the column below.
            listView.Columns.Add(Properties.Resources.RWRestoreSizeScan_ColumnNameDrive, Properties.Resources.RWRestoreSizeScan_ColumnNameDrive);
            listView.Columns.Add(Properties.Resources.RWRestoreSizeScan_ColumnNameType, Properties.Resources.RWRestoreSizeScan_ColumnNameType);
            listView.Columns.Add(Properties.Resources.RWRestoreSizeScan_ColumnNameNeeded, Properties.Resources.RWRestoreSizeScan_ColumnNameNeeded);
            listView.Columns.Add(Properties.Resources.RWRestoreSizeScan_ColumnNameFree, Properties.Resources.RWRestoreSizeScan_ColumnNameFree);
            listView.Columns.Add(Properties.Resources.RWRestoreSizeScan_CoumnNameTotal, Properties.Resources.RWRestoreSizeScan_CoumnNameTotal);
            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameNeeded].TextAlign = HorizontalAlignment.Right;
            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameFree].TextAlign = HorizontalAlignment.Right;
            listView.Columns[Properties.Resources.RWRestoreSizeScan_CoumnNameTotal].TextAlign = HorizontalAlignment.Right;

            List<ZalmeliaDriveInfo> driveInfos = Win32Helper.GetDrives(GetDrivesOfType.AllFixedAndRemovable);
            foreach (ZalmeliaDriveInfo driveInfo in driveInfos) {
                // Cluster size is read once per drive here and kept in the tag, so the worker can
                // compute allocated sizes without querying the drive again.
                ListViewTag tag = new ListViewTag(driveInfo.DriveInfo, Win32Helper.GetClusterSize(driveInfo.DriveInfo.RootDirectory.FullName[0]));
                _tagsByDrive.Add(driveInfo.DriveInfo.RootDirectory.FullName[0], tag);

                ListViewItem item = listView.Items.Add(MiscHelper.GetDriveDisplayString(driveInfo.DriveInfo.RootDirectory.FullName, driveInfo.DriveInfo.VolumeLabel, driveInfo.Serial, MiscHelper.LocalizedDriveType(driveInfo.DriveInfo.DriveType)));
                item.Tag = tag;
                // The row name is the drive serial; the needed-size column starts blank until a
                // scan fills it.
                item.Name = driveInfo.Serial;
                item.SubItems.Add(MiscHelper.LocalizedDriveType(driveInfo.DriveInfo.DriveType));
                item.SubItems.Add(String.Empty);
                item.SubItems.Add(MiscHelper.GetSizeString(driveInfo.DriveInfo.TotalFreeSpace, 2));
                item.SubItems.Add(MiscHelper.GetSizeString(driveInfo.DriveInfo.TotalSize, 2));

                // Icons are keyed by root path, so each row finds its own image.
                imageList.Images.Add(driveInfo.DriveInfo.RootDirectory.FullName, Win32Helper.GetSmallIcon(driveInfo.DriveInfo.RootDirectory.FullName));
                item.ImageKey = driveInfo.DriveInfo.RootDirectory.FullName;
            }

            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameDrive].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameType].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameNeeded].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            listView.Columns[Properties.Resources.RWRestoreSizeScan_ColumnNameFree].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            listView.Columns[Properties.Resources.RWRestoreSizeScan_CoumnNameTotal].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

            // Sizing begins only once the rows and tags exist, because the file callback
            // accumulates into those tags.
            StartRestoreSize();
        }

        /// <summary>
        /// Copies each tag's accumulated size into the needed column; a drive with nothing
        /// accumulated shows blank rather than zero.
        /// </summary>
        private void UpdateListViewSizes() {
            foreach (ListViewItem item in listView.Items) {
                ListViewTag tag = (ListViewTag)item.Tag;
                if (tag.RestoreSize > 0) {
                    item.SubItems[SizeNeededColumn].Text = MiscHelper.GetSizeString(tag.RestoreSize, 2);
                } else {
                    item.SubItems[SizeNeededColumn].Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Highlights each row whose needed size exceeds the drive's available free space, read
        /// live rather than from the figures shown at load, and enables OK only when no row is
        /// highlighted. Highlights are not cleared here; rescanning resets them.
        /// </summary>
        private void UpdateOKState() {
            bool success = true;
            foreach (ListViewItem item in listView.Items) {
                ListViewTag tag = (ListViewTag)item.Tag;
                if (tag.RestoreSize > tag.DriveInfo.AvailableFreeSpace) {
                    item.BackColor = Properties.Settings.Default.DeletedItemHighlightColor;
                    success = false;
                }
            }
            if (!success) {
                labelSpaceWarning.Visible = true;
                labelSpaceWarning.BackColor = Properties.Settings.Default.DeletedItemHighlightColor;
            }
            buttonOK.Enabled = success;
        }

        /// <summary>
        /// Rebuilds the queue for a fresh pass, cancelling any running task first so an old worker
        /// does not keep adding to the tags.
        /// </summary>
        private void StartRestoreSize() {
            CancelRestoreSize();
            _lastLongFile = null;

            // The partner id and index type chosen here are read by each tick when it resolves
            // index and file paths, so they stay fixed for the whole pass.
            if (UserSettings.Settings.RestoreIsRemote) {
                _backupPartnerId = UserSettings.Settings.RemoteRestorePartnerId;
                _backupIndexType = BackupIndexType.Remote;
            } else {
                _backupPartnerId = -1;
                _backupIndexType = BackupIndexType.Local;
            }

            //Do the partiual restore sizes first then move on to the total restore size serials
            _sizeSerialQueue = new Queue<String>();
            System.Collections.Specialized.StringCollection partialRestoreSerials = UserSettings.Settings.RestoreLCFManager.GetNonEmptySerialList();
            System.Collections.Specialized.StringCollection totalRestoreSerials = UserSettings.Settings.DeletedLCFManager.GetNonEmptySerialList();
            foreach (String serial in partialRestoreSerials) {
                _sizeSerialQueue.Enqueue(serial);
                // Each group's stored sizes are reset before sizing so totals do not carry over
                // from an earlier pass; the resets are persisted below.
                UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(serial).ResetSizes();
            }
            foreach (String serial in totalRestoreSerials) {
                // A serial present in both lists is queued once, at its partial-restore position:
                // partial {A,B} and total {B,C} give the queue A, B, C.
                if (!_sizeSerialQueue.Contains(serial)) {
                    _sizeSerialQueue.Enqueue(serial);
                }
                UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(serial).ResetSizes();
            }
            UserSettings.Settings.Save(PersistItems.RestoreOptions);

            // Progress is set up only when there is work. The timer starts regardless, and with an
            // empty queue its first tick completes at once.
            if (_sizeSerialQueue.Count > 0) {
                _currentProgressDrive = -1;
                progressBar.Minimum = 0;
                progressBar.Maximum = ProgressDrivePercent * _sizeSerialQueue.Count;
                // Starting at 1 matches the lower bound that the progress callback clamps to.
                progressBar.Value = 1;
                progressBar.Visible = true;
            }
            timer.Start();
        }

        /// <summary>
        /// Runs on the UI thread from the timer once the queue is exhausted: it fills the bar,
        /// refreshes sizes and OK state, then picks one of three endings.
        /// </summary>
        private void CompleteRestoreSize() {
            if (_formCloseInProgress) { return; }
            progressBar.Value = progressBar.Maximum;
            // Pumps messages so the full bar is painted before a possible message box or close.
            Application.DoEvents();

            _sizeSerialQueue = null;
            _localTaskThread = null;
            _localTaskZalmeliaThread = null;
            _currentProgressDrive = -1;
            UpdateListViewSizes();
            UpdateOKState();

            if (_lastLongFile != null) {
                StringBuilder longFile = new StringBuilder();
                // Wraps the path into 60-character lines; a 130-character path becomes lines of
                // 60, 60 and 10, with the last one shortened by the check below.
                for (int i = 0; i < _lastLongFile.Length; i += LongFileLineSplit) {
                    int copyLength = LongFileLineSplit;
                    if (i + copyLength > _lastLongFile.Length) {
                        copyLength = _lastLongFile.Length - i;
                    }
                    longFile.AppendLine(_lastLongFile.Substring(i, copyLength));
                }
                ZalmeliaMessageBox.Show(this, Properties.Resources.RWRestoreSizeScan_LongFileMBTitle, String.Format(CultureInfo.CurrentCulture, Properties.Resources.RWRestoreSizeScan_LongFileMBMessage, longFile), ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Warning);
                DialogResult = DialogResult.Cancel;
                Close();
            } else if (buttonOK.Enabled) {
                DialogResult = DialogResult.OK;
                Close();
            } else {
                // Otherwise the dialog grows to show the list and the warning, so the user can see
                // which drives are short and rescan; OK stays disabled.
                linkScanAgain.Enabled = true;
                listView.Visible = true;
                buttonOK.Visible = true;
                linkOnlineHelp.Visible = true;
                SetHeightFromControl(labelSpaceWarning.Bottom);
                System.Media.SystemSounds.Exclamation.Play();
                Invalidate();
            }
        }

        /// <summary>
        /// Stops any running task and blocks until its thread ends. The timer stops first so no
        /// tick starts another task meanwhile. The loop pumps messages between joins of
        /// DefaultThreadExitWaitMS each, and gives up with an exception once the summed waits reach
        /// DefaultThreadExitTimeoutMS. With no thread it does nothing.
        /// </summary>
        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private void CancelRestoreSize() {
            if (_localTaskThread != null) {
                timer.Stop();
                if (_localTaskZalmeliaThread != null) {
                    _localTaskZalmeliaThread.Stop(true);
                }
                int msWaited = 0;
                while ((_localTaskThread.ThreadState & ThreadState.Stopped) != ThreadState.Stopped) {
                    Application.DoEvents();
                    _localTaskThread.Join(Properties.Settings.Default.DefaultThreadExitWaitMS);
                    msWaited += Properties.Settings.Default.DefaultThreadExitWaitMS;
                    if (msWaited >= Properties.Settings.Default.DefaultThreadExitTimeoutMS) {
                        //Abort() Doesn't have the affect we want here, it doesn't work well when locking is involved, so just throw a nasty exception to stop loops, etc.
                        throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Failed to cancel {0} (Thread State: {1}, Zalmelia Thread State: {2})", _localTaskThread.Name, _localTaskThread.ThreadState, _localTaskZalmeliaThread.GetState()));
                    }
                }
                // Clears both references so the next tick, or StartRestoreSize, sees no task
                // running.
                DiagHelper.LogThreadEnd(_localTaskThread);
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
            }
        }

        /// <summary>
        /// Called on the worker thread for each file. A successful file adds its allocated size,
        /// computed from the original size and the cluster size, to the tag of the drive named by
        /// the destination's first character. Destinations on unlisted drives are ignored, as are
        /// records without a version.
        /// </summary>
        private void RestoreTask_FileDelegate(BackupTasks.RestoreTask.FileProgress progress, ZalvoRix.FileRecord fileRecord, String fullBkupPathAndFilename, String fullDestPathAndFilename, uint version, Exception ex) {
            if ((fileRecord == null) || (version == 0)) { return; }
            if (progress == BackupTasks.RestoreTask.FileProgress.Success) {
                char driveLetter = fullDestPathAndFilename[0];
                if (_tagsByDrive.ContainsKey(driveLetter)) {
                    ListViewTag tag = _tagsByDrive[driveLetter];
                    tag.RestoreSize += Win32Helper.GetAllocatedFileSize(fileRecord.OriginalFileSize, tag.ClusterSize);
                }
            } else if (progress == BackupTasks.RestoreTask.FileProgress.Failed) {
                // Only the latest overlong path is kept; one is enough for completion to warn and
                // cancel.
                if ((ex != null) && (ex is PathTooLongException)) {
                    _lastLongFile = fullDestPathAndFilename;
                }
            }
        }

        /// <summary>
        /// Progress for the current serial, offset by 100 per serial already done: with three
        /// serials, 40 percent into the third gives 240 of 300. The sum is taken on the worker
        /// thread and applied on the UI thread through BeginInvoke, clamped to the range from 1 to
        /// the bar's maximum.
        /// </summary>
        private void RestoreTask_ProgressDelegate(uint percentComplete) {
            int totalScanned = (ProgressDrivePercent * _currentProgressDrive) + (int)percentComplete;
            progressBar.BeginInvoke((MethodInvoker)delegate {
                if (totalScanned < 1) {
                    totalScanned = 1;
                }
                if (totalScanned > progressBar.Maximum) {
                    totalScanned = progressBar.Maximum;
                }
                progressBar.Value = totalScanned;
            });
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            HelpLauncher.ShowTopic(HelpTopic.UpgradeStorageServer);
        }

        /// <summary>
        /// Clears the highlights, the accumulated sizes and the needed column, then starts a new
        /// pass; the link stays disabled until that pass shows the list again.
        /// </summary>
        private void linkScanAgain_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            linkScanAgain.Enabled = false;
            labelSpaceWarning.Visible = false;
            foreach (ListViewItem item in listView.Items) {
                item.BackColor = BackColor;
                ListViewTag tag = (ListViewTag)item.Tag;
                tag.RestoreSize = 0;
            }
            UpdateListViewSizes();
            StartRestoreSize();
        }

        /// <summary>
        /// Closing waits for the worker before the form goes away. The form is disabled during the
        /// wait so input pumped by the cancel loop cannot act on it, and a close requested during
        /// that wait is cancelled.
        /// </summary>
        private void RWRestoreSizeScan_FormClosing(object sender, FormClosingEventArgs e) {
            if (_formCloseInProgress) {
                e.Cancel = true;
                return;
            }
            _formCloseInProgress = true;
            Enabled = false;
            CancelRestoreSize();
            Enabled = true;
            _formCloseInProgress = false;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 250 ms timer interval set here is how often the worker is polled and the next serial
        /// started.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWRestoreSizeScan));
            buttonCancel = new Button();
            buttonOK = new Button();
            labelDescription = new Label();
            progressBar = new ProgressBar();
            listView = new ListView();
            imageList = new ImageList(components);
            labelSpaceWarning = new Label();
            linkOnlineHelp = new LinkLabel();
            linkScanAgain = new LinkLabel();
            timer = new System.Windows.Forms.Timer(components);
            SuspendLayout();

            resources.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);

            resources.ApplyResources(buttonOK, "buttonOK");
            buttonOK.Name = "buttonOK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(buttonOK_Click);

            resources.ApplyResources(labelDescription, "labelDescription");
            labelDescription.Name = "labelDescription";

            resources.ApplyResources(progressBar, "progressBar");
            progressBar.Name = "progressBar";
            progressBar.Style = ProgressBarStyle.Continuous;

            listView.FullRowSelect = true;
            listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView.HideSelection = false;
            resources.ApplyResources(listView, "listView");
            listView.MultiSelect = false;
            listView.Name = "listView";
            listView.SmallImageList = imageList;
            listView.UseCompatibleStateImageBehavior = false;
            listView.View = View.Details;

            imageList.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(imageList, "imageList");
            imageList.TransparentColor = Color.Transparent;

            resources.ApplyResources(labelSpaceWarning, "labelSpaceWarning");
            labelSpaceWarning.Name = "labelSpaceWarning";

            resources.ApplyResources(linkOnlineHelp, "linkOnlineHelp");
            linkOnlineHelp.BackColor = Color.Transparent;
            linkOnlineHelp.Name = "linkOnlineHelp";
            linkOnlineHelp.TabStop = true;
            linkOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkOnlineHelp_LinkClicked);

            resources.ApplyResources(linkScanAgain, "linkScanAgain");
            linkScanAgain.Name = "linkScanAgain";
            linkScanAgain.TabStop = true;
            linkScanAgain.LinkClicked += new LinkLabelLinkClickedEventHandler(linkScanAgain_LinkClicked);

            timer.Interval = 250;
            timer.Tick += new EventHandler(timer_Tick);

            AcceptButton = buttonOK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            BottomMarginControl = buttonCancel;
            CancelButton = buttonCancel;
            Controls.Add(linkScanAgain);
            Controls.Add(linkOnlineHelp);
            Controls.Add(labelSpaceWarning);
            Controls.Add(listView);
            Controls.Add(progressBar);
            Controls.Add(labelDescription);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RWRestoreSizeScan";
            ShowInTaskbar = false;
            TitleStem = "Checking Restore Size";
            Load += new EventHandler(RWRestoreSizeScan_Load);
            FormClosing += new FormClosingEventHandler(RWRestoreSizeScan_FormClosing);
            ResumeLayout(false);
            PerformLayout();
        }
    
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
                // Logging the end here pairs with LogThreadStart below; after a cancel the
                // reference is already null, so no thread is logged twice.
                DiagHelper.LogThreadEnd(_localTaskThread);
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
            }
            if (_sizeSerialQueue == null || _sizeSerialQueue.Count == 0)
            {
                // Stopping the timer before completing keeps a later tick from running completion
                // a second time.
                timer.Stop();
                CompleteRestoreSize();
                return;
            }
            string serial = _sizeSerialQueue.Dequeue();
            // Advancing the index before the task starts makes the first serial index 0, so its
            // progress spans 0 to 100.
            _currentProgressDrive++;
            // A custom restore date is passed as UTC ticks, and 0 is passed when none is set.
            long restoreDate = UserSettings.Settings.UseCustomRestoreDate ? UserSettings.Settings.CustomRestoreDate.ToUniversalTime().Ticks : 0;
            // Size only (first argument), run on this task's own thread (useLcf false).
            BackupTasks.RestoreTask task = new BackupTasks.RestoreTask(true, false, false, false,
                UserSettings.Settings.RestoreLCFManager.GetGroupPathForSerial(serial),
                UserSettings.Settings.DeletedLCFManager.GetGroupPathForSerial(serial),
                UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(serial, _backupPartnerId, _backupIndexType),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(serial, _backupPartnerId, _backupIndexType),
                UserSettings.Settings.ZalmeliaSecrets, true, UserSettings.Settings.RestoreOverwritesExisting, restoreDate,
                new BackupTasks.RestoreTask.FileRestoreDelegate(RestoreTask_FileDelegate), null,
                new BackupTasks.RestoreTask.ProgressDelegate(RestoreTask_ProgressDelegate),
                UserSettings.Settings.RedirectorManager.IsSerialMapped(serial) ? UserSettings.Settings.RedirectorManager.GetRedirectorForSerial(serial) : null,
                UserSettings.Settings.XDeltaPath);
            // The task is kept as the stoppable handle for CancelRestoreSize, and its Start method
            // is the thread body. As a background thread, it does not keep the process alive on
            // exit.
            _localTaskZalmeliaThread = task;
            _localTaskThread = new System.Threading.Thread(new System.Threading.ThreadStart(task.Start));
            _localTaskThread.Name = "RWRestoreSizeScan.RestoreTask";
            _localTaskThread.IsBackground = true;
            DiagHelper.LogThreadStart(_localTaskThread);
            _localTaskThread.Start();
        }
}
}
