using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Shows the space a partnership uses: by your backups at the partner (asked of the partner)
    /// and by the partner's backups on this computer (measured here). The last known figures show
    /// at once and are refreshed in the background.
    /// </summary>
    public class PartnerSpaceUsedDialog : ZalmeliaBaseForm
    {
        private BackupPartner _partner;

        private Label labelTitle;
        private Label labelUsedByYou;
        private Label labelUsedByYouValue;
        private Label labelUsedByPartner;
        private Label labelUsedByPartnerValue;
        private Label labelStatus;
        private Button buttonOK;
        private BackgroundWorker worker;

        public PartnerSpaceUsedDialog(BackupPartner partner)
        {
            if (partner == null) throw new ArgumentNullException("partner");
            _partner = partner;
            InitializeComponent();
        }

        private class SpaceResult
        {
            public long UsedByYou = -1;
            public long UsedByPartner;
        }

        private void PartnerSpaceUsedDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            Text = TitleStem + " - " + _partner.DisplayName;
            labelTitle.Text = Properties.Resources.PartnerSpaceUsedDialog_SpaceUsed;
            labelUsedByYou.Text = Properties.Resources.PartnerSpaceUsedDialog_UsedByYou;
            labelUsedByPartner.Text = Properties.Resources.PartnerSpaceUsedDialog_UsedByPartner;
            labelUsedByYouValue.Text = MiscHelper.GetSizeString(_partner.RemoteStoreSize, 2);
            labelUsedByPartnerValue.Text = MiscHelper.GetSizeString(_partner.LocalStoreSize, 2);
            labelStatus.Text = Properties.Resources.PartnerSpaceUsedDialog_Updating;
            worker.RunWorkerAsync(_partner.Id);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "PartnerSpaceUsedDialog.worker_DoWork";
            int partnerId = (int)e.Argument;
            SpaceResult result = new SpaceResult();

            // The partner's backups here: the squatter indexes held for it.
            List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Squatter);
            foreach (BackupIndexLocation location in locations)
            {
                if (location.BackupPartnerId == partnerId && Directory.Exists(location.IndexBasePath))
                {
                    MiscHelper.GetFolderSize(new DirectoryInfo(location.IndexBasePath), ref result.UsedByPartner, 0, null);
                }
            }

            // Our backups at the partner: the partner measures them.
            try
            {
                PeerCommStatusMessage status = UserSettings.Settings.PeerCommManager.GetUserStatus(partnerId);
                if (status != null)
                {
                    result.UsedByYou = status.UserSpaceUsed;
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PartnerSpaceUsedDialog: GetUserStatus failed", ex);
            }
            e.Result = result;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            SpaceResult result = e.Error == null ? e.Result as SpaceResult : null;
            if (e.Error != null)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PartnerSpaceUsedDialog worker failed", e.Error);
            }
            if (result != null)
            {
                _partner.LocalStoreSize = result.UsedByPartner;
                labelUsedByPartnerValue.Text = MiscHelper.GetSizeString(result.UsedByPartner, 2);
                if (result.UsedByYou >= 0)
                {
                    _partner.RemoteStoreSize = result.UsedByYou;
                    labelUsedByYouValue.Text = MiscHelper.GetSizeString(result.UsedByYou, 2);
                }
                UserSettings.Settings.Save(PersistItems.BackupPartnerManager);
            }
            labelStatus.Text = (result != null && result.UsedByYou >= 0) ? string.Empty : Properties.Resources.PartnerSpaceUsedDialog_UpdateFailed;
        }

        private void PartnerSpaceUsedDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Results that arrive after closing are dropped (IsDisposed check).
            worker.CancelAsync();
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelUsedByYou = new Label();
            this.labelUsedByYouValue = new Label();
            this.labelUsedByPartner = new Label();
            this.labelUsedByPartnerValue = new Label();
            this.labelStatus = new Label();
            this.buttonOK = new Button();
            this.worker = new BackgroundWorker();
            this.SuspendLayout();
            this.labelTitle.Location = new Point(12, 12);
            this.labelTitle.Size = new Size(316, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelUsedByYou.Location = new Point(24, 40);
            this.labelUsedByYou.Size = new Size(180, 18);
            this.labelUsedByYou.Name = "labelUsedByYou";
            this.labelUsedByYouValue.Location = new Point(210, 40);
            this.labelUsedByYouValue.Size = new Size(118, 18);
            this.labelUsedByYouValue.TextAlign = ContentAlignment.TopRight;
            this.labelUsedByYouValue.Name = "labelUsedByYouValue";
            this.labelUsedByPartner.Location = new Point(24, 64);
            this.labelUsedByPartner.Size = new Size(180, 18);
            this.labelUsedByPartner.Name = "labelUsedByPartner";
            this.labelUsedByPartnerValue.Location = new Point(210, 64);
            this.labelUsedByPartnerValue.Size = new Size(118, 18);
            this.labelUsedByPartnerValue.TextAlign = ContentAlignment.TopRight;
            this.labelUsedByPartnerValue.Name = "labelUsedByPartnerValue";
            this.labelStatus.Location = new Point(12, 92);
            this.labelStatus.Size = new Size(316, 18);
            this.labelStatus.Name = "labelStatus";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(253, 118);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.TabIndex = 0;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(340, 153);
            this.Controls.AddRange(new Control[] { this.labelTitle, this.labelUsedByYou, this.labelUsedByYouValue,
                this.labelUsedByPartner, this.labelUsedByPartnerValue, this.labelStatus, this.buttonOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PartnerSpaceUsedDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Space Used";
            this.TitleStem = "Space Used";
            this.Load += new EventHandler(this.PartnerSpaceUsedDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.PartnerSpaceUsedDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
