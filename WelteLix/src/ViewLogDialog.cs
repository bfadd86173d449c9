/*
 * Shows one kind of log through the embedded ViewLogControl, with the kind and partner id fixed at
 * construction. On Load the kind picks the title stem and whether index browsing is offered, then
 * both values go to the control. On Shown the control's error check decides between the
 * failures-only checkbox and the no-errors label. The checkbox filters the control, the browse
 * button maps drives for a modal index browser and unloads indexes afterwards, and closing the
 * form closes the control's log.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using CyveNix;
using static CyveNix.UserSettings;

namespace WelteLix
{
  public partial class ViewLogDialog : ZalmeliaBaseForm
  {
    private ViewLogDialogType _logType;
    private int _partnerId;
    private string _currentStem;

    /// <summary>
    /// Chains to the two-argument constructor with a partner id of -1.
    /// </summary>
    public ViewLogDialog(ViewLogDialogType logType)
      : this(logType, -1)
    {
    }

    public ViewLogDialog(ViewLogDialogType logType, int partnerId)
    {
      InitializeComponent();
      _logType = logType;
      _partnerId = partnerId;
    }

    // --------------------------------------------------------------------
    protected override void UpdateTitle()
    {
      // Produces "root - stem"; if this runs before Load sets _currentStem, the null stem formats
      // as empty text.
      this.Text = String.Format
      (
        CultureInfo.CurrentCulture,
        "{0} - {1}",
        UserSettings.Settings.TitleRoot,
        _currentStem
      );
    }

    // --------------------------------------------------------------------
    private void ViewLogDialog_Load(object sender, EventArgs e)
    {
      this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;

      // A type not listed here leaves _currentStem null and the browse button at its designer
      // visibility.
      switch (_logType)
      {
        case ViewLogDialogType.BackupLog:
          _currentStem = Properties.Resources.ViewLogDialog_TitleBackup;
          buttonBrowseIndex.Visible = true;
          break;

        case ViewLogDialogType.RestoreLog:
          _currentStem = Properties.Resources.ViewLogDialog_TitleRestore;
          buttonBrowseIndex.Visible = false;
          break;

        case ViewLogDialogType.RemoteBackupLog:
          _currentStem = Properties.Resources.ViewLogDialog_TitleRemoteBackup;
          buttonBrowseIndex.Visible = true;
          break;

        case ViewLogDialogType.VerifyLog:
          _currentStem = Properties.Resources.ViewLogDialog_TitleVerify;
          buttonBrowseIndex.Visible = true;
          break;

        case ViewLogDialogType.PurgeLog:
          _currentStem = Properties.Resources.ViewLogDialog_TitlePurge;
          buttonBrowseIndex.Visible = true;
          break;
      }

      // Must follow the switch so the title uses the stem just chosen.
      UpdateTitle();
      viewLogControl.SetLogType(_logType, _partnerId);
    }

    // --------------------------------------------------------------------
    private void ViewLogDialog_Shown(object sender, EventArgs e)
    {
      // A true result offers the failures-only filter; false hides it and shows the no-errors
      // label.
      if (viewLogControl.CheckForErrorsAndConfig())
      {
        checkBoxFailuresOnly.Enabled = true;
        checkBoxFailuresOnly.Visible = true;
        labelNoErrors.Visible        = false;
      }
      else
      {
        checkBoxFailuresOnly.Enabled = false;
        checkBoxFailuresOnly.Visible = false;
        labelNoErrors.Visible        = true;
      }

      // Runs in both branches, after the error check.
      viewLogControl.ResetListView();
      this.ActiveControl = buttonClose;
    }
   
    // --------------------------------------------------------------------
    private void buttonClose_Click(object sender, EventArgs e)
    {
      // The button's DialogResult of Cancel is applied before Click fires, so this assignment
      // leaves OK even when Escape triggers the button as CancelButton.
      DialogResult = DialogResult.OK;
      Close();
    }

    // --------------------------------------------------------------------
    private void checkBoxFailuresOnly_CheckedChanged(object sender, EventArgs e)
    {
      viewLogControl.FailuresOnly = checkBoxFailuresOnly.Checked;
    }  

    // --------------------------------------------------------------------
    private void buttonBrowseIndex_Click(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;

      // Drives are mapped before the browser is built, with the wait cursor shown throughout.
      Settings.RedirectorManager.ClearAndMapDrives(Settings.BackupIndexManager);

      using (IndexBrowseDialog browseDialog = new IndexBrowseDialog(false))
      {
        // Restored before ShowDialog because that call blocks until the browser closes.
        this.Cursor = Cursors.Default;
        browseDialog.ShowDialog(this);
      }

      this.Cursor = Cursors.WaitCursor;
      // Runs only after the browser is disposed, so no loaded index is still in use.
      Settings.BackupIndexManager.UnloadAll();
      this.Cursor = Cursors.Default;
    }

    // --------------------------------------------------------------------
    private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      switch (_logType)
      {
        // Backup and remote backup logs share one help topic.
        case ViewLogDialogType.BackupLog:
        case ViewLogDialogType.RemoteBackupLog:
          HelpLauncher.ShowTopic(HelpTopic.ViewLogBackup);
          break;

        case ViewLogDialogType.RestoreLog:
          HelpLauncher.ShowTopic(HelpTopic.ViewLogRestore);
          break;
     
        case ViewLogDialogType.VerifyLog:
          HelpLauncher.ShowTopic(HelpTopic.ViewLogVerify);
          break;

        case ViewLogDialogType.PurgeLog:
          HelpLauncher.ShowTopic(HelpTopic.ViewLogPurge);
          break;
     
      }

    }

    // --------------------------------------------------------------------
    private void ViewLogDialog_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Runs however the form closes, whether by button, Escape or the title bar.
      viewLogControl.CloseLog();
    }

  }
}
