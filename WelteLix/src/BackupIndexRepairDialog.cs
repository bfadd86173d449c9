using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Repairs a backup location's index (BackupIndexManager.RepairIndex) on a background thread
    /// and closes itself when that finishes. A failure is left in Exception for the caller.
    /// </summary>
    public class BackupIndexRepairDialog : ZalmeliaBaseForm
    {
        private BackupIndexLocation _location;
        private Exception _exception;

        private Label labelDescription;
        private ProgressBar progressBar;
        private BackgroundWorker worker;

        public BackupIndexRepairDialog(BackupIndexLocation location)
        {
            if (location == null) throw new ArgumentNullException("location");
            _location = location;
            InitializeComponent();
            labelDescription.Font = UserSettings.Settings.FontNormalBold;
        }

        /// <summary>
        /// What made the repair fail, or null when it succeeded.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        private void BackupIndexRepairDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            Win32Helper.FormMenuCloseButtonState(Handle, true);
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "BackupIndexRepairDialog_worker_DoWork";
            DiagHelper.LogThreadStart(Thread.CurrentThread);
            try
            {
                UserSettings.Settings.BackupIndexManager.RepairIndex(_location.Key);
            }
            finally
            {
                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            _exception = e.Error;
            _closeAllowed = true;
            DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Abort;
            Close();
        }

        private bool _closeAllowed;

        private void BackupIndexRepairDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The repair cannot be interrupted; the dialog stays until it ends.
            if (!_closeAllowed)
            {
                e.Cancel = true;
            }
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.progressBar = new ProgressBar();
            this.worker = new BackgroundWorker();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(396, 45);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Repairing the backup location. Please wait...";
            this.progressBar.Location = new Point(12, 62);
            this.progressBar.Size = new Size(396, 16);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.Name = "progressBar";
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.progressBar;
            this.ClientSize = new Size(420, 94);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupIndexRepairDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Repairing Backup Location";
            this.TitleStem = "Repairing Backup Location";
            this.Load += new EventHandler(this.BackupIndexRepairDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.BackupIndexRepairDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
