using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CyveNix
{
	/// <summary>
	/// Counts of one partner's (or, for id -1, the local) backed up, restored and purged files: totals since the last
	/// reset and the counts of the running session.
	/// </summary>
	public class BackupPartnerStats
	{
		public long Files;
		public long Bytes;
		public long SessionBackupFiles;
		public long SessionBackupBytes;
		public long SessionRestoreFiles;
		public long SessionRestoreBytes;
		public long SessionPurgeFiles;
		public long SessionPurgeBytes;
		public long AverageTX;
		public long AverageRX;
	}

	/// <summary>
	/// The backup statistics shown on the statistics page, saved in an XML file.
	/// </summary>
	public class BackupStats
	{
		private const int LocalId = -1;
		private readonly string _path;
		private readonly object _lock = new object();
		private Dictionary<int, BackupPartnerStats> _stats = new Dictionary<int, BackupPartnerStats>();
		private DateTime _lastReset = DateTime.Now;
		private bool _dirty;

		public event EventHandler BackupStatsChanged;

		public BackupStats(string path)
		{
			_path = path;
		}

		public DateTime LastReset
		{
			get { return _lastReset; }
		}

		public BackupPartnerStats GetPartnerStats(int partnerId)
		{
			lock (_lock)
			{
				BackupPartnerStats stats;
				if (!_stats.TryGetValue(partnerId, out stats))
				{
					stats = new BackupPartnerStats();
					_stats.Add(partnerId, stats);
				}
				return stats;
			}
		}

		public void GetLocalStats(out long files, out long bytes)
		{
			BackupPartnerStats stats = GetPartnerStats(LocalId);
			files = stats.Files;
			bytes = stats.Bytes;
		}

		public void RecordFile(long size)
		{
			RecordFile(LocalId, size);
		}

		public void RecordFile(int partnerId, long size)
		{
			lock (_lock)
			{
				BackupPartnerStats stats = GetPartnerStats(partnerId);
				stats.Files++;
				stats.Bytes += size;
				stats.SessionBackupFiles++;
				stats.SessionBackupBytes += size;
			}
			Changed();
		}

		public void RecordRestoreFile(int partnerId, long size)
		{
			lock (_lock)
			{
				BackupPartnerStats stats = GetPartnerStats(partnerId);
				stats.SessionRestoreFiles++;
				stats.SessionRestoreBytes += size;
			}
			Changed();
		}

		public void RecordPurgeFile(long size)
		{
			lock (_lock)
			{
				BackupPartnerStats stats = GetPartnerStats(LocalId);
				stats.SessionPurgeFiles++;
				stats.SessionPurgeBytes += size;
			}
			Changed();
		}

		public void ResetSession(int partnerId)
		{
			lock (_lock)
			{
				BackupPartnerStats stats = GetPartnerStats(partnerId);
				stats.SessionBackupFiles = stats.SessionBackupBytes = 0;
				stats.SessionRestoreFiles = stats.SessionRestoreBytes = 0;
				stats.SessionPurgeFiles = stats.SessionPurgeBytes = 0;
			}
			Changed();
		}

		public void Reset()
		{
			lock (_lock)
			{
				_stats.Clear();
				_lastReset = DateTime.Now;
			}
			Changed();
		}

		private void Changed()
		{
			_dirty = true;
			EventHandler handler = BackupStatsChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void SaveIfNeeded()
		{
			if (_dirty)
				Save();
		}

		public void Save()
		{
			lock (_lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using (XmlWriter writer = XmlWriter.Create(_path, settings))
				{
					writer.WriteStartElement("BackupStats");
					writer.WriteAttributeString("LastReset", _lastReset.Ticks.ToString(CultureInfo.InvariantCulture));
					foreach (KeyValuePair<int, BackupPartnerStats> pair in _stats)
					{
						writer.WriteStartElement("Partner");
						writer.WriteAttributeString("Id", pair.Key.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Files", pair.Value.Files.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Bytes", pair.Value.Bytes.ToString(CultureInfo.InvariantCulture));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				_dirty = false;
			}
		}

		public void Load()
		{
			lock (_lock)
			{
				_stats.Clear();
				_lastReset = DateTime.Now;
				if (!File.Exists(_path))
					return;
				XmlDocument doc = new XmlDocument();
				doc.Load(_path);
				_lastReset = new DateTime(long.Parse(doc.DocumentElement.GetAttribute("LastReset"), CultureInfo.InvariantCulture));
				foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("Partner"))
				{
					BackupPartnerStats stats = GetPartnerStats(int.Parse(e.GetAttribute("Id"), CultureInfo.InvariantCulture));
					stats.Files = long.Parse(e.GetAttribute("Files"), CultureInfo.InvariantCulture);
					stats.Bytes = long.Parse(e.GetAttribute("Bytes"), CultureInfo.InvariantCulture);
				}
				_dirty = false;
			}
		}
	}
}
