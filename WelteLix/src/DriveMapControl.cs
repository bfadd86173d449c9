/*
 * Shows one backup index's drive next to a drop-down list of candidate restore drives, which the
 * user picks from to map the index to a local drive letter. Initialize validates the input, fills
 * the list and stores the index serial; it must run before SetDriveMapping, which searches that
 * list. Changing the selection updates `_mappedDrive` and raises DriveMappingChanged with the
 * serial and the letter, which DriveMapUpdateDialog uses to store the mapping. Each item is drawn
 * by hand as an icon followed by a description.
 */
namespace WelteLix
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Windows.Forms;

    using CyveNix;

    // This component cooperates with DriveMapUpdateDialog.
    // A list of candidate mappings is passed in via Initialize which must
    // be called first.  Then the control contains a combo box of possibilities
    // which will include the new mapping.
    // SetDriveMapping should be used to set the initial mapping if there was
    // pre-existing information known.
    // On changing the drive selection this component automatically triggers the
    // DriveMappingChanged event requiring the parent panel to respond to it.
    public partial class DriveMapControl : UserControl
    {
        // Assigned to _mappedDrive to indicate that there is neither a mapping nor a candidate
        private const Char BadMappedDrive = (Char)36; // 36 = $

        // Currently assigned drive mapping
        private Char _mappedDrive;

        // Identifies the backup index we are providing restore drive info for
        private string _indexSerial;

        #region Events

        /// <summary>
        /// Hidden from the designer's property grid; handlers are attached in code.
        /// </summary>
        [Browsable(false)]
        public event DriveMappingChangedEventHandler DriveMappingChanged;

        #endregion

        public DriveMapControl()
        {
            InitializeComponent();
            labelBackupDrive.Font = UserSettings.Settings.FontNormalBold;
            labelRestoreDrive.Font = UserSettings.Settings.FontNormalBold;
            // Starts at the sentinel until either SetDriveMapping or a selection supplies a
            // letter.
            _mappedDrive = BadMappedDrive;
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void Initialize(string backupSerial,
                               Icon backupIcon32x32,
                               string backupName,
                               System.Collections.Generic.List<DriveMapControlCandidate> restoreCandidates)
        {
            if (backupSerial == null)
            {
                throw new ArgumentNullException("backupSerial");
            }
            // The serial must be exactly 8 characters; any other length throws before any control
            // is changed.
            if (backupSerial.Length != 8)
            {
                throw new ArgumentException("backupSerial parameter must be " + 8.ToString(CultureInfo.InvariantCulture) + " characters long", "backupSerial");
            }
            if (backupIcon32x32 == null)
            {
                throw new ArgumentNullException("backupIcon32x32");
            }
            if (backupName == null)
            {
                throw new ArgumentNullException("backupName");
            }
            if (restoreCandidates == null)
            {
                throw new ArgumentNullException("restoreCandidates");
            }
            if (restoreCandidates.Count == 0)
            {
                throw new ArgumentException("restoreCandidates must contain at least one candidate", "restoreCandidates");
            }

            // Items are replaced, not appended, so calling Initialize again does not duplicate
            // entries. No item is selected afterwards.
            comboRestoreDrive.Items.Clear();
            comboRestoreDrive.BeginUpdate();
            foreach (DriveMapControlCandidate candidate in restoreCandidates)
            {
                comboRestoreDrive.Items.Add(candidate);
            }
            comboRestoreDrive.EndUpdate();

            // The icon is converted to a bitmap because a PictureBox shows an Image.
            pictureBoxBackupDrive.Image = backupIcon32x32.ToBitmap();
            labelBackupDriveName.Text = backupName;

            _indexSerial = backupSerial;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void SetDriveMapping(Char drive)
        {
            // Only ASCII letters are accepted. The match below is case-sensitive, so 'c' does not
            // select a candidate whose letter is 'C'.
            if (((drive < 'a') || (drive > 'z')) && ((drive < 'A') || (drive > 'Z')))
            {
                throw new ArgumentException("drive parameter must be between a-z or A-Z", "drive");
            }

            // The letter is stored even when no candidate matches, which covers mappings to drives
            // that are not in the list.
            _mappedDrive = drive;

            // Scan combo list looking for match
            DriveMapControlCandidate found = null;
            foreach (DriveMapControlCandidate candidate in comboRestoreDrive.Items)
            {
                if (candidate.DriveLetter == drive)
                {
                    found = candidate;
                    break;
                }
            }
            // A null value clears the selection. A change of selection raises
            // SelectedIndexChanged, so handlers that are already attached are notified.
            comboRestoreDrive.SelectedItem = found;
        }

        private void DriveMapControl_Load(object sender, EventArgs e)
        {
            pictureBoxMapIcon.Image = Properties.Resources.drivemap;
        }

        private void comboRestoreDrive_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when the closed list has no item to paint, and that case draws nothing.
            if (e.Index > -1)
            {
                DriveMapControlCandidate candidate = (DriveMapControlCandidate)comboRestoreDrive.Items[e.Index];
                if (candidate != null)
                {
                    e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    e.DrawBackground();

                    Rectangle textRect = e.Bounds;
                    e.Graphics.DrawImage(candidate.DriveIcon, e.Bounds.X + 4, e.Bounds.Y + 2);
                    // The text starts after the icon plus 8 pixels of padding. For a 32-pixel
                    // icon, the text begins 40 pixels in and its width shrinks by 40.
                    int iconWidth = candidate.DriveIcon.Width + 8;
                    textRect.X += iconWidth;
                    textRect.Width -= iconWidth;

                    using (Brush textBrush = new SolidBrush(e.ForeColor))
                    {
                        StringFormat textFormat = new StringFormat(StringFormatFlags.NoWrap);
                        textFormat.LineAlignment = StringAlignment.Center;
                        textFormat.Trimming = StringTrimming.EllipsisCharacter;
                        e.Graphics.DrawString(candidate.DriveDescription, e.Font, textBrush, textRect, textFormat);
                    }

                    e.DrawFocusRectangle();
                }
            }
        }

        private void comboRestoreDrive_SelectedIndexChanged(object sender, EventArgs e)
        {
            DriveMapControlCandidate candidate = (DriveMapControlCandidate)comboRestoreDrive.SelectedItem;
            // A cleared selection gives null, which leaves `_mappedDrive` unchanged and raises no
            // event.
            if (candidate != null)
            {
                _mappedDrive = candidate.DriveLetter;

                if (DriveMappingChanged != null)
                {
                    // Notify parent of change to drive mapping
                    DriveMappingChanged(this, new DriveMappingChangedEventArgs(_indexSerial, _mappedDrive));
                }
            }
        }
    }
}
