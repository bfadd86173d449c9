/*
 * Holds BkupTask's per-file work and its helpers. initialise sets the shared state used by every
 * constructor. backupFile turns one source file into a new encrypted, optionally compressed backup
 * file plus an index record, reading through a VSS temp copy when enabled and diffing the previous
 * live version when one exists. The helpers decide which files and folders qualify, compute
 * progress, preserved attributes and per-folder timestamps, and merge file-set lists. The three
 * signal methods forward to caller delegates; a throwing delegate sets m_CallbackPreviouslyFailed,
 * stops the task and silences all later callbacks. impersonate and unimpersonate switch the
 * supplied Windows identity on and off, and it is dropped around VSS copies and whenever DiffCtrl
 * asks through signalElevate.
 */
namespace BackupTasks
{
    using System;
    using System.IO;
    using LocalCtrl;
    using ZalvoRix;
    using ElvaTor;
    using LanleVik;
    using System.Collections.Generic;
    using System.Security.Principal;        // for impersonation

    partial class BkupTask
    {
      //////////////
      #region Private methods
      //////////////

        void initialise(
            bool calculateBackupSizeOnly,
            bool useVolumeShadowService,
            LcfGroup lcfGroup,
            LcfGroup compressionExclusionList,
            BackupIndex bkupIndex,
            ZalmeliaSecrets secretData,
            bool disregardLcfWhenScanning,
            FileBkupDelegate fileBkupDelegate,
            FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate,
            string diffPathAndExeFilename)
        {
            // initialise clears any identity, so SetWindowsIdentity only has effect when called
            // after the constructor.
            m_ImpersonatedUser = null;
            m_WindowsIdentityToImpersonate = null;
            m_SecurityPrincipal = null;

            m_Progress = 0;

            m_LcfGroup = lcfGroup;
            if (compressionExclusionList == null)
            {
                // The fallback keeps m_CompressionExclusionList non-null, so backupFile can query
                // it without a null check.
                m_CompressionExclusionList = new LcfGroup();
            }
            else
            {
                m_CompressionExclusionList = compressionExclusionList;
            }
            m_BkupIndex = bkupIndex;
            m_DisregardLcfWhenScanning = disregardLcfWhenScanning;
            m_SecretData = secretData;
            m_UseVolumeShadowService = useVolumeShadowService;
            m_CalculateBackupSizeOnly = calculateBackupSizeOnly;
            m_CallbackPreviouslyFailed = false;

            if (lcfGroup != null)
            {
                // The redirector and the exclusion list both follow the LCF group's drive.
                m_Redirector = new Redirector(lcfGroup.Drive);
                m_CompressionExclusionList.SetDrive(lcfGroup.Drive);
            }
            else
            {
                m_Redirector = null;
            }

            if (fileBkupDelegate != null)
            {
                // The file delegate is assigned, while the folder and progress delegates are
                // combined with +=; in a fresh object each field starts null.
                m_SignalFileBkup = fileBkupDelegate;
            }
            if (folderBkupDelegate != null)
            {
                m_SignalFolderBkup += folderBkupDelegate;
            }
            if (progressDelegate != null)
            {
                m_SignalProgress += progressDelegate;
            }

            // Create object for creating diff files
            if (diffPathAndExeFilename == null)
            {
                // A sizing run without an explicit path needs no diff object; Stop checks it for
                // null before calling Abort.
                if (calculateBackupSizeOnly)
                {
                    m_DiffObject = null;
                }
                else
                {
                        m_DiffObject = new XDelta(Properties.Settings.Default.DefaultDiffPathAndExeFilename);
                }
            }
            else
            {
                // An explicit diff executable path is passed through PathUtils.ProcessPath before
                // XDelta is built from it.
                PathUtils.ProcessPath(diffPathAndExeFilename, true, true, false);
                m_DiffObject = new XDelta(diffPathAndExeFilename);
            }

            if (m_LcfGroup != null)
            {
                // Sizes are reset so a sizing scan accumulates from zero.
                m_LcfGroup.ResetSizes();
            }
            // These flags mark the task as ready but not yet started.
            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;
        }

