/*
 * Drives the About page of the settings dialog. On first activation it fills in the product and
 * version line, the update-prompt checkbox, which Skype controls are visible and the license text,
 * and it subscribes to license changes. On closing it writes the checkbox back only when the
 * result is OK, and it removes the subscription. The _firstActivated flag is the state that gates
 * both steps: it stays true until the page is first shown, so closing a dialog whose page was
 * never shown saves nothing and unsubscribes nothing. Most link and icon clicks open a URL from
 * application settings through LaunchAboutPageUrl.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Permissions;

using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Implements the about page of the settings dialog.
    /// </summary>
    public partial class ZalmeliaSettingsDialogAboutPage : ZalmeliaSettingsBasePage
    {
        /// <summary>
        /// Constructs the ZalmeliaSettingsDialogAboutPage.
        /// </summary>
        public ZalmeliaSettingsDialogAboutPage()
        {
            // Must run before the font assignments below, because it creates the labels they
            // touch; these fonts from user settings replace whatever the designer resources
            // applied.
            InitializeComponent();

            #region Assign fonts

            labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
            labelProduct.Font = UserSettings.Settings.FontNormalBold;
            labelUpdates.Font = UserSettings.Settings.FontNormalBold;
            labelSupport.Font = UserSettings.Settings.FontNormalBold;
            #endregion

            // Setup and the event subscription are put off until the first SettingsPageActivated
            // call; _skypeCertified is set true here and nothing shown changes it, so the
            // certified-badge branch is the one taken.
            _firstActivated = true;
            _skypeCertified = true;
        }

        /// <summary>
        /// Called when the page has been activated.
        /// </summary>
        /// <param name="settingsFromCA"></param>
        public override void SettingsPageActivated(bool settingsFromCA)
        {
            // Only the first activation does the setup, so switching back to this page later does
            // not add the LicenseChanged handler a second time or reset the checkbox.
            if (_firstActivated)
            {
                _firstActivated = false;

                FileVersionInfo info = FileVersionInfo.GetVersionInfo((Assembly.GetExecutingAssembly()).Location);
                labelProduct.Text = string.Format(CultureInfo.CurrentCulture, "{0} {1}.{2:00}     {3}",
                        info.ProductName, UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion, info.LegalCopyright);

                checkBoxPromptOnUpdate.Checked = UserSettings.Settings.PromptOnUpdateCheck;

                #region Skype API
                // The certified badge and the plain text-plus-icon pair are shown as alternatives,
                // never together.
                if (_skypeCertified)
                {
                    pictureBoxSkypeCertified.Visible = true;
                    labelSkypeAPIText.Visible = false;
                    pictureBoxSkype.Visible = false;
                }
                else
                {
                    pictureBoxSkypeCertified.Visible = false;
                    labelSkypeAPIText.Visible = true;
                    pictureBoxSkype.Visible = true;
                }
                #endregion

                #region ZALMELIA LICENSE
                // The handler keeps the license text current while the dialog is open, and
                // SettingsClosing removes it; UpdateLicense is also called directly because the
                // event only fires on a later change.
                UserSettings.Settings.LicenseChanged += new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
                UpdateLicense();
                #endregion ZALMELIA LICENSE
            }
        }

        /// <summary>
        /// Called when the dialog is closing.
        /// </summary>
        /// <param name="dialogResult"></param>
        public override void SettingsClosing(DialogResult dialogResult)
        {
            // update user settings
            if (dialogResult == DialogResult.OK && (!_firstActivated))
            {
                // Saved only on OK after the page was activated; before activation the checkbox
                // still holds its designer default rather than the stored setting.
                UserSettings.Settings.PromptOnUpdateCheck = checkBoxPromptOnUpdate.Checked;
            }

            #region ZALMELIA LICENSE
            if (!_firstActivated)
            {
                // Removal with a new delegate instance works because delegates compare equal by
                // target and method; it is skipped if the page never subscribed.
                UserSettings.Settings.LicenseChanged -= new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
            }
            #endregion ZALMELIA LICENSE
        }

        #region ZALMELIA LICENSE
        /// <summary>
        /// May be raised on a thread other than the UI thread; UpdateLicense handles the switch.
        /// </summary>
        private void Settings_LicenseChanged(object sender, EventArgs e)
        {
            UpdateLicense();
        }

        private void UpdateLicense()
        {
            // Invoke calls this method again on the UI thread, where InvokeRequired is false and
            // the else branch runs; the calling thread waits until it finishes.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateLicense));
            }
            else
            {
                // Pro licenses hide the upgrade link, and free licenses show it.
                if (UserSettings.Settings.IsPro)
                {
                    labelLicense.Text = Properties.Resources.License_Pro;
                    linkLabelUpgrade.Visible = false;
                }
                else
                {
                    labelLicense.Text = Properties.Resources.License_Free;
                    linkLabelUpgrade.Visible = true;
                }
            }
        }
        #endregion ZALMELIA LICENSE

        private void linkFileVersions_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The using block disposes the dialog once the modal ShowDialog returns.
            using (ZalmeliaFileVersionsDialog dlg = new ZalmeliaFileVersionsDialog())
            {
                dlg.ShowDialog(this);
            }
        }

        private void buttonCheckForUpdate_Click(object sender, EventArgs e)
        {
            // The check runs synchronously on the UI thread; the wait cursor and disabled button
            // show the page is busy and block a second click until the check ends.
            Cursor = Cursors.WaitCursor;
            buttonCheckForUpdate.Enabled = false;

            uint revision, build;
            bool required;
            string releaseNotes;
            bool unableToConnect;
            bool updateFound = CwsHelper.CheckForUpdate(out revision, out build, out required, out releaseNotes, out unableToConnect);
            // A connection failure is tested first, so it wins over whatever updateFound holds.
            if (unableToConnect)
            {
                // display internet error (try manually connecting to website...)
                using (InternetErrorDialog ed = new InternetErrorDialog())
                {
                    ed.ShowDialog(this);
                }
            }
            else if (updateFound)
            {
                // we found an update, have the user decide if they want to update
                using (UpdateDialog ud = new UpdateDialog(revision, build, required, releaseNotes))
                {
                    ud.ShowDialog(this);
                }
            }
            else
            {
                // inform the user that there are no updates
                ZalmeliaMessageBox.Show(this, Properties.Resources.MBNoUpdate_Title, Properties.Resources.MBNoUpdate_Text,
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
            }

            buttonCheckForUpdate.Enabled = true;
            Cursor = Cursors.Default;
        }

        private void LaunchAboutPageUrl(string url)
        {
            // When the URL cannot be opened, the URL is formatted into the resource error text so
            // the user can open it by hand.
            if (!HelpLauncher.ShowUrl(url))
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.UrlLaunchErrorMB_Title,
                        string.Format(CultureInfo.InvariantCulture, Properties.Resources.UrlLaunchErrorMB_Message, url),
                        ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
            }
        }

        private void linkLabelUserGuide_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The user guide opens a help topic instead of a web address.
            HelpLauncher.ShowTopic(CyveNix.HelpTopic.ZalmeliaAmpHelp);
        }

        private void linkLabelWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_ZalmeliaCom);
        }

        private void linkLabelFAQ_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_FAQ);
        }

        private void linkLabelFeedbackForum_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Feedback);
        }

        private void linkLabelContactSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Support);
        }

        private void linkLabelBlog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Blog);
        }

        private void pictureBoxRSS_Click(object sender, EventArgs e)
        {
            // The RSS icon and the blog link open the same URL; the Facebook, Twitter and LinkedIn
            // icons are paired with their links in the same way.
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Blog);
        }
 
        private void linkLabelFacebook_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Facebook);
        }

        private void pictureBoxFacebook_Click(object sender, EventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Facebook);
        }

        private void linkLabelEULA_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_EULA);
        }

        private void linkLabelTwitter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Twitter);
        }

        private void pictureBoxTwitter_Click(object sender, EventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_Twitter);
        }

        private void pictureBoxSkypeCertified_Click(object sender, EventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_SkypeCertified);
        }

        private void pictureBoxLinkedIn_Click(object sender, EventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_LinkedIn);
        }

        private void linkLabelLinkedIn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchAboutPageUrl(Properties.Settings.Default.Link_LinkedIn);
        }

        private void linkLabelUpgrade_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            string redirectUrl;
            bool unableToConnect;
            // The web service is asked for a site-token upgrade page; on any failure the fixed
            // upgrade link from settings is used, and unableToConnect is not examined.
            if (!CwsHelper.GetSiteTokenPage(SiteTokenPage.ProUpgrade, out redirectUrl, out unableToConnect))
            {
                // fallback to manually specifying upgrade URL
                redirectUrl = Properties.Settings.Default.Link_ProUpgrade;
            }
            // The cursor is reset before the browser launch, so it does not stay as the wait
            // cursor while the browser starts or while the error box is shown.
            Cursor = Cursors.Default;

            if (!HelpLauncher.ShowUrl(redirectUrl))
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.UrlLaunchErrorMB_Title,
                        string.Format(CultureInfo.InvariantCulture, Properties.Resources.UrlLaunchErrorMB_Message, Properties.Settings.Default.Link_ProUpgrade),
                        ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
            }
        }
    }
}
