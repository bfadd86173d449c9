/*
 * A WinForms user control that lists the attached Skype client's friends in an owner-drawn combo
 * box, with an online-status icon beside each one. It lets the user edit the display name, email,
 * quota and send/receive options for the chosen contact, then invite that contact as a backup
 * partner. PopulateComboBox rebuilds _comboItems (a placeholder item plus one item per friend,
 * sorted) and reselects _skypeHandle. Selecting an item copies its stored values into the editors,
 * and the editors' change handlers write edits back into the selected item, so edits follow each
 * contact until the list is rebuilt. InviteSelectedContact reads the editors, ensures a
 * web-services token, converts the quota to bytes, adds the partner and reports the outcome with
 * dialogs. The Load handler registers status images and the quota range before the first refresh.
 */
#define CODE_ANALYSIS
#undef DIAGNOSIS
#define DEFENSIVE
#undef TESTABLE
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
	#region Skype Contact Picker
	/// <summary>
	/// Combo Box for picking a Skype contact with a status indicator next to each item.
	/// </summary>
	public partial class SkypeContactPicker : UserControl
	{
		#region Class data

		/// <summary>
		/// Handle of the chosen friend, or null when the placeholder or nothing is chosen.
		/// InviteSelectedContact refuses to run while it is null, and PopulateComboBox uses it to
		/// decide which item to reselect after a rebuild.
		/// </summary>
		string _skypeHandle;
		string _currentLocalHandle;
		
		/// <summary>
		/// Rebuilt by PopulateComboBox. It holds the null-user placeholder, which CompareTo sorts
		/// to the front, followed by one item per friend.
		/// </summary>
		List<CAPartnerPageComboBoxItem> _comboItems;
		IZalmeliaControl _zalmeliaControl;
		
		#endregion
		
		#region Events

		[Description("Occurs when the selected contact changes")]
        [Category("Behavior")]
        public event SelectedContactChangedEventHandler SelectedContactChanged;
		
		#endregion

		#region Constructor, initialization and disposal
		/// <summary>
		/// Initializes a new instance of the SkypeContactPicker class.
		/// </summary>
		public SkypeContactPicker()
		{
			// Runs after InitializeComponent because the label only exists once the designer code
			// has created it.
			InitializeComponent();
			this.labelQuotaTip.Font = UserSettings.Settings.FontNormalItalic;

			_comboItems = new List<CAPartnerPageComboBoxItem>();
			// Seeds the placeholder so the list is never empty before the first population.
			ResetComboItemList();
			
			// Defaults
			this.checkBoxReceive.Checked = true;
            // Both directions default to on, matching the item defaults; selecting a contact later
            // overwrites them with that item's stored flags.
            this.checkBoxSend.Checked = true;
		}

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

		#endregion

        #region Public actions

        /// <summary>
		/// Refresh the list of contacts to show updated Skype contacts and partners.
		/// </summary>
		public void RefreshContactList()
		{
			// When called off the UI thread, PopulateComboBox only queues itself with BeginInvoke,
			// so the cursor is reset before the rebuild actually runs.
			this.Cursor = Cursors.WaitCursor;
			PopulateComboBox();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Invite selected contact. Returns true if the user managed to invite his partner, else returns false.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
 		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool InviteSelectedContact()
		{
			// Every early exit and the catch leave this false; only the AddPartner call can set it
			// true.
			bool added = false;
			
			try
			{
				// Don't allow invitation if there is no contact in the combo box.
				if (_skypeHandle == null ||
					!UserSettings.Settings.IsSkypeAPIAttached())
				{
					// Clearing the handle makes later calls fail as well, until a contact is
					// selected again.
					_skypeHandle = null;
					return false;
				}

				// With no token, a silent login is tried first, and the login dialog appears only
				// if that still leaves no token. Cancelling the dialog ends the invitation; OK
				// continues without checking the token again.
				if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
				{
			        bool error;
			        CwsHelper.Login(out error);

			        // Check again if login failed.
			        if (UserSettings.Settings.ZalmeliaWebServicesToken == null)
			        {
			            using (LoginDialog loginDialog = new LoginDialog(this.ZalmeliaControl))
			            {
			                loginDialog.AllowKeyImport = false;
			                
			                if (loginDialog.ShowDialog(this.Parent) != DialogResult.OK)
			                {
			                    return false;
			                }
			            }
			        }
				}
				
				// Put in the backup partner's email address, if it was set in the AddContactDialog.
				string email;
				// An invalid or empty address is passed on as an empty string rather than
				// rejected.
				if (CwsHelper.IsEmailValid(this.textBoxPartnerEmail.Text))
				{
					email = textBoxPartnerEmail.Text;
				}
				else
				{
					email = String.Empty;
				}
				
				// Initialize quota units
		    	long quotaUnits = ((long)numericUpDownQuota.Value);
				
				// Clamps to MinQuotaGB..MaxQuotaGB, the same range the Load handler puts on the
				// up/down control.
				if (quotaUnits < BackupPartner.MinQuotaGB)
				{
					quotaUnits = BackupPartner.MinQuotaGB;
				}
				
				if (quotaUnits > BackupPartner.MaxQuotaGB)
				{
					quotaUnits = BackupPartner.MaxQuotaGB;
				}
				
				// Converts gigabytes to bytes at 2^30 bytes per GB: a quota of 5 becomes 5 ×
				// 1073741824 = 5368709120.
				quotaUnits = quotaUnits * 1073741824L;
				
				// Add the partner.
				bool internetError, wrongRemoteHandle;
				// The local side is the attached Skype user's handle and the remote side is the
				// selected friend. The two out flags distinguish a connection problem from a wrong
				// remote account.
				added = UserSettings.Settings.BackupPartnerManager.AddPartner(
					LocalCommsType.Skype,
					UserSettings.Settings.Skype.CurrentUser.Handle,
					_skypeHandle, 
					quotaUnits,
					email,
					this.textBoxDisplayName.Text,
                    this.checkBoxSend.Checked,
                    this.checkBoxReceive.Checked,
					out internetError, out wrongRemoteHandle);

				// A connection error overrides whatever AddPartner returned: the result is forced
				// to false and only the internet error dialog is shown.
				if (internetError)
				{
					added = false;
					
					using (InternetErrorDialog errorDialog = new InternetErrorDialog())
					{
						errorDialog.ShowDialog(this);
						
						return added;
					}
				}
				else if (!added)
				{
					if (wrongRemoteHandle)
					{
						// The message names the current local Skype handle, formatted with the
						// current culture.
						ZalmeliaMessageBox.Show(
							this.Parent,
							Properties.Resources.MBWrongAccount_Title,
							String.Format(CultureInfo.CurrentCulture, Properties.Resources.MBWrongAccount_Message, UserSettings.Settings.Skype.CurrentUser.Handle),
							ZalmeliaMessageBoxButtons.Ok,
							ZalmeliaMessageBoxIcon.Error);
					}
					else
					{
						ZalmeliaMessageBox.Show(
							this.Parent,
							Properties.Resources.MBInviteFailed_Title,
							Properties.Resources.MBInviteFailed_Message,
							ZalmeliaMessageBoxButtons.Ok,
							ZalmeliaMessageBoxIcon.Error);
					}
				}
				else
				{
					// Show the notify partner page
					using (NotifyPartnerDialog notifyPartnerDialog =
						new NotifyPartnerDialog(
							textBoxDisplayName.Text,
							_skypeHandle,
							UserSettings.Settings.Email,
							textBoxPartnerEmail.Text))
					{
						notifyPartnerDialog.ShowDialog(this.Parent);
					}
					
					// Give an partner an available existing backup from this computer if the user selected a
					// configuration with backup send.
					if (checkBoxSend.Checked &&
						UserSettings.Settings.LastBackupCompleted > DateTime.MinValue)
					{
						// Reached only when sending is enabled and LastBackupCompleted is later
						// than DateTime.MinValue, meaning some backup has finished.
						StringCollection existingBackups = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();
						
						// The partner is looked up again, by the same local and remote handles
						// passed to AddPartner, to get its Id. A null result skips the queueing.
						BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
							LocalCommsType.Skype,
							UserSettings.Settings.Skype.CurrentUser.Handle,
							_skypeHandle);
							
						if (partner != null && existingBackups.Count > 0)
						{
							foreach (string serial in existingBackups)
							{
								// Each serial gets two tasks keyed by the partner Id: a remote
								// backup and a remote check for deleted data.
								UserSettings.Settings.RemoteTaskManager.AddRemoteBackupSerial(partner.Id, serial);
								UserSettings.Settings.RemoteTaskManager.AddRemoteCheckDeletedSerial(partner.Id, serial);
							}
							
							// Save the remote backup task list.
							UserSettings.Settings.Save(PersistItems.RemoteBackupTasks);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any exception, including one from a dialog, is logged and turns the result into
				// false without telling the user.
				DiagHelper.LogException(DiagSeverity.Error, "InviteSelectedContact Failed", e);
				added = false;
			}
			
			return added;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the handle of the currently selected contact.
		/// </summary>
		[Browsable(false)]
		public string SkypeHandle
		{
			get
			{
				return _skypeHandle;
			}
			set
			{
				// Before the combo box exists the handle is only stored; the Load handler's
				// refresh then selects the matching item.
				_skypeHandle = value;
				
				// If the control has already been created, then everything is initialized and only
				// the combo box has to be refreshed with the handed over Skype handle.
				if (comboContact.Created)
				{
					// If no friend matches the handle, the placeholder is selected, and the
					// SelectedIndexChanged handler then resets _skypeHandle to null.
					PopulateComboBox();
				}
			}
		}

		/// <summary>
		/// Gets or sets the IZalmeliaControl that identifies the owner of this control.
		/// </summary>
		[Browsable(false)]
		public IZalmeliaControl ZalmeliaControl
		{
			get
			{
				return _zalmeliaControl;
			}
			set
			{
				_zalmeliaControl = value;
			}
		}

		#endregion

		#region Latent actions

		/// <summary>
		/// Rebuilds the list on a status change. PopulateComboBox marshals itself to the UI thread,
		/// so this may be called from any thread.
		/// </summary>
		void Skype_OnlineStatus(SKYPE4COMLib.User pUser, SKYPE4COMLib.TOnlineStatus Status)
		{
			PopulateComboBox();
		}

		#endregion

		/// <summary>
		/// Refills the combo box with the placeholder and one item per Skype friend, sorted, and
		/// selects the item of the current SkypeHandle (else the placeholder).
		/// </summary>
		void PopulateComboBox()
		{
			// Re-queues itself on the UI thread and returns, so callers on other threads get no
			// synchronous rebuild.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(PopulateComboBox));
				return;
			}
			// Every item is replaced, so edits made to any contact are discarded and new items
			// start from default values.
			ResetComboItemList();
			if (UserSettings.Settings.IsSkypeAPIAttached())
			{
				// With the Skype API detached, only the placeholder remains.
				foreach (SKYPE4COMLib.User user in UserSettings.Settings.Skype.Friends)
				{
					_comboItems.Add(new CAPartnerPageComboBoxItem(user));
				}
			}
			_comboItems.Sort();
			// BeginUpdate/EndUpdate suppress repainting while all items are re-added.
			comboContact.BeginUpdate();
			comboContact.Items.Clear();
			// Defaults to index 0, which is the placeholder after sorting.
			int selected = 0;
			foreach (CAPartnerPageComboBoxItem item in _comboItems)
			{
				int index = comboContact.Items.Add(item);
				// Uses exact, case-sensitive string equality of handles.
				if (_skypeHandle != null && item.User != null && item.User.Handle == _skypeHandle)
				{
					selected = index;
				}
			}
			comboContact.EndUpdate();
			// Items.Clear dropped the previous selection, so this assignment raises
			// SelectedIndexChanged, which refreshes the editors and raises SelectedContactChanged.
			comboContact.SelectedIndex = selected;
		}

		void ResetComboItemList()
		{
			// Clear the combo box, put the helper item in.
			_comboItems.Clear();
			// The null-user item renders as the select-a-partner prompt in ToString.
			_comboItems.Add(new CAPartnerPageComboBoxItem(null));
		}

		// Raise the event.
		void OnSelectedContactChanged()
		{
			// Skips raising the event when nobody has subscribed.
			if (SelectedContactChanged != null)
			{
				SelectedContactChanged(this, new EventArgs());
			}
		}

		#region Control Event Handlers

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		void SkypeContactPicker_Load(object sender, EventArgs e)
		{
			// Add the status images.
			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsAway.ToString(),
				global::WelteLix.Properties.Resources.StatusAway_16x16);

			// Each image is keyed by the enum member name from ToString, the same string
			// comboContact_DrawItem builds from a user's OnlineStatus. olsUnknown maps to the
			// pending image, which is also the drawing fallback.
			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsDoNotDisturb.ToString(),
				global::WelteLix.Properties.Resources.StatusDoNotDisturb_16x16);

			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsNotAvailable.ToString(),
				global::WelteLix.Properties.Resources.StatusNotAvailable_16x16);

			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsOffline.ToString(),
				global::WelteLix.Properties.Resources.StatusOffline_16x16);

			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsOnline.ToString(),
				global::WelteLix.Properties.Resources.StatusOnline_16x16);

			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsSkypeMe.ToString(),
				global::WelteLix.Properties.Resources.StatusSkypeMe_16x16);

			this.smallImageList.Images.Add(
				SKYPE4COMLib.TOnlineStatus.olsUnknown.ToString(),
				global::WelteLix.Properties.Resources.StatusPending_16x16);
				
			// Put in the numeric up/downs for the quota.
			this.numericUpDownQuota.Minimum = BackupPartner.MinQuotaGB;
			// NumericUpDown throws when Value lies outside Minimum..Maximum, so the range is set
			// before the default value.
			this.numericUpDownQuota.Maximum = BackupPartner.MaxQuotaGB;
			this.numericUpDownQuota.Value = BackupPartner.DefaultQuotaGB;
			
			// The first population happens here, after the status images and quota range exist.
			RefreshContactList();
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
 		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		void linkRefreshList_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Check if connection exists, else try to connect.
			if (!UserSettings.Settings.IsSkypeAPIAttached())
		    {
		        // A failure to show the connect dialog is logged and reported through the error
		        // dialog; the list is refreshed either way.
		        try
				{
					using (SkypeConnectDialog connectDialog = new SkypeConnectDialog(UserSettings.Settings.Skype))
					{
				        connectDialog.ShowDialog(this.Parent);
					}
		        }
				catch (Exception ex)
				{
					DiagHelper.LogException(DiagSeverity.Error, "Failed to create SkypeConnectDialog (SkypeContactPicker)", ex);
					
					using (ZalmeliaErrorDialog errorDialog = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.ZalmeliaNoErr_117, ex))
					{
				        errorDialog.ShowDialog(this.Parent);
					}
				}
		    }
		    
		    // Refresh the list of contacts (to get updated Skype contacts and Zalmelia partners).
		    RefreshContactList();
		}

		void linkAddContact_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (UserSettings.Settings.IsSkypeAPIAttached())
			{
				// Opens Skype's own add-contact dialog with no preset handle and refreshes
				// straight afterwards. Nothing happens while the API is detached.
				UserSettings.Settings.Skype.Client.OpenAddContactDialog(String.Empty);
				RefreshContactList();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
 		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		void comboContact_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// While Skype is detached, any selection is treated like the placeholder.
			if (UserSettings.Settings.IsSkypeAPIAttached())
			{
				CAPartnerPageComboBoxItem selectedItem = (CAPartnerPageComboBoxItem)comboContact.SelectedItem;
			
				if (selectedItem != null && selectedItem.User != null)
				{
					// Each assignment below fires that editor's change handler, which writes the
					// same value back into this selected item.
					_skypeHandle = selectedItem.User.Handle;
					this.textBoxDisplayName.Text = selectedItem.DisplayName;
					this.textBoxPartnerEmail.Text = selectedItem.Email;
					this.numericUpDownQuota.Value = selectedItem.Quota;
					this.checkBoxSend.Checked = selectedItem.BackupTo;
                    this.checkBoxReceive.Checked = selectedItem.BackupFrom;
				}
				else
				{
					_skypeHandle = null;
					this.textBoxDisplayName.Text = String.Empty;
				}
			}
			else
			{
				_skypeHandle = null;
				this.textBoxDisplayName.Text = String.Empty;
			}

			// Placeholder state: editors are disabled and reset, and the resets also flow through
			// the change handlers into the placeholder item.
			if (_skypeHandle == null)
			{
				this.textBoxDisplayName.Enabled = false;
				this.textBoxPartnerEmail.Enabled = false;
				this.numericUpDownQuota.Enabled = false;
                this.checkBoxReceive.Enabled = false;
				this.checkBoxSend.Enabled = false;
				this.textBoxDisplayName.Text = String.Empty;
				this.textBoxPartnerEmail.Text = String.Empty;
				this.numericUpDownQuota.Value = BackupPartner.DefaultQuotaGB;
			}
			else
			{
				this.textBoxDisplayName.Enabled = true;
				this.textBoxPartnerEmail.Enabled = true;
				this.numericUpDownQuota.Enabled = true;
                this.checkBoxReceive.Enabled = true;
                this.checkBoxSend.Enabled = true;
			}

			// Raised on every selection change, including a switch to the placeholder.
			OnSelectedContactChanged();
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		void comboContact_DrawItem(object sender, DrawItemEventArgs e)
		{
			try
			{
				// An Index of -1 means there is no item to paint.
				if (e.Index > -1)
				{
					CAPartnerPageComboBoxItem selectedItem = (CAPartnerPageComboBoxItem)comboContact.Items[e.Index];
					if (selectedItem != null)
					{
						e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
						e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
						
						e.DrawBackground();
						
						Rectangle textRectangle = e.Bounds;
						
						// Pending status
						Image onlineStatusImage = this.smallImageList.Images[SKYPE4COMLib.TOnlineStatus.olsUnknown.ToString()];
						
						// Get online status of user
						if (selectedItem.User != null)
						{
							// Chooses the icon by enum name. A detached API, or a status with no
							// registered image, keeps the pending image.
							if (UserSettings.Settings.IsSkypeAPIAttached() &&
								this.smallImageList.Images.ContainsKey(selectedItem.User.OnlineStatus.ToString()))
							{
								onlineStatusImage = this.smallImageList.Images[selectedItem.User.OnlineStatus.ToString()];
							}
							
							// Only friend items get an icon; placeholder text starts at the left
							// edge.
							e.Graphics.DrawImage(onlineStatusImage, e.Bounds.X + 1, e.Bounds.Y + 1);
							
							// Shifts the text past the icon plus 4 pixels: a 16-pixel image moves
							// it 20 pixels right and narrows it by 20.
							int padding = onlineStatusImage.Width + 4;
							textRectangle.X += padding;
							textRectangle.Width -= padding;
						}
						
						using (SolidBrush brush = new SolidBrush(e.ForeColor))
						{
							// Draws on a single line, vertically centred, ending in an ellipsis
							// when the text is too long.
							StringFormat formatFlags = new StringFormat(StringFormatFlags.NoWrap);
							formatFlags.LineAlignment = StringAlignment.Center;
							formatFlags.Trimming = StringTrimming.EllipsisCharacter;

							e.Graphics.DrawString(selectedItem.ToString(), e.Font, brush, textRectangle, formatFlags);
						}
						
						e.DrawFocusRectangle();
					}
				}
			}
			catch (Exception ex)
			{
				// Drawing errors are logged and swallowed.
				DiagHelper.LogException(DiagSeverity.Error, "comboContact_DrawItem Failed", ex);
			}
		}

		void textBoxPartnerEmail_TextChanged(object sender, EventArgs e)
		{
			// Copies the editor's value into the selected item, including the placeholder; the
			// four handlers below follow the same pattern.
			if (this.comboContact.SelectedItem != null)
			{
				CAPartnerPageComboBoxItem selectedItem = (this.comboContact.SelectedItem as CAPartnerPageComboBoxItem);
				selectedItem.Email = this.textBoxPartnerEmail.Text;
			}
		}

		void numericUpDownQuota_ValueChanged(object sender, EventArgs e)
		{
			if (this.comboContact.SelectedItem != null)
			{
				CAPartnerPageComboBoxItem selectedItem = (this.comboContact.SelectedItem as CAPartnerPageComboBoxItem);
				// The decimal value is truncated to whole gigabytes by the cast.
				selectedItem.Quota = (long)this.numericUpDownQuota.Value;
			}
		}

		void textBoxDisplayName_TextChanged(object sender, EventArgs e)
		{
			if (this.comboContact.SelectedItem != null)
			{
				CAPartnerPageComboBoxItem selectedItem = (this.comboContact.SelectedItem as CAPartnerPageComboBoxItem);
				selectedItem.DisplayName = this.textBoxDisplayName.Text;
			}
		}

 		void checkBoxSend_CheckedChanged(object sender, EventArgs e)
		{
			if (this.comboContact.SelectedItem != null)
			{
				CAPartnerPageComboBoxItem selectedItem = (this.comboContact.SelectedItem as CAPartnerPageComboBoxItem);
				selectedItem.BackupTo = this.checkBoxSend.Checked;
			}
		}

        void checkBoxReceive_CheckedChanged(object sender, EventArgs e)
		{
			if (this.comboContact.SelectedItem != null)
			{
				CAPartnerPageComboBoxItem selectedItem = (this.comboContact.SelectedItem as CAPartnerPageComboBoxItem);
				selectedItem.BackupFrom = this.checkBoxReceive.Checked;
			}
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.LinkLabel linkAddContact;
		private System.Windows.Forms.LinkLabel linkRefreshList;
		/// <summary>
		/// Uses OwnerDrawFixed with a drop-down list style, so items are painted only by
		/// comboContact_DrawItem.
		/// </summary>
		private System.Windows.Forms.ComboBox comboContact;
		private System.Windows.Forms.ImageList smallImageList;
		private System.Windows.Forms.ToolTip toolTipSkypeContactPicker;
		private System.Windows.Forms.TextBox textBoxDisplayName;
		private System.Windows.Forms.TextBox textBoxPartnerEmail;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelEmail;
		private System.Windows.Forms.Label labelPartnerSpace;
		private System.Windows.Forms.NumericUpDown numericUpDownQuota;
		private System.Windows.Forms.Label labelQuotaTip;
		private System.Windows.Forms.CheckBox checkBoxReceive;
		private System.Windows.Forms.CheckBox checkBoxSend;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SkypeContactPicker));
			this.linkAddContact = new System.Windows.Forms.LinkLabel();
			this.linkRefreshList = new System.Windows.Forms.LinkLabel();
			this.comboContact = new System.Windows.Forms.ComboBox();
			this.smallImageList = new System.Windows.Forms.ImageList(this.components);
			this.toolTipSkypeContactPicker = new System.Windows.Forms.ToolTip(this.components);
			this.textBoxDisplayName = new System.Windows.Forms.TextBox();
			this.textBoxPartnerEmail = new System.Windows.Forms.TextBox();
			this.numericUpDownQuota = new System.Windows.Forms.NumericUpDown();
			this.checkBoxReceive = new System.Windows.Forms.CheckBox();
			this.checkBoxSend = new System.Windows.Forms.CheckBox();
			this.labelName = new System.Windows.Forms.Label();
			this.labelEmail = new System.Windows.Forms.Label();
			this.labelPartnerSpace = new System.Windows.Forms.Label();
			this.labelQuotaTip = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuota)).BeginInit();
			this.SuspendLayout();
			// 
			// linkAddContact
			// 
			resources.ApplyResources(this.linkAddContact, "linkAddContact");
			this.linkAddContact.Name = "linkAddContact";
			this.linkAddContact.TabStop = true;
			this.toolTipSkypeContactPicker.SetToolTip(this.linkAddContact, resources.GetString("linkAddContact.ToolTip"));
			this.linkAddContact.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAddContact_LinkClicked);
			// 
			// linkRefreshList
			// 
			resources.ApplyResources(this.linkRefreshList, "linkRefreshList");
			this.linkRefreshList.Name = "linkRefreshList";
			this.linkRefreshList.TabStop = true;
			this.toolTipSkypeContactPicker.SetToolTip(this.linkRefreshList, resources.GetString("linkRefreshList.ToolTip"));
			this.linkRefreshList.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkRefreshList_LinkClicked);
			// 
			// comboContact
			// 
			resources.ApplyResources(this.comboContact, "comboContact");
			this.comboContact.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboContact.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboContact.FormattingEnabled = true;
			this.comboContact.Name = "comboContact";
			this.toolTipSkypeContactPicker.SetToolTip(this.comboContact, resources.GetString("comboContact.ToolTip"));
			this.comboContact.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboContact_DrawItem);
			this.comboContact.SelectedIndexChanged += new System.EventHandler(this.comboContact_SelectedIndexChanged);
			// 
			// smallImageList
			// 
			this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.smallImageList, "smallImageList");
			this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// textBoxDisplayName
			// 
			resources.ApplyResources(this.textBoxDisplayName, "textBoxDisplayName");
			this.textBoxDisplayName.Name = "textBoxDisplayName";
			this.toolTipSkypeContactPicker.SetToolTip(this.textBoxDisplayName, resources.GetString("textBoxDisplayName.ToolTip"));
			this.textBoxDisplayName.TextChanged += new System.EventHandler(this.textBoxDisplayName_TextChanged);
			// 
			// textBoxPartnerEmail
			// 
			resources.ApplyResources(this.textBoxPartnerEmail, "textBoxPartnerEmail");
			this.textBoxPartnerEmail.Name = "textBoxPartnerEmail";
			this.toolTipSkypeContactPicker.SetToolTip(this.textBoxPartnerEmail, resources.GetString("textBoxPartnerEmail.ToolTip"));
			this.textBoxPartnerEmail.TextChanged += new System.EventHandler(this.textBoxPartnerEmail_TextChanged);
			// 
			// numericUpDownQuota
			// 
			resources.ApplyResources(this.numericUpDownQuota, "numericUpDownQuota");
			this.numericUpDownQuota.Name = "numericUpDownQuota";
			this.toolTipSkypeContactPicker.SetToolTip(this.numericUpDownQuota, resources.GetString("numericUpDownQuota.ToolTip"));
			this.numericUpDownQuota.ValueChanged += new System.EventHandler(this.numericUpDownQuota_ValueChanged);
			// 
			// checkBoxReceive
			// 
			resources.ApplyResources(this.checkBoxReceive, "checkBoxReceive");
			this.checkBoxReceive.Name = "checkBoxReceive";
			this.toolTipSkypeContactPicker.SetToolTip(this.checkBoxReceive, resources.GetString("checkBoxReceive.ToolTip"));
			this.checkBoxReceive.UseVisualStyleBackColor = true;
			this.checkBoxReceive.CheckedChanged += new System.EventHandler(this.checkBoxReceive_CheckedChanged);
			// 
			// checkBoxSend
			// 
			resources.ApplyResources(this.checkBoxSend, "checkBoxSend");
			this.checkBoxSend.Name = "checkBoxSend";
			this.toolTipSkypeContactPicker.SetToolTip(this.checkBoxSend, resources.GetString("checkBoxSend.ToolTip"));
			this.checkBoxSend.UseVisualStyleBackColor = true;
			this.checkBoxSend.CheckedChanged += new System.EventHandler(this.checkBoxSend_CheckedChanged);
			// 
			// labelName
			// 
			resources.ApplyResources(this.labelName, "labelName");
			this.labelName.Name = "labelName";
			// 
			// labelEmail
			// 
			resources.ApplyResources(this.labelEmail, "labelEmail");
			this.labelEmail.Name = "labelEmail";
			// 
			// labelPartnerSpace
			// 
			resources.ApplyResources(this.labelPartnerSpace, "labelPartnerSpace");
			this.labelPartnerSpace.Name = "labelPartnerSpace";
			// 
			// labelQuotaTip
			// 
			resources.ApplyResources(this.labelQuotaTip, "labelQuotaTip");
			this.labelQuotaTip.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.labelQuotaTip.Name = "labelQuotaTip";
			// 
			// SkypeContactPicker
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.checkBoxReceive);
			this.Controls.Add(this.checkBoxSend);
			this.Controls.Add(this.labelQuotaTip);
			this.Controls.Add(this.numericUpDownQuota);
			this.Controls.Add(this.labelPartnerSpace);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxPartnerEmail);
			this.Controls.Add(this.textBoxDisplayName);
			this.Controls.Add(this.linkAddContact);
			this.Controls.Add(this.linkRefreshList);
			this.Controls.Add(this.comboContact);
			this.MaximumSize = new System.Drawing.Size(2000, 161);
			this.MinimumSize = new System.Drawing.Size(200, 161);
			this.Name = "SkypeContactPicker";
			this.Load += new System.EventHandler(this.SkypeContactPicker_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuota)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		
		# region Private classes

		// Represents an combo box item to identify specific backup partners along with their handle and display name.
		class CAPartnerPageComboBoxItem : IComparable
		{
			/// <summary>
			/// Item state: the Skype user (null for the placeholder) plus the per-contact
			/// invitation settings edited in the control.
			/// </summary>
			SKYPE4COMLib.User _user;
			long _quota;
			string _email;
			string _displayName;
			bool _backupTo;
			bool _backupFrom;
			
			#region Constructor
			
			/// <summary>
			/// Create a new CAPartnerPageComboBoxItem based on Skype display name or fall back on Skype handle.
			/// </summary>
			/// <param name="user">The Skype user.</param>
			public CAPartnerPageComboBoxItem(SKYPE4COMLib.User user)
			{
				_user = user;
				// Defaults match the control's own: default quota, empty email, both directions
				// enabled.
				_quota = BackupPartner.DefaultQuotaGB;
				_email = String.Empty;
				_displayName = String.Empty;
                _backupTo = true;
                _backupFrom = true;
				
				if (user != null)
				{
					// The display name falls back to the handle when the full name is null or
					// empty; the placeholder keeps an empty name.
					if ((user.FullName != null) && (user.FullName.Length > 0))
					{
						_displayName = user.FullName;
					}
					else
					{
						_displayName = user.Handle;
					}
				}
			}
			
			#endregion
			
			#region Public methods
			
			/// <summary>
			/// Render control friendly string representation of current item.
			/// </summary>
			/// <returns>A control friendly string representation of the current item.</returns>
			public override string ToString()
			{
				string strReturn = String.Empty;
				
				// Returns an empty string while the Skype API is detached, so rows render blank
				// and text comparisons in CompareTo see equal strings.
				if (UserSettings.Settings.IsSkypeAPIAttached())
				{
					if (_user != null)
					{
						if ((_user.FullName != null) && (_user.FullName.Length > 0))
						{
							// A friend with a full name reads as that name followed by the handle
							// in parentheses; otherwise the bare handle is shown.
							strReturn = _user.FullName + " (" + _user.Handle + ")";
						}
						else
						{
							strReturn = _user.Handle;
						}
					}
					else
					{
						strReturn = Properties.Resources.ConfigurationAssistant_SelectPartnerPrompt;
					}
				}
				
				return strReturn;
			}
			
			#endregion
			
			#region Public properties
			
			/// <summary>
			/// Gets the Skype user.
			/// </summary>
			public SKYPE4COMLib.User User
			{
				get
				{
					return _user;
				}
			}
			
			public long Quota
			{
				get
				{
					return _quota;
				}
				set
				{
					_quota = value;
				}
			}
			
			public string Email
			{
				get
				{
					return _email;
				}
				set
				{
					_email = value;
				}
			}
			
			public string DisplayName
			{
				get
				{
					return _displayName;
				}
				set
				{
					_displayName = value;
				}
			}
			
			public bool BackupTo
			{
				get { return _backupTo; }
				set { _backupTo = value; }
			}
			
			public bool BackupFrom
			{
				get { return _backupFrom; }
				set { _backupFrom = value; }
			}
			
			#endregion
			
			#region Implementation of IComparable

			/// <summary>
			/// Compare two CAPartnerPageComboBoxItem
			/// </summary>
			/// <param name="obj">The object to compare.</param>
			/// <returns>Renders the comparison information.</returns>
			public int CompareTo(object obj)
			{
				// The placeholder sorts before every other item, and any item sorts after it.
				// Other items are ordered by their displayed text using culture-sensitive string
				// comparison.
				CAPartnerPageComboBoxItem other = obj as CAPartnerPageComboBoxItem;

				if (_user == null)
				{
					return -1;
				}

				if (other.User == null)
				{
					return 1;
				}

				return this.ToString().CompareTo(other.ToString());
			}

			#endregion
		}
		
		#endregion
	}
	#endregion
}