        /// <summary>
        /// Backup a file and return true if we do a backup, false otherwise
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <param name="filename">The filename</param>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        bool backupFile(string folder, string filename, long fileSize)
        {
            // Backup the file
            FileRecord existingFileRecord = null;
            string fullSourcePathAndFilename = null;
            string fullBkupPathAndFilename = null;
            FileRecord newFileRecord = null;
            string mostRecentBkupPathAndFilename;
            string tempFilename = null;
            FileInfo fileInfo = null;
            string targetFileForConvertToDiff = null;
            string diffPathAndFilename = null;

            try
            {
                fullSourcePathAndFilename = Path.Combine(folder, filename);
                fullBkupPathAndFilename = m_BkupIndex.BackupPath;
                // The next record from the index determines the backup file name, so it is fetched
                // before anything is signalled.
                newFileRecord = m_BkupIndex.GetNextBackupFileRecord(folder, filename);
                fullBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, newFileRecord);
                // Started is signalled before any check, so the caller can reject the file; a
                // rejection throws and lands in the catch below.
                signalFileBkup(FileProgress.Started, fullSourcePathAndFilename, fullBkupPathAndFilename, null, fileSize);
                // A missing backup root stops the whole task rather than just this file.
                if (m_BkupIndex != null && !Directory.Exists(m_BkupIndex.BackupPath) && !m_CalculateBackupSizeOnly)
                {
                    signalFileBkup(FileProgress.Failed, fullSourcePathAndFilename, fullBkupPathAndFilename, new ZalmeliaException("Backup folder doesn't exist: " + m_BkupIndex.BackupPath), fileSize);
                    Stop(true);
                    return false;
                }
                // Creates the folder for this backup file if it is absent.
                if (!Directory.Exists(Path.GetDirectoryName(fullBkupPathAndFilename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fullBkupPathAndFilename));
                }
                // Files matched by the exclusion list are stored without compression.
                bool compressionEnabled = !m_CompressionExclusionList.IsFileIncluded(fullSourcePathAndFilename);
                // uint.MaxValue is 4294967295 bytes, so for example a 5000000000-byte file is
                // reported as failed and skipped.
                if (fileSize > uint.MaxValue)
                {
                    signalFileBkup(FileProgress.Failed, fullSourcePathAndFilename, fullBkupPathAndFilename, new ZalmeliaException("Zalmelia does not support backing up files greater than 4GB"), fileSize);
                    return false;
                }
                newFileRecord.FileAttributes = (uint)getPreservableFileAttributes(fullSourcePathAndFilename);
                // Every record is marked encrypted, and the 256-bit flag is added only when the
                // secret key is 32 bytes long.
                newFileRecord.BkupAttributes = FileRecord.BkupAttributeEncrypted;
                if (m_SecretData != null && m_SecretData.Key.Length == 32)
                {
                    newFileRecord.BkupAttributes |= FileRecord.BkupAttribute256BitKey;
                }
                if (compressionEnabled)
                {
                    newFileRecord.BkupAttributes |= FileRecord.BkupAttributeCompressed;
                }

                newFileRecord.Reserved = 0;
                newFileRecord.BkupFileHashSize = 0;
                newFileRecord.OriginalFileHashSize = 0;
                newFileRecord.NumBuddies = 0;

                //// Get creation times
                newFileRecord.CreationTime = System.IO.File.GetCreationTimeUtc(fullSourcePathAndFilename).ToUniversalTime().Ticks;
                newFileRecord.LastWriteTime = System.IO.File.GetLastWriteTimeUtc(fullSourcePathAndFilename).ToUniversalTime().Ticks;
                newFileRecord.BkupTime = DateTime.Now.ToUniversalTime().Ticks;
                // Only versions after the first have a predecessor to look up, found by full path
                // and Version-1.
                if (newFileRecord.Version > 1)
                {
                    m_BkupIndex.GetFileDataVersion(fullSourcePathAndFilename, newFileRecord.Version - 1, out existingFileRecord);
                }
                // Should we create a diff file?
                bool mostRecentFileExists;
                // A diff is considered only against a previous version that is not deleted,
                // unavailable, removed or itself a difference, and whose backup file still exists.
                if (newFileRecord.Version > 1 && existingFileRecord != null &&
                    (existingFileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) == 0 && // don't do diff against deleted file
                    (existingFileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) == 0 && // don't do diff against unavailable file
                    (existingFileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) == 0 &&
                    (existingFileRecord.BkupAttributes & FileRecord.BkupAttributeRemoved) == 0)
                {
                    mostRecentBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, existingFileRecord);
                    if (!File.Exists(mostRecentBkupPathAndFilename))
                    {
                        mostRecentFileExists = false;
                    }
                    else
                    {
                        mostRecentFileExists = true;
                    }
                }
                else
                {
                    mostRecentFileExists = false;
                }

