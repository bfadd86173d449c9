/*
 * Runs one backup or sizing pass on the task's thread. EntryPoint prepares the index, the
 * encryption/compression object, optional VSS and the diff controller, then impersonates and calls
 * scanFolder on the LCF group's common folder with the full progress budget. scanFolder backs up
 * each qualifying file in a folder and recurses into each subfolder that parseFolder accepts,
 * giving each a share of the parent's budget. Suspension and abort are checked before each folder
 * and each file. When a caller callback throws, m_CallbackPreviouslyFailed is set, which makes
 * scanFolder rethrow so that the whole pass ends in EntryPoint's catch.
 */
namespace BackupTasks
{
    using System;
    using System.IO;
    using ElvaTor;
    using ZalvoRix;

    partial class BkupTask
    {
      //////////////
      #region Private methods
      //////////////

        void DisposeMemberObjects()
        {
            // Free the VSS object.
            ElvaTor.Vss tmpVss = m_VolumeShadowService;
            // The field is copied into a local, disposed, then cleared, so a second call disposes
            // nothing.
            if (tmpVss != null)
            {
                tmpVss.Dispose();
            }
            // Clearing the field matters because Stop only calls Abort on the VSS object while the
            // field is non-null.
            m_VolumeShadowService = null;
        }

        /// <summary>
        /// Opens the index when the task was made from filenames, then walks the LCF group's folders from
        /// their common folder, backing up each included file that changed since its last version.
        /// </summary>
        public override void EntryPoint()
        {
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            TaskStarted = true;
            try
            {
                // Only the filename-based constructors set m_BkupIndexFilename, so the index is
                // opened here on the worker thread and released in the finally block when
                // m_UnloadBkupIndexWhenComplete is set.
                if (m_BkupIndex == null && m_BkupIndexFilename != null)
                {
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, true, m_SecretData);
                }
                // In sizing mode no encryptor, VSS or DiffCtrl is created; scanFolder never calls
                // backupFile in that mode, so these stay null.
                if (!m_CalculateBackupSizeOnly)
                {
                    m_FileEncryptCompress = new FileEncryptCompress(m_SecretData);
                    if (m_UseVolumeShadowService)
                    {
                        m_VolumeShadowService = new ElvaTor.Vss();
                    }
                    // signalElevate lets DiffCtrl drop and restore impersonation while it works.
                    m_DiffCtrl = new DiffCtrl(m_BkupIndex, m_Redirector, m_VolumeShadowService, m_DiffObject, m_FileEncryptCompress, new DiffCtrl.ElevateDelegate(signalElevate));
                }
                // Folder enumeration runs as the supplied identity, but only if SetWindowsIdentity
                // was called after construction.
                impersonate();
                // m_MaxPercentageDone (100000000) is the root's whole progress budget, and each
                // folder level subdivides it.
                scanFolder(m_LcfGroup.GetCommonFolder(m_LcfGroup.Drive), m_MaxPercentageDone);
                // A sizing run only accumulates sizes in the LCF group, so a persisted group is
                // saved to keep them.
                if (m_CalculateBackupSizeOnly && m_LcfGroup.Persisted)
                    m_LcfGroup.Save();
                if (!AbortRequested)
                {
                    // The final 100 is sent only on a pass that was not aborted; during the scan,
                    // upDateProgress caps the value at 100.
                    signalProgress(100);
                }
            }
            catch (Exception e)
            {
                // A callback handler may already have stored the causing exception, and that first
                // exception is kept.
                if (m_LastException == null)
                    m_LastException = e;
                DiagHelper.LogException(DiagSeverity.Error, m_Name + " failed", e);
            }
            finally
            {
                // Impersonation is undone even on failure, so the thread never leaves
                // impersonated.
                unimpersonate();
                if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                {
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                    m_BkupIndex = null;
                }
                // Completion is flagged only after the index has been released.
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }

        /// <summary>
        /// Backs up the folder's files, then its sub-folders that parseFolder lets through; false once aborted.
        /// </summary>
        bool scanFolder(string folder, long percentageCompleteTotal)
        {
            CheckSuspend();
            if (AbortRequested)
                return false;
            // This sits outside the try, so a throwing folder callback propagates straight to the
            // caller.
            signalFolderBkup(FolderProgress.Started, folder, null);
            try
            {
                // Both lists are read up front because the subfolder count is needed for the
                // per-file progress share.
                string[] files = Directory.GetFiles(folder);
                string[] subfolders = Directory.GetDirectories(folder);
                foreach (string pathAndFilename in files)
                {
                    CheckSuspend();
                    if (AbortRequested)
                        return false;
                    if ((m_DisregardLcfWhenScanning || m_LcfGroup.IsFileIncluded(pathAndFilename)) && areFileAttributesOkToBackup(pathAndFilename))
                    {
                        FileInfo fileInfo = new FileInfo(pathAndFilename);
                        FileRecord lastFileRecord = null;
                        if (m_BkupIndex != null)
                        {
                            // lastFileRecord stays null when there is no index, so every
                            // qualifying file then counts as changed.
                            m_BkupIndex.GetFileData(folder, fileInfo.Name, 0, out lastFileRecord);
                        }
                        // A file is backed up when it has no record, when its record is flagged
                        // deleted, removed or unavailable, or when its write time or size differs.
                        if (lastFileRecord == null || lastFileRecord.IsDeleted || lastFileRecord.IsRemoved || lastFileRecord.IsUnavailable || !fileLooksTheSame(fileInfo, lastFileRecord))
                        {
                            m_LcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileInfo.Length, true, true);
                            if (!m_CalculateBackupSizeOnly)
                            {
                                // The result is ignored; failures reach the caller through the
                                // file callback.
                                backupFile(folder, fileInfo.Name, fileInfo.Length);
                            }
                        }
                        else
                        {
                            m_LcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileInfo.Length, false, true);
                            // An unchanged file may now belong to more file sets than its record says.
                            if (!m_CalculateBackupSizeOnly && updateFileSetList(lastFileRecord, getFileSetList(pathAndFilename)))
                            {
                                // The record is rewritten only when updateFileSetList actually
                                // added a file set.
                                m_BkupIndex.AddBackupFileRecord(lastFileRecord, true, false);
                            }
                        }
                    }
                    // Progress advances for every listed file, whether or not it was included.
                    upDateProgress(percentageCompleteTotal, subfolders.Length, files.Length);
                }
                foreach (string subfolder in subfolders)
                {
                    // Each subfolder gets budget/(subfolders+1). For example, 100000000 with 3
                    // subfolders gives 25000000 each. A false result (an abort) unwinds the whole
                    // recursion.
                    if (parseFolder(subfolder) && !scanFolder(subfolder, percentageCompleteTotal / (subfolders.Length + 1)))
                        return false;
                }
                signalFolderBkup(FolderProgress.Success, folder, null);
                return true;
            }
            catch (Exception e)
            {
                // A failed callback ends the pass, so the error is not treated as a per-folder
                // failure.
                if (m_CallbackPreviouslyFailed)
                    throw;
                signalFolderBkup(FolderProgress.Failed, folder, e);
                // Other errors, such as an unreadable folder, are reported and sibling folders
                // continue unless an abort was requested.
                return !AbortRequested;
            }
        }

      //////////////
      #endregion Private methods
      //////////////
    }
}
