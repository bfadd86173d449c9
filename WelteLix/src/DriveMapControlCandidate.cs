using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using CyveNix;


namespace WelteLix
{
    /// <summary>
    /// Holds one choice offered when assigning a drive letter: its icon, description and letter,
    /// all fixed at construction.
    /// </summary>
    public class DriveMapControlCandidate
    {
        private Bitmap _driveIcon;
        private string _driveDescription;
        private char _driveLetter;

        #region Class constructor
        /// <summary>
        /// Initialize a new instance of context data class
        /// with the specified settings.
        /// </summary>
        /// <param name="driveIcon">the drive icon to set</param>
        /// <param name="driveDescription">The drive description to set</param>
        /// <param name="driveLetter">the drive letter to set</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public DriveMapControlCandidate(Icon driveIcon, string driveDescription, char driveLetter)
        {

            // Null checks run before any conversion, so a bad argument never leaves a half-built
            // object.
            if (driveIcon == null)
            {
                throw new ArgumentNullException("driveIcon");
            }

            if (driveDescription == null)
            {
                throw new ArgumentNullException("driveDescription");
            }

            // Accepts only ASCII letters in either case; the case is kept as passed, so 'e' and
            // 'E' stay distinct values. Digits, symbols and accented letters are rejected.
            if ((driveLetter < 'a' || driveLetter > 'z') && (driveLetter < 'A' || driveLetter > 'Z'))
            {
                throw new ArgumentException("restoreDrive parameter must be between a-z or A-Z", "driveLetter");
            }

           // The icon is converted to a bitmap once here so the property hands back a
           // ready-to-draw image; the caller keeps ownership of the original icon.
           _driveIcon = driveIcon.ToBitmap();
           _driveDescription = driveDescription;
           _driveLetter = driveLetter;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the icon
        /// </summary>
        public Bitmap DriveIcon
        {
            get {return this._driveIcon;}
        }

        /// <summary>
        /// Gets the description
        /// </summary>
        public string DriveDescription
        {
            get { return this._driveDescription; }
        }

        /// <summary>
        /// Gets the drive letter
        /// </summary>
        public char DriveLetter
        {
            get { return this._driveLetter; }
        }
        #endregion
    }
}
