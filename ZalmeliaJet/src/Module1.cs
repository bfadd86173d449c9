using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ElvaTor;
using StructureUtilsDotNet;

namespace ZalmeliaJet
{
    /// <summary>
    /// Raised by a long index operation that found the JetIndex abort flag set.
    /// </summary>
    [Serializable]
    public class JetAbortException : Exception
    {
        public JetAbortException() : base("Index operation aborted") {}
    }

    /// <summary>
    /// The index's native storage layer: allocation and set-up of the native records, and the index
    /// operations on the records of one .bix file.
    /// </summary>
    public static unsafe class Module1
    {
        #region "Native memory"
        public static void* @new(uint size)
        {
            byte* p = (byte*)Marshal.AllocHGlobal((int)size);
            for (uint i = 0; i < size; i++)
                p[i] = 0;
            return p;
        }

        public static void delete(void* p)
        {
            if (p != null)
                Marshal.FreeHGlobal((IntPtr)p);
        }

        public static FileRecordUM* FileRecordUM_FileRecordUM_nothrow(FileRecordUM* p)
        {
            *p = new FileRecordUM();
            return p;
        }

        public static FolderRecordUM* FolderRecordUM_FolderRecordUM_nothrow(FolderRecordUM* p)
        {
            *p = new FolderRecordUM();
            return p;
        }

        public static HeaderRecordUM* HeaderRecordUM_HeaderRecordUM_nothrow(HeaderRecordUM* p)
        {
            *p = new HeaderRecordUM();
            return p;
        }

        public static RegistryRecordUM* RegistryRecordUM_RegistryRecordUM_nothrow(RegistryRecordUM* p)
        {
            *p = new RegistryRecordUM();
            return p;
        }

        public static JetIndex* JetIndex_JetIndex_nothrow(JetIndex* p)
        {
            *p = new JetIndex();
            return p;
        }

        public static void deleteFileRecordUM(FileRecordUM* p)
        {
            p->SrcFilename.Free();
            p->SrcFilePath.Free();
            p->ParentFolder.Free();
            p->SubFolder.Free();
            delete(p->FileSetIdentifier);
            p->FileSetIdentifier = null;
        }

        public static void deleteFolderRecordUM(FolderRecordUM* p)
        {
            p->SubfolderName.Free();
            p->ParentName.Free();
            delete(p->FileSetIdentifier);
            p->FileSetIdentifier = null;
        }

        public static void deleteHeaderRecordUM(HeaderRecordUM* p)
        {
            p->Signature.Free();
            p->Username.Free();
            p->BackupSetName.Free();
            p->VolumeLabel.Free();
            p->VolumeSerialNumber.Free();
        }

        public static void setWChar(string value, std.wstring* target)
        {
            target->Assign(value);
        }

        public static string getWChar(std.wstring* source)
        {
            return source->ToString();
        }

        /// <summary>
        /// Copies the bytes into a fixed hash field; the field must hold at least value.Length bytes.
        /// </summary>
        public static void setByteArray(byte[] value, byte* target)
        {
            if (value == null)
                return;
            for (int i = 0; i < value.Length; i++)
                target[i] = value[i];
        }

        public static byte[] getByteArray(byte* source, uint length)
        {
            byte[] value = new byte[length];
            for (uint i = 0; i < length; i++)
                value[i] = source[i];
            return value;
        }

        /// <summary>
        /// Copies a buddy list into FileRecordUM.BuddyList.
        /// </summary>
        public static void setUInt32Array(uint[] value, uint* target)
        {
            if (value == null)
                return;
            if (value.Length > FileRecordUM.MaxBuddies)
                throw new ArgumentException("Too many buddies: " + value.Length);
            for (int i = 0; i < value.Length; i++)
                target[i] = value[i];
        }

        public static uint[] getUInt32Array(uint* source, uint length)
        {
            uint[] value = new uint[Math.Min(length, (uint)FileRecordUM.MaxBuddies)];
            for (int i = 0; i < value.Length; i++)
                value[i] = source[i];
            return value;
        }

        /// <summary>
        /// A native copy of a file set list; null for an empty or null list.
        /// </summary>
        public static ushort* createFileSetIdentifier(ushort[] fileSetList)
        {
            if (fileSetList == null || fileSetList.Length == 0)
                return null;
            ushort* p = (ushort*)@new((uint)(fileSetList.Length * sizeof(ushort)));
            for (int i = 0; i < fileSetList.Length; i++)
                p[i] = fileSetList[i];
            return p;
        }

