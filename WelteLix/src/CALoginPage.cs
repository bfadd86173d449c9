using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;

using CyveNix;

namespace WelteLix
{
  ///<summary>
  /// This page lets the user login to the ZalmeLia network.
  ///</summary>
  [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
  public partial class CALoginPage : ZalmeliaBaseWizardPage
  {
    /// <summary>
    /// Set only when the import dialog returns OK and secrets were loaded; from then on Next skips
    /// the network login.
    /// </summary>
    private bool _keysImported;
    /// <summary>
    /// True until the first activation, so the remembered setting is loaded once and later visits
    /// keep what the user changed.
    /// </summary>
    private bool _firstShown;

    #region constructor
    ///<summary>
    /// Constructor for wizard page.
    ///</summary>
    public CALoginPage()
    {
      InitializeComponent();

      // need to do this OUTSIDE of the designGui since we want to access 
      // the UserSetting file to get this item.
      labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;

      //set our flag to get initial defaults from settings
      _firstShown = true;
    }//constructor
    #endregion

    #region class methods overriden
    ///<summary>
    /// Decides if we can move to the next page.
    ///</summary>
    ///<returns> True to move to next page, false to stay here.</returns>
    public override bool AllowNextNavigation()
    {
      // Stays false when login fails, keeping the user on this page.
      bool rc = false;

      //turn off the buttons for the login
      this.ButtonStates = WizardButtonStates.NextDisabled |
        WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

      //show that we are logging in
      this.Cursor = Cursors.WaitCursor;
      // Lets the disabled buttons and wait cursor paint before the blocking login call.
      System.Windows.Forms.Application.DoEvents();

      // Imported keys stand in for a login, so no network call is made.
      if (_keysImported)
      {
        rc = true;
      }
      else
      {
        //do the web service or exe parts of logging in
        rc = this.loginControl.Login(this.checkBoxRemember.Checked);
      }

      //turn buttons back on after the login
      ButtonStates = WizardButtonStates.None;

      //remove the waitCursor
      Cursor = Cursors.Default;

      return rc;
    }//AllowNextNavigation()

    /// <summary>
    /// If this is the first time the page was shown, show any 
    /// remembered login data.
    /// </summary>
    public override void PageActivated()
    {
      // Only the first visit copies SaveLogin into the checkbox and sets focus.
      if (_firstShown)
      {
        //turn off flag never to show this initial data again
        _firstShown = false;

        //do the first initialization of GUI in this page here
        checkBoxRemember.Checked = CyveNix.UserSettings.Settings.SaveLogin;

        //start with focus in the loginControl so they can start typing 
        // or press Enter if we have remembered their UserName/Password.
        loginControl.Focus();
      }
    }//PageActivated()
    #endregion

    #region event handlers
    ///<summary>
    /// Show the ZalmeLia privacy URL page.
    ///</summary>
    ///<param name="sender">The link label.</param>
    ///<param name="e">Ignored.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void linkLabelPrivacy_LinkClicked(object sender,
      LinkLabelLinkClickedEventArgs e)
    {
      // When the link cannot be opened, the address is shown in an error box so the user can open
      // it by hand.
      if (!HelpLauncher.ShowUrl(Properties.Settings.Default.Link_PrivacyPolicy))
      {
        ZalmeliaMessageBox.Show(this,
          Properties.Resources.UrlLaunchErrorMB_Title,
          string.Format(CultureInfo.InvariantCulture,
          Properties.Resources.UrlLaunchErrorMB_Message,
          Properties.Settings.Default.Link_PrivacyPolicy),
          ZalmeliaMessageBoxButtons.Ok,
          ZalmeliaMessageBoxIcon.Error);
      }
    }//linkLabelPrivacy_LinkClicked()

    ///<summary>
    /// Show the ZalmeLia terms of use URL page.
    ///</summary>
    ///<param name="sender">The link label.</param>
    ///<param name="e">Ignored.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void linkLabelTerms_LinkClicked(object sender,
      LinkLabelLinkClickedEventArgs e)
    {
      // Same handling as the privacy link, with the terms-of-use address.
      if (!HelpLauncher.ShowUrl(Properties.Settings.Default.Link_TermsOfUse))
      {
        ZalmeliaMessageBox.Show(this,
          Properties.Resources.UrlLaunchErrorMB_Title,
          string.Format(CultureInfo.InvariantCulture,
          Properties.Resources.UrlLaunchErrorMB_Message,
          Properties.Settings.Default.Link_TermsOfUse),
          ZalmeliaMessageBoxButtons.Ok,
          ZalmeliaMessageBoxIcon.Error);
      }
    }//linkLabelTerms_LinkClicked()

    /// <summary>
    /// Import the keys from a file.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void linkLabelImport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      //run our keyImport dialog
      using (KeyImportDialog dlg = new KeyImportDialog(null))
      {
        //NOTE: we do NOT parent this 'this' parent is an old style form, suspect it will mess up
        //Control and its' interaction with kee field from command line --cckuCodPath 
        //see defect #1751
        if (dlg.ShowDialog(this.Parent) == DialogResult.OK && UserSettings.Settings.ZalmeliaSecrets != null)
        {

          //dont do login next as we gio ahead with the imported key data
          this._keysImported = true;

          //move to next page (if this is called we are on the login page).
          this.NextPage();
        }
      }//using
    }//linkLabelImport_LinkClicked()
    #endregion
  }//class CALoginPage
}//namespace
