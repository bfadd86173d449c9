/*
 * Plain records describing selectable directories, drives and files, each with a path, a display
 * name, a deleted flag and an array of ushort backup object ids. The three classes share no state.
 * Each can be sorted through IComparable by Name, using the culture-sensitive string comparison.
 * Files with equal names are then ordered by Version from highest to lowest. Arrays passed to
 * constructors or setters are stored by reference, so a caller that later changes the array also
 * changes the record.
 */
using System;

namespace WelteLix {
    /// <summary>
    /// Directory entry. Deleted and BackupObjectIds are only set explicitly through the
    /// five-argument constructor or the setters.
    /// </summary>
    public class ZalmeliaSetSelectDirectoryInfo : IComparable<ZalmeliaSetSelectDirectoryInfo> {
        private string _fullPath;
        private string _name;
        private DateTime _lastModified;
        private bool _deleted;
        private ushort[] _backupObjectIds;

        /// <summary>
        /// Produces a directory that is not deleted and has null BackupObjectIds, so code reading
        /// BackupObjectIds must allow for null.
        /// </summary>
        public ZalmeliaSetSelectDirectoryInfo(
            string fullPath, string name, DateTime lastModified) {
            this.FullPath = fullPath;
            this.Name = name;
            this.LastModified = lastModified;
            this.Deleted = false;
            this.BackupObjectIds = null;
        }

        public ZalmeliaSetSelectDirectoryInfo(
            string fullPath, string name, DateTime lastModified, bool deleted,
            ushort[] backupObjectIds) {
            this.FullPath = fullPath;
            this.Name = name;
            this.LastModified = lastModified;
            this.Deleted = deleted;
            this.BackupObjectIds = backupObjectIds;
        }

        public string FullPath {
            get { return _fullPath; }
            set { _fullPath = value; }
        }
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        public DateTime LastModified {
            get { return _lastModified; }
            set { _lastModified = value; }
        }
        public bool Deleted {
            get { return _deleted; }
            set { _deleted = value; }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public ushort[] BackupObjectIds {
            get { return _backupObjectIds; }
            set { _backupObjectIds = value; }
        }

        /// <summary>
        /// A null other yields -1, placing this record ahead of it. Otherwise the result is Name's
        /// culture-sensitive comparison, with 0 for equal names. This record's Name must be
        /// non-null or the call throws NullReferenceException.
        /// </summary>
        public int CompareTo(ZalmeliaSetSelectDirectoryInfo other) {
            if (other == null)
            {
                return -1;
            }
            return this.Name.CompareTo(other.Name);
        }
    }

    /// <summary>
    /// Drive entry. Serial and VolumeLabel are carried as strings and play no part in ordering.
    /// </summary>
    public class ZalmeliaSetSelectDriveInfo : IComparable<ZalmeliaSetSelectDriveInfo> {
        private string _fullPath;
        private string _name;
        private string _type; // for example: "NTFS"
        private bool _deleted;
        private string _serial;
        private string _volumeLabel;
        private ushort[] _backupObjectIds;

        /// <summary>
        /// Full constructor. The shorter overload below forwards here with deleted false and null
        /// backup ids.
        /// </summary>
        public ZalmeliaSetSelectDriveInfo(
            string fullPath, string name, string type, string serial,
            string volumeLabel, bool deleted, ushort[] backupObjectIds) {
            this.FullPath = fullPath;
            this.Name = name;
            this.Type = type;
            this.Serial = serial;
            this.VolumeLabel = volumeLabel;
            this.Deleted = deleted;
            this.BackupObjectIds = backupObjectIds;
        }

        /// <summary>
        /// Used when only the descriptive fields are known. The result is not deleted and has null
        /// BackupObjectIds.
        /// </summary>
        public ZalmeliaSetSelectDriveInfo(
            string fullPath, string name, string type, string serial,
            string volumeLabel)
            : this(fullPath, name, type, serial, volumeLabel, false, null) { }

