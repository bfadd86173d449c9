/*
 * Wraps a native index database, reached through an unmanaged JetIndex pointer and Module1 calls,
 * that records backed-up files and their versions, folder records, a header record and registry
 * records. Instances are shared per index file: OpenBackupIndexObject looks in a static list of
 * reference-counted BackupObjectData entries and constructs a new BackupIndex only on the first
 * open of a filename, and ReleaseBackupIndexObject counts down and unloads the native index when
 * the count reaches zero. Methods that hand a record to the native side copy it into a freshly
 * allocated native record with a managedToUnmanaged helper, make the Module1.Jet call while
 * holding the per-instance m_LockObject, and free the native copy in a finally block. File lookups
 * take the version list from GetFileBackupVersions and pick one entry by version number or by a
 * cut-off time. Static helpers derive on-disk backup file paths and delete an index file together
 * with the engine's side files.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using StructureUtilsDotNet;
using ZalmeliaJet;
using ElvaTor;

namespace ZalvoRix
{
	public partial class BackupIndex : IDisposable 
	{
		#region "Public statics"
		/// <summary>
		/// Holds 65535 (ushort.MaxValue), the same value the lookups below pass to
		/// GetFileBackupVersions when they fetch a file's version list.
		/// </summary>
		public static Int32 GetAllVersions = ushort.MaxValue;
		#endregion

		#region "Private statics"
		/// <summary>
		/// Incremented once per constructor call, including calls that later fail validation.
		/// </summary>
		private static int m_InstanceCount = 0;
		/// <summary>
		/// Process-wide registry of open indexes, one entry per processed index filename; the list
		/// object itself is the lock used by OpenBackupIndexObject, ReleaseBackupIndexObject and
		/// GetBackupIndexObjectOpenCount.
		/// </summary>
		private static List<BackupObjectData> m_BackupObjectDataList = new List<BackupObjectData>();
		#endregion

		#region "Private vars"
		/// <summary>
		/// Processed full path of the index file, assigned only after the file has been opened or
		/// created successfully.
		/// </summary>
		private String m_BackupFilename;
		/// <summary>
		/// Processed index folder; it is also written into ReleaseBackupIndexObject's log lines.
		/// </summary>
		private String m_BackupPath;
		/// <summary>
		/// Native index object created by newJet; null before that and again after Unload,
		/// deleteJet or Dispose, and passed as the first argument to the Module1.Jet calls.
		/// </summary>
		unsafe private JetIndex* m_pJetIndex;
		/// <summary>
		/// Handed to each FileRecord built in GetNextBackupFileRecord.
		/// </summary>
		private ZalmeliaSecrets m_Secrets;
		/// <summary>
		/// Per-instance lock held around the record reads and writes, so one BackupIndex runs one
		/// such operation at a time.
		/// </summary>
		private Object m_LockObject;
		#endregion

		#region "Public methods"
        /// <summary>
        /// Carries failures out of this class; most methods catch what the native or IO layer
        /// throws and rethrow it as this type with the original as InnerException, and the
        /// serialization constructor lets it be deserialized.
        /// </summary>
        [Serializable]
        public class BackupIndexException : Exception
        {
	        public BackupIndexException() {}
	        public BackupIndexException(String msg,Exception inner) : base(msg,inner) {}
	        public BackupIndexException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	        public BackupIndexException(String msg) : base(msg){}
	        public override void GetObjectData(SerializationInfo info, StreamingContext context) {base.GetObjectData(info, context);}
        }

		/// <summary>
		/// Registry entry pairing a shared BackupIndex with its processed filename and the number
		/// of outstanding opens; a new entry starts at 1 because it is created by the open that
		/// constructed the index.
		/// </summary>
		public class BackupObjectData
		{
			private int m_RefCount;
			private BackupIndex m_BackupIndex;
			private String m_BackupFilename;

			public BackupObjectData (BackupIndex backupIndex, String backupFilename)
			{
				m_RefCount = 1;
				m_BackupIndex = backupIndex;
				m_BackupFilename = backupFilename;
			}

			public int RefCount
			{
				get
				{
					return (m_RefCount);
				}
				set
				{
					m_RefCount = value;
				}
			}

			public String BackupFilename
			{
				get
				{
					return (m_BackupFilename);
				}
				set
				{
					m_BackupFilename = value;
				}
			}

			public BackupIndex BackupIndex
			{
				get
				{
					return (m_BackupIndex);
				}
				set
				{
					m_BackupIndex = value;
				}
			}
		}

		/// <summary>
		/// Opens an existing index file, or creates one when it is missing and createIfNotPresent
		/// is true, after checking that the index folder exists. Folder and file checks throw
		/// BackupIndexException directly; anything failing after that point unloads the native
		/// instance and is rethrown wrapped, with the cause as InnerException.
		/// OpenBackupIndexObject calls this on the first open of a filename.
		/// </summary>
		unsafe public BackupIndex(String backupSetPathAndFilename, String indexBackupPath, [MarshalAs(UnmanagedType.U1)] Boolean createIfNotPresent,ZalmeliaSecrets secrets )
		{
			String databaseFilename = null;
			String folderName = null;
			String instanceString;
			FileStream sr;
			Byte [] hash;
			Boolean pathExists;
			String error1;
			Exception exception1 = null;

			m_LockObject = new Object();
			Monitor.Enter(m_LockObject);
			try
			{
				m_InstanceCount++;

				secrets = ZalmeliaSecrets.Default();
				m_Secrets = secrets;

				// get full path and filename
				String fullPathAndFilename = PathUtils.ProcessPath (backupSetPathAndFilename, true);

				// get backup folder
				String fullPath = PathUtils.ProcessPath (indexBackupPath, false);

				// Check that indexFileFolder is valid
				if (!Directory.Exists (fullPath))
				{
					error1 = "Invalid backup index path specified: ";
					if (fullPath != null) {
						error1 = error1 + fullPath;
					}
					throw new BackupIndexException (error1);
				}

				// Check for existence of index file
				pathExists = File.Exists (backupSetPathAndFilename);
				// A missing file is an error only when creation is not allowed; with
				// createIfNotPresent true the code continues to the create branch below.
				if (!pathExists && !createIfNotPresent) {
					throw new BackupIndexException ("Could not locate Index file: " + backupSetPathAndFilename);
				}

				try {
					// get the backup filename (without .bix)
					databaseFilename = Path.GetFileNameWithoutExtension (fullPathAndFilename);

					folderName = Path.GetDirectoryName (fullPathAndFilename);
					folderName = PathUtils.ProcessPath (folderName, false);
					// The native instance name is the index file's base name, an underscore and
					// the hex text of a keyed hash of its processed folder, so the folder becomes
					// part of the name and two index files with the same base name in different
					// folders are named apart.
					hash = SecurityUtils.SHA1HashFromString (folderName, ZalmeliaSecrets.Default ().Key, 4);
					instanceString = SecurityUtils.ByteArrayToHexString (hash);

					databaseFilename = databaseFilename + "_" + instanceString;

					// Setting the file to read-write only is a way of automatically determining if openFile will fail
					// because the file is already open
					if (pathExists) {
						sr = null;
						try {
							// Opening for read-write throws when another process holds the file;
							// that lands in the catch below before newJet has run, and the stream
							// is closed straight away in either case.
							sr = File.Open (fullPathAndFilename, FileMode.Open, FileAccess.ReadWrite);
						} finally {
							if (sr != null) {
								sr.Close ();
							}
						}
					}

					// create a new jet instance with the required name (this is passed to Ese)
					newJet (folderName, databaseFilename);

					// Create or open runs only after newJet has set up the native instance; a
					// missing file with createIfNotPresent false never reaches here because of the
					// earlier check.
					if (!pathExists) {
						// Only create an index file if we have been flagged to create it
						if (createIfNotPresent) {
							createIndexFile (fullPathAndFilename, fullPath);
						}
					} else {
						openIndexFile (fullPathAndFilename, fullPath);
					}

					// We have opened or created the file correctly if we get
					// to here.
					m_BackupPath = fullPath;
					// Both paths are stored only on success, so a failed construction never leaves
					// them set.
					m_BackupFilename = fullPathAndFilename;
				} catch (Exception e) {
					exception1 = e;

					// Releases the native instance if newJet got that far (otherwise the pointer
					// is null and this does nothing), then wraps the cause with both paths and the
					// flag in the message.
					Unload ();
					Boolean cine = createIfNotPresent;

					throw new BackupIndexException (
						"BackupIndex creation failed for " + backupSetPathAndFilename + " : " 
						+ indexBackupPath + " : CreateIfNotPresent=" + cine
						, exception1);
				}
			}
			finally
			{
				// Also runs for the folder and file checks, since those throws sit inside the
				// outer try.
				Monitor.Exit (m_LockObject);
			}
		}

		/// <summary>
		/// Disconnects and deletes the native index, then clears the pointer so a second call does
		/// nothing; deleteJet and Dispose repeat the same steps.
		/// </summary>
		unsafe private void Unload()
		{
			if (m_pJetIndex != null) {
				JetIndex* tempJetIndex = m_pJetIndex;
				Module1.DisconnectDatabase (tempJetIndex);
				Module1.delete (tempJetIndex);
			}

			m_pJetIndex = null;
		}

		/// <summary>
		/// Returns the shared instance for an index file, keyed by its processed full path and
		/// matched with String.Compare, which is case-sensitive. A repeat open bumps RefCount and
		/// returns the existing object without looking at indexBackupPath or createIfNotPresent.
		/// Example: two opens of the same path return the same object with RefCount 2, and each is
		/// balanced by one ReleaseBackupIndexObject.
		/// </summary>
		static public BackupIndex OpenBackupIndexObject (String backupSetPathAndFilename, String indexBackupPath, [MarshalAs(UnmanagedType.U1)] Boolean createIfNotPresent,ZalmeliaSecrets secrets)
		{
			secrets = ZalmeliaSecrets.Default();

			BackupObjectData bod;
			Monitor.Enter ((Object)m_BackupObjectDataList);

			Int32 refCount;
			BackupIndex backupIndex;
			String backupFilename;
			try
			{
				backupFilename = PathUtils.ProcessPath (backupSetPathAndFilename, true);

				foreach (BackupObjectData backupObjectData in m_BackupObjectDataList)
				{
					if (String.Compare (backupObjectData.BackupFilename, backupFilename) == 0) {
						refCount = backupObjectData.RefCount;
						backupIndex = backupObjectData.BackupIndex;

						refCount++;
						backupObjectData.RefCount = refCount;

						DiagHelper.LogMessage (DiagSeverity.Information, 
							"OpenBackupIndexObject: (Ref:" + backupObjectData.RefCount + ") " + backupSetPathAndFilename 
							+ " createIfNotPresent:" + createIfNotPresent);

						return (backupIndex);
					}
				}

				// Constructed while the list lock is held, so a concurrent open of the same file
				// waits and then finds this entry instead of building a second instance; if the
				// constructor throws, no entry is added.
				backupIndex = new BackupIndex (backupSetPathAndFilename, indexBackupPath, createIfNotPresent,secrets);

				bod = new BackupObjectData (backupIndex, backupFilename);
				m_BackupObjectDataList.Add (bod);

				DiagHelper.LogMessage (DiagSeverity.Information, 
					"OpenBackupIndexObject: (Ref:1)" + backupSetPathAndFilename 
					+ " createIfNotPresent:" + createIfNotPresent);

				return backupIndex;
			}
			finally
			{
				Monitor.Exit ((Object)m_BackupObjectDataList);
			}
		}

		/// <summary>
		/// Finds the entry by object identity and decrements its count; at zero the entry is
		/// removed and the native index unloaded. Example: after two opens, the first release
		/// leaves RefCount 1 and the object usable, the second removes the entry and unloads it.
		/// The list is changed inside the foreach only right before return, so enumeration never
		/// resumes over it. An instance that is not listed only produces a warning.
		/// </summary>
		static public void ReleaseBackupIndexObject (BackupIndex backupIndex)
		{
			if (m_BackupObjectDataList == null) {
				m_BackupObjectDataList = new List<BackupObjectData>();
			}

			Monitor.Enter ((Object)m_BackupObjectDataList);
			try
			{
				int refCount;
				foreach (BackupObjectData bod in m_BackupObjectDataList)
				{
					if (backupIndex == bod.BackupIndex) {
						refCount = bod.RefCount;
						refCount--;
						bod.RefCount = refCount;
						if (bod.RefCount == 0) {
							m_BackupObjectDataList.Remove (bod);

							// Remove unmanaged db object
							backupIndex.Unload ();
						}

						DiagHelper.LogMessage (DiagSeverity.Information, 
							"ReleaseBackupIndexObject: (Ref:" + bod.RefCount + ") "
							+ backupIndex.m_BackupPath);

						return;
					}
				}

				DiagHelper.LogMessage (DiagSeverity.Warning,"ReleaseBackupIndexObject backupIndex not found: "
					+ backupIndex.m_BackupPath);
			}
			finally
			{
				Monitor.Exit ((Object)m_BackupObjectDataList);
			}

			GC.Collect();
		}

		/// <summary>
		/// With a filename, returns that entry's RefCount, or 0 when it is not open; with null,
		/// returns the sum over all entries. Example: entries with counts 2 and 1 give 3 for null.
		/// </summary>
		static public int GetBackupIndexObjectOpenCount (String backupSetPathAndFilename)
		{
			if (m_BackupObjectDataList == null) {
				m_BackupObjectDataList = new List<BackupObjectData>();
			}

			Monitor.Enter ((Object)m_BackupObjectDataList);
			try
			{
				String backupFilename = null;
				int r = 0;

				if (backupSetPathAndFilename != null) {
					backupFilename = PathUtils.ProcessPath (backupSetPathAndFilename, true);
				}

				foreach (BackupObjectData backupObjectData in m_BackupObjectDataList)
				{
					if (backupSetPathAndFilename != null) {
						if (String.Compare (backupObjectData.BackupFilename, backupFilename) == 0) {
							return backupObjectData.RefCount;
						}
					} else {
						r = backupObjectData.RefCount + r;
					}
				}

				return r;
			}
			finally
			{
				Monitor.Exit ((Object)m_BackupObjectDataList);
			}
		}

		/// <summary>
		/// Deletes the index database file, then the engine side files in fullPath that match fixed
		/// name patterns, using one pattern set when the OS major version is 5 and another for
		/// every other version. A missing folder or file raises ArgumentException before anything
		/// is deleted; a failing delete throws and leaves the remaining files in place. Returns
		/// true whenever it finishes, and does not consult the registry of open indexes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		static public Boolean DeleteBackupIndex (String fullPath, String databaseFilename)
		{
			String fullPathAndFilename = PathUtils.ProcessPath (fullPath, false);
			String databaseFilenameC = PathUtils.ProcessPath (databaseFilename, true, false, true);

			// Delete the file
			String fn = fullPathAndFilename + databaseFilenameC;

			if (!Directory.Exists (fullPathAndFilename)) {
				throw new ArgumentException ("DeleteBackupIndex: fullPath must exist");
			}

			if (!File.Exists (fn)) {
				throw new ArgumentException ("DeleteBackupIndex: databaseFilename must exist");
			}

			File.Delete (fn);

			String[] names;

			//  1.) Logfile
			//  2.) Sys Directory
			//  3.) Checkpoint file
			//  4.) Tempdb file
			//  5.) Database file itself (done separately)

			if (Environment.OSVersion.Version.Major == 5) {
				names = Directory.GetFiles (fullPath, "cku*.log");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "res*.log");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "cku*.chk");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "temp*.edb");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "tmp*.edb");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}				
			} else {
				names = Directory.GetFiles (fullPath, "cku*.log");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "cku*.jtx");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "ckures*.jrs");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "cku*.jcp");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "temp*.edb");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "cku*.chk");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}

				names = Directory.GetFiles (fullPath, "tmp*.edb");
				for (int i = 0; i < names.Length; i++) {
					File.Delete (names [i]);
				}
			}

			return true;
		}

		/// <summary>
		/// Places each backup file in a subfolder named by the first byte of its FilenameHash
		/// written as two uppercase hex digits. Example: FilenameHash[0] = 0x3A and BkupFilename
		/// "f.bak" give the processed folder + "3A" + separator + "f.bak". An empty hash throws
		/// IndexOutOfRangeException.
		/// </summary>
		static public String GetBackupFilename (String bkupFolder, FileRecord fileRecord)
		{
			String backupFilename;

			Byte subfolder = fileRecord.FilenameHash [0];
			String folderName = subfolder.ToString ("X2");

			bkupFolder = PathUtils.ProcessPath (bkupFolder, false);

			backupFilename = bkupFolder + folderName + Path.DirectorySeparatorChar + fileRecord.BkupFilename;

			return backupFilename;
		}

		/// <summary>
		/// Same subfolder rule as GetBackupFilename, ending in FileRecord.GetBkupFilenameWildcard()
		/// instead of the stored backup name.
		/// </summary>
		static public String GetBackupFilenameWildcardVersion (String bkupFolder, FileRecord fileRecord)
		{
			String backupFilename;

			Byte subfolder = fileRecord.FilenameHash [0];
			String folderName = subfolder.ToString ("X2");

			bkupFolder = PathUtils.ProcessPath (bkupFolder, false);

			backupFilename = bkupFolder + folderName + Path.DirectorySeparatorChar + fileRecord.GetBkupFilenameWildcard ();

			return backupFilename;
		}

		/// <summary>
		/// The temporary name is the final backup path with ".cku" appended, so it sits in the same
		/// hash subfolder.
		/// </summary>
		static public String GetTempTxBackupFilename (String bkupFolder, FileRecord fileRecord)
		{
			return (GetBackupFilename(bkupFolder, fileRecord) + ".cku");
		}

		/// <summary>
		/// Builds a new FileRecord for the folder and filename with this index's secrets and passes
		/// it to initialiseFileRecord under the instance lock; failures come back wrapped with the
		/// folder and filename in the message.
		/// </summary>
		public FileRecord GetNextBackupFileRecord ( String folder, String filename)
		{
			Monitor.Enter (m_LockObject);

			// The ProcessPath results are not kept; folder and filename continue as passed in.
			PathUtils.ProcessPath (folder, false,true, true);
			PathUtils.ProcessPath (filename, true, false, true);

			try
			{
				// Replace D: with C: as all external paths we use are D: but internally we
				// use C: (referring to the VSS snapshot rather than live system)
				folder = PathUtils.SetDriveLetter (folder, 'C');

				FileRecord fileRecord = new FileRecord (filename, folder, m_Secrets);
				initialiseFileRecord (fileRecord);

				return fileRecord;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetNextBackupFileRecord error for: " + folder + "\\" + filename, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
			}
		}

		// Wrapper 1
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean AddBackupFileRecord (FileRecord fileRecord, [MarshalAs(UnmanagedType.U1)] Boolean updateIfPresent, List<Int64> folderCreationTimes, List<Int64> folderLastWriteTimes, [MarshalAs(UnmanagedType.U1)] Boolean updateTime)
		{
			// updateTime sets LastRecordWriteTime before the core overload runs: a plain add
			// copies the record's own BkupTime, an update takes the current UTC time in ticks.
			// With updateTime false the stored value is left unchanged.
			if (updateTime) {
				if (updateIfPresent == false) {
					fileRecord.LastRecordWriteTime = fileRecord.BkupTime;
				} else {
					DateTime dt = DateTime.Now;
					dt = dt.ToUniversalTime ();
					fileRecord.LastRecordWriteTime = dt.Ticks;
				}
			}

			return AddBackupFileRecord (fileRecord, updateIfPresent, folderCreationTimes, folderLastWriteTimes);
		}

		// Wrapper 2
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean AddBackupFileRecord (FileRecord fileRecord, [MarshalAs(UnmanagedType.U1)] Boolean updateIfPresent, [MarshalAs(UnmanagedType.U1)] Boolean updateTime)
		{
			// Same time stamping as the first wrapper, with null time lists so the core overload
			// builds default ones.
			if (updateTime) {
				if (updateIfPresent == false) {
					fileRecord.LastRecordWriteTime = fileRecord.BkupTime;
				} else {
					DateTime dt = DateTime.Now;
					dt = dt.ToUniversalTime ();
					fileRecord.LastRecordWriteTime = dt.Ticks;
				}
			}

			return AddBackupFileRecord (fileRecord, updateIfPresent, null,null);
		}

		// Wrapper 3
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean AddBackupFileRecord (FileRecord fileRecord, [MarshalAs(UnmanagedType.U1)] Boolean updateIfPresent)
		{
			// Leaves LastRecordWriteTime untouched and passes null time lists, so the core
			// overload builds default ones.
			return (AddBackupFileRecord (fileRecord, updateIfPresent, null, null));
		}

		/// <summary>
		/// Core add: normalises the source path, forces the record's own SrcFilePath to drive C,
		/// converts the record to native form and calls JetAddFileToIndex under the instance lock,
		/// returning its result. The caller's FileRecord keeps the changed SrcFilePath afterwards.
		/// Failures are wrapped as BackupIndexException, and the native copy is freed whether the
		/// call succeeds or throws.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean AddBackupFileRecord (FileRecord fileRecord, [MarshalAs(UnmanagedType.U1)] Boolean updateIfPresent, List<Int64> folderCreationTimes, List<Int64> folderLastWriteTimes)
		{
			Monitor.Enter (m_LockObject);

			FileRecordUM* pFileRecordUM = null;

			char[] delimiterChars = { Path.DirectorySeparatorChar };

			Exception exceptionHandling = null;

			try
			{
				PathUtils.ProcessPath (fileRecord.SrcFilename, true, false, false);

				// Force C: drive call
				String srcFilePath = PathUtils.ProcessPath (fileRecord.SrcFilePath, false, true, false);
				fileRecord.SrcFilePath = PathUtils.SetDriveLetter (fileRecord.SrcFilePath, 'C');

				// Converted after SetDriveLetter, so the native record carries the C: form of the
				// path.
				pFileRecordUM = managedToUnmanagedFileRecord (fileRecord);

				// If either list is null both are replaced with one zero per path segment.
				// Example: "D:\a\b" splits into three segments and yields three zeros in each
				// list; a trailing separator adds an empty fourth segment and a fourth zero.
				if (folderCreationTimes == null || folderLastWriteTimes == null) {
					// Break up folders
					string[] arrayPath = srcFilePath.Split (delimiterChars);

					folderCreationTimes = new List<Int64> ();
					folderLastWriteTimes = new List<Int64> ();

					for (int cc = 0; cc < arrayPath.Length; cc++) {
						folderCreationTimes.Add (0);
						folderLastWriteTimes.Add (0);
					}
				}

				Boolean success = Module1.JetAddFileToIndex (m_pJetIndex, pFileRecordUM, 
					updateIfPresent, folderCreationTimes, folderLastWriteTimes);

				return success;
			} 
			catch (Exception e) 
			{
				exceptionHandling = e;
				throw new BackupIndexException ("Error adding file to backup index", exceptionHandling);
			} 
			finally 
			{
				Monitor.Exit (m_LockObject);

				// The lock is released first; the native record is then torn down with
				// deleteFileRecordUM followed by delete, the pair used for every FileRecordUM
				// here.
				if (pFileRecordUM != null) {
					Module1.deleteFileRecordUM (pFileRecordUM);
					Module1.delete (pFileRecordUM);
				}
			}
		}

		/// <summary>
		/// Converts the record and asks JetRemoveFileFromIndex to drop it, returning the native
		/// result; the native copy is freed on success and on failure alike.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean RemoveBackupFile (FileRecord fileToRemove)
		{
			Monitor.Enter (m_LockObject);

			FileRecordUM* pFileRecordUM=null;

			try
			{
				pFileRecordUM=managedToUnmanagedFileRecord(fileToRemove);

				Boolean success=Module1.JetRemoveFileFromIndex(m_pJetIndex,pFileRecordUM);

				return(success);
			}
			catch (Exception e)
			{
				throw new BackupIndexException("Error removing file",e);
			}
			finally
			{
				Monitor.Exit(m_LockObject);

				if (pFileRecordUM!=null)
				{
					Module1.deleteFileRecordUM (pFileRecordUM);
					Module1.delete(pFileRecordUM);

					pFileRecordUM=null;
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean RemoveBackupFile (String folder, String filename)
		{
			if (folder == null)
			{
				throw new ArgumentNullException ("folder");
			}

			if (filename == null)
			{
				throw new ArgumentNullException ("filename");
			}

			Boolean removed = false;

			return (removed);
		}

		/// <summary>
		/// Counts the entries GetFileBackupVersions returns for ushort.MaxValue, the same call the
		/// path-based GetFileData and GetFileDataVersion make; any failure is wrapped with the
		/// folder and filename.
		/// </summary>
		public UInt32 NumVersions (String folder, String filename)
		{
			UInt32 num;
			try
			{
				num=(UInt32)GetFileBackupVersions(folder,filename, ushort.MaxValue).Count;
			}
			catch (Exception e)
			{
				throw new BackupIndexException("Failed to get number of versions of file " + folder + " " + filename, e);
			}

			return(num);
		}

		/// <summary>
		/// Writes 1 into the first byte of the native JetIndex object without taking m_LockObject,
		/// so it is not held up by another thread running an operation under that lock. It needs
		/// m_pJetIndex to be non-null, that is, the index still loaded.
		/// </summary>
		unsafe public void AbortCurrentOperation ()
		{
			*(SByte*)m_pJetIndex = 1;
		}

		/// <summary>
		/// Picks one stored version of the file identified by hashes and conflict numbers. A
		/// nonzero version takes priority: the first entry with exactly that version is returned,
		/// otherwise false. With version 0 and lastWriteTime nonzero, the highest version whose
		/// effective time is at or before lastWriteTime wins, effective time being BkupTime, or
		/// LastWriteTime while BkupTime is still 0; with both 0 the highest version wins.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetFileData (Byte[] filenameHash, UInt32 fileHashConflict, Byte[] folderHash, UInt32 folderHashConflict, Byte[] parentFolderHash, Int64 lastWriteTime, out FileRecord fileRecord,UInt32 version)
		{
			fileRecord = null;

			if (filenameHash == null) {
				throw new ArgumentNullException ("ArgumentNullException");
			}

			// The argument is unsigned, so this rejects only 0.
			if (fileHashConflict <= 0) {
				throw new ArgumentException ("File conflict number cannot be 0");
			}

			if (folderHash == null) {
				throw new ArgumentNullException ("folderHash");
			}

			if (parentFolderHash == null) {
				throw new ArgumentNullException ("parentFolderHash");
			}

			Monitor.Enter (m_LockObject);

			FileRecord fr2;
			FileRecord fileRecord2;

			UInt32 lastVersion;
			Boolean found;

			try {
				// Create dummy fileRecord
				fileRecord2 = new FileRecord ();
				fileRecord2.FilenameHash = filenameHash;
				fileRecord2.FileConflictNum = fileHashConflict;
				fileRecord2.FolderHash = folderHash;
				fileRecord2.FolderConflictNum = folderHashConflict;
				fileRecord2.ParentHash = parentFolderHash;

				// Get all the versions
				List<FileRecord> versions = GetFileBackupVersions (fileRecord2,false);
			
				lastVersion = 0;

				found = false;
				foreach (FileRecord fr in versions) {
					fr2 = fr;

					// If version is requested then this overrides lastWriteTime
					if (version > 0) {
						if (fr2.Version == version) {
							fileRecord = fr2;
							return true;
						}
						continue;
					}

					// First get all entries matching the version
					if (lastWriteTime != 0) {
						// Example with lastWriteTime 180: version 1 (BkupTime 100) qualifies,
						// version 2 (BkupTime 200) does not, version 3 (BkupTime 0, LastWriteTime
						// 150) qualifies, so version 3 is returned. Because the test is >=, a
						// later entry with an equal version replaces an earlier one.
						if (fr2.Version >= lastVersion) {
							// If last bkup time is 0 then bkup has not yet been completed, only valid to use bkup time if is not 0.
							if ((fr2.BkupTime == 0 && fr2.LastWriteTime <= lastWriteTime) || (fr2.BkupTime != 0 && fr2.BkupTime <= lastWriteTime)) {
								fileRecord = fr2;
								lastVersion = fr2.Version;
								found = true;
							}
						}
					} else {
						if (fr2.Version >= lastVersion) {
							fileRecord = fr2;
							lastVersion = fr2.Version;
							found = true;
						}
					}
				}

				if (found) {
					return true;
				} else {
					return false;
				}

			} catch (Exception e) {
				throw new BackupIndexException ("GetFileDataVersion failed: " + e.Message, e);
			} finally {
				Monitor.Exit (m_LockObject);
			}
		}

		/// <summary>
		/// Splits the argument with Path.GetDirectoryName and Path.GetFileName and hands over to
		/// the path and filename overload, so the same selection rules apply.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetFileData (String pathAndFilename, Int64 lastWriteTime, out FileRecord fileRecord)
		{
			PathUtils.ProcessPath (pathAndFilename, true,true, true);

			// re-run method - finding the version we need (or most likely version) - the last write time will ensure that
			// the file is not newer than previous requested
			String path;
			String filename;

			path = Path.GetDirectoryName (pathAndFilename);
			filename = Path.GetFileName (pathAndFilename);

			return GetFileData (path, filename, lastWriteTime, out fileRecord);
		}

		/// <summary>
		/// Same time-based selection as the hash overload, without the version shortcut, over the
		/// versions fetched by folder and filename.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetFileData (String path, String filename, Int64 lastWriteTime, out FileRecord fileRecord)
		{
			fileRecord = null;

			Monitor.Enter (m_LockObject);
			PathUtils.ProcessPath (path, false,true, true);
			PathUtils.ProcessPath (filename, true, false, true);

			FileRecord fileRecord2 = null;

			UInt32 lastVersion;
			Boolean found;
			int cc;

			try
			{
				found = false;
				lastVersion = 0;

				// Get all the versions
				List<FileRecord> versions=GetFileBackupVersions(path,filename,ushort.MaxValue);
			
				// Find the record with a matching lastwrite time - should only be one
				for (cc=0; cc<versions.Count; cc++)
				{
					fileRecord2=versions[cc];

					// First get all entries matching the version
					if (lastWriteTime!=0)
					{
						if (fileRecord2.Version>=lastVersion)
						{
							// If last bkup time is 0 then bkup has not yet been completed, only valid to use bkup time if is not 0.
							if ((fileRecord2.BkupTime == 0 && fileRecord2.LastWriteTime <= lastWriteTime) || (fileRecord2.BkupTime != 0 && fileRecord2.BkupTime <= lastWriteTime))
							{
 								fileRecord=fileRecord2;
								lastVersion=fileRecord2.Version;
								found=true;
							}
						}
					}
					else
					{
						if (fileRecord2.Version>=lastVersion)
						{
							fileRecord=fileRecord2;
							lastVersion=fileRecord2.Version;
							found=true;
						}
					}
				}

				if (found)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// The message reads lastWriteTime as UTC ticks and shows it converted to local
				// time.
				String s1 = "GetFileData failed for " + path + " " + filename +
					"LastWrite: " + new DateTime (lastWriteTime).ToLocalTime ().ToString ();
				throw new BackupIndexException (s1, e);
			}		
			finally
			{
				Monitor.Exit(m_LockObject);
			}
		}

		/// <summary>
		/// Returns the first entry in list order whose Version equals version; false when none
		/// matches.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetFileDataVersion (String pathAndFilename, UInt32 version, out FileRecord fileRecord)
		{
			fileRecord = null;

			Monitor.Enter(m_LockObject);
			PathUtils.ProcessPath (pathAndFilename, true,true, true);

			try
			{
				String path;
				String filename;
				path = Path.GetDirectoryName (pathAndFilename);
				filename = Path.GetFileName (pathAndFilename);

				// Get all the versions
				List<FileRecord> versions = GetFileBackupVersions (path, filename, ushort.MaxValue);
			
				foreach (FileRecord fr in versions) {
					if (fr.Version == version) {
						fileRecord = fr;
						return true;
					}
				}

				return false;

			} catch (Exception e) {
				throw new BackupIndexException ("GetFileDataVersion failed for " + pathAndFilename + " Version Requested: " + version, e);
			} finally {
				Monitor.Exit(m_LockObject);
			}
		}

		/// <summary>
		/// Calls the full overload with the constant 268435455 as its second argument and discards
		/// the item count it reports back.
		/// </summary>
		public List<FolderRecord> GetFoldersInFolder (String folder, UInt16 [] fileSetList)
		{
			UInt32 numItems = 0;
			return GetFoldersInFolder (folder, 268435455, ref numItems, fileSetList);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean RenameFolder (String oldFolder, String newFolder)
		{
			if (oldFolder == null)
			{
				throw new ArgumentNullException ("oldFolder");
			}

			if (newFolder == null)
			{
				throw new ArgumentNullException ("newFolder");
			}

			Boolean renamed = false;

			return (renamed);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean RenameFile (String folder, String oldFilename, String newFilename)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			if (oldFilename == null)
			{
				throw new ArgumentNullException ("oldFilename");
			}

			if (newFilename == null)
			{
				throw new ArgumentNullException ("newFilename");
			}

			Boolean renamed = false;

			return (renamed);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean CreateIndexFileBackup ()
		{
			Boolean backedUp = false;

			return (backedUp);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean CreateIndexFileCheckpoint ()
		{
			Boolean causedCheckpoint = false;

			return (causedCheckpoint);
		}

		/// <summary>
		/// Validates the caller's header fields, copies them onto a new HeaderRecord, converts that
		/// to native form and stores it with JetSetHeader. Argument checks throw
		/// ArgumentNullException or ArgumentException unwrapped, since they sit outside the inner
		/// try; conversion and native failures are wrapped. Fields not copied here, such as
		/// Signature, CreationTime and the counts, reach native form with the values a new
		/// HeaderRecord holds.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean SetHeader (SetHeaderRecord setHeaderRecord)
		{
			HeaderRecord headerRecord = null;
			HeaderRecordUM* pHeaderRecordUM=null;
			Exception exceptionHandling = null;

			Monitor.Enter(m_LockObject);

			pHeaderRecordUM = null;

			try
			{
				if (setHeaderRecord == null)
				{
					throw new ArgumentNullException("setHeaderRecord");
				}

				if (setHeaderRecord.Username == null)
				{
					throw new ArgumentNullException ("Username is null");
				}

				if (setHeaderRecord.BackupSetName == null)
				{
					throw new ArgumentNullException ("BackupSetName is null");
				}

				if (setHeaderRecord.VolumeLabel == null)
				{
					throw new ArgumentNullException ("VolumeLabel is null");
				}

				if (setHeaderRecord.VolumeSerialNumber == null)
				{
					throw new ArgumentNullException ("VolumeSerialNumber is null");
				}

				// All length limits are checked before any native memory is allocated.
				if (setHeaderRecord.BackupSetName.Length > HeaderRecord.MaxBackupSetNameSize)
				{
					throw new ArgumentException ("BackupSetName length too large");
				}

				if (setHeaderRecord.VolumeLabel.Length > HeaderRecord.MaxVolumeLabelSize)
				{
					throw new ArgumentException ("VolumeLabel length too large");
				}

				if (setHeaderRecord.VolumeSerialNumber.Length > HeaderRecord.MaxVolumeSerialNumberSize)
				{
					throw new ArgumentException ("VolumeSerialNumber length too large");
				}

				if (setHeaderRecord.Username.Length > HeaderRecord.MaxVolumeSerialNumberSize) {
					throw new ArgumentException ("Usermame length too large");
				}

				try
				{
					// Create dummy record
					headerRecord = new HeaderRecord();

					headerRecord.BackupSetName = setHeaderRecord.BackupSetName;
					headerRecord.BackupType = setHeaderRecord.BackupType;
					headerRecord.HasActiveBuddies = setHeaderRecord.HasActiveBuddies;
					headerRecord.HasBuddies = setHeaderRecord.HasBuddies;
					headerRecord.IsEnabled = setHeaderRecord.IsEnabled;
					headerRecord.HintDriveLetter = setHeaderRecord.HintDriveLetter;
					headerRecord.MajorWindowsVersion = setHeaderRecord.MajorWindowsVersion;
					headerRecord.MinorWindowsVersion = setHeaderRecord.MinorWindowsVersion;
					headerRecord.VolumeLabel = setHeaderRecord.VolumeLabel;
					headerRecord.VolumeSerialNumber = setHeaderRecord.VolumeSerialNumber;
					headerRecord.Username = setHeaderRecord.Username;
					headerRecord.VolumeAttributes = setHeaderRecord.VolumeAttributes;

					pHeaderRecordUM = managedToUnmanagedHeaderRecord (headerRecord);

					Boolean success = Module1.JetSetHeader (m_pJetIndex, pHeaderRecordUM, true);

					return (success);
				}
				catch (Exception e)
				{
					exceptionHandling = e;
					throw new BackupIndexException ("SetHeader failed", exceptionHandling);
				}
			}
			finally
			{
				Monitor.Exit(m_LockObject);

				// The lock is released before the native header is torn down with
				// deleteHeaderRecordUM and delete.
				if (pHeaderRecordUM != null)
				{
					Module1.deleteHeaderRecordUM (pHeaderRecordUM);
					Module1.delete (pHeaderRecordUM);
				}
			}
		}

		/// <summary>
		/// Rejects null or empty Data and a wildcard ID, Type or SubType, stamps the caller's
		/// record with the current UTC time in ticks, then inserts a native copy with
		/// JetInsertRegistryRecord. Validation errors escape unwrapped; conversion and insert
		/// failures are wrapped.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean AddRegistryRecord (RegistryRecord registryRecord)
		{
			Exception exceptionHandling = null;

			Monitor.Enter(m_LockObject);

			RegistryRecordUM* pRegistryRecordUM=null;
			UInt64 dataMemory;

			try
			{
				if (registryRecord == null)
				{
					throw new ArgumentNullException ("registryRecord cannot be null");
				}

				if (registryRecord.Data == null)
				{
					throw new ArgumentNullException ("registryRecord->Data cannot be null");
				}
				else
				{
					// 0 length data not allowed
					if (registryRecord.Data.Length == 0)
					{
						throw new ArgumentException ("registryRecord->Data cannot be 0 length");
					}
				}

				if (registryRecord.ID == RegistryRecord.Wildcard)
				{
					throw new ArgumentException ("ID cannot be a wildcard");
				}

				if (registryRecord.Type == RegistryRecord.Wildcard)
				{
					throw new ArgumentException ("Type cannot be a wildcard");
				}

				if (registryRecord.SubType == RegistryRecord.Wildcard)
				{
					throw new ArgumentException ("SubType cannot be a wildcard");
				}

				try
				{
					DateTime dt = DateTime.Now;
					dt = dt.ToUniversalTime ();
					registryRecord.LastRecordWriteTime = dt.Ticks;

					pRegistryRecordUM = managedToUnmanagedRegistryRecord (registryRecord);

					Boolean success = Module1.JetInsertRegistryRecord (m_pJetIndex, pRegistryRecordUM);

					return(success);
				}
				catch (Exception e)
				{
					exceptionHandling = e;
					throw new BackupIndexException ("Error adding registry record", exceptionHandling);
				}
			}
			finally
			{
				Monitor.Exit(m_LockObject);

				// Registry records are freed differently from the others: the copied data buffer
				// is released with freeUnmanagedData when its address is nonzero, then the record
				// itself is deleted.
				if (pRegistryRecordUM != null)
				{
					dataMemory=(UInt64)pRegistryRecordUM->Data;

					if (dataMemory!=0)
					{
						Module1.freeUnmanagedData (dataMemory);
					}
					
					Module1.delete (pRegistryRecordUM);
				}
			}
		}

		public List<RegistryRecord> GetRegistryRecords (UInt32 id, UInt32 type, UInt32 subType)
		{
			return (GetRegistryRecords (id, type, subType, 0, false, null));
		}

		/// <summary>
		/// Deletes registry records matching id, type and subType, where wildcards may only fill
		/// from the right: a wildcard ID needs all three wildcards, a wildcard type needs a
		/// wildcard subType. With W for the wildcard, (5, 2, 3), (5, 2, W), (5, W, W) and (W, W, W)
		/// pass; (5, W, 3) and (W, 2, W) throw ArgumentException. Native failures are wrapped with
		/// the three values.
		/// </summary>
		unsafe public void RemoveRegistryRecords (UInt32 id, UInt32 type, UInt32 subType)
		{
			Exception exceptionHandling = null;

			Monitor.Enter(m_LockObject);

			try
			{
				if (id == RegistryRecord.Wildcard)
				{
					if (type != RegistryRecord.Wildcard || subType != RegistryRecord.Wildcard)
					{
						throw new ArgumentException ("if id is wildcard then type and subType must be wildcard");
					}
				}

				if (type == RegistryRecord.Wildcard && subType != RegistryRecord.Wildcard)
				{
					throw new ArgumentException ("if type is wildcard the subType must be wildcard");
				}

				try
				{
					Module1.JetDeleteRegistryRecord (m_pJetIndex, id, type, subType);
				}
				catch (Exception e)
				{
					exceptionHandling = e;
					throw new BackupIndexException ("RemoveRegistryRecords failed for: "
						+ "ID:" + id + " type:" + type + " subtype:" + subType, exceptionHandling);
				}
			}
			finally
			{
				Monitor.Exit(m_LockObject);
			}
		}

		public String BackupPath
		{
			get
			{
				return (m_BackupPath);
			}
		}

		/// <summary>
		/// Converts both the existing and the replacement folder record and passes them to
		/// JetUpdateFolderRecord. If the second conversion throws, the finally block still frees
		/// the first native copy.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean UpdateFolderRecord (FolderRecord folderRecord, FolderRecord newFolderRecord)
		{
			Monitor.Enter (m_LockObject);

			FolderRecordUM* pFolderRecordUM = null;
			FolderRecordUM* pNewFolderRecordUM = null;

			try
			{
				pFolderRecordUM = managedToUnmanagedFolderRecord (folderRecord);
				pNewFolderRecordUM = managedToUnmanagedFolderRecord (newFolderRecord);

				Boolean success = Module1.JetUpdateFolderRecord (m_pJetIndex, pFolderRecordUM, pNewFolderRecordUM);

				return (success);
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("Error updating folder record", e);
			}
			finally
			{
				Monitor.Exit(m_LockObject);

				if (pFolderRecordUM != null)
				{
					Module1.deleteFolderRecordUM (pFolderRecordUM);
					Module1.delete (pFolderRecordUM);

					pFolderRecordUM = null;
				}

				if (pNewFolderRecordUM != null)
				{
					Module1.deleteFolderRecordUM (pNewFolderRecordUM);
					Module1.delete (pNewFolderRecordUM);

					pNewFolderRecordUM = null;
				}
			}
		}
		#endregion

		#region "Private methods"
		/// <summary>
		/// Same teardown as Unload, reporting true every time.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe private Boolean deleteJet ()
		{
			// Call the C++ unmanaged objects destructor (by deleting it of course)
			if (m_pJetIndex != null) {
				JetIndex* tempJetIndex = m_pJetIndex;
				Module1.DisconnectDatabase (tempJetIndex);
				Module1.delete (tempJetIndex);
			}

			m_pJetIndex = null;

			return true;
		}

		/// <summary>
		/// Allocates a raw 376-byte block with Module1.@new, constructs a FileRecordUM in it with
		/// the nothrow constructor, then copies the record's fields across, strings and byte arrays
		/// through Module1 setters. The constructed flag frees the raw block if construction
		/// throws, and a null allocation returns null. If copying fails, the partly filled record
		/// is torn down and the exception rethrown, so the caller owns a result only when this
		/// returns.
		/// </summary>
		unsafe private FileRecordUM* managedToUnmanagedFileRecord (FileRecord fileRecord)
		{
			FileRecordUM* fileRecordUM = null;
			FileRecordUM* pFileRecordUM = null;

			if (fileRecord == null)
			{
				throw new ArgumentNullException ("fileRecord");
			}

			try
			{
				FileRecordUM* pMemory = (FileRecordUM*)Module1.@new (376);
				Boolean constructed = false;
				try
				{
					if (pMemory != null) {
						fileRecordUM = Module1.FileRecordUM_FileRecordUM_nothrow (pMemory);
					} else {
						fileRecordUM = null;
					}

					constructed = true;
				}
				finally
				{
					if (!constructed) {
						Module1.delete (pMemory);
					}
				}

				pFileRecordUM=fileRecordUM;

				if (fileRecordUM != null)
				{
					fileRecordUM->StructVersion = fileRecord.StructureVersion;

					Module1.setWChar(fileRecord.SrcFilename,(std.wstring*)&fileRecordUM->SrcFilename);
					Module1.setWChar(fileRecord.SrcFilePath,(std.wstring*)&fileRecordUM->SrcFilePath);
					Module1.setWChar(fileRecord.ParentFolder,(std.wstring*)&fileRecordUM->ParentFolder);
					Module1.setWChar(fileRecord.SubFolder,(std.wstring*)&fileRecordUM->SubFolder);
					Module1.setByteArray(fileRecord.FilenameHash,fileRecordUM->FilenameHash);
					Module1.setByteArray(fileRecord.FolderHash,fileRecordUM->FolderHash);
					Module1.setByteArray(fileRecord.ParentHash,fileRecordUM->ParentHash);
					Module1.setUInt32Array(fileRecord.BuddyList,fileRecordUM->BuddyList);

					// FileSetIdentifier is built only when the record lists file sets; otherwise
					// it keeps whatever the constructor gave it.
					if (fileRecord.NumFileSets != 0)
					{
						fileRecordUM->FileSetIdentifier = Module1.createFileSetIdentifier(fileRecord.FileSetList);
					}

					fileRecordUM->BkupAttributes = (UInt32)fileRecord.BkupAttributes;
					fileRecordUM->FileAttributes = (UInt32)fileRecord.FileAttributes;
					fileRecordUM->BkupFileHashSize = (UInt32)fileRecord.BkupFileHashSize;
					Module1.setByteArray(fileRecord.BkupFileHash,fileRecordUM->BkupFileHash);
					fileRecordUM->OriginalFileHashSize = (UInt32)fileRecord.OriginalFileHashSize;
					Module1.setByteArray(fileRecord.OriginalFileHash,fileRecordUM->OriginalFileHash);
					fileRecordUM->NumFileSets = (UInt32)fileRecord.NumFileSets;
					fileRecordUM->Reserved = (UInt32)fileRecord.Reserved;
					fileRecordUM->FileConflictNum = (UInt32)fileRecord.FileConflictNum;
					fileRecordUM->FolderConflictNum = (UInt32)fileRecord.FolderConflictNum;
					fileRecordUM->NumBuddies = (UInt32)fileRecord.NumBuddies;
					fileRecordUM->Version = (UInt32)fileRecord.Version;
					fileRecordUM->CreationTime = fileRecord.CreationTime;
					fileRecordUM->LastWriteTime = fileRecord.LastWriteTime;
					fileRecordUM->OriginalFileSize = fileRecord.OriginalFileSize;
					fileRecordUM->BackupFileSize = fileRecord.BackupFileSize;
					fileRecordUM->FullBackupFileSize = fileRecord.FullBackupFileSize;
					fileRecordUM->LastRecordWriteTime = fileRecord.LastRecordWriteTime;
					fileRecordUM->BkupTime = (Int64)fileRecord.BkupTime;

					return (fileRecordUM);
				}
				else
				{
					return (null);
				}    
			}
			catch (Exception) 
			{
				if (pFileRecordUM != null)
				{
					Module1.deleteFileRecordUM (pFileRecordUM);
					Module1.delete (pFileRecordUM);
				}

				throw;
			}
		}

		/// <summary>
		/// Same allocate, construct, copy and clean-up pattern as the file record conversion, with
		/// a 136-byte block; here FileSetIdentifier is built every time, even with NumFileSets 0.
		/// </summary>
		unsafe private FolderRecordUM* managedToUnmanagedFolderRecord (FolderRecord folderRecord)
		{
			FolderRecordUM* folderRecordUM = null;
			FolderRecordUM* pFolderRecordUM = null;

			if (folderRecord == null)
			{
				throw new ArgumentNullException ("folderRecord");
			}

			try
			{
				FolderRecordUM* pMemory = (FolderRecordUM*)Module1.@new (136);
				Boolean constructed = false;
				try
				{
					if (pMemory != null) {
						folderRecordUM = Module1.FolderRecordUM_FolderRecordUM_nothrow (pMemory);
					} else {
						folderRecordUM = null;
					}

					constructed = true;
				}
				finally
				{
					if (!constructed) {
						Module1.delete (pMemory);
					}
				}

				pFolderRecordUM=folderRecordUM;

				if (folderRecordUM != null)
				{
					Module1.setByteArray(folderRecord.SubfolderHash,folderRecordUM->SubfolderHash);
					folderRecordUM->SubfolderHashConflict = folderRecord.SubfolderHashConflict;
					Module1.setWChar(folderRecord.SubfolderName,(std.wstring*)&folderRecordUM->SubfolderName);

					Module1.setByteArray(folderRecord.ParentHash,folderRecordUM->ParentHash);
					Module1.setWChar(folderRecord.ParentName,(std.wstring*)&folderRecordUM->ParentName);

					folderRecordUM->FileCount = folderRecord.FileCount;
					folderRecordUM->VersionCount = folderRecord.VersionCount;
					folderRecordUM->DeletedFileCount = folderRecord.DeletedFileCount;
					folderRecordUM->RemovedFileCount = folderRecord.RemovedFileCount;
					folderRecordUM->NumFileSets = folderRecord.NumFileSets;
					folderRecordUM->FileSetIdentifier = Module1.createFileSetIdentifier(folderRecord.FileSetList);
					folderRecordUM->CreationTime = folderRecord.CreationTime;
					folderRecordUM->LastWriteTime = folderRecord.LastWriteTime;
					folderRecordUM->DirAttributes = folderRecord.DirAttributes;
					folderRecordUM->LastRecordWriteTime = folderRecord.LastRecordWriteTime;

					return (folderRecordUM);
				}
				else
				{
					return (null);
				}    
			}
			catch (Exception) 
			{
				if (pFolderRecordUM != null)
				{
					Module1.deleteFolderRecordUM (pFolderRecordUM);
					Module1.delete (pFolderRecordUM);
				}

				throw;
			}
		}

		/// <summary>
		/// Same pattern for header records with a 200-byte block, including the signature,
		/// structure version and database version fields that SetHeader leaves at their defaults.
		/// </summary>
		unsafe private HeaderRecordUM* managedToUnmanagedHeaderRecord (HeaderRecord headerRecord)
		{
			HeaderRecordUM* headerRecordUM = null;
			HeaderRecordUM* pHeaderRecordUM = null;

			if (headerRecord == null)
			{
				throw new ArgumentNullException ("headerRecord");
			}

			try
			{
				HeaderRecordUM* pMemory = (HeaderRecordUM*)Module1.@new (200);
				Boolean constructed = false;
				try
				{
					if (pMemory != null) {
						headerRecordUM = Module1.HeaderRecordUM_HeaderRecordUM_nothrow (pMemory);
					} else {
						headerRecordUM = null;
					}

					constructed = true;
				}
				finally
				{
					if (!constructed) {
						Module1.delete (pMemory);
					}
				}

				pHeaderRecordUM=headerRecordUM;

				if (headerRecordUM != null)
				{
					Module1.setWChar(headerRecord.Signature,(std.wstring*)&headerRecordUM->Signature);

					headerRecordUM->MajorStructVersion = headerRecord.MajorStructureVersion;
					headerRecordUM->MinorStructVersion = headerRecord.MinorStructureVersion;

					headerRecordUM->MajorWindowsVersion = headerRecord.MajorWindowsVersion;
					headerRecordUM->MinorWindowsVersion = headerRecord.MinorWindowsVersion;

					headerRecordUM->CreationTime = headerRecord.CreationTime;
					headerRecordUM->NumFolders = headerRecord.NumFolders;
					headerRecordUM->NumFiles = headerRecord.NumFiles;

					Module1.setWChar(headerRecord.Username,(std.wstring*)&headerRecordUM->Username);

					Module1.setWChar(headerRecord.BackupSetName,(std.wstring*)&headerRecordUM->BackupSetName);

					headerRecordUM->BackupType = headerRecord.BackupType;
					headerRecordUM->IsEnabled = headerRecord.IsEnabled;
					headerRecordUM->HasBuddies = headerRecord.HasBuddies;
					headerRecordUM->HasActiveBuddies = headerRecord.HasActiveBuddies;

					Module1.setWChar(headerRecord.VolumeLabel,(std.wstring*)&headerRecordUM->VolumeLabel);

					Module1.setWChar(headerRecord.VolumeSerialNumber,(std.wstring*)&headerRecordUM->VolumeSerialNumber);

					headerRecordUM->HintDriveLetter = headerRecord.HintDriveLetter;
					headerRecordUM->VolumeAttributes = headerRecord.VolumeAttributes;

					headerRecordUM->DatabaseVersion = headerRecord.DatabaseVersion;

					return(headerRecordUM);
				}
				else
				{
					return (null);
				}
			}
			catch (Exception) 
			{
				if (pHeaderRecordUM != null)
				{
					Module1.deleteHeaderRecordUM (pHeaderRecordUM);
					Module1.delete (pHeaderRecordUM);
				}

				throw;
			}
		}

		/// <summary>
		/// Same pattern with a 40-byte block; Data is copied into a native buffer by
		/// copyToUnmanagedData, and DataSize is its length or 0 when Data is null. On failure the
		/// data buffer is freed before the record.
		/// </summary>
		unsafe private RegistryRecordUM *managedToUnmanagedRegistryRecord (RegistryRecord registryRecord)
		{
			RegistryRecordUM* registryRecordUM = null;
			RegistryRecordUM* pRegistryRecordUM = null;

			if (registryRecord == null)
			{
				throw new ArgumentNullException("managedToUnmanagedRegistryRecord: registryRecord null");
			}

			try
			{
				RegistryRecordUM* pMemory = (RegistryRecordUM*)Module1.@new (40);
				Boolean constructed = false;
				try
				{
					if (pMemory != null) {
						registryRecordUM = Module1.RegistryRecordUM_RegistryRecordUM_nothrow (pMemory);
					} else {
						registryRecordUM = null;
					}

					constructed = true;
				}
				finally
				{
					if (!constructed) {
						Module1.delete (pMemory);
					}
				}

				pRegistryRecordUM=registryRecordUM;

				if (registryRecordUM != null)
				{
					registryRecordUM->Data = Module1.copyToUnmanagedData(registryRecord.Data);
					registryRecordUM->ID=registryRecord.ID;
					registryRecordUM->Type = registryRecord.Type;
					registryRecordUM->SubType = registryRecord.SubType;
					registryRecordUM->Attributes = registryRecord.Attributes;
					registryRecordUM->LastRecordWriteTime = registryRecord.LastRecordWriteTime;

					if (registryRecord.Data != null)
					{
						registryRecordUM->DataSize = (UInt32)registryRecord.Data.Length;
					}
					else
					{
						registryRecordUM->DataSize = 0;
					}
				}

				return (registryRecordUM);
			}
			catch (Exception) 
			{
				if (pRegistryRecordUM != null)
				{
					UInt64 dataMemory=(UInt64)pRegistryRecordUM->Data;

					if (dataMemory!=0)
					{
						Module1.freeUnmanagedData (dataMemory);
					}

					Module1.delete (pRegistryRecordUM);
				}

				throw;
			}
		}

		/// <summary>
		/// Builds a managed RegistryRecord from a native one, copying DataSize bytes one at a time
		/// from the Data pointer into a new array; DataSize 0 gives an empty array. The pointer
		/// must be readable for DataSize bytes.
		/// </summary>
		unsafe private RegistryRecord unmanagedToManagedRegistryRecord (RegistryRecordUM* pRegistryRecordUM)
		{
			RegistryRecord registryRecordManaged = new RegistryRecord();

			registryRecordManaged.ID=pRegistryRecordUM->ID;
			registryRecordManaged.Type=pRegistryRecordUM->Type;
			registryRecordManaged.SubType=pRegistryRecordUM->SubType;
			registryRecordManaged.Attributes=pRegistryRecordUM->Attributes;

			UInt32 num; 
			UInt32 numBytes2; 
			Byte[] dataBytes;
			Byte* ptrData;

			numBytes2=pRegistryRecordUM->DataSize;
			dataBytes = new Byte[numBytes2];
			ptrData = (Byte*)pRegistryRecordUM->Data;

			// Copy data in complete buffer
			num=0;
			while (num<numBytes2)
			{
				dataBytes[num]=ptrData[num];
				num++;
			}

			// Assign data to managed object
			registryRecordManaged.Data=dataBytes;

			// Assign last record write time
			registryRecordManaged.LastRecordWriteTime=pRegistryRecordUM->LastRecordWriteTime;

			return (registryRecordManaged);
		}
		#endregion

		#region "Destructors"
		/// <summary>
		/// With disposing true, disconnects and deletes the native index and clears the pointer,
		/// the same steps as Unload; with false it does nothing. It does not touch the shared
		/// registry, so a listed instance keeps its entry and RefCount.
		/// </summary>
		unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
		{
			if (disposing) 
			{
				if (m_pJetIndex != null ) 
				{
					// call the C++ objects destructor
					JetIndex* tempJetIndex=m_pJetIndex;
					Module1.DisconnectDatabase (tempJetIndex);
					Module1.delete(tempJetIndex);
				}
				m_pJetIndex = null;
			}
		}

		/// <summary>
		/// Releases the native index through Dispose(true), then suppresses finalization for this
		/// object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} 
		#endregion
	}
}
