/*
 * Shows the backup schedule and the buttons that open the backup sub-dialogs on a settings page.
 * The schedule is frequency, time, weekday and wait-for-idle. SettingsPageActivated copies the
 * schedule from UserSettings.Settings into the controls on its first call, and SettingsClosing
 * copies it back only on OK after that call. Each sub-dialog's OK saves only the PersistItems it
 * touched and calls UpdateCancelState(false), and most Cancel paths reload those items. The
 * constructor subscribes to the control's LocalStateChanged and SettingsClosing unsubscribes; the
 * handler marshals to the UI thread to re-enable buttons that a purge disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using WelteLix.Properties;

namespace WelteLix
{
    public class ZalmeliaSettingsDialogBackupPage : ZalmeliaSettingsBasePage
    {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelChangeBackup;
        private System.Windows.Forms.Label labelLocations;
        private System.Windows.Forms.Label labelSchedule;
        private System.Windows.Forms.Label labelChangeBackupDescription;
        private System.Windows.Forms.Label labelLocationsDescription;
        private System.Windows.Forms.ComboBox comboBackupType;
        private System.Windows.Forms.DateTimePicker dateTimeBackupTime;
        private System.Windows.Forms.ComboBox comboBackupDay;
        private System.Windows.Forms.Label labelScheduleDescription;
        private System.Windows.Forms.Label labelAt;
        private System.Windows.Forms.Label labelOn;
        private System.Windows.Forms.CheckBox checkWaitForIdle;
        private System.Windows.Forms.Button buttonEditBackup;
        private System.Windows.Forms.Button buttonBackupLocations;
        /// <summary>
        /// Stays true until SettingsPageActivated fills the combos. SettingsClosing checks it
        /// because, before that, both combos have no SelectedItem and the casts there would yield
        /// null and throw on .Frequency.
        /// </summary>
        private bool _firstActivated = true;
        /// <summary>
        /// Set only after the backup set editor closes with OK and reported through
        /// IsBackupSetDirty; nothing shown here sets it back to false.
        /// </summary>
        private bool _backupSetDirty = false;
        private System.Windows.Forms.ToolTip toolTipBackupPage;
        private System.Windows.Forms.Button buttonBrowseBackup;
        private System.Windows.Forms.Button buttonRemoveFiles;
        private IZalmeliaControl _zalmeliaControl;
        /// <summary>
        /// Written by the LocalStateChanged handler on whatever thread raises it and read later by
        /// UpdateFromLocalState on the UI thread.
        /// </summary>
        private ZalmeliaLocalState _lastLocalState;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonImport;

        public ZalmeliaSettingsDialogBackupPage(IZalmeliaControl zalmeliaControl)
        {
            this.InitializeComponent();

            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
            this.labelChangeBackup.Font = UserSettings.Settings.FontNormalBold;
            this.labelSchedule.Font = UserSettings.Settings.FontNormalBold;
            this.labelLocations.Font = UserSettings.Settings.FontNormalBold;
            _firstActivated = true;
            _zalmeliaControl = zalmeliaControl;
            // Without a control nothing subscribes, so UpdateFromLocalState never runs and the
            // remove-files button stays disabled for the page's lifetime.
            if (_zalmeliaControl == null)
            {
                this.buttonRemoveFiles.Enabled = false;
            }
            else
            {
                _zalmeliaControl.LocalStateChanged += new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
            }

            //  Check to see if we're running on a computer where the time format is in 24 hour format.
            if (DateTime.Now.ToString("tt", CultureInfo.CurrentCulture).Length == 2)
                dateTimeBackupTime.CustomFormat = Settings.Default.BackupTimeFormatDefault;
            else
                dateTimeBackupTime.CustomFormat = Settings.Default.BackupTimeFormatFallback;
        }

        /// <summary>
        /// Called when this settings page is shown, whether it's the wizard or it's 
        /// called from the main settings window.
        /// </summary>
        /// <param name="settingsFromCA">true if the settings are being invoked from the setup, false otherwise.</param>
        public override void SettingsPageActivated(bool settingsFromCA)
        {
            // Runs once per page instance, so a later activation keeps whatever the user has
            // already changed in the controls.
            if (_firstActivated)
            {
                _firstActivated = false;
                this.comboBackupType.Items.Clear();
                BackupFrequencyComboItem dailyItem = new BackupFrequencyComboItem (BackupFrequency.Daily);
                BackupFrequencyComboItem weeklyItem = new BackupFrequencyComboItem (BackupFrequency.Weekly);
                comboBackupType.BeginUpdate();
                this.comboBackupType.Items.Add(dailyItem);
                this.comboBackupType.Items.Add(weeklyItem);
                comboBackupType.EndUpdate();
                // Any saved frequency other than Daily selects the Weekly item. Setting
                // SelectedItem raises comboBackupType_SelectedIndexChanged, which sets the weekday
                // controls' visibility.
                if (UserSettings.Settings.BackupFrequency == BackupFrequency.Daily)
                {
                    comboBackupType.SelectedItem = dailyItem;
                }
                else
                {
                    comboBackupType.SelectedItem = weeklyItem;
                }

                dateTimeBackupTime.Value = UserSettings.Settings.BackupTime;

                comboBackupDay.Items.Clear();
                comboBackupDay.BeginUpdate();
                DayOfWeekComboItem[] days = DayOfWeekComboItem.GetDayOfWeekItems();
                // Falls back to the first listed day (the culture's first weekday) if the saved
                // BackupDay matches none of the seven items.
                DayOfWeekComboItem selected = days[0];
                foreach (DayOfWeekComboItem day in days)
                {
                    if (day.Day == UserSettings.Settings.BackupDay)
                    {
                        selected = day;
                        break;
                    }
                }
                // The items are added only after the search, and SelectedItem is set after
                // EndUpdate so the selection refers to an item already in the list.
                comboBackupDay.Items.AddRange(days);
                comboBackupDay.EndUpdate();
                comboBackupDay.SelectedItem = selected;

                checkWaitForIdle.Checked = UserSettings.Settings.BackupWaitsForIdle;
            }
        }

        public override void SettingsClosing(System.Windows.Forms.DialogResult dialogResult)
        {
            // Unsubscribes whatever the dialog result. Removing with a new delegate works because
            // delegates compare equal by target and method.
            if (_zalmeliaControl != null) 
            {
                _zalmeliaControl.LocalStateChanged -= new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
            }

            // On Cancel, or if the page was never activated, UserSettings keep their old values.
            // The weekday is saved even when Daily is chosen, since the hidden day combo still
            // holds a selection.
            if (dialogResult == DialogResult.OK && !_firstActivated)
            {
                //  We only need to apply the settings if they have been changed.
                BackupFrequencyComboItem frequency = (BackupFrequencyComboItem)comboBackupType.SelectedItem;
                UserSettings.Settings.BackupFrequency = frequency.Frequency;
                UserSettings.Settings.BackupTime = dateTimeBackupTime.Value;
                DayOfWeekComboItem dayOfWeek = (DayOfWeekComboItem)comboBackupDay.SelectedItem;
                UserSettings.Settings.BackupDay = dayOfWeek.Day;
                UserSettings.Settings.BackupWaitsForIdle = checkWaitForIdle.Checked;
            }
        }

        public override bool IsBackupSetDirty()
        {
            return _backupSetDirty;
        }

        private void UpdateFromLocalState()
        {
            // LocalStateChanged may be raised off the UI thread. BeginInvoke re-runs this method
            // on the UI thread without waiting, and by then it reads the latest _lastLocalState.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)UpdateFromLocalState);
            }
            else
            {
                // Only ever enables the buttons, after a purge disabled them, once the state
                // reports Idle. The check looks only at the remove button because the purge
                // disables both together.
                if (this._lastLocalState == ZalmeliaLocalState.Idle && !this.buttonRemoveFiles.Enabled)
                {
                    this.buttonRemoveFiles.Enabled = true;
                    this.buttonEditBackup.Enabled = true;
                }
            }
        }

        private void _zalmeliaControl_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
        {
            _lastLocalState = e.CurrentState;
            UpdateFromLocalState();
        }

        /// <summary>
        /// Wraps a BackupFrequency so the combo shows a localized text through ToString. An unknown
        /// value shows its enum name and logs a warning instead of failing.
        /// </summary>
        internal class BackupFrequencyComboItem
        {
            private BackupFrequency _frequency;
            private string _description;
            
            [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
            public BackupFrequencyComboItem(BackupFrequency frequency)
            {
                _frequency = frequency;
                switch (_frequency)
                {
                    case BackupFrequency.Daily:
                        _description = Resources.BackupFrequencyComboItem_Daily;
                        break;
                    case BackupFrequency.Weekly:
                        _description = Resources.BackupFrequencyComboItem_Weekly;
                        break;
                    default:
                        _description = _frequency.ToString();
                        DiagHelper.LogMessage(DiagSeverity.Warning, "BackupFrequencyComboItem failed to load description for " + _frequency.ToString());
                        break;
                }
            }

            public override string ToString()
            {
                return _description;
            }

            public BackupFrequency Frequency
            {
                get
                {
                    return _frequency;
                }
            }
        }

        /// <summary>
        /// Wraps a DayOfWeek whose ToString is that weekday's full name in the current culture, for
        /// use as a combo item.
        /// </summary>
        internal class DayOfWeekComboItem
        {
            private DayOfWeek _day;
            private string _description;

            public DayOfWeekComboItem(DayOfWeek day)
            {
                _day = day;

                //  get the description
                DateTime now = System.DateTime.Now;
                // Steps forward from today to a date with the wanted weekday, at most six steps.
                // Example: today Wednesday, wanted Monday gives Thu, Fri, Sat, Sun, Mon, so five
                // steps.
                while (now.DayOfWeek != _day)
                {
                    now = now.AddDays(1.0);
                }
                _description = now.ToString("dddd", System.Globalization.CultureInfo.CurrentCulture);
            }

            public DayOfWeek Day
            {
                get
                {
                    return _day;
                }
            }

            public override string ToString()
            {
                return _description;
            }

            public static DayOfWeekComboItem[] GetDayOfWeekItems()
            {
                DayOfWeekComboItem[] dayItems = new DayOfWeekComboItem[7];
                // Orders the week from the UI culture's first day, wrapping from Saturday (6) back
                // to Sunday (0). Example: FirstDayOfWeek Monday (1) gives 1,2,3,4,5,6,0. Names
                // come from CurrentCulture, while the order comes from CurrentUICulture.
                int firstDayOfWeek = (int)Thread.CurrentThread.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;

                for (int index = 0; index < 7; index++)
                {
                    dayItems[index] = new DayOfWeekComboItem((DayOfWeek)firstDayOfWeek);
                    ++firstDayOfWeek;
                    if (firstDayOfWeek > 6)
                    {
                        firstDayOfWeek = 0;
                    }
                }

                return dayItems;
            }
        }

        private void comboBackupType_SelectedIndexChanged(object sender, EventArgs e)
        {
            BackupFrequencyComboItem item = ((BackupFrequencyComboItem)comboBackupType.SelectedItem);
            // Daily hides the weekday label and combo, and Weekly shows them; any other value
            // leaves them as they are.
            switch (item.Frequency)
            {
                case BackupFrequency.Daily:
                    this.labelOn.Visible = false;
                    this.comboBackupDay.Visible = false;
                    break;
                case BackupFrequency.Weekly:
                    this.labelOn.Visible = true;
                    this.comboBackupDay.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// On OK the item manager is reconfigured against the LCF and index managers, and both the
        /// LCF directory and the item manager are saved before the page is marked dirty. On Cancel
        /// the item manager is reloaded to drop the dialog's edits. Either way it is unloaded
        /// afterwards.
        /// </summary>
        private void buttonEditBackup_Click(object sender, EventArgs e)
        {
            using (BackupSetEditDialog dialog = new BackupSetEditDialog())
            {
                if (dialog.ShowDialog (this) == DialogResult.OK)
                {
                    UserSettings.Settings.BackupItemManager.ConfigureLCFAndIndexes(UserSettings.Settings.BackupLCFManager, UserSettings.Settings.BackupIndexManager);

                    UserSettings.Settings.BackupItemPersistNeeded = true;
                    UserSettings.Settings.Save(PersistItems.LCFDirManager | PersistItems.BackupItemManager);                    
                    this.UpdateCancelState(false);
                    this._backupSetDirty = true;
                }
                else
                {
                    UserSettings.Settings.Reload (PersistItems.BackupItemManager);
                }
            }
            //  We're done with the local hard drive index here.  After the user clicks ok, we probably need
            //  to reposition to before the index before & after all backup items, so we'll just unload it right now
            UserSettings.Settings.UnloadBackupItemManager();
        }

        /// <summary>
        /// OK saves the backup index manager. Cancel reloads it from storage so edits made inside
        /// the dialog are discarded.
        /// </summary>
        private void buttonBackupLocations_Click(object sender, EventArgs e)
        {
            using (BackupIndexDialog dialog = new BackupIndexDialog (_zalmeliaControl))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    UserSettings.Settings.Save(PersistItems.BackupIndexManager);
                    this.UpdateCancelState(false);
                }
                else
                {
                    UserSettings.Settings.Reload(PersistItems.BackupIndexManager);
                }
            }
        }

        /// <summary>
        /// OK clears the remote purge LCF data and purge serials, flags PurgeRequested and saves
        /// both managers. It then disables remove and edit until LocalStateChanged reports Idle
        /// again through UpdateFromLocalState. Cancel changes nothing.
        /// </summary>
        private void buttonRemoveFiles_Click(object sender, EventArgs e)
        {
            using (PurgeWizard dialog = new PurgeWizard())
            {
                if (dialog.ShowDialog (this) == DialogResult.OK)
                {
                    UserSettings.Settings.RemotePurgeLCFManager.ClearAll();
                    UserSettings.Settings.RemoteTaskManager.ClearAllRemotePurgeSerials();
                    UserSettings.Settings.PurgeRequested = true;
                    UserSettings.Settings.Save(PersistItems.RemoteTaskManager | PersistItems.RemotePurgeLCFManager);
                    this.buttonRemoveFiles.Enabled = false;
                    this.buttonEditBackup.Enabled = false;
                    this.UpdateCancelState (false);
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor while drives are mapped from the backup index and again while the
        /// index is unloaded. It restores the default cursor while the modal browse dialog is open.
        /// </summary>
        private void buttonBrowseBackup_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            //  To browse, we need to mount a drive
            UserSettings.Settings.RedirectorManager.ClearAndMapDrives (UserSettings.Settings.BackupIndexManager);

            using (IndexBrowseDialog dialog = new IndexBrowseDialog (false))
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                dialog.ShowDialog (this);
            }

            this.Cursor = Cursors.WaitCursor;
            //  Unload the index if any file handles are still open
            UserSettings.Settings.BackupIndexManager.UnloadAll();                    

            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// The dialog result is ignored, and nothing is saved or reloaded here.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            using (BackupIndexExportDialog dialog = new BackupIndexExportDialog(_zalmeliaControl))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// As with export, the dialog result is ignored and nothing is saved or reloaded by this
        /// page.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            using (BackupIndexImportDialog dialog = new BackupIndexImportDialog(_zalmeliaControl))
            {
                dialog.ShowDialog(this);
            }
        }
        #region Component Designer generated code

        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose( bool disposing )
        {
            // Disposes the designer container, which owns the tooltip component, before the base
            // class disposes the controls.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the controls from the page's resources and wires the frequency combo and every
        /// button to their handlers. It also sets the page's display name, help topic and page
        /// images.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialogBackupPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelChangeBackup = new System.Windows.Forms.Label();
            this.labelLocations = new System.Windows.Forms.Label();
            this.labelSchedule = new System.Windows.Forms.Label();
            this.labelChangeBackupDescription = new System.Windows.Forms.Label();
            this.labelLocationsDescription = new System.Windows.Forms.Label();
            this.comboBackupType = new System.Windows.Forms.ComboBox();
            this.dateTimeBackupTime = new System.Windows.Forms.DateTimePicker();
            this.comboBackupDay = new System.Windows.Forms.ComboBox();
            this.labelScheduleDescription = new System.Windows.Forms.Label();
            this.labelAt = new System.Windows.Forms.Label();
            this.labelOn = new System.Windows.Forms.Label();
            this.checkWaitForIdle = new System.Windows.Forms.CheckBox();
            this.buttonEditBackup = new System.Windows.Forms.Button();
            this.buttonBackupLocations = new System.Windows.Forms.Button();
            this.toolTipBackupPage = new System.Windows.Forms.ToolTip(this.components);
            this.buttonBrowseBackup = new System.Windows.Forms.Button();
            this.buttonRemoveFiles = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelChangeBackup
            // 
            resources.ApplyResources(this.labelChangeBackup, "labelChangeBackup");
            this.labelChangeBackup.Name = "labelChangeBackup";
            // 
            // labelLocations
            // 
            resources.ApplyResources(this.labelLocations, "labelLocations");
            this.labelLocations.Name = "labelLocations";
            // 
            // labelSchedule
            // 
            resources.ApplyResources(this.labelSchedule, "labelSchedule");
            this.labelSchedule.Name = "labelSchedule";
            // 
            // labelChangeBackupDescription
            // 
            resources.ApplyResources(this.labelChangeBackupDescription, "labelChangeBackupDescription");
            this.labelChangeBackupDescription.Name = "labelChangeBackupDescription";
            // 
            // labelLocationsDescription
            // 
            resources.ApplyResources(this.labelLocationsDescription, "labelLocationsDescription");
            this.labelLocationsDescription.Name = "labelLocationsDescription";
            // 
            // comboBackupType
            // 
            this.comboBackupType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBackupType.FormattingEnabled = true;
            resources.ApplyResources(this.comboBackupType, "comboBackupType");
            this.comboBackupType.Name = "comboBackupType";
            this.toolTipBackupPage.SetToolTip(this.comboBackupType, resources.GetString("comboBackupType.ToolTip"));
            this.comboBackupType.SelectedIndexChanged += new System.EventHandler(this.comboBackupType_SelectedIndexChanged);
            // 
            // dateTimeBackupTime
            // 
            resources.ApplyResources(this.dateTimeBackupTime, "dateTimeBackupTime");
            this.dateTimeBackupTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeBackupTime.Name = "dateTimeBackupTime";
            this.dateTimeBackupTime.ShowUpDown = true;
            this.toolTipBackupPage.SetToolTip(this.dateTimeBackupTime, resources.GetString("dateTimeBackupTime.ToolTip"));
            // 
            // comboBackupDay
            // 
            this.comboBackupDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBackupDay.FormattingEnabled = true;
            resources.ApplyResources(this.comboBackupDay, "comboBackupDay");
            this.comboBackupDay.Name = "comboBackupDay";
            this.toolTipBackupPage.SetToolTip(this.comboBackupDay, resources.GetString("comboBackupDay.ToolTip"));
            // 
            // labelScheduleDescription
            // 
            resources.ApplyResources(this.labelScheduleDescription, "labelScheduleDescription");
            this.labelScheduleDescription.Name = "labelScheduleDescription";
            // 
            // labelAt
            // 
            resources.ApplyResources(this.labelAt, "labelAt");
            this.labelAt.Name = "labelAt";
            // 
            // labelOn
            // 
            resources.ApplyResources(this.labelOn, "labelOn");
            this.labelOn.Name = "labelOn";
            // 
            // checkWaitForIdle
            // 
            resources.ApplyResources(this.checkWaitForIdle, "checkWaitForIdle");
            this.checkWaitForIdle.Name = "checkWaitForIdle";
            this.toolTipBackupPage.SetToolTip(this.checkWaitForIdle, resources.GetString("checkWaitForIdle.ToolTip"));
            this.checkWaitForIdle.UseVisualStyleBackColor = true;
            // 
            // buttonEditBackup
            // 
            resources.ApplyResources(this.buttonEditBackup, "buttonEditBackup");
            this.buttonEditBackup.Name = "buttonEditBackup";
            this.toolTipBackupPage.SetToolTip(this.buttonEditBackup, resources.GetString("buttonEditBackup.ToolTip"));
            this.buttonEditBackup.UseVisualStyleBackColor = true;
            this.buttonEditBackup.Click += new System.EventHandler(this.buttonEditBackup_Click);
            // 
            // buttonBackupLocations
            // 
            resources.ApplyResources(this.buttonBackupLocations, "buttonBackupLocations");
            this.buttonBackupLocations.Name = "buttonBackupLocations";
            this.toolTipBackupPage.SetToolTip(this.buttonBackupLocations, resources.GetString("buttonBackupLocations.ToolTip"));
            this.buttonBackupLocations.UseVisualStyleBackColor = true;
            this.buttonBackupLocations.Click += new System.EventHandler(this.buttonBackupLocations_Click);
            // 
            // buttonBrowseBackup
            // 
            resources.ApplyResources(this.buttonBrowseBackup, "buttonBrowseBackup");
            this.buttonBrowseBackup.Name = "buttonBrowseBackup";
            this.toolTipBackupPage.SetToolTip(this.buttonBrowseBackup, resources.GetString("buttonBrowseBackup.ToolTip"));
            this.buttonBrowseBackup.UseVisualStyleBackColor = true;
            this.buttonBrowseBackup.Click += new System.EventHandler(this.buttonBrowseBackup_Click);
            // 
            // buttonRemoveFiles
            // 
            resources.ApplyResources(this.buttonRemoveFiles, "buttonRemoveFiles");
            this.buttonRemoveFiles.Name = "buttonRemoveFiles";
            this.toolTipBackupPage.SetToolTip(this.buttonRemoveFiles, resources.GetString("buttonRemoveFiles.ToolTip"));
            this.buttonRemoveFiles.UseVisualStyleBackColor = true;
            this.buttonRemoveFiles.Click += new System.EventHandler(this.buttonRemoveFiles_Click);
            // 
            // buttonExport
            // 
            resources.ApplyResources(this.buttonExport, "buttonExport");
            this.buttonExport.Name = "buttonExport";
            this.toolTipBackupPage.SetToolTip(this.buttonExport, resources.GetString("buttonExport.ToolTip"));
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonImport
            // 
            resources.ApplyResources(this.buttonImport, "buttonImport");
            this.buttonImport.Name = "buttonImport";
            this.toolTipBackupPage.SetToolTip(this.buttonImport, resources.GetString("buttonImport.ToolTip"));
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // ZalmeliaSettingsDialogBackupPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.buttonRemoveFiles);
            this.Controls.Add(this.buttonBrowseBackup);
            this.Controls.Add(this.buttonBackupLocations);
            this.Controls.Add(this.buttonEditBackup);
            this.Controls.Add(this.checkWaitForIdle);
            this.Controls.Add(this.labelOn);
            this.Controls.Add(this.labelAt);
            this.Controls.Add(this.labelScheduleDescription);
            this.Controls.Add(this.comboBackupDay);
            this.Controls.Add(this.dateTimeBackupTime);
            this.Controls.Add(this.comboBackupType);
            this.Controls.Add(this.labelLocationsDescription);
            this.Controls.Add(this.labelChangeBackupDescription);
            this.Controls.Add(this.labelSchedule);
            this.Controls.Add(this.labelLocations);
            this.Controls.Add(this.labelChangeBackup);
            this.Controls.Add(this.labelTitle);
            this.DisplayName = "Backup";
            this.HelpTopic = CyveNix.HelpTopic.BackupSettings;
            this.Name = "ZalmeliaSettingsDialogBackupPage";
            this.PageImageActive = global::WelteLix.Properties.Resources.backup;
            this.PageImageInactive = global::WelteLix.Properties.Resources.backup_disabled;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