        public static ushort[] getFileSetList(ushort* fileSetIdentifier, uint numFileSets)
        {
            ushort[] list = new ushort[fileSetIdentifier == null ? 0 : numFileSets];
            for (int i = 0; i < list.Length; i++)
                list[i] = fileSetIdentifier[i];
            return list;
        }

        public static byte* copyToUnmanagedData(byte[] data)
        {
            if (data == null)
                return null;
            byte* p = (byte*)@new((uint)Math.Max(data.Length, 1));
            for (int i = 0; i < data.Length; i++)
                p[i] = data[i];
            return p;
        }

        public static void freeUnmanagedData(ulong data)
        {
            delete((void*)data);
        }
        #endregion

        #region "Database"
        /// <summary>
        /// Creates a new index file holding only the header.
        /// </summary>
        public static void CreateDatabase(JetIndex* jet, string filename, HeaderRecordUM* header)
        {
            if (File.Exists(filename))
                throw new IOException("Index file already exists: " + filename);
            JetStore store = new JetStore();
            store.Filename = filename;
            store.Header = toRow(header);
            store.Save();
            attach(jet, store);
        }

        public static void ConnectDatabase(JetIndex* jet, string filename)
        {
            attach(jet, JetStore.Load(filename));
        }

        /// <summary>
        /// Writes any unwritten changes and lets go of the records. A second call does nothing.
        /// </summary>
        public static void DisconnectDatabase(JetIndex* jet)
        {
            if (jet == null || jet->Store == IntPtr.Zero)
                return;
            GCHandle handle = GCHandle.FromIntPtr(jet->Store);
            jet->Store = IntPtr.Zero;
            try
            {
                JetStore s = (JetStore)handle.Target;
                if (s.Dirty)
                    s.Save();
            }
            finally
            {
                handle.Free();
            }
        }

        private static void attach(JetIndex* jet, JetStore store)
        {
            if (jet->Store != IntPtr.Zero)
                throw new InvalidOperationException("Index already connected");
            jet->Store = GCHandle.ToIntPtr(GCHandle.Alloc(store));
        }

        private static JetStore store(JetIndex* jet)
        {
            if (jet == null || jet->Store == IntPtr.Zero)
                throw new InvalidOperationException("Index not connected");
            return (JetStore)GCHandle.FromIntPtr(jet->Store).Target;
        }

        /// <summary>
        /// An operation starts with the abort flag clear; AbortCurrentOperation sets it while the
        /// operation runs and the next poll ends it.
        /// </summary>
        private static JetStore begin(JetIndex* jet)
        {
            JetStore s = store(jet);
            jet->Abort = 0;
            return s;
        }

        private static void poll(JetIndex* jet)
        {
            if (jet->Abort != 0)
            {
                jet->Abort = 0;
                throw new JetAbortException();
            }
        }
        #endregion

        #region "Files and folders"
        /// <summary>
        /// Adds one file version, or replaces it when updateIfPresent is set; false when the version
        /// is present and updateIfPresent is not set. Every folder from the root down to the file's
        /// folder gets a record if it has none, taking its times from the lists (root first), and the
        /// file's folder counts are brought up to date.
        /// </summary>
        public static bool JetAddFileToIndex(JetIndex* jet, FileRecordUM* fileRecord, bool updateIfPresent, List<long> folderCreationTimes, List<long> folderLastWriteTimes)
        {
            JetStore s = begin(jet);
            FileRow row = toRow(fileRecord);
            int at = s.Files.FindIndex(f => sameFile(f, row) && f.Version == row.Version);
            if (at >= 0 && !updateIfPresent)
                return false;
            if (at >= 0)
                s.Files[at] = row;
            else
                s.Files.Add(row);

            List<string> levels = new List<string>();
            for (string p = row.SrcFilePath; p != "."; p = PathUtils.GetParentFolder(p))
                levels.Insert(0, p);
            for (int i = 0; i < levels.Count; i++)
            {
                FolderRow folder = findFolder(s, levels[i]);
                if (folder == null)
                {
                    folder = newFolder(levels[i], row.FolderHash.Length);
                    s.Folders.Add(folder);
                }
                if (folderCreationTimes != null && i < folderCreationTimes.Count && folderCreationTimes[i] != 0)
                    folder.CreationTime = folderCreationTimes[i];
                if (folderLastWriteTimes != null && i < folderLastWriteTimes.Count && folderLastWriteTimes[i] != 0)
                    folder.LastWriteTime = folderLastWriteTimes[i];
                folder.FileSetList = union(folder.FileSetList, row.FileSetList);
            }
            updateCounts(s, row.SrcFilePath);
            s.Changed();
            return true;
        }

