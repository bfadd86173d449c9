/*
 * Imports an exported backup set from a folder into a backup index. The optional header.bin and
 * registry.bin files and binary-serialized lists of file records are read in turn. For each file
 * record the exported data file is copied into the backup tree and registered, unless the index
 * already holds that version or a newer one. All work checks for suspend and abort between items.
 * A per-file callback reports Started, Success, NoAction or Failed while counters are tallied, and
 * a percentage callback only ever reports increases. In size-only mode nothing is copied or
 * written to the index, but the LCF sizes are still updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using ElvaTor;
using ZalvoRix;
using System.Runtime.InteropServices;

namespace BackupTasks
{
    public partial class ImportTask : ZalmeliaThread
    {
        public static int DefaultRecordsPerFile = 100;

        #region Private_Vars

        /// <summary>
        /// Drive letter the LCF group had when loaded, captured before the group is switched to
        /// drive C.
        /// </summary>
        char m_Drive;
        LocalCtrl.LcfGroup m_LcfGroup;
        BackupIndex m_BkupIndex;
        string m_BkupIndexFilename;
        string m_BkupFilesPath;
        string m_ImportPath;

        ZalmeliaSecrets m_SecretData;
        FileEncryptCompress m_FileEncryptCompress;

        /// <summary>
        /// Set when either callback throws; both callbacks are then suppressed for the rest of the
        /// task, and nothing shown resets it except the constructor.
        /// </summary>
        bool m_CallbackPreviouslyFailed;
        /// <summary>
        /// Last percentage computed by updateProgress; a new value is only signalled when it
        /// exceeds this one.
        /// </summary>
        long m_Progress;
        bool m_DecryptInput = false;
        bool m_Overwrite = false;
        bool m_CalculateSizeOnly;

        int m_TotalFiles = 0;
        int m_NumFilesProcessed = 0;
        Redirector m_Redirector;

        bool m_UnloadBkupIndexWhenComplete = false;

        #endregion

        #region Callbacks

        public enum FileProgress { Started, Success, Failed, NoAction };

        public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize);
        private FileBkupDelegate m_SignalFileBkup = null;

        public delegate void ProgressDelegate(uint percentageComplete);
        private ProgressDelegate m_SignalProgress = null;

        /// <summary>
        /// Outcome counters incremented by signalFileBkup, one per signal; a file usually adds
        /// Started plus one outcome, but an exception before Started adds only Failed.
        /// </summary>
        private int m_NumFileFailed;
        private int m_NumFileNoAction;
        private int m_NumFileStarted;
        private int m_NumFileSuccess;
        #endregion

        #region Constructor

        /// <summary>
        /// Argument checks run before any state is set: null arguments throw ArgumentNullException,
        /// and a missing import folder or LCF group file throws ArgumentException; bkupFilesPath
        /// need not exist. m_BkupIndex starts null and must be loaded before any import method
        /// runs, because those methods dereference it.
        /// </summary>
        public ImportTask(
                  bool calculateSizeOnly
                , bool separateThread
                , bool isBackgroundTask
                , string lcfGroupFilename
                , string bkupIndexFilename
                , string bkupFilesPath
                , string importPath
                , ZalmeliaSecrets secretData
                , FileBkupDelegate fileBkupDelegate
                , ProgressDelegate progressDelegate
                , bool decryptInput
                , bool overwrite
        ) : base(separateThread, isBackgroundTask, "ImportTask")
        {
            if (bkupIndexFilename == null)
                throw new ArgumentNullException("bkupIndexFilename");

            if (lcfGroupFilename == null)
                throw new ArgumentNullException("lcfGroupFilename");

            if (bkupFilesPath == null)
                throw new ArgumentNullException("bkupFilesPath");

            if (importPath == null)
                throw new ArgumentNullException("importPath");

            if (secretData == null)
                throw new ArgumentNullException("secretData");

            if (!Directory.Exists(importPath))
                throw new ArgumentException("importPath must exist");

            if (!File.Exists(lcfGroupFilename))
                throw new ArgumentException("lcfFilename must exist");

            m_BkupIndex = null;
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_DecryptInput = decryptInput;
            m_ImportPath = PathUtils.ProcessPath(importPath, false);
            m_SecretData = secretData;
            m_Overwrite = overwrite;

            // Load the LCF and other associated files
            m_LcfGroup = new LocalCtrl.LcfGroup(lcfGroupFilename);
            m_CallbackPreviouslyFailed = false;
            m_Progress = 0;
            m_CalculateSizeOnly = calculateSizeOnly;
            m_Drive = m_LcfGroup.Drive;
            // The original drive is saved in m_Drive first, so this switch does not lose it; the
            // Redirector below is built afterwards and therefore sees the group's drive after the
            // switch.
            m_LcfGroup.SetDrive('C');

            LocalCtrl.LcfGroup lcfGroup = m_LcfGroup;
            // The is test is false only for null, so a Redirector is created whenever the group
            // was constructed.
            if (lcfGroup is LocalCtrl.LcfGroup)
                m_Redirector = new Redirector(lcfGroup.Drive);
            else
                m_Redirector = null;

            if (fileBkupDelegate != null)
                m_SignalFileBkup += fileBkupDelegate;

            if (progressDelegate != null)
                m_SignalProgress += progressDelegate;

            // Sizes are cleared so that UpdateLcfSizesIfFileIncluded during the import counts only
            // imported files.
            m_LcfGroup.ResetSizes();
            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;
        }
        #endregion

        #region ZalmeliaThread methods

        public override void Stop([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            base.Stop(localCall);
            // Copied to a local so the null test and the Abort call act on the same object; is
            // returns false for null, so Stop is harmless when no encrypt/compress work exists.
            FileEncryptCompress fileEncryptCompress = m_FileEncryptCompress;
            if (!(fileEncryptCompress is FileEncryptCompress))
                return;
            fileEncryptCompress.Abort();
        }

        #endregion

        #region Import Methods
        /// <summary>
        /// Returns true on success or when the import is skipped, and false after signalling Failed
        /// for any exception, including a missing data file. If the callback throws inside the try,
        /// signalFileBkup has already disabled callbacks and stopped the task, so the Failed signal
        /// here only updates the counter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importFile(FileRecord fileRecord, FileRecord decryptedFileRecord)
        {
            string backupFilename = null;
            string fullSrcPathAndFilename = null;
            try
            {
                FileRecord recordToImport = new FileRecord(decryptedFileRecord);
                fullSrcPathAndFilename = recordToImport.SrcFilePath + recordToImport.SrcFilename;

                // The index supplies the next folder and file conflict numbers for this source
                // path, so the rebuilt backup filename does not collide with entries already
                // present.
                FileRecord nextFileRecord = m_BkupIndex.GetNextBackupFileRecord(recordToImport.SrcFilePath, recordToImport.SrcFilename);
                recordToImport.FolderConflictNum = nextFileRecord.FolderConflictNum;
                recordToImport.FileConflictNum = nextFileRecord.FileConflictNum;

                recordToImport.BkupFilename = recordToImport.SetGetBkupFilename();
                backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, recordToImport);

                signalFileBkup(ImportTask.FileProgress.Started, fullSrcPathAndFilename, backupFilename, null, recordToImport.BackupFileSize);

                FileRecord frOfConflict = null;
                // frOfConflict receives what the index reports for this path and version;
                // importAllowed treats null as meaning there is no existing entry.
                m_BkupIndex.GetFileDataVersion(recordToImport.SrcFilePath + recordToImport.SrcFilename, recordToImport.Version, out frOfConflict);
                if (importAllowed(recordToImport, frOfConflict, backupFilename))
                {
                    // Import file
                    string fullbackupFilename = BackupIndex.GetBackupFilename(m_ImportPath, fileRecord);
                    if (File.Exists(fullbackupFilename))
                    {
                        // In size-only mode the copy and the index update are skipped, but LCF
                        // sizes below are still accumulated.
                        if (!m_CalculateSizeOnly)
                        {
                            // Ensure destination directory exists
                            string fullBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, recordToImport);

                            string directory = Path.GetDirectoryName(fullBkupPathAndFilename);
                            if (!Directory.Exists(directory))
                                Directory.CreateDirectory(directory);

                            // Import file
                            File.Copy(fullbackupFilename, fullBkupPathAndFilename, true);

                            BackupIndex backupIndex = m_BkupIndex;
                            bool added = backupIndex.AddBackupFileRecord(recordToImport, true);
                        }
                        m_LcfGroup.UpdateLcfSizesIfFileIncluded(fullSrcPathAndFilename, recordToImport.BackupFileSize, true, true);
                    }
                    else
                        throw new FileNotFoundException("Import data file not found", fullbackupFilename);
                    // Success and NoAction report fileRecord's size, while Started reported the
                    // size of the renumbered copy.
                    signalFileBkup(ImportTask.FileProgress.Success, fullSrcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                }
                else
                    signalFileBkup(ImportTask.FileProgress.NoAction, fullSrcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);

                return true;
            }
            catch (Exception e)
            {
                m_LastException = e;
                signalFileBkup(ImportTask.FileProgress.Failed, fullSrcPathAndFilename, backupFilename, e, fileRecord.BackupFileSize);
                return false;
            }
        }

        /// <summary>
        /// Reads one serialized List&lt;FileRecord&gt;; an empty file contributes no records.
        /// Returns false on abort or on the first record whose import fails, leaving the later
        /// records unprocessed, and updates progress only after the whole list succeeds.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importFiles(string importFilename)
        {
            CheckSuspend();
            if (AbortRequested)
                return false;

            try
            {
                List<FileRecord> fileIndex = null;
                using (FileStream fs = File.Open(importFilename, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize process info to import
                    if (fs.Length != 0)
                    {
                        fileIndex = (List<FileRecord>)StringUtils.BinDeserialize(fs);

                        foreach (FileRecord fileRecord in fileIndex)
                        {
                            CheckSuspend();
                            if (AbortRequested)
                                return false;

                            if (!importFileIfRequired(fileRecord))
                                return false;
                        }
                    }
                }
                updateProgress();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// registry.bin is optional: when it is absent the method returns true without changing
        /// progress. Deserialization errors propagate to the caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importRegistry()
        {
            string registryIndexFilename = m_ImportPath + "registry.bin";

            CheckSuspend();
            if (AbortRequested)
                return false;

            if (!File.Exists(registryIndexFilename))
                return true;

            try
            {
                List<RegistryRecord> registryIndex = null;
                using (FileStream fs = File.Open(registryIndexFilename, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize process info to import
                    if (fs.Length != 0)
                    {
                        registryIndex = (List<RegistryRecord>)StringUtils.BinDeserialize(fs);

                        foreach (RegistryRecord registryRecord in registryIndex)
                        {
                            // Ignore task/option records
                            const uint FIRST_RESERVED_ID = 4608;
                            // IDs from 4608 upward are skipped, so exported records in that range,
                            // including ID 4618 written by updateImportTime, are never copied in.
                            if (registryRecord.ID >= FIRST_RESERVED_ID)
                                continue;

                            CheckSuspend();
                            if (AbortRequested)
                                return false;

                            if (!m_CalculateSizeOnly)
                            {
                                RegistryRecord importRecord = registryRecord;
                                // A record is decrypted only when decryption was requested and the
                                // record says it is encrypted; otherwise it is added exactly as
                                // stored.
                                if (m_DecryptInput && registryRecord.IsEncrypted)
                                    importRecord = registryRecord.CloneDecrypted(m_SecretData);

                                m_BkupIndex.AddRegistryRecord(importRecord);
                            }
                        }
                    }
                }
                updateProgress();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the optional header.bin. numFiles is written only when the file exists and is
        /// non-empty; otherwise the caller's value is left untouched. The header is applied to the
        /// index only outside size-only mode.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importHeader(ref int numFiles)
        {
            string registryIndexFilename = m_ImportPath + "header.bin";

            CheckSuspend();
            if (AbortRequested)
                return false;

            if (!File.Exists(registryIndexFilename))
                return true;

            try
            {
                HeaderRecord headerRecord = null;
                using (FileStream fs = File.Open(registryIndexFilename, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize process info to import
                    if (fs.Length != 0)
                    {
                        headerRecord = (HeaderRecord)StringUtils.BinDeserialize(fs);

                        numFiles = (int)headerRecord.NumFiles;
                        SetHeaderRecord setHeaderRecord = new SetHeaderRecord(headerRecord);
                        if (!m_CalculateSizeOnly)
                        {
                            // Load/Set Header
                            BackupIndex backupIndex = m_BkupIndex;
                            backupIndex.SetHeader(setHeaderRecord);
                        }
                    }
                }
                updateProgress();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Signal Return Status methods

        /// <summary>
        /// With a known total the percentage is integer division: for example, 37 of 150 files
        /// gives 3700 / 150 = 24. With a total of zero the previous value is kept, so nothing new
        /// is signalled.
        /// </summary>
        private void updateProgress()
        {
            long progress;
            if (m_TotalFiles != 0)
                progress = m_NumFilesProcessed * 100 / m_TotalFiles;
            else
                progress = m_Progress;

            // Clamped so that processing more files than expected never reports more than 100.
            if (progress > 100)
                progress = 100;

            if (progress > m_Progress)
                signalProgress((uint)progress);

            // Stored even when it did not rise, so a later higher value is signalled again.
            m_Progress = progress;
        }

        /// <summary>
        /// A throwing callback is recorded, disables further callbacks and stops the task, and the
        /// exception is then rethrown so the current import step is abandoned.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if ((m_SignalProgress != null) && (!m_CallbackPreviouslyFailed))
                    m_SignalProgress(percentageComplete); 
            }
            catch (Exception e)
            {
                m_LastException = e;
                m_CallbackPreviouslyFailed = true;
                Stop();
                throw;
            }
        }

        private void signalFileBkup(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize)
        {
            try
            { // Update counters
                // Counters are updated before the callback and regardless of
                // m_CallbackPreviouslyFailed, so the tallies stay complete after callbacks are
                // suppressed.
                switch (progress)
                {
                    case FileProgress.Started:
                        m_NumFileStarted++;
                        break;
                    case FileProgress.Success:
                        m_NumFileSuccess++;
                        break;
                    case FileProgress.Failed:
                        m_NumFileFailed++;
                        break;
                    case FileProgress.NoAction:
                        m_NumFileNoAction++;
                        break;
                }

                // Signal to third party
                if ((m_SignalFileBkup != null) && (!m_CallbackPreviouslyFailed))
                    m_SignalFileBkup(progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize); 
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }
        #endregion

        #region Post import
        /// <summary>
        /// Records the import moment as UTC ticks converted to 8 bytes by BitConverter in the
        /// machine's byte order, under ID 4618, which is inside the range that importRegistry
        /// skips.
        /// </summary>
        private void updateImportTime()
        {
            RegistryRecord importTime;
            byte[] data = BitConverter.GetBytes(DateTime.Now.ToUniversalTime().Ticks);
            importTime = new RegistryRecord(4618, 0, 0, data);
            m_BkupIndex.AddRegistryRecord(importTime);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// A newer import version wins and an older one is refused. For example, if the indexed
        /// version is 3, importing version 4 is allowed and version 2 is not. At equal versions the
        /// import proceeds only if the indexed entry is unavailable or its backup file is missing
        /// from disk.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importAllowed(FileRecord recordToImport, FileRecord currentVersion, string fullBkupPathAndFilename)
        {
            if (currentVersion == null)
                return true;

            if (currentVersion.Version < recordToImport.Version)
                return true;

            if (currentVersion.Version > recordToImport.Version)
                return false;

            // Allow file to be overwritten if unavailable
            if (currentVersion.IsUnavailable)
                return true;

            // Now, both versions exists, so skip if it's already there
            return !File.Exists(fullBkupPathAndFilename);
        }
        #endregion

    }
}
