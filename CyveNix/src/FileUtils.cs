using System;
using System.IO;

namespace CyveNix
{
	public static class FileUtils
	{
		/// <summary>
		/// Deletes the temporary files and folders the backup tasks leave in the temp folder (the diff files of
		/// BackupTasks.DiffCtrl, named ZalmeliaBkup* and ZalmeliaRestore*).
		/// </summary>
		public static void DeleteCoreTempFilesAndFolders()
		{
			string temp = Path.GetTempPath();
			foreach (string prefix in new string[] { "ZalmeliaBkup", "ZalmeliaRestore" })
			{
				foreach (string file in Directory.GetFiles(temp, prefix + "*"))
				{
					try { File.Delete(file); } catch (IOException) { } catch (UnauthorizedAccessException) { }
				}
				foreach (string dir in Directory.GetDirectories(temp, prefix + "*"))
				{
					try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
				}
			}
		}
	}
}
