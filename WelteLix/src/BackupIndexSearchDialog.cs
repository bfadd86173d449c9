using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Searches every drive for backup locations (their locator files), as
    /// BackupIndexManager.FindOrphanedLocations does for the default folders only. The locations
    /// found are listed; on OK the caller adds them from IndexLocatorDictionary.
    /// </summary>
    public class BackupIndexSearchDialog : ZalmeliaBaseForm
    {
        private Dictionary<BackupIndexKey, BackupIndexLocator> _locators = new Dictionary<BackupIndexKey, BackupIndexLocator>();

        private Label labelDescription;
        private Label labelStatus;
        private ProgressBar progressBar;
        private ListView listViewFound;
        private ColumnHeader columnDrive;
        private ColumnHeader columnPath;
        private ColumnHeader columnCreated;
        private Button buttonStop;
        private Button buttonOK;
        private Button buttonCancel;
        private BackgroundWorker worker;

        public BackupIndexSearchDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The locations found, keyed by index. Filled when the search ends.
        /// </summary>
        public Dictionary<BackupIndexKey, BackupIndexLocator> IndexLocatorDictionary
        {
            get { return _locators; }
        }

        private void BackupIndexSearchDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            buttonOK.Enabled = false;
            labelStatus.Text = string.Format(CultureInfo.CurrentCulture, "{0}: 0", Properties.Resources.BackupIndexSearchDialog_FoundText);
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "BackupIndexSearchDialog.worker_DoWork";
            Dictionary<BackupIndexKey, BackupIndexLocator> found = new Dictionary<BackupIndexKey, BackupIndexLocator>();
            // A full (not quick) search of every drive.
            MiscHelper.FindLocatorFiles(false, worker, ref found);
            e.Result = found;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            labelStatus.Text = string.Format(CultureInfo.CurrentCulture, "{0}: {1}   {2}",
                Properties.Resources.BackupIndexSearchDialog_FoundText, e.ProgressPercentage, e.UserState as string);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = progressBar.Maximum;
            buttonStop.Enabled = false;
            if (e.Error != null)
            {
                DiagHelper.LogException(DiagSeverity.Error, "BackupIndexSearchDialog search failed", e.Error);
            }
            else if (e.Result != null)
            {
                _locators = (Dictionary<BackupIndexKey, BackupIndexLocator>)e.Result;
            }

            foreach (BackupIndexLocator locator in _locators.Values)
            {
                ListViewItem row = new ListViewItem(MiscHelper.GetDriveDisplayString(locator.Serial));
                row.SubItems.Add(locator.FullPath);
                row.SubItems.Add(locator.Created.ToString(CultureInfo.CurrentCulture));
                listViewFound.Items.Add(row);
            }
            labelStatus.Text = string.Format(CultureInfo.CurrentCulture, "{0}: {1}",
                Properties.Resources.BackupIndexSearchDialog_FoundText, _locators.Count);
            buttonOK.Enabled = _locators.Count > 0;
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            buttonStop.Enabled = false;
            worker.CancelAsync();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void BackupIndexSearchDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Wait for the search to stop before the dialog goes away.
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                Cursor = Cursors.WaitCursor;
                int waited = 0;
                while (worker.IsBusy && waited < Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                {
                    Application.DoEvents();
                    Thread.Sleep(Properties.Settings.Default.DefaultThreadExitWaitMS);
                    waited += Properties.Settings.Default.DefaultThreadExitWaitMS;
                }
                Cursor = Cursors.Default;
            }
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.labelStatus = new Label();
            this.progressBar = new ProgressBar();
            this.listViewFound = new ListView();
            this.columnDrive = new ColumnHeader();
            this.columnPath = new ColumnHeader();
            this.columnCreated = new ColumnHeader();
            this.buttonStop = new Button();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.worker = new BackgroundWorker();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(516, 32);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Zalmelia is searching all drives for backup locations. This can take a while.";
            this.labelStatus.Location = new Point(12, 48);
            this.labelStatus.Size = new Size(435, 18);
            this.labelStatus.Name = "labelStatus";
            this.progressBar.Location = new Point(12, 70);
            this.progressBar.Size = new Size(435, 18);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.Name = "progressBar";
            this.buttonStop.Location = new Point(453, 67);
            this.buttonStop.Size = new Size(75, 23);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Text = "&Stop";
            this.buttonStop.TabIndex = 0;
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
            this.columnDrive.Text = "Drive";
            this.columnDrive.Width = 160;
            this.columnPath.Text = "Location";
            this.columnPath.Width = 220;
            this.columnCreated.Text = "Created";
            this.columnCreated.Width = 120;
            this.listViewFound.Columns.AddRange(new ColumnHeader[] { this.columnDrive, this.columnPath, this.columnCreated });
            this.listViewFound.FullRowSelect = true;
            this.listViewFound.Location = new Point(12, 98);
            this.listViewFound.Size = new Size(516, 150);
            this.listViewFound.Name = "listViewFound";
            this.listViewFound.TabIndex = 1;
            this.listViewFound.View = View.Details;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(372, 260);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Add";
            this.buttonOK.TabIndex = 2;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(453, 260);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(540, 295);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.labelStatus, this.progressBar, this.buttonStop,
                this.listViewFound, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupIndexSearchDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Search for Backup Locations";
            this.TitleStem = "Search for Backup Locations";
            this.Load += new EventHandler(this.BackupIndexSearchDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.BackupIndexSearchDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
