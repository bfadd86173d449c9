/*
 * Welcome page of the purge wizard: two radio buttons choose the purge mode, which is kept in the
 * shared user setting PurgeIsDeleted, and moving on is gated by a preview dialog. PageActivated
 * checks the button that matches the setting, and the buttons' CheckedChanged handlers write the
 * choice back. AllowNextNavigation shows the preview only when no accepted preview matches the
 * current mode; otherwise it reuses the earlier outcome.
 */
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    public partial class PWWelcomePage : ZalmeliaBaseWizardPage
    {
        /// <summary>
        /// Mode of the last preview the user confirmed with OK; None forces a new preview on the
        /// next Next press.
        /// </summary>
        private LastPreview _lastPreview;
        /// <summary>
        /// Outcome reused when the preview is skipped; it starts false and is assigned only when a
        /// preview returns OK.
        /// </summary>
        private bool _lastAllowNext;

        private enum LastPreview
        {
            None,
            NotInSet,
            Deleted
        }

        #region Constructor

        public PWWelcomePage()
        {
            InitializeComponent();

            this.labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
        }

        #endregion

        #region public override void PageActivated()

        /// <summary>
        /// Setting Checked raises CheckedChanged, so UpdatePurgeMode writes the same mode back to
        /// the setting.
        /// </summary>
        public override void PageActivated()
        {
            if (CyveNix.UserSettings.Settings.PurgeIsDeleted)
            {
                this.radioButtonDeleted.Checked = true;
            }
            else
            {
                this.radioButtonNotIncluded.Checked = true;
            }
        }

        #endregion

        #region public override bool AllowNextNavigation()

        public override bool AllowNextNavigation()
        {
            bool allowNext = false;

            // All wizard buttons stay disabled while the modal dialog or message is open, and are
            // re-enabled before returning.
            this.ButtonStates = WizardButtonStates.NextDisabled | WizardButtonStates.BackDisabled | WizardButtonStates.CancelDisabled;

            bool mustPreview = false;
            // Example: the last accepted preview was NotInSet and the user has since picked the
            // deleted mode, so mustPreview is true; with the mode unchanged, no dialog is shown.
            switch (_lastPreview)
            {
                case LastPreview.None:
                    mustPreview = true;
                    break;
                case LastPreview.NotInSet:
                    if (CyveNix.UserSettings.Settings.PurgeIsDeleted)
                    {
                        mustPreview = true;
                    }
                   break;
                case LastPreview.Deleted:
                    if (!CyveNix.UserSettings.Settings.PurgeIsDeleted)
                    {
                        mustPreview = true;
                    }
                   break;
            }

            if (mustPreview)
            {
                var purgeWizard = this.Parent as PurgeWizard;
                // The preview is built from the hosting PurgeWizard's PurgeInfoDictionary.
                using (var purgePreviewDialog = new PurgePreviewDialog(purgeWizard.PurgeInfoDictionary))
                {
                    DialogResult result = purgePreviewDialog.ShowDialog(this);
                    if (result == DialogResult.OK)
                    {
                        allowNext = true;
                        _lastAllowNext = allowNext;
                        if (CyveNix.UserSettings.Settings.PurgeIsDeleted)
                        {
                            _lastPreview = LastPreview.Deleted;
                        }
                        else
                        {
                            _lastPreview = LastPreview.NotInSet;
                        }
                    }
                    else
                    {
                        // Cancelling clears the record, so the next press previews again;
                        // _lastAllowNext keeps its earlier value.
                        _lastPreview = LastPreview.None;
                    }
                }
            }
            else
            {
                // The mode is unchanged since the accepted preview, so its cached outcome decides
                // and no dialog is shown.
                allowNext = _lastAllowNext;

                if (!allowNext)
                {
                    ZalmeliaMessageBox.Show(this, Properties.Resources.PurgePreviewMBNoFiles_Title, Properties.Resources.PurgePreviewMBNoFiles_Message, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Information);
                }
            }

            this.ButtonStates = WizardButtonStates.None;

            return allowNext;
        }

        #endregion

        #region Auswählen des Purge-Modes mit RadioButton

        /// <summary>
        /// Only the Deleted button is read; any other state, including neither button checked,
        /// stores false.
        /// </summary>
        private void UpdatePurgeMode()
        {
            if (this.radioButtonDeleted.Checked)
            {
                CyveNix.UserSettings.Settings.PurgeIsDeleted = true;
            }
            else
            {
                CyveNix.UserSettings.Settings.PurgeIsDeleted = false;
            }
        }

        private void radioButtonNotIncluded_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdatePurgeMode();
        }

        private void radioButtonDeleted_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdatePurgeMode();
        }

        #endregion
    }
}
