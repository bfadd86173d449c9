using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Reports an error to Zalmelia through the web service (CwsHelper.SendFeedbackError): the
    /// error details, what the user was doing, and optionally an email address for a reply.
    /// Closes with OK once the report was sent.
    /// </summary>
    public class ZalmeliaReportErrorDialog : ZalmeliaBaseForm
    {
        private string _errorDetails;

        private Label labelDescription;
        private Label labelEmail;
        private TextBox textBoxEmail;
        private Label labelComment;
        private TextBox textBoxComment;
        private Label labelDetails;
        private TextBox textBoxDetails;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="errorDetails">The error text to report.</param>
        public ZalmeliaReportErrorDialog(string errorDetails)
        {
            _errorDetails = errorDetails ?? string.Empty;
            InitializeComponent();
        }

        private void ZalmeliaReportErrorDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            textBoxEmail.MaxLength = CwsHelper.EmailLengthMax;
            textBoxEmail.Text = UserSettings.Settings.Email ?? string.Empty;
            textBoxDetails.Text = _errorDetails;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string email = textBoxEmail.Text.Trim();
            if (email.Length > 0 && !CwsHelper.IsEmailValid(email))
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.MBFormError_Title, Properties.Resources.LoginControl_ErrorEmail,
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Warning);
                textBoxEmail.Focus();
                return;
            }

            StringBuilder message = new StringBuilder();
            if (textBoxComment.Text.Trim().Length > 0)
            {
                message.AppendLine(textBoxComment.Text.Trim());
                message.AppendLine();
            }
            message.Append(_errorDetails);

            Cursor = Cursors.WaitCursor;
            bool sent = CwsHelper.SendFeedbackError(email.Length > 0 ? email : null, message.ToString());
            Cursor = Cursors.Default;

            if (sent)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                using (InternetErrorDialog dlg = new InternetErrorDialog())
                {
                    dlg.ShowDialog(this);
                }
            }
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.labelEmail = new Label();
            this.textBoxEmail = new TextBox();
            this.labelComment = new Label();
            this.textBoxComment = new TextBox();
            this.labelDetails = new Label();
            this.textBoxDetails = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(456, 32);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Send this error report to Zalmelia to help us fix the problem.";
            this.labelEmail.Location = new Point(12, 51);
            this.labelEmail.Size = new Size(150, 18);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Text = "Your &email (optional):";
            this.textBoxEmail.Location = new Point(168, 48);
            this.textBoxEmail.Size = new Size(300, 23);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.TabIndex = 0;
            this.labelComment.Location = new Point(12, 80);
            this.labelComment.Size = new Size(456, 18);
            this.labelComment.Name = "labelComment";
            this.labelComment.Text = "&What were you doing when the error happened?";
            this.textBoxComment.Location = new Point(12, 100);
            this.textBoxComment.Multiline = true;
            this.textBoxComment.ScrollBars = ScrollBars.Vertical;
            this.textBoxComment.Size = new Size(456, 70);
            this.textBoxComment.Name = "textBoxComment";
            this.textBoxComment.TabIndex = 1;
            this.labelDetails.Location = new Point(12, 178);
            this.labelDetails.Size = new Size(456, 18);
            this.labelDetails.Name = "labelDetails";
            this.labelDetails.Text = "Error details:";
            this.textBoxDetails.Location = new Point(12, 198);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.ReadOnly = true;
            this.textBoxDetails.ScrollBars = ScrollBars.Both;
            this.textBoxDetails.Size = new Size(456, 110);
            this.textBoxDetails.Name = "textBoxDetails";
            this.textBoxDetails.TabIndex = 2;
            this.buttonOK.Location = new Point(312, 320);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Send";
            this.buttonOK.TabIndex = 3;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(393, 320);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(480, 355);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.labelEmail, this.textBoxEmail, this.labelComment,
                this.textBoxComment, this.labelDetails, this.textBoxDetails, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZalmeliaReportErrorDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Report Error";
            this.TitleStem = "Report Error";
            this.Load += new EventHandler(this.ZalmeliaReportErrorDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