                if (m_UseVolumeShadowService)
                {
                    // The VSS copy goes to a fresh temp file and runs without impersonation.
                    // Impersonation is restored in the finally even if the copy throws.
                    tempFilename = System.IO.Path.GetTempFileName();
                    unimpersonate();
                    try
                    {
                        if (!m_VolumeShadowService.FileCopy(fullSourcePathAndFilename, tempFilename))
                        {
                            string errText = m_VolumeShadowService.GetLastErrorText();
                            throw new ZalmeliaException("Cannot copy file with VSS: " + errText + " " + fullSourcePathAndFilename);
                        }
                    }
                    finally
                    {
                        impersonate();
                    }
                    // From here on, sizing, diffing and encryption read the snapshot copy, not the
                    // live file.
                    targetFileForConvertToDiff = tempFilename;
                }
                else
                {
                    targetFileForConvertToDiff = fullSourcePathAndFilename;
                }

                // Setup structres
                fileInfo = new FileInfo(targetFileForConvertToDiff);
                newFileRecord.OriginalFileSize = fileInfo.Length;
                newFileRecord.BackupFileSize = 0;
                newFileRecord.FullBackupFileSize = 0;
                // The record carries the file sets the LCF group assigns to the source path.
                newFileRecord.FileSetList = getFileSetList(fullSourcePathAndFilename);

                // calculate original hash only if unchanged
                byte[] originalHash = null;
                byte[] fileHash = null;
                // The checksum is taken only when the live file is read, so with VSS fileHash
                // stays null and the hash comparison further down is skipped.
                if (targetFileForConvertToDiff == fullSourcePathAndFilename)
                {
                    if (!SecurityUtils.CalcChecksumFast(fullSourcePathAndFilename, out originalHash,
                        fileInfo.Length, new SecurityUtils.AbortDelegate(ChecksumAbortRequested)))
                    {
                        throw new ZalmeliaException("Failed to calculate backup file checksum");
                    }
                    // Squash large hash into fixed size
                    fileHash = SecurityUtils.SquashBytes(originalHash, (int)FileRecord.MaxBkupFileHashSize);
                }

                // New bit - see if the most recent file record has a backup file actively being sent
                // If so, cache it locally to avoid the source disappearing mid-process.
                if (mostRecentFileExists)
                {
                    // If the previous version's backup file is being sent remotely, a local copy
                    // is made once under its temp transfer name.
                    if (RegistryKeys.IsFileCurrentlyBeingBackedUpRemotely(m_BkupIndex, existingFileRecord, false))
                    {
                        string backupFilenameOfMRFR = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, existingFileRecord);
                        string localCopyFilename = BackupIndex.GetTempTxBackupFilename(m_BkupIndex.BackupPath, existingFileRecord);
                        if (!File.Exists(localCopyFilename))
                        {
                            File.Copy(backupFilenameOfMRFR, localCopyFilename, true);
                        }
                    }
                }

                bool convertToDiffSucceeded = true;
                if (mostRecentFileExists)
                {
                    bool deleteTempFiles = !m_UseVolumeShadowService;
                    // convertToDiffSucceeded is passed by ref and decides later whether the diff
                    // is finalised.
                    diffPathAndFilename = m_DiffCtrl.ConvertToDiffFileWithRetry(existingFileRecord, newFileRecord, compressionEnabled, true, targetFileForConvertToDiff, ref convertToDiffSucceeded, deleteTempFiles);
                }

