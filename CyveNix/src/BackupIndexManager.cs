using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Drawing.Imaging;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using CyveNix.Properties;
using ElvaTor;

namespace CyveNix
{
    /// <summary>
    /// Manages multiple backup indexes
    /// </summary>
    public class BackupIndexManager
    {
        /// <summary>
        /// Time to wait for the index lock, in milliseconds
        /// </summary>
        private const int MonitorTryEnterWait = 360000;

        /// <summary>
        /// Backup partner id used for local indexes
        /// </summary>
        private const int NullBackupPartnerId = -1;

        /// <summary>
        /// Location dictionary keyed by index key. Local indexes use NullBackupPartnerId and
        /// LocalIndex.
        /// </summary>
        private Dictionary<BackupIndexKey, BackupIndexLocation> _backupIndexLocationDictionary;
        /// <summary>
        /// Cache of opened indexes. A key whose value is null was opened earlier and has since been
        /// unloaded.
        /// </summary>
        private Dictionary<BackupIndexKey, ZalvoRix.BackupIndex> _backupIndexDictionary;
        private string _basePersistPath;
        private ElvaTor.ZalmeliaSecrets _zalmeliaSecrets;
        private long _zalmeliaSecretsHash;
        /// <summary>
        /// Guards opening, repair, move and location scans. Each wait is bounded by
        /// MonitorTryEnterWait.
        /// </summary>
        private object _indexOpenLock;
        private bool _unitTestMode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="basePersistPath">Path of persistent settings file</param>
        /// <param name="knownLocations">Known list of index locations</param>
        /// <param name="zalmeliaSecrets">Zalmelia Diag Key</param>
        /// <param name="zalmeliaSecretsHash">Zalmelia Diag Key Hash</param>
        /// <param name="unitTestMode">If true, create only index locations under the base path supplied</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user, only for serialization")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Fed from serializer as a List<>")]
        public BackupIndexManager(
            string basePersistPath, 
            List<BackupIndexLocation> knownLocations,
            ElvaTor.ZalmeliaSecrets zalmeliaSecrets,
            
            long zalmeliaSecretsHash,
            bool unitTestMode)
        {
            // Only the secrets are checked. A null basePersistPath matters only in unit test mode,
            // where it becomes the base of every new location.
            if (zalmeliaSecrets == null)
            { 
                throw new ArgumentNullException("zalmeliaSecrets", "zalmeliaSecrets parameter may not be null");
            }

            _backupIndexLocationDictionary = new Dictionary<BackupIndexKey, BackupIndexLocation>();
            _backupIndexDictionary = new Dictionary<BackupIndexKey, ZalvoRix.BackupIndex>();
            _basePersistPath = basePersistPath;
            _zalmeliaSecrets = zalmeliaSecrets;
            _zalmeliaSecretsHash = zalmeliaSecretsHash;
            _indexOpenLock = new object();
            _unitTestMode = unitTestMode;
            ClearAndUpdateLocations(knownLocations);
        }

        /// <summary>
        /// Accessor for zalmelia secrets
        /// </summary>
        public ElvaTor.ZalmeliaSecrets ZalmeliaSecrets
        {
            get { return _zalmeliaSecrets; }
            set { _zalmeliaSecrets = value; }
        }

        /// <summary>
        /// Accessor for zalmelia secrets hash
        /// </summary>
        public long ZalmeliaSecretsHash
        {
            get { return _zalmeliaSecretsHash; }
            set { _zalmeliaSecretsHash = value; }
        }

        /// <summary>
        /// Public accessor for count of locations
        /// </summary>
        public int LocationCount
        {
            get { return _backupIndexLocationDictionary.Count; }
        }

        /// <summary>
        /// Clears and updates known locations
        /// </summary>
        /// <param name="knownLocations">Known locations to add after clearing</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Fed from serializer as a List<>")]
        public void ClearAndUpdateLocations(List<BackupIndexLocation> knownLocations)
        {
            // Only the location dictionary is cleared. Opened indexes cached in
            // _backupIndexDictionary stay as they are.
            _backupIndexLocationDictionary.Clear();

            if (knownLocations != null)
            {
                foreach (BackupIndexLocation location in knownLocations)
                {
                    // An empty InstanceGuid produces a three-part key, and any other value
                    // produces a four-part key. Add throws on a duplicate key. The dictionary was
                    // cleared above, so after such a throw it holds only the locations added
                    // before the duplicate.
                    if (location.InstanceGuid == System.Guid.Empty)
                    {
                        _backupIndexLocationDictionary.Add(
                            new BackupIndexKey(location.Serial, location.BackupPartnerId, location.Type),
                            location);
                    }
                    else
                    {
                        _backupIndexLocationDictionary.Add(new BackupIndexKey(
                            location.Serial, 
                            location.BackupPartnerId, 
                            location.Type,
                            location.InstanceGuid),
                            location);
                    }
                }
            }
        }

        /// <summary>
        /// Find orphaned locations (index locations without an entry in the index location dictionary)
        /// </summary>
        /// <returns>True if any orphaned locations were added</returns>
        public bool FindOrphanedLocations()
        {
            bool foundSomething = false;
            // If the lock cannot be taken within the wait, no scan runs and false is returned
            // without any log entry.
            if (Monitor.TryEnter(this._indexOpenLock, MonitorTryEnterWait))
            {
                try
                {
                    Dictionary<BackupIndexKey, BackupIndexLocator> orphanedLocators = new Dictionary<BackupIndexKey,BackupIndexLocator>();
                    MiscHelper.FindLocatorFiles(true, null, ref orphanedLocators);

                    if (orphanedLocators.Count > 0)
                    {
                        foundSomething = true;

                        foreach (BackupIndexLocator locator in orphanedLocators.Values)
                        {
                            // The return value is ignored. A locator rejected for a bad serial, a
                            // foreign secrets hash or missing files is skipped silently.
                            this.UpdateLocationFromLocator(locator.FullPath);
                        }
                    }
                }
                catch (Exception oops)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "FindOrphanedLocations Failed", oops);
                }
                finally
                {
                    Monitor.Exit(this._indexOpenLock);
                }
            }

