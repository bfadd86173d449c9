namespace WelteLix
{
    partial class InternetErrorDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternetErrorDialog));
            this.pictureBoxError = new System.Windows.Forms.PictureBox();
            this.labelDescription1 = new System.Windows.Forms.Label();
            this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
            this.linkLabelProxySettings = new System.Windows.Forms.LinkLabel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.proxyControl = new ProxyControl();
            this.labelDescription2 = new System.Windows.Forms.Label();
            this.labelDescription3 = new System.Windows.Forms.Label();
            this.labelDescription4 = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxError)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxError
            // 
            resources.ApplyResources(this.pictureBoxError, "pictureBoxError");
            this.pictureBoxError.Name = "pictureBoxError";
            this.pictureBoxError.TabStop = false;
            // 
            // labelDescription1
            // 
            resources.ApplyResources(this.labelDescription1, "labelDescription1");
            this.labelDescription1.Name = "labelDescription1";
            // 
            // linkLabelOnlineHelp
            // 
            resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
            this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // linkLabelProxySettings
            // 
            resources.ApplyResources(this.linkLabelProxySettings, "linkLabelProxySettings");
            this.linkLabelProxySettings.Name = "linkLabelProxySettings";
            this.linkLabelProxySettings.TabStop = true;
            this.toolTip.SetToolTip(this.linkLabelProxySettings, resources.GetString("linkLabelProxySettings.ToolTip"));
            this.linkLabelProxySettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelProxySettings_LinkClicked);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // proxyControl
            // 
            resources.ApplyResources(this.proxyControl, "proxyControl");
            this.proxyControl.Name = "proxyControl";
            // 
            // labelDescription2
            // 
            resources.ApplyResources(this.labelDescription2, "labelDescription2");
            this.labelDescription2.Name = "labelDescription2";
            // 
            // labelDescription3
            // 
            resources.ApplyResources(this.labelDescription3, "labelDescription3");
            this.labelDescription3.Name = "labelDescription3";
            // 
            // labelDescription4
            // 
            resources.ApplyResources(this.labelDescription4, "labelDescription4");
            this.labelDescription4.Name = "labelDescription4";
            // 
            // InternetErrorDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.Controls.Add(this.labelDescription4);
            this.Controls.Add(this.labelDescription3);
            this.Controls.Add(this.labelDescription2);
            this.Controls.Add(this.proxyControl);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.linkLabelProxySettings);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.labelDescription1);
            this.Controls.Add(this.pictureBoxError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InternetErrorDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TitleStem = "Internet Connection Failed";
            this.Load += new System.EventHandler(this.InternetErrorDialog_Load);
            this.Shown += new System.EventHandler(this.InternetErrorDialog_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InternetErrorDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxError;
        private System.Windows.Forms.Label labelDescription1;
        private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
        private System.Windows.Forms.LinkLabel linkLabelProxySettings;
        private System.Windows.Forms.Button buttonOK;
        private ProxyControl proxyControl;
        private System.Windows.Forms.Label labelDescription2;
        private System.Windows.Forms.Label labelDescription3;
        private System.Windows.Forms.Label labelDescription4;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