                FileInfo targetFileForBackupInfo = new FileInfo(targetFileForConvertToDiff);
                byte[] copiedOriginalHash;
                byte[] copiedFileHash;
                long backupSize;
                bool success = m_FileEncryptCompress.CopyCompressEncrypt(targetFileForConvertToDiff, fullBkupPathAndFilename, compressionEnabled, true, newFileRecord, out copiedOriginalHash, out copiedFileHash, targetFileForBackupInfo.Length, true, true, out backupSize);
                // If we have compression enabled for a file extension that we know won't benefit (e.g. pdfs, bitmaps and wavs)
                // and the file appears to be larger than a certain amount smaller than the original file, and there were more than 2
                // (arbitrary) compressed blocks, then disable compression for the file and redo it
                long minSizeDiff = 16L * 256;
                // minSizeDiff is 4096. The file is redone uncompressed when the first pass failed,
                // or when compression produced more than 8192 bytes and exceeded the source by
                // more than 8192. For example, a 100000-byte source compressed to 108500 gives
                // 108500 > 108192, so it is retried.
                if (!success || (compressionEnabled && backupSize > minSizeDiff * 2
                    && backupSize > targetFileForBackupInfo.Length + minSizeDiff * 2))
                {
                    // Clear compression flag before trying again
                    newFileRecord.BkupAttributes &= ~(FileRecord.BkupAttributeCompressed);
                    // The uncompressed pass is the last attempt, and its failure fails the file.
                    success = m_FileEncryptCompress.CopyCompressEncrypt(targetFileForConvertToDiff, fullBkupPathAndFilename, false, true, newFileRecord, out copiedOriginalHash, out copiedFileHash, targetFileForBackupInfo.Length, true, true, out backupSize);
                    if (!success)
                    {
                        throw new ZalmeliaException("Failed to create backup file " + fullBkupPathAndFilename);
                    }
                }

                // Get back file sizes.
                fileInfo = new FileInfo(fullBkupPathAndFilename);
                // Stored sizes come from the file actually written, which may be the uncompressed
                // retry.
                newFileRecord.BackupFileSize = fileInfo.Length;
                newFileRecord.FullBackupFileSize = newFileRecord.BackupFileSize;

                // The backup file header is rewritten so it carries the final record, including
                // the sizes just set.
                bool fileRecordOK = BkupFileHeader.UpdateFileRecord(fullBkupPathAndFilename, newFileRecord, m_FileEncryptCompress);
                if (!fileRecordOK)
                {
                    throw new ZalmeliaException("Failed to update backup file header " + fullBkupPathAndFilename);
                }

                // Creation and write times for each ancestor folder of the source are stored with
                // the index record.
                List<long> lastWriteTimesPerSubfolder = getFolderLastWriteTimes(folder);
                List<long> creationTimesPerSubfolder = getFolderCreationTimes(folder);

                // Check time stamp of file
                if (targetFileForConvertToDiff == fullSourcePathAndFilename)
                {
                    System.IO.FileInfo sourceFileInfo = new System.IO.FileInfo(fullSourcePathAndFilename);
                    // A change in write time, length or hash since the start means the copy may be
                    // inconsistent, so the file fails instead of being recorded. Only the first
                    // fileHash.Length bytes of the record's OriginalFileHash are compared.
                    if (newFileRecord.LastWriteTime != sourceFileInfo.LastWriteTimeUtc.ToUniversalTime().Ticks ||
                        sourceFileInfo.Length != newFileRecord.OriginalFileSize ||
                        (fileHash != null && !ArrayUtils.Compare(fileHash, 0, newFileRecord.OriginalFileHash, 0, fileHash.Length)))
                    {
                        throw new ZalmeliaException("File changed while being processed. Close applications and try backing up again: " + fullSourcePathAndFilename);
                    }
                }

                // The index record is added only after every check has passed.
                m_BkupIndex.AddBackupFileRecord(newFileRecord, false, creationTimesPerSubfolder, lastWriteTimesPerSubfolder, true);

                if (diffPathAndFilename != null && convertToDiffSucceeded)
                {
                    // The diff of the previous version is finalised only after the new full
                    // version is in the index.
                    m_DiffCtrl.FinaliseDiffConversion(existingFileRecord, diffPathAndFilename,
                        creationTimesPerSubfolder, lastWriteTimesPerSubfolder);
                }

