using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// The Configuration Assistant: the setup wizard that walks through welcome, sign-in, partner,
    /// files and first backup (RalbeVel.GuiAction.ConfigurationAssistant).
    /// </summary>
    public class ConfigurationAssistant : ZalmeliaBaseWizard
    {
        #region Fields

        private IContainer components;
        private PictureBox pictureBoxLogo;
        private PictureBox pictureBoxZalmeliaBackup;
        private Label labelDivider;

        #endregion Fields

        #region Constructor

        public ConfigurationAssistant()
        {
            this.InitializeComponent();
            this.LabelOffsetControl = this.pictureBoxLogo;
            // Pages in display order; CAWelcomePage enables or disables CAPartnerPage by name.
            this.Pages.Add(new CAWelcomePage());
            this.Pages.Add(new CALoginPage());
            this.Pages.Add(new CAPartnerPage());
            this.Pages.Add(new CAFilesPage());
            this.Pages.Add(new CABackupPage());
        }

        #endregion Constructor

        #region Other Methods

        protected override void UpdateTitle()
        {
            this.Text = String.Format(CultureInfo.CurrentCulture, "{0} - {1}{2}", UserSettings.Settings.TitleRoot, this.TitleStem,
                UserSettings.Settings.UsingOverrideXml ? " - Using override.xml" : "");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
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
            this.pictureBoxLogo.Location = new Point(6, 12);
            this.pictureBoxLogo.Size = new Size(160, 48);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.TabStop = false;
            // 
            // pictureBoxZalmeliaBackup
            // 
            this.pictureBoxZalmeliaBackup.BackColor = Color.Transparent;
            this.pictureBoxZalmeliaBackup.Image = WelteLix.Properties.Resources.ZalmeliaBackup133;
            this.pictureBoxZalmeliaBackup.Location = new Point(12, 340);
            this.pictureBoxZalmeliaBackup.Size = new Size(133, 32);
            this.pictureBoxZalmeliaBackup.Name = "pictureBoxZalmeliaBackup";
            this.pictureBoxZalmeliaBackup.TabStop = false;
            // 
            // labelDivider
            // 
            this.labelDivider.Location = new Point(12, 60);
            this.labelDivider.Size = new Size(160, 2);
            this.labelDivider.Name = "labelDivider";
            // 
            // ConfigurationAssistant
            // 
            this.ClientSize = new Size(762, 427);
            this.Controls.Add(this.labelDivider);
            this.Controls.Add(this.pictureBoxZalmeliaBackup);
            this.Controls.Add(this.pictureBoxLogo);
            this.DoubleBuffered = true;
            this.DrawGradientBackground = true;
            this.DrawWizardDivider = true;
            this.Name = "ConfigurationAssistant";
            this.Text = "Configuration Assistant";
            this.TitleStem = "Configuration Assistant";
            this.WizardDividerLeftControl = this.labelDivider;
            this.Load += new EventHandler(this.ConfigurationAssistant_Load);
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

        private void ConfigurationAssistant_Load(object sender, EventArgs e)
        {
            this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;
            this.CloseMessageBoxTitle = Properties.Resources.CA_CancelMBTitle;
            this.CloseMessageBoxMessage = Properties.Resources.CA_CancelMBMessage;
        }

        #endregion
    }
}
