using System;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Edits the backup set (UserSettings.BackupItemManager) through BackupSetControl. The control
    /// changes the items in memory; the caller saves them on OK and reloads them on Cancel.
    /// </summary>
    public class BackupSetEditDialog : ZalmeliaBaseForm
    {
        private Label labelDescription;
        private BackupSetControl backupSetControl;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        public BackupSetEditDialog()
        {
            InitializeComponent();
        }

        private void BackupSetEditDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            backupSetControl.RefreshItems();
        }

        private void BackupSetEditDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The size thread must not outlive the dialog.
            backupSetControl.CancelSizeThread();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.BackupSetEditDialog);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.backupSetControl = new BackupSetControl();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(521, 32);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Check the files and folders you want to back up.";
            this.backupSetControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.backupSetControl.BackColor = SystemColors.Window;
            this.backupSetControl.Location = new Point(12, 48);
            this.backupSetControl.MinimumSize = new Size(357, 178);
            this.backupSetControl.Size = new Size(521, 289);
            this.backupSetControl.Name = "backupSetControl";
            this.backupSetControl.TabIndex = 0;
            this.linkLabelOnlineHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 357);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 3;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(377, 353);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(458, 353);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(545, 388);
            this.MinimumSize = new Size(420, 320);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.backupSetControl, this.linkLabelOnlineHelp,
                this.buttonOK, this.buttonCancel });
            this.MinimizeBox = false;
            this.Name = "BackupSetEditDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Backup Set";
            this.TitleStem = "Edit Backup Set";
            this.Load += new EventHandler(this.BackupSetEditDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.BackupSetEditDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
