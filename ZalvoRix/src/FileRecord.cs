using ElvaTor;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalvoRix
{
    /// <summary>
    /// Index entry for one backed-up version of a file. A file is identified by keyed hashes of its
    /// name, its folder and the folder's parent, plus a conflict number for the file and the folder,
    /// and each backup of it adds a record with the next Version.
    /// </summary>
    [Serializable]
    public class FileRecord
    {
        /// <summary>
        /// Bit flags in BkupAttributes.
        /// </summary>
        public static uint BkupAttributeEncrypted = 0x1;
        public static uint BkupAttributeCompressed = 0x2;
        public static uint BkupAttributeDifference = 0x4;
        public static uint BkupAttributeReverseDifference = 0x8;
        public static uint BkupAttributeDeleted = 0x10;
        public static uint BkupAttributeRemoved = 0x20;
        public static uint BkupAttributeUnavailable = 0x40;
        public static uint BkupAttributePartial = 0x80;
        public static uint BkupAttributeStringsEncrypted = 0x100;
        public static uint BkupAttribute256BitKey = 0x200;
        private static uint BkupAttributeChecked = 0x400;

        /// <summary>
        /// Length in bytes of the stored original and backup file hashes.
        /// </summary>
        public static uint MaxBkupFileHashSize = 20;

        private uint m_StructureVersion;
        private string m_SrcFilename;
        private string m_SrcFilePath;
        private string m_ParentFolder;
        private string m_SubFolder;
        private byte[] m_FilenameHash;
        private byte[] m_FolderHash;
        private byte[] m_ParentHash;
        private uint[] m_BuddyList;
        private uint m_NumBuddies;
        private UInt16[] m_FileSetList;
        private uint m_BkupAttributes;
        private uint m_FileAttributes;
        private byte[] m_BkupFileHash;
        private uint m_BkupFileHashSize;
        private byte[] m_OriginalFileHash;
        private uint m_OriginalFileHashSize;
        private uint m_Reserved;
        private uint m_FileConflictNum;
        private uint m_FolderConflictNum;
        private uint m_Version;
        private long m_CreationTime;
        private long m_LastWriteTime;
        private long m_OriginalFileSize;
        private long m_BackupFileSize;
        private long m_FullBackupFileSize;
        private long m_LastRecordWriteTime;
        private long m_BkupTime;
        private string m_BkupFilename;

        /// <summary>
        /// Empty record: empty names, zeroed hashes, no buddies and no file sets.
        /// </summary>
        public FileRecord()
        {
            m_StructureVersion = 1;
            m_SrcFilename = "";
            m_SrcFilePath = "";
            m_ParentFolder = "";
            m_SubFolder = "";
            m_FilenameHash = new byte[FolderRecord.HashSize];
            m_FolderHash = new byte[FolderRecord.HashSize];
            m_ParentHash = new byte[FolderRecord.HashSize];
            m_BuddyList = new uint[0];
            m_FileSetList = new UInt16[0];
            m_BkupFileHash = new byte[0];
            m_OriginalFileHash = new byte[0];
        }

        /// <summary>
        /// Copy constructor. Arrays are copied, not shared.
        /// </summary>
        public FileRecord(FileRecord src)
        {
            m_StructureVersion = src.m_StructureVersion;
            m_SrcFilename = src.m_SrcFilename;
            m_SrcFilePath = src.m_SrcFilePath;
            m_ParentFolder = src.m_ParentFolder;
            m_SubFolder = src.m_SubFolder;
            m_FilenameHash = copy(src.m_FilenameHash);
            m_FolderHash = copy(src.m_FolderHash);
            m_ParentHash = copy(src.m_ParentHash);
            m_BuddyList = src.m_BuddyList == null ? null : (uint[])src.m_BuddyList.Clone();
            m_NumBuddies = src.m_NumBuddies;
            m_FileSetList = src.m_FileSetList == null ? null : (UInt16[])src.m_FileSetList.Clone();
            m_BkupAttributes = src.m_BkupAttributes;
            m_FileAttributes = src.m_FileAttributes;
            m_BkupFileHash = copy(src.m_BkupFileHash);
            m_BkupFileHashSize = src.m_BkupFileHashSize;
            m_OriginalFileHash = copy(src.m_OriginalFileHash);
            m_OriginalFileHashSize = src.m_OriginalFileHashSize;
            m_Reserved = src.m_Reserved;
            m_FileConflictNum = src.m_FileConflictNum;
            m_FolderConflictNum = src.m_FolderConflictNum;
            m_Version = src.m_Version;
            m_CreationTime = src.m_CreationTime;
            m_LastWriteTime = src.m_LastWriteTime;
            m_OriginalFileSize = src.m_OriginalFileSize;
            m_BackupFileSize = src.m_BackupFileSize;
            m_FullBackupFileSize = src.m_FullBackupFileSize;
            m_LastRecordWriteTime = src.m_LastRecordWriteTime;
            m_BkupTime = src.m_BkupTime;
            m_BkupFilename = src.m_BkupFilename;
        }

        /// <summary>
        /// Record for a file in a folder, with names and hashes set as FolderRecord sets them for the
        /// folder, so FolderHash equals the folder record's SubfolderHash. Conflict numbers and
        /// version start at 0; BackupIndex assigns them.
        /// </summary>
        public FileRecord(string srcFilename, string srcFilePath, ZalmeliaSecrets secrets) : this()
        {
            ZalmeliaSecrets Secrets = ZalmeliaSecrets.Default();

            string preppedFolder = PathUtils.SetDriveLetter(PathUtils.ProcessPath(srcFilePath, false, true, true), 'C');
            srcFilePath = PathUtils.SetDriveLetter(PathUtils.ProcessPath(srcFilePath, false, true, false), 'C');
            string preppedFilename = PathUtils.ProcessPath(srcFilename, true, false, true);

            m_SrcFilename = PathUtils.ProcessPath(srcFilename, true, false, false);
            m_SrcFilePath = srcFilePath;
            m_SubFolder = PathUtils.GetSubFolder(srcFilePath);
            m_ParentFolder = PathUtils.GetParentFolder(srcFilePath);

            string preppedParent = m_ParentFolder != "." ? PathUtils.ProcessPath(m_ParentFolder, false, true, true) : m_ParentFolder;

            m_FilenameHash = SecurityUtils.SHA1HashFromString(preppedFilename, Secrets.Key, FolderRecord.HashSize);
            m_FolderHash = SecurityUtils.SHA1HashFromString(preppedFolder, Secrets.Key, FolderRecord.HashSize);
            m_ParentHash = SecurityUtils.SHA1HashFromString(preppedParent, Secrets.Key, FolderRecord.HashSize);
        }

        private static byte[] copy(byte[] src)
        {
            return src == null ? null : (byte[])src.Clone();
        }

        public uint StructureVersion { get { return (m_StructureVersion); } set { m_StructureVersion = value; } }
        public string SrcFilename { get { return (m_SrcFilename); } set { m_SrcFilename = value; } }
        /// <summary>
        /// The file's folder, ending with a separator.
        /// </summary>
        public string SrcFilePath { get { return (m_SrcFilePath); } set { m_SrcFilePath = value; } }
        public string ParentFolder { get { return (m_ParentFolder); } set { m_ParentFolder = value; } }
        public string SubFolder { get { return (m_SubFolder); } set { m_SubFolder = value; } }
        public byte[] FilenameHash { get { return (m_FilenameHash); } set { m_FilenameHash = value; } }
        public byte[] FolderHash { get { return (m_FolderHash); } set { m_FolderHash = value; } }
        public byte[] ParentHash { get { return (m_ParentHash); } set { m_ParentHash = value; } }
        public uint[] BuddyList { get { return (m_BuddyList); } set { m_BuddyList = value; } }
        public uint NumBuddies { get { return (m_NumBuddies); } set { m_NumBuddies = value; } }
        public UInt16[] FileSetList { get { return (m_FileSetList); } set { m_FileSetList = value; } }
        public uint NumFileSets { get { var Ref = m_FileSetList; if (Ref == null) return (0); return ((uint)Ref.Length); } }
        public uint BkupAttributes { get { return (m_BkupAttributes); } set { m_BkupAttributes = value; } }
        public uint FileAttributes { get { return (m_FileAttributes); } set { m_FileAttributes = value; } }
        /// <summary>
        /// Setting the hash also sets its size.
        /// </summary>
        public byte[] BkupFileHash { get { return (m_BkupFileHash); } set { m_BkupFileHash = value; m_BkupFileHashSize = value == null ? 0 : (uint)value.Length; } }
        public uint BkupFileHashSize { get { return (m_BkupFileHashSize); } set { m_BkupFileHashSize = value; } }
        public byte[] OriginalFileHash { get { return (m_OriginalFileHash); } set { m_OriginalFileHash = value; m_OriginalFileHashSize = value == null ? 0 : (uint)value.Length; } }
        public uint OriginalFileHashSize { get { return (m_OriginalFileHashSize); } set { m_OriginalFileHashSize = value; } }
        public uint Reserved { get { return (m_Reserved); } set { m_Reserved = value; } }
        public uint FileConflictNum { get { return (m_FileConflictNum); } set { m_FileConflictNum = value; } }
        public uint FolderConflictNum { get { return (m_FolderConflictNum); } set { m_FolderConflictNum = value; } }
        public uint Version { get { return (m_Version); } set { m_Version = value; } }
        public long CreationTime { get { return (m_CreationTime); } set { m_CreationTime = value; } }
        public long LastWriteTime { get { return (m_LastWriteTime); } set { m_LastWriteTime = value; } }
        public long OriginalFileSize { get { return (m_OriginalFileSize); } set { m_OriginalFileSize = value; } }
        public long BackupFileSize { get { return (m_BackupFileSize); } set { m_BackupFileSize = value; } }
        public long FullBackupFileSize { get { return (m_FullBackupFileSize); } set { m_FullBackupFileSize = value; } }
        public long LastRecordWriteTime { get { return (m_LastRecordWriteTime); } set { m_LastRecordWriteTime = value; } }
        public long BkupTime { get { return (m_BkupTime); } set { m_BkupTime = value; } }
        public string BkupFilename { get { return (m_BkupFilename); } set { m_BkupFilename = value; } }

        public string PathAndFilename
        {
            get { return (m_SrcFilePath + m_SrcFilename); }
        }

        public bool IsEncrypted { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeEncrypted)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeEncrypted, value); } }
        public bool IsCompressed { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeCompressed)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeCompressed, value); } }
        public bool IsDifference { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeDifference)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeDifference, value); } }
        public bool IsReverseDifference { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeReverseDifference)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeReverseDifference, value); } }
        public bool IsDeleted { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeDeleted)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeDeleted, value); } }
        public bool IsRemoved { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeRemoved)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeRemoved, value); } }
        public bool IsUnavailable { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeUnavailable)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeUnavailable, value); } }
        /// <summary>
        /// Set once the version has been sent to the current buddy.
        /// </summary>
        public bool IsChecked { [return: MarshalAs(UnmanagedType.U1)] get { return (isSet(BkupAttributeChecked)); } [param: MarshalAs(UnmanagedType.U1)] set { set(BkupAttributeChecked, value); } }

        private bool isSet(uint flag)
        {
            return ((m_BkupAttributes & flag) != 0);
        }

        private void set(uint flag, bool value)
        {
            if (value) m_BkupAttributes |= flag; else m_BkupAttributes &= ~flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInBuddyList(uint buddy)
        {
            for (uint i = 0; i < m_NumBuddies && m_BuddyList != null && i < m_BuddyList.Length; i++)
            {
                if (m_BuddyList[i] == buddy)
                    return (true);
            }
            return (false);
        }

        public void AddToBuddyList(uint buddy)
        {
            if (IsInBuddyList(buddy))
                return;
            uint[] list = new uint[m_NumBuddies + 1];
            if (m_BuddyList != null)
                Array.Copy(m_BuddyList, list, Math.Min(m_BuddyList.Length, (int)m_NumBuddies));
            list[m_NumBuddies] = buddy;
            m_BuddyList = list;
            m_NumBuddies++;
        }

        public void RemoveFromBuddyList(uint buddy)
        {
            if (!IsInBuddyList(buddy))
                return;
            uint[] list = new uint[m_NumBuddies - 1];
            int j = 0;
            for (int i = 0; i < m_NumBuddies; i++)
            {
                if (m_BuddyList[i] != buddy)
                    list[j++] = m_BuddyList[i];
            }
            m_BuddyList = list;
            m_NumBuddies--;
        }

        /// <summary>
        /// Name of the version's copy in the backup folder: folder hash and conflict, file hash and
        /// conflict, then the version, e.g. "1A2B3C4D01_5E6F7A8B01.3". Stores and returns it.
        /// </summary>
        public string SetGetBkupFilename()
        {
            m_BkupFilename = bkupFilenameStem() + m_Version.ToString();
            return (m_BkupFilename);
        }

        /// <summary>
        /// The backup filename with "*" for the version, matching the copies of every version.
        /// </summary>
        public string GetBkupFilenameWildcard()
        {
            return (bkupFilenameStem() + "*");
        }

        private string bkupFilenameStem()
        {
            return (SecurityUtils.ByteArrayToHexString(m_FolderHash) + m_FolderConflictNum.ToString("X2") + "_"
                + SecurityUtils.ByteArrayToHexString(m_FilenameHash) + m_FileConflictNum.ToString("X2") + ".");
        }

        /// <summary>
        /// Returns a copy whose names are encrypted with the secrets (base64 text) and flagged so.
        /// This record is left unchanged.
        /// </summary>
        public FileRecord CloneEncrypted(ZalmeliaSecrets secrets)
        {
            FileRecord NewRecord = new FileRecord(this);
            NewRecord.m_SrcFilename = encrypt(m_SrcFilename, secrets);
            NewRecord.m_SrcFilePath = encrypt(m_SrcFilePath, secrets);
            NewRecord.m_ParentFolder = encrypt(m_ParentFolder, secrets);
            NewRecord.m_SubFolder = encrypt(m_SubFolder, secrets);
            NewRecord.m_BkupAttributes |= BkupAttributeStringsEncrypted;
            return (NewRecord.rehash());
        }

        public FileRecord CloneDecrypted(ZalmeliaSecrets secrets)
        {
            FileRecord NewRecord = new FileRecord(this);
            NewRecord.m_SrcFilename = decrypt(m_SrcFilename, secrets);
            NewRecord.m_SrcFilePath = decrypt(m_SrcFilePath, secrets);
            NewRecord.m_ParentFolder = decrypt(m_ParentFolder, secrets);
            NewRecord.m_SubFolder = decrypt(m_SubFolder, secrets);
            NewRecord.m_BkupAttributes &= ~BkupAttributeStringsEncrypted;
            return (NewRecord.rehash());
        }

        /// <summary>
        /// The name hashes follow the names, so an index that holds the record finds it by the names
        /// it carries (the partner's by the encrypted ones).
        /// </summary>
        private FileRecord rehash()
        {
            if (m_SrcFilename != null && m_SrcFilePath != null)
            {
                FileRecord named = new FileRecord(m_SrcFilename, m_SrcFilePath, null);
                m_FilenameHash = named.m_FilenameHash;
                m_FolderHash = named.m_FolderHash;
                m_ParentHash = named.m_ParentHash;
            }
            return this;
        }

        /// <summary>
        /// Each name between separators is encrypted on its own (upper-case hex) and the separators
        /// and a drive ("C:") are kept, so an encrypted record still has a rooted folder and a file
        /// name that the partner's index can store and find.
        /// </summary>
        private static string encrypt(string s, ZalmeliaSecrets secrets)
        {
            return s == null ? null : mapNames(s, n => SecurityUtils.ByteArrayToHexString(SecurityUtils.EncryptBytes(Encoding.Unicode.GetBytes(n), secrets)));
        }

        private static string decrypt(string s, ZalmeliaSecrets secrets)
        {
            return s == null ? null : mapNames(s, n => Encoding.Unicode.GetString(SecurityUtils.DecryptBytes(SecurityUtils.HexStringToByteArray(n), secrets)));
        }

        private static string mapNames(string s, Func<string, string> map)
        {
            string[] names = s.Split(System.IO.Path.DirectorySeparatorChar);
            for (int i = 0; i < names.Length; i++)
                if (names[i].Length > 0 && !names[i].EndsWith(":", StringComparison.Ordinal) && names[i] != ".")
                    names[i] = map(names[i]);
            return string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), names);
        }

        public byte[] Serialize()
        {
            return (StringUtils.BinSerialize(this));
        }

        public static FileRecord Deserialize(byte[] data)
        {
            return ((FileRecord)StringUtils.BinDeserialize(data));
        }
    }
}
