using System;
using System.IO;

namespace CyveNix
{
	/// <summary>
	/// A drive with its volume serial (8 hex digits) and the drive type Zalmelia uses.
	/// </summary>
	public class ZalmeliaDriveInfo
	{
		private readonly DriveInfo _driveInfo;
		private readonly string _serial;
		private readonly ZalmeliaDriveType _driveType;

		public ZalmeliaDriveInfo(DriveInfo driveInfo)
		{
			_driveInfo = driveInfo;
			_serial = Win32Helper.GetVolumeSerialNumber(driveInfo.RootDirectory.FullName);
			_driveType = Win32Helper.GetZalmeliaDriveType(driveInfo.RootDirectory.FullName);
		}

		public DriveInfo DriveInfo
		{
			get { return _driveInfo; }
		}

		public string Serial
		{
			get { return _serial; }
		}

		public ZalmeliaDriveType ZalmeliaDriveType
		{
			get { return _driveType; }
		}
	}
}
