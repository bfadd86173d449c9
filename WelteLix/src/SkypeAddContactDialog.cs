using System;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Adds a backup partner: the user picks one of the Skype contacts in SkypeContactPicker (which
    /// can also add a contact to Skype), and OK sends the invitation. Closes with OK once the
    /// partner was added.
    /// </summary>
    public class SkypeAddContactDialog : ZalmeliaBaseForm
    {
        private IZalmeliaControl _zalmeliaControl;

        private Label labelDescription;
        private SkypeContactPicker skypeContactPicker;
        private LinkLabel linkLabelOnlineHelp;
        private Button buttonOK;
        private Button buttonCancel;

        public SkypeAddContactDialog(IZalmeliaControl zalmeliaControl)
        {
            _zalmeliaControl = zalmeliaControl;
            InitializeComponent();
            skypeContactPicker.ZalmeliaControl = _zalmeliaControl;
        }

        private void SkypeAddContactDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;
            skypeContactPicker.RefreshContactList();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            buttonOK.Enabled = false;
            Application.DoEvents();
            bool added;
            try
            {
                added = skypeContactPicker.InviteSelectedContact();
            }
            finally
            {
                buttonOK.Enabled = true;
                Cursor = Cursors.Default;
            }
            if (added)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.SkypeAddContactDialog);
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.skypeContactPicker = new SkypeContactPicker();
            this.linkLabelOnlineHelp = new LinkLabel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelDescription.Location = new Point(12, 12);
            this.labelDescription.Size = new Size(521, 32);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Text = "Choose the Skype contact you want as a backup partner and how much space to share.";
            this.skypeContactPicker.BackColor = SystemColors.Window;
            this.skypeContactPicker.Location = new Point(12, 48);
            this.skypeContactPicker.MaximumSize = new Size(2000, 161);
            this.skypeContactPicker.MinimumSize = new Size(200, 161);
            this.skypeContactPicker.Size = new Size(521, 161);
            this.skypeContactPicker.Name = "skypeContactPicker";
            this.skypeContactPicker.TabIndex = 0;
            this.linkLabelOnlineHelp.BackColor = Color.Transparent;
            this.linkLabelOnlineHelp.Location = new Point(12, 230);
            this.linkLabelOnlineHelp.Size = new Size(100, 18);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Text = "Online help";
            this.linkLabelOnlineHelp.TabIndex = 5;
            this.linkLabelOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            this.buttonOK.Location = new Point(377, 226);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "&Invite";
            this.buttonOK.TabIndex = 3;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(458, 226);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.CancelButton = this.buttonCancel;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonOK;
            this.ClientSize = new Size(545, 261);
            this.Controls.AddRange(new Control[] { this.labelDescription, this.skypeContactPicker,
                this.linkLabelOnlineHelp, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SkypeAddContactDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add a Partner";
            this.TitleStem = "Add a Partner";
            this.Load += new EventHandler(this.SkypeAddContactDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
