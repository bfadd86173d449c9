using CyveNix;

namespace WelteLix
{
    partial class PWWelcomePage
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWWelcomePage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.radioButtonNotIncluded = new System.Windows.Forms.RadioButton();
            this.radioButtonDeleted = new System.Windows.Forms.RadioButton();
            this.labelDescription2 = new System.Windows.Forms.Label();
            this.toolTipPWWelcomePage = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // radioButtonNotIncluded
            // 
            resources.ApplyResources(this.radioButtonNotIncluded, "radioButtonNotIncluded");
            this.radioButtonNotIncluded.Name = "radioButtonNotIncluded";
            this.radioButtonNotIncluded.TabStop = true;
            this.toolTipPWWelcomePage.SetToolTip(this.radioButtonNotIncluded, resources.GetString("radioButtonNotIncluded.ToolTip"));
            this.radioButtonNotIncluded.UseVisualStyleBackColor = true;
            this.radioButtonNotIncluded.CheckedChanged += new System.EventHandler(this.radioButtonNotIncluded_CheckedChanged);
            // 
            // radioButtonDeleted
            // 
            resources.ApplyResources(this.radioButtonDeleted, "radioButtonDeleted");
            this.radioButtonDeleted.Name = "radioButtonDeleted";
            this.radioButtonDeleted.TabStop = true;
            this.toolTipPWWelcomePage.SetToolTip(this.radioButtonDeleted, resources.GetString("radioButtonDeleted.ToolTip"));
            this.radioButtonDeleted.UseVisualStyleBackColor = true;
            this.radioButtonDeleted.CheckedChanged += new System.EventHandler(this.radioButtonDeleted_CheckedChanged);
            // 
            // labelDescription2
            // 
            resources.ApplyResources(this.labelDescription2, "labelDescription2");
            this.labelDescription2.Name = "labelDescription2";
            // 
            // PWWelcomePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelDescription2);
            this.Controls.Add(this.radioButtonDeleted);
            this.Controls.Add(this.radioButtonNotIncluded);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.Hilfe_Wizards;
            this.Name = "PWWelcomePage";
            this.ProgressLabelText = "Welcome";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.RadioButton radioButtonNotIncluded;
        private System.Windows.Forms.RadioButton radioButtonDeleted;
        private System.Windows.Forms.Label labelDescription2;
        private System.Windows.Forms.ToolTip toolTipPWWelcomePage;
    }
}
