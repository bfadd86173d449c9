namespace WelteLix
{
    partial class PWPurgePage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWPurgePage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.checkBoxConfirmPurge = new System.Windows.Forms.CheckBox();
            this.checkedListBoxPartners = new System.Windows.Forms.CheckedListBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelPartners = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // checkBoxConfirmPurge
            // 
            resources.ApplyResources(this.checkBoxConfirmPurge, "checkBoxConfirmPurge");
            this.checkBoxConfirmPurge.Name = "checkBoxConfirmPurge";
            this.checkBoxConfirmPurge.UseVisualStyleBackColor = true;
            this.checkBoxConfirmPurge.CheckedChanged += new System.EventHandler(this.checkBoxConfirmPurge_CheckedChanged);
            // 
            // checkedListBoxPartners
            // 
            this.checkedListBoxPartners.CheckOnClick = true;
            this.checkedListBoxPartners.FormattingEnabled = true;
            resources.ApplyResources(this.checkedListBoxPartners, "checkedListBoxPartners");
            this.checkedListBoxPartners.Name = "checkedListBoxPartners";
            this.checkedListBoxPartners.Sorted = true;
            this.checkedListBoxPartners.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxPartners_ItemCheck);
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // labelPartners
            // 
            resources.ApplyResources(this.labelPartners, "labelPartners");
            this.labelPartners.Name = "labelPartners";
            // 
            // PWPurgePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelPartners);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.checkedListBoxPartners);
            this.Controls.Add(this.checkBoxConfirmPurge);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.Purge_RemoveFilesPage;
            this.Name = "PWPurgePage";
            this.ProgressLabelText = "Remove Files";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.CheckBox checkBoxConfirmPurge;
        private System.Windows.Forms.CheckedListBox checkedListBoxPartners;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelPartners;
    }
}
