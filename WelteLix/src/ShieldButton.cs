using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CyveNix;

namespace WelteLix
{
	/// <summary>
	/// Button with a UAC shield that can be show or hidden depending on state.
	/// </summary>
	public class ShieldButton : Button
	{
		public ShieldButton()
		{
			// The system flat style is needed for the button to draw the shield sent through
			// BCM_SETSHIELD.
			this.FlatStyle = FlatStyle.System;
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// The message is sent after the handle exists; on major versions below 6 the button
			// stays plain.
			if(Environment.OSVersion.Version.Major >= 6) // Windows Vista or later
				Win32Helper.SendMessage(new HandleRef(this, this.Handle), Win32Helper.BCM_SETSHIELD, IntPtr.Zero, (IntPtr) 1);
		}
	}
}
