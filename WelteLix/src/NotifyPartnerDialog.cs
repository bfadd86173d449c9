/*
 * Runs a modal form that lets the user notify a new backup partner by Skype instant message, by
 * email, or both. The constructor stores the recipient details. The Load handler fills in default
 * text and runs DoValidation, and every check box and text box change handler runs it again to set
 * error icons, enable or disable fields, and decide whether OK is enabled. The OK handler sends
 * each checked message that has not yet gone out and records success in _imSent and _emailSent. If
 * any send fails, the form stays open and DoValidation hides whatever already went out, so a retry
 * resends only the failed part.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SKYPE4COMLib;
using CyveNix;
using WelteLix.Properties;

namespace WelteLix
{
    public class NotifyPartnerDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Pixel gap between each validated text box and its error icon; the Load handler applies
        /// it to all five boxes.
        /// </summary>
        private const int ErrorProviderSpacing = 3;

        /// <summary>
        /// Name used in both check box captions; it falls back to the Skype handle when no display
        /// name is given.
        /// </summary>
        private string _toDisplayName;
        private string _toSkypeHandle;
        /// <summary>
        /// Optional prefill values for the From and To boxes. A null or empty value leaves the box
        /// empty, and DoValidation then flags it.
        /// </summary>
        private string _fromEmail;
        private string _toEmail;
        /// <summary>
        /// Set only after the Skype send returns without throwing. From then on, DoValidation hides
        /// the IM controls and OK does not resend the message.
        /// </summary>
        private bool _imSent;
        /// <summary>
        /// Set only when the email send reports success without a notice. Afterwards, the email
        /// controls are hidden and the email is not resent.
        /// </summary>
        private bool _emailSent;

        private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private CheckBox checkBoxSendIM;
        private CheckBox checkBoxSendEmail;
        private TextBox textBoxFrom;
        private TextBox textBoxSubject;
        private TextBox textBoxEmailMessage;
        private TextBox textBoxTo;
        private TextBox textBoxIMMessage;
        private Label labelIMMessage;
        private Label labelFrom;
        private Label labelTo;
        private Label labelSubject;
        private Label labelEmailMessage;
        private LinkLabel linkLabelOnlineHelp;
        private Label labelInstructions;
        private ToolTip toolTip;
        private ErrorProvider errorProvider;

        /// <summary>
        /// Only the Skype handle must be non-empty. The email arguments may be null or empty and
        /// are applied in the Load handler, not here.
        /// </summary>
        public NotifyPartnerDialog(string toDisplayName, string toSkypeHandle, string fromEmail, string toEmail)
        {
            InitializeComponent();
            if (toSkypeHandle == null)
            {
                throw new ArgumentNullException("toSkypeHandle");
            }
            if (toSkypeHandle.Length == 0)
            {
                throw new ArgumentException("toSkypeHandle is empty", "toSkypeHandle");
            }
            _toSkypeHandle = toSkypeHandle;
            _fromEmail = fromEmail;
            _toEmail = toEmail;
            // Example: with toDisplayName empty and toSkypeHandle "partner1", both captions are
            // formatted with "partner1".
            if (string.IsNullOrEmpty(toDisplayName))
            {
                _toDisplayName = toSkypeHandle;
            }
            else
            {
                _toDisplayName = toDisplayName;
            }
        }


        /// <summary>
        /// Recomputes all enabled, visible and error states from the two check boxes, the text and
        /// the two sent flags, then sets buttonOK.Enabled. Each section is in one of three states:
        /// already sent (hidden), checked (enabled and validated) or unchecked (disabled with
        /// errors cleared). Any failing rule clears enableReset; the flag only drives the OK
        /// button.
        /// </summary>
        private void DoValidation()
        {
            bool enableReset = true;

            // The error is cleared here so that a stale icon does not stay beside a box that is
            // now hidden.
            if (_imSent)
            {
                checkBoxSendIM.Visible = false;
                textBoxIMMessage.Visible = false;
                labelIMMessage.Visible = false;
                errorProvider.SetError(textBoxIMMessage, string.Empty);
            }
            else if (checkBoxSendIM.Checked)
            {
                textBoxIMMessage.Enabled = true;
                labelIMMessage.Enabled = true;
                // An IM only needs non-empty text; unlike the email subject and body, it has no
                // upper length check.
                if (textBoxIMMessage.Text.Length > 0)
                {
                    errorProvider.SetError(textBoxIMMessage, string.Empty);
                }
                else
                {
                    errorProvider.SetError(textBoxIMMessage, Resources.NotifyPartnerDialog_ErrorIM);
                    enableReset = false;
                }
            }
            else
            {
                textBoxIMMessage.Enabled = false;
                labelIMMessage.Enabled = false;
                errorProvider.SetError(textBoxIMMessage, string.Empty);
            }

            if (_emailSent)
            {
                checkBoxSendEmail.Visible = false;
                textBoxFrom.Visible = false;
                textBoxTo.Visible = false;
                textBoxSubject.Visible = false;
                textBoxEmailMessage.Visible = false;
                labelFrom.Visible = false;
                labelTo.Visible = false;
                labelSubject.Visible = false;
                labelEmailMessage.Visible = false;
                errorProvider.SetError(textBoxFrom, string.Empty);
                errorProvider.SetError(textBoxTo, string.Empty);
                errorProvider.SetError(textBoxSubject, string.Empty);
                errorProvider.SetError(textBoxEmailMessage, string.Empty);
            }
            else if (checkBoxSendEmail.Checked)
            {
                textBoxFrom.Enabled = true;
                textBoxTo.Enabled = true;
                textBoxSubject.Enabled = true;
                textBoxEmailMessage.Enabled = true;
                labelFrom.Enabled = true;
                labelTo.Enabled = true;
                labelSubject.Enabled = true;
                labelEmailMessage.Enabled = true;
                // Both addresses must be non-empty and pass CwsHelper.IsEmailValid. Because of the
                // short-circuit, an empty box is flagged without calling the validity check.
                if (textBoxFrom.Text.Length > 0 && CwsHelper.IsEmailValid(textBoxFrom.Text))
                {
                    errorProvider.SetError(textBoxFrom, string.Empty);
                }
                else
                {
                    errorProvider.SetError(textBoxFrom, Resources.NotifyPartnerDialog_ErrorEmail);
                    enableReset = false;
                }
                if (textBoxTo.Text.Length > 0 && CwsHelper.IsEmailValid(textBoxTo.Text))
                {
                    errorProvider.SetError(textBoxTo, string.Empty);
                }
                else
                {
                    errorProvider.SetError(textBoxTo, Resources.NotifyPartnerDialog_ErrorEmail);
                    enableReset = false;
                }
                // Example: with a limit of 100, a 101-character subject fails, and the error text
                // has 100 formatted into it.
                if (textBoxSubject.Text.Length > 0 && textBoxSubject.Text.Length <= CwsHelper.EmailSubjectLengthMax)
                {
                    errorProvider.SetError(textBoxSubject, string.Empty);
                }
                else
                {
                    errorProvider.SetError(textBoxSubject, string.Format(
                        CultureInfo.CurrentCulture, 
                        Resources.NotifyPartnerDialog_ErrorEmailSubject, 
                        CwsHelper.EmailSubjectLengthMax));
                    enableReset = false;
                }
                if (textBoxEmailMessage.Text.Length > 0 && textBoxEmailMessage.Text.Length <= CwsHelper.EmailBodyLengthMax)
                {
                    errorProvider.SetError(textBoxEmailMessage, string.Empty);
                }
                else
                {
                    errorProvider.SetError(textBoxEmailMessage, string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.NotifyPartnerDialog_ErrorEmailMessage,
                        CwsHelper.EmailBodyLengthMax));
                    enableReset = false;
                }
            }
            else
            {
                textBoxFrom.Enabled = false;
                textBoxTo.Enabled = false;
                textBoxSubject.Enabled = false;
                textBoxEmailMessage.Enabled = false;
                labelFrom.Enabled = false;
                labelTo.Enabled = false;
                labelSubject.Enabled = false;
                labelEmailMessage.Enabled = false;
                errorProvider.SetError(textBoxFrom, string.Empty);
                errorProvider.SetError(textBoxTo, string.Empty);
                errorProvider.SetError(textBoxSubject, string.Empty);
                errorProvider.SetError(textBoxEmailMessage, string.Empty);
            }

            // OK also stays disabled when nothing would be sent: neither box is checked, email is
            // unchecked after the IM was sent, or IM is unchecked after the email was sent.
            // Example: the IM is sent, and email is checked with valid fields; none of the three
            // cases holds, so OK enables and resends just the email.
            if ((!checkBoxSendEmail.Checked && !checkBoxSendIM.Checked) ||
                (!checkBoxSendEmail.Checked && _imSent) ||
                ((_emailSent && !checkBoxSendIM.Checked)))
            {
                enableReset = false;
            }

            buttonOK.Enabled = enableReset;
        }


        /// <summary>
        /// The defaults first fill unchecked, empty controls: the boxes start unchecked and empty
        /// from InitializeComponent. Each Checked or Text assignment fires a change handler that
        /// runs DoValidation, so the final call after the icon settings is the one that leaves the
        /// state consistent.
        /// </summary>
        private void NotifyPartnerDialog_Load(object sender, EventArgs e)
        {
            this.Icon = Resources.ZalmeliaIcon16;
            checkBoxSendEmail.Checked = true;
            checkBoxSendIM.Checked = true;
            checkBoxSendEmail.Text = string.Format(CultureInfo.CurrentCulture, Resources.NotifyPartnerDialog_SendEmailCheckbox, _toDisplayName);
            checkBoxSendIM.Text = string.Format(CultureInfo.CurrentCulture, Resources.NotifyPartnerDialog_SendIMCheckbox, _toDisplayName);
            textBoxIMMessage.Text = Resources.NotifyPartnerDialog_DefaultIM;
            textBoxSubject.Text = Resources.NotifyPartnerDialog_DefaultEmailSubject;
            textBoxEmailMessage.Text = Resources.NotifyPartnerDialog_DefaultEmailMessage;
            // When no address was passed, the box stays empty, and DoValidation keeps OK disabled
            // while email is checked.
            if (!string.IsNullOrEmpty(_fromEmail))
            {
                textBoxFrom.Text = _fromEmail;
            }
            if (!string.IsNullOrEmpty(_toEmail))
            {
                textBoxTo.Text = _toEmail;
            }
            // Icon placement is set per control; the error text itself is set only in
            // DoValidation.
            errorProvider.SetIconAlignment(textBoxIMMessage, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(textBoxIMMessage, ErrorProviderSpacing);
            errorProvider.SetIconAlignment(textBoxFrom, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(textBoxFrom, ErrorProviderSpacing);
            errorProvider.SetIconAlignment(textBoxTo, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(textBoxTo, ErrorProviderSpacing);
            errorProvider.SetIconAlignment(textBoxSubject, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(textBoxSubject, ErrorProviderSpacing);
            errorProvider.SetIconAlignment(textBoxEmailMessage, ErrorIconAlignment.TopRight);
            errorProvider.SetIconPadding(textBoxEmailMessage, ErrorProviderSpacing);
            DoValidation();
        }


        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.HT_Cm_NotifyZalmelia);
        }


        /// <summary>
        /// All seven change handlers just rerun DoValidation, so the OK button and error icons
        /// follow every edit.
        /// </summary>
        private void checkBoxSendIM_CheckedChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void checkBoxSendEmail_CheckedChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void textBoxIMMessage_TextChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void textBoxFrom_TextChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void textBoxTo_TextChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void textBoxSubject_TextChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        private void textBoxEmailMessage_TextChanged(object sender, EventArgs e)
        {
            DoValidation();
        }


        /// <summary>
        /// Sends the IM first, then the email, and skips anything already sent. Any failure sets
        /// exitNormally to false, so the dialog closes with OK only if every attempted send
        /// succeeded.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            bool exitNormally = true;
            bool sendNotice;
            bool sendResult;

            // The wait cursor is reset to default before each message box or dialog. After the IM
            // failure box it is restored, so the email attempt still shows it.
            Cursor = Cursors.WaitCursor;
            if (checkBoxSendIM.Checked && !_imSent)
            {
                try
                {
                    // Any exception from this send is logged and reported. _imSent stays false, so
                    // the IM is still offered for a retry.
                    UserSettings.Settings.Skype.SendMessage(_toSkypeHandle, textBoxIMMessage.Text);
                    _imSent = true;
                }
                catch (Exception ex)
                {
                    ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "Failed to notify new partner via Skype IM", ex);
                    exitNormally = false;
                    Cursor = Cursors.Default;
                    ZalmeliaMessageBox.Show(this, Resources.NotifyPartnerDialog_IMFailedMBTitle,
                                          Resources.NotifyPartnerDialog_IMFailedMBMessage,
                                          ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                    Cursor = Cursors.WaitCursor;
                }
            }
            if (checkBoxSendEmail.Checked && !_emailSent)
            {
                // sendNotice is checked before sendResult. When it is set, the internet error
                // dialog is shown whatever sendResult is, and _emailSent stays false.
                sendResult = CwsHelper.SendEmail(textBoxFrom.Text, textBoxTo.Text, textBoxSubject.Text, 
                    textBoxEmailMessage.Text, out sendNotice);
                if (sendNotice)
                {
                    Cursor = Cursors.Default;
                    exitNormally = false;
                    using (InternetErrorDialog ied = new InternetErrorDialog())
                    {
                        ied.ShowDialog(this);
                    }
                }
                else if (sendResult)
                {
                    _emailSent = true;
                }
                else
                {
                    Cursor = Cursors.Default;
                    exitNormally = false;
                    ZalmeliaMessageBox.Show(this, Resources.NotifyPartnerDialog_EmailFailedMBTitle,
                                          Resources.NotifyPartnerDialog_EmailFailedMBMessage,
                                          ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                }
            }
            Cursor = Cursors.Default;
            // On failure the dialog stays open. DoValidation hides any part that succeeded, so
            // pressing OK again retries only the failed part.
            if (exitNormally)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                DoValidation();
            }
        }


        /// <summary>
        /// buttonCancel also carries DialogResult.Cancel and is the form's CancelButton, so Escape
        /// and a click end the same way.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }


        /// <summary>
        /// Disposes the container that owns the tool tip and the error provider, then the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Creates and places the controls, sets their tooltips and tab order, and wires every
        /// event handler above. OK is the accept button and Cancel is the cancel button. The error
        /// provider never blinks and uses this form as its container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.checkBoxSendIM = new CheckBox();
            this.checkBoxSendEmail = new CheckBox();
            this.textBoxFrom = new TextBox();
            this.textBoxSubject = new TextBox();
            this.textBoxEmailMessage = new TextBox();
            this.textBoxTo = new TextBox();
            this.textBoxIMMessage = new TextBox();
            this.labelIMMessage = new Label();
            this.labelFrom = new Label();
            this.labelTo = new Label();
            this.labelSubject = new Label();
            this.labelEmailMessage = new Label();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.labelInstructions = new Label();
            this.toolTip = new ToolTip(this.components);
            this.errorProvider = new ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(336, 395);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 14;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(417, 395);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 15;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxSendIM
            // 
            this.checkBoxSendIM.AutoSize = true;
            this.checkBoxSendIM.Location = new Point(15, 41);
            this.checkBoxSendIM.Name = "checkBoxSendIM";
            this.checkBoxSendIM.Size = new Size(159, 17);
            this.checkBoxSendIM.TabIndex = 1;
            this.checkBoxSendIM.Text = "&Send Skype IM to partner:";
            this.toolTip.SetToolTip(this.checkBoxSendIM, "Check to send your new partner an Instant Message via Skype.");
            this.checkBoxSendIM.UseVisualStyleBackColor = true;
            this.checkBoxSendIM.CheckedChanged += new EventHandler(this.checkBoxSendIM_CheckedChanged);
            // 
            // checkBoxSendEmail
            // 
            this.checkBoxSendEmail.AutoSize = true;
            this.checkBoxSendEmail.Location = new Point(15, 144);
            this.checkBoxSendEmail.Name = "checkBoxSendEmail";
            this.checkBoxSendEmail.Size = new Size(140, 17);
            this.checkBoxSendEmail.TabIndex = 4;
            this.checkBoxSendEmail.Text = "Send &Email to partner:";
            this.toolTip.SetToolTip(this.checkBoxSendEmail, "Check to send an email to your new partner.");
            this.checkBoxSendEmail.UseVisualStyleBackColor = true;
            this.checkBoxSendEmail.CheckedChanged += new EventHandler(this.checkBoxSendEmail_CheckedChanged);
            // 
            // textBoxFrom
            // 
            this.textBoxFrom.Location = new Point(92, 175);
            this.textBoxFrom.Name = "textBoxFrom";
            this.textBoxFrom.Size = new Size(374, 22);
            this.textBoxFrom.TabIndex = 6;
            this.toolTip.SetToolTip(this.textBoxFrom, "Enter your email address.");
            this.textBoxFrom.TextChanged += new EventHandler(this.textBoxFrom_TextChanged);
            // 
            // textBoxSubject
            // 
            this.textBoxSubject.Location = new Point(92, 231);
            this.textBoxSubject.Name = "textBoxSubject";
            this.textBoxSubject.Size = new Size(374, 22);
            this.textBoxSubject.TabIndex = 10;
            this.toolTip.SetToolTip(this.textBoxSubject, "Enter the subject for the email.");
            this.textBoxSubject.TextChanged += new EventHandler(this.textBoxSubject_TextChanged);
            // 
            // textBoxEmailMessage
            // 
            this.textBoxEmailMessage.AcceptsReturn = true;
            this.textBoxEmailMessage.Location = new Point(92, 259);
            this.textBoxEmailMessage.Multiline = true;
            this.textBoxEmailMessage.Name = "textBoxEmailMessage";
            this.textBoxEmailMessage.ScrollBars = ScrollBars.Vertical;
            this.textBoxEmailMessage.Size = new Size(374, 107);
            this.textBoxEmailMessage.TabIndex = 12;
            this.toolTip.SetToolTip(this.textBoxEmailMessage, "Enter the email message to send to your new partner.");
            this.textBoxEmailMessage.TextChanged += new EventHandler(this.textBoxEmailMessage_TextChanged);
            // 
            // textBoxTo
            // 
            this.textBoxTo.Location = new Point(92, 203);
            this.textBoxTo.Name = "textBoxTo";
            this.textBoxTo.Size = new Size(374, 22);
            this.textBoxTo.TabIndex = 8;
            this.toolTip.SetToolTip(this.textBoxTo, "Enter your new partner's email address.");
            this.textBoxTo.TextChanged += new EventHandler(this.textBoxTo_TextChanged);
            // 
            // textBoxIMMessage
            // 
            this.textBoxIMMessage.Location = new Point(92, 69);
            this.textBoxIMMessage.Multiline = true;
            this.textBoxIMMessage.Name = "textBoxIMMessage";
            this.textBoxIMMessage.ScrollBars = ScrollBars.Vertical;
            this.textBoxIMMessage.Size = new Size(374, 53);
            this.textBoxIMMessage.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxIMMessage, "Enter the Skype Instant Message to send to your new partner.");
            this.textBoxIMMessage.TextChanged += new EventHandler(this.textBoxIMMessage_TextChanged);
            // 
            // labelIMMessage
            // 
            this.labelIMMessage.AutoSize = true;
            this.labelIMMessage.Location = new Point(31, 69);
            this.labelIMMessage.Name = "labelIMMessage";
            this.labelIMMessage.Size = new Size(55, 13);
            this.labelIMMessage.TabIndex = 2;
            this.labelIMMessage.Text = "Message:";
            // 
            // labelFrom
            // 
            this.labelFrom.AutoSize = true;
            this.labelFrom.Location = new Point(31, 175);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new Size(36, 13);
            this.labelFrom.TabIndex = 5;
            this.labelFrom.Text = "From:";
            // 
            // labelTo
            // 
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new Point(31, 203);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new Size(22, 13);
            this.labelTo.TabIndex = 7;
            this.labelTo.Text = "To:";
            // 
            // labelSubject
            // 
            this.labelSubject.AutoSize = true;
            this.labelSubject.Location = new Point(31, 231);
            this.labelSubject.Name = "labelSubject";
            this.labelSubject.Size = new Size(48, 13);
            this.labelSubject.TabIndex = 9;
            this.labelSubject.Text = "Subject:";
            // 
            // labelEmailMessage
            // 
            this.labelEmailMessage.AutoSize = true;
            this.labelEmailMessage.Location = new Point(31, 262);
            this.labelEmailMessage.Name = "labelEmailMessage";
            this.labelEmailMessage.Size = new Size(55, 13);
            this.labelEmailMessage.TabIndex = 11;
            this.labelEmailMessage.Text = "Message:";
            // 
            // linkLabelOnlineHelp
            // 
            this.linkLabelOnlineHelp.AutoSize = true;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 400);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Size = new Size(69, 13);
            this.linkLabelOnlineHelp.TabIndex = 13;
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.Text = "Online Help";
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // labelInstructions
            // 
            this.labelInstructions.AutoSize = true;
            this.labelInstructions.Location = new Point(12, 9);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Size = new Size(327, 13);
            this.labelInstructions.TabIndex = 0;
            this.labelInstructions.Text = "Let your new partner know they need to install Zalmelia Backup.";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // NotifyPartnerDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(504, 430);
            this.Controls.Add(this.labelInstructions);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.labelEmailMessage);
            this.Controls.Add(this.labelSubject);
            this.Controls.Add(this.labelTo);
            this.Controls.Add(this.labelFrom);
            this.Controls.Add(this.labelIMMessage);
            this.Controls.Add(this.textBoxIMMessage);
            this.Controls.Add(this.textBoxTo);
            this.Controls.Add(this.textBoxEmailMessage);
            this.Controls.Add(this.textBoxSubject);
            this.Controls.Add(this.textBoxFrom);
            this.Controls.Add(this.checkBoxSendEmail);
            this.Controls.Add(this.checkBoxSendIM);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyPartnerDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Zalmelia Backup - Notify Backup Partner";
            this.TitleStem = "Notify Backup Partner";
            this.Load += new EventHandler(this.NotifyPartnerDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
