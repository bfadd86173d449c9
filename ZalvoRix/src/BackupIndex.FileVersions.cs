using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using StructureUtilsDotNet;
using ZalmeliaJet;
using ElvaTor;

namespace ZalvoRix
{
	public partial class BackupIndex
	{
		#region "Public methods"
		/// <summary>
		/// Every version of the file, lowest version first.
		/// </summary>
		public List<FileRecord> GetFileBackupVersions (FileRecord fileRecord)
		{
			return (GetFileBackupVersions (fileRecord, true));
		}

		/// <summary>
		/// Versions of the file the record's hashes and conflict numbers name, lowest version first.
		/// Versions flagged removed are left out unless includeRemoved is set.
		/// </summary>
		unsafe public List<FileRecord> GetFileBackupVersions (FileRecord fileRecord, [MarshalAs(UnmanagedType.U1)] Boolean includeRemoved)
		{
			Monitor.Enter (m_LockObject);
			try
			{
				List<FileRecord> versions = new List<FileRecord> ();
				foreach (FileRecord fr in getVersions (fileRecord)) {
					if (includeRemoved || !fr.IsRemoved) {
						versions.Add (fr);
					}
				}
				return versions;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetFileBackupVersions failed", e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
			}
		}

		/// <summary>
		/// Versions of the named file, lowest version first, at most maxVersions of them (a
		/// negative maxVersions returns all).
		/// </summary>
		public List<FileRecord> GetFileBackupVersions (String folder, String filename, Int32 maxVersions)
		{
			Monitor.Enter (m_LockObject);
			try
			{
				FileRecord key = new FileRecord (filename, folder, m_Secrets);
				List<FileRecord> versions = new List<FileRecord> ();
				foreach (FileRecord fr in getVersions (key)) {
					if (sameName (fr.SrcFilePath, key.SrcFilePath) && sameName (fr.SrcFilename, key.SrcFilename)
						&& (maxVersions < 0 || versions.Count < maxVersions)) {
						versions.Add (fr);
					}
				}
				return versions;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetFileBackupVersions failed for " + folder + " " + filename, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
			}
		}

		/// <summary>
		/// Sub-folders of folder ("." gives the roots) sharing a file set with fileSetList (null for
		/// all), ordered by name. numItems receives how many there are; at most maxItems come back.
		/// </summary>
		unsafe public List<FolderRecord> GetFoldersInFolder (String folder, UInt32 maxItems, ref UInt32 numItems, UInt16 [] fileSetList)
		{
			Monitor.Enter (m_LockObject);
			FolderRecordUM* pKey = null;
			try
			{
				pKey = managedToUnmanagedFolderRecord (new FolderRecord (folder, m_Secrets));
				List<FolderRecord> folders = new List<FolderRecord> ();
				numItems = 0;
				foreach (IntPtr p in toIntPtrs (Module1.JetGetFoldersInFolder (m_pJetIndex, pKey))) {
					FolderRecord fr = unmanagedToManagedFolderRecord ((FolderRecordUM*)p);
					if (inFileSets (fr.FileSetList, fileSetList)) {
						numItems++;
						if (folders.Count < maxItems) {
							folders.Add (fr);
						}
					}
				}
				return folders;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetFoldersInFolder failed for " + folder, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
				freeFolderRecordUM (pKey);
			}
		}

