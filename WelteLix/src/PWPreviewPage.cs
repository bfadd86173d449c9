/*
 * Shows, on a wizard page, what the purge will remove. One tab holds a log view set to the purge
 * log, and the other holds a list with the name, file count and size of each backup item. On the
 * first activation the page adds the list's three columns and keeps a reference to the parent
 * wizard's purge-information dictionary. On every activation it rebuilds the list from whatever
 * that dictionary holds at that moment and refreshes the log view. Closing the wizard closes the
 * log.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;


namespace WelteLix
{
    public partial class PWPreviewPage : ZalmeliaBaseWizardPage
    {
        // --------------------------------------------------------------------
        #region Constants

        const int ColumnNameSize = 200;
        /// <summary>
        /// Widths passed to ListView.Columns.Add, which takes them in pixels.
        /// </summary>
        const int ColumnFilesSize = 150;
        const int ColumnSizeSize = 150;

        #endregion

        // --------------------------------------------------------------------
        #region Member Variables

        bool _firstActivated;
        /// <summary>
        /// Keyed by backup item ID. This is the wizard's own instance, not a copy, and it stays
        /// null until the first PageActivated.
        /// </summary>
        Dictionary<ushort, PurgeItemInfo> _purgeInfoDictionary;

        #endregion

        // --------------------------------------------------------------------
        #region Construction and Destruction

        public PWPreviewPage()
        {
            InitializeComponent();

            this.labelTitle.Font = UserSettings.Settings.FontWizardHeadline;

            // Makes the first PageActivated run the one-time setup.
            _firstActivated = true;
        }

        #endregion

        // --------------------------------------------------------------------
        #region Overridden Methods

        public override void PageActivated()
        {
            // One time initialisation
            if (_firstActivated)
            {
                // Cleared before the setup so that later visits to this page don't add a second
                // set of columns.
                _firstActivated = false;

                ConfigureItemListView();

                // Local reference to purge information dictionary
                PurgeWizard wizard = this.Parent as PurgeWizard;
                // Only a reference is kept, so entries added to the wizard's dictionary after this
                // point still show on the next activation. This step expects the page's Parent to
                // be a PurgeWizard.
                _purgeInfoDictionary = wizard.PurgeInfoDictionary;
            }

            // Runs on every activation, not only the first, so the list always matches the
            // dictionary's current contents.
            PopulateItemListView();

            // Set up the ViewLogControl
            viewLogControl.SetLogType(ViewLogDialogType.PurgeLog);
            // The log type is set on every activation before the view is checked and reset.
            viewLogControl.CheckForErrorsAndConfig();
            viewLogControl.ResetListView();
        }

        public override void WizardClosing()
        {
            // Releases the log held by the view when the wizard closes.
            viewLogControl.CloseLog();
        }

        #endregion

        // --------------------------------------------------------------------
        #region Private Methods

        private void ConfigureItemListView()
        {
            // The column order must match the sub-item order in PopulateItemListView: name, then
            // files, then size. The two numeric columns are right-aligned.
            listViewItems.Columns.Add(Properties.Resources.PWPreviewPage_ColumnNameName,
                PWPreviewPage.ColumnNameSize, HorizontalAlignment.Left);

            listViewItems.Columns.Add(Properties.Resources.PWPreviewPage_ColumnFilesName,
                PWPreviewPage.ColumnFilesSize, HorizontalAlignment.Right);

            listViewItems.Columns.Add(Properties.Resources.PWPreviewPage_ColumnSizeName,
                PWPreviewPage.ColumnSizeSize, HorizontalAlignment.Right);
        }

        private void PopulateItemListView()
        {
            // Clear the list
            this.listViewItems.Items.Clear();
            // Icons are cleared together with the rows so that images from an earlier activation
            // don't build up.
            this.smallImageList.Images.Clear();
            // Suppresses redrawing until the EndUpdate after the loop.
            this.listViewItems.BeginUpdate();

            PurgeItemInfo info;
            BackupItem backupItem;
            ListViewItem listViewItem;
            // Dictionary order is not defined, but the list's Ascending sorting orders the rows by
            // item name.
            foreach (ushort id in _purgeInfoDictionary.Keys)
            {
                // Fetch the purge information for this ID
                info = _purgeInfoDictionary[id];

                // Fetch the backup item itself
                backupItem = UserSettings.Settings.BackupItemManager.GetBackupItem((uint) id);
                // An ID with no matching backup item gets no row. It is only logged as a warning.
                if (backupItem != null)
                {                    
                    listViewItem = new ListViewItem(backupItem.Name);
                    listViewItem.SubItems.Add(info.FileCount.ToString());
                    // The byte count is turned into display text by MiscHelper.GetSizeString.
                    listViewItem.SubItems.Add(MiscHelper.GetSizeString(info.ByteCount, 2));

                    // The icon is stored under the item's ID as an invariant string, so ID 12
                    // gives the key "12". ImageKey uses that key to pick the icon from
                    // SmallImageList.
                    this.smallImageList.Images.Add(backupItem.Id.ToString(CultureInfo.InvariantCulture), backupItem.SmallIcon);
                    listViewItem.ImageKey = backupItem.Id.ToString(CultureInfo.InvariantCulture);

                    this.listViewItems.Items.Add(listViewItem);
                }
                else
                {
                    DiagHelper.LogMessage(DiagSeverity.Warning, String.Format(
                        CultureInfo.InvariantCulture, "Failed to add purge information for " +
                        "backup item ID {0} - backup item does not exist", id));
                }
            }

            this.listViewItems.EndUpdate();
        }

        #endregion
    }
}
