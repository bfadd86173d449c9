/*
 * Purges backed-up file versions from a backup index, either for the files and versions listed in
 * a control-file group or by walking the index's folder tree and testing each file against that
 * group. Construction loads the group, keeps its drive for a Redirector, rebinds the group to 'C'
 * and registers the optional callbacks. deleteFile picks which versions of a record to remove,
 * marks them removed in the index and deletes the backup file and its xml sidecar unless only
 * sizes are being calculated. Suspend and abort checks run between steps, and a callback that
 * throws stops the task and silences all later callbacks.
 */
using System;
using System.Collections.Generic;
using ZalvoRix;
using ElvaTor;
using LocalCtrl;

namespace BackupTasks
{
// ---------------------------------------------------------------------------

	public partial class DeleteTask : ZalmeliaThread
	{
		/// <summary>
		/// Drive read from the group before it is rebound to 'C'; the Redirector is built from it.
		/// </summary>
		private char			            m_Drive;
		private Redirector		            m_Redirector;
		/// <summary>
		/// When true, deleteFile still signals progress and updates group sizes but changes neither
		/// the index nor any file.
		/// </summary>
		private bool			            m_CalculateSizeOnly;
        private bool                        m_IsLocalIndex;

		private LcfGroup		            m_LcfGroup;
		private LcfGroup		            m_DeletedLcfGroup;

		/// <summary>
		/// Stays null until an index is opened; Stop checks for null before aborting it.
		/// </summary>
		private BackupIndex		            m_BkupIndex;

		private PurgeParams		            m_PurgeParams;

		private FileDeletedDelegate		    m_SignalFileDeleted;
		private FolderProgressDelegate		m_SignalFolderProgress;
		private ProgressDelegate		    m_SignalProgress;

		private ElvaTor.ZalmeliaSecrets		m_SecretData;

		/// <summary>
		/// Last percentage signalled; upDateProgress signals only when the new value differs from
		/// it.
		/// </summary>
		private Int64			            m_Progress = 0;
		private Int64			            m_TotalFiles;
		private Int64			            m_FilesExamined;

		private string			            m_BkupIndexFilename;
		private string			            m_BkupFilesPath;

		/// <summary>
		/// Set by any signal helper whose callback throws; from then on every helper skips its
		/// callback.
		/// </summary>
		private bool                        m_CallbackPreviouslyFailed = false;

		public delegate void FileDeletedDelegate(
			                                 FileProgress progress,
			                                 FileFailReason reason,
			                                 ZalvoRix.FileRecord fileRecord,
			                                 string fullBkupPathAndFilename,
			                                 string fullDestPathAndFilename,
			                                 UInt32	version,
			                                 System.Exception exception);

		public delegate void FolderProgressDelegate(
			                                  FolderProgress progress,
			                                  ZalvoRix.FolderRecord folderRecord,
			                                  System.Exception exception);

		public delegate void ProgressDelegate(UInt32 percentageComplete);

		public enum FileProgress
		{
			Started = 0,
			Success,
			Failed
		};

		public enum FolderProgress
		{
			Started = 0,
			Success,
			Failed
		};

		public enum FileFailReason
		{
			Success = 0,
			FailedToDeleteBackupFile,
			FileRecordNotFound
		};

		public DeleteTask(bool separateThread, bool isBackgroundTask, bool isLocalIndex, bool calculateSizeOnly, PurgeParams purgeParams, string lcfGroupFilename, string bkupFilePathAndFilename, string bkupFilesPath, ElvaTor.ZalmeliaSecrets secretData, FileDeletedDelegate fileDeletedDelegate, FolderProgressDelegate folderProgressDelegate, ProgressDelegate progressDelegate) : base(separateThread, isBackgroundTask, "DeleteTask")
		{
			initialise(separateThread, isBackgroundTask, isLocalIndex, calculateSizeOnly, purgeParams, lcfGroupFilename, bkupFilePathAndFilename, bkupFilesPath, secretData, fileDeletedDelegate, folderProgressDelegate, progressDelegate);
		}

		public override void
		Stop(bool isLocal)
		{
			// After the base stop, aborting the index's current operation lets a long index call
			// return instead of finishing.
			base.Stop(isLocal);
			
            if (m_BkupIndex != null)
			{
				m_BkupIndex.AbortCurrentOperation();
			}
		}

