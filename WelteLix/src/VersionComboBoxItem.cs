/*
 * Wraps each file version record as a combo box item and fills a combo box with them.
 * AddToComboBoxFromFileInfos clears the box, wraps each record, sorts the items newest version
 * first by CompareTo and selects one of them. ToString supplies the text the combo box displays.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Ordered by Version, descending.
    /// </summary>
    class VersionComboBoxItem : IComparable
    {
        private ZalmeliaSetSelectFileInfo _versionInfo;
        private bool _isMostRecent;

        public VersionComboBoxItem(ZalmeliaSetSelectFileInfo versionInfo)
        {
            _versionInfo = versionInfo;
            // Copied once here; replacing VersionInfo later leaves this flag unchanged.
            _isMostRecent = versionInfo.MostRecentVersion;
        }

        public static void AddToComboBoxFromFileInfos(ComboBox comboBox, ZalmeliaSetSelectFileInfo[] files, uint selectedVersion)
        {
            // The box is cleared even when files is null, leaving it empty.
            comboBox.Items.Clear();
            if (files != null)
            {
                comboBox.BeginUpdate();
                ArrayList items = new ArrayList();
                VersionComboBoxItem itemToSelect = null;
                VersionComboBoxItem newItem;
                foreach (ZalmeliaSetSelectFileInfo info in files)
                {
                    newItem = new VersionComboBoxItem(info);
                    items.Add(newItem);
                    // Zero selects the highest version; any other value selects the item with that
                    // version, the last one if several match. For versions 3, 7 and 5 with zero, 7
                    // is selected; with 4, nothing is selected.
                    if (selectedVersion == 0)
                    {
                        if (itemToSelect == null)
                        {
                            itemToSelect = newItem;
                        }
                        else if (itemToSelect.Version < newItem.Version)
                        {
                            itemToSelect = newItem;
                        }
                    }
                    else if (newItem.Version == selectedVersion)
                    {
                        itemToSelect = newItem;
                    }
                }
                // Uses CompareTo, so versions 3, 7, 5 are listed as 7, 5, 3.
                items.Sort();
                comboBox.Items.AddRange(items.ToArray());
                if (itemToSelect != null)
                {
                    comboBox.SelectedItem = itemToSelect;
                }
                comboBox.EndUpdate();
            }
        }

        override public string ToString()
        {
            // Displays version and short date-time, as "7 (" followed by the formatted
            // LastModified and ")".
            return Version.ToString(CultureInfo.CurrentCulture) + " (" + _versionInfo.LastModified.ToString("g", CultureInfo.CurrentCulture) + ")";
        }

        public uint Version
        {
            get
            {
                return _versionInfo.Version;
            }
        }

        public DateTime Date
        {
            get
            {
                return _versionInfo.LastModified;
            }
        }

        public ZalmeliaSetSelectFileInfo VersionInfo
        {
            get
            {
                return _versionInfo;
            }
            set
            {
                _versionInfo = value;
            }
        }

        public bool IsMostRecent
        {
            get
            {
                return _isMostRecent;
            }
            set
            {
                _isMostRecent = value;
            }
        }

        #region IComparable Members
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int CompareTo(object obj)
        {
            int ret = 0;
            try
            {
                VersionComboBoxItem item = (VersionComboBoxItem)obj;
                // Negating the comparison gives descending order: this version 3 against 7 gives
                // -(-1) = 1, so 3 sorts after 7.
                ret = -_versionInfo.Version.CompareTo(item.VersionInfo.Version);
            }
            catch (Exception ex)
            {
                // A null or non-item argument throws here, is logged, and compares as equal with
                // 0.
                DiagHelper.LogException(DiagSeverity.Warning, "CompareTo failed", ex);
            }
            return ret;
        }

        #endregion
    }
}
