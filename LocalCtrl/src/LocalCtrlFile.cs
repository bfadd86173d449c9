#define CODE_ANALYSIS
using System;
using System.Globalization;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml;

namespace LocalCtrl
{
	#region class LocalCtrlFile
	//!!Inherits from ICloneable
	[Serializable]
	[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Performance reasons")]
	public partial class LocalCtrlFile : ICloneable
	{
		#region enums
		/// <summary>Represents the relationship between a file and any
		/// inclusion or exclusion directives in the local control file
		/// (LocalCtrlFile instance).</summary>
		public enum FileState
		{
			/// <summary>The directive for the file exists in the
			/// included file list.</summary>
			IncludedByPath,
			/// <summary>The directive for the file exists in the
			/// excluded file list.</summary>
			ExcludedByPath,
			/// <summary>The directive for the file exists in the
			/// IncludedVersionedFile list.</summary>
			ExplicitlyIncluded,
			/// <summary>The directive for the file exists in the
			/// IncludedVersionedFile list and its version number
			/// is greater than the directive for the parent folder,
			/// or no parent directory directive exists.</summary>
			ExplicitlyIncludedByVersion,
			/// <summary>A file with the same name exists in the excluded
			/// file list.</summary>
			ExplicitlyExcluded,
			/// <summary>The file does not exist in any directive lists.</summary>
			NotIncluded,
			/// <summary>The state of the file has not been determined.</summary>
			Undefined
		}
		#endregion

		#region enum PathState
		/// <summary>Represents the relationship between a path and any
		/// inclusion or exclusion directives in the local control file
		/// (LocalCtrlFile instance).</summary>
		public enum PathState
		{
			/// <summary>The path is excluded and there are
			/// lower level path inclusions.</summary>
			ExcludedLowerLevelPathInclusions,
			/// <summary>The path is excluded and there are
			/// lower level file inclusions.</summary>
			ExcludedLowerLevelFileInclusions,
			/// <summary>The path is excluded.</summary>
			FullyExcluded,
			/// <summary>The path is included and there are
			/// lower level path exclusions.</summary>
			IncludedLowerLevelPathExclusions,
			/// <summary>The path is included and there are
			/// lower level file exclusions.</summary>
			IncludedLowerLevelFileExclusions,
			/// <summary>The path is included.</summary>
			FullyIncluded,
			/// <summary>The path does not exist in any directive lists.</summary>
			NotIncluded,
			/// <summary>The state of the path has not been determined.</summary>
			Undefined,
			/// <summary>The path is not included but there are
			/// lower level file inclusions.</summary>
			NotIncludedLowerLevelFileInclusions,
			/// <summary>The path is not included but there are
			/// lower level path inclusions.</summary>
			NotIncludedLowerLevelPathInclusions
		}
		#endregion

		#region private fields
		#region m_LcfId
		/// <summary>
		/// Read-only from outside. Clone passes it to the new instance unchanged, and Save writes
		/// it as invariant digits.
		/// </summary>
		private uint m_LcfId;
		#endregion

		#region m_IncludedPaths
		private StringCollection m_IncludedPaths;
		#endregion

		#region m_IncludedFiles
		private StringCollection m_IncludedFiles;
		#endregion

		#region m_ExcludedPaths
		private StringCollection m_ExcludedPaths;
		#endregion

		#region m_ExcludedFiles
		private StringCollection m_ExcludedFiles;
		#endregion

		#region m_IncludedVersionedFiles
		private List<VersionedFilename> m_IncludedVersionedFiles;
		#endregion

		#region m_IncludedWildcards
		private List<Wildcard> m_IncludedWildcards;
		#endregion

		#region m_ExcludedWildcards
		private List<Wildcard> m_ExcludedWildcards;
		#endregion

		#region m_RestorePath
		private string m_RestorePath;
		#endregion

		#region m_DateAndTime
		private DateTime m_DateAndTime;
		#endregion

		#region m_Persisted
		private bool m_Persisted;
		#endregion

		#region m_PathAndFilename
		private string m_PathAndFilename;
		#endregion

		#region m_SizeToBackup
		private long m_SizeToBackup;
		#endregion

		#region m_Size
		private long m_Size;
		#endregion
		#endregion

		#region properties
		#region RestorePath
		/// <summary>
		/// Gets or sets the restore path.</summary>
		public string RestorePath
		{
			get { return m_RestorePath; }
			set { m_RestorePath = value; }
		}
		#endregion

		#region PathAndFilename
		public string PathAndFilename
		{
			get { return m_PathAndFilename; }
			set { m_PathAndFilename = value; }
		}
		#endregion

		#region DateAndTime
		public DateTime DateAndTime
		{
			get { return m_DateAndTime; }
			set { m_DateAndTime = value; }
		}
		#endregion

		#region LcfId
		public uint LcfId
		{
			get { return m_LcfId; }
		}
		#endregion

		#region IncludedPaths
		///<summary>
		///<para>Gets StringCollection which may contain a list of directories,
		///which are to be INCLUDED in a backup.</para>
		///<para>Because the object returned is a reference, you are
		///not required to assign the result of this propety to a StringCollection
		///for changes to that StringCollection to take effect. If you do plan
		///to store the result in a StringCollection (instead of directly using
		///this property), be aware StringCollection is a reference type, so no
		///copy is made; any changes you make to the contents of the collection
		///will affect this LcfFile instance.</para>
		///</summary>
		///<value>StringCollection which may contain a list of directories,
		///which ARE to be backed up by this LCF.</value>
		public StringCollection IncludedPaths
		{
			get { return m_IncludedPaths; }
		}
		#endregion

		#region IncludedFiles
		///<summary>
		///<para>Gets a reference to the StringCollection which may contain a list of individual
		///files, which are to be included in a backup.</para>
		///<para>Because the object returned is a reference, you are
		///not required to assign the result of this propety to a StringCollection
		///for changes to that StringCollection to take effect. If you do plan
		///to store the result in a StringCollection (instead of directly using
		///this property), be aware StringCollection is a reference type, so no
		///copy is made; any changes you make to the contents of the collection
		///will affect this LcfFile instance.</para>
		///</summary>
		///<value>StringCollection which may contain a list of individual files,
		///which ARE to be backed up by this LCF.</value>
		public StringCollection IncludedFiles
		{
			get { return m_IncludedFiles; }
		}
		#endregion

		#region ExcludedPaths
		///<summary>
		///<para>Gets StringCollection which may contain a list of directories,
		///which an EXCLUDE directive. Those directories identified in this list
		///are not backed up, unless they are also included in one of the 'included'
		///lists.</para>
		///<para>Because the object returned is a reference, you are
		///not required to assign the result of this propety to a StringCollection
		///for changes to that StringCollection to take effect. If you do plan
		///to store the result in a StringCollection (instead of directly using
		///this property), be aware StringCollection is a reference type, so no
		///copy is made; any changes you make to the contents of the collection
		///will affect this LcfFile instance.</para>
		///</summary>
		///<value>StringCollection which may contain a list of directories,
		///which are NOT to be backed up by this LCF.</value>
		public StringCollection ExcludedPaths
		{
			get { return m_ExcludedPaths; }
		}
		#endregion

		#region ExcludedFiles
		///<summary>
		///<para>Gets a reference to the StringCollection which may contain a list of individual
		///files, which are to be excluded from a backup.</para>
		///<para>Because the object returned is a reference, you are
		///not required to assign the result of this propety to a StringCollection
		///for changes to that StringCollection to take effect. If you do plan
		///to store the result in a StringCollection (instead of directly using
		///this property), be aware StringCollection is a reference type, so no
		///copy is made; any changes you make to the contents of the collection
		///will affect this LcfFile instance.</para>
		///</summary>
		///<value>StringCollection which may contain a list of individual files,
		///which are NOT to be backed up by this LCF.</value>
		public StringCollection ExcludedFiles
		{
			get { return m_ExcludedFiles; }
		}
		#endregion

		#region IncludedVersionedFiles
		public Collection<VersionedFilename> IncludedVersionedFiles
		{
			// Collection<T> wraps the list without copying it. Adding or removing through the
			// returned object changes this instance's list, and each get returns a new wrapper.
			get { return new Collection<VersionedFilename>(m_IncludedVersionedFiles); }
		}
		#endregion

		#region IncludedWildcards
		public Collection<Wildcard> IncludedWildcards
		{
			// Like IncludedVersionedFiles, this wraps the private list, so changes made through it
			// reach this instance.
			get { return new Collection<Wildcard>(m_IncludedWildcards); }
		}
		#endregion

		#region ExcludedWildcards
		public Collection<Wildcard> ExcludedWildcards
		{
			// This also wraps the private list, so changes made through it reach this instance.
			get { return new Collection<Wildcard>(m_ExcludedWildcards); }
		}
		#endregion

		#region Size
		/// <summary>Gets or sets the total size in bytes of all the folders and files currently specified by all the include path
		/// and include file lists.</summary>
		public long Size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}
		#endregion

		#region SizeToBackup
		/// <summary>Gets or sets the total size in bytes of files which would be backed up, if a backup of this lcf were
		/// performed now.</summary>
		public long SizeToBackup
		{
			get { return m_SizeToBackup; }
			set { m_SizeToBackup = value; }
		}
		#endregion
		#region Persisted
		public bool Persisted
		{
			// The accessors are marshalled as a one-byte bool.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_Persisted; }

			[param: MarshalAs(UnmanagedType.U1)]
			set { m_Persisted = value; }
		}
		#endregion

		#endregion

		#region methods
		#region Save, Load
		#region Save(XmlWriter xmlTextWriter)
		/// <summary>
		/// This function performs the work of the public version of the
		/// Save function. This version however takes an instance of an
		/// XmlTextWriter object obect which is already primed.
		/// </summary>
		/// <param name="writer">An instance of an
		/// XmlTextWriter object which should already be primed.</param>
		/// <returns>True of the function is successfull; otherwise false.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Save(XmlTextWriter writer)
		{
			// Writes the child elements only. The caller has already opened the root element and
			// will close it, and the caller also owns and closes the writer. Each list is preceded
			// by its count, and each wildcard entry holds its folder, its pattern count and then
			// one "ext" per pattern.
			try
			{
				// Load searches forward for this element and hands everything after it to the
				// version reader. It must therefore stay ahead of every other element.
				writer.WriteStartElement("lcfversion");
				writer.WriteString("1");
				writer.WriteEndElement();

				writer.WriteStartElement("lcfid");
				writer.WriteString(m_LcfId.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("restorepath");
				writer.WriteString(m_RestorePath);
				writer.WriteEndElement();

				writer.WriteStartElement("sizetobackup");
				writer.WriteString(m_SizeToBackup.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("size");
				writer.WriteString(m_Size.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("restoredateandtime");
				// The date is stored as raw ticks in invariant digits. DateTimeKind is not kept.
				string ticksString = m_DateAndTime.Ticks.ToString(CultureInfo.InvariantCulture);
				writer.WriteString(ticksString);
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedPathListCount");
				int countOfList = IncludedPathListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedPathList");
				for (int x = 0; x < m_IncludedPaths.Count; x++)
				{
					writer.WriteStartElement("path");
					writer.WriteString(m_IncludedPaths[x]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedFileListCount");
				countOfList = IncludedFileListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedFileList");
				for (int x = 0; x < m_IncludedFiles.Count; x++)
				{
					writer.WriteStartElement("path");
					writer.WriteString(m_IncludedFiles[x]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedVersionedFileListCount");
				countOfList = IncludedVersionedFileListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedVersionedFileList");
				for (int x = 0; x < m_IncludedVersionedFiles.Count; x++)
				{
					VersionedFilename vFilename = m_IncludedVersionedFiles[x];
					writer.WriteStartElement("VersionedFileData");
					writer.WriteStartElement("path");
					writer.WriteString(vFilename.Filename);
					writer.WriteEndElement();
					writer.WriteStartElement("version");
					uint version = vFilename.Version;
					writer.WriteString(version.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedPathListCount");
				countOfList = ExcludedPathListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedPathList");
				for (int x = 0; x < m_ExcludedPaths.Count; x++)
				{
					writer.WriteStartElement("path");
					writer.WriteString(m_ExcludedPaths[x]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedFileListCount");
				countOfList = ExcludedFileListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedFileList");
				for (int x = 0; x < m_ExcludedFiles.Count; x++)
				{
					writer.WriteStartElement("path");
					writer.WriteString(m_ExcludedFiles[x]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedWildcardListCount");
				countOfList = IncludedWildcardListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("IncludedWildcardList");
				for (int x = 0; x < m_IncludedWildcards.Count; x++)
				{
					Wildcard wildcard = m_IncludedWildcards[x];
					writer.WriteStartElement("WildcardData");

					writer.WriteStartElement("path");
					writer.WriteString(wildcard.Folder);
					writer.WriteEndElement();

					writer.WriteStartElement("numExtensions");
					int numExtensions = wildcard.Wildcards.Count;
					writer.WriteString(numExtensions.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();

					for (int i = 0; i < wildcard.Wildcards.Count; i++)
					{
						writer.WriteStartElement("ext");
						writer.WriteString(wildcard.Wildcards[i]);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedWildcardListCount");
				countOfList = ExcludedWildcardListCount();
				writer.WriteString(countOfList.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("ExcludedWildcardList");
				for (int x = 0; x < m_ExcludedWildcards.Count; x++)
				{
					Wildcard wildcard = m_ExcludedWildcards[x];
					writer.WriteStartElement("WildcardData");

					writer.WriteStartElement("path");
					writer.WriteString(wildcard.Folder);
					writer.WriteEndElement();

					writer.WriteStartElement("numExtensions");
					int numExtensions = wildcard.Wildcards.Count;
					writer.WriteString(numExtensions.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();

					for (int i = 0; i < wildcard.Wildcards.Count; i++)
					{
						writer.WriteStartElement("ext");
						writer.WriteString(wildcard.Wildcards[i]);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				// Only IOException, XmlException and FormatException are turned into false.
				// Anything else propagates, and part of the output may already have been written.
				return true;
			}
			catch (IOException)
			{
			}
			catch (XmlException)
			{
			}
			catch (FormatException)
			{
			}
			return false;
		}
		#endregion

		#region Save(string pathAndFilename)
		/// <summary>Saves the LCF file for the current LCF file in XML format with the
		/// given path and file name. If LCF file is successfully saved the
		/// method will return true; otherwise, if a problem occurs the
		/// method will return false.</summary>
		/// <param name="pathAndFilename">The path and filename to which to save 
		/// the LCF file.</param>
		/// <returns>A boolean indicating whether the save succeeded.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Save(string pathAndFilename)
		{
			// The directory check runs after the path has been processed. A missing folder throws
			// LcfInvalidPathException instead of returning false.
			XmlTextWriter writer = null;
			bool result = false;

			// ensure backslashes are used, and make fullpath.
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);
			string path = ElvaTor.PathUtils.GetFolderName(pathAndFilename);

			// update private variable values
			m_PathAndFilename = pathAndFilename;
			// These are set before the folder check, so PathAndFilename and Persisted change even
			// when the check throws or the write fails.
			m_Persisted = true;

			// make sure folder exists, if the drive itself exists
			// the folder may not yet exist.
			if (!Directory.Exists(path))
			{
				throw new LcfInvalidPathException("Save: path does not exist");
			}

			try
			{
				writer = new XmlTextWriter(pathAndFilename, System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument();
				writer.WriteStartElement("LocalControlFile");

				// The root element is closed even when the inner save returned false. In that case
				// the file still ends well formed as XML, and the false result is passed back.
				result = this.Save(writer);

				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
			}
			#region catch (IOException ioe )
			catch (IOException)
			{
				result = false;
			}
			#endregion

			#region catch(XmlException xe)
			catch (XmlException)
			{
				result = false;
			}
			#endregion

			#region catch(FormatException fe )
			catch (FormatException)
			{
				result = false;
			}
			#endregion

			finally
			{
				if (writer != null)
				{
					// This runs on every path out of the try, including an early exception, so the
					// file handle is released.
					writer.Close();
				}
			}
			return result;
		}
		#endregion

		#region Save()
		/// <summary>Re-saves the LCF file in XML format with the
		/// path and file name controlled by the Persisted, PathAndFilename
		/// and Save(string) member. If the Persisted property is false
		/// an LcfNoFileSpecifiedException is thrown. If LCF file is
		/// successfully saved the method will return true; otherwise,
		/// if a problem occurs the method will return false.</summary>
		/// <returns>A boolean indicating whether the save succeeded.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Save()
		{
			// Save() only re-saves to the path recorded by an earlier Save(string) or by the
			// caller through PathAndFilename and Persisted.
			if (!m_Persisted)
			{
				throw new LcfNoFileSpecifiedException("LocalCtrlFile::Save: No file to save to");
			}
			return Save(m_PathAndFilename);
		}
		#endregion

		#region Load(XmlTextReader xmlTextReader)
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Load(XmlTextReader xmlTextReader)
		{
			// Returns false when no lcfversion element is found (the version stays 0) or when the
			// version is not 1. A null reader throws ArgumentNullException. The reader is left
			// open for the caller to close.
			uint lcfVersion = 0;
			bool success = false;

			if (xmlTextReader == null)
			{
				throw new ArgumentNullException("xmlTextReader");
			}

			try
			{
				// Parsing begins only after Clear. Nothing here puts back the state from before
				// the call when the read fails partway.
				Clear();

				// READ THE LCF VERSION
				while (xmlTextReader.Read())
				{
					if (xmlTextReader.NodeType == XmlNodeType.Element)
					{
						// LocalName.Equals is an ordinal, case-sensitive match.
						if (xmlTextReader.LocalName.Equals("lcfversion"))
						{
							// ReadString leaves the reader after this element, so LoadV1 continues
							// from there. A number outside the uint range raises
							// OverflowException, which is not one of the caught types.
							lcfVersion = UInt32.Parse(xmlTextReader.ReadString(), CultureInfo.InvariantCulture);
							break;
						}
					}
				}

				if (lcfVersion.Equals(1))
				{
					success = LoadV1(xmlTextReader);
				}

				return success;
			}

			#region try?catch(IOException ioe )
			catch (IOException)
			{
			}
			#endregion

			#region catch(XmlException xe)
			catch (XmlException)
			{
			}
			#endregion

			#region catch(FormatException fe )
			catch (FormatException)
			{
			}
			#endregion

			return false;

		}
		#endregion

		#region Load(string pathAndFileName)
		/// <summary>This method loads the LCF file specified from the file to the
		/// LocalCtrlFile instance.</summary>
		/// <param name="pathAndFileName">The path and file name to the local control file data file.</param>
		/// <returns>The method will return true if the LCF file is successfully loaded;
		/// otherwise, a false will be returned if the file does not exist or could not
		/// be completely loaded.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Load(string pathAndFileName)
		{
			// local variables used for the reading the previous LCF file
			XmlTextReader xmlTextReader = null;
			StreamReader streamReader = null;

			try
			{
				// ensure backslashes are used, and make fullpath
				pathAndFileName = ElvaTor.PathUtils.ProcessPath(pathAndFileName, true);

				// A missing file returns false before any reader is opened.
				if (!File.Exists(pathAndFileName))
				{
					return false;
				}

				streamReader = new StreamReader(pathAndFileName);
				xmlTextReader = new XmlTextReader(streamReader);

				return this.Load(xmlTextReader);
			}
			#region try?catch(IOException ioe )
			catch (IOException)
			{
			}
			#endregion

			#region catch(XmlException xe)
			catch (XmlException)
			{
			}
			#endregion

			#region catch(FormatException fe )
			catch (FormatException)
			{
			}
			#endregion

			finally

			{
				if (xmlTextReader != null)
				{
					// Closing the XmlTextReader and then the StreamReader is harmless when the
					// second Close finds the stream already closed. The finally block also runs
					// after the return inside the try.
					xmlTextReader.Close();
				}
				if (streamReader != null)
				{
					streamReader.Close();
				}
			}
			return false;

		}
		#endregion
		#endregion

		#region Add To folderFile
		#region AddToIncludedPathList
		/// <summary>
		/// Adds a path to the IncludedPathList member list of inclusion paths, if it
		/// is not already in the list.
		/// </summary>
		/// <param name="path">The path to addd to the IncludedPathList</param>
		public void AddToIncludedPathList(string path)
		{
			// Folders go through ProcessPath with false and files with true. Lookups and removals
			// must use the same flag as the add, or the strings will not match.
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			// StringCollection.Contains is an ordinal, case-sensitive match. Paths that differ
			// only in case are kept as separate entries unless ProcessPath makes their case the
			// same.
			if (!m_IncludedPaths.Contains(path))
			{
				m_IncludedPaths.Add(path);
			}
		}
		#endregion

		#region AddToIncludedFileList
		/// <summary>
		/// Adds a file name to the IncludedFileList member list of inclusion files.
		/// </summary>
		/// <param name="pathAndFilename">The path and filename to addd to the 
		/// IncludedFileList</param>
		public void AddToIncludedFileList(string pathAndFilename)
		{
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

			if (!m_IncludedFiles.Contains(pathAndFilename))
			{
				m_IncludedFiles.Add(pathAndFilename);
			}
		}
		#endregion

		#region AddToExcludedPathList
		/// <summary>
		/// Adds a path to the ExcludedPathList member list of exclusion paths, if it
		/// is not already in the list.
		/// </summary>
		/// <param name="path">The path to addd to the ExcludedPathList</param>
		public void AddToExcludedPathList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			if (!m_ExcludedPaths.Contains(path))
			{
				m_ExcludedPaths.Add(path);
			}
		}
		#endregion

		#region AddToExcludedFileList
		/// <summary>
		/// Adds a file name to the ExcludedFileList member list of exclusion files.
		/// </summary>
		/// <param name="pathAndFilename">The path and filename to addd to the 
		/// ExcludedFileList</param>
		public void AddToExcludedFileList(string pathAndFilename)
		{
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

			if (!m_ExcludedFiles.Contains(pathAndFilename))
			{
				m_ExcludedFiles.Add(pathAndFilename);
			}
		}
		#endregion

		#region AddToIncludedVersionedFileList
		public void AddToIncludedVersionedFileList(string pathAndFilename, uint version)
		{
			// The name is compared in the form VersionedFilename stores it. Unlike the other add
			// methods, it is not passed through ProcessPath here.
			VersionedFilename newVersionedFilename =
				new VersionedFilename(pathAndFilename, version);

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				VersionedFilename existingVersionedFilename = m_IncludedVersionedFiles[i];
				// For a name that is already listed, only the version is replaced. The entry keeps
				// its position, and the list never holds the same name twice. The match is
				// case-sensitive.
				if (string.Compare(existingVersionedFilename.Filename,
					newVersionedFilename.Filename,
					false, CultureInfo.InvariantCulture) == 0)
				{
					// replace the existing version with the given one
					existingVersionedFilename.Version = newVersionedFilename.Version;
					return;
				}
			}
			m_IncludedVersionedFiles.Add(newVersionedFilename);
		}
		#endregion
		#region AddToIncludedWildcardList
		public void AddToIncludedWildcardList(string path, List<string> wildcards)
		{
			addToWildcardList(m_IncludedWildcards, path, wildcards);
		}
		#endregion

		#region AddToExcludedWildcardList
		public void AddToExcludedWildcardList(string path, List<string> wildcards)
		{
			addToWildcardList(m_ExcludedWildcards, path, wildcards);
		}
		#endregion

		#endregion

		#region Is listTYPE empty folderFileMethods
		#region RemoveFromIncludedPathList
		/// <summary>
		/// Removes a path from the IncludedPathList member list of inclusion paths.
		/// </summary>
		/// <param name="path">The path to remove from the IncludedPathList</param>
		/// <returns>A boolean indicating whether the path was removed.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromIncludedPathList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			if (m_IncludedPaths.Contains(path))
			{
				m_IncludedPaths.Remove(path);
				return true;
			}
			return false;
		}
		#endregion

		#region RemoveFromIncludedFileList
		/// <summary>
		/// Removes a path from the IncludedFileList member list of inclusion files.
		/// </summary>
		/// <param name="pathAndFilename">The path and filename to remove from the 
		/// IncludedFileList</param>
		/// <returns>A boolean indicating whether the path and filename were removed.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromIncludedFileList(string pathAndFilename)
		{
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

			if (m_IncludedFiles.Contains(pathAndFilename))
			{
				m_IncludedFiles.Remove(pathAndFilename);
				return true;
			}
			return false;
		}
		#endregion

		#region RemoveFromExcluded PathList
		/// <summary>
		/// Removes a path from the ExcludedPathList member list of exclusion paths.
		/// </summary>
		/// <param name="path">The path to remove from the ExcludedPathList</param>
		/// <returns>A boolean indicating whether the path was removed.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromExcludedPathList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			if (m_ExcludedPaths.Contains(path))
			{
				m_ExcludedPaths.Remove(path);
				return true;
			}
			return false;
		}
		#endregion

		#region RemoveFromExcludedFileList
		/// <summary>
		/// Removes a path from the ExcludedFileList member list of exclusion files.
		/// </summary>
		/// <param name="pathAndFilename">The path and filename to remove from the 
		/// ExcludedFileList</param>
		/// <returns>A boolean indicating whether the path and filename were removed.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool RemoveFromExcludedFileList(string pathAndFilename)
		{
			pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

			if (m_ExcludedFiles.Contains(pathAndFilename))
			{
				m_ExcludedFiles.Remove(pathAndFilename);
				return true;
			}
			return false;
		}
		#endregion

		#region IsInIncludedPathList
		/// <summary>
		/// This member can indicate whether the path is currently in the IncludedPathList
		/// member list of inclusion paths.
		/// </summary>
		/// <param name="path">The path to check, if it exists in the IncludedPathList</param>
		/// <returns>
		/// A boolean indicating whether the path exists in the IncludedPathList
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInIncludedPathList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);
			return (m_IncludedPaths.Contains(path));
		}
		#endregion

		#region IsInIncludedFileList
		/// <summary>
		/// This member can indicate whether the path and filename combination is
		/// currently in the IncludedFileList member list of inclusion files.
		/// </summary>
		/// <param name="path">The path to check, if it exists in the IncludedFileList</param>
		/// <returns>
		/// A boolean indicating whether the path exists in the IncludedFileList
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInIncludedFileList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, true);
			return (m_IncludedFiles.Contains(path));
		}
		#endregion

		#region IsInExcludedPathList
		/// <summary>
		/// This member can indicate whether the path is
		/// currently in the ExcludedPathList member list of exclusion paths.
		/// </summary>
		/// <param name="path">The path to check, if it exists in the ExcludedPathList</param>
		/// <returns>
		/// A boolean indicating whether the path exists in the ExcludedPathList
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInExcludedPathList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, false);
			return m_ExcludedPaths.Contains(path);
		}
		#endregion

		#region IsInExcludedFileList
		/// <summary>
		/// This member can indicate whether the path and filename combination is
		/// currently in the ExcludedFileList member list of exclusion files.
		/// </summary>
		/// <param name="path">The path to check, if it exists in the ExcludedFileList</param>
		/// <returns>
		/// A boolean indicating whether the path exists in the ExcludedFileList
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInExcludedFileList(string path)
		{
			path = ElvaTor.PathUtils.ProcessPath(path, true);
			return m_ExcludedFiles.Contains(path);
		}
		#endregion

		#region IsEmpty
		/// <summary>Returns whether none of the include directives includes any data. If so it means the current
		/// checkpoint or local control file will not include any data.</summary>
		/// <returns>True if nothing is included; otherwise false</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsEmpty()
		{
			// Only effective inclusions count: an include directive whose combined state is still
			// included. An included folder whose state comes out excluded does not stop the result
			// from being true. With all lists empty, the result is true.
			for (int i = 0; i < m_IncludedPaths.Count; i++)
			{
				PathState state = GetPathState(m_IncludedPaths[i]);
				switch (state)
				{
					case PathState.FullyIncluded:
					case PathState.IncludedLowerLevelPathExclusions:
					case PathState.IncludedLowerLevelFileExclusions:
						return false;
				}
			}

			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				FileState state = GetFileState(m_IncludedFiles[i]);
				switch (state)
				{
					case FileState.IncludedByPath:
					case FileState.ExplicitlyIncluded:
					case FileState.ExplicitlyIncludedByVersion:
						return false;
				}
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				FileState state =
					GetFileState(m_IncludedVersionedFiles[i].Filename);
				switch (state)
				{
					case FileState.IncludedByPath:
					case FileState.ExplicitlyIncluded:
					case FileState.ExplicitlyIncludedByVersion:
						return false;
				}
			}

			// Wildcard entries are judged by their folder's state alone, not by their patterns.
			for (int i = 0; i < m_IncludedWildcards.Count; i++)
			{
				PathState state =
					GetPathState(m_IncludedWildcards[i].Folder);
				switch (state)
				{
					case PathState.FullyIncluded:
					case PathState.IncludedLowerLevelPathExclusions:
					case PathState.IncludedLowerLevelFileExclusions:
						return false;
				}
			}

			return true;
		}
		#endregion

		#region IncludePath
		public void IncludePath(string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders,
			[MarshalAs(UnmanagedType.U1)] bool andFiles)
		{
			// Afterwards the path is in the included list and not in the excluded list, so the two
			// folder lists never share this path.
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			// ensure path included
			string pathWithSeparatorUsed = ElvaTor.PathUtils.ProcessPath(path, false);
			if (!m_IncludedPaths.Contains(pathWithSeparatorUsed))
			{
				m_IncludedPaths.Add(pathWithSeparatorUsed);
			}

			// ensure path is not excluded
			string altPath = ElvaTor.PathUtils.ProcessPath(path, false);
			if (m_ExcludedPaths.Contains(altPath))
			{
				m_ExcludedPaths.Remove(altPath);
			}

			// Remove all the subfolders if the include paths subfolders flag has been set
			if (andSubfolders)
			{
				// remove all child included/excluded directories
				removeIncludedPathsInBranch(path);
				// isSubfolder excludes the folder itself, so the inclusion just added survives
				// this clean-up.
				removeExcludedPathsInBranch(path);
			}

			// Remove all the files if the include files flag has been set
			if (andFiles)
			{
				// remove all child included/excluded files
				removeIncludedFilesInBranch(path);
				// Files directly in the folder are removed as well as those below it, so per-file
				// directives no longer override the folder directive.
				removeExcludedFilesInBranch(path);
				removeIncludedVersionedFilesInBranch(path, false);
			}
		}
		#endregion

		#region ExcludePath
		public void ExcludePath(string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders,
			[MarshalAs(UnmanagedType.U1)] bool andFiles)
		{
			// The mirror of IncludePath: afterwards the path is in the excluded list and not in
			// the included list.
			path = ElvaTor.PathUtils.ProcessPath(path, false);

			// ensure path is excluded
			string pathWithSeparatorUsed = ElvaTor.PathUtils.ProcessPath(path, false);
			if (!m_ExcludedPaths.Contains(pathWithSeparatorUsed))
			{
				m_ExcludedPaths.Add(pathWithSeparatorUsed);
			}

			// ensure path is not included
			string altPath = ElvaTor.PathUtils.ProcessPath(path, false);
			if (m_IncludedPaths.Contains(altPath))
			{
				m_IncludedPaths.Remove(altPath);
			}

			// Remove all the subfolders if the exclude folders flag has been set
			if (andSubfolders)
			{
				// remove all child included/excluded folders
				removeIncludedPathsInBranch(path);
				// The folder itself survives, for the same reason as in IncludePath.
				removeExcludedPathsInBranch(path);
			}

			// Remove all the files if the exclude files flag has been set
			if (andFiles)
			{
				// remove all child included/excluded files
				removeIncludedFilesInBranch(path);
				removeExcludedFilesInBranch(path);
				removeIncludedVersionedFilesInBranch(path, true);
			}
		}
		#endregion

		#region list COUNT member methods
		#region IncludedPathListCount
		public int IncludedPathListCount()
		{
			return m_IncludedPaths.Count;
		}
		#endregion

		#region IncludedFileListCount
		public int IncludedFileListCount()
		{
			return m_IncludedFiles.Count;
		}
		#endregion

		#region IncludedVersionedFileListCount
		public int IncludedVersionedFileListCount()
		{
			return m_IncludedVersionedFiles.Count;
		}
		#endregion

		#region ExcludedPathListCount
		/// <summary>
		/// Returns the number of items in the ExcludedPathList member list of exclusion paths.
		/// </summary>
		/// <returns>An integer of the number of items in the ExcludedPathList.</returns>
		public int ExcludedPathListCount()
		{
			return m_ExcludedPaths.Count;
		}
		#endregion

		#region ExcludedFileListCount
		/// <summary>
		/// Returns the number of items in the ExcludedFileList member list of exclusion paths.
		/// </summary>
		/// <returns>An integer of the number of items in the ExcludedFileList.</returns>
		public int ExcludedFileListCount()
		{
			return m_ExcludedFiles.Count;
		}
		#endregion

		#region IncludedWildcardListCount
		public int IncludedWildcardListCount()
		{
			return m_IncludedWildcards.Count;
		}
		#endregion

		#region ExcludedWildcardListCount
		public int ExcludedWildcardListCount()
		{
			return m_ExcludedWildcards.Count;
		}
		#endregion
		#endregion
		#endregion

		#region other
		#region LCF Version methods
		#region Clone

		/// <summary>
		/// This method returns a copy of this LCF object with the same identifier.
		/// </summary>
		public virtual object Clone()
		{
			// The copy keeps the same identifier. Each list is rebuilt through the same
			// normalising and de-duplicating steps as the add methods. RestorePath must not be
			// null here, because string.Clone is called on it.
			LocalCtrlFile lcf2 = new LocalCtrlFile(m_LcfId);

			// This next section fills up the private lists of the new
			// object with the info from this object.

			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				string filename = m_IncludedFiles[i];
				filename = ElvaTor.PathUtils.ProcessPath(filename, true);
				if (!lcf2.m_IncludedFiles.Contains(filename))
				{
					lcf2.m_IncludedFiles.Add(filename);
				}
			}

			for (int i = 0; i < m_IncludedPaths.Count; i++)
			{
				string path = m_IncludedPaths[i];
				path = ElvaTor.PathUtils.ProcessPath(path, false);
				if (!lcf2.m_IncludedPaths.Contains(path))
				{
					lcf2.m_IncludedPaths.Add(path);
				}
			}

			for (int i = 0; i < m_ExcludedFiles.Count; i++)
			{
				string filename = m_ExcludedFiles[i];
				filename = ElvaTor.PathUtils.ProcessPath(filename, true);
				if (!lcf2.m_ExcludedFiles.Contains(filename))
				{
					lcf2.m_ExcludedFiles.Add(filename);
				}
			}

			for (int i = 0; i < m_ExcludedPaths.Count; i++)
			{
				string path = m_ExcludedPaths[i];
				path = ElvaTor.PathUtils.ProcessPath(path, false);
				if (!lcf2.m_ExcludedPaths.Contains(path))
				{
					lcf2.m_ExcludedPaths.Add(path);
				}
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				// Versioned entries go through AddToIncludedVersionedFileList. Any duplicate names
				// in the source therefore collapse into one entry, and the last version wins.
				VersionedFilename vFile = (VersionedFilename)m_IncludedVersionedFiles[i].Clone();
				lcf2.AddToIncludedVersionedFileList(vFile.Filename, vFile.Version);
			}

			for (int i = 0; i < m_IncludedWildcards.Count; i++)
			{
				Wildcard wildcard = (Wildcard)m_IncludedWildcards[i].Clone();
				// Entries with the same folder merge into one and keep the union of their
				// patterns.
				addToWildcardList(lcf2.m_IncludedWildcards, wildcard.Folder, wildcard.Wildcards);
			}

			for (int i = 0; i < m_ExcludedWildcards.Count; i++)
			{
				Wildcard wildcard = (Wildcard)m_ExcludedWildcards[i].Clone();
				addToWildcardList(lcf2.m_ExcludedWildcards, wildcard.Folder, wildcard.Wildcards);
			}

			// copy the value types
			lcf2.m_RestorePath = (string)this.m_RestorePath.Clone();
			lcf2.m_DateAndTime = this.m_DateAndTime;
			lcf2.m_SizeToBackup = this.m_SizeToBackup;
			lcf2.m_Size = this.m_Size;
			lcf2.m_PathAndFilename = this.m_PathAndFilename;
			lcf2.m_Persisted = this.m_Persisted;

			return lcf2;
		}
		#endregion

		#region SetDrive(char drive)  [ set drive letter ]
		/// <summary>
		/// Sets the drive letter to the param value drive for all the paths stored in this LCF
		/// object.
		/// </summary>
		/// <param name="drive">Char to which to set the drive portion of all the paths.</param>
		public void SetDrive([MarshalAs(UnmanagedType.U2)] char drive)
		{
			// Every stored entry has its first character replaced, e.g. 'E' turns C:\Data\ into
			// E:\Data\; entries rooted at '/' have no drive letter and stay as they are. An empty
			// entry makes Substring(1) throw. RestorePath and PathAndFilename
			// are left unchanged.
			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				m_IncludedFiles[i] = ElvaTor.PathUtils.SetDriveLetter(m_IncludedFiles[i], drive);
			}

			for (int i = 0; i < m_IncludedPaths.Count; i++)
			{
				m_IncludedPaths[i] = ElvaTor.PathUtils.SetDriveLetter(m_IncludedPaths[i], drive);
			}

			for (int i = 0; i < m_ExcludedFiles.Count; i++)
			{
				m_ExcludedFiles[i] = ElvaTor.PathUtils.SetDriveLetter(m_ExcludedFiles[i], drive);
			}

			for (int i = 0; i < m_ExcludedPaths.Count; i++)
			{
				m_ExcludedPaths[i] = ElvaTor.PathUtils.SetDriveLetter(m_ExcludedPaths[i], drive);
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				m_IncludedVersionedFiles[i].Filename = ElvaTor.PathUtils.SetDriveLetter(m_IncludedVersionedFiles[i].Filename, drive);
			}
			for (int i = 0; i < m_IncludedWildcards.Count; i++)
			{
				m_IncludedWildcards[i].Folder = ElvaTor.PathUtils.SetDriveLetter(m_IncludedWildcards[i].Folder, drive);
			}
			for (int i = 0; i < m_ExcludedWildcards.Count; i++)
			{
				m_ExcludedWildcards[i].Folder = ElvaTor.PathUtils.SetDriveLetter(m_ExcludedWildcards[i].Folder, drive);
			}
		}
		#endregion

		#region GetCommonFolder
		/// <summary>
		/// Compares the two string param values and determines the folder common to both.
		/// </summary>
		/// <param name="folder1">One of the paths to evaluate to see if it is common to the other path.</param>
		/// <param name="folder2">One of the paths to evaluate to see if it is common to the other path.</param>
		/// <returns>A string containing part of the paths of path1 and path2 which are common to both 
		/// paths.</returns>
		public static string GetCommonFolder(string folder1, string folder2)
		{
			// Either argument empty gives an empty result. Otherwise the result is the shared
			// leading folders, each followed by a separator. For example, C:\A\B\ and C:\A\C\ give
			// C:\A\, and folders on different drives give an empty string.
			if (string.Compare(folder1, "") != 0 && string.Compare(folder2, "") != 0)
			{
				folder1 = ElvaTor.PathUtils.ProcessPath(folder1, false);
				folder2 = ElvaTor.PathUtils.ProcessPath(folder2, false);

				string[] folderArray1 = folder1.Split(System.IO.Path.DirectorySeparatorChar);
				string[] folderArray2 = folder2.Split(System.IO.Path.DirectorySeparatorChar);

				int len2 = folderArray2.Length;
				int len1 = folderArray1.Length;
				int limit;
				// With 4 parts against 3 (C:\A\B\ and C:\A\), the limit is 3. The third step then
				// compares "B" with the trailing empty part and stops, which gives C:\A\. With
				// equal or shorter folder1, its own trailing empty part is left out.
				if (len1 > len2)
				{
					limit = len2;
				}
				else
				{
					limit = len1 - 1;
				}

				StringBuilder common = new StringBuilder();

				for (int i = 0; i < limit; i++)
				{
					if (string.Compare(folderArray1[i], folderArray2[i], false, CultureInfo.InvariantCulture) == 0)
					{
						common.Append(folderArray1[i]);
						common.Append(System.IO.Path.DirectorySeparatorChar);
					}
					else
					{
						break;
					}
				}
				return common.ToString();
			}

			return "";
		}
		#endregion

		#region GetCommonFolder
		/// <summary>This method finds the folder common to all the included files,
		/// paths, versioned files and wildcard folders.</summary>
		/// <param name="defaultDrive">If no folder exist, the drive to use as
		/// the prefix of a folder suggestion.</param>
		/// <returns>The resultant string if any is returned.</returns>
		public string GetCommonFolder([MarshalAs(UnmanagedType.U2)] char defaultDrive)
		{
			// With nothing included, the result is the default drive's root, e.g. 'D' gives D:\.
			// Otherwise the first entry of the first non-empty list seeds the search, and every
			// included entry is then folded in.
			string commonFolder = ElvaTor.PathUtils.GetDriveRoot(defaultDrive);

			if (m_IncludedFiles.Count > 0)
			{
				commonFolder = Path.GetDirectoryName(m_IncludedFiles[0]);
			}
			else if (m_IncludedPaths.Count > 0)
			{
				commonFolder = m_IncludedPaths[0];
			}
			else if (m_IncludedVersionedFiles.Count > 0)
			{
				commonFolder = Path.GetDirectoryName(m_IncludedVersionedFiles[0].Filename);
			}
			else if (m_IncludedWildcards.Count > 0)
			{
				commonFolder = Path.GetDirectoryName(m_IncludedWildcards[0].Folder) ?? m_IncludedWildcards[0].Folder;
			}
			else
			{
				return commonFolder;
			}

			// Each fold can only shorten the result. Once two entries share no drive, the result
			// stays empty for the rest of the loop.
			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				commonFolder = GetCommonFolder(commonFolder,
					Path.GetDirectoryName(m_IncludedFiles[i]));
			}

			for (int i = 0; i < m_IncludedPaths.Count; i++)
			{
				commonFolder = GetCommonFolder(commonFolder, m_IncludedPaths[i]);
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				commonFolder = GetCommonFolder(commonFolder,
					Path.GetDirectoryName(m_IncludedVersionedFiles[i].Filename));
			}

			for (int i = 0; i < m_IncludedWildcards.Count; i++)
			{
				commonFolder = GetCommonFolder(commonFolder, m_IncludedWildcards[i].Folder);
			}
			return commonFolder;
		}
		#endregion

		#region Private Path-based methods
		#region getIncludedPathListMatchLevel
		/// <summary>
		/// This method is used to determine if the current object contains directory
		/// inclusions that contain this path.
		/// </summary>
		/// <param name="lowerInclusions">
		/// Receives the number of included paths which lie below the given path.</param>
		/// <param name="path">The directory path to find in the included path list.</param>
		/// <returns>The depth of the deepest included path which contains the given
		/// path, or 0 if no included path contains it.</returns>
		private unsafe int getIncludedPathListMatchLevel(string path, int* lowerInclusions)
		{
			// Example with the given path C:\A\B\, which splits into C:, A, B and a trailing empty
			// part (4 parts). Listed C:\A\ matches at depth 2, listed C:\A\B\ matches at depth 3,
			// and C:\A\B\C\ is counted as a lower inclusion. C:\A\X\C\ differs at "X", so it is
			// neither matched nor counted. A match on a drive root still gives depth 1, so 0
			// always means no containing entry.
			int maxMatchLevel = 0;
			*lowerInclusions = 0;

			path = ElvaTor.PathUtils.ProcessPath(path, false);
			String[] pathList = path.Split(Path.DirectorySeparatorChar);

			for (int i = 0; i < m_IncludedPaths.Count; i++)
			{
				String[] local = m_IncludedPaths[i].Split(Path.DirectorySeparatorChar);
				bool matched = true;
				// The last part is skipped because a folder ending in a separator splits into a
				// trailing empty part. Stored folders must therefore end with a separator for
				// their depth to be counted correctly.
				for (int j = 0; j < local.Length - 1; j++)
				{
					// the listed path goes deeper than the given path
					if (j == pathList.Length - 1)
					{
						// then this is a subfolder inclusion
						(*lowerInclusions)++;
						matched = false;
						break;
					}

					if (string.Compare(pathList[j], local[j], false, CultureInfo.InvariantCulture) != 0)
					{
						matched = false;
						break;
					}
				}

				if (matched)
				{
					int matchLevel = local.Length - 1;
					if (maxMatchLevel < matchLevel)
					{
						maxMatchLevel = matchLevel;
					}
				}
			}
			return maxMatchLevel;
		}
		#endregion

		#region getExcludedPathListMatchLevel
		/// <summary>
		/// This method is used to determine if the current object contains directory
		/// exclusions that contain this path.
		/// </summary>
		/// <param name="lowerExclusions">
		/// Receives the number of excluded paths which lie below the given path.</param>
		/// <param name="path">The directory path to find in the exluded path list.</param>
		/// <returns>The depth of the deepest excluded path which contains the given
		/// path, or 0 if no excluded path contains it.</returns>
		private unsafe int getExcludedPathListMatchLevel(string path, int* lowerExclusions)
		{
			// Works the same as getIncludedPathListMatchLevel, but over the excluded folders.
			// Comparing the two depths tells which directive lies closer to the path: for C:\A\B\,
			// an exclusion of C:\A\ gives 2 and an inclusion of C:\A\B\ gives 3.
			int maxMatchLevel = 0;
			*lowerExclusions = 0;

			path = ElvaTor.PathUtils.ProcessPath(path, false);
			String[] pathList = path.Split(Path.DirectorySeparatorChar);

			for (int i = 0; i < m_ExcludedPaths.Count; i++)
			{
				String[] local = m_ExcludedPaths[i].Split(Path.DirectorySeparatorChar);
				bool matched = true;
				for (int j = 0; j < local.Length - 1; j++)
				{
					// the listed path goes deeper than the given path
					if (j == pathList.Length - 1)
					{
						// then this is a subfolder exclusion
						(*lowerExclusions)++;
						matched = false;
						break;
					}

					if (string.Compare(pathList[j], local[j], false, CultureInfo.InvariantCulture) != 0)
					{
						matched = false;
						break;
					}
				}

				if (matched)
				{
					int matchLevel = local.Length - 1;
					if (maxMatchLevel < matchLevel)
					{
						maxMatchLevel = matchLevel;
					}
				}
			}
			return maxMatchLevel;
		}
		#endregion

		#region getIncludedWildcardListMatchLevel
		private unsafe int getIncludedWildcardListMatchLevel(string path, int* lowerInclusions, string filename)
		{
			return getWildcardListMatchLevel(m_IncludedWildcards, path, lowerInclusions, filename);
		}
		#endregion

		#region getExcludedWildcardListMatchLevel
		private unsafe int getExcludedWildcardListMatchLevel(string path, int* lowerExclusions, string filename)
		{
			return getWildcardListMatchLevel(m_ExcludedWildcards, path, lowerExclusions, filename);
		}
		#endregion

		#region lowerLevelFileInclusions
		/// <summary>
		/// Counts the included and included versioned files whose path starts with the given path.
		/// </summary>
		private int lowerLevelFileInclusions(string path)
		{
			int count = 0;

			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				// This is a plain prefix test, so the path should end with a separator. With one,
				// C:\A\ does not pick up C:\AB\f.txt. Files in every deeper folder are counted as
				// well.
				if (m_IncludedFiles[i].StartsWith(path))
				{
					count++;
				}
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				if (m_IncludedVersionedFiles[i].Filename.StartsWith(path))
				{
					count++;
				}
			}
			return count;
		}
		#endregion

		#region lowerLevelFileExclusions
		/// <summary>
		/// Counts the excluded files whose path starts with the given path.
		/// </summary>
		private int lowerLevelFileExclusions(string path)
		{
			int count = 0;

			for (int i = 0; i < m_ExcludedFiles.Count; i++)
			{
				if (m_ExcludedFiles[i].StartsWith(path))
				{
					count++;
				}
			}
			return count;
		}
		#endregion

		#region hasIncludedFile
		/// <summary>
		/// Determines if included files exist in the current path.
		/// </summary>
		/// <param name="path">File path to check.</param>
		/// <returns>A boolean indicating whether an included file exists in the current path.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool hasIncludedFile(string path)
		{
			for (int i = 0; i < m_IncludedFiles.Count; i++)
			{
				// make sure path has same path separators
				string folder = Path.GetDirectoryName(m_IncludedFiles[i]);
				// Path.GetDirectoryName returns a root such as C:\ with its separator but C:\A
				// without one, so the separator is added only when missing. The result is then
				// compared with a path that must also end with a separator. The comparison is
				// case-sensitive.
				if (folder[folder.Length - 1] != Path.DirectorySeparatorChar)
				{
					folder += Path.DirectorySeparatorChar;
				}

				if (string.Compare(folder, path) == 0)
				{
					return true;
				}
			}

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				// make sure path has same path separators
				string folder = Path.GetDirectoryName(m_IncludedVersionedFiles[i].Filename);
				if (folder[folder.Length - 1] != Path.DirectorySeparatorChar)
				{
					folder += Path.DirectorySeparatorChar;
				}

				if (string.Compare(folder, path) == 0)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region hasExcludedFilePath
		/// <summary>
		/// Determines if excluded files exist in the current path.
		/// </summary>
		/// <param name="path">File path to check.</param>
		/// <returns>A boolean indicating whether an excluded file exists in the current path.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool hasExcludedFile(string path)
		{
			for (int i = 0; i < m_ExcludedFiles.Count; i++)
			{
				// make sure path has same path separators
				StringBuilder folder = new StringBuilder(Path.GetDirectoryName(m_ExcludedFiles[i]));
				// The separator is added under the same rule as in hasIncludedFile, so that a file
				// directly in C:\A\ compares equal to the path C:\A\.
				if (folder[folder.Length - 1] != Path.DirectorySeparatorChar)
				{
					folder.Append(Path.DirectorySeparatorChar);
				}

				if (string.Compare(folder.ToString(), path) == 0)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region removeIncludedPathsInBranch
		/// <summary>
		/// This method examines all the nodes in the included directory
		/// list, and the removes nodes under the branch indicated
		/// by the 'path' parameter. The 'path' node is not removed.
		/// </summary>
		/// <param name="path">A directory path under which nodes in
		/// the included path lists are subsequently removed.</param>
		private void removeIncludedPathsInBranch(string path)
		{
			// i only advances when the entry is kept, because Remove shifts the later entries down
			// into slot i. Stored entries must already be in the form ProcessPath returns. If the
			// processed string differs, nothing is removed and i does not move.
			for (int i = 0; i < m_IncludedPaths.Count; )
			{
				if (isSubfolder(m_IncludedPaths[i], path))
				{
					string path2 = m_IncludedPaths[i];
					path2 = ElvaTor.PathUtils.ProcessPath(path2, false);

					if (m_IncludedPaths.Contains(path2))
					{
						m_IncludedPaths.Remove(path2);
					}
				}
				else
				{
					i++;
				}
			}
		}
		#endregion

		#region removeExcludedPathsInBranch
		/// <summary>
		/// This method examines all the nodes in the excluded folder paths object
		/// list,
		/// and the removes nodes under the branch indicated by the method parameter
		/// path. The 'path' node is not removed.
		/// </summary>
		/// <param name="path">A directory path under which nodes in the excluded path lists are 
		/// subsequently removed.</param>
		private void removeExcludedPathsInBranch(string path)
		{
			// Same rule as removeIncludedPathsInBranch: i advances only past kept entries, and the
			// stored form must equal the ProcessPath form.
			for (int i = 0; i < m_ExcludedPaths.Count; )
			{
				if (isSubfolder(m_ExcludedPaths[i], path))
				{
					string path2 = m_ExcludedPaths[i];
					path2 = ElvaTor.PathUtils.ProcessPath(path2, false);

					if (m_ExcludedPaths.Contains(path2))
					{
						m_ExcludedPaths.Remove(path2);
					}
				}
				else
				{
					i++;
				}
			}
		}
		#endregion

		#region removeIncludedFilesInBranch
		/// <summary>
		/// This method examines all the nodes in the included file
		/// list, and the removes nodes under the branch indicated by
		/// the method parameter path.
		/// </summary>
		/// <param name="path">A directory path under which nodes in
		/// the included file list are subsequently removed.</param>
		private void removeIncludedFilesInBranch(string path)
		{
			// Removes files directly in the folder and files in any folder below it. i advances
			// only when the file is kept, because a removal shifts the next entry into slot i.
			for (int i = 0; i < m_IncludedFiles.Count; )
			{
				// get the folder for the file and ensure it uses same path separator
				string folder = ElvaTor.PathUtils.GetFolderName(m_IncludedFiles[i]);
				folder = ElvaTor.PathUtils.ProcessPath(folder, false);

				// remove this file if it is directly in the folder
				if (string.Compare(folder, path, false, CultureInfo.InvariantCulture) == 0)
				{
					// remove the path and filename
					string pathAndFilename = m_IncludedFiles[i];
					pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

					if (m_IncludedFiles.Contains(pathAndFilename))
					{
						m_IncludedFiles.Remove(pathAndFilename);
					}
				}
				// if this file is in a subdirectory, delete it
				else if (isSubfolder(folder, path))
				{
					string fileAndPath = m_IncludedFiles[i];
					fileAndPath = ElvaTor.PathUtils.ProcessPath(fileAndPath, true);

					if (m_IncludedFiles.Contains(fileAndPath))
					{
						m_IncludedFiles.Remove(fileAndPath);
					}
				}
				else
				{
					i++;
				}
			}
		}
		#endregion

		#region removeExcludedFilesInBranch
		/// <summary>
		/// This method examines all the nodes in the excluded file
		/// list, and the removes nodes under the branch indicated by
		/// the method parameter path.
		/// </summary>
		/// <param name="path">A directory path under which nodes in
		/// the excluded file list are subsequently removed.</param>
		private void removeExcludedFilesInBranch(string path)
		{
			// Same shape as removeIncludedFilesInBranch, applied to the excluded files.
			for (int i = 0; i < m_ExcludedFiles.Count; )
			{
				// get the folder for the file and ensure it uses same path separator
				string folder = ElvaTor.PathUtils.GetFolderName(m_ExcludedFiles[i]);
				folder = ElvaTor.PathUtils.ProcessPath(folder, false);

				// remove this file if it is directly in the folder
				if (string.Compare(folder, path, false, CultureInfo.InvariantCulture) == 0)
				{
					// remove the path and filename
					string pathAndFilename = m_ExcludedFiles[i];
					pathAndFilename = ElvaTor.PathUtils.ProcessPath(pathAndFilename, true);

					if (m_ExcludedFiles.Contains(pathAndFilename))
					{
						m_ExcludedFiles.Remove(pathAndFilename);
					}
				}
				// if this file is in a subdirectory, delete it
				else if (isSubfolder(folder, path))
				{
					string fileAndPath = m_ExcludedFiles[i];
					fileAndPath = ElvaTor.PathUtils.ProcessPath(fileAndPath, true);

					if (m_ExcludedFiles.Contains(fileAndPath))
					{
						m_ExcludedFiles.Remove(fileAndPath);
					}
				}
				else
				{
					i++;
				}
			}
		}
		#endregion
		#endregion

		#region Private file-based methods
		#region findIncludedVersionedFileList
		[return: MarshalAs(UnmanagedType.U1)]
		private bool findInIncludedVersionedFileList(string pathAndFilename,
			out VersionedFilename outVersionedFilename)
		{
			// The lookup name goes through the same VersionedFilename constructor as the stored
			// entries, so both sides are compared in the same form. On a miss, the out value is
			// null.
			VersionedFilename tempVersionedFilename =
				new VersionedFilename(pathAndFilename, 0);

			for (int i = 0; i < m_IncludedVersionedFiles.Count; i++)
			{
				VersionedFilename versionedFilename =
					m_IncludedVersionedFiles[i];

				if (string.Compare(versionedFilename.Filename,
					tempVersionedFilename.Filename,
					false, CultureInfo.InvariantCulture) == 0)
				{
					outVersionedFilename = versionedFilename;
					return true;
				}
			}
			outVersionedFilename = null;
			return false;
		}
		#endregion

		#region findInIncludedWildcardList
		[return: MarshalAs(UnmanagedType.U1)]
		private bool findInIncludedWildcardList(string path,
			out Wildcard outWildcard)
		{
			// The temporary Wildcard gives the lookup folder the same form as the stored Folder
			// values. On a miss, the out value is null.
			Wildcard tempWildcard = new Wildcard(path, null);

			for (int i = 0; i < m_IncludedWildcards.Count; i++)
			{
				Wildcard wildcard = m_IncludedWildcards[i];

				if (string.Compare(wildcard.Folder,
					tempWildcard.Folder,
					false, CultureInfo.InvariantCulture) == 0)
				{
					outWildcard = wildcard;
					return true;
				}
			}
			outWildcard = null;
			return false;
		}
		#endregion

		#region findInExcludedWildcardList
		[return: MarshalAs(UnmanagedType.U1)]
		private bool findInExcludedWildcardList(string path,
			out Wildcard outWildcard)
		{
			Wildcard tempWildcard = new Wildcard(path, null);

			for (int i = 0; i < m_ExcludedWildcards.Count; i++)
			{
				Wildcard wildcard = m_ExcludedWildcards[i];

				if (string.Compare(wildcard.Folder,
					tempWildcard.Folder,
					false, CultureInfo.InvariantCulture) == 0)
				{
					outWildcard = wildcard;
					return true;
				}
			}
			outWildcard = null;
			return false;
		}
		#endregion
		#endregion

		#region Static Private methods
		#region nextXMLElementName
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool nextXMLElementName(XmlTextReader xmlTextReader,
			string elementName)
		{
			// Returns false both at the end of the document and when the next element has another
			// name. In both cases the reader has already moved past the nodes it skipped.
			if (nextXMLElement(xmlTextReader))
			{
				return xmlTextReader.LocalName.Equals(elementName) ? true : false;
			}
			return false;
		}
		#endregion

		#region nextXMLElement
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool nextXMLElement(XmlTextReader xmlTextReader)
		{
			// At least one node is always read, so calling this while on an element moves to the
			// next element. Text, whitespace and end-element nodes are skipped.
			if (xmlTextReader.Read())
			{
				while (xmlTextReader.NodeType != XmlNodeType.Element)
				{
					if (!xmlTextReader.Read())
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		#endregion

		#region addToWildcardList
		private static void addToWildcardList(List<Wildcard> wildcardList,
			string path, List<string> wildcards)
		{
			// A null pattern list is rejected. An empty list is accepted, and for a new folder it
			// adds an entry with no patterns.
			if (wildcards == null)
			{
				throw new ArgumentNullException("wildcards list cannot be null");
			}

			Wildcard newWildcard = new Wildcard(path, wildcards);

			// A folder already listed gains only the patterns it lacks, and the new Wildcard
			// object is discarded. List.Contains is case-sensitive, so "*.TXT" and "*.txt" are
			// both kept.
			for (int i = 0; i < wildcardList.Count; i++)
			{
				Wildcard wildcard = wildcardList[i];
				if (string.Compare(wildcard.Folder,
					newWildcard.Folder,
					false, CultureInfo.InvariantCulture) == 0)
				{
					// found a wildcard entry that matches the path

					// try to add each new wildcard string to the wildcard's list
					// add the wildcard string, if it doesn't already exist in wildcard's list
					for (int j = 0; j < wildcards.Count; j++)
					{
						if (!wildcard.Wildcards.Contains(wildcards[j]))
						{
							wildcard.Wildcards.Add(wildcards[j]);
						}
					}
					return;
				}
			}

			// didnt find an entry which matched the path, so just add the new wildcard
			wildcardList.Add(newWildcard);
		}
		#endregion

		#region isWildcardIncluded
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool isWildcardIncluded(List<String> wildcards,
			string filenameOrExtension)
		{
			bool result = false;
			if (wildcards == null)
			{
				return false;
			}

			// A null name matches any non-null pattern list. A null pattern list never matches.
			if (filenameOrExtension == null)
			{
				return true;
			}

			for (int i = 0; i < wildcards.Count; i++)
			{
				// Both sides are upper-cased, so the match is exact but ignores case: "*.txt"
				// matches "*.TXT". The patterns are compared as plain strings and never expanded
				// as globs.
				string wildcard = wildcards[i].ToUpperInvariant();
				string fileOrExtension = filenameOrExtension.ToUpperInvariant();
				if (string.Compare(wildcard, fileOrExtension, false, CultureInfo.InvariantCulture) == 0)
				{
					result = true;
					break;
				}
			}

			return result;
		}
		#endregion

		#region isSubfolder
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool isSubfolder(String path1, String path2)
		{
			// True when path1 lies strictly below path2. An equal path is not a subfolder, because
			// it has the same number of parts. path2's last part is not compared, so path2 must
			// end with a separator. Without one, C:\A would accept C:\AB\, because only "C:" gets
			// compared. The comparison is case-sensitive.
			String[] path1Parts = path1.Split(System.IO.Path.DirectorySeparatorChar);
			String[] path2Parts = path2.Split(System.IO.Path.DirectorySeparatorChar);

			if (path1Parts.Length <= path2Parts.Length)
			{
				return false;
			}
			for (int i = 0; i < path2Parts.Length - 1; i++)
			{
				if (string.Compare(path1Parts[i], path2Parts[i], false, CultureInfo.InvariantCulture) != 0)
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region getWildcardListMatchLevel

		/// <summary>
		/// Returns the depth of the deepest wildcard folder that contains the given folder and
		/// whose patterns accept the file name, or 0 when none does. It also counts, through
		/// lowerInclusions, the wildcard folders that lie below the given folder, whatever their
		/// patterns are. The caller must pass a valid pointer, and the count is reset to 0 before
		/// any entry is looked at.
		/// </summary>
		private static unsafe int getWildcardListMatchLevel(
			List<Wildcard> wildcardList, string path,
			int* lowerInclusions, string filename)
		{
			int maxMatchLevel = 0;

			*lowerInclusions = 0;

			path = ElvaTor.PathUtils.ProcessPath(path, false);
			string[] pathParts = path.Split(Path.DirectorySeparatorChar);

			for (int i = 0; i < wildcardList.Count; i++)
			{
				String[] local = wildcardList[i].Folder.Split(Path.DirectorySeparatorChar);
				bool folderMatched = true;
				// Folder matching works the same way as for plain paths. A listed folder that is
				// still being compared when the given path runs out of parts is counted as lower
				// and skipped. A listed folder that differs earlier, such as a sibling branch, is
				// neither counted nor matched.
				for (int j = 0; j < local.Length - 1; j++)
				{
					// the listed folder goes deeper than the given path
					if (j == pathParts.Length - 1)
					{
						// then this is a subfolder inclusion
						(*lowerInclusions)++;
						folderMatched = false;
						break;
					}

					if (string.Compare(pathParts[j], local[j], false, CultureInfo.InvariantCulture) != 0)
					{
						folderMatched = false;
						break;
					}
				}

				if (!folderMatched)
				{
					continue;
				}

				bool isMatched = isWildcardIncluded(wildcardList[i].Wildcards, filename);
				if (!isMatched)
				{
					// A file with no exact-name pattern falls back to its extension pattern. For
					// example, "report.doc" is tried as "report.doc" and then as "*.doc". A file
					// with no extension gets "", so the fallback pattern becomes "*".
					string fileExtensionWithAsterik = "*" + System.IO.Path.GetExtension(filename);
					isMatched = isWildcardIncluded(
						wildcardList[i].Wildcards, fileExtensionWithAsterik);
				}

				if (isMatched)
				{
					int matchLevel = local.Length - 1;
					if (maxMatchLevel < matchLevel)
					{
						maxMatchLevel = matchLevel;
					}
				}
			}
			return maxMatchLevel;
		}
		#endregion
		#endregion
		#endregion
		#endregion
		#endregion
	}
	#endregion
}
