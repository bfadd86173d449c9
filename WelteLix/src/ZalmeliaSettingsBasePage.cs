using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Base of the pages hosted by ZalmeliaSettingsDialog: the dialog lists each page by its
    /// DisplayName with its active/inactive image, and calls the hooks below.
    /// </summary>
    public class ZalmeliaSettingsBasePage : UserControl
    {
        private string _displayName;
        private HelpTopic _helpTopic;
        private Image _pageImageActive;
        private Image _pageImageInactive;

        [Browsable(false)]
        public event SettingsCancelStateEventHandler SettingsCancelState;

        public ZalmeliaSettingsBasePage()
        {
            BackColor = SystemColors.Window;
        }

        [Category("Appearance")]
        [Description("The name shown for this page in the settings list")]
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        [Category("Behavior")]
        [Description("The HelpTopic displayed when a user clicks Online Help while this page is active")]
        public HelpTopic HelpTopic
        {
            get { return _helpTopic; }
            set { _helpTopic = value; }
        }

        [Category("Appearance")]
        public Image PageImageActive
        {
            get { return _pageImageActive; }
            set { _pageImageActive = value; }
        }

        [Category("Appearance")]
        public Image PageImageInactive
        {
            get { return _pageImageInactive; }
            set { _pageImageInactive = value; }
        }

        /// <summary>
        /// Asks the dialog to enable or disable its Cancel button.
        /// </summary>
        protected void UpdateCancelState(bool cancelEnabled)
        {
            if (SettingsCancelState != null)
            {
                SettingsCancelState(this, new SettingsCancelStateEventArgs(cancelEnabled));
            }
        }

        public virtual void SettingsPageActivated(bool settingsFromCA) { }

        public virtual void SettingsClosing(DialogResult dialogResult) { }

        public virtual bool SettingsCanChangePage() { return true; }

        public virtual bool IsBackupSetDirty() { return false; }
    }
}
