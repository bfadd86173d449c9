/*
 * Runs as a thread task that walks a backup index folder by folder and marks backed-up files whose
 * source file no longer exists as deleted. Construction either adopts a caller's BackupIndex or
 * records an index filename. initialise validates the secrets and redirector and builds the
 * FileEncryptCompress used to rewrite backup file headers. checkDeletedFiles recurses through
 * subfolders, skipping those with no live files, then checks each file record in the folder
 * against its mapped source path. Progress is counted in m_NumFileRecordsExamined and reported
 * through signalProgress, while Stop and the AbortRequested checks end the walk early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalvoRix;
using ElvaTor;

namespace BackupTasks
{
    public partial class CheckDeletedTask : ZalmeliaThread 
    {
		/// <summary>
		/// Callbacks are combined in initialise; once one throws, no callback is called again for
		/// this task.
		/// </summary>
		public delegate void ProgressDelegate(UInt32 percentageComplete);
  
		private ProgressDelegate            m_SignalProgress;
        private BackupIndex                 m_BkupIndex;
        private ZalmeliaSecrets                m_SecretData;
        private Redirector                  m_Redirector;
        private long                        m_Progress;                     // Percentage of completion
        /// <summary>
        /// True only when built from a filename, so the task owns any index it holds; false when
        /// the caller passed in an index and keeps owning it.
        /// </summary>
        private bool                        m_UnloadBkupIndexWhenComplete;
        private string                      m_BkupIndexFilename;
        private string                      m_BkupFilesPath;
        private FileEncryptCompress         m_FileEncryptCompress;
        /// <summary>
        /// Set once a progress callback throws, so later updates still advance m_Progress but stop
        /// calling out.
        /// </summary>
        private bool                        m_CallbackPreviouslyFailed;
        /// <summary>
        /// Denominator of every progress percentage; m_NumFileRecordsExamined is the running
        /// numerator, advanced by one per file and by a whole subfolder's live count when that
        /// subfolder is skipped.
        /// </summary>
        private int                         m_NumFileRecords;
        private int                         m_NumFileRecordsExamined;

        /// <summary>
        /// Records the index filename and backup files path without opening an index, so
        /// m_BkupIndex goes into initialise as null.
        /// </summary>
        public CheckDeletedTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath, ZalmeliaSecrets secretData, Redirector redirector, ProgressDelegate progressDelegate)
            : base(separateThread, isBackgroundTask, "CheckDeletedTask")
        {
            try
            {
                m_BkupIndexFilename = bkupIndexFilename;
                m_BkupFilesPath     = bkupFilesPath;
                m_BkupIndex         = null;

                if (secretData == null)
                    throw new System.ArgumentNullException("secretData");

                m_UnloadBkupIndexWhenComplete = true;
                initialise(m_BkupIndex, secretData, redirector, progressDelegate);
            }
            catch (System.Exception)
            {
                // A validation failure in initialise is rethrown after releasing an index if one
                // had been assigned, so a half-built task holds no index.
                if (m_BkupIndex != null)
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);

                throw;
            }
        }

        /// <summary>
        /// Adopts a caller-supplied index, which the task will not unload, and fails fast when it
        /// is null.
        /// </summary>
        public CheckDeletedTask(bool separateThread, bool isBackgroundTask, BackupIndex bkupIndex, ZalmeliaSecrets secretData, Redirector redirector, ProgressDelegate progressDelegate)
            : base(separateThread, isBackgroundTask, "CheckDeletedTask")
        {
            if (bkupIndex == null)
                throw new System.ArgumentNullException("bkupIndex");

            m_UnloadBkupIndexWhenComplete = false;
            initialise(bkupIndex, secretData, redirector, progressDelegate);
        }

        /// <summary>
        /// Aborting the index's current operation after the base stop lets a long-running index
        /// call return instead of waiting for the next AbortRequested check.
        /// </summary>
        public override void Stop(bool isLocal)
        {
            base.Stop(isLocal);

            if (m_BkupIndex != null)
                m_BkupIndex.AbortCurrentOperation();
        }

        /// <summary>
        /// Keeps progress monotonic: with m_Progress at 30, a call with 25 or 30 does nothing,
        /// while 31 is forwarded and stored. A throwing callback is recorded in m_LastException,
        /// the task is stopped, and the exception is rethrown into the walk.
        /// </summary>
        void signalProgress(uint percentageComplete)
        {
            try
            {
                if (percentageComplete > m_Progress)
                {
                    if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
                    {
                        m_SignalProgress(percentageComplete);
                    }
                    m_Progress = percentageComplete;
                }
            }
            catch (System.Exception x)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = x;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Stores the dependencies before validating them, then requires the redirector's default
        /// drive root to map to an existing directory. The progress delegate is appended to any
        /// already combined, and the task flags are reset to initialised but not started or
        /// completed.
        /// </summary>
        void initialise(BackupIndex bkupIndex, ZalmeliaSecrets secretData, Redirector redirector, ProgressDelegate progressDelegate)
        {
            m_CallbackPreviouslyFailed = false;
            m_BkupIndex   = bkupIndex;
            m_SecretData  = secretData;
            m_Redirector  = redirector;

            if (secretData == null)
            {
                throw new ArgumentNullException("Null secretData");
            }
            if (redirector == null)
            {
                throw new ArgumentNullException("Null redirector");
            }
            string test = PathUtils.GetDriveRoot(redirector.DefaultDrive);
            if (!Directory.Exists(redirector.Map(test)))
            {
                throw new ArgumentException("Director default drive does not exist");
            }
            if (progressDelegate != null)
                m_SignalProgress = (ProgressDelegate)Delegate.Combine(m_SignalProgress, progressDelegate);

            // The helper is built from the secrets and reused for every backup header rewrite in
            // checkDeletedFiles.
            m_FileEncryptCompress = new FileEncryptCompress(m_SecretData);

            TaskInitialised = true;
            TaskStarted   = false;
            TaskCompleted = false;
        }

        /// <summary>
        /// Returns false only when an abort is seen or the backup path disappears; other failures
        /// inside a folder let the walk go on. Subfolders are handled depth-first, before the
        /// folder's own files.
        /// </summary>
        bool checkDeletedFiles(FolderRecord folder)
        {
            uint numReadyToClaim               = 0;
            uint numFilesReadyToClaim          = 0;
            FileRecord  fileRecord = null;
            string      destFilename;
            FolderRecord subFolder             = null;
            string      BackupFileSubFolder;
            System.IO.FileInfo fileInfo;

            bool success = true;
            int  numFileRecordsExamined;
            List<FolderRecord> subFolders      = null;
            List<FileRecord> fileRecordsInFolder = null;
            string   srcFolder                 = null;
            string   srcFilename               = null;
            string   backupFolder              = null;

            // Suspension and abort are checked on entry to each folder and again before each file.
            CheckSuspend();
            if (AbortRequested)
                return false;

            // A missing backup root stops the task and wraps the previous last exception, and the
            // false result makes every caller up the recursion return false too.
            if (!Directory.Exists(m_BkupIndex.BackupPath))
            {
                Stop(true);
                m_LastException = new ZalmeliaException("Backup folder doesn't exist: ", m_LastException);
                return false;
            }

            try
            {
                // Recursively process sub-folders
                if (string.Compare(folder.ParentName, ".") == 0)
                {
                    // A parent name of "." marks a top-level folder, whose index path is its
                    // subfolder name alone.
                    BackupFileSubFolder = folder.SubfolderName;
                }
                else
                {
                    // Otherwise the parent and subfolder names are joined with no separator added.
                    BackupFileSubFolder = folder.ParentName + folder.SubfolderName;
                }

                subFolders = m_BkupIndex.GetFoldersInFolder(BackupFileSubFolder, 0xffff, ref numReadyToClaim, null);

                // Subfolders are walked only when the index returned a list and also reported a
                // nonzero count in numReadyToClaim.
                if (subFolders != null && numReadyToClaim != 0)
                {
                    foreach (FolderRecord subFolder2 in subFolders)
                    {
                        subFolder = subFolder2;
                        // A subfolder whose files are all counted as deleted is not descended
                        // into; its records are counted as examined instead.
                        if (parseFolder(subFolder))
                        {
                            success = checkDeletedFiles(subFolder);
                            if (!success)
                                return false;
                        }
                        else
                        {
                            // no need to go any deeper in the sub-folders
                            numFileRecordsExamined = m_NumFileRecordsExamined;
                            // Only the subfolder's live files are added: with 40 examined,
                            // FileCount 10 and DeletedFileCount 4, the count becomes 46, and with
                            // m_NumFileRecords at 200 the reported percentage is 46 * 100 / 200 =
                            // 23.
                            numFileRecordsExamined -= (int)subFolder.DeletedFileCount;
                            numFileRecordsExamined += (int)subFolder.FileCount;
                            m_NumFileRecordsExamined = numFileRecordsExamined;
                            signalProgress((uint)(numFileRecordsExamined * 100 / (m_NumFileRecords)));
                        }
                    }
                }
                
                try
                {
                    backupFolder = m_Redirector.Map(BackupFileSubFolder);
                    Directory.Exists(backupFolder);     // Check backup folder even exists
                }
                catch
                {
                }

                if (AbortRequested)
                    return false;

                fileRecordsInFolder = m_BkupIndex.GetFilesInFolder(BackupFileSubFolder, 0xffff, ref numFilesReadyToClaim, null, FileRecord.BkupAttributeRemoved);

                foreach(FileRecord fileRecord2 in fileRecordsInFolder)
                {
                    fileRecord = fileRecord2;

                    CheckSuspend();
                    if (AbortRequested)
                        return false;

                    // srcFolder holds the full source path, the record's path followed by its
                    // filename, and destFilename is the backup copy derived from the index's
                    // backup path and the record.
                    srcFolder = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                    destFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);

                    try
                    {
                        // Records already flagged deleted or removed are not rechecked but still
                        // count toward progress.
                        if (!fileRecord.IsDeleted && !fileRecord.IsRemoved)
                        {
                            srcFilename = m_Redirector.MapFile(srcFolder);
                            if (!File.Exists(srcFilename))
                            {
                                // A missing source marks the record deleted and writes that into
                                // the backup file's header. If the backup file's length on disk
                                // then differs from the recorded size, both size fields take the
                                // new length and the header is rewritten a second time.
                                fileRecord.BkupAttributes |= FileRecord.BkupAttributeDeleted;
                                if (!BkupFileHeader.UpdateFileRecord(destFilename, fileRecord, m_FileEncryptCompress))
                                {
                                    throw new ZalmeliaException("Failed to update backup file header " + destFilename);
                                }
                                fileInfo = new System.IO.FileInfo(destFilename);
                                if (fileRecord.BackupFileSize != fileInfo.Length)
                                {
                                    fileRecord.BackupFileSize      = fileInfo.Length;
                                    fileRecord.FullBackupFileSize  = fileRecord.BackupFileSize;
                                    if (!BkupFileHeader.UpdateFileRecord(destFilename, fileRecord, m_FileEncryptCompress))
                                    {
                                        throw new ZalmeliaException("Failed to update backup file header2 " + destFilename);
                                    }
                                }
                                // The updated record goes back into the index only after its
                                // backup header has been rewritten.
                                m_BkupIndex.AddBackupFileRecord(fileRecord, true, true);
                            }
                        }
                        // Progress moves one record per file, e.g. from 46 of 200 to 47, still
                        // reported as 23 percent by integer division.
                        numFileRecordsExamined = m_NumFileRecordsExamined + 1;
                        m_NumFileRecordsExamined = numFileRecordsExamined;
                        signalProgress((uint)(numFileRecordsExamined * 100 / (m_NumFileRecords)));
                    }
                    catch (System.Exception)
                    {
                        // A per-file failure is fatal only when the backup root has vanished;
                        // otherwise the file is skipped without advancing the progress count.
                        if (!Directory.Exists(m_BkupIndex.BackupPath))
                        {
                            Stop(true);
                            m_LastException = new ZalmeliaException("Backup folder doesn't exist: ", m_LastException);
                            return false;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // An exception escaping the folder's processing ends that folder but still returns
                // true, so the parent keeps walking its remaining subfolders.
                return true;
            }
            return true;
        }

        /// <summary>
        /// True when at least one file in the folder is not counted as deleted: FileCount 10 with
        /// DeletedFileCount 10 gives false, and 10 with 9 gives true.
        /// </summary>
        private static bool parseFolder(FolderRecord folder)
        {
            return folder.FileCount != folder.DeletedFileCount;
        }
    }
}
