namespace WelteLix
{
    partial class ZalmeliaSettingsDialogAboutPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialogAboutPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelProduct = new System.Windows.Forms.Label();
            this.linkFileVersions = new System.Windows.Forms.LinkLabel();
            this.toolTipAboutPage = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxPromptOnUpdate = new System.Windows.Forms.CheckBox();
            this.buttonCheckForUpdate = new System.Windows.Forms.Button();
            this.linkLabelWebsite = new System.Windows.Forms.LinkLabel();
            this.linkLabelUserGuide = new System.Windows.Forms.LinkLabel();
            this.linkLabelBlog = new System.Windows.Forms.LinkLabel();
            this.linkLabelFacebook = new System.Windows.Forms.LinkLabel();
            this.linkLabelEULA = new System.Windows.Forms.LinkLabel();
            this.pictureBoxSkypeCertified = new System.Windows.Forms.PictureBox();
            this.linkLabelTwitter = new System.Windows.Forms.LinkLabel();
            this.pictureBoxRSS = new System.Windows.Forms.PictureBox();
            this.pictureBoxTwitter = new System.Windows.Forms.PictureBox();
            this.pictureBoxFacebook = new System.Windows.Forms.PictureBox();
            this.pictureBoxLinkedIn = new System.Windows.Forms.PictureBox();
            this.linkLabelLinkedIn = new System.Windows.Forms.LinkLabel();
            this.linkLabelUpgrade = new System.Windows.Forms.LinkLabel();
            this.linkLabelFAQ = new System.Windows.Forms.LinkLabel();
            this.linkLabelFeedbackForum = new System.Windows.Forms.LinkLabel();
            this.linkLabelContactSupport = new System.Windows.Forms.LinkLabel();
            this.labelUpdates = new System.Windows.Forms.Label();
            this.labelSkypeAPIText = new System.Windows.Forms.Label();
            this.pictureBoxSkype = new System.Windows.Forms.PictureBox();
            this.labelSupport = new System.Windows.Forms.Label();
            this.labelOnline = new System.Windows.Forms.Label();
            this.labelSep1 = new System.Windows.Forms.Label();
            this.labelSep2 = new System.Windows.Forms.Label();
            this.labelSep3 = new System.Windows.Forms.Label();
            this.labelLicense = new System.Windows.Forms.Label();
            this.labelSep4 = new System.Windows.Forms.Label();
            this.labelSSep1 = new System.Windows.Forms.Label();
            this.labelSSep2 = new System.Windows.Forms.Label();
            this.labelSSep3 = new System.Windows.Forms.Label();
            this.labelSSep4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeCertified)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRSS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTwitter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFacebook)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLinkedIn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkype)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelProduct
            // 
            resources.ApplyResources(this.labelProduct, "labelProduct");
            this.labelProduct.Name = "labelProduct";
            // 
            // linkFileVersions
            // 
            resources.ApplyResources(this.linkFileVersions, "linkFileVersions");
            this.linkFileVersions.Name = "linkFileVersions";
            this.linkFileVersions.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkFileVersions, resources.GetString("linkFileVersions.ToolTip"));
            this.linkFileVersions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkFileVersions_LinkClicked);
            // 
            // checkBoxPromptOnUpdate
            // 
            resources.ApplyResources(this.checkBoxPromptOnUpdate, "checkBoxPromptOnUpdate");
            this.checkBoxPromptOnUpdate.Name = "checkBoxPromptOnUpdate";
            this.toolTipAboutPage.SetToolTip(this.checkBoxPromptOnUpdate, resources.GetString("checkBoxPromptOnUpdate.ToolTip"));
            this.checkBoxPromptOnUpdate.UseVisualStyleBackColor = true;
            // 
            // buttonCheckForUpdate
            // 
            resources.ApplyResources(this.buttonCheckForUpdate, "buttonCheckForUpdate");
            this.buttonCheckForUpdate.Name = "buttonCheckForUpdate";
            this.toolTipAboutPage.SetToolTip(this.buttonCheckForUpdate, resources.GetString("buttonCheckForUpdate.ToolTip"));
            this.buttonCheckForUpdate.UseVisualStyleBackColor = true;
            this.buttonCheckForUpdate.Click += new System.EventHandler(this.buttonCheckForUpdate_Click);
            // 
            // linkLabelWebsite
            // 
            resources.ApplyResources(this.linkLabelWebsite, "linkLabelWebsite");
            this.linkLabelWebsite.Name = "linkLabelWebsite";
            this.linkLabelWebsite.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelWebsite, resources.GetString("linkLabelWebsite.ToolTip"));
            this.linkLabelWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWebsite_LinkClicked);
            // 
            // linkLabelUserGuide
            // 
            resources.ApplyResources(this.linkLabelUserGuide, "linkLabelUserGuide");
            this.linkLabelUserGuide.Name = "linkLabelUserGuide";
            this.linkLabelUserGuide.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelUserGuide, resources.GetString("linkLabelUserGuide.ToolTip"));
            this.linkLabelUserGuide.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUserGuide_LinkClicked);
            // 
            // linkLabelBlog
            // 
            resources.ApplyResources(this.linkLabelBlog, "linkLabelBlog");
            this.linkLabelBlog.Name = "linkLabelBlog";
            this.linkLabelBlog.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelBlog, resources.GetString("linkLabelBlog.ToolTip"));;
            this.linkLabelBlog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelBlog_LinkClicked);
            // 
            // linkLabelFacebook
            // 
            resources.ApplyResources(this.linkLabelFacebook, "linkLabelFacebook");
            this.linkLabelFacebook.Name = "linkLabelFacebook";
            this.linkLabelFacebook.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelFacebook, resources.GetString("linkLabelFacebook.ToolTip"));
            this.linkLabelFacebook.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFacebook_LinkClicked);
            // 
            // linkLabelEULA
            // 
            resources.ApplyResources(this.linkLabelEULA, "linkLabelEULA");
            this.linkLabelEULA.Name = "linkLabelEULA";
            this.linkLabelEULA.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelEULA, resources.GetString("linkLabelEULA.ToolTip"));
            this.linkLabelEULA.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEULA_LinkClicked);
            // 
            // pictureBoxSkypeCertified
            // 
            this.pictureBoxSkypeCertified.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxSkypeCertified.Image = global::WelteLix.Properties.Resources.SkypeCertifiedBlueSmall;
            resources.ApplyResources(this.pictureBoxSkypeCertified, "pictureBoxSkypeCertified");
            this.pictureBoxSkypeCertified.Name = "pictureBoxSkypeCertified";
            this.pictureBoxSkypeCertified.TabStop = false;
            this.toolTipAboutPage.SetToolTip(this.pictureBoxSkypeCertified, resources.GetString("pictureBoxSkypeCertified.ToolTip"));
            this.pictureBoxSkypeCertified.Click += new System.EventHandler(this.pictureBoxSkypeCertified_Click);
            // 
            // linkLabelTwitter
            // 
            resources.ApplyResources(this.linkLabelTwitter, "linkLabelTwitter");
            this.linkLabelTwitter.Name = "linkLabelTwitter";
            this.linkLabelTwitter.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelTwitter, resources.GetString("linkLabelTwitter.ToolTip"));
            this.linkLabelTwitter.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTwitter_LinkClicked);
            // 
            // pictureBoxRSS
            // 
            this.pictureBoxRSS.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxRSS.Image = global::WelteLix.Properties.Resources.rss;
            resources.ApplyResources(this.pictureBoxRSS, "pictureBoxRSS");
            this.pictureBoxRSS.Name = "pictureBoxRSS";
            this.pictureBoxRSS.TabStop = false;
            this.toolTipAboutPage.SetToolTip(this.pictureBoxRSS, resources.GetString("pictureBoxRSS.ToolTip"));
            this.pictureBoxRSS.Click += new System.EventHandler(this.pictureBoxRSS_Click);
            // 
            // pictureBoxTwitter
            // 
            this.pictureBoxTwitter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxTwitter.Image = global::WelteLix.Properties.Resources.twitter;
            resources.ApplyResources(this.pictureBoxTwitter, "pictureBoxTwitter");
            this.pictureBoxTwitter.Name = "pictureBoxTwitter";
            this.pictureBoxTwitter.TabStop = false;
            this.toolTipAboutPage.SetToolTip(this.pictureBoxTwitter, resources.GetString("pictureBoxTwitter.ToolTip"));
            this.pictureBoxTwitter.Click += new System.EventHandler(this.pictureBoxTwitter_Click);
            // 
            // pictureBoxFacebook
            // 
            this.pictureBoxFacebook.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxFacebook.Image = global::WelteLix.Properties.Resources.facebook;
            resources.ApplyResources(this.pictureBoxFacebook, "pictureBoxFacebook");
            this.pictureBoxFacebook.Name = "pictureBoxFacebook";
            this.pictureBoxFacebook.TabStop = false;
            this.toolTipAboutPage.SetToolTip(this.pictureBoxFacebook, resources.GetString("pictureBoxFacebook.ToolTip"));
            this.pictureBoxFacebook.Click += new System.EventHandler(this.pictureBoxFacebook_Click);
            // 
            // pictureBoxLinkedIn
            // 
            this.pictureBoxLinkedIn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxLinkedIn.Image = global::WelteLix.Properties.Resources.linkedin;
            resources.ApplyResources(this.pictureBoxLinkedIn, "pictureBoxLinkedIn");
            this.pictureBoxLinkedIn.Name = "pictureBoxLinkedIn";
            this.pictureBoxLinkedIn.TabStop = false;
            this.toolTipAboutPage.SetToolTip(this.pictureBoxLinkedIn, resources.GetString("pictureBoxLinkedIn.ToolTip"));
            this.pictureBoxLinkedIn.Click += new System.EventHandler(this.pictureBoxLinkedIn_Click);
            // 
            // linkLabelLinkedIn
            // 
            resources.ApplyResources(this.linkLabelLinkedIn, "linkLabelLinkedIn");
            this.linkLabelLinkedIn.Name = "linkLabelLinkedIn";
            this.linkLabelLinkedIn.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelLinkedIn, resources.GetString("linkLabelLinkedIn.ToolTip"));
            this.linkLabelLinkedIn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLinkedIn_LinkClicked);
            // 
            // linkLabelUpgrade
            // 
            resources.ApplyResources(this.linkLabelUpgrade, "linkLabelUpgrade");
            this.linkLabelUpgrade.Name = "linkLabelUpgrade";
            this.linkLabelUpgrade.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelUpgrade, resources.GetString("linkLabelUpgrade.ToolTip"));
            this.linkLabelUpgrade.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUpgrade_LinkClicked);
            // 
            // linkLabelFAQ
            // 
            resources.ApplyResources(this.linkLabelFAQ, "linkLabelFAQ");
            this.linkLabelFAQ.Name = "linkLabelFAQ";
            this.linkLabelFAQ.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelFAQ, resources.GetString("linkLabelFAQ.ToolTip"));
            this.linkLabelFAQ.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFAQ_LinkClicked);
            // 
            // linkLabelFeedbackForum
            // 
            resources.ApplyResources(this.linkLabelFeedbackForum, "linkLabelFeedbackForum");
            this.linkLabelFeedbackForum.Name = "linkLabelFeedbackForum";
            this.linkLabelFeedbackForum.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelFeedbackForum, resources.GetString("linkLabelFeedbackForum.ToolTip"));
            this.linkLabelFeedbackForum.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFeedbackForum_LinkClicked);
            // 
            // linkLabelContactSupport
            // 
            resources.ApplyResources(this.linkLabelContactSupport, "linkLabelContactSupport");
            this.linkLabelContactSupport.Name = "linkLabelContactSupport";
            this.linkLabelContactSupport.TabStop = true;
            this.toolTipAboutPage.SetToolTip(this.linkLabelContactSupport, resources.GetString("linkLabelContactSupport.ToolTip"));
            this.linkLabelContactSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelContactSupport_LinkClicked);
            // 
            // labelUpdates
            // 
            resources.ApplyResources(this.labelUpdates, "labelUpdates");
            this.labelUpdates.Name = "labelUpdates";
            // 
            // labelSkypeAPIText
            // 
            resources.ApplyResources(this.labelSkypeAPIText, "labelSkypeAPIText");
            this.labelSkypeAPIText.Name = "labelSkypeAPIText";
            // 
            // pictureBoxSkype
            // 
            this.pictureBoxSkype.Image = global::WelteLix.Properties.Resources.SkypeBlue_16x16;
            resources.ApplyResources(this.pictureBoxSkype, "pictureBoxSkype");
            this.pictureBoxSkype.Name = "pictureBoxSkype";
            this.pictureBoxSkype.TabStop = false;
            // 
            // labelSupport
            // 
            resources.ApplyResources(this.labelSupport, "labelSupport");
            this.labelSupport.Name = "labelSupport";
            // 
            // labelOnline
            // 
            resources.ApplyResources(this.labelOnline, "labelOnline");
            this.labelOnline.Name = "labelOnline";
            // 
            // labelSep1
            // 
            resources.ApplyResources(this.labelSep1, "labelSep1");
            this.labelSep1.Name = "labelSep1";
            // 
            // labelSep2
            // 
            resources.ApplyResources(this.labelSep2, "labelSep2");
            this.labelSep2.Name = "labelSep2";
            // 
            // labelSep3
            // 
            resources.ApplyResources(this.labelSep3, "labelSep3");
            this.labelSep3.Name = "labelSep3";
            // 
            // labelLicense
            // 
            resources.ApplyResources(this.labelLicense, "labelLicense");
            this.labelLicense.Name = "labelLicense";
            // 
            // labelSep4
            // 
            resources.ApplyResources(this.labelSep4, "labelSep4");
            this.labelSep4.Name = "labelSep4";
            // 
            // labelSSep1
            // 
            resources.ApplyResources(this.labelSSep1, "labelSSep1");
            this.labelSSep1.Name = "labelSSep1";
            // 
            // labelSSep2
            // 
            resources.ApplyResources(this.labelSSep2, "labelSSep2");
            this.labelSSep2.Name = "labelSSep2";
            // 
            // labelSSep3
            // 
            resources.ApplyResources(this.labelSSep3, "labelSSep3");
            this.labelSSep3.Name = "labelSSep3";
            // 
            // labelSSep4
            // 
            resources.ApplyResources(this.labelSSep4, "labelSSep4");
            this.labelSSep4.Name = "labelSSep4";
            // 
            // ZalmeliaSettingsDialogAboutPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelSSep4);
            this.Controls.Add(this.labelSSep3);
            this.Controls.Add(this.labelSSep2);
            this.Controls.Add(this.labelSSep1);
            this.Controls.Add(this.linkLabelContactSupport);
            this.Controls.Add(this.linkLabelFeedbackForum);
            this.Controls.Add(this.linkLabelFAQ);
            this.Controls.Add(this.linkLabelUpgrade);
            this.Controls.Add(this.pictureBoxLinkedIn);
            this.Controls.Add(this.labelSep4);
            this.Controls.Add(this.linkLabelLinkedIn);
            this.Controls.Add(this.labelLicense);
            this.Controls.Add(this.pictureBoxFacebook);
            this.Controls.Add(this.pictureBoxTwitter);
            this.Controls.Add(this.pictureBoxRSS);
            this.Controls.Add(this.pictureBoxSkypeCertified);
            this.Controls.Add(this.labelSep3);
            this.Controls.Add(this.linkLabelTwitter);
            this.Controls.Add(this.linkLabelEULA);
            this.Controls.Add(this.linkLabelFacebook);
            this.Controls.Add(this.linkLabelBlog);
            this.Controls.Add(this.labelSep2);
            this.Controls.Add(this.labelSep1);
            this.Controls.Add(this.labelOnline);
            this.Controls.Add(this.linkLabelUserGuide);
            this.Controls.Add(this.labelSupport);
            this.Controls.Add(this.linkLabelWebsite);
            this.Controls.Add(this.pictureBoxSkype);
            this.Controls.Add(this.labelSkypeAPIText);
            this.Controls.Add(this.buttonCheckForUpdate);
            this.Controls.Add(this.checkBoxPromptOnUpdate);
            this.Controls.Add(this.labelUpdates);
            this.Controls.Add(this.linkFileVersions);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.labelTitle);
            this.DisplayName = "About Zalmelia";
            this.HelpTopic = CyveNix.HelpTopic.SettingsAbout;
            this.Name = "ZalmeliaSettingsDialogAboutPage";
            this.PageImageActive = global::WelteLix.Properties.Resources.about;
            this.PageImageInactive = global::WelteLix.Properties.Resources.about_disabled;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkypeCertified)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRSS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTwitter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFacebook)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLinkedIn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxSkype)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelProduct;
        private System.Windows.Forms.LinkLabel linkFileVersions;
        private System.Windows.Forms.ToolTip toolTipAboutPage;
        private System.Windows.Forms.Label labelUpdates;
        private System.Windows.Forms.CheckBox checkBoxPromptOnUpdate;
        private System.Windows.Forms.Button buttonCheckForUpdate;
        private System.Windows.Forms.Label labelSkypeAPIText;
        private System.Windows.Forms.PictureBox pictureBoxSkype;
        private System.Windows.Forms.LinkLabel linkLabelWebsite;
        private System.Windows.Forms.Label labelSupport;
        private System.Windows.Forms.LinkLabel linkLabelUserGuide;
        private System.Windows.Forms.Label labelOnline;
        private System.Windows.Forms.Label labelSep1;
        private System.Windows.Forms.Label labelSep2;
        private System.Windows.Forms.LinkLabel linkLabelBlog;
        private System.Windows.Forms.LinkLabel linkLabelFacebook;
        private System.Windows.Forms.LinkLabel linkLabelEULA;
        private System.Windows.Forms.LinkLabel linkLabelTwitter;
        private System.Windows.Forms.Label labelSep3;
        private System.Windows.Forms.PictureBox pictureBoxSkypeCertified;

        private bool _skypeCertified;
        private System.Windows.Forms.PictureBox pictureBoxRSS;
        private System.Windows.Forms.PictureBox pictureBoxTwitter;
        private System.Windows.Forms.PictureBox pictureBoxFacebook;
        private System.Windows.Forms.Label labelLicense;
        private System.Windows.Forms.PictureBox pictureBoxLinkedIn;
        private System.Windows.Forms.Label labelSep4;
        private System.Windows.Forms.LinkLabel linkLabelLinkedIn;
        private System.Windows.Forms.LinkLabel linkLabelUpgrade;
        private System.Windows.Forms.LinkLabel linkLabelFAQ;
        private System.Windows.Forms.LinkLabel linkLabelFeedbackForum;
        private System.Windows.Forms.LinkLabel linkLabelContactSupport;

        private bool _firstActivated;

        private System.Windows.Forms.Label labelSSep1;
        private System.Windows.Forms.Label labelSSep2;
        private System.Windows.Forms.Label labelSSep3;
        private System.Windows.Forms.Label labelSSep4;
        
    }
}
