using System;
using System.IO;
using System.Runtime.InteropServices;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
    public partial class ImportTask
    {
        /// <summary>
        /// Opens (or creates) the target index, imports the header, the registry and every records
        /// chunk (file0000.bin ...) with their backup files, stamps the import time and releases the
        /// index.
        /// </summary>
        public override void EntryPoint()
        {
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            TaskStarted = true;
            try
            {
                if (m_BkupIndex == null)
                {
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, true, m_SecretData);
                    m_UnloadBkupIndexWhenComplete = true;
                }

                int numFiles = 0;
                if (importHeader(ref numFiles) && importRegistry())
                {
                    m_TotalFiles = numFiles;
                    string[] importFilenames = Directory.GetFiles(m_ImportPath, "file*.bin");
                    Array.Sort(importFilenames, StringComparer.Ordinal);
                    foreach (string importFilename in importFilenames)
                    {
                        if (!importFiles(importFilename))
                            break;
                    }

                    if (!AbortRequested && m_LastException == null)
                    {
                        if (!m_CalculateSizeOnly)
                            updateImportTime();
                        signalProgress(100);
                    }
                }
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

        /// <summary>
        /// Imports one exported record, decrypting its strings first when the export encrypted them
        /// and decryption was asked for.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool importFileIfRequired(FileRecord fileRecord)
        {
            FileRecord decryptedFileRecord = fileRecord;
            if (m_DecryptInput && (fileRecord.BkupAttributes & FileRecord.BkupAttributeStringsEncrypted) != 0)
                decryptedFileRecord = fileRecord.CloneDecrypted(m_SecretData);

            bool success = importFile(fileRecord, decryptedFileRecord);
            m_NumFilesProcessed++;
            return success;
        }
    }
}
