namespace WelteLix
{
    partial class InviteResponseDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InviteResponseDialog));
            this.pictureBoxContact = new System.Windows.Forms.PictureBox();
            this.buttonRespond = new System.Windows.Forms.Button();
            this.buttonLater = new System.Windows.Forms.Button();
            this.labelDescription = new System.Windows.Forms.Label();
            this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
            this.radioButtonAccept = new System.Windows.Forms.RadioButton();
            this.radioButtonReject = new System.Windows.Forms.RadioButton();
            this.radioButtonBlock = new System.Windows.Forms.RadioButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.textBoxYourQuota = new System.Windows.Forms.TextBox();
            this.numericUpDownPartnerQuota = new System.Windows.Forms.NumericUpDown();
            this.checkBoxReceive = new System.Windows.Forms.CheckBox();
            this.checkBoxSend = new System.Windows.Forms.CheckBox();
            this.labelYourSpace = new System.Windows.Forms.Label();
            this.labelPartnerSpace = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxContact)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPartnerQuota)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxContact
            // 
            this.pictureBoxContact.Image = global::WelteLix.Properties.Resources.Contact_32x32;
            resources.ApplyResources(this.pictureBoxContact, "pictureBoxContact");
            this.pictureBoxContact.Name = "pictureBoxContact";
            this.pictureBoxContact.TabStop = false;
            // 
            // buttonRespond
            // 
            this.buttonRespond.DialogResult = System.Windows.Forms.DialogResult.None;
            resources.ApplyResources(this.buttonRespond, "buttonRespond");
            this.buttonRespond.Name = "buttonRespond";
            this.toolTip.SetToolTip(this.buttonRespond, resources.GetString("buttonRespond.ToolTip"));
            this.buttonRespond.UseVisualStyleBackColor = true;
            this.buttonRespond.Click += new System.EventHandler(this.buttonRespond_Click);
            // 
            // buttonLater
            // 
            this.buttonLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonLater, "buttonLater");
            this.buttonLater.Name = "buttonLater";
            this.toolTip.SetToolTip(this.buttonLater, resources.GetString("buttonLater.ToolTip"));
            this.buttonLater.UseVisualStyleBackColor = true;
            this.buttonLater.Click += new System.EventHandler(this.buttonLater_Click);
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // linkLabelOnlineHelp
            // 
            resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
            this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // radioButtonAccept
            // 
            resources.ApplyResources(this.radioButtonAccept, "radioButtonAccept");
            this.radioButtonAccept.Name = "radioButtonAccept";
            this.radioButtonAccept.TabStop = true;
            this.toolTip.SetToolTip(this.radioButtonAccept, resources.GetString("radioButtonAccept.ToolTip"));
            this.radioButtonAccept.UseVisualStyleBackColor = true;
            // 
            // radioButtonReject
            // 
            resources.ApplyResources(this.radioButtonReject, "radioButtonReject");
            this.radioButtonReject.Name = "radioButtonReject";
            this.radioButtonReject.TabStop = true;
            this.toolTip.SetToolTip(this.radioButtonReject, resources.GetString("radioButtonReject.ToolTip"));
            this.radioButtonReject.UseVisualStyleBackColor = true;
            // 
            // radioButtonBlock
            // 
            resources.ApplyResources(this.radioButtonBlock, "radioButtonBlock");
            this.radioButtonBlock.Name = "radioButtonBlock";
            this.radioButtonBlock.TabStop = true;
            this.toolTip.SetToolTip(this.radioButtonBlock, resources.GetString("radioButtonBlock.ToolTip"));
            this.radioButtonBlock.UseVisualStyleBackColor = true;
            // 
            // textBoxYourQuota
            // 
            resources.ApplyResources(this.textBoxYourQuota, "textBoxYourQuota");
            this.textBoxYourQuota.Name = "textBoxYourQuota";
            this.textBoxYourQuota.ReadOnly = true;
            this.toolTip.SetToolTip(this.textBoxYourQuota, resources.GetString("textBoxYourQuota.ToolTip"));
            // 
            // numericUpDownPartnerQuota
            // 
            resources.ApplyResources(this.numericUpDownPartnerQuota, "numericUpDownPartnerQuota");
            this.numericUpDownPartnerQuota.Name = "numericUpDownPartnerQuota";
            this.toolTip.SetToolTip(this.numericUpDownPartnerQuota, resources.GetString("numericUpDownPartnerQuota.ToolTip"));
            // 
            // checkBoxReceive
            // 
            resources.ApplyResources(this.checkBoxReceive, "checkBoxReceive");
            this.checkBoxReceive.Name = "checkBoxReceive";
            this.toolTip.SetToolTip(this.checkBoxReceive, resources.GetString("checkBoxReceive.ToolTip"));
            this.checkBoxReceive.UseVisualStyleBackColor = true;
            // 
            // checkBoxSend
            // 
            resources.ApplyResources(this.checkBoxSend, "checkBoxSend");
            this.checkBoxSend.Name = "checkBoxSend";
            this.toolTip.SetToolTip(this.checkBoxSend, resources.GetString("checkBoxSend.ToolTip"));
            this.checkBoxSend.UseVisualStyleBackColor = true;
            // 
            // labelYourSpace
            // 
            resources.ApplyResources(this.labelYourSpace, "labelYourSpace");
            this.labelYourSpace.Name = "labelYourSpace";
            // 
            // labelPartnerSpace
            // 
            resources.ApplyResources(this.labelPartnerSpace, "labelPartnerSpace");
            this.labelPartnerSpace.Name = "labelPartnerSpace";
            // 
            // InviteResponseDialog
            // 
            this.AcceptButton = this.buttonRespond;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonLater;
            this.CancelButton = this.buttonLater;
            this.Controls.Add(this.checkBoxReceive);
            this.Controls.Add(this.checkBoxSend);
            this.Controls.Add(this.textBoxYourQuota);
            this.Controls.Add(this.labelYourSpace);
            this.Controls.Add(this.numericUpDownPartnerQuota);
            this.Controls.Add(this.labelPartnerSpace);
            this.Controls.Add(this.radioButtonBlock);
            this.Controls.Add(this.radioButtonReject);
            this.Controls.Add(this.radioButtonAccept);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonLater);
            this.Controls.Add(this.buttonRespond);
            this.Controls.Add(this.pictureBoxContact);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InviteResponseDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Backup Partner Invitation";
            this.Load += new System.EventHandler(this.InviteResponseDialog_Load);
            this.Shown += new System.EventHandler(this.InviteResponseDialog_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxContact)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPartnerQuota)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxContact;
        private System.Windows.Forms.Button buttonRespond;
        private System.Windows.Forms.Button buttonLater;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
        private System.Windows.Forms.RadioButton radioButtonAccept;
        private System.Windows.Forms.RadioButton radioButtonReject;
        private System.Windows.Forms.RadioButton radioButtonBlock;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TextBox textBoxYourQuota;
        private System.Windows.Forms.Label labelYourSpace;
        private System.Windows.Forms.NumericUpDown numericUpDownPartnerQuota;
        private System.Windows.Forms.Label labelPartnerSpace;
        private System.Windows.Forms.CheckBox checkBoxReceive;
        private System.Windows.Forms.CheckBox checkBoxSend;
    }
}
