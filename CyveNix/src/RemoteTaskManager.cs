namespace CyveNix
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.Xml;
  using ElvaTor;

  /// <summary>
  /// This class manages the remote tasks
  /// </summary>
  public class RemoteTaskManager
  {
    private const string XMLRootElement = "RemoteTaskList";
    private const string XMLBackupPartnerIdAttribute = "Id";
    private const string XMLPurge = "PurgeSerial";
    private const string XMLCheckDeleted = "CheckDeletedSerial";
    private const string XMLBackup = "BackupSerial";
    private const string XMLBroken = "BrokenSerial";
    private const string XMLRepair = "RepairSerial";
    private const string XMLLastConnect = "LastConnect";
    private const string XMLLastConnectSuccess = "LastConnectSuccess";
    private const string XMLLastResult = "LastResult";
    private const string XMLVerifyRequested = "VerifyRequested";
    private const string XMLLastVerify = "LastVerify";
    private string _saveFile;
    private object _lock;
    private Dictionary<int, RemoteTaskList> _taskListDictionary;
    private Dictionary<int, DateTime> _lastConnectAttemptDictionary;
    private Dictionary<int, DateTime> _lastConnectSuccessDictionary;
    private Dictionary<int, StartPeerTaskResult> _lastConnectResultDictionary;
    private Dictionary<int, bool> _remoteVerifyRequestedDictionary;
    private Dictionary<int, DateTime> _lastRemoteVerifyDictionary;
    private Dictionary<int, LogManager> _logManagerDictionary;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveFile">Save file</param>
    public RemoteTaskManager(string saveFile)
    {
      _saveFile = saveFile;
      _lock = new object();
      _taskListDictionary = new Dictionary<int, RemoteTaskList>();
      _lastConnectAttemptDictionary = new Dictionary<int, DateTime>();
      _lastConnectSuccessDictionary = new Dictionary<int, DateTime>();
      _lastConnectResultDictionary = new Dictionary<int, StartPeerTaskResult>();
      _remoteVerifyRequestedDictionary = new Dictionary<int, bool>();
      _lastRemoteVerifyDictionary = new Dictionary<int, DateTime>();
      _logManagerDictionary = new Dictionary<int, LogManager>();
    }

    /// <summary>
    /// Explicitly dispose of log managers
    /// </summary>
    public void DisposeLogManagers()
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        foreach (LogManager logManager in _logManagerDictionary.Values)
        {
          logManager.Dispose();
        }

        _logManagerDictionary.Clear();
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Remove obsolete items
    /// </summary>
    /// <param name="localBackupSerials">collection of local backup serials</param>
    /// <returns>true if modified</returns>
    public bool RemoveObsoleteTasks(StringCollection localBackupSerials)
    {
      bool result = false;

      if (localBackupSerials == null) throw new ArgumentNullException("localBackupSerials");
      if (localBackupSerials.Count == 0) return result;
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        StringCollection staleSerials = new StringCollection();

        // For each possible task list
        foreach (int partnerId in _taskListDictionary.Keys)
        {
          // Process purge serials
          foreach (string purgeSerial in _taskListDictionary[partnerId].PurgeSerials)
          {
            if (!localBackupSerials.Contains(purgeSerial))
            {
              staleSerials.Add(purgeSerial);
              result = true;
            }
          }

          foreach (string staleSerial in staleSerials)
          {
            _taskListDictionary[partnerId].PurgeSerials.Remove(staleSerial);
          }

          staleSerials.Clear();

          // Process check deleted serials
          foreach (string checkDeletedSerial in _taskListDictionary[partnerId].CheckDeletedSerials)
          {
            if (!localBackupSerials.Contains(checkDeletedSerial))
            {
              staleSerials.Add(checkDeletedSerial);
              result = true;
            }
          }

          foreach (string staleSerial in staleSerials)
          {
            _taskListDictionary[partnerId].CheckDeletedSerials.Remove(staleSerial);
          }

          staleSerials.Clear();

          // Process backup serials
          foreach (string remoteSerial in _taskListDictionary[partnerId].RemoteBackupSerials)
          {
            if (!localBackupSerials.Contains(remoteSerial))
            {
              staleSerials.Add(remoteSerial);
              result = true;
            }
          }

          foreach (string staleSerial in staleSerials)
          {
            _taskListDictionary[partnerId].RemoteBackupSerials.Remove(staleSerial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Determine if remote backup is needed for a particular partner
    /// </summary>
    /// <param name="partnerId">partner id</param>
    /// <returns>true if needed</returns>
    public bool RemoteBackupNeeded(int partnerId)
    {
      bool result = false;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(partnerId))
        {
          if (_taskListDictionary[partnerId].PurgeSerials.Count > 0)
          {
            result = true;
          }
          else if (_taskListDictionary[partnerId].CheckDeletedSerials.Count > 0)
          {
            result = true;
          }
          else if (_taskListDictionary[partnerId].RemoteBackupSerials.Count > 0)
          {
            result = true;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns true if remote backup is needed for at least one of the specified partners
    /// </summary>
    /// <param name="activePartners">list of active partners</param>
    /// <returns>true if needed for any</returns>
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
    public bool RemoteBackupNeeded(List<BackupPartner> activePartners)
    {
      bool result = false;

      foreach (BackupPartner partner in activePartners)
      {
        if (RemoteBackupNeeded(partner.Id))
        {
          result = true;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Clear outstanding needed remote backup serials
    /// </summary>
    /// <param name="partnerId">partner id</param>
    public void ClearRemoteBackup(int partnerId)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(partnerId))
        {
          _taskListDictionary[partnerId].PurgeSerials.Clear();
          _taskListDictionary[partnerId].CheckDeletedSerials.Clear();
          _taskListDictionary[partnerId].RemoteBackupSerials.Clear();
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Add a remote backup serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">remote backup serial to pull</param>
    public void AddRemoteBackupSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_taskListDictionary.ContainsKey(id)) _taskListDictionary.Add(id, new RemoteTaskList(id));
        if (!_taskListDictionary[id].RemoteBackupSerials.Contains(serial)) _taskListDictionary[id].RemoteBackupSerials.Add(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Add a remote broken serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">remote broken serial to pull</param>
    public void AddRemoteBrokenSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_taskListDictionary.ContainsKey(id)) _taskListDictionary.Add(id, new RemoteTaskList(id));
        if (!_taskListDictionary[id].BrokenSerials.Contains(serial)) _taskListDictionary[id].BrokenSerials.Add(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Add a remote repair serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">remote repair serial to pull</param>
    public void AddRemoteRepairSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_taskListDictionary.ContainsKey(id)) _taskListDictionary.Add(id, new RemoteTaskList(id));
        if (!_taskListDictionary[id].RepairSerials.Contains(serial)) _taskListDictionary[id].RepairSerials.Add(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Add a check deleted serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">check deleted serial to pull</param>
    public void AddRemoteCheckDeletedSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_taskListDictionary.ContainsKey(id)) _taskListDictionary.Add(id, new RemoteTaskList(id));
        if (!_taskListDictionary[id].CheckDeletedSerials.Contains(serial)) _taskListDictionary[id].CheckDeletedSerials.Add(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Add a remote purge serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">remote purge serial to pull</param>
    public void AddRemotePurgeSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_taskListDictionary.ContainsKey(id)) _taskListDictionary.Add(id, new RemoteTaskList(id));
        if (!_taskListDictionary[id].PurgeSerials.Contains(serial)) _taskListDictionary[id].PurgeSerials.Add(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Clear remote backup serials
    /// </summary>
    /// <param name="id">id</param>
    public void ClearRemoteBackupSerials(int id)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id)) _taskListDictionary[id].RemoteBackupSerials.Clear();
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Clear remote check deleted serials
    /// </summary>
    /// <param name="id">id</param>
    public void ClearRemoteCheckDeletedSerials(int id)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id)) _taskListDictionary[id].CheckDeletedSerials.Clear();
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Clear remote purge serials
    /// </summary>
    /// <param name="id">id</param>
    public void ClearRemotePurgeSerials(int id)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id)) _taskListDictionary[id].PurgeSerials.Clear();
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Clear remote purge serials
    /// </summary>
    public void ClearAllRemotePurgeSerials()
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        foreach (int partnerId in _taskListDictionary.Keys) _taskListDictionary[partnerId].PurgeSerials.Clear();
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Removes a remote backup serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    public void RemoveRemoteBackupSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].RemoteBackupSerials.Contains(serial)) _taskListDictionary[id].RemoteBackupSerials.Remove(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Removes a remote broken serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    public void RemoveRemoteBrokenSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].BrokenSerials.Contains(serial)) _taskListDictionary[id].BrokenSerials.Remove(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Removes a remote repair serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    public void RemoveRemoteRepairSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].RepairSerials.Contains(serial)) _taskListDictionary[id].RepairSerials.Remove(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Removes a remote check deleted serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    public void RemoveRemoteCheckDeletedSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].CheckDeletedSerials.Contains(serial)) _taskListDictionary[id].CheckDeletedSerials.Remove(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Removes a remote purge serial
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    public void RemoveRemotePurgeSerial(int id, string serial)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].PurgeSerials.Contains(serial)) _taskListDictionary[id].PurgeSerials.Remove(serial);
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Determine if a broken serial is present in the task list
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    /// <returns>true if present</returns>
    public bool HasRemoteBrokenSerial(int id, string serial)
    {
      bool result = false;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].BrokenSerials.Contains(serial)) result = true;
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Determine if a repair serial is present in the task list
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="serial">serial</param>
    /// <returns>true if present</returns>
    public bool HasRemoteRepairSerial(int id, string serial)
    {
      bool result = false;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id) && _taskListDictionary[id].RepairSerials.Contains(serial)) result = true;
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
      
      return result;
    }

    /// <summary>
    /// Returns remote backup serials
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>outstanding serials</returns>
    public StringCollection GetRemoteBackupSerials(int id)
    {
      StringCollection result = new StringCollection();

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id))
        {
          foreach (string serial in _taskListDictionary[id].RemoteBackupSerials)
          {
            result.Add(serial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns remote broken serials
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>outstanding serials</returns>
    public StringCollection GetRemoteBrokenSerials(int id)
    {
      StringCollection result = new StringCollection();

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id))
        {
          foreach (string serial in _taskListDictionary[id].BrokenSerials)
          {
            result.Add(serial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns remote repair serials
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>outstanding serials</returns>
    public StringCollection GetRemoteRepairSerials(int id)
    {
      StringCollection result = new StringCollection();

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id))
        {
          foreach (string serial in _taskListDictionary[id].RepairSerials)
          {
            result.Add(serial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns remote check deleted serials
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>outstanding serials</returns>
    public StringCollection GetRemoteCheckDeletedSerials(int id)
    {
      StringCollection result = new StringCollection();

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id))
        {
          foreach (string serial in _taskListDictionary[id].CheckDeletedSerials)
          {
            result.Add(serial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns remote purge serials
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>outstanding serials</returns>
    public StringCollection GetRemotePurgeSerials(int id)
    {
      StringCollection result = new StringCollection();

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_taskListDictionary.ContainsKey(id))
        {
          foreach (string serial in _taskListDictionary[id].PurgeSerials)
          {
            result.Add(serial);
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns the last connect attempt result for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>result</returns>
    public StartPeerTaskResult GetLastConnectAttemptResult(int id)
    {
      StartPeerTaskResult result = StartPeerTaskResult.Invalid;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectResultDictionary.ContainsKey(id))
        {
          result = _lastConnectResultDictionary[id];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Sets the last connect attempt result for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="result">result</param>
    public void SetLastConnectAttemptResult(int id, StartPeerTaskResult result)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectResultDictionary.ContainsKey(id))
        {
          _lastConnectResultDictionary[id] = result;
        }
        else
        {
          _lastConnectResultDictionary.Add(id, result);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Returns the most recent last connect attempt time
    /// </summary>
    /// <returns>most recent last connect attempt time</returns>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    public DateTime GetMostRecentLastConnectAttempt()
    {
      DateTime result = DateTime.MinValue;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        foreach (int partnerId in _lastConnectAttemptDictionary.Keys)
        {
          if (_lastConnectAttemptDictionary[partnerId] > result) result = _lastConnectAttemptDictionary[partnerId];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Returns the last connect attempt time
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>last connect attempt time</returns>
    public DateTime GetLastConnectAttemptTime(int id)
    {
      DateTime result = DateTime.MinValue;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectAttemptDictionary.ContainsKey(id))
        {
          result = _lastConnectAttemptDictionary[id];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Sets the last connect attempt time for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="time">time</param>
    public void SetLastConnectAttemptTime(int id, DateTime time)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectAttemptDictionary.ContainsKey(id))
        {
          _lastConnectAttemptDictionary[id] = time;
        }
        else
        {
          _lastConnectAttemptDictionary.Add(id, time);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Returns the last connect success time
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>last success connect attempt time</returns>
    public DateTime GetLastConnectSuccessTime(int id)
    {
      DateTime result = DateTime.Now;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectSuccessDictionary.ContainsKey(id))
        {
          result = _lastConnectSuccessDictionary[id];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Sets the last connect success time for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="time">time</param>
    public void SetLastConnectSuccessTime(int id, DateTime time)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastConnectSuccessDictionary.ContainsKey(id))
        {
          _lastConnectSuccessDictionary[id] = time;
        }
        else
        {
          _lastConnectSuccessDictionary.Add(id, time);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Returns the last verify time
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>last verify time</returns>
    public DateTime GetLastVerifyTime(int id)
    {
      DateTime result = DateTime.MinValue;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastRemoteVerifyDictionary.ContainsKey(id))
        {
          result = _lastRemoteVerifyDictionary[id];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Sets the last verified time for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="time">time</param>
    public void SetLastVerifyTime(int id, DateTime time)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_lastRemoteVerifyDictionary.ContainsKey(id))
        {
          _lastRemoteVerifyDictionary[id] = time;
        }
        else
        {
          _lastRemoteVerifyDictionary.Add(id, time);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Returns true if a remote verify is requested, for any partner
    /// </summary>
    /// <returns>true if verify requested</returns>
    public bool AnyVerifyRequested()
    {
      bool result = false;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        foreach (int partnerId in _remoteVerifyRequestedDictionary.Keys)
        {
          if (_remoteVerifyRequestedDictionary[partnerId])
          {
            result = true;
            break;
          }
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
      
      return result;
    }

    /// <summary>
    /// Returns true if a remote verify is requested
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>true if verify requested</returns>
    public bool VerifyRequested(int id)
    {
      bool result = false;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_remoteVerifyRequestedDictionary.ContainsKey(id))
        {
          result = _remoteVerifyRequestedDictionary[id];
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Sets the verify requested flag for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <param name="verifyRequested">verifyRequested</param>
    public void SetVerifyRequested(int id, bool verifyRequested)
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (_remoteVerifyRequestedDictionary.ContainsKey(id))
        {
          _remoteVerifyRequestedDictionary[id] = verifyRequested;
        }
        else
        {
          _remoteVerifyRequestedDictionary.Add(id, verifyRequested);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Returns the log manager for a partner
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>log manager</returns>
    public LogManager LogManager(int id)
    {
      LogManager result = null;

      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        if (!_logManagerDictionary.ContainsKey(id))
        {
          // Create and load a log manager
          _logManagerDictionary.Add(id, new LogManager(Path.Combine(UserSettings.Settings.BasePath, Properties.Settings.Default.RemoteBackupLogBase + id.ToString(CultureInfo.InvariantCulture))));
        }

        result = _logManagerDictionary[id];
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }

      return result;
    }

    /// <summary>
    /// Save the config
    /// </summary>
    public void Save()
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        try
        {
          // Create settings for xml writer
          XmlWriterSettings settings = new XmlWriterSettings();
          settings.CheckCharacters = true;
          settings.CloseOutput = true;
          settings.ConformanceLevel = ConformanceLevel.Document;
          settings.Encoding = System.Text.Encoding.UTF8;
          settings.Indent = true;
          using (XmlWriter writer = XmlWriter.Create(_saveFile, settings))
          {
            writer.WriteStartDocument();
            writer.WriteComment("Zalmelia Backup Remote Task File");
            writer.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
            writer.WriteComment("Do not edit this file directly");

            // write settings
            writer.WriteStartElement(XMLRootElement);

            foreach (RemoteTaskList tasks in _taskListDictionary.Values)
            {
              foreach (string serial in tasks.PurgeSerials)
              {
                writer.WriteStartElement(XMLPurge);
                writer.WriteAttributeString(XMLBackupPartnerIdAttribute, tasks.PartnerId.ToString(CultureInfo.InvariantCulture));
                writer.WriteString(serial);
                writer.WriteEndElement();
              }

              foreach (string serial in tasks.CheckDeletedSerials)
              {
                writer.WriteStartElement(XMLCheckDeleted);
                writer.WriteAttributeString(XMLBackupPartnerIdAttribute, tasks.PartnerId.ToString(CultureInfo.InvariantCulture));
                writer.WriteString(serial);
                writer.WriteEndElement();
              }

              foreach (string serial in tasks.RemoteBackupSerials)
              {
                writer.WriteStartElement(XMLBackup);
                writer.WriteAttributeString(XMLBackupPartnerIdAttribute, tasks.PartnerId.ToString(CultureInfo.InvariantCulture));
                writer.WriteString(serial);
                writer.WriteEndElement();
              }

              foreach (string serial in tasks.BrokenSerials)
              {
                writer.WriteStartElement(XMLBroken);
                writer.WriteAttributeString(XMLBackupPartnerIdAttribute, tasks.PartnerId.ToString(CultureInfo.InvariantCulture));
                writer.WriteString(serial);
                writer.WriteEndElement();
              }

              foreach (string serial in tasks.RepairSerials)
              {
                writer.WriteStartElement(XMLRepair);
                writer.WriteAttributeString(XMLBackupPartnerIdAttribute, tasks.PartnerId.ToString(CultureInfo.InvariantCulture));
                writer.WriteString(serial);
                writer.WriteEndElement();
              }
            }

            foreach (int partnerId in _lastConnectAttemptDictionary.Keys)
            {
              writer.WriteStartElement(XMLLastConnect);
              writer.WriteAttributeString(XMLBackupPartnerIdAttribute, partnerId.ToString(CultureInfo.InvariantCulture));
              writer.WriteValue(_lastConnectAttemptDictionary[partnerId].Ticks);
              writer.WriteEndElement();
            }

            foreach (int partnerId in _lastConnectSuccessDictionary.Keys)
            {
              writer.WriteStartElement(XMLLastConnectSuccess);
              writer.WriteAttributeString(XMLBackupPartnerIdAttribute, partnerId.ToString(CultureInfo.InvariantCulture));
              writer.WriteValue(_lastConnectSuccessDictionary[partnerId].Ticks);
              writer.WriteEndElement();
            }

            foreach (int partnerId in _lastConnectResultDictionary.Keys)
            {
              writer.WriteStartElement(XMLLastResult);
              writer.WriteAttributeString(XMLBackupPartnerIdAttribute, partnerId.ToString(CultureInfo.InvariantCulture));
              writer.WriteValue((int)_lastConnectResultDictionary[partnerId]);
              writer.WriteEndElement();
            }

            foreach (int partnerId in _remoteVerifyRequestedDictionary.Keys)
            {
              writer.WriteStartElement(XMLVerifyRequested);
              writer.WriteAttributeString(XMLBackupPartnerIdAttribute, partnerId.ToString(CultureInfo.InvariantCulture));
              writer.WriteValue(_remoteVerifyRequestedDictionary[partnerId]);
              writer.WriteEndElement();
            }

            foreach (int partnerId in _lastRemoteVerifyDictionary.Keys)
            {
              writer.WriteStartElement(XMLLastVerify);
              writer.WriteAttributeString(XMLBackupPartnerIdAttribute, partnerId.ToString(CultureInfo.InvariantCulture));
              writer.WriteValue(_lastRemoteVerifyDictionary[partnerId].Ticks);
              writer.WriteEndElement();
            }

            // write eod tag
            writer.WriteEndElement();

            writer.WriteEndDocument();
            writer.Flush();
          }
        }
        catch (Exception ex)
        {
          DiagHelper.LogException(DiagSeverity.Error, "RemoteTaskManager Save Failed", ex);
          throw;
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    /// <summary>
    /// Load the config
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public void Load()
    {
      if (!System.Threading.Monitor.TryEnter(_lock, 360000)) throw new TimeoutException();
      try
      {
        try
        {
          _taskListDictionary.Clear();
            
          // If no file exists
          if (!File.Exists(_saveFile)) return;

          // Create settings for xml reader
          XmlReaderSettings settings = new XmlReaderSettings();
          settings.CheckCharacters = true;
          settings.CloseInput = true;
          settings.ConformanceLevel = ConformanceLevel.Document;
          settings.IgnoreComments = true;
          settings.IgnoreProcessingInstructions = true;
          settings.IgnoreWhitespace = true;
          int id = 0;

          using (XmlReader reader = XmlReader.Create(_saveFile, settings))
          {
            while (reader.Read())
            {
              switch (reader.Name)
              {
                case XMLBackup:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    AddRemoteBackupSerial(id, reader.ReadString());
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load backup serial", ex);
                  }
                  break;

                case XMLBroken:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    AddRemoteBrokenSerial(id, reader.ReadString());
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load broken serial", ex);
                  }
                  break;

                case XMLRepair:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    AddRemoteRepairSerial(id, reader.ReadString());
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load repair serial", ex);
                  }
                  break;

                case XMLCheckDeleted:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    AddRemoteCheckDeletedSerial(id, reader.ReadString());
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load check deleted serial", ex);
                  }
                  break;

                case XMLPurge:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    AddRemotePurgeSerial(id, reader.ReadString());
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load purge serial", ex);
                  }
                  break;

                case XMLLastConnect:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    SetLastConnectAttemptTime(id, new DateTime(Convert.ToInt64(reader.ReadString(), CultureInfo.InvariantCulture)));
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load last connect date", ex);
                  }
                  break;

                case XMLLastConnectSuccess:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    SetLastConnectSuccessTime(id, new DateTime(Convert.ToInt64(reader.ReadString(), CultureInfo.InvariantCulture)));
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load last connect success date", ex);
                  }
                  break;

                case XMLLastResult:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    SetLastConnectAttemptResult(id, (StartPeerTaskResult) Convert.ToInt32(reader.ReadString(), CultureInfo.InvariantCulture));
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load last connect result", ex);
                  }
                  break;

                case XMLLastVerify:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    SetLastVerifyTime(id, new DateTime(Convert.ToInt64(reader.ReadString(), CultureInfo.InvariantCulture)));
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load last verify date", ex);
                  }
                  break;

                case XMLVerifyRequested:
                  try
                  {
                    id = Convert.ToInt32(reader.GetAttribute(XMLBackupPartnerIdAttribute), CultureInfo.InvariantCulture);
                    SetVerifyRequested(id, Convert.ToBoolean(reader.ReadString(), CultureInfo.InvariantCulture));
                  }
                  catch (Exception ex)
                  {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to load verify requested flag", ex);
                  }
                  break;
              }
            }
          }
        }
        catch (Exception ex)
        {
          DiagHelper.LogException(DiagSeverity.Error, "RemoteTaskManager Load Failed", ex);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(_lock);
      }
    }

    private class RemoteTaskList
    {
      private int _partnerId;
      private StringCollection _purgeSerials;
      private StringCollection _checkDeletedSerials;
      private StringCollection _remoteBackupSerials;
      private StringCollection _brokenSerials;
      private StringCollection _repairSerials;

      public RemoteTaskList(int partnerId)
      {
        _partnerId = partnerId;
        _purgeSerials = new StringCollection();
        _checkDeletedSerials = new StringCollection();
        _remoteBackupSerials = new StringCollection();
        _brokenSerials = new StringCollection();
        _repairSerials = new StringCollection();
      }

      public int PartnerId
      {
        get
        {
          return _partnerId;
        }
      }

      public StringCollection PurgeSerials
      {
        get
        {
          return _purgeSerials;
        }
      }

      public StringCollection CheckDeletedSerials
      {
        get
        {
          return _checkDeletedSerials;
        }
      }

      public StringCollection RemoteBackupSerials
      {
        get
        {
          return _remoteBackupSerials;
        }
      }

      public StringCollection BrokenSerials
      {
        get
        {
          return _brokenSerials;
        }
      }

      public StringCollection RepairSerials
      {
        get
        {
          return _repairSerials;
        }
      }
    }
  }
}
