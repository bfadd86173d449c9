using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Media;

using CyveNix;
using ElvaTor;

using Microsoft.Win32;

namespace WelteLix
{
    public partial class InviteResponseDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Days until the invitation comes up again. Clicking Later at 09:00 sets the next response
        /// to 09:00 the following day, local time.
        /// </summary>
        private const int RemindAgainDays = 1;

        private BackupPartner _partner;

        /// <summary>
        /// Both buttons write the user's choice into this partner object, which the caller passed
        /// in.
        /// </summary>
        public InviteResponseDialog(BackupPartner partner)
        {
            InitializeComponent();
            _partner = partner;
        }

        /// <summary>
        /// Any choice other than accept or reject blocks the partner. Active status is requested
        /// only after an accepted response was sent. An exception is logged and counts as failure,
        /// with no message shown.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void buttonRespond_Click(object sender, EventArgs e)
        {
            // Stops a second click from sending another response while this one is in progress.
            buttonRespond.Enabled = false;
            buttonLater.Enabled = false;
            Cursor = Cursors.WaitCursor;
            bool success = false;
            bool isConnectFailed = false;

            try
            {
                //set up partner with prototype permissions based on chosen radio button
                if (radioButtonAccept.Checked) _partner.ReceivePermission = CommsPermission.Allow;
                else if (radioButtonReject.Checked) _partner.ReceivePermission = CommsPermission.Rejected;
                else _partner.ReceivePermission = CommsPermission.Blocked;

                //tell them how much space we want from them
                _partner.ReceiveQuotaGB = (long)numericUpDownPartnerQuota.Value;

                _partner.BackupTo = checkBoxSend.Checked;
                _partner.BackupFrom = checkBoxReceive.Checked;

                //attempt to send a response
                success = UserSettings.Settings.BackupPartnerManager.UpdatePartnerReceiveStatus(_partner.Id, out isConnectFailed);

                //on accepting, make them an active partner
                if (success && _partner.ReceivePermission == CommsPermission.Allow)
                    success = UserSettings.Settings.BackupPartnerManager.SetActivePartner(_partner.Id, out isConnectFailed);

                //if the response failed because of connection then show help and connection dialog
                if (isConnectFailed)
                {
                    using (InternetErrorDialog errorDialog = new InternetErrorDialog())
                        errorDialog.ShowDialog(this);
                }
                else if (!success)
                {
                    //some other failure - not handled above - show mesg box to inform user
                    ZalmeliaMessageBox.Show(this, Properties.Resources.MBInviteRespondFailed_Title,
                        Properties.Resources.MBInviteRespondFailed_Message,
                        ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "TryRespond Failed", ex);
                success = false;
            }

            // Also reached after a caught exception, so the buttons come back for another try.
            this.Cursor = Cursors.Default;
            buttonRespond.Enabled = true;
            buttonLater.Enabled = true;

            //if we're okay then go back to form that called us
            if (success)
            {
                // The designer gives this button no result, and OK is set only here, so callers
                // can read OK as a response that was sent.
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void buttonLater_Click(object sender, EventArgs e)
        {
            //tell them we've not made up our mind, but set up reminder
            _partner.ReceivePermission = CommsPermission.Unsure;
            _partner.NextResponse = DateTime.Now.AddDays(RemindAgainDays);

            // Nothing is sent to the partner from here. The deferral is kept only on the partner
            // object.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void InviteResponseDialog_Shown(object sender, EventArgs e)
        {
            SystemSounds.Question.Play();
        }

        private void InviteResponseDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;

            // Each resource format gets the partner's display name as its only argument.
            labelDescription.Text = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.InviteResponseDialog_Description, _partner.DisplayName);

            radioButtonAccept.Text = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.InviteResponseDialog_RadioAccept, _partner.DisplayName);
            radioButtonReject.Text = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.InviteResponseDialog_RadioReject, _partner.DisplayName);
            radioButtonBlock.Text = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.InviteResponseDialog_RadioBlock, _partner.DisplayName);

            //accept by default
            radioButtonAccept.Checked = true;

            //set quota range and default quota
            numericUpDownPartnerQuota.Minimum = BackupPartner.MinQuotaGB;
            // Minimum and Maximum are set before Value, because a value outside the range would
            // throw.
            numericUpDownPartnerQuota.Maximum = BackupPartner.MaxQuotaGB;
            numericUpDownPartnerQuota.Value = BackupPartner.DefaultQuotaGB;

            //tell user what quota they have at their end
            textBoxYourQuota.Text = MiscHelper.GetSizeStringGB(_partner.SendQuota);

            //set direction checkboxes
            checkBoxReceive.Checked = true;
            checkBoxSend.Checked = true;

            this.ActiveControl = buttonRespond;
        }

        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.Backup_Partners);
        }
    }
}
