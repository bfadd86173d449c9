/*
 * A user control that lists drives in an owner-drawn drop-down so the user can pick a default
 * drive. RefreshDriveList rebuilds the list: a first entry carrying UserSettings.NoDefaultDrive
 * and an empty serial, then one entry per drive, with each drive's small icon cached under its
 * letter. It then selects an item, and the selection handler copies that item's letter and serial
 * into the fields the public properties return. Setting SelectedDriveLetter or calling
 * PickDriveWithMostFreeSpace triggers a rebuild; the latter sets a flag that lasts for that one
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using CyveNix;
using System.Drawing;
using System.Drawing.Drawing2D;
using ElvaTor;

namespace WelteLix
{
    public partial class DefaultDrivePicker : UserControl
    {
        /// <summary>
        /// Letter of the chosen drive, or UserSettings.NoDefaultDrive; written by the setter and by
        /// the selection handler.
        /// </summary>
        private char _selectedDriveLetter;
        private string _selectedSerial;
        /// <summary>
        /// When set, the next rebuild picks the removable drive with the most free space instead of
        /// matching _selectedDriveLetter; each rebuild clears it again.
        /// </summary>
        private bool _pickMaxFreeSpaceOnRefresh;

        public DefaultDrivePicker()
        {
            InitializeComponent();
            _selectedDriveLetter = UserSettings.NoDefaultDrive;
            _selectedSerial = string.Empty;
        }

        /// <summary>
        /// Among removable drives with equal free space, the one listed later wins, because the
        /// comparison uses &gt;=.
        /// </summary>
        public void PickDriveWithMostFreeSpace()
        {
            _pickMaxFreeSpaceOnRefresh = true;
            RefreshDriveList();
        }

        public char SelectedDriveLetter
        {
            get { return _selectedDriveLetter; }
            // The rebuild selects the entry with this letter, and the selection event then stores
            // that entry's letter and serial; if no drive matches, the first entry is selected
            // instead.
            set
            {
                _selectedDriveLetter = value;
                RefreshDriveList();
            }
        }

        public string SelectedSerial
        {
            get { return _selectedSerial; }
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RefreshDriveList()
        {
            // At design time nothing is enumerated and the list is left as it is.
            if (DesignMode)
            {
                return;
            }

            // Icons are cleared too, so they are fetched again on every refresh; BeginUpdate holds
            // off redrawing until EndUpdate.
            comboBoxDrive.Items.Clear();
            smallImageList.Images.Clear();
            comboBoxDrive.BeginUpdate();

            // Default selection, kept when no drive matches or no removable drive is found.
            DrivePickerComboItem pickItem = new DrivePickerComboItem(UserSettings.NoDefaultDrive, String.Empty, Properties.Resources.DefaultDrivePicker_LetZalmeliaChoose);
            comboBoxDrive.Items.Add(pickItem);

            // Starting at 0 with >= lets even a removable drive with zero free space be picked.
            long maxFreeSpace = 0;

            List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.AllDrives);
            foreach (ZalmeliaDriveInfo di in drives)
            {
                // A drive whose properties throw is logged and left out, while the remaining
                // drives are still listed.
                try
                {
                    // First character of the root path, so "C:\" gives 'C'.
                    char driveLetter = di.DriveInfo.RootDirectory.FullName[0];
                    string driveDisplayName = MiscHelper.GetDriveDisplayString(di.DriveInfo.RootDirectory.FullName,
                        di.DriveInfo.VolumeLabel, String.Empty, MiscHelper.LocalizedDriveType(di.DriveInfo.DriveType));
                    string driveFree = MiscHelper.GetSizeStringGB(di.DriveInfo.AvailableFreeSpace);

                    DrivePickerComboItem newItem =
                        new DrivePickerComboItem(driveLetter, di.Serial, String.Format(CultureInfo.CurrentCulture,
                                                                      Properties.Resources.DefaultDrivePicker_DriveDescription,
                                                                      driveDisplayName, driveFree));

                    comboBoxDrive.Items.Add(newItem);

                    if (_pickMaxFreeSpaceOnRefresh)
                    {
                        if (di.ZalmeliaDriveType == ZalmeliaDriveType.Removable && di.DriveInfo.AvailableFreeSpace >= maxFreeSpace)
                        {
                            maxFreeSpace = di.DriveInfo.AvailableFreeSpace;
                            pickItem = newItem;
                        }
                    }
                    else if (driveLetter == _selectedDriveLetter)
                    {
                        // auto-selecting will fire the selectedItemChanged event, which will set selectedDriveLetter etc.
                        pickItem = newItem;
                    }

                    // Icons are keyed by the letter as a string, the same key DrawItem uses; a
                    // drive with no icon is drawn as text only.
                    if (!smallImageList.Images.ContainsKey(driveLetter.ToString()))
                    {
                        // add the drive icon
                        Icon driveIcon = Win32Helper.GetSmallIcon(di.DriveInfo.RootDirectory.FullName);
                        if (driveIcon != null)
                        {
                            smallImageList.Images.Add(driveLetter.ToString(), driveIcon);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "RefreshDriveList Failed", ex);
                }
            }

            comboBoxDrive.EndUpdate();

            // Assigning after EndUpdate raises SelectedIndexChanged when the index changes, which
            // updates the letter and serial fields.
            comboBoxDrive.SelectedItem = pickItem;
            _pickMaxFreeSpaceOnRefresh = false;
        }

        private void linkLabelRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RefreshDriveList();
        }

        private void comboBoxDrive_SelectedIndexChanged(object sender, EventArgs e)
        {
            // No selection falls back to no default drive and an empty serial.
            if (comboBoxDrive.SelectedItem == null)
            {
                _selectedDriveLetter = UserSettings.NoDefaultDrive;
                _selectedSerial = string.Empty;
            }
            else
            {
                DrivePickerComboItem item = comboBoxDrive.SelectedItem as DrivePickerComboItem;
                _selectedDriveLetter = item.Letter;
                _selectedSerial = item.Serial;
            }
        }

        private void comboBoxDrive_DrawItem(object sender, DrawItemEventArgs e)
        {
            // owner-drawn so that the drive icon is shown along with the string

            if (e.Index > -1)
            {
                DrivePickerComboItem item = comboBoxDrive.Items[e.Index] as DrivePickerComboItem;
                if (item != null)
                {
                    e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

                    e.DrawBackground();
                    Rectangle r = e.Bounds;

                    // The first entry uses NoDefaultDrive and so is drawn without an icon.
                    if (item.Letter != UserSettings.NoDefaultDrive)
                    {
                        if (smallImageList.Images.ContainsKey(item.Letter.ToString()))
                        {
                            e.Graphics.DrawImage(smallImageList.Images[item.Letter.ToString()], e.Bounds.X + 1, e.Bounds.Y + 1);
                            // Text starts 4 px past the icon's right edge; with a 16 px icon the
                            // text rectangle moves 20 px right and shrinks by 20 px.
                            int newLeft = smallImageList.Images[item.Letter.ToString()].Width + 4;
                            r.X += newLeft;
                            r.Width -= newLeft;
                        }
                    }

                    using (SolidBrush brush = new SolidBrush(e.ForeColor))
                    {
                        // With no wrapping, a long description is cut with an ellipsis and centred
                        // vertically in the item.
                        StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
                        sf.LineAlignment = StringAlignment.Center;
                        sf.Trimming = StringTrimming.EllipsisCharacter;

                        e.Graphics.DrawString(item.ToString(), e.Font, brush, r, sf);
                    }

                    e.DrawFocusRectangle();
                }
            }
        }

        /// <summary>
        /// One list entry: drive letter, drive serial, and the display text that ToString returns,
        /// which both the list and DrawItem show.
        /// </summary>
        private class DrivePickerComboItem
        {
            private char _letter;
            private string _serial;
            private string _description;
            public DrivePickerComboItem(char letter, string serial, string description)
            {
                _letter = letter;
                _serial = serial;
                _description = description;
            }

            public override string ToString()
            {
                return _description;
            }

            public char Letter
            {
                get { return _letter; }
            }

            public string Serial
            {
                get { return _serial; }
            }
        }
    }
}
