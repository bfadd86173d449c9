using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// The partner holds more than one backup of the same drive (same serial, different
    /// instances): the user picks the one to restore from. SelectedGuid is the chosen instance; it
    /// starts as the most recently changed backup.
    /// </summary>
    public class RWResolveDrive : ZalmeliaBaseForm
    {
        private List<PeerCommDriveMessage> _drives;
        private Guid _selectedGuid;

        private Label labelDescription;
        private ComboBox comboBoxDrives;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;

        /// <param name="duplicates">The partner's backups of one drive serial.</param>
        public RWResolveDrive(List<PeerCommDriveMessage> duplicates)
        {
            if (duplicates == null) throw new ArgumentNullException("duplicates");
            _drives = duplicates;
            InitializeComponent();

            PeerCommDriveMessage newest = null;
            foreach (PeerCommDriveMessage drive in _drives)
            {
                comboBoxDrives.Items.Add(new DriveItem(drive));
                if (newest == null || drive.IndexLastModified > newest.IndexLastModified)
                {
                    newest = drive;
                }
            }
            if (newest != null)
            {
                _selectedGuid = newest.InstanceGuid;
                comboBoxDrives.SelectedIndex = _drives.IndexOf(newest);
            }
        }

        /// <summary>
        /// The instance GUID of the chosen backup.
        /// </summary>
        public Guid SelectedGuid
        {
            get { return _selectedGuid; }
        }

        private class DriveItem
        {
            public PeerCommDriveMessage Drive;

            public DriveItem(PeerCommDriveMessage drive)
            {
                Drive = drive;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}: {2} - {3} {4:g}, {5:g}",
                    Properties.Resources.RWResolveDrive_ComboItem, Drive.HintLetter, Drive.VolumeLabel,
                    Properties.Resources.RWResolveDrive_ComboItemCreated, Drive.IndexCreated, Drive.IndexLastModified);
            }
        }

        private void RWResolveDrive_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
        }

        private void comboBoxDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            DriveItem item = comboBoxDrives.SelectedItem as DriveItem;
            if (item != null)
            {
                _selectedGuid = item.Drive.InstanceGuid;
            }
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.RWResolveDrive);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.comboBoxDrives = new ComboBox();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(456, 45);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Your partner has more than one backup of this drive. Choose the backup to restore from.";
            this.comboBoxDrives.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxDrives.Location = new Point(12, 62);
            this.comboBoxDrives.Size = new Size(456, 23);
            this.comboBoxDrives.Name = "comboBoxDrives";
            this.comboBoxDrives.TabIndex = 0;
            this.comboBoxDrives.SelectedIndexChanged += new EventHandler(this.comboBoxDrives_SelectedIndexChanged);
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 110);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 2;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(393, 106);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(480, 141);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.comboBoxDrives, this.linkLabelOnlineHelp, this.buttonOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RWResolveDrive";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Choose a Backup";
            this.TitleStem = "Choose a Backup";
            this.Load += new EventHandler(this.RWResolveDrive_Load);
            this.ResumeLayout(false);
        }
    }
}
