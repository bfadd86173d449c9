using System;
using System.Windows.Forms;

using CyveNix;

namespace WelteLix
{
  /// <summary>
  /// CABackupPage shows actions and settings related to
  /// gettting a first backup done with the partner selected. 
  /// This page can also be triggered by Control to run a backup immediately.
  /// </summary>
  public partial class CABackupPage : ZalmeliaBaseWizardPage
  {
    #region constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    public CABackupPage()
    {
      InitializeComponent();
      // Set in code rather than in the designer because the font comes from the user settings
      // file.
      labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
    }//constructor
    #endregion

    #region class methods overriden
    /// <summary>
    /// Cause the page to become selected and show the user settings.
    /// </summary>
    public override void PageActivated()
    {
      base.PageActivated();

      //select our first page
      RefreshSettings();

      //show current text
      RefreshText();
    }//PageActivated()
    #endregion

    #region private methods
    /// <summary>
    /// Show the user setiings.
    /// </summary>
    private void RefreshSettings()
    {
      // Changing Checked here raises CheckedChanged, which writes the same value back and
      // refreshes the text.
      checkBoxRunContinuously.Checked = UserSettings.Settings.ContinuousFirstBackup;
    }//RefreshSettings()

    /// <summary>
    /// Refresh the text according to the checked state of the checkBoxRunContinuously.
    /// </summary>
    private void RefreshText()
    {
      // Reads the stored setting rather than the checkbox, so the text follows any value
      // CAFilesPage set before this page was shown.
      if (UserSettings.Settings.ContinuousFirstBackup)
      {
        SetFinishButtonText(Properties.Resources.Wizard_FinishTextBackup);
        labelBackupText.Text = Properties.Resources.CABackupPage_InstructionsBackup;
      }
      else
      {
        SetFinishButtonText(Properties.Resources.Wizard_FinishTextFinish);
        labelBackupText.Text = Properties.Resources.CABackupPage_InstructionsFinish;
      }
    }//RefreshText()
    #endregion

    #region event handlers
    /// <summary>
    /// When the state of the backup after wizard checkcbox changes, change the
    /// message about backing up (change text and finish button action).
    /// </summary>
    /// <param name="sender">The checkbox.</param>
    /// <param name="e">Ignored.</param>
    private void checkBoxRunContinuously_CheckedChanged(object sender, EventArgs e)
    {
      // Store first, because RefreshText reads the setting, not the checkbox.
      UserSettings.Settings.ContinuousFirstBackup = checkBoxRunContinuously.Checked;
      RefreshText();
    }//checkBoxRunContinuously_CheckedChanged()

    /// <summary>
    /// Run the settings dialog to allow setting of advanced settings from the wizard.
    /// </summary>
    /// <param name="sender">The linkLabel.</param>
    /// <param name="e">Ignored.</param>
    private void linkAdvancedSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      //save the all user settings to disk to allow our
      // path testing on the settings window to find the latest info.
      UserSettings.Settings.Save(PersistItems.All);

      //open our options form
      using (ZalmeliaSettingsDialog dlg =
        new ZalmeliaSettingsDialog(true, null))
      {
        // OK saves the user settings the dialog changed; any other result reloads them from disk,
        // dropping the dialog's edits. The save before the dialog makes that reload return to the
        // wizard's current state, not an older file.
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          UserSettings.Settings.Save(PersistItems.UserSettings);
        }
        else
        {
          UserSettings.Settings.Reload(PersistItems.UserSettings);
        }
      }//using

      //refresh to show current settings
      RefreshSettings();

      //DONT SET helpTopic HERE BECAUSE THEN QUESTION MARK WILL KILL THIS
      // WIZARD - BECAUSE WE ARE IN A MODAL DIALOG!
    }//linkAdvancedSettings_LinkClicked()
    #endregion
  }//class CaBackupPage
}//namespace
