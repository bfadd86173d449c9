/*
 * Final wizard page, where the user confirms the purge and picks the partners to inform. Next
 * stays disabled until the confirmation box is ticked, and every activation unticks it. The
 * partner list is rebuilt unticked on each activation, and the shared PurgePartners setting is
 * emptied at the same time. ItemCheck then keeps PurgePartners in step with the ticks, so it holds
 * only the choices made during the latest visit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    public partial class PWPurgePage : ZalmeliaBaseWizardPage
    {        
        #region Construction and Destruction

        public PWPurgePage()
        {
            InitializeComponent();

            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;
            this.checkBoxConfirmPurge.Font = UserSettings.Settings.FontNormalBold;
        }

        #endregion

        #region Overridden Methods

        public override void PageActivated()
        {
            // Forces the user to confirm again on every visit.
            checkBoxConfirmPurge.Checked = false;

            // Called directly because setting Checked to a value it already has raises no
            // CheckedChanged.
            UpdatePageState();

            UpdatePartnerList();
        }

        #endregion

        private void UpdatePartnerList()
        {
            this.checkedListBoxPartners.Items.Clear();
            bool enableList = false;

            // Empty the list
            UserSettings.Settings.PurgePartners.Clear();

            // When this check fails, no partners are listed and the list and its label are
            // disabled.
            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetPartners(
                    LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                foreach (BackupPartner partner in partners)
                {
                    // Check this partners send permissions are OK with us
                    if ((partner.SendPermission == CommsPermission.Allow) &&
                        (partner.ZalmeliaMajorVer >= 2))  // Only partners that are on V2 or greater will know ACK this message
                    {
                        // The partner object itself is stored so that ItemCheck can cast it back.
                        // The list is Sorted, so positions follow display order and not the order
                        // of partners.
                        this.checkedListBoxPartners.Items.Add(partner, false);

                        // Switch the list on
                        enableList = true;
                    }
                }
            }

            // The list is enabled only if at least one partner passed the filter.
            if (enableList)
            {
                this.labelPartners.Enabled = true;
                this.checkedListBoxPartners.Enabled = true;
            }
            else
            {
                this.labelPartners.Enabled = false;
                this.checkedListBoxPartners.Enabled = false;
            }
        }


        private void UpdatePageState()
        {
            if (this.checkBoxConfirmPurge.Checked == true)
            {
                // A ticked box sets ButtonStates to None. An unticked one disables Next.
                this.ButtonStates = WizardButtonStates.None;
            }
            else
            {
                this.ButtonStates = WizardButtonStates.NextDisabled;
            }
        }

        private void checkBoxConfirmPurge_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePageState();

            this.ActiveControl = checkBoxConfirmPurge;
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so the new state is read from
        /// e.NewValue. The Contains checks keep each partner ID in PurgePartners at most once.
        /// </summary>
        private void checkedListBoxPartners_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            BackupPartner partner = checkedListBoxPartners.Items[e.Index] as BackupPartner;

            // Anything that is not a BackupPartner is ignored.
            if (partner != null)
            {
                if (e.NewValue == CheckState.Checked)
                {
                    if (!UserSettings.Settings.PurgePartners.Contains(partner.Id))
                    {
                        UserSettings.Settings.PurgePartners.Add(partner.Id);
                    }
                }
                else
                {
                    if (UserSettings.Settings.PurgePartners.Contains(partner.Id))
                    {
                        UserSettings.Settings.PurgePartners.Remove(partner.Id);
                    }
                }
            }
        }

    }
}
