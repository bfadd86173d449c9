using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace CyveNix
{
	/// <summary>
	/// The user's messages, newest first, saved in an XML file together with the hash of the secrets they were written
	/// under; messages saved under other secrets (another user) are not loaded.
	/// </summary>
	public class UserMessageManager
	{
		private readonly string _path;
		private readonly object _lock = new object();
		private readonly List<UserMessage> _messages = new List<UserMessage>();
		private int _nextId = 1;

		public event UserMessageAddedOrRemovedEventHandler UserMessageAddedOrRemoved;

		public UserMessageManager(string path)
		{
			_path = path;
		}

		public long ZalmeliaSecretsHash { get; set; }

		public List<UserMessage> GetMessageList()
		{
			lock (_lock)
			{
				return new List<UserMessage>(_messages);
			}
		}

		public int AddCustomMessage(UserMessagePriority priority, UserMessageType type, string title, string message, string filePath, string fileLinkText)
		{
			return AddCustomMessage(priority, type, title, message, filePath, fileLinkText, -1);
		}

		/// <summary>
		/// Adds a message, replacing an earlier one of the same type for the same partner.
		/// </summary>
		public int AddCustomMessage(UserMessagePriority priority, UserMessageType type, string title, string message, string filePath, string fileLinkText, int partnerId)
		{
			UserMessage m = new UserMessage();
			m.Priority = priority;
			m.Type = type;
			m.Title = title;
			m.Message = message;
			m.FilePath = filePath;
			m.FileLinkText = fileLinkText;
			m.PartnerId = partnerId;
			m.Created = DateTime.Now;
			lock (_lock)
			{
				if (type != UserMessageType.Default)
					_messages.RemoveAll(delegate(UserMessage x) { return x.Type == type && x.PartnerId == partnerId; });
				m.Id = _nextId++;
				_messages.Insert(0, m);
			}
			Save();
			OnAddedOrRemoved();
			ThreadPool.QueueUserWorkItem(delegate { bool failedToCall; CwsHelper.ReportUserMessage(m, out failedToCall); });
			return m.Id;
		}

		/// <summary>
		/// A message the user deletes (the console's Delete message) is marked deleted on the account too.
		/// </summary>
		public void DeleteMessage(int id)
		{
			Predicate<UserMessage> match = delegate(UserMessage x) { return x.Id == id; };
			UserMessage m = GetMessageList().Find(match);
			Delete(match);
			ThreadPool.QueueUserWorkItem(delegate { bool failedToCall; CwsHelper.DeleteUserMessage(m, out failedToCall); });
		}

		public void DeleteMessage(UserMessageType type, int partnerId)
		{
			Delete(delegate(UserMessage x) { return x.Type == type && x.PartnerId == partnerId; });
		}

		private void Delete(Predicate<UserMessage> match)
		{
			int removed;
			lock (_lock)
			{
				removed = _messages.RemoveAll(match);
			}
			if (removed > 0)
			{
				Save();
				OnAddedOrRemoved();
			}
		}

		private void OnAddedOrRemoved()
		{
			UserMessageAddedOrRemovedEventHandler handler = UserMessageAddedOrRemoved;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void Save()
		{
			lock (_lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using (XmlWriter w = XmlWriter.Create(_path, settings))
				{
					w.WriteStartElement("UserMessages");
					w.WriteAttributeString("SH", ZalmeliaSecretsHash.ToString(CultureInfo.InvariantCulture));
					foreach (UserMessage m in _messages)
					{
						w.WriteStartElement("Message");
						w.WriteAttributeString("Priority", m.Priority.ToString());
						w.WriteAttributeString("Type", m.Type.ToString());
						w.WriteAttributeString("PartnerId", m.PartnerId.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("Created", m.Created.Ticks.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("CanBeDeleted", m.CanBeDeleted ? "1" : "0");
						w.WriteElementString("Title", m.Title ?? string.Empty);
						w.WriteElementString("Text", m.Message ?? string.Empty);
						w.WriteElementString("FilePath", m.FilePath ?? string.Empty);
						w.WriteElementString("FileLinkText", m.FileLinkText ?? string.Empty);
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
			}
		}

		public void Load()
		{
			lock (_lock)
			{
				_messages.Clear();
				if (!File.Exists(_path))
					return;
				XmlDocument doc = new XmlDocument();
				doc.Load(_path);
				long hash = long.Parse(doc.DocumentElement.GetAttribute("SH"), CultureInfo.InvariantCulture);
				if (hash != 0 && hash != ZalmeliaSecretsHash)
					return;
				foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("Message"))
				{
					UserMessage m = new UserMessage();
					m.Id = _nextId++;
					m.Priority = (UserMessagePriority)Enum.Parse(typeof(UserMessagePriority), e.GetAttribute("Priority"));
					m.Type = (UserMessageType)Enum.Parse(typeof(UserMessageType), e.GetAttribute("Type"));
					m.PartnerId = int.Parse(e.GetAttribute("PartnerId"), CultureInfo.InvariantCulture);
					m.Created = new DateTime(long.Parse(e.GetAttribute("Created"), CultureInfo.InvariantCulture));
					m.CanBeDeleted = e.GetAttribute("CanBeDeleted") == "1";
					m.Title = e["Title"].InnerText;
					m.Message = e["Text"].InnerText;
					m.FilePath = e["FilePath"].InnerText;
					m.FileLinkText = e["FileLinkText"].InnerText;
					_messages.Add(m);
				}
			}
		}
	}
}
