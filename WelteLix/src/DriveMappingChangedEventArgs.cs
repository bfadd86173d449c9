/*
 * Carries a serial string and a drive letter as event data; both are set once in the constructor
 * and only exposed through read-only properties.
 */
using System;

namespace WelteLix
{
    public class DriveMappingChangedEventArgs : EventArgs
    {
        private string _serial;
        private char _drive;

        /// <summary>
        /// Constructor of the DriveMappingChangedEventArgs.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="drive"></param>
        public DriveMappingChangedEventArgs(string serial, char drive)
        {
                // Values are stored as given, with no null or range checks.
                _serial = serial;
                _drive = drive;
        }

        public string Serial
        {
            get { return _serial; }
        }

        public char Drive
        {
            get { return _drive; }
        }
    }
}
