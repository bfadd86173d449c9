using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace CyveNix
{
	/// <summary>
	/// The shell, volume and window helpers, written over .NET so they work on this machine: drives are the mounted file
	/// systems (DriveInfo.GetDrives), a drive's "letter" is the first character of its root ('/' here) and its volume
	/// serial is derived from the mount (8 hex digits); special folders map onto the user's folders.
	/// </summary>
	public static class Win32Helper
	{
		public const int BCM_SETSHIELD = 0x160C;
		private static readonly int StartTick = Environment.TickCount;

		#region Drives
		public static List<ZalmeliaDriveInfo> GetDrives(GetDrivesOfType type)
		{
			List<ZalmeliaDriveInfo> drives = new List<ZalmeliaDriveInfo>();
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				ZalmeliaDriveInfo info = new ZalmeliaDriveInfo(drive);
				bool wanted;
				switch (type)
				{
					case GetDrivesOfType.All:
						wanted = true;
						break;
					case GetDrivesOfType.DriveTypeFixed:
						wanted = drive.IsReady && info.ZalmeliaDriveType == ZalmeliaDriveType.Fixed;
						break;
					case GetDrivesOfType.RestoreTargetAndSubst:
					case GetDrivesOfType.RestoreTarget:
						wanted = drive.IsReady && (info.ZalmeliaDriveType == ZalmeliaDriveType.Fixed || info.ZalmeliaDriveType == ZalmeliaDriveType.Removable || info.ZalmeliaDriveType == ZalmeliaDriveType.Network);
						break;
					default:
						wanted = drive.IsReady && (info.ZalmeliaDriveType == ZalmeliaDriveType.Fixed || info.ZalmeliaDriveType == ZalmeliaDriveType.Removable);
						break;
				}
				if (wanted)
					drives.Add(info);
			}
			return drives;
		}

		/// <summary>
		/// The mounted drive holding path: the one with the longest root that starts the path.
		/// </summary>
		private static DriveInfo GetDriveOfPath(string path)
		{
			DriveInfo best = null;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName;
				if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (best == null || root.Length > best.RootDirectory.FullName.Length))
					best = drive;
			}
			return best;
		}

		/// <summary>
		/// The volume serial of the drive holding path (e.g. "C:\" or "/"): 8 upper-case hex digits, taken from a hash of
		/// the drive's root and file system.
		/// </summary>
		public static string GetVolumeSerialNumber(string drive)
		{
			DriveInfo di = GetDriveOfPath(drive);
			string id = di == null ? drive.Substring(0, Math.Min(3, drive.Length)).ToUpperInvariant() : di.RootDirectory.FullName + "|" + di.DriveFormat;
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
				return BitConverter.ToUInt32(hash, 0).ToString("X8", CultureInfo.InvariantCulture);
			}
		}

		public static DriveInfo GetDriveInfoForSerial(string serial)
		{
			foreach (ZalmeliaDriveInfo drive in GetDrives(GetDrivesOfType.All))
			{
				if (drive.Serial == serial)
					return drive.DriveInfo;
			}
			return null;
		}

		/// <summary>
		/// The drive letter ('/' for this machine's drives) of the mounted volume with this serial, or '\0'.
		/// </summary>
		public static char GetLetterForSerial(string serial)
		{
			DriveInfo drive = GetDriveInfoForSerial(serial);
			return drive == null ? '\0' : drive.RootDirectory.FullName[0];
		}

		public static ZalmeliaDriveType GetZalmeliaDriveType(string path)
		{
			DriveInfo drive = GetDriveOfPath(path);
			if (drive == null)
				return ZalmeliaDriveType.NoRootDirectory;
			switch (drive.DriveType)
			{
				case DriveType.Fixed: return ZalmeliaDriveType.Fixed;
				case DriveType.Removable: return ZalmeliaDriveType.Removable;
				case DriveType.Network: return ZalmeliaDriveType.Network;
				case DriveType.CDRom: return ZalmeliaDriveType.CDRom;
				case DriveType.Ram: return ZalmeliaDriveType.RamDisk;
				case DriveType.NoRootDirectory: return ZalmeliaDriveType.NoRootDirectory;
				default: return ZalmeliaDriveType.Unknown;
			}
		}

		/// <summary>
		/// The device number of a drive (drives with the same number are on the same disk); partitionNumber is its
		/// position among the mounted drives.
		/// </summary>
		public static int GetDeviceNumber(char drive, out int partitionNumber)
		{
			partitionNumber = -1;
			DriveInfo[] drives = DriveInfo.GetDrives();
			for (int i = 0; i < drives.Length; i++)
			{
				if (drives[i].RootDirectory.FullName[0] == drive)
				{
					partitionNumber = i;
					return 0;
				}
			}
			return -1;
		}

		public static uint GetClusterSize(char drive)
		{
			return 4096;
		}

		public static long GetAllocatedFileSize(long size, uint clusterSize)
		{
			if (clusterSize == 0)
				return size;
			return (size + clusterSize - 1) / clusterSize * clusterSize;
		}

		public static void DisableSystemDriveNotReadyErrors()
		{
			// Only Windows shows "drive not ready" boxes for empty removable drives.
		}
		#endregion

		#region Special folders
		private static Environment.SpecialFolder ToSpecialFolder(CSIDL csidl)
		{
			switch (csidl)
			{
				case CSIDL.CSIDL_DESKTOP: return Environment.SpecialFolder.Desktop;
				case CSIDL.CSIDL_PERSONAL: return Environment.SpecialFolder.Personal;
				case CSIDL.CSIDL_FAVORITES: return Environment.SpecialFolder.Favorites;
				case CSIDL.CSIDL_MYMUSIC: return Environment.SpecialFolder.MyMusic;
				case CSIDL.CSIDL_MYVIDEO: return Environment.SpecialFolder.MyVideos;
				case CSIDL.CSIDL_DESKTOPDIRECTORY: return Environment.SpecialFolder.DesktopDirectory;
				case CSIDL.CSIDL_WINDOWS: return Environment.SpecialFolder.Windows;
				case CSIDL.CSIDL_PROGRAM_FILES: return Environment.SpecialFolder.ProgramFiles;
				case CSIDL.CSIDL_MYPICTURES: return Environment.SpecialFolder.MyPictures;
				default: return Environment.SpecialFolder.UserProfile;
			}
		}

		public static string GetSpecialFolderPath(CSIDL csidl)
		{
			return Environment.GetFolderPath(ToSpecialFolder(csidl));
		}

		public static string GetKnownFolderPath(Guid knownFolderId)
		{
			string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (knownFolderId == KNOWNFOLDERIDS.FOLDERID_Profile)
				return profile;
			if (knownFolderId == KNOWNFOLDERIDS.FOLDERID_Downloads)
				return Path.Combine(profile, "Downloads");
			if (knownFolderId == KNOWNFOLDERIDS.FOLDERID_Contacts)
				return Path.Combine(profile, "Contacts");
			if (knownFolderId == KNOWNFOLDERIDS.FOLDERID_SavedGames)
				return Path.Combine(profile, "Saved Games");
			if (knownFolderId == KNOWNFOLDERIDS.FOLDERID_RecordedTV)
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Recorded TV");
			throw new ArgumentException("Unknown folder id " + knownFolderId, "knownFolderId");
		}

		private static string DisplayName(string path)
		{
			string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
			return string.IsNullOrEmpty(name) ? path : name;
		}

		public static string GetSpecialFolderDisplayName(CSIDL csidl)
		{
			return DisplayName(GetSpecialFolderPath(csidl));
		}

		public static string GetSpecialFolderDisplayName(Environment.SpecialFolder folder)
		{
			if (folder == Environment.SpecialFolder.MyComputer)
				return Environment.MachineName;
			return DisplayName(Environment.GetFolderPath(folder));
		}

		public static string GetKnownFolderDisplayName(Guid knownFolderId)
		{
			return DisplayName(GetKnownFolderPath(knownFolderId));
		}
		#endregion

		#region Icons
		public static Icon GetSmallIcon(string pathOrExtension)
		{
			return new Icon(SystemIcons.WinLogo, 16, 16);
		}

		public static Icon GetLargeIcon(string path)
		{
			return new Icon(SystemIcons.WinLogo, 32, 32);
		}

		public static Icon GetSmallFolderIcon(string path)
		{
			return GetSmallIcon(path);
		}

		public static Icon GetSmallSpecialFolderIcon(CSIDL csidl)
		{
			return GetSmallIcon(GetSpecialFolderPath(csidl));
		}

		public static Icon GetSmallSpecialFolderIcon(Environment.SpecialFolder folder)
		{
			return GetSmallIcon(Environment.GetFolderPath(folder));
		}

		public static Icon GetSmallKnownFolderIcon(Guid knownFolderId)
		{
			return GetSmallIcon(GetKnownFolderPath(knownFolderId));
		}

		/// <summary>
		/// The icon drawn at half opacity (for items that are not available).
		/// </summary>
		public static Bitmap FadeIcon(Icon icon)
		{
			Bitmap bitmap = new Bitmap(icon.Width, icon.Height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Bitmap source = icon.ToBitmap())
			using (ImageAttributes attributes = new ImageAttributes())
			{
				ColorMatrix matrix = new ColorMatrix();
				matrix.Matrix33 = 0.5f;
				attributes.SetColorMatrix(matrix);
				g.DrawImage(source, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
			}
			return bitmap;
		}
		#endregion

		#region Windows
		public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			// BCM_SETSHIELD (the UAC shield on a button) is the only message sent; there is no UAC here.
			return IntPtr.Zero;
		}

		/// <summary>
		/// Enables or disables the form's close box.
		/// </summary>
		public static void FormMenuCloseButtonState(IntPtr handle, bool enabled)
		{
			Form form = Control.FromHandle(handle) as Form;
			if (form != null)
				form.ControlBox = enabled;
		}

		public static void SetProgressBarPaused(ProgressBar progressBar, bool paused)
		{
			progressBar.Style = paused ? ProgressBarStyle.Continuous : ProgressBarStyle.Blocks;
		}

		/// <summary>
		/// Milliseconds since the user's last input; no input is seen here, so the time since start.
		/// </summary>
		public static int GetLastUserInputMS()
		{
			return Environment.TickCount - StartTick;
		}

		public static byte[] GetWindowPlacementBlob(IntPtr handle)
		{
			Form form = (Form)Control.FromHandle(handle);
			Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				w.Write((int)form.WindowState);
				w.Write(bounds.X);
				w.Write(bounds.Y);
				w.Write(bounds.Width);
				w.Write(bounds.Height);
				return ms.ToArray();
			}
		}

		public static void SetWindowPlacementBlob(Form form, byte[] blob)
		{
			using (BinaryReader r = new BinaryReader(new MemoryStream(blob)))
			{
				FormWindowState state = (FormWindowState)r.ReadInt32();
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = new Rectangle(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
				form.WindowState = state == FormWindowState.Minimized ? FormWindowState.Normal : state;
			}
		}

		public static byte[] GetListViewBlob(ref ListView listView)
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				w.Write(listView.Columns.Count);
				foreach (ColumnHeader column in listView.Columns)
					w.Write(column.Width);
				return ms.ToArray();
			}
		}

		public static void SetListViewBlob(ref ListView listView, byte[] blob)
		{
			using (BinaryReader r = new BinaryReader(new MemoryStream(blob)))
			{
				int count = r.ReadInt32();
				for (int i = 0; i < count && i < listView.Columns.Count; i++)
					listView.Columns[i].Width = r.ReadInt32();
			}
		}
		#endregion

		#region Services
		public static bool IsServiceMissingOrDisabled(string serviceName)
		{
			// Mono has no ServiceController.StartType; here the shadow copy services stand in as
			// stubs/VolumeShadowCopy, so they are neither missing nor disabled.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				return false;
			return IsServiceDisabled(serviceName);
		}

		private static bool IsServiceDisabled(string serviceName)
		{
			try
			{
				using (ServiceController service = new ServiceController(serviceName))
				{
					return service.StartType == ServiceStartMode.Disabled;
				}
			}
			catch (InvalidOperationException)
			{
				return true;
			}
		}
		#endregion
	}
}
