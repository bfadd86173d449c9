/*
 * Shows an available update and lets the user open its download page. The constructor stores the
 * version, required flag and URL. Load checks the URL, disables Download when the URL is
 * malformed, shows the critical label only for required updates, and fills in the message.
 * Download passes the URL to HelpLauncher.ShowUrl, falling back to a configured link. If the
 * launch fails it shows an error box. Both buttons set DialogResult and close the form.
 */
namespace WelteLix {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.Media;
    using System.Windows.Forms;
    using CyveNix;
    using ElvaTor;

    public class UpdateDialog : ZalmeliaBaseForm {

        /// <summary>
        /// Set once by the constructor and read later by Load and the Download click.
        /// </summary>
        uint _minVer;
        uint _majVer;
        bool _required;
        string _downloadUrl;

        private System.ComponentModel.IContainer components;
        private Button buttonCancel;
        private Button buttonDownload;
        private Label labelDescription;
        private PictureBox pictureBox;
        private LinkLabel linkOnlineHelp;
        private Label labelCritical;

        [SuppressMessage("Microsoft.Design",
                         "CA1054:UriParametersShouldNotBeStrings",
                         MessageId="3#")]
        public UpdateDialog(uint majVer, uint minVer, bool required,
                            string downloadUrl) {
            InitializeComponent();
            _majVer = majVer;
            _minVer = minVer;
            _required = required;
            _downloadUrl = downloadUrl;
        }

        [SuppressMessage("Microsoft.Design",
                         "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization",
                         "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void UpdateDialog_Load(object sender, EventArgs e) {

            this.Icon = Properties.Resources.ZalmeliaIcon16;
            this.pictureBox.Image = SystemIcons.Information.ToBitmap();

            bool validUrl = false;
            // Any exception from the check counts as an invalid URL, so Load never fails on a bad
            // address.
            try {
                validUrl = Uri.IsWellFormedUriString(_downloadUrl,
                                                     UriKind.Absolute);
            }
            catch {
                validUrl = false;
            }
            // With a malformed URL the user can only cancel, so focus moves to Cancel and the bad
            // value is logged for diagnosis.
            if (!validUrl) {
                DiagHelper.LogMessage(DiagSeverity.Error, string.Format(
                                   CultureInfo.InvariantCulture,
                                   "Bad Download URL: {0}",
                                   _downloadUrl));
                this.buttonDownload.Enabled = false;
                this.ActiveControl = this.buttonCancel;
            }
            else {
                this.ActiveControl = this.buttonDownload;
            }

            // The critical notice is shown only when the update is marked required.
            if (_required) {
                labelCritical.Visible = true;
            }
            else {
                labelCritical.Visible = false;
            }
            // The localized template receives the major version first and the minor second. For
            // example, 2 and 5 are passed as arguments 0 and 1 in the current culture.
            this.labelDescription.Text = string.Format(
                                            CultureInfo.CurrentCulture,
                                            Properties.Resources.UpdateDialog_UpdateMessage,
                                            _majVer, _minVer);
        }

        [SuppressMessage("Microsoft.Design",
                         "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void buttonDownload_Click(object sender, EventArgs e) {
            // Disabling the button stops a second launch while the first one is in progress.
            this.Cursor = Cursors.WaitCursor;
            buttonDownload.Enabled = false;
            string url = _downloadUrl; 

            // If this should actually happen, then something has gone horribly
            // wrong somewhere. But, better safe then urlless ...
            if (string.IsNullOrEmpty(url) ||
                !Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
                url = Properties.Settings.Default.Link_ZalmeliaCom;
            }
            // A false return means the launch failed. The error box shows the URL actually tried,
            // which may be the fallback.
            if (!HelpLauncher.ShowUrl(url)) {
                ZalmeliaMessageBox.Show(this,
                              Properties.Resources.UrlLaunchErrorMB_Title,
                              string.Format(CultureInfo.InvariantCulture,
                                    Properties.Resources.UrlLaunchErrorMB_Message,
                                    url),
                              ZalmeliaMessageBoxButtons.Ok,
                              ZalmeliaMessageBoxIcon.Error);
            }
            this.Cursor = Cursors.Default;
            // OK is returned even when the launch failed, because the error was already reported
            // to the user.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            HelpLauncher.ShowTopic(HelpTopic.UpdateAvailDialog);
        }

        private void UpdateDialog_Shown(object sender, EventArgs e) {
            SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, not from the finalizer
        /// path.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout from resources. Cancel is the CancelButton, so Escape acts as
        /// Cancel, and Download is the AcceptButton for Enter. Load and Shown are wired here, so
        /// Load runs after the constructor has stored the fields.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateDialog));
            this.buttonCancel = new Button();
            this.buttonDownload = new Button();
            this.labelDescription = new Label();
            this.pictureBox = new PictureBox();
            this.linkOnlineHelp = new LinkLabel();
            this.labelCritical = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonDownload
            // 
            resources.ApplyResources(this.buttonDownload, "buttonDownload");
            this.buttonDownload.Name = "buttonDownload";
            this.buttonDownload.UseVisualStyleBackColor = true;
            this.buttonDownload.Click += new EventHandler(this.buttonDownload_Click);
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // pictureBox
            // 
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // linkOnlineHelp
            // 
            resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
            this.linkOnlineHelp.BackColor = Color.Transparent;
            this.linkOnlineHelp.Name = "linkOnlineHelp";
            this.linkOnlineHelp.TabStop = true;
            this.linkOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
            // 
            // labelCritical
            // 
            resources.ApplyResources(this.labelCritical, "labelCritical");
            this.labelCritical.Name = "labelCritical";
            // 
            // UpdateDialog
            // 
            this.AcceptButton = this.buttonDownload;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.labelCritical);
            this.Controls.Add(this.linkOnlineHelp);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonDownload);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Update Available";
            this.Load += new EventHandler(this.UpdateDialog_Load);
            this.Shown += new EventHandler(this.UpdateDialog_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
