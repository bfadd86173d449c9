using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Edits a file-type backup item (BackupItemType.TypeList): its name, the file types
    /// (wildcards such as *.jpg) and the drives searched for them. OK writes the edits into the item.
    /// </summary>
    public class BackupTypeListEditDialog : ZalmeliaBaseForm
    {
        private BackupItem _item;

        private Label labelName;
        private TextBox textBoxName;
        private ListView listViewTypes;
        private ColumnHeader columnType;
        private ColumnHeader columnDescription;
        private TextBox textBoxType;
        private Button buttonAdd;
        private Button buttonRemove;
        private ListView listViewDrives;
        private ColumnHeader columnDrive;
        private ToolTip toolTip;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="item">A TypeList backup item; changed only when OK is pressed.</param>
        public BackupTypeListEditDialog(BackupItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            _item = item;
            InitializeComponent();
        }

        private void BackupTypeListEditDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            columnType.Text = Properties.Resources.BackupTypeListEditDialog_TypeColumnType;
            columnDescription.Text = Properties.Resources.BackupTypeListEditDialog_TypeColumnDescription;
            columnDrive.Text = Properties.Resources.BackupTypeListEditDialog_DriveColumnDrive;
            toolTip.SetToolTip(buttonAdd, Properties.Resources.BackupTypeListEditDialog_ToolTipAdd);
            toolTip.SetToolTip(buttonRemove, Properties.Resources.BackupTypeListEditDialog_ToolTipRemove);

            textBoxName.Text = _item.Name;
            foreach (string type in _item.TypeList)
            {
                AddType(type);
            }

            // Every fixed drive, checked when the item covers it; drives the item names that are
            // not present stay in the item unless unchecked here.
            List<string> serials = new List<string>();
            foreach (ZalmeliaDriveInfo drive in Win32Helper.GetDrives(GetDrivesOfType.DriveTypeFixed))
            {
                serials.Add(drive.Serial);
                ListViewItem row = new ListViewItem(MiscHelper.GetDriveDisplayString(drive.Serial));
                row.Tag = drive.Serial;
                row.Checked = _item.VolumeSerialList.Contains(drive.Serial);
                listViewDrives.Items.Add(row);
            }
            foreach (string serial in _item.VolumeSerialList)
            {
                if (!serials.Contains(serial))
                {
                    ListViewItem row = new ListViewItem(MiscHelper.GetDriveDisplayString(serial));
                    row.Tag = serial;
                    row.Checked = true;
                    listViewDrives.Items.Add(row);
                }
            }
            UpdateButtons();
        }

        private void AddType(string type)
        {
            foreach (ListViewItem existing in listViewTypes.Items)
            {
                if (string.Equals(existing.Text, type, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            ListViewItem row = new ListViewItem(type);
            row.SubItems.Add(GetTypeDescription(type));
            listViewTypes.Items.Add(row);
        }

        private static string GetTypeDescription(string type)
        {
            string extension = Path.GetExtension(type);
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.TrimStart('.').ToUpperInvariant() + " file";
        }

        private void UpdateButtons()
        {
            buttonRemove.Enabled = listViewTypes.SelectedItems.Count > 0;
            buttonOK.Enabled = textBoxName.Text.Trim().Length > 0 && listViewTypes.Items.Count > 0;
        }

        private void Control_Changed(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            string type = textBoxType.Text.Trim();
            if (type.Length == 0)
            {
                // Nothing typed: pick a file of the wanted type.
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Title = Properties.Resources.BackupTypeListAddTypeDialog_OpenDialogTitle;
                    dlg.CheckFileExists = true;
                    if (dlg.ShowDialog(this) != DialogResult.OK || Path.GetExtension(dlg.FileName).Length == 0)
                    {
                        return;
                    }
                    type = Path.GetExtension(dlg.FileName);
                }
            }
            // "jpg", ".jpg" and "*.jpg" all mean *.jpg
            if (!type.Contains("*") && !type.Contains("?"))
            {
                type = "*." + type.TrimStart('.');
            }
            AddType(type.ToLowerInvariant());
            textBoxType.Text = string.Empty;
            UpdateButtons();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem row in listViewTypes.SelectedItems)
            {
                listViewTypes.Items.Remove(row);
            }
            UpdateButtons();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            _item.Name = textBoxName.Text.Trim();
            _item.TypeList.Clear();
            foreach (ListViewItem row in listViewTypes.Items)
            {
                _item.TypeList.Add(row.Text);
            }
            _item.VolumeSerialList.Clear();
            foreach (ListViewItem row in listViewDrives.Items)
            {
                if (row.Checked)
                {
                    _item.VolumeSerialList.Add((string)row.Tag);
                }
            }
            _item.UpdateTypeListIconAndDescription();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.BackupTypeListEditDialog);
        }

        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.listViewTypes = new ListView();
            this.columnType = new ColumnHeader();
            this.columnDescription = new ColumnHeader();
            this.textBoxType = new TextBox();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.listViewDrives = new ListView();
            this.columnDrive = new ColumnHeader();
            this.toolTip = new ToolTip();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelName.Location = new Point(12, 15);
            this.labelName.Size = new Size(60, 18);
            this.labelName.Name = "labelName";
            this.labelName.Text = "&Name:";
            this.textBoxName.Location = new Point(78, 12);
            this.textBoxName.Size = new Size(370, 23);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.TabIndex = 0;
            this.textBoxName.TextChanged += new EventHandler(this.Control_Changed);
            this.columnType.Width = 120;
            this.columnDescription.Width = 190;
            this.listViewTypes.Columns.AddRange(new ColumnHeader[] { this.columnType, this.columnDescription });
            this.listViewTypes.FullRowSelect = true;
            this.listViewTypes.HideSelection = false;
            this.listViewTypes.Location = new Point(12, 44);
            this.listViewTypes.Size = new Size(355, 150);
            this.listViewTypes.Name = "listViewTypes";
            this.listViewTypes.TabIndex = 1;
            this.listViewTypes.View = View.Details;
            this.listViewTypes.SelectedIndexChanged += new EventHandler(this.Control_Changed);
            this.textBoxType.Location = new Point(373, 44);
            this.textBoxType.Size = new Size(75, 23);
            this.textBoxType.Name = "textBoxType";
            this.textBoxType.TabIndex = 2;
            this.buttonAdd.Location = new Point(373, 73);
            this.buttonAdd.Size = new Size(75, 23);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.TabIndex = 3;
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            this.buttonRemove.Location = new Point(373, 102);
            this.buttonRemove.Size = new Size(75, 23);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.TabIndex = 4;
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            this.columnDrive.Width = 330;
            this.listViewDrives.CheckBoxes = true;
            this.listViewDrives.Columns.Add(this.columnDrive);
            this.listViewDrives.Location = new Point(12, 202);
            this.listViewDrives.Size = new Size(355, 100);
            this.listViewDrives.Name = "listViewDrives";
            this.listViewDrives.TabIndex = 5;
            this.listViewDrives.View = View.Details;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 320);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 8;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(292, 316);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.TabIndex = 6;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(373, 316);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(460, 351);
            this.Controls.AddRange(new Control[] { this.labelName, this.textBoxName, this.listViewTypes, this.textBoxType,
                this.buttonAdd, this.buttonRemove, this.listViewDrives, this.linkLabelOnlineHelp, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupTypeListEditDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit File Types";
            this.TitleStem = "Edit File Types";
            this.Load += new EventHandler(this.BackupTypeListEditDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
