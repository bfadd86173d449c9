using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ElvaTor;
using ZalvoRix;
using LocalCtrl;

namespace BackupTasks
{
	/// <summary>
	/// Verifies every backed-up file version in one backup index, deleting failed copies and
	/// marking them unavailable, then removing difference versions left without their base.
	/// </summary>
	public partial class VerifyRepairTask : ZalmeliaThread
	{
		/// <summary>
		/// Selects which checks run per file version; every check is on until a caller turns it
		/// off.
		/// </summary>
		public class Checks
		{
			private bool m_CheckFileRecord;
			private bool m_CheckBackupFileExists;
			private bool m_CheckBackupFileHdr;
			private bool m_CheckBackupFileChecksum;

			public Checks()
			{
				m_CheckFileRecord = true;
				m_CheckBackupFileExists = true;
				m_CheckBackupFileHdr = true;
				m_CheckBackupFileChecksum = true;
			}

			public bool CheckFileRecord
			{
				get {
					return m_CheckFileRecord;
				}

				set {
					m_CheckFileRecord = value;
				}
			}

			public bool CheckBackupFileExists
			{
				get {
					return m_CheckBackupFileExists;
				}

				set {	
					m_CheckBackupFileExists = value;
				}
			}

			public bool CheckBackupFileHdr
			{
				get {
					return m_CheckBackupFileHdr;
				}

				set {	
					m_CheckBackupFileHdr = value;
				}
			}

			public bool CheckBackupFileChecksum
			{
				get {
					return m_CheckBackupFileChecksum;
				}

				set {	
					m_CheckBackupFileChecksum = value;
				}
			}
		};

		public static Checks LocalIndexChecks
		{
			get {
				Checks checks = new Checks();

				checks.CheckFileRecord = true;
				checks.CheckBackupFileExists = true;
				checks.CheckBackupFileHdr = true;
				checks.CheckBackupFileChecksum = true;

				return checks;
			}
		}

		/// <summary>
		/// Header checks are off here, so a remote verify never reads headers or writes header
		/// attributes back into the index.
		/// </summary>
		public static Checks RemoteIndexChecks
		{
			get {
				Checks checks = new Checks();

				checks.CheckFileRecord = true;
				checks.CheckBackupFileExists = true;
				checks.CheckBackupFileHdr = false;
				checks.CheckBackupFileChecksum = true;

				return checks;
			}
		}

		// m_CheckBackupFileExists - checks the backup file exists and is the correct size
		// m_CheckBackupFileHdr -  checks the backup file header is valid, and all the backup file attributes are in the File Record.
		// m_CheckBackupFileChecksum -  check the checksum of the backup file against the checksum in the File Record
		
		private Checks m_Checks;
		
		private BackupIndex m_BkupIndex;

		private LcfGroup m_LcfGroup;
		private FileEncryptCompress m_FileEncryptCompress;

		private FileCheckDelegate m_SignalFileCheck;
		private ProgressDelegate m_SignalProgress;
		private ZalmeliaSecrets m_SecretData;
		
		/// <summary>
		/// Progress is tracked as a fraction of 100,000,000 so that integer division across folders
		/// loses little; 1% is 1,000,000 units.
		/// </summary>
		private static long m_MaxPercentageDone = 100000000;
		private static long m_MaxPercentageDoneDivisor = m_MaxPercentageDone / 100;
		

		private long m_Progress = 0;
		
		        
		private bool m_UnloadBkupIndexWhenComplete = true;
		
		// The backup index name
		private string m_BkupIndexFilename;

		// This is the folder containing the actual CBK files
		private string m_BkupFilesPath;
		
		private bool m_CallbackPreviouslyFailed = false;
		
		public enum FileStatus : int
		{
			Passed = 0,
			ChecksFailed = 1,
			TidyupFailed = 2,
			OrphanFileRemoved = 3
		}

		
		public delegate void FileCheckDelegate(FileStatus fileStatus, string fullSrcPathAndFilename, string fullBkupPathAndFilename, FileRecord fileRecord, bool @fixed, Exception exception);
		public delegate void ProgressDelegate(uint percentageComplete);
		
