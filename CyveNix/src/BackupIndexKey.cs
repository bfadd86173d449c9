using System;


namespace CyveNix
{
	/// <summary>
	/// Identifies a backup index file.
	/// </summary>
	public class BackupIndexKey : IEquatable<BackupIndexKey>
	{
		private string			_serial;
		private int				_backupPartnerId;
		private BackupIndexType	_type;
		private System.Guid		_instanceGuid;


		public BackupIndexKey(string       serial,
		                      int          backupPartnerId,
		                      BackupIndexType type
		                      )
			: this(serial, backupPartnerId, type, System.Guid.Empty)
		{
		}

		public BackupIndexKey(string serial,
		                      int backupPartnerId,
		                      BackupIndexType type,
		                      System.Guid instanceGuid
		                      )
		{
			_serial          = serial;
			_backupPartnerId = backupPartnerId;
			_type            = type;
			_instanceGuid    = instanceGuid;
		}



		/// <summary>
		/// Returns string representation of the key.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public override string ToString()
		{
			// Invariant culture keeps the partner id formatting stable, so the string can be
			// hashed. The instance GUID is not part of this string.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture,
			                     "{0};{1};{2}",
			                     _serial,
			                     _backupPartnerId,
			                     _type
			                     );
		}

		/// <summary>
		/// Returns a hash code for this BackupIndexKey.
		/// </summary>
		public override int GetHashCode()
		{
			bool useGuid = false;

			// GetHashCode must stay in step with Equals. Both use the GUID only for a
			// SquatterIndex with a non-empty GUID, and otherwise both use serial, partner id and
			// type.
			if (_type == BackupIndexType.SquatterIndex && _instanceGuid != System.Guid.Empty)
			{
				// We have to include enough information because the consumers of this key check *all* squatter
				// instances have gone before requesting that a new one is set up. The check is done, of course,
				// by comparing against the existing keys.
				useGuid = true;
			}

			if (useGuid)
			{
				return _instanceGuid.GetHashCode();
			}

			return ToString().GetHashCode();
		}


		public string Serial
		{
			get
			{
				return _serial;
			}
		}

		public int BackupPartnerId
		{
			get
			{
				return _backupPartnerId;
			}
		}

		public BackupIndexType Type
		{
			get
			{
				return _type;
			}
		}

		public System.Guid InstanceGuid
		{
			get
			{
				return _instanceGuid;
			}
		}


		#region IEquatable<BackupIndexKey> Members
		public bool Equals(BackupIndexKey other)
		{
			if (other == null)
			{
				return false;
			}
			else
			{
				bool useGuid = false;

				// A squatter key with a non-empty GUID compares on type and GUID alone. The choice
				// looks at both sides, so a.Equals(b) and b.Equals(a) agree when
				// only one side holds a squatter GUID.
				if ((_type == BackupIndexType.SquatterIndex && _instanceGuid != System.Guid.Empty)
				    || (other.Type == BackupIndexType.SquatterIndex && other.InstanceGuid != System.Guid.Empty))
				{
					useGuid = true;
				}


				if (useGuid)
				{
					return ((Type == other.Type) && (InstanceGuid == other.InstanceGuid)
					);
				}
				else
				{
					return ((Serial           == other.Serial)
					        && (BackupPartnerId == other.BackupPartnerId)
					        && (Type            == other.Type)
					        );
				}
			}
		}

		#endregion
	}
}