        public string FullPath {
            get { return _fullPath; }
            set { _fullPath = value; }
        }
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        public string Type {
            get { return _type; }
            set { _type = value; }
        }
        public bool Deleted {
            get { return _deleted; }
            set { _deleted = value; }
        }
        public string Serial {
            get { return _serial; }
            set { _serial = value; }
        }
        public string VolumeLabel {
            get { return _volumeLabel; }
            set { _volumeLabel = value; }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public ushort[] BackupObjectIds {
            get { return _backupObjectIds; }
            set { _backupObjectIds = value; }
        }

        /// <summary>
        /// Same ordering rule as the directory record: null other gives -1, otherwise Name alone
        /// decides. Drives with equal names compare as 0 even if their Serial differs.
        /// </summary>
        public int CompareTo(ZalmeliaSetSelectDriveInfo other) {
            if (other == null) {
                return -1;
            }
            return this.Name.CompareTo(other.Name);
        }
    }

    /// <summary>
    /// File entry. Besides its descriptive fields it carries a version number, partner ids and a
    /// most-recent-version flag that the ordering in CompareTo partly relies on.
    /// </summary>
    public class ZalmeliaSetSelectFileInfo : IComparable<ZalmeliaSetSelectFileInfo> {
        private string _fullPath;
        private string _name;
        private string _type; // for example: ".txt"
        private long _length;
        private DateTime _lastModified;
        private uint _version;
        private bool _deleted;
        private ushort[] _backupObjectIds;
        private int[] _partners;
        /// <summary>
        /// No constructor sets this field, so it starts false until MostRecentVersion is assigned.
        /// </summary>
        private bool _mostRecentVersion;

        /// <summary>
        /// Empty path, name and type, length 0, version 0, and LastModified taken from the local
        /// clock at construction time.
        /// </summary>
        public ZalmeliaSetSelectFileInfo()
            : this(string.Empty, string.Empty, string.Empty, 0, DateTime.Now) { }

        /// <summary>
        /// Forwards with version 0, deleted false, and null BackupObjectIds and Partners.
        /// </summary>
        public ZalmeliaSetSelectFileInfo(
            string fullPath, string name, string type, long length, DateTime lastModified)
            : this(fullPath, name, type, length, lastModified, 0, false, null, null) { }

        public ZalmeliaSetSelectFileInfo(
            string fullPath, string name, string type, long length, DateTime lastModified,
            uint version, bool deleted, ushort[] backupObjectIds, int[] partners) {
            this.FullPath = fullPath;
            this.Name = name;
            this.Type = type;
            this.Length = length;
            this.LastModified = lastModified;
            this.Version = version;
            this.Deleted = deleted;
            this.BackupObjectIds = backupObjectIds;
            this.Partners = partners;
        }

        public string FullPath {
            get { return _fullPath; }
            set { _fullPath = value; }
        }
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        public string Type {
            get { return _type; }
            set { _type = value; }
        }
        public long Length {
            get { return _length; }
            set { _length = value; }
        }
        public DateTime LastModified {
            get { return _lastModified; }
            set { _lastModified = value; }
        }
        public uint Version {
            get { return _version; }
            set { _version = value; }
        }
        public bool Deleted {
            get { return _deleted; }
            set { _deleted = value; }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public ushort[] BackupObjectIds {
            get { return _backupObjectIds; }
            set { _backupObjectIds = value; }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public int[] Partners {
            get { return _partners; }
            set { _partners = value; }
        }
        public bool MostRecentVersion {
            get { return _mostRecentVersion; }
            set { _mostRecentVersion = value; }
        }

        /// <summary>
        /// Name decides first. Only equal names fall through to the version step. For example, two
        /// "a.txt" records with versions 3 and 5 give other.Version.CompareTo(this.Version), which
        /// is 5.CompareTo(3), or 1, when this is the version 3 record. So version 5 sorts ahead and
        /// the newest version comes first.
        /// </summary>
        public int CompareTo(ZalmeliaSetSelectFileInfo other) {
            if (other == null)
            {
                return -1;
            }
            int returnValue = this.Name.CompareTo(other.Name);
            if (returnValue == 0) {
                // The operands are swapped relative to the name comparison, which is what makes
                // versions descend rather than ascend.
                returnValue = other.Version.CompareTo(this.Version);
            }
            return returnValue;
        }
    }
}
