/*
 * Carries header values: a format signature and structure version, Windows version, creation time,
 * total folder and file counts, user and set names, backup type, enable and buddy flags, volume
 * label and serial number, a drive letter hint, volume attributes and a database version. The
 * constructor sets the signature, structure version 3.0 and placeholder text for four of the
 * strings. Every other field keeps its default of 0, false or the null character until it is set
 * through its property.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalvoRix
{
    [Serializable]
    public class HeaderRecord
    {
        /// <summary>
        /// Size limits kept as public mutable statics; the setters in this class store values
        /// without checking them against these limits.
        /// </summary>
        public static uint MaxUsernameSize = 30;
        public static uint MaxBackupSetNameSize = 30;
        public static uint MaxVolumeLabelSize = 33;
        public static uint MaxVolumeSerialNumberSize = 33;

        private string m_Signature;
        
        private uint m_MajorStructureVersion;
        private uint m_MinorStructureVersion;
        
        private uint m_MajorWindowsVersion;
        private uint m_MinorWindowsVersion;

        private long m_CreationTime;
        private uint m_NumFolders;      // Total folder count
        private uint m_NumFiles;        // Total file count
        private string m_Username;
        private string m_BackupSetName;
        private UInt32 m_BackupType;
        private bool m_IsEnabled;
        private bool m_HasBuddies;
        private bool m_HasActiveBuddies;
        private string m_VolumeLabel;
        private string m_VolumeSerialNumber;
        private char m_HintDriveLetter;   // Hint at drive letter to assign at this location
        private uint m_VolumeAttributes;
        private uint m_DatabaseVersion;

        /// <summary>
        /// CreationTime, the counts, the Windows version, BackupType, the flags, HintDriveLetter,
        /// VolumeAttributes and DatabaseVersion stay at zero or false. A fresh header therefore
        /// reads as structure version 3.0 with no folders and no files.
        /// </summary>
        public HeaderRecord()
        {
            m_Signature = "CKU";

            m_MajorStructureVersion = 3;
            m_MinorStructureVersion = 0;

            m_Username = "NOUSER";

            m_BackupSetName = "NONAME";

            m_VolumeLabel = "NOVOLLABEL";

            m_VolumeSerialNumber = "NOVOLSN";
        }

        public string Signature
        {
            get { return(m_Signature); }
            set { m_Signature = value; }
        }
        
        public uint MajorStructureVersion
        {
            get { return(m_MajorStructureVersion); }
            set { m_MajorStructureVersion = value; }
        }

        public uint MinorStructureVersion
        {
            get { return(m_MinorStructureVersion); }
            set { m_MinorStructureVersion = value; }
        }
        
        public uint MajorWindowsVersion
        {
            get { return(m_MajorWindowsVersion); }
            set { m_MajorWindowsVersion = value; }
        }
 
        public uint MinorWindowsVersion
        {
            get { return(m_MinorWindowsVersion); }
            set { m_MinorWindowsVersion = value; }
        }

        public long CreationTime
        {
            get { return(m_CreationTime); }
            set { m_CreationTime = value; }
        }

        public uint NumFolders
        {
            get { return(m_NumFolders); }
            set { m_NumFolders = value; }
        }

        public uint NumFiles
        {
            get { return(m_NumFiles); }
            set { m_NumFiles = value; }
        }

        public string Username
        {
            get { return(m_Username); }
            set { m_Username = value; }
        }

        public string BackupSetName
        {
            get { return(m_BackupSetName); }
            set { m_BackupSetName = value; }
        }

        public UInt32 BackupType
        {
            get { return(m_BackupType); }
            set { m_BackupType = value; }
        }

        /// <summary>
        /// The U1 attributes here and on the two buddy flags make each bool cross an interop
        /// boundary as a single byte; the managed value is stored unchanged.
        /// </summary>
        public bool IsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return(m_IsEnabled); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_IsEnabled = value; }
        }

        public bool HasBuddies
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return(m_HasBuddies); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_HasBuddies = value; }
        }

        public bool HasActiveBuddies
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return(m_HasActiveBuddies); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_HasActiveBuddies = value; }
        }

        public string VolumeLabel
        {
            get { return(m_VolumeLabel); }
            set { m_VolumeLabel = value; }
        }

        public string VolumeSerialNumber
        {
            get { return(m_VolumeSerialNumber); }
            set { m_VolumeSerialNumber = value; }
        }

        /// <summary>
        /// Marshalled as a two-byte unsigned value; it holds '\0' until set, because the
        /// constructor leaves it untouched.
        /// </summary>
        public char HintDriveLetter
        {
            [return: MarshalAs(UnmanagedType.U2)]
            get { return(m_HintDriveLetter); }
            [param: MarshalAs(UnmanagedType.U2)]
            set { m_HintDriveLetter = value; }
        }

        public uint VolumeAttributes
        {
            get { return(m_VolumeAttributes); }
            set { m_VolumeAttributes = value; }
        }

        public uint DatabaseVersion
        {
            get { return(m_DatabaseVersion); }
            set { m_DatabaseVersion = value; }
        }
    };
}
