/*
 * Keeps an in-memory map from volume serial strings to LcfGroup objects and stores each group as
 * "<serial>.XML" in a base directory. Load rebuilds the map by scanning that directory, and Save
 * writes every group back. Callers add, look up or remove groups by serial; most entry points
 * check the serial for null and length first. A single snapshot of the map can be taken and
 * swapped back in, which lets a caller undo in-memory changes. Static helpers work out a drive's
 * current serial from a path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Globalization;
using System.Security.Principal;
using ElvaTor;
using LocalCtrl;
using System.Diagnostics.CodeAnalysis;

namespace CyveNix
{
	[ SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
	public class LCFManager
	{
		/// <summary>
		/// AddLcfForDrive, GetGroupForSerial and HasGroupForSerial throw for a serial of any other
		/// length, and Load skips groups whose serial differs; RemoveGroupForSerial does not check
		/// it.
		/// </summary>
		public const int VolumeSerialStringLength = 8 /*must exactly match the length of the string representation of VolumeSerialNumber*/;

		#region Fields
		/// <summary>
		/// Uses the default string comparer, which is case-sensitive, so "1a2b3c4d" and "1A2B3C4D"
		/// are separate keys.
		/// </summary>
		Dictionary <string, LcfGroup> _lcfDictionary;
		/// <summary>
		/// Null whenever no snapshot exists; CreateInternalBackup sets it, while FreeInternalBackup
		/// and RestoreFromInternalBackup set it back to null.
		/// </summary>
		Dictionary <string, LcfGroup> _lcfBackupDictionary;
		/// <summary>
		/// The constructor accepts null here; Load and Save then throw ArgumentNullException naming
		/// "basePath".
		/// </summary>
		string _basePersistPath;
		#endregion Fields

		#region Con- / Destructors
		public LCFManager (string basePersistPath)
		{
			_lcfDictionary = new Dictionary <string, LcfGroup>();
			_basePersistPath = basePersistPath;
		}
		#endregion Con- / Destructors

		#region Methods
		/// <summary>
		/// Returns true when the map holds no groups at all, and stops at the first group that is
		/// not empty.
		/// </summary>
		public bool IsEmpty ()
		{
			bool retVal = true;

			foreach (LcfGroup lcfg in _lcfDictionary.Values)
			{
				if (! lcfg.IsEmpty ())
				{
					retVal = false;
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Only one snapshot is kept, so a second call replaces the first. The snapshot is keyed by
		/// each group's SerialNumber, not by its key in the live map.
		/// </summary>
		public void CreateInternalBackup ()
		{
			FreeInternalBackup ();

			_lcfBackupDictionary = new Dictionary <string, LcfGroup> ();

			// Do a more than just a bitwise copy
			foreach (LcfGroup lcfg in _lcfDictionary.Values)
			{
				_lcfBackupDictionary.Add (lcfg.SerialNumber, (LcfGroup) lcfg.Clone ());
			}
		}
		public void FreeInternalBackup ()
		{
			if (_lcfBackupDictionary != null)
			{
				_lcfBackupDictionary.Clear ();
				_lcfBackupDictionary = null;
			}
		}
		/// <summary>
		/// Does nothing when there is no snapshot. The snapshot is used up, so restoring again
		/// needs a new CreateInternalBackup. Groups added after the snapshot leave memory, but
		/// their files on disk stay.
		/// </summary>
		public void RestoreFromInternalBackup ()
		{
			if (_lcfBackupDictionary != null)
			{
				_lcfDictionary.Clear ();
				_lcfDictionary = _lcfBackupDictionary;
				_lcfBackupDictionary = null;
			}
		}

		#region Interface to LCFGroup

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException..ctor(System.String,System.String)")]
		public LcfGroup AddLcfForDrive (string serial, char driveLetter, string volumeLabel)
		{
			if (serial == null)
			{
				throw new ArgumentNullException ("serial", "serial parameter must not be null");
			}
			if (serial.Length != VolumeSerialStringLength)
			{
				throw new ArgumentException ("serial parameter must be " + VolumeSerialStringLength.ToString(CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			// When a group already exists for the serial, that group is returned unchanged and
			// this call's driveLetter and volumeLabel are ignored.
			if (! _lcfDictionary.ContainsKey (serial))
			{
				_lcfDictionary.Add (serial, new LcfGroup (driveLetter, volumeLabel, serial));
			}
			return _lcfDictionary [serial];
		}
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException..ctor(System.String,System.String)")]
		public LcfGroup GetGroupForSerial (string serial)
		{
			if (serial == null)
			{
				throw new ArgumentNullException ("serial", "serial parameter must not be null");
			}
			if (serial.Length != VolumeSerialStringLength)
			{
				throw new ArgumentException ("serial parameter must be " + VolumeSerialStringLength.ToString(CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			if (! _lcfDictionary.ContainsKey (serial))
			{
				throw new InvalidOperationException ("No group exists for serial " + serial);
			}
			return _lcfDictionary [serial];
		}
		/// <summary>
		/// Throws the same exceptions as GetGroupForSerial and only builds the path; it does not
		/// check that the file exists.
		/// </summary>
		public string GetGroupPathForSerial (string serial)
		{
			return LcfgSavePath (GetGroupForSerial (serial));
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException..ctor(System.String,System.String)")]
		public bool HasGroupForSerial (string serial)
		{
			if (serial == null)
			{
				throw new ArgumentNullException ("serial", "serial parameter must not be null");
			}
			if (serial.Length != VolumeSerialStringLength)
			{
				throw new ArgumentException ("serial parameter must be " + VolumeSerialStringLength.ToString(CultureInfo.InvariantCulture) + " characters long", "serial");
			}

			return _lcfDictionary.ContainsKey (serial);
			}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public StringCollection GetNonEmptySerialList ()
		{
			StringCollection retVal = new StringCollection ();

			// Each lookup through GetGroupForSerial runs the null and length checks again on the
			// stored key.
			foreach (string lcfg in _lcfDictionary.Keys)
			{
				if (! GetGroupForSerial (lcfg).IsEmpty ())
				{
					retVal.Add (lcfg);
				}
			}
			return retVal;
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(System.String,System.Exception)")]
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public List <BackupItemId> GetNonEmptyBIIDList ()
		{
			// An exception in any group stops the whole scan. It is logged as a failure, and only
			// the IDs collected so far are returned.
			List <BackupItemId> retVal = new List <BackupItemId>();

			try
			{
				// For each LCFG stored
				foreach (string lcfg in _lcfDictionary.Keys)
				{
					SortedList <uint, LocalCtrlFile> lcfsSorted = GetGroupForSerial (lcfg).LcfList;

					// For each LCF
					foreach (uint lcf in lcfsSorted.Keys)
					{
						// Do not add empty LCFGs
						if (lcf == 0 || lcfsSorted[lcf].IsEmpty ())
						{
							continue;
						}
						// IDs come out in order of first appearance: groups in dictionary order,
						// and LCFs within a group in ascending key order. An ID found in several
						// groups is added once.
						if (! retVal.Contains ((BackupItemId) lcf))
						{
							retVal.Add ((BackupItemId)lcf);
						}
					}
				}
			}
			catch (Exception e)
			{
				DiagHelper.LogException (DiagSeverity.Failure, "GetNonEmptyBIIDList failed", e);
			}

			return retVal;
		}

		/// <summary>
		/// Unlike the other serial methods, a null serial returns quietly, there is no length
		/// check, and an unknown serial does nothing. Only "&lt;serial&gt;.XML" is deleted, not the
		/// extra files that DeleteAll removes.
		/// </summary>
		public void RemoveGroupForSerial (string serial)
		{
			if (serial == null)
			{
				return;
			}

			if (_lcfDictionary.ContainsKey (serial))
			{
				// Attention: We are deleting the data permanently and
				//	must not restore them as a side effect.
				if (File.Exists (LcfgSavePath (_lcfDictionary[serial])))
				{
					File.Delete (LcfgSavePath (_lcfDictionary[serial]));
				}

				_lcfDictionary.Remove (serial);
			}
		}

		/// <summary>
		/// Groups stay in the map, each left with only an LCF keyed 0, which GetNonEmptyBIIDList
		/// skips. Nothing on disk changes until Save.
		/// </summary>
		public void ClearAll ()
		{
			foreach (LcfGroup lcfg in _lcfDictionary.Values)
			{
				lcfg.Clear ();
				lcfg.RemoveAllLcfs ();
				// Add the initial LCF
				lcfg.AddLcf (new LocalCtrlFile (0));
			}
		}
		#endregion Interface to LCFGroup

		#region Persistence interfaces
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(System.String,System.Exception)")]
		public void Load ()
		{
			// The map is cleared before the null check, so even a failing call leaves it empty,
			// and a missing directory also gives an empty map.
			_lcfDictionary.Clear ();

			if (_basePersistPath == null)
			{
				throw new ArgumentNullException ("basePath", "basePath must not be null");
			}

			// If the directory does not exist yet, silently return.
			if (! Directory.Exists (_basePersistPath))
			{
				return;
			}

			DirectoryInfo dirInfo = new DirectoryInfo (_basePersistPath);
			// Search only for "*.XML", the name LcfgSavePath writes
			FileInfo [] lcfgFiles = dirInfo.GetFiles ("*.XML");

			// 1) Create LcfGroups for all XML files and
			// 2) Register them
			LcfGroup lcfg;
			// If two files hold the same serial, Add throws for the second one and a warning is
			// logged, so whichever file GetFiles returns first is kept.
			foreach (FileInfo lcfgFile in lcfgFiles)
			{
				// If any exception is encoutered do not stop and continue reading other files.
				try
				{
					// Must create an empty LG first and then load; cannot have a constructor
					//	take the file name only, because the serial number must be
					//	the file name and the user can freely decide in which directory to save
					//	the LCFGs.
					lcfg = LcfGroup.CreateAndLoad (lcfgFile.FullName);
					// Check for empty serial number to prevent bogus files from being loaded.
					if (lcfg.SerialNumber != null
						&& lcfg.SerialNumber.Length == VolumeSerialStringLength)
					{
						// The key is the serial read from the file's content, not its file name,
						// so a renamed file still loads under its stored serial.
						_lcfDictionary.Add (lcfg.SerialNumber, lcfg);
					}
				}
				catch (Exception e)
				{
					DiagHelper.LogException (DiagSeverity.Warning, "Failed to load LcfGroup from " + lcfgFile.FullName + " (exception in LCFManager.Load)", e);
				}
			}
		}
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentNullException..ctor(System.String,System.String)")]
		public void Save ()
		{
			// Create the directory if necessary
			if (_basePersistPath == null)
			{
				throw new ArgumentNullException ("basePath", "basePath must not be null");
			}

			if (! Directory.Exists (_basePersistPath))
			{
				Directory.CreateDirectory (_basePersistPath);
			}

			// Empty groups are written too. An exception from one group's Save stops the loop, and
			// the groups after it are left unsaved.
			foreach (LcfGroup lcfg in _lcfDictionary.Values)
			{
				lcfg.Save (LcfgSavePath (lcfg));
			}
		}
		#endregion Persistence interfaces

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException..ctor(System.String,System.String)")]
		public static string GetCurrentSerialForPath (string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException ("path", "path must not be null");
			}

			// Only a rooted path like "C:\..." (or "/...", drive "/") passes; its first three characters, "C:\", name the
			// drive asked for its serial.
			if (path.Length < 3 && !path.StartsWith ("/", StringComparison.Ordinal))
			{
				throw new ArgumentException ("path must be at least three characters long", "path");
			}

			// For example "C:\Data" asks for drive "C:\" and "/home/x" asks for "/". On a platform
			// whose separator is '/', a lettered path needs "C:/".
			if (path [0] != '/' && path [2] != Path.DirectorySeparatorChar)
			{
				throw new ArgumentException ("path must have a directory separator at position 2", "path");
			}

			return GetCurrentSerialForDrive (path [0] == '/' ? "/" : path.Substring (0, 3));
		}

		public static string GetCurrentSerialForDrive (string drive)
		{
			return Win32Helper.GetVolumeSerialNumber (drive);
		}

		#region 'Private' but internal methods
		internal void DeleteAll ()
		{
			string lcfgPath;

			foreach (LcfGroup lcfg in _lcfDictionary.Values)
			{
				lcfgPath = LcfgSavePath (lcfg);

				if (File.Exists (lcfgPath))
				{
					File.Delete (lcfgPath);
				}

				// Also delete backup data.
				DirectoryInfo dirInfo = new DirectoryInfo (_basePersistPath);
				// For "<base>\1A2B3C4D.XML" the pattern is "1A2B3C4D*", so every file in the base
				// directory whose name starts with the serial is deleted, for example
				// "1A2B3C4D.XML.bak". The map itself is not cleared.
				FileInfo [] backupFiles = dirInfo.GetFiles (Path.GetFileNameWithoutExtension (lcfgPath) + "*");
				foreach (FileInfo backupFile in backupFiles)
					File.Delete (backupFile.FullName);
			}

			// Cleanup the directory
			MiscHelper.DeleteFolderIfEmpty (_basePersistPath);
		}
		internal string LcfgSavePath (LcfGroup lcfg)
		{
			// For serial "1A2B3C4D" this gives "<base>\1A2B3C4D.XML", which Load searches for.
			return Path.Combine (_basePersistPath, lcfg.SerialNumber + ".XML");
		}
		#endregion 'Private' but internal methods
		#endregion Methods
	}
}
