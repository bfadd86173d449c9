using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Collections.Specialized;
using ElvaTor;
using ZalvoRix;
using LocalCtrl;

namespace CyveNix
{
	/// <summary>
	/// Manages mapping between restore drive letters and serial numbers
	/// </summary>
	public class RedirectorManager 
	{
		/// <summary>
		/// Update the redirector for a serial to map to this new restore path. Must only
		/// be called after MapSerial has been called for the serial (ie a redirector
		/// has been created)
		/// </summary>
		/// <param name="serial"></param>
		/// <param name="customRestorePath"></param>
		/// <param name="useCustomPath"></param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void UpdateCustomRestorePath(string serial, string customRestorePath, bool useCustomPath)
		{
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}
			// Serials are exactly 8 characters long. The same rule is checked by every public
			// method that takes a serial, and by Load for file names.
			if(serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be" + 8.ToString(CultureInfo.InvariantCulture) + " characters long", "serial");
			}
			// A custom path is only required when it will be used. With useCustomPath false,
			// customRestorePath may be null.
			if ( useCustomPath )
			{
				if(customRestorePath == null)
				{
					throw new ArgumentNullException("customRestorePath");
				}
				if (customRestorePath.Length == 0)
				{
					throw new ArgumentException("Custom restore path must not be an empty string", "customRestorePath");
				}
			}

			// The caller is expected to have called MapSerial first. An unknown serial is ignored
			// rather than reported.
			if (!_redirectorDictionary.ContainsKey(serial))
			{
				// No redirector to update
				return;
			}

			// Get a ref to the redirector we are updating
			Redirector redirector = _redirectorDictionary[serial];

			// If there is an existing last common folder then remove it from the redirector
			if (_lastCommonDictionary.ContainsKey(serial))
			{
				// Remove the previous custom mapping first. Otherwise the redirector keeps a stale
				// mapping, and the Add into _lastCommonDictionary further down would throw on the
				// duplicate key. When useCustomPath is false, this removal is the whole job: the
				// serial goes back to its default drive.
				redirector.RemoveMapping(_lastCommonDictionary[serial], true);
				_lastCommonDictionary.Remove(serial);
			}

			if (useCustomPath)
			{
				// Get the restore and deleted LCFs for this serial
				LcfGroup restoreGroup = UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(serial);
				// Both restore and deleted folder groups are considered, so the custom mapping
				// covers files from either set.
				LcfGroup deletedGroup = UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(serial);

				// Work out the base of this serials current last common folder
				string restoreBaseFolder;
				// A null base here means "this group contributes no folder". The four-way branch
				// below depends on that.
				if ( restoreGroup.IsEmpty() )
				{
					restoreBaseFolder = null;
				}
				else
				{
					restoreBaseFolder = restoreGroup.GetCommonFolder(redirector.DefaultDrive);
				}
				string deletedBaseFolder;
				if ( deletedGroup.IsEmpty() )
				{
					deletedBaseFolder = null;
				}
				else
				{
					deletedBaseFolder = deletedGroup.GetCommonFolder(redirector.DefaultDrive);
				}

				// Work out last common for this redirector, and can handle if either or both are empty...
				string lastCommon;
				if (restoreBaseFolder == null && deletedBaseFolder == null)
				{
					// Neither group has folders, so the whole volume is redirected from its root.
					// For example, DefaultDrive 'D' gives "D:\".
					lastCommon = ElvaTor.PathUtils.GetDriveRoot(redirector.DefaultDrive);
				}
				else if (restoreBaseFolder != null && deletedBaseFolder != null)
				{
					// Both groups have folders, so the mapping must cover both trees. Only their
					// shared ancestor folder is used.
					lastCommon = LocalCtrlFile.GetCommonFolder(restoreBaseFolder, deletedBaseFolder);
				}
				else if (restoreBaseFolder == null)
				{
					lastCommon = deletedBaseFolder;
				}
				else
				{
					lastCommon = restoreBaseFolder;
				}

				// Add the mapping for this serial
				redirector.AddMapping(lastCommon, redirector.DefaultDrive == '/' ? customRestorePath : Path.Combine(customRestorePath, redirector.DefaultDrive.ToString()));

				// Add the lastCommon for this serial
				_lastCommonDictionary.Add(serial, lastCommon);
			}
		}