		/// <summary>
		/// The highest version of each file in the folder, ordered by name, leaving out files whose
		/// highest version has any of the attributesToSkip flags or shares no file set with
		/// fileSetList (null for all). numItems receives how many there are; at most maxItems come back.
		/// </summary>
		unsafe public List<FileRecord> GetFilesInFolder (String folder, UInt32 maxItems, ref UInt32 numItems, UInt16 [] fileSetList, UInt32 attributesToSkip)
		{
			Monitor.Enter (m_LockObject);
			FolderRecordUM* pKey = null;
			try
			{
				pKey = managedToUnmanagedFolderRecord (new FolderRecord (folder, m_Secrets));
				List<FileRecord> files = new List<FileRecord> ();
				numItems = 0;
				foreach (FileRecord fr in toFileRecords (Module1.JetGetFilesInFolder (m_pJetIndex, pKey))) {
					if ((fr.BkupAttributes & attributesToSkip) == 0 && inFileSets (fr.FileSetList, fileSetList)) {
						numItems++;
						if (files.Count < maxItems) {
							files.Add (fr);
						}
					}
				}
				return files;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetFilesInFolder failed for " + folder, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
				freeFolderRecordUM (pKey);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetFolder (String folder, out FolderRecord folderRecord)
		{
			folderRecord = null;
			Monitor.Enter (m_LockObject);
			FolderRecordUM* pKey = null;
			FolderRecordUM* pFound = null;
			try
			{
				pKey = managedToUnmanagedFolderRecord (new FolderRecord (folder, m_Secrets));
				pFound = Module1.JetGetFolder (m_pJetIndex, pKey);
				if (pFound != null) {
					// The conversion frees the record.
					FolderRecordUM* p = pFound;
					pFound = null;
					folderRecord = unmanagedToManagedFolderRecord (p);
				}
				return (folderRecord != null);
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetFolder failed for " + folder, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
				freeFolderRecordUM (pKey);
				freeFolderRecordUM (pFound);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public Boolean GetHeader (out HeaderRecord headerRecord)
		{
			headerRecord = null;
			Monitor.Enter (m_LockObject);
			HeaderRecordUM* p = null;
			try
			{
				p = Module1.JetGetHeader (m_pJetIndex);
				headerRecord = new HeaderRecord ();
				headerRecord.Signature = Module1.getWChar (&p->Signature);
				headerRecord.MajorStructureVersion = p->MajorStructVersion;
				headerRecord.MinorStructureVersion = p->MinorStructVersion;
				headerRecord.MajorWindowsVersion = p->MajorWindowsVersion;
				headerRecord.MinorWindowsVersion = p->MinorWindowsVersion;
				headerRecord.CreationTime = p->CreationTime;
				headerRecord.NumFolders = p->NumFolders;
				headerRecord.NumFiles = p->NumFiles;
				headerRecord.Username = Module1.getWChar (&p->Username);
				headerRecord.BackupSetName = Module1.getWChar (&p->BackupSetName);
				headerRecord.BackupType = p->BackupType;
				headerRecord.IsEnabled = p->IsEnabled;
				headerRecord.HasBuddies = p->HasBuddies;
				headerRecord.HasActiveBuddies = p->HasActiveBuddies;
				headerRecord.VolumeLabel = Module1.getWChar (&p->VolumeLabel);
				headerRecord.VolumeSerialNumber = Module1.getWChar (&p->VolumeSerialNumber);
				headerRecord.HintDriveLetter = p->HintDriveLetter;
				headerRecord.VolumeAttributes = p->VolumeAttributes;
				headerRecord.DatabaseVersion = p->DatabaseVersion;
				return true;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetHeader failed", e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
				if (p != null) {
					Module1.deleteHeaderRecordUM (p);
					Module1.delete (p);
				}
			}
		}

		/// <summary>
		/// Records matching the key (RegistryRecord.Wildcard matches any value) written after since.
		/// With encrypt set, the records come back as encrypted copies.
		/// </summary>
		unsafe public List<RegistryRecord> GetRegistryRecords (UInt32 id, UInt32 type, UInt32 subType, Int64 since, [MarshalAs(UnmanagedType.U1)] Boolean encrypt, ZalmeliaSecrets secrets)
		{
			Monitor.Enter (m_LockObject);
			RegistryRecordUM*[] found = null;
			try
			{
				List<RegistryRecord> records = new List<RegistryRecord> ();
				found = Module1.JetGetRegistryRecords (m_pJetIndex, id, type, subType, RegistryRecord.Wildcard);
				foreach (IntPtr p in toIntPtrs (found)) {
					RegistryRecord rr = unmanagedToManagedRegistryRecord ((RegistryRecordUM*)p);
					if (rr.LastRecordWriteTime > since) {
						records.Add (encrypt && !rr.IsEncrypted ? rr.CloneEncrypted (secrets) : rr);
					}
				}
				return records;
			}
			catch (Exception e)
			{
				throw new BackupIndexException ("GetRegistryRecords failed for ID:" + id + " type:" + type + " subtype:" + subType, e);
			}
			finally
			{
				Monitor.Exit (m_LockObject);
				if (found != null) {
					foreach (IntPtr p in toIntPtrs (found)) {
						Module1.freeUnmanagedData ((UInt64)((RegistryRecordUM*)p)->Data);
						Module1.delete ((void*)p);
					}
				}
			}
		}
		#endregion

		#region "Private methods"
		unsafe private void newJet (String folder, String instance)
		{
			m_pJetIndex = Module1.JetIndex_JetIndex_nothrow ((JetIndex*)Module1.@new ((UInt32)sizeof (JetIndex)));
		}

		/// <summary>
		/// A new index holds a header stamped with its creation time and no other records.
		/// </summary>
		unsafe private void createIndexFile (String indexFile, String folder)
		{
			HeaderRecord headerRecord = new HeaderRecord ();
			headerRecord.CreationTime = DateTime.Now.ToUniversalTime ().Ticks;
			HeaderRecordUM* p = managedToUnmanagedHeaderRecord (headerRecord);
			try
			{
				Module1.CreateDatabase (m_pJetIndex, indexFile, p);
			}
			finally
			{
				Module1.deleteHeaderRecordUM (p);
				Module1.delete (p);
			}
		}

		unsafe private void openIndexFile (String indexFile, String folder)
		{
			Module1.ConnectDatabase (m_pJetIndex, indexFile);
		}

		/// <summary>
		/// Gives a new record the next version of its file and the file's conflict numbers. A file
		/// new to the index whose hashes match another file's gets the next free file conflict number.
		/// </summary>
		private void initialiseFileRecord (FileRecord fileRecord)
		{
			uint version = 0;
			uint fileConflictNum = 0;
			uint maxFileConflictNum = 0;
			uint folderConflictNum = 1;

			foreach (FileRecord fr in getVersions (fileRecord)) {
				if (sameName (fr.SrcFilePath, fileRecord.SrcFilePath) && sameName (fr.SrcFilename, fileRecord.SrcFilename)) {
					fileConflictNum = fr.FileConflictNum;
					folderConflictNum = fr.FolderConflictNum;
					version = Math.Max (version, fr.Version);
				}
				maxFileConflictNum = Math.Max (maxFileConflictNum, fr.FileConflictNum);
			}

			fileRecord.FileConflictNum = fileConflictNum != 0 ? fileConflictNum : maxFileConflictNum + 1;
			fileRecord.FolderConflictNum = folderConflictNum;
			fileRecord.Version = version + 1;
			fileRecord.BkupFilename = fileRecord.SetGetBkupFilename ();
		}

		unsafe private List<FileRecord> getVersions (FileRecord key)
		{
			FileRecordUM* pKey = managedToUnmanagedFileRecord (key);
			try
			{
				return toFileRecords (Module1.JetGetFileVersions (m_pJetIndex, pKey));
			}
			finally
			{
				Module1.deleteFileRecordUM (pKey);
				Module1.delete (pKey);
			}
		}

		static private Boolean sameName (String a, String b)
		{
			return String.Equals (a, b, Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		static private Boolean inFileSets (UInt16 [] fileSets, UInt16 [] wanted)
		{
			if (wanted == null) {
				return true;
			}
			foreach (UInt16 id in fileSets ?? new UInt16 [0]) {
				if (Array.IndexOf (wanted, id) >= 0) {
					return true;
				}
			}
			return false;
		}

		unsafe static private IntPtr[] toIntPtrs (FileRecordUM*[] pointers)
		{
			IntPtr[] result = new IntPtr[pointers.Length];
			for (int i = 0; i < pointers.Length; i++) {
				result [i] = (IntPtr)pointers [i];
			}
			return result;
		}

		unsafe static private IntPtr[] toIntPtrs (FolderRecordUM*[] pointers)
		{
			IntPtr[] result = new IntPtr[pointers.Length];
			for (int i = 0; i < pointers.Length; i++) {
				result [i] = (IntPtr)pointers [i];
			}
			return result;
		}

		unsafe static private IntPtr[] toIntPtrs (RegistryRecordUM*[] pointers)
		{
			IntPtr[] result = new IntPtr[pointers.Length];
			for (int i = 0; i < pointers.Length; i++) {
				result [i] = (IntPtr)pointers [i];
			}
			return result;
		}

		/// <summary>
		/// Converts and frees the native records.
		/// </summary>
		unsafe private List<FileRecord> toFileRecords (FileRecordUM*[] found)
		{
			List<FileRecord> records = new List<FileRecord> ();
			Exception failure = null;
			foreach (IntPtr p in toIntPtrs (found)) {
				FileRecordUM* pFileRecordUM = (FileRecordUM*)p;
				try {
					if (failure == null) {
						records.Add (unmanagedToManagedFileRecord (pFileRecordUM));
					}
				} catch (Exception e) {
					failure = e;
				} finally {
					Module1.deleteFileRecordUM (pFileRecordUM);
					Module1.delete (pFileRecordUM);
				}
			}
			if (failure != null) {
				throw failure;
			}
			return records;
		}

		unsafe private FileRecord unmanagedToManagedFileRecord (FileRecordUM* p)
		{
			FileRecord fileRecord = new FileRecord ();
			fileRecord.StructureVersion = p->StructVersion;
			fileRecord.SrcFilename = Module1.getWChar (&p->SrcFilename);
			fileRecord.SrcFilePath = Module1.getWChar (&p->SrcFilePath);
			fileRecord.ParentFolder = Module1.getWChar (&p->ParentFolder);
			fileRecord.SubFolder = Module1.getWChar (&p->SubFolder);
			fileRecord.FilenameHash = Module1.getByteArray (p->FilenameHash, (UInt32)FolderRecord.HashSize);
			fileRecord.FolderHash = Module1.getByteArray (p->FolderHash, (UInt32)FolderRecord.HashSize);
			fileRecord.ParentHash = Module1.getByteArray (p->ParentHash, (UInt32)FolderRecord.HashSize);
			fileRecord.NumBuddies = p->NumBuddies;
			fileRecord.BuddyList = Module1.getUInt32Array (p->BuddyList, p->NumBuddies);
			fileRecord.FileSetList = Module1.getFileSetList (p->FileSetIdentifier, p->NumFileSets);
			fileRecord.BkupAttributes = p->BkupAttributes;
			fileRecord.FileAttributes = p->FileAttributes;
			fileRecord.BkupFileHash = Module1.getByteArray (p->BkupFileHash, p->BkupFileHashSize);
			fileRecord.OriginalFileHash = Module1.getByteArray (p->OriginalFileHash, p->OriginalFileHashSize);
			fileRecord.Reserved = p->Reserved;
			fileRecord.FileConflictNum = p->FileConflictNum;
			fileRecord.FolderConflictNum = p->FolderConflictNum;
			fileRecord.Version = p->Version;
			fileRecord.CreationTime = p->CreationTime;
			fileRecord.LastWriteTime = p->LastWriteTime;
			fileRecord.OriginalFileSize = p->OriginalFileSize;
			fileRecord.BackupFileSize = p->BackupFileSize;
			fileRecord.FullBackupFileSize = p->FullBackupFileSize;
			fileRecord.LastRecordWriteTime = p->LastRecordWriteTime;
			fileRecord.BkupTime = p->BkupTime;
			fileRecord.BkupFilename = fileRecord.SetGetBkupFilename ();
			return fileRecord;
		}

		/// <summary>
		/// Converts and frees the native record.
		/// </summary>
		unsafe private FolderRecord unmanagedToManagedFolderRecord (FolderRecordUM* p)
		{
			try
			{
				FolderRecord folderRecord = new FolderRecord ();
				folderRecord.SubfolderHash = Module1.getByteArray (p->SubfolderHash, (UInt32)FolderRecord.HashSize);
				folderRecord.SubfolderHashConflict = p->SubfolderHashConflict;
				folderRecord.SubfolderName = Module1.getWChar (&p->SubfolderName);
				folderRecord.ParentHash = Module1.getByteArray (p->ParentHash, (UInt32)FolderRecord.HashSize);
				folderRecord.ParentName = Module1.getWChar (&p->ParentName);
				// As FolderRecord(string, ZalmeliaSecrets) sets it; the native record has no field for it.
				folderRecord.ParentHashConflict = folderRecord.ParentName != "." ? 1u : 0u;
				folderRecord.FileCount = p->FileCount;
				folderRecord.VersionCount = p->VersionCount;
				folderRecord.DeletedFileCount = p->DeletedFileCount;
				folderRecord.RemovedFileCount = p->RemovedFileCount;
				folderRecord.FileSetList = Module1.getFileSetList (p->FileSetIdentifier, p->NumFileSets);
				folderRecord.CreationTime = p->CreationTime;
				folderRecord.LastWriteTime = p->LastWriteTime;
				folderRecord.DirAttributes = p->DirAttributes;
				folderRecord.LastRecordWriteTime = p->LastRecordWriteTime;
				return folderRecord;
			}
			finally
			{
				freeFolderRecordUM (p);
			}
		}

		unsafe static private void freeFolderRecordUM (FolderRecordUM* p)
		{
			if (p != null) {
				Module1.deleteFolderRecordUM (p);
				Module1.delete (p);
			}
		}
		#endregion
	}
}