		private void
		initialise(
			bool		separateThread, 
			bool		isBackgroundTask, 
			bool		isLocalIndex,
			bool		calculateSizeOnly, 
			PurgeParams	purgeParams,
			string		lcfGroupFilename, 
			string		bkupFilePathAndFilename, 
			string		bkupFilesPath, 
			ZalmeliaSecrets secretData, 
			FileDeletedDelegate fileDeletedDelegate, 
			FolderProgressDelegate folderProgressDelegate, 
			ProgressDelegate progressDelegate)
		{
			m_IsLocalIndex = isLocalIndex;
			m_CalculateSizeOnly = calculateSizeOnly;
			m_LcfGroup = new LcfGroup(lcfGroupFilename);
			m_BkupIndexFilename = bkupFilePathAndFilename;
			m_BkupFilesPath = bkupFilesPath;
			m_SecretData = secretData;
			m_PurgeParams = purgeParams;

			m_CallbackPreviouslyFailed = false;
            m_BkupIndex = null;
			m_Progress = 0;

			if (lcfGroupFilename == null)
			{
				throw new System.ArgumentNullException("lcfGroupFilename");
			}

			// The drive must be read before SetDrive('C') overwrites it, or the Redirector would
			// be built for 'C'.
			m_Drive = m_LcfGroup.Drive;

			m_LcfGroup.SetDrive('C');
			// Sizes are reset here so that UpdateLcfSizesIfFileIncluded counts only what this run
			// deletes or would delete.
			m_LcfGroup.ResetSizes();

			m_Redirector = new Redirector(m_Drive);

			if (fileDeletedDelegate != null)
			{
				m_SignalFileDeleted += fileDeletedDelegate;
			}

			if (folderProgressDelegate != null)
			{
				m_SignalFolderProgress += folderProgressDelegate;
			}

			if (progressDelegate != null)
			{
				m_SignalProgress += progressDelegate;
			}

			TaskInitialised	= true;
			TaskStarted	= false;
			TaskCompleted	= false;
		}

		private void
		signalFileDeleted(
			FileProgress progress,
			FileFailReason reason,
			ZalvoRix.FileRecord fileRecord,
			string fullBkupPathAndFilename,
			string fullDestPathAndFilename,
			UInt32	version,
			System.Exception exception)
		{
			try
			{
                // Mapping is inside the try, so an exception from MapDriveOnly is handled exactly
                // like one from the callback.
                string destFilename = m_Redirector.MapDriveOnly(fullDestPathAndFilename, true);

				if (m_SignalFileDeleted != null && !m_CallbackPreviouslyFailed)
				{
                	m_SignalFileDeleted(progress, reason, fileRecord, fullBkupPathAndFilename, destFilename, version, exception);
				}
			}
			catch (System.Exception e)
			{
				// The exception is rethrown after stopping, so the caller sees it; with the flag
				// set, a later Failed signal for the same item skips the callback.
				m_CallbackPreviouslyFailed = true;
				m_LastException = e;
				Stop();
				throw;
			}
		}

		private void
		signalFolderProgress(
			FolderProgress progress,
			ZalvoRix.FolderRecord folderRecord,
			System.Exception exception)
		{
			try
			{
				if (m_SignalFolderProgress != null && !m_CallbackPreviouslyFailed)
				{
				// Callers get a new record built from the given one; top-level folders, whose
				// parent is ".", are sent with their parent unmapped.
				ZalvoRix.FolderRecord sendFolderRecord = new FolderRecord(folderRecord);

				string dotString = ".";

				if (String.Compare(sendFolderRecord.ParentName, dotString) != 0)
				{
					sendFolderRecord.ParentName = m_Redirector.MapDriveOnly(sendFolderRecord.ParentName, false);
				}

                	m_SignalFolderProgress(progress, sendFolderRecord, exception);
				}
			}
			catch (System.Exception e)
			{
				m_CallbackPreviouslyFailed = true;
				m_LastException = e;
				Stop();
				throw;
			}
		}

		private void
		signalProgress(UInt32 percentageComplete)
		{
			try
			{
				if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
				{
                	m_SignalProgress(percentageComplete);
				}
			}
			catch (System.Exception e)
			{
				m_CallbackPreviouslyFailed = true;
				m_LastException = e;
				Stop();
				throw;
			}
		}

