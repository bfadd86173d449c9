/*
 * Shows an error message chosen by a ZalmeliaErrorNumber in a compact window. The window can be
 * expanded to a read-only details box, and those details can be passed on to
 * ZalmeliaReportErrorDialog. The constructors build the controls through DoInit, which fills the
 * details with the message and environment information. Any exception's text is appended after
 * that, and for AssertionFailureAskUser the details are also written to a temporary file.
 * SetHeightFromControl sizes the window to end just below buttonOK at first, and below
 * textErrorDetails once the details link is clicked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CyveNix;
using WelteLix.Properties;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// The ZalmeliaErrorDialog displays errors, and allows the user to
    /// view more details and report the error to the support team
    /// </summary>
    public class ZalmeliaErrorDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Set once in DoInit and used there to look up the message text shown in textError.
        /// </summary>
        private ZalmeliaErrorNumber _error;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textErrorDetails;
        private System.Windows.Forms.PictureBox pictureErrorIcon;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelErrorDetails;
        private System.Windows.Forms.LinkLabel linkViewDetails;
        private System.Windows.Forms.LinkLabel linkReportError;
        private System.Windows.Forms.TextBox textError;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Error Dialog constructor, with only error numbers
        /// </summary>
        /// <param name="error">The error number to display the message for.</param>
        public ZalmeliaErrorDialog(ZalmeliaErrorNumber error)
            : this(error, null)
        { }

        /// <summary>
        /// Copies a given exception and shows the error message for a given error
        /// </summary>
        /// <param name="error">The error to show a message for.</param>
        /// <param name="ex">original exception.  Will be copied and discarded.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ZalmeliaErrorDialog(ZalmeliaErrorNumber error, Exception ex)
        {
            SuppressSavePosition = true;
            // DoInit must run first because it creates the controls and replaces
            // textErrorDetails.Text, so anything appended before it would be lost.
            DoInit(error);

            if (ex != null)
            {
                // The exception text goes after the environment information, separated by a blank
                // line.
                textErrorDetails.Text += "\r\n\r\n";
                textErrorDetails.Text += DiagHelper.GetExceptionText(ex);
            }

            // Only for AssertionFailureAskUser, the full details text is written to the temp
            // folder under the name in Settings.Default.Last104File; any failure while writing is
            // ignored so the dialog still appears.
            if (error == ZalmeliaErrorNumber.AssertionFailureAskUser)
            {
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), Settings.Default.Last104File), textErrorDetails.Text);
                }
                catch { }
            }
        }
        private void DoInit(ZalmeliaErrorNumber error)
        {
            InitializeComponent();

            _error = error;

            // We have to set the form's height manually; using "Top" or "Bottom" in the 
            // designer doesn't work because the border isn't part of the client area
            SetHeightFromControl(buttonOK.Bottom);

            // Don't allow this until the user clicks, by which time we'll have resized
            // the win to include the text box we scroll to
            textErrorDetails.TabStop = false;

            // The details start with the same message text followed by environment information, so
            // whatever is viewed or reported contains both.
            textError.Text = ErrorLauncher.GetErrorText(_error);
            textErrorDetails.Text = textError.Text + "\r\n\r\n"
                                          + DiagHelper.GetEnvironmentInfo();
        }

        private void SetHeightFromControl(int bottomOfControl)
        {
            // Adds the caption bar, two 3D border thicknesses and a bottom margin equal to the
            // icon's top offset to the given client bottom; for example bottom 120, caption 23,
            // border 2 and icon top 12 give 120 + 23 + 4 + 12 = 159.
            Height = bottomOfControl + SystemInformation.CaptionHeight + SystemInformation.Border3DSize.Height * 2
                        + pictureErrorIcon.Top;

        }

        private void ZalmeliaErrorDialog_Load(object sender, EventArgs e)
        {
            Icon = @Resources.ZalmeliaIcon16;

            // log the fact that this error message was shown to the user
            DiagHelper.LogMessage(DiagSeverity.Info, textError.Text);

            pictureErrorIcon.Image = SystemIcons.Hand.ToBitmap();

            // With no owner, or a minimized one, there is no visible parent window to centre on,
            // so the screen is used instead.
            if (Owner == null || Owner.WindowState == FormWindowState.Minimized)
            {
                CenterToScreen();
            }
            else
            {
                CenterToParent();
            }
        }

        private void ZalmeliaErrorDialog_Shown(object sender, EventArgs e)
        {
            // The sound is played on Shown rather than Load so that it coincides with the window
            // appearing.
            System.Media.SystemSounds.Hand.Play();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void linkViewDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // InitializeComponent makes buttonOK the BottomMarginControl; that role is cleared
            // here before the height is grown to the bottom of the details box.
            BottomMarginControl = null;
            SetHeightFromControl(textErrorDetails.Bottom);

            // Disabling the link makes the expansion one-way, and the details box joins the tab
            // order only now that it is visible.
            linkViewDetails.Enabled = false;
            textErrorDetails.TabStop = true;
        }

        private void linkReportError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The report dialog receives the full details text; the link is disabled only after it
            // returns OK, so a cancelled report can be tried again.
            using (ZalmeliaReportErrorDialog dlg = new ZalmeliaReportErrorDialog(textErrorDetails.Text))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    linkReportError.Enabled = false;
                }
            }
        }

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaErrorDialog));
            this.textErrorDetails = new System.Windows.Forms.TextBox();
            this.pictureErrorIcon = new System.Windows.Forms.PictureBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelErrorDetails = new System.Windows.Forms.Label();
            this.linkViewDetails = new System.Windows.Forms.LinkLabel();
            this.linkReportError = new System.Windows.Forms.LinkLabel();
            this.textError = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureErrorIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // textErrorDetails
            // 
            this.textErrorDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textErrorDetails.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.textErrorDetails, "textErrorDetails");
            this.textErrorDetails.Name = "textErrorDetails";
            this.textErrorDetails.ReadOnly = true;
            // 
            // pictureErrorIcon
            // 
            resources.ApplyResources(this.pictureErrorIcon, "pictureErrorIcon");
            this.pictureErrorIcon.Name = "pictureErrorIcon";
            this.pictureErrorIcon.TabStop = false;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = false;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelErrorDetails
            // 
            resources.ApplyResources(this.labelErrorDetails, "labelErrorDetails");
            this.labelErrorDetails.Name = "labelErrorDetails";
            // 
            // linkViewDetails
            // 
            resources.ApplyResources(this.linkViewDetails, "linkViewDetails");
            this.linkViewDetails.BackColor = System.Drawing.Color.Transparent;
            this.linkViewDetails.Name = "linkViewDetails";
            this.linkViewDetails.TabStop = true;
            this.linkViewDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkViewDetails_LinkClicked);
            // 
            // linkReportError
            // 
            resources.ApplyResources(this.linkReportError, "linkReportError");
            this.linkReportError.BackColor = System.Drawing.Color.Transparent;
            this.linkReportError.Name = "linkReportError";
            this.linkReportError.TabStop = true;
            this.linkReportError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkReportError_LinkClicked);
            // 
            // textError
            // 
            this.textError.BackColor = System.Drawing.SystemColors.Window;
            this.textError.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textError.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this.textError, "textError");
            this.textError.Name = "textError";
            this.textError.ReadOnly = true;
            this.textError.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // ZalmeliaErrorDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textError);
            this.Controls.Add(this.linkReportError);
            this.Controls.Add(this.linkViewDetails);
            this.Controls.Add(this.labelErrorDetails);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.pictureErrorIcon);
            this.Controls.Add(this.textErrorDetails);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZalmeliaErrorDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TitleStem = "Error";
            this.Load += new System.EventHandler(this.ZalmeliaErrorDialog_Load);
            this.Shown += new System.EventHandler(this.ZalmeliaErrorDialog_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureErrorIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
