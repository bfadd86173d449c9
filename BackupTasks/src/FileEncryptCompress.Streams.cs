using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace BackupTasks
{
public partial class FileEncryptCompress
{
  /// <summary>
  /// Compresses (deflate) then encrypts (AES with the secrets' key and vector) the input from its current
  /// position to its end into the output, which is closed when done. processedData gets the output's bytes
  /// when returnProcessedData is set (memory streams). False when aborted.
  /// </summary>
  public bool CompressEncrypt(Stream input, Stream output, bool compress, bool encrypt, bool returnProcessedData, out byte[] processedData, out byte[] inHash, out byte[] outHash, bool calcInHash, bool calcOutHash)
  {
    processedData = null;
    inHash = null;
    outHash = null;
    long inStart = input.Position;
    long outStart = output.Position;
    Stream sink = output;
    try
    {
      if (encrypt)
        sink = new CryptoStream(sink, createAes().CreateEncryptor(), CryptoStreamMode.Write, true);
      if (compress)
        sink = new DeflateStream(sink, CompressionMode.Compress, true);
      byte[] buffer = new byte[65536];
      int read;
      while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
      {
        if (m_Aborted)
          return false;
        sink.Write(buffer, 0, read);
      }
    }
    finally
    {
      closeChain(sink, output);
    }
    if (calcInHash)
    {
      input.Seek(inStart, SeekOrigin.Begin);
      ElvaTor.SecurityUtils.CalcChecksum(input, out inHash, input.Length - inStart);
    }
    if (calcOutHash || returnProcessedData)
    {
      output.Seek(outStart, SeekOrigin.Begin);
      if (calcOutHash)
        ElvaTor.SecurityUtils.CalcChecksum(output, out outHash, output.Length - outStart);
      if (returnProcessedData)
      {
        output.Seek(outStart, SeekOrigin.Begin);
        processedData = new byte[output.Length - outStart];
        output.Read(processedData, 0, processedData.Length);
      }
    }
    output.Close();
    return true;
  }

  /// <summary>
  /// Reverses CompressEncrypt for processedLength bytes of the input from its current position; the output
  /// gets unprocessedLength bytes at most. processedData gets them too when returnProcessedData is set.
  /// </summary>
  public bool DecompressDecrypt(Stream input, Stream output, bool compressed, bool encrypted, bool returnProcessedData, out byte[] processedData, long unprocessedLength, long processedLength, out byte[] inHash, out byte[] outHash, bool calcInHash, bool calcOutHash)
  {
    processedData = null;
    inHash = null;
    outHash = null;
    long inStart = input.Position;
    long outStart = output.Position;
    Stream source = new SubStream(input, processedLength);
    if (encrypted)
      source = new CryptoStream(source, createAes().CreateDecryptor(), CryptoStreamMode.Read);
    if (compressed)
      source = new DeflateStream(source, CompressionMode.Decompress);
    using (source)
    {
      byte[] buffer = new byte[65536];
      int read;
      while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
      {
        if (m_Aborted)
          return false;
        output.Write(buffer, 0, read);
      }
    }
    output.Flush();
    if (calcInHash)
    {
      input.Seek(inStart, SeekOrigin.Begin);
      ElvaTor.SecurityUtils.CalcChecksum(input, out inHash, processedLength);
    }
    if (calcOutHash || returnProcessedData)
    {
      output.Seek(outStart, SeekOrigin.Begin);
      if (calcOutHash)
        ElvaTor.SecurityUtils.CalcChecksum(output, out outHash, output.Length - outStart);
      if (returnProcessedData)
      {
        output.Seek(outStart, SeekOrigin.Begin);
        processedData = new byte[output.Length - outStart];
        output.Read(processedData, 0, processedData.Length);
      }
    }
    return true;
  }

  /// <summary>
  /// Restores the data of a backup file to destFile with the given times, creating its folder when asked;
  /// fileRecord is the record stored in the backup file. The folder record's times go to destFile's folder.
  /// </summary>
  public bool CopyDecompressDecrypt(string srcFile, string destFile, bool compressed, bool encrypted, long creationTime, long lastWriteTime, ZalvoRix.FolderRecord folderRecord, bool createFolders, out ZalvoRix.FileRecord fileRecord, out byte[] inHash, out byte[] outHash, bool calcInHash, bool calcOutHash)
  {
    BkupFileHeader.FileHeader fileHeader;
    byte[] processedData;
    string destFolder = Path.GetDirectoryName(destFile);
    if (createFolders && !string.IsNullOrEmpty(destFolder) && !Directory.Exists(destFolder))
      Directory.CreateDirectory(destFolder);
    using (FileStream inFile = File.Open(srcFile, FileMode.Open, FileAccess.Read, FileShare.Read))
    {
      if (!BkupFileHeader.InputFileHeader(inFile, out fileRecord, this, out fileHeader))
        throw new ElvaTor.ZalmeliaException("Backup file header invalid: " + srcFile);
      inFile.Seek(fileHeader.OffsetToData, SeekOrigin.Begin);
      if (File.Exists(destFile))
        File.SetAttributes(destFile, FileAttributes.Normal);
      using (FileStream outFile = File.Open(destFile, FileMode.Create, FileAccess.ReadWrite))
      {
        if (!DecompressDecrypt(inFile, outFile, compressed, encrypted, false, out processedData, fileHeader.LengthOfUnprocessedData, fileHeader.LengthOfProcessedData, out inHash, out outHash, calcInHash, calcOutHash))
          return false;
      }
    }
    if (creationTime != 0)
      File.SetCreationTimeUtc(destFile, new DateTime(creationTime, DateTimeKind.Utc));
    if (lastWriteTime != 0)
      File.SetLastWriteTimeUtc(destFile, new DateTime(lastWriteTime, DateTimeKind.Utc));
    if (folderRecord != null && !string.IsNullOrEmpty(destFolder))
    {
      if (folderRecord.CreationTime != 0)
        Directory.SetCreationTimeUtc(destFolder, new DateTime(folderRecord.CreationTime, DateTimeKind.Utc));
      if (folderRecord.LastWriteTime != 0)
        Directory.SetLastWriteTimeUtc(destFolder, new DateTime(folderRecord.LastWriteTime, DateTimeKind.Utc));
    }
    return true;
  }

  private Rijndael createAes()
  {
    Rijndael aes = Rijndael.Create();
    aes.Key = m_SecretData.Key;
    aes.IV = m_SecretData.InitialVector;
    return aes;
  }

  /// <summary>
  /// Closes each stream of the chain above the output, flushing the final blocks into it.
  /// </summary>
  private static void closeChain(Stream sink, Stream output)
  {
    if (sink == output)
      return;
    DeflateStream deflate = sink as DeflateStream;
    Stream below = deflate != null ? deflate.BaseStream : null;
    sink.Close();
    if (below != null && below != output)
      below.Close();
  }

  /// <summary>
  /// Reads at most a given number of bytes of another stream, leaving it open.
  /// </summary>
  private sealed class SubStream : Stream
  {
    private readonly Stream m_Inner;
    private long m_Left;

    public SubStream(Stream inner, long length)
    {
      m_Inner = inner;
      m_Left = length;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int read = m_Inner.Read(buffer, offset, (int)Math.Min(count, m_Left));
      m_Left -= read;
      return read;
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return false; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
    public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
  }
}
}
