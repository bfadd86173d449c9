using System;

namespace CyveNix
{
	/// <summary>
	/// A message shown to the user in the console's message panel; FilePath/FileLinkText give an optional link
	/// (a log, a file or a help topic) to open from it.
	/// </summary>
	public class UserMessage
	{
		public int Id;
		public string Title;
		public string Message;
		public DateTime Created;
		public UserMessageType Type;
		public UserMessagePriority Priority;
		public int PartnerId = -1;
		public string FilePath;
		public string FileLinkText;
		public bool CanBeDeleted = true;

		public bool HasFileLink
		{
			get { return !string.IsNullOrEmpty(FileLinkText); }
		}
	}
}
