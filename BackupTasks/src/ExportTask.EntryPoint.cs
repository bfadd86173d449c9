using System;
using System.IO;
using System.Runtime.InteropServices;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
  public partial class ExportTask
  {
    /// <summary>
    /// Opens the index, exports the backup files and records of every folder the LCF group
    /// includes, then the last records chunk, the registry and the header (which counts the files
    /// exported), and releases the index.
    /// </summary>
    public override void EntryPoint()
    {
      DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
      TaskStarted = true;
      try
      {
        if (m_BkupIndex == null)
        {
          m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);
          m_UnloadBkupIndexWhenComplete = true;
        }

        HeaderRecord headerRecord;
        if (m_BkupIndex.GetHeader(out headerRecord))
          m_TotalFiles = (int)headerRecord.NumFiles;

        uint numFolders = 0;
        foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", (uint)0xFFFF, ref numFolders, null))
        {
          if (parseFolder(folder) && !exportFiles(folder))
            break;
        }

        if (!AbortRequested && m_LastException == null)
        {
          long size;
          writeToFileN(null, true, out size);
          m_LcfGroup.Size += size;
          exportRegistry();
          exportHeader();
          signalProgress(100);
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
        DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name + " files:" + m_NumFilesExported + " versions:" + m_NumVersionsExported);
      }
    }

    /// <summary>
    /// A file the LCF group includes is exported, all its versions or only this latest one; any
    /// other file is reported as NoAction.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportFileIfRequired(FileRecord fileRecord)
    {
      string srcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
      if (!m_LcfGroup.IsFileIncluded(srcPathAndFilename))
      {
        signalFileBkup(FileProgress.NoAction, srcPathAndFilename, null, null, fileRecord.BackupFileSize);
        return true;
      }

      m_NumFilesExported++;
      if (m_ExportAllVersions)
        return exportFileVersions(fileRecord);
      return exportFile(fileRecord);
    }

    /// <summary>
    /// Copies one version's backup file to its place under the export path and adds its record
    /// (strings encrypted when asked) to the records chunk. A version without a backup file is
    /// left out as NoAction.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportFile(FileRecord fileRecord)
    {
      string srcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
      string bkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
      FileRecord recordOut = fileRecord;
      if (m_EncryptOutput && (fileRecord.BkupAttributes & FileRecord.BkupAttributeStringsEncrypted) == 0)
        recordOut = fileRecord.CloneEncrypted(m_SecretData);
      // The copy is named by the record written with it, which the import reads back.
      string exportPathAndFilename = BackupIndex.GetBackupFilename(m_ExportPath, recordOut);
      try
      {
        if (fileRecord.IsRemoved || fileRecord.IsUnavailable || !File.Exists(bkupPathAndFilename))
        {
          signalFileBkup(FileProgress.NoAction, srcPathAndFilename, exportPathAndFilename, null, fileRecord.BackupFileSize);
          return true;
        }

        signalFileBkup(FileProgress.Started, srcPathAndFilename, exportPathAndFilename, null, fileRecord.BackupFileSize);
        if (!m_CalculateSizeOnly)
        {
          Directory.CreateDirectory(Path.GetDirectoryName(exportPathAndFilename));
          File.Copy(bkupPathAndFilename, exportPathAndFilename, true);
        }

        long size;
        writeToFileN(recordOut, false, out size);
        m_LcfGroup.Size += size;
        m_LcfGroup.UpdateLcfSizesIfFileIncluded(srcPathAndFilename, fileRecord.BackupFileSize, true, true);
        m_NumVersionsExported++;

        signalFileBkup(FileProgress.Success, srcPathAndFilename, exportPathAndFilename, null, fileRecord.BackupFileSize);
        return true;
      }
      catch (Exception e)
      {
        m_LastException = e;
        signalFileBkup(FileProgress.Failed, srcPathAndFilename, exportPathAndFilename, e, fileRecord.BackupFileSize);
        return false;
      }
    }
  }
}
