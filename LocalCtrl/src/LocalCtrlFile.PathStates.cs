using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace LocalCtrl
{
	public partial class LocalCtrlFile
	{
		#region constructor
		/// <summary>
		/// Creates an empty local control file for the given file set.
		/// </summary>
		public LocalCtrlFile(uint lcfId)
		{
			m_LcfId = lcfId;
			m_IncludedPaths = new StringCollection();
			m_IncludedFiles = new StringCollection();
			m_ExcludedPaths = new StringCollection();
			m_ExcludedFiles = new StringCollection();
			m_IncludedVersionedFiles = new List<VersionedFilename>();
			m_IncludedWildcards = new List<Wildcard>();
			m_ExcludedWildcards = new List<Wildcard>();
			// Clone copies the restore path with string.Clone, so it starts empty rather than null.
			m_RestorePath = "";
			m_PathAndFilename = "";
		}
		#endregion

		#region Clear
		/// <summary>
		/// Empties every include and exclude list. The id, restore path, date and sizes stay.
		/// </summary>
		public void Clear()
		{
			m_IncludedPaths.Clear();
			m_IncludedFiles.Clear();
			m_ExcludedPaths.Clear();
			m_ExcludedFiles.Clear();
			m_IncludedVersionedFiles.Clear();
			m_IncludedWildcards.Clear();
			m_ExcludedWildcards.Clear();
		}
		#endregion

		#region LoadV1
		/// <summary>
		/// Reads the elements Save(XmlTextWriter) writes after "lcfversion", in the same order, and
		/// stops after the last excluded wildcard, so a group can read the next LCF from the same
		/// reader. A missing or misplaced element raises XmlException, which Load turns into false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool LoadV1(XmlTextReader xmlTextReader)
		{
			m_LcfId = UInt32.Parse(readElement(xmlTextReader, "lcfid"), CultureInfo.InvariantCulture);
			m_RestorePath = readElement(xmlTextReader, "restorepath");
			m_SizeToBackup = Int64.Parse(readElement(xmlTextReader, "sizetobackup"), CultureInfo.InvariantCulture);
			m_Size = Int64.Parse(readElement(xmlTextReader, "size"), CultureInfo.InvariantCulture);
			m_DateAndTime = new DateTime(Int64.Parse(readElement(xmlTextReader, "restoredateandtime"), CultureInfo.InvariantCulture));

			foreach (string path in readPathList(xmlTextReader, "IncludedPathList"))
				AddToIncludedPathList(path);
			foreach (string path in readPathList(xmlTextReader, "IncludedFileList"))
				AddToIncludedFileList(path);

			int count = readCount(xmlTextReader, "IncludedVersionedFileList");
			for (int i = 0; i < count; i++)
			{
				readElement(xmlTextReader, "VersionedFileData", false);
				string path = readElement(xmlTextReader, "path");
				AddToIncludedVersionedFileList(path,
					UInt32.Parse(readElement(xmlTextReader, "version"), CultureInfo.InvariantCulture));
			}

			foreach (string path in readPathList(xmlTextReader, "ExcludedPathList"))
				AddToExcludedPathList(path);
			foreach (string path in readPathList(xmlTextReader, "ExcludedFileList"))
				AddToExcludedFileList(path);

			readWildcardList(xmlTextReader, "IncludedWildcardList", m_IncludedWildcards);
			readWildcardList(xmlTextReader, "ExcludedWildcardList", m_ExcludedWildcards);
			return true;
		}

		private static string readElement(XmlTextReader xmlTextReader, string elementName)
		{
			return readElement(xmlTextReader, elementName, true);
		}

		private static string readElement(XmlTextReader xmlTextReader, string elementName,
			[MarshalAs(UnmanagedType.U1)] bool readText)
		{
			if (!nextXMLElementName(xmlTextReader, elementName))
			{
				throw new XmlException("LocalCtrlFile: expected element " + elementName);
			}
			return readText ? xmlTextReader.ReadString() : null;
		}

		/// <summary>
		/// Reads "&lt;listName&gt;Count" and moves onto the list element itself.
		/// </summary>
		private static int readCount(XmlTextReader xmlTextReader, string listName)
		{
			int count = Int32.Parse(readElement(xmlTextReader, listName + "Count"), CultureInfo.InvariantCulture);
			readElement(xmlTextReader, listName, false);
			return count;
		}

		private static List<string> readPathList(XmlTextReader xmlTextReader, string listName)
		{
			List<string> paths = new List<string>();
			int count = readCount(xmlTextReader, listName);
			for (int i = 0; i < count; i++)
			{
				paths.Add(readElement(xmlTextReader, "path"));
			}
			return paths;
		}

		private static void readWildcardList(XmlTextReader xmlTextReader, string listName, List<Wildcard> wildcardList)
		{
			int count = readCount(xmlTextReader, listName);
			for (int i = 0; i < count; i++)
			{
				readElement(xmlTextReader, "WildcardData", false);
				string folder = readElement(xmlTextReader, "path");
				int numExtensions = Int32.Parse(readElement(xmlTextReader, "numExtensions"), CultureInfo.InvariantCulture);
				List<string> wildcards = new List<string>();
				for (int j = 0; j < numExtensions; j++)
				{
					wildcards.Add(readElement(xmlTextReader, "ext"));
				}
				addToWildcardList(wildcardList, folder, wildcards);
			}
		}
		#endregion

		#region versioned file and wildcard lists
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInIncludedVersionedFileList(string pathAndFilename, out uint version)
		{
			VersionedFilename versionedFilename;
			bool found = findInIncludedVersionedFileList(pathAndFilename, out versionedFilename);
			version = found ? versionedFilename.Version : 0;
			return found;
		}

		/// <summary>
		/// On a match, wildcards is the entry's own pattern list; otherwise it is null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInIncludedWildcardList(string path, out List<string> wildcards)
		{
			Wildcard wildcard;
			bool found = findInIncludedWildcardList(path, out wildcard);
			wildcards = found ? wildcard.Wildcards : null;
			return found;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInExcludedWildcardList(string path, out List<string> wildcards)
		{
			Wildcard wildcard;
			bool found = findInExcludedWildcardList(path, out wildcard);
			wildcards = found ? wildcard.Wildcards : null;
			return found;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromIncludedVersionedFileList(string pathAndFilename)
		{
			VersionedFilename versionedFilename;
			return findInIncludedVersionedFileList(pathAndFilename, out versionedFilename) &&
				m_IncludedVersionedFiles.Remove(versionedFilename);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromIncludedWildcardList(string path)
		{
			Wildcard wildcard;
			return findInIncludedWildcardList(path, out wildcard) && m_IncludedWildcards.Remove(wildcard);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromExcludedWildcardList(string path)
		{
			Wildcard wildcard;
			return findInExcludedWildcardList(path, out wildcard) && m_ExcludedWildcards.Remove(wildcard);
		}

		/// <summary>
		/// Removes the versioned files directly in the folder, and with andSubfolders also those in
		/// every folder below it. IncludePath passes false, so version pins deeper down survive an
		/// inclusion of the folder; ExcludePath passes true and clears the whole branch.
		/// </summary>
		private void removeIncludedVersionedFilesInBranch(string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders)
		{
			for (int i = 0; i < m_IncludedVersionedFiles.Count; )
			{
				string folder = ElvaTor.PathUtils.ProcessPath(
					ElvaTor.PathUtils.GetFolderName(m_IncludedVersionedFiles[i].Filename), false);
				if (string.Compare(folder, path, false, CultureInfo.InvariantCulture) == 0 ||
					(andSubfolders && isSubfolder(folder, path)))
				{
					m_IncludedVersionedFiles.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
		#endregion

		#region path and file states
		/// <summary>
		/// The depths (0 = none) of the deepest directives containing a folder, and the counts of
		/// directives below it.
		/// </summary>
		private sealed class PathLevels
		{
			public int Included, Excluded, IncludedWildcard, ExcludedWildcard;
			public int LowerIncludedPaths, LowerExcludedPaths, LowerIncludedWildcards, LowerExcludedWildcards;
			public int LowerIncludedFiles, LowerExcludedFiles;
		}

		private unsafe PathLevels getPathLevels(string path)
		{
			PathLevels levels = new PathLevels();
			int lower;
			levels.Included = getIncludedPathListMatchLevel(path, &lower);
			levels.LowerIncludedPaths = lower;
			levels.Excluded = getExcludedPathListMatchLevel(path, &lower);
			levels.LowerExcludedPaths = lower;
			// A null file name matches any pattern, so these give the wildcard folders containing
			// the path whatever their patterns.
			levels.IncludedWildcard = getIncludedWildcardListMatchLevel(path, &lower, null);
			levels.LowerIncludedWildcards = lower;
			levels.ExcludedWildcard = getExcludedWildcardListMatchLevel(path, &lower, null);
			levels.LowerExcludedWildcards = lower;
			levels.LowerIncludedFiles = lowerLevelFileInclusions(path);
			levels.LowerExcludedFiles = lowerLevelFileExclusions(path);
			return levels;
		}

		/// <summary>
		/// The deepest directive decides; at the same depth an inclusion beats an exclusion. A folder
		/// under an included wildcard counts as included, with file exclusions (the files that
		/// match no pattern), and an excluded wildcard only excludes files.
		/// </summary>
		private static PathState getPathState(PathLevels levels)
		{
			int inclusion = Math.Max(levels.Included, levels.IncludedWildcard);
			if (inclusion > 0 && inclusion >= levels.Excluded)
			{
				if (levels.LowerExcludedPaths > 0)
					return PathState.IncludedLowerLevelPathExclusions;
				if (levels.LowerExcludedFiles > 0 || levels.LowerExcludedWildcards > 0 ||
					levels.ExcludedWildcard >= inclusion || levels.IncludedWildcard > levels.Included)
					return PathState.IncludedLowerLevelFileExclusions;
				return PathState.FullyIncluded;
			}

			bool lowerPaths = levels.LowerIncludedPaths > 0 || levels.LowerIncludedWildcards > 0;
			bool lowerFiles = levels.LowerIncludedFiles > 0;
			if (levels.Excluded > 0)
			{
				return lowerPaths ? PathState.ExcludedLowerLevelPathInclusions :
					(lowerFiles ? PathState.ExcludedLowerLevelFileInclusions : PathState.FullyExcluded);
			}
			return lowerPaths ? PathState.NotIncludedLowerLevelPathInclusions :
				(lowerFiles ? PathState.NotIncludedLowerLevelFileInclusions : PathState.NotIncluded);
		}

		public PathState GetPathState(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);
			return getPathState(getPathLevels(path));
		}

		/// <summary>
		/// A versioned, included or excluded file entry decides first, in that order. Otherwise the
		/// deepest folder or wildcard directive covering the file decides; at the same depth a
		/// wildcard beats a folder directive and an inclusion beats an exclusion.
		/// </summary>
		public unsafe FileState GetFileState(string pathAndFilename)
		{
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

			VersionedFilename versionedFilename;
			if (findInIncludedVersionedFileList(pathAndFilename, out versionedFilename))
				return FileState.ExplicitlyIncludedByVersion;
			if (m_IncludedFiles.Contains(pathAndFilename))
				return FileState.ExplicitlyIncluded;
			if (m_ExcludedFiles.Contains(pathAndFilename))
				return FileState.ExplicitlyExcluded;

			string folder = ElvaTor.PathUtils.ProcessPath(ElvaTor.PathUtils.GetFolderName(pathAndFilename), false);
			string filename = Path.GetFileName(pathAndFilename);
			int lower;
			int included = getIncludedPathListMatchLevel(folder, &lower);
			int excluded = getExcludedPathListMatchLevel(folder, &lower);
			int includedWildcard = getIncludedWildcardListMatchLevel(folder, &lower, filename);
			int excludedWildcard = getExcludedWildcardListMatchLevel(folder, &lower, filename);

			int deepest = Math.Max(Math.Max(included, excluded), Math.Max(includedWildcard, excludedWildcard));
			if (deepest == 0)
				return FileState.NotIncluded;
			if (includedWildcard == deepest)
				return FileState.IncludedByPath;
			if (excludedWildcard == deepest)
				return FileState.ExcludedByPath;
			return included == deepest ? FileState.IncludedByPath : FileState.ExcludedByPath;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsFileIncluded(string pathAndFilename)
		{
			FileState state = GetFileState(pathAndFilename);
			return state == FileState.IncludedByPath || state == FileState.ExplicitlyIncluded ||
				state == FileState.ExplicitlyIncludedByVersion;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsPathIncluded(string path)
		{
			PathState state = GetPathState(path);
			return state == PathState.FullyIncluded || state == PathState.IncludedLowerLevelPathExclusions ||
				state == PathState.IncludedLowerLevelFileExclusions;
		}

		/// <summary>
		/// IsIncluded and IsExcluded follow GetPathState; the Has flags cover the folder and
		/// everything below it, the InThisFolder flags only the files directly in it.
		/// </summary>
		public PathData GetPathData(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);
			PathLevels levels = getPathLevels(path);
			PathState state = getPathState(levels);

			PathData pathData = new PathData();
			pathData.IsIncluded = state == PathState.FullyIncluded || state == PathState.IncludedLowerLevelPathExclusions ||
				state == PathState.IncludedLowerLevelFileExclusions;
			pathData.IsExcluded = state == PathState.FullyExcluded || state == PathState.ExcludedLowerLevelPathInclusions ||
				state == PathState.ExcludedLowerLevelFileInclusions;
			pathData.HasIncludedSubfolders = levels.LowerIncludedPaths > 0 || levels.LowerIncludedWildcards > 0;
			pathData.HasExcludedSubfolders = levels.LowerExcludedPaths > 0;
			pathData.HasIncludedFiles = levels.LowerIncludedFiles > 0 || levels.LowerIncludedWildcards > 0;
			pathData.HasExcludedFiles = levels.LowerExcludedFiles > 0 || levels.LowerExcludedWildcards > 0 ||
				state == PathState.IncludedLowerLevelFileExclusions;
			pathData.HasIncludedWildcards = levels.IncludedWildcard > 0 || levels.LowerIncludedWildcards > 0;
			pathData.HasExcludedWildcards = levels.ExcludedWildcard > 0 || levels.LowerExcludedWildcards > 0;
			pathData.HasIncludedFilesInThisFolder = hasIncludedFile(path);
			pathData.HasExcludedFilesInThisFolder = hasExcludedFile(path);
			return pathData;
		}
		#endregion

		#region IsEquivalent
		/// <summary>
		/// True when both hold the same id, restore path and rules, in any order. Sizes, date,
		/// file name and the persisted flag are not compared.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsEquivalent(LocalCtrlFile lcfToCompare)
		{
			if (lcfToCompare == null || m_LcfId != lcfToCompare.m_LcfId ||
				string.Compare(m_RestorePath, lcfToCompare.m_RestorePath, false, CultureInfo.InvariantCulture) != 0)
				return false;

			if (!sameStrings(m_IncludedPaths, lcfToCompare.m_IncludedPaths) ||
				!sameStrings(m_IncludedFiles, lcfToCompare.m_IncludedFiles) ||
				!sameStrings(m_ExcludedPaths, lcfToCompare.m_ExcludedPaths) ||
				!sameStrings(m_ExcludedFiles, lcfToCompare.m_ExcludedFiles) ||
				m_IncludedVersionedFiles.Count != lcfToCompare.m_IncludedVersionedFiles.Count ||
				!sameWildcards(m_IncludedWildcards, lcfToCompare.m_IncludedWildcards) ||
				!sameWildcards(m_ExcludedWildcards, lcfToCompare.m_ExcludedWildcards))
				return false;

			foreach (VersionedFilename versionedFilename in m_IncludedVersionedFiles)
			{
				uint version;
				if (!lcfToCompare.IsInIncludedVersionedFileList(versionedFilename.Filename, out version) ||
					version != versionedFilename.Version)
					return false;
			}
			return true;
		}

		private static bool sameStrings(StringCollection list1, StringCollection list2)
		{
			if (list1.Count != list2.Count)
				return false;
			foreach (string item in list1)
			{
				if (!list2.Contains(item))
					return false;
			}
			return true;
		}

		private static bool sameWildcards(List<Wildcard> list1, List<Wildcard> list2)
		{
			if (list1.Count != list2.Count)
				return false;
			foreach (Wildcard wildcard1 in list1)
			{
				Wildcard wildcard2 = list2.Find(delegate(Wildcard w)
				{
					return string.Compare(w.Folder, wildcard1.Folder, false, CultureInfo.InvariantCulture) == 0;
				});
				if (wildcard2 == null || wildcard2.Wildcards.Count != wildcard1.Wildcards.Count ||
					!wildcard1.Wildcards.TrueForAll(wildcard2.Wildcards.Contains))
					return false;
			}
			return true;
		}
		#endregion
	}
}
