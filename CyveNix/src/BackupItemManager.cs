namespace CyveNix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using CodeAnalysisAttributes = System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using LocalCtrl;
    using ElvaTor;

    /// <summary>
    /// A manager class that creates, loads, and saves a collection of BackupItems
    /// This class also coordinates backup LCF and index information between items based on their file locations
    /// E.g. group items residing on the same volume to minimize volume snaps
    /// Supports an internal dictionary of volume sizes which can be updated/added during a session
    /// and is used by the estimated size field that appears in the UI
    /// </summary>
    public class BackupItemManager
    {
        #region Constant Strings

        const string BINameKey = "BIName";          // Name used for a lookup in Resources
        const string BIDescriptionKey = "BIDescription"; // Description used for a lookup in Resources
        const string XMLRootElement = "BackupItems";
        const string XMLBackupItem = "BackupItem";
        const string XMLId = "Id";
        const string XMLType = "Type";
        const string XMLName = "Name";
        const string XMLDescription = "Description";
        const string XMLSelected = "Selected";
        const string XMLFilePath = "FilePath";
        const string XMLFolderPath = "FolderPath";
        const string XMLFolderLcf = "FolderLcf";
        const string XMLTypeInclude = "TypeInclude";
        const string XMLSerialInclude = "SerialInclude";

        #endregion Constant Strings

        #region Member Variables

        string _savePath;                                               // File path where items get saved
        Dictionary<UInt32, BackupItem> _backupItemDictionary;           // Stores the actual collection of BackupItems

        string _defaultVolumeSerialNumber;                              // Assigned to TypeList items as a default list

        StringCollection _wildcardExcludeFolders;                       // List of folders to apply wildcard excludes to

        Dictionary<string, Int64> _volumeSerialSizeDictionary;          // Stores sizes (including # of items) by Volume 

        #endregion Member Variables

        //==================================================================================================
        //
        // Constructor
        //
        //==================================================================================================
        #region Constructor

        /// <summary>
        /// BackupItemManager constructor
        /// </summary>
        /// <param name="savePath">Path that items should be saved to and loaded from</param>
        public BackupItemManager(string savePath)
        {
            _savePath = savePath;
            _backupItemDictionary = new Dictionary<UInt32, BackupItem>();
            _volumeSerialSizeDictionary = new Dictionary<string, Int64>();
            _wildcardExcludeFolders = new StringCollection();

            // Just capture the system directory serial now for default lists rather than making
            // an API call for each disk
            _defaultVolumeSerialNumber = LCFManager.GetCurrentSerialForPath(
                Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar);
        }

        #endregion Constructor

        //==================================================================================================
        //
        // Public Methods
        //
        //==================================================================================================
        #region Public Methods

        /// <summary>
        /// Resets all backup size values to 0
        /// </summary>
        public void ClearBackupSizes()
        {
            StringCollection keyList = new StringCollection();

            foreach (string serial in _volumeSerialSizeDictionary.Keys)
            {
                keyList.Add(serial);
            }

            foreach (string serial in keyList)
            {
                _volumeSerialSizeDictionary[serial] = 0;
            }
        } // end ClearBackupSizes()

        /// <summary>
        /// Get the total backup size for all items
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Design", 
            "CA1024:UsePropertiesWhereAppropriate")]
        public Int64 GetTotalBackupSize()
        {
            Int64 total = 0;
            foreach (string serial in _volumeSerialSizeDictionary.Keys)
            {
                total += _volumeSerialSizeDictionary[serial];
            }
            return total;
        } // end GetTotalBackupSize()

        /// <summary>
        /// Set the total backup size for a specific serial number
        /// </summary>
        public void SetBackupSizeForSerial(string serial, Int64 size)
        {
            if (serial != null)
            {
                if (_volumeSerialSizeDictionary.ContainsKey(serial) == false)
                {
                    _volumeSerialSizeDictionary.Add(serial, size);
                }
                else
                {
                    _volumeSerialSizeDictionary[serial] = size;
                }
            }
        } // end SetBackupSizeForSerial()

        /// <summary>
        /// Coordinate indexes between items and configure LCF objects for all volumes containing selected items
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [CodeAnalysisAttributes.SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", 
            MessageId="Member")]
        public void ConfigureLCFAndIndexes(LCFManager lcfManager, BackupIndexManager backupIndexManager)
        {
            lcfManager.ClearAll();

            // Make sure the lcfManager has a legal set of groups for all selected drives
            foreach (BackupItem backupItem in _backupItemDictionary.Values)
            {
                if (backupItem.Selected)
                {
                    switch (backupItem.Type)
                    {
                        case BackupItemType.File:
                            if (_volumeSerialSizeDictionary.ContainsKey(backupItem.Serial) == false)
                            {
                                _volumeSerialSizeDictionary.Add(backupItem.Serial, 0);
                            }
                            break;

                        case BackupItemType.Folder:
                            if (_volumeSerialSizeDictionary.ContainsKey(backupItem.Serial) == false)
                            {
                                _volumeSerialSizeDictionary.Add(backupItem.Serial, 0);
                            }
                            break;

                        case BackupItemType.TypeList:
                            foreach (string serial in backupItem.VolumeSerialList)
                            {
                                if (_volumeSerialSizeDictionary.ContainsKey(serial) == false)
                                {
                                    _volumeSerialSizeDictionary.Add(serial, 0);
                                }
                            }
                            break;

                        default:
                            // do nothing
                            break;
                    }
                }
            }

            // Configure LCF groups for each drive we found
            foreach (string serial in _volumeSerialSizeDictionary.Keys)
            {
                DriveInfo driveInfo = Win32Helper.GetDriveInfoForSerial(serial);

                if (driveInfo != null)
                {
                    LcfGroup lcfGroup = lcfManager.AddLcfForDrive(serial, driveInfo.RootDirectory.FullName[0],
                        driveInfo.VolumeLabel);

                    AddGlobalExclusionsToLCFGroup(driveInfo.RootDirectory.FullName[0], lcfGroup);
                }
                else
                {
                        DiagHelper.LogMessage(DiagSeverity.Warning,
                            String.Format(CultureInfo.InvariantCulture, "Failed to locate a drive for {0}", serial));
                }
            }

            // Configure LCFs inside the LCF groups for each item
            foreach (BackupItem backupItem in _backupItemDictionary.Values)
            {
                if (backupItem.Selected)
                {
                    switch (backupItem.Type)
                    {
                        case BackupItemType.File:
                            try
                            {
                                LocalCtrlFile lcf = new LocalCtrlFile(backupItem.Id);

                                lcf.AddToIncludedFileList(backupItem.FilePath);
                                lcfManager.GetGroupForSerial(backupItem.Serial).AddLcf(lcf);
                            }
                            catch (Exception e)
                            {
                                DiagHelper.LogException(DiagSeverity.Warning, 
                                    "ConfigureLCFAndIndexes failed to add File", e);
                            }
                            break;

                        case BackupItemType.Folder:
                            try
                            {
                                lcfManager.GetGroupForSerial(backupItem.Serial).AddLcf(backupItem.FolderLcf);
                            }
                            catch (Exception e)
                            {
                                DiagHelper.LogException(DiagSeverity.Warning,
                                    "ConfigureLCFAndIndexes failed to add Folder", e);
                            }
                            break;

                        case BackupItemType.TypeList:
                            try
                            {
                                List<string> typeList = new List<string>();
                                foreach (string fileType in backupItem.TypeList)
                                {
                                    typeList.Add(fileType);
                                }

                                foreach (string serial in backupItem.VolumeSerialList)
                                {
                                    char driveLetter = Win32Helper.GetLetterForSerial(serial);
                                    LocalCtrlFile lcf = new LocalCtrlFile(backupItem.Id);
                                    lcf.AddToIncludedWildcardList(
                                        ElvaTor.PathUtils.GetDriveRoot(driveLetter), typeList);

                                    // Add some standard wildcard type excludes for each lcf
                                    AddWildcardExclusionsToLCF(driveLetter, lcf);

                                    lcfManager.GetGroupForSerial(serial).AddLcf(lcf);
                                }
                            }
                            catch (Exception e)
                            {
                                DiagHelper.LogException(DiagSeverity.Warning,
                                    "ConfigureLCFAndIndexes failed to add TypeList", e);
                            }
                            break;

                        default:
                            // do nothing
                            break;
                    }
                }
            }

            // Update backup indexes
            foreach (string serial in _volumeSerialSizeDictionary.Keys)
            {
                if (lcfManager.GetGroupForSerial(serial).IsEmpty() == false)
                {
                    DriveInfo driveInfo = Win32Helper.GetDriveInfoForSerial(serial);

                    if (driveInfo != null)
                    {
                        if (backupIndexManager != null &&
                            backupIndexManager.HasLocationForSerial(serial) == false)
                        {
                            backupIndexManager.ChooseAndAddLocationForSerial(serial, 
                                _volumeSerialSizeDictionary[serial]);
                        }
                    }
                    else
                    {
                        DiagHelper.LogMessage(DiagSeverity.Warning,
                            String.Format(CultureInfo.InvariantCulture, "Failed to locate a drive for {0}", serial));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the next user Id that should be used for a BackupItem created by the end-user
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate")]
        public UInt32 GetNextUserId()
        {
            UInt32 nextId = 1000;

            // Choose a base Id that's greater than any existing id
            foreach (UInt32 id in _backupItemDictionary.Keys)
            {
                if (id > nextId)
                {
                    nextId = id;
                }
            }

            nextId = UserSettings.Settings.GetNextUserId(nextId);

            // Save immediately so the new ID is persisted
            UserSettings.Settings.Save(PersistItems.State);

            return nextId;
        }

        /// <summary>
        /// Adds a BackupItem to the collection
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void AddBackupItem(BackupItem backupItem)
        {
            if (backupItem == null)
            {
                throw new ArgumentNullException("backupItem");
            }

            if (_backupItemDictionary.ContainsKey(backupItem.Id))
            {
                throw new InvalidOperationException("BackupItemManager already contains ID " + 
                    backupItem.Id.ToString(CultureInfo.InvariantCulture));
            }

            _backupItemDictionary.Add(backupItem.Id, backupItem);
        }
        
        /// <summary>
        /// Gets a specific BackupItem according to the supplied ID
        /// </summary>
        public BackupItem GetBackupItem(UInt32 id)
        {
            BackupItem backupItem = null;
            
            if (_backupItemDictionary.ContainsKey(id))
            {
                backupItem = _backupItemDictionary[id];
            }

            return backupItem;
        }

        /// <summary>
        /// Removes a specific BackupItem from the collection according to the supplied ID
        /// </summary>
        public void RemoveBackupItem(UInt32 id)
        {
            if (_backupItemDictionary.ContainsKey(id))
            {
                _backupItemDictionary.Remove(id);
            }
        }

        /// <summary>
        /// Removes all items from the collection
        /// </summary>
        public void RemoveAll()
        {
            _backupItemDictionary.Clear();
        }

        /// <summary>
        /// Returns a flat list of all BackupItems in the collection
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate")]
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Design",
            "CA1002:DoNotExposeGenericLists")]
        public List<BackupItem> GetBackupItems()
        {
            List<BackupItem> list = new List<BackupItem>();

            foreach (BackupItem backupItem in _backupItemDictionary.Values)
            {
                list.Add(backupItem);
            }

            return list;
        }

        /// <summary>
        /// Checks to see whether any items are currently selected
        /// </summary>
        public bool ContainsSelectedItems()
        {
            bool containsItems = false;

            foreach (BackupItem backupItem in _backupItemDictionary.Values)
            {
                if (backupItem.Selected)
                {
                    containsItems = true;
                    break;
                }
            }

            return containsItems;
        }

        /// <summary>
        /// Causes all system items to be reloaded
        /// </summary>
        public void RestoreDefaultItems()
        {
            UpdateSystemItems();
        }

        /// <summary>
        /// Loads BackupItems from disk
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Load()
        {
            _backupItemDictionary.Clear();

            try
            {
                if (File.Exists(_savePath))
                {
                    XmlReaderSettings xrs = new XmlReaderSettings();
                    xrs.CheckCharacters = true;
                    xrs.CloseInput = true;
                    xrs.ConformanceLevel = ConformanceLevel.Document;
                    xrs.IgnoreComments = true;
                    xrs.IgnoreProcessingInstructions = true;
                    xrs.IgnoreWhitespace = true;

                    // Variables used while reading BackupItems and their child elements
                    UInt32 id = 0;
                    BackupItemType bit = BackupItemType.File;
                    string name = null;
                    string description = null;
                    bool selected = true;
                    string file = null;
                    string folder = null;
                    LocalCtrlFile lcf = null;
                    StringCollection extList = new StringCollection();
                    StringCollection serialList = new StringCollection();

                    using (XmlReader xr = XmlReader.Create(_savePath, xrs))
                    {
                        while (xr.Read())
                        {
                            switch (xr.Name)
                            {
                                case XMLBackupItem:
                                    if (xr.IsStartElement())
                                    {
                                        // First reset all variables to ensure nothing
                                        // carries over from a prior item
                                        id = 0;
                                        bit = BackupItemType.File;
                                        name = null;
                                        description = null;
                                        selected = true;
                                        file = null;
                                        folder = null;
                                        lcf = null;
                                        extList = new StringCollection();
                                        serialList = new StringCollection();
                                    } 
                                    else
                                    {
                                        // We've reached the end of a BackupItem, create the type
                                        // according to its type and finalize the new item
                                        BackupItem br = new BackupItem(id, bit, null, name, 
                                            description, selected);
                                        switch (bit)
                                        {
                                            case BackupItemType.File:
                                                br.SetFilePath(file);
                                                break;
                                            case BackupItemType.Folder:
                                                br.SetFolderLcf(folder, lcf);
                                                break;
                                            case BackupItemType.TypeList:
                                                foreach (string ext in extList)
                                                {
                                                    br.TypeList.Add(ext);
                                                }
                                                foreach (string serial in serialList)
                                                {
                                                    br.VolumeSerialList.Add(serial);
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        _backupItemDictionary.Add(id, br);
                                    }
                                    break;
                                case XMLId:
                                    id = Convert.ToUInt32(xr.ReadString(),
                                        CultureInfo.InvariantCulture);
                                    break;
                                case XMLType:
                                    bit = (BackupItemType)Convert.ToInt32(xr.ReadString(), 
                                        CultureInfo.InvariantCulture);
                                    break;
                                case XMLName:
                                    name = xr.ReadString();
                                    break;
                                case XMLDescription:
                                    description = xr.ReadString();
                                    break;
                                case XMLSelected:
                                    selected = Convert.ToBoolean(xr.ReadString(),
                                        CultureInfo.InvariantCulture);
                                    break;
                                case XMLFilePath:
                                    file = xr.ReadString();
                                    break;
                                case XMLFolderPath:
                                    folder = xr.ReadString();
                                    break;
                                case XMLFolderLcf:
                                    {
                                        byte[] rawBytes = Convert.FromBase64String(xr.ReadString());
                                        string tempFile = Path.GetTempFileName(); ;
                                        File.WriteAllBytes(tempFile, rawBytes);
                                        lcf = new LocalCtrlFile(id);
                                        lcf.Load(tempFile);
                                        try
                                        {
                                            File.Delete(tempFile);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    break;
                                case XMLTypeInclude:
                                    extList.Add(xr.ReadString());
                                    break;
                                case XMLSerialInclude:
                                    serialList.Add(xr.ReadString());
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "BackupItemManager Load Failed", e);
            }

            if (_backupItemDictionary.Count == 0)
            {
                // No existing configuration on disk, we'll just load the defaults
                UpdateSystemItems();
            }
        }

        /// <summary>
        /// Saves BackupItems to disk
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void Save()
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.CheckCharacters = true;
            xws.CloseOutput = true;
            xws.ConformanceLevel = ConformanceLevel.Document;
            xws.Encoding = System.Text.Encoding.UTF8;
            xws.Indent = true;

            using (XmlWriter xw = XmlWriter.Create(_savePath, xws))
            {
                xw.WriteStartDocument();
                xw.WriteComment("Zalmelia Backup Backup Items File");
                xw.WriteComment("Updated " + System.DateTime.Now.ToString("g",
                    CultureInfo.InvariantCulture));
                xw.WriteComment("Do not edit this file directly");

                xw.WriteStartElement(XMLRootElement);

                foreach (BackupItem br in _backupItemDictionary.Values)
                {
                    // Save common elements first
                    xw.WriteStartElement(XMLBackupItem);
                    xw.WriteStartElement(XMLId);
                    xw.WriteValue((Int64)br.Id);
                    xw.WriteEndElement();
                    xw.WriteStartElement(XMLType);
                    xw.WriteValue((int)br.Type);
                    xw.WriteEndElement();
                    xw.WriteStartElement(XMLName);
                    xw.WriteValue(br.Name);
                    xw.WriteEndElement();
                    xw.WriteStartElement(XMLDescription);
                    xw.WriteValue(br.Description);
                    xw.WriteEndElement();
                    xw.WriteStartElement(XMLSelected);
                    xw.WriteValue(br.Selected);
                    xw.WriteEndElement();

                    // Save specialized information for the specific type
                    switch (br.Type)
                    {
                        case BackupItemType.File:
                            {
                                xw.WriteStartElement(XMLFilePath);
                                xw.WriteValue(br.FilePath);
                                xw.WriteEndElement();
                            }
                            break;
                        case BackupItemType.Folder:
                            {
                                xw.WriteStartElement(XMLFolderPath);
                                xw.WriteValue(br.FolderPath);
                                xw.WriteEndElement();
                                xw.WriteStartElement(XMLFolderLcf);
                                string tempFile = Path.GetTempFileName();
                                try
                                {
                                    br.FolderLcf.Save(tempFile);
                                    byte[] rawBytes = File.ReadAllBytes(tempFile);
                                    xw.WriteValue(Convert.ToBase64String(rawBytes, 
                                        Base64FormattingOptions.InsertLineBreaks));
                                }
                                finally
                                {
                                    try
                                    {
                                        File.Delete(tempFile);
                                    }
                                    catch
                                    {
                                    }
                                }
                                xw.WriteEndElement();
                            }
                            break;
                        case BackupItemType.TypeList:
                            {
                                foreach (string ext in br.TypeList)
                                {
                                    xw.WriteStartElement(XMLTypeInclude);
                                    xw.WriteValue(ext);
                                    xw.WriteEndElement();
                                }
                                foreach (string serial in br.VolumeSerialList)
                                {
                                    xw.WriteStartElement(XMLSerialInclude);
                                    xw.WriteValue(serial);
                                    xw.WriteEndElement();
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // Done with this item, close out the element
                    xw.WriteEndElement();
                } // end foreach BackupItem

                xw.WriteEndElement();

                xw.WriteEndDocument();
                xw.Flush();
            } // using XmlWriter
        } // end Save()

        #endregion Public Methods

        //==================================================================================================
        //
        // Private Methods
        //
        //==================================================================================================
        #region Private Methods

        /// <summary>
        /// Adds the global/generic LCF exclusions that apply to all backups
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void AddGlobalExclusionsToLCFGroup(char drive, LcfGroup lcfGroup)
        {
            try
            {
                // Exclude any Recycle Bin folders (these are special-cased by the API)
                lcfGroup.ExcludePath(0, Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), "$Recycle.Bin"), 
                    true, true);
                lcfGroup.ExcludePath(0, Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), "RECYCLER"), 
                    true, true);
                lcfGroup.ExcludePath(0, Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), "recycled"), 
                    true, true);

                // Exclude any indexes we created at the root level
                lcfGroup.ExcludePath(0, Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), 
                    BackupIndexManager.DefaultRootBackupIndexFolder), true, true);

                // Exclude the log file if the user destop is on the same volume as the drive we're backing up
                string userDesktop = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Properties.Settings.Default.TraceFile);
                if (MiscHelper.CaseInsensitiveCharCompare(drive, userDesktop[0]))
                {
                    lcfGroup.AddToExcludedFileList(0, userDesktop);
                }

                // Exclude our own settings folder (its logs are open while the backup runs)
                string settingsFolder = UserSettings.Settings.BasePath;
                if (MiscHelper.CaseInsensitiveCharCompare(drive, settingsFolder[0]))
                {
                    lcfGroup.ExcludePath(0, settingsFolder, true, true);
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddGlobalExclusionsToLCFGroup failed", e);
            }
        } // end AddGlobalExclusionsToLCFGroup()

        /// <summary>
        /// Add wildcard LCF exclusions for known folders that type list backups should skip
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddWildcardExclusionsToLCF(char drive, LocalCtrlFile lcf)
        {
            try
            {
                // NOTE: To handle the case of type list backups, we insert some extra wildcard exclusions to prevent the LCF
                // from growing too large with excludes that would never apply anyway

                // Exclude any N360 backup folders located on the same drive
                string backupFolder = 
                    Path.Combine(ElvaTor.PathUtils.GetDriveRoot(drive), "N360_BACKUP");
                if (Directory.Exists(backupFolder))
                {
                    lcf.ExcludePath(backupFolder, true /*WholeVolume*/, true /*Recursive*/);
                }

                // Exclude the temporary directory only if is on the same volume as the backup
                string tempFolder = Path.GetTempPath();
                if (tempFolder != null && tempFolder.Length > 0 && tempFolder[0] == drive)
                {
                    lcf.ExcludePath(Path.GetTempPath(), true /*WholeVolume*/, true /*Recursive*/);
                }

                // Apply segregated list of known folders
                BuildWildcardExcludeList();
                foreach (string folder in _wildcardExcludeFolders)
                {
                    if (folder[0] == drive)
                    {
                        lcf.ExcludePath(folder, true /*WholeVolume*/, true /*Recursive*/);
                    }
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddWildcardExclusionsToLCF failed", e);
            }
        } // end AddWildcardExclusionsToLCF()

        /// <summary>
        /// Builds a list of segregated wildcard folders to create excludes for
        /// </summary>
        private void BuildWildcardExcludeList()
        {
            if (_wildcardExcludeFolders.Count == 0)
            {
                string[] folders = Properties.Settings.Default.TypeListCSIDLExcludeList.Split(
                    new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string folderCSIDLValue in folders)
                {
                    string wildcardExcludeFolder = Win32Helper.GetSpecialFolderPath(
                        (CSIDL)Convert.ToInt32(folderCSIDLValue, 16));

                    AddToWildcardExcludeList(wildcardExcludeFolder);
                } // end foreach folder

                // Use SHGetFolderPath to get C:\Program Files which may belie its's existence
                // if the host app is 32-bit
                Add64BitProgramFilesToWildcardExcludeList();
            }

        } // end BuildWildcardExcludeList()

        /// <summary>
        /// Adds the 64-bit version of Program Files to the wildcard exclude list
        /// </summary>
        private void Add64BitProgramFilesToWildcardExcludeList()
        {
            if (ElvaTor.SystemInfo.IsX64())
            {
                // Use SHGetFolderPath to get C:\Program Files which may belie its's existence
                // if the host app is 32-bit
                string path = Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_PROGRAM_FILES);

                if (path != null)
                {
                    // Check for ending of Program Files added under WOW
                    int n = path.IndexOf(" (x86)");
                    if (n > 0)
                    {
                        path = path.Substring(0, n);
                        AddToWildcardExcludeList(path);
                    }
                }
            }
        } // end Add64BitProgramFilesToWildcardExcludeList()

        /// <summary>
        /// Adds the supplied path to our dictionary of known wildcard exclude paths if it exists
        /// and is not already in the collection
        /// </summary>
        /// <param name="path"></param>
        private void AddToWildcardExcludeList(string path)
        {
            if (path != null)
            {
                if (_wildcardExcludeFolders.Contains(path) == false &&
                    Directory.Exists(path))
                {
                    _wildcardExcludeFolders.Add(path);
                }
            }
        } // end AddToWildcardExcludeList()

        /// <summary>
        /// Updates the list of default/system items that always appear in the UI (often marked as Recommended)
        /// </summary>
        private void UpdateSystemItems()
        {
            // Known folders
            AddFolderIfMissing(BackupItemId.Desktop, 
                Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_DESKTOP),
                Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_DESKTOP));

            AddFolderIfMissing(BackupItemId.MyDocuments, 
                Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_PERSONAL),
                Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_PERSONAL));

            AddFolderIfMissing(BackupItemId.Favorites, 
                Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_FAVORITES),
                Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_FAVORITES));

            if (Environment.OSVersion.Version.Major >= 6)
            {
                AddFolderIfMissing(BackupItemId.Contacts, 
                    Win32Helper.GetKnownFolderDisplayName(KNOWNFOLDERIDS.FOLDERID_Contacts),
                    Win32Helper.GetKnownFolderPath(KNOWNFOLDERIDS.FOLDERID_Contacts));

                AddFolderIfMissing(BackupItemId.MyMusic,
                    Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_MYMUSIC),
                    Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_MYMUSIC));

                AddFolderIfMissing(BackupItemId.MyPictures,
                    Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_MYPICTURES),
                    Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_MYPICTURES));

                AddFolderIfMissing(BackupItemId.MyVideos,
                    Win32Helper.GetSpecialFolderDisplayName(CSIDL.CSIDL_MYVIDEO),
                    Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_MYVIDEO));

                AddFolderIfMissing(BackupItemId.SavedGames,
                    Win32Helper.GetKnownFolderDisplayName(KNOWNFOLDERIDS.FOLDERID_SavedGames),
                    Win32Helper.GetKnownFolderPath(KNOWNFOLDERIDS.FOLDERID_SavedGames));
            }

            // TypeList items
            AddTypeListIfMissing(BackupItemId.AllEmail, Properties.Settings.Default.TypeListAllEmail,
                true);
            AddTypeListIfMissing(BackupItemId.AllMusic, Properties.Settings.Default.TypeListAllMusic,
                true);
            AddTypeListIfMissing(BackupItemId.AllOfficeFiles, Properties.Settings.Default.TypeListAllOfficeFiles,
                true);
            AddTypeListIfMissing(BackupItemId.AllPictures, Properties.Settings.Default.TypeListAllPictures,
                true);
            AddTypeListIfMissing(BackupItemId.AllVideos, Properties.Settings.Default.TypeListAllVideos,
                true);
            AddTypeListIfMissing(BackupItemId.AllFinance, Properties.Settings.Default.TypeListAllFinance,
                true);
            AddTypeListIfMissing(BackupItemId.AllCustom, Properties.Settings.Default.TypeListAllCustom,
                false);

            // Custom Folders
            // Firefox bookmarks
            AddFirefoxBookmarksIfMissing();

            // Thunderbird profiles
            AddThunderbirdProfilesIfMissing();

            // AOL organized folder
            AddAOLOrganizeFolderIfMissing();
        }

        /// <summary>
        /// Adds the supplied folder as a BackupItem if it does not already exist
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddFolderIfMissing(BackupItemId id, string name, string path)
        {
            try
            {
                if (_backupItemDictionary.ContainsKey((UInt32)id) == false)
                {
                    // Get a description
                    string description = Properties.Resources.ResourceManager.GetString(
                        BIDescriptionKey + id.ToString());
                    BackupItem br = new BackupItem((UInt32)id, BackupItemType.Folder,
                        null, name, description, true);
                    LocalCtrlFile lcf = new LocalCtrlFile((UInt32)id);
                    lcf.IncludePath(path, true /*WholeVolume*/, true /*Recursive*/);
                    br.SetFolderLcf(path, lcf);
                    _backupItemDictionary.Add((UInt32)id, br);
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddFolderIfMissing failed", e);
            }
        } // end AddFolderIfMissing()

        /// <summary>
        /// Adds the supplied type list as a BackupItem if it does not already exist
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddTypeListIfMissing(BackupItemId id, string typeList, bool recommended)
        {
            try
            {
                if (_backupItemDictionary.ContainsKey((UInt32)id) == false)
                {
                    // Get the name from the Resources info
                    string name = Properties.Resources.ResourceManager.GetString(
                        BINameKey + id.ToString());
                    BackupItem br = new BackupItem((UInt32)id, BackupItemType.TypeList, null, name, 
                        null, recommended);
                    br.TypeList.AddRange(typeList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    br.VolumeSerialList.Add(_defaultVolumeSerialNumber);
                    _backupItemDictionary.Add((UInt32)id, br);
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddTypeListIfMissing failed", e);
            }
        } // end AddTypeListIfMissing()

        /// <summary>
        /// Adds a Firefox bookmarks backup item
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddFirefoxBookmarksIfMissing()
        {
            try
            {
                if (_backupItemDictionary.ContainsKey((UInt32)BackupItemId.FirefoxBookmarks) == false)
                {
                    // Check to see if there is a folder for Firefox Application Data
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                        Properties.Settings.Default.FirefoxProfilePath);
                    if (Directory.Exists(path))
                    {
                        Icon icon = null;
                        string iconLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                            Properties.Settings.Default.FirefoxExePath);
                        if (File.Exists(iconLocation))
                        {
                            icon = Win32Helper.GetSmallIcon(iconLocation);
                        }

                        List<string> extList = new List<string>();
                        extList.Add(Properties.Settings.Default.FirefoxBookmarksExtension);

                        LocalCtrlFile lcf = new LocalCtrlFile((UInt32)BackupItemId.FirefoxBookmarks);
                        lcf.AddToIncludedWildcardList(path, extList);

                        BackupItem br = new BackupItem((UInt32)BackupItemId.FirefoxBookmarks, BackupItemType.Folder, 
                            icon, Properties.Resources.BINameFirefoxBookmarks, 
                            Properties.Resources.BIDescriptionFirefoxBookmarks, 
                            true);
                        br.SetFolderLcf(path, lcf);
                        _backupItemDictionary.Add((UInt32)BackupItemId.FirefoxBookmarks, br);
                    }
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddFirefoxBookmarksIfMissing failed", e);
            }
        } // end AddFirefoxBookmarksIfMissing()

        /// <summary>
        /// Add a Thunderbird profile backup item
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void AddThunderbirdProfilesIfMissing()
        {
            try
            {
                if (_backupItemDictionary.ContainsKey((UInt32)BackupItemId.ThunderbirdProfiles) == false)
                {
                    // Check to see if there is a folder for Thunderbird Application Data
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Properties.Settings.Default.ThunderbirdProfilePath);
                    if (Directory.Exists(path))
                    {
                        Icon icon = null;
                        string iconLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                            Properties.Settings.Default.ThunderbirdExePath);
                        if (File.Exists(iconLocation))
                        {
                            icon = Win32Helper.GetSmallIcon(iconLocation);
                        }

                        LocalCtrlFile lcf = new LocalCtrlFile((UInt32)BackupItemId.ThunderbirdProfiles);
                        lcf.IncludePath(path, true /*WholeVolume*/, true /*Recursive*/);

                        BackupItem br = new BackupItem((UInt32)BackupItemId.ThunderbirdProfiles, BackupItemType.Folder,
                            icon, Properties.Resources.BINameThunderbird,
                            Properties.Resources.BIDescriptionThunderbird,
                            true);
                        br.SetFolderLcf(path, lcf);
                        _backupItemDictionary.Add((UInt32)BackupItemId.ThunderbirdProfiles, br);
                    }
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddThunderbirdProfilesIfMissing failed", e);
            }
        } // end AddThunderbirdProfilesIfMissing()

        /// <summary>
        /// Add an AOL "Organize" folder backup item
        /// </summary>
        [CodeAnalysisAttributes.SuppressMessageAttribute("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [CodeAnalysisAttributes.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddAOLOrganizeFolderIfMissing()
        {
            try
            {
                if (_backupItemDictionary.ContainsKey((UInt32)BackupItemId.AOLOrganizeFolder) == false)
                {
                    // Check to see if there is a folder for AOL application data
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        Properties.Settings.Default.AOLDataPath);
                    if (Directory.Exists(path))
                    {
                        // Now recursively look for an organize folder
                        string organizePath = null;
                        DateTime organizePathLastWrite = DateTime.MinValue;

                        DirectoryInfo di = new DirectoryInfo(path);
                        DirectoryInfo[] directories = di.GetDirectories(Properties.Settings.Default.AOLOrganizeFolder, 
                            SearchOption.AllDirectories);
                        foreach (DirectoryInfo dir in directories)
                        {
                            // We don't want any symbolic links here, we want the actual folder
                            // The last write time for a folder doesn't seem to really move an awful lot, we need
                            // to look for the most recent one
                            if (((dir.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint) && 
                                ((dir.Attributes & FileAttributes.Offline) != FileAttributes.Offline) &&
                                (dir.LastWriteTime > organizePathLastWrite))
                            {
                                organizePathLastWrite = dir.LastWriteTime;
                                organizePath = dir.FullName;
                            }
                        }

                        if (organizePath != null)
                        {
                            Icon icon = null;
                            // We need want to dig back into Program Files for the icon, so get it from AOL itself
                            DirectoryInfo dirPF = new DirectoryInfo(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                            DirectoryInfo[] directoriesPF = dirPF.GetDirectories(Properties.Settings.Default.AOLProgramDirSearch,
                                SearchOption.TopDirectoryOnly);
                            foreach (DirectoryInfo dir in directoriesPF)
                            {
                                if (((dir.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint) &&
                                    ((dir.Attributes & FileAttributes.Offline) != FileAttributes.Offline))
                                {
                                    string iconLocation = Path.Combine(dir.FullName, Properties.Settings.Default.AOLEXEName);
                                    if (File.Exists(iconLocation))
                                    {
                                        icon = Win32Helper.GetSmallIcon(iconLocation);
                                        break;
                                    }
                                }
                            }

                        LocalCtrlFile lcf = new LocalCtrlFile((UInt32)BackupItemId.AOLOrganizeFolder);
                        lcf.IncludePath(organizePath, true /*WholeVolume*/, true /*Recursive*/);

                        BackupItem br = new BackupItem((UInt32)BackupItemId.AOLOrganizeFolder, BackupItemType.Folder,
                            icon, Properties.Resources.BINameAOL,
                            Properties.Resources.BIDescriptionAOL,
                            true);
                        br.SetFolderLcf(organizePath, lcf);
                        _backupItemDictionary.Add((UInt32)BackupItemId.AOLOrganizeFolder, br);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "AddAOLOrganizeFolderIfMissing failed", e);
            }
        } // end AddAOLOrganizeFolderIfMissing()

        #endregion Private Methods
    }
}