        public static bool JetRemoveFileFromIndex(JetIndex* jet, FileRecordUM* fileRecord)
        {
            JetStore s = begin(jet);
            FileRow row = toRow(fileRecord);
            int removed = s.Files.RemoveAll(f => sameFile(f, row) && f.Version == row.Version);
            if (removed == 0)
                return false;
            updateCounts(s, row.SrcFilePath);
            s.Changed();
            return true;
        }

        /// <summary>
        /// Versions of one file, lowest version first. A conflict number of 0 in the key matches any.
        /// </summary>
        public static FileRecordUM*[] JetGetFileVersions(JetIndex* jet, FileRecordUM* key)
        {
            JetStore s = begin(jet);
            FileRow k = toRow(key);
            List<FileRow> found = new List<FileRow>();
            foreach (FileRow f in s.Files)
            {
                poll(jet);
                if (same(f.FolderHash, k.FolderHash) && same(f.FilenameHash, k.FilenameHash)
                    && (k.FileConflictNum == 0 || f.FileConflictNum == k.FileConflictNum)
                    && (k.FolderConflictNum == 0 || f.FolderConflictNum == k.FolderConflictNum))
                    found.Add(f);
            }
            found.Sort((a, b) => a.Version.CompareTo(b.Version));
            return toUM(found);
        }

        /// <summary>
        /// The highest version of each file in the folder, ordered by file name.
        /// </summary>
        public static FileRecordUM*[] JetGetFilesInFolder(JetIndex* jet, FolderRecordUM* folder)
        {
            JetStore s = begin(jet);
            FolderRow k = toRow(folder);
            return toUM(latestVersions(jet, s, k.SubfolderHash, k.FullName));
        }

        public static FolderRecordUM*[] JetGetFoldersInFolder(JetIndex* jet, FolderRecordUM* folder)
        {
            JetStore s = begin(jet);
            FolderRow k = toRow(folder);
            List<FolderRow> found = new List<FolderRow>();
            foreach (FolderRow f in s.Folders)
            {
                poll(jet);
                if (same(f.ParentHash, k.SubfolderHash) && sameName(f.ParentName, k.FullName))
                    found.Add(f);
            }
            found.Sort((a, b) => String.CompareOrdinal(a.SubfolderName, b.SubfolderName));
            FolderRecordUM*[] result = new FolderRecordUM*[found.Count];
            for (int i = 0; i < found.Count; i++)
                result[i] = toUM(found[i]);
            return result;
        }

        /// <summary>
        /// The folder's record, or null when the index has none.
        /// </summary>
        public static FolderRecordUM* JetGetFolder(JetIndex* jet, FolderRecordUM* folder)
        {
            JetStore s = begin(jet);
            FolderRow k = toRow(folder);
            FolderRow found = s.Folders.Find(f => same(f.SubfolderHash, k.SubfolderHash) && sameName(f.FullName, k.FullName));
            return found == null ? null : toUM(found);
        }

        public static bool JetUpdateFolderRecord(JetIndex* jet, FolderRecordUM* folderRecord, FolderRecordUM* newFolderRecord)
        {
            JetStore s = begin(jet);
            FolderRow k = toRow(folderRecord);
            int at = s.Folders.FindIndex(f => same(f.SubfolderHash, k.SubfolderHash) && sameName(f.FullName, k.FullName));
            if (at < 0)
                return false;
            s.Folders[at] = toRow(newFolderRecord);
            s.Changed();
            return true;
        }
        #endregion

