using System;
using System.Runtime.InteropServices;
using StructureUtilsDotNet;

namespace ZalmeliaJet
{
    /// <summary>
    /// Native form of one backed-up file version, as BackupIndex hands it to the index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FileRecordUM
    {
        public const int MaxHashSize = 8;
        public const int MaxBkupFileHashSize = 20;
        public const int MaxBuddies = 16;

        public uint StructVersion;
        public std.wstring SrcFilename;
        public std.wstring SrcFilePath;
        public std.wstring ParentFolder;
        public std.wstring SubFolder;
        public fixed byte FilenameHash[MaxHashSize];
        public fixed byte FolderHash[MaxHashSize];
        public fixed byte ParentHash[MaxHashSize];
        public fixed uint BuddyList[MaxBuddies];
        public ushort* FileSetIdentifier;
        public uint BkupAttributes;
        public uint FileAttributes;
        public uint BkupFileHashSize;
        public fixed byte BkupFileHash[MaxBkupFileHashSize];
        public uint OriginalFileHashSize;
        public fixed byte OriginalFileHash[MaxBkupFileHashSize];
        public uint NumFileSets;
        public uint Reserved;
        public uint FileConflictNum;
        public uint FolderConflictNum;
        public uint NumBuddies;
        public uint Version;
        public long CreationTime;
        public long LastWriteTime;
        public long OriginalFileSize;
        public long BackupFileSize;
        public long FullBackupFileSize;
        public long LastRecordWriteTime;
        public long BkupTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct FolderRecordUM
    {
        public fixed byte SubfolderHash[FileRecordUM.MaxHashSize];
        public uint SubfolderHashConflict;
        public std.wstring SubfolderName;
        public fixed byte ParentHash[FileRecordUM.MaxHashSize];
        public std.wstring ParentName;
        public uint FileCount;
        public uint VersionCount;
        public uint DeletedFileCount;
        public uint RemovedFileCount;
        public uint NumFileSets;
        public uint DirAttributes;
        public ushort* FileSetIdentifier;
        public long CreationTime;
        public long LastWriteTime;
        public long LastRecordWriteTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HeaderRecordUM
    {
        public std.wstring Signature;
        public uint MajorStructVersion;
        public uint MinorStructVersion;
        public uint MajorWindowsVersion;
        public uint MinorWindowsVersion;
        public long CreationTime;
        public uint NumFolders;
        public uint NumFiles;
        public std.wstring Username;
        public std.wstring BackupSetName;
        public uint BackupType;
        public bool IsEnabled;
        public bool HasBuddies;
        public bool HasActiveBuddies;
        public char HintDriveLetter;
        public std.wstring VolumeLabel;
        public std.wstring VolumeSerialNumber;
        public uint VolumeAttributes;
        public uint DatabaseVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RegistryRecordUM
    {
        public byte* Data;
        public uint ID;
        public uint Type;
        public uint SubType;
        public uint Attributes;
        public long LastRecordWriteTime;
        public uint DataSize;
    }

    /// <summary>
    /// The native index handle. Its first byte is the abort flag that BackupIndex.AbortCurrentOperation
    /// sets and that long operations poll; Store holds the handle of the open index file's records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct JetIndex
    {
        public byte Abort;
        public IntPtr Store;
    }
}
