/*
 * Shows an internet-connection error with a stop icon and sound, sized at first to hide the proxy
 * settings below the links. The proxy link restores the designed height and reveals the proxy
 * control. Every close, whichever button or key triggers it, goes through FormClosing, which saves
 * valid proxy settings or keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Media;

using CyveNix;
using ElvaTor;

namespace WelteLix
{
    public partial class InternetErrorDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Designed height, captured in Load before shrinking and restored when the proxy link is
        /// clicked.
        /// </summary>
        private int _originalHeight;

        public InternetErrorDialog()
        {
            SuppressSavePosition = true;
            InitializeComponent();
        }

        private void InternetErrorDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            // Link bottom 120, button 23, gap 10 and border 2 give 120 + 23 + 5*10 + 2 = 195; the
            // gap is measured before the form shrinks.
            pictureBoxError.Image = SystemIcons.Hand.ToBitmap();

            //remember original height of the dialog before resizing down to its minimum
            _originalHeight = this.Height;

            //get rid of bottom space below links, making dialog as short as possible
            this.Height = linkLabelProxySettings.Bottom + buttonOK.Height +
                5 * (this.ClientRectangle.Bottom - buttonOK.Bottom) + SystemInformation.Border3DSize.Height;

            proxyControl.TabStop = false;
            proxyControl.Visible = false;

            //center dialog
            if (Owner == null || Owner.WindowState == FormWindowState.Minimized)
                this.CenterToScreen();
            else
                this.CenterToParent();
        }

        private void InternetErrorDialog_Shown(object sender, EventArgs e)
        {
            SystemSounds.Hand.Play();
        }

        private void linkLabelProxySettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.Height = _originalHeight;
            // Disabled because the panel is already shown and the height already restored.
            linkLabelProxySettings.Enabled = false;
            proxyControl.TabStop = true;
            proxyControl.Visible = true;
            this.Invalidate();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.Plugin_Proxy);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Overrides the designer's Cancel result on this button, so a click reports OK.
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Validation runs even if the proxy panel was never opened; on failure the close is
        /// cancelled, including Escape.
        /// </summary>
        private void InternetErrorDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            //validate proxy settings

            //if anything has changed, save into settings
            if (proxyControl.ValidateSettings())
            {
                proxyControl.SaveSettings();
                UserSettings.Settings.Save(PersistItems.Registry);  // only necessary changes
            }
            else
                e.Cancel = true;
        }
    }
}
