/*
 * Shows backup statistics on a settings dialog page: local file count and size, the time since the
 * last reset, and one list row per active remote partner. Columns and event subscriptions are set
 * up once, on the first activation, and the subscriptions are removed again when the dialog
 * closes. Each activation, and each stats or partner event while the page is visible, calls
 * UpdateStats. UpdateStats hops to the UI thread if needed, then reads UserSettings.Settings and
 * writes the text boxes, the labels and the list rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using CyveNix;
using WelteLix.Properties;

namespace WelteLix
{
  public class ZalmeliaSettingsDialogStatisticsPage : ZalmeliaSettingsBasePage
  {
    /// <summary>
    /// Pixel widths for the five list columns, in the order they are added on first activation.
    /// </summary>
    const int ColumnNameSize = 130;
    const int ColumnFilesSize = 80;
    const int ColumnSizeSize = 80;
    const int ColumnSizeTx = 85;
    const int ColumnSizeRx = 85;

    /// <summary>
    /// Subitem indices match that column order; index 0 is the item text, which holds the partner's
    /// display name.
    /// </summary>
    const int SubitemFiles = 1;
    const int SubitemSize = 2;
    const int SubitemTx = 3;
    const int SubitemRx = 4;

    /// <summary>
    /// Stays true until the first activation, so the columns and event handlers are added only
    /// once.
    /// </summary>
    bool _firstActivated;

    IContainer components;
    Label labelTitle;
    Label labelLocalBackup;
    Label labelLocalFiles;
    Label labelLocalSize;
    TextBox textBoxLocalFiles;
    TextBox textBoxLocalSize;
    Label labelRemoteBackup;
    ListView listViewRemoteStats;
    Button buttonReset;
    Label labelLastReset;
    Label labelDuration;
    ToolTip toolTipStatisticsPage;

    #region Public members

    /// <summary>
    /// Ctor.
    /// </summary>
    public ZalmeliaSettingsDialogStatisticsPage()
    {
      // Must run first, since the controls whose fonts are set below are created here.
      InitializeComponent();

      // Set fonts
      labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
      labelLocalBackup.Font = UserSettings.Settings.FontNormalBold;
      labelRemoteBackup.Font = UserSettings.Settings.FontNormalBold;

      // Init variables
      _firstActivated = true;
    }

    /// <summary>
    /// Lets the page know that it is activated.
    /// </summary>
    /// <param name="settingsFromCA">The settings given are from a CA and the page can therefore modify them.</param>
    public override void SettingsPageActivated(bool settingsFromCA)
    {
      // Adding the columns on every activation would duplicate them, so this runs only once.
      if (_firstActivated)
      {
        _firstActivated = false;

        listViewRemoteStats.Columns.Add(Resources.StatisticsPage_ColumnNameName, ColumnNameSize);
        listViewRemoteStats.Columns.Add(Resources.StatisticsPage_ColumnNameFiles, ColumnFilesSize, HorizontalAlignment.Right);
        listViewRemoteStats.Columns.Add(Resources.StatisticsPage_ColumnNameSize, ColumnSizeSize, HorizontalAlignment.Right);
        listViewRemoteStats.Columns.Add(Resources.StatisticsPage_ColumnNameTx, ColumnSizeTx, HorizontalAlignment.Right);
        listViewRemoteStats.Columns.Add(Resources.StatisticsPage_ColumnNameRx, ColumnSizeRx, HorizontalAlignment.Right);

        // The saved list view layout is only restored when the page sits directly in a
        // ZalmeliaBaseForm; otherwise the default column widths stay.
        ZalmeliaBaseForm ckform = Parent as ZalmeliaBaseForm;
        if (ckform != null)
        {
          ckform.LoadListViewPosition(listViewRemoteStats);
        }

        // These handlers stay attached across activations until SettingsClosing removes them.
        UserSettings.Settings.BackupStats.BackupStatsChanged += BackupStats_BackupStatsChanged;
        UserSettings.Settings.BackupPartnerManager.PartnerUpdates += this.BackupPartnerManager_PartnerUpdates;
      }

      // Runs on every activation, including the first, so the page is current even if events were
      // skipped while it was hidden.
      UpdateStats();
    }

    /// <summary>
    /// Lets the page know that the settings dialog is closing.
    /// </summary>
    /// <param name="dialogResult">The dialog result sent from parent.</param>
    public override void SettingsClosing(DialogResult dialogResult)
    {
      // Removing a handler that was never added does nothing, so this is harmless if the page was
      // never activated.
      UserSettings.Settings.BackupStats.BackupStatsChanged -= BackupStats_BackupStatsChanged;
      UserSettings.Settings.BackupPartnerManager.PartnerUpdates -= this.BackupPartnerManager_PartnerUpdates;
    }

    #endregion

    #region Private members

    /// <summary>
    /// Update the statistics from the variables.
    /// </summary>
    void UpdateStats()
    {
      // Stats and partner events may be raised on another thread, so the whole update is queued to
      // the UI thread and this call returns at once.
      if (this.InvokeRequired)
      {
        this.BeginInvoke((MethodInvoker)UpdateStats);
        return;
      }

      // Update local stats
      long files;
      long bytes;
      UserSettings.Settings.BackupStats.GetLocalStats(out files, out bytes);
      // "n0" adds group separators and no decimals, for example 12345 shows as "12,345" in an
      // en-US culture.
      string filesstring = files.ToString("n0", CultureInfo.CurrentCulture);
      string bytesstring = MiscHelper.GetSizeString(bytes, 2);
      textBoxLocalFiles.Text = filesstring;
      textBoxLocalSize.Text = bytesstring;

      // Update information on time
      string lastreset = string.Format(CultureInfo.CurrentCulture, Resources.StatisticsPage_LastReset, UserSettings.Settings.BackupStats.LastReset);
      labelLastReset.Text = lastreset;

      TimeSpan duration = (DateTime.Now - UserSettings.Settings.BackupStats.LastReset);
      int days = duration.Days;
      // Shows at least one day, so a reset five hours ago (Days = 0) reads as 1 day, as does a
      // LastReset later than now.
      if (days < 1)
      {
        days = 1;
      }
      // The singular or plural resource is chosen from the clamped count.
      string durationstring = string.Format(CultureInfo.CurrentCulture, Resources.StatisticsPage_Duration, days, days == 1 ? Resources.Day : Resources.Days);
      labelDuration.Text = durationstring;

      // Update remote partners
      if (UserSettings.Settings.IsSkypeAPIAttached())
      {
        // Only partners that are active for the current Skype user's handle are listed.
        List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(
          LocalCommsType.Skype, ((SKYPE4COMLib.IUser)((SKYPE4COMLib.ISkype)UserSettings.Settings.Skype).CurrentUser).Handle);
        listViewRemoteStats.BeginUpdate();
        // Existing rows are updated and new ones are added; this loop never removes a row.
        foreach (BackupPartner partner in partners)
        {
          AddOrUpdatePartner(partner);
        }
        listViewRemoteStats.EndUpdate();
      }
      else
      {
        // Without an attached Skype API, no partner rows are shown.
        listViewRemoteStats.Items.Clear();
      }
    }

    /// <summary>
    /// Adds a partner to the list.
    /// </summary>
    /// <param name="partner">The partner to add.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    void AddOrUpdatePartner(BackupPartner partner)
    {
      BackupPartnerStats stats = UserSettings.Settings.BackupStats.GetPartnerStats(partner.Id);

      // The same thread check as in UpdateStats, so this method is safe to call from any thread.
      if (listViewRemoteStats.InvokeRequired)
      {
        MethodInvoker method = null;
        method = delegate { AddOrUpdatePartner(partner); };
        listViewRemoteStats.BeginInvoke(method);
        return;
      }

      // Rows are looked up by the partner Id in invariant culture, which matches the Name given to
      // new rows below.
      if (listViewRemoteStats.Items.ContainsKey(partner.Id.ToString(CultureInfo.InvariantCulture)))
      {
        ListViewItem partnerinfo1 = listViewRemoteStats.Items[partner.Id.ToString(CultureInfo.InvariantCulture)];
        // Only the four stat cells are rewritten; the display name cell keeps the value it was
        // created with.
        partnerinfo1.SubItems[SubitemFiles].Text = stats.Files.ToString("n0", CultureInfo.CurrentCulture);
        partnerinfo1.SubItems[SubitemSize].Text = MiscHelper.GetSizeString(stats.Bytes, 2);
        partnerinfo1.SubItems[SubitemTx].Text = MiscHelper.GetkbitsString(stats.AverageTX);
        partnerinfo1.SubItems[SubitemRx].Text = MiscHelper.GetkbitsString(stats.AverageRX);
      }
      else
      {
        ListViewItem partnerinfo2 = new ListViewItem(partner.DisplayName);
        partnerinfo2.SubItems.Add(stats.Files.ToString("n0", CultureInfo.CurrentCulture));
        partnerinfo2.SubItems.Add(MiscHelper.GetSizeString(stats.Bytes, 2));
        partnerinfo2.SubItems.Add(MiscHelper.GetkbitsString(stats.AverageTX));
        partnerinfo2.SubItems.Add(MiscHelper.GetkbitsString(stats.AverageRX));
        // Setting Name is what lets ContainsKey and the indexer find this row on later updates.
        partnerinfo2.Name = partner.Id.ToString(CultureInfo.InvariantCulture);
        listViewRemoteStats.Items.Add(partnerinfo2);
      }
    }

    /// <summary>
    /// An event that lets the page update the statistics if the stats changed.
    /// </summary>
    /// <param name="sender">The control that send the event.</param>
    /// <param name="e">The event arguments.</param>
    void BackupStats_BackupStatsChanged(object sender, EventArgs e)
    {
      // While hidden, updates are skipped; the next activation refreshes the page instead.
      if (Visible)
      {
        UpdateStats();
      }
    }

    /// <summary>
    /// An event that lets the page update the statistics if the partner list changed.
    /// </summary>
    /// <param name="sender">The control that send the event.</param>
    /// <param name="e">The event arguments.</param>
    void BackupPartnerManager_PartnerUpdates(object sender, EventArgs e)
    {
      if (Visible)
      {
        UpdateStats();
      }
    }

    /// <summary>
    /// Reset the statistics.
    /// </summary>
    /// <param name="sender">The control that got the event.</param>
    /// <param name="e">The event arguments.</param>
    void buttonReset_Click(object sender, EventArgs e)
    {
      // This resets only the shared stats; the page redraws through the change handlers or on its
      // next activation.
      UserSettings.Settings.BackupStats.Reset();
    }

    /// <summary>
    /// Private dispose function for this page.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components holds the tooltip, so disposing it frees that tooltip.
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Private initialization function for this page.
    /// </summary>
    void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialogStatisticsPage));
      this.labelTitle = new System.Windows.Forms.Label();
      this.labelLocalBackup = new System.Windows.Forms.Label();
      this.labelLocalFiles = new System.Windows.Forms.Label();
      this.labelLocalSize = new System.Windows.Forms.Label();
      this.textBoxLocalFiles = new System.Windows.Forms.TextBox();
      this.textBoxLocalSize = new System.Windows.Forms.TextBox();
      this.labelRemoteBackup = new System.Windows.Forms.Label();
      this.listViewRemoteStats = new System.Windows.Forms.ListView();
      this.buttonReset = new System.Windows.Forms.Button();
      this.labelLastReset = new System.Windows.Forms.Label();
      this.labelDuration = new System.Windows.Forms.Label();
      this.toolTipStatisticsPage = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      resources.ApplyResources(this.labelTitle, "labelTitle");
      this.labelTitle.Name = "labelTitle";
      // 
      // labelLocalBackup
      // 
      resources.ApplyResources(this.labelLocalBackup, "labelLocalBackup");
      this.labelLocalBackup.Name = "labelLocalBackup";
      // 
      // labelLocalFiles
      // 
      resources.ApplyResources(this.labelLocalFiles, "labelLocalFiles");
      this.labelLocalFiles.Name = "labelLocalFiles";
      // 
      // labelLocalSize
      // 
      resources.ApplyResources(this.labelLocalSize, "labelLocalSize");
      this.labelLocalSize.Name = "labelLocalSize";
      // 
      // textBoxLocalFiles
      // 
      this.textBoxLocalFiles.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.textBoxLocalFiles, "textBoxLocalFiles");
      this.textBoxLocalFiles.Name = "textBoxLocalFiles";
      this.textBoxLocalFiles.ReadOnly = true;
      this.toolTipStatisticsPage.SetToolTip(this.textBoxLocalFiles, resources.GetString("textBoxLocalFiles.ToolTip"));
      // 
      // textBoxLocalSize
      // 
      this.textBoxLocalSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.textBoxLocalSize, "textBoxLocalSize");
      this.textBoxLocalSize.Name = "textBoxLocalSize";
      this.textBoxLocalSize.ReadOnly = true;
      this.toolTipStatisticsPage.SetToolTip(this.textBoxLocalSize, resources.GetString("textBoxLocalSize.ToolTip"));
      // 
      // labelRemoteBackup
      // 
      resources.ApplyResources(this.labelRemoteBackup, "labelRemoteBackup");
      this.labelRemoteBackup.Name = "labelRemoteBackup";
      // 
      // listViewRemoteStats
      // 
      this.listViewRemoteStats.FullRowSelect = true;
      this.listViewRemoteStats.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listViewRemoteStats.HideSelection = false;
      resources.ApplyResources(this.listViewRemoteStats, "listViewRemoteStats");
      this.listViewRemoteStats.MultiSelect = false;
      this.listViewRemoteStats.Name = "listViewRemoteStats";
      this.listViewRemoteStats.UseCompatibleStateImageBehavior = false;
      this.listViewRemoteStats.View = System.Windows.Forms.View.Details;
      // 
      // buttonReset
      // 
      resources.ApplyResources(this.buttonReset, "buttonReset");
      this.buttonReset.Name = "buttonReset";
      this.toolTipStatisticsPage.SetToolTip(this.buttonReset, resources.GetString("buttonReset.ToolTip"));
      this.buttonReset.UseVisualStyleBackColor = true;
      this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
      // 
      // labelLastReset
      // 
      resources.ApplyResources(this.labelLastReset, "labelLastReset");
      this.labelLastReset.Name = "labelLastReset";
      // 
      // labelDuration
      // 
      resources.ApplyResources(this.labelDuration, "labelDuration");
      this.labelDuration.Name = "labelDuration";
      // 
      // $this
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.labelDuration);
      this.Controls.Add(this.labelLastReset);
      this.Controls.Add(this.buttonReset);
      this.Controls.Add(this.listViewRemoteStats);
      this.Controls.Add(this.labelRemoteBackup);
      this.Controls.Add(this.textBoxLocalSize);
      this.Controls.Add(this.textBoxLocalFiles);
      this.Controls.Add(this.labelLocalSize);
      this.Controls.Add(this.labelLocalFiles);
      this.Controls.Add(this.labelLocalBackup);
      this.Controls.Add(this.labelTitle);
      this.DisplayName = "Statistics";
      this.HelpTopic = CyveNix.HelpTopic.SharedStats;
      this.Name = "ZalmeliaSettingsDialogStatisticsPage";
      this.PageImageActive = WelteLix.Properties.Resources.statistics;
      this.PageImageInactive = WelteLix.Properties.Resources.statistics_disabled;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