		/// <summary>
		/// Remove all redirectors and then map all restore index drives
		/// </summary>
		/// <param name="backupIndexManager">backupIndexManager object</param>
		/// <returns>count of restore indexes that are not mapped</returns>
		public int ClearAndMapDrives(BackupIndexManager backupIndexManager)
		{
			// By default, every backup partner and local indexes only.
			return ClearAndMapDrives(backupIndexManager, -1, BackupIndexType.LocalIndex);
		}

        /// <summary>
        /// Removes all existing redirectors, and creates new drive mappings for restore indexes for the specified backupPartnerId and type
        /// </summary>
        /// <param name="backupIndexManager">backupIndexManager object</param>
        /// <param name="backupPartnerId">backupPartnerId to clear and map redirectors for. If this is -1 then does all backupPartnerIds</param>
        /// <param name="type">backup index type</param>
        /// <returns>count of restore indexes that are not mapped</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public int ClearAndMapDrives(BackupIndexManager backupIndexManager, int backupPartnerId, BackupIndexType type)
		{
			// Counts locations that ended up with no redirector after remapping.
			int unMappedCount = 0;

			// Validate backupIndexManager parameter
			if(backupIndexManager == null)
			{
				throw new ArgumentNullException("backupIndexManager", "backupIndexManager parameter must not be null");
			}

			// Unmap everything first
			this.DeleteAllRedirectors();

			// Get the system drive (e.g. C)
			char systemDrive = MiscHelper.GetSystemDriveLetter();

			// See what all the drive letters are on the system and create a hash of serialNumber to ZalmeliaDrive
			Dictionary<string, ZalmeliaDriveInfo> driveInfoHash = new Dictionary<string, ZalmeliaDriveInfo>();
			// Only drives that are valid restore targets can receive a mapping.
			List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.RestoreTarget);
			foreach(ZalmeliaDriveInfo drive in drives)
			{
				// Dictionary.Add throws if two drives report the same serial. This happens outside
				// the per-location try, after all redirectors have already been deleted.
				driveInfoHash.Add(drive.Serial, drive);
			}

			// Get a list of serial numbers for which we have backups
			List<BackupIndexLocation> locations = backupIndexManager.GetKnownLocations(type);

			// Map to these serial some drives need the volume attributes read to decide mapping
			foreach(BackupIndexLocation location in locations)
			{
				// A backupPartnerId of -1 takes every location. The same -1 is also passed on to
				// GetBackupIndexForSerial below.
				if(backupPartnerId == -1 || backupPartnerId == location.BackupPartnerId)
				{
					string backupLocationSerial = location.Serial;

					bool foundDrive = false;
					// Set inside the try. If reading the header throws, the location skips
					// matching altogether.
					bool isSystemVolume = false;

					try
					{
						// Read the volume attributes from the backup to see if it is a system volume
						// If it is then it can only be mapped onto the system drive because that 
						// is where the system restore process expects to find the files/system volume
						ZalvoRix.BackupIndex backupIndexInfo = backupIndexManager.GetBackupIndexForSerial(backupLocationSerial, backupPartnerId, type);
						HeaderRecord header;
						// Bit 0 of VolumeAttributes marks a backup taken from a system volume. If
						// the header cannot be read, the volume is treated as non-system.
						if(backupIndexInfo.GetHeader(out header) && 
							((header.VolumeAttributes & 1u) > 0))
						{
							isSystemVolume = true;
						}

						// Is the serial number available
						foreach(string driveSerial in driveInfoHash.Keys)
						{
							if (driveSerial == backupLocationSerial)
							{
								bool shouldMap = true;

								// Would the match be the system drive, but we are a system volume
								if (isSystemVolume && systemDrive != driveInfoHash[backupLocationSerial].DriveInfo.RootDirectory.FullName[0])
								{
									// Don't map it
									shouldMap = false;
								}

								// A system volume whose serial matches a drive other than the
								// system drive is left unmapped. It is then counted in
								// unMappedCount.
								if (shouldMap)
								{
									// Match!
									// Map the backup serial to the drive
									this.MapSerial(backupLocationSerial,driveInfoHash[backupLocationSerial].DriveInfo.RootDirectory.FullName[0]);
									foundDrive = true;
								}

								// Serial keys are unique in driveInfoHash, so at most one drive
								// can match. Stop at the first match, whether or not it was
								// mapped.
								break;
							}
						}
					}
					catch (Exception e)
					{
						DiagHelper.LogException(DiagSeverity.Warning, string.Format(CultureInfo.InvariantCulture, "Exception mapping {0}", backupLocationSerial), e);
						// A failure while reading the index or mapping is logged. That serial is
						// then not counted as unmapped.
						foundDrive = true;
					}

					// Found a match? If not increment count of unmapped serials
					if(!foundDrive)
					{
						unMappedCount++;
					}
				}
			}

