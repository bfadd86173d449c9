using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Exports the user's encryption keys (UserSettings.ZalmeliaSecrets) to a file the user picks,
    /// protected by an optional password, so they can be imported on another computer.
    /// </summary>
    public class KeyExportDialog : ZalmeliaBaseForm
    {
        private IZalmeliaControl _zalmeliaControl;

        private Label labelDescription;
        private Label labelFile;
        private TextBox textBoxFile;
        private Button buttonBrowse;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelConfirm;
        private TextBox textBoxConfirm;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        public KeyExportDialog(IZalmeliaControl zalmeliaControl)
        {
            _zalmeliaControl = zalmeliaControl;
            InitializeComponent();
        }

        private void KeyExportDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            if (UserSettings.Settings.ZalmeliaSecrets == null)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeyExportDialog_MBNoSecretsTitle,
                    Properties.Resources.KeyExportDialog_MBNoSecretsMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            textBoxFile.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Zalmelia." + Properties.Settings.Default.SecretsExportExtension);
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            buttonOK.Enabled = textBoxFile.Text.Trim().Length > 0;
        }

        private void textBoxFile_TextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = Properties.Settings.Default.SecretsExportFilter;
                dlg.DefaultExt = Properties.Settings.Default.SecretsExportExtension;
                dlg.AddExtension = true;
                // The overwrite question is asked by Export, for a typed name as well.
                dlg.OverwritePrompt = false;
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
            if (textBoxPassword.Text != textBoxConfirm.Text)
            {
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeyExportDialog_MBPasswordErrorTitle,
                    Properties.Resources.KeyExportDialog_MBPasswordErrorMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                textBoxConfirm.Focus();
                return;
            }

            string fileName = textBoxFile.Text.Trim();
            if (File.Exists(fileName) &&
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeyExportDialog_OverwriteMBTitle,
                    Properties.Resources.KeyExportDialog_OverwriteMBMessage, ZalmeliaMessageBoxButtons.YesNo,
                    ZalmeliaMessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // An empty password writes the keys unencrypted.
                UserSettings.Settings.ZalmeliaSecrets.Save(fileName, textBoxPassword.Text.Length > 0 ? textBoxPassword.Text : null);
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "KeyExportDialog: export failed", ex);
                ZalmeliaMessageBox.Show(this, Properties.Resources.KeyExportDialog_MBExportOKTitle, ex.Message,
                    ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                return;
            }

            ZalmeliaMessageBox.Show(this, Properties.Resources.KeyExportDialog_MBExportOKTitle,
                Properties.Resources.KeyExportDialog_MBExportOKMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.KeyExportDialog);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.labelFile = new Label();
            this.textBoxFile = new TextBox();
            this.buttonBrowse = new Button();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.labelConfirm = new Label();
            this.textBoxConfirm = new TextBox();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(436, 45);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Save your encryption keys to a file. You need them to restore your files on another computer. Choose a password to protect the file.";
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
            this.labelConfirm.Location = new Point(12, 130);
            this.labelConfirm.Size = new Size(100, 18);
            this.labelConfirm.Name = "labelConfirm";
            this.labelConfirm.Text = "&Confirm:";
            this.textBoxConfirm.Location = new Point(118, 127);
            this.textBoxConfirm.Size = new Size(249, 23);
            this.textBoxConfirm.Name = "textBoxConfirm";
            this.textBoxConfirm.UseSystemPasswordChar = true;
            this.textBoxConfirm.TabIndex = 3;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 175);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 6;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(292, 171);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Export";
            this.buttonOK.TabIndex = 4;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(373, 171);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(460, 206);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.labelFile, this.textBoxFile, this.buttonBrowse,
                this.labelPassword, this.textBoxPassword, this.labelConfirm, this.textBoxConfirm, this.linkLabelOnlineHelp,
                this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyExportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Export Keys";
            this.TitleStem = "Export Keys";
            this.Load += new EventHandler(this.KeyExportDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
