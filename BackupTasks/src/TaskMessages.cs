/*
 * Defines serializable messages exchanged by backup tasks to request file data, describe file
 * versions and report index timing. Each message class copies its inputs into private fields and
 * exposes them through read-write properties. Each message also carries a structure-version byte
 * so a receiver can tell which layout it has. Messages that hold a FileRecord copy it in the
 * constructor, so the message does not share the caller's object, and a null record stays null.
 * The Serializable attribute lets runtime serialization write all fields, private ones included.
 */
using System;
using System.Runtime.InteropServices;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
  public class TaskMessages
  {
    public TaskMessages()
    {
    }

    /// <summary>
    /// Each message carries a StructureVersion byte that is set from CurrentVersion, which is 1, so
    /// the receiver can tell which layout it has.
    /// </summary>
    [Serializable]
    public class RestoreFileDataReq
    {
      public static byte CurrentVersion = 1;

      /// <summary>
      /// Builds its own FileRecord copy of the argument, so later edits to the caller's record do
      /// not reach this request.
      /// </summary>
      public RestoreFileDataReq(FileRecord fileRecord)
      {
        if (fileRecord != null)
          m_FileRecord = new FileRecord(fileRecord);
        else
          m_FileRecord = null;
        // Assigns the literal 1 instead of reading CurrentVersion, so a new value in
        // CurrentVersion does not change requests built here.
        m_StructureVersion = 1;
      }

      private byte          m_StructureVersion;
      private FileRecord    m_FileRecord;

      public byte StructureVersion { get { return m_StructureVersion; } set { m_StructureVersion = value; } }
      /// <summary>
      /// Unlike the constructor, this setter stores the given reference without copying, so the
      /// message and the caller then share one FileRecord.
      /// </summary>
      public FileRecord FileRecordData { get { return m_FileRecord; } set { m_FileRecord = value; } }
    }

    [Serializable]
    public class GetDataMsg
    {
      /// <summary>
      /// CurrentVersion is a writable static read by the constructor, so a new value affects only
      /// messages built after the change.
      /// </summary>
      public static byte CurrentVersion = 1;

      /// <summary>
      /// The record is copied, so later changes to the caller's object do not reach the message;
      /// null stays null.
      /// </summary>
      public GetDataMsg(FileRecord fileRecord, UInt32 firstVersionOfFile)
      {
        if (fileRecord != null)
          m_FileRecord = new FileRecord(fileRecord);
        else
          m_FileRecord = null;
        m_StructureVersion = CurrentVersion;
        m_FirstVersionOfFile = firstVersionOfFile;
      }
  
      private Byte    m_StructureVersion;
      private FileRecord m_FileRecord;
      private UInt32 m_FirstVersionOfFile;

      public Byte StructureVersion { get { return m_StructureVersion; } set { m_StructureVersion = value; } }
      public FileRecord FileRecordData { get { return m_FileRecord; } set { m_FileRecord = value; } }
      public UInt32 FirstVersionOfFile { get { return m_FirstVersionOfFile; } set { m_FirstVersionOfFile = value; } }
    }

    [Serializable]
    public class GetDataRespMsg
    {
      public static byte CurrentVersion = 1;

      /// <summary>
      /// Follows the GetDataMsg pattern: the record is copied, null stays null, and the version
      /// comes from CurrentVersion when the constructor runs.
      /// </summary>
      public GetDataRespMsg(FileRecord fileRecord, UInt32 versionsToRetrieve)
      {
        if (fileRecord != null)
          m_FileRecord = new FileRecord(fileRecord);
        else
          m_FileRecord = null;
        m_StructureVersion = CurrentVersion;
        m_VersionsToRetrieve = versionsToRetrieve;
      }

      private Byte    m_StructureVersion;
      private FileRecord m_FileRecord;
      private UInt32 m_VersionsToRetrieve;

      public Byte StructureVersion { get { return m_StructureVersion; } set { m_StructureVersion = value; } }
      public FileRecord FileRecordData { get { return m_FileRecord; } set { m_FileRecord = value; } }
      /// <summary>
      /// The setter, like the record setter, stores the value as given with no range check.
      /// </summary>
      public UInt32 VersionsToRetrieve { get { return m_VersionsToRetrieve; } set { m_VersionsToRetrieve = value; } }
    }

    [Serializable]
    public class VersionCountMsg
    {
      public static byte CurrentVersion = 1;

      /// <summary>
      /// MarshalAs U1 asks interop marshalling to pass overwrite as a single byte; the attribute
      /// has no effect on managed calls.
      /// </summary>
      public VersionCountMsg(UInt32 numVersions, UInt32 firstVersion, [MarshalAs(UnmanagedType.U1)] bool overwrite)
      {
        m_StructureVersion = CurrentVersion;
        m_NumVersions = numVersions;
        m_FirstVersion = firstVersion;
        m_Overwrite = overwrite;
      }

      private Byte    m_StructureVersion;
      private UInt32 m_NumVersions;
      private UInt32 m_FirstVersion;
      private bool  m_Overwrite;

      public Byte StructureVersion { get { return m_StructureVersion; } set { m_StructureVersion = value; } }
      public UInt32 NumVersions { get { return m_NumVersions; } set { m_NumVersions = value; } }
      public UInt32 FirstVersion { get { return m_FirstVersion; } set { m_FirstVersion = value; } }
      /// <summary>
      /// Getter and setter carry the same one-byte marshalling as the constructor parameter, so
      /// interop callers see one layout for this flag.
      /// </summary>
      public bool Overwrite { [return: MarshalAs(UnmanagedType.U1)] get { return m_Overwrite; } [param: MarshalAs(UnmanagedType.U1)] set { m_Overwrite = value; } }
    }

    [Serializable]
    public class CheckDeletedRespMsg
    {
      public static byte CurrentVersion = 1;
  
      Byte    m_StructureVersion;
      Int64   m_LastImportTime;
      Int64   m_IndexCreationTime;
  
      /// <summary>
      /// Both times are stored exactly as given; no check on sign, order or unit is made here.
      /// </summary>
      public CheckDeletedRespMsg(Int64 lastImportTime, Int64 indexCreationTime)
      {
        m_StructureVersion = CurrentVersion;
        m_LastImportTime = lastImportTime;
        m_IndexCreationTime = indexCreationTime;
      }
  
      public Byte StructureVersion { get { return m_StructureVersion; } set { m_StructureVersion = value; } }
      public Int64 LastImportTime { get { return m_LastImportTime; } set { m_LastImportTime = value; } }
      public Int64 IndexCreationTime { get { return m_IndexCreationTime; } set { m_IndexCreationTime = value; } }
    }
  }
}
