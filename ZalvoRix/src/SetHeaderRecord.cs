/*
 * Holds the subset of HeaderRecord values covering the Windows version, user and set names, backup
 * type, flags, volume label and serial number, drive letter hint and volume attributes. It leaves
 * out the signature, structure versions, creation time, counts and database version. The
 * constructor that takes a HeaderRecord reads each value once, so later changes to either object
 * don't reach the other.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalvoRix
{
    /// <summary>
    /// Unlike HeaderRecord it carries no Serializable attribute, so runtime serialization that
    /// requires that attribute rejects this type.
    /// </summary>
    public class SetHeaderRecord
    {
        private uint m_MajorWindowsVersion;
        private uint m_MinorWindowsVersion;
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

        /// <summary>
        /// A null header throws on the first property read. Strings are copied by reference, and
        /// because .NET strings are immutable neither object can change the other's text.
        /// </summary>
        public SetHeaderRecord(HeaderRecord header)
        {
            m_MajorWindowsVersion = header.MajorWindowsVersion;
            m_MinorWindowsVersion = header.MinorWindowsVersion;
            m_Username = header.Username;
            m_BackupSetName = header.BackupSetName;
            m_BackupType = header.BackupType;
            m_IsEnabled = header.IsEnabled;
            m_HasBuddies = header.HasBuddies;
            m_HasActiveBuddies = header.HasActiveBuddies;
            m_VolumeLabel = header.VolumeLabel;
            m_VolumeSerialNumber = header.VolumeSerialNumber;
            m_HintDriveLetter = header.HintDriveLetter;
            m_VolumeAttributes = header.VolumeAttributes;
        }

        /// <summary>
        /// Leaves every field at its default, so the strings are null here rather than the
        /// placeholder text that HeaderRecord's constructor supplies.
        /// </summary>
        public SetHeaderRecord()
        {
            ;
        }

        public uint MajorWindowsVersion
        {
            get { return (m_MajorWindowsVersion); }
            set { m_MajorWindowsVersion = value; }
        }

        public uint MinorWindowsVersion
        {
            get { return (m_MinorWindowsVersion); }
            set { m_MinorWindowsVersion = value; }
        }

        public string Username
        {
            get { return (m_Username); }
            set { m_Username = value; }
        }

        public string BackupSetName
        {
            get { return (m_BackupSetName); }
            set { m_BackupSetName = value; }
        }

        public UInt32 BackupType
        {
            get { return (m_BackupType); }
            set { m_BackupType = value; }
        }

        /// <summary>
        /// Like HeaderRecord's properties, the bools cross an interop boundary as one byte each and
        /// HintDriveLetter as a two-byte unsigned value.
        /// </summary>
        public bool IsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_IsEnabled); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_IsEnabled = value; }
        }

        public bool HasBuddies
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_HasBuddies); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_HasBuddies = value; }
        }

        public bool HasActiveBuddies
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_HasActiveBuddies); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_HasActiveBuddies = value; }
        }

        public string VolumeLabel
        {
            get { return (m_VolumeLabel); }
            set { m_VolumeLabel = value; }
        }

        public string VolumeSerialNumber
        {
            get { return (m_VolumeSerialNumber); }
            set { m_VolumeSerialNumber = value; }
        }

        public char HintDriveLetter
        {
            [return: MarshalAs(UnmanagedType.U2)]
            get { return (m_HintDriveLetter); }
            [param: MarshalAs(UnmanagedType.U2)]
            set { m_HintDriveLetter = value; }
        }

        public uint VolumeAttributes
        {
            get { return (m_VolumeAttributes); }
            set { m_VolumeAttributes = value; }
        }
    }
}
