/*
 * Builds task runners for local backup, local verify, remote backup, restore and purge, each from
 * the current state in UserSettings.Settings. Each factory collects per-serial tasks in a fixed
 * order, puts a finalize task last, and wraps the array in a TaskRunner with a title. All but
 * CreateLocalVerify return null when there is nothing to do, so callers must handle a null task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using CyveNix;

namespace RalbeVel
{
  public static class TaskFactory
  {
    /// <summary>
    /// Returns null when no serial has data. Otherwise the runner holds one initialize task, then a
    /// backup, an optional shadow-copy backup and a deleted-file check for each serial, then one
    /// finalize task.
    /// </summary>
    public static IRalbeVelTask CreateLocalBackup()
    {
      StringCollection lcfSerials = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();
      if (lcfSerials.Count == 0)
      {
        return null;
      }

      List<IRalbeVelTask> tasks = new List<IRalbeVelTask>();
      tasks.Add(new TaskLocalBackupInitialize());
      foreach (string lcfSerial in lcfSerials)
      {
        tasks.Add(new TaskLocalBackup(lcfSerial));
        // The shadow-copy task is added only for serials where TaskCommon reports shadow backup
        // support.
        if (TaskCommon.IsShadowBackupSupported(lcfSerial, null))
        {
          tasks.Add(new TaskLocalVssBackup(lcfSerial));
        }
        tasks.Add(new TaskLocalCheckDeleted(lcfSerial));
      }
      tasks.Add(new TaskLocalBackupFinalize());

      return new TaskRunner(tasks.ToArray(), "Local Backup");
    }

    /// <summary>
    /// Always returns a runner. With no local index locations it holds only the finalize task.
    /// </summary>
    public static IRalbeVelTask CreateLocalVerify()
    {
      List<IRalbeVelTask> tasks = new List<IRalbeVelTask>();

      List<BackupIndexLocation> idxLocations = UserSettings.Settings.BackupIndexManager.GetAllLocations();
      foreach (BackupIndexLocation ibl in idxLocations)
      {
        if (ibl.Type == BackupIndexType.Local)
        {
          tasks.Add(new TaskLocalVerify(
            ibl.Serial,
            ibl.Type == BackupIndexType.Local,
            ibl.BackupPartnerId,
            ibl.InstanceGuid));
        }
      }
      tasks.Add(new TaskLocalVerifyFinalize());

      return new TaskRunner(tasks.ToArray(), "Local Verify");
    }

    /// <summary>
    /// A negative partnerId asks the method to choose the partner itself.
    /// </summary>
    public static IRalbeVelTask CreateRemoteBackup(int partnerId)
    {
      if (!UserSettings.Settings.IsSkypeAPIAttached())
      {
        return null;
      }

      if (partnerId < 0)
      {
        // Among active Skype partners that need a backup, the one with the earliest last connect
        // attempt wins. For example, A tried at 10:00 and B at 09:00 gives B. Because the test is
        // strict, a tie keeps the earlier partner in the list.
        DateTime earliestLastTime = DateTime.MaxValue;

        List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);
        foreach (BackupPartner partner in partners)
        {
          if (UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(partner.Id))
          {
            DateTime lastTime = UserSettings.Settings.RemoteTaskManager.GetLastConnectAttemptTime(partner.Id);
            if (lastTime < earliestLastTime)
            {
              earliestLastTime = lastTime;
              partnerId = partner.Id;
            }
          }
        }
      }

      // Still negative means no active partner needed a backup.
      if (partnerId < 0)
      {
        return null;
      }

      // This check also covers an id the caller passed in, which skipped the selection loop.
      if (!UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(partnerId))
      {
        return null;
      }

      bool verifyBackup = false;
      // Verification is due once RemoteVerifyDays have passed since the last verify, or whenever
      // one is requested. For example, a last verify on the 1st with 7 days is due after the same
      // time on the 8th.
      DateTime verifyDue = UserSettings.Settings.RemoteTaskManager.GetLastVerifyTime(partnerId).AddDays(UserSettings.Settings.RemoteVerifyDays);
      if (DateTime.Now > verifyDue ||
        UserSettings.Settings.RemoteTaskManager.VerifyRequested(partnerId))
      {
        verifyBackup = true;
      }
      List<IRalbeVelTask> tasks = new List<IRalbeVelTask>();

      StringCollection remSerials;
      // Index-fetch tasks are built from the purge serial list and come before the purge tasks,
      // which use the same list.
      remSerials = UserSettings.Settings.RemoteTaskManager.GetRemotePurgeSerials(partnerId);
      foreach (string remSerial in remSerials)
      {
        tasks.Add(new TaskRemoteGetIndex(remSerial, partnerId));
      }

      remSerials = UserSettings.Settings.RemoteTaskManager.GetRemotePurgeSerials(partnerId);
      foreach (string remSerial in remSerials)
      {
        tasks.Add(new TaskRemotePurge(remSerial, partnerId));
      }

      remSerials = UserSettings.Settings.RemoteTaskManager.GetRemoteCheckDeletedSerials(partnerId);
      foreach (string remSerial in remSerials)
      {
        tasks.Add(new TaskRemoteCheckDeleted(remSerial, partnerId));
      }

      remSerials = UserSettings.Settings.RemoteTaskManager.GetRemoteBackupSerials(partnerId);
      foreach (string remSerial in remSerials)
      {
        // Every backup task and the finalize task get the same verify flag.
        tasks.Add(new TaskRemoteBackup(remSerial, partnerId, verifyBackup));
      }
      tasks.Add(new TaskRemoteBackupFinalize(partnerId, verifyBackup));

      return new TaskRunner(tasks.ToArray(), "Remote Backup for " + partnerId.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Merges the deleted-serial list into the restore list, skipping serials already present.
    /// Returns null if the result is empty.
    /// </summary>
    public static IRalbeVelTask CreateRestore()
    {
      StringCollection restoreSerials;
      restoreSerials = UserSettings.Settings.RestoreLCFManager.GetNonEmptySerialList();
      StringCollection deletedSerials;
      deletedSerials = UserSettings.Settings.DeletedLCFManager.GetNonEmptySerialList();
      foreach (string deletedSerial in deletedSerials)
      {
        if (!restoreSerials.Contains(deletedSerial))
        {
          restoreSerials.Add(deletedSerial);
        }
      }

      if (restoreSerials.Count == 0)
      {
        return null;
      }

      List<IRalbeVelTask> tasks = new List<IRalbeVelTask>();

      // Every serial is restored the same way, remote or local. The partner id is passed to the
      // finalize task in both cases.
      bool isRemote = UserSettings.Settings.RestoreIsRemote;
      int partnerId = UserSettings.Settings.RemoteRestorePartnerId;
      foreach (string restoreSerial in restoreSerials)
      {
        if (isRemote)
        {
          tasks.Add(new TaskRemoteRestore(restoreSerial, partnerId));
        }
        else
        {
          tasks.Add(new TaskLocalRestore(restoreSerial));
        }
      }
      tasks.Add(new TaskRestoreFinalize(isRemote, partnerId));

      string title;
      if (isRemote)
      {
        title = "Remote Restore from " + partnerId.ToString(CultureInfo.InvariantCulture);
      }
      else
      {
        title = "Local Restore";
      }
      return new TaskRunner(tasks.ToArray(), title);
    }

    /// <summary>
    /// Returns null when no local index locations are known. Otherwise it builds one purge task per
    /// location, then the finalize task.
    /// </summary>
    public static IRalbeVelTask CreatePurge()
    {
      TaskRunner runner = null;
      List<BackupIndexLocation> idxLocations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Local);
      if (idxLocations.Count > 0)
      {
        List<IRalbeVelTask> tasks = new List<IRalbeVelTask>();
        foreach (BackupIndexLocation idxLocation in idxLocations)
        {
          tasks.Add(new TaskLocalPurge(idxLocation.Serial));
        }
        tasks.Add(new TaskLocalPurgeFinalize());
        runner = new TaskRunner(tasks.ToArray(), "Local Purge");
      }
      return runner;
    }
  }
}
