/*
 * Asks whether to check for an update now and whether to keep asking in future. Load sets the
 * checkbox to the inverse of PromptOnUpdateCheck. Yes runs CwsHelper.CheckForUpdate and then shows
 * one of three things: an internet error dialog, an UpdateDialog with the found version, or a
 * no-update message. Every close runs FormClosing, which saves a changed checkbox value and stamps
 * LastUpdateCheck.
 */
namespace WelteLix {
    using System;
    using System.Drawing;
    using System.Media;
    using System.Windows.Forms;
    using CyveNix;
    using Strings = WelteLix.Properties.Resources;

    public class UpdatePromptDialog : ZalmeliaBaseForm {

        private System.ComponentModel.IContainer components;
        private PictureBox pictureBoxQuestion;
        private Label labelInstructions;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonNo;
        private Button buttonYes;
        private CheckBox checkBoxAutoUpdate;

        public UpdatePromptDialog() {
            InitializeComponent();
        }

        private void UpdatePromptDialog_Load(object sender, EventArgs e) {
            this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;
            this.pictureBoxQuestion.Image = SystemIcons.Question.ToBitmap();
            // A checked box means "check automatically without asking", which is the opposite of
            // PromptOnUpdateCheck.
            this.checkBoxAutoUpdate.Checked
                            = !UserSettings.Settings.PromptOnUpdateCheck;
            this.ActiveControl = this.buttonYes;
        }

        private void UpdatePromptDialog_Shown(object sender, EventArgs e) {
            SystemSounds.Question.Play();
        }

        private void buttonYes_Click(object sender, EventArgs e) {
            // The check runs synchronously, so the wait cursor stays up until a result dialog is
            // dismissed.
            this.Cursor = Cursors.WaitCursor;

            uint majVer;
            uint minVer;
            bool required;
            string url;
            bool error;
            bool updateAvailable = CwsHelper.CheckForUpdate(out majVer, out minVer,
                                                            out required, out url,
                                                            out error);
            // An error takes precedence over the update flag. The version outputs are used only
            // when the check succeeded and an update is available.
            if (error) {
                using (InternetErrorDialog iceDialog = new InternetErrorDialog()) {
                    iceDialog.ShowDialog(this);
                }
            }
            else if (updateAvailable) {
                // Using disposes the modal UpdateDialog once it closes.
                using (UpdateDialog updateDialog = new UpdateDialog(majVer,
                                                                    minVer,
                                                                    required,
                                                                    url)) {
                    updateDialog.ShowDialog(this);
                }
            }
            else {
                ZalmeliaMessageBox.Show(this,
                                     Strings.MBNoUpdate_Title,
                                     Strings.MBNoUpdate_Text,
                                     ZalmeliaMessageBoxButtons.Ok,
                                     ZalmeliaMessageBoxIcon.Information);
            }

            this.Cursor = Cursors.Default;
            // Yes is returned for all three outcomes, including a failed check.
            this.DialogResult = DialogResult.Yes;
            Close();
        }

        private void buttonNo_Click(object sender, EventArgs e) {
            // Sets No explicitly, even though the designer gives this button a Cancel result.
            DialogResult = DialogResult.No;
            Close();
        }

        private void UpdatePromptDialog_FormClosing(object sender, FormClosingEventArgs e) {
            // Equality means the stored setting disagrees with the box, since the box should be
            // its inverse. For example, if the box is checked and PromptOnUpdateCheck is true, the
            // setting becomes false and the GUI settings are saved. Unchanged settings are not
            // saved.
            if ( checkBoxAutoUpdate.Checked == UserSettings.Settings.PromptOnUpdateCheck ) {
                UserSettings.Settings.PromptOnUpdateCheck = !checkBoxAutoUpdate.Checked;
                UserSettings.Settings.Save(PersistItems.Gui);
            }
            // Stamped on every close, whether by Yes, No or the window frame, so declining also
            // counts as a check.
            UserSettings.Settings.LastUpdateCheck = DateTime.Now;
            UserSettings.Settings.Save(PersistItems.AutoUpdateCheck);
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            HelpLauncher.ShowTopic(HelpTopic.CheckForUpdateDialog);
        }

        /// <summary>
        /// Disposes the designer container only when disposing explicitly.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout from resources. No is the CancelButton and Yes the
        /// AcceptButton. FormClosing is wired here, which is what makes the settings save on every
        /// close path.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdatePromptDialog));
            this.pictureBoxQuestion = new PictureBox();
            this.labelInstructions = new Label();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonNo = new Button();
            this.buttonYes = new Button();
            this.checkBoxAutoUpdate = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQuestion)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxQuestion
            // 
            resources.ApplyResources(this.pictureBoxQuestion, "pictureBoxQuestion");
            this.pictureBoxQuestion.Name = "pictureBoxQuestion";
            this.pictureBoxQuestion.TabStop = false;
            // 
            // labelInstructions
            // 
            resources.ApplyResources(this.labelInstructions, "labelInstructions");
            this.labelInstructions.Name = "labelInstructions";
            // 
            // linkLabelOnlineHelp
            // 
            resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // buttonNo
            // 
            this.buttonNo.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonNo, "buttonNo");
            this.buttonNo.Name = "buttonNo";
            this.buttonNo.UseVisualStyleBackColor = true;
            this.buttonNo.Click += new EventHandler(this.buttonNo_Click);
            // 
            // buttonYes
            // 
            resources.ApplyResources(this.buttonYes, "buttonYes");
            this.buttonYes.Name = "buttonYes";
            this.buttonYes.UseVisualStyleBackColor = true;
            this.buttonYes.Click += new EventHandler(this.buttonYes_Click);
            // 
            // checkBoxAutoUpdate
            // 
            resources.ApplyResources(this.checkBoxAutoUpdate, "checkBoxAutoUpdate");
            this.checkBoxAutoUpdate.Name = "checkBoxAutoUpdate";
            this.checkBoxAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // UpdatePromptDialog
            // 
            this.AcceptButton = this.buttonYes;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonNo;
            this.CancelButton = this.buttonNo;
            this.Controls.Add(this.checkBoxAutoUpdate);
            this.Controls.Add(this.buttonYes);
            this.Controls.Add(this.buttonNo);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.labelInstructions);
            this.Controls.Add(this.pictureBoxQuestion);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdatePromptDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Check For Update";
            this.Load += new EventHandler(this.UpdatePromptDialog_Load);
            this.Shown += new EventHandler(this.UpdatePromptDialog_Shown);
            this.FormClosing += new FormClosingEventHandler(this.UpdatePromptDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQuestion)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
