using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Imports encryption keys exported by KeyExportDialog (on this or another computer) and makes
    /// them the user's keys (UserSettings.ZalmeliaSecrets). Closes with OK once imported.
    /// </summary>
    public class KeyImportDialog : ZalmeliaBaseForm
    {
        private IZalmeliaControl _zalmeliaControl;

        private Label labelDescription;
        private Label labelFile;
        private TextBox textBoxFile;
        private Button buttonBrowse;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        /// <param name="zalmeliaControl">May be null. When set, no task runs while the keys change.</param>
        public KeyImportDialog(IZalmeliaControl zalmeliaControl)
        {
            _zalmeliaControl = zalmeliaControl;
            InitializeComponent();
        }

        private void KeyImportDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            buttonOK.Enabled = false;
        }

        private void textBoxFile_TextChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = textBoxFile.Text.Trim().Length > 0;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = Properties.Settings.Default.SecretsExportFilter;
                dlg.DefaultExt = Properties.Settings.Default.SecretsExportExtension;
                dlg.CheckFileExists = true;
                dlg.FileName = textBoxFile.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxFile.Text = dlg.FileName;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void buttonOK_Click(object sender, EventArgs e)
        {
            ZalmeliaSecrets secrets;
            try
            {
                // Throws when the file is missing or damaged, or the password does not match.
                secrets = new ZalmeliaSecrets(textBoxFile.Text.Trim(), textBoxPassword.Text);
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "KeyImportDialog: import failed", ex);
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeyImportDialog_MBImportOKTitle,
                    ex.Message,
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                return;
            }

            ZalmeliaSecrets oldSecrets = UserSettings.Settings.ZalmeliaSecrets;
            bool changed = oldSecrets != null && oldSecrets.CompareTo(secrets) != 0;

            if (changed && _zalmeliaControl != null)
            {
                // As LoginControl does for a changed account: no task may run while the keys change.
                _zalmeliaControl.PreventTasks();
                while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
                {
                    Application.DoEvents();
                }
            }

            UserSettings.Settings.ZalmeliaSecrets = secrets;
            UserSettings.Settings.Save(PersistItems.State);

            ZalmeliaMessageBox.Show(this, Properties.Resources.KeyImportDialog_MBImportOKTitle,
                Properties.Resources.KeyImportDialog_MBImportOKMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
            if (changed)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeysChangedRestartZalmeliaMB_Title,
                    Properties.Resources.KeysChangedRestartZalmeliaMB_Message, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
                if (_zalmeliaControl != null)
                {
                    _zalmeliaControl.AllowTasks();
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.KeyImportDialog);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.labelFile = new Label();
            this.textBoxFile = new TextBox();
            this.buttonBrowse = new Button();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(436, 45);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Choose the key file you exported and type the password you gave it.";
            this.labelFile.Location = new Point(12, 66);
            this.labelFile.Size = new Size(100, 18);
            this.labelFile.Name = "labelFile";
            this.labelFile.Text = "&File:";
            this.textBoxFile.Location = new Point(118, 63);
            this.textBoxFile.Size = new Size(249, 23);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.TabIndex = 0;
            this.textBoxFile.TextChanged += new EventHandler(this.textBoxFile_TextChanged);
            this.buttonBrowse.Location = new Point(373, 62);
            this.buttonBrowse.Size = new Size(75, 23);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Text = "B&rowse...";
            this.buttonBrowse.TabIndex = 1;
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            this.labelPassword.Location = new Point(12, 98);
            this.labelPassword.Size = new Size(100, 18);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Text = "&Password:";
            this.textBoxPassword.Location = new Point(118, 95);
            this.textBoxPassword.Size = new Size(249, 23);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.TabIndex = 2;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 143);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 5;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(292, 139);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Import";
            this.buttonOK.TabIndex = 3;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(373, 139);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(460, 174);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.labelFile, this.textBoxFile, this.buttonBrowse,
                this.labelPassword, this.textBoxPassword, this.linkLabelOnlineHelp, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyImportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Import Keys";
            this.TitleStem = "Import Keys";
            this.Load += new EventHandler(this.KeyImportDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
