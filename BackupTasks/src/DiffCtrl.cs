using System;
using System.IO;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using ZalvoRix;
using ElvaTor;
using LanleVik;


namespace BackupTasks
{
    /// <summary>
    /// Converts full backup versions into reverse diffs against a newer version and restores
    /// versions by replaying diff chains. The diff and restore temp paths are fixed per service, so
    /// two conversions or two restores must not run at once or they overwrite each other's
    /// diff.cku.
    /// </summary>
    public partial class DiffCtrl
    {
        public delegate void ElevateDelegate(bool adminRequired);

        private ZalvoRix.BackupIndex m_BkupIndex;
        private ElvaTor.Redirector m_Redirector;
        private FileEncryptCompress m_FileEncryptCompress;
        private ElvaTor.Vss m_Vss;
        private LanleVik.IDiff m_Diff;
        private ElevateDelegate m_SignalElevate;
        private bool m_Aborted = false;
        private SecurityIdentifier m_ServiceUser;

        /// <summary>
        /// Captures the current process identity's SID once so that diff files can later be granted
        /// to this account. The identity handle is disposed at once because only the SID is kept.
        /// </summary>
        public DiffCtrl(BackupIndex backupIndex, Redirector redirector, Vss vss, IDiff diff, FileEncryptCompress fileEncryptCompress, ElevateDelegate signalElevate)
        {
            m_BkupIndex = backupIndex;
            m_Redirector = redirector;
            m_Vss = vss;
            m_Diff = diff;
            m_FileEncryptCompress = fileEncryptCompress;
            m_SignalElevate = signalElevate;
            using (WindowsIdentity serviceIdentity = WindowsIdentity.GetCurrent())
            {
                // Mono has no SIDs (User throws there); the diff file then keeps its default access.
                try { m_ServiceUser = serviceIdentity.User; } catch (NotImplementedException) { m_ServiceUser = null; }
            }
        }

