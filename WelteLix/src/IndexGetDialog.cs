using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BackupTasks;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Downloads the backup indexes of the queued drives from a partner, one after the other, so
    /// a remote restore can browse them. Closes with OK when every index arrived.
    /// </summary>
    public class IndexGetDialog : ZalmeliaBaseForm
    {
        private BackupPartner _partner;
        private List<PeerCommDriveMessage> _drives;
        private GetBkupIndexTask _task;
        private readonly object _taskLock = new object();
        private bool _failed;

        private Label labelStatus;
        private ProgressBar progressBar;
        private Button buttonCancel;
        private BackgroundWorker worker;

        /// <param name="partner">The partner holding the indexes.</param>
        /// <param name="downloadQueue">The partner's drives whose indexes are fetched.</param>
        public IndexGetDialog(BackupPartner partner, Queue<PeerCommDriveMessage> downloadQueue)
        {
            if (partner == null) throw new ArgumentNullException("partner");
            if (downloadQueue == null) throw new ArgumentNullException("downloadQueue");
            _partner = partner;
            _drives = new List<PeerCommDriveMessage>(downloadQueue);
            InitializeComponent();
        }

        private void IndexGetDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            labelStatus.Text = Properties.Resources.IndexGetDialog_InitInfo;
            worker.RunWorkerAsync();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "IndexGetDialog.worker_DoWork";
            BackupIndexManager manager = UserSettings.Settings.BackupIndexManager;
            int partnerId = _partner.Id;

            for (int i = 0; i < _drives.Count && !worker.CancellationPending; i++)
            {
                PeerCommDriveMessage drive = _drives[i];
                int progressBase = i * 100 / _drives.Count;
                worker.ReportProgress(progressBase, Properties.Resources.IndexGetDialog_ConnectIndex);

                // A fresh location for the download, as the control layer's get-index task makes.
                if (manager.HasLocationForSerial(drive.Serial, partnerId, BackupIndexType.Remote))
                {
                    if (manager.IsIndexForSerialLoaded(drive.Serial, partnerId, BackupIndexType.Remote))
                    {
                        manager.UnloadBackupIndexForSerial(drive.Serial, partnerId, BackupIndexType.Remote);
                    }
                    manager.DeleteIndex(manager.GetLocationForSerial(drive.Serial, partnerId, BackupIndexType.Remote));
                }
                manager.ChooseAndAddLocationForSerial(drive.Serial, partnerId, BackupIndexType.Remote, 0);
                UserSettings.Settings.Save(PersistItems.BackupIndexManager);

                ushort sessionId = UserSettings.Settings.GetNextSessionId();
                StartPeerTaskResult result;
                IComm.ICommTxRxProxy proxy = UserSettings.Settings.PeerCommManager.StartIndexSend(partnerId, drive.Serial, sessionId,
                    manager.GetGuidForSerial(drive.Serial), out result);
                if (proxy == null)
                {
                    DiagHelper.LogMessage(DiagSeverity.Warning, "IndexGetDialog: StartIndexSend failed: " + result);
                    _failed = true;
                    return;
                }

                worker.ReportProgress(progressBase, Properties.Resources.IndexGetDialog_TransferInfo);
                int count = _drives.Count;
                GetBkupIndexTask task = new GetBkupIndexTask(false, true,
                    manager.GetIndexPathForSerial(drive.Serial, partnerId, BackupIndexType.Remote),
                    manager.GetFilesPathForSerial(drive.Serial, partnerId, BackupIndexType.Remote),
                    UserSettings.Settings.ZalmeliaSecrets, null,
                    delegate(uint percentageComplete)
                    {
                        worker.ReportProgress(progressBase + (int)Math.Min(percentageComplete, 100u) / count);
                    },
                    proxy, UserSettings.Settings.PeerCommManager.GetChannel(PeerCommChannelId.ChannelGetIndex, partnerId), partnerId, sessionId);
                lock (_taskLock)
                {
                    _task = task;
                }
                try
                {
                    task.Start();
                }
                finally
                {
                    lock (_taskLock)
                    {
                        _task = null;
                    }
                }

                if (!task.NormalCompletion || task.LastException != null)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "IndexGetDialog: index download failed for " + drive.Serial, task.LastException);
                    task.Dispose();
                    _failed = true;
                    return;
                }
                task.Dispose();

                // Mark the index as current for this instance, which RWPartnerPage checks next time.
                BackupIndexLocation location = manager.GetLocationForSerial(drive.Serial, partnerId, BackupIndexType.Remote);
                location.RemoteIsCurrent = true;
                manager.SetIndexRegistryString(drive.InstanceGuid.ToString(), drive.Serial, partnerId, BackupIndexType.Remote,
                    BackupIndexRegistryId.InstanceGUID, 0u, 0u);
                UserSettings.Settings.Save(PersistItems.BackupIndexManager);
            }
            e.Cancel = worker.CancellationPending;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            string text = e.UserState as string;
            if (text != null)
            {
                labelStatus.Text = text;
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (e.Error != null)
            {
                DiagHelper.LogException(DiagSeverity.Error, "IndexGetDialog worker failed", e.Error);
                _failed = true;
            }
            if (e.Cancelled || worker.CancellationPending)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else if (_failed)
            {
                // Stay open with the failure shown; the button now closes with Cancel.
                labelStatus.Text = Properties.Resources.IndexGetDialog_ConnectIndexFailed;
                buttonCancel.Text = "Close";
                buttonCancel.Enabled = true;
            }
            else
            {
                progressBar.Value = 100;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (worker.IsBusy)
            {
                buttonCancel.Enabled = false;
                worker.CancelAsync();
                lock (_taskLock)
                {
                    if (_task != null)
                    {
                        _task.Stop();
                    }
                }
            }
            else
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void IndexGetDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The download is stopped before the dialog goes away.
            if (worker.IsBusy)
            {
                e.Cancel = true;
                buttonCancel_Click(sender, e);
            }
        }

        private void InitializeComponent()
        {
            this.labelStatus = new Label();
            this.progressBar = new ProgressBar();
            this.buttonCancel = new Button();
            this.worker = new BackgroundWorker();
            this.SuspendLayout();
            this.labelStatus.Location = new Point(12, 12);
            this.labelStatus.Size = new Size(396, 32);
            this.labelStatus.Name = "labelStatus";
            this.progressBar.Location = new Point(12, 50);
            this.progressBar.Size = new Size(396, 18);
            this.progressBar.Name = "progressBar";
            this.buttonCancel.Location = new Point(333, 80);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.ClientSize = new Size(420, 115);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IndexGetDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Getting Backup Information";
            this.TitleStem = "Getting Backup Information";
            this.Load += new EventHandler(this.IndexGetDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.IndexGetDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