		public VerifyRepairTask(bool separateThread, 
								bool isBackgroundTask, 
								string lcfGroupFilename, 
								string bkupIndexFilename, 
								string bkupFilesPath, 
								ZalmeliaSecrets secretData, 
								FileCheckDelegate fileCheckDelegate, 
								ProgressDelegate progressDelegate, 
								Checks checks, 
								string diffPathAndExeFilename)
                      : base(separateThread, isBackgroundTask,
                             "VerifyRepairTask")
		{
			// If setup throws after the index object was obtained, it is released here before
			// rethrowing so it is not left held.
			try
			{
				initialise(lcfGroupFilename, bkupIndexFilename, bkupFilesPath, secretData, fileCheckDelegate, progressDelegate, checks);
			}
			catch(Exception)
			{
				BackupIndex backupIndex = m_BkupIndex;
				if(backupIndex != null)
				{
					BackupIndex.ReleaseBackupIndexObject(backupIndex);
				}
				
				throw;
			}
		}
		
		/// <summary>
		/// Besides the base stop, any index operation in progress is aborted so a long index call
		/// returns promptly.
		/// </summary>
		public override void Stop([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isLocal)
		{
			base.Stop(isLocal);
			
			BackupIndex backupIndex = m_BkupIndex;
			
			if(backupIndex != null)
			{
				backupIndex.AbortCurrentOperation();
			}
		}
		
		private void initialise(string lcfGroupFilename,
                             string bkupIndexFilename,
                             string bkupFilesPath,                            
                             ZalmeliaSecrets secretData,
                             FileCheckDelegate fileCheckDelegate,
                             ProgressDelegate progressDelegate,
                             Checks checks)
		{
			// Resets state so a failed callback from an earlier run does not silence this one.
			m_CallbackPreviouslyFailed = false;
			m_BkupIndex = null;
			m_BkupIndexFilename = bkupIndexFilename;
			m_BkupFilesPath = bkupFilesPath;
			m_UnloadBkupIndexWhenComplete = true;
			m_SecretData = secretData;
			
			if(checks == null)
			{
				throw new System.ArgumentNullException("checks");
			}
			m_Checks = checks;
			
			if(lcfGroupFilename == null)
			{
				throw new System.ArgumentNullException("lcfGroupFilename");
			}
			
			// Any drive letter in the group's paths is set to C before files are matched against
			// it.
			LcfGroup lcfGroup = new LcfGroup(lcfGroupFilename);
			m_LcfGroup = lcfGroup;
			
			if(m_LcfGroup == null)
			{
				throw new System.ArgumentNullException("m_LcfGroup");
			}
			
			if(m_SecretData == null)
			{
				throw new System.ArgumentNullException("secretData");
			}
			
			lcfGroup.SetDrive('C');
            
			if(fileCheckDelegate != null)
			{
				m_SignalFileCheck = (FileCheckDelegate) System.Delegate.Combine(m_SignalFileCheck, fileCheckDelegate);
			}
	
			if(progressDelegate != null)
			{
				m_SignalProgress = (ProgressDelegate) System.Delegate.Combine(m_SignalProgress, progressDelegate);
			}
			
			m_FileEncryptCompress = new FileEncryptCompress(m_SecretData);
                             
			// Ok, Backup Index
			if(bkupIndexFilename == null)
			{
				throw new System.ArgumentNullException("Backup index");
			}
                             
			if(System.IO.File.Exists(bkupIndexFilename) == false)
			{
	            throw new System.ArgumentException("Backup Index does not exist: " + bkupIndexFilename);
			}

			// The paths are processed only after their existence is checked, so a missing index or
			// folder is reported with its raw name.
			PathUtils.ProcessPath(bkupIndexFilename, true);
                             
			if(bkupFilesPath == null)
			{
				throw new System.ArgumentNullException("bkupFilesPath");
			}
                             
			if(System.IO.Directory.Exists(bkupFilesPath) == false)
			{
	            throw new System.ArgumentException("Backup folder does not exist: " + bkupFilesPath);
			}

			PathUtils.ProcessPath(bkupFilesPath, false);
			
			TaskInitialised = true;
			TaskStarted = false;
			TaskCompleted = false;
		}
		
		/// <summary>
		/// Once a callback has thrown, no further callbacks are made; the failure is recorded, the
		/// task is stopped and the exception still propagates to the caller.
		/// </summary>
		private void signalFileCheck (FileStatus fileStatus, string fullSrcPathAndFilename, string fullBkupPathAndFilename, FileRecord fileRecord, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool @fixed, Exception exception)
        {
			try
			{
				// A false m_CallbackPreviouslyFailed is required, so one faulty handler cannot be
				// called again for every remaining file.
				if((m_SignalFileCheck != null) && (m_CallbackPreviouslyFailed == false))
				{
					m_SignalFileCheck(fileStatus, fullSrcPathAndFilename, fullBkupPathAndFilename, fileRecord, @fixed, exception);
				}
			}
			catch(Exception e)
			{
				m_CallbackPreviouslyFailed = true;
				
				// Record the exception that caused the failure for later access
				m_LastException = e;
				Stop();
				
				throw;
			}
		}
		
		private void signalProgress (uint percentageComplete)
        {
			try
			{
				if((m_SignalProgress != null) && (m_CallbackPreviouslyFailed == false))
				{
					m_SignalProgress(percentageComplete);
				}
			}
			catch(Exception e)
			{
				m_CallbackPreviouslyFailed = true;
				
				// Record the exception that caused the failure for later access
				m_LastException = e;
				Stop();
				
				throw;
			}
		}
        
		//---------------------------------------------------------------
		/// <summary>this routine checks the backup file if required</summary>
        /// <returns>true if success</returns>
		/// <param name="fileRecord">BkupIndex object for the backup file</param>
        private bool checkFile(FileRecord fileRecord)
        {
			string fullSrcPathAndFilename = null;
			string fullBkupPathAndFilename = null;
			Exception lastException = null;
			Exception cleanupException = null;
                     
            try
            {
				fullBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
				fullSrcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
				
				// Partial backups skip all content checks and are reported as passed.
				if((fileRecord.BkupAttributes & FileRecord.BkupAttributePartial) == 0)
				{
					if(m_Checks.CheckBackupFileExists)
					{
						// If available, we need to check the backup file size
						checkFileSize(fileRecord);
					}

					if(m_Checks.CheckBackupFileHdr)
					{
						checkFileHeader(fileRecord);
					}

					if(m_Checks.CheckBackupFileChecksum)
					{
						checkFileChecksum(fileRecord);
					}
				}
				
				// The backup name is passed in the source-name argument and the source name in the
				// backup argument, the reverse of the delegate's parameter order.
				signalFileCheck(FileStatus.Passed, fullBkupPathAndFilename, fullSrcPathAndFilename, fileRecord, false, null);
				
				return true;
			}
			catch(Exception e)
			{
				lastException = e;

				bool removed = true;
				m_LastException = lastException;
	            
				// The failure is reported before the copy is removed, so the handler sees the
				// record before it is marked unavailable.
				signalFileCheck(FileStatus.ChecksFailed, fullBkupPathAndFilename, fullSrcPathAndFilename, fileRecord, true, lastException);

				try
				{
					// Removal deletes the backup file and marks the record unavailable; either
					// step may throw, which counts as a failed tidy-up.
					removed = removeFile(fileRecord);
				}
				catch(Exception ex)
				{
					cleanupException = ex;
					removed = false;
					m_LastException = cleanupException;
				}
	            
				if(removed == false)
				{
					signalFileCheck(FileStatus.TidyupFailed, fullBkupPathAndFilename, fullSrcPathAndFilename, fileRecord, true, m_LastException);
				}
				else
				{
					// The exception was dealt with in the event handler, so clear this exception.
					m_LastException = null;
				}
				
				// A failed check does not stop the scan; only an abort request makes the caller
				// stop.
				return AbortRequested ? false : true;
			}

		}
		
		//---------------------------------------------------------------
		/// <summary>this routine checks whether the folder is to be checked</summary>
        /// <returns>true if the folder is to be checked</returns>
		/// <param name="folderRecord">BkupIndex object for the folder</param>
        private bool parseFolder(FolderRecord folderRecord)
        {
			string fullPathToFolder;
			bool folderChecked = false;

            // "." marks a top-level folder, whose full path is its own name alone.
            if (folderRecord.ParentName == ".")
            {
            	fullPathToFolder = folderRecord.SubfolderName;
            }
            else
            {
	            fullPathToFolder = folderRecord.ParentName + folderRecord.SubfolderName;
            }
                     
			PathData pathData = m_LcfGroup.GetPathData(fullPathToFolder);
                     
			
			// If the folder or a child of it has been included, or has included children, it may be checked
			if(pathData.IsIncluded == true || pathData.HasIncludedSubfolders == true || pathData.HasIncludedFiles == true)
			{
				if(checkFolderSetLists(folderRecord, m_LcfGroup) != null)
				{
					folderChecked = true;
				}
			}
			
			return folderChecked;
       }

		//---------------------------------------------------------------
		/// <summary>The percentageComplete relates to however many subfolders were in the folder being processed         
		/// Like everything else, a problem arises because of dealing with integers.
		/// If m_MaxPercentageDone is 100, and the folder being processed has three files in it's folder as well, we can't just add 33.
		/// We either need more accuracy before dividing e.g. using numbers 10,000,000, or we need to only update when a % is complete</summary>
        private void upDateProgress(long percentageCompleteTotal, 
									int numSubfoldersToParse,
									int numFilesToParse)
        {
			// Each file gets an equal share of this folder's budget: e.g. budget 1,000,000 with 3
			// subfolders and 4 files adds 1,000,000/4/4 = 62,500 per file.
			long newProgress = m_Progress +  (percentageCompleteTotal / (numSubfoldersToParse + 1) / numFilesToParse);
			            
			// Uneven integer shares can overshoot, so progress is capped at the maximum.
			if(newProgress > m_MaxPercentageDone)
			{
				newProgress = m_MaxPercentageDone;
			}
			
			long lastPercentageCompleted = m_Progress / m_MaxPercentageDoneDivisor;
			long newPercentageCompleted = newProgress / m_MaxPercentageDoneDivisor;
                     
			// The callback fires only when the whole percentage changes, not on every file.
			if (newPercentageCompleted != lastPercentageCompleted)
			{
				signalProgress((uint)(newProgress / m_MaxPercentageDoneDivisor));
			}

//			This saves the new number, rather than the %age complete, which saves rounding errors - e.g. 2.97 or 3.03 becomes 3.0 when //stored as an integer.
			m_Progress = newProgress;

                     
		}

		//---------------------------------------------------------------
		/// <summary>this routine scans through the folders and files under the specified
		/// one checking them.  It does this recursively.</summary>
        /// <returns>true if ok</returns>
		/// <param name="folder">BkupIndex object for the folder</param>
		/// <param name="percentageCompleteTotal">Percentage for the complete folder hierarchy, so that we don't see 10000% etc (this routine is recursive)</param>
        private bool checkFiles(FolderRecord folder, long percentageCompleteTotal)
        {
			List<FolderRecord> subFoldersToCheck;
			List<FileRecord> numFilesToRestoreRecords = null;
			uint numSubfoldersToParse = 0;
			uint numFilesToParse =  0;
			int numFoldersThatMayBeChecked = 0;

			bool rtn = true;
			string fullPathToFolder;

			CheckSuspend();

			if (AbortRequested == true)
			{
				return false;
			}                     
                     
			try
			{              
				if (string.Compare(folder.ParentName, ".") == 0)
				{
					fullPathToFolder = folder.SubfolderName;
				}
				else
				{
					fullPathToFolder = folder.ParentName + folder.SubfolderName;
				}

				// At most 65535 subfolders are read per folder.
				subFoldersToCheck = m_BkupIndex.GetFoldersInFolder(fullPathToFolder, 65535, ref numSubfoldersToParse, null);
			
				if (AbortRequested == true)
				{
					return false;
				}                     
				
				// We don't want removed files.  Adding the last parameter does this.
				numFilesToRestoreRecords = m_BkupIndex.GetFilesInFolder(fullPathToFolder, 65535, ref numFilesToParse, null, FileRecord.BkupAttributeRemoved);

				// If there are any folders, check them out
				if((subFoldersToCheck != null) && (numSubfoldersToParse != 0))
				{
					// First see how many of the folders may be checked - this will affect the %age complete value we work out
					foreach (FolderRecord subfolderToCheckRecord in subFoldersToCheck)
					{
						// Subfolders are counted first so each one's share of the budget is known
						// before any is walked.
						if(parseFolder(subfolderToCheckRecord) == true)
						{
							numFoldersThatMayBeChecked++;
						}
					}                     
					
					// Repeat the procedure for the subfolders to be checked
					foreach (FolderRecord reusedSubfolder in subFoldersToCheck)
					{
						long currentPercentageCompleteTotal;

						if(parseFolder(reusedSubfolder) == true)
						{
							// Divide the percentage complete by the number of folders parsed + 1 to get it's contribution
							if(numFilesToParse == 0)
							{
								currentPercentageCompleteTotal = percentageCompleteTotal / (numFoldersThatMayBeChecked);
							}
							else
							{
								currentPercentageCompleteTotal = percentageCompleteTotal / (numFoldersThatMayBeChecked + 1);
							}
							
							// Any false return, whether from an abort or from a failure, ends the
							// whole walk.
							rtn = checkFiles(reusedSubfolder, currentPercentageCompleteTotal);
                                 
							if(rtn == false)
							{
								return false;           
							}
						}
					}                     
				}
			                     
				// Check each of the files in this folder
				foreach (FileRecord reusedFileToCheck in numFilesToRestoreRecords)
				{
	                CheckSuspend();

					if (AbortRequested == true)
					{
						return false;           
					}

					checkFileIfAllowed(reusedFileToCheck);

					// If the current checkFile process has been killed, return
                    if (AbortRequested == true)
                    {
						return false;           
                    }
					
					// The count of checkable subfolders is passed so the file shares match the one
					// share kept back above.
					upDateProgress(percentageCompleteTotal, numFoldersThatMayBeChecked, (int) numFilesToParse);
				}

				// No point in doing this if the percentage is already complete
				if(numFoldersThatMayBeChecked == 0 && numFilesToParse == 0)
				{
					upDateProgress(percentageCompleteTotal, 0, 1);
				}

				return AbortRequested ? false : true;           
			}
			catch(Exception)
			{
				return AbortRequested ? false : true;           
			}
		}
		
		
		//---------------------------------------------------------------
		/// <summary>The top level routine. It checks the top level folder of the backup Index
		/// and the recursively checks all the subfolders</summary>
		private void checkBackupIndex()
		{
			List<FolderRecord> folders;
			uint numFoldersToRestoreRecords = 0;
			
			// Only top-level folders are listed here; each starts with the full progress budget
			// before recursing.
			folders = m_BkupIndex.GetFoldersInFolder(".", 65535, ref numFoldersToRestoreRecords, null);
			foreach(FolderRecord folder in folders)
			{
				if(parseFolder(folder) == false)
				{
					continue;
				}

				if(checkFiles(folder, m_MaxPercentageDone) == false)
				{
					break;
				}
			}
		}
		
		//---------------------------------------------------------------
		/// <summary>this routine check a single file - all of its versions</summary>
		/// <param name="fileRecord">BkupIndex object for the file</param>
        /// <returns>true if success</returns>
        private bool checkFileIfAllowed(FileRecord fileRecord)
        {
			string srcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
			List<FileRecord> fileVersions;

			// Get a list of the versions of the file required, latest first
			fileVersions = m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, -1);
			if(fileVersions == null)
			{
				throw new ZalmeliaException("File version information not returned");
			}

			foreach(FileRecord fileVersionRecord in fileVersions)
			{
				CheckSuspend();
                if (AbortRequested == true)
                {
					return false;           
                }

				// If the version hasn't been removed and the file is included in our backup, we'll verify it.
				if((fileVersionRecord.BkupAttributes & FileRecord.BkupAttributeRemoved) == 0 && 
						m_LcfGroup.IsFileIncluded(srcPathAndFilename) == true)
				{
					if(checkFile(fileVersionRecord) == false)
					{
						return false;
					}
				}
			}     
			
			// Orphans are searched only after every version has been checked, so copies removed by
			// failed checks count as breaks in the chain.
			checkForOrphanVersions(fileVersions);
			
			return true;           
		}
		
