/*
 * Writes and reads a small XML locator file that records who created a backup index and when, plus
 * its serial, backup partner ID, type, instance GUID and secrets hash. CreateLocatorFile checks
 * its arguments and writes the elements in a fixed order. FromLocatorFile scans every element by
 * name, so their order does not matter, and returns a read-only locator, or null if the file
 * cannot be parsed or lacks a user name or serial. The element-name constants are shared by both
 * paths, and the private constructor means instances only come from reading a file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using ElvaTor;

namespace CyveNix
{
	/// <summary>
	/// Maintains the location of a BackupIndex file so that, for removable media sets, users can unmount and remount
	/// disks, and the index file can be located afterwards. 
	/// </summary>
	public class BackupIndexLocator
	{
		/// <summary>
		/// These names are both written and matched when reading; renaming one stops existing
		/// locator files from loading that field.
		/// </summary>
		private const string XMLRootElement = "ZalmeliaBackupIndexLocator";
		private const string XMLUserNameElement = "UserName";
		private const string XMLCreatedElement = "Created";
		private const string XMLSerialElement = "Serial";
		private const string XMLBackupPartnerIDElement = "BackupPartnerID";
		private const string XMLTypeElement = "Type";
		private const string XMLInstanceGuid = "InstanceGuid";
		private const string XMLZalmeliaSecretsHash = "SH";


		private string _userName;
		private DateTime _created;
		private string _fullPath;
		private string _serial;
		private int _backupPartnerId;
		private BackupIndexType _type;
		private System.Guid _instanceGuid;

		private long _zalmeliaSecretsHash;

		#region Properties
		public System.Guid InstanceGuid
		{
			get { return _instanceGuid; }
		}

		public string UserName
		{
			get { return _userName; }
		}

		public DateTime Created
		{
			get { return _created; }
		}

		public string FullPath
		{
			get { return _fullPath; }
		}

		public string Serial
		{
			get { return _serial; }
		}

		public int BackupPartnerId
		{
			get { return _backupPartnerId; }
		}

		public BackupIndexType Type
		{
			get { return _type; }
		}

		public long ZalmeliaSecretsHash
		{
			get
			{
				return _zalmeliaSecretsHash;
			}
		}

		/// <summary>
		/// Compares the stored user name with the current process user, ignoring case under the
		/// invariant culture.
		/// </summary>
		public bool CreatedByCurrentUser
		{
			get
			{
				if (string.Compare(UserName, System.Environment.UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		#endregion

		/// <summary>
		/// Creates an locator file for the specified index.
		/// </summary>
		/// <param name="path">Full path to the backup index locator file to create</param>
		/// <param name="serial">Serial number of the backup index to locate</param>
		/// <param name="backupPartnerId">Backup Partner ID of the backup index to locate</param>
		/// <param name="type">Type of the backup index to locate</param>
		/// <param name="instanceGuid">Instance Guid of the backup index to locate (may be Empty)</param>
		/// <param name="zalmeliaSecretsHash">Zalmelia Secrets hash</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public static void CreateLocatorFile(string path, string serial, int backupPartnerId, BackupIndexType type, System.Guid instanceGuid, long zalmeliaSecretsHash)
		{
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}

			if (path == null)
			{
				throw new ArgumentNullException("path");
			}


			// Both null checks and the length check run before the file is opened, so bad
			// arguments never create or truncate a file at path.
			if (serial.Length != 8)
			{
				throw new ArgumentException("serial parameter must be " + 8.ToString((IFormatProvider)CultureInfo.InvariantCulture) + " characters long", "serial");
			}



			XmlWriterSettings settings = new XmlWriterSettings();
			settings.CheckCharacters = true;
			settings.CloseOutput = true;
			settings.ConformanceLevel = ConformanceLevel.Document;
			settings.Encoding = System.Text.Encoding.UTF8;
			settings.Indent = true;

			// XmlWriter.Create replaces any existing file at path, and CloseOutput makes disposing
			// the writer close the file.
			using (XmlWriter writer = XmlWriter.Create(path, settings))
			{
				writer.WriteStartDocument();

				writer.WriteStartElement(XMLRootElement);

				writer.WriteStartElement(XMLUserNameElement);
				writer.WriteValue(System.Environment.UserName);
				writer.WriteEndElement();

				writer.WriteStartElement(XMLCreatedElement);
				// Stored as UTC ticks; FromLocatorFile rebuilds the value with DateTimeKind.Utc,
				// so the round trip keeps the exact instant.
				writer.WriteValue(System.DateTime.Now.ToUniversalTime().Ticks);
				writer.WriteEndElement();

				writer.WriteStartElement(XMLSerialElement);
				writer.WriteValue(serial);
				writer.WriteEndElement();

				writer.WriteStartElement(XMLBackupPartnerIDElement);
				writer.WriteValue(backupPartnerId);
				writer.WriteEndElement();

				writer.WriteStartElement(XMLTypeElement);
				// The enum goes out as its integer value and is cast back on read, so reordering
				// the enum's members would change what old files mean.
				writer.WriteValue((int)type);
				writer.WriteEndElement();

				writer.WriteStartElement(XMLInstanceGuid);
				// Guid.ToString uses the default dashed format, which the Guid(string) constructor
				// in FromLocatorFile accepts.
				writer.WriteValue(instanceGuid.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement(XMLZalmeliaSecretsHash);
				// Formatted with the invariant culture to match the invariant Convert.ToInt64 used
				// when reading.
				writer.WriteValue(zalmeliaSecretsHash.ToString((IFormatProvider)CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndDocument();

				writer.Flush();
			}
		}


		/// <summary>
		/// Returns a BackupIndexLocator built from the contents of the locator file
		/// </summary>
		/// <param name="path"></param>
		/// <returns>BackupIndexLocator on success, otherwise null</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static BackupIndexLocator FromLocatorFile(string path)
		{
			// Stays null unless a complete enough file is read; callers get null for every
			// failure.
			BackupIndexLocator result = null;

			try
			{
				// These defaults survive for any element missing from the file, for example
				// partner ID -1 and type LocalIndex.
				String userName = null;
				DateTime created = DateTime.MinValue;
				String serial = null;
				int backupPartnerID = -1;
				BackupIndexType type = BackupIndexType.LocalIndex;
				System.Guid instanceGuid = System.Guid.Empty;
				long zalmeliaSecretsHash = 0;

				XmlReaderSettings settings = new XmlReaderSettings();
				settings.CheckCharacters = true;
				settings.CloseInput = true;
				settings.ConformanceLevel = ConformanceLevel.Document;
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;
				settings.IgnoreWhitespace = true;

				using (XmlReader reader = XmlReader.Create(path, settings))
				{
					while (reader.Read())
					{
						// Start and end tags share a name; ReadString consumes the element's text
						// and stops on its end tag, which the next Read steps past.
						switch (reader.Name)
						{
							case XMLUserNameElement:
								userName = reader.ReadString();
								break;

							case XMLCreatedElement:
								// A non-numeric value throws here, and the catch below turns it
								// into a null result.
								created = new DateTime(Convert.ToInt64(reader.ReadString(), (IFormatProvider)CultureInfo.InvariantCulture), DateTimeKind.Utc);
								break;

							case XMLSerialElement:
								serial = reader.ReadString();
								break;

							case XMLBackupPartnerIDElement:
								backupPartnerID = Convert.ToInt32(reader.ReadString(), (IFormatProvider)CultureInfo.InvariantCulture);
								break;

							case XMLTypeElement:
								type = (BackupIndexType)Convert.ToInt32(reader.ReadString(), (IFormatProvider)CultureInfo.InvariantCulture);
								break;

							case XMLInstanceGuid:
								string guidString = reader.ReadString();
								// An empty GUID element leaves instanceGuid as Guid.Empty; a
								// malformed one throws and the whole load returns null.
								if (string.IsNullOrEmpty(guidString))
								{
									break;
								}
								instanceGuid = new System.Guid(guidString);
								break;

							case XMLZalmeliaSecretsHash:
								zalmeliaSecretsHash = Convert.ToInt64(reader.ReadString(), (IFormatProvider)CultureInfo.InvariantCulture);
								break;

							// The root element and any unknown elements are ignored, so extra
							// elements do not break loading.
							default:
								break;
						}
					}
				}

				// Only user name and serial are required; a file lacking the GUID or hash still
				// loads with the defaults above.
				if (userName != null && serial != null)
				{
					// There is a chance the instance guid was not written yet...
					result = new BackupIndexLocator(
						userName, created, path, serial, backupPartnerID, type, instanceGuid, zalmeliaSecretsHash);
				}
			}
			catch (Exception exception)
			{
				result = null;

				// The failure is logged with the path and swallowed, not rethrown.
				DiagHelper.LogException(DiagSeverity.Error, "Failed to load BackupIndexLocator from " + path, exception);
			}

			return result;
		}


		private BackupIndexLocator(
									   string userName,
									   DateTime created,
									   string fullPath,
									   string serial,
									   int backupPartnerID,
									   BackupIndexType type,
									   Guid instanceGuid,
									   long zalmeliaSecretsHash
																														   )
		{
			_userName = userName;
			_created = created;
			_fullPath = fullPath;
			_serial = serial;
			_backupPartnerId = backupPartnerID;
			_type = type;
			_instanceGuid = instanceGuid;

			_zalmeliaSecretsHash = zalmeliaSecretsHash;
		}
	} // class
}
