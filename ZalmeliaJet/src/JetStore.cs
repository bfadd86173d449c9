using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZalmeliaJet
{
    [Serializable]
    internal class FileRow
    {
        public uint StructVersion;
        public string SrcFilename, SrcFilePath, ParentFolder, SubFolder;
        public byte[] FilenameHash, FolderHash, ParentHash, BkupFileHash, OriginalFileHash;
        public uint[] BuddyList;
        public ushort[] FileSetList;
        public uint BkupAttributes, FileAttributes, Reserved, FileConflictNum, FolderConflictNum, NumBuddies, Version;
        public long CreationTime, LastWriteTime, OriginalFileSize, BackupFileSize, FullBackupFileSize, LastRecordWriteTime, BkupTime;
    }

    [Serializable]
    internal class FolderRow
    {
        public byte[] SubfolderHash, ParentHash;
        public uint SubfolderHashConflict;
        public string SubfolderName, ParentName;
        public uint FileCount, VersionCount, DeletedFileCount, RemovedFileCount, DirAttributes;
        public ushort[] FileSetList;
        public long CreationTime, LastWriteTime, LastRecordWriteTime;

        public string FullName
        {
            get { return ParentName == "." ? SubfolderName : ParentName + SubfolderName; }
        }
    }

    [Serializable]
    internal class HeaderRow
    {
        public string Signature, Username, BackupSetName, VolumeLabel, VolumeSerialNumber;
        public uint MajorStructVersion, MinorStructVersion, MajorWindowsVersion, MinorWindowsVersion;
        public uint NumFolders, NumFiles, BackupType, VolumeAttributes, DatabaseVersion;
        public long CreationTime;
        public bool IsEnabled, HasBuddies, HasActiveBuddies;
        public char HintDriveLetter;
    }

    [Serializable]
    internal class RegistryRow
    {
        public uint ID, Type, SubType, Attributes;
        public byte[] Data;
        public long LastRecordWriteTime;
    }

    /// <summary>
    /// Everything one index file holds. The records are kept in memory while the index is open; the
    /// whole set is written to the .bix file after a change when the last write is SaveInterval old,
    /// and on disconnect when changes are still unwritten.
    /// </summary>
    [Serializable]
    internal class JetStore
    {
        public HeaderRow Header = new HeaderRow();
        public List<FolderRow> Folders = new List<FolderRow>();
        public List<FileRow> Files = new List<FileRow>();
        public List<RegistryRow> Registry = new List<RegistryRow>();
        [NonSerialized]
        public string Filename;
        [NonSerialized]
        public bool Dirty;
        [NonSerialized]
        private DateTime m_LastSave;
        private static readonly TimeSpan SaveInterval = TimeSpan.FromSeconds(2);

        public void Changed()
        {
            Dirty = true;
            if (DateTime.UtcNow - m_LastSave >= SaveInterval)
                Save();
        }

        public static JetStore Load(string filename)
        {
            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                JetStore store = (JetStore)ElvaTor.StringUtils.BinDeserialize(fs);
                store.Filename = filename;
                return store;
            }
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed write leaves the previous index intact.
        /// </summary>
        public void Save()
        {
            string temp = Filename + ".tmp";
            using (FileStream fs = File.Create(temp))
            {
                new BinaryFormatter().Serialize(fs, this);
            }
            File.Copy(temp, Filename, true);
            File.Delete(temp);
            Dirty = false;
            m_LastSave = DateTime.UtcNow;
        }
    }
}