        #region "Header and registry"
        public static HeaderRecordUM* JetGetHeader(JetIndex* jet)
        {
            HeaderRow h = store(jet).Header;
            HeaderRecordUM* p = HeaderRecordUM_HeaderRecordUM_nothrow((HeaderRecordUM*)@new((uint)sizeof(HeaderRecordUM)));
            setWChar(h.Signature, &p->Signature);
            p->MajorStructVersion = h.MajorStructVersion;
            p->MinorStructVersion = h.MinorStructVersion;
            p->MajorWindowsVersion = h.MajorWindowsVersion;
            p->MinorWindowsVersion = h.MinorWindowsVersion;
            p->CreationTime = h.CreationTime;
            p->NumFolders = h.NumFolders;
            p->NumFiles = h.NumFiles;
            setWChar(h.Username, &p->Username);
            setWChar(h.BackupSetName, &p->BackupSetName);
            p->BackupType = h.BackupType;
            p->IsEnabled = h.IsEnabled;
            p->HasBuddies = h.HasBuddies;
            p->HasActiveBuddies = h.HasActiveBuddies;
            setWChar(h.VolumeLabel, &p->VolumeLabel);
            setWChar(h.VolumeSerialNumber, &p->VolumeSerialNumber);
            p->HintDriveLetter = h.HintDriveLetter;
            p->VolumeAttributes = h.VolumeAttributes;
            p->DatabaseVersion = h.DatabaseVersion;
            return p;
        }

        /// <summary>
        /// With keepIndexFields set, the signature, structure version, creation time, totals and
        /// database version stay as the index has them.
        /// </summary>
        public static bool JetSetHeader(JetIndex* jet, HeaderRecordUM* header, bool keepIndexFields)
        {
            JetStore s = begin(jet);
            HeaderRow h = toRow(header);
            if (keepIndexFields)
            {
                HeaderRow old = s.Header;
                h.Signature = old.Signature;
                h.MajorStructVersion = old.MajorStructVersion;
                h.MinorStructVersion = old.MinorStructVersion;
                h.CreationTime = old.CreationTime;
                h.NumFolders = old.NumFolders;
                h.NumFiles = old.NumFiles;
                h.DatabaseVersion = old.DatabaseVersion;
            }
            s.Header = h;
            s.Changed();
            return true;
        }

        /// <summary>
        /// Stores the record in place of any with the same ID, Type and SubType.
        /// </summary>
        public static bool JetInsertRegistryRecord(JetIndex* jet, RegistryRecordUM* registryRecord)
        {
            JetStore s = begin(jet);
            RegistryRow row = new RegistryRow();
            row.ID = registryRecord->ID;
            row.Type = registryRecord->Type;
            row.SubType = registryRecord->SubType;
            row.Attributes = registryRecord->Attributes;
            row.LastRecordWriteTime = registryRecord->LastRecordWriteTime;
            row.Data = getByteArray(registryRecord->Data, registryRecord->DataSize);
            s.Registry.RemoveAll(r => r.ID == row.ID && r.Type == row.Type && r.SubType == row.SubType);
            s.Registry.Add(row);
            s.Changed();
            return true;
        }

        /// <summary>
        /// Records matching the key, where wildcard in a field matches any value, sorted by key.
        /// </summary>
        public static RegistryRecordUM*[] JetGetRegistryRecords(JetIndex* jet, uint id, uint type, uint subType, uint wildcard)
        {
            JetStore s = begin(jet);
            List<RegistryRow> found = new List<RegistryRow>();
            foreach (RegistryRow r in s.Registry)
            {
                poll(jet);
                if (matches(r, id, type, subType, wildcard))
                    found.Add(r);
            }
            found.Sort((a, b) => a.ID != b.ID ? a.ID.CompareTo(b.ID) : a.Type != b.Type ? a.Type.CompareTo(b.Type) : a.SubType.CompareTo(b.SubType));
            RegistryRecordUM*[] result = new RegistryRecordUM*[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                RegistryRecordUM* p = RegistryRecordUM_RegistryRecordUM_nothrow((RegistryRecordUM*)@new((uint)sizeof(RegistryRecordUM)));
                p->ID = found[i].ID;
                p->Type = found[i].Type;
                p->SubType = found[i].SubType;
                p->Attributes = found[i].Attributes;
                p->LastRecordWriteTime = found[i].LastRecordWriteTime;
                p->Data = copyToUnmanagedData(found[i].Data);
                p->DataSize = (uint)found[i].Data.Length;
                result[i] = p;
            }
            return result;
        }

