/*
 * Shows a four-step setup checklist: a finished local backup, index locations that still need
 * fixing, an active Skype partner marked BackupTo, and a finished remote backup. The static
 * NeedToDo check decides whether the list is worth showing. Once the dialog is open, Load fills
 * the reminder combo, subscribes to control and settings events and calls UpdateState. UpdateState
 * rebuilds every row's text, enabled state, font and image from the current settings. Link
 * handlers open editors or request backups, save or reload the matching settings, and refresh the
 * rows. FormClosing unsubscribes and stores the reminder choice that NeedToDo reads next time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;
using CyveNix;
using static CyveNix.UserSettings;

namespace 
WelteLix
{
  /// <summary>
  /// Dialog to walk a user through the steps needed for a full configuration
  /// </summary>
  public class ToDoDialog : ZalmeliaBaseForm
  {
// ----------------------------------------------------
    #region Fields

    private IZalmeliaControl _zalmeliaControl;
    /// <summary>
    /// Cached copy of the control's local state, updated by LocalStateChanged; when the constructor
    /// gets a null control it keeps its default value.
    /// </summary>
    private ZalmeliaLocalState _localState;
    /// <summary>
    /// Created in Load from the form font, so UpdateState depends on Load having run first;
    /// completed rows get this font.
    /// </summary>
    private Font _strikeThroughFont;
    /// <summary>
    /// Kept so UpdateState can force the selection to Never once all four steps are complete; its
    /// Days of -1 makes FormClosing store DateTime.MaxValue.
    /// </summary>
    private ComboItem _comboItemNever;

    /// <summary>
    /// Owns the tooltip component and is disposed in Dispose.
    /// </summary>
    private IContainer components;
    private Button buttonClose;
    private LinkLabel linkLabelOnlineHelp;
    private PictureBox pictureBoxZalmelia;
    private Label labelInstructions;
    private Label labelLocal;
    private LinkLabel linkLabelLocal;
    private PictureBox pictureBoxLocal;
    private ComboBox comboBoxRemindMe;
    private Label labelRemindMe;
    private PictureBox pictureBoxDrives;
    private LinkLabel linkLabelDrives;
    private Label labelDrives;
    private PictureBox pictureBoxPartner;
    private LinkLabel linkLabelPartner;
    private Label labelPartner;
    private PictureBox pictureBoxRemote;
    private LinkLabel linkLabelRemote;
    private Label labelRemote;
    private Panel panelTip;
    private LinkLabel linkLabelUpgrade;
    private LinkLabel linkLabelExport;
    private Label labelTipUpgrade;
    private Label labelTipExport;
    private ToolTip toolTip;

    #endregion

// ----------------------------------------------------
    #region Initialise / finalise

    public ToDoDialog(IZalmeliaControl zalmeliaControl)
    {
      InitializeComponent();
      // A null control is accepted; the LocalStateChanged subscription in Load and the
      // unsubscription in FormClosing are then skipped.
      if (zalmeliaControl != null)
      {
        _zalmeliaControl = zalmeliaControl;
        _localState = zalmeliaControl.LocalState;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

//------------------------------------------------------------
    #region Public methods

    /// <summary>
    /// Returns true if there are some things we'll want the user to see
    /// </summary>
    public static bool NeedToDo()
    {
      // check about a half-configured setup
      if (Settings.NextToDoDate > DateTime.Now)
      {
        // NextToDoDate is only ever MaxValue when "Never" was chosen, which FormClosing stores for
        // any item with Days <= 0. A finite NextToDoDate still in the future also suppresses the
        // dialog until that date passes.
        return false;
      }

      // check about a new configuration
      if (Settings.LastBackupCompleted == DateTime.MinValue)
      {
        // expect to be the first time
        return true;
      }

      // quick check for backup to no valid solution area
      List<BackupIndexLocation> knownLocations
        = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Filesystem);
      // Only filesystem index locations are examined; an empty list falls through to the remote
      // check.
      foreach (BackupIndexLocation loc in knownLocations)
      {
        // A location counts as needing attention when its HintLetter matches the first character
        // of its IndexPath, ignoring case; UpdateState applies the same test to the drives row.
        if (MiscHelper.CaseInsensitiveCharCompare(loc.HintLetter, loc.IndexPath[0]))
        {
          return true;
        }
      }

      // no remote backup success
      if (!Settings.AnyRemoteBackupCompleted)
      {
        // A local backup exists but no remote backup has ever completed.
        return true;
      }

      // Example: NextToDoDate already passed, a local backup recorded, no flagged location and a
      // remote backup done, so nothing is left to show.
      return false;
    }

    #endregion

//-----------------------------------------------------------
    #region Private properties and methods

    // displays the current state of completion
    private void UpdateState()
    {
      // When called from a thread other than the form's UI thread, BeginInvoke queues the same
      // method on the UI thread and returns immediately, so control properties are only touched on
      // their owning thread.
      if (InvokeRequired)
      {
        BeginInvoke(new MethodInvoker(UpdateState));
        return;
      }

      // local
      DateTime lastComplete = Settings.LastBackupCompleted;
      // Counts finished steps out of four (local, drives, partner, remote); reaching four forces
      // the reminder to Never.
      int numCompleted = 0;

      // pro items
      if (Settings.IsPro)
      {
        linkLabelUpgrade.Visible = false;
        labelTipUpgrade.Visible = false;
      }
      else
      {
        linkLabelUpgrade.Visible = true;
        labelTipUpgrade.Visible = true;
      }
      // Export is offered only after at least one local backup has completed.
      if (lastComplete > DateTime.MinValue)
      {
        linkLabelExport.Enabled = true;
        labelTipExport.Enabled = true;
      }
      else
      {
        linkLabelExport.Enabled = false;
        labelTipExport.Enabled = false;
      }

      // local complete / incomplete
      if (lastComplete > DateTime.MinValue)
      {
        // UpdateState reruns on every event, so each branch sets every property of its row rather
        // than relying on earlier values.
        numCompleted++;
        linkLabelLocal.Text = Properties.Resources.ToDoDialog_LinkComplete;
        linkLabelLocal.Enabled = false;
        labelLocal.Font = _strikeThroughFont;
        labelLocal.Enabled = false;
        pictureBoxLocal.Image = Properties.Resources.completed;
      }
      else
      {
        // if not started the first backup
        if (Settings.BackupLCFManager.IsEmpty())
        {
          // With no backup set defined, the link opens the backup set editor;
          // linkLabelLocal_LinkClicked branches on the same IsEmpty test.
          linkLabelLocal.Text = Properties.Resources.ToDoDialog_LinkDefineBackup;
          toolTip.SetToolTip(linkLabelLocal, Properties.Resources.ToDoDialog_TipEditBackup);
          linkLabelLocal.Enabled = true;
        }
        else
        {
          linkLabelLocal.Text = Properties.Resources.ToDoDialog_LinkStartLocalBackup;
          toolTip.SetToolTip(linkLabelLocal, Properties.Resources.ToDoDialog_TipStartLocalBackup);
          // A backup can only be requested while the local engine is idle; the click handler
          // checks this again.
          if (_localState == ZalmeliaLocalState.Idle)
          {
            linkLabelLocal.Enabled = true;
          }
          else
          {
            linkLabelLocal.Enabled = false;
          }
        }
        // Restores the normal font in case an earlier pass struck the row through.
        labelLocal.Font = this.Font;
        labelLocal.Enabled = true;
        pictureBoxLocal.Image = null;
      }

      // backup dirves
      if (lastComplete > DateTime.MinValue)
      {
        // The drives row is judged only after a local backup exists, using the same location test
        // as NeedToDo.
        bool anyFix = false;
        List<BackupIndexLocation> knownLocations
          = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Filesystem);
        foreach (BackupIndexLocation loc in knownLocations)
        {
          if (MiscHelper.CaseInsensitiveCharCompare(loc.HintLetter, loc.IndexPath[0]))
          {
            anyFix = true;
            break;
          }
        }
        if (anyFix)
        {
          linkLabelDrives.Text = Properties.Resources.ToDoDialog_LinkDrives;
          linkLabelDrives.Enabled = true;
          toolTip.SetToolTip(linkLabelDrives, Properties.Resources.ToDoDialog_TipBackupLocations);
          labelDrives.Enabled = true;
          labelDrives.Font = this.Font;
          pictureBoxDrives.Image = null;
        }
        else
        {
          // No flagged location means this step counts as done.
          numCompleted++;
          linkLabelDrives.Enabled = false;
          linkLabelDrives.Text = Properties.Resources.ToDoDialog_LinkComplete;
          labelDrives.Enabled = false;
          labelDrives.Font = _strikeThroughFont;
          pictureBoxDrives.Image = Properties.Resources.completed;
        }
      }
      else
      {
        // Before any local backup the drives row is shown disabled and is never counted.
        linkLabelDrives.Text = Properties.Resources.ToDoDialog_LinkDrives;
        linkLabelDrives.Enabled = false;
        toolTip.SetToolTip(linkLabelDrives, Properties.Resources.ToDoDialog_TipBackupLocations);
        labelDrives.Enabled = false;
        labelDrives.Font = this.Font;
        pictureBoxDrives.Image = null;
      }

      // defer remote items (they may not apply) until we know we need to bother
      bool isBackupTo = false;
      // The partner row has three states: API not attached gives a connect link, attached with no
      // BackupTo partner gives an add-partner link, and at least one BackupTo partner marks the
      // step complete.
      if (Settings.IsSkypeAPIAttached())
      {
        // do we have a BackupTo
        if (Settings.RemoteBackupEnabled)
        {
          // Partners are examined only when remote backup is enabled; otherwise isBackupTo stays
          // false and the remote row below stays inactive.
          List<BackupPartner> partners = Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, Settings.Skype.CurrentUser.Handle);
          foreach (BackupPartner partner in partners)
          {
            if (partner.BackupTo)
            {
              isBackupTo = true;
              break;
            }
          }
        }

        // complete / incomplete
        if (isBackupTo)
        {
          numCompleted++;
          linkLabelPartner.Text = Properties.Resources.ToDoDialog_LinkComplete;
          linkLabelPartner.Enabled = false;
          labelPartner.Enabled = false;
          labelPartner.Font = _strikeThroughFont;
          pictureBoxPartner.Image = Properties.Resources.completed;
        }
        else
        {
          linkLabelPartner.Text = Properties.Resources.ToDoDialog_LinkAddPartner;
          linkLabelPartner.Enabled = true;
          toolTip.SetToolTip(linkLabelPartner, Properties.Resources.ToDoDialog_TipAddPartner);
          labelPartner.Enabled = true;
          labelPartner.Font = this.Font;
          pictureBoxPartner.Image = null;
        }
      }
      else
      {
        linkLabelPartner.Text = Properties.Resources.ToDoDialog_LinkConnectSkype;
        linkLabelPartner.Enabled = true;
        toolTip.SetToolTip(linkLabelPartner, Properties.Resources.ToDoDialog_TipSkypeConnect);
        labelPartner.Enabled = true;
        labelPartner.Font = this.Font;
        pictureBoxPartner.Image = null;
      }

      // remote backup done?
      if (Settings.AnyRemoteBackupCompleted)
      {
        // Remote completion is counted whatever the partner row shows.
        numCompleted++;
        linkLabelRemote.Text = Properties.Resources.ToDoDialog_LinkComplete;
        linkLabelRemote.Enabled = false;
        labelRemote.Enabled = false;
        labelRemote.Font = _strikeThroughFont;
        pictureBoxRemote.Image = Properties.Resources.completed;
      }
      else if (isBackupTo)
      {
        // need to do remote
        if (_localState == ZalmeliaLocalState.Idle)
        {
          // The remote row is actionable only with a BackupTo partner and an idle local state.
          linkLabelRemote.Enabled = true;
        }
        else
        {
          linkLabelRemote.Enabled = false;
        }
        linkLabelRemote.Text = Properties.Resources.ToDoDialog_LinkRemote;
        toolTip.SetToolTip(linkLabelRemote, Properties.Resources.ToDoDialog_TipStartRemoteBackup);
        labelRemote.Enabled = true;
        labelRemote.Font = this.Font;
        pictureBoxRemote.Image = null;
      }
      else
      {
        linkLabelRemote.Text = Properties.Resources.ToDoDialog_LinkRemote;
        linkLabelRemote.Enabled = false;
        labelRemote.Enabled = false;
        labelRemote.Font = this.Font;
        pictureBoxRemote.Image = null;
      }

      // completed items
      if (numCompleted >= 4)
      {
        // Example: local done, no flagged drives, a BackupTo partner and a remote backup done give
        // four, so Never is selected and locked, FormClosing stores MaxValue, and NeedToDo returns
        // false from then on.
        comboBoxRemindMe.SelectedItem = _comboItemNever;
        comboBoxRemindMe.Enabled = false;
        labelRemindMe.Enabled = false;
      }
      else
      {
        // With fewer than four steps done, the user's current selection is left as it is.
        comboBoxRemindMe.Enabled = true;
        labelRemindMe.Enabled = true;
      }
    }

    #endregion

//--------------------------------------------------
    #region Control and form event handlers

    private void _zalmeliaControl_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
    {
      // The new state is stored before refreshing so the idle checks in UpdateState see it.
      _localState = e.CurrentState;
      UpdateState();
    }

    private void Settings_UserSettingsSaved(object sender, CyveNix.UserSettingsSavedEventArgs e)
    {
      UpdateState();
    }
    
    private void Settings_LicenseChanged(object sender, EventArgs e)
    {
      UpdateState();
    }

    private void ToDoDialog_Load(object sender, EventArgs e)
    {
      Icon = Properties.Resources.ZalmeliaIcon16;

      // Must be built before the UpdateState call at the end of Load.
      _strikeThroughFont = new Font(Font, FontStyle.Strikeout);

      // populate combo box
      ComboItem ci = new ComboItem(Properties.Resources.ToDoDialog_OneDay, 1);
      // ci starts as the One Day item and stays the fallback when the stored value matches no
      // item.
      comboBoxRemindMe.Items.Add(ci);
      comboBoxRemindMe.Items.Add(new ComboItem(Properties.Resources.ToDoDialog_OneWeek, 7));
      // Any Days of zero or less makes FormClosing's Days <= 0 test store DateTime.MaxValue.
      _comboItemNever = new ComboItem(Properties.Resources.ToDoDialog_Never, -1);
      comboBoxRemindMe.Items.Add(_comboItemNever);

      // restore last
      int lastDays = Settings.LastToDoDays;
      // Example: a stored 7 selects One Week, while a stored 3 matches nothing and leaves One Day
      // selected.
      foreach (ComboItem item in comboBoxRemindMe.Items)
      {
        if (item.Days == lastDays)
        {
          ci = item;
          break;
        }
      }
      comboBoxRemindMe.SelectedItem = ci;

      // listen for changes
      if (_zalmeliaControl != null)
      {
        _zalmeliaControl.LocalStateChanged += new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
      }

      // These subscriptions are on the shared settings object and must be removed in FormClosing;
      // otherwise the closed form stays referenced and keeps getting events.
      Settings.LicenseChanged += new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
      Settings.UserSettingsSaved += new UserSettingsSavedEventHandler(Settings_UserSettingsSaved);

      // Runs after the combo is filled, so forcing the Never item can take effect.
      UpdateState();
    }

    private void ToDoDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
      // stop listening to control
      if (_zalmeliaControl != null)
      {
        // Removing with a new delegate instance works because delegates compare equal by target
        // and method.
        _zalmeliaControl.LocalStateChanged -= new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
      }

      Settings.LicenseChanged -= new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
      Settings.UserSettingsSaved -= new UserSettingsSavedEventHandler(Settings_UserSettingsSaved);

      // update the backup timer
      ComboItem ci = comboBoxRemindMe.SelectedItem as ComboItem;
      // With no selection, the reminder settings are left unchanged.
      if (ci != null)
      {
        // Example: One Week sets NextToDoDate seven days from now, and NeedToDo returns false
        // until then.
        if (ci.Days <= 0)
        {
          Settings.NextToDoDate = DateTime.MaxValue;
        }
        else
        {
          Settings.NextToDoDate = DateTime.Now.AddDays(ci.Days);
        }
        Settings.LastToDoDays = ci.Days;
        // Only the Chronology group is persisted here.
        Settings.Save(PersistItems.Chronology);
      }
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
      // Closing raises FormClosing, which saves the reminder choice.
      Close();
    }

    private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpLauncher.ShowTopic(HelpTopic.BackupIndexToDoList);
    }

    private void linkLabelLocal_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // if not started the first backup
      if (Settings.BackupLCFManager.IsEmpty())
      {
        // OK builds the LCF and indexes from the edited items and saves them; Cancel reloads the
        // backup group from storage, dropping the dialog's changes.
        using (BackupSetEditDialog dlg = new BackupSetEditDialog())
        {
          if (dlg.ShowDialog(this) == DialogResult.OK)
          {
            Settings.BackupItemManager.ConfigureLCFAndIndexes(
              Settings.BackupLCFManager,
              Settings.BackupIndexManager);
            Settings.BackupItemPersistNeeded = true;
            Settings.Save(PersistItems.LCF | PersistItems.CronusBackup);
          }
          else
          {
            Settings.Reload(PersistItems.CronusBackup);
          }
        }
        // Refreshes after either outcome, since the set may now exist.
        UpdateState();
      }
      else
      {
        // start a backup
        if (_localState == ZalmeliaLocalState.Idle)
        {
          // The link is disabled at once; the LocalStateChanged refresh re-enables it only when
          // the state returns to idle.
          _zalmeliaControl.RequestBackup();
          linkLabelLocal.Enabled = false;
        }
      }
    }

    private void linkLabelDrives_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // OK persists the index settings; Cancel reloads them from storage.
      using (BackupIndexDialog dlg = new BackupIndexDialog(_zalmeliaControl))
      {
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          Settings.Save(PersistItems.Index);
        }
        else
        {
          Settings.Reload(PersistItems.Index);
        }
        UpdateState();
      }
    }

    private void linkLabelPartner_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (Settings.IsSkypeAPIAttached())
      {
        // Opens the settings dialog on its SkypeFriends tab; OK saves the user and partner list,
        // Cancel reloads them.
        using (ZalmeliaSettingsDialog dlg = new ZalmeliaSettingsDialog(
          false, _zalmeliaControl, ZalmeliaSettingsDialog.TabId.SkypeFriends))
        {
          if (dlg.ShowDialog(this) == DialogResult.OK)
          {
            Settings.Save(PersistItems.User | PersistItems.SkypePartnerList);
          }
          else
          {
            Settings.Reload(PersistItems.User | PersistItems.SkypePartnerList);
          }
        }
        UpdateState();
      }
      else
      {
        // Any exception from the connect dialog is shown in an error dialog instead of propagating
        // out of the click handler.
        try
        {
          using (SkypeConnectDialog dlg = new SkypeConnectDialog(Settings.Skype))
          {
            dlg.ShowDialog(this);
          }
        }
        catch (Exception ex)
        {
          using (ZalmeliaErrorDialog dlg = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.GeneralSkypeError, ex))
          {
            dlg.ShowDialog(this);
          }
        }
        // Refreshes whatever happened, since the API may now be attached.
        UpdateState();
      }
    }

    private void linkLabelRemote_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // quick bail if we're not support remote yet
      if (Settings.IsSkypeAPIAttached())
      {
        // id stays -1 when no partner needs a remote backup; starting lastTime at MaxValue lets
        // the first eligible partner with an earlier attempt time win.
        int id = -1;
        DateTime lastTime = DateTime.MaxValue;

        // find first BackupTo to try
        List<BackupPartner> partners = Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, Settings.Skype.CurrentUser.Handle);
        // Picks the eligible partner with the oldest last connect attempt. Example: A last tried
        // at 10:00 and B at 09:00 both need backups, so B is requested.
        foreach (BackupPartner partner in partners)
        {
          // start a remote backup for the user
          if (Settings.RemoteTaskManager.RemoteBackupNeeded(partner.Id))
          {
            DateTime connectTime = Settings.RemoteTaskManager.GetLastConnectAttemptTime(partner.Id);
            if (connectTime < lastTime)
            {
              lastTime = connectTime;
              id = partner.Id;
            }
          }
        }

        // With no eligible partner, the click does nothing.
        if (id >= 0)
        {
          _zalmeliaControl.RequestRemoteBackup(id);
          // Stays disabled until the next UpdateState.
          linkLabelRemote.Enabled = false;
        }
      }
    }

    private void linkLabelExport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The export dialog is shown modally; nothing is saved or refreshed afterwards.
      using (BackupIndexExportDialog dlg = new BackupIndexExportDialog(_zalmeliaControl))
      {
        dlg.ShowDialog(this);
      }
    }

    private void linkLabelUpgrade_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The wait cursor covers the token page lookup; if that lookup fails, the configured upgrade
      // link is used instead.
      Cursor = Cursors.WaitCursor;
      string url;
      bool isTrial;
      if (!CwsHelper.GetSiteTokenPage(SiteTokenPage.Upgrade, out url, out isTrial))
      {
        url = Properties.Settings.Default.Link_ProUpgrade;
      }
      Cursor = Cursors.Default;
      // If the URL cannot be launched, the message box shows the configured upgrade link formatted
      // into its text.
      if (!HelpLauncher.ShowUrl(url))
      {
        ZalmeliaMessageBox.Show(
          this,
          Properties.Resources.UrlLaunchErrorMB_Title,
          string.Format(CultureInfo.InvariantCulture, Properties.Resources.UrlLaunchErrorMB_Message, Properties.Settings.Default.Link_ProUpgrade),
          ZalmeliaMessageBoxButtons.Ok,
          ZalmeliaMessageBoxIcon.Error);
      }
    }

    #endregion
//---------------------------------------------------------------------
    #region Component designer layout

    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ToDoDialog));
      this.buttonClose = new Button();
      this.linkLabelOnlineHelp = new LinkLabel();
      this.pictureBoxZalmelia = new PictureBox();
      this.labelInstructions = new Label();
      this.labelLocal = new Label();
      this.linkLabelLocal = new LinkLabel();
      this.pictureBoxLocal = new PictureBox();
      this.comboBoxRemindMe = new ComboBox();
      this.labelRemindMe = new Label();
      this.pictureBoxDrives = new PictureBox();
      this.linkLabelDrives = new LinkLabel();
      this.labelDrives = new Label();
      this.pictureBoxPartner = new PictureBox();
      this.linkLabelPartner = new LinkLabel();
      this.labelPartner = new Label();
      this.pictureBoxRemote = new PictureBox();
      this.linkLabelRemote = new LinkLabel();
      this.labelRemote = new Label();
      this.panelTip = new Panel();
      this.linkLabelUpgrade = new LinkLabel();
      this.linkLabelExport = new LinkLabel();
      this.labelTipUpgrade = new Label();
      this.labelTipExport = new Label();
      this.toolTip = new ToolTip(this.components);
      ((ISupportInitialize)(this.pictureBoxZalmelia)).BeginInit();
      ((ISupportInitialize)(this.pictureBoxLocal)).BeginInit();
      ((ISupportInitialize)(this.pictureBoxDrives)).BeginInit();
      ((ISupportInitialize)(this.pictureBoxPartner)).BeginInit();
      ((ISupportInitialize)(this.pictureBoxRemote)).BeginInit();
      this.panelTip.SuspendLayout();
      this.SuspendLayout();
      //
      // buttonClose
      //
      this.buttonClose.DialogResult = DialogResult.Cancel;
      resources.ApplyResources(this.buttonClose, "buttonClose");
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
      //
      // linkLabelOnlineHelp
      //
      resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
      this.linkLabelOnlineHelp.BackColor = Color.Transparent;
      this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
      this.linkLabelOnlineHelp.TabStop = true;
      this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
      //
      // pictureBoxZalmelia
      //
      this.pictureBoxZalmelia.Image = Properties.Resources._32;
      resources.ApplyResources(this.pictureBoxZalmelia, "pictureBoxZalmelia");
      this.pictureBoxZalmelia.Name = "pictureBoxZalmelia";
      this.pictureBoxZalmelia.TabStop = false;
      //
      // labelInstructions
      //
      resources.ApplyResources(this.labelInstructions, "labelInstructions");
      this.labelInstructions.Name = "labelInstructions";
      //
      // labelLocal
      //
      resources.ApplyResources(this.labelLocal, "labelLocal");
      this.labelLocal.Name = "labelLocal";
      //
      // linkLabelLocal
      //
      resources.ApplyResources(this.linkLabelLocal, "linkLabelLocal");
      this.linkLabelLocal.Name = "linkLabelLocal";
      this.linkLabelLocal.TabStop = true;
      this.linkLabelLocal.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelLocal_LinkClicked);
      //
      // pictureBoxLocal
      //
      this.pictureBoxLocal.Image = Properties.Resources.current;
      resources.ApplyResources(this.pictureBoxLocal, "pictureBoxLocal");
      this.pictureBoxLocal.Name = "pictureBoxLocal";
      this.pictureBoxLocal.TabStop = false;
      //
      // comboBoxRemindMe
      //
      this.comboBoxRemindMe.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxRemindMe.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxRemindMe, "comboBoxRemindMe");
      this.comboBoxRemindMe.Name = "comboBoxRemindMe";
      this.toolTip.SetToolTip(this.comboBoxRemindMe, resources.GetString("comboBoxRemindMe.ToolTip"));
      //
      // labelRemindMe
      //
      resources.ApplyResources(this.labelRemindMe, "labelRemindMe");
      this.labelRemindMe.BackColor = Color.Transparent;
      this.labelRemindMe.Name = "labelRemindMe";
      //
      // pictureBoxDrives
      //
      this.pictureBoxDrives.Image = Properties.Resources.current;
      resources.ApplyResources(this.pictureBoxDrives, "pictureBoxDrives");
      this.pictureBoxDrives.Name = "pictureBoxDrives";
      this.pictureBoxDrives.TabStop = false;
      //
      // linkLabelDrives
      //
      resources.ApplyResources(this.linkLabelDrives, "linkLabelDrives");
      this.linkLabelDrives.Name = "linkLabelDrives";
      this.linkLabelDrives.TabStop = true;
      this.linkLabelDrives.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelDrives_LinkClicked);
      //
      // labelDrives
      //
      resources.ApplyResources(this.labelDrives, "labelDrives");
      this.labelDrives.Name = "labelDrives";
      //
      // pictureBoxPartner
      //
      this.pictureBoxPartner.Image = Properties.Resources.current;
      resources.ApplyResources(this.pictureBoxPartner, "pictureBoxPartner");
      this.pictureBoxPartner.Name = "pictureBoxPartner";
      this.pictureBoxPartner.TabStop = false;
      //
      // linkLabelPartner
      //
      resources.ApplyResources(this.linkLabelPartner, "linkLabelPartner");
      this.linkLabelPartner.Name = "linkLabelPartner";
      this.linkLabelPartner.TabStop = true;
      this.linkLabelPartner.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelPartner_LinkClicked);
      //
      // labelPartner
      //
      resources.ApplyResources(this.labelPartner, "labelPartner");
      this.labelPartner.Name = "labelPartner";
      //
      // pictureBoxRemote
      //
      this.pictureBoxRemote.Image = Properties.Resources.current;
      resources.ApplyResources(this.pictureBoxRemote, "pictureBoxRemote");
      this.pictureBoxRemote.Name = "pictureBoxRemote";
      this.pictureBoxRemote.TabStop = false;
      //
      // linkLabelRemote
      //
      resources.ApplyResources(this.linkLabelRemote, "linkLabelRemote");
      this.linkLabelRemote.Name = "linkLabelRemote";
      this.linkLabelRemote.TabStop = true;
      this.linkLabelRemote.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelRemote_LinkClicked);
      //
      // labelRemote
      //
      resources.ApplyResources(this.labelRemote, "labelRemote");
      this.labelRemote.Name = "labelRemote";
      //
      // panelTip
      //
      this.panelTip.BackColor = SystemColors.Info;
      this.panelTip.Controls.Add(this.linkLabelUpgrade);
      this.panelTip.Controls.Add(this.linkLabelExport);
      this.panelTip.Controls.Add(this.labelTipUpgrade);
      this.panelTip.Controls.Add(this.labelTipExport);
      resources.ApplyResources(this.panelTip, "panelTip");
      this.panelTip.Name = "panelTip";
      //
      // linkLabelUpgrade
      //
      resources.ApplyResources(this.linkLabelUpgrade, "linkLabelUpgrade");
      this.linkLabelUpgrade.Name = "linkLabelUpgrade";
      this.linkLabelUpgrade.TabStop = true;
      this.toolTip.SetToolTip(this.linkLabelUpgrade, resources.GetString("linkLabelUpgrade.ToolTip"));
      this.linkLabelUpgrade.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelUpgrade_LinkClicked);
      //
      // linkLabelExport
      //
      resources.ApplyResources(this.linkLabelExport, "linkLabelExport");
      this.linkLabelExport.Name = "linkLabelExport";
      this.linkLabelExport.TabStop = true;
      this.toolTip.SetToolTip(this.linkLabelExport, resources.GetString("linkLabelExport.ToolTip"));
      this.linkLabelExport.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelExport_LinkClicked);
      //
      // labelTipUpgrade
      //
      resources.ApplyResources(this.labelTipUpgrade, "labelTipUpgrade");
      this.labelTipUpgrade.Name = "labelTipUpgrade";
      //
      // labelTipExport
      //
      resources.ApplyResources(this.labelTipExport, "labelTipExport");
      this.labelTipExport.Name = "labelTipExport";
      //
      // ToDoDialog
      //
      this.AcceptButton = this.buttonClose;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = SystemColors.Window;
      this.BottomMarginControl = this.buttonClose;
      this.CancelButton = this.buttonClose;
      this.Controls.Add(this.panelTip);
      this.Controls.Add(this.pictureBoxRemote);
      this.Controls.Add(this.linkLabelRemote);
      this.Controls.Add(this.labelRemote);
      this.Controls.Add(this.pictureBoxPartner);
      this.Controls.Add(this.linkLabelPartner);
      this.Controls.Add(this.labelPartner);
      this.Controls.Add(this.pictureBoxDrives);
      this.Controls.Add(this.linkLabelDrives);
      this.Controls.Add(this.labelDrives);
      this.Controls.Add(this.labelRemindMe);
      this.Controls.Add(this.comboBoxRemindMe);
      this.Controls.Add(this.pictureBoxLocal);
      this.Controls.Add(this.linkLabelLocal);
      this.Controls.Add(this.labelLocal);
      this.Controls.Add(this.labelInstructions);
      this.Controls.Add(this.pictureBoxZalmelia);
      this.Controls.Add(this.linkLabelOnlineHelp);
      this.Controls.Add(this.buttonClose);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ToDoDialog";
      this.ShowInTaskbar = false;
      this.TitleStem = "To Do List";
      this.Load += new EventHandler(this.ToDoDialog_Load);
      this.FormClosing += new FormClosingEventHandler(this.ToDoDialog_FormClosing);
      ((ISupportInitialize)(this.pictureBoxZalmelia)).EndInit();
      ((ISupportInitialize)(this.pictureBoxLocal)).EndInit();
      ((ISupportInitialize)(this.pictureBoxDrives)).EndInit();
      ((ISupportInitialize)(this.pictureBoxPartner)).EndInit();
      ((ISupportInitialize)(this.pictureBoxRemote)).EndInit();
      this.panelTip.ResumeLayout(false);
      this.panelTip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
//---------------------------------------------------------------------
    #region combo item

    private class ComboItem
    {
      /// <summary>
      /// A reminder choice: the description is what the combo shows, and Days is 1, 7 or -1 as
      /// added in Load.
      /// </summary>
      public ComboItem(string description, int days)
      {
        _description = description;
        _days = days;
      }

      /// <summary>
      /// The combo calls ToString to get each item's display text.
      /// </summary>
      public override string ToString()
      {
        return _description;
      }

      public int Days
      {
        get
        {
          return _days;
        }
      }

      private string _description;
      private int _days;
    }

    #endregion
  }
}
