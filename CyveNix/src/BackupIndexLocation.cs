using System;
using ElvaTor;

namespace CyveNix
{
	/// <summary>
	/// Describes where a backup index file lives and which drive may hold it. Key projects this
	/// object down to the identity fields.
	/// </summary>
	public class BackupIndexLocation
	{
		private string _serial;
		private string _indexBasePath;
		private string _indexFilesPath;
		private string _indexPath;
		private bool _allowCreate;
		private int _backupPartnerId;
		private BackupIndexType _type;

		private char _hintLetter;
		private string _volumeLabel;
		private bool _remoteIsCurrent;
		private System.Guid _instanceGuid;
		private bool _remoteIsImport;
		private long _zalmeliaSecretsHash;


		/// <summary>
		/// Constructor for local indexes located anywhere on the file system.
		/// The files are keyed with Backup Partner id -1 and type LocalIndex.
		/// </summary>
		/// <param name="serial">Serial number for the source file system</param>
		/// <param name="indexBasePath">Base path for the index, where the index file itself is located.</param>
		/// <param name="indexFilesPath">Base path for the .files data directory containing some auxiliary files.</param>
		/// <param name="indexPath">Full path to the index file.</param>
		public BackupIndexLocation(string serial,
								   string indexBasePath,
								   string indexFilesPath,
								   string indexPath,
								   long zalmeliaSecretsHash
		)
			: this(
				serial,
				indexBasePath,
				indexFilesPath,
				indexPath,
				true,
				-1,
				BackupIndexType.LocalIndex,
				zalmeliaSecretsHash
				)
		{
		}

		/// <summary>
		/// Constructor for local and offline backup indexes located anywhere on the file system.
		/// </summary>
		/// <param name="serial">Serial number for the source file system</param>
		/// <param name="indexBasePath">Base path for the index, where the index file itself is located.</param>
		/// <param name="indexFilesPath">Base path for the .files data directory containing some auxiliary files.</param>
		/// <param name="indexPath">Full path to the index file.</param>
		/// <param name="allowCreate">Set true if a new index is allowed to be created for this slot.</param>
		/// <param name="backupPartnerId">-1 for default index, non-negative value for secondary indexes.</param>
		/// <param name="type">type of the index</param>
		public BackupIndexLocation(string serial,
								   string indexBasePath,
								   string indexFilesPath,
								   string indexPath,
								   bool allowCreate,
								   int backupPartnerId,
								   BackupIndexType type,
								   long zalmeliaSecretsHash
									  )
			: this(
				  serial,
				  indexBasePath,
				  indexFilesPath,
				  indexPath,
				  allowCreate,
				  backupPartnerId,
				  type,
			'\0',
			string.Empty,
			false,
			System.Guid.Empty,
			false,
				  zalmeliaSecretsHash
				  )
		{
		}


		/// <summary>
		/// The most general constructor.
		/// </summary>
		/// <param name="serial">Serial number for the source file system</param>
		/// <param name="indexBasePath">Base path for the index.</param>
		/// <param name="indexFilesPath">Base path for the .files data directory containing some auxiliary files.</param>
		/// <param name="indexPath">Path to the index file itself.</param>
		/// <param name="allowCreate">Set true if a new index is allowed to be created for this slot.</param>
		/// <param name="backupPartnerId">-1 for default index, non-negative value for secondary indexes.</param>
		/// <param name="type">type of the index</param>
		/// <param name="hintLetter">first letter of the expected drive, for online/removable indexes.</param>
		/// <param name="volumeLabel">non-empty if we're looking for a particular display name for a drive, for online/removable indexes.</param>
		/// <param name="remoteIsCurrent">set this true if the remote copy is now current.</param>
		public BackupIndexLocation(string serial,
								   string indexBasePath,
								   string indexFilesPath,
								   string indexPath,
								   bool allowCreate,
								   int backupPartnerId,
								   BackupIndexType type,
								   char hintLetter,
								   string volumeLabel,
								   bool remoteIsCurrent,
								   System.Guid instanceGuid,
								   bool remoteIsImport,
								   long zalmeliaSecretsHash
								   )
		{
			// The constructor assigns through the public setters, so the fields get no checks
			// beyond what each setter does. Null paths and labels are stored unchanged.
			Serial = serial;
			IndexBasePath = indexBasePath;
			IndexFilesPath = indexFilesPath;
			IndexPath = indexPath;
			AllowCreate = allowCreate;
			BackupPartnerId = backupPartnerId;
			Type = type;
			HintLetter = hintLetter;
			VolumeLabel = volumeLabel;
			RemoteIsCurrent = remoteIsCurrent;
			InstanceGuid = instanceGuid;
			RemoteIsImport = remoteIsImport;
			ZalmeliaSecretsHash = zalmeliaSecretsHash;
		}

