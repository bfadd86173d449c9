/*
 * Shows one backup partner's details in a dialog and writes the user's edits back into that same
 * partner object. Load copies the partner's values into the controls and fills the permission
 * combo with every permission except the current one, so leaving it unselected keeps the present
 * permission. DoValidation runs on load, when the name or email text box is validated, and again
 * on OK, and it is the only code that enables or disables OK. On OK, any difference from the
 * partner makes the code copy every field back, push the receive status through the partner
 * manager and report network or update failures. The dialog closes only on success, while Cancel
 * restores the receive permission captured in the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
  /// <summary>
  /// A dialog that allows a backup partner to be edited.
  /// </summary>
  public class SkypeEditContactDialog : ZalmeliaBaseForm
  {
    /// <summary>
    /// Pixel gap between each text box and its error icon, applied in Load to both error providers.
    /// </summary>
    private const int ErrorProviderSpacing = 3;

    /// <summary>
    /// The caller's partner object, edited in place, so the caller sees the new values after OK
    /// even without reading anything back from the dialog.
    /// </summary>
    private CyveNix.BackupPartner _partner;
    /// <summary>
    /// Captured before any edit so Load can leave the current permission out of the combo and
    /// Cancel can undo a permission that a failed OK attempt already wrote to the partner.
    /// </summary>
    private CyveNix.CommsPermission _initialReceivePermission;
    /// <summary>
    /// Set by the OK handler and never cleared, so after a failed OK a second click still treats
    /// the edit as changed even if the controls now match the partner.
    /// </summary>
    private bool _anyChanges;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.PictureBox pictureBoxPartner;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
    private System.Windows.Forms.Label labelSkypeName;
    private System.Windows.Forms.Label labelName;
    private System.Windows.Forms.Label labelEmail;
    private System.Windows.Forms.TextBox textBoxSkypeName;
    private System.Windows.Forms.TextBox textBoxName;
    private System.Windows.Forms.TextBox textBoxEmail;
    private System.Windows.Forms.ComboBox comboBoxPartnerStatus;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.ErrorProvider errorProviderName;
    private System.Windows.Forms.ErrorProvider errorProviderEmail;
    private System.Windows.Forms.Label labelChangePermission;
    private System.Windows.Forms.Label labelCurrentStatus;
    private System.Windows.Forms.TextBox textBoxCurrentStatus;
    private System.Windows.Forms.LinkLabel linkLabelViewSpace;
    private System.Windows.Forms.NumericUpDown numericUpDownPartnerQuota;
    private System.Windows.Forms.Label labelPartnerSpace;
    private System.Windows.Forms.Label labelQuota;
    private System.Windows.Forms.TextBox textBoxYourQuota;
    private System.Windows.Forms.Label labelYourSpace;
    private System.Windows.Forms.CheckBox checkBoxReceive;
    private System.Windows.Forms.CheckBox checkBoxSend;

    public SkypeEditContactDialog(BackupPartner partner)
    {
      // The null check comes before InitializeComponent, so a null partner fails before any
      // controls are built.
      if (partner == null)
      {
        throw new ArgumentNullException("partner");
      }
      InitializeComponent();
      _partner = partner;
      _initialReceivePermission = _partner.ReceivePermission;
    }

    /// <summary>
    /// Do our data validation
    /// </summary>
    private void DoValidation()
    {
      // Both checks always run, so each error icon is set or cleared on every pass, and OK ends up
      // enabled only when both fields pass.
      bool valid = true;

      // A name of exactly MaxNameChars characters passes; one character more shows an error
      // message formatted with that limit.
      if (this.textBoxName.Text.Length <= CyveNix.BackupPartner.MaxNameChars)
      {
        // Setting an empty string removes the error icon left by an earlier failed check.
        this.errorProviderName.SetError(this.textBoxName, string.Empty);
      }
      else
      {
        this.errorProviderName.SetError(this.textBoxName,
          string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          Properties.Resources.SkypeEditContactDialog_ErrorName,
          CyveNix.BackupPartner.MaxNameChars));
        valid = false;
      }

      // An empty email is accepted; any non-empty text must pass IsEmailValid.
      if (this.textBoxEmail.Text.Length == 0 ||
        CyveNix.CwsHelper.IsEmailValid(this.textBoxEmail.Text))
      {
        this.errorProviderEmail.SetError(this.textBoxEmail, string.Empty);
      }
      else
      {
        this.errorProviderEmail.SetError(this.textBoxEmail,
          Properties.Resources.SkypeEditContactDialog_ErrorEmail);
        valid = false;
      }

      this.buttonOK.Enabled = valid;
    }

    private void SkypeEditContactDialog_Load(object sender, EventArgs e)
    {
      this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;
      this.pictureBoxPartner.Image = Properties.Resources.Contact_32x32;
            
      // Have to set these here because the designer failed to set even
      // though the properties were set.
      this.errorProviderName.SetIconAlignment(this.textBoxName,
        ErrorIconAlignment.MiddleRight);
      this.errorProviderName.SetIconPadding(this.textBoxName,
        ErrorProviderSpacing);
      this.errorProviderEmail.SetIconAlignment(this.textBoxEmail,
        ErrorIconAlignment.MiddleRight);
      this.errorProviderEmail.SetIconPadding(this.textBoxEmail,
        ErrorProviderSpacing);

      // The range is set before Value so the partner's quota is checked against the partner
      // limits; NumericUpDown throws if ReceiveQuotaGB lies outside MinQuotaGB to MaxQuotaGB.
      this.numericUpDownPartnerQuota.Minimum =
        CyveNix.BackupPartner.MinQuotaGB;
      this.numericUpDownPartnerQuota.Maximum =
        CyveNix.BackupPartner.MaxQuotaGB;
      this.numericUpDownPartnerQuota.Value = _partner.ReceiveQuotaGB;

      this.textBoxSkypeName.Text = _partner.Handle;
      this.textBoxName.Text = _partner.DisplayName;
      this.textBoxEmail.Text = _partner.Email;

      this.textBoxCurrentStatus.Text = _partner.RelationshipDisplayString();

      this.textBoxYourQuota.Text = CyveNix.MiscHelper.GetSizeStringGB(
        _partner.SendQuota);

      this.checkBoxSend.Checked = _partner.BackupTo;
      this.checkBoxReceive.Checked = _partner.BackupFrom;

      // Each of the three blocks adds an item only when it differs from the starting permission,
      // so the combo always holds two choices, for example Active and Blocked for a partner that
      // is currently Disabled. The Pro setting changes only the Active item's text.
      if (_initialReceivePermission !=
        CyveNix.CommsPermission.Active)
      {
        if (CyveNix.UserSettings.Settings.IsPro)
        {
          this.comboBoxPartnerStatus.Items.Add(
            new PermissionComboItem(
            CyveNix.CommsPermission.Active,
            string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Properties.Resources.SkypeEditContactDialog_ActivePro,
            _partner.DisplayName)));
        }
        else
        {
          this.comboBoxPartnerStatus.Items.Add(
            new PermissionComboItem(
            CyveNix.CommsPermission.Active,
            string.Format(
              System.Globalization.CultureInfo.CurrentCulture,
              Properties.Resources.SkypeEditContactDialog_ActiveCombo,
              _partner.DisplayName)));
        }
      }

      if (_initialReceivePermission !=
        CyveNix.CommsPermission.Disabled)
      {
        this.comboBoxPartnerStatus.Items.Add(
          new PermissionComboItem(
          CyveNix.CommsPermission.Disabled,
          string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
          Properties.Resources.SkypeEditContactDialog_DisabledCombo,
            _partner.DisplayName)));
      }

      if (_initialReceivePermission !=
        CyveNix.CommsPermission.Blocked)
      {
        this.comboBoxPartnerStatus.Items.Add(
          new PermissionComboItem(
          CyveNix.CommsPermission.Blocked,
          string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
          Properties.Resources.SkypeEditContactDialog_BlockedCombo,
            _partner.DisplayName)));
      }

      if (!DesignMode &&
        (!CyveNix.UserSettings.Settings.PlacementDictionary.ContainsKey(
          this.Name)))
      {
        // See if we've ever placed this dialog. If not then we want to
        // move it up a bit since it's a bit large
        this.Top -= 20;
      }

      // OK gets focus at start, so Enter accepts the dialog without first moving focus through a
      // text box.
      this.ActiveControl = buttonOK;

      // Runs validation once on the loaded values, so a stored name or email that breaks the rules
      // shows its error and disables OK right away.
      DoValidation();
    }

    /// <summary>
    /// Validated fires after focus leaves the text box, which is when the error icons and the OK
    /// state get refreshed.
    /// </summary>
    private void textBoxName_Validated(object sender, EventArgs e)
    {
      DoValidation();
    }

    private void textBoxEmail_Validated(object sender, EventArgs e)
    {
      DoValidation();
    }

    private void numericUpDownPartnerQuota_Validated(object sender, EventArgs e)
    {
      DoValidation();
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
      // Enter in a text box reaches here without focus leaving it, so check the fields again.
      DoValidation();
      if (!this.buttonOK.Enabled)
      {
        return;
      }

      // Stays false unless the update path succeeds or nothing changed, and only then does the
      // dialog close.
      bool allSuccess = false;
      // Becomes true only when the send checkbox differs from the partner; the later branch also
      // needs BackupTo to be true after the update.
      bool tellPartnerAboutPermissionUpdate = false;

      // figure out if any changes have been done
      if (this.comboBoxPartnerStatus.SelectedItem != null)
      {
        _anyChanges = true;
      }

      if (_partner.DisplayName != this.textBoxName.Text)
      {
        _anyChanges = true;
      }

      if (_partner.Email != this.textBoxEmail.Text)
      {
        _anyChanges = true;
      }

      // The decimal Value is cast to long, dropping any fraction before the comparison.
      if (_partner.ReceiveQuotaGB != (long)this.numericUpDownPartnerQuota.Value)
      {
        _anyChanges = true;
      }

      if (_partner.BackupFrom != this.checkBoxReceive.Checked)
      {
        _anyChanges = true;
      }

      if (_partner.BackupTo != this.checkBoxSend.Checked)
      {
        _anyChanges = true;

        tellPartnerAboutPermissionUpdate = true;
      }

      // Every edited field is copied back, not only the ones that differ.
      if (_anyChanges)
      {
        // update partner object
        _partner.DisplayName = this.textBoxName.Text;
        _partner.Email = this.textBoxEmail.Text;
        _partner.ReceiveQuotaGB = (long)this.numericUpDownPartnerQuota.Value;
        _partner.BackupTo = this.checkBoxSend.Checked;
        _partner.BackupFrom = this.checkBoxReceive.Checked;

        // if not backing up to, clear backups
        if (!_partner.BackupTo)
        {
          UserSettings.Settings.RemoteTaskManager.ClearRemoteBackup(
            _partner.Id);

          UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
        }

        PermissionComboItem item = null;

        if (this.comboBoxPartnerStatus.SelectedItem != null)
        {
          item = this.comboBoxPartnerStatus.SelectedItem as PermissionComboItem;
        }

        // The selected permission is written to the partner before UpdatePartnerReceiveStatus,
        // which receives only the partner id.
        if (item != null)
        {
          _partner.ReceivePermission = item.Permission;
        }

        bool netError;

        // Called for any change, even when the permission did not change, and it reports network
        // failure separately through netError.
        allSuccess =
          UserSettings.Settings.BackupPartnerManager.UpdatePartnerReceiveStatus(
          _partner.Id,
          out netError);

        if (item != null)
        {
          // deal with active partner if we're making this one the active one
          if (allSuccess)
          {
            // SetActivePartner runs only after the status update succeeded and Active was chosen;
            // its netError replaces the first call's.
            if (item.Permission == CommsPermission.Active)
            {
              allSuccess =
                UserSettings.Settings.BackupPartnerManager.SetActivePartner(
                _partner.Id,
                out netError);
            } // if
          }
        } // if

        // A network error takes priority over a plain failure and shows the internet error dialog
        // instead of the failure message; either way the dialog stays open.
        if (netError)
        {
          allSuccess = false;

          using (InternetErrorDialog internetErrorDialog =
            new InternetErrorDialog())
          {
            internetErrorDialog.ShowDialog(this);
          }
        }
        else if (!allSuccess)
        {
          ZalmeliaMessageBox.Show(
            this,
            Properties.Resources.MBPartnerUpdateFailed_Title,
            Properties.Resources.MBPartnerUpdateFailed_Message,
            ZalmeliaMessageBoxButtons.Ok,
            ZalmeliaMessageBoxIcon.Error);
        }
        else if (tellPartnerAboutPermissionUpdate &&
          _partner.BackupTo)
        {
          // Our use of remote backup requests takes advantage of the fact that
          // the order of contents in LCFs is immutable so it is the serial
          // numbers that matter. However, when we have a remote backup request
          // and we disable backupTo for a partner this invalidates those
          // requests since the contains of the LCF will be sent again even if
          // the partner deletes the client. So here when we enable backup to, we
          // tell the partner to backup and check for deleted for all (non-empty)
          // LCFs that we have ever sent to them. Notice that we only do this if
          // we've done a complete backup before (so this feature will only
          // be activated after backup has completed once).
          if (UserSettings.Settings.LastBackupCompleted !=
            DateTime.MinValue)
          {
            // Each serial from the list gets both a remote backup request and a check-deleted
            // request for this partner, and the task manager is saved once after the loop.
            System.Collections.Specialized.StringCollection serialList =
              UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();

            if (serialList.Count > 0)
            {
              foreach (string serial in serialList)
              {
                UserSettings.Settings.RemoteTaskManager.
                  AddRemoteBackupSerial(_partner.Id, serial);

                UserSettings.Settings.RemoteTaskManager.
                  AddRemoteCheckDeletedSerial(_partner.Id, serial);
              } // foreach

              UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
            } // if
          } // if
        } // else if
      }
      else
      {
        // With no differences, OK just closes the dialog as a success without calling the partner
        // manager.
        allSuccess = true;  // nothing to do
      } // if

      // On failure the form stays open, so the user can correct the fields, try again or cancel.
      if (allSuccess)
      {
        this.DialogResult = DialogResult.OK;
        this.Close();
      } // if
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      // An earlier failed OK may have set the partner's permission to the combo choice, and this
      // resets it; the other fields written by that attempt are not reset.
      _partner.ReceivePermission = _initialReceivePermission;

      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    private void linkLabelOnlineHelp_LinkClicked(object sender,
      LinkLabelLinkClickedEventArgs e)
    {
      CyveNix.HelpLauncher.ShowTopic(CyveNix.HelpTopic.PartnerEdit);
    }

    private void linkLabelViewSpace_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Opens the space-used dialog modally for the same partner and disposes it when it closes.
      using (PartnerSpaceUsedDialog partnerSpaceUsedDialog = new PartnerSpaceUsedDialog(_partner))
      {
        partnerSpaceUsedDialog.ShowDialog(this);
      } // using
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The container owns the tool tip and both error providers, so disposing it releases them.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and lays out the controls, wires the Click, Validated and LinkClicked handlers and
    /// the Load handler, and makes OK the AcceptButton and Cancel the CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(SkypeEditContactDialog));
      this.pictureBoxPartner = new System.Windows.Forms.PictureBox();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
      this.labelSkypeName = new System.Windows.Forms.Label();
      this.labelName = new System.Windows.Forms.Label();
      this.labelEmail = new System.Windows.Forms.Label();
      this.textBoxSkypeName = new System.Windows.Forms.TextBox();
      this.textBoxName = new System.Windows.Forms.TextBox();
      this.textBoxEmail = new System.Windows.Forms.TextBox();
      this.comboBoxPartnerStatus = new System.Windows.Forms.ComboBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.textBoxCurrentStatus = new System.Windows.Forms.TextBox();
      this.numericUpDownPartnerQuota = new System.Windows.Forms.NumericUpDown();
      this.textBoxYourQuota = new System.Windows.Forms.TextBox();
      this.checkBoxSend = new System.Windows.Forms.CheckBox();
      this.checkBoxReceive = new System.Windows.Forms.CheckBox();
      this.errorProviderName = new System.Windows.Forms.ErrorProvider(this.components);
      this.errorProviderEmail = new System.Windows.Forms.ErrorProvider(this.components);
      this.labelChangePermission = new System.Windows.Forms.Label();
      this.labelCurrentStatus = new System.Windows.Forms.Label();
      this.linkLabelViewSpace = new System.Windows.Forms.LinkLabel();
      this.labelPartnerSpace = new System.Windows.Forms.Label();
      this.labelYourSpace = new System.Windows.Forms.Label();
      this.labelQuota = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartner)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPartnerQuota)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).BeginInit();
      this.SuspendLayout();
      // 
      // pictureBoxPartner
      // 
      resources.ApplyResources(this.pictureBoxPartner, "pictureBoxPartner");
      this.pictureBoxPartner.Name = "pictureBoxPartner";
      this.pictureBoxPartner.TabStop = false;
      // 
      // buttonOK
      // 
      resources.ApplyResources(this.buttonOK, "buttonOK");
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // linkLabelOnlineHelp
      // 
      resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
      this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
      this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
      this.linkLabelOnlineHelp.TabStop = true;
      this.linkLabelOnlineHelp.LinkClicked +=
        new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
      // 
      // labelSkypeName
      // 
      resources.ApplyResources(this.labelSkypeName, "labelSkypeName");
      this.labelSkypeName.Name = "labelSkypeName";
      // 
      // labelName
      // 
      resources.ApplyResources(this.labelName, "labelName");
      this.labelName.Name = "labelName";
      // 
      // labelEmail
      // 
      resources.ApplyResources(this.labelEmail, "labelEmail");
      this.labelEmail.Name = "labelEmail";
      // 
      // textBoxSkypeName
      // 
      resources.ApplyResources(this.textBoxSkypeName, "textBoxSkypeName");
      this.textBoxSkypeName.Name = "textBoxSkypeName";
      this.textBoxSkypeName.ReadOnly = true;
      this.toolTip.SetToolTip(this.textBoxSkypeName, resources.GetString("textBoxSkypeName.ToolTip"));
      // 
      // textBoxName
      // 
      resources.ApplyResources(this.textBoxName, "textBoxName");
      this.textBoxName.Name = "textBoxName";
      this.toolTip.SetToolTip(this.textBoxName, resources.GetString("textBoxName.ToolTip"));
      this.textBoxName.Validated += new System.EventHandler(this.textBoxName_Validated);
      // 
      // textBoxEmail
      // 
      resources.ApplyResources(this.textBoxEmail, "textBoxEmail");
      this.textBoxEmail.Name = "textBoxEmail";
      this.toolTip.SetToolTip(this.textBoxEmail, resources.GetString("textBoxEmail.ToolTip"));
      this.textBoxEmail.Validated += new System.EventHandler(this.textBoxEmail_Validated);
      // 
      // comboBoxPartnerStatus
      // 
      this.comboBoxPartnerStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxPartnerStatus.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxPartnerStatus, "comboBoxPartnerStatus");
      this.comboBoxPartnerStatus.Name = "comboBoxPartnerStatus";
      this.toolTip.SetToolTip(this.comboBoxPartnerStatus, resources.GetString("comboBoxPartnerStatus.ToolTip"));
      // 
      // textBoxCurrentStatus
      // 
      resources.ApplyResources(this.textBoxCurrentStatus, "textBoxCurrentStatus");
      this.textBoxCurrentStatus.Name = "textBoxCurrentStatus";
      this.textBoxCurrentStatus.ReadOnly = true;
      this.toolTip.SetToolTip(this.textBoxCurrentStatus, resources.GetString("textBoxCurrentStatus.ToolTip"));
      // 
      // numericUpDownPartnerQuota
      // 
      resources.ApplyResources(this.numericUpDownPartnerQuota, "numericUpDownPartnerQuota");
      this.numericUpDownPartnerQuota.Name = "numericUpDownPartnerQuota";
      this.toolTip.SetToolTip(this.numericUpDownPartnerQuota, resources.GetString("numericUpDownPartnerQuota.ToolTip"));
      // 
      // textBoxYourQuota
      // 
      resources.ApplyResources(this.textBoxYourQuota, "textBoxYourQuota");
      this.textBoxYourQuota.Name = "textBoxYourQuota";
      this.textBoxYourQuota.ReadOnly = true;
      this.toolTip.SetToolTip(this.textBoxYourQuota, resources.GetString("textBoxYourQuota.ToolTip"));
      // 
      // checkBoxSend
      // 
      resources.ApplyResources(this.checkBoxSend, "checkBoxSend");
      this.checkBoxSend.Name = "checkBoxSend";
      this.toolTip.SetToolTip(this.checkBoxSend, resources.GetString("checkBoxSend.ToolTip"));
      this.checkBoxSend.UseVisualStyleBackColor = true;
      // 
      // checkBoxReceive
      // 
      resources.ApplyResources(this.checkBoxReceive, "checkBoxReceive");
      this.checkBoxReceive.Name = "checkBoxReceive";
      this.toolTip.SetToolTip(this.checkBoxReceive, resources.GetString("checkBoxReceive.ToolTip"));
      this.checkBoxReceive.UseVisualStyleBackColor = true;
      // 
      // errorProviderName
      // 
      this.errorProviderName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
      this.errorProviderName.ContainerControl = this;
      // 
      // errorProviderEmail
      // 
      this.errorProviderEmail.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
      this.errorProviderEmail.ContainerControl = this;
      // 
      // labelChangePermission
      // 
      resources.ApplyResources(this.labelChangePermission, "labelChangePermission");
      this.labelChangePermission.Name = "labelChangePermission";
      // 
      // labelCurrentStatus
      // 
      resources.ApplyResources(this.labelCurrentStatus, "labelCurrentStatus");
      this.labelCurrentStatus.Name = "labelCurrentStatus";
      // 
      // linkLabelViewSpace
      // 
      resources.ApplyResources(this.linkLabelViewSpace, "linkLabelViewSpace");
      this.linkLabelViewSpace.Name = "linkLabelViewSpace";
      this.linkLabelViewSpace.TabStop = true;
      this.linkLabelViewSpace.LinkClicked +=
        new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelViewSpace_LinkClicked);
      // 
      // labelPartnerSpace
      // 
      resources.ApplyResources(this.labelPartnerSpace, "labelPartnerSpace");
      this.labelPartnerSpace.Name = "labelPartnerSpace";
      // 
      // labelYourSpace
      // 
      resources.ApplyResources(this.labelYourSpace, "labelYourSpace");
      this.labelYourSpace.Name = "labelYourSpace";
      // 
      // labelQuota
      // 
      resources.ApplyResources(this.labelQuota, "labelQuota");
      this.labelQuota.Name = "labelQuota";
      // 
      // SkypeEditContactDialog
      // 
      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.BottomMarginControl = this.buttonCancel;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.checkBoxReceive);
      this.Controls.Add(this.checkBoxSend);
      this.Controls.Add(this.labelQuota);
      this.Controls.Add(this.textBoxYourQuota);
      this.Controls.Add(this.labelYourSpace);
      this.Controls.Add(this.numericUpDownPartnerQuota);
      this.Controls.Add(this.labelPartnerSpace);
      this.Controls.Add(this.linkLabelViewSpace);
      this.Controls.Add(this.labelCurrentStatus);
      this.Controls.Add(this.textBoxCurrentStatus);
      this.Controls.Add(this.labelChangePermission);
      this.Controls.Add(this.comboBoxPartnerStatus);
      this.Controls.Add(this.textBoxEmail);
      this.Controls.Add(this.textBoxName);
      this.Controls.Add(this.textBoxSkypeName);
      this.Controls.Add(this.labelEmail);
      this.Controls.Add(this.labelName);
      this.Controls.Add(this.labelSkypeName);
      this.Controls.Add(this.linkLabelOnlineHelp);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.pictureBoxPartner);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SkypeEditContactDialog";
      this.ShowInTaskbar = false;
      this.TitleStem = "Edit Backup Partner";
      this.Load += new System.EventHandler(this.SkypeEditContactDialog_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartner)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPartnerQuota)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProviderName)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Used in combo box that allows user to select a partner blocked status
    /// </summary>
    private class PermissionComboItem
    {
      /// <summary>
      /// Pairs a permission with its text; ComboBox shows an item by calling ToString, which
      /// returns the text given to the constructor.
      /// </summary>
      private CyveNix.CommsPermission _permission;
      private string _displayString;

      public PermissionComboItem(CyveNix.CommsPermission permission,
        string displayString)
      {
        _permission = permission;
        _displayString = displayString;
      }

      /// <summary>
      /// Read in the OK handler to choose the partner's new receive permission and to decide
      /// whether to call SetActivePartner.
      /// </summary>
      public CyveNix.CommsPermission Permission
      {
        get
        {
          return _permission;
        }
      } // Permission

      /// <summary>
      /// Returns the text already built in Load, so the partner's display name is fixed at the
      /// value it had when the dialog opened.
      /// </summary>
      public override string ToString()
      {
        return _displayString;
      }
    }
  } // class
}