        //
        // The way this function works is that the full backup version is regenerated as a diff
        // in terms of the next version file (or srcFileIfDifferent).
        // It saves this newly converted version to a temp file.
        // The client then calls FinaliseDiffConversion() to pick up the temp file and rename it to the full file
        // and adds the index record indicating that its now available.
        //
        // The problem with diffs generation for backups that encompass the current version of the file (already resolved)
        // is that they may later be required to restore, and if the source file has been deleted they cannot be diffed
        // during restore. 
        //
        // The last parameter indicates whether the client wants the conversion to be finalised, typically only last version/full file
        // conversions want the finalise functionality to finish the converison. Without finalise it just returns the filename
        // of the temporary converted file for the clients purposes.
        //
        public string ConvertToDiffFile(FileRecord recordToConvert, 
            FileRecord newVersionFileRecord, bool compressRequired, bool encryptRequired, 
            string srcFileIfDifferent,
            bool finalise)
        {

            // Working folder shared by every conversion. Both diff.cku and full.cku live here, and
            // the full plaintext copy is deleted before the checks run.
            string tempDiffFile = Path.GetTempPath() + "ZalmeliaBkup";
            string deltaFile = Path.Combine(tempDiffFile, "diff.cku");
            string tempBackupFilename = null;
            string srcFilename = null;
            string tempFilename = null;
            string tempUnencryptedUncompressedFile = null;
            long fileSize;
            FileInfo srcFileInfo = null;
            FileInfo tempBackupFileInfo = null;
            bool encrypted;
            bool compressed;
            bool successful;
            long dummySize;
            FileRecord fileRecord = null;
            byte[] encryptionHashAndKey;
            byte[] envelopeEncryptionHashAndKey = null;
            encryptionHashAndKey = null;
            fileRecord = null;
            envelopeEncryptionHashAndKey = null;
            srcFileInfo = null;
            tempBackupFileInfo = null;            

            try
            {
                // Conversion needs the working folder to exist before the decrypt writes full.cku
                // into it.
                if (!Directory.Exists(tempDiffFile))
                {
                    Directory.CreateDirectory(tempDiffFile);
                }

                //if this version is already a diff or it's temporarily flagged as unavailable
                //we skip any treatment of it.
                if ((recordToConvert.BkupAttributes & FileRecord.BkupAttributeDifference) != 0)
                {
                    return null;
                }

                if ((recordToConvert.BkupAttributes & FileRecord.BkupAttributeUnavailable) != 0)
                {
                    return null;
                }

                //first ensure we are clear of the delta and full file temporary working files the first time
                if (File.Exists(deltaFile))
                {
                    signalElevate(true);
                    try
                    {
                        File.Delete(deltaFile);
                    }
                    finally
                    {
                        //deactivate admin privs!!!!
                        signalElevate(false);
                    }
                }


                tempBackupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, recordToConvert);

                // if we have passed in a new source file then use that and get its length for the diff
                // otherwise the redirector will handle the appropriate file path 
                srcFilename = newVersionFileRecord.SrcFilePath + newVersionFileRecord.SrcFilename;
                // The newer version's original path is mapped through the redirector first. An
                // explicit srcFileIfDifferent always wins over it, for example a temp copy made by
                // the retry wrapper.
                srcFilename = m_Redirector.MapDriveOnly(srcFilename, true);
                if (srcFileIfDifferent != null)
                {
                    srcFilename = srcFileIfDifferent;
                }

                encrypted = ((recordToConvert.BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                compressed = ((recordToConvert.BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);

                //first decompress decrypt the full backup version into a plaintext file

                tempUnencryptedUncompressedFile = Path.Combine(tempDiffFile, "full.cku");
                // Writes the old full version as plaintext. The diff is then computed from the
                // newer source file to this plaintext, so patching the newer file with it rebuilds
                // the old version.
                m_FileEncryptCompress.CopyDecompressDecrypt(tempBackupFilename, tempUnencryptedUncompressedFile,
                        compressed, encrypted,
                        recordToConvert.CreationTime, recordToConvert.LastWriteTime,
                        null,
                        true, out fileRecord, out encryptionHashAndKey,
                        out envelopeEncryptionHashAndKey, false, false);


                // create the delta!
                signalElevate(true);
                try
                {
                    // Runs elevated because the source file may only be readable with admin
                    // rights. Elevation is switched off in the nested finally whether or not the
                    // diff succeeds.
                    m_Diff.Diff(srcFilename, tempUnencryptedUncompressedFile, deltaFile);
                }
                finally
                {
                    try
                    {
                        // Ensure that the service user has access to the diff file.
                        // This facilitates both backup and restore in the context of the service,
                        // by its service account, since admin rights aren't required for these ops.
                        // Also we no longer need to call AddAccessRule per directory that's accessed.
                        // Summary: System.UnauthorizedAccessException: Access to the path <path> is denied.
                        if (File.Exists(deltaFile))
                        {
                            try
                            {
                                setFileSecurityToEveryone(deltaFile);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    finally
                    {
                        //deactivate admin privs!!!!
                        signalElevate(false);
                    }
                }

                // The plaintext copy of the old version is removed as soon as the diff exists.
                // This keeps decrypted backup data on disk as briefly as possible.
                if (tempUnencryptedUncompressedFile != null && File.Exists(tempUnencryptedUncompressedFile))
                {
                    File.Delete(tempUnencryptedUncompressedFile);
                    tempUnencryptedUncompressedFile = null;
                }

                //now check that the file can actually be patched ! (as per new xdelta 3 bug)


                CheckPatchedVersion(srcFilename, deltaFile, recordToConvert.OriginalFileHash, recordToConvert.OriginalFileSize);


                // Attribute flags are changed only on the in-memory record here. The index is
                // updated only by FinaliseDiffConversion.
                recordToConvert.BkupAttributes = recordToConvert.BkupAttributes | FileRecord.BkupAttributeDifference;
                //do a new compress pass if selected options have changed       
                if (compressRequired)
                {
                    recordToConvert.BkupAttributes = recordToConvert.BkupAttributes | FileRecord.BkupAttributeCompressed;
                }
                else
                {
                    recordToConvert.BkupAttributes = recordToConvert.BkupAttributes & ~FileRecord.BkupAttributeCompressed;
                }

                if (encryptRequired)
                {
                    recordToConvert.BkupAttributes = recordToConvert.BkupAttributes | FileRecord.BkupAttributeEncrypted;
                }
                else
                {
                    recordToConvert.BkupAttributes = recordToConvert.BkupAttributes & ~FileRecord.BkupAttributeEncrypted;
                }

                srcFileInfo = new FileInfo(deltaFile);

                //now generate the final patch file
                tempFilename = tempBackupFilename + ".tmp";

                successful = m_FileEncryptCompress.CopyCompressEncrypt(deltaFile,
                                    tempFilename,
                                    compressRequired,
                                    encryptRequired,
                                    recordToConvert,
                                    out encryptionHashAndKey,
                                    out envelopeEncryptionHashAndKey,
                                    srcFileInfo.Length,
                                    false,
                                    true,
                                    out fileSize);

                // This value only sets a slack margin. Compression is abandoned when the output is
                // over 8192 bytes and also more than 8192 bytes larger than the raw diff. For
                // example, a 10000-byte diff that compresses to 19000 bytes is redone
                // uncompressed, while one that compresses to 18000 bytes is kept.
                dummySize = 4096;
                if (!successful || (compressRequired && fileSize > 2 * dummySize && fileSize > srcFileInfo.Length + 2 * dummySize))
                {
                    //the file system is full or had some other problem doing compress, or the file size has overshot the
                    //src file size so redo it with no compression
                    recordToConvert.BkupAttributes = recordToConvert.BkupAttributes & ~FileRecord.BkupAttributeCompressed;

                    // The second pass writes to the same tempFilename and overwrites it. The
                    // compressed flag is cleared first because the record is also passed in and is
                    // presumably written into the header.
                    successful = m_FileEncryptCompress.CopyCompressEncrypt(deltaFile,
                                        tempFilename,
                                        false,
                                        encryptRequired,
                                        recordToConvert,
                                        out encryptionHashAndKey,
                                        out envelopeEncryptionHashAndKey,
                                        srcFileInfo.Length,
                                        false,
                                        true,
                                        out fileSize);
                    if (!successful)
                    {
                        throw new ZalmeliaException("Failed to write converted diff file");
                    }
                }

                tempBackupFileInfo = new FileInfo(tempFilename);
                // After conversion the stored file is the diff itself, so both size fields now
                // hold the diff's size.
                recordToConvert.BackupFileSize = tempBackupFileInfo.Length;
                recordToConvert.FullBackupFileSize = recordToConvert.BackupFileSize;

                //update patch file header
                BkupFileHeader.UpdateFileRecord(tempFilename, recordToConvert, m_FileEncryptCompress);

                // With finalise set, the temp file is renamed over the full backup and its name is
                // cleared so the finally block does not delete it. Callers then receive null.
                if (finalise)
                {
                    //final step is to overwrite the original full backup version
                    FinaliseDiffConversion(recordToConvert, tempFilename, null, null);
                    tempFilename = null;
                    return null;
                }

                // Without finalise, the caller owns this temp file and must later pass it to
                // FinaliseDiffConversion or delete it.
                return tempFilename;

            }
            catch (Exception ex)
            {
                //if an exception occurred and the converted file is still lying around then blow it away
                if (tempFilename != null && File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
                throw;
            }
            finally
            {
                if (tempUnencryptedUncompressedFile != null && File.Exists(tempUnencryptedUncompressedFile))
                {
                    File.Delete(tempUnencryptedUncompressedFile);
                }

                //to be safe we also erase tempfilename here if the finalise flag was set
                if (finalise && tempFilename != null && File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }

                // to ensure security erase temp diff file
                signalElevate(true);
                try
                {
                    if (File.Exists(deltaFile))
                    {
                        File.Delete(deltaFile);
                    }
                }
                finally
                {
                    //deactivate admin privs!!!!
                    signalElevate(false);
                }


            }

        }

        //if the diffed version has been confirmed successful (patch file correctly restores based on new source file)
        //then the caller can clear the bkup unavailable flag and rename the temp diffed file
        public bool FinaliseDiffConversion(FileRecord recordToReplace, string tempBackupFilename,
                        List<Int64> folderCreationTimes, List<Int64> folderLastWriteTimes)
        {
            string origBackupFilename;

            // The temp file is renamed into the original backup's slot. The original must
            // therefore be deleted first, because MoveTo fails if the target exists.
            origBackupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, recordToReplace);

            //firstly add new record with availability flag marked unavailable (while performing conversion)
            recordToReplace.BkupAttributes |= (uint)FileRecord.BkupAttributeUnavailable;
            // The index is written with the unavailable flag set before the full backup is
            // deleted. If the process dies between the delete and the move, the index never claims
            // a usable version that is missing. ConvertToDiffFile skips records with this flag.
            m_BkupIndex.AddBackupFileRecord(recordToReplace, true, folderCreationTimes, folderLastWriteTimes);

            File.Delete(origBackupFilename);

            // More efficient to directly move the patched file, rather than the original (minus finalise flag, this rename is the only hdd movement)
            // Same disk, so quite performant
            FileInfo tmpfileInfo = new FileInfo(tempBackupFilename);
            tmpfileInfo.MoveTo(origBackupFilename);

            //we may want to disable the BkupAttributeUnavailable flag now that the current version is finalised
            recordToReplace.BkupAttributes &= ~(uint)FileRecord.BkupAttributeUnavailable;

            // As above
            m_BkupIndex.AddBackupFileRecord(recordToReplace, true, folderCreationTimes, folderLastWriteTimes);

            return true;
        }

        //Assume destFile is ready for deletion (if exists) and that destFile directory exists!
        //Also that fileRecord is uncompressed/unencrypted if necessary (therefore may be temp file)
        public String RestoreFileFromDiffs(string destFile, ZalvoRix.FileRecord fileRecord, uint version, String nextVersionFilename)
        {
            //the tmpDiffFile will be applied to the attached src file to produce the final target file for replacement 
            string srcFilename;
            string tempDiffFile = Path.GetTempPath() + "ZalmeliaRestore";
            string deltaFile = Path.Combine(tempDiffFile, "diff.cku");
            byte[] encryptionHashAndKey = null;
            byte[] envelopeEncryptionHashAndKey;
            envelopeEncryptionHashAndKey = null;
            String backupFilename = null;
            bool encrypted, compressed, diff;
            FileRecord restoredFileRecord = null;
            if (!Directory.Exists(tempDiffFile))
            {
                Directory.CreateDirectory(tempDiffFile);
            }

            if (destFile != null)
            {
                // getting an omission exception from xdelta....
                String destPath = Path.GetDirectoryName(destFile);
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
            }

            //we want to patch another v2 file or the version we want to restore depending on if we have 
            //an existing destination file.
            //Use temporary file if destFile is null.
            try
            {
                // Any existing target is removed so that the decrypt or patch starts from an empty
                // file.
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                encrypted = ((fileRecord.BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                compressed = ((fileRecord.BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);
                diff = ((fileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0);

                if (!diff)
                {
                    // A full version needs no patching, so it is decrypted straight into the
                    // destination.
                    srcFilename = destFile;
                }
                else
                {
                    srcFilename = deltaFile;
                }

                backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, srcFilename,
                                                    compressed, encrypted,
                                                    fileRecord.CreationTime, fileRecord.LastWriteTime,
                                                    null,
                                                    false, out restoredFileRecord, out encryptionHashAndKey,
                                                    out envelopeEncryptionHashAndKey, false, false);

                if (diff)
                {
                    // Note, just for reverse restore optimisation
                    m_Diff.ForceOverwrite = true;
                    m_Diff.Patch(nextVersionFilename, destFile, deltaFile);
                }

                // The stored times are UTC ticks. They are reapplied last because writing the file
                // changes them.
                DateTime creationTime = new DateTime(fileRecord.CreationTime, DateTimeKind.Utc);
                File.SetCreationTimeUtc(destFile, creationTime);

                DateTime lastWriteTime = new DateTime(fileRecord.LastWriteTime, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(destFile, lastWriteTime);

                return destFile;

            }
            catch (Exception ex)
            {
                //if an exception occurred and the converted file is still lying around then blow it away
                if (destFile != null && File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                throw;
            }
            finally
            {
                //to be safe we also erase the temporary diff file here
                if (File.Exists(deltaFile))
                {
                    File.Delete(deltaFile);
                }

            }

        }

        /// <summary>
        /// Restores a version by starting from the nearest full backup at or after it and applying
        /// reverse diffs back toward older versions. This assumes GetFileBackupVersions returns
        /// records in ascending version order and that the 99999 limit covers every version. The
        /// start point is searched from fileRecord.Version, but the loop stops at the version
        /// argument.
        /// </summary>
        public String RestoreFileFromDiffs(string destFile, ZalvoRix.FileRecord fileRecord, uint version)
        {
            List<FileRecord> allBackupRecVersions;
            string srcFilename, srcFilename2;
            string tmpDiffFile = Path.GetTempPath() + "ZalmeliaRestore";
            string tmpDiffFilename = Path.Combine(tmpDiffFile, "v1_b.cku");
            string deltaFile = Path.Combine(tmpDiffFile, "diff.cku");
            int i;
            bool encrypted;
            bool compressed;
            string backupFilename = null;
            FileRecord restoredFileRecord = null;
            byte[] encryptionHashAndKey = null;
            byte[] envelopeEncryptionHashAndKey = null;
            tmpDiffFilename = Path.Combine(tmpDiffFile, "v1_b.cku");
            deltaFile = Path.Combine(tmpDiffFile, "diff.cku");
            srcFilename = Path.Combine(tmpDiffFile, "v1_a.cku");
            srcFilename2 = null;
            if (!Directory.Exists(tmpDiffFile))
            {
                Directory.CreateDirectory(tmpDiffFile);
            }
            // getting an omission exception from xdelta....
            if (destFile != null)
            {
                // getting an omission exception from xdelta....
                String destPath = Path.GetDirectoryName(destFile);
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
            }

            //we want to patch another v1_b file or the version we want to restore depending on if we have 
            //an existing destination file.
            //Use temporary file if destFile is null.

            try
            {
                //first find the source version to bootstrap
                allBackupRecVersions = m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, 99999);
                // If no full version is found at or after fileRecord.Version, this stays 0 and
                // index 0 is used as the start.
                int foundFileRecAtLoc = 0;
                int indexCount = 0;
                for (i = 0; i < allBackupRecVersions.Count; i++)
                {
                    if (allBackupRecVersions[i].Version >= fileRecord.Version)
                    {
                        indexCount++;
                        if ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeDifference) == 0)
                        {
                            foundFileRecAtLoc = i;
                            break;
                        }
                    }
                }


                if (destFile != null)
                {
                    // Every patch swaps the source and temp names, so which of the two ends up
                    // holding the result depends on how many steps there are. The parity of
                    // indexCount picks which name becomes destFile, so that the last write should
                    // land on it and the final copy is skipped. For example, with 3 records from
                    // the version to the full one, the start file is destFile.
                    if (indexCount % 2 == 1)
                    {
                        srcFilename = destFile;
                    }
                    else
                    {
                        tmpDiffFilename = destFile;
                    }
                }

                //first ensure that the delta, tmp diff and srcfiles are not lying around from previous restores
                if (File.Exists(srcFilename))
                {
                    File.Delete(srcFilename);
                }

                if (File.Exists(tmpDiffFilename))
                {
                    File.Delete(tmpDiffFilename);
                }

                if (File.Exists(deltaFile))
                {
                    File.Delete(deltaFile);
                }

                //decrypt and/or uncompress this record first into the src file
                backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, allBackupRecVersions[foundFileRecAtLoc]);
                encrypted = ((allBackupRecVersions[foundFileRecAtLoc].BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                compressed = ((allBackupRecVersions[foundFileRecAtLoc].BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);
                m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, srcFilename, compressed, encrypted,
                                                    allBackupRecVersions[foundFileRecAtLoc].CreationTime, allBackupRecVersions[foundFileRecAtLoc].LastWriteTime,
                                                    null,
                                                    true, out restoredFileRecord, out encryptionHashAndKey,
                                out envelopeEncryptionHashAndKey, false, false);

                
                // then iterate backwards through diffs down to the requested version
                for (i = foundFileRecAtLoc - 1; i >= 0 && allBackupRecVersions[i].Version >= version; i--)
                {
                    encrypted = ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                    compressed = ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);
                    //decrypt then patch
                    backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, allBackupRecVersions[i]);
                    m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, deltaFile,
                                                        compressed, encrypted,
                                                        allBackupRecVersions[i].CreationTime, allBackupRecVersions[i].LastWriteTime,
                                                        null,
                                                        false, out restoredFileRecord, out encryptionHashAndKey,
                                 out envelopeEncryptionHashAndKey, false, false);

                    m_Diff.ForceOverwrite = true;
                    m_Diff.Patch(srcFilename, tmpDiffFilename, deltaFile);

                    //alternate src and tmp patch files
                    srcFilename2 = srcFilename;
                    srcFilename = tmpDiffFilename;
                    tmpDiffFilename = srcFilename2;
                    if (File.Exists(deltaFile))
                    {
                        File.Delete(deltaFile);
                    }
                }

                //finally copy or patch to the file destination
                if (destFile != null && String.Compare(destFile, srcFilename) != 0)
                {
                    // patching didn't end on destFile
                    File.Copy(srcFilename, destFile, true);
                    tmpDiffFilename = srcFilename;
                    srcFilename = destFile;
                }

                DateTime creationTime = new DateTime(fileRecord.CreationTime, DateTimeKind.Utc);
                // With a null destFile, the result stays in the ZalmeliaRestore folder and its
                // path is returned. The caller must then copy it before the next restore reuses
                // that name.
                File.SetCreationTimeUtc(srcFilename, creationTime);

                DateTime lastWriteTime = new DateTime(fileRecord.LastWriteTime, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(srcFilename, lastWriteTime);
                return srcFilename;
            }
            catch (Exception ex)
            {
                //if an exception occurred and the converted file is still lying around then blow it away
                if (destFile != null && File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                throw;
            }
            finally
            {
                //to be safe we also erase the temporary files here
                if (File.Exists(tmpDiffFilename))
                {
                    File.Delete(tmpDiffFilename);
                }
                if (File.Exists(deltaFile))
                {
                    File.Delete(deltaFile);
                }
            }

        }

        // Forward it a given version '[##v#.####]'

        public String RestoreFileFromReverseDiffs(string destFile, ZalvoRix.FileRecord fileRecord, uint version)
        {
            List<FileRecord> allBackupRecVersions;
            string srcFilename, srcFilename2;
            string tmpDiffFile = Path.GetTempPath() + "ZalmeliaRestore";
            string tmpDiffFilename = Path.Combine(tmpDiffFile, "v1_b.cku");
            string deltaFile = Path.Combine(tmpDiffFile, "diff.cku");
            int i;
            bool encrypted;
            bool compressed;
            string backupFilename = null;
            FileRecord restoredFileRecord = null;
            byte[] encryptionHashAndKey = null;
            byte[] envelopeEncryptionHashAndKey = null;
            tmpDiffFilename = Path.Combine(tmpDiffFile, "v1_b.cku");
            deltaFile = Path.Combine(tmpDiffFile, "diff.cku");
            srcFilename = Path.Combine(tmpDiffFile, "v1_a.cku");
            srcFilename2 = null;
            if (!Directory.Exists(tmpDiffFile))
            {
                Directory.CreateDirectory(tmpDiffFile);
            }

            // getting an omission exception from xdelta....
            if (destFile != null)
            {
                // getting an omission exception from xdelta....
                String destPath = Path.GetDirectoryName(destFile);
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
            }

            //we want to patch another v1_b file or the version we want to restore depending on if we have 
            //an existing destination file.
            //Use temporary file if destFile is null.

            try
            {
                //Note: Not expecting the file to be filtered for versions, so consider all records form version.
                allBackupRecVersions = m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, 99999);
                // Only records below the requested version move the start point. Each newer full
                // version resets the count of steps after it. The loop stops at the first record
                // equal to the version. If no record at or below it exists, this stays -1 and the
                // indexing below throws.
                int foundFileRecAtLoc = -1;
                int indexCount = 1;
                for (i = 0; i < allBackupRecVersions.Count; i++)
                {
                    if (allBackupRecVersions[i].Version < version)
                    {
                        if ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeDifference) == 0)
                        {
                            foundFileRecAtLoc = i;
                            // reset
                            indexCount = 1;
                        }
                        else
                        {
                            indexCount++;
                        }
                    }
                    else if (allBackupRecVersions[i].Version == version)
                    {
                        if (foundFileRecAtLoc == -1)
                        {
                            foundFileRecAtLoc = i;
                            indexCount = 1;
                        }
                        else
                        {
                            indexCount++;
                        }
                        break;
                    }
                }


                if (destFile != null)
                {
                    // Same parity choice as the other restore: with an odd count the start file is
                    // destFile, so the chain is expected to end on it.
                    if (indexCount % 2 == 1)
                    {
                        srcFilename = destFile;
                    }
                    else
                    {
                        tmpDiffFilename = destFile;
                    }
                }

                //first ensure that the delta, tmp diff and srcfiles are not lying around from previous restores
                if (File.Exists(srcFilename))
                {
                    File.Delete(srcFilename);
                }

                if (File.Exists(tmpDiffFilename))
                {
                    File.Delete(tmpDiffFilename);
                }

                if (File.Exists(deltaFile))
                {
                    File.Delete(deltaFile);
                }

                backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, allBackupRecVersions[foundFileRecAtLoc]);
                compressed = ((allBackupRecVersions[foundFileRecAtLoc].BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);
                encrypted = ((allBackupRecVersions[foundFileRecAtLoc].BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, srcFilename, compressed, encrypted,
                                                    allBackupRecVersions[foundFileRecAtLoc].CreationTime, allBackupRecVersions[foundFileRecAtLoc].LastWriteTime,
                                                    null,
                                                    true, out restoredFileRecord, out encryptionHashAndKey,
                                 out envelopeEncryptionHashAndKey, false, false);



                // then iterate forwards through diffs up to the requested version
                for (i = foundFileRecAtLoc + 1; i < allBackupRecVersions.Count && allBackupRecVersions[i].Version <= version; i++)
                {
                    // could it be a full version? Rare in reverse restore...
                    encrypted = ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0);
                    compressed = ((allBackupRecVersions[i].BkupAttributes & FileRecord.BkupAttributeCompressed) != 0);
                    //decrypt then patch
                    backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, allBackupRecVersions[i]);

                    m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, deltaFile,
                                                        compressed, encrypted,
                                                        allBackupRecVersions[i].CreationTime, allBackupRecVersions[i].LastWriteTime,
                                                        null,
                                                        false, out restoredFileRecord, out encryptionHashAndKey,
                                 out envelopeEncryptionHashAndKey, false, false);

                    m_Diff.ForceOverwrite = true;
                    m_Diff.Patch(srcFilename, tmpDiffFilename, deltaFile);

                    //alternate src and tmp patch files
                    srcFilename2 = srcFilename;
                    srcFilename = tmpDiffFilename;
                    tmpDiffFilename = srcFilename2;
                    if (File.Exists(deltaFile))
                    {
                        File.Delete(deltaFile);
                    }
                }

                //finally copy or patch to the file destination
                if (destFile != null && String.Compare(destFile, srcFilename) != 0)
                {
                    // patching didn't end on destFile
                    File.Copy(srcFilename, destFile, true);
                    tmpDiffFilename = srcFilename;
                    srcFilename = destFile;
                }

                DateTime creationTime = new DateTime(fileRecord.CreationTime, DateTimeKind.Utc);
                File.SetCreationTimeUtc(srcFilename, creationTime);

                DateTime lastWriteTime = new DateTime(fileRecord.LastWriteTime, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(srcFilename, lastWriteTime);
                return srcFilename;
            }
            catch (Exception ex)
            {
                //if an exception occurred and the converted file is still lying around then blow it away
                if (destFile != null && File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                throw;
            }
            finally
            {
                //to be safe we also erase the temporary files here
                if (File.Exists(tmpDiffFilename))
                {
                    File.Delete(tmpDiffFilename);
                }
                if (File.Exists(deltaFile))
                {
                    File.Delete(deltaFile);
                }
            }

        }

        /// <summary>
        /// Runs the forward-diff restore and retries once through a temp target when the patch
        /// fails and the target name cannot be converted to the multibyte code page. Other Zalmelia
        /// errors are logged, and null is returned. Any other exception is logged and ends the
        /// loop.
        /// </summary>
        public String RestoreFileFromDiffsWithRetry(string destFile, ZalvoRix.FileRecord fileRecord, uint version)
        {
            bool allowTempFile = false;
            string tempTargetFile = null, targetFile;
            String restored = null;

            tempTargetFile = null;

            do
            {
                targetFile = destFile;
                if (allowTempFile && destFile != null)
                {
                    // GetTempFileName creates an empty file. The restore deletes it before
                    // writing, and finally removes the temp file after it has been copied to
                    // destFile.
                    tempTargetFile = Path.GetTempFileName();
                    targetFile = tempTargetFile;
                }

                try
                {

                    restored = RestoreFileFromDiffs(targetFile, fileRecord, version);
                    if (allowTempFile && destFile != null)
                    {
                        File.Copy(tempTargetFile, destFile, true);
                        allowTempFile = false;
                        restored = destFile;
                    }
                    return restored;
                }
                catch (ZalmeliaException cex)
                {
                    // Detection depends on the exact message text. If that wording changes, the
                    // retry silently stops happening.
                    if (cex.Message != null && cex.Message.Contains("xdelta Patch failed"))
                    {
                        // At most one retry: a failure on the temp-file attempt clears the flag
                        // and leaves the loop.
                        if (allowTempFile)
                        {
                            //second attempt failed - exit frome here.
                            allowTempFile = false;
                        }
                        else
                        {
                            //an xdelta3 xdelta 3.1.0.a encoding bug prevents diff patching to filenames with non ISO-Latin-1 characters...
                            byte[] ansiString = InteropHelper.ToMbcsByteArray(targetFile);

                            // Null is taken to mean the path has characters with no mapping, which
                            // is the only case that gets a retry. A patch failure on a path that
                            // maps fine is not retried and is not logged.
                            if (ansiString == null)
                            {
                                allowTempFile = true;
                            }
                        }
                    }
                    else
                    {
                        if (cex.Message != null)
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "RestoreFromDiffs failure" + cex.Message);
                        }
                        else
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "RestoreFromDiffs failure");
                        }
                    }
                }
                catch (Exception ex1)
                {
                    DiagHelper.LogMessage(DiagSeverity.Error, "Error diffing " + destFile + ":" + ex1.Message);
                    break;
                }
                finally
                {
                    if (tempTargetFile != null && File.Exists(tempTargetFile))
                    {
                        File.Delete(tempTargetFile);
                    }

                }
            } while (allowTempFile);

            return restored;
        }

