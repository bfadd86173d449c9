using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Browses what the backup indexes hold: drives and folders on the left, the chosen folder's
    /// sub-folders and files (with date, size, version and deleted state) on the right. In restore
    /// mode it reads the indexes the restore uses (local or the restore partner's) and shows where
    /// each item will be restored to.
    /// </summary>
    public class IndexBrowseDialog : ZalmeliaBaseForm
    {
        private bool _restoreMode;
        private DelegateFilesystemBKIND _filesystem;

        private SplitContainer splitContainer;
        private TreeView treeView;
        private ListView listView;
        private ColumnHeader columnName;
        private ColumnHeader columnDate;
        private ColumnHeader columnSize;
        private ColumnHeader columnType;
        private ColumnHeader columnVersion;
        private ColumnHeader columnDeleted;
        private ColumnHeader columnRestoreTo;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonClose;

        /// <param name="restoreMode">True when opened from the restore wizard.</param>
        public IndexBrowseDialog(bool restoreMode)
        {
            _restoreMode = restoreMode;
            InitializeComponent();
            _filesystem = new DelegateFilesystemBKIND(restoreMode);
            Text = TitleStem = restoreMode ? Properties.Resources.IndexBrowseDialog_RestoreModeTitle : Properties.Resources.IndexBrowseDialog_BackupModeTitle;
            columnName.Text = Properties.Resources.IndexBrowseDialog_ColumnName;
            columnDate.Text = Properties.Resources.IndexBrowseDialog_ColumnDate;
            columnSize.Text = Properties.Resources.IndexBrowseDialog_ColumnSize;
            columnType.Text = Properties.Resources.IndexBrowseDialog_ColumnType;
            columnVersion.Text = Properties.Resources.IndexBrowseDialog_ColumnVersion;
            columnDeleted.Text = Properties.Resources.IndexBrowseDialog_ColumnDeleted;
            columnRestoreTo.Text = Properties.Resources.IndexBrowseDialog_ColumnRestoreTo;
            if (!restoreMode)
            {
                listView.Columns.Remove(columnRestoreTo);
            }
        }

        private class NodeTag
        {
            public string Serial;
            public string Path;
            public bool Filled;
        }

        private void IndexBrowseDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            Cursor = Cursors.WaitCursor;
            treeView.BeginUpdate();
            ZalmeliaSetSelectDriveInfo[] drives = _filesystem.DelGetDrives(true);
            if (drives != null)
            {
                foreach (ZalmeliaSetSelectDriveInfo drive in drives)
                {
                    string label = string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name :
                        string.Format(CultureInfo.CurrentCulture, "{0} ({1})", drive.VolumeLabel, drive.Name);
                    treeView.Nodes.Add(MakeNode(label, drive.Serial, drive.FullPath, drive.Deleted));
                }
            }
            treeView.EndUpdate();
            Cursor = Cursors.Default;
            if (treeView.Nodes.Count > 0)
            {
                treeView.SelectedNode = treeView.Nodes[0];
            }
        }

        private TreeNode MakeNode(string text, string serial, string path, bool deleted)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = new NodeTag { Serial = serial, Path = path };
            if (deleted)
            {
                node.ForeColor = SystemColors.GrayText;
            }
            if (_filesystem.DelDirectoryContainsDirectories(serial, path, true))
            {
                // placeholder so the node can be expanded; filled on first expand
                node.Nodes.Add(string.Empty);
            }
            return node;
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            NodeTag tag = (NodeTag)e.Node.Tag;
            if (tag.Filled)
            {
                return;
            }
            tag.Filled = true;
            Cursor = Cursors.WaitCursor;
            treeView.BeginUpdate();
            e.Node.Nodes.Clear();
            ZalmeliaSetSelectDirectoryInfo[] dirs = _filesystem.DelGetDirectories(tag.Serial, tag.Path, true);
            if (dirs != null)
            {
                foreach (ZalmeliaSetSelectDirectoryInfo dir in dirs)
                {
                    e.Node.Nodes.Add(MakeNode(dir.Name, tag.Serial, dir.FullPath, dir.Deleted));
                }
            }
            treeView.EndUpdate();
            Cursor = Cursors.Default;
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            NodeTag tag = (NodeTag)e.Node.Tag;
            Cursor = Cursors.WaitCursor;
            listView.BeginUpdate();
            listView.Items.Clear();
            ZalmeliaSetSelectDirectoryInfo[] dirs = _filesystem.DelGetDirectories(tag.Serial, tag.Path, true);
            if (dirs != null)
            {
                foreach (ZalmeliaSetSelectDirectoryInfo dir in dirs)
                {
                    AddRow(dir.Name, dir.FullPath, dir.LastModified, null, Properties.Resources.IndexBrowseDialog_FileFolderDescription, null, dir.Deleted);
                }
            }
            ZalmeliaSetSelectFileInfo[] files = _filesystem.DelGetFiles(tag.Serial, tag.Path, true);
            if (files != null)
            {
                foreach (ZalmeliaSetSelectFileInfo file in files)
                {
                    AddRow(file.Name, file.FullPath, file.LastModified, MiscHelper.GetSizeStringKB(file.Length), file.Type,
                        file.Version.ToString(CultureInfo.CurrentCulture), file.Deleted);
                }
            }
            listView.EndUpdate();
            Cursor = Cursors.Default;
        }

        private void AddRow(string name, string fullPath, DateTime date, string size, string type, string version, bool deleted)
        {
            ListViewItem item = new ListViewItem(name);
            item.SubItems.Add(date == DateTime.MinValue ? string.Empty : date.ToString(CultureInfo.CurrentCulture));
            item.SubItems.Add(size ?? string.Empty);
            item.SubItems.Add(type ?? string.Empty);
            item.SubItems.Add(version ?? string.Empty);
            item.SubItems.Add(deleted ? Properties.Resources.IndexBrowseDialog_ColumnDeleted : string.Empty);
            if (_restoreMode)
            {
                item.SubItems.Add(GetRestorePath(fullPath));
            }
            if (deleted)
            {
                item.ForeColor = SystemColors.GrayText;
            }
            listView.Items.Add(item);
        }

        /// <summary>
        /// The original path, or the same path below the custom restore folder when the restore
        /// goes to a different location.
        /// </summary>
        private static string GetRestorePath(string fullPath)
        {
            if (!UserSettings.Settings.UseCustomRestorePath || string.IsNullOrEmpty(UserSettings.Settings.CustomRestorePath))
            {
                return fullPath;
            }
            string root = Path.GetPathRoot(fullPath) ?? string.Empty;
            return Path.Combine(UserSettings.Settings.CustomRestorePath, fullPath.Substring(root.Length));
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            // Opening a folder row selects it in the tree.
            if (listView.SelectedItems.Count != 1 || treeView.SelectedNode == null ||
                listView.SelectedItems[0].SubItems[3].Text != Properties.Resources.IndexBrowseDialog_FileFolderDescription)
            {
                return;
            }
            TreeNode parent = treeView.SelectedNode;
            parent.Expand();
            foreach (TreeNode child in parent.Nodes)
            {
                if (child.Text == listView.SelectedItems[0].Text)
                {
                    treeView.SelectedNode = child;
                    break;
                }
            }
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(_restoreMode ? HelpTopic.IndexBrowseDialogRestore : HelpTopic.IndexBrowseDialog);
        }

        private void InitializeComponent()
        {
            this.splitContainer = new SplitContainer();
            this.treeView = new TreeView();
            this.listView = new ListView();
            this.columnName = new ColumnHeader();
            this.columnDate = new ColumnHeader();
            this.columnSize = new ColumnHeader();
            this.columnType = new ColumnHeader();
            this.columnVersion = new ColumnHeader();
            this.columnDeleted = new ColumnHeader();
            this.columnRestoreTo = new ColumnHeader();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonClose = new Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splitContainer.Location = new Point(12, 12);
            this.splitContainer.Size = new Size(736, 400);
            this.splitContainer.SplitterDistance = 220;
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.Controls.Add(this.treeView);
            this.splitContainer.Panel2.Controls.Add(this.listView);
            // 
            // treeView
            // 
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Name = "treeView";
            this.treeView.TabIndex = 0;
            this.treeView.BeforeExpand += new TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // listView
            // 
            this.columnName.Width = 200;
            this.columnDate.Width = 130;
            this.columnSize.Width = 80;
            this.columnSize.TextAlign = HorizontalAlignment.Right;
            this.columnType.Width = 100;
            this.columnVersion.Width = 60;
            this.columnVersion.TextAlign = HorizontalAlignment.Right;
            this.columnDeleted.Width = 60;
            this.columnRestoreTo.Width = 250;
            this.listView.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnDate, this.columnSize,
                this.columnType, this.columnVersion, this.columnDeleted, this.columnRestoreTo });
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.Name = "listView";
            this.listView.TabIndex = 1;
            this.listView.View = View.Details;
            this.listView.DoubleClick += new EventHandler(this.listView_DoubleClick);
            // 
            // linkLabelOnlineHelp
            // 
            this.linkLabelOnlineHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 429);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 3;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(673, 425);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Text = "Close";
            this.buttonClose.TabIndex = 2;
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // IndexBrowseDialog
            // 
            this.CancelButton = this.buttonClose;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonClose;
            this.ClientSize = new Size(760, 460);
            this.MinimumSize = new Size(500, 300);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.Name = "IndexBrowseDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.IndexBrowseDialog_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
