using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
  ///<summary>
  /// WIzard page wrapping the SkypeContactPicker
  ///</summary>
  public partial class CAPartnerPage : ZalmeliaBaseWizardPage
  {
    /// <summary>
    /// True until the first activation, so the drive with most free space is chosen only once.
    /// </summary>
    private bool _firstActivated;

    #region constructor
    ///<summary>
    /// Constructor.
    ///</summary>
    public CAPartnerPage()
    {
      InitializeComponent();
      labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
      _firstActivated = true;
    }//constructor
    #endregion

    #region class methods overriden
    ///<summary>
    /// Refresh contact picker each time the page is navigated to.
    ///</summary>
    public override void PageActivated()
    {
      if (_firstActivated)
      {
        _firstActivated = false;
        // First visit has no saved choice yet, so a default drive is picked.
        defaultDrivePickerPartner.PickDriveWithMostFreeSpace();
      }
      else
      {
        // Later visits restore the drive saved by AllowNextNavigation, so the user's pick survives
        // going Back and forward again.
        defaultDrivePickerPartner.SelectedDriveLetter =
          UserSettings.Settings.DefaultSquatterIndexDrive;
      }

      // Refreshed on every visit so contacts added meanwhile can be chosen.
      skypeContactPicker.RefreshContactList();
    }//PageActivated()

    ///<summary>
    /// Start the invite of the selected partner.
    ///</summary>
    ///<returns>False if we can't move to the next page, true allows.</returns>
    public override bool AllowNextNavigation()
    {
      // Stays false if the invitation fails, keeping the user on this page.
      bool rc = false;

      //turn off the buttons for the invite
      this.ButtonStates = WizardButtonStates.NextDisabled |
        WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

      // With no contact selected, no drive is saved and no invitation is sent; the prompt answer
      // alone decides navigation.
      if (skypeContactPicker.SkypeHandle == null)
      {
        //users can choose to forego this step(don't complete, Control complete and will fail)
        if (ZalmeliaMessageBox.Show(this, Properties.Resources.CAPartnerPage_NoPartnerMBTitle,
          Properties.Resources.CAPartnerPage_NoPartnerMBMessage,
          ZalmeliaMessageBoxButtons.YesNo,
          ZalmeliaMessageBoxIcon.Question) != DialogResult.Yes)
        {
          rc = true;
        }
      }
      else
      {
        //show that we are creating an invitation
        this.Cursor = Cursors.WaitCursor;

        //record our partner index drive while we have the selected partner
        UserSettings.Settings.DefaultSquatterIndexDrive =
          defaultDrivePickerPartner.SelectedDriveLetter;

        //store index serial so later we can verify the match even if drive letter changes
        UserSettings.Settings.DefaultSquatterIndexSerial =
          defaultDrivePickerPartner.SelectedSerial;

        // Lets the wait cursor paint before the blocking invitation call.
        System.Windows.Forms.Application.DoEvents();

        //create an invitation dependent on selected contct in the picker
        rc = skypeContactPicker.InviteSelectedContact();

        //remove the waitCursor
        this.Cursor = Cursors.Default;
      }

      //turn buttons back on after the login
      ButtonStates = WizardButtonStates.None;

      // Buttons are re-enabled on every path before returning.
      return rc;
    }//AllowNextNavigation()
    #endregion
  }//class CAPartnerPage
}//namespace
