using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyveNix;
using LocalCtrl;
using UserSettings = CyveNix.UserSettings;

namespace WelteLix
{
	/// <summary>
	/// Welcome page for the restore wizard.
	/// </summary>
	public class RWWelcomePage : ZalmeliaBaseWizardPage
	{
		#region Private enums

		/// <summary>
		/// The possible types of restore currently available.
		/// </summary>
		private enum RestoreType { None, All, Item, Custom };

		#endregion

		#region Private members

		/// <summary>
		/// Indicates whether the control has just been activated for the first time.
		/// </summary>
		private bool _firstActivation;

		/// <summary>
		/// The hard disk index.
		/// </summary>
		private DelegateFilesystemBKIND _indexFilesystem;

		/// <summary>
		/// Indicates whether the index of the current hard disk is local or remote.
		/// </summary>
		private bool _indexFilesystemIsRemote;

		/// <summary>
		/// The currently active restore type.
		/// </summary>
		private RestoreType _restoreType = RestoreType.None;

		/// <summary>
		/// The actual item currently chosen to restore.  Will be a file or
		/// folder name, or string.Empty if no selection has been made.
		/// </summary>
		private string _restoreItem = string.Empty;

		/// <summary>
		/// The drive serial number of the item chosen to restore.
		/// </summary>
		private string _restoreItemSerial = string.Empty;
		
		/// <summary>
		/// Specifies whether the item currently chosen to restore is a file item.
		/// </summary>
		private bool _restoreItemIsFile;

		/// <summary>
		/// Indicates whether the restore item is deleted.
		/// </summary>
		private bool _restoreItemIsDeleted;

		/// <summary>
		/// The version of the item chosen to restore (only valid if
		/// restore item is a file, otherwise zero).
		/// </summary>
		private uint _restoreItemVersion;

		/// <summary>
		/// Stores whether the ItemSelectDialog should show deleted files.
		/// </summary>
		private bool _itemSelectShowDeletedFiles;

		#endregion

		#region Ctor

		/// <summary>
		/// Initiate a new welcome page for restore wizard.
		/// </summary>
		public RWWelcomePage()
		{
			InitializeComponent();

			_firstActivation = true;

			this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
		}

		#endregion

		#region Wizard-specific overridden methods

		/// <summary>
		/// PageActivated - handle chages to restore type check box's settings.
		/// </summary>
		public override void PageActivated()
		{
			// The first activation builds the index and picks a default type; later activations
			// rebuild the index only when the local or remote choice on the type page has changed.
			base.PageActivated();

			if (_firstActivation)
			{
				_firstActivation = false;

				// Do one-off operations first time this page is activated.
				InitIndexFilesystem();

				// Set a default restore type.
				this.radioRestoreItem.Checked = true;
			}
			else
			{
				// Since the user could have gone back and changed the restore
				// type, we have to recheck whether remote or local (and reinit
				// filesystem if necessary).
				if (_indexFilesystemIsRemote != UserSettings.Settings.RestoreIsRemote)
					InitIndexFilesystem();
			}

			UpdateNextState();
		}

		#endregion

		#region Event handlers

