/*
 * Stores small task values as registry records in a BackupIndex, keyed by an id, a type and a
 * subtype. SetBool and GetBool encode a bool as one byte, and SetTime and GetTime encode a tick
 * count as eight little-endian bytes. The file-in-progress helpers serialize one
 * RBFileInProgressData per buddy, using the buddy id as the record type. A static
 * m_RegistryEntries cache lets IsFileCurrentlyBeingBackedUpRemotely check a file without reloading
 * records on each call, and the set and delete helpers patch that cache to match the index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ZalvoRix;
using ElvaTor;

namespace BackupTasks
{
    /// <summary>
    /// Serialized with BinaryFormatter into RBFileInProgress records, so its field names and types
    /// make up the stored format that existing records are read back against.
    /// </summary>
    [Serializable]
    public class RBFileInProgressData
    {
        string m_Filename;
        string m_Folder;
        UInt32 m_Version;
        /// <summary>
        /// Set to 1 by the constructor, matching CurrentStructVersion's initial value.
        /// </summary>
        UInt32 m_StructVersion;
        public static UInt32 CurrentStructVersion = 1;
        public RBFileInProgressData(string filename, string folder, UInt32 version)
        {
            m_Filename      = filename;
            m_Folder        = folder;
            m_Version       = version;
            m_StructVersion = 1;
        }

        // Properties
        public string Filename {
            get {
                return m_Filename;
            }
            set {
                m_Filename = value;
            }
        }
        public string Folder {
            get {
                return m_Folder;
            }
            set {
                m_Folder = value;
            }
        }
        public UInt32 Version {
            get {
                return m_Version;
            }
            set {
                m_Version = value;
            }
        }
        public UInt32 StructVersion {
            get {
                return m_StructVersion;
            }
            set {
                m_StructVersion = value;
            }
        }
    }

    public class RegistryKeys 
    {
        /// <summary>
        /// Task ids are consecutive offsets from FirstTaskRegistryId, with
        /// BuddyLastCheckDeletedTime using the base value itself. A new id placed on an offset
        /// already in use would read and overwrite that key's records.
        /// </summary>
        public static UInt32 FirstTaskRegistryId              = 4608;
        public static UInt32 BuddyLastCheckDeletedTime        = RegistryKeys.FirstTaskRegistryId;

        public static UInt32 RBCheckInProgress           = RegistryKeys.FirstTaskRegistryId+1;
        public static UInt32 RBLastSuccessfulBackupTime  = RegistryKeys.FirstTaskRegistryId+2;
        public static UInt32 RBFileInProgress            = RegistryKeys.FirstTaskRegistryId+3;
        public static UInt32 BuddyLastDeleteTaskTime     = RegistryKeys.FirstTaskRegistryId+4;
        public static UInt32 BuddyLastRegistrySendTime   = RegistryKeys.FirstTaskRegistryId+5;

        public static UInt32 RBEstimatedStats            = RegistryKeys.FirstTaskRegistryId+6;
        public static UInt32 RBLiveStats                 = RegistryKeys.FirstTaskRegistryId+7;
        public static UInt32 RREstimatedStats            = RegistryKeys.FirstTaskRegistryId+8;
        public static UInt32 RRLiveStats                 = RegistryKeys.FirstTaskRegistryId+9;
        public static UInt32 ImportLastTime              = RegistryKeys.FirstTaskRegistryId+10;

        /// <summary>
        /// Static cache of RBFileInProgress records for all buddies, shared by every caller and not
        /// tied to any one BackupIndex. It stays null until first loaded, and while it is null the
        /// add and remove helpers leave it untouched.
        /// </summary>
        static public List<RegistryRecord> m_RegistryEntries = null;

        // Only allows the file-in-progress record type to be read back
        private sealed class FileInProgressBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves only the exact full name of RBFileInProgressData, ignoring the assembly
            /// name; any other type named in the stream throws SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (string.Compare(typeName, typeof(RBFileInProgressData).FullName) == 0)
                    return typeof(RBFileInProgressData);

                throw new SerializationException("Unexpected type in registry record: " + typeName);
            }
        }

        /// <summary>
        /// Loads the cache on the first call or when refresh is set, then deserializes each cached
        /// record and returns true on the first whose filename, folder and version all equal the
        /// file record's. Any failure, including a record holding another type, yields false rather
        /// than an exception.
        /// </summary>
        public static bool IsFileCurrentlyBeingBackedUpRemotely(BackupIndex backupIndex, FileRecord fileRecord, bool refresh)
        {
            RBFileInProgressData fileInProgressData = null;
            MemoryStream ms = null;
            byte fileIsBeignBackedUp = 0;
            BinaryFormatter bFormatter = null;
            try
            {
                if (refresh || (m_RegistryEntries == null))
                {
                    // Wildcards for type and subtype fetch the in-progress record of every buddy
                    // at once.
                    m_RegistryEntries = backupIndex.GetRegistryRecords(RegistryKeys.RBFileInProgress, RegistryRecord.Wildcard, RegistryRecord.Wildcard);
                }

                if (m_RegistryEntries != null)
                {
                    foreach (RegistryRecord reg in m_RegistryEntries)
                    {
                        {
                            ms = new MemoryStream(reg.Data);
                            try
                            {
                                bFormatter = new BinaryFormatter();
                                bFormatter.Binder = new FileInProgressBinder();
                                fileInProgressData = (RBFileInProgressData)bFormatter.Deserialize(ms);
                            }
                            finally
                            {
                                ms.Close();
                            }
                        }

                        // string.Compare here is case-sensitive, so a path that differs only in
                        // case does not match.
                        if ((string.Compare(fileInProgressData.Filename, fileRecord.SrcFilename) == 0) 
                            && (string.Compare(fileInProgressData.Folder, fileRecord.SrcFilePath) == 0) 
                            && fileInProgressData.Version == fileRecord.Version
                            )
                        {
                            fileIsBeignBackedUp = 1;
                            break;
                        }
                    }
                    return (fileIsBeignBackedUp != 0);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records the file version being sent to a buddy, so an interrupted send resumes with it.
        /// </summary>
        public static void SetFileCurrentlyBeingBackedUpRemotely(BackupIndex backupIndex, FileRecord fileRecord, int buddyId)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                new BinaryFormatter().Serialize(ms, new RBFileInProgressData(fileRecord.SrcFilename, fileRecord.SrcFilePath, fileRecord.Version));
                // The buddy id becomes the record type with subtype 0, the same key that
                // GetFileCurrentlyBeingBackedUpRemotely and DeleteRBFileInProgressDataFlag use.
                RegistryRecord reg = new RegistryRecord(RegistryKeys.RBFileInProgress, (UInt32)buddyId, 0, ms.ToArray());
                backupIndex.AddRegistryRecord(reg);
                // The cache is patched in place so a later check without refresh sees this record;
                // when the cache was never loaded it stays null.
                addCachedRegistryRecordForBuddy(reg);
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// The file a send to this buddy was interrupted in, or null when none is recorded.
        /// </summary>
        public static RBFileInProgressData GetFileCurrentlyBeingBackedUpRemotely(BackupIndex backupIndex, int buddyId)
        {
            // Only the first matching record is read, and unlike the Is check, a deserialization
            // failure here propagates to the caller.
            List<RegistryRecord> reg = backupIndex.GetRegistryRecords(RegistryKeys.RBFileInProgress, (UInt32)buddyId, 0);
            if (reg == null || reg.Count < 1)
                return null;
            MemoryStream ms = new MemoryStream(reg[0].Data);
            try
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                bFormatter.Binder = new FileInProgressBinder();
                return (RBFileInProgressData)bFormatter.Deserialize(ms);
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// Clears both the stored record and its cached copy, so a check without refresh stops
        /// reporting this buddy's file.
        /// </summary>
        public static void DeleteRBFileInProgressDataFlag(BackupIndex backupIndex, int buddyId)
        {
            backupIndex.RemoveRegistryRecords(RegistryKeys.RBFileInProgress, (UInt32)buddyId, 0);
            removeCachedRegistryRecordForBuddy(RegistryKeys.RBFileInProgress, (UInt32)buddyId, 0);
        }

        /// <summary>
        /// Encodes true as a single byte 1 and false as 0; GetBool reads only that first byte.
        /// </summary>
        public static void SetBool(BackupIndex backupIndex, UInt32 id, UInt32 type, UInt32 subType, bool value)
        {
            byte[] boolValue = new byte[1];

            if (value)
            {
                boolValue[0] = 1;
            }
            else
            {
                boolValue[0] = 0;
            }
 
            RegistryRecord reg = new RegistryRecord(id, type, subType, boolValue);

            backupIndex.AddRegistryRecord(reg); 
        }

        /// <summary>
        /// Writes the ticks as eight bytes, least significant first. Each pass stores the low byte
        /// of the value shifted right by the bits done so far, so 0x0102 becomes 02 01 00 00 00 00
        /// 00 00. Negative values are stored through their unsigned bit pattern.
        /// </summary>
        public static void SetTime(BackupIndex backupIndex, UInt32 id, UInt32 type, UInt32 subType, long timeInTicks)
        {
            // Convert the time to byte sizes
            int byteCount = 0;
            int i = 0;
            UInt64 shiftedValue = (UInt64)timeInTicks;
            byte[] timeValue = new byte[8];

            do
            {
                timeValue[byteCount] = (byte)shiftedValue;
                byteCount++;
                i = i + 8;
                shiftedValue = (UInt64)timeInTicks >> i;
            }
            while ((uint)i < 64);

            RegistryRecord reg = new RegistryRecord(id, type, subType, timeValue);

            backupIndex.AddRegistryRecord(reg);
        }

        /// <summary>
        /// Rebuilds the value by adding each byte shifted left by 8 times its position, reversing
        /// SetTime: the bytes 02 01 followed by zeros sum back to 0x0102. With no record the result
        /// is 0; otherwise exactly the first eight data bytes of the first record are read.
        /// </summary>
        public static long GetTime(BackupIndex backupIndex, UInt32 id, UInt32 type, UInt32 subType)
        {
            List<RegistryRecord> reg = backupIndex.GetRegistryRecords(id, type, subType);
            long timeInTicks = 0;
            if (reg.Count >= 1)
            {
                int byteCount = 0;
                int i = 0;                
                do
                {
                    timeInTicks += (long)(uint)(reg[0].Data[byteCount]) << i;
                    byteCount++;
                    i = i + 8;
                }
                while ((uint)i < 64);
            }
            return timeInTicks;
        }

        /// <summary>
        /// Only a first byte of exactly 1 reads as true; any other byte value, or no record, gives
        /// false.
        /// </summary>
        public static bool GetBool(BackupIndex backupIndex, UInt32 id, UInt32 type, UInt32 subType)
        {
            List<RegistryRecord> reg = backupIndex.GetRegistryRecords(id, type, subType);
            if (reg.Count >= 1)
            {
                return ((reg[0].Data[0] == 1)? true:false);
            }
            return false;
        }

        //Remove the passed in block 
        static private bool removeCachedRegistryRecordForBuddy(UInt32 id, UInt32 type, UInt32 subType)
        {
            // Drops cached entries matching id and type whatever their subtype. It steps i back
            // after each removal so the entry that slides into slot i is still checked, and it
            // returns true whether or not the cache is loaded.
            if (m_RegistryEntries == null )
                return true;

            for (int i = 0; i < m_RegistryEntries.Count; i++)
            {
                if (id == m_RegistryEntries[i].ID &&
                    type == m_RegistryEntries[i].Type)
                {
                    m_RegistryEntries.Remove(m_RegistryEntries[i]);
                    i--;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Replaces the first cached entry with the same id, type and subtype, or appends the
        /// record if none matches. It returns false without caching when the cache has not been
        /// loaded.
        /// </summary>
        static private bool addCachedRegistryRecordForBuddy(RegistryRecord recordToAdd)
        {
            if (m_RegistryEntries == null)
                return false;

            for (int i = 0; i < m_RegistryEntries.Count; i++)
            {
                //We replece existing entries
                if (recordToAdd.ID        == m_RegistryEntries[i].ID &&
                    recordToAdd.Type      == m_RegistryEntries[i].Type &&
                    recordToAdd.SubType   == m_RegistryEntries[i].SubType)
                {
                    m_RegistryEntries[i] = recordToAdd;
                    return true;
                }
            }

            m_RegistryEntries.Add(recordToAdd);
            return true;
        }
    }
}
