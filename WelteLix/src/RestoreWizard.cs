/*
 * Builds a Windows Forms restore wizard on a shared wizard base. The constructor lays out the
 * logo, banner image and divider, resets the restore defaults in user settings, and then adds
 * eight pages in a fixed order. The title joins the settings title root, the stem and a marker
 * shown when override.xml is in use. Loading the form sets the icon and the cancel-confirmation
 * text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using CyveNix;
namespace WelteLix
{
    public class RestoreWizard : ZalmeliaBaseWizard
    {
        #region Fields

        private IContainer components;
        private PictureBox pictureBoxLogo;
        private PictureBox pictureBoxZalmeliaBackup;
        private Label labelDivider;

        #endregion Fields

        #region Constructor

        public RestoreWizard()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, because the logo field is null until that call
            // creates it.
            this.LabelOffsetControl = this.pictureBoxLogo;
            // The defaults are reset before any page is created.
            CyveNix.UserSettings.Settings.ResetRestoreDefaults();
            // The order of these calls sets the order of the pages in the Pages collection.
            this.Pages.Add(new RWTypePage());
            this.Pages.Add(new RWLocalPage());
            this.Pages.Add(new RWPartnerPage());
            this.Pages.Add(new RWImportPage());
            this.Pages.Add(new RWWelcomePage());
            this.Pages.Add(new RWFilesPage());
            this.Pages.Add(new RWOptionsPage());
            this.Pages.Add(new RWRestorePage());
        }

        #endregion Constructor

        #region Other Methods

        protected override void UpdateTitle()
        {
            // For example, root "R" and stem "Restore Wizard" with the override on give "R -
            // Restore Wizard - Using override.xml".
            this.Text = String.Format(CultureInfo.CurrentCulture, "{0} - {1}{2}", CyveNix.UserSettings.Settings.TitleRoot, this.TitleStem,
                CyveNix.UserSettings.Settings.UsingOverrideXml ? " - Using override.xml" : "");
        }

        protected override void Dispose(bool disposing)
        {
            // The components field is never assigned here, so the null check is what runs.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RestoreWizard));
            this.pictureBoxLogo = new PictureBox();
            this.pictureBoxZalmeliaBackup = new PictureBox();
            this.labelDivider = new Label();
            ((ISupportInitialize)this.pictureBoxLogo).BeginInit();
            ((ISupportInitialize)this.pictureBoxZalmeliaBackup).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.BackColor = Color.Transparent;
            this.pictureBoxLogo.Image = WelteLix.Properties.Resources.logo;
            resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.TabStop = false;
            // 
            // pictureBoxZalmeliaBackup
            // 
            this.pictureBoxZalmeliaBackup.BackColor = Color.Transparent;
            this.pictureBoxZalmeliaBackup.Image = WelteLix.Properties.Resources.ZalmeliaBackup133;
            resources.ApplyResources(this.pictureBoxZalmeliaBackup, "pictureBoxZalmeliaBackup");
            this.pictureBoxZalmeliaBackup.Name = "pictureBoxZalmeliaBackup";
            this.pictureBoxZalmeliaBackup.TabStop = false;
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.Name = "labelDivider";
            // 
            // RestoreWizard
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelDivider);
            this.Controls.Add(this.pictureBoxZalmeliaBackup);
            this.Controls.Add(this.pictureBoxLogo);
            this.DoubleBuffered = true;
            this.DrawGradientBackground = true;
            this.DrawWizardDivider = true;
            this.Name = "RestoreWizard";
            this.TitleStem = "Restore Wizard";
            this.WizardDividerLeftControl = this.labelDivider;
            this.Load += new EventHandler(this.RestoreWizard_Load);
            this.Controls.SetChildIndex(this.pictureBoxLogo, 0);
            this.Controls.SetChildIndex(this.pictureBoxZalmeliaBackup, 0);
            this.Controls.SetChildIndex(this.labelDivider, 0);
            ((ISupportInitialize)this.pictureBoxLogo).EndInit();
            ((ISupportInitialize)this.pictureBoxZalmeliaBackup).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Other Methods

        #region Event Handlers

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.Forms.Control.set_Text(System.String)")]
        private void RestoreWizard_Load(object sender, EventArgs e)
        {
            this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;
            this.CloseMessageBoxTitle = Properties.Resources.RestoreWizard_CancelMBTitle;
            this.CloseMessageBoxMessage = Properties.Resources.RestoreWizard_CancelMBMessage;
        }

        #endregion
    }
}
