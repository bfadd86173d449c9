using System;

namespace CyveNix
{
	public class UserSettingsSavedEventArgs : EventArgs
	{
		private readonly PersistItems _savedItems;

		public UserSettingsSavedEventArgs(PersistItems savedItems)
		{
			_savedItems = savedItems;
		}

		public PersistItems SavedItems
		{
			get { return _savedItems; }
		}
	}

	public class UserMessageSeverityEventArgs : EventArgs
	{
	}
}
