using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
  /// <summary>
  /// CAFilesPage wraps the backupSetControl and controls paths 
  /// to backup
  /// </summary>
  public partial class CAFilesPage : ZalmeliaBaseWizardPage
  {
    #region constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    public CAFilesPage()
    {
      InitializeComponent();
      labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
    }//constructor
    #endregion

    #region class methods overriden
    /// <summary>
    /// Ask the user if they wish to continue when no items are specified to backup. If so then
    /// set the continuous backup messages and finish() hit works in the wizard.
    /// </summary>
    /// <returns>True to continue, false to cancel the finish.</returns>
    public override bool AllowNextNavigation()
    {
      // Navigation goes on unless the user declines the empty-selection prompt.
      bool rc = true;

      //see if any items selected in the backupSetControl
      if (backupSetControl.SelectedItems == 0)
      {
        //offer to stop the wizard so they can go back and pick items
        if (ZalmeliaMessageBox.Show(this,
          Properties.Resources.MB_NoBackupItemsTitle,
          Properties.Resources.MB_NoBackupItemsMessage,
          ZalmeliaMessageBoxButtons.YesNo,
          ZalmeliaMessageBoxIcon.Question) != DialogResult.Yes)
        {
          // The user chose to stay and pick items; the setting below is still changed.
          rc = false;
        }

        //change of continuous setting with no files need to be addressed
        UserSettings.Settings.ContinuousFirstBackup = false;
      }
      else
      {
        //change of continuous setting with files need to be addressed
        UserSettings.Settings.ContinuousFirstBackup = true;
      }

      // ContinuousFirstBackup is rewritten on every Next, so a choice made earlier on the backup
      // page is replaced by whether items are selected.
      return rc;
    }//AllowNextNavigation()

    /// <summary>
    /// refresh the items from disk each time the page is displayed.
    /// </summary>
    public override void PageActivated()
    {
      // Runs on every visit so changes on disk since the last visit appear.
      backupSetControl.RefreshItems();
    }//PageActivated()

    /// <summary>
    /// wizard is closing, wind down the thered that spins off to get total sizes
    /// of selected item in the tree.
    /// </summary>
    public override void WizardClosing()
    {
      // Stops the background size thread so it does not keep running after the wizard closes.
      backupSetControl.CancelSizeThread();
    }//WizardClosing()
    #endregion
  }//class CAFilesPage
}//namespace
