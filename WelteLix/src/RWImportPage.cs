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
    /// Wizard page for choosing a backup partner and its imported restore locations.
    /// </summary>
    public class RWImportPage : ZalmeliaBaseWizardPage
    {
        /// <summary>
        /// Set in the constructor and cleared on the first PageActivated, so the list view column
        /// is added only once per page instance.
        /// </summary>
        private bool _firstActivated;
        /// <summary>
        /// When true, the next AllowNextNavigation clears and rebuilds the drive maps; otherwise it
        /// only counts indexes still unmapped. A partner change sets it back to true.
        /// </summary>
        private bool _firstDriveMap;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelWelcomeText;
        private System.Windows.Forms.ComboBox comboBoxRemotePartners;
        private System.Windows.Forms.ListView listViewImport;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.Label labelImportedDrives;
        private System.Windows.Forms.ToolTip toolTipRWImportPage;
        private System.Windows.Forms.ImageList smallImageList;

        /// <summary>
        /// The constructor.
        /// </summary>
        public RWImportPage()
        {
            InitializeComponent();

            // Override the font of the Title control to use the WizardHeadline font.
            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

            // Initialize state flag.
            _firstActivated = true;
            _firstDriveMap = true;
        }

        /// <summary>
        /// Performs tasks when this page is about to become active.
        /// </summary>
        public override void PageActivated()
        {
            // Adding the column on every activation would stack duplicate columns. The width is
            // taken here rather than in the constructor, so it is only read once the page is about
            // to show.
            if (_firstActivated)
            {
                _firstActivated = false;

                // Set up our list view to have a single column
                this.listViewImport.Columns.Add(String.Empty, this.listViewImport.Width - 10);
            }

            // Always repopulate the list when coming back to this page.
            this.PopulatePartnerList();
        }

        /// <summary>
        /// Return true/false depending on whether the previous and next pages are allowed to happen
        /// </summary>
        /// <returns></returns>
        public override bool AllowNextNavigation()
        {
            bool success = true;
            int driveCount = 0;

            // Check any mapped drive clashes
            // Update the drive maps.
            if (_firstDriveMap)
            {
                // A full remap runs once per partner selection. Later presses of Next only count
                // what is still unmapped, so drive letters already chosen in the clash dialog are
                // kept.
                driveCount = UserSettings.Settings.RedirectorManager.ClearAndMapDrives(UserSettings.Settings.BackupIndexManager,
                    UserSettings.Settings.RemoteRestorePartnerId, BackupIndexType.Imported);
                _firstDriveMap = false;
            }
            else
            {
                // Only the count of unmapped imported indexes for the current partner is used, to
                // decide whether the clash dialog is needed.
                driveCount = UserSettings.Settings.RedirectorManager.GetUnmappedIndexCount(UserSettings.Settings.BackupIndexManager,
                    UserSettings.Settings.RemoteRestorePartnerId, BackupIndexType.Imported);
            }

            // If there any location clashes we need to go through resolve them
            if (driveCount > 0)
            {
                // Any cancel of the clash dialog keeps the user on this page. _firstDriveMap stays
                // false, so the next attempt goes back to the unmapped count instead of a fresh
                // remap.
                using (DriveMapUpdateDialog dmDialog = new DriveMapUpdateDialog())
                {
                    // If the drive map clashes dialog is cancelled abort.
                    if (dmDialog.ShowDialog(this) != DialogResult.OK)
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        // Update the state of the wizard navigation buttons
        private void UpdateNextState()
        {
            // With no imported locations for the selected partner there is nothing to restore
            // from, so Next stays disabled. That includes having no partner selected at all.
            if (this.listViewImport.Items.Count == 0)
            {
                // Enable the Next button only if there is at least one location
                this.ButtonStates = WizardButtonStates.NextDisabled;
            }
            else
            {
                this.ButtonStates = WizardButtonStates.None;
            }
        }

        // Find all the restore partners
        private void PopulatePartnerList()
        {
            // The selection is captured before Items.Clear, because clearing the combo box drops
            // its SelectedItem.
            BackupPartner selectedPartner = null;

            // store off any existing selection so we can reinstate it later on
            if (this.comboBoxRemotePartners.SelectedItem != null)
            {
                selectedPartner = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
            }

            // Clear existing items from the list
            this.comboBoxRemotePartners.Items.Clear();

            // Only do this if we are connected
            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                // Get a list of the partners
                List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetPartners(
                    LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                // If the Skype API is not attached, this loop never runs and the combo box is left
                // empty. The list view then ends up empty and Next is disabled.
                foreach (BackupPartner partner in partners)
                {
                    // And populate the drop down list
                    this.comboBoxRemotePartners.Items.Add(partner);

                    // If there was no valid selected partner on entry to this function then make a guess based on what is known about this partner
                    if (selectedPartner == null)
                    {
                        // With no prior selection, the first partner in list order that owns an
                        // imported, RemoteIsImport location gets picked. The known locations are
                        // re-fetched for each partner until one matches.
                        List<BackupIndexLocation> locs = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Imported);
                        foreach (BackupIndexLocation loc in locs)
                        {
                            if (loc.BackupPartnerId == partner.Id && loc.RemoteIsImport)
                            {
                                selectedPartner = partner;
                                break;
                            }
                        }
                    }
                }
            }

            // If we had a selected partner ensure it is reselected in the drop down list
            if ((selectedPartner != null) && (this.comboBoxRemotePartners.Items.Contains(selectedPartner)))
            {
                // Setting SelectedItem raises SelectedIndexChanged. That handler resets
                // _firstDriveMap, updates RemoteRestorePartnerId and fills the list view before
                // the calls below run.
                this.comboBoxRemotePartners.SelectedItem = selectedPartner;
            }

            UpdateNextState();

            // Ensure the item list is populated with the current parter selection
            PopulateListView();
        }

        private void PopulateListView()
        {
            // Clear the existing item list
            this.listViewImport.Items.Clear();

            BackupPartner partner = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
            if (partner != null)
            {
                // Get a list of the locations for this backup partner
                List<BackupIndexLocation> locs = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Imported);

                foreach (BackupIndexLocation loc in locs)
                {
                    if (loc.BackupPartnerId == partner.Id && loc.RemoteIsImport)
                    {
                        ListViewItem lvItem = new ListViewItem(loc.ToString());
                        // A location without a valid hint letter gets a null key and is still
                        // listed, just without an icon.
                        string imKey = this.AddRestoreDriveImage(loc.HintLetter);
                        if (imKey != null)
                        {
                            lvItem.ImageKey = imKey;
                        }
                        this.listViewImport.Items.Add(lvItem);
                    }
                }
            }
            // update the button state
            UpdateNextState();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string AddRestoreDriveImage(Char drive)
        {
            // Returns a key such as "C:\" for hint letter 'C'. For anything outside a–z or A–Z it
            // returns null.
            string key = null;

            try
            {
                // Only ASCII letters form a drive root. Any other char, including '\0', leaves key
                // null.
                if ((drive >= 'a' && drive <= 'z') || (drive >= 'A' && drive <= 'Z'))
                {
                    key = string.Format(CultureInfo.InvariantCulture, "{0}:\\", drive);

                    // Icons are cached by key in the shared image list, so each drive root is
                    // fetched only once per page.
                    if (!this.smallImageList.Images.ContainsKey(key))
                    {
                        this.smallImageList.Images.Add(key, Win32Helper.GetSmallIcon(key));
                    }
                }
            }
            catch
            {
                // If fetching or adding the icon fails, the item is shown without an image rather
                // than the failure aborting the population of the list.
                key = null;
            }

            return key;
        }

        private void buttonImport_Click(object sender, EventArgs e)
        {
            // The dialog result is ignored. An import may have changed the known locations even if
            // the dialog was not confirmed with OK.
            using (BackupIndexImportDialog impDialog = new BackupIndexImportDialog(null))
            {
                impDialog.ShowDialog();

                // Regardless of the outcome of the dialog always repopulate the locations in case we have made some new changes
                PopulateListView();
            }
        }

        /// <summary>
        /// The partner list is not rebuilt here. Only the locations shown and the remembered
        /// partner id change.
        /// </summary>
        private void comboBoxRemotePartners_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A change in the combo box partner selection means we will need to redo drive maps
            _firstDriveMap = true;
            BackupPartner partner = this.comboBoxRemotePartners.SelectedItem as BackupPartner;
            if (partner == null)
            {
                // A partner id of -1 marks that no partner is selected.
                UserSettings.Settings.RemoteRestorePartnerId = -1;
            }
            else
            {
                UserSettings.Settings.RemoteRestorePartnerId = partner.Id;
            }

            // Ensure the item list is populated with the current parter selection
            PopulateListView();
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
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
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelWelcomeText = new System.Windows.Forms.Label();
            this.comboBoxRemotePartners = new System.Windows.Forms.ComboBox();
            this.listViewImport = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonImport = new System.Windows.Forms.Button();
            this.labelImportedDrives = new System.Windows.Forms.Label();
            this.toolTipRWImportPage = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Verdana", 14.25F);
            this.labelTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelTitle.Location = new System.Drawing.Point(11, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(252, 23);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Import Restore Locations";
            // 
            // labelWelcomeText
            // 
            this.labelWelcomeText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelWelcomeText.Location = new System.Drawing.Point(28, 48);
            this.labelWelcomeText.Name = "labelWelcomeText";
            this.labelWelcomeText.Size = new System.Drawing.Size(521, 26);
            this.labelWelcomeText.TabIndex = 1;
            this.labelWelcomeText.Text = "Click Import if a backup partner has sent you an exported backup. Choose the partn" +
                "er whose export you want to restore from and click Next to continue.";
            // 
            // comboBoxRemotePartners
            // 
            this.comboBoxRemotePartners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRemotePartners.FormattingEnabled = true;
            this.comboBoxRemotePartners.Location = new System.Drawing.Point(31, 96);
            this.comboBoxRemotePartners.Name = "comboBoxRemotePartners";
            this.comboBoxRemotePartners.Size = new System.Drawing.Size(437, 21);
            this.comboBoxRemotePartners.TabIndex = 2;
            this.comboBoxRemotePartners.SelectedIndexChanged += new System.EventHandler(this.comboBoxRemotePartners_SelectedIndexChanged);
            // 
            // listViewImport
            // 
            this.listViewImport.FullRowSelect = true;
            this.listViewImport.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewImport.Location = new System.Drawing.Point(31, 144);
            this.listViewImport.Name = "listViewImport";
            this.listViewImport.Size = new System.Drawing.Size(437, 95);
            this.listViewImport.SmallImageList = this.smallImageList;
            this.listViewImport.TabIndex = 5;
            this.listViewImport.UseCompatibleStateImageBehavior = false;
            this.listViewImport.View = System.Windows.Forms.View.Details;
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // buttonImport
            // 
            this.buttonImport.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonImport.Location = new System.Drawing.Point(474, 96);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(75, 23);
            this.buttonImport.TabIndex = 3;
            this.buttonImport.Text = "&Import...";
            this.toolTipRWImportPage.SetToolTip(this.buttonImport, "Click to import an exported backup.");
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // labelImportedDrives
            // 
            this.labelImportedDrives.AutoSize = true;
            this.labelImportedDrives.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelImportedDrives.Location = new System.Drawing.Point(28, 128);
            this.labelImportedDrives.Name = "labelImportedDrives";
            this.labelImportedDrives.Size = new System.Drawing.Size(158, 13);
            this.labelImportedDrives.TabIndex = 4;
            this.labelImportedDrives.Text = "&Available Imported Locations:";
            // 
            // RWImportPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelImportedDrives);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.listViewImport);
            this.Controls.Add(this.comboBoxRemotePartners);
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.RWImport;
            this.Name = "RWImportPage";
            this.ProgressLabelText = "Import Locations";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