        /// <summary>
        /// Deletes the records matching the key; the wildcard is 0xEFFFFFFF (RegistryRecord.Wildcard).
        /// </summary>
        public static void JetDeleteRegistryRecord(JetIndex* jet, uint id, uint type, uint subType)
        {
            JetStore s = begin(jet);
            if (s.Registry.RemoveAll(r => matches(r, id, type, subType, 0xEFFFFFFF)) > 0)
                s.Changed();
        }

        private static bool matches(RegistryRow r, uint id, uint type, uint subType, uint wildcard)
        {
            return (id == wildcard || r.ID == id) && (type == wildcard || r.Type == type)
                && (subType == wildcard || r.SubType == subType);
        }
        #endregion

        #region "Helpers"
        private static bool same(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Names compare without case where the file system ignores it (Windows).
        /// </summary>
        private static bool sameName(string a, string b)
        {
            return String.Equals(a, b, Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private static bool sameFile(FileRow a, FileRow b)
        {
            return same(a.FolderHash, b.FolderHash) && same(a.FilenameHash, b.FilenameHash)
                && a.FileConflictNum == b.FileConflictNum && a.FolderConflictNum == b.FolderConflictNum;
        }

        private static byte[] hash(string path, int length)
        {
            if (path != ".")
                path = PathUtils.ProcessPath(path, false, true, true);
            return SecurityUtils.SHA1HashFromString(path, ZalmeliaSecrets.Default().Key, length);
        }

        private static FolderRow findFolder(JetStore s, string path)
        {
            return s.Folders.Find(f => sameName(f.FullName, path));
        }

        /// <summary>
        /// A folder record built as FolderRecord(path) builds it.
        /// </summary>
        private static FolderRow newFolder(string path, int hashLength)
        {
            FolderRow folder = new FolderRow();
            folder.SubfolderName = PathUtils.GetSubFolder(path);
            folder.ParentName = PathUtils.GetParentFolder(path);
            folder.SubfolderHash = hash(path, hashLength);
            folder.ParentHash = hash(folder.ParentName, hashLength);
            folder.SubfolderHashConflict = 1;
            folder.FileSetList = new ushort[0];
            return folder;
        }

        private static ushort[] union(ushort[] a, ushort[] b)
        {
            List<ushort> list = new List<ushort>(a ?? new ushort[0]);
            foreach (ushort id in b ?? new ushort[0])
                if (!list.Contains(id))
                    list.Add(id);
            return list.ToArray();
        }

        private static List<FileRow> latestVersions(JetIndex* jet, JetStore s, byte[] folderHash, string folderName)
        {
            Dictionary<string, FileRow> latest = new Dictionary<string, FileRow>();
            foreach (FileRow f in s.Files)
            {
                poll(jet);
                if (!same(f.FolderHash, folderHash) || !sameName(f.SrcFilePath, folderName))
                    continue;
                string key = BitConverter.ToString(f.FilenameHash) + "/" + f.FileConflictNum;
                FileRow have;
                if (!latest.TryGetValue(key, out have) || have.Version < f.Version)
                    latest[key] = f;
            }
            List<FileRow> files = new List<FileRow>(latest.Values);
            files.Sort((a, b) => String.CompareOrdinal(a.SrcFilename, b.SrcFilename));
            return files;
        }

        /// <summary>
        /// Deleted files are those whose highest version is deleted; removed counts versions.
        /// </summary>
        /// <summary>
        /// Recounts the folder and each folder above it over all the files in its branch.
        /// </summary>
        private static void updateCounts(JetStore s, string folderName)
        {
            StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (FolderRow folder in s.Folders)
            {
                if (folder.FullName == null || !folderName.StartsWith(folder.FullName, comparison))
                    continue;
                folder.FileCount = folder.VersionCount = folder.DeletedFileCount = folder.RemovedFileCount = 0;
                Dictionary<string, FileRow> latest = new Dictionary<string, FileRow>();
                foreach (FileRow f in s.Files)
                {
                    if (f.SrcFilePath == null || !f.SrcFilePath.StartsWith(folder.FullName, comparison))
                        continue;
                    folder.VersionCount++;
                    if ((f.BkupAttributes & 0x20) != 0)
                        folder.RemovedFileCount++;
                    string key = BitConverter.ToString(f.FolderHash) + f.FolderConflictNum + "/" + BitConverter.ToString(f.FilenameHash) + "/" + f.FileConflictNum;
                    FileRow have;
                    if (!latest.TryGetValue(key, out have) || have.Version < f.Version)
                        latest[key] = f;
                }
                folder.FileCount = (uint)latest.Count;
                foreach (FileRow f in latest.Values)
                    if ((f.BkupAttributes & 0x10) != 0)
                        folder.DeletedFileCount++;
                folder.LastRecordWriteTime = DateTime.UtcNow.Ticks;
            }
            HashSet<string> files = new HashSet<string>();
            foreach (FileRow f in s.Files)
                files.Add(BitConverter.ToString(f.FolderHash) + f.FolderConflictNum + "/" + BitConverter.ToString(f.FilenameHash) + f.FileConflictNum);
            s.Header.NumFiles = (uint)files.Count;
            s.Header.NumFolders = (uint)s.Folders.Count;
        }
        #endregion

        #region "Conversions"
        private static FileRow toRow(FileRecordUM* p)
        {
            FileRow r = new FileRow();
            r.StructVersion = p->StructVersion;
            r.SrcFilename = p->SrcFilename.ToString();
            r.SrcFilePath = p->SrcFilePath.ToString();
            r.ParentFolder = p->ParentFolder.ToString();
            r.SubFolder = p->SubFolder.ToString();
            r.FilenameHash = getByteArray(p->FilenameHash, hashLength);
            r.FolderHash = getByteArray(p->FolderHash, hashLength);
            r.ParentHash = getByteArray(p->ParentHash, hashLength);
            r.NumBuddies = p->NumBuddies;
            r.BuddyList = getUInt32Array(p->BuddyList, p->NumBuddies);
            r.FileSetList = getFileSetList(p->FileSetIdentifier, p->NumFileSets);
            r.BkupAttributes = p->BkupAttributes;
            r.FileAttributes = p->FileAttributes;
            r.BkupFileHash = getByteArray(p->BkupFileHash, Math.Min(p->BkupFileHashSize, FileRecordUM.MaxBkupFileHashSize));
            r.OriginalFileHash = getByteArray(p->OriginalFileHash, Math.Min(p->OriginalFileHashSize, FileRecordUM.MaxBkupFileHashSize));
            r.Reserved = p->Reserved;
            r.FileConflictNum = p->FileConflictNum;
            r.FolderConflictNum = p->FolderConflictNum;
            r.Version = p->Version;
            r.CreationTime = p->CreationTime;
            r.LastWriteTime = p->LastWriteTime;
            r.OriginalFileSize = p->OriginalFileSize;
            r.BackupFileSize = p->BackupFileSize;
            r.FullBackupFileSize = p->FullBackupFileSize;
            r.LastRecordWriteTime = p->LastRecordWriteTime;
            r.BkupTime = p->BkupTime;
            return r;
        }

        /// <summary>
        /// Length of the name and folder hashes (FolderRecord.HashSize).
        /// </summary>
        private const uint hashLength = 4;

        private static FileRecordUM*[] toUM(List<FileRow> rows)
        {
            FileRecordUM*[] result = new FileRecordUM*[rows.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                FileRow r = rows[i];
                FileRecordUM* p = FileRecordUM_FileRecordUM_nothrow((FileRecordUM*)@new((uint)sizeof(FileRecordUM)));
                p->StructVersion = r.StructVersion;
                setWChar(r.SrcFilename, &p->SrcFilename);
                setWChar(r.SrcFilePath, &p->SrcFilePath);
                setWChar(r.ParentFolder, &p->ParentFolder);
                setWChar(r.SubFolder, &p->SubFolder);
                setByteArray(r.FilenameHash, p->FilenameHash);
                setByteArray(r.FolderHash, p->FolderHash);
                setByteArray(r.ParentHash, p->ParentHash);
                setUInt32Array(r.BuddyList, p->BuddyList);
                p->NumBuddies = r.NumBuddies;
                p->FileSetIdentifier = createFileSetIdentifier(r.FileSetList);
                p->NumFileSets = (uint)r.FileSetList.Length;
                p->BkupAttributes = r.BkupAttributes;
                p->FileAttributes = r.FileAttributes;
                p->BkupFileHashSize = (uint)r.BkupFileHash.Length;
                setByteArray(r.BkupFileHash, p->BkupFileHash);
                p->OriginalFileHashSize = (uint)r.OriginalFileHash.Length;
                setByteArray(r.OriginalFileHash, p->OriginalFileHash);
                p->Reserved = r.Reserved;
                p->FileConflictNum = r.FileConflictNum;
                p->FolderConflictNum = r.FolderConflictNum;
                p->Version = r.Version;
                p->CreationTime = r.CreationTime;
                p->LastWriteTime = r.LastWriteTime;
                p->OriginalFileSize = r.OriginalFileSize;
                p->BackupFileSize = r.BackupFileSize;
                p->FullBackupFileSize = r.FullBackupFileSize;
                p->LastRecordWriteTime = r.LastRecordWriteTime;
                p->BkupTime = r.BkupTime;
                result[i] = p;
            }
            return result;
        }

        private static FolderRow toRow(FolderRecordUM* p)
        {
            FolderRow r = new FolderRow();
            r.SubfolderHash = getByteArray(p->SubfolderHash, hashLength);
            r.SubfolderHashConflict = p->SubfolderHashConflict;
            r.SubfolderName = p->SubfolderName.ToString();
            r.ParentHash = getByteArray(p->ParentHash, hashLength);
            r.ParentName = p->ParentName.ToString();
            r.FileCount = p->FileCount;
            r.VersionCount = p->VersionCount;
            r.DeletedFileCount = p->DeletedFileCount;
            r.RemovedFileCount = p->RemovedFileCount;
            r.FileSetList = getFileSetList(p->FileSetIdentifier, p->NumFileSets);
            r.CreationTime = p->CreationTime;
            r.LastWriteTime = p->LastWriteTime;
            r.DirAttributes = p->DirAttributes;
            r.LastRecordWriteTime = p->LastRecordWriteTime;
            return r;
        }

        private static FolderRecordUM* toUM(FolderRow r)
        {
            FolderRecordUM* p = FolderRecordUM_FolderRecordUM_nothrow((FolderRecordUM*)@new((uint)sizeof(FolderRecordUM)));
            setByteArray(r.SubfolderHash, p->SubfolderHash);
            p->SubfolderHashConflict = r.SubfolderHashConflict;
            setWChar(r.SubfolderName, &p->SubfolderName);
            setByteArray(r.ParentHash, p->ParentHash);
            setWChar(r.ParentName, &p->ParentName);
            p->FileCount = r.FileCount;
            p->VersionCount = r.VersionCount;
            p->DeletedFileCount = r.DeletedFileCount;
            p->RemovedFileCount = r.RemovedFileCount;
            p->NumFileSets = (uint)r.FileSetList.Length;
            p->FileSetIdentifier = createFileSetIdentifier(r.FileSetList);
            p->CreationTime = r.CreationTime;
            p->LastWriteTime = r.LastWriteTime;
            p->DirAttributes = r.DirAttributes;
            p->LastRecordWriteTime = r.LastRecordWriteTime;
            return p;
        }

        private static HeaderRow toRow(HeaderRecordUM* p)
        {
            HeaderRow h = new HeaderRow();
            h.Signature = p->Signature.ToString();
            h.MajorStructVersion = p->MajorStructVersion;
            h.MinorStructVersion = p->MinorStructVersion;
            h.MajorWindowsVersion = p->MajorWindowsVersion;
            h.MinorWindowsVersion = p->MinorWindowsVersion;
            h.CreationTime = p->CreationTime;
            h.NumFolders = p->NumFolders;
            h.NumFiles = p->NumFiles;
            h.Username = p->Username.ToString();
            h.BackupSetName = p->BackupSetName.ToString();
            h.BackupType = p->BackupType;
            h.IsEnabled = p->IsEnabled;
            h.HasBuddies = p->HasBuddies;
            h.HasActiveBuddies = p->HasActiveBuddies;
            h.VolumeLabel = p->VolumeLabel.ToString();
            h.VolumeSerialNumber = p->VolumeSerialNumber.ToString();
            h.HintDriveLetter = p->HintDriveLetter;
            h.VolumeAttributes = p->VolumeAttributes;
            h.DatabaseVersion = p->DatabaseVersion;
            return h;
        }
        #endregion
    }
}
