/*
 * Shows special folders whose current location differs from the recorded one, and asks the user a
 * yes/no question about them. The caller passes the changed mappings to the constructor. Load
 * fills a three-column list of display name, expected path and actual path, adding the folder's
 * icon where one exists, and each button closes the dialog with its own result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix {
    public class RWSpecialFolderChanged : ZalmeliaBaseForm {

        private List<SpecialFolderMapping> _changedFolders;

        private System.ComponentModel.IContainer components;
        private Button buttonYes;
        private Button buttonNo;
        private PictureBox pictureBoxQuestion;
        private Label labelDescription;
        private ListView listView;
        private ImageList imageList;
        private LinkLabel linkOnlineHelp;

        /// <summary>
        /// The list is only stored here and read when Load runs, so it must be non-null by then, or
        /// the foreach there throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public RWSpecialFolderChanged(List<SpecialFolderMapping> changedFolders) {
            InitializeComponent();
            _changedFolders = changedFolders;
        }

        private void RWSpecialFolderChanged_Load(object sender, EventArgs e) {
            Icon = Properties.Resources.ZalmeliaIcon16;
            pictureBoxQuestion.Image = SystemIcons.Question.ToBitmap();

            listView.BeginUpdate();
            listView.Columns.Add(Properties.Resources.RWSpecialFolderChanged_ColumnNameFolder);
            listView.Columns.Add(Properties.Resources.RWSpecialFolderChanged_ColumnNameOriginal);
            listView.Columns.Add(Properties.Resources.RWSpecialFolderChanged_ColumnNameCurrent);
            // Icons are keyed by the row's display text; a row whose folder has no icon is shown
            // without one.
            foreach (SpecialFolderMapping folder in _changedFolders) {
                ListViewItem item = listView.Items.Add(SpecialFolderMapping.GetZalmeliaSpecialFolderDisplayName(folder.Folder));
                item.SubItems.Add(folder.ExpectedPath);
                item.SubItems.Add(folder.ActualPath);
                System.Drawing.Icon icon = SpecialFolderMapping.GetZalmeliaSpecialFolderIcon(folder.Folder);
                if (icon != null) {
                    imageList.Images.Add(item.Text, icon);
                    item.ImageKey = item.Text;
                }
            }
            // Columns are sized after all rows exist so they fit the longest entry; BeginUpdate
            // and EndUpdate keep the list from repainting while it is filled.
            foreach (ColumnHeader header in listView.Columns) {
                header.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            listView.EndUpdate();
        }

        /// <summary>
        /// Closes with Yes, while the No button below closes with No.
        /// </summary>
        private void buttonYes_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void buttonNo_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.No;
            Close();
        }

        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            HelpLauncher.ShowTopic(HelpTopic.CommonFoldersChangedWizard);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWSpecialFolderChanged));
            buttonYes = new Button();
            buttonNo = new Button();
            pictureBoxQuestion = new PictureBox();
            labelDescription = new Label();
            listView = new ListView();
            imageList = new ImageList(components);
            linkOnlineHelp = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)pictureBoxQuestion).BeginInit();
            SuspendLayout();

            resources.ApplyResources(buttonYes, "buttonYes");
            buttonYes.Name = "buttonYes";
            buttonYes.UseVisualStyleBackColor = true;
            buttonYes.Click += new EventHandler(buttonYes_Click);

            resources.ApplyResources(buttonNo, "buttonNo");
            buttonNo.DialogResult = DialogResult.Cancel;
            buttonNo.Name = "buttonNo";
            buttonNo.UseVisualStyleBackColor = true;
            buttonNo.Click += new EventHandler(buttonNo_Click);

            resources.ApplyResources(pictureBoxQuestion, "pictureBoxQuestion");
            pictureBoxQuestion.Name = "pictureBoxQuestion";
            pictureBoxQuestion.TabStop = false;

            resources.ApplyResources(labelDescription, "labelDescription");
            labelDescription.Name = "labelDescription";

            resources.ApplyResources(listView, "listView");
            listView.FullRowSelect = true;
            listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView.HideSelection = false;
            listView.MultiSelect = false;
            listView.Name = "listView";
            listView.SmallImageList = imageList;
            listView.Sorting = SortOrder.Ascending;
            listView.UseCompatibleStateImageBehavior = false;
            listView.View = View.Details;

            imageList.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(imageList, "imageList");
            imageList.TransparentColor = Color.Transparent;

            resources.ApplyResources(linkOnlineHelp, "linkOnlineHelp");
            linkOnlineHelp.BackColor = Color.Transparent;
            linkOnlineHelp.Name = "linkOnlineHelp";
            linkOnlineHelp.TabStop = true;
            linkOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkOnlineHelp_LinkClicked);

            AcceptButton = buttonYes;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            BottomMarginControl = buttonNo;
            CancelButton = buttonNo;
            Controls.Add(linkOnlineHelp);
            Controls.Add(listView);
            Controls.Add(labelDescription);
            Controls.Add(pictureBoxQuestion);
            Controls.Add(buttonNo);
            Controls.Add(buttonYes);
            MinimizeBox = false;
            Name = "RWSpecialFolderChanged";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Show;
            TitleStem = "Common Folders Have Moved";
            Load += new EventHandler(RWSpecialFolderChanged_Load);
            ((System.ComponentModel.ISupportInitialize)pictureBoxQuestion).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