		private bool
		deleteFile(ZalvoRix.FileRecord fileRecord, ZalvoRix.FolderRecord folderRecord, UInt32 version)
		{
			string backupFilename = null;
			System.Exception Exception = null;

			CheckSuspend();
			
			if (AbortRequested)
			{
				return false;
			}

			// The loop below walks this list from its last entry down to find the highest index to
			// delete; every entry from there down to index 0 is then deleted.
			List<ZalvoRix.FileRecord> fileList = m_BkupIndex.GetFileBackupVersions(fileRecord, false);


        	int toKeep = 0;
      		int index = fileList.Count - 1;

      		if (index >= 0)
      		{
         	  do
		  	  {
				// Every visited version counts towards toKeep, including versions that fail the
				// time or deleted-flag test.
				toKeep++;

					if (m_PurgeParams.CanPurgeBasedOnTime(fileList[index]) &&
				   	m_PurgeParams.CanPurgeBasedOnDeletedFlag(fileList[index]))
      			{
					PurgeParams pp = m_PurgeParams;

					if (pp.VersionsToKeep > 0)
					{
						// Inside a do-while, continue jumps to the condition, so index is
						// decremented here to skip the one at the loop end. Example: five
						// versions, VersionsToKeep 2, all eligible: entries 4 and 3 are kept,
						// entry 2 breaks, and entries 2, 1 and 0 are deleted.
						if (toKeep <= pp.VersionsToKeep)
						{
							index--;
							continue;
						}
					}
						
					// Break leaves index on this entry. If the loop ends without a break, index is
					// -1 and nothing is deleted.
					if (m_PurgeParams.CanDeleteBasedOnSpecifiedVersion(fileList[index], version))
					{
						break;
					}
				}

				index--;
			  } while (index >= 0);
            }

			for (int j = index; j >= 0; j--)
			{
				CheckSuspend();
				
				if (AbortRequested)
				{
					return false;
				}

				// Entries already marked removed are skipped, so they are neither signalled nor
				// deleted again.
				if ((fileList[j].BkupAttributes & FileRecord.BkupAttributeRemoved) == 0)
				{
					backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileList[j]);
					string origFilename = fileList[j].SrcFilePath + fileList[j].SrcFilename;

					// This Started signal is outside the try, so a throwing callback leaves
					// deleteFile and is handled by examineFolder's catch.
					signalFileDeleted(FileProgress.Started, FileFailReason.Success, fileList[j], backupFilename, origFilename, fileList[j].Version, null);

					try
					{
						if (!m_CalculateSizeOnly)
						{
							// mark the file as unavailable & removed

							fileList[j].BkupAttributes |= FileRecord.BkupAttributeUnavailable;
							fileList[j].BkupAttributes |= FileRecord.BkupAttributeRemoved;

							// The index records the removal before the files are deleted, so a
							// failed delete still leaves the record marked removed and is reported
							// as Failed.
							m_BkupIndex.AddBackupFileRecord(fileList[j], true);

							// delete backup file & xml

							if (System.IO.File.Exists(backupFilename))
							{
								System.IO.File.Delete(backupFilename);
							}

							string xmlFilename = System.IO.Path.ChangeExtension(backupFilename, ".xml");

							if (System.IO.File.Exists(xmlFilename))
							{
								System.IO.File.Delete(xmlFilename);
							}
						}

						// Runs in size-only mode too, so the group sizes show what a real purge
						// would free.
						m_LcfGroup.UpdateLcfSizesIfFileIncluded(origFilename, fileList[j].BackupFileSize, true, false);
						signalFileDeleted(FileProgress.Success, FileFailReason.Success, fileList[j], backupFilename, origFilename, fileList[j].Version, null);
					}
					catch (System.Exception e)
					{
						// A failed version is reported and the loop goes on to the next one rather
						// than ending the file.
						Exception = e;
						m_LastException = Exception;
						signalFileDeleted(FileProgress.Failed, FileFailReason.FailedToDeleteBackupFile, fileList[j], backupFilename, origFilename, fileList[j].Version, Exception);
					}
				}
			}
			
			return !AbortRequested;
		}