            return foundSomething;
        }

        /// <summary>
        /// Accessor for locations
        /// </summary>
        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops",
            Justification = "Enumeration boxing cost is unimportant in this loop")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public bool DoLocationStartup()
        {
            bool changesMade = false;
            if (Monitor.TryEnter(this._indexOpenLock, MonitorTryEnterWait))
            {
                try
                {
                    List<ZalmeliaDriveInfo> drives = null;
                    // Only locations whose AllowCreate is false are checked, since a location
                    // still waiting for creation has no index file yet. Changing the properties of
                    // a location value does not modify the dictionary, so the enumeration stays
                    // valid.
                    foreach (BackupIndexLocation location in _backupIndexLocationDictionary.Values)
                    {
                        // Don't bother with non-real locations
                        if (!location.AllowCreate)
                        {
                            // Check location path for existence. If it's not there, look for it on other drives
                            // It may have been moved to a new drive
                                if (!File.Exists(location.IndexPath))
                                {
                                    // Lazy get
                                    if (drives == null)
                                    {
                                        // The drive list is fetched at most once, and only when
                                        // some index file is missing.
                                        drives = Win32Helper.GetDrives(GetDrivesOfType.All);
                                    }

                                    foreach (ZalmeliaDriveInfo drive in drives)
                                    {
                                        if (!drive.DriveInfo.IsReady)
                                        {
                                            continue;
                                        }

                                        // The stored path is kept after its first character and
                                        // the drive letter is swapped in. For example,
                                        // "E:\<root>\x.idx" is checked as "F:\<root>\x.idx" on
                                        // drive F. Only the index file and the files folder must
                                        // exist there. The base path is rewritten alongside them
                                        // without its own check.
                                        string checkPath = (drive.DriveInfo.RootDirectory.FullName[0] + location.IndexPath.Substring(1));
                                        string checkFilesPath = (drive.DriveInfo.RootDirectory.FullName[0] + location.IndexFilesPath.Substring(1));
                                        string checkBasePath = (drive.DriveInfo.RootDirectory.FullName[0] + location.IndexBasePath.Substring(1));

                                        if (File.Exists(checkPath) && Directory.Exists(checkFilesPath))
                                        {
                                            // Found the index on a new path
                                            location.IndexPath = checkPath;
                                            location.IndexFilesPath = checkFilesPath;
                                            location.IndexBasePath = checkBasePath;

                                            changesMade = true;
                                            // The first ready drive that holds both the file and
                                            // the folder wins. Later drives are not looked at.
                                            break;
                                        }
                                    }
                                }
                        }
                    }
                }
                catch (Exception oops)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "DoLocationStartup Failed", oops);
                }
                finally
                {
                    Monitor.Exit(this._indexOpenLock);
                }
            }

            return changesMade;
        }

        /// <summary>
        /// Gets the List of non-empty BIID
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member",
            Justification = "BIID is a friendly name")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Life is too short to build a custom collection")]
        public List<BackupItemId> GetNonEmptyBIIDList()
        {
            return GetNonEmptyBIIDList(BackupIndexType.LocalIndex, NullBackupPartnerId);
        }

        /// <summary>
        /// Gets the List of non-empty BIID
        /// </summary>
        /// <param name="type">Backup index type</param>
        /// <param name="backupPartnerId">Backup Partner ID</param>
        /// <returns>List of non-empty BIID</returns>
        /// <remarks>
        /// Rather than reading the registry for each BIID stored in the index, this reads the 
        /// contents of the folder that contains the BIID
        /// </remarks>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Life is too short to build a custom collection")]
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member",
            Justification = "BIID is a friendly name")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Does not have to be 100% accurate - 95% is OK")]
        public List<BackupItemId> GetNonEmptyBIIDList(BackupIndexType type, int backupPartnerId)
        {
            List<BackupItemId> list = new List<BackupItemId>();

            try
            {
                foreach (BackupIndexKey key in this._backupIndexLocationDictionary.Keys)
                {
                    if (key.Type != type)
                    {
                        continue;
                    }

                    // NullBackupPartnerId (-1) acts as a wildcard here. With -1, every partner id
                    // of the given type is included.
                    if (NullBackupPartnerId != backupPartnerId && key.BackupPartnerId != backupPartnerId)
                    {
                        continue;
                    }

                    ZalvoRix.FolderRecord rootRecord = null;
                    // This opens, and may create, each matching index, and the opened index stays
                    // cached afterwards. The "." lookup is expected to return exactly the root
                    // record. Zero or several results mean the index adds nothing to the list.
                    List<ZalvoRix.FolderRecord> results = this.GetBackupIndexForSerial(key.Serial, key.BackupPartnerId, key.Type).GetFoldersInFolder(".", null);
                    if (1 == results.Count)
                    {
                        // Root folder record
                        rootRecord = results[0];
                    }

                    if (rootRecord != null && rootRecord.FileSetList != null)
                    {
                        // Add the file set list to the BIID cache list
                        foreach (ushort u in rootRecord.FileSetList)
                        {
                            BackupItemId biid = (BackupItemId)u;
                            // An id equal to default(BackupItemId) (zero) is never added, and an
                            // id found in several indexes is added only once.
                            if (default(BackupItemId) != biid && !list.Contains(biid))
                            {
                                // New id - add
                                list.Add(biid);
                            }
                        }
                    }
                }
            }
            catch (Exception oops)
            {
                // Any failure ends the scan early and returns whatever was collected up to that
                // point, so the list can be partial.
                ElvaTor.DiagHelper.LogException(DiagSeverity.Error, "GetNonEmptyBIIDList failed", oops);
            }

            return list;
        }

        /// <summary>
        /// Deletes registry items for the supplied index and id
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Registry Id</param>
        public void DeleteIndexRegistryItems(string serial, BackupIndexRegistryId id)
        {
            this.DeleteIndexRegistryItems(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id);
        }

        /// <summary>
        /// Deletes registry items for the supplied index and id
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="id">Registry Id</param>
        public void DeleteIndexRegistryItems(string serial, int backupPartnerId, BackupIndexType type, BackupIndexRegistryId id)
        {
            this.DeleteIndexRegistryItems(new BackupIndexKey(serial, backupPartnerId, type), id);
        }

        /// <summary>
        /// Deletes registry items for the supplied index and id
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <param name="id">Registry Id</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        public void DeleteIndexRegistryItems(BackupIndexKey key, BackupIndexRegistryId id)
        {
            try
            {
                this.GetBackupIndexForKey(key).RemoveRegistryRecords(
                    (uint)id,
                    ZalvoRix.RegistryRecord.Wildcard,
                    ZalvoRix.RegistryRecord.Wildcard);
            }
            catch (Exception oops)
            {
                ElvaTor.DiagHelper.LogException(
                    DiagSeverity.Error, 
                    string.Format(CultureInfo.InvariantCulture,"DeleteIndexRegistryItems failed: {0}, {1}", key, id), 
                    oops);
            }
        }

        /// <summary>
        /// Deletes a registry value
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Value to delete</param>
        /// <param name="type">Type to delete</param>
        /// <param name="subType">Sub Type to delete</param>
        public void DeleteIndexRegistryItem(string serial, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.DeleteIndexRegistryItem(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id, type, subType);
        }

        /// <summary>
        /// Deletes a registry value
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Value to delete</param>
        /// <param name="type">Type to delete</param>
        /// <param name="subType">Sub Type to delete</param>
        public void DeleteIndexRegistryItem(string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.DeleteIndexRegistryItem(new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Deletes a registry value
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <param name="id">Value to delete</param>
        /// <param name="type">Type to delete</param>
        /// <param name="subType">Sub Type to delete</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        public void DeleteIndexRegistryItem(BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            try
            {
                this.GetBackupIndexForKey(key).RemoveRegistryRecords((uint)id, type, subType);
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "DeleteIndexRegistryItem failed: {0}, {1}, {2}, {3}",
                    key, id, type, subType), oops);
            }
        }

        /// <summary>
        /// Sets a registry integer
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public void SetIndexRegistryInt(int value, string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.SetIndexRegistryInt(value, new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Sets a registry integer
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="key">Index Key</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        public void SetIndexRegistryInt(int value, BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            try
            {
                // BitConverter writes the 4 bytes in machine byte order. GetIndexRegistryInt reads
                // them back the same way.
                byte[] data = BitConverter.GetBytes(value);
                this.WriteIndexRegistryData(ref data, key, id, type, subType);
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "SetIndexRegistryInt failed: {0}, {1}, {2}, {3}, {4}",
                    value, key, id, type, subType), oops);
            }
        }

        /// <summary>
        /// Gets a registry integer
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public int GetIndexRegistryInt(string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            return this.GetIndexRegistryInt(new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Gets a registry integer
        /// </summary>
        /// <param name="key">Index key</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>Value at the registry location, or zero if it's not there</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public int GetIndexRegistryInt(BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            int retVal = 0;

            try
            {
                byte[] data = this.GetIndexRegistryData(key, id, type, subType);
                if (data != null)
                {
                    // Only the first 4 bytes are read. Data shorter than 4 bytes throws, and the
                    // catch below turns that into 0. A stored zero and a missing value also both
                    // return 0.
                    retVal = BitConverter.ToInt32(data, 0);
                }
            }
            catch (Exception oops)
            {
                retVal = 0;
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "GetIndexRegistryInt failed: {0}, {1}, {2}, {3}",
                    key, id, type, subType), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Sets a registry string
        /// </summary>
        /// <param name="toSet">String to set</param>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public void SetIndexRegistryString(string toSet, string serial, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.SetIndexRegistryString(toSet, new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id, type, subType);
        }

        /// <summary>
        /// Sets a registry string
        /// </summary>
        /// <param name="toSet">String to set</param>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public void SetIndexRegistryString(string toSet, string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.SetIndexRegistryString(toSet, new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Sets a registry string
        /// </summary>
        /// <param name="toSet">String to set</param>
        /// <param name="key">Index key</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        public void SetIndexRegistryString(string toSet, BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            try
            {
                // Empty strings are saved as zero-length data
                byte[] data = System.Text.Encoding.Unicode.GetBytes(toSet);
                // For example, "ab" is stored as 4 bytes. A null toSet throws inside GetBytes and
                // is only logged.
                this.WriteIndexRegistryData(ref data, key, id, type, subType);
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "SetIndexRegistryString failed: {0}, {1}, {2}, {3}, {4}",
                    toSet, key, id, type, subType), oops);
            }
        }

        /// <summary>
        /// Gets a registry string
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>String stored at the registry location, or empty string if it's not there</returns>
        public string GetIndexRegistryString(string serial, BackupIndexRegistryId id, uint type, uint subType)
        {
            return this.GetIndexRegistryString(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id, type, subType);
        }

        /// <summary>
        /// Gets a registry string
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>String stored at the registry location, or empty string if it's not there</returns>
        public string GetIndexRegistryString(string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            return this.GetIndexRegistryString(new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Gets a registry string
        /// </summary>
        /// <param name="key">Index key</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>String stored at the registry location, or empty string if it's not there</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public string GetIndexRegistryString(BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            string retVal = string.Empty;

            try
            {
                byte[] data = this.GetIndexRegistryData(key, id, type, subType);
                if (data != null)
                {
                    // The data is decoded as UTF-16 to match SetIndexRegistryString. Zero-length
                    // data gives an empty string, the same result as a missing record.
                    retVal = System.Text.Encoding.Unicode.GetString(data);
                }
            }
            catch (Exception oops)
            {
                retVal = string.Empty;
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "GetIndexRegistryString failed: {0}, {1}, {2}, {3}",
                    key, id, type, subType), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Sets a registry icon
        /// </summary>
        /// <param name="toSet">Icon to set</param>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public void SetIndexRegistryIcon(Icon toSet, string serial, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.SetIndexRegistryIcon(toSet, new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id, type, subType);
        }

        /// <summary>
        /// Sets a registry icon
        /// </summary>
        /// <param name="toSet">Icon to set</param>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        public void SetIndexRegistryIcon(Icon toSet, string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            this.SetIndexRegistryIcon(toSet, new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Sets a registry icon
        /// </summary>
        /// <param name="toSet">Icon to set</param>
        /// <param name="key">Index key</param>
        /// <param name="id">Value to set</param>
        /// <param name="type">Type to set</param>
        /// <param name="subType">Sub Type to set</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public void SetIndexRegistryIcon(Icon toSet, BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            // A null icon leaves any existing record unchanged instead of clearing it.
            if (toSet == null)
            {
                // Do nothing
                return;
            }

            try
            {
                byte[] data = null;

                // Convert it to a PNG bitmap and stream that in
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // PNG keeps the alpha channel of the icon. The data is read back by
                    // GetIndexRegistryBitmap as a Bitmap, not an Icon.
                    toSet.ToBitmap().Save(memoryStream, ImageFormat.Png);
                    data = memoryStream.ToArray();
                }

                // Write the data
                this.WriteIndexRegistryData(ref data, key, id, type, subType);
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "SetIndexRegistryIcon failed: {0}, {1}, {2}, {3}",
                    key, id, type, subType), oops);
            }
        }

        /// <summary>
        /// Gets a registry icon
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>Bitmap, or null if the bitmap does not exist</returns>
        public Bitmap GetIndexRegistryBitmap(string serial, BackupIndexRegistryId id, uint type, uint subType)
        {
            return this.GetIndexRegistryBitmap(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), id, type, subType);
        }

        /// <summary>
        /// Gets a registry icon
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="indexType">Index Type</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        /// <returns>Bitmap, or null if the bitmap does not exist</returns>
        public Bitmap GetIndexRegistryBitmap(string serial, int backupPartnerId, BackupIndexType indexType, BackupIndexRegistryId id, uint type, uint subType)
        {
            return this.GetIndexRegistryBitmap(new BackupIndexKey(serial, backupPartnerId, indexType), id, type, subType);
        }

        /// <summary>
        /// Gets a registry icon
        /// </summary>
        /// <param name="key">Index key</param>
        /// <param name="id">Registry id</param>
        /// <param name="type">Registry type</param>
        /// <param name="subType">Registry sub type</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public Bitmap GetIndexRegistryBitmap(BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            Bitmap retVal = null;

            try
            {
                byte[] data = this.GetIndexRegistryData(key, id, type, subType);
                if (data != null)
                {
                    using (MemoryStream memoryStream = new MemoryStream(data))
                    using (Bitmap streamBitmap = new Bitmap(memoryStream))
                    {
                        retVal = new Bitmap(streamBitmap);
                    }
                }
            }
            catch (Exception oops)
            {
                retVal = null;
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "GetIndexRegistryIcon failed: {0}, {1}, {2}, {3}",
                    key, id, type, subType), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Updates an index header
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="driveLetter">Drive letter of index</param> 
        /// <param name="volumeLabel">Volume label of index</param>
        /// <param name="attributes">Attributes for header</param>
        /// <returns>True if changes were made, false otherwise</returns>
        public bool UpdateIndexHeader(string serial, char driveLetter, string volumeLabel, IndexHeaderVolumeAttributes attributes)
        {
            return this.UpdateIndexHeader(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), driveLetter, volumeLabel, attributes);
        }

        /// <summary>
        /// Updates an index header
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="driveLetter">Drive letter of index</param> 
        /// <param name="volumeLabel">Volume label of index</param>
        /// <param name="attributes">Attributes for header</param>
        /// <returns>True if changes were made, false otherwise</returns>
        public bool UpdateIndexHeader(string serial, int backupPartnerId, BackupIndexType type, char driveLetter, string volumeLabel, IndexHeaderVolumeAttributes attributes)
        {
            return this.UpdateIndexHeader(new BackupIndexKey(serial, backupPartnerId, type), driveLetter, volumeLabel, attributes);
        }

        /// <summary>
        /// Updates an index header
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <param name="driveLetter">Drive letter of index</param> 
        /// <param name="volumeLabel">Volume label of index</param>
        /// <param name="attributes">Attributes for header</param>
        /// <returns>True if changes were made, false otherwise</returns>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly",
            Justification = "Incorrect warning")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public bool UpdateIndexHeader(BackupIndexKey key, char driveLetter, string volumeLabel, IndexHeaderVolumeAttributes attributes)
        {
            bool madeChanges = false;

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (key.Serial == null)
            {
                throw new ArgumentNullException("serial");
            }
            if (volumeLabel == null)
            {
                throw new ArgumentNullException("volumeLabel");
            }
            // Serials are exactly 8 characters. The same rule is applied in GetBackupIndexForKey,
            // AddLocationForSerial and UpdateLocationFromLocator.
            if (key.Serial.Length != 8)
            {
                throw new ArgumentException("serial parameter must be" + 8.ToString(CultureInfo.InvariantCulture) + " characters long", "key.Serial.Length");
            }
            // Only ASCII letters of either case are accepted, or the root '/' of a machine without drive letters.
            if ((driveLetter < 'a' || driveLetter > 'z') && driveLetter != '/')
            {
                if (driveLetter < 'A' || driveLetter > 'Z')
                {
                    throw new ArgumentException("driveLetter parameter must be between a-z or A-Z", "driveLetter");
                }
            }

            // No thread-safety for setting the header
            ZalvoRix.SetHeaderRecord setHeader = new ZalvoRix.SetHeaderRecord();
            setHeader.BackupSetName = string.Empty;
            setHeader.BackupType = 0;
            setHeader.HasActiveBuddies = false;
            setHeader.HasBuddies = false;
            setHeader.HintDriveLetter = driveLetter;
            setHeader.IsEnabled = true;
            // The header records the Windows version of the machine that is running now.
            setHeader.MajorWindowsVersion = (uint)Environment.OSVersion.Version.Major;
            setHeader.MinorWindowsVersion = (uint)Environment.OSVersion.Version.Minor;
            setHeader.Username = string.Empty;
            setHeader.VolumeLabel = volumeLabel;
            setHeader.VolumeSerialNumber = key.Serial;
            setHeader.VolumeAttributes = (uint)attributes;

            // GetBackupIndexForKey adds a location if the supplied key has none
            if (!this.GetBackupIndexForKey(key).SetHeader(setHeader))
            {
                throw new InvalidOperationException("SetHeader returned false while trying to update Backup Index for " + key.ToString());
            }

            // The location is non-null here because GetBackupIndexForKey added one if it was
            // missing. The header is always written, but the return value reflects only the hint
            // letter and label changes.
            BackupIndexLocation location = this.GetLocationForKey(key);
            if (location.HintLetter != driveLetter)
            {
                location.HintLetter = driveLetter;
                madeChanges = true;
            }
            if (location.VolumeLabel != volumeLabel)
            {
                location.VolumeLabel = volumeLabel;
                madeChanges = true;
            }

            return madeChanges;
        }

        /// <summary>
        /// Accessor for known locations
        /// </summary>
        /// <returns>List of known locations</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Life is too short to build a custom collection")]
        public List<BackupIndexLocation> GetKnownLocations()
        {
            return this.GetKnownLocations(BackupIndexType.LocalIndex);
        }

        /// <summary>
        /// Accessor for known locations
        /// </summary>
        /// <param name="type">Index type to get</param>
        /// <returns>List of known locations</returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Life is too short to build a custom collection")]
        public List<BackupIndexLocation> GetKnownLocations(BackupIndexType type)
        {
            List<BackupIndexLocation> list = new List<BackupIndexLocation>();

            foreach (BackupIndexLocation location in _backupIndexLocationDictionary.Values)
            {
                if (location.Type == type)
                {
                    list.Add(location);
                }
            }

            return list;
        }

        /// <summary>
        /// Accessor for all known locations
        /// </summary>
        /// <returns>List of all known locations</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification = "This is a method, not a property")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists",
            Justification = "Life is too short to build a custom collection")]
        public List<BackupIndexLocation> GetAllLocations()
        {
            List<BackupIndexLocation> list = new List<BackupIndexLocation>();

            foreach (BackupIndexLocation location in _backupIndexLocationDictionary.Values)
            {
                list.Add(location);
            }

            return list;
        }

        /// <summary>
        /// Gets the path of the index file
        /// </summary>
        /// <param name="serial">Serial number to get path for</param>
        /// <returns>Path of the index file, or null if no location exists for the index</returns>
        public string GetIndexPathForSerial(string serial)
        {
            return this.GetIndexPathForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Gets the path of the index file
        /// </summary>
        /// <param name="serial">Serial number to get path for</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>Path of the index file, or null if no location exists for the index</returns>
        public string GetIndexPathForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            return this.GetIndexPathForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Gets the path of the index file
        /// </summary>
        /// <param name="key">Index key</param>
        /// <returns>Path of the index file, or null if no location exists for the index</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetIndexPathForKey(BackupIndexKey key)
        {
            string retVal = null;

            try
            {
                // A null key or an unknown key gives null rather than throwing.
                if (key != null && _backupIndexLocationDictionary.ContainsKey(key))
                {
                    retVal = _backupIndexLocationDictionary[key].IndexPath;
                }
            }
            catch
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the files path of an index
        /// </summary>
        /// <param name="serial">Serial number to get path for</param>
        /// <returns>Files path of the index, 
        /// or null if no location exists for the index</returns>
        public string GetFilesPathForSerial(string serial)
        {
            return this.GetFilesPathForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Gets the files path of an index
        /// </summary>
        /// <param name="serial">Serial number to get path for</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>Files path of the index, 
        /// or null if no location exists for the index</returns>
        public string GetFilesPathForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            return this.GetFilesPathForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Gets the files path of an index
        /// </summary>
        /// <param name="key">Index key</param>
        /// <returns>Files path of the index, 
        /// or null if no location exists for the index</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetFilesPathForKey(BackupIndexKey key)
        {
            string retVal = null;

            try
            {
                if (key != null && _backupIndexLocationDictionary.ContainsKey(key))
                {
                    retVal = _backupIndexLocationDictionary[key].IndexFilesPath;
                }
            }
            catch
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the instance guid for the supplied serial
        /// </summary>
        /// <param name="serial">Serial number to get guid for</param>
        /// <returns>guid.Empty if no location is found</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public System.Guid GetGuidForSerial(string serial)
        {
            System.Guid retVal = System.Guid.Empty;

            try
            {
                if (serial != null)
                {
                    BackupIndexKey key = new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex);
                    if (_backupIndexLocationDictionary.ContainsKey(key))
                    {
                        // Only the local key with the three-part constructor is looked up here.
                        retVal = _backupIndexLocationDictionary[key].InstanceGuid;
                    }
                }
            }
            catch
            {
                retVal = Guid.Empty;
            }

            return retVal;
        }

        /// <summary>
        /// Accessor for locations for serial
        /// </summary>
        /// <param name="serial">Serial number to check</param>
        /// <returns>Location for serial number, or null if none exists</returns>
        public BackupIndexLocation GetLocationForSerial(string serial)
        {
            return this.GetLocationForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Accessor for locations for serial
        /// </summary>
        /// <param name="serial">Serial number to check</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>Location for serial number, or null if none exists</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public BackupIndexLocation GetLocationForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            return this.GetLocationForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Accessor for locations for serial
        /// </summary>
        /// <param name="key">Key to find</param>
        /// <returns>Location for serial number, or null if none exists</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public BackupIndexLocation GetLocationForKey(BackupIndexKey key)
        {
            BackupIndexLocation retVal = null;

            try
            {
                if (key != null && _backupIndexLocationDictionary.ContainsKey(key))
                {
                    retVal = _backupIndexLocationDictionary[key];
                }
            }
            catch
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Boolean accessor determining if a location exists for the supplied serial number
        /// </summary>
        /// <param name="serial">Serial number to check</param>
        /// <returns>True if a location for this serial number exists</returns>
        public bool HasLocationForSerial(string serial)
        {
            return this.HasLocationForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Boolean accessor determining if a location exists for the supplied serial number
        /// </summary>
        /// <param name="serial">Serial number to check</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>True if a location for this serial number exists</returns>
        public bool HasLocationForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            return this.HasLocationForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Boolean accessor determining if a location exists for the supplied index key
        /// </summary>
        /// <param name="key">Key to check</param>
        /// <returns>True if a location for this key exists</returns>
        public bool HasLocationForKey(BackupIndexKey key)
        {
            return null != this.GetLocationForKey(key);
        }

        /// <summary>
        /// Accessor for the index for a serial number, creating the index if required
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <returns>Backup Index</returns>
        public ZalvoRix.BackupIndex GetBackupIndexForSerial(string serial)
        {
            return this.GetBackupIndexForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Accessor for the index for a serial number, creating the index if required
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>Backup Index</returns>
        public ZalvoRix.BackupIndex GetBackupIndexForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            return this.GetBackupIndexForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Accessor for the index for a key, creating the index if required
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <returns>Backup Index</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", 
            Justification="Not for display to end user")]
        public ZalvoRix.BackupIndex GetBackupIndexForKey(BackupIndexKey key)
        {
            // The wait is bounded by MonitorTryEnterWait (360000 ms, six minutes), and a
            // TimeoutException is thrown instead of blocking forever. GetIndexStatus turns that
            // exception into Busy. Monitor is re-entrant, so callers that already hold this lock
            // on the same thread do not wait: FindOrphanedLocations, UpgradeIndexesFor200,
            // RepairIndex and MoveIndex.
            ZalvoRix.BackupIndex backupIndex = null;
            if(!Monitor.TryEnter(_indexOpenLock, MonitorTryEnterWait))
            {
                throw new System.TimeoutException();
            }

            try
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                if (key.Serial == null)
                {
                    throw new ArgumentNullException("key.Serial", "key.Serial parameter must not be null");
                }
                if (key.Serial.Length != 8)
                {
                    throw new ArgumentException("key.Serial parameter must be" + 8.ToString(CultureInfo.InvariantCulture) + " characters long", "key.Serial");
                }

                // When a key has no location, a drive is chosen and a new location is added with
                // AllowCreate set to true. So asking for an index that was never seen creates
                // folders and a locator file, and the open below then creates an empty index.
                if (!this._backupIndexLocationDictionary.ContainsKey(key))
                {
                    this.ChooseAndAddLocationForKey(key, 0);
                }

                // If allowCreate is true in the location, we implicitly give it permission to create the index
                bool allowCreate = this._backupIndexLocationDictionary[key].AllowCreate;

                if (!this._backupIndexDictionary.ContainsKey(key))
                {
                    DiagHelper.LogMessage(DiagSeverity.Info, string.Format(CultureInfo.InvariantCulture, "Loading Backup Index {0} (Allow Create = {1})", key, this._backupIndexLocationDictionary[key].AllowCreate));

                    this._backupIndexDictionary.Add(key,
                        ZalvoRix.BackupIndex.OpenBackupIndexObject(
                        this._backupIndexLocationDictionary[key].IndexPath,
                        this._backupIndexLocationDictionary[key].IndexFilesPath,
                        this._backupIndexLocationDictionary[key].AllowCreate,
                        this._zalmeliaSecrets));
                }
                else if (null == this._backupIndexDictionary[key])
                {
                    DiagHelper.LogMessage(DiagSeverity.Info, string.Format(CultureInfo.InvariantCulture, "Loading Backup Index {0} (Allow Create = {1})", key, this._backupIndexLocationDictionary[key].AllowCreate));

                    this._backupIndexDictionary[key] =
                        ZalvoRix.BackupIndex.OpenBackupIndexObject(
                        this._backupIndexLocationDictionary[key].IndexPath,
                        this._backupIndexLocationDictionary[key].IndexFilesPath,
                        this._backupIndexLocationDictionary[key].AllowCreate,
                        this._zalmeliaSecrets);
                }

                // Once the index has opened, AllowCreate is cleared so that later opens never
                // build a fresh index over it. The settings are saved so that the cleared flag
                // survives a restart. This also runs when the index was already cached but the
                // location still had the flag set.
                if (allowCreate)
                {
                    // Clear true flag after opening (or if previously opened)
                    this._backupIndexLocationDictionary[key].AllowCreate = false;

                    // Save location data with this new setting
                    UserSettings.Settings.Save(PersistItems.BackupIndexManager);
                }

                backupIndex = this._backupIndexDictionary[key];
            }
            finally
            {
                Monitor.Exit(this._indexOpenLock);
            }

            return backupIndex;
        }

        /// <summary>
        /// Releases unmanaged resources held by the index for a serial number
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        public void UnloadBackupIndexForSerial(string serial)
        {
            this.UnloadBackupIndexForKey(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Releases unmanaged resources held by the index for a serial number
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        public void UnloadBackupIndexForSerial(string serial, int backupPartnerId, BackupIndexType type)
        {
            this.UnloadBackupIndexForKey(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Releases unmanaged resources held by the index for a serial number
        /// </summary>
        /// <param name="key">Index key</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Trying to unload - really, who cares?")]
        public void UnloadBackupIndexForKey(BackupIndexKey key)
        {
            // A null key or serial returns quietly, before the lock is taken.
            if(key == null || key.Serial == null)
            {
                return;
            }

            if(!Monitor.TryEnter(_indexOpenLock, MonitorTryEnterWait))
            {
                throw new System.TimeoutException();
            }

            try
            {
                if ( _backupIndexDictionary.ContainsKey(key) && _backupIndexDictionary[key] != null)
                {
                    DiagHelper.LogMessage(DiagSeverity.Info, string.Format(CultureInfo.InvariantCulture, "Releasing Backup Index {0}", key));
                    ZalvoRix.BackupIndex.ReleaseBackupIndexObject(this._backupIndexDictionary[key]);
                }
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "Failed to release Backup Index {0}", key), oops);
            }
            finally
            {
                if (_backupIndexDictionary.ContainsKey(key))
                {
                    // Over-write cached value
                    _backupIndexDictionary[key] = null;
                }

                Monitor.Exit(this._indexOpenLock);
            }
        }

        /// <summary>
        /// Determines if the index for a serial number is loaded
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <returns>True if the index is currently loaded, false if it is not</returns>
        public bool IsIndexForSerialLoaded(string serial)
        {
            return IsIndexForKeyLoaded(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Determines if the index for a serial number is loaded
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <returns>True if the index is currently loaded, false if it is not</returns>
        public bool IsIndexForSerialLoaded(string serial, int backupPartnerId, BackupIndexType type)
        {
            return IsIndexForKeyLoaded(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Determines if the index for a serial number is loaded
        /// </summary>
        /// <param name="key">Index key</param>
        /// <returns>True if the index is currently loaded, false if it is not</returns>
        public bool IsIndexForKeyLoaded(BackupIndexKey key)
        {
            bool retVal = false;

            try
            {
                if (key != null && key.Serial != null)
                {
                    // A key with no location counts as not loaded.
                    string indexPath = this.GetIndexPathForKey(key);
                    if (indexPath != null)
                    {
                        // Open handles held in this process are counted first. The service is
                        // asked only when that count is zero and the service is running. The path
                        // is converted to its physical form before being sent to the service.
                        if (ZalvoRix.BackupIndex.GetBackupIndexObjectOpenCount(indexPath) > 0)
                        {
                            retVal = true;
                        }

                        if (!retVal && UserSettings.Settings.IsDortaVikAlive())
                        {
                            // DortaVik is up - check if it's got the index open
                            indexPath = ElvaTor.PathUtils.GetPhysicalPath(indexPath);
                            if (0 < UserSettings.Settings.CsConn.DortaVikCtrl.GetBackupIndexObjectOpenCount(indexPath))
                            {
                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "IsIndexForKeyLoaded failed for {0}", key), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Releases unmanaged resources held by all loaded indexes
        /// </summary>
        public void UnloadAll()
        {
            List<BackupIndexKey> keyList = new List<BackupIndexKey>();

            // The keys are copied into a list first. UnloadBackupIndexForKey assigns a new value
            // to each key it visits, and on .NET Framework changing a Dictionary while its Keys
            // collection is being enumerated throws InvalidOperationException.
            foreach (BackupIndexKey key in this._backupIndexDictionary.Keys)
            {
                keyList.Add(key);
            }
            foreach (BackupIndexKey key in keyList)
            {
                this.UnloadBackupIndexForKey(key);
            }
        }

        /// <summary>
        /// Test an index status to see whether it could be considered "bad"
        /// </summary>
        /// <param name="status">Status to test</param>
        /// <returns>True if status is anything other than ExpectedFilesPresent, Busy or Ok</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", 
            Justification = "Not for display to end user")]
        public static bool IndexStatusIsBad(BackupIndexStatus status)
        {
            BackupIndexStatus localStatus = status;
            switch (localStatus)
            {
                case BackupIndexStatus.Busy:
                case BackupIndexStatus.ExpectedFilesPresent:
                case BackupIndexStatus.Ok:
                {
                    return false;
                }

                case BackupIndexStatus.Unknown:
                case BackupIndexStatus.ExpectedFilesMissing:
                case BackupIndexStatus.Bad:
                case BackupIndexStatus.AccessDenied:
                {
                    return true;
                }

                // Any status value not listed here throws, so a new BackupIndexStatus member needs
                // a case added.
                default:
                {
                    throw new InvalidOperationException("Unexpected BackupIndexStatus");
                }
            }
        }

        /// <summary>
        /// Determines how "healthy" an index is
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="fullVerify">True to do a full open index verify (slow), false for a fast check for missing files and folders</param>
        /// <param name="unload">True to unload the index after verifying</param>
        /// <returns>BackupIndexStatus</returns>
        public BackupIndexStatus GetIndexStatus(string serial, bool fullVerify, bool unload)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }

            return this.GetIndexStatus(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), fullVerify, unload);
        }

        /// <summary>
        /// Determines how "healthy" an index is
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="fullVerify">True to do a full open index verify (slow), false for a fast check for missing files and folders</param>
        /// <param name="unload">True to unload the index after verifying</param>
        /// <returns>BackupIndexStatus</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Who cares if an index fails open, just interpret that as a return of Bad")]
        public BackupIndexStatus GetIndexStatus(string serial, int backupPartnerId, BackupIndexType type, bool fullVerify, bool unload)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }

            return this.GetIndexStatus(new BackupIndexKey(serial, backupPartnerId, type), fullVerify, unload);
        }

        /// <summary>
        /// Determines how "healthy" an index is
        /// </summary>
        /// <param name="key">Index key</param>
        /// <param name="fullVerify">True to do a full open index verify (slow), false for a fast check for missing files and folders</param>
        /// <param name="unload">True to unload the index after verifying</param>
        /// <returns>BackupIndexStatus</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Who cares if an index fails open, just interpret that as a return of Bad")]
        public BackupIndexStatus GetIndexStatus(BackupIndexKey key, bool fullVerify, bool unload)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            BackupIndexStatus status = BackupIndexStatus.Unknown;

            // A missing location throws rather than returning a status. GetBackupIndexForKey in
            // the full verify would otherwise choose and add a brand new location.
            if (!this.HasLocationForKey(key))
            {
                // No point continuing with this function
                throw new InvalidOperationException("There is no location for " + key.ToString());
            }

            // A loaded index is reported as Busy without any file checks. The exclusive open
            // further down would fail while another handle holds the file.
            if (this.IsIndexForKeyLoaded(key))
            {
                status = BackupIndexStatus.Busy;
            }
            else
            {
                status = BackupIndexStatus.ExpectedFilesPresent;

                try
                {
                    BackupIndexLocation location = this.GetLocationForKey(key);

                    // Base path
                    if (status == BackupIndexStatus.ExpectedFilesPresent)
                    {
                        if (!Directory.Exists(location.IndexBasePath))
                        {
                            status = BackupIndexStatus.ExpectedFilesMissing;
                        }
                        else
                        {
                            // Check path enumeration - throws UnauthorizedAccessException if access is denied
                            DirectoryInfo p = new DirectoryInfo(location.IndexBasePath);
                            p.GetFiles();
                        }
                    }

                    // Files path
                    if (status == BackupIndexStatus.ExpectedFilesPresent)
                    {
                        if (!Directory.Exists(location.IndexFilesPath))
                        {
                            status = BackupIndexStatus.ExpectedFilesMissing;
                        }
                        else
                        {
                            // Check path enumeration - throws UnauthorizedAccessException if access is denied
                            DirectoryInfo p = new DirectoryInfo(location.IndexFilesPath);
                            p.GetFiles();
                        }
                    }

                    // Index path (but only if AllowCreate is not set, otherwise index doesn't exist yet)
                    if (!location.AllowCreate && status == BackupIndexStatus.ExpectedFilesPresent)
                    {
                        // The index should exist
                        if (!File.Exists(location.IndexPath))
                        {
                            status = BackupIndexStatus.ExpectedFilesMissing;
                        }
                        else
                        {
                            // Check file open for write - throws UnauthorizedAccessException if access is denied
                            FileStream f = null;
                            try
                            {
                                // There's no DemandWrite on File.OpenWrite
                                f = File.Open(location.IndexPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                            }
                            finally
                            {
                                if (f != null)
                                {
                                    f.Close();
                                }
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException uaex)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "GetIndexStatus failed (permission checks) for " + key.ToString(), uaex);
                    status = BackupIndexStatus.AccessDenied;
                }
                catch (Exception oops)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "GetIndexStatus failed (file checks) for " + key.ToString(), oops);
                    status = BackupIndexStatus.ExpectedFilesMissing;
                }

                if (fullVerify && status == BackupIndexStatus.ExpectedFilesPresent)
                {
                    try
                    {
                        // Ok is assumed before the open, and any exception overwrites it. If
                        // unload is false, the verified index stays open and cached afterwards.
                        status = BackupIndexStatus.Ok;
                        this.GetBackupIndexForKey(key);
                        if (unload)
                        {
                            this.UnloadBackupIndexForKey(key);
                        }
                    }
                    catch (System.TimeoutException)
                    {
                        status = BackupIndexStatus.Busy;
                    }
                    catch (Exception oops)
                    {
                        DiagHelper.LogException(DiagSeverity.Error, "GetIndexStatus failed (index open checks) for " + key.ToString(), oops);
                        status = BackupIndexStatus.Bad;
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Upgrade all indexes from an older version
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public void UpgradeIndexesFor200()
        {
            if (!Monitor.TryEnter(this._indexOpenLock, MonitorTryEnterWait))
            {
                throw new System.TimeoutException();
            }

            try
            {
                // A copy of the locations is iterated, so the calls below can change the
                // dictionary without breaking the loop. A failure on one location is logged, and
                // the loop moves on to the next.
                List<BackupIndexLocation> locationList = this.GetAllLocations();
                foreach (BackupIndexLocation location in locationList)
                {
                    try
                    {
                        // Each index is opened and then released straight away. The open itself
                        // performs whatever upgrade the library applies. The outer lock is held
                        // throughout, and the inner calls re-enter it on the same thread.
                        BackupIndexKey key = new BackupIndexKey(location.Serial, location.BackupPartnerId, location.Type, location.InstanceGuid);
                         this.GetBackupIndexForKey(key);
                        this.UnloadBackupIndexForKey(key);
                    }
                    catch (Exception oops)
                    {
                        DiagHelper.LogException(DiagSeverity.Warning, "UpgradeIndexesFor200 failed for " + location.ToString(), oops);
                    }
                }

                // Unload all indexes
                this.UnloadAll();
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "UpgradeIndexesFor200 failed", oops);
            }
            finally
            {
                Monitor.Exit(this._indexOpenLock);
            }
        }

        /// <summary>
        /// Repairs an index
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <remarks>Will delete the index at the supplied serial number SILENTLY - no error, no message, even 
        /// if you had good backups of expensive photos archived in that index!</remarks>
        public void RepairIndex(string serial)
        {
            this.RepairIndex(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex));
        }

        /// <summary>
        /// Repairs an index
        /// </summary>
        /// <param name="serial">Serial number of index</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <remarks>Will delete the index at the supplied serial number SILENTLY - no error, no message, even 
        /// if you had good backups of expensive photos archived in that index!</remarks>
        public void RepairIndex(string serial, int backupPartnerId, BackupIndexType type)
        {
            this.RepairIndex(new BackupIndexKey(serial, backupPartnerId, type));
        }

        /// <summary>
        /// Repairs an index
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <remarks>Will delete the index at the supplied key SILENTLY - no error, no message, even 
        /// if you had good backups of expensive photos archived in that index!</remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Open failure is OK in this case")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public void RepairIndex(BackupIndexKey key)
        {
            if (!Monitor.TryEnter(this._indexOpenLock, MonitorTryEnterWait))
            {
                throw new System.TimeoutException();
            }

            try
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                if (key.Serial == null)
                {
                    throw new ArgumentNullException("key.Serial");
                }

                if (!this.HasLocationForKey(key))
                {
                    throw new InvalidOperationException("No location exists for " + key.ToString());
                }

                if (this.IsIndexForKeyLoaded(key))
                {
                    throw new InvalidOperationException("Can't repair open index " + key.ToString());
                }

                Exception exception;
                BackupIndexLocation location = this.GetLocationForKey(key);
                BackupIndexKey saveKey = key;

                // Avoids us messing around if the index isn't bad in the first place
                if (!OpenIndexFails(location, out exception))
                {
                    return;
                }

                // See if we can fix it by putting in missing path elements (survivable if we don't have permission)
                string locatorPath = GetLocatorPathFromLocation(location);
                // Missing folders and the locator are put back on a best-effort basis. Failures,
                // for example a lack of permission, are ignored, and the open probes that follow
                // decide the outcome.
                try
                {
                    if (!Directory.Exists(location.IndexBasePath))
                    {
                        Directory.CreateDirectory(location.IndexBasePath);
                    }

                    if (!Directory.Exists(location.IndexFilesPath))
                    {
                        Directory.CreateDirectory(location.IndexFilesPath);
                    }

                    if (!File.Exists(locatorPath))
                    {
                        CreateLocatorFile(locatorPath, key.Serial, key.BackupPartnerId, key.Type, key.InstanceGuid, location.ZalmeliaSecretsHash);
                    }
                }
                catch
                {
                }

                // See if that fixed it
                if (!OpenIndexFails(location, out exception))
                {
                    // Yes - exit OK 
                    return;
                }

                // No - that didn't fix it, try now allowing the index to be created anew
                location.AllowCreate = true;
                if (!OpenIndexFails(location, out exception))
                {
                    // That worked - exit
                    return;
                }

                // That didn't work either, time for the nuclear option

                // Delete locator file
                try
                {
                    File.Delete(locatorPath);
                }
                catch
                {
                }

                // Remove location from dictionary
                this._backupIndexLocationDictionary.Remove(saveKey);

                // Add new location, for completely new/empty index
                BackupIndexLocation newLocation = this.ChooseAndAddLocationForKey(key, 0);
                if (OpenIndexFails(newLocation, out exception))
                {
                    // Game over - you lose
                    throw new InvalidOperationException("Failed to repair index " + key.ToString(), exception);
                }
            }
            finally
            {
                Monitor.Exit(this._indexOpenLock);
            }
        }

        /// <summary>
        /// Deletes an existing index
        /// </summary>
        /// <param name="location">Backup index location to delete</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Hey, we've got to stop somewhere")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public void DeleteIndex(BackupIndexLocation location)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(location.IndexFilesPath);
                
                if (dir.Exists)
                {
                    // Part 1 - files in base path and sub-folders
                    FileInfo[] backupFileTree = dir.GetFiles(Properties.Settings.Default.BackupIndexManager_BackupFileFilter, SearchOption.AllDirectories);
                    foreach (FileInfo file in backupFileTree)
                    {
                        File.Delete(file.FullName);
                    }

                    // Part 2 - xml files in base path and sub-folders
                    FileInfo[] xmlFileTree = dir.GetFiles(Properties.Settings.Default.BackupIndexManager_XMLFilter, SearchOption.AllDirectories);
                    foreach (FileInfo file in xmlFileTree)
                    {
                        File.Delete(file.FullName);
                    }

                    // Part 3 - folders that have been emptied by files above
                    DirectoryInfo[] pathList = dir.GetDirectories();
                    foreach (DirectoryInfo path in pathList)
                    {
                        MiscHelper.DeleteFolderIfEmpty(path.FullName);
                    }
                }

                MiscHelper.DeleteFolderIfEmpty(location.IndexFilesPath);

                string locatorPath = GetLocatorPathFromLocation(location);
                if (File.Exists(locatorPath))
                {
                    File.Delete(locatorPath);
                }

                if (File.Exists(location.IndexPath))
                {
                    // The library deletes the index file, given the base path and the bare file
                    // name.
                    ZalvoRix.BackupIndex.DeleteBackupIndex(location.IndexBasePath, Path.GetFileName(location.IndexPath));
                }

                MiscHelper.DeleteFolderIfEmpty(location.IndexBasePath);

                // Also check the various folders in hierarchy
                string rootIndexFolder;
                if (BackupIndexType.LocalIndex != location.Type)
                {
                    // For partner indexes the base path sits three levels below the root index
                    // folder. From "X:\<root>\<folder>\42\<serial>" this gives
                    // "X:\<root>\<folder>\42", then "X:\<root>\<folder>", then "X:\<root>". Each
                    // of the two middle folders is removed only if it is empty.
                    string backupIndexPath = Path.GetDirectoryName(location.IndexBasePath);
                    string backupPartnerPath = Path.GetDirectoryName(backupIndexPath);
                    rootIndexFolder = Path.GetDirectoryName(backupPartnerPath);

                    if (Directory.Exists(backupIndexPath))
                    {
                        MiscHelper.DeleteFolderIfEmpty(backupIndexPath);
                    }
                    if (Directory.Exists(backupPartnerPath))
                    {
                        MiscHelper.DeleteFolderIfEmpty(backupPartnerPath);
                    }
                }
                else
                {
                    // For local indexes the base path is "X:\<root>\<serial>", so its parent is
                    // the root index folder.
                    rootIndexFolder = Path.GetDirectoryName(location.IndexBasePath);
                }

                // Only remove the main index folder
                if (Path.GetFileName(rootIndexFolder) == Properties.Settings.Default.DefaultBackupIndexFolder)
                {
                    // Remove the readme if it's the only thing left
                    RemoveIndexReadmeForDrive(rootIndexFolder[0]);

                    // Remove the entire folder if empty
                    MiscHelper.DeleteFolderIfEmpty(rootIndexFolder);
                }

                // The dictionary entry is removed last. If an earlier step throws, the exception
                // is logged and the location stays known. Any cached open index in
                // _backupIndexDictionary is left as it is.
                BackupIndexKey key = new BackupIndexKey(location.Serial, location.BackupPartnerId, location.Type, location.InstanceGuid);
                if (this._backupIndexLocationDictionary.ContainsKey(key))
                {
                    this._backupIndexLocationDictionary.Remove(key);
                }
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "DeleteIndex: Failed to delete index at " + location.IndexBasePath, oops);
            }
        }

        /// <summary>
        /// Gets a full backup index path based on a serial and a new root folder
        /// </summary>
        /// <param name="serial">Index serial</param>
        /// <param name="newBasePath">New root folder</param>
        /// <returns>New backup index path</returns>
        public static string GetFullMovePath(string serial, string newBasePath)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }

            if (newBasePath == null)
            {
                throw new ArgumentNullException("newBasePath");
            }

            // For example, serial "AB12CD34" with base "F:\" and a root folder setting of "Idx"
            // gives "F:\Idx\AB12CD34". MoveIndex builds moveToPath with this same pattern.
            return Path.Combine(newBasePath, string.Format(CultureInfo.InvariantCulture, "{0}" + Path.DirectorySeparatorChar + "{1}", Properties.Settings.Default.DefaultBackupIndexFolder, serial));
        }

        /// <summary>
        /// Moves an existing index to a new root location
        /// </summary>
        /// <param name="serial">Index serial to move</param>
        /// <param name="newBasePath">New root folder location</param>
        public void MoveIndex(string serial, string newBasePath)
        {
            this.MoveIndex(new BackupIndexKey(serial, NullBackupPartnerId, BackupIndexType.LocalIndex), newBasePath);
        }

        /// <summary>
        /// Moves an existing index to a new root location
        /// </summary>
        /// <param name="serial">Index serial to move</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="newBasePath">New root folder location</param>
        public void MoveIndex(string serial, int backupPartnerId, BackupIndexType type, string newBasePath)
        {
            this.MoveIndex(new BackupIndexKey(serial, backupPartnerId, type), newBasePath);
        }

        /// <summary>
        /// Moves an existing index to a new root location
        /// </summary>
        /// <param name="key">Index key</param>
        /// <param name="newBasePath">New root folder location</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public void MoveIndex(BackupIndexKey key, string newBasePath)
        {
            if (!Monitor.TryEnter(this._indexOpenLock, MonitorTryEnterWait))
            {
                throw new System.TimeoutException();
            }

            string moveToPath = string.Empty;
            bool moveComplete = false;
            bool doCleanup = false;
            try
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                if (key.Serial == null)
                {
                    throw new ArgumentNullException("key.Serial");
                }
                if (!this.HasLocationForKey(key))
                {
                    throw new InvalidOperationException("Index Copy Failed: Can't move index " + key.ToString() + " as no index location exists");
                }
                if (newBasePath == null)
                {
                    // Null checks on the key come before the location lookup, because
                    // HasLocationForKey on a null key simply returns false.
                    throw new ArgumentNullException("basePath");
                }
                if (!Directory.Exists(newBasePath))
                {
                    throw new InvalidOperationException("Index Copy Failed: Can't move to " + newBasePath + " as it does not exist");
                }
                if (this.IsIndexForKeyLoaded(key))
                {
                    throw new InvalidOperationException("Index Copy Failed: Can't move index while it's in use");
                }

                // Rough and ready check for sufficient space.
                long requiredSpace = 0;
                BackupIndexLocation originalLocation = this.GetLocationForKey(key);

                // Only the base path is measured. The files path lies inside it for locations
                // built by this class, so the files are counted too. The cluster size passed in
                // belongs to the destination drive, taken from newBasePath[0].
                MiscHelper.GetFolderSize(new DirectoryInfo(originalLocation.IndexBasePath), 
                    ref requiredSpace, 
                    Win32Helper.GetClusterSize(newBasePath[0]), null);

                DriveInfo driveInfo = new DriveInfo(newBasePath);
                if (driveInfo.AvailableFreeSpace < requiredSpace)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, 
                        "Index Copy Failed: Need {0} bytes free on {1} to copy index (available free space is {2} bytes)", 
                        requiredSpace, driveInfo.RootDirectory.FullName, driveInfo.AvailableFreeSpace));
                }

                moveToPath = Path.Combine(newBasePath, string.Format(CultureInfo.InvariantCulture, 
                    "{0}" + Path.DirectorySeparatorChar + "{1}", Properties.Settings.Default.DefaultBackupIndexFolder, key.Serial));
                // This existence check comes before doCleanup is set. That way the cleanup in the
                // finally block can only ever delete a folder that this call created.
                if (Directory.Exists(moveToPath))
                {
                    throw new InvalidOperationException("Index Copy Failed: File folder already exists (" + moveToPath + ")");
                }
                // From here on, clean up on failure
                doCleanup = true;
                Directory.CreateDirectory(moveToPath);

                // Create the files path
                string newFilesPath = Path.Combine(moveToPath, Properties.Settings.Default.BackupIndexManager_FilesPath);
                Directory.CreateDirectory(newFilesPath);

                // The index file is named after the formatted key plus the extension, not after
                // the serial. This matches AddLocationForSerial and UpdateLocationFromLocator, so
                // a later locator scan finds the moved file.
                string newIndexPath = Path.Combine(moveToPath, 
                    string.Format(CultureInfo.InvariantCulture, "{0}{1}", key, Properties.Settings.Default.BackupIndexManager_BackupIndexExtension));
                if (File.Exists(newIndexPath))
                {
                    throw new InvalidOperationException("Index Copy Failed: Index file already exists (" + newIndexPath + ")");
                }

                BackupIndexLocation newLocation = new BackupIndexLocation(
                    originalLocation.Serial,
                    moveToPath,
                    newFilesPath,
                    newIndexPath,
                    originalLocation.AllowCreate,
                    originalLocation.BackupPartnerId,
                    originalLocation.Type,
                    originalLocation.HintLetter,
                    originalLocation.VolumeLabel,
                    originalLocation.RemoteIsCurrent,
                    originalLocation.InstanceGuid,
                    originalLocation.RemoteIsImport,
                    originalLocation.ZalmeliaSecretsHash);

                // Copy any index files from the files path
                DirectoryInfo indexPathInfo = new DirectoryInfo(originalLocation.IndexFilesPath);

                // Files are copied only one folder level deep below the files path. File.Copy
                // without overwrite throws if a target already exists, and that throw triggers the
                // cleanup in the finally block.
                FileInfo[] indexFiles = indexPathInfo.GetFiles();
                foreach (FileInfo f in indexFiles)
                {
                    File.Copy(f.FullName, Path.Combine(newLocation.IndexFilesPath, f.Name));
                }

                // Child directories in filesPath
                DirectoryInfo[] indexDirs = indexPathInfo.GetDirectories();
                foreach (DirectoryInfo d in indexDirs)
                {
                    string newDirName = Path.Combine(newLocation.IndexFilesPath, d.Name);
                    Directory.CreateDirectory(newDirName);
                    FileInfo[] basePathFiles = d.GetFiles();
                    foreach (FileInfo f in basePathFiles)
                    {
                        File.Copy(f.FullName, Path.Combine(newDirName, f.Name));
                    }
                }

                // Copy any index files from the base path
                DirectoryInfo indexBasePathInfo = new DirectoryInfo(originalLocation.IndexBasePath);
                FileInfo[] indexBaseFiles = indexBasePathInfo.GetFiles();
                foreach (FileInfo f in indexBaseFiles)
                {
                    // The base path copy brings the index file and the locator file along, so the
                    // locator travels with the index.
                    File.Copy(f.FullName, Path.Combine(newLocation.IndexBasePath, f.Name));
                }

                // A location still marked AllowCreate has no index file yet, so there is nothing
                // to verify by opening.
                if (!originalLocation.AllowCreate)
                {
                    // Open and release the moved index
                    ZalvoRix.BackupIndex backupIndex = ZalvoRix.BackupIndex.OpenBackupIndexObject(newLocation.IndexPath, newLocation.IndexFilesPath, false, this._zalmeliaSecrets);
                    ZalvoRix.BackupIndex.ReleaseBackupIndexObject(backupIndex);
                }

                // Need to get rid of the original location
                try
                {
                    // DeleteIndex catches and logs its own failures, so the old files may remain.
                    // It also removes the dictionary entry that matches the original location,
                    // which is why the new location is stored only after it returns.
                    this.DeleteIndex(originalLocation);
                }
                catch
                {
                    // The delete failed, but carry on
                }

                // Add the new location for this key
                this._backupIndexLocationDictionary[key] = newLocation;

                // Set flag to indicate all ok at this point
                moveComplete = true;
            }
            finally
            {
                // Only executed if the function above failed
                if (!moveComplete)
                {
                    // Cleanup runs only when the copy stage had begun and the move did not finish.
                    // Early argument and space failures leave the file system untouched.
                    if (doCleanup)
                    {
                        // Failed before completing the move, get rid of the new folder else it will prevent the code working next time
                        try
                        {
                            if (Directory.Exists(moveToPath))
                            {
                                Directory.Delete(moveToPath, true);
                            }
                        }
                        catch (Exception oops)
                        {
                            // Leave it behind
                            DiagHelper.LogException(DiagSeverity.Error, "Tidy of failed move: " + moveToPath, oops);
                        }
                    }
                }

                Monitor.Exit(this._indexOpenLock);
            }
        }

        /// <summary>
        /// Reads locator info and updates manager
        /// </summary>
        /// <param name="locatorPath">Path to locator file</param>
        /// <returns>True if dictionary updated with new location data, false if not</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public bool UpdateLocationFromLocator(string locatorPath)
        {
            if (locatorPath == null)
            {
                return false;
            }

            bool retVal = false;

            try
            {
                if (File.Exists(locatorPath))
                {
                    BackupIndexLocator locatorInfo = BackupIndexLocator.FromLocatorFile(locatorPath);
                    // A locator is accepted only when its serial has 8 characters and its secrets
                    // hash is either zero or equal to this manager's hash.
                    if (locatorInfo.Serial.Length == 8)
                    {
                        if ((locatorInfo.ZalmeliaSecretsHash == 0) || (locatorInfo.ZalmeliaSecretsHash == this._zalmeliaSecretsHash))
                        {
                            BackupIndexKey key = new BackupIndexKey(locatorInfo.Serial, locatorInfo.BackupPartnerId, locatorInfo.Type, locatorInfo.InstanceGuid);
                            string basePath = Path.GetDirectoryName(locatorPath);
                            string indexFilesPath = Path.Combine(basePath, Properties.Settings.Default.BackupIndexManager_FilesPath);
                            // Both the files folder and the index file must be beside the locator,
                            // or the locator is ignored.
                            if (Directory.Exists(indexFilesPath))
                            {
                                string indexPath = Path.Combine(basePath, 
                                    string.Format(CultureInfo.InvariantCulture, "{0}{1}", key, Properties.Settings.Default.BackupIndexManager_BackupIndexExtension));
                                if (File.Exists(indexPath))
                                {
                                    BackupIndexLocation location = new BackupIndexLocation(
                                        locatorInfo.Serial,
                                        basePath,
                                        indexFilesPath,
                                        indexPath,
                                        false,
                                        locatorInfo.BackupPartnerId,
                                        locatorInfo.Type,
                                        '\0',
                                        string.Empty,
                                        false,
                                        locatorInfo.InstanceGuid,
                                        false,
                                        locatorInfo.ZalmeliaSecretsHash);

                                    // An existing entry is replaced. The rebuilt location has
                                    // AllowCreate false because the index file was just seen. The
                                    // hint letter and volume label are unknown here and are left
                                    // blank.
                                    if (this._backupIndexLocationDictionary.ContainsKey(key))
                                    {
                                        this._backupIndexLocationDictionary[key] = location;
                                    }
                                    else
                                    {
                                        this._backupIndexLocationDictionary.Add(key, location);
                                    }

                                    retVal = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception oops)
            {
                retVal = false;
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture,
                    "UpdateLocationFromLocator failed for {0}", locatorPath), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Chooses an index location for a serial number
        /// </summary>
        /// <param name="serial">Serial number for index</param>
        /// <param name="spaceRequired">Space required for this index in bytes, plus the Manager's safety space</param>
        /// <returns>BackupIndexLocation for serial number</returns>
        internal BackupIndexLocation ChooseAndAddLocationForSerial(string serial, long spaceRequired)
        {
            // For example, with spaceRequired 0 the BackupIndexManager_MinDriveFreeSpace setting
            // becomes the threshold, and a larger request overrides it.
            long safetySpace = spaceRequired;
            if (safetySpace < Properties.Settings.Default.BackupIndexManager_MinDriveFreeSpace)
            {
                // Always have at least the minimum free on the target drive
                safetySpace = Properties.Settings.Default.BackupIndexManager_MinDriveFreeSpace;
            }

            // See in we have a default drive and a matching current drive
            char letterToUse = UserSettings.Settings.DefaultLocalIndexDrive;
            // A remembered letter is replaced by the current letter of the volume that carries the
            // stored serial, because drive letters can change. If that volume is not mounted, the
            // old letter stays.
            if (letterToUse != UserSettings.NoDefaultDrive)
            {
                // Serial for the letter we want to use may not match
                char dl = Win32Helper.GetLetterForSerial(UserSettings.Settings.DefaultLocalIndexSerial);
                if (dl != '\0')
                {
                    letterToUse = dl;
                    UserSettings.Settings.DefaultLocalIndexDrive = letterToUse;
                }
            }

            // The system drive is the fallback. It is used when no drive qualifies, or when the
            // chosen letter is not among the backup targets.
            ZalmeliaDriveInfo driveToUse = new ZalmeliaDriveInfo(new DriveInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar));
            long largestFree = 0;
            int systemDriveNumber = -1;
            int deviceNumber = -1;

            // Get the list of removable OR fixed drives that are not network/CD/Ramdisk
            List<ZalmeliaDriveInfo> backupTargetDrives = Win32Helper.GetDrives(GetDrivesOfType.BackupTarget);

            // With no default drive, the drive that holds the source serial is located first. That
            // way the index is placed on a different physical device. If the source is not found,
            // systemDriveNumber stays -1.
            if (letterToUse == UserSettings.NoDefaultDrive)
            {
                // Find the drive with this serial
                foreach (ZalmeliaDriveInfo drive in backupTargetDrives)
                {
                    if (serial == drive.Serial)
                    {
                        systemDriveNumber = Win32Helper.GetDeviceNumber(drive.DriveInfo.RootDirectory.FullName[0], out deviceNumber);
                        break;
                    }
                }

                // No drive set in the preferences, or selected drive is no longer present, look for a new drive with sufficient space
                foreach (ZalmeliaDriveInfo drive in backupTargetDrives)
                {
                    if (drive.ZalmeliaDriveType == ZalmeliaDriveType.Fixed)
                    {
                        int testDriveNumber = Win32Helper.GetDeviceNumber(drive.DriveInfo.RootDirectory.FullName[0], out deviceNumber);

                        // Both free-space tests are strict. The drive with the most free space
                        // wins, and on a tie the first one found is kept.
                        if (systemDriveNumber != testDriveNumber && drive.DriveInfo.AvailableFreeSpace > safetySpace && drive.DriveInfo.AvailableFreeSpace > largestFree)
                        {
                            // Drive should be on different physical device to the source drive
                            // Looks a better choice than any drive found so far
                            driveToUse = drive;
                            largestFree = drive.DriveInfo.AvailableFreeSpace;
                        }
                    }
                }
            }
            else
            {
                // We've already selected the drive to use
                foreach (ZalmeliaDriveInfo drive in backupTargetDrives)
                {
                    if (MiscHelper.CaseInsensitiveCharCompare(letterToUse, drive.DriveInfo.RootDirectory.FullName[0]))
                    {
                        driveToUse = drive;
                        break;
                    }
                }
            }

            string indexPath = Path.Combine(driveToUse.DriveInfo.RootDirectory.FullName, Properties.Settings.Default.DefaultBackupIndexFolder);

            return this.AddLocationForSerial(serial, indexPath);
        }

        /// <summary>
        /// Choose and add a location for a serial number
        /// </summary>
        /// <param name="serial">Serial number to locate</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="spaceRequired">Minimum free space the drive must have after the backup files are written</param>
        /// <returns>Location for serial number</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public BackupIndexLocation ChooseAndAddLocationForSerial(string serial, int backupPartnerId, BackupIndexType type, long spaceRequired)
        {
            return this.ChooseAndAddLocationForKey(new BackupIndexKey(serial, backupPartnerId, type), spaceRequired);
        }

        /// <summary>
        /// Choose and add a location for a serial number
        /// </summary>
        /// <param name="key">Key to locate</param>
        /// <param name="spaceRequired">Minimum free space the drive must have after the backup files are written</param>
        /// <returns>Location for key</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        public BackupIndexLocation ChooseAndAddLocationForKey(BackupIndexKey key, long spaceRequired)
        {
            // We can handle the local index here - really an entry-point.
            if (BackupIndexType.LocalIndex == key.Type)
            {
                // Short cut - this code works
                return this.ChooseAndAddLocationForSerial(key.Serial, spaceRequired);
            }

            long safetySpace = spaceRequired;
            if (safetySpace < Properties.Settings.Default.BackupIndexManager_MinDriveFreeSpace)
            {
                // Always have at least the minimum free on the target drive
                safetySpace = Properties.Settings.Default.BackupIndexManager_MinDriveFreeSpace;
            }

            // See in we have a default drive and a matching current drive
            char letterToUse = UserSettings.Settings.DefaultSquatterIndexDrive;
            if (letterToUse != UserSettings.NoDefaultDrive)
            {
                // Serial for the letter we want to use may not match
                char dl = Win32Helper.GetLetterForSerial(UserSettings.Settings.DefaultSquatterIndexSerial);
                if (dl != '\0')
                {
                    letterToUse = dl;
                    UserSettings.Settings.DefaultSquatterIndexDrive = letterToUse;
                }
            }

            ZalmeliaDriveInfo driveToUse = new ZalmeliaDriveInfo(new DriveInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar));
            long largestFree = 0;

            // Get the list of removable OR fixed drives that are not network/CD/Ramdisk
            List<ZalmeliaDriveInfo> backupTargetDrives = Win32Helper.GetDrives(GetDrivesOfType.BackupTarget);

            if (letterToUse == UserSettings.NoDefaultDrive)
            {
                // No drive set in the preferences, or selected drive is no longer present, look for a new drive with sufficient space
                foreach (ZalmeliaDriveInfo drive in backupTargetDrives)
                {
                    // Partner indexes have no rule against sharing a physical device with the
                    // source. Only free space decides.
                    if (drive.ZalmeliaDriveType == ZalmeliaDriveType.Fixed && drive.DriveInfo.AvailableFreeSpace > safetySpace && drive.DriveInfo.AvailableFreeSpace > largestFree)
                    {
                        // Looks a better choice than any drive found so far
                        driveToUse = drive;
                        largestFree = drive.DriveInfo.AvailableFreeSpace;
                    }
                }
            }
            else
            {
                // We've already selected the drive to use
                foreach (ZalmeliaDriveInfo drive in backupTargetDrives)
                {
                    if (MiscHelper.CaseInsensitiveCharCompare(letterToUse, drive.DriveInfo.RootDirectory.FullName[0]))
                    {
                        driveToUse = drive;
                        break;
                    }
                }
            }

            string folder;
            if (key.Type == BackupIndexType.SquatterIndex)
            {
                folder = Properties.Settings.Default.BackupIndexManager_SquatterFolder;
            }
            else
            {
                folder = Properties.Settings.Default.BackupIndexManager_RemoteFolder;
            }

            // Build the index path based on the backup partner type
            string indexPath = Path.Combine(driveToUse.DriveInfo.RootDirectory.FullName, 
                string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}", 
                Properties.Settings.Default.DefaultBackupIndexFolder, folder, key.BackupPartnerId, Path.DirectorySeparatorChar));

            BackupIndexLocation location = this.AddLocationForSerial(key.Serial, key.BackupPartnerId, key.Type, key.InstanceGuid, indexPath);

            // The partner's copy of an index, and its location, take the drive the local index has
            BackupIndexLocation localLocation = this.GetLocationForSerial(key.Serial);
            if (key.Type == BackupIndexType.RemoteIndex && localLocation != null && localLocation.HintLetter != '\0')
            {
                this.UpdateIndexHeader(key, localLocation.HintLetter, localLocation.VolumeLabel, IndexHeaderVolumeAttributes.None);
            }
            return location;
        }

        /// <summary>
        /// Public accessor to write a locator
        /// </summary>
        /// <param name="location">Location to write locator for</param>
        public static void UpdateLocator(BackupIndexLocation location)
        {
            CreateLocatorFile(GetLocatorPathFromLocation(location), location.Serial, location.BackupPartnerId, location.Type, location.InstanceGuid, location.ZalmeliaSecretsHash);
        }

        /// <summary>
        /// Does the index work needed at application startup
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference",
            Justification = "Uses unmanaged code where this is the only option")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Top level exception catch")]
        public static void DoIndexStartup()
        {
            // See which serials we have, and which drives we can use
            Dictionary<string, ZalmeliaDriveInfo> mountedDrivesBySerial = new Dictionary<string, ZalmeliaDriveInfo>();
            List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.BackupTarget);
            foreach (ZalmeliaDriveInfo drive in drives)
            {
                mountedDrivesBySerial.Add(drive.Serial, drive);
            }

            // Reload the LCF settings
            UserSettings.Settings.Reload(PersistItems.BackupLCFManager);

            // Get the serial numbers that we have from persistence - all of them, including disabled ones
            StringCollection lcfSerials = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();
            char systemDriveLetter = MiscHelper.GetSystemDriveLetter();

            bool needPersist = false;
            bool backupItemsUpgraded = false;
            {
                // Drives are scanned for orphaned locators only when no locations are known at
                // all.
                if (UserSettings.Settings.BackupIndexManager.LocationCount == 0)
                {
                    // No locations. Search drives for indexes and add any located.
                    if (UserSettings.Settings.BackupIndexManager.FindOrphanedLocations())
                    {
                        needPersist = true;
                    }
                }

                // Update index details for each serial
                foreach (string s in lcfSerials)
                {
                    // Serials whose volume is not mounted are skipped entirely, so their index is
                    // neither opened nor updated.
                    if (mountedDrivesBySerial.ContainsKey(s))
                    {
                        // Check drive letter - make sure we have the right one and update it if we need to
                        try
                        {
                            if (UserSettings.Settings.BackupLCFManager.GetGroupForSerial(s).Drive != mountedDrivesBySerial[s].DriveInfo.RootDirectory.FullName[0])
                            {
                                UserSettings.Settings.BackupLCFManager.GetGroupForSerial(s).SetDrive(mountedDrivesBySerial[s].DriveInfo.RootDirectory.FullName[0]);

                                // Persist the new drive letter
                                UserSettings.Settings.Save(PersistItems.BackupLCFManager);
                            }

                            // Need to ensure we have an index location for all the non-empty serials we have
                            if (UserSettings.Settings.BackupIndexManager.GetLocationForSerial(s) == null)
                            {
                                // The GetBackupIndexForSerial call below adds the missing
                                // location, so the location list will need saving.
                                needPersist = true;
                            }

                            // Find or create an index for this serial
                            UserSettings.Settings.BackupIndexManager.GetBackupIndexForSerial(s);

                            // Update header information for this serial
                            IndexHeaderVolumeAttributes attributes = IndexHeaderVolumeAttributes.None;
                            if (systemDriveLetter == mountedDrivesBySerial[s].DriveInfo.RootDirectory.FullName[0])
                            {
                                attributes |= IndexHeaderVolumeAttributes.SystemDrive;
                            }
                            if (UserSettings.Settings.BackupIndexManager.UpdateIndexHeader(
                                s,
                                mountedDrivesBySerial[s].DriveInfo.RootDirectory.FullName[0],
                                mountedDrivesBySerial[s].DriveInfo.VolumeLabel,
                                attributes))
                            {
                                // If we changed anything from the initial state, we will need to re-save the location in persistence
                                needPersist = true;
                            }

                            // Make sure the index has an instance guid
                            string instanceGuid = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(s, BackupIndexRegistryId.BackupInstance, 0, 0);
                            // An empty string is also what a failed read returns, so a read
                            // failure leads to a new guid being written.
                            if (string.IsNullOrEmpty(instanceGuid))
                            {
                                // We need it and we don't have it, even after loading the index with old backups
                                System.Guid guid = System.Guid.NewGuid();
                                UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(guid.ToString(), s, BackupIndexRegistryId.BackupInstance, 0, 0);

                                // Set in location immediately as well
                                UserSettings.Settings.BackupIndexManager.GetLocationForSerial(s).InstanceGuid = guid;

                                // Update locator file as well
                                UpdateLocator(UserSettings.Settings.BackupIndexManager.GetLocationForSerial(s));

                                needPersist = true;
                            }

                            // Update the database of backup items for this serial
                            if (UserSettings.Settings.BackupItemPersistNeeded)
                            {
                                backupItemsUpgraded = true;

                                // Delete previous BIIDs for this serial
                                UserSettings.Settings.BackupIndexManager.DeleteIndexRegistryItems(s, BackupIndexRegistryId.BackupItems);

                                // Get the current list of backup items
                                List<BackupItem> backupItemList = UserSettings.Settings.BackupItemManager.GetBackupItems();

                                // Re-add the ones that can be backed up
                                foreach (BackupItem item in backupItemList)
                                {
                                    if (!item.Selected)
                                    {
                                        // Item not selected for backup - skip
                                        continue;
                                    }

                                    bool backupItem = false;
                                    string path = null;
                                    switch (item.Type)
                                    {
                                        case BackupItemType.File:
                                        {
                                            if (item.Serial == s)
                                            {
                                                backupItem = true;
                                            }

                                            path = item.FilePath;
                                            break;
                                        }
                                        case BackupItemType.Folder:
                                        {
                                            if (item.Serial == s)
                                            {
                                                backupItem = true;
                                            }

                                            path = item.FolderPath;
                                            break;
                                        }
                                        case BackupItemType.TypeList:
                                        {
                                            if (item.VolumeSerialList.Contains(s))
                                            {
                                                backupItem = true;
                                            }

                                            path = null;
                                            break;
                                        }
                                    }

                                    if (backupItem)
                                    {
                                        // Add the new one
                                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryIcon(item.SmallIcon, s, BackupIndexRegistryId.BackupItems, item.Id, 0);
                                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(item.Name, s, BackupIndexRegistryId.BackupItems, item.Id, 1);
                                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(item.Description, s, BackupIndexRegistryId.BackupItems, item.Id, 2);
                                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(((uint)item.Type).ToString(CultureInfo.InvariantCulture), s, BackupIndexRegistryId.BackupItems, item.Id, 3);

                                        // Path is null for type lists
                                        if (path != null)
                                        {
                                            UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(path, s, BackupIndexRegistryId.BackupItems, item.Id, 4);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception oops)
                        {
                            // Log and carry on with the next serial
                            DiagHelper.LogException(DiagSeverity.Warning, "Failed to open or create index " + s, oops);
                        }
                    }
                }

                // Persist locations if we found new ones anywhere
                if (needPersist || backupItemsUpgraded)
                {
                    PersistItems persistItems = PersistItems.None;

                    if (needPersist)
                    {
                        persistItems |= PersistItems.BackupIndexManager;
                    }

                    if (backupItemsUpgraded)
                    {
                        // The flag is cleared only after every serial has been processed, and it
                        // is saved together with any location changes in a single Save call.
                        UserSettings.Settings.BackupItemPersistNeeded = false;
                        persistItems |= PersistItems.Settings;
                    }

                    UserSettings.Settings.Save(persistItems);
                }

                // Lose the unwanted data
                UserSettings.Settings.UnloadBackupItemManager();
            }
        }

        #region Private Functions

        /// <summary>
        /// Internal function to add a location for a serial number & associated base path
        /// </summary>
        /// <param name="serial">Serial number to add location for</param>
        /// <param name="basePath">Base path for location for this serial number</param>
        /// <returns>Newly added location</returns>
        internal BackupIndexLocation AddLocationForSerial(string serial, string basePath)
        {
            return this.AddLocationForSerial(serial, NullBackupPartnerId, BackupIndexType.LocalIndex, System.Guid.Empty, basePath);
        }

        /// <summary>
        ///  Internal function to add a location for a serial number
        /// </summary>
        /// <param name="serial">Serial number to add location for</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="instanceGuid">Guid for Index instance</param>
        /// <param name="basePath">Base path for location for this serial number</param>
        /// <returns>Newly added location</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        internal BackupIndexLocation AddLocationForSerial(string serial, int backupPartnerId, BackupIndexType type, System.Guid instanceGuid, string basePath)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }
            BackupIndexKey key = new BackupIndexKey(serial, backupPartnerId, type, instanceGuid);
            if (this.HasLocationForKey(key))
            {
                throw new InvalidOperationException("Can't add a location for " + key + " as one already exists");
            }
            if (basePath == null)
            {
                throw new ArgumentNullException("basePath");
            }
            if (serial.Length != 8)
            {
                throw new ArgumentException("serial parameter must be" + 8.ToString(CultureInfo.InvariantCulture) + " characters long", "serial");
            }

            // For testing, override the supplied basePath with the one supplied to the constructor.
            if (this._unitTestMode)
            {
                // In unit test mode every location is created under the constructor's path,
                // whatever path was chosen. The readme still uses that path's first character as
                // the drive letter.
                basePath = this._basePersistPath;
            }

            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }

            // The readme is written only if the drive's root index folder already exists. For
            // local indexes basePath is that folder, and it was created just above.
            AddIndexReadmeForDrive(basePath[0]);

            // Find a unique index folder to use
            string indexPath = GetUniqueIndexPath(basePath, serial);
            if (!Directory.Exists(indexPath))
            {
                Directory.CreateDirectory(indexPath);
            }
            string indexFileName = Path.Combine(indexPath,
                string.Format(CultureInfo.InvariantCulture, "{0}{1}", key, Properties.Settings.Default.BackupIndexManager_BackupIndexExtension));

            // Create a similar folder for the files in the index
            string indexFilesPath = Path.Combine(indexPath, Properties.Settings.Default.BackupIndexManager_FilesPath);
            if (!Directory.Exists(indexFilesPath))
            {
                Directory.CreateDirectory(indexFilesPath);
            }

            // Create a new location and add it to the index location dictionary
            BackupIndexLocation newLocation = new BackupIndexLocation(
                serial,
                indexPath,
                indexFilesPath,
                indexFileName,
                true,
                backupPartnerId,
                type,
                '\0',              // We don't know this yet
                string.Empty,       // We don't know this either
                false,              // Don't know if we've written this yet
                instanceGuid,
                false,
                this._zalmeliaSecretsHash);

            // The location is stored before the locator is written. If writing the locator throws,
            // the location is still known and GetLocationForKey will return it.
            this._backupIndexLocationDictionary.Add(key, newLocation);

            // Create a locator file
            CreateLocatorFile(GetLocatorPathFromLocation(newLocation), serial, backupPartnerId, type, instanceGuid, this._zalmeliaSecretsHash);

            return newLocation;
        }

        /// <summary>
        /// Adds the index readme for drive.
        /// </summary>
        /// <param name="drive">The drive.</param>
        private static void AddIndexReadmeForDrive(char drive)
        {
            // If this path already exists, and the readme does not, add it
            string folder = Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), DefaultRootBackupIndexFolder);
            if (Directory.Exists(folder))
            {
                string file = Path.Combine(folder, Properties.Settings.Default.IndexReadmeFile);
                if (!File.Exists(file))
                {
                    // The readme text comes from the resources and is written only when the file
                    // is absent, so an edited readme is kept.
                    File.WriteAllText(file, Properties.Resources.IndexReadme);
                }
            }
        }

        /// <summary>
        /// Removes the index readme for drive.
        /// </summary>
        /// <param name="drive">The drive.</param>
        private static void RemoveIndexReadmeForDrive(char drive)
        {
            // If this path exists, and the readme is the only thing in it, remove the readme
            string folder = Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), DefaultRootBackupIndexFolder);
            if (Directory.Exists(folder))
            {
                string file = Path.Combine(folder, Properties.Settings.Default.IndexReadmeFile);
                if (File.Exists(file))
                {
                    DirectoryInfo d = new DirectoryInfo(folder);
                    // The readme is deleted only when it is the single file in the folder and
                    // there are no subfolders.
                    if (d.GetFiles().Length == 1 && d.GetDirectories().Length == 0)
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the backup index locator extension.
        /// </summary>
        /// <value>The backup index locator extension.</value>
        public static string BackupIndexLocatorExtension
        {
            get { return Properties.Settings.Default.BackupIndexManager_IndexLocatorExtension; }
        }

        /// <summary>
        /// Gets the default root backup index folder.
        /// </summary>
        /// <value>The default root backup index folder.</value>
        public static string DefaultRootBackupIndexFolder
        {
            get { return Properties.Settings.Default.DefaultBackupIndexFolder; }
        }

        /// <summary>
        /// Gets the unique index path, adding a counter if required
        /// </summary>
        /// <param name="basePath">Base search path</param>
        /// <param name="serial">Serial number</param>
        /// <returns>New valid path derived from parameters supplied</returns>
        private static string GetUniqueIndexPath(string basePath, string serial)
        {
            // For example, if "D:\<root>\AB12CD34" exists, "AB12CD34_1", then "AB12CD34_2" and so
            // on are tried until a free name is found. An existing folder is never reused.
            string index = Path.Combine(basePath, serial);
            int counter = 0;
            while (Directory.Exists(index))
            {
                counter++;

                {
                    index = Path.Combine(
                        basePath,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}_{1}",
                            serial,
                            counter.ToString(CultureInfo.InvariantCulture)));
                }
            }

            return index;
        }

        /// <summary>
        /// Opens an index, test if it fails
        /// </summary>
        /// <param name="location">Location to open</param>
        /// <param name="caughtException">Exception thrown by open, or null if open ok</param>
        /// <returns>True if open throws, false if it didn't</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We're testing for open failure")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        private bool OpenIndexFails(BackupIndexLocation location, out Exception caughtException)
        {
            bool retVal = false;

            caughtException = null;

            try
            {
                // The open uses the location's AllowCreate flag, so a probe may create the index.
                // It is released immediately so it does not count as loaded.
                ZalvoRix.BackupIndex index = ZalvoRix.BackupIndex.OpenBackupIndexObject(location.IndexPath, location.IndexFilesPath, location.AllowCreate, this._zalmeliaSecrets);
                ZalvoRix.BackupIndex.ReleaseBackupIndexObject(index);
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, "OpenIndexFailed for " + location.IndexBasePath, oops);
                retVal = true;
                caughtException = oops;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the locator info
        /// </summary>
        /// <param name="location">Backup Index Location to get locator path for</param>
        /// <returns>Locator path</returns>
        internal static string GetLocatorPathFromLocation(BackupIndexLocation location)
        {
            // The locator is named after the serial alone. Indexes of different partners still get
            // distinct locators because each sits in its own base folder.
            return Path.Combine(location.IndexBasePath, location.Serial + Properties.Settings.Default.BackupIndexManager_IndexLocatorExtension);
        }

        /// <summary>
        /// Creates a locator file
        /// </summary>
        /// <param name="locatorPath">Path of locator file</param>
        /// <param name="serial">Serial number to write to file</param>
        /// <param name="backupPartnerId">Backup Partner Id</param>
        /// <param name="type">Index Type</param>
        /// <param name="instanceGuid">Guid for instance</param>
        /// <param name="zalmeliaSecretsHash">Zalmelia secrets hash</param>
        private static void CreateLocatorFile(string locatorPath, string serial, int backupPartnerId, BackupIndexType type, System.Guid instanceGuid, long zalmeliaSecretsHash)
        {
            BackupIndexLocator.CreateLocatorFile(locatorPath, serial, backupPartnerId, type, instanceGuid, zalmeliaSecretsHash);
        }

        /// <summary>
        /// Common code to get data of various types out of the index
        /// </summary>
        /// <param name="key">Index Key</param>
        /// <param name="id">Value to get</param>
        /// <param name="type">Type to get</param>
        /// <param name="subType">Sub Type to get</param>
        /// <returns>Array of data at the supplied index, id, type, subtype location, or null if the data does not exist</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        private byte[] GetIndexRegistryData(BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            byte[] retVal = null;

            try
            {
                // Reads and writes are skipped when the key has no location. So registry access
                // never chooses or creates a location, and a write to an unknown key is dropped
                // silently.
                if (this._backupIndexLocationDictionary.ContainsKey(key))
                {
                    List<ZalvoRix.RegistryRecord> records = this.GetBackupIndexForKey(key).GetRegistryRecords((uint)id, type, subType);

                    // Only a single matching record is used
                    if (records.Count == 1)
                    {
                        retVal = records[0].Data;
                    }
                }
            }
            catch (Exception oops)
            {
                retVal = null;
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "GetIndexRegistryData failed: {0}, {1}, {2}, {3}", 
                    key, id, type, subType), oops);
            }

            return retVal;
        }

        /// <summary>
        /// Common code to write data of various types into the index
        /// </summary>
        /// <param name="data">Data to set</param>
        /// <param name="key">Index Key</param>
        /// <param name="id">Value to set</param>
        /// <param name="type">Type to set</param>
        /// <param name="subType">Sub Type to set</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Require this so that calling code doesn't need to know too much")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            Justification = "Not for display to end user")]
        private void WriteIndexRegistryData(ref byte[] data, BackupIndexKey key, BackupIndexRegistryId id, uint type, uint subType)
        {
            try
            {
                if (this._backupIndexLocationDictionary.ContainsKey(key))
                {
                    ZalvoRix.RegistryRecord record = new ZalvoRix.RegistryRecord( (uint)id, type, subType, data);
                    this.GetBackupIndexForKey(key).AddRegistryRecord(record);
                }
            }
            catch (Exception oops)
            {
                DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "WriteIndexRegistryData failed: {0}, {1}, {2}, {3}", 
                    key, id, type, subType), oops);
            }
        }

        #endregion
    }
}
