namespace WelteLix
{
    partial class PurgeWizard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PurgeWizard));
            this.labelDivider = new System.Windows.Forms.Label();
            this.pictureBoxZalmeliaBackup = new System.Windows.Forms.PictureBox();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmeliaBackup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.Name = "labelDivider";
            // 
            // pictureBoxZalmeliaBackup
            // 
            this.pictureBoxZalmeliaBackup.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxZalmeliaBackup.Image = global::WelteLix.Properties.Resources.ZalmeliaBackup133;
            resources.ApplyResources(this.pictureBoxZalmeliaBackup, "pictureBoxZalmeliaBackup");
            this.pictureBoxZalmeliaBackup.Name = "pictureBoxZalmeliaBackup";
            this.pictureBoxZalmeliaBackup.TabStop = false;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxLogo.Image = global::WelteLix.Properties.Resources.logo;
            resources.ApplyResources(this.pictureBoxLogo, "pictureBoxLogo");
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.TabStop = false;
            // 
            // PurgeWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelDivider);
            this.Controls.Add(this.pictureBoxZalmeliaBackup);
            this.Controls.Add(this.pictureBoxLogo);
            this.DoubleBuffered = true;
            this.DrawGradientBackground = true;
            this.DrawWizardDivider = true;
            this.Name = "PurgeWizard";
            this.TitleStem = "Remove Files Wizard";
            this.WizardDividerLeftControl = this.labelDivider;
            this.Load += new System.EventHandler(this.PurgeWizard_Load);
            this.Controls.SetChildIndex(this.pictureBoxLogo, 0);
            this.Controls.SetChildIndex(this.pictureBoxZalmeliaBackup, 0);
            this.Controls.SetChildIndex(this.labelDivider, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxZalmeliaBackup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelDivider;
        private System.Windows.Forms.PictureBox pictureBoxZalmeliaBackup;
        private System.Windows.Forms.PictureBox pictureBoxLogo;
    }
}
