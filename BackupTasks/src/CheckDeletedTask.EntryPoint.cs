using System;
using ZalvoRix;
using ElvaTor;

namespace BackupTasks
{
    public partial class CheckDeletedTask
    {
        /// <summary>
        /// Opens the index when the task was built from a filename, takes the number of file
        /// records from the header for progress, then checks every top folder that still holds
        /// files that are not deleted.
        /// </summary>
        public override void EntryPoint()
        {
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            TaskStarted = true;
            try
            {
                if (m_BkupIndex == null)
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);

                HeaderRecord headerRecord;
                if (m_BkupIndex.GetHeader(out headerRecord))
                    m_NumFileRecords = (int)headerRecord.NumFiles;
                m_NumFileRecordsExamined = 0;

                uint numFolders = 0;
                foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", 0xffff, ref numFolders, null))
                {
                    if (parseFolder(folder) && !checkDeletedFiles(folder))
                        break;
                }

                if (!AbortRequested)
                    signalProgress(100);
            }
            catch (Exception e)
            {
                if (m_LastException == null)
                    m_LastException = e;
                DiagHelper.LogException(DiagSeverity.Error, m_Name + " failed", e);
            }
            finally
            {
                if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                {
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                    m_BkupIndex = null;
                }
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }
    }
}
