/*
 * Hosts five settings pages in one dialog, with a side list view showing one icon per page, and
 * shows one page at a time. Load adds each page as a hidden child control, registers its inactive
 * and active images, creates a matching list item, sizes the form, and selects the initial page.
 * ShowCurrentPage swaps page visibility and icons and moves the Cancel-state subscription to the
 * shown page. A selection change asks the current page whether it may be left, and reverts the
 * selection if not. On closing, each page receives the dialog result, and any page reporting a
 * dirty backup set raises BackupSetDirty. Defining CODE_ANALYSIS keeps the SuppressMessage
 * attributes below in the build.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;

namespace WelteLix
{
    /// <summary>
    /// Represents the settings dialog.
    /// </summary>
    public class ZalmeliaSettingsDialog : ZalmeliaBaseForm
    {
    	/// <summary>
    	/// Suffix added to a page's display name to form the key of its active image; the bare
    	/// display name is the key of its inactive image.
    	/// </summary>
    	private const string HotKey = "Hot";

		/// <summary>
		/// List order fixes each page's index, and it matches both TabId and the order of list
		/// items created in Load.
		/// </summary>
		private List<ZalmeliaSettingsBasePage> _pages;
		private int _currentPage;
		private int _initialPage;
        /// <summary>
        /// List view index of the last accepted selection, or -1 until the first one is accepted;
        /// while it is -1, a selection change skips the SettingsCanChangePage check.
        /// </summary>
        private int _currentListViewSelection;
        /// <summary>
        /// Index last handled by the selection handler, so a repeated event for the same item
        /// returns at once.
        /// </summary>
        private int _lastListViewUpdateIndex;
        /// <summary>
        /// Reentrancy guard, because reselecting an item inside the selection handler raises
        /// SelectedIndexChanged again.
        /// </summary>
        private bool _selectedIndexUpdating;
        private bool _settingsFromCA;
        private bool _backupSetDirty;

        /// <summary>
        /// Page indexes for the initialPage argument, in the order the pages are added.
        /// </summary>
        public static class TabId
        {
            /// <summary>
            /// These values must stay in step with the order of the _pages.Add calls in the
            /// constructor.
            /// </summary>
            public const int Backup = 0;
            public const int SkypeFriends = 1;
            public const int Statistics = 2;
            public const int Advanced = 3;
            public const int About = 4;
        }

        /// <summary>
        /// Initializes an instance of the Zalmelia settings dialog.
        /// </summary>
        /// <param name="settingsFromCA">True if the Settings... command has been selected from the context menu.</param>
        /// <param name="zalmeliaControl">Reference to the Zalmelia control engine.</param>
        public ZalmeliaSettingsDialog(bool settingsFromCA, IZalmeliaControl zalmeliaControl) : this(settingsFromCA, zalmeliaControl, 0)
        {
        }

        /// <summary>
        /// Initializes an instance of the Zalmelia settings dialog, with an initial page.
        /// </summary>
		/// <param name="settingsFromCA">True if the Settings... command has been selected from the context menu.</param>
        /// <param name="zalmeliaControl">Reference to the Zalmelia control engine.</param>
        /// <param name="initialPage">Initial page to display.</param>
        public ZalmeliaSettingsDialog(bool settingsFromCA, IZalmeliaControl zalmeliaControl, int initialPage)
        {
            InitializeComponent();

			_settingsFromCA = settingsFromCA;

			// Only the backup, partners and advanced pages receive the control engine.
			_pages = new List<ZalmeliaSettingsBasePage>();
			_pages.Add(new ZalmeliaSettingsDialogBackupPage(zalmeliaControl));
			_pages.Add(new ZalmeliaSettingsDialogPartnersPage(zalmeliaControl));
			_pages.Add(new ZalmeliaSettingsDialogStatisticsPage());
			_pages.Add(new ZalmeliaSettingsDialogAdvancedPage(zalmeliaControl));
			_pages.Add(new ZalmeliaSettingsDialogAboutPage());

            _currentListViewSelection = -1;
            _lastListViewUpdateIndex = -1;

            // Out-of-range values are clamped rather than rejected: with five pages, 7 becomes 4
            // and -2 becomes 0.
            _initialPage = initialPage;
            if (_initialPage < 0)
            {
                _initialPage = 0;
            }
            if (_initialPage >= _pages.Count)
            {
                _initialPage = _pages.Count - 1;
            }
        }

        /// <summary>
        /// True if as part of the settings actions, a backup set that is part of the settings set has been changed.
        /// </summary>
        public bool BackupSetDirty
        {
            get { return _backupSetDirty; }
        }

		private void ResizeToFirstPage()
		{
			// Keeps the area outside the page area and adds the first page's height. For example,
			// Height 400, MarginTop 300 and a page 350 high give 450. Width places the page just
			// right of the divider, as Load does with Left.
			Height = _pages[0].Height + (Height - MarginTop);
			Width = _pages[0].Width + WizardDividerXOffset + 1;

            CenterToParent();
		}

		private void ShowCurrentPage()
		{
			// An out-of-range index is clamped and logged as an error instead of throwing.
			if (_currentPage < 0)
			{
				_currentPage = 0;
                ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Error, "Attempted to set a settings page less than zero");
			}

			if (_currentPage >= _pages.Count)
			{
				_currentPage = _pages.Count - 1;
                ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Error, "Attempted to set a settings page greater than the number of pages available");
            }

			for (int i = 0; i < _pages.Count; ++i)
			{
				if (i == _currentPage)
				{
					listViewPages.Items[_pages[i].DisplayName].ImageKey = _pages[i].DisplayName + HotKey;
					// Only the shown page is subscribed, so only it can enable or disable the
					// Cancel button.
					_pages[i].SettingsCancelState += new SettingsCancelStateEventHandler(ZalmeliaSettingsDialog_SettingsCancelState);
					_pages[i].Visible = true;
					ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, _pages[i].DisplayName + " settings page is activated");
                    _pages[i].SettingsPageActivated(_settingsFromCA);
				}
			}

			for (int i = 0; i < _pages.Count; ++i)
			{
				if (i != _currentPage)
				{
					// Removing a handler that was never added does nothing, so every other page
					// can be unsubscribed without checks.
					_pages[i].SettingsCancelState -= new SettingsCancelStateEventHandler(ZalmeliaSettingsDialog_SettingsCancelState);
					listViewPages.Items[_pages[i].DisplayName].ImageKey = _pages[i].DisplayName;
					_pages[i].Visible = false;
				}
			}

			listViewPages.InvalidateParentRect();
		}

		private void ZalmeliaSettingsDialog_Load(object sender, EventArgs e)
		{
			Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;

			// Each page must be added, given images and given a list item before the initial
			// selection below, because the lookups there depend on them.
			if (_pages == null || _pages.Count == 0)
			{
				throw new InvalidOperationException("Settings dialog requires at least one page");
			}

			foreach (ZalmeliaSettingsBasePage page in _pages)
			{
				Controls.Add(page);
				
				page.Visible = false;
				page.Show();

				page.Left = WizardDividerXOffset + 1;

				imageListPages.Images.Add(page.DisplayName, page.PageImageInactive);
				imageListPages.Images.Add(page.DisplayName + HotKey, page.PageImageActive);

				ListViewItem item = listViewPages.Items.Add(page.DisplayName);
				// Display names act as item names and image keys, so ShowCurrentPage and the
				// selection handler find pages by name; the names must be unique.
				item.Name = page.DisplayName;
				item.ImageKey = page.DisplayName;
			}

			ResizeToFirstPage();
			_currentPage = _initialPage;

            // Selecting the item can raise SelectedIndexChanged; with no accepted selection yet,
            // the handler switches pages without asking the current page.
            listViewPages.Items[_initialPage].Selected = true;

			ShowCurrentPage();
		}

		private void ZalmeliaSettingsDialog_SettingsCancelState(object sender, SettingsCancelStateEventArgs e)
		{
			// The shown page decides whether Cancel is available, for example while it is busy.
			buttonCancel.Enabled = e.CancelEnabled;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

        /// <summary>
        /// Launch the settings dialog help.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		    try
		    {
				// Opens the help topic of the page currently shown; any failure is only logged.
				CyveNix.HelpLauncher.ShowTopic(_pages[_currentPage].HelpTopic);
		    }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "Failed to show help for page " + _currentPage.ToString(CultureInfo.InvariantCulture), ex);
            }
        }

        private void ZalmeliaSettingsDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Every page is notified, whatever the result, so each can save or discard its own
			// changes.
			if (_pages != null)
			{
				foreach (ZalmeliaSettingsBasePage page in _pages)
				{
					page.SettingsClosing(DialogResult);
                    if (page.IsBackupSetDirty())
                    {
                        // This flag is only ever set, never cleared, so one dirty page is enough.
                        _backupSetDirty = true;
                    }
				}
			}
        }

        private void listViewPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A clear with no item selected also raises this event and is ignored here.
            if (listViewPages.SelectedItems.Count == 1)
            {
                if (_selectedIndexUpdating)
                {
                    return;
                }

                if (_lastListViewUpdateIndex >= 0)
                {
                    if (listViewPages.SelectedIndices[0] == _lastListViewUpdateIndex)
                    {
                        return;
                    }
                }

                try
                {
                    _selectedIndexUpdating = true;
                    _lastListViewUpdateIndex = listViewPages.SelectedIndices[0];

                    // If the page refuses, the else branch restores the old item. For example, on
                    // page 0 the user clicks item 2 and the page refuses. Item 0 is reselected,
                    // and the guard flag plus _lastListViewUpdateIndex = 0 make the events this
                    // raises return early.
                    if (_currentListViewSelection < 0 || _pages[_currentPage].SettingsCanChangePage())
                    {
                        // The page is matched by item name rather than list index.
                        string selectedPageName = listViewPages.SelectedItems[0].Name;

                        for (int i = 0; i < _pages.Count; ++i)
                        {
                            if (_pages[i].DisplayName == selectedPageName)
                            {
                                _currentPage = i;
                                ShowCurrentPage();
                                break;
                            }
                        }

                        // This is recorded only after a successful switch, so a refusal can later
                        // revert to it.
                        _currentListViewSelection = listViewPages.SelectedIndices[0];
                    }
                    else
                    {
                        if (_currentListViewSelection >= 0)
                        {
                            listViewPages.SelectedIndices.Clear();
                            listViewPages.Items[_currentListViewSelection].Selected = true;
                            _lastListViewUpdateIndex = _currentListViewSelection;
                        }
                    }
                }
                finally
                {
                    // Cleared in finally so an exception from a page does not leave the handler
                    // blocked for good.
                    _selectedIndexUpdating = false;
                }
            }
		}

		private void ZalmeliaSettingsDialog_Move(object sender, EventArgs e)
		{
			// Restarting the timer on every move delays the redraw until movement pauses for one
			// timer interval.
			timerRedraw.Stop();
			timerRedraw.Start();
		}

		private void ZalmeliaSettingsDialog_Activated(object sender, EventArgs e)
		{
			listViewPages.InvalidateParentRect();
		}

		private void ZalmeliaSettingsDialog_Deactivate(object sender, EventArgs e)
		{
			if (OwnedForms != null)
			{
				// When this dialog owns exactly one form, moving that form also restarts the
				// redraw timer; the handler is attached on every deactivation.
				if (OwnedForms.Length == 1)
				{
					OwnedForms[0].Move += new EventHandler(ZalmeliaSettingsDialog_Move);
				}
			}
		}

		private void timerRedraw_Tick(object sender, EventArgs e)
		{
			// Stopping first makes each burst of moves cause a single redraw.
			timerRedraw.Stop();

			listViewPages.InvalidateParentRect();
		}

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer-owned container, which holds the image list and the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialog));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.linkOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.listViewPages = new ZalmeliaSettingsListView();
			this.imageListPages = new System.Windows.Forms.ImageList(this.components);
			this.timerRedraw = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// linkOnlineHelp
			// 
			resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
			this.linkOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkOnlineHelp.Name = "linkOnlineHelp";
			this.linkOnlineHelp.TabStop = true;
			this.linkOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
			// 
			// listViewPages
			// 
			this.listViewPages.Activation = System.Windows.Forms.ItemActivation.OneClick;
			resources.ApplyResources(this.listViewPages, "listViewPages");
			this.listViewPages.BackColor = System.Drawing.Color.Transparent;
			this.listViewPages.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewPages.LargeImageList = this.imageListPages;
			this.listViewPages.MultiSelect = false;
			this.listViewPages.Name = "listViewPages";
			this.listViewPages.OwnerDraw = true;
			this.listViewPages.Scrollable = false;
			this.listViewPages.UseCompatibleStateImageBehavior = false;
			this.listViewPages.SelectedIndexChanged += new System.EventHandler(this.listViewPages_SelectedIndexChanged);
			// 
			// imageListPages
			// 
			this.imageListPages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageListPages, "imageListPages");
			this.imageListPages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// timerRedraw
			// 
			this.timerRedraw.Tick += new System.EventHandler(this.timerRedraw_Tick);
			// 
			// ZalmeliaSettingsDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.listViewPages);
			this.Controls.Add(this.linkOnlineHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.DoubleBuffered = true;
			this.DrawGradientBackground = true;
			this.DrawWizardDivider = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ZalmeliaSettingsDialog";
			this.ShowInTaskbar = false;
			this.TitleStem = "Settings";
			this.WizardDividerColor = System.Drawing.SystemColors.ControlDark;
			this.WizardDividerLeftControl = this.listViewPages;
			this.Deactivate += new System.EventHandler(this.ZalmeliaSettingsDialog_Deactivate);
			this.Load += new System.EventHandler(this.ZalmeliaSettingsDialog_Load);
			this.Activated += new System.EventHandler(this.ZalmeliaSettingsDialog_Activated);
			this.Move += new System.EventHandler(this.ZalmeliaSettingsDialog_Move);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZalmeliaSettingsDialog_FormClosing);
			this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.LinkLabel linkOnlineHelp;
		private ZalmeliaSettingsListView listViewPages;
        private System.Windows.Forms.ImageList imageListPages;
        private System.Windows.Forms.Timer timerRedraw;
	}
}