                signalFileBkup(FileProgress.Success, fullSourcePathAndFilename, fullBkupPathAndFilename, null, fileSize);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a caller rejection, is reported as Failed. If a delegate
                // had thrown, the callback flag makes this call a no-op.
                signalFileBkup(FileProgress.Failed, fullSourcePathAndFilename, fullBkupPathAndFilename, e, fileSize);
                return false;
            }
            finally
            {
                // Always clean up the temp file we created.
                if (tempFilename != null && System.IO.File.Exists(tempFilename))
                {
                    // Clear any readonly flags first
                    System.IO.FileAttributes attributes = System.IO.File.GetAttributes(tempFilename);
                    // Read-only and hidden flags are cleared first so the temp file can be
                    // deleted.
                    if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly
                        || (attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                    {
                        attributes &= ~System.IO.FileAttributes.ReadOnly;
                        attributes &= ~System.IO.FileAttributes.Hidden;
                        System.IO.File.SetAttributes(tempFilename, attributes);
                    }
                    System.IO.File.Delete(tempFilename);
                }
                // The diff file is removed whether or not it was finalised.
                if (diffPathAndFilename != null && System.IO.File.Exists(diffPathAndFilename))
                {
                    System.IO.File.Delete(diffPathAndFilename);
                }
            }
        }

        /// <summary>
        /// Check if a file looks the same as one previously backed up (if not, we need to back it up).
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="fileRecord"></param>
        /// <returns>true/yes or false/no</returns>
        bool fileLooksTheSame(FileInfo fileInfo, FileRecord fileRecord)
        {
            // Only write time (in UTC ticks) and length are compared; file contents are not read.
            if (fileInfo.LastWriteTimeUtc.Ticks != fileRecord.LastWriteTime ||
                fileInfo.Length != fileRecord.OriginalFileSize)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a folder (and subfolders) and return true if we backed up at least 1 file, false otherwise.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        bool parseFolder(string folder)
        {
            bool wouldBackupFile = false;
            // Find out if we should parse this folder
            PathData pathData = m_LcfGroup.GetPathData(folder);
            // A folder qualifies when the disregard flag is set or the LCF marks it, its
            // subfolders or its files as included.
            if (m_DisregardLcfWhenScanning || pathData.IsIncluded || pathData.HasIncludedSubfolders || pathData.HasIncludedFiles)
            {
                System.IO.FileAttributes folderAttributes = System.IO.File.GetAttributes(folder);
                // Reparse points, offline folders and the roots of other mounts never qualify, so links,
                // remote-storage placeholders and other file systems are not read.
                if ((folderAttributes & System.IO.FileAttributes.ReparsePoint) != System.IO.FileAttributes.ReparsePoint
                    && (folderAttributes & System.IO.FileAttributes.Offline) != System.IO.FileAttributes.Offline
                    && Array.IndexOf(m_MountPoints, folder) < 0)
                {
                    // Mount roots are matched by exact string equality against the paths read from
                    // /proc/mounts.
                    wouldBackupFile = true;
                }
            }
            return wouldBackupFile;
        }

        ushort[] getFileSetList(string fullSrcPathAndFilename)
        {
            List<ushort> fileSetList = m_LcfGroup.GetFileSetList(fullSrcPathAndFilename);
            ushort[] fileSetListArray = null;
            // A null list from the LCF group yields null, and updateFileSetList then returns
            // false.
            if (fileSetList != null)
            {
                fileSetListArray = fileSetList.ToArray();
            }
            return fileSetListArray;
        }

        void upDateProgress(long percentageCompleteTotal, long numSubfoldersToParse, long numFilesToParse)
        {

            // The per-file share is budget/(subfolders+1)/files, using integer division. For
            // example, 100000000 with 3 subfolders and 4 files adds 6250000 per file. The file
            // count is at least 1 here because the method is only called from inside the file
            // loop.
            long progress = m_Progress + (percentageCompleteTotal / (numSubfoldersToParse + 1)/ numFilesToParse);
            // Stop trying to progress beyond 99%.
            if (progress > m_MaxPercentageDone)
            {
                // The cap of 100000000 corresponds to 100 after the divisor is applied.
                progress = m_MaxPercentageDone;
            }
            long oldProgress = m_Progress / m_MaxPercentageDoneDivisor;
            // With a divisor of 1000000, the callback fires only when the whole percentage
            // changes.
            if (progress / m_MaxPercentageDoneDivisor != oldProgress)
            {
                signalProgress((uint)(progress / m_MaxPercentageDoneDivisor));
            }
            m_Progress = progress;
        }

        void signalFileBkup(FileProgress success, string fullSrcPathAndFilename, string fullBkupPathAndFilename, System.Exception exception, long filesize)
        {
            // Delegates are invoked one by one so each result can be checked.
            if (m_SignalFileBkup != null && m_CallbackPreviouslyFailed == false)
            {

                // Call any registered delegates
                foreach (FileBkupDelegate del in m_SignalFileBkup.GetInvocationList())
                {
                    FileStartResult result = FileStartResult.Success;
                    try
                    {
                        result = del(success, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize);
                    }
                    catch (System.Exception e)
                    {
                        // A throwing delegate blocks all later callbacks, stops the task and
                        // propagates the exception.
                        m_CallbackPreviouslyFailed = true;
                        m_LastException = e;
                        Stop();
                        throw;
                    }
                    // A non-Success result stops the task and throws, with the previous
                    // m_LastException as the inner exception.
                    if (result != FileStartResult.Success)
                    {
                        Stop();
                        ZalmeliaException copyException = new ZalmeliaException("Backup request rejected: " + result.ToString(), m_LastException);
                        m_LastException = copyException;
                        throw copyException;
                    }
                }
            }
        }

        void signalFolderBkup(FolderProgress progress, string folder, System.Exception exception)
        {
            try
            {
                // This is silent once any callback has failed.
                if (m_SignalFolderBkup != null && m_CallbackPreviouslyFailed == false)
                {
                    m_SignalFolderBkup(progress, folder, exception);
                }
            }
            catch (System.Exception e)
            {
                // This uses the same failure handling as the file callback.
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        void signalProgress(uint percentageComplete)
        {
            try
            {
                if (m_SignalProgress != null && m_CallbackPreviouslyFailed == false)
                {
                    // This is silent once any callback has failed; a throwing delegate is handled
                    // below like the other callbacks.
                    m_SignalProgress(percentageComplete);
                }
            }
            catch (System.Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        private static bool areFileAttributesOkToBackup(string filename)
        {
            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(filename);
            // Temporary, reparse-point, device and offline files are never backed up.
            if ((attributes & System.IO.FileAttributes.Temporary) == System.IO.FileAttributes.Temporary)
            {
                return false;
            }
            if ((attributes & System.IO.FileAttributes.ReparsePoint) == System.IO.FileAttributes.ReparsePoint)
            {
                return false;
            }
            if ((attributes & System.IO.FileAttributes.Device) == System.IO.FileAttributes.Device)
            {
                return false;
            }
            if ((attributes & System.IO.FileAttributes.Offline) == System.IO.FileAttributes.Offline)
            {
                return false;
            }
            return true;
        }

        static List<long> getFolderLastWriteTimes(string folder)
        {
            List<long> lastWriteTimesPerSubfolder = new List<long>();
            // Produces one entry per path component, using cumulative prefixes that end in a
            // separator. For example, "C:\Data\Docs" queries "C:\", "C:\Data\" and
            // "C:\Data\Docs\", giving 3 entries.
            string[] subfolders = folder.Split(new char[] { System.IO.Path.DirectorySeparatorChar });
            if (subfolders != null)
            {
                string current = "";
                foreach (string subfolder in subfolders)
                {
                    current += subfolder + System.IO.Path.DirectorySeparatorChar;
                    long uintLastWriteTime = System.IO.Directory.GetLastWriteTimeUtc(current).Ticks;
                    lastWriteTimesPerSubfolder.Add(uintLastWriteTime);
                }
            }
            return lastWriteTimesPerSubfolder;
        }

        static FileAttributes getPreservableFileAttributes(string filename)
        {
            FileAttributes inputFileAttributes = System.IO.File.GetAttributes(filename);
            // Only the hidden, normal, read-only and system bits are carried into the record.
            System.IO.FileAttributes preservableFileAttributes = (System.IO.FileAttributes) 0; // Automatic or unknown file attributes as per 1.1 FileAttributes enum

            if ((inputFileAttributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
            {
                preservableFileAttributes = System.IO.FileAttributes.Hidden;
            }
            if ((inputFileAttributes & System.IO.FileAttributes.Normal) == System.IO.FileAttributes.Normal)
            {
                preservableFileAttributes |= System.IO.FileAttributes.Normal;
            }
            if ((inputFileAttributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                preservableFileAttributes |= System.IO.FileAttributes.ReadOnly;
            }
            if ((inputFileAttributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
            {
                preservableFileAttributes |= System.IO.FileAttributes.System;
            }
            return preservableFileAttributes;
        }

        static List<long> getFolderCreationTimes(string folder)
        {
            List<long> creationTimesPerSubfolder = new List<long>();
            // This uses the same prefix walk as getFolderLastWriteTimes, but reads creation times.
            string[] subfolders = folder.Split(new char[] { System.IO.Path.DirectorySeparatorChar });
            if (subfolders != null)
            {
                string current = "";
                foreach (string subfolder in subfolders)
                {
                    current += subfolder + System.IO.Path.DirectorySeparatorChar;
                    long uintCreationTime = System.IO.Directory.GetCreationTimeUtc(current).Ticks;
                    creationTimesPerSubfolder.Add(uintCreationTime);
                }
            }
            return creationTimesPerSubfolder;
        }


        static bool updateFileSetList(FileRecord fileRecord, ushort[] fileSetList)
        {
            if (fileSetList == null)
            {
                return false;
            }
            if (fileRecord == null)
            {
                return false;
            }
            // Collects entries of fileSetList not already in the record. For example, a record
            // {1,2} with a new list {2,5} becomes {1,2,5} and returns true. Duplicates inside
            // fileSetList itself are not collapsed.
            List<Int16> uniqueFilesetIndexList = new List<Int16>();
            for (int i = 0; i < fileSetList.Length; i++)
            {
                bool bAlreadyPresent = false;
                if (fileRecord.FileSetList != null)
                {
                    for (int j = 0; j < fileRecord.FileSetList.Length; j++)
                    {
                        if (fileSetList[i] == fileRecord.FileSetList[j])
                        {
                            bAlreadyPresent = true;
                        }
                    }
                    if (bAlreadyPresent)
                    {
                        continue;
                    }
                }
                uniqueFilesetIndexList.Add((Int16)fileSetList[i]);
            }
            // A record without a list is treated as empty, so every new entry is appended.
            if (fileRecord.FileSetList == null)
            {
                fileRecord.FileSetList = new ushort[0];
            }
            ushort[] newFilesetList = new ushort[fileRecord.FileSetList.Length + uniqueFilesetIndexList.Count];
            fileRecord.FileSetList.CopyTo(newFilesetList, 0);
            for (int i = 0; i < uniqueFilesetIndexList.Count; i++)
            {
                newFilesetList[fileRecord.FileSetList.Length + i] = (ushort)uniqueFilesetIndexList[i];
            }
            fileRecord.FileSetList = newFilesetList;
            // True only when something was appended, which is what tells scanFolder to rewrite the
            // record.
            return uniqueFilesetIndexList.Count > 0;
        }

        #region Impersonation
      //////////////

        /// <summary>
        /// Stop impersonating our principal if we are.
        /// </summary>
        void unimpersonate()
        {
            // Undoes impersonation only when it is active, so repeated calls are harmless.
            if (m_ImpersonatedUser != null)
            {
                DiagHelper.LogMessage(DiagSeverity.Info, "Impersonating Exit");
                m_ImpersonatedUser.Undo();
                m_ImpersonatedUser = null;
            }
        }

        /// <summary>
        /// Impersonate the supplied principal
        /// </summary>
        void impersonate()
        {
            // Does not nest: a second call while impersonating, or a call with no identity
            // supplied, does nothing.
            if (m_ImpersonatedUser == null
                && m_WindowsIdentityToImpersonate != null)
            {
                DiagHelper.LogMessage(DiagSeverity.Info, "Impersonating Enter");
                m_ImpersonatedUser = m_WindowsIdentityToImpersonate.Impersonate();
            }
        }

        void signalElevate(bool elevate)
        {
            // Elevating means reverting to the process identity; the false value restores the
            // supplied identity.
            if (elevate)
            {
                unimpersonate();
            }
            else
            {
                impersonate();
            }
        }

      //////////////
      #endregion Impersonation
      //////////////

      //////////////
      #endregion Private methods
      //////////////
    }
}