		/// <summary>
		/// Returns an informative display string
		/// </summary>
		/// <remarks>
		/// Note: This does not need location.VolumeLabel set to non-empty string.
		/// </remarks>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public override string ToString()
		{
			string display = MiscHelper.GetSerialDisplayString(Serial);

			try
			{
				// A drive string is built only when the hint is an ASCII letter. A hint of '\0',
				// the default from the shorter constructors, falls back to the serial-only
				// display.
				if ((HintLetter >= 'a' && HintLetter <= 'z') || (HintLetter >= 'A' && HintLetter <= 'Z'))
				{
					// A letter such as 'E' becomes "E:\". A null VolumeLabel formats as an empty
					// label.
					string driveHint = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}:\\", HintLetter);
					string driveLabel = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", VolumeLabel);
					display = MiscHelper.GetDriveDisplayString(driveHint, driveLabel, Serial, string.Empty);
				}
			}
			catch
			{
				// Could be a chain of various exceptions, but this is supposed to be just a convenience for debugging.
				// We haven't learned what an exception we can cause here would mean, so letting it interfere progress isn't allright.

				display = MiscHelper.GetSerialDisplayString(Serial);
			}

			return display;
		}
		
		#region Properties
		public BackupIndexKey Key
		{
			// A new key is built on every call from the current field values. A key stored earlier
			// will no longer match if Serial, BackupPartnerId, Type or InstanceGuid changes
			// afterwards.
			get { return new BackupIndexKey(_serial, _backupPartnerId, _type, _instanceGuid); }
		}

		public string Serial
		{
			get { return _serial; }
			set { _serial = value; }
		}

		public string IndexFilesPath
		{
			get { return _indexFilesPath; }
			set { _indexFilesPath = value; }
		}

		public string IndexBasePath
		{
			get { return _indexBasePath; }
			set { _indexBasePath = value; }
		}

		public string IndexPath
		{
			get { return _indexPath; }
			set { _indexPath = value; }
		}

		public bool AllowCreate
		{
			get { return _allowCreate; }
			set { _allowCreate = value; }
		}

		public int BackupPartnerId
		{
			get { return _backupPartnerId; }
			set { _backupPartnerId = value; }
		}

		public BackupIndexType Type
		{
			get { return _type; }
			set { _type = value; }
		}



		/// <summary>
		/// If non-zero, the search for removable indexes is limited to drives beginning with this letter.
		/// </summary>
		public char HintLetter
		{
			get { return _hintLetter; }
			set { _hintLetter = value; }
		}

		/// <summary>
		/// If non-empty, the search for removable indexes is limited to drives with this label
		/// </summary>
		public string VolumeLabel
		{
			get { return _volumeLabel; }
			set { _volumeLabel = value; }
		}

		/// <summary>
		/// Value for BackupIndex.RemoteIsCurrent
		/// </summary>
		public bool RemoteIsCurrent
		{
			get { return _remoteIsCurrent; }
			set { _remoteIsCurrent = value; }
		}

		public System.Guid InstanceGuid
		{
			get { return _instanceGuid; }
			set { _instanceGuid = value; }
		}

		public bool RemoteIsImport
		{
			get { return _remoteIsImport; }
			set { _remoteIsImport = value; }
		}


		public long ZalmeliaSecretsHash
		{
			get
			{
				return _zalmeliaSecretsHash;
			}
			set
			{
				_zalmeliaSecretsHash = value;
			}
		}
		#endregion
	} // class
}