		private void radioRestoreAll_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioRestoreAll.Checked)
			{
				// Remove the file selection page of the restore wizard.
				DisableWizardPage("RWFilesPage");

				ShowCurrentRestoreItemControls(false);

				// If restore all'ing, enable next.
				UpdateNextState();

				SetNewRestoreType(RestoreType.All);
			}
		}

		private void radioRestoreItem_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioRestoreItem.Checked)
			{
				// Remove the file selection page of the restore wizard.
				DisableWizardPage("RWFilesPage");

				ShowCurrentRestoreItemControls(true);

				// Enable Next if a file or folder name has been entered.
				UpdateNextState();

				SetNewRestoreType(RestoreType.Item);
			}
		}

		private void radioRestoreCustom_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioRestoreCustom.Checked)
			{
				EnableWizardPage("RWFilesPage");

				ShowCurrentRestoreItemControls(false);

				// Update the state of Next.
				UpdateNextState();

				SetNewRestoreType(RestoreType.Custom);
			}
		}

		private void buttonChooseItem_Click(object sender, EventArgs e)
		{
			// Unleash the dialog to select the item to restore from.
			this.Cursor = Cursors.WaitCursor;
			// The wait cursor covers the dialog's Initialize call and is reset before the dialog
			// is shown modally.
			using (ZalmeliaItemSelectDialog dialog = new ZalmeliaItemSelectDialog())
			{
				dialog.ShowDeleted = _itemSelectShowDeletedFiles;
				if (_restoreItem.Length > 0)
				{
					dialog.InitialPath = _restoreItem;
					dialog.InitialSerial = _restoreItemSerial;
				}
				dialog.Initialize(UserSettings.Settings.RestoreLCFManager, UserSettings.Settings.DeletedLCFManager, _indexFilesystem.Delegates);
				this.Cursor = Cursors.Default;
				// Initialize may dispose the dialog, in which case it is not shown, but the
				// deleted files choice is still read back.
				if ((!dialog.IsDisposed) && (dialog.ShowDialog(this) == DialogResult.OK))
				{
					// Acquire the item to restore from the dialog.
					this.textRestoreItem.Text = FindRestoreItem();
					UpdateNextState();
				}

				// Kept so the next Browse opens with the same deleted files setting.
				_itemSelectShowDeletedFiles = dialog.ShowDeleted;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Initialises the index for the restore wizard.
		/// </summary>
		private void InitIndexFilesystem()
		{
			// Navigation and cancel are blocked while the index is being built and released once
			// it exists.
			ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

			_indexFilesystem = new DelegateFilesystemBKIND(true);
			_indexFilesystemIsRemote = UserSettings.Settings.RestoreIsRemote;

			ButtonStates = WizardButtonStates.None;
		}

		/// <summary>
		/// Disables next navigation if no restore type set; Else, enables it.
		/// </summary>
		private void UpdateNextState()
		{
			// Only the single item mode needs a chosen item; All and Custom always allow Next.
			if (this.textRestoreItem.Text.Length == 0 && this.radioRestoreItem.Checked)
				ButtonStates = WizardButtonStates.NextDisabled;
			else
				ButtonStates = WizardButtonStates.None;
		}

		private void ShowCurrentRestoreItemControls(bool show)
		{
			if (show)
			{
				// The gap between the Custom and All radios is kept, and both are moved below the
				// item box when it is shown or back under the Item radio when it is hidden.
				int offset = radioRestoreAll.Top - radioRestoreCustom.Top;
				radioRestoreCustom.Top = textRestoreItem.Bottom + offset;
				radioRestoreAll.Top = radioRestoreCustom.Top + offset;
			}
			else
			{
				int offset = radioRestoreAll.Top - radioRestoreCustom.Top;
				radioRestoreCustom.Top = radioRestoreItem.Top + offset;
				radioRestoreAll.Top = radioRestoreCustom.Top + offset;
			}
			
			this.buttonChooseItem.Visible = show;
			this.textRestoreItem.Visible = show;
		}

		/// <summary>
		/// Builds a full selection with every drive in the index included recursively; deleted file
		/// groups are registered per drive with nothing included. Drive letters come from the first
		/// character of each drive path.
		/// </summary>
		private void ConfigureRestoreAll()
		{
			UserSettings.Settings.RestoreLCFManager.ClearAll();
			UserSettings.Settings.DeletedLCFManager.ClearAll();
			
			if (_indexFilesystem != null)
			{			
				ZalmeliaSetSelectDriveInfo[] drives = _indexFilesystem.DelGetDrives(false);
				if (drives != null)
					foreach (ZalmeliaSetSelectDriveInfo drive in drives)
					{
						UserSettings.Settings.RestoreLCFManager.AddLcfForDrive(drive.Serial,
							drive.FullPath[0],
							drive.VolumeLabel).IncludePath(drive.FullPath, true, true);
								
						UserSettings.Settings.DeletedLCFManager.AddLcfForDrive(drive.Serial,
							drive.FullPath[0],
							drive.VolumeLabel);
					}
					
			}
		}

		/// <summary>
		/// Clears both selections and then includes only the one item chosen through Browse, in the
		/// deleted or normal manager it was found in. With no item chosen both selections stay
		/// empty.
		/// </summary>
		private void ConfigureRestoreItem()
		{
			UserSettings.Settings.RestoreLCFManager.ClearAll();
			UserSettings.Settings.DeletedLCFManager.ClearAll();

			if (_restoreItem.Length > 0)
			{
				LcfGroup group = null;
				if (_restoreItemIsDeleted)
				{
					group = UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(_restoreItemSerial);
				}
				else
				{
					group = UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(_restoreItemSerial);
				}

				// Files go in with their version, which is zero unless a versioned file was
				// picked; folders are included recursively.
				if (_restoreItemIsFile)
					group.AddToIncludedVersionedFileList(_restoreItem, _restoreItemVersion);
				else
					group.IncludePath(_restoreItem, true, true);
			}
		}

		/// <summary>
		/// Reads back the dialog's selection. An item is recognised only when exactly one serial is
		/// non-empty, the normal manager being checked before the deleted one, and that group's
		/// first entry has exactly one path, file or versioned file, tried in that order. Anything
		/// else gives an empty string, which keeps Next disabled.
		/// </summary>
		private string FindRestoreItem()
		{
			// Determine how many non-empty serials there are and whether they have atleast one includedFile or includedPath.
			_restoreItem = string.Empty;
			_restoreItemSerial = string.Empty;

			LcfGroup group = null;

			StringCollection serials = UserSettings.Settings.RestoreLCFManager.GetNonEmptySerialList();
			if (serials.Count == 1)
			{
				_restoreItemSerial = serials[0];
				_restoreItemIsDeleted = false;
				group = UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(_restoreItemSerial);
			}
			
			if (group == null)
			{
				// Try the deleted group.
				serials = UserSettings.Settings.DeletedLCFManager.GetNonEmptySerialList();
				if (serials.Count == 1)
				{
					_restoreItemSerial = serials[0];
					_restoreItemIsDeleted = true;
					group = UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(_restoreItemSerial);
				}
			}

			if (group != null)
			{
				if (group.GetLcf(0).IncludedPathListCount() == 1)
				{
					_restoreItem = MiscHelper.TidyLcfPath(group.GetLcf(0).IncludedPaths[0]);
					_restoreItemIsFile = false;
				}
				else if (group.GetLcf(0).IncludedFileListCount() == 1)
				{
					_restoreItem = MiscHelper.TidyLcfPath(group.GetLcf(0).IncludedFiles[0]);
					_restoreItemIsFile = true;
					_restoreItemVersion = 0;
				}
				else if (group.GetLcf(0).IncludedVersionedFileListCount() == 1)
				{
					_restoreItem = MiscHelper.TidyLcfPath(group.GetLcf(0).IncludedVersionedFiles[0].Filename);
					_restoreItemIsFile = true;
					_restoreItemVersion = group.GetLcf(0).IncludedVersionedFiles[0].Version;
				}
			}

			return _restoreItem;
		}

		/// <summary>
		/// Switching type rewrites the shared selection managers. The user's custom selection is
		/// saved to the internal backup when leaving None or Custom and restored when entering
		/// Custom, so All and Item never overwrite it for good. Repeating the current type does
		/// nothing.
		/// </summary>
		private void SetNewRestoreType(RestoreType restoreType)
		{
			if (restoreType == RestoreType.None)
				return;

			if (restoreType == _restoreType)
				return;
				
			RestoreType oldRestoreType = this._restoreType;
			
			switch (oldRestoreType)
			{
				// Backing up before the first change lets a later switch to Custom bring back
				// whatever selection existed before the wizard touched it.
				case RestoreType.None :
				{
					UserSettings.Settings.RestoreLCFManager.CreateInternalBackup();
					UserSettings.Settings.DeletedLCFManager.CreateInternalBackup();
					switch (restoreType)
					{
						case RestoreType.All :
							ConfigureRestoreAll();
							break;
						case RestoreType.Item:
							ConfigureRestoreItem();
							break;
					}
				}
				break;
				
				case RestoreType.All :					
				{
					switch (restoreType)
					{
						case RestoreType.Item :					
							ConfigureRestoreItem();
							break;					
						case RestoreType.Custom:					
							UserSettings.Settings.RestoreLCFManager.RestoreFromInternalBackup();
							UserSettings.Settings.DeletedLCFManager.RestoreFromInternalBackup();
							break;
					}
				}					
				break;
				
				case RestoreType.Item:					
				{
					switch (restoreType)
					{
						case RestoreType.All :					
							ConfigureRestoreAll();
							break;					
						case RestoreType.Custom:					
							UserSettings.Settings.RestoreLCFManager.RestoreFromInternalBackup();
							UserSettings.Settings.DeletedLCFManager.RestoreFromInternalBackup();
							break;
					}
				}
				break;
				
				case RestoreType.Custom:					
				{
					UserSettings.Settings.RestoreLCFManager.CreateInternalBackup();
					UserSettings.Settings.DeletedLCFManager.CreateInternalBackup();
					switch (restoreType)
					{
						case RestoreType.All :					
							ConfigureRestoreAll();
							break;					
						case RestoreType.Item:					
							ConfigureRestoreItem();
							break;					
					}
				}	
				break;
			}
			
			this._restoreType = restoreType;
		}
		
		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.RadioButton radioRestoreAll;
		private System.Windows.Forms.RadioButton radioRestoreItem;
		private System.Windows.Forms.RadioButton radioRestoreCustom;
		private System.Windows.Forms.Label labelWelcomeText;
		private EmptyPromptTextBox textRestoreItem;
		private System.Windows.Forms.Button buttonChooseItem;
		private System.Windows.Forms.ToolTip toolTipRWWelcomePage;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWWelcomePage));
			this.labelTitle = new System.Windows.Forms.Label();
			this.radioRestoreAll = new System.Windows.Forms.RadioButton();
			this.radioRestoreItem = new System.Windows.Forms.RadioButton();
			this.radioRestoreCustom = new System.Windows.Forms.RadioButton();
			this.labelWelcomeText = new System.Windows.Forms.Label();
			this.textRestoreItem = new WelteLix.EmptyPromptTextBox();
			this.buttonChooseItem = new System.Windows.Forms.Button();
			this.toolTipRWWelcomePage = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			resources.ApplyResources(this.labelTitle, "labelTitle");
			this.labelTitle.Name = "labelTitle";
			// 
			// radioRestoreAll
			// 
			resources.ApplyResources(this.radioRestoreAll, "radioRestoreAll");
			this.radioRestoreAll.Name = "radioRestoreAll";
			this.radioRestoreAll.TabStop = true;
			this.radioRestoreAll.UseVisualStyleBackColor = true;
			this.radioRestoreAll.CheckedChanged += new System.EventHandler(this.radioRestoreAll_CheckedChanged);
			// 
			// radioRestoreItem
			// 
			resources.ApplyResources(this.radioRestoreItem, "radioRestoreItem");
			this.radioRestoreItem.Name = "radioRestoreItem";
			this.radioRestoreItem.TabStop = true;
			this.radioRestoreItem.UseVisualStyleBackColor = true;
			this.radioRestoreItem.CheckedChanged += new System.EventHandler(this.radioRestoreItem_CheckedChanged);
			// 
			// radioRestoreCustom
			// 
			resources.ApplyResources(this.radioRestoreCustom, "radioRestoreCustom");
			this.radioRestoreCustom.Name = "radioRestoreCustom";
			this.radioRestoreCustom.TabStop = true;
			this.radioRestoreCustom.UseVisualStyleBackColor = true;
			this.radioRestoreCustom.CheckedChanged += new System.EventHandler(this.radioRestoreCustom_CheckedChanged);
			// 
			// labelWelcomeText
			// 
			resources.ApplyResources(this.labelWelcomeText, "labelWelcomeText");
			this.labelWelcomeText.Name = "labelWelcomeText";
			// 
			// textRestoreItem
			// 
			this.textRestoreItem.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textRestoreItem.EmptyPromptColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textRestoreItem.EmptyPromptFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textRestoreItem.EmptyPromptText = "Click Browse… to choose a file or folder.";
			resources.ApplyResources(this.textRestoreItem, "textRestoreItem");
			this.textRestoreItem.Name = "textRestoreItem";
			this.textRestoreItem.PreventFocusWhenEmpty = true;
			this.textRestoreItem.ReadOnly = true;
			this.textRestoreItem.TabStop = false;
			// 
			// buttonChooseItem
			// 
			resources.ApplyResources(this.buttonChooseItem, "buttonChooseItem");
			this.buttonChooseItem.Name = "buttonChooseItem";
			this.buttonChooseItem.UseVisualStyleBackColor = true;
			this.buttonChooseItem.Click += new System.EventHandler(this.buttonChooseItem_Click);
			// 
			// RWWelcomePage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonChooseItem);
			this.Controls.Add(this.textRestoreItem);
			this.Controls.Add(this.labelWelcomeText);
			this.Controls.Add(this.radioRestoreCustom);
			this.Controls.Add(this.radioRestoreItem);
			this.Controls.Add(this.radioRestoreAll);
			this.Controls.Add(this.labelTitle);
			this.HelpTopic = CyveNix.HelpTopic.hidRestoreWelcome;
			this.Name = "RWWelcomePage";
			this.ProgressLabelText = "Restore Type";
			this.Load += new System.EventHandler(this.RWWelcomePage_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Widget event handlers

		/// <summary>
		/// Resetting to None here makes the first SetNewRestoreType take the backup path again for
		/// this instance.
		/// </summary>
		private void RWWelcomePage_Load(object sender, EventArgs e)
		{
			// Setup tool-tips.
			this.toolTipRWWelcomePage.SetToolTip(this.radioRestoreItem, Properties.Resources.RWWelcomePage_ToolTipRestoreOne);
			this.toolTipRWWelcomePage.SetToolTip(this.radioRestoreCustom, Properties.Resources.RWWelcomePage_ToolTipRestoreCustom);
			this.toolTipRWWelcomePage.SetToolTip(this.radioRestoreAll, Properties.Resources.RWWelcomePage_ToolTipRestoreAll);
			this.toolTipRWWelcomePage.SetToolTip(this.buttonChooseItem, Properties.Resources.RWWelcomePage_ToolTipBrowse);

			// Reset state for this page instance.
			_firstActivation = true;
			_restoreItem = string.Empty;
			_restoreItemSerial = string.Empty;
			_restoreType = RestoreType.None;
		}

		#endregion
	}
}
