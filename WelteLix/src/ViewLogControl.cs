/*
 * Shows one log, picked by SetLogType, in a virtual-mode ListView whose rows are built on demand
 * from the chosen LogManager rather than stored in the control. The Load handler adds the six
 * columns and the three severity icons, and CheckForErrorsAndConfig looks columns up by the keys
 * added there, so it relies on Load having run. SetLogType opens the previous log, ResetListView
 * sets the row count, and CloseLog closes the log again. The FailuresOnly flag is shared by the
 * row count and by each row lookup, so both see the same filtered set of entries.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// A control representing a Zalmelia log
    /// </summary>
    public partial class ViewLogControl : UserControl
    {
        /// <summary>
        /// Column widths in pixels; the version and error widths are also reused when
        /// CheckForErrorsAndConfig shows those columns again after hiding them.
        /// </summary>
        private const int ColumnStatusWidth = 60;
        private const int ColumnItemWidth = 200;
        private const int ColumnVersionWidth = 50;
        private const int ColumnTimeWidth = 120;
        private const int ColumnSizeWidth = 70;
        private const int ColumnErrorWidth = 300;

        /// <summary>
        /// Set only by SetLogType; until then the list and column methods leave the view unchanged.
        /// </summary>
        private LogManager _logManager;
        private ViewLogDialogType _logType;
        private string _sevOK;
        private string _sevWarning;
        private string _sevError;
        /// <summary>
        /// Positions in smallImageList, which must match the order in which Load adds the three
        /// icons.
        /// </summary>
        private int _sevOKIndex;
        private int _sevWarningIndex;
        private int _sevErrorIndex;
        /// <summary>
        /// Used both for the entry count in ResetListView and for the entry lookup in
        /// listView_RetrieveVirtualItem, so the indices the ListView asks for stay within the
        /// filtered count.
        /// </summary>
        private bool _failuresOnly;

        /// <summary>
        /// Initialization constructor.
        /// </summary>
		public ViewLogControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Show the relevant log readed
        /// </summary>
        /// <param name="logType">Log type</param>
        public void SetLogType(ViewLogDialogType logType)
        {
            // The partner id of -1 is read only by the RemoteBackupLog case; every other log type
            // ignores it.
            SetLogType(logType, -1);
        }

        /// <summary>
        /// Show the relevant log readed
        /// </summary>
        /// <param name="logType">Log type</param>
        /// <param name="partnerId">Partner log type details</param>
        public void SetLogType(ViewLogDialogType logType, int partnerId)
        {
            _logType = logType;

            // Find the right log file to open
            // Open the proper log
            switch (_logType)
            {
                // A log type not listed here leaves _logManager holding whatever it held before.
                case ViewLogDialogType.BackupLog:
                    _logManager = UserSettings.Settings.BackupLogManager;
                    break;
                case ViewLogDialogType.RestoreLog:
                    _logManager = UserSettings.Settings.RestoreLogManager;
                    break;
                case ViewLogDialogType.RemoteBackupLog:
                    // The partner id selects which remote task's log is shown.
                    _logManager = UserSettings.Settings.RemoteTaskManager.LogManager(partnerId);
                    break;
                case ViewLogDialogType.VerifyLog:
                    _logManager = UserSettings.Settings.VerifyLogManager;
                    break;
                case ViewLogDialogType.PurgeLog:
                    _logManager = UserSettings.Settings.PurgeLogManager;
                    break;
            }

            // Opens the previous log, which CloseLog closes again.
            _logManager.OpenPreviousLog();
        }

        /// <summary>
        /// Close the log
        /// </summary>
        public void CloseLog()
        {
            if (_logManager != null) _logManager.ClosePreviousLog();
        }

        /// <summary>
        /// Reset the list view to reflect the current status
        /// </summary>
        public void ResetListView()
        {
            // Retrieve List View
            if (_logManager != null)
            {
                // Scrolls back to the first row before the list size changes, so the view starts
                // at the top of the new list.
                if (listView.Items.Count > 0) listView.EnsureVisible(0);
                // In virtual mode the ListView then asks listView_RetrieveVirtualItem for indices
                // 0 to count-1 as rows come into view.
                listView.VirtualListSize = _logManager.GetLogEntries(FailuresOnly);
                // Repaints so rows already on screen are fetched again under the current filter.
                listView.Invalidate();
            }
        }

        /// <summary>
        /// Check the data and adjust the view on finding
        /// that there is no error or configuration data
        /// </summary>
        public bool CheckForErrorsAndConfig()
        {
            // Returns false only when a log is open and it has no failures; with no log the view
            // is left alone and the result is true.
            bool result = true;
            if (_logManager != null)
            {
                // Check whether version field is needed
                if (_logType != ViewLogDialogType.PurgeLog)
                {
                    // A width of 0 hides the version column for every log type except the purge
                    // log.
                    listView.Columns[Properties.Resources.ViewLogDialog_ColumnVersion].Width = 0;
                }
                else
                {
                    listView.Columns[Properties.Resources.ViewLogDialog_ColumnVersion].Width = ColumnVersionWidth;
                }

                // Check for failures
                if (_logManager.GetLogEntries(true) == 0)
                {
                    // Hide error columns
                    result = false;
                    listView.Columns[Properties.Resources.ViewLogDialog_ColumnError].Width = 0;

                    // Give the item column the remaining space
                    int rightSide = 0;
                    foreach (ColumnHeader col in listView.Columns)
                    {
                        if (col.Name != Properties.Resources.ViewLogDialog_ColumnItem)
                        {
                            rightSide += col.Width;
                        }
                    }
                    // The item column takes what is left: for example, with a client width of 800,
                    // other columns totalling 60+0+120+70+0 = 250, a 16-pixel icon and 6 columns,
                    // it gets 800-250-16-6 = 528.
                    listView.Columns[Properties.Resources.ViewLogDialog_ColumnItem].Width = listView.ClientRectangle.Width - rightSide - smallImageList.ImageSize.Width - listView.Columns.Count;
                }
                else
                {
                    result = true;
                    // Shows the error column again at its default width after an earlier call hid
                    // it.
                    listView.Columns[Properties.Resources.ViewLogDialog_ColumnError].Width = ColumnErrorWidth;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets or sets whether to show failures only
        /// </summary>
        public bool FailuresOnly
        {
            get { return _failuresOnly; }
            set
            {
                _failuresOnly = value;
                // Changing the filter recounts and redraws at once; with no log open,
                // ResetListView does nothing.
                ResetListView();
            }
        }

        #region Event Handlers

        private void ViewLogControl_Load(object sender, EventArgs e)
        {
            //
            // Check that we are not in the designer mode
            //
            if (this.DesignMode) return;

            //
            // Set localized strings
            //
            _sevOK = Properties.Resources.ViewLogDialog_SeverityOK;
            _sevWarning = Properties.Resources.ViewLogDialog_SeverityWarning;
            _sevError = Properties.Resources.ViewLogDialog_SeverityError;

            //
            // Set the columns
            //
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnStatus, Properties.Resources.ViewLogDialog_ColumnStatus, ColumnStatusWidth);
            // Each column uses the localized string as both key and header text, so later lookups
            // by the same resource string find it.
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnItem, Properties.Resources.ViewLogDialog_ColumnItem, ColumnItemWidth);
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnVersion, Properties.Resources.ViewLogDialog_ColumnVersion, ColumnVersionWidth);
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnTime, Properties.Resources.ViewLogDialog_ColumnTime, ColumnTimeWidth);
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnNameSize, Properties.Resources.ViewLogDialog_ColumnNameSize, ColumnSizeWidth);
            listView.Columns.Add(Properties.Resources.ViewLogDialog_ColumnError, Properties.Resources.ViewLogDialog_ColumnError, ColumnErrorWidth);
            // Size and version values are aligned right.
            listView.Columns[Properties.Resources.ViewLogDialog_ColumnNameSize].TextAlign = HorizontalAlignment.Right;
            listView.Columns[Properties.Resources.ViewLogDialog_ColumnVersion].TextAlign = HorizontalAlignment.Right;

            //
            // Add icons
            //
            smallImageList.Images.Add(global::WelteLix.Properties.Resources.information);
            // The indices follow the order of the Add calls: information 0, warning 1, error 2.
            _sevOKIndex = 0;
            smallImageList.Images.Add(global::WelteLix.Properties.Resources.warning);
            _sevWarningIndex = 1;
            smallImageList.Images.Add(global::WelteLix.Properties.Resources.error);
            _sevErrorIndex = 2;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Get the data needed
            ListViewItem item = new ListViewItem();
            // Starts as true so that both an entry the log manager cannot return and an exception
            // end up as a corrupt-entry row.
            bool isCorrupted = true;
            try
            {
                LogEntryType entryType;
                LogEntrySeverity severity;
                string name;
                string error;
                DateTime timestamp;
                long size;
                int version;
                // When FailuresOnly is set, e.ItemIndex counts within the failures only, the same
                // set that ResetListView counted.
                if (_logManager.GetLogEntry(e.ItemIndex, FailuresOnly, out entryType, out severity, out name, out error, out timestamp, out size, out version))
                {
                    // Image and text for severity
                    switch (severity)
                    {
                        // A severity not listed here leaves the item text empty and no image set;
                        // sub-items below are added in column order: item, version, time, size,
                        // error.
                        case LogEntrySeverity.OK:
                            item.Text = _sevOK;
                            item.ImageIndex = _sevOKIndex;
                            break;

                        case LogEntrySeverity.Warning:
                            item.Text = _sevWarning;
                            item.ImageIndex = _sevWarningIndex;
                            break;

                        case LogEntrySeverity.Error:
                            item.Text = _sevError;
                            item.ImageIndex = _sevErrorIndex;
                            break;
                    }

                    // Name
                    item.SubItems.Add(name);

                    // Version
                    if (version > 0)
                    {
                        // A version of 0 or below is shown as a blank cell.
                        item.SubItems.Add(version.ToString());
                    }
                    else
                    {
                        item.SubItems.Add(string.Empty);
                    }

                    // Time
                    item.SubItems.Add(timestamp.ToString("g", CultureInfo.CurrentCulture));

                    // Size
                    if (entryType == LogEntryType.File)
                    {
                        // Only file entries show a size; other entry types get a blank cell.
                        item.SubItems.Add(CyveNix.MiscHelper.GetSizeString(size, 0));
                    }
                    else
                    {
                        item.SubItems.Add(string.Empty);
                    }

                    // Error
                    if (error != null && error.Length > 0)
                    {
                        // A null or empty error gives a blank cell.
                        item.SubItems.Add(error);
                    }
                    else
                    {
                        item.SubItems.Add(string.Empty);
                    }

                    // Mark as normal entry
                    isCorrupted = false;
                }
            }
            catch (Exception ex)
            {
                isCorrupted = true;
                // The failure is logged with the item index, and the row is still shown, marked as
                // corrupt.
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "Failed to retrieve item {0}", e.ItemIndex), ex);
            }

            // Corrupted log entry
            if (isCorrupted)
            {
                // A corrupt row shows the error icon, an empty status, the message in the item
                // column and four blanks, so it still fills all six columns.
                item.ImageIndex = _sevErrorIndex;
                item.Text = "";
                item.SubItems.Add(Properties.Resources.ViewLogDialog_CorruptLogEntry);
                item.SubItems.Add("");
                item.SubItems.Add("");
                item.SubItems.Add("");
                item.SubItems.Add("");
            }

            // A row is supplied for each index requested, whether the entry was read or found
            // corrupt.
            e.Item = item;
        }
        #endregion
    }
}
