/*
 * Shows the last restore-wizard page, which gathers the current restore choices from the shared
 * user settings into a read-only summary each time the page is activated. The summary covers the
 * target location, whether existing data is overwritten, and an optional point in time. Before
 * moving on, the user must confirm with Yes when an overwrite targets the original location. A
 * link opens an index browse dialog.
 */
namespace WelteLix
{
    using System.Windows.Forms;

    public class RWRestorePage : ZalmeliaBaseWizardPage
    {
        private System.ComponentModel.IContainer components;
        private Label labelTitle;
        private Label labelRestoreText1;
        private Label labelRestoreText2;
        private TextBox textRestoreSummary;
        private Label labelRestoreSummary;
        private LinkLabel linkRestoreDetails;

        /// <summary>
        /// Fonts are set after InitializeComponent, because the labels do not exist until it has
        /// run.
        /// </summary>
        public RWRestorePage()
        {
            this.InitializeComponent();

            this.labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
            this.labelRestoreText1.Font = CyveNix.UserSettings.Settings.FontNormalBold;
        }

        /// <summary>
        /// The settings are read again on every activation, so the page reflects changes made on
        /// earlier pages.
        /// </summary>
        public override void PageActivated()
        {
            base.PageActivated();

            // optionally shown hint
            if (CyveNix.UserSettings.Settings.RestoreIsRemote)
            {
                this.labelRestoreText2.Visible = true;
            }
            else
            {
                this.labelRestoreText2.Visible = false;
            }

            // build summary text
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // path location
            if (CyveNix.UserSettings.Settings.UseCustomRestorePath)
            {
                // custom path
                builder.AppendFormat(Properties.Resources.RWRestorePage_LocationCustom, CyveNix.UserSettings.Settings.CustomRestorePath);
                // AppendFormat does not end the line, so AppendLine closes it to match the
                // plain-path branch.
                builder.AppendLine();
            }
            else
            {
                // original path
                builder.AppendLine(Properties.Resources.RWRestorePage_LocationOriginal);
            }
            builder.AppendLine();

            // overwrite
            if (CyveNix.UserSettings.Settings.RestoreOverwritesExisting)
            {
                // overwrite
                builder.AppendLine(Properties.Resources.RWRestorePage_OverwriteTrue);
            }
            else
            {
                // leave existing alone
                builder.AppendLine(Properties.Resources.RWRestorePage_OverwriteFalse);
            }
            builder.AppendLine();

            // restore date
            if (CyveNix.UserSettings.Settings.UseCustomRestoreDate)
            {
                // custom date
                builder.AppendFormat(
                    Properties.Resources.RWRestorePage_CustomDate,
                    CyveNix.UserSettings.Settings.CustomRestoreDate.ToShortDateString(),
                    CyveNix.UserSettings.Settings.CustomRestoreDate.ToLongTimeString());
                // The first call ends the date line and the second adds a blank separator line.
                builder.AppendLine();
                builder.AppendLine();
            }

            // final line
            builder.AppendLine();
            // Without a custom date, two empty lines come before this line; with one, the date
            // line sits between one empty line and two. Append adds no trailing newline.
            builder.Append(Properties.Resources.RWRestorePage_FinalSummaryLine);

            // use summary
            this.textRestoreSummary.Text = builder.ToString();
        }

        /// <summary>
        /// Only an overwrite into the original location asks the user. Any answer other than Yes,
        /// including closing the box, keeps the wizard on this page.
        /// </summary>
        public override bool AllowNextNavigation()
        {
            bool result = true;

            if (CyveNix.UserSettings.Settings.RestoreOverwritesExisting && !CyveNix.UserSettings.Settings.UseCustomRestorePath)
            {
                if (ZalmeliaMessageBox.Show(
                    this,
                    Properties.Resources.RWRestorePage_OverwriteMBTitle,
                    Properties.Resources.RWRestorePage_OverwriteMBMessage,
                    ZalmeliaMessageBoxButtons.YesNo,
                    ZalmeliaMessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                {
                    result = false;
                }
            }

            return result;
        }

        private void linkRestoreDetails_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // open index browse dialog
            using (IndexBrowseDialog browseDialog = new IndexBrowseDialog(true))
            {
                // The dialog is modal and owned by this page, and the using block disposes it once
                // it closes.
                browseDialog.ShowDialog(this);
            }
        }

        #region Other implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text and layout come from the resources stored under each control's name.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWRestorePage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelRestoreText1 = new System.Windows.Forms.Label();
            this.labelRestoreText2 = new System.Windows.Forms.Label();
            this.textRestoreSummary = new System.Windows.Forms.TextBox();
            this.labelRestoreSummary = new System.Windows.Forms.Label();
            this.linkRestoreDetails = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelRestoreText1
            // 
            resources.ApplyResources(this.labelRestoreText1, "labelRestoreText1");
            this.labelRestoreText1.Name = "labelRestoreText1";
            // 
            // labelRestoreText2
            // 
            resources.ApplyResources(this.labelRestoreText2, "labelRestoreText2");
            this.labelRestoreText2.Name = "labelRestoreText2";
            // 
            // textRestoreSummary
            // 
            this.textRestoreSummary.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textRestoreSummary, "textRestoreSummary");
            this.textRestoreSummary.Name = "textRestoreSummary";
            this.textRestoreSummary.ReadOnly = true;
            // 
            // labelRestoreSummary
            // 
            resources.ApplyResources(this.labelRestoreSummary, "labelRestoreSummary");
            this.labelRestoreSummary.Name = "labelRestoreSummary";
            // 
            // linkRestoreDetails
            // 
            resources.ApplyResources(this.linkRestoreDetails, "linkRestoreDetails");
            this.linkRestoreDetails.Name = "linkRestoreDetails";
            this.linkRestoreDetails.TabStop = true;
            this.linkRestoreDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkRestoreDetails_LinkClicked);
            // 
            // RWRestorePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkRestoreDetails);
            this.Controls.Add(this.labelRestoreSummary);
            this.Controls.Add(this.textRestoreSummary);
            this.Controls.Add(this.labelRestoreText2);
            this.Controls.Add(this.labelRestoreText1);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.RestoreWizardCompleting;
            this.Name = "RWRestorePage";
            this.ProgressLabelText = "Restore";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
