using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Changes which backed-up version of a file a restore item restores. Lists the file's
    /// versions from the backup index; OK writes the chosen version (and whether it is a deleted
    /// file) back into the item.
    /// </summary>
    public class RestoreFileEditDialog : ZalmeliaBaseForm
    {
        private RestoreItem _item;

        private Label labelFile;
        private TextBox textBoxFile;
        private ListView listViewVersions;
        private ColumnHeader columnVersion;
        private ColumnHeader columnDate;
        private ColumnHeader columnSize;
        private ColumnHeader columnDeleted;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="item">A file restore item (File or DeletedFile) with Serial and FilePath set.</param>
        public RestoreFileEditDialog(RestoreItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            _item = item;
            InitializeComponent();
        }

        private void RestoreFileEditDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            textBoxFile.Text = _item.FilePath;
            columnVersion.Text = Properties.Resources.IndexBrowseDialog_ColumnVersion;
            columnDate.Text = Properties.Resources.IndexBrowseDialog_ColumnDate;
            columnSize.Text = Properties.Resources.IndexBrowseDialog_ColumnSize;
            columnDeleted.Text = Properties.Resources.IndexBrowseDialog_ColumnDeleted;

            Cursor = Cursors.WaitCursor;
            // Listing the drives first sets up the drive mapping the version query relies on.
            DelegateFilesystemBKIND filesystem = new DelegateFilesystemBKIND(true);
            filesystem.DelGetDrives(true);
            ZalmeliaSetSelectFileInfo[] versions = filesystem.DelGetFileVersions(_item.Serial, _item.FilePath);
            Cursor = Cursors.Default;

            if (versions != null)
            {
                foreach (ZalmeliaSetSelectFileInfo version in versions)
                {
                    ListViewItem row = new ListViewItem(version.Version.ToString(CultureInfo.CurrentCulture));
                    row.SubItems.Add(version.LastModified.ToString(CultureInfo.CurrentCulture));
                    row.SubItems.Add(MiscHelper.GetSizeStringKB(version.Length));
                    row.SubItems.Add(version.Deleted ? Properties.Resources.IndexBrowseDialog_ColumnDeleted : string.Empty);
                    row.Tag = version;
                    listViewVersions.Items.Add(row);
                    if (version.Version == _item.Version)
                    {
                        row.Selected = true;
                        row.EnsureVisible();
                    }
                }
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            buttonOK.Enabled = listViewVersions.SelectedItems.Count == 1;
        }

        private void listViewVersions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void listViewVersions_DoubleClick(object sender, EventArgs e)
        {
            if (buttonOK.Enabled)
            {
                buttonOK_Click(sender, e);
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            ZalmeliaSetSelectFileInfo version = (ZalmeliaSetSelectFileInfo)listViewVersions.SelectedItems[0].Tag;
            _item.Version = version.Version;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.RestoreFileEditDialog);
        }

        private void InitializeComponent()
        {
            this.labelFile = new Label();
            this.textBoxFile = new TextBox();
            this.listViewVersions = new ListView();
            this.columnVersion = new ColumnHeader();
            this.columnDate = new ColumnHeader();
            this.columnSize = new ColumnHeader();
            this.columnDeleted = new ColumnHeader();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelFile.Location = new Point(12, 15);
            this.labelFile.Size = new Size(60, 18);
            this.labelFile.Name = "labelFile";
            this.labelFile.Text = "File:";
            this.textBoxFile.Location = new Point(78, 12);
            this.textBoxFile.Size = new Size(370, 23);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.ReadOnly = true;
            this.textBoxFile.TabStop = false;
            this.columnVersion.Width = 60;
            this.columnDate.Width = 150;
            this.columnSize.Width = 90;
            this.columnSize.TextAlign = HorizontalAlignment.Right;
            this.columnDeleted.Width = 80;
            this.listViewVersions.Columns.AddRange(new ColumnHeader[] { this.columnVersion, this.columnDate, this.columnSize, this.columnDeleted });
            this.listViewVersions.FullRowSelect = true;
            this.listViewVersions.HideSelection = false;
            this.listViewVersions.MultiSelect = false;
            this.listViewVersions.Location = new Point(12, 44);
            this.listViewVersions.Size = new Size(436, 180);
            this.listViewVersions.Name = "listViewVersions";
            this.listViewVersions.TabIndex = 0;
            this.listViewVersions.View = View.Details;
            this.listViewVersions.SelectedIndexChanged += new EventHandler(this.listViewVersions_SelectedIndexChanged);
            this.listViewVersions.DoubleClick += new EventHandler(this.listViewVersions_DoubleClick);
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 241);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 3;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(292, 237);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(373, 237);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(460, 272);
            this.Controls.AddRange(new Control[] { this.labelFile, this.textBoxFile, this.listViewVersions, this.linkLabelOnlineHelp,
                this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RestoreFileEditDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Choose a Version";
            this.TitleStem = "Choose a Version";
            this.Load += new EventHandler(this.RestoreFileEditDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
