namespace WelteLix
{
    partial class UserMessageControl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserMessageControl));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelPage = new System.Windows.Forms.Label();
            this.labelLinkSep1 = new System.Windows.Forms.Label();
            this.linkDeleteMessage = new System.Windows.Forms.LinkLabel();
            this.linkCustom = new System.Windows.Forms.LinkLabel();
            this.labelCreated = new System.Windows.Forms.Label();
            this.pictureBoxStatusIcon = new System.Windows.Forms.PictureBox();
            this.consoleButtonNext = new WelteLix.ConsoleButton();
            this.consoleButtonBack = new WelteLix.ConsoleButton();
            this.toolTipUserMessageControl = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatusIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.Color.Transparent;
            this.labelTitle.Name = "labelTitle";
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.BackColor = System.Drawing.Color.Transparent;
            this.labelMessage.Name = "labelMessage";
            // 
            // labelPage
            // 
            resources.ApplyResources(this.labelPage, "labelPage");
            this.labelPage.BackColor = System.Drawing.Color.Transparent;
            this.labelPage.Name = "labelPage";
            // 
            // labelLinkSep1
            // 
            resources.ApplyResources(this.labelLinkSep1, "labelLinkSep1");
            this.labelLinkSep1.BackColor = System.Drawing.Color.Transparent;
            this.labelLinkSep1.Name = "labelLinkSep1";
            // 
            // linkDeleteMessage
            // 
            resources.ApplyResources(this.linkDeleteMessage, "linkDeleteMessage");
            this.linkDeleteMessage.BackColor = System.Drawing.Color.Transparent;
            this.linkDeleteMessage.Name = "linkDeleteMessage";
            this.linkDeleteMessage.TabStop = true;
            this.toolTipUserMessageControl.SetToolTip(this.linkDeleteMessage, resources.GetString("linkDeleteMessage.ToolTip"));
            this.linkDeleteMessage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDeleteMessage_LinkClicked);
            // 
            // linkCustom
            // 
            resources.ApplyResources(this.linkCustom, "linkCustom");
            this.linkCustom.BackColor = System.Drawing.Color.Transparent;
            this.linkCustom.Name = "linkCustom";
            this.linkCustom.TabStop = true;
            this.linkCustom.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCustom_LinkClicked);
            // 
            // labelCreated
            // 
            resources.ApplyResources(this.labelCreated, "labelCreated");
            this.labelCreated.BackColor = System.Drawing.Color.Transparent;
            this.labelCreated.Name = "labelCreated";
            // 
            // pictureBoxStatusIcon
            // 
            this.pictureBoxStatusIcon.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBoxStatusIcon, "pictureBoxStatusIcon");
            this.pictureBoxStatusIcon.Name = "pictureBoxStatusIcon";
            this.pictureBoxStatusIcon.TabStop = false;
            // 
            // consoleButtonNext
            // 
            resources.ApplyResources(this.consoleButtonNext, "consoleButtonNext");
            this.consoleButtonNext.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.BackgroundImage = global::WelteLix.Properties.Resources.right_normal_15x15;
            this.consoleButtonNext.ColdImage = global::WelteLix.Properties.Resources.right_normal_15x15;
            this.consoleButtonNext.FlatAppearance.BorderSize = 0;
            this.consoleButtonNext.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonNext.FocusImage = global::WelteLix.Properties.Resources.right_selected_15x15;
            this.consoleButtonNext.HotImage = global::WelteLix.Properties.Resources.right_hover_15x15;
            this.consoleButtonNext.Name = "consoleButtonNext";
            this.toolTipUserMessageControl.SetToolTip(this.consoleButtonNext, resources.GetString("consoleButtonNext.ToolTip"));
            this.consoleButtonNext.UseVisualStyleBackColor = true;
            this.consoleButtonNext.Click += new System.EventHandler(this.consoleButtonNext_Click);
            // 
            // consoleButtonBack
            // 
            resources.ApplyResources(this.consoleButtonBack, "consoleButtonBack");
            this.consoleButtonBack.BackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.BackgroundImage = global::WelteLix.Properties.Resources.left_normal_15x15;
            this.consoleButtonBack.ColdImage = global::WelteLix.Properties.Resources.left_normal_15x15;
            this.consoleButtonBack.FlatAppearance.BorderSize = 0;
            this.consoleButtonBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.consoleButtonBack.FocusImage = global::WelteLix.Properties.Resources.left_selected_15x15;
            this.consoleButtonBack.HotImage = global::WelteLix.Properties.Resources.left_hover_15x15;
            this.consoleButtonBack.Name = "consoleButtonBack";
            this.toolTipUserMessageControl.SetToolTip(this.consoleButtonBack, resources.GetString("consoleButtonBack.ToolTip"));
            this.consoleButtonBack.UseVisualStyleBackColor = true;
            this.consoleButtonBack.Click += new System.EventHandler(this.consoleButtonBack_Click);
            // 
            // UserMessageControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.consoleButtonBack);
            this.Controls.Add(this.consoleButtonNext);
            this.Controls.Add(this.pictureBoxStatusIcon);
            this.Controls.Add(this.labelCreated);
            this.Controls.Add(this.linkCustom);
            this.Controls.Add(this.linkDeleteMessage);
            this.Controls.Add(this.labelLinkSep1);
            this.Controls.Add(this.labelPage);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.labelTitle);
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(551, 100);
            this.Name = "UserMessageControl";
            this.PanelBackground = global::WelteLix.Properties.Resources._3_panel;
            this.Load += new System.EventHandler(this.UserMessageControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatusIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelPage;
        private System.Windows.Forms.Label labelLinkSep1;
        private System.Windows.Forms.LinkLabel linkDeleteMessage;
        private System.Windows.Forms.LinkLabel linkCustom;
        private System.Windows.Forms.Label labelCreated;
        private System.Windows.Forms.PictureBox pictureBoxStatusIcon;
        private ConsoleButton consoleButtonNext;
        private ConsoleButton consoleButtonBack;
        private System.Windows.Forms.ToolTip toolTipUserMessageControl;
    }
}
