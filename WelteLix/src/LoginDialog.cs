using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Signs in to the Zalmelia web service with an existing account: hosts LoginControl, whose
    /// Login does the work, and closes with OK once signed in (or once keys were imported).
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
    public class LoginDialog : ZalmeliaBaseForm
    {
        private IZalmeliaControl _zalmeliaControl;
        private bool _allowKeyImport = true;

        private Label labelDescription;
        private LoginControl loginControl;
        private CheckBox checkBoxRemember;
        private LinkLabel linkLabelImport;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="zalmeliaControl">May be null; passed on to LoginControl.</param>
        public LoginDialog(IZalmeliaControl zalmeliaControl)
        {
            _zalmeliaControl = zalmeliaControl;
            InitializeComponent();
            loginControl.ZalmeliaControl = _zalmeliaControl;
        }

        /// <summary>
        /// Whether the link to import keys from a file is offered (default true).
        /// </summary>
        public bool AllowKeyImport
        {
            get { return _allowKeyImport; }
            set { _allowKeyImport = value; }
        }

        private void LoginDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            linkLabelImport.Visible = _allowKeyImport;
            checkBoxRemember.Checked = UserSettings.Settings.SaveLogin;
            loginControl.Focus();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            buttonOK.Enabled = false;
            buttonCancel.Enabled = false;
            Application.DoEvents();
            bool loggedIn = false;
            try
            {
                loggedIn = loginControl.Login(checkBoxRemember.Checked);
            }
            finally
            {
                buttonOK.Enabled = true;
                buttonCancel.Enabled = true;
                Cursor = Cursors.Default;
            }

            if (loggedIn)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void linkLabelImport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (KeyImportDialog dlg = new KeyImportDialog(_zalmeliaControl))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK && UserSettings.Settings.ZalmeliaSecrets != null)
                {
                    // Imported keys stand in for the sign-in, as on the setup login page.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.LoginDialog);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.loginControl = new LoginControl();
            this.checkBoxRemember = new CheckBox();
            this.linkLabelImport = new LinkLabel();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(521, 32);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Sign in with the email address and password of your Zalmelia account.";
            // 
            // loginControl
            // 
            this.loginControl.Location = new Point(12, 48);
            this.loginControl.Size = new Size(521, 70);
            this.loginControl.Name = "loginControl";
            this.loginControl.ShowNewAccount = false;
            this.loginControl.TabIndex = 0;
            // 
            // checkBoxRemember
            // 
            this.checkBoxRemember.Location = new Point(12, 124);
            this.checkBoxRemember.Size = new Size(300, 20);
            this.checkBoxRemember.Name = "checkBoxRemember";
            this.checkBoxRemember.Text = "Remember my sign-in details";
            this.checkBoxRemember.TabIndex = 1;
            // 
            // linkLabelImport
            // 
            this.linkLabelImport.Location = new Point(12, 150);
            this.linkLabelImport.Size = new Size(300, 18);
            this.linkLabelImport.Name = "linkLabelImport";
            this.linkLabelImport.Text = "Import keys from another computer...";
            this.linkLabelImport.TabIndex = 2;
            this.linkLabelImport.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelImport_LinkClicked);
            // 
            // linkLabelOnlineHelp
            // 
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 190);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 5;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(377, 186);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "Sign In";
            this.buttonOK.TabIndex = 3;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(458, 186);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // LoginDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(545, 221);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.loginControl);
            this.Controls.Add(this.checkBoxRemember);
            this.Controls.Add(this.linkLabelImport);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sign In";
            this.TitleStem = "Sign In";
            this.Load += new EventHandler(this.LoginDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
