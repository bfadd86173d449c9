using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Repairs the backup information a partner holds for this computer: the drives the user
    /// checks are queued for repair with a fresh remote backup, which the next backup to that
    /// partner carries out (with a full verify).
    /// </summary>
    public class RemoteIndexRepairDialog : ZalmeliaBaseForm
    {
        private int _partnerId;

        private Label labelInstructions;
        private CheckedListBox checkedListBoxDrives;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="partnerId">The partner whose copy needs repair.</param>
        public RemoteIndexRepairDialog(int partnerId)
        {
            _partnerId = partnerId;
            InitializeComponent();
        }

        private class DriveItem
        {
            public string Serial;
            public override string ToString()
            {
                return MiscHelper.GetDriveDisplayString(Serial);
            }
        }

        private void RemoteIndexRepairDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            labelInstructions.Text = Properties.Resources.RemoteIndexRepairDialog_Instructions;
            if (UserSettings.Settings.BackupPartnerManager.HasPartner(_partnerId))
            {
                Text = TitleStem + " - " + UserSettings.Settings.BackupPartnerManager.GetPartner(_partnerId).DisplayName;
            }

            // The drives the partner reported broken; with none recorded, every backed-up drive.
            StringCollection serials = UserSettings.Settings.RemoteTaskManager.GetRemoteBrokenSerials(_partnerId);
            if (serials.Count == 0)
            {
                serials = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();
            }
            foreach (string serial in serials)
            {
                checkedListBoxDrives.Items.Add(new DriveItem { Serial = serial }, true);
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            buttonOK.Enabled = checkedListBoxDrives.CheckedItems.Count > 0;
        }

        private void checkedListBoxDrives_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // CheckedItems changes only after this event, so update once it has.
            BeginInvoke(new MethodInvoker(UpdateButtons));
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            foreach (DriveItem item in checkedListBoxDrives.CheckedItems)
            {
                UserSettings.Settings.RemoteTaskManager.AddRemoteRepairSerial(_partnerId, item.Serial);
                UserSettings.Settings.RemoteTaskManager.AddRemoteBackupSerial(_partnerId, item.Serial);
            }
            UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
            UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.DownloadBackupIndex, _partnerId);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.RemoteIndexRepairDialog);
        }

        private void InitializeComponent()
        {
            this.labelInstructions = new Label();
            this.checkedListBoxDrives = new CheckedListBox();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelInstructions.Location = new Point(12, 12);
            this.labelInstructions.Size = new Size(396, 45);
            this.labelInstructions.Name = "labelInstructions";
            this.checkedListBoxDrives.CheckOnClick = true;
            this.checkedListBoxDrives.Location = new Point(12, 60);
            this.checkedListBoxDrives.Size = new Size(396, 100);
            this.checkedListBoxDrives.Name = "checkedListBoxDrives";
            this.checkedListBoxDrives.TabIndex = 0;
            this.checkedListBoxDrives.ItemCheck += new ItemCheckEventHandler(this.checkedListBoxDrives_ItemCheck);
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 180);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 3;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(252, 176);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Repair";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(333, 176);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(420, 211);
            this.Controls.AddRange(new Control[] { this.labelInstructions, this.checkedListBoxDrives, this.linkLabelOnlineHelp,
                this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteIndexRepairDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Repair Partner Backup";
            this.TitleStem = "Repair Partner Backup";
            this.Load += new EventHandler(this.RemoteIndexRepairDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