        /// <summary>
        /// Same retry scheme as the forward restore, but only ZalmeliaException is caught. Any
        /// other exception reaches the caller after the temp file is deleted.
        /// </summary>
        public String RestoreFileFromReverseDiffsWithRetry(string destFile, ZalvoRix.FileRecord fileRecord, uint version)
        {
            bool allowTempFile = false;
            string tempTargetFile = null, targetFile;
            String restored = null;

            tempTargetFile = null;

            do
            {
                targetFile = destFile;
                if (allowTempFile && destFile != null)
                {
                    tempTargetFile = Path.GetTempFileName();
                    targetFile = tempTargetFile;
                }

                try
                {

                    restored = RestoreFileFromReverseDiffs(targetFile, fileRecord, version);
                    if (allowTempFile && destFile != null)
                    {
                        // The temp result is copied to the real destination, and destFile is
                        // returned instead of the temp path.
                        File.Copy(tempTargetFile, destFile, true);                        
                        allowTempFile = false;
                        restored = destFile;
                    }
                    return restored;
                }
                catch (ZalmeliaException cex)
                {
                    if (cex.Message != null && cex.Message.Contains("xdelta Patch failed"))
                    {
                        if (allowTempFile)
                        {
                            //second attempt failed - exit frome here.
                            allowTempFile = false;
                        }
                        else
                        {
                            //an xdelta3 xdelta 3.1.0.a encoding bug prevents diff patching to filenames with non ISO-Latin-1 characters...
                            byte[] ansiString = InteropHelper.ToMbcsByteArray(targetFile);

                            if (ansiString == null)
                            {
                                allowTempFile = true;
                            }
                        }
                    }
                    else
                    {
                        if (cex.Message != null)
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "RestoreFileFromReverseDiffsWithRetry failure" + cex.Message);
                        }
                        else
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "RestoreFileFromReverseDiffsWithRetry failure");
                        }
                    }
                }
                finally
                {
                    if (tempTargetFile != null && File.Exists(tempTargetFile))
                    {
                        File.Delete(tempTargetFile);
                    }

                }
            } while (allowTempFile);

            return restored;
        }


        //three things may go wrong -
        //  diff fails for posix issue - handled in diff
        //  can't patch with mismatched previous version
        //  source file unavailable - shouldn't be a problem.
        //- manage temporary files somewhat here; nothing is visibile after here.
        //
        //Use srcFileIfDifferent sparingly, as it will fail on a foreign src file..

        public String ConvertToDiffFileWithRetry(FileRecord recordToConvert,
            FileRecord newVersionFileRecord, bool compressRequired, bool encryptRequired,
            string srcFileIfDifferent,
            ref bool lastVersionConvertedOk,
            bool allowRetry)
        {
            string tempTargetFile = null, targetFile;
            String converted = null;
            bool allowTempFile = false;

            lastVersionConvertedOk = false;
            do
            {
                tempTargetFile = null;
                targetFile = srcFileIfDifferent;
                if (allowTempFile)
                {
                    tempTargetFile = Path.GetTempFileName();
                    // The retry copies srcFileIfDifferent itself, so a null value here would throw
                    // during the retry instead of falling back to the redirected path.
                    File.Copy(srcFileIfDifferent, tempTargetFile, true);
                    targetFile = tempTargetFile;
                }
                try
                {

                    converted = ConvertToDiffFile(recordToConvert, newVersionFileRecord,
                        compressRequired, encryptRequired, targetFile, false);
                    lastVersionConvertedOk = true;
                    allowTempFile = false;
                    return converted;
                }
                catch (ZalmeliaException cex)
                {
                    // Only messages containing this text qualify for the temp-file retry. Other
                    // Zalmelia failures are logged and end the loop.
                    if (cex.Message != null && cex.Message.Contains("xdelta Diff"))
                    {
                        if (allowTempFile)
                        {
                            //second attempt failed - exit frome here.
                            allowTempFile = false;
                        }
                        else
                        {
                            //an xdelta3 xdelta 3.1.0.a encoding bug prevents diff patching to filenames with non ISO-Latin-1 characters...
                            byte[] ansiString = InteropHelper.ToMbcsByteArray(targetFile);

                            if (ansiString == null)
                            {
                                if (allowRetry)
                                {
                                    allowTempFile = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (cex.Message != null)
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "ConvertToDiffFileWithRetry failure" + cex.Message);
                        }
                        else
                        {
                            DiagHelper.LogMessage(DiagSeverity.Error, "ConvertToDiffFileWithRetry failure");
                        }
                    }
                }
                finally
                {
                    if (tempTargetFile != null && File.Exists(tempTargetFile))
                    {
                        File.Delete(tempTargetFile);
                    }

                }
            } while (allowTempFile);

            return converted;
        }


        /// <summary>
        /// Proves that diffFile rebuilds the expected content by patching fileToPatch into a fresh
        /// temp file and comparing a hash squashed to MaxBkupFileHashSize bytes with expectedHash.
        /// It throws on any mismatch and never returns false.
        /// </summary>
        public bool CheckPatchedVersion(string fileToPatch, string diffFile, byte[] expectedHash, long fileSize)
        {
            string tempFilename;
            bool ok = false;
            byte[] hash = null, hashOf20Bytes;
            tempFilename = Path.GetTempFileName();
            // We need privs here to run xdelta3 to check the patched diff.
            
            // Note, we have a nested call to signalElevate(true), so need a nested call to signalElevate(false)!
            if (m_SignalElevate != null)
            {
                // This may raise elevation a second time inside a caller that has already raised
                // it, so it is paired with one lower in the finally. The delegate must therefore
                // count nested calls.
                m_SignalElevate(true);
            }
            try
            {
                m_Diff.Patch(fileToPatch, tempFilename, diffFile);

                // Hashing can be cut short by Abort through AbortRequested, which is reported as a
                // checksum failure.
                if (!ElvaTor.SecurityUtils.CalcChecksumFast(tempFilename, out hash, fileSize, AbortRequested))
                {
                    throw new ZalmeliaException("Checksum Check: Failed to calculate patched file checksum");
                }

                // The hash is squashed to the same length as the stored one so that the two can be
                // compared byte for byte.
                hashOf20Bytes = SecurityUtils.SquashBytes(hash, (int)FileRecord.MaxBkupFileHashSize);

                if (!ArrayUtils.Compare(expectedHash, 0, hashOf20Bytes, 0, (int)FileRecord.MaxBkupFileHashSize))
                {
                    throw new ZalmeliaException("Checksum Check: Failed diffing previous file: mismatched diff and patch");
                }

                ok = true;
            }
            finally
            {
                try
                {
                    if (tempFilename != null && File.Exists(tempFilename))
                    {
                        File.Delete(tempFilename);
                    }
                }
                finally
                {
                    // Furthermore, giving ourselves a nested call to signalElevate(true)...
                    signalElevate(false);
                }
            }
            return ok;


        }

        public ElevateDelegate SignalElevate
        {
            get
            {
                return m_SignalElevate;
            }
            set
            {
                m_SignalElevate = value;
            }
        }

        public void Abort()
        {
            m_Aborted = true;
        }

        /// <summary>
        /// Polled during checksums. Once set, the flag is never cleared, so this instance cannot
        /// continue after an abort.
        /// </summary>
        public bool AbortRequested()
        {
            return m_Aborted;
        }

        /// <summary>
        /// Every call with true must be matched by a call with false, and callers do this in
        /// finally blocks. A null delegate makes this a no-op.
        /// </summary>
        private void signalElevate(bool elevationRequired)
        {
            if (m_SignalElevate != null)
            {
                m_SignalElevate(elevationRequired);
            }
        }


        /// <summary>
        /// Adds an allow rule for the service account rather than for Everyone, and keeps the
        /// existing rules.
        /// </summary>
        private void setFileSecurityToEveryone(string fileName)
        {
            FileSecurity fs = File.GetAccessControl(fileName);
            FileSystemAccessRule accessRule = new FileSystemAccessRule(m_ServiceUser, 
                    FileSystemRights.FullControl, AccessControlType.Allow);
            fs.AddAccessRule(accessRule);
            File.SetAccessControl(fileName, fs);
        }
    }
}