		private bool
		examineFolder(ZalvoRix.FolderRecord folder)
		{
			uint folderCount = 0;
			uint fileCount = 0;

			ZalvoRix.FolderRecord subfolder = null;
			string parentPathAndFilename;

			List<ZalvoRix.FolderRecord> folders;
			List<ZalvoRix.FileRecord> fileList = null;
			bool ok = true;

			System.Exception Exception = null;

			ZalvoRix.FileRecord remoteFileRecord = null;

			CheckSuspend();

			if (AbortRequested)
			{
				return false;
			}

			try
			{
				signalFolderProgress(FolderProgress.Started, folder, null);

	            // Top-level folders have "." as parent, so their path is the subfolder name alone.
	            if (String.Compare(folder.ParentName, ".") == 0)
				{
					parentPathAndFilename = folder.SubfolderName;
				}
				else
				{
					parentPathAndFilename = folder.ParentName + folder.SubfolderName;
				}

				folders = m_BkupIndex.GetFoldersInFolder(parentPathAndFilename, UInt16.MaxValue, ref folderCount, null);

				if (folders != null && folderCount > 0)
				{
					foreach(FolderRecord fld in folders)
					{
						subfolder = fld;

						if (parseFolder(subfolder))
						{
							ok = examineFolder(subfolder);

							if (!ok)
							{
								return false;
							}
						}
						else
						{
							// A subfolder that parseFolder rejects is not opened, but its
							// FileCount is still counted as examined so progress stays in step
							// with the total.
							m_FilesExamined += subfolder.FileCount;
							upDateProgress();
						}
					}
				}

				if (AbortRequested)
				{
					return false;
				}

				fileList = m_BkupIndex.GetFilesInFolder(parentPathAndFilename, UInt16.MaxValue, ref fileCount, null, FileRecord.BkupAttributeRemoved);

				foreach(FileRecord fr in fileList)
				{
					remoteFileRecord = fr;

					CheckSuspend();

					if (AbortRequested)
					{
						return false;
					}

					// Each file's include test and version purge run before it is counted; a false
					// result means an abort, so the whole walk stops.
					if (!deleteFileIfAllowed(remoteFileRecord, folder))
					{
						return false;
					}

					m_FilesExamined++;
					upDateProgress();
				}

				// refresh progress after the folder's files

				upDateProgress();

				signalFolderProgress(FolderProgress.Success, folder, null);
				return !AbortRequested;
			}
			catch (System.Exception e)
			{
				// Any exception in this folder, including one rethrown by a callback, is reported
				// as a Failed folder. The walk then goes on unless an abort was requested.
				Exception = e;
				
				signalFolderProgress(FolderProgress.Failed, folder, Exception);
				return !AbortRequested;
			}
		}
		
		private bool
		parseFolder(FolderRecord folderRecord)
		{
			bool dive  = false;
			string folderPath;

			if (folderRecord.ParentName == ".")
			{
				folderPath = folderRecord.SubfolderName;
			}
			else
			{
				folderPath = folderRecord.ParentName + folderRecord.SubfolderName;
			}

			// need to dive into folders only if this folder appears in lcf group or
			// it has included/excluded subfolders

            PathData pathData = m_LcfGroup.GetPathData(folderPath);
							
			// When the group lists files to keep, deletions happen where files are not included,
			// so the walk enters folders not wholly included or with exclusions or included
			// wildcards.
			if (m_PurgeParams.LcfSpecifiesFilesToKeep)
			{
				if (!pathData.IsIncluded ||
					pathData.HasExcludedSubfolders ||
					pathData.HasExcludedFiles ||
					pathData.HasExcludedWildcards ||
					pathData.HasIncludedWildcards)
				{
					dive = true;
				}
			}
			else
			{
				// When the group lists files to delete, the walk enters a folder only if it or
				// something beneath it is included.
				if (pathData.IsIncluded ||
					pathData.HasIncludedSubfolders ||
					pathData.HasIncludedFiles ||
					pathData.HasIncludedWildcards)
				{
					dive = true;
				}
			}

			return dive;
		}

