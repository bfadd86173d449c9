namespace WelteLix
{
    partial class PWPreviewPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWPreviewPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.viewLogControl = new WelteLix.ViewLogControl();
            this.labelDescription = new System.Windows.Forms.Label();
            this.tabControlPreview = new System.Windows.Forms.TabControl();
            this.tabPagePreviewFiles = new System.Windows.Forms.TabPage();
            this.tabPagePreviewItems = new System.Windows.Forms.TabPage();
            this.listViewItems = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabControlPreview.SuspendLayout();
            this.tabPagePreviewFiles.SuspendLayout();
            this.tabPagePreviewItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // viewLogControl
            // 
            resources.ApplyResources(this.viewLogControl, "viewLogControl");
            this.viewLogControl.FailuresOnly = false;
            this.viewLogControl.Name = "viewLogControl";
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // tabControlPreview
            // 
            this.tabControlPreview.Controls.Add(this.tabPagePreviewFiles);
            this.tabControlPreview.Controls.Add(this.tabPagePreviewItems);
            resources.ApplyResources(this.tabControlPreview, "tabControlPreview");
            this.tabControlPreview.Name = "tabControlPreview";
            this.tabControlPreview.SelectedIndex = 0;
            // 
            // tabPagePreviewFiles
            // 
            this.tabPagePreviewFiles.BackColor = System.Drawing.SystemColors.Window;
            this.tabPagePreviewFiles.Controls.Add(this.viewLogControl);
            resources.ApplyResources(this.tabPagePreviewFiles, "tabPagePreviewFiles");
            this.tabPagePreviewFiles.Name = "tabPagePreviewFiles";
            // 
            // tabPagePreviewItems
            // 
            this.tabPagePreviewItems.BackColor = System.Drawing.SystemColors.Window;
            this.tabPagePreviewItems.Controls.Add(this.listViewItems);
            resources.ApplyResources(this.tabPagePreviewItems, "tabPagePreviewItems");
            this.tabPagePreviewItems.Name = "tabPagePreviewItems";
            // 
            // listViewItems
            // 
            resources.ApplyResources(this.listViewItems, "listViewItems");
            this.listViewItems.FullRowSelect = true;
            this.listViewItems.GridLines = true;
            this.listViewItems.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewItems.Name = "listViewItems";
            this.listViewItems.SmallImageList = this.smallImageList;
            this.listViewItems.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewItems.UseCompatibleStateImageBehavior = false;
            this.listViewItems.View = System.Windows.Forms.View.Details;
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // PWPreviewPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControlPreview);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.Purge_PreviewHowItWorks;
            this.Name = "PWPreviewPage";
            this.ProgressLabelText = "Preview";
            this.tabControlPreview.ResumeLayout(false);
            this.tabPagePreviewFiles.ResumeLayout(false);
            this.tabPagePreviewItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private ViewLogControl viewLogControl;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TabControl tabControlPreview;
        private System.Windows.Forms.TabPage tabPagePreviewFiles;
        private System.Windows.Forms.TabPage tabPagePreviewItems;
        private System.Windows.Forms.ListView listViewItems;
        private System.Windows.Forms.ImageList smallImageList;
    }
}