		//---------------------------------------------------------------
		/// <summary>this routine check a single backup file exists
		/// with the expected file size</summary>
		/// <param name="fileRecord">BkupIndex object for the file</param>
        /// <returns>true if success</returns>
        private bool checkFileSize(FileRecord fileRecord)
        {
			string filenameToCheck = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
			FileInfo fileInfo;

			// If the file is unavailable, then we can't check it.
			
			if((fileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) != 0)
			{
				throw new ZalmeliaException("File Unavailable:");
			}

			if(File.Exists(filenameToCheck) == false)
			{             
				throw new ZalmeliaException("Backup file does not exist:");
			}

			// Get the file size (length)
			fileInfo = new FileInfo(filenameToCheck);

			// Compare it to the expected file size
			if(fileInfo.Length != fileRecord.BackupFileSize)
			{             
				long bkupFileSize = fileRecord.BackupFileSize;
				long actualFileSize = fileInfo.Length;
				
				throw new ZalmeliaException("Backup file size unexpected: expected:" + bkupFileSize.ToString(CultureInfo.InvariantCulture) + " but was:" + actualFileSize.ToString(CultureInfo.InvariantCulture));
			}
                     
			return true;           
		}
		
		//---------------------------------------------------------------
		/// <summary>this routine check a single file has a valid backup header
		/// and equivalent file record data</summary>
		/// <param name="fileRecordToCheck">Backup index file record data</param>
        /// <returns>true if success</returns>
        private bool checkFileHeader(FileRecord fileRecordToCheck)
        {
			FileRecord headerFileRecord = null;

			// Create a FileRecord just for Checking the file, so we don't overwrite the one already in the index
			FileRecord fileRecord = new FileRecord(fileRecordToCheck);
			string filenameToCheck = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
			
			FileStream backupFile = null;

			try
			{		
				backupFile = File.OpenRead(filenameToCheck);

				BkupFileHeader.FileHeader fileHeader;

				if(BkupFileHeader.InputFileHeader(backupFile, out headerFileRecord, m_FileEncryptCompress, out fileHeader) == false)
				{
					throw new ZalmeliaException("Failed to load file header");
				}

                // The #buddies is zero in the file record created from the file header.
                // This causes the remote verification to fail.
				fileRecord.NumBuddies = headerFileRecord.NumBuddies;
				fileRecord.BuddyList = headerFileRecord.BuddyList;
				fileRecord.BkupAttributes = headerFileRecord.BkupAttributes;

				// If the file exists in the backupIndex, it should match what's in the file header
				if(fileRecordToCheck.BkupAttributes == 0)
				{
					// None of these will ever be cleared in the BackupIndex, although we do want to check them for verification
					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttributeCompressed) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttributeCompressed;
					}

					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttributeDifference;
					}
				
					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttributeEncrypted) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttributeEncrypted;
					}
					
					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttribute256BitKey) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttribute256BitKey;
					}
					
					

					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttributeReverseDifference) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttributeReverseDifference;
					}
					
					if((headerFileRecord.BkupAttributes & FileRecord.BkupAttributeStringsEncrypted) != 0)
					{
						fileRecordToCheck.BkupAttributes |= FileRecord.BkupAttributeStringsEncrypted;
					}

					// The second argument is true, the same as in removeFile.
					m_BkupIndex.AddBackupFileRecord(fileRecordToCheck, true);
				}
				
			}
			finally
			{
                if (backupFile != null)
                {
                    backupFile.Close();
                    backupFile.Dispose();
                }
			}             
             
			return true;           
		}
		
		//---------------------------------------------------------------
		/// <summary>this routine marks a file as unable to be restored because the backup version no longer exists
		/// </summary>
		/// <param name="fileRecord">BkupIndex object for the file</param>
        /// <returns>true if success</returns>
        private bool removeFile(FileRecord fileRecord)
		{
			bool removedFromBackupIndex;
			string filenameToCheck = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
			
			if(File.Exists(filenameToCheck) == true)
			{
				File.Delete(filenameToCheck);
			}
			
			// Set the attributes accordingly
			fileRecord.BkupAttributes |= FileRecord.BkupAttributeUnavailable;

			removedFromBackupIndex = m_BkupIndex.AddBackupFileRecord(fileRecord, true);

			return removedFromBackupIndex;           
		}
		
		//---------------------------------------------------------------
		/// <summary>On the basis that you can't have a difference version of a backup without the
		/// version it depends on, this routine removes any difference versions whose
		/// chain back to a full backup is broken</summary>
		/// <param name="fileVersions">The versions of the file, latest first</param>
        /// <returns>true if all the orphan versions were dealt with</returns>
        private bool checkForOrphanVersions(List<FileRecord> fileVersions)
		{
			bool orphansRemoved = true;
			bool startMarkingUnavailable = false;
			bool isDifference = false;
			bool isReverseDifference = false;
			
			// Find the most recent difference version
			foreach(FileRecord fileVersion in fileVersions)
			{
				// The loop stops at the first difference version, so the chain direction is taken
				// from the newest difference version alone.
				isDifference = (fileVersion.BkupAttributes & FileRecord.BkupAttributeDifference) != 0;
				isReverseDifference = (fileVersion.BkupAttributes & FileRecord.BkupAttributeReverseDifference) != 0;

				if(isDifference)
				{
					break;
				}
			}

			// No difference versions, so there can't be any orphans
			if(isDifference == false)
			{
				return true;
			}

			if(isReverseDifference == false)
			{
				// Forward differences depend on older versions, so work from the oldest
				for (int n = fileVersions.Count - 1; n >= 0; n--)
				{
					if (checkForOrphanVersion(fileVersions[n], ref startMarkingUnavailable) == false)
					{
						orphansRemoved = false;
					}
				}
			}
			else
			{
				// Reverse differences depend on newer versions, so work from the newest
				for (int n = 0; n < fileVersions.Count; n++)
				{
					if (checkForOrphanVersion(fileVersions[n], ref startMarkingUnavailable) == false)
					{
						orphansRemoved = false;
					}
				}
			}
			
			return orphansRemoved;           
		}
		
		//---------------------------------------------------------------
		/// <summary>this routine marks a file version as unable to be restored because the version it depends on no longer exists
		/// </summary>
		/// <param name="fileRecord">BkupIndex object for the file version</param>
		/// <param name="startMarkingUnavailable">Whether or not to set the attributes to unavailable or not</param>
        /// <returns>true if success</returns>
        private bool checkForOrphanVersion(FileRecord fileRecord, ref bool startMarkingUnavailable)
        {
			Exception lastException = null;
			string fullBkupPathAndFilename;
			string fullSrcPathAndFilename;
			// Existence here is the unavailable bit in the index, not a disk check, so copies just
			// removed by a failed check count as missing.
			bool fileExists = (fileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) == 0;
			bool isFullBackup = (fileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) == 0;

			fullBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
			fullSrcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                     

			try
			{
				// A full backup resets the chain state; an unavailable full backup makes the
				// following differences orphans.
				if(isFullBackup)
				{
					// A full backup restarts the chain, as long as it exists
					startMarkingUnavailable = !fileExists;
				}
				else if(fileExists == false)
				{
					// A missing difference version breaks the chain
					startMarkingUnavailable = true;
				}
				else if(startMarkingUnavailable)
				{
					// An orphan has already passed its own checks, yet its file is deleted because
					// it cannot be restored without its base.
					if(removeFile(fileRecord) == false)
					{
						throw new ZalmeliaException("Failed to update file record to unavailable");
					}

					// m_LastException may hold an earlier failure and is passed unchanged.
					signalFileCheck(FileStatus.OrphanFileRemoved, fullBkupPathAndFilename, fullSrcPathAndFilename, fileRecord, true, m_LastException);
				}
				return true;
			}
			catch(Exception e)
			{
				lastException = e;
				
				m_LastException = lastException;
				signalFileCheck(FileStatus.TidyupFailed, fullBkupPathAndFilename, fullSrcPathAndFilename, fileRecord, true, lastException);
				return false;
			}
		}

		//---------------------------------------------------------------
		/// <summary>this routine checks the backup file against its checksum</summary>
        /// <returns>true if success</returns>
		/// <param name="fileRecord">BkupIndex object for the backup file</param>
        private bool checkFileChecksum(FileRecord fileRecord)
        {
			// * get header info
			// * skip past header to data
			// * calculate the checksum of the data
			// * squash it to the size of the backup index checksum
			// * compare checksums


			BkupFileHeader.FileHeader fileHeader;
			byte[] fileHash;
			byte[] squashedFileHash;
			long offsetToData;
			string fileNameFromIndex;

			fileNameFromIndex = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
			// FileShare.Read lets the check run while another reader has the backup file open.
			using (FileStream backupFile = File.Open(fileNameFromIndex, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
	
				BkupFileHeader.InputFilePreHeader(backupFile, out fileHeader);
                     
				offsetToData = fileHeader.OffsetToData;

				// Only the processed data after the header is hashed, for LengthOfProcessedData
				// bytes.
				backupFile.Seek(offsetToData, SeekOrigin.Begin);

				if(SecurityUtils.CalcChecksum(backupFile, out fileHash, fileHeader.LengthOfProcessedData) == false)
				{
					throw new ZalmeliaException("Failed to calculate backup file checksum");
				}
				
				// The full hash is reduced to the index's stored hash length before comparing.
				squashedFileHash = SecurityUtils.SquashBytes (fileHash, (int) ZalvoRix.FileRecord.MaxBkupFileHashSize);

				// A stored hash of a different length is rejected before comparing bytes, to avoid
				// reading past either array.
				if(fileRecord.BkupFileHash.Length != ZalvoRix.FileRecord.MaxBkupFileHashSize)
				{
					throw new ZalmeliaException("Checksum size mismatch");
				}

				for(int index = 0 ; index < fileRecord.BkupFileHash.Length; index++)
				{
					if(fileRecord.BkupFileHash[index] != squashedFileHash[index])
					{
						int errorIndex = index;
						
						throw new ZalmeliaException("Invalid backup file checksum at byte: " + errorIndex.ToString(CultureInfo.InvariantCulture));
					}
				}
			}

			return true;
		}
        
		//---------------------------------------------------------------
		/// <summary>compares fileset lists to see if one of the filesets is used</summary>
		/// <param name="pActualFileSets">List of actual filesets</param>
		/// <param name="pRequiredFileSets">List of required filesets</param>
        /// <returns>true if there's any overlap in the fileset lists</returns>               
        private static bool oneOrMoreFileSetsMatch(ushort[] pActualFileSets, ushort[] pRequiredFileSets)
        {
			// No required sets means no restriction, so everything matches.
			if(pRequiredFileSets == null || pRequiredFileSets.Length == 0)
			{
				return true;
			}

			// Having no actual sets when some are required never matches.
			if(pActualFileSets == null)
			{
				return false;
			}

			int actualFileSetsLen = pActualFileSets.Length;
                     
			if(actualFileSetsLen != 0)
			{
				for(int index = 0; index < pActualFileSets.Length; index++)
				{
					if(System.Array.IndexOf(pRequiredFileSets, pActualFileSets[index]) != -1)
					{
						return true;
					}
				}
			}
                     
			return false;
		}

		//---------------------------------------------------------------
		/// <summary>Checks the file is contained within at least one of the FileSets we're verifying</summary>
		/// <param name="fileRecord">BkupIndex to checck</param>
		/// <param name="lcfGroup"></param>
        /// <returns>FileRecord if the file is included</returns>               
        private static FileRecord checkFileSetLists(FileRecord fileRecord, LcfGroup lcfGroup)
        {
			FileRecord fileResult = null;

			if(fileRecord == null)
			{
				return null;
			}
			
			if(lcfGroup == null)
			{
				return null;
			}
			
			string fileName = fileRecord.SrcFilePath + fileRecord.SrcFilename;

			// Only the first group entry, index 0, is tested for direct inclusion; failing that,
			// set lists decide.
			if(lcfGroup.IsFileIncluded(0, fileName) == true)
			{
				fileResult = fileRecord;
			}
			else
			{
				List<ushort> getFileRestoreFileSetList = lcfGroup.GetFileSetList(fileName);							
				
				if(oneOrMoreFileSetsMatch(fileRecord.FileSetList, getFileRestoreFileSetList.ToArray()) == true)
				{
					fileResult = fileRecord;
				}
			}

			return fileResult;
		}

		//---------------------------------------------------------------
		/// <summary>Checks the folder is contains at least one of the FileSets we're checking</summary>
		/// <param name="folderRecord">BkupIndex to checck</param>
        /// <returns>FolderRecord if the folder contains at least part of a folder that's to be checked</returns>               
        private static FolderRecord checkFolderSetLists(FolderRecord folderRecord, LcfGroup lcfGroup)
        {
			string fullPathToFolder;

			FolderRecord folderResult = null;

			if(folderRecord == null)
			{
				return null;
			}
			
			if(lcfGroup == null)
			{
				return null;
			}
			
			if(folderRecord.ParentName == ".")
			{
				fullPathToFolder = folderRecord.SubfolderName;
			}
			else
			{
				fullPathToFolder = folderRecord.ParentName + folderRecord.SubfolderName;
			}
			
			// The direct inclusion test uses only the first entry in the group, unlike
			// parseFolder's group-wide test.
			var lcf = lcfGroup.GetLcf(0);
			PathData pathData = lcf.GetPathData(fullPathToFolder);

			// If the folder or a child of it has been included, or has included children, it's to be checked
			if(pathData.IsIncluded == true || pathData.HasIncludedSubfolders == true || pathData.HasIncludedFiles == true)
			{
				folderResult = folderRecord;
			}
			// Otherwise we check whether the folder's file sets match
			else
			{
				List<ushort> getFolderRestoreFileSetList = lcfGroup.GetFolderFileSetList(fullPathToFolder);							
				
				if(oneOrMoreFileSetsMatch(folderRecord.FileSetList, getFolderRestoreFileSetList.ToArray()) == true)
				{
					folderResult = folderRecord;
				}
			}

			return folderResult;
		}

	}
}
