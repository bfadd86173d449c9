namespace WelteLix
{
	partial class ZalmeliaSettingsDialogAdvancedPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialogAdvancedPage));
			this.labelTitle = new System.Windows.Forms.Label();
			this.checkBoxDesktopLog = new System.Windows.Forms.CheckBox();
			this.toolTipAdvancedPage = new System.Windows.Forms.ToolTip(this.components);
			this.buttonTestConnection = new System.Windows.Forms.Button();
			this.comboBoxPartnerList = new System.Windows.Forms.ComboBox();
			this.numericUpDownTimeout = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownIdle = new System.Windows.Forms.NumericUpDown();
			this.linkLabelLogin = new System.Windows.Forms.LinkLabel();
			this.linkLabelManage = new System.Windows.Forms.LinkLabel();
			this.buttonResetSettings = new System.Windows.Forms.Button();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.linkLabelExport = new System.Windows.Forms.LinkLabel();
			this.linkLabelImport = new System.Windows.Forms.LinkLabel();
			this.numericUpDownFreeSpace = new System.Windows.Forms.NumericUpDown();
			this.checkBoxRequestRemoteVerify = new System.Windows.Forms.CheckBox();
			this.checkBoxRequestLocalVerify = new System.Windows.Forms.CheckBox();
			this.numericUpDownRemoteVerify = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownLocalVerify = new System.Windows.Forms.NumericUpDown();
			this.comboBoxRemoteProgress = new System.Windows.Forms.ComboBox();
			this.checkBoxRemember = new System.Windows.Forms.CheckBox();
			this.linkLabelRestoreLog = new System.Windows.Forms.LinkLabel();
			this.linkLabelRemoveFilesLog = new System.Windows.Forms.LinkLabel();
			this.linkLabelRemoteBackupLog = new System.Windows.Forms.LinkLabel();
			this.linkLabelLocalVerifyLog = new System.Windows.Forms.LinkLabel();
			this.linkLabelLocalBackupLog = new System.Windows.Forms.LinkLabel();
			this.numericUpDownPeerConnections = new System.Windows.Forms.NumericUpDown();
			this.checkBoxSendStatsToAccount = new System.Windows.Forms.CheckBox();
			this.checkBoxStartAtBoot = new System.Windows.Forms.CheckBox();
			this.checkBoxConnectIfOffline = new System.Windows.Forms.CheckBox();
			this.labelTimeout = new System.Windows.Forms.Label();
			this.labelTestConnection = new System.Windows.Forms.Label();
			this.labelIdlePre = new System.Windows.Forms.Label();
			this.labelChangeWarning = new System.Windows.Forms.Label();
			this.labelLoginDescription = new System.Windows.Forms.Label();
			this.tabControlAdvanced = new System.Windows.Forms.TabControl();
			this.tabPageBackup = new System.Windows.Forms.TabPage();
			this.labelRemoteProgress = new System.Windows.Forms.Label();
			this.labelRemoteVerify = new System.Windows.Forms.Label();
			this.labelLocalVerify = new System.Windows.Forms.Label();
			this.labelPercent = new System.Windows.Forms.Label();
			this.labelFreeSpace = new System.Windows.Forms.Label();
			this.labelLocal = new System.Windows.Forms.Label();
			this.labelPartner = new System.Windows.Forms.Label();
			this.defaultDrivePickerPartner = new WelteLix.DefaultDrivePicker();
			this.defaultDrivePickerLocal = new WelteLix.DefaultDrivePicker();
			this.tabPageTroubleshooting = new System.Windows.Forms.TabPage();
			this.tabPageAccount = new System.Windows.Forms.TabPage();
			this.labelLicense = new System.Windows.Forms.Label();
			this.tabPagePerformance = new System.Windows.Forms.TabPage();
			this.labelPeerConnections = new System.Windows.Forms.Label();
			this.tabPageConnection = new System.Windows.Forms.TabPage();
			this.proxyControl = new WelteLix.ProxyControl();
			this.tabPageLogs = new System.Windows.Forms.TabPage();
			this.comboBoxRemoteLogPartners = new System.Windows.Forms.ComboBox();
			this.labelLogDescription = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.linkLabelCopySettings = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownIdle)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFreeSpace)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoteVerify)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLocalVerify)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeerConnections)).BeginInit();
			this.tabControlAdvanced.SuspendLayout();
			this.tabPageBackup.SuspendLayout();
			this.tabPageTroubleshooting.SuspendLayout();
			this.tabPageAccount.SuspendLayout();
			this.tabPagePerformance.SuspendLayout();
			this.tabPageConnection.SuspendLayout();
			this.tabPageLogs.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			resources.ApplyResources(this.labelTitle, "labelTitle");
			this.labelTitle.Name = "labelTitle";
			// 
			// checkBoxDesktopLog
			// 
			resources.ApplyResources(this.checkBoxDesktopLog, "checkBoxDesktopLog");
			this.checkBoxDesktopLog.Name = "checkBoxDesktopLog";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxDesktopLog, resources.GetString("checkBoxDesktopLog.ToolTip"));
			this.checkBoxDesktopLog.UseVisualStyleBackColor = true;
			// 
			// buttonTestConnection
			// 
			resources.ApplyResources(this.buttonTestConnection, "buttonTestConnection");
			this.buttonTestConnection.Name = "buttonTestConnection";
			this.toolTipAdvancedPage.SetToolTip(this.buttonTestConnection, resources.GetString("buttonTestConnection.ToolTip"));
			this.buttonTestConnection.UseVisualStyleBackColor = true;
			this.buttonTestConnection.Click += new System.EventHandler(this.buttonTestConnection_Click);
			// 
			// comboBoxPartnerList
			// 
			this.comboBoxPartnerList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPartnerList.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxPartnerList, "comboBoxPartnerList");
			this.comboBoxPartnerList.Name = "comboBoxPartnerList";
			this.toolTipAdvancedPage.SetToolTip(this.comboBoxPartnerList, resources.GetString("comboBoxPartnerList.ToolTip"));
			this.comboBoxPartnerList.SelectedIndexChanged += new System.EventHandler(this.comboBoxPartnerList_SelectedIndexChanged);
			// 
			// numericUpDownTimeout
			// 
			resources.ApplyResources(this.numericUpDownTimeout, "numericUpDownTimeout");
			this.numericUpDownTimeout.Name = "numericUpDownTimeout";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownTimeout, resources.GetString("numericUpDownTimeout.ToolTip"));
			// 
			// numericUpDownIdle
			// 
			resources.ApplyResources(this.numericUpDownIdle, "numericUpDownIdle");
			this.numericUpDownIdle.Name = "numericUpDownIdle";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownIdle, resources.GetString("numericUpDownIdle.ToolTip"));
			// 
			// linkLabelLogin
			// 
			resources.ApplyResources(this.linkLabelLogin, "linkLabelLogin");
			this.linkLabelLogin.Name = "linkLabelLogin";
			this.linkLabelLogin.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelLogin, resources.GetString("linkLabelLogin.ToolTip"));
			this.linkLabelLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLogin_LinkClicked);
			// 
			// linkLabelManage
			// 
			resources.ApplyResources(this.linkLabelManage, "linkLabelManage");
			this.linkLabelManage.Name = "linkLabelManage";
			this.linkLabelManage.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelManage, resources.GetString("linkLabelManage.ToolTip"));
			this.linkLabelManage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelManage_LinkClicked);
			// 
			// buttonResetSettings
			// 
			resources.ApplyResources(this.buttonResetSettings, "buttonResetSettings");
			this.buttonResetSettings.Name = "buttonResetSettings";
			this.toolTipAdvancedPage.SetToolTip(this.buttonResetSettings, resources.GetString("buttonResetSettings.ToolTip"));
			this.buttonResetSettings.UseVisualStyleBackColor = true;
			this.buttonResetSettings.Click += new System.EventHandler(this.buttonResetSettings_Click);
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabel1, resources.GetString("linkLabel1.ToolTip"));
			// 
			// linkLabel2
			// 
			resources.ApplyResources(this.linkLabel2, "linkLabel2");
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabel2, resources.GetString("linkLabel2.ToolTip"));
			// 
			// linkLabelExport
			// 
			resources.ApplyResources(this.linkLabelExport, "linkLabelExport");
			this.linkLabelExport.Name = "linkLabelExport";
			this.linkLabelExport.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelExport, resources.GetString("linkLabelExport.ToolTip"));
			this.linkLabelExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelExport_LinkClicked);
			// 
			// linkLabelImport
			// 
			resources.ApplyResources(this.linkLabelImport, "linkLabelImport");
			this.linkLabelImport.Name = "linkLabelImport";
			this.linkLabelImport.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelImport, resources.GetString("linkLabelImport.ToolTip"));
			this.linkLabelImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelImport_LinkClicked);
			// 
			// numericUpDownFreeSpace
			// 
			resources.ApplyResources(this.numericUpDownFreeSpace, "numericUpDownFreeSpace");
			this.numericUpDownFreeSpace.Name = "numericUpDownFreeSpace";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownFreeSpace, resources.GetString("numericUpDownFreeSpace.ToolTip"));
			// 
			// checkBoxRequestRemoteVerify
			// 
			resources.ApplyResources(this.checkBoxRequestRemoteVerify, "checkBoxRequestRemoteVerify");
			this.checkBoxRequestRemoteVerify.Name = "checkBoxRequestRemoteVerify";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxRequestRemoteVerify, resources.GetString("checkBoxRequestRemoteVerify.ToolTip"));
			this.checkBoxRequestRemoteVerify.UseVisualStyleBackColor = true;
			// 
			// checkBoxRequestLocalVerify
			// 
			resources.ApplyResources(this.checkBoxRequestLocalVerify, "checkBoxRequestLocalVerify");
			this.checkBoxRequestLocalVerify.Name = "checkBoxRequestLocalVerify";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxRequestLocalVerify, resources.GetString("checkBoxRequestLocalVerify.ToolTip"));
			this.checkBoxRequestLocalVerify.UseVisualStyleBackColor = true;
			// 
			// numericUpDownRemoteVerify
			// 
			resources.ApplyResources(this.numericUpDownRemoteVerify, "numericUpDownRemoteVerify");
			this.numericUpDownRemoteVerify.Name = "numericUpDownRemoteVerify";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownRemoteVerify, resources.GetString("numericUpDownRemoteVerify.ToolTip"));
			// 
			// numericUpDownLocalVerify
			// 
			resources.ApplyResources(this.numericUpDownLocalVerify, "numericUpDownLocalVerify");
			this.numericUpDownLocalVerify.Name = "numericUpDownLocalVerify";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownLocalVerify, resources.GetString("numericUpDownLocalVerify.ToolTip"));
			// 
			// comboBoxRemoteProgress
			// 
			this.comboBoxRemoteProgress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxRemoteProgress.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxRemoteProgress, "comboBoxRemoteProgress");
			this.comboBoxRemoteProgress.Name = "comboBoxRemoteProgress";
			this.toolTipAdvancedPage.SetToolTip(this.comboBoxRemoteProgress, resources.GetString("comboBoxRemoteProgress.ToolTip"));
			// 
			// checkBoxRemember
			// 
			resources.ApplyResources(this.checkBoxRemember, "checkBoxRemember");
			this.checkBoxRemember.Name = "checkBoxRemember";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxRemember, resources.GetString("checkBoxRemember.ToolTip"));
			this.checkBoxRemember.UseVisualStyleBackColor = true;
			this.checkBoxRemember.CheckedChanged += new System.EventHandler(this.checkBoxRemember_CheckedChanged);
			// 
			// linkLabelRestoreLog
			// 
			resources.ApplyResources(this.linkLabelRestoreLog, "linkLabelRestoreLog");
			this.linkLabelRestoreLog.Name = "linkLabelRestoreLog";
			this.linkLabelRestoreLog.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelRestoreLog, resources.GetString("linkLabelRestoreLog.ToolTip"));
			this.linkLabelRestoreLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRestoreLog_LinkClicked);
			// 
			// linkLabelRemoveFilesLog
			// 
			resources.ApplyResources(this.linkLabelRemoveFilesLog, "linkLabelRemoveFilesLog");
			this.linkLabelRemoveFilesLog.Name = "linkLabelRemoveFilesLog";
			this.linkLabelRemoveFilesLog.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelRemoveFilesLog, resources.GetString("linkLabelRemoveFilesLog.ToolTip"));
			this.linkLabelRemoveFilesLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRemoveFilesLog_LinkClicked);
			// 
			// linkLabelRemoteBackupLog
			// 
			resources.ApplyResources(this.linkLabelRemoteBackupLog, "linkLabelRemoteBackupLog");
			this.linkLabelRemoteBackupLog.Name = "linkLabelRemoteBackupLog";
			this.linkLabelRemoteBackupLog.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelRemoteBackupLog, resources.GetString("linkLabelRemoteBackupLog.ToolTip"));
			this.linkLabelRemoteBackupLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRemoteBackupLog_LinkClicked);
			// 
			// linkLabelLocalVerifyLog
			// 
			resources.ApplyResources(this.linkLabelLocalVerifyLog, "linkLabelLocalVerifyLog");
			this.linkLabelLocalVerifyLog.Name = "linkLabelLocalVerifyLog";
			this.linkLabelLocalVerifyLog.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelLocalVerifyLog, resources.GetString("linkLabelLocalVerifyLog.ToolTip"));
			this.linkLabelLocalVerifyLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLocalVerifyLog_LinkClicked);
			// 
			// linkLabelLocalBackupLog
			// 
			resources.ApplyResources(this.linkLabelLocalBackupLog, "linkLabelLocalBackupLog");
			this.linkLabelLocalBackupLog.Name = "linkLabelLocalBackupLog";
			this.linkLabelLocalBackupLog.TabStop = true;
			this.toolTipAdvancedPage.SetToolTip(this.linkLabelLocalBackupLog, resources.GetString("linkLabelLocalBackupLog.ToolTip"));
			this.linkLabelLocalBackupLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLocalBackupLog_LinkClicked);
			// 
			// numericUpDownPeerConnections
			// 
			resources.ApplyResources(this.numericUpDownPeerConnections, "numericUpDownPeerConnections");
			this.numericUpDownPeerConnections.Name = "numericUpDownPeerConnections";
			this.toolTipAdvancedPage.SetToolTip(this.numericUpDownPeerConnections, resources.GetString("numericUpDownPeerConnections.ToolTip"));
			// 
			// checkBoxSendStatsToAccount
			// 
			resources.ApplyResources(this.checkBoxSendStatsToAccount, "checkBoxSendStatsToAccount");
			this.checkBoxSendStatsToAccount.Name = "checkBoxSendStatsToAccount";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxSendStatsToAccount, resources.GetString("checkBoxSendStatsToAccount.ToolTip"));
			this.checkBoxSendStatsToAccount.UseVisualStyleBackColor = true;
			// 
			// checkBoxStartAtBoot
			// 
			resources.ApplyResources(this.checkBoxStartAtBoot, "checkBoxStartAtBoot");
			this.checkBoxStartAtBoot.Name = "checkBoxStartAtBoot";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxStartAtBoot, resources.GetString("checkBoxStartAtBoot.ToolTip"));
			this.checkBoxStartAtBoot.UseVisualStyleBackColor = true;
			// 
			// checkBoxConnectIfOffline
			// 
			resources.ApplyResources(this.checkBoxConnectIfOffline, "checkBoxConnectIfOffline");
			this.checkBoxConnectIfOffline.Name = "checkBoxConnectIfOffline";
			this.toolTipAdvancedPage.SetToolTip(this.checkBoxConnectIfOffline, resources.GetString("checkBoxConnectIfOffline.ToolTip"));
			this.checkBoxConnectIfOffline.UseVisualStyleBackColor = true;
			// 
			// labelTimeout
			// 
			resources.ApplyResources(this.labelTimeout, "labelTimeout");
			this.labelTimeout.Name = "labelTimeout";
			// 
			// labelTestConnection
			// 
			resources.ApplyResources(this.labelTestConnection, "labelTestConnection");
			this.labelTestConnection.Name = "labelTestConnection";
			// 
			// labelIdlePre
			// 
			resources.ApplyResources(this.labelIdlePre, "labelIdlePre");
			this.labelIdlePre.Name = "labelIdlePre";
			// 
			// labelChangeWarning
			// 
			resources.ApplyResources(this.labelChangeWarning, "labelChangeWarning");
			this.labelChangeWarning.Name = "labelChangeWarning";
			// 
			// labelLoginDescription
			// 
			resources.ApplyResources(this.labelLoginDescription, "labelLoginDescription");
			this.labelLoginDescription.Name = "labelLoginDescription";
			// 
			// tabControlAdvanced
			// 
			this.tabControlAdvanced.Controls.Add(this.tabPageBackup);
			this.tabControlAdvanced.Controls.Add(this.tabPageTroubleshooting);
			this.tabControlAdvanced.Controls.Add(this.tabPageAccount);
			this.tabControlAdvanced.Controls.Add(this.tabPagePerformance);
			this.tabControlAdvanced.Controls.Add(this.tabPageConnection);
			this.tabControlAdvanced.Controls.Add(this.tabPageLogs);
			resources.ApplyResources(this.tabControlAdvanced, "tabControlAdvanced");
			this.tabControlAdvanced.Name = "tabControlAdvanced";
			this.tabControlAdvanced.SelectedIndex = 0;
			this.tabControlAdvanced.Leave += new System.EventHandler(this.tabControlAdvanced_Leave);
			this.tabControlAdvanced.SelectedIndexChanged += new System.EventHandler(this.tabControlAdvanced_SelectedIndexChanged);
			// 
			// tabPageBackup
			// 
			this.tabPageBackup.BackColor = System.Drawing.SystemColors.Window;
			this.tabPageBackup.Controls.Add(this.labelRemoteProgress);
			this.tabPageBackup.Controls.Add(this.comboBoxRemoteProgress);
			this.tabPageBackup.Controls.Add(this.checkBoxRequestRemoteVerify);
			this.tabPageBackup.Controls.Add(this.checkBoxRequestLocalVerify);
			this.tabPageBackup.Controls.Add(this.labelRemoteVerify);
			this.tabPageBackup.Controls.Add(this.labelLocalVerify);
			this.tabPageBackup.Controls.Add(this.numericUpDownRemoteVerify);
			this.tabPageBackup.Controls.Add(this.numericUpDownLocalVerify);
			this.tabPageBackup.Controls.Add(this.labelPercent);
			this.tabPageBackup.Controls.Add(this.numericUpDownFreeSpace);
			this.tabPageBackup.Controls.Add(this.labelFreeSpace);
			this.tabPageBackup.Controls.Add(this.labelLocal);
			this.tabPageBackup.Controls.Add(this.labelPartner);
			this.tabPageBackup.Controls.Add(this.defaultDrivePickerPartner);
			this.tabPageBackup.Controls.Add(this.defaultDrivePickerLocal);
			resources.ApplyResources(this.tabPageBackup, "tabPageBackup");
			this.tabPageBackup.Name = "tabPageBackup";
			// 
			// labelRemoteProgress
			// 
			resources.ApplyResources(this.labelRemoteProgress, "labelRemoteProgress");
			this.labelRemoteProgress.Name = "labelRemoteProgress";
			// 
			// labelRemoteVerify
			// 
			resources.ApplyResources(this.labelRemoteVerify, "labelRemoteVerify");
			this.labelRemoteVerify.Name = "labelRemoteVerify";
			// 
			// labelLocalVerify
			// 
			resources.ApplyResources(this.labelLocalVerify, "labelLocalVerify");
			this.labelLocalVerify.Name = "labelLocalVerify";
			// 
			// labelPercent
			// 
			resources.ApplyResources(this.labelPercent, "labelPercent");
			this.labelPercent.Name = "labelPercent";
			// 
			// labelFreeSpace
			// 
			resources.ApplyResources(this.labelFreeSpace, "labelFreeSpace");
			this.labelFreeSpace.Name = "labelFreeSpace";
			// 
			// labelLocal
			// 
			resources.ApplyResources(this.labelLocal, "labelLocal");
			this.labelLocal.Name = "labelLocal";
			// 
			// labelPartner
			// 
			resources.ApplyResources(this.labelPartner, "labelPartner");
			this.labelPartner.Name = "labelPartner";
			// 
			// defaultDrivePickerPartner
			// 
			this.defaultDrivePickerPartner.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.defaultDrivePickerPartner, "defaultDrivePickerPartner");
			this.defaultDrivePickerPartner.MaximumSize = new System.Drawing.Size(2000, 24);
			this.defaultDrivePickerPartner.MinimumSize = new System.Drawing.Size(200, 24);
			this.defaultDrivePickerPartner.Name = "defaultDrivePickerPartner";
			this.defaultDrivePickerPartner.SelectedDriveLetter = '*';
			// 
			// defaultDrivePickerLocal
			// 
			this.defaultDrivePickerLocal.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.defaultDrivePickerLocal, "defaultDrivePickerLocal");
			this.defaultDrivePickerLocal.MaximumSize = new System.Drawing.Size(2000, 24);
			this.defaultDrivePickerLocal.MinimumSize = new System.Drawing.Size(200, 24);
			this.defaultDrivePickerLocal.Name = "defaultDrivePickerLocal";
			this.defaultDrivePickerLocal.SelectedDriveLetter = '*';
			// 
			// tabPageTroubleshooting
			// 
			this.tabPageTroubleshooting.BackColor = System.Drawing.SystemColors.Window;
			this.tabPageTroubleshooting.Controls.Add(this.linkLabelCopySettings);
			this.tabPageTroubleshooting.Controls.Add(this.buttonResetSettings);
			this.tabPageTroubleshooting.Controls.Add(this.comboBoxPartnerList);
			this.tabPageTroubleshooting.Controls.Add(this.labelTestConnection);
			this.tabPageTroubleshooting.Controls.Add(this.checkBoxDesktopLog);
			this.tabPageTroubleshooting.Controls.Add(this.buttonTestConnection);
			resources.ApplyResources(this.tabPageTroubleshooting, "tabPageTroubleshooting");
			this.tabPageTroubleshooting.Name = "tabPageTroubleshooting";
			// 
			// tabPageAccount
			// 
			this.tabPageAccount.BackColor = System.Drawing.SystemColors.Window;
			this.tabPageAccount.Controls.Add(this.labelLicense);
			this.tabPageAccount.Controls.Add(this.checkBoxSendStatsToAccount);
			this.tabPageAccount.Controls.Add(this.checkBoxRemember);
			this.tabPageAccount.Controls.Add(this.linkLabelImport);
			this.tabPageAccount.Controls.Add(this.linkLabelExport);
			this.tabPageAccount.Controls.Add(this.labelLoginDescription);
			this.tabPageAccount.Controls.Add(this.linkLabelLogin);
			this.tabPageAccount.Controls.Add(this.linkLabelManage);
			resources.ApplyResources(this.tabPageAccount, "tabPageAccount");
			this.tabPageAccount.Name = "tabPageAccount";
			// 
			// labelLicense
			// 
			resources.ApplyResources(this.labelLicense, "labelLicense");
			this.labelLicense.Name = "labelLicense";
			// 
			// tabPagePerformance
			// 
			this.tabPagePerformance.BackColor = System.Drawing.SystemColors.Window;
			this.tabPagePerformance.Controls.Add(this.checkBoxConnectIfOffline);
			this.tabPagePerformance.Controls.Add(this.checkBoxStartAtBoot);
			this.tabPagePerformance.Controls.Add(this.labelPeerConnections);
			this.tabPagePerformance.Controls.Add(this.numericUpDownPeerConnections);
			this.tabPagePerformance.Controls.Add(this.labelChangeWarning);
			this.tabPagePerformance.Controls.Add(this.numericUpDownTimeout);
			this.tabPagePerformance.Controls.Add(this.labelTimeout);
			this.tabPagePerformance.Controls.Add(this.numericUpDownIdle);
			this.tabPagePerformance.Controls.Add(this.labelIdlePre);
			resources.ApplyResources(this.tabPagePerformance, "tabPagePerformance");
			this.tabPagePerformance.Name = "tabPagePerformance";
			// 
			// labelPeerConnections
			// 
			resources.ApplyResources(this.labelPeerConnections, "labelPeerConnections");
			this.labelPeerConnections.Name = "labelPeerConnections";
			// 
			// tabPageConnection
			// 
			this.tabPageConnection.BackColor = System.Drawing.SystemColors.Window;
			this.tabPageConnection.Controls.Add(this.proxyControl);
			resources.ApplyResources(this.tabPageConnection, "tabPageConnection");
			this.tabPageConnection.Name = "tabPageConnection";
			// 
			// proxyControl
			// 
			resources.ApplyResources(this.proxyControl, "proxyControl");
			this.proxyControl.Name = "proxyControl";
			// 
			// tabPageLogs
			// 
			this.tabPageLogs.BackColor = System.Drawing.SystemColors.Window;
			this.tabPageLogs.Controls.Add(this.comboBoxRemoteLogPartners);
			this.tabPageLogs.Controls.Add(this.labelLogDescription);
			this.tabPageLogs.Controls.Add(this.linkLabelRestoreLog);
			this.tabPageLogs.Controls.Add(this.linkLabelRemoveFilesLog);
			this.tabPageLogs.Controls.Add(this.linkLabelRemoteBackupLog);
			this.tabPageLogs.Controls.Add(this.linkLabelLocalVerifyLog);
			this.tabPageLogs.Controls.Add(this.linkLabelLocalBackupLog);
			resources.ApplyResources(this.tabPageLogs, "tabPageLogs");
			this.tabPageLogs.Name = "tabPageLogs";
			// 
			// comboBoxRemoteLogPartners
			// 
			this.comboBoxRemoteLogPartners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxRemoteLogPartners.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxRemoteLogPartners, "comboBoxRemoteLogPartners");
			this.comboBoxRemoteLogPartners.Name = "comboBoxRemoteLogPartners";
			this.comboBoxRemoteLogPartners.Sorted = true;
			this.comboBoxRemoteLogPartners.SelectedIndexChanged += new System.EventHandler(this.comboBoxRemoteLogPartners_SelectedIndexChanged);
			// 
			// labelLogDescription
			// 
			resources.ApplyResources(this.labelLogDescription, "labelLogDescription");
			this.labelLogDescription.Name = "labelLogDescription";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// linkLabelCopySettings
			// 
			resources.ApplyResources(this.linkLabelCopySettings, "linkLabelCopySettings");
			this.linkLabelCopySettings.Name = "linkLabelCopySettings";
			this.linkLabelCopySettings.TabStop = true;
			this.linkLabelCopySettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelCopySettings_LinkClicked);
			// 
			// ZalmeliaSettingsDialogAdvancedPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tabControlAdvanced);
			this.Controls.Add(this.labelTitle);
			this.DisplayName = "Advanced";
			this.HelpTopic = CyveNix.HelpTopic.Settings_Advanced;
			this.Name = "ZalmeliaSettingsDialogAdvancedPage";
			this.PageImageActive = global::WelteLix.Properties.Resources.advanced;
			this.PageImageInactive = global::WelteLix.Properties.Resources.advanced_disabled;
			this.Load += new System.EventHandler(this.ZalmeliaSettingsDialogAdvancedPage_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownIdle)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFreeSpace)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoteVerify)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLocalVerify)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeerConnections)).EndInit();
			this.tabControlAdvanced.ResumeLayout(false);
			this.tabPageBackup.ResumeLayout(false);
			this.tabPageBackup.PerformLayout();
			this.tabPageTroubleshooting.ResumeLayout(false);
			this.tabPageTroubleshooting.PerformLayout();
			this.tabPageAccount.ResumeLayout(false);
			this.tabPageAccount.PerformLayout();
			this.tabPagePerformance.ResumeLayout(false);
			this.tabPagePerformance.PerformLayout();
			this.tabPageConnection.ResumeLayout(false);
			this.tabPageLogs.ResumeLayout(false);
			this.tabPageLogs.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.CheckBox checkBoxDesktopLog;
		private System.Windows.Forms.ToolTip toolTipAdvancedPage;
		private System.Windows.Forms.Button buttonTestConnection;
		private System.Windows.Forms.ComboBox comboBoxPartnerList;
		private System.Windows.Forms.NumericUpDown numericUpDownTimeout;
		private System.Windows.Forms.Label labelTimeout;
		private System.Windows.Forms.Label labelTestConnection;
		private System.Windows.Forms.NumericUpDown numericUpDownIdle;
		private System.Windows.Forms.Label labelIdlePre;
		private System.Windows.Forms.Label labelChangeWarning;
		private System.Windows.Forms.Label labelLoginDescription;
		private System.Windows.Forms.LinkLabel linkLabelLogin;
		private System.Windows.Forms.LinkLabel linkLabelManage;
		private System.Windows.Forms.TabControl tabControlAdvanced;
		private System.Windows.Forms.TabPage tabPageTroubleshooting;
		private System.Windows.Forms.TabPage tabPageAccount;
		private System.Windows.Forms.TabPage tabPagePerformance;
		private System.Windows.Forms.Button buttonResetSettings;
		private System.Windows.Forms.LinkLabel linkLabelExport;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.LinkLabel linkLabelImport;
		private System.Windows.Forms.TabPage tabPageBackup;
		private System.Windows.Forms.CheckBox checkBoxRequestRemoteVerify;
		private System.Windows.Forms.CheckBox checkBoxRequestLocalVerify;
		private System.Windows.Forms.Label labelRemoteVerify;
		private System.Windows.Forms.Label labelLocalVerify;
		private System.Windows.Forms.NumericUpDown numericUpDownRemoteVerify;
		private System.Windows.Forms.NumericUpDown numericUpDownLocalVerify;
		private System.Windows.Forms.Label labelPercent;
		private System.Windows.Forms.NumericUpDown numericUpDownFreeSpace;
		private System.Windows.Forms.Label labelFreeSpace;
		private System.Windows.Forms.Label labelLocal;
		private System.Windows.Forms.Label labelPartner;
		private DefaultDrivePicker defaultDrivePickerPartner;
		private DefaultDrivePicker defaultDrivePickerLocal;
		private System.Windows.Forms.Label labelRemoteProgress;
		private System.Windows.Forms.ComboBox comboBoxRemoteProgress;
		private System.Windows.Forms.CheckBox checkBoxRemember;
		private System.Windows.Forms.TabPage tabPageConnection;
		private ProxyControl proxyControl;
		private System.Windows.Forms.TabPage tabPageLogs;
		private System.Windows.Forms.LinkLabel linkLabelRestoreLog;
		private System.Windows.Forms.LinkLabel linkLabelRemoveFilesLog;
		private System.Windows.Forms.LinkLabel linkLabelRemoteBackupLog;
		private System.Windows.Forms.LinkLabel linkLabelLocalVerifyLog;
		private System.Windows.Forms.LinkLabel linkLabelLocalBackupLog;
		private System.Windows.Forms.Label labelLogDescription;
		private System.Windows.Forms.NumericUpDown numericUpDownPeerConnections;
		private System.Windows.Forms.Label labelPeerConnections;
		private System.Windows.Forms.ComboBox comboBoxRemoteLogPartners;
		private System.Windows.Forms.CheckBox checkBoxSendStatsToAccount;
		private System.Windows.Forms.CheckBox checkBoxStartAtBoot;
		private System.Windows.Forms.CheckBox checkBoxConnectIfOffline;
		private System.Windows.Forms.Label labelLicense;
		private System.Windows.Forms.LinkLabel linkLabelCopySettings;
	}
}
