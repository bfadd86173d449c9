using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Gets this computer ready to restore from a partner: signed in to the Zalmelia service (which
    /// also provides the keys), attached to Skype, and holding a fresh partner list. Each step
    /// that is not done yet is done in turn; the dialog closes with OK once all three are.
    /// </summary>
    public class RemoteRestoreInitializeDialog : ZalmeliaBaseForm
    {
        private Label labelDescription;
        private PictureBox pictureBoxLogin;
        private Label labelLogin;
        private PictureBox pictureBoxSkype;
        private Label labelSkype;
        private PictureBox pictureBoxPartners;
        private Label labelPartners;
        private Button buttonOK;
        private Button buttonCancel;

        public RemoteRestoreInitializeDialog()
        {
            InitializeComponent();
        }

        private void RemoteRestoreInitializeDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
        }

        private void RemoteRestoreInitializeDialog_Shown(object sender, EventArgs e)
        {
            RunSteps();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            RunSteps();
        }

        private static void SetState(PictureBox pictureBox, bool? done)
        {
            pictureBox.Image = done == null ? Properties.Resources.current : (done.Value ? Properties.Resources.completed : Properties.Resources.error);
        }

        /// <summary>
        /// Runs the steps in order and stops at the first that fails or is cancelled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RunSteps()
        {
            buttonOK.Enabled = false;
            try
            {
                SetState(pictureBoxLogin, null);
                if (!SignIn())
                {
                    SetState(pictureBoxLogin, false);
                    return;
                }
                SetState(pictureBoxLogin, true);

                SetState(pictureBoxSkype, null);
                if (!UserSettings.Settings.IsSkypeAPIAttached())
                {
                    try
                    {
                        using (SkypeConnectDialog dlg = new SkypeConnectDialog(UserSettings.Settings.Skype))
                        {
                            dlg.ShowDialog(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        DiagHelper.LogException(DiagSeverity.Error, "Failed to create SkypeConnectDialog (RemoteRestoreInitializeDialog)", ex);
                    }
                }
                if (!UserSettings.Settings.IsSkypeAPIAttached())
                {
                    SetState(pictureBoxSkype, false);
                    return;
                }
                SetState(pictureBoxSkype, true);

                SetState(pictureBoxPartners, null);
                Cursor = Cursors.WaitCursor;
                Application.DoEvents();
                CwsHelper.RunPeriodicTasks(true);
                Cursor = Cursors.Default;
                SetState(pictureBoxPartners, true);

                DialogResult = DialogResult.OK;
                Close();
            }
            finally
            {
                Cursor = Cursors.Default;
                buttonOK.Enabled = true;
            }
        }

        /// <summary>
        /// Signs in with the saved details, or asks for them. True once signed in with keys.
        /// </summary>
        private bool SignIn()
        {
            if (UserSettings.Settings.ZalmeliaWebServicesToken != null && UserSettings.Settings.ZalmeliaSecrets != null)
            {
                return true;
            }

            bool failedToCall = false;
            Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            bool loggedIn = UserSettings.Settings.Email != null && CwsHelper.Login(out failedToCall);
            Cursor = Cursors.Default;
            if (failedToCall)
            {
                using (InternetErrorDialog dlg = new InternetErrorDialog())
                {
                    dlg.ShowDialog(this);
                }
                return false;
            }
            if (!loggedIn || UserSettings.Settings.ZalmeliaSecrets == null)
            {
                using (LoginDialog dlg = new LoginDialog(null))
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return false;
                    }
                }
            }
            return UserSettings.Settings.ZalmeliaSecrets != null;
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.pictureBoxLogin = new PictureBox();
            this.labelLogin = new Label();
            this.pictureBoxSkype = new PictureBox();
            this.labelSkype = new Label();
            this.pictureBoxPartners = new PictureBox();
            this.labelPartners = new Label();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(396, 45);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "To restore files from a partner, Zalmelia needs to sign you in, connect to Skype and get your list of partners.";
            PictureBox[] boxes = { this.pictureBoxLogin, this.pictureBoxSkype, this.pictureBoxPartners };
            Label[] labels = { this.labelLogin, this.labelSkype, this.labelPartners };
            string[] texts = { "Sign in to Zalmelia", "Connect to Skype", "Get your list of partners" };
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Location = new Point(20, 66 + i * 26);
                boxes[i].Size = new Size(16, 16);
                boxes[i].SizeMode = PictureBoxSizeMode.Zoom;
                boxes[i].BackColor = Color.Transparent;
                boxes[i].TabStop = false;
                labels[i].Location = new Point(44, 66 + i * 26);
                labels[i].Size = new Size(364, 18);
                labels[i].Text = texts[i];
                this.Controls.Add(boxes[i]);
                this.Controls.Add(labels[i]);
            }
            this.pictureBoxLogin.Name = "pictureBoxLogin";
            this.pictureBoxSkype.Name = "pictureBoxSkype";
            this.pictureBoxPartners.Name = "pictureBoxPartners";
            this.labelLogin.Name = "labelLogin";
            this.labelSkype.Name = "labelSkype";
            this.labelPartners.Name = "labelPartners";
            this.buttonOK.Location = new Point(252, 152);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Retry";
            this.buttonOK.TabIndex = 0;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(333, 152);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(420, 187);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteRestoreInitializeDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Restore From a Partner";
            this.TitleStem = "Restore From a Partner";
            this.Load += new EventHandler(this.RemoteRestoreInitializeDialog_Load);
            this.Shown += new EventHandler(this.RemoteRestoreInitializeDialog_Shown);
            this.ResumeLayout(false);
        }
    }
}
