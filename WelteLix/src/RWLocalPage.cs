/*
 * Lists the local backup locations available for restore and decides whether the wizard may move
 * past this page. On first activation it adds a single column and fills the list, enabling Next
 * only when at least one location exists; the Add button opens the location dialog and refills the
 * list. On Next, AllowNextNavigation runs three steps in order: an index health check, a
 * deleted-file scan, then drive mapping with clash resolution. Any failed or cancelled step stops
 * the sequence and blocks navigation. Three flags carry state between activations and Next
 * attempts.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

using CyveNix;
using UserSettings = CyveNix.UserSettings;

namespace WelteLix
{
    /// <summary>
    /// Wizard page listing the local backup locations available for restore.
    /// </summary>
    public class RWLocalPage : ZalmeliaBaseWizardPage
    {
        /// <summary>
        /// Set only when DeletedScanDialog returns OK; from then on the scan is skipped on later
        /// Next attempts for this page instance.
        /// </summary>
        private bool _deletedScanComplete;
        private bool _firstActivation;
        /// <summary>
        /// Starts true; after the first full mapping, later Next attempts only count unmapped
        /// indexes instead of rebuilding every map. No code in this class sets it back to true.
        /// </summary>
        private bool _firstDriveMap;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewLocal;
        private System.Windows.Forms.Label labelLocalDrives;
        private System.Windows.Forms.Button buttonAddLocal;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelWelcomeText;
        private System.Windows.Forms.ImageList smallImageList;
        private System.Windows.Forms.ToolTip toolTipRWLocalPage;

        /// <summary>
        /// The constructor.
        /// </summary>
        public RWLocalPage()
        {
            InitializeComponent();

            // Override the font of the Title control to use the WizardHeadline font.
            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
            _firstActivation = true;
            _firstDriveMap = true;
        }

        public override void PageActivated()
        {
            // The base activation runs before the local first-time setup.
            base.PageActivated();

            // The list is populated the first time the page is shown.
            if (_firstActivation)
            {
                _firstActivation = false;

                // Set up our list view to have a single column
                this.listViewLocal.Columns.Add(String.Empty, this.listViewLocal.Width - 10);

                // The list is filled only on the first activation; returning to the page keeps the
                // old items, and the Add button is the only other refresh path.
                PopulateLocalDriveList();
            }
        }

        /// <summary>
        /// Return true/false depending on whether the previous and next pages are allowed to happen
        /// </summary>
        /// <returns></returns>
        public override bool AllowNextNavigation()
        {
            bool success = true;

            // Make sure the navigation buttons are disabled during this processing sequence
            try
            {
                // Next, Back and Cancel stay disabled while the dialogs below run; the finally
                // block clears the states even if a dialog throws.
                this.ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

                // We always check the index state but only display elements that are broken
                bool displayIndexDialog = false;
                // This uses the overload without a type filter, unlike the list, which asks for
                // Local locations only.
                List<BackupIndexLocation> indexLocations = UserSettings.Settings.BackupIndexManager.GetKnownLocations();
                if (indexLocations.Count > 0)
                {
                    foreach (BackupIndexLocation loc in indexLocations)
                    {
                        // One bad status is enough to show the dialog, so the loop stops at the
                        // first bad one.
                        BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(loc.Serial, false, false);
                        if (BackupIndexManager.IndexStatusIsBad(status))
                        {
                            displayIndexDialog = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Having no known locations at all is treated like a broken index, so the user
                    // is sent to the dialog to add one.
                    displayIndexDialog = true;
                }

                if (displayIndexDialog)
                {
                    // Allow the user to select a new locations if he wants to
                    using (BackupIndexDialog indexDlgLocal = new BackupIndexDialog(null))
                    {
                        // Any result other than OK fails navigation, and the scan and mapping
                        // steps are then skipped.
                        if (indexDlgLocal.ShowDialog(this) != DialogResult.OK)
                        {
                            success = false;
                        }
                    }
                }

                // Run a scan
                if (success && !_deletedScanComplete)
                {
                    // Runs only if the earlier steps passed and no scan has finished yet; if it is
                    // cancelled, the next Next attempt runs it again.
                    using (DeletedScanDialog ddDialog = new DeletedScanDialog(false))
                    {
                        if (ddDialog.ShowDialog(this) == DialogResult.OK)
                        {
                            _deletedScanComplete = true;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }

                // Check any mapped drive clashes
                if (success)
                {
                    // Update the drive maps.
                    int driveCount = 0;
                    // The first pass clears and rebuilds the drive maps; later passes only count
                    // the indexes still unmapped. In both cases a count such as 2 opens the clash
                    // dialog, and only OK lets navigation go ahead.
                    if (_firstDriveMap)
                    {
                        driveCount = UserSettings.Settings.RedirectorManager.ClearAndMapDrives(UserSettings.Settings.BackupIndexManager);
                        _firstDriveMap = false;
                    }
                    else
                    {
                        driveCount = UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(UserSettings.Settings.BackupIndexManager);
                    }

                    // If there any location clashes we need to go through resolve them
                    if (driveCount > 0)
                    {
                        using (DriveMapUpdateDialog dmDialog = new DriveMapUpdateDialog())
                        {
                            // If the drive map clashes dialog is cancelled abort.
                            if (dmDialog.ShowDialog(this) != DialogResult.OK)
                            {
                                success = false;
                            }
                        }
                    }
                }
            }
            finally
            {
                this.ButtonStates = WizardButtonStates.None;
            }

            return success;
        }

        // Find all the local drives
        private void PopulateLocalDriveList()
        {
            // Clear existing items from the list
            this.listViewLocal.Items.Clear();

            // Only Local-type locations are listed.
            List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Local);
            
            foreach (BackupIndexLocation location in locations)
            {
                ListViewItem lvItem = new ListViewItem(location.ToString());
                string imKey = this.AddRestoreDriveImage(location.HintLetter);
                if (imKey != null)
                {
                    lvItem.ImageKey = imKey;
                }
                this.listViewLocal.Items.Add(lvItem);
            }

            // If there are any local locations then go next is valid
            if (this.listViewLocal.Items.Count > 0)
            {
                // Next is enabled as soon as one location exists, and disabled when the list is
                // empty.
                this.ButtonStates = WizardButtonStates.None;
            }
            else
            {
                this.ButtonStates = WizardButtonStates.NextDisabled;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string AddRestoreDriveImage(Char drive)
        {
            string key = null;

            try
            {
                // Only ASCII letters get an icon. For example, 'c' becomes the key "c:\"; a hint
                // that is not a letter returns null, and its item shows no image.
                if ((drive >= 'a' && drive <= 'z') || (drive >= 'A' && drive <= 'Z'))
                {
                    key = string.Format(CultureInfo.InvariantCulture, "{0}:\\", drive);

                    // Keys are per drive letter, so each drive's icon is fetched once and shared
                    // by every item on that drive.
                    if (!this.smallImageList.Images.ContainsKey(key))
                    {
                        this.smallImageList.Images.Add(key, Win32Helper.GetSmallIcon(key));
                    }
                }
            }
            catch
            {
                // Any failure while fetching the icon leaves the item without an image instead of
                // stopping the list fill.
                key = null;
            }

            return key;
        }

        private void buttonAddLocal_Click(object sender, EventArgs e)
        {
            using (BackupIndexDialog idxDialog = new BackupIndexDialog(null))
            {
                // The dialog result is ignored; the list is refreshed in every case, so changes
                // made in the dialog show up.
                idxDialog.ShowDialog(this);
            }

            // Repopulate the local drive list
            PopulateLocalDriveList();
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The container owns the image list and the tooltip, so disposing it releases them
                // too.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewLocal = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.labelLocalDrives = new System.Windows.Forms.Label();
            this.buttonAddLocal = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelWelcomeText = new System.Windows.Forms.Label();
            this.toolTipRWLocalPage = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // listViewLocal
            // 
            this.listViewLocal.FullRowSelect = true;
            this.listViewLocal.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewLocal.Location = new System.Drawing.Point(31, 112);
            this.listViewLocal.Name = "listViewLocal";
            this.listViewLocal.Size = new System.Drawing.Size(437, 95);
            this.listViewLocal.SmallImageList = this.smallImageList;
            this.listViewLocal.TabIndex = 3;
            this.listViewLocal.UseCompatibleStateImageBehavior = false;
            this.listViewLocal.View = System.Windows.Forms.View.Details;
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // labelLocalDrives
            // 
            this.labelLocalDrives.AutoSize = true;
            this.labelLocalDrives.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelLocalDrives.Location = new System.Drawing.Point(31, 96);
            this.labelLocalDrives.Name = "labelLocalDrives";
            this.labelLocalDrives.Size = new System.Drawing.Size(102, 13);
            this.labelLocalDrives.TabIndex = 2;
            this.labelLocalDrives.Text = "Available Locations:";
            // 
            // buttonAddLocal
            // 
            this.buttonAddLocal.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonAddLocal.Location = new System.Drawing.Point(474, 112);
            this.buttonAddLocal.Name = "buttonAddLocal";
            this.buttonAddLocal.Size = new System.Drawing.Size(75, 23);
            this.buttonAddLocal.TabIndex = 4;
            this.buttonAddLocal.Text = "&Add...";
            this.toolTipRWLocalPage.SetToolTip(this.buttonAddLocal, "Click to add or find additional local backup locations.");
            this.buttonAddLocal.UseVisualStyleBackColor = true;
            this.buttonAddLocal.Click += new System.EventHandler(this.buttonAddLocal_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Verdana", 14.25F);
            this.labelTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelTitle.Location = new System.Drawing.Point(11, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(237, 23);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Local Restore Locations";
            // 
            // labelWelcomeText
            // 
            this.labelWelcomeText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelWelcomeText.Location = new System.Drawing.Point(28, 48);
            this.labelWelcomeText.Name = "labelWelcomeText";
            this.labelWelcomeText.Size = new System.Drawing.Size(521, 26);
            this.labelWelcomeText.TabIndex = 1;
            this.labelWelcomeText.Text = "If you need to search for or add backup locations for restore click Add. When all" +
                " locations are listed click Next to continue.";
            // 
            // RWLocalPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.listViewLocal);
            this.Controls.Add(this.labelLocalDrives);
            this.Controls.Add(this.buttonAddLocal);
            this.HelpTopic = CyveNix.HelpTopic.RWLocal;
            this.Name = "RWLocalPage";
            this.ProgressLabelText = "Local Locations";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
