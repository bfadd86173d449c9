using System;
using System.Collections.Generic;
using ZalvoRix;

namespace CyveNix
{
	/// <summary>
	/// BackupIndex.CountFiles, which MiscHelper calls on ZalvoRix.BackupIndex and no part holds.
	/// </summary>
	internal static class BackupIndexCounting
	{
		/// <summary>
		/// Counts the folders and the latest file versions under folder in the index (recursive: also the sub-folders),
		/// skipping versions with any of attributesToSkip; a file counts as included when it belongs to one of fileSets
		/// and as excluded otherwise.
		/// </summary>
		internal static void CountFiles(this BackupIndex index, string folder, ushort[] fileSets, uint attributesToSkip,
			ref int folderCount, ref int filesIncluded, ref int filesExcluded, ref int totalFiles, bool recursive)
		{
			uint num = 0;
			folderCount++;
			foreach (FileRecord file in index.GetFilesInFolder(folder, uint.MaxValue, ref num, null, attributesToSkip))
			{
				totalFiles++;
				bool included = false;
				if (file.FileSetList != null)
					foreach (ushort set in file.FileSetList)
						included |= Array.IndexOf(fileSets, set) >= 0;
				if (included)
					filesIncluded++;
				else
					filesExcluded++;
			}
			if (recursive)
			{
				foreach (FolderRecord sub in index.GetFoldersInFolder(folder, uint.MaxValue, ref num, null))
					CountFiles(index, sub.ParentName == "." ? sub.SubfolderName : sub.ParentName + sub.SubfolderName, fileSets, attributesToSkip, ref folderCount, ref filesIncluded, ref filesExcluded, ref totalFiles, true);
			}
		}
	}
}
