namespace WelteLix
{
    public partial class BackupSetControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupSetControl));
            this.labelInstructions = new System.Windows.Forms.Label();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonAddFolder = new System.Windows.Forms.Button();
            this.buttonAddFile = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelSize = new System.Windows.Forms.Label();
            this.contextMenuListView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sep1toolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.addFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFilesetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sep2toolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectNoneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.restoreDefaultItemsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkShowSize = new System.Windows.Forms.LinkLabel();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.toolTipBackupSetControl = new System.Windows.Forms.ToolTip(this.components);
            this.listView = new ZalmeliaSetSelectListView();
            this.contextMenuListView.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelInstructions
            // 
            resources.ApplyResources(this.labelInstructions, "labelInstructions");
            this.labelInstructions.Name = "labelInstructions";
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // buttonAddFolder
            // 
            resources.ApplyResources(this.buttonAddFolder, "buttonAddFolder");
            this.buttonAddFolder.Name = "buttonAddFolder";
            this.buttonAddFolder.UseVisualStyleBackColor = true;
            this.buttonAddFolder.Click += new System.EventHandler(this.buttonAddFolder_Click);
            // 
            // buttonAddFile
            // 
            resources.ApplyResources(this.buttonAddFile, "buttonAddFile");
            this.buttonAddFile.Name = "buttonAddFile";
            this.buttonAddFile.UseVisualStyleBackColor = true;
            this.buttonAddFile.Click += new System.EventHandler(this.buttonAddFile_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // labelSize
            // 
            resources.ApplyResources(this.labelSize, "labelSize");
            this.labelSize.Name = "labelSize";
            // 
            // contextMenuListView
            // 
            this.contextMenuListView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.sep1toolStripMenuItem,
            this.addFolderToolStripMenuItem,
            this.addFileToolStripMenuItem,
            this.addFilesetToolStripMenuItem,
            this.sep2toolStripMenuItem,
            this.selectAllToolStripMenuItem,
            this.selectNoneToolStripMenuItem,
            this.toolStripMenuItem1,
            this.restoreDefaultItemsToolStripMenuItem});
            this.contextMenuListView.Name = "contextMenuListView";
            this.contextMenuListView.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenuListView, "contextMenuListView");
            this.contextMenuListView.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuListView_Closed);
            this.contextMenuListView.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuListView_Opening);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // sep1toolStripMenuItem
            // 
            this.sep1toolStripMenuItem.Name = "sep1toolStripMenuItem";
            resources.ApplyResources(this.sep1toolStripMenuItem, "sep1toolStripMenuItem");
            // 
            // addFolderToolStripMenuItem
            // 
            this.addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
            resources.ApplyResources(this.addFolderToolStripMenuItem, "addFolderToolStripMenuItem");
            this.addFolderToolStripMenuItem.Click += new System.EventHandler(this.addFolderToolStripMenuItem_Click);
            // 
            // addFileToolStripMenuItem
            // 
            this.addFileToolStripMenuItem.Name = "addFileToolStripMenuItem";
            resources.ApplyResources(this.addFileToolStripMenuItem, "addFileToolStripMenuItem");
            this.addFileToolStripMenuItem.Click += new System.EventHandler(this.addFileToolStripMenuItem_Click);
            // 
            // addFilesetToolStripMenuItem
            // 
            this.addFilesetToolStripMenuItem.Name = "addFilesetToolStripMenuItem";
            resources.ApplyResources(this.addFilesetToolStripMenuItem, "addFilesetToolStripMenuItem");
            this.addFilesetToolStripMenuItem.Click += new System.EventHandler(this.addFilesetToolStripMenuItem_Click);
            // 
            // sep2toolStripMenuItem
            // 
            this.sep2toolStripMenuItem.Name = "sep2toolStripMenuItem";
            resources.ApplyResources(this.sep2toolStripMenuItem, "sep2toolStripMenuItem");
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // selectNoneToolStripMenuItem
            // 
            this.selectNoneToolStripMenuItem.Name = "selectNoneToolStripMenuItem";
            resources.ApplyResources(this.selectNoneToolStripMenuItem, "selectNoneToolStripMenuItem");
            this.selectNoneToolStripMenuItem.Click += new System.EventHandler(this.selectNoneToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // restoreDefaultItemsToolStripMenuItem
            // 
            this.restoreDefaultItemsToolStripMenuItem.Name = "restoreDefaultItemsToolStripMenuItem";
            resources.ApplyResources(this.restoreDefaultItemsToolStripMenuItem, "restoreDefaultItemsToolStripMenuItem");
            this.restoreDefaultItemsToolStripMenuItem.Click += new System.EventHandler(this.restoreDefaultItemsToolStripMenuItem_Click);
            // 
            // linkShowSize
            // 
            resources.ApplyResources(this.linkShowSize, "linkShowSize");
            this.linkShowSize.Name = "linkShowSize";
            this.linkShowSize.TabStop = true;
            this.linkShowSize.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowSize_LinkClicked);
            // 
            // timer
            // 
            this.timer.Interval = 250;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            this.listView.CheckBoxes = true;
            this.listView.ContextMenuStrip = this.contextMenuListView;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.Name = "listView";
            this.listView.SmallImageList = this.smallImageList;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ZalmeliaDoubleClick += new ZalmeliaSetSelectListView.ZalmeliaDoubleClickEventHandler(this.listView_ZalmeliaDoubleClick);
            this.listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_ItemChecked);
            this.listView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listView_MouseClick);
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
            // 
            // BackupSetControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.linkShowSize);
            this.Controls.Add(this.labelSize);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonAddFile);
            this.Controls.Add(this.buttonAddFolder);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.labelInstructions);
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(357, 178);
            this.Name = "BackupSetControl";
            this.Load += new System.EventHandler(this.BackupSetControl_Load);
            this.contextMenuListView.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelInstructions;
        private ZalmeliaSetSelectListView listView;
        private System.Windows.Forms.Button buttonAddFolder;
        private System.Windows.Forms.Button buttonAddFile;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelSize;
        private System.Windows.Forms.ImageList smallImageList;
        private System.Windows.Forms.ContextMenuStrip contextMenuListView;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator sep1toolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFilesetToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator sep2toolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectNoneToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem restoreDefaultItemsToolStripMenuItem;
        private System.Windows.Forms.LinkLabel linkShowSize;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.ToolTip toolTipBackupSetControl;
    }
}