		private void
		deleteFilesUsingLCFGroup(LcfGroup lcfGroup)
		{
			SortedList<uint, LocalCtrlFile> lcfList = lcfGroup.LcfList;

			// The total counts plain and versioned entries, and each entry adds one to the
			// examined count whether it is found or not.
			m_TotalFiles = lcfGroup.IncludedFileListCount() + lcfGroup.IncludedVersionedFileListCount();
			m_FilesExamined = 0;

			ZalvoRix.FileRecord remoteFileRecord = null;
			ZalvoRix.FolderRecord remoteFolderRecord = null;

			remoteFileRecord = null;
			remoteFolderRecord = null;

			foreach (KeyValuePair<UInt32, LocalCtrlFile> pair in lcfList)
			{
				LocalCtrlFile lcf = lcfList[pair.Key];

				foreach (String filename in lcf.IncludedFiles)
				{
					if (m_BkupIndex.GetFileData(filename, 0, out remoteFileRecord) &&
						m_BkupIndex.GetFolder(remoteFileRecord.SrcFilePath, out remoteFolderRecord))
					{
						// Plain entries pass version 0 to deleteFile; versioned entries pass the
						// version of the record that was looked up.
						if (!deleteFile(remoteFileRecord, remoteFolderRecord, 0))
						{
							// deleteFile returns false only on an abort, so the remaining entries
							// are not processed.
							return;
						}
					}
					else
					{
						// An entry missing from the index is reported as Failed with a null record
						// and its name as both paths.
						signalFileDeleted(FileProgress.Failed, FileFailReason.FileRecordNotFound, null, filename, filename, 0, new ZalmeliaException("No file record found for requested file"));
					}

					m_FilesExamined++;
					upDateProgress();
				} // foreach

				foreach (VersionedFilename filename in lcf.IncludedVersionedFiles)
				{
					if (m_BkupIndex.GetFileDataVersion(filename.Filename, filename.Version, out remoteFileRecord) &&
						m_BkupIndex.GetFolder(remoteFileRecord.SrcFilePath, out remoteFolderRecord))
					{
						if (!deleteFile(remoteFileRecord, remoteFolderRecord, remoteFileRecord.Version))
						{
							return;
						}
					}
					else
					{
						signalFileDeleted(FileProgress.Failed, FileFailReason.FileRecordNotFound, null, filename.Filename, filename.Filename, 0, new ZalmeliaException("No file record found for requested file"));
					}

					m_FilesExamined++;
					upDateProgress();
				} // foreach
			}
		}

		private void
		deleteFilesUsingBackupIndex()
		{
			UInt32 folderCount = 0;
			ZalvoRix.FolderRecord folderRecord = null;

			foreach (FolderRecord fr in m_BkupIndex.GetFoldersInFolder(".", UInt16.MaxValue, ref folderCount, null))
			{
				folderRecord = fr;

				// The counters are reset for each top-level folder, so the percentage restarts
				// from 0 for each one.
				m_TotalFiles = folderRecord.FileCount;
				m_FilesExamined = 0;

				if (parseFolder(folderRecord))
				{
					if (!examineFolder(folderRecord))
					{
						// A false result from examineFolder means an abort, so the remaining
						// top-level folders are skipped.
						break;
					}
				}
			}
		}

		private bool
		deleteFileIfAllowed(ZalvoRix.FileRecord fileRecord, ZalvoRix.FolderRecord folderRecord)
		{
			string path = fileRecord.SrcFilePath + fileRecord.SrcFilename;
			bool isIncluded;

			isIncluded = m_LcfGroup.IsFileIncluded(path);

			PurgeParams pp = m_PurgeParams;

			// Deletes when inclusion and the keep flag disagree. Example: with
			// LcfSpecifiesFilesToKeep true, a file that is not included is purged; with it false,
			// only included files are purged.
			if (pp.LcfSpecifiesFilesToKeep && !isIncluded ||
				!pp.LcfSpecifiesFilesToKeep && isIncluded )
			{
				if (!deleteFile(fileRecord, folderRecord, 0))
				{
					return false;
				}
			}
			return !AbortRequested;
		}
		
		private void
		upDateProgress()
		{
			// Integer percentage; for example, 37 of 200 files gives 3700 / 200 = 18. A zero total
			// reports 100, and the cap is needed because counted subfolder FileCounts can push the
			// examined count past the total.
			long progress = m_TotalFiles > 0 ? (m_FilesExamined * 100) / m_TotalFiles : 100;

			if (progress > 100) 
			{
				progress = 100;
			}

			if (progress != m_Progress)
			{
				signalProgress((UInt32) progress);
			}
			m_Progress = progress;
		}

		private ZalvoRix.FileRecord
		getRecordToDelete(ZalvoRix.FileRecord fileRecord)
		{
			string path = fileRecord.SrcFilePath + fileRecord.SrcFilename;
			ZalvoRix.FileRecord recordToDelete = null;

			// Returns null for a file the group does not include. For an included file listed with
			// a different version, it returns the index record for that version, otherwise the
			// given record.
			if (m_LcfGroup.IsFileIncluded(path))
			{
				UInt32 version;

				if (m_LcfGroup.IsInIncludedVersionedFileList(path, out version))
				{
					if (version != fileRecord.Version)
					{
						m_BkupIndex.GetFileDataVersion(path, (uint) version, out recordToDelete);
					}
					else
					{
						recordToDelete = fileRecord;
					}
				} 
				else
				{
					recordToDelete = fileRecord;
				}
			}

			return recordToDelete;
		}
	}
}
