/*
 * Holds the counters and state of one remote backup task in serializable fields: file and version
 * counts, original and backed-up byte totals, included and checked file counts, a phase and a last
 * write time. Callers set them through properties, take an independent copy with Clone, reset them
 * with Clear, and test with Compare whether the counters match.
 */
using System;

namespace BackupTasks {

	/// <summary>
	/// Lets .NET serialization write every private field, which is how these stats can be stored or
	/// passed as a whole.
	/// </summary>
	[Serializable]
	public class RemoteBkupTaskStats {
		
    long m_FileCount = 0;
    long m_VersionCount = 0;
    RemoteBkupPhase m_Phase = 0;
    long m_OriginalFileBytes = 0;
    long m_BackupFileBytes = 0;
    long m_AllIncludedFileCount = 0;
    long m_FilesChecked = 0;
    /// <summary>
    /// Kept as a long, not a DateTime; the code gives no unit.
    /// </summary>
    long m_LastWriteTime = 0;

    public long FileCount
    {
      get { return m_FileCount; }
      set { m_FileCount = value; }
    }

    public long VersionCount
    {
      get { return m_VersionCount; }
      set { m_VersionCount = value; }
    }

    public RemoteBkupPhase Phase
    {
      get { return m_Phase; }
      set { m_Phase = value; }
    }

    public long OriginalFileBytes
    {
      get { return m_OriginalFileBytes; }
      set { m_OriginalFileBytes = value; }
    }

    public long BackupFileBytes
    {
      get { return m_BackupFileBytes; }
      set { m_BackupFileBytes = value; }
    }

    public long AllIncludedFileCount
    {
      get { return m_AllIncludedFileCount; }
      set { m_AllIncludedFileCount = value; }
    }

    public long FilesChecked
    {
      get { return m_FilesChecked; }
      set { m_FilesChecked = value; }
    }

    public long LastWriteTime
    {
      get { return m_LastWriteTime; }
      set { m_LastWriteTime = value; }
    }

    // clone this class
    public RemoteBkupTaskStats Clone()
    {
      // Each field is a long or an enum value, so the copy shares nothing with this instance, and
      // later changes to either leave the other alone.
      RemoteBkupTaskStats clsStats = new RemoteBkupTaskStats();

      clsStats.m_FileCount = m_FileCount;
        clsStats.m_VersionCount = m_VersionCount;
        clsStats.m_Phase = m_Phase;
        clsStats.m_OriginalFileBytes = m_OriginalFileBytes;
        clsStats.m_BackupFileBytes = m_BackupFileBytes;
        clsStats.m_AllIncludedFileCount = m_AllIncludedFileCount;
        clsStats.m_FilesChecked = m_FilesChecked;
        clsStats.m_LastWriteTime = m_LastWriteTime;

      return clsStats;
    }

    public void Clear()
    {
      m_FileCount = 0;
      m_VersionCount = 0;
      m_Phase = RemoteBkupPhase.None;
      m_OriginalFileBytes = 0;
      m_BackupFileBytes = 0;
      m_AllIncludedFileCount = 0;
      m_FilesChecked = 0;
      m_LastWriteTime = 0;
    }
    
    public bool Compare(RemoteBkupTaskStats statsToCompare)
    {
      // Only the six counters are checked; objects differing only in Phase or LastWriteTime still
      // return true. A null argument throws NullReferenceException.
      if( 
        statsToCompare.m_FileCount == m_FileCount 
        && statsToCompare.m_VersionCount == m_VersionCount
        && statsToCompare.m_OriginalFileBytes == m_OriginalFileBytes
        && statsToCompare.m_BackupFileBytes == m_BackupFileBytes
        && statsToCompare.m_AllIncludedFileCount == m_AllIncludedFileCount
        && statsToCompare.m_FilesChecked == m_FilesChecked )
            return true;
      
      return false;
    }
	}

}