			// Return unmapped count
			return unMappedCount;
		}

		/// <summary>
		/// Determine how many indexes there are that are not mapped to drive letters for the purposes of restore
		/// </summary>
		/// <param name="backupIndexManager">backupIndexManager object</param>
		/// <returns>Number of restore indexes that are not mapped</returns>
		public int GetUnmappedIndexCount(BackupIndexManager backupIndexManager)
		{
			return GetUnmappedIndexCount(backupIndexManager, -1, BackupIndexType.LocalIndex);
		}

		/// <summary>
		/// Determine how many indexes there are that are not mapped to drive letters for the purposes of restore
		/// </summary>
		/// <param name="backupIndexManager">backupIndexManager object</param>
		/// <param name="backupPartnerId">backupPartnerId to get unmapped index count for. If this is -1 then does all backupPartnerIds</param>
		/// <param name="type">backup index type</param>
		/// <returns>Number of restore indexes that are not mapped</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public int GetUnmappedIndexCount(BackupIndexManager backupIndexManager, int backupPartnerId, BackupIndexType type)
		{
			int unMappedCount = 0;

			if(backupIndexManager == null)
			{
				throw new ArgumentNullException("backupIndexManager", "backupIndexManager parameter must not be null");
			}

			// Get a list of serial numbers for which we have backups
			List<BackupIndexLocation> locations = backupIndexManager.GetKnownLocations(type);

			// Map to these serial
			foreach(BackupIndexLocation location in locations)
			{
				if(backupPartnerId == -1 || backupPartnerId == location.BackupPartnerId)
				{
					string serial = location.Serial;

					// A location counts as unmapped only when its serial has no redirector. Which
					// drive it maps to is not checked.
					if (!this._redirectorDictionary.ContainsKey(serial))
					{
						unMappedCount++;
					}
				}
			}

			// Return unmapped count
			return unMappedCount;
		}

		/// <summary>
		/// Determine if a serial number is mapped to a drive for the purposes of restore
		/// </summary>
		/// <param name="serial">serial number</param>
		/// <returns>True if succeeded, false if failed</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public bool IsSerialMapped(string serial)
		{
			// Validate serial parameter
			if(serial == null)
			{
				throw new ArgumentNullException("serial", "serial parameter must not be null");
			}
			if(serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be" + 8.ToString (CultureInfo.InvariantCulture) + " characters long", "serial");
			}
			
			// Return true if the serial is in the dictionary
			return this._redirectorDictionary.ContainsKey(serial);
		}

		/// <summary>
		/// Map a drive for the purposes of restore. serial must not already be mapped
		/// </summary>
		/// <param name="serial">serial number</param>
		/// <param name="restoreDrive">restore drive letter</param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void MapSerial(string serial, char restoreDrive)
		{
			// Validate serial parameter
			if(serial == null)
			{
				throw new ArgumentNullException("serial", "serial parameter must not be null");
			}
			if(serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be" + 8.ToString (CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			// Validate restoreDrive parameter
			if(restoreDrive < 'a' || restoreDrive > 'z')
			{
				// Both lower- and upper-case letters are accepted. Anything outside a-z and A-Z is
				// rejected, except the root '/' that is this machine's only drive.
				if((restoreDrive < 'A' || restoreDrive > 'Z') && restoreDrive != '/')
				{
					throw new ArgumentException("restoreDrive parameter must be between a-z or A-Z", "restoreDrive");
				}
			}

			// Add redirector to redirector dictionary
			if (this._redirectorDictionary.ContainsKey(serial))
			{
				// An existing redirector keeps its mappings; only its default drive changes. That
				// is why this method can be called again for a serial that is already mapped.
				this._redirectorDictionary[serial].DefaultDrive = restoreDrive;
			}
			else
			{
				// A new redirector starts with restoreDrive as its default drive and no custom
				// mapping.
				this._redirectorDictionary.Add(serial, new Redirector(restoreDrive));
			}

			// Also update restore lcfs to map this portion of the tree to restoreDrive
			if (UserSettings.Settings.RestoreLCFManager.AddLcfForDrive(serial, restoreDrive, Properties.Resources.DriveType_Restore).Drive != restoreDrive)
			{
				// AddLcfForDrive can return an existing group that points at another drive. If so,
				// move the whole group to restoreDrive so restores for this serial land there.
				UserSettings.Settings.RestoreLCFManager.GetGroupForSerial(serial).SetDrive(restoreDrive);
			}

			// And the deleted ones too
			if (UserSettings.Settings.DeletedLCFManager.AddLcfForDrive(serial, restoreDrive, Properties.Resources.DriveType_Restore).Drive != restoreDrive)
			{
				UserSettings.Settings.DeletedLCFManager.GetGroupForSerial(serial).SetDrive(restoreDrive);
			}

		}

		/// <summary>
		/// Remove all redirectors
		/// </summary>
		public void DeleteAllRedirectors()
		{
			// Take a copy of the keys first. DeleteRedirector removes entries from
			// _redirectorDictionary, and changing a Dictionary while enumerating it throws.
			StringCollection keysToDelete = new StringCollection();
			foreach(string key in _redirectorDictionary.Keys)
			{
				keysToDelete.Add(key);
			}

			foreach(string key in keysToDelete)
			{
				DeleteRedirector(key);
			}
		}

		/// <summary>
		/// Remove a redirector. This will delete the saved mappings
		/// </summary>
		/// <param name="serial">serial number for redirector to delete</param>
		public void DeleteRedirector(string serial)
		{
			if(serial == null)
			{
				return;
			}

			if(this._redirectorDictionary.ContainsKey(serial))
			{
				// Delete redirector xml file
				if(File.Exists(this.RedirectorSavePath(serial)))
				{
					// The saved file is deleted before the in-memory entry, so a later Load will
					// not bring this serial back.
					File.Delete(this.RedirectorSavePath(serial));
				}

				this._redirectorDictionary.Remove(serial);
			}
		}

		/// <summary>
		/// Return a reference to the redirector for serial
		/// </summary>
		/// <param name="serial">serial to get redirector for</param>
		/// <returns>redirector for serial (ref not copy)</returns>
		/// <exception cref="InvalidOperationException">If there is no redirector for serial</exception>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public Redirector GetRedirectorForSerial(string serial)
		{
			// Validate serial parameter
			if(serial == null)
			{
				throw new ArgumentNullException("serial", "serial parameter must not be null");
			}
			if(serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be" + 8.ToString (CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			// Never returned as null: a missing serial throws instead.
			Redirector redirector = null;

			// Find the redirector for the specified serial
			if (this._redirectorDictionary.ContainsKey(serial))
			{
				redirector = this._redirectorDictionary[serial];
			}
			else
			{
				throw new InvalidOperationException("RedirectorManager does not contain a Redirector for serial " + serial);
			}

			// Return it
			return redirector;
		}


		/// <summary>
		/// Return the mapped drive letter for serial
		/// </summary>
		/// <param name="serial">serial to get redirector for</param>
		/// <returns>redirector for serial</returns>
		/// <exception cref="InvalidOperationException">If there is no redirector for serial</exception>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public char GetMappedDriveLetterForSerial(string serial)
		{
			// Validate serial parameter
			if(serial == null)
			{
				throw new ArgumentNullException("serial", "serial parameter must not be null");
			}
			if(serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be" + 8.ToString (CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			// '\0' is never returned. A missing serial throws.
			char driveLetter = '\0';

			// Find the redirector for the specified serial
			if (this._redirectorDictionary.ContainsKey(serial))
			{
				driveLetter = this._redirectorDictionary[serial].DefaultDrive;
			}
			else
			{
				throw new InvalidOperationException("RedirectorManager does not contain a Redirector for serial " + serial);
			}

			// Return it
			return driveLetter;
		}


		/// <summary>
		/// Save per serial config plus any redirector mapping to disk
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void Save()
		{
			// Save cannot proceed without a persist path. The path is only set by the constructor.
			if(this._basePersistPath == null)
			{
				throw new ArgumentNullException("basePath", "basePath must not be null");
			}
			
			if(!Directory.Exists(this._basePersistPath))
			{
				// Create the folder on first save so each redirector can write its file into it.
				Directory.CreateDirectory(this._basePersistPath);
			}
			
			// Save each restore per serial config
			foreach(string serial in this._redirectorDictionary.Keys)
			{
				// One file per serial, at the path DeleteRedirector and Load also use.
				this._redirectorDictionary[serial].Save(RedirectorSavePath(serial));
			}
		}

		/// <summary>
		/// Load per serial config plus any redirector mapping from disk
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void Load()
		{
			// Clear before validating, so the dictionary is empty even when this throws or when
			// the folder does not exist.
			this._redirectorDictionary.Clear();
			
			if(this._basePersistPath == null)
			{
				throw new ArgumentNullException("basePath", "basePath must not be null");
			}
			if(!Directory.Exists(this._basePersistPath))
			{
				return;
			}

			DirectoryInfo di = new DirectoryInfo(this._basePersistPath);
			// Only files directly in the persist folder are read; subfolders are not searched.
			FileInfo[] files = di.GetFiles();
			foreach(FileInfo fiInLoop in files)
			{
				try
				{
					string serial = Path.GetFileNameWithoutExtension(fiInLoop.FullName);
					// Only files whose name without extension has 8 characters are loaded,
					// matching the names RedirectorSavePath writes. For example, "1A2B3C4D.XML"
					// gives serial "1A2B3C4D". Other files in the folder are ignored.
					if( serial.Length == 8 )
					{
						// 'C' is only the drive passed to the constructor before the saved file is
						// loaded.
						Redirector redirector = new Redirector('C'); 
						redirector.Load(fiInLoop.FullName);
						// Because the dictionary was cleared above, a duplicate key here can only
						// come from two files with the same name but different extensions. That
						// Add throws and is caught below.
						this._redirectorDictionary.Add(serial, redirector);
					}
				}
				catch(Exception e)
				{
					// A file that fails to load is logged and skipped. The rest of the folder
					// still loads.
					DiagHelper.LogException(DiagSeverity.Info, "Failed to load Redirector from " + fiInLoop.FullName + " (exception in RedirectorManager.Load)", e);
				}
			}
		}

		/// <summary>
		/// Return the path that the serialization xml file for a serial would be saved to
		/// </summary>
		/// <param name="serial">The serial number</param>
		/// <returns>Full path to redirector xml file</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		internal string RedirectorSavePath(string serial)
		{
			// Return full path to serialization xml file to save for serial
			return Path.Combine(this._basePersistPath, serial + ".XML");
		}

		/// <summary>
		/// Delete all config files associated with this object and remove any parent directories if empty
		/// </summary>
		internal void DeleteAll()
		{
			// Delete the object's settings
			this.DeleteAllRedirectors();

			// Remove parent directory if empty
			MiscHelper.DeleteFolderIfEmpty(this._basePersistPath);
		}

		/// <summary>
		/// Dictionary of serial number to redirector
		/// </summary>
		private Dictionary<string, Redirector> _redirectorDictionary;

		/// <summary>
		/// Dictionary of serial number to last common folder
		/// </summary>
		private Dictionary<string, string> _lastCommonDictionary;

		/// <summary>
		/// Path at which to save the config
		/// </summary>
		private string _basePersistPath;

		/// <summary>
		/// Construct a redirector manager object
		/// </summary>
		/// <param name="basePersistPath">Path where manager config should be persisted</param>
		public RedirectorManager(string basePersistPath)	
		{
			this._redirectorDictionary = new Dictionary<string, Redirector>();
			// Holds only serials that currently have a custom restore path. It is not saved or
			// loaded with the redirectors.
			this._lastCommonDictionary = new Dictionary<string, string>();
			this._basePersistPath = basePersistPath;
		}
	}
}
