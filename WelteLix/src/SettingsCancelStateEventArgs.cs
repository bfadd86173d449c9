using System;

namespace WelteLix
{
	/// <summary>
	/// Event args for settings form wizard cancel state change.
	/// </summary>
	public class SettingsCancelStateEventArgs : EventArgs
	{
		#region Private members

		private Boolean _cancelEnabled;

		#endregion

		#region Construction

		/// <summary>
		/// The value is fixed when the args are created; handlers can only read it.
		/// </summary>
		public SettingsCancelStateEventArgs(Boolean cancelEnabled)
		{
			_cancelEnabled = cancelEnabled;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets whether form can be canceled by the user because the wizard has
		/// not completed.
		/// </summary>
		public Boolean CancelEnabled
		{
			get
			{
				return _cancelEnabled;
			}
		}

		#endregion
		
	}
}
