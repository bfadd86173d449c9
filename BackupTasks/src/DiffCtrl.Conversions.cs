using System;
using System.IO;
using ZalvoRix;
using ElvaTor;

namespace BackupTasks
{
    public partial class DiffCtrl
    {
        /// <summary>
        /// Rebuilds a version stored as a difference into a full backup file for sending: the
        /// returned temp file (the record's temp transmit name) holds it, and the record is changed
        /// to describe it. The caller deletes the file.
        /// </summary>
        public string ConvertToFull(FileRecord fileRecord, bool compressRequired, bool encryptRequired)
        {
            string plainFile = Path.GetTempFileName();
            string txFilename = BackupIndex.GetTempTxBackupFilename(m_BkupIndex.BackupPath, fileRecord);
            try
            {
                RestoreFileFromDiffs(plainFile, fileRecord, fileRecord.Version);
                fileRecord.BkupAttributes &= ~(FileRecord.BkupAttributeDifference | FileRecord.BkupAttributeReverseDifference);
                compressEncryptForTx(plainFile, txFilename, fileRecord, compressRequired, encryptRequired);
                return txFilename;
            }
            catch (Exception)
            {
                if (File.Exists(txFilename))
                    File.Delete(txFilename);
                throw;
            }
            finally
            {
                if (File.Exists(plainFile))
                    File.Delete(plainFile);
            }
        }

        /// <summary>
        /// Makes the difference that turns the previous version into this one, for a partner that
        /// holds the previous version; the returned temp file holds it and fileRecord becomes its
        /// record (difference and reverse difference). The caller deletes the file.
        /// </summary>
        public string ConvertToReverseDiff(ref FileRecord fileRecord, FileRecord prevFileRecord, bool compressRequired, bool encryptRequired)
        {
            string prevFile = Path.GetTempFileName();
            string thisFile = Path.GetTempFileName();
            string deltaFile = Path.GetTempFileName();
            string txFilename = BackupIndex.GetTempTxBackupFilename(m_BkupIndex.BackupPath, fileRecord);
            try
            {
                RestoreFileFromDiffs(prevFile, prevFileRecord, prevFileRecord.Version);
                RestoreFileFromDiffs(thisFile, fileRecord, fileRecord.Version);
                File.Delete(deltaFile);
                m_Diff.ForceOverwrite = true;
                m_Diff.Diff(prevFile, thisFile, deltaFile);
                CheckPatchedVersion(prevFile, deltaFile, fileRecord.OriginalFileHash, fileRecord.OriginalFileSize);

                FileRecord diffRecord = new FileRecord(fileRecord);
                diffRecord.BkupAttributes |= FileRecord.BkupAttributeDifference | FileRecord.BkupAttributeReverseDifference;
                compressEncryptForTx(deltaFile, txFilename, diffRecord, compressRequired, encryptRequired);
                fileRecord = diffRecord;
                return txFilename;
            }
            catch (Exception)
            {
                if (File.Exists(txFilename))
                    File.Delete(txFilename);
                throw;
            }
            finally
            {
                foreach (string tempFile in new string[] { prevFile, thisFile, deltaFile })
                {
                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Writes srcFile as a backup file, without compression when that would not pay (as
        /// ConvertToDiffFile does), and sets the record's flags and sizes to match it.
        /// </summary>
        private void compressEncryptForTx(string srcFile, string destFile, FileRecord fileRecord, bool compressRequired, bool encryptRequired)
        {
            byte[] inHash, outHash;
            long fileSize;
            long srcLength = new FileInfo(srcFile).Length;
            long dummySize = 4096;

            fileRecord.BkupAttributes &= ~(FileRecord.BkupAttributeCompressed | FileRecord.BkupAttributeEncrypted);
            if (compressRequired)
                fileRecord.BkupAttributes |= FileRecord.BkupAttributeCompressed;
            if (encryptRequired)
                fileRecord.BkupAttributes |= FileRecord.BkupAttributeEncrypted;
            string destFolder = Path.GetDirectoryName(destFile);
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);

            bool successful = m_FileEncryptCompress.CopyCompressEncrypt(srcFile, destFile, compressRequired, encryptRequired, fileRecord,
                out inHash, out outHash, srcLength, false, true, out fileSize);
            if (!successful || (compressRequired && fileSize > 2 * dummySize && fileSize > srcLength + 2 * dummySize))
            {
                fileRecord.BkupAttributes &= ~FileRecord.BkupAttributeCompressed;
                if (!m_FileEncryptCompress.CopyCompressEncrypt(srcFile, destFile, false, encryptRequired, fileRecord,
                    out inHash, out outHash, srcLength, false, true, out fileSize))
                    throw new ZalmeliaException("Failed to write backup file for transmission: " + destFile);
            }
            fileRecord.BackupFileSize = new FileInfo(destFile).Length;
            fileRecord.FullBackupFileSize = fileRecord.BackupFileSize;
            BkupFileHeader.UpdateFileRecord(destFile, fileRecord, m_FileEncryptCompress);
        }
    }
}
