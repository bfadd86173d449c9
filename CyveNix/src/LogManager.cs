/*
 * Writes an append-only log of XML entries for the running instance, and reads back the log that
 * the previous instance left. Each call to Log serializes one LogEntry element as UTF-16 text,
 * appends it to the pending log file, and appends a fixed 12-byte record (offset and length) to an
 * index file, and also to an error index for Error entries. EndLog closes all streams and replaces
 * the previous-instance files with the pending ones. GetLogEntries and GetLogEntry then use the
 * previous index files to count entries and fetch one by position. Log and EndLog share one lock.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using ElvaTor;

namespace CyveNix
{
	// -------------------------------------------------------------------------
	// Log file manager
	// -------------------------------------------------------------------------

	public class LogManager : IDisposable
	{
		//drive-x:\%AppFolder%\Log\prod-<setinfo>.pendinglog            log entries of the running instance
		//drive-x:\%AppFolder%\Log\prod-<setinfo>.pendingindex          log coordinates of the running instance
		//drive-x:\%AppFolder%\Log\prod-<setinfo>.pendingerrindex       error log coordinates of the running instance

		//drive-x:\%AppFolder%\Log\prod-<setinfo>.log               closed log entries of the previous instance
		//drive-x:\%AppFolder%\Log\prod-<setinfo>.index             closed log coordinates of the previous instance
		//drive-x:\%AppFolder%\Log\prod-<setinfo>.errindex          closed error log coordinates of the previous instance

		#region Constants

		private const string CurrentLogExtension = ".pendinglog";
		/// <summary>
		/// Each pending extension has a matching previous extension, and EndLog renames each
		/// pending file to its counterpart, so the two sets must stay paired.
		/// </summary>
		private const string CurrentLogIndexExtension = ".pendingindex";
		private const string CurrentLogErrorIndexExtension = ".pendingerrindex";
		private const string PreviousLogExtension = ".log";
		private const string PreviousLogIndexExtension = ".index";
		private const string PreviousLogErrorIndexExtension = ".errindex";

		// file in XML format
		// <LogEntry Type="1" Severity="1" Time="333" Message="dddddd" Exception=""
		// Filesize="53452" Version="0" />

		// not localizable tags
		private const string LMXMLLine = "LogEntry";
		/// <summary>
		/// Attribute names shared by the writer in Log and the reader in GetLogEntry; renaming one
		/// breaks reading of files already written.
		/// </summary>
		private const string LMXMLType = "Type";
		private const string LMXMLSeverity = "Severity";
		private const string LMXMLTime = "Time";
		private const string LMXMLMessage = "Message";
		private const string LMXMLException = "Exception";
		private const string LMXMLFilesize = "Filesize";
		private const string LMXMLVersion = "Version";

		/// <summary>
		/// Initial capacity of 512 characters for the StringBuilder that holds one serialized
		/// entry.
		/// </summary>
		private const int StringBuilderInitalCap = 4 * 128;

		#endregion

		#region Private fields

		// extended log of a running app instance
		private string _currentLog;
		// coordinates of the entries
		private string _currentLogIndex;
		// coordinates of error entries
		private string _currentLogErrorIndex;

		// extended log of a previous app instance
		private string _previousLog;
		// coordinates of the entries
		private string _previousLogIndex;
		// coordinates of error entries
		private string _previousLogErrorIndex;

		// stream of the current extended log
		private FileStream _currentLogStream;
		// stream of the current extended log coordinates index
		private FileStream _currentLogIndexStream;
		// stream of the current extended log coordinates index of errors
		private FileStream _currentLogErrorIndexStream;

		// stream of the extended log to be uploaded
		private FileStream _previousLogStream;
		// stream of the extended log to be uploaded  coordinates index
		private FileStream _previousLogIndexStream;
		// stream of the extended log to be uploaded coordinates index of errors
		private FileStream _previousLogErrorIndexStream;

		/// <summary>
		/// Serializes Log and EndLog; the open, close, read and count methods do not take it.
		/// </summary>
		private object _writeLock;

		#endregion

		// -----------------------------------------------------------------------
		// Constructors
		// -----------------------------------------------------------------------

		public LogManager(string logBase)
		{
			// Example: prod-<setinfo>
			_currentLog = Path.ChangeExtension(logBase, CurrentLogExtension);
			// ChangeExtension replaces any existing extension of logBase, so all six paths share
			// the same base name and folder.
			_currentLogIndex = Path.ChangeExtension(logBase, CurrentLogIndexExtension);
			_currentLogErrorIndex = Path.ChangeExtension(logBase, CurrentLogErrorIndexExtension);

			_previousLog = Path.ChangeExtension(logBase, PreviousLogExtension);
			_previousLogIndex = Path.ChangeExtension(logBase, PreviousLogIndexExtension);
			_previousLogErrorIndex = Path.ChangeExtension(logBase, PreviousLogErrorIndexExtension);

			// No file is opened here; the pending streams open on the first Log call and the
			// previous ones on the first GetLogEntry call.
			_writeLock = new object();
		}

		// -----------------------------------------------------------------------
		// Destructor
		// -----------------------------------------------------------------------

		~LogManager()
		{
			// With false nothing is closed, because the streams are managed objects that
			// Dispose(true) alone handles.
			Dispose(false);
		}

		#region Public methods

		// -------------------------------------------------------------------------
		// Write one extended log entry
		// -------------------------------------------------------------------------

		public void Log(LogEntryType type, LogEntrySeverity severity, string pathOrMessage)
		{
			// The overloads fill in no exception, a file size of 0, version 0 and the current
			// local time.
			Log(type, severity, pathOrMessage, null, 0);
		}

		public void Log(LogEntryType type, LogEntrySeverity severity, string pathOrMessage, Exception error)
		{
			Log(type, severity, pathOrMessage, error, 0);
		}

		public void Log(LogEntryType type, LogEntrySeverity severity, string pathOrMessage, Exception error, long filesize)
		{
			Log(type, severity, pathOrMessage, error, filesize, 0, DateTime.Now);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "locale independent")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void Log(LogEntryType type, LogEntrySeverity severity, string pathOrMessage, Exception error, long filesize, int version, DateTime date)
		{
			// Waits up to 360000 ms (six minutes); the TimeoutException is thrown before the try,
			// so unlike other failures it reaches the caller.
			if (Monitor.TryEnter(_writeLock, 360000) == false)
			{
				throw new TimeoutException();
			}

			try
			{
				// Null exception and null message both become empty attributes, so the reader gets
				// empty strings, not null, back for them.
				string exception = string.Empty;
				if (error != null)
				{
					exception = error.Message;
				}
				string path = string.Empty;
				if (pathOrMessage != null)
				{
					path = pathOrMessage;
				}
				StringBuilder logEntryXML = new StringBuilder(StringBuilderInitalCap);
				// avoid creation of <xml>...</xml> tags
				XmlWriterSettings writerSettings = new XmlWriterSettings();
				// Fragment conformance lets the writer emit a bare element without an XML
				// declaration, so each entry is a standalone parseable fragment.
				writerSettings.ConformanceLevel = ConformanceLevel.Fragment;
				using (XmlWriter writer = XmlWriter.Create(logEntryXML, writerSettings))
				{
					writer.WriteStartElement(LMXMLLine);
					// Enums, ticks and numbers are written as invariant-culture integers so
					// GetLogEntry can parse them whatever the current culture.
					writer.WriteAttributeString(LMXMLType, ((int)type).ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString(LMXMLSeverity, ((int)severity).ToString(CultureInfo.InvariantCulture));
					// Only Ticks is stored, so the DateTime read back has DateTimeKind.Unspecified
					// even if a local or UTC time was logged.
					writer.WriteAttributeString(LMXMLTime, date.Ticks.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString(LMXMLMessage, path);
					writer.WriteAttributeString(LMXMLException, exception);
					writer.WriteAttributeString(LMXMLFilesize, filesize.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString(LMXMLVersion, version.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				// add newline
				logEntryXML.Append("\r\n");
				// The trailing CRLF becomes part of the entry's stored length, which keeps the log
				// readable as text; the reader tolerates it as whitespace.
				string xml = logEntryXML.ToString();
				// Lazy open; OpenCurrentLog seeks to the end, so entries left by a run that never
				// called EndLog are appended to, not overwritten.
				if (_currentLogStream == null)
				{
					OpenCurrentLog();
				}
				// UTF-16 little-endian without a byte order mark, two bytes per char; GetLogEntry
				// must decode with the same encoding.
				byte[] buf = Encoding.Unicode.GetBytes(xml);
				// Offset is taken before the write, so it points at the first byte of this entry;
				// e.g. after two 300-byte entries it is 600.
				long offset = _currentLogStream.Position;
				int length = buf.Length;
				_currentLogStream.Write(buf, 0, length);
				// write entry coordinates
				WriteCoordinates(_currentLogIndexStream, offset, length);
				// Error entries get the same coordinates in both indexes, so the error index is a
				// subset pointing into the same log file.
				if (severity == LogEntrySeverity.Error)
				{
					// write error entry coordinates
					WriteCoordinates(_currentLogErrorIndexStream, offset, length);
				}
			}
			catch (Exception exc)
			{
				// no error should result from logging
				DiagHelper.LogException(DiagSeverity.Critical, "Log failed", exc);
			}
			finally
			{
				// Runs even when serialization or file access failed, so a failed entry never
				// leaves the lock held.
				Monitor.Exit(_writeLock);
			}
		}

		// -------------------------------------------------------------------------
		// Terminate an extended log
		// -------------------------------------------------------------------------

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "locale independent")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void EndLog()
		{
			// Same six-minute wait as Log, so EndLog cannot rename files while an entry is being
			// written.
			if (Monitor.TryEnter(_writeLock, 360000) == false)
			{
				throw new TimeoutException();
			}

			try
			{
				// assure the current log is closed
				CloseCurrentLog();
				// assure the previous log is closed
				ClosePreviousLog();
				// The old previous files are deleted first because File.Move fails when the target
				// exists.
				if (File.Exists(_previousLog))
				{
					File.Delete(_previousLog);
				}
				if (File.Exists(_previousLogIndex))
				{
					File.Delete(_previousLogIndex);
				}
				if (File.Exists(_previousLogErrorIndex))
				{
					File.Delete(_previousLogErrorIndex);
				}
				// If one rename fails, the catch logs it and later renames are skipped, so the
				// current and previous sets can be left mixed.
				if (File.Exists(_currentLog))
				{
					File.Move(_currentLog, _previousLog);
				}
				if (File.Exists(_currentLogIndex))
				{
					File.Move(_currentLogIndex, _previousLogIndex);
				}
				if (File.Exists(_currentLogErrorIndex))
				{
					File.Move(_currentLogErrorIndex, _previousLogErrorIndex);
				}
			}
			catch (Exception exc)
			{
				// no error should result from logging
				DiagHelper.LogException(DiagSeverity.Critical, "EndLog failed", exc);
			}
			finally
			{
				Monitor.Exit(_writeLock);
			}
		}

		// -------------------------------------------------------------------------
		// Get the count of entries in the log coordinatesindex
		// -------------------------------------------------------------------------

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "locale independent")]
		public int GetLogEntries(bool errorOnly)
		{
			// Counts entries from the previous-instance index files only; the pending files of the
			// running instance are never counted.
			int entries = 0;
			try
			{
				// index entry length = 8(long offset) + 4(int length)
				int entryLength = 8 + 4;

				string logIndex;
				if (errorOnly)
				{
					logIndex = _previousLogErrorIndex;
				}
				else
				{
					logIndex = _previousLogIndex;
				}
				if (File.Exists(logIndex))
				{
					FileInfo fileInfo = new FileInfo(logIndex);
					// Integer division drops a partial trailing record; e.g. a 40-byte index gives
					// 3 entries. 0 is returned when the file is missing or on error.
					entries = (int)(fileInfo.Length / entryLength);
				}
			}
			catch (Exception exc)
			{
				// no error should result from logging
				entries = 0;
				DiagHelper.LogException(DiagSeverity.Critical, "GetLogEntries failed", exc);
			}

			return entries;
		}

		// -------------------------------------------------------------------------
		// Get one extended log entry
		// -------------------------------------------------------------------------

		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "minimize garbage")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)", Justification = "locale independent")]
		public bool GetLogEntry(
			int entry,
			bool errorOnly,
			out LogEntryType type,
			out LogEntrySeverity severity,
			out string pathOrMessage,
			out string error,    
			out DateTime dateTime,
			out long filesize,
			out int version)
		{
			// Every out value gets a default first, so a false result still leaves defined values;
			// a parse failure partway can leave some already filled.
			bool entryFound = false;

			// OpenPreviousLog reopens all three previous files, so the chosen index stream and the
			// log stream are opened together on first use.
			type = LogEntryType.Message;
			severity = LogEntrySeverity.Error;
			pathOrMessage = null;
			error = null;
			dateTime = DateTime.MinValue;
			filesize = 0;
			version = 0;

			try
			{
				// index entry length = 8(long offset) + 4(int length)
				int entryLength = 8 + 4;

				FileStream logIndexStream;
				if (errorOnly)
				{
					if (_previousLogErrorIndexStream == null)
					{
						OpenPreviousLog();
					}
					logIndexStream = _previousLogErrorIndexStream;
				}
				else
				{
					if (_previousLogIndexStream == null)
					{
						OpenPreviousLog();
					}
					logIndexStream = _previousLogIndexStream;
				}
				// Missing previous log or index file leaves its stream null, and the lookup
				// returns false instead of throwing.
				if (logIndexStream == null || _previousLogStream == null)
				{
					return false;
				}
				// entry is zero-based; entry 3 seeks to byte 36. The product is int arithmetic,
				// and a negative seek throws and is caught, giving false.
				logIndexStream.Seek(entryLength * entry, SeekOrigin.Begin);

				byte[] buffer = new byte[entryLength];
				long offset = 0;
				int length = 0;

				// A short read, such as an entry past the end of the index, leaves length at 0 and
				// the method returns false.
				if (logIndexStream.Read(buffer, 0, entryLength) == entryLength)
				{
					// BitConverter uses the machine byte order on both write and read, so the
					// index files are read correctly only on a machine with the same byte order.
					offset = BitConverter.ToInt64(buffer, 0);
					length = BitConverter.ToInt32(buffer, 8);
				}
				if (length > 0)
				{
					string xml = null;

					// Reads exactly the stored byte range, so only this entry's text, including
					// its trailing CRLF, is decoded.
					_previousLogStream.Seek(offset, SeekOrigin.Begin);
					buffer = new byte[length];
					if (_previousLogStream.Read(buffer, 0, length) == length)
					{
						xml = Encoding.Unicode.GetString(buffer);
					}
					if (xml != null)
					{
						// avoid creation of <xml>...</xml> tags
						XmlReaderSettings readerSettings = new XmlReaderSettings();
						readerSettings.ConformanceLevel = ConformanceLevel.Fragment;

						// Fragment conformance is needed to accept the declaration-less element
						// that Log wrote.
						using (XmlReader reader = XmlReader.Create(new StringReader(xml), readerSettings))
						{
							// The first Read lands on the LogEntry element itself, since Log
							// writes nothing before it, so attributes can be read directly.
							if (reader.Read())
							{
								// A missing attribute yields null, which Convert turns into 0; a
								// malformed number throws and the catch below returns false.
								type = (LogEntryType)(Convert.ToInt32(reader.GetAttribute(LMXMLType), CultureInfo.InvariantCulture));
								severity = (LogEntrySeverity)(Convert.ToInt32(reader.GetAttribute(LMXMLSeverity), CultureInfo.InvariantCulture));
								dateTime = new DateTime(Convert.ToInt64(reader.GetAttribute(LMXMLTime), CultureInfo.InvariantCulture));
								pathOrMessage = reader.GetAttribute(LMXMLMessage);
								error = reader.GetAttribute(LMXMLException);
								filesize = Convert.ToInt64(reader.GetAttribute(LMXMLFilesize), CultureInfo.InvariantCulture);
								string strVersion = reader.GetAttribute(LMXMLVersion);
								// Version alone has its own fallback to 0, so an entry whose
								// Version is missing or malformed still counts as found.
								if (strVersion != null)
								{
									try
									{
										version = Convert.ToInt32(strVersion, CultureInfo.InvariantCulture);
									}
									catch
									{
										version = 0;
									}
								}
								entryFound = true;
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				// no error should result from logging
				entryFound = false;
				DiagHelper.LogException(DiagSeverity.Critical, "GetLogEntry failed", exc);
			}

			return entryFound;
		}

		// -------------------------------------------------------------------------
		// Open current log
		// -------------------------------------------------------------------------

		public void OpenCurrentLog()
		{
			// Closing first flushes and releases any open pending streams, so reopening never
			// leaves an earlier handle behind.
			CloseCurrentLog();
			// FileShare.None keeps the pending files exclusive to this instance until
			// CloseCurrentLog or EndLog releases them.
			_currentLogStream = File.Open(_currentLog, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			// Each stream is positioned at its end so new entries and coordinates are appended to
			// what is already on disk.
			_currentLogStream.Seek(0, SeekOrigin.End);
			_currentLogIndexStream = File.Open(_currentLogIndex, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			_currentLogIndexStream.Seek(0, SeekOrigin.End);
			_currentLogErrorIndexStream = File.Open(_currentLogErrorIndex, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			_currentLogErrorIndexStream.Seek(0, SeekOrigin.End);
		}

		// -------------------------------------------------------------------------
		// Close current log
		// -------------------------------------------------------------------------

		public void CloseCurrentLog()
		{
			// Flush then Dispose then null, so a later Log sees null and reopens; calling this
			// with nothing open does nothing.
			if (_currentLogStream != null)
			{
				_currentLogStream.Flush();
				_currentLogStream.Dispose();
				_currentLogStream = null;
			}

			if (_currentLogIndexStream != null)
			{
				_currentLogIndexStream.Flush();
				_currentLogIndexStream.Dispose();
				_currentLogIndexStream = null;
			}

			if (_currentLogErrorIndexStream != null)
			{
				_currentLogErrorIndexStream.Flush();
				_currentLogErrorIndexStream.Dispose();
				_currentLogErrorIndexStream = null;
			}
		}

		// -------------------------------------------------------------------------
		// Open previous log
		// -------------------------------------------------------------------------

		public void OpenPreviousLog()
		{
			// Read-only with FileShare.Read, so other readers may open the previous files while
			// they are held open.
			ClosePreviousLog();
			if (File.Exists(_previousLog))
			{
				_previousLogStream = File.Open(_previousLog, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			if (File.Exists(_previousLogIndex))
			{
				_previousLogIndexStream = File.Open(_previousLogIndex, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			if (File.Exists(_previousLogErrorIndex))
			{
				_previousLogErrorIndexStream = File.Open(_previousLogErrorIndex, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		// -------------------------------------------------------------------------
		// Close previous log
		// -------------------------------------------------------------------------

		public void ClosePreviousLog()
		{
			if (_previousLogStream != null)
			{
				_previousLogStream.Flush();
				_previousLogStream.Dispose();
				_previousLogStream = null;
			}

			if (_previousLogIndexStream != null)
			{
				_previousLogIndexStream.Flush();
				_previousLogIndexStream.Dispose();
				_previousLogIndexStream = null;
			}

			if (_previousLogErrorIndexStream != null)
			{
				_previousLogErrorIndexStream.Flush();
				_previousLogErrorIndexStream.Dispose();
				_previousLogErrorIndexStream = null;
			}
		}

		#endregion

		#region Internal methods

		// -------------------------------------------------------------------------
		// Delete all log files (when uninstalling)
		// -------------------------------------------------------------------------

		internal void DeleteAll()
		{
			// Deletes each of the six files that exist; unlike the public methods it has no catch,
			// so a failed delete reaches the caller.
			if (File.Exists(_currentLog))
			{
				File.Delete(_currentLog);
			}
			if (File.Exists(_currentLogIndex))
			{
				File.Delete(_currentLogIndex);
			}
			if (File.Exists(_currentLogErrorIndex))
			{
				File.Delete(_currentLogErrorIndex);
			}
			if (File.Exists(_previousLog))
			{
				File.Delete(_previousLog);
			}
			if (File.Exists(_previousLogIndex))
			{
				File.Delete(_previousLogIndex);
			}
			if (File.Exists(_previousLogErrorIndex))
			{
				File.Delete(_previousLogErrorIndex);
			}
		}

		#endregion

		// -----------------------------------------------------------------------
		// Write entry coordinates in index file
		// -----------------------------------------------------------------------

		private static void WriteCoordinates(FileStream fileStream, long offset, int length)
		{
			// Record layout is 8 bytes of offset then 4 bytes of length, the 12 bytes that
			// GetLogEntries and GetLogEntry divide and seek by.
			byte[] offseBytes = BitConverter.GetBytes(offset);
			byte[] lengthBytes = BitConverter.GetBytes(length);
			fileStream.Write(offseBytes, 0, offseBytes.Length);
			fileStream.Write(lengthBytes, 0, lengthBytes.Length);
		}

		#region IDisposable Members

		// -----------------------------------------------------------------------
		// DISPOSE
		// -----------------------------------------------------------------------

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// -----------------------------------------------------------------------
		// Private Dispose
		// -----------------------------------------------------------------------

		private void Dispose(bool canDisposeManagedResources)
		{
			// Only the explicit Dispose path closes streams; the finalizer passes false and
			// touches no field.
			if (canDisposeManagedResources)
			{
				CloseCurrentLog();
				ClosePreviousLog();
			}
		}

		#endregion
	}
}
