using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
  public class IndexChecks
  {
    /// <summary>
    /// Deletes the backup copy if it is present, then stores the record again with the Unavailable
    /// flag set. It returns the result of that index update.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool RemoveFile(BackupIndex bkupIndex, FileRecord fileRecord)
    {
      // delete the file
      System.String tempFullPathname = BackupIndex.GetBackupFilename(bkupIndex.BackupPath,
                                                                              fileRecord);
      if(File.Exists(tempFullPathname))
        File.Delete(tempFullPathname);

      fileRecord.BkupAttributes |= FileRecord.BkupAttributeUnavailable;
      return bkupIndex.AddBackupFileRecord(fileRecord, true);
    }

    /// <summary>
    /// Returns false when this version was removed here. startMarkingUnavailable carries state
    /// between versions: once a version is missing, later difference versions are removed until the
    /// next full version.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool CheckForOrphanVersion(BackupIndex bkupIndex, FileRecord fileRecord, [In, Out] ref bool startMarkingUnavailable)
    {
      bool exists           = !((fileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) != 0);
      bool isOrphanVersion  = true;
      bool isDiff           = (fileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0;

      System.String backupFullPathname = BackupIndex.GetBackupFilename(bkupIndex.BackupPath, fileRecord);
      // A record that is flagged as available but has no backup file is marked unavailable. That
      // counts as a removal, not as an orphan.
      if ((exists) && (!File.Exists(backupFullPathname)))
      {
        // Remove the file as the backup does not exist
        RemoveFile(bkupIndex, fileRecord);
        exists                  = false;
        isOrphanVersion         = false;
      }

      if (!isDiff)
      {
        // A full version does not depend on earlier versions
        startMarkingUnavailable = !exists;
      }
      else if (!exists)
      {
        // Mark as start marking unavailable and move on
        startMarkingUnavailable = true;
      }
      else if (startMarkingUnavailable)
      {
        // We have already previously found an unavailable version previously
        RemoveFile(bkupIndex, fileRecord);
        isOrphanVersion         = false;
      }

      return isOrphanVersion;
    }

    /// <summary>
    /// Local indexes are checked from the last element to the first, and remote indexes from the
    /// first to the last. The marking flag therefore spreads in opposite directions through the
    /// list. It returns false if any version was removed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool CheckForOrphanVersions(BackupIndex bkupIndex, List<FileRecord> fileVersions, [MarshalAs(UnmanagedType.U1)] bool isRemoteIndex)
    {
      bool startMarkingUnavailable = false;
      bool fileOk = true;

      // If the file versions does not exist or it is an orphan version the entire 
      // version detail is suspect as we dont know what order the versions were created
      // Hence if version[x] is deleted, we cant assume version[x+1] and future are valid
      if (!isRemoteIndex)
      {
        for (int i = fileVersions.Count - 1; i >= 0; --i )
        {
          if (!CheckForOrphanVersion(bkupIndex, fileVersions[i], ref startMarkingUnavailable))
            fileOk = false;
        }
      }
      else
      {
        for (int i = 0; i < fileVersions.Count; ++i)
        {
          if (!CheckForOrphanVersion(bkupIndex, fileVersions[i], ref startMarkingUnavailable))
            fileOk = false;
        }
      }

      return fileOk;
    }
  }
}
