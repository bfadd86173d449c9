namespace WelteLix
{
    partial class CAWelcomePage {

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAWelcomePage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.checkUseSkype = new System.Windows.Forms.CheckBox();
            this.labelWelcomeText = new System.Windows.Forms.Label();
            this.pictureBoxSkype = new System.Windows.Forms.PictureBox();
            this.toolTipCAWelcomePage = new System.Windows.Forms.ToolTip(this.components);
            this.radioButtonSetup = new System.Windows.Forms.RadioButton();
            this.radioButtonRestore = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkype)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // checkUseSkype
            // 
            resources.ApplyResources(this.checkUseSkype, "checkUseSkype");
            this.checkUseSkype.Name = "checkUseSkype";
            this.toolTipCAWelcomePage.SetToolTip(this.checkUseSkype, resources.GetString("checkUseSkype.ToolTip"));
            this.checkUseSkype.UseVisualStyleBackColor = true;
            this.checkUseSkype.CheckedChanged += new System.EventHandler(this.checkSkipSkype_CheckedChanged);
            // 
            // labelWelcomeText
            // 
            resources.ApplyResources(this.labelWelcomeText, "labelWelcomeText");
            this.labelWelcomeText.Name = "labelWelcomeText";
            // 
            // pictureBoxSkype
            // 
            resources.ApplyResources(this.pictureBoxSkype, "pictureBoxSkype");
            this.pictureBoxSkype.Name = "pictureBoxSkype";
            this.pictureBoxSkype.TabStop = false;
            // 
            // radioButtonSetup
            // 
            resources.ApplyResources(this.radioButtonSetup, "radioButtonSetup");
            this.radioButtonSetup.Name = "radioButtonSetup";
            this.radioButtonSetup.TabStop = true;
            this.toolTipCAWelcomePage.SetToolTip(this.radioButtonSetup, resources.GetString("radioButtonSetup.ToolTip"));
            this.radioButtonSetup.UseVisualStyleBackColor = true;
            this.radioButtonSetup.CheckedChanged += new System.EventHandler(this.radioButtonSetup_CheckedChanged);
            // 
            // radioButtonRestore
            // 
            resources.ApplyResources(this.radioButtonRestore, "radioButtonRestore");
            this.radioButtonRestore.Name = "radioButtonRestore";
            this.radioButtonRestore.TabStop = true;
            this.toolTipCAWelcomePage.SetToolTip(this.radioButtonRestore, resources.GetString("radioButtonRestore.ToolTip"));
            this.radioButtonRestore.UseVisualStyleBackColor = true;
            this.radioButtonRestore.CheckedChanged += new System.EventHandler(this.radioButtonRestore_CheckedChanged);
            // 
            // CAWelcomePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.radioButtonRestore);
            this.Controls.Add(this.radioButtonSetup);
            this.Controls.Add(this.pictureBoxSkype);
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.checkUseSkype);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = global::CyveNix.HelpTopic.WelcomeToBackupAssistant;
            this.Name = "CAWelcomePage";
            this.ProgressLabelText = "Welcome";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkype)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.CheckBox checkUseSkype;
        private System.Windows.Forms.Label labelWelcomeText;
        private System.Windows.Forms.PictureBox pictureBoxSkype;
        private System.Windows.Forms.ToolTip toolTipCAWelcomePage;
        private System.Windows.Forms.RadioButton radioButtonSetup;
        private System.Windows.Forms.RadioButton radioButtonRestore;
    }
}
