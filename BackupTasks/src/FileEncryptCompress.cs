/*
 * Copies a source file into a backup file made of a pre-header, then the compressed and/or
 * encrypted data, then a file record. The pre-header goes out first as a placeholder and is
 * rewritten at the end once the offsets and lengths are known. Optional checksums of the original
 * and the processed data are cut down to the record's hash size and stored in the file record.
 * Abort sets a flag that the checksum routines poll through AbortRequested.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace BackupTasks
{
public partial class FileEncryptCompress
{
  /// <summary>
  /// Passed as an AbortDelegate to the checksum calls, so hashing a large file can stop once Abort
  /// has been called.
  /// </summary>
  public bool AbortRequested()
  {
    return m_Aborted;
  }
  
  /// <summary>
  /// Null secrets are rejected here, so m_SecretData is never null after construction.
  /// </summary>
  public FileEncryptCompress(ElvaTor.ZalmeliaSecrets secretData)
  {
    if (secretData == null)
      throw (new ArgumentNullException("secretData"));
    m_SecretData = secretData;
  }

  /// <summary>
  /// Returns false only when CompressEncrypt fails, and then sets compressedDataSize to 0. Every
  /// other failure throws ZalmeliaException.
  /// </summary>
  public bool CopyCompressEncrypt(string srcFile, string destFile, bool compressRequired, bool encryptRequired, ZalvoRix.FileRecord fileRecord, out byte[] inHash, out byte[] outHash, long lengthOfData, bool calcOriginalFileHash, bool calcBkupFileHash, out long compressedDataSize)
  {
    System.IO.FileStream inFile = null;
    System.IO.FileStream outFile = null;
    byte[] iv = null;
    
    if (srcFile == null)
      throw (new ArgumentNullException("srcFile"));
    if (destFile == null)
      throw (new ArgumentNullException("destFile"));
    if (fileRecord == null)
      throw (new ArgumentNullException("fileRecord"));

    try
    {
      inFile = System.IO.File.Open(srcFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      outFile = System.IO.File.Open(destFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
      BkupFileHeader.FileHeader fileHeader = new BkupFileHeader.FileHeader();
      // Reserves room for the header, so the processed data starts right after it.
      BkupFileHeader.OutputFilePreHeader(outFile, fileHeader);
      
      if (!CompressEncrypt(inFile, outFile, compressRequired, encryptRequired, false, out iv, out inHash, out outHash, false, false))
      {
        compressedDataSize = 0;
        return false;
      }

      if (calcOriginalFileHash)
      {
        // Rewinds because CompressEncrypt has already read the stream. The squashed hash replaces
        // inHash, so the caller sees the stored value.
        inFile.Seek(0, System.IO.SeekOrigin.Begin);
        if (!ElvaTor.SecurityUtils.CalcChecksumFast(inFile, out inHash, inFile.Length, new ElvaTor.SecurityUtils.AbortDelegate(AbortRequested)))
          throw (new ElvaTor.ZalmeliaException("Failed to calculate backup file checksum"));
        byte[] squashedHash = ElvaTor.SecurityUtils.SquashBytes(inHash, (int)ZalvoRix.FileRecord.MaxBkupFileHashSize);
        fileRecord.OriginalFileHash = squashedHash;
        inHash = squashedHash;
        inFile.Seek(0, System.IO.SeekOrigin.Begin);      
      }
      
      //Reopen destFile in read/write mode so will be happy to update it
      outFile = System.IO.File.Open(destFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);

      //Get the size of the data we've written so far, store it into the header
      //while we're here, post header calc. values that we currently know
      fileHeader.OffsetToData = fileHeader.LengthOfHeader;
      // The file still ends where the data ends. For example, with a 64-byte header and a
      // 1064-byte file, the record goes at 1064 and the processed length is 1000.
      fileHeader.OffsetToFileRecord = outFile.Length;
      fileHeader.LengthOfUnprocessedData = lengthOfData;
      fileHeader.LengthOfProcessedData = fileHeader.OffsetToFileRecord - fileHeader.OffsetToData;
      if (calcBkupFileHash)
      {
        // Hashes only the processed data region, leaving out the header.
        outFile.Seek(fileHeader.OffsetToData, System.IO.SeekOrigin.Begin);
        if (!ElvaTor.SecurityUtils.CalcChecksumFast(outFile, out outHash, fileHeader.LengthOfProcessedData, new ElvaTor.SecurityUtils.AbortDelegate(AbortRequested)))
          throw (new ElvaTor.ZalmeliaException("Failed to calculate backup file checksum"));
        byte[] squashedHash = ElvaTor.SecurityUtils.SquashBytes(outHash, (int)ZalvoRix.FileRecord.MaxBkupFileHashSize);
        outHash = squashedHash;
        fileRecord.BkupFileHash = squashedHash;
      }
      //Seek to the end of the file where the fileRecord will be written
      outFile.Seek(0, System.IO.SeekOrigin.End);

      UInt16 unencryptedFileRecordLength;
      UInt16 encryptedFileRecordLength;

      if (!BkupFileHeader.OutputFileRecord(outFile, fileRecord, this, out unencryptedFileRecordLength, out encryptedFileRecordLength))
        throw (new ElvaTor.ZalmeliaException("Failed to write file record header"));
      // The record lengths are saved in the header so a reader can find and size the record.
      fileHeader.LengthOfUnprocessedFileRecord = unencryptedFileRecordLength;
      fileHeader.LengthOfProcessedFileRecord = encryptedFileRecordLength;

      // Overwrites the placeholder pre-header at position 0 with the completed values.
      outFile.Seek(0, System.IO.SeekOrigin.Begin);
      if (!BkupFileHeader.OutputFilePreHeader(outFile, fileHeader))
        throw (new ElvaTor.ZalmeliaException("Failed to write pre header"));
      
      compressedDataSize = fileHeader.LengthOfProcessedData;
    }
    finally
    {
      // Closes both streams whether the method returns true, returns false or throws.
      if (inFile != null)
      {
        inFile.Close();
        inFile.Dispose();
      }
      if (outFile != null)
      {
        outFile.Close();
        outFile.Dispose();
      }
    }
    return true;
  }

  public void Abort()
  {
    // Only sets the flag. It takes effect the next time AbortRequested is polled.
    m_Aborted = true;
  }
  private ElvaTor.ZalmeliaSecrets m_SecretData;
  private bool m_Aborted;
}
  }
