/*
 * Defines the fixed 44-byte pre-header at the start of a backup file and reads and writes the file
 * record that follows it. FileHeader holds the header fields, builds a default header in its
 * constructor and serializes it with GetBytes; InputFilePreHeader parses those same bytes back in
 * the same order. A file record is serialized with BinaryFormatter, passed through
 * FileEncryptCompress and written at OffsetToFileRecord; reading reverses this using the two
 * record lengths kept in the header. Overloads taking a filename open the file, delegate to the
 * stream overload and close it, while stream overloads work at the stream's position and leave it
 * open. UpdateFileRecord chains these: read the header, rewrite the record, then rewrite the
 * header with the new lengths.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BackupTasks
{
  /// <summary>
  /// Holds the format constants and static read and write helpers around the nested FileHeader
  /// type.
  /// </summary>
  public sealed class BkupFileHeader
  {
    public static int SignatureSize = 4;

    /// <summary>
    /// The four bytes a valid file must start with; InputFilePreHeader rejects a file whose first
    /// four bytes differ at any position.
    /// </summary>
    public static byte SignatureByte1 = (byte)'C';
    public static byte SignatureByte2 = (byte)'U';
    public static byte SignatureByte3 = (byte)'K';
    public static byte SignatureByte4 = (byte)'U';

    /// <summary>
    /// Stamped into each new FileHeader; on read, only a major version below 1 is rejected, and the
    /// minor version is not checked at all.
    /// </summary>
    public static byte CurrentMajorVersion = 1;
    public static byte CurrentMinorVersion = 0;

    /// <summary>
    /// Private, so the class is not instantiated; it only groups the static members and FileHeader.
    /// </summary>
    private BkupFileHeader()
    {
    }

    /// <summary>
    /// Field order here matches the write order in GetBytes and the read order in
    /// InputFilePreHeader; changing one without the others breaks the on-disk layout.
    /// </summary>
    [Serializable]
    public class FileHeader
    {
      private byte[] m_Signature;

      private byte m_MajorVersion;
      private byte m_MinorVersion;

      /// <summary>
      /// Total header size in bytes, 44 for a header built by the constructor.
      /// </summary>
      private UInt16 m_LengthOfHeader;

      /// <summary>
      /// Record lengths before CompressEncrypt (serialized size) and after it; being UInt16, they
      /// can describe a record of at most 65535 bytes.
      /// </summary>
      private UInt16 m_LengthOfUnprocessedFileRecord;
      private UInt16 m_LengthOfProcessedFileRecord;

      /// <summary>
      /// Absolute file position where the processed record starts; the constructor puts it directly
      /// after the header.
      /// </summary>
      private Int64 m_OffsetToFileRecord;

      private Int64 m_LengthOfUnprocessedData;
      private Int64 m_LengthOfProcessedData;
      private Int64 m_OffsetToData;

      /// <summary>
      /// Builds a default header: current signature and version, record placed right after the
      /// header, and all record and data lengths zero.
      /// </summary>
      public FileHeader()
      {
        byte[] signatureContainer = new byte[4];

        m_Signature = signatureContainer;

        signatureContainer[0] = BkupFileHeader.SignatureByte1;
        signatureContainer[1] = BkupFileHeader.SignatureByte2;
        signatureContainer[2] = BkupFileHeader.SignatureByte3;
        signatureContainer[3] = BkupFileHeader.SignatureByte4;

        m_MajorVersion = BkupFileHeader.CurrentMajorVersion;
        m_MinorVersion = BkupFileHeader.CurrentMinorVersion;

        // 4 signature bytes, plus 8 for the two version bytes and three UInt16 fields, plus 32 for
        // the four 64-bit fields: 4 + 8 + 32 = 44, the size GetBytes produces.
        UInt16 lengthOfHeader = (UInt16)(m_Signature.Length + 8 + 32);
        m_LengthOfHeader = lengthOfHeader;

        m_LengthOfUnprocessedFileRecord = 0;
        m_LengthOfProcessedFileRecord = 0;

        m_OffsetToFileRecord = (UInt32)lengthOfHeader;

        m_LengthOfUnprocessedData = 0;
        m_LengthOfProcessedData = 0;
        // OffsetToData and the data lengths stay 0 here; in this class they get other values only
        // when parsed from an existing header.
        m_OffsetToData = 0;
      }

      /// <summary>
      /// Field-by-field equality, returning false at the first difference; a Signature shorter than
      /// four bytes, which the setter allows, makes the indexing throw IndexOutOfRangeException.
      /// </summary>
      public Boolean Compare (FileHeader toCompare)
      {
        if (toCompare == null)
          throw new ArgumentNullException ("toCompare");

        byte[] toCompareSignature = toCompare.m_Signature;
        byte[] thisSignature = m_Signature;

        if (thisSignature[0] != toCompareSignature[0])
          return false;
        if (thisSignature[1] != toCompareSignature[1])
          return false;
        if (thisSignature[2] != toCompareSignature[2])
          return false;
        if (thisSignature[3] != toCompareSignature[3])
          return false;

        if (m_MajorVersion != toCompare.m_MajorVersion)
          return false;
        if (m_MinorVersion != toCompare.m_MinorVersion)
          return false;

        if (m_LengthOfHeader != toCompare.m_LengthOfHeader)
          return false;

        if (m_LengthOfUnprocessedFileRecord != toCompare.m_LengthOfUnprocessedFileRecord)
          return false;
        if (m_LengthOfProcessedFileRecord != toCompare.m_LengthOfProcessedFileRecord)
          return false;

        if (m_OffsetToFileRecord != toCompare.m_OffsetToFileRecord)
          return false;

        if (m_LengthOfUnprocessedData != toCompare.m_LengthOfUnprocessedData)
          return false;
        if (m_LengthOfProcessedData != toCompare.m_LengthOfProcessedData)
          return false;
        if (m_OffsetToData != toCompare.m_OffsetToData)
          return false;

        return true;
      }

      /// <summary>
      /// BinaryWriter writes each field little-endian with no padding: 4+1+1+2+2+2+8+8+8+8 = 44
      /// bytes. The signature array is written whole, so a replaced Signature of another length
      /// changes the total and shifts every later field.
      /// </summary>
      public byte[] GetBytes()
      {
        MemoryStream memoryStream = new MemoryStream();
        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

        binaryWriter.Write(m_Signature);

        binaryWriter.Write(m_MajorVersion);
        binaryWriter.Write(m_MinorVersion);

        binaryWriter.Write(m_LengthOfHeader);

        binaryWriter.Write(m_LengthOfUnprocessedFileRecord);
        binaryWriter.Write(m_LengthOfProcessedFileRecord);

        binaryWriter.Write(m_OffsetToFileRecord);

        binaryWriter.Write(m_LengthOfUnprocessedData);
        binaryWriter.Write(m_LengthOfProcessedData);
        binaryWriter.Write(m_OffsetToData);

        return memoryStream.ToArray();
      }

      public byte[] Signature
      {
        get
        {
          return m_Signature;
        }
        set
        {
          m_Signature = value;
        }
      }

      public byte MajorVersion
      {
        get
        {
          return m_MajorVersion;
        }
        set
        {
          m_MajorVersion = value;
        }
      }

      public byte MinorVersion
      {
        get
        {
          return m_MinorVersion;
        }
        set
        {
          m_MinorVersion = value;
        }
      }

      public UInt16 LengthOfHeader
      {
        get
        {
          return m_LengthOfHeader;
        }
        set
        {
          m_LengthOfHeader = value;
        }
      }

      public UInt16 LengthOfUnprocessedFileRecord
      {
        get
        {
          return m_LengthOfUnprocessedFileRecord;
        }
        set
        {
          m_LengthOfUnprocessedFileRecord = value;
        }
      }

      public UInt16 LengthOfProcessedFileRecord
      {
        get
        {
          return m_LengthOfProcessedFileRecord;
        }
        set
        {
          m_LengthOfProcessedFileRecord = value;
        }
      }

      public Int64 OffsetToFileRecord
      {
        get
        {
          return m_OffsetToFileRecord;
        }
        set
        {
          m_OffsetToFileRecord = value;
        }
      }

      public Int64 LengthOfUnprocessedData
      {
        get
        {
          return m_LengthOfUnprocessedData;
        }
        set
        {
          m_LengthOfUnprocessedData = value;
        }
      }

      public Int64 LengthOfProcessedData
      {
        get
        {
          return m_LengthOfProcessedData;
        }
        set
        {
          m_LengthOfProcessedData = value;
        }
      }

      public Int64 OffsetToData
      {
        get
        {
          return m_OffsetToData;
        }
        set
        {
          m_OffsetToData = value;
        }
      }
    }

    //--Write operations

    public static Boolean OutputFileRecord (String filename, ZalvoRix.FileRecord fileRecord, FileEncryptCompress fileEncryptCompress, out UInt16 unprocessedFileRecordLength, out UInt16 processedFileRecordLength)
    {
      // Checks the pre-header of an existing file and writes the record at OffsetToFileRecord. The
      // header is not changed, so the returned lengths have to be written back separately, as
      // UpdateFileRecord does; an invalid header yields false with both lengths 0.
      FileStream destFileStream = null;

      if (filename == null)
        throw new ArgumentNullException ("filename");

      if (fileRecord == null)
        throw new ArgumentNullException ("fileRecord");

      if (fileEncryptCompress == null)
        throw new ArgumentNullException ("fileEncryptCompress");

      try
      {
        destFileStream = File.Open (filename, FileMode.Open, FileAccess.ReadWrite);

        FileHeader fileHeader;
        if (InputFilePreHeader (destFileStream, out fileHeader) == false)
        {
          unprocessedFileRecordLength = 0;
          processedFileRecordLength = 0;
          return false;
        }
        // Reading the header left the position at byte 44; this seek moves the write to the
        // recorded offset.
        destFileStream.Seek (fileHeader.OffsetToFileRecord, SeekOrigin.Begin);

        return OutputFileRecord (destFileStream, fileRecord, fileEncryptCompress, out unprocessedFileRecordLength, out processedFileRecordLength);
      }
      finally
      {
        if (destFileStream != null)
        {
          destFileStream.Close();
          destFileStream.Dispose();
        }
      }
    }

    /// <summary>
    /// Writes at the stream's current position, so the caller positions it first; returns true
    /// whenever it does not throw.
    /// </summary>
    public static Boolean OutputFileRecord (FileStream destFileStream, ZalvoRix.FileRecord fileRecord, FileEncryptCompress fileEncryptCompress, out UInt16 unprocessedFileRecordLength, out UInt16 processedFileRecordLength)
    {
      MemoryStream memoryStream_Input = null;
      MemoryStream memoryStream_Output = null;

      Byte[] processedFileRecord;

      Byte[] iv;
      Byte[] keyEncr;

      if (destFileStream == null)
        throw new ArgumentNullException ("destFileStream");

      if (fileRecord == null)
        throw new ArgumentNullException ("fileRecord");

      if (fileEncryptCompress == null)
        throw new ArgumentNullException ("fileEncryptCompress");

      try
      {
        memoryStream_Input = new MemoryStream();
        memoryStream_Output = new MemoryStream();

        BinaryFormatter binaryFormatter = new BinaryFormatter();
        // The serialized bytes are the unprocessed form of the record, and their length becomes
        // the unprocessed length.
        binaryFormatter.Serialize (memoryStream_Input, fileRecord);
        // Rewound so CompressEncrypt reads the record from its start rather than from the end just
        // written.
        memoryStream_Input.Seek (0, SeekOrigin.Begin);

        // What lands in the file is the processedFileRecord array; iv and keyEncr are not stored
        // here.
        fileEncryptCompress.CompressEncrypt (memoryStream_Input, memoryStream_Output, false, true, true, out processedFileRecord, out iv, out keyEncr, false, false);
        destFileStream.Write (processedFileRecord, 0, processedFileRecord.Length);
        // Narrowed to UInt16 to fit the header fields.
        unprocessedFileRecordLength = (UInt16)memoryStream_Input.Length;
        processedFileRecordLength = (UInt16)processedFileRecord.Length;
      }
      finally
      {
        if (memoryStream_Input != null)
          memoryStream_Input.Close();

        if (memoryStream_Output != null)
          memoryStream_Output.Close();
      }

      return true;
    }

    //--Read operations

    public static Boolean InputFileHeader (String srcFilename, out ZalvoRix.FileRecord fileRecord, FileEncryptCompress fileEncryptCompress, out FileHeader fileHeader)
    {
      // Opens read-only and delegates; the finally block closes the file even when the overload
      // throws.
      FileStream srcFileStream = null;

      try
      {
        srcFileStream = File.Open (srcFilename, FileMode.Open, FileAccess.Read);

        return InputFileHeader (srcFileStream, out fileRecord, fileEncryptCompress, out fileHeader);
      }
      finally
      {
        if (srcFileStream != null)
        {
          srcFileStream.Close();
          srcFileStream.Dispose();
        }
      }
    }

    /// <summary>
    /// Unlike the pre-header readers, reports an invalid pre-header or a short record by throwing
    /// ZalmeliaException, so a return is always true.
    /// </summary>
    public static Boolean InputFileHeader (FileStream srcFileStream, out ZalvoRix.FileRecord fileRecord, FileEncryptCompress fileEncryptCompress, out FileHeader fileHeader)
    {
      MemoryStream memoryStream_PreProcessedHeader = null;

      Byte[] fileRecord_Processed = null;

      if (srcFileStream == null)
        throw new ArgumentNullException ("srcFileStream");

      if (fileEncryptCompress == null)
        throw new ArgumentNullException ("fileEncryptCompress");

      try
      {
        if (InputFilePreHeader (srcFileStream, out fileHeader) == false)
          throw new ElvaTor.ZalmeliaException ("Backup file pre header invalid: ");

        // Sized from the header; a stored processed length of 0 gives an empty buffer.
        fileRecord_Processed = new Byte[fileHeader.LengthOfProcessedFileRecord];
        // With a default header this reads from byte 44, right after the header.
        srcFileStream.Seek (fileHeader.OffsetToFileRecord, SeekOrigin.Begin);
        Int32 bytesRead = srcFileStream.Read (fileRecord_Processed, 0, (Int32)fileHeader.LengthOfProcessedFileRecord);
        // A file that ends before the stored record length is treated as corrupt.
        if (bytesRead < fileHeader.LengthOfProcessedFileRecord)
          throw new ElvaTor.ZalmeliaException ("Backup file header size was unexpected: " + bytesRead.ToString(System.Globalization.CultureInfo.InvariantCulture));
        MemoryStream memoryStream_PreProcessed_FileRecord = new MemoryStream (fileRecord_Processed);
        memoryStream_PreProcessedHeader = new MemoryStream();

        Byte[] processedFileRecordBytes;

        Byte[] iv, key;
        // Both stored lengths are passed along; the decoded record is taken from
        // processedFileRecordBytes, not from the stream passed as output.
        fileEncryptCompress.DecompressDecrypt (memoryStream_PreProcessed_FileRecord, memoryStream_PreProcessedHeader, false, true, true, out processedFileRecordBytes, fileHeader.LengthOfUnprocessedFileRecord, fileHeader.LengthOfProcessedFileRecord, out iv, out key, false, false);

        // Reassigned to wrap the decoded bytes, which is the stream the finally block then closes.
        memoryStream_PreProcessedHeader = new MemoryStream (processedFileRecordBytes);

        fileRecord = (ZalvoRix.FileRecord)ElvaTor.StringUtils.BinDeserialize (memoryStream_PreProcessedHeader);
      }
      finally
      {
        if (memoryStream_PreProcessedHeader != null)
          memoryStream_PreProcessedHeader.Close();
      }

      return true;
    }

    /// <summary>
    /// The incoming fileHeader value is ignored: the stream overload replaces it with a newly
    /// parsed header, which is set even when false is returned.
    /// </summary>
    public static Boolean InputFilePreHeader (String srcFilename, ref FileHeader fileHeader)
    {
      FileStream srcFileStream = null;

      if (srcFilename == null)
        throw new ArgumentNullException ("srcFilename");

      try
      {
        srcFileStream = File.Open (srcFilename, FileMode.Open, FileAccess.Read);

        return InputFilePreHeader (srcFileStream, out fileHeader);
      }
      finally
      {
        if (srcFileStream != null)
        {
          srcFileStream.Close();
          srcFileStream.Dispose();
        }
      }
    }

    /// <summary>
    /// Reads from the current position, which is 0 for callers that have just opened the file. Each
    /// signature byte is stored before it is checked, so on false the header holds the bytes read
    /// up to the mismatch.
    /// </summary>
    public static Boolean InputFilePreHeader (FileStream srcFileStream, out FileHeader fileHeader)
    {
      if (srcFileStream == null)
        throw new ArgumentNullException ("srcFileStream");

      fileHeader = new FileHeader();

      // Not disposed, since disposing it would also close srcFileStream, which callers keep using
      // to seek and write.
      BinaryReader binaryReader = new BinaryReader (srcFileStream);

      try
      {
        Byte temp;

        temp = binaryReader.ReadByte(); fileHeader.Signature[0] = temp; if (temp != SignatureByte1) return false;
        temp = binaryReader.ReadByte(); fileHeader.Signature[1] = temp; if (temp != SignatureByte2) return false;
        temp = binaryReader.ReadByte(); fileHeader.Signature[2] = temp; if (temp != SignatureByte3) return false;
        temp = binaryReader.ReadByte(); fileHeader.Signature[3] = temp; if (temp != SignatureByte4) return false;

        temp = binaryReader.ReadByte(); fileHeader.MajorVersion = temp; if (temp < 1) return false;

        temp = binaryReader.ReadByte(); fileHeader.MinorVersion = temp;

        fileHeader.LengthOfHeader = binaryReader.ReadUInt16();
        fileHeader.LengthOfUnprocessedFileRecord = binaryReader.ReadUInt16(); fileHeader.LengthOfProcessedFileRecord = binaryReader.ReadUInt16();
        // 64-bit fields are read unsigned and cast to Int64; a stored value above Int64.MaxValue
        // becomes negative.
        fileHeader.OffsetToFileRecord = (Int64)binaryReader.ReadUInt64();
        fileHeader.LengthOfUnprocessedData = (Int64)binaryReader.ReadUInt64(); fileHeader.LengthOfProcessedData = (Int64)binaryReader.ReadUInt64();
        fileHeader.OffsetToData = (Int64)binaryReader.ReadUInt64();

        return true;
      }
      catch (System.Exception)
      {
        // Any read failure, such as EndOfStreamException on a file shorter than 44 bytes, is
        // returned as false rather than thrown.
        return false;
      }
    }

    public static Boolean OutputFilePreHeader (String destFilename, FileHeader fileHeader)
    {
      FileStream destFileStream = null;

      if (destFilename == null)
        throw new ArgumentNullException ("destFilename");

      if (fileHeader == null)
       throw new ArgumentNullException ("fileHeader");

      try
      {
        // FileMode.Open keeps the existing content, so the header overwrites the first bytes in
        // place without truncating the rest.
        destFileStream = File.Open (destFilename, FileMode.Open, FileAccess.ReadWrite);

        return OutputFilePreHeader (destFileStream, fileHeader);
      }
      finally
      {
        if (destFileStream != null)
        {
          destFileStream.Close();
          destFileStream.Dispose();
        }
      }
    }

    /// <summary>
    /// Writes at the current position, so the header lands at offset 0 only if the caller has
    /// sought there.
    /// </summary>
    public static Boolean OutputFilePreHeader (FileStream destFileStream, FileHeader fileHeader)
    {
      if (destFileStream == null)
        throw new ArgumentNullException ("destFileStream");

      if (fileHeader == null)
        throw new ArgumentNullException ("fileHeader");

      Byte[] fileHeaderBytes = fileHeader.GetBytes();
      destFileStream.Write (fileHeaderBytes, 0, fileHeaderBytes.Length);

      return true;
    }

    /// <summary>
    /// The record is written before the header because its new lengths are known only after writing
    /// it.
    /// </summary>
    public static Boolean UpdateFileRecord (String filename, ZalvoRix.FileRecord fileRecord, FileEncryptCompress fileEncryptCompress)
    {
      FileStream fileStream = null;

      FileHeader fileHeader = null;

      try
      {
        fileStream = File.Open (filename, FileMode.Open, FileAccess.ReadWrite);

        if (InputFilePreHeader (fileStream, out fileHeader) == false)
          return false;

        fileStream.Seek (fileHeader.OffsetToFileRecord, SeekOrigin.Begin);

        UInt16 unprocessedFileRecordLength;
        UInt16 processedFileRecordLength;
        if (OutputFileRecord (fileStream, fileRecord, fileEncryptCompress, out unprocessedFileRecordLength, out processedFileRecordLength) == false)
          return false;
        // Saved before seeking back, because rewriting the header moves the position.
        Int64 fileRecordEndPos = fileStream.Position;

        // With the default 44-byte header and record offset 44, rewriting the header does not
        // touch the record bytes.
        fileStream.Seek (0, SeekOrigin.Begin);

        fileHeader.LengthOfUnprocessedFileRecord = unprocessedFileRecordLength;
        fileHeader.LengthOfProcessedFileRecord = processedFileRecordLength;

        if (OutputFilePreHeader (fileStream, fileHeader) == false)
          return false;

        // Cuts the file off right after the new record, so any bytes that followed it, such as the
        // tail of a longer previous record, are removed.
        if (fileStream.Length != fileRecordEndPos)
          fileStream.SetLength (fileRecordEndPos);
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Close();
          fileStream.Dispose();
        }
      }

      return true;
    }
  }
}
