/*
 * Exports the contents of a backup index into binary files under the export path. exportFiles
 * walks the index's folders recursively. It descends only into folders that parseFolder matches
 * against the LCF group, hands each file record to exportFileIfRequired, and drives the percentage
 * through updateProgress. writeToFileN buffers file records and serializes them with
 * BinaryFormatter in batches to numbered fileXXXX.bin files, while exportRegistry and exportHeader
 * serialize the registry records and the header the same way. In calculate-size-only mode these
 * three methods only add the serialized length to the group's Size. All callbacks go through the
 * signal wrappers: the first callback that throws stops the task and silences every later
 * callback.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ElvaTor;
using ZalvoRix;
using LocalCtrl;

namespace BackupTasks
{
  public partial class ExportTask : ZalmeliaThread
  {
    /// <summary>
    /// Same value the constructor substitutes when maxRecordsPerFile is 0.
    /// </summary>
    public static int DefaultRecordsPerFile = 1000;

    /// <summary>
    /// Per-file states passed to FileBkupDelegate; signalFileBkup keeps a separate counter for each
    /// state, whether or not a delegate is set.
    /// </summary>
    public enum FileProgress
    {
      Started = 0,
      Success,
      Failed,
      NoAction
    };

    /// <summary>
    /// exportFiles sends Started on entering a folder, then Success or Failed for the same path.
    /// </summary>
    public enum FolderProgress
    {
      Started = 0,
      Success,
      Failed
    };

    /// <summary>
    /// Receives a 0–100 value, and only when updateProgress sees it rise above the last value.
    /// </summary>
    public delegate void ProgressDelegate(uint percentageComplete);

    public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize);

    public delegate void FolderBkupDelegate(FolderProgress progress, string folder, Exception exception);

    /// <summary>
    /// Drive letter the group had before the constructor switches the group to 'C'.
    /// </summary>
    private char      m_Drive;
    private LcfGroup  m_LcfGroup;
    private BackupIndex m_BkupIndex;
    private FileBkupDelegate  m_SignalFileBkup      = null;
    private FolderBkupDelegate  m_SignalFolderBkup  = null;
    private ProgressDelegate  m_SignalProgress      = null;
    private int m_NumFileFailed;
    private int m_NumFileNoAction   = 0;
    private int m_NumFileStarted;
    private int m_NumFileSuccess;
    private ZalmeliaSecrets m_SecretData;
    private FileEncryptCompress m_FileEncryptCompress;
    private long      m_Progress              = 0;
    private bool      m_CalculateSizeOnly     = false;
    private Redirector  m_Redirector;
    private bool      m_UnloadBkupIndexWhenComplete;

    private string      m_BkupIndexFilename;
    private string      m_BkupFilesPath;
    private string      m_ExportPath;
    /// <summary>
    /// Set once any callback throws; from then on every signal wrapper skips its delegate, so a
    /// broken consumer is not called again.
    /// </summary>
    private bool        m_CallbackPreviouslyFailed  = false;
    private bool        m_EncryptOutput;
    private bool        m_ExportAllVersions;
    /// <summary>
    /// Number of cached file records per output file; writeToFileN flushes when the cache reaches
    /// exactly this count.
    /// </summary>
    private int         m_MaxRecordsPerFile;
    /// <summary>
    /// Suffix of the next fileXXXX.bin, formatted as four upper-case hex digits and incremented
    /// after each flush.
    /// </summary>
    private int         m_FileNumber;
    /// <summary>
    /// Together with m_NumFilesProcessed this gives the percentage in updateProgress; while it is 0
    /// no new percentage is computed.
    /// </summary>
    private int         m_TotalFiles;
    private int         m_NumFilesProcessed;
    /// <summary>
    /// Records waiting for the next writeToFileN flush; a final call with forceWrite is needed to
    /// write a partial batch.
    /// </summary>
    private List<FileRecord> m_CachedFileRecords;
    private	int	    m_NumFilesExported;
    private int	    m_NumVersionsExported;

    /// <summary>
    /// Validates arguments and loads the LCF group, but does not open the backup index, so
    /// m_BkupIndex stays null here.
    /// </summary>
    public ExportTask([MarshalAs(UnmanagedType.U1)] bool calculateSizeOnly,
                      [MarshalAs(UnmanagedType.U1)] bool separateThread, 
                      [MarshalAs(UnmanagedType.U1)] bool isBackgroundTask, 
                      string lcfGroupFilename,
                      string bkupIndexFilename,
                      string bkupFilesPath,
                      string exportPath,
                      ZalmeliaSecrets secretData,
                      FileBkupDelegate fileBkupDelegate,
                      FolderBkupDelegate folderBkupDelegate,
                      ProgressDelegate progressDelegate,
                      [MarshalAs(UnmanagedType.U1)] bool encryptOutput,
                      [MarshalAs(UnmanagedType.U1)] bool exportAllVersions,
                      int maxRecordsPerFile)
      : base(separateThread, isBackgroundTask, "ExportTask")
    {
      if (bkupIndexFilename == null)
        throw new ArgumentNullException("bkupIndexFilename");
      if (lcfGroupFilename == null)
        throw new ArgumentNullException("lcfGroupFilename");
      if (bkupFilesPath == null)
        throw new ArgumentNullException("bkupFilesPath");
      if (exportPath == null)
        throw new ArgumentNullException("exportPath");
      if (secretData == null)
        throw new ArgumentNullException("secretData");
      // The export path is checked now because every output file is created directly inside it.
      if (!Directory.Exists(exportPath))
        throw new ArgumentException("exportPath must exist");
      if (!File.Exists(lcfGroupFilename))
        throw new ArgumentException("lcfFilename must exist");

      m_BkupIndex         = null;
      m_BkupIndexFilename = bkupIndexFilename;
      m_BkupFilesPath     = bkupFilesPath;
      m_EncryptOutput     = encryptOutput;
      m_MaxRecordsPerFile = maxRecordsPerFile;
      // Output names are appended straight onto this value, for example m_ExportPath +
      // "header.bin".
      m_ExportPath        = PathUtils.ProcessPath(exportPath, false);
      m_SecretData        = secretData;
      m_ExportAllVersions = exportAllVersions;
    
      // Only an exact 0 is replaced; any other value is kept as given.
      if (m_MaxRecordsPerFile == 0)
        m_MaxRecordsPerFile = 1000;   // go with something default

      LcfGroup lcfGroup = new LcfGroup(lcfGroupFilename);
      m_LcfGroup = lcfGroup;

      m_CallbackPreviouslyFailed = false;

      m_Progress = 0;
      m_CalculateSizeOnly = calculateSizeOnly;

      // Captures the group's drive before SetDrive below changes it.
      m_Drive = lcfGroup.Drive;

      // Set to use local drive
      m_LcfGroup.SetDrive('C');

      // lcfCloud is the same object as m_LcfGroup, so the Redirector receives the group's Drive as
      // it reads after the SetDrive call.
      LcfGroup lcfCloud = m_LcfGroup;
      if (lcfCloud != null)
        m_Redirector = new Redirector(lcfCloud.Drive);
      else
        m_Redirector = null;

      if (fileBkupDelegate != null)
        m_SignalFileBkup = fileBkupDelegate;
      if (folderBkupDelegate != null)
        m_SignalFolderBkup = folderBkupDelegate;
      if (progressDelegate != null)
        m_SignalProgress = progressDelegate;

      // Clears accumulated sizes, because the export methods add serialized lengths to Size.
      m_LcfGroup.ResetSizes();

      m_CachedFileRecords = new List<FileRecord>();

      TaskInitialised = true;
      TaskStarted = false;
      TaskCompleted = false;
    }

    /// <summary>
    /// Runs the base stop first, then aborts any in-flight encrypt/compress and index operation.
    /// Each field is read once into a local, so the null check and the call use the same object.
    /// </summary>
    public override void Stop([MarshalAs(UnmanagedType.U1)] bool localCall)
    {
      base.Stop(localCall);
      {
        FileEncryptCompress tempPointer = m_FileEncryptCompress;
        if (tempPointer != null)
          tempPointer.Abort();
      }
      {
        BackupIndex tempPointer = m_BkupIndex;
        if (tempPointer != null)
          tempPointer.AbortCurrentOperation();
      }
    }

    /// <summary>
    /// Fetches every stored version of the record's source file and exports them in order,
    /// returning false at the first version exportFile rejects. Any exception is wrapped in
    /// m_LastException, stops the task and also returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportFileVersions(FileRecord fileRecord)
    {
      string remoteSrcTempFolder = null;
      string localBkupTempFolder = null;

      try
      {
        List<FileRecord> fileVersions = m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath,
                                                                          fileRecord.SrcFilename,
                                                                          -1);
        for (int fileIndex = 0; fileIndex < fileVersions.Count; ++fileIndex)
        {
          if (!exportFile(fileVersions[fileIndex]))
            return false;

        } // for each file
      }
      catch (Exception e)
      {
        m_LastException = new ZalmeliaException("SendFile failure: " + e.Message);
        Stop(true);
        return false;
      }
      finally
      {
        if (remoteSrcTempFolder != null && File.Exists(remoteSrcTempFolder))
          File.Delete(remoteSrcTempFolder);

        if (localBkupTempFolder != null && File.Exists(localBkupTempFolder))
          File.Delete(localBkupTempFolder);

      }

      return true;
    }

    /// <summary>
    /// Recursively exports one folder: matching subfolders first, then its own files. It returns
    /// false on abort or on a failed file, which unwinds the whole walk. If an exception is thrown,
    /// it reports Failed and returns true, so sibling folders still get exported.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportFiles(FolderRecord folder)
    {
      uint numFolders         = 0;
      uint numFiles           = 0;
      string fullFolderpath   = null;
      List<FileRecord> fileRecords;

      CheckSuspend();
      if (AbortRequested)
        return false;

      try
      {
        // Top level
        if (String.Compare(folder.ParentName, ".") == 0)
          fullFolderpath = folder.SubfolderName;
        else
          fullFolderpath = folder.ParentName + folder.SubfolderName;

        signalFolderBkup(FolderProgress.Started, fullFolderpath, null);

        // 0xFFFF is passed as the count limit; numFolders is filled in by the index.
        List<FolderRecord> folderRecords =
          m_BkupIndex.GetFoldersInFolder(fullFolderpath, (uint)0xFFFF, ref numFolders, null);

        if (folderRecords != null &&
            numFolders > 0)
        {
          foreach (FolderRecord folderRecord in folderRecords)
          {
            if (parseFolder(folderRecord))
            {
              bool success = exportFiles(folderRecord);
              if (!success)
                return false;
            }
            else
              m_NumFilesProcessed += (int)folderRecord.FileCount;
          } // foreach folder
        } // if any subfolders

        if (AbortRequested)
          return false;

        fileRecords = m_BkupIndex.GetFilesInFolder(fullFolderpath,
                                                         (uint)0xFFFF,
                                                         ref numFiles,
                                                         null,
                                                         0);
        foreach (FileRecord fileRecord in fileRecords)
        {
          CheckSuspend();
          if (AbortRequested)
            return false;

          // One failed file ends the entire export, not just this folder.
          bool success = exportFileIfRequired(fileRecord);
          if (!success)
          {
            signalFolderBkup(FolderProgress.Failed, fullFolderpath, null);
            return false;
          }

          m_NumFilesProcessed++;

          updateProgress();
        } // foreach file

        // Force update
        updateProgress();

        // We are done
        signalFolderBkup(FolderProgress.Success, fullFolderpath, null);
        return true;
      }
      catch (Exception e)
      {
        signalFolderBkup(FolderProgress.Failed, fullFolderpath, e);
        return true;
      }
    }

    /// <summary>
    /// Writes registry.bin from the index's registry records. Exceptions are not caught here and
    /// propagate to the caller; otherwise it returns true. An empty list writes nothing and adds no
    /// size.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportRegistry()
    {
      MemoryStream                            memStream     = null;
      List<RegistryRecord> registryRecords;
      FileStream fstream                                    = null;

      try
      {
        // Get all registry records
        registryRecords = m_BkupIndex.GetRegistryRecords(RegistryRecord.Wildcard,
                                                                               RegistryRecord.Wildcard,
                                                                               RegistryRecord.Wildcard,
                                                                               0,
                                                                               m_EncryptOutput,
                                                                               m_SecretData);

        if (registryRecords.Count > 0)
        {
          // The index advances only when nothing is removed, so adjacent matches are not skipped;
          // for IDs 5000, 6000, 10, two removals at index 0 leave just 10.
          for (int i = 0; i < registryRecords.Count; )
          {
            if (registryRecords[i].ID >= 4608)
              registryRecords.RemoveAt(i);
            else
              ++i;
          }

          string filename     = m_ExportPath + "registry.bin";

          memStream                     = new MemoryStream();
          BinaryFormatter bf            = new BinaryFormatter();
          bf.Serialize(memStream, registryRecords);

          if (!m_CalculateSizeOnly)
          {
            fstream = File.Create(filename);
            // GetBuffer returns the whole internal buffer, which can be larger than the data, so
            // Length bounds the write.
            fstream.Write(memStream.GetBuffer(), 0, (int)memStream.Length);
          }

          // Size grows even in calculate-size-only mode, which is how the size estimate is
          // produced.
          m_LcfGroup.Size += memStream.Length;
        }
      }
      finally 
      {
        if (memStream != null)
          memStream.Close();
        if (fstream != null)
        {
          fstream.Close();
          fstream.Dispose();
        }
      }

      return true;
    }

    /// <summary>
    /// Writes header.bin with NumFiles set from m_NumFilesExported, so the count is only meaningful
    /// after the files have been exported. It returns false if the index supplies no header.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool exportHeader()
    {
      MemoryStream                            memStream     = null;
      FileStream                              fstream       = null;

      try
      {
        HeaderRecord         headerRecord                   = null;

        if (!m_BkupIndex.GetHeader(out headerRecord))
          return false;

        headerRecord.NumFiles       = (uint)m_NumFilesExported;

        string filename             = m_ExportPath + "header.bin";

        memStream                   = new MemoryStream();
        BinaryFormatter bf          = new BinaryFormatter();
        bf.Serialize(memStream, headerRecord);

        if (!m_CalculateSizeOnly)
        {
          fstream = File.Create(filename);
          fstream.Write(memStream.GetBuffer(), 0, (int)memStream.Length);
        }

        m_LcfGroup.Size += memStream.Length;
      }
      finally 
      {
        if (memStream != null)
          memStream.Close();
        if (fstream != null)
        {
          fstream.Close();
          fstream.Dispose();
        }
      }

      return true;
    }

    /// <summary>
    /// Builds the path the same way exportFiles does and returns true if the group includes the
    /// folder itself or any subfolder or file beneath it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool parseFolder(FolderRecord folder)
    {
      bool        parseSubfolders = false;

      string      path;
      if (folder.ParentName == ".")
        path = folder.SubfolderName;
      else
        path = folder.ParentName + folder.SubfolderName;

      PathData pathData = m_LcfGroup.GetPathData(path);
      if (pathData.IsIncluded ||
          pathData.HasIncludedSubfolders ||
          pathData.HasIncludedFiles)
      {
        parseSubfolders = true;
      }

      return parseSubfolders;
    }

    void updateProgress()
    {
      // Update progress and signal it if it has changed
      long progress;
      double percentage;

      if (m_TotalFiles != 0)
      {
        // The division is integer arithmetic before the value becomes a double, so it truncates: 7
        // of 30 files gives 700 / 30 = 23.
        percentage = (m_NumFilesProcessed * 100) / m_TotalFiles;
        progress = (long)percentage;
      }
      else
        progress = m_Progress;
  
      // The cap matters because skipped-folder counts can push processed files past the total.
      if (progress > 100)
        progress = 100;

      // Only a rise is signalled, but m_Progress is overwritten on every call.
      if (progress > m_Progress)
        signalProgress((uint)progress);

      m_Progress = progress;
    }

    /// <summary>
    /// If the callback throws, records the exception, marks callbacks as failed, stops the task and
    /// rethrows to the caller.
    /// </summary>
    void signalProgress(uint percentageComplete)
    {
      try
      {
        if (m_SignalProgress != null &&
            !m_CallbackPreviouslyFailed)
        {
          m_SignalProgress(percentageComplete);
        }
      }
      catch (Exception ex)
      {
        m_LastException = ex;
        m_CallbackPreviouslyFailed = true;
        Stop();
        throw;
      }
    }

    /// <summary>
    /// Counts the event first, then forwards it if a delegate is set and no callback has failed
    /// before. A throwing callback stops the task and the exception is rethrown.
    /// </summary>
    void signalFileBkup(FileProgress progress,
                        string fullSrcPathAndFilename,
                        string fullBkupPathAndFilename,
                        Exception exception,
                        long filesize)
    {
      try
      {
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
          default:
            break;
        }

        if (!m_CallbackPreviouslyFailed &&
            m_SignalFileBkup != null)
        {
          m_SignalFileBkup(progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize);
        }

      }
      catch (Exception ex)
      {
        m_CallbackPreviouslyFailed = true;
        m_LastException = ex;
        Stop();
        throw;
      }
    }

    void signalFolderBkup(FolderProgress progress,
                          string folder,
                          Exception exception)
    {
      try
      {
        if (m_SignalFolderBkup != null &&
            !m_CallbackPreviouslyFailed)
        {
          m_SignalFolderBkup(progress, folder, exception);
        }
      }
      catch (Exception ex)
      {
        m_LastException = ex;
        m_CallbackPreviouslyFailed = true;

        Stop();
        throw;
      }
    }

    /// <summary>
    /// Caches the record (a null record only triggers a flush) and serializes the whole cache once
    /// it holds m_MaxRecordsPerFile records, or whenever forceWrite is set and records are pending.
    /// With a batch size of 1000, the 1000th record writes file0000.bin and a later forceWrite call
    /// with null writes the remainder. size is the serialized length on a flush, otherwise 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    bool writeToFileN(
      FileRecord  fileRecord,
      [MarshalAs(UnmanagedType.U1)]  bool forceWrite,
      [Out] out long size)
    {
      MemoryStream  memStream   = null;
      FileStream    fstream     = null;
      size                      = 0;

      try
      {
        if (fileRecord != null)
          m_CachedFileRecords.Add(fileRecord);

        if (m_CachedFileRecords.Count == m_MaxRecordsPerFile ||
           (forceWrite && m_CachedFileRecords.Count > 0))
        {
          // For example, m_FileNumber 26 gives "file001A.bin".
          string    filename    = m_ExportPath + "file" + m_FileNumber.ToString("X04") + ".bin";

          memStream             = new MemoryStream();
          BinaryFormatter bf    = new BinaryFormatter();
          bf.Serialize(memStream, m_CachedFileRecords);

          if (!m_CalculateSizeOnly)
          {
            fstream = File.Create(filename);
            fstream.Write(memStream.GetBuffer(), 0, (int)memStream.Length);
          }

          size = memStream.Length;
          // The cache is cleared and the file number advanced only after serialization succeeds;
          // if an exception is thrown earlier, the same batch and number are kept.
          m_CachedFileRecords.Clear();
          ++m_FileNumber;
        }
      }
      finally 
      {
        if (memStream != null)
          memStream.Close();
        if (fstream != null)
        {
          fstream.Close();
          fstream.Dispose();
        }
      }

      return true;
    }
  }
}
