using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ElvaTor;
using PathUtils = ElvaTor.PathUtils;


namespace LocalCtrl
{
    /// <summary>
    /// Manages a group of local control files.  Now that Zalmelia can handle multiple file sets in 
    /// a single backup job, a job will now have multiple local control files, each belonging 
    /// to a single file set.  File set 0 can also include files and folders which are part of 
    /// every backup.  This eliminates the need to create a local control file for those items
    /// in a given file set.  Each LocalControlFile object has an LcfId to distinguish it as file set
    /// 0, 1, etc.  All other properties are group dependent.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Performance reasons")]
    public class LcfGroup : ICloneable
    {
      // used to distinguish the lcf types within this group
      private SortedList<uint, LocalCtrlFile> m_LcfList;

      // true if this LcfGroup has been saved to disk
      private bool   m_Persisted;

      // the current path and filename of this LcfGroup if it has been persisted
      private string m_PathAndFilename;

      // all LocalCtrlFile objects within this group belong to the drive specified
      private char   m_Drive;

      // volume name and serial number of the specified drive
      private string m_VolumeLabel;
      /// <summary>
      /// This is stored and compared as text and never parsed.
      /// </summary>
      private string m_VolumeSerialNumber;

      // The restore time of this group of LCF files
      private long m_RestoreTime;

      // The size of the original LCF file
      private long m_SizeToBackup;

      // The size of the updated LCF file
      private long m_Size;


      /// <summary>
      /// This is saved and loaded with the group and compared by IsEquivalent; ResetSizes leaves it
      /// alone.
      /// </summary>
      private long m_EarliestTime;

      /// <summary>
      /// Like m_EarliestTime, this is saved, loaded and compared by IsEquivalent, and is not
      /// touched by ResetSizes.
      /// </summary>
      private long m_MaxOriginalFileSize;

      /// <summary>
      /// Construct a group of local control files containing a file set 0 local control file and the specified
      /// drive letter and volume name/serial number.
      /// </summary>
      /// <param name="drive">The drive we're performing backups for</param>
      /// <param name="volumeLabel">The volume label of the drive</param>
      /// <param name="serialNumber">The serial number of this drive's disk volume</param>
      public LcfGroup([MarshalAs(UnmanagedType.U2)] char drive, string volumeLabel, string serialNumber)
      {
        // The path is empty but m_Persisted stays false, so Save() throws until a path is given
        // through Save(string) or PathAndFilename.
        m_PathAndFilename  = "";
        m_Drive            = drive;
        m_VolumeLabel      = volumeLabel;
        m_VolumeSerialNumber = serialNumber;
        // Every constructor leaves an LCF 0 in the list, which IsPathIncluded and IsFileIncluded
        // index directly.
        LocalCtrlFile lcf = new LocalCtrlFile(0);
        m_LcfList = new SortedList<uint, LocalCtrlFile>();
        m_LcfList.Add(lcf.LcfId, lcf);
      }


      /// <summary>
      /// Construct a group of local control files using the specified .bdg file.
      /// </summary>
      /// <param name="pathAndFilename">The full path and filename of the .bdg file.</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the specified folder does not exist</exception>
      ///
      /// <exception cref="ArgumentException">thrown if the existing file could not be loaded</exception>
      public LcfGroup(string pathAndFilename)
      {
        // Standardize the path
        pathAndFilename = PathUtils.ProcessPath(pathAndFilename, true);

        // This will throw an LcfInvalidPathException if the path doesn't exist
        if (!Directory.Exists(PathUtils.GetFolderName(pathAndFilename)))
          throw new LcfInvalidPathException("LocalCtrlFile: path does not exist");

        // Set path and name and flag this object as persisted.
        m_PathAndFilename  = pathAndFilename;
        // The object is marked persisted even when the file does not exist yet, so Save() will
        // create it at this path.
        m_Persisted       = true;

        // The m_Drive, m_VolumeLabel, and m_VolumeSerialNumber will be loaded with the LCF file
        m_LcfList = new SortedList<uint, LocalCtrlFile>();

        // If the file exists, load it.  Otherwise, create it; the user will save it later.
        if (File.Exists(pathAndFilename))
        {
          // Load has already emptied the list. A false return throws ArgumentException, and the
          // object is never constructed.
          if (!Load(pathAndFilename))
            throw new ArgumentException("LCF File Invalid");

          // If the LCF XML archive does not contain a file set 0 lcf, then add an empty one.  
          // This handles the case where a person creates an LCF group file but does not
          // specify a file set 0 (added primarily for the protected files case).
          if (m_LcfList.IndexOfKey(0) == -1)
            m_LcfList.Add(0, new LocalCtrlFile(0));
        }
        else
        {
          // For a file that does not exist yet, only LCF 0 is created. m_Drive stays '\0', and the
          // volume label and serial number stay null until they are set.
          LocalCtrlFile lcf = new LocalCtrlFile(0);
          m_LcfList.Add(lcf.LcfId, lcf);
        }
      }


      /// <summary>
      /// Construct an empty group of local control files, except for a file set 0 local control file, with drive 
      /// C: and empty volume name/serial number.
      /// </summary>
      public LcfGroup()
      {
        LocalCtrlFile lcf = new LocalCtrlFile(0);
        m_LcfList = new SortedList<uint, LocalCtrlFile>();
        m_LcfList.Add(lcf.LcfId, lcf);
        // m_PathAndFilename stays null here, unlike the empty string set by the drive constructor;
        // m_Persisted is false, so Save() throws.
        m_Drive               = 'C';
        string emptyString    = "";
        m_VolumeLabel         = emptyString;
        m_VolumeSerialNumber  = emptyString;
      }


      /// <summary>
      /// Wipes out all entries in all lcf objects in this group, but retains ID information 
      /// and group information.
      /// </summary>
      public void Clear()
      {
        // Every LCF and its id is kept, and the drive, volume, times and sizes are left as they
        // are.
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
          m_LcfList[de.Key].Clear();
      }


      /// <summary>
      /// Clears all of the lists in the specified LCF.
      /// </summary>
      /// <param name="lcfId">The lcf to clear</param>
      /// <exception cref="KeyNotFoundException">If the specified LCF does not exist, a KeyNotFoundException
      /// is thrown.</exception>
      public void Clear(uint lcfId)
      {
        // Throws KeyNotFoundException for an unknown id.
        m_LcfList[lcfId].Clear();
      }


      /// <summary>
      /// Creates a deep copy of this object and returns a reference to it.
      /// </summary>
      /// <returns>A deep copy of this object</returns>
      public virtual object Clone()
      {
        // MemberwiseClone copies the drive, volume strings, path, persisted flag, times and sizes.
        // Only the list has to be rebuilt; otherwise both groups would share the same
        // LocalCtrlFile objects.
        LcfGroup newGroup = (LcfGroup)this.MemberwiseClone();
        newGroup.m_LcfList = new SortedList<uint, LocalCtrlFile>();
        foreach (KeyValuePair<uint, LocalCtrlFile> de in this.m_LcfList)
        {
          LocalCtrlFile lcfCopy = (LocalCtrlFile)this.m_LcfList[de.Key].Clone();
          // The new list starts empty, so AddLcf never merges here and each copy is stored under
          // its own id.
          newGroup.AddLcf(lcfCopy);
        }

        return newGroup;
      }


      /// <summary>
      /// Adds the specified LocalCtrlFile to the list of LCF's.  If the specified LCF's LCF identifier 
      /// already exists, its contents is merged into the existing LCF entry rather than added as a 
      /// separate entry.  The order of includes/excludes will be lost.
      /// </summary>
      /// <param name="lcf">The LCF to add</param>
      public void AddLcf(LocalCtrlFile lcf)
      {
        // A null from GetLcf means the id is new. Only then is the passed object itself stored
        // rather than merged, so later changes made through the caller's reference show up in this
        // group.
        LocalCtrlFile lcfToModify = GetLcf(lcf.LcfId);
        if (lcfToModify == null)
        {
          m_LcfList.Add(lcf.LcfId, lcf);
          return;
        }

        // combine the ones they're different
        for (int i=0; i<lcf.IncludedFileListCount(); i++)
          lcfToModify.AddToIncludedFileList(lcf.IncludedFiles[i]);

        for (int i=0; i<lcf.IncludedPathListCount(); i++)
          lcfToModify.AddToIncludedPathList(lcf.IncludedPaths[i]);

        for (int i=0; i<lcf.ExcludedFileListCount(); i++)
          lcfToModify.AddToExcludedFileList(lcf.ExcludedFiles[i]);

        for (int i=0; i<lcf.ExcludedPathListCount(); i++)
          lcfToModify.AddToExcludedPathList(lcf.ExcludedPaths[i]);

        for (int i=0; i<lcf.IncludedVersionedFileListCount(); i++)
          lcfToModify.AddToIncludedVersionedFileList(lcf.IncludedVersionedFiles[i].Filename, lcf.IncludedVersionedFiles[i].Version);

        for (int i=0; i<lcf.IncludedWildcardListCount(); i++)
          lcfToModify.AddToIncludedWildcardList(lcf.IncludedWildcards[i].Folder, lcf.IncludedWildcards[i].Wildcards);

        for (int i=0; i<lcf.ExcludedWildcardListCount(); i++)
          lcfToModify.AddToExcludedWildcardList(lcf.ExcludedWildcards[i].Folder, lcf.ExcludedWildcards[i].Wildcards);
      }


      /// <summary>
      /// Deletes the specified LocalCtrlFile from the list of LCF's.  Only the LCF is deleted; all other
      /// references to it cannot be deleted, in particular, all hashtables that reference the LCF file ID.
      /// </summary>
      /// <param name="lcfId">The LCF file identifier to delete</param>
      public void RemoveLcf(uint lcfId)
      {
        // The indexer throws KeyNotFoundException for an unknown id. Removing id 0 leaves no LCF
        // 0, after which IsPathIncluded and IsFileIncluded throw.
        int lcfIndex = (int)m_LcfList[lcfId].LcfId;
        m_LcfList.Remove((uint)lcfIndex);
      }


      /// <summary>
      /// Removes every LCF by replacing the list object. A reference taken earlier from LcfList
      /// keeps the old LCFs. With no LCF 0 left, IsPathIncluded and IsFileIncluded throw until one
      /// is added.
      /// </summary>
      public void RemoveAllLcfs()
      {
        m_LcfList = new SortedList<uint, LocalCtrlFile>();
      }


      /// <summary>
      /// Adds a path to the included path list of LCF 0, and of every other LCF whose GetPathState call
      /// reports the path as anything other than NotIncluded, NotIncludedLowerLevelFileInclusions, or
      /// NotIncludedLowerLevelPathInclusions.  The path should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to add.  The path should be "standardized" before
      /// being passed into this method.
      /// </param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToIncludedPathList(string path)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // LCF 0 always receives the entry. Another file set receives it only if it already
          // reaches the path; exclusion states pass this test as well. A file set that does not
          // touch the path is therefore not widened. For example, with LCF 1 including C:\Data\
          // and LCF 2 reporting NotIncluded for C:\Data\Sub\, adding C:\Data\Sub\ changes LCF 0
          // and LCF 1 only.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToIncludedPathList(path);
          }
        }
      }


      /// <summary>
      /// Adds a path to the included path list of the specified LCF.  The path should be
      /// expressed with a trailing slash (\) in path.  Note that this method does not perform the same
      /// checking that the unspecified LCF group AddToIncludedPathList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to add.  The path should be "standardized" before
      /// being passed into this method.
      /// </param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void AddToIncludedPathList(uint lcfId, string path)
      {
        m_LcfList[lcfId].AddToIncludedPathList(path);
      }


      /// <summary>
      /// Adds a file to the included files list of LCF 0, and of every other LCF whose GetFileState call
      /// reports the file as anything other than NotIncluded.
      /// </summary>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToIncludedFileList(string pathAndFilename)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // Only NotIncluded keeps a file set out. Any inclusion or exclusion state lets it
          // receive the file, and LCF 0 always receives it.
          if ( (m_LcfList[de.Key].GetFileState(pathAndFilename) != LocalCtrlFile.FileState.NotIncluded) || 
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToIncludedFileList(pathAndFilename);
          }
        }
      }


      /// <summary>
      /// Adds a file to the included files list of the specified LCF.  Note that this method does not 
      /// perform the same checking that the unspecified LCF group 
      /// AddToIncludedFileList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void AddToIncludedFileList(uint lcfId, string pathAndFilename)
      {
        m_LcfList[lcfId].AddToIncludedFileList(pathAndFilename);
      }

      /// <summary>
      /// Adds a path to the excluded path list of LCF 0, and of every other LCF whose GetPathState call
      /// reports the path as anything other than NotIncluded, NotIncludedLowerLevelFileInclusions, or
      /// NotIncludedLowerLevelPathInclusions.  The path should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to add.  The path should be "standardized" before being passed into
      /// this method.
      /// </param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToExcludedPathList(string path)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // This uses the same gate as AddToIncludedPathList: LCF 0 plus every file set that
          // already includes or excludes the path.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToExcludedPathList(path);
          }
        }
      }


      /// <summary>
      /// Adds a path to the excluded path list of the specified LCF.  The path should be
      /// expressed with a trailing slash (\) in path.  Note that this method does not perform the same 
      /// checking that the unspecified LCF group AddToExcludedPathList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to add.  The path should be "standardized" before being passed
      /// into this method.</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToExcludedPathList(uint lcfId, string path)
      {
        m_LcfList[lcfId].AddToExcludedPathList(path);
      }


      /// <summary>
      /// Adds a file to the excluded files list of LCF 0, and of every other LCF whose GetFileState call
      /// reports the file as anything other than NotIncluded.
      /// </summary>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToExcludedFileList(string pathAndFilename)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // This uses the same gate as AddToIncludedFileList: LCF 0 plus every file set whose
          // state for the file is not NotIncluded.
          if ( (m_LcfList[de.Key].GetFileState(pathAndFilename) != LocalCtrlFile.FileState.NotIncluded) || 
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToExcludedFileList(pathAndFilename);
          }
        }
      }


      /// <summary>
      /// Adds a file to the excluded files list of the specified LCF.  Note that this method does not perform
      /// the same checking that the unspecified LCF group AddToExcludedFileList 
      /// method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings</param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToExcludedFileList(uint lcfId, string pathAndFilename)
      {
        m_LcfList[lcfId].AddToExcludedFileList(pathAndFilename);
      }


      /// <summary>
      /// Adds a file and version to the included versioned files list of LCF 0, and of every other LCF
      /// whose GetFileState call reports the file as anything other than NotIncluded.
      /// </summary>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// <param name="version">The version to add</param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToIncludedVersionedFileList(string pathAndFilename, uint version)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // This uses the same gate as AddToIncludedFileList, applied to the file name alone; the
          // version does not affect which LCFs receive it.
          if ( (m_LcfList[de.Key].GetFileState(pathAndFilename) != LocalCtrlFile.FileState.NotIncluded) || 
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToIncludedVersionedFileList(pathAndFilename, version);
          }
        }
      }


      /// <summary>
      /// Adds a file to the included versioned files list of the specified LCF.  Note that this method 
      /// does not perform the same checking that the unspecified LCF group 
      /// AddToIncludedVersionedFileList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to add with filename included.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// <param name="version">The version to add</param>
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void AddToIncludedVersionedFileList(uint lcfId, string pathAndFilename, uint version)
      {
        m_LcfList[lcfId].AddToIncludedVersionedFileList(pathAndFilename, version);
      }

      /// <summary>
      /// Adds a path and wildcard list to the included wildcard list of LCF 0, and of every other LCF
      /// whose GetPathState call reports the path as anything other than NotIncluded,
      /// NotIncludedLowerLevelFileInclusions, or NotIncludedLowerLevelPathInclusions.
      /// The path should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to add.  This path should be "standardized" before being passed
      /// to this method.  In particular, it should have a trailing "\".
      /// </param>
      /// <param name="wildcards">The wildcard list to add</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToIncludedWildcardList(string path, List<string> wildcards)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // The gate is on the folder's path state, so a file set receives the wildcards only if
          // it already reaches that folder, or if it is LCF 0.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToIncludedWildcardList(path, wildcards);
          }
        }
      }


      /// <summary>
      /// Adds a path and wildcard regular expression list to the included wildcard list of a specific LCF.
      /// Note that this method does not perform the same checking that the unspecified 
      /// LCF group AddToIncludedWildCardList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to add.  This path should be "standardized" before being passed
      /// to this method.  In particular, it should have a trailing "\".
      /// </param>
      /// <param name="wildcards">The wildcard list to add</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void AddToIncludedWildcardList(uint lcfId, string path, List<string> wildcards)
      {
        m_LcfList[lcfId].AddToIncludedWildcardList(path, wildcards);
      }


      /// <summary>
      /// Adds a path and wildcard list to the excluded wildcard list of LCF 0, and of every other LCF
      /// whose GetPathState call reports the path as anything other than NotIncluded,
      /// NotIncludedLowerLevelFileInclusions, or NotIncludedLowerLevelPathInclusions.
      /// The path should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to add.  This path should be "standardized" before being passed
      /// to this method.  In particular, it should have a trailing "\".
      /// </param>
      /// <param name="wildcards">The wildcard list to add</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void AddToExcludedWildcardList(string path, List<string> wildcards)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // This uses the same folder gate as AddToIncludedWildcardList.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].AddToExcludedWildcardList(path, wildcards);
          }
        }
      }


      /// <summary>
      /// Adds a path and wildcard regular expression list to the excluded wildcard list of a specific LCF.
      /// Note that this method does not perform the same checking that the unspecified 
      /// LCF group AddToExcludedWildcardList method does.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to add.  This path should be "standardized" before being passed
      /// to this method.  In particular, it should have a trailing "\".
      /// </param>
      /// <param name="wildcards">The wildcard list to add</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void AddToExcludedWildcardList(uint lcfId, string path, List<string> wildcards)
      {
        m_LcfList[lcfId].AddToExcludedWildcardList(path, wildcards);
      }


      /// <summary>
      /// Deletes a path from the included path list of every LCF.
      /// </summary>
      /// <param name="path">The path to delete</param>
      /// 
      /// <returns>True if the path was found in the any LCF; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedPathList(string path)
      {
        bool retval = false;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // Every LCF is visited even after a match, so the path leaves all file sets, LCF 0
          // included.
          if (m_LcfList[de.Key].RemoveFromIncludedPathList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a path from the included path list of the specified LCF.
      /// The path to delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to delete</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the path is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedPathList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].RemoveFromIncludedPathList(path);
      }


      /// <summary>
      /// Deletes a file from the file list of every LCF, if it exists.
      /// </summary>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <returns>True if the file was found in any LCF; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedFileList(string pathAndFilename)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromIncludedFileList(pathAndFilename) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a file from the file list of the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the file is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedFileList(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].RemoveFromIncludedFileList(pathAndFilename);
      }


      /// <summary>
      /// Deletes a path from the excluded path list of every LCF if it exists.
      /// </summary>
      /// <param name="path">The path to delete</param>
      /// 
      /// <returns>True if the path was found in any LCF; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedPathList(string path)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromExcludedPathList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a path from the excluded path list of the specified LCF.
      /// The path to delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to delete</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the path is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedPathList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].RemoveFromExcludedPathList(path);
      }


      /// <summary>
      /// Deletes a file from the file list of every LCF if it exists.
      /// </summary>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <returns>True if the file was found in any LCF; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedFileList(string pathAndFilename)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromExcludedFileList(pathAndFilename) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a file from the excluded file list of the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the file is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedFileList(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].RemoveFromExcludedFileList(pathAndFilename);
      }


      /// <summary>
      /// Deletes a file from the included versioned file list of every LCF if it exists.
      /// </summary>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <returns>True if the file was found in any LCF; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedVersionedFileList(string pathAndFilename)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromIncludedVersionedFileList(pathAndFilename) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a file from the included versioned file list of the specified LCF if it exists.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The filename and path to delete.  This path should not
      /// (and must not) contain & and @ strings (as defined in the descriptions of XML special characters)
      /// as well as ^ and : strings or any date specification.
      /// </param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path could not be processed</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the file is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedVersionedFileList(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].RemoveFromIncludedVersionedFileList(pathAndFilename);
      }


      /// <summary>
      /// Deletes a path from ALL included wildcard lists of the LCF files if it exists.  The path to
      /// delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to delete</param>
      /// 
      /// <returns>True if the path was found in any LCF, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedWildcardList(string path)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromIncludedWildcardList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a path from the included wildcard list of the specified LCF if it exists.
      /// The path to delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to delete</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromIncludedWildcardList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].RemoveFromIncludedWildcardList(path);
      }


      /// <summary>
      /// Deletes a path from ALL excluded wildcard lists of the LCF files if it exists.  The path to
      /// delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="path">The path to delete</param>
      /// 
      /// <returns>True if the path was found in any LCF, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedWildcardList(string path)
      {
        bool retval = false;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].RemoveFromExcludedWildcardList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Deletes a path from the excluded wildcard list of the specified LCF if it exists.
      /// The path to delete should be expressed with a trailing slash (\) in path.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to delete</param>
      /// 
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      /// <returns>True if the path is in the list; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool RemoveFromExcludedWildcardList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].RemoveFromExcludedWildcardList(path);
      }


      /// <summary>
      /// Finds a path in any included path list.  The path to find should be expressed with
      /// a trailing slash (\).
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="fileSetList">The list of fileset numbers to search, or null to search them all</param>
      /// <returns>true if the path was found on at least one of the included path lists; 
      /// false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedPathList(string path, List<ushort> fileSetList)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // LCF 0 is always searched; fileSetList limits only the other file sets. A null list
          // searches all of them and an empty list searches only LCF 0.
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          // There is no early exit; the result is true if any searched LCF matches.
          if (m_LcfList[de.Key].IsInIncludedPathList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Finds a path in any included path list.  The path to find should be expressed with
      /// a trailing slash (\).
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <returns>true if the path was found on at least one of the included path lists; 
      /// false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedPathList(string path)
      {
        return (this.IsInIncludedPathList(path, null));
      }


      /// <summary>
      /// Finds a path in the included path list of the specified LCF.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to find</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedPathList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].IsInIncludedPathList(path);
      }


      /// <summary>
      /// Finds a file in any included file list.
      /// </summary>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>true if the path was found in at least one of included file list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedFileList(string pathAndFilename, List<ushort> fileSetList)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          if (m_LcfList[de.Key].IsInIncludedFileList(pathAndFilename) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Finds a file in any included file list.
      /// </summary>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <returns>true if the path was found in at least one of included file list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedFileList(string pathAndFilename)
      {
        return (this.IsInIncludedFileList(pathAndFilename, null));
      }


      /// <summary>
      /// Finds a file in the included file list of the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedFileList(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].IsInIncludedFileList(pathAndFilename);
      }


      /// <summary>
      /// Finds a file in any included versioned file list.  If the file is found, its version number
      /// is returned too.
      /// </summary>
      /// <param name="pathAndFilename">The versioned file to find (with filename included)</param>
      /// <param name="version">The file version of the file found if the function 
      /// returns true; undefined otherwise</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>True if the path is in the list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedVersionedFileList(string pathAndFilename, out uint version, List<ushort> fileSetList)
      {
        bool retval = false;
        version = 0; // avoid uninitialized variable usage warning
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          // A later LCF without the file must not overwrite the version found.
          uint lcfVersion;
          if (m_LcfList[de.Key].IsInIncludedVersionedFileList(pathAndFilename, out lcfVersion) == true)
          {
            retval = true;
            version = lcfVersion;
          }
        }

        return retval;
      }


      /// <summary>
      /// Finds a file in any included versioned file list.  If the file is found, its version number
      /// is returned too.
      /// </summary>
      /// <param name="pathAndFilename">The versioned file to find (with filename included)</param>
      /// <param name="version">The file version of the file found if the function 
      /// returns true; undefined otherwise</param>
      ///
      /// <returns>True if the path is in the list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedVersionedFileList(string pathAndFilename, out uint version)
      {
        return (this.IsInIncludedVersionedFileList(pathAndFilename, out version, null));
      }
      /// <summary>
      /// Finds a file in the included versioned file list of the specified LCF.  
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The versioned file to find (with filename included)</param>
      /// <param name="version">The file version of the file found if the function 
      /// returns true; undefined otherwise</param>
      /// <returns>True if the path is in the list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedVersionedFileList(uint lcfId, string pathAndFilename, out uint version)
      {
        return m_LcfList[lcfId].IsInIncludedVersionedFileList(pathAndFilename, out version);
      }


      /// <summary>
      /// Finds a path in any excluded path list.  The path to find should be expressed with
      /// a trailing slash (\).
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>true if the path was found on at least one of the excluded path lists; 
      /// false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedPathList(string path, List<ushort> fileSetList)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          if (m_LcfList[de.Key].IsInExcludedPathList(path) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Finds a path in any excluded path list.  The path to find should be expressed with
      /// a trailing slash (\).
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <returns>true if the path was found on at least one of the excluded path lists; 
      /// false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedPathList(string path)
      {
        return (this.IsInExcludedPathList(path, null));
      }


      /// <summary>
      /// Finds a path in the excluded path list of the specified LCF.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to find</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedPathList(uint lcfId, string path)
      {
        return m_LcfList[lcfId].IsInExcludedPathList(path);
      }


      /// <summary>
      /// Finds a file in any excluded file list.
      /// </summary>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>true if the path was found in at least one of excluded file list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedFileList(string pathAndFilename, List<ushort> fileSetList)
      {
        bool retval = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          if (m_LcfList[de.Key].IsInExcludedFileList(pathAndFilename) == true)
            retval = true;
        }

        return retval;
      }


      /// <summary>
      /// Finds a file in any excluded file list.
      /// </summary>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <returns>true if the path was found in at least one of excluded file list; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedFileList(string pathAndFilename)
      {
        return (this.IsInExcludedFileList(pathAndFilename, null));
      }


      /// <summary>
      /// Finds a file in the excluded file list of the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to find (with filename included)</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedFileList(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].IsInExcludedFileList(pathAndFilename);
      }


      /// <summary>
      /// Finds a path in any included wildcard list.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>true if the path was found on at least one of the included wildcard lists; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedWildcardList(string path, out List<string> wildcards, List<ushort> fileSetList)
      {
        bool retval = false;
        wildcards = null; // avoid uninitialized variable usage warning
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          List<string> lcfWildcards;
          if (m_LcfList[de.Key].IsInIncludedWildcardList(path, out lcfWildcards) == true)
          {
            retval = true;
            wildcards = lcfWildcards;
          }
        }

        return retval;
      }


      /// <summary>
      /// Finds a path in any included wildcard list.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <returns>true if the path was found on at least one of the included wildcard lists; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedWildcardList(string path, out List<string> wildcards)
      {
        return (IsInIncludedWildcardList(path, out wildcards, null));
      }


      /// <summary>
      /// Finds a path in the included wildcard list of the specified LCF.  The path to find should be expressed
      /// with a trailing slash (\)
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInIncludedWildcardList(uint lcfId, string path, out List<string> wildcards)
      {
        return m_LcfList[lcfId].IsInIncludedWildcardList(path, out wildcards);
      }


      /// <summary>
      /// Finds a path in any excluded wildcard list.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>true if the path was found on at least one of the excluded wildcard lists; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedWildcardList(string path, out List<string> wildcards, List<ushort> fileSetList)
      {
        bool retval = false;
        wildcards = null; // avoid uninitialized variable usage warning
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          List<string> lcfWildcards;
          if (m_LcfList[de.Key].IsInExcludedWildcardList(path, out lcfWildcards) == true)
          {
            retval = true;
            wildcards = lcfWildcards;
          }
        }

        return retval;
      }


      /// <summary>
      /// Finds a path in any excluded wildcard list.  The path to find should be expressed with
      /// a trailing slash (\)
      /// </summary>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <returns>true if the path was found on at least one of the excluded wildcard lists; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedWildcardList(string path, out List<string> wildcards)
      {
        return (IsInExcludedWildcardList(path, out wildcards, null));
      }


      /// <summary>
      /// Finds a path in the excluded wildcard list of the specified LCF.  The path to find should be expressed
      /// with a trailing slash (\)
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to find</param>
      /// <param name="wildcards">The list of wildcards to return</param>
      /// <returns>true if the path was found, false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsInExcludedWildcardList(uint lcfId, string path, out List<string> wildcards)
      {
        return m_LcfList[lcfId].IsInExcludedWildcardList(path, out wildcards);
      }


      /// <summary>
      /// Finds the first LCF object that includes the specified file name (with path) or null if none is found
      /// </summary>
      /// <param name="pathAndFilename">The filename with path to find</param>
      /// <returns>The first LocalCtrlFile containing the file or null if none contains the file</returns>
      public LocalCtrlFile FindFirstIncludedFile(string pathAndFilename)
      {
        // SortedList enumerates by ascending id, so the lowest matching id wins, with LCF 0 first.
        // Only explicit included-file entries count, not paths or wildcards, and no file set
        // filter applies.
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (m_LcfList[de.Key].IsInIncludedFileList(pathAndFilename))
          {
            return m_LcfList[de.Key];
          }
        }

        return null;
      }


      /// <summary>
      /// Finds the specified versioned file with the latest version and reports the version or
      /// 0 if the versioned file is not found
      /// </summary>
      /// <param name="pathAndFilename">The file name with path to find</param>
      /// <returns>The latest version found, or 0</returns>
      public uint FindLatestIncludedVersionedFile(string pathAndFilename)
      {
        // 0 also means "not found", so a listed version 0 cannot be told apart from no entry.
        uint latestVersion = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          uint curVersion;
          if (m_LcfList[de.Key].IsInIncludedVersionedFileList(pathAndFilename, out curVersion))
          {
            // The highest version across all LCFs wins; 3 in LCF 0 and 5 in LCF 2 gives 5.
            if (curVersion > latestVersion)
            {
              latestVersion = curVersion;
            }
          }
        }

        return latestVersion;
      }


      /// <summary>
      /// Determines whether or not the backup system will consider the specified path for backup (note that
      /// it will examine LCF files but not MRU or untouched files).
      /// </summary>
      /// <param name="path">The path to check</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>True if the path might have any files included in the backup, meaning that
      /// the backup engine should search for files within the folder; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsPathIncluded(string path, List<ushort> fileSetList)
      {
        bool retval = false;

        // This needs an LCF 0. After RemoveLcf(0) or RemoveAllLcfs the indexer throws
        // KeyNotFoundException. An inclusion or exclusion in LCF 0 is final; the combined state is
        // asked for only when LCF 0 leaves the path untouched.
        LocalCtrlFile.PathState state = m_LcfList[0].GetPathState(path);

        if ( state == LocalCtrlFile.PathState.NotIncluded ||
             state == LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions ||
             state == LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions)
        {
          state = GetPathState(path, fileSetList);
        }

        switch (state)
        {
          case LocalCtrlFile.PathState.NotIncluded:
          case LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions:
          case LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions:
            retval = false;
            break;

          // An exclusion state gives false even when it reports inclusions further down the tree.
          case LocalCtrlFile.PathState.ExcludedLowerLevelFileInclusions:
          case LocalCtrlFile.PathState.ExcludedLowerLevelPathInclusions:
          case LocalCtrlFile.PathState.FullyExcluded:
            retval = false;
            break;

          // Every inclusion state counts as included, and so does any other value that reaches
          // here, such as Undefined.
          default:
            retval = true;
            break;
        }

        return retval;
      }


      /// <summary>
      /// Determines whether or not the backup system will consider the specified path for backup (note that
      /// it will examine LCF files but not MRU or untouched files).
      /// </summary>
      /// <param name="path">The path to check</param>
      ///
      /// <returns>True if the path might have any files included in the backup, meaning that
      /// the backup engine should search for files within the folder; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsPathIncluded(string path)
      {
        return (this.IsPathIncluded(path, null));
      }


      /// <summary>
      /// Determines whether or not the specified LCF would include the specified
      /// path for backup.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to check</param>
      ///
      /// <returns>True if the path might have any files included in the backup, meaning that
      /// the backup engine should search for files within the folder; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsPathIncluded(uint lcfId, string path)
      {
        return m_LcfList[lcfId].IsPathIncluded(path);
      }


      /// <summary>
      /// Determines whether or not the backup system should consider the specified file for backup (note that
      /// it will examine LCF files but not MRU or untouched files).
      /// </summary>
      /// <param name="pathAndFilename">The file to check (including the filename)</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      ///
      /// <returns>True if the file might be backed up; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsFileIncluded(string pathAndFilename, List<ushort> fileSetList)
      {
        bool retval = false;

        // This needs an LCF 0, as IsPathIncluded does. Only NotIncluded in LCF 0 sends the
        // question on to the other LCFs; any inclusion or exclusion in LCF 0 is final.
        LocalCtrlFile.FileState state = m_LcfList[0].GetFileState(pathAndFilename);
        if (state == LocalCtrlFile.FileState.NotIncluded)
        {
          state = GetFileState(pathAndFilename, fileSetList);
          if (state == LocalCtrlFile.FileState.NotIncluded)
            return false;
        }

        switch (state)
        {
          case LocalCtrlFile.FileState.ExcludedByPath:
          case LocalCtrlFile.FileState.ExplicitlyExcluded:
            retval = false;
            break;

          // All inclusion states count as included, and so does any other value the combination
          // returns.
          default:
            retval = true;
            break;
        }

        return retval;
      }


      /// <summary>
      /// Determines whether or not the backup system should consider the specified file for backup (note that
      /// it will examine LCF files but not MRU or untouched files).
      /// </summary>
      /// <param name="pathAndFilename">The file to check (including the filename)</param>
      ///
      /// <returns>True if the file might be backed up; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsFileIncluded(string pathAndFilename)
      {
        return (this.IsFileIncluded(pathAndFilename, null));
      }


      /// <summary>
      /// Determines whether or not the single specified LCF allows for the specified file to be backed up.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The file to check (including the filename)</param>
      ///
      /// <returns>True if the file might be backed up; false otherwise</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsFileIncluded(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].IsFileIncluded(pathAndFilename);
      }


      /// <summary>
      /// Retrieves the number of included paths in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of included paths in all LCF file objects</returns>
      public int IncludedPathListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // LCF 0 is always counted. An entry listed in two LCFs is counted twice, so C:\Data\ in
          // LCF 0 and in LCF 1 gives 2.
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].IncludedPathListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of included paths in all LCF file objects.
      /// </summary>
      /// <returns>The number of included paths in all LCF file objects</returns>
      public int IncludedPathListCount()
      {
        return (this.IncludedPathListCount(null));
      }


      /// <summary>
      /// Retrieves the number of included paths in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of included paths in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int IncludedPathListCount(uint lcfId)
      {
        return m_LcfList[lcfId].IncludedPathListCount();
      }


      /// <summary>
      /// Retrieves the number of included files in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of included file in all LCF file objects</returns>
      public int IncludedFileListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].IncludedFileListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of included files in all LCF file objects.
      /// </summary>
      /// <returns>The number of included file in all LCF file objects</returns>
      public int IncludedFileListCount()
      {
        return (this.IncludedFileListCount(null));
      }


      /// <summary>
      /// Retrieves the number of included files in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of included file in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int IncludedFileListCount(uint lcfId)
      {
        return m_LcfList[lcfId].IncludedFileListCount();
      }


      /// <summary>
      /// Retrieves the number of included versioned files in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of included file in all LCF file objects</returns>
      public int IncludedVersionedFileListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].IncludedVersionedFileListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of included versioned files in all LCF file objects.
      /// </summary>
      /// <returns>The number of included file in all LCF file objects</returns>
      public int IncludedVersionedFileListCount()
      {
        return (this.IncludedVersionedFileListCount(null));
      }


      /// <summary>
      /// Retrieves the number of included versioned files in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of included file in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int IncludedVersionedFileListCount(uint lcfId)
      {
        return m_LcfList[lcfId].IncludedVersionedFileListCount();
      }


      /// <summary>
      /// Retrieves the number of excluded paths in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of excluded paths in all LCF file objects</returns>
      public int ExcludedPathListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].ExcludedPathListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of excluded paths in all LCF file objects.
      /// </summary>
      /// <returns>The number of excluded paths in all LCF file objects</returns>
      public int ExcludedPathListCount()
      {
        return (this.ExcludedPathListCount(null));
      }


      /// <summary>
      /// Retrieves the number of excluded paths in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of excluded paths in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int ExcludedPathListCount(uint lcfId)
      {
        return m_LcfList[lcfId].ExcludedPathListCount();
      }


      /// <summary>
      /// Retrieves the number of excluded files in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of excluded file in all LCF file objects</returns>
      public int ExcludedFileListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].ExcludedFileListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of excluded files in all LCF file objects.
      /// </summary>
      /// <returns>The number of excluded file in all LCF file objects</returns>
      public int ExcludedFileListCount()
      {
        // This gives the same result as the fileSetList overload with null: every LCF is counted.
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          retval += m_LcfList[de.Key].ExcludedFileListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of excluded files in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of excluded file in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int ExcludedFileListCount(uint lcfId)
      {
        return m_LcfList[lcfId].ExcludedFileListCount();
      }


      /// <summary>
      /// Retrieves the number of included wildcards in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of included wildcards in all LCF file objects</returns>
      public int IncludedWildcardListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].IncludedWildcardListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of included wildcards in all LCF file objects.
      /// </summary>
      /// <returns>The number of included wildcards in all LCF file objects</returns>
      public int IncludedWildcardListCount()
      {
        return (this.IncludedWildcardListCount(null));
      }


      /// <summary>
      /// Retrieves the number of included wildcards in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of included wildcards in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int IncludedWildcardListCount(uint lcfId)
      {
        return m_LcfList[lcfId].IncludedWildcardListCount();
      }


      /// <summary>
      /// Retrieves the number of excluded wildcards in all LCF file objects.
      /// </summary>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>The number of excluded wildcards in all LCF file objects</returns>
      public int ExcludedWildcardListCount(List<ushort> fileSetList)
      {
        int retval = 0;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          retval += m_LcfList[de.Key].ExcludedWildcardListCount();
        }

        return retval;
      }


      /// <summary>
      /// Retrieves the number of excluded wildcards in all LCF file objects.
      /// </summary>
      /// <returns>The number of excluded wildcards in all LCF file objects</returns>
      public int ExcludedWildcardListCount()
      {
        return (this.ExcludedWildcardListCount(null));
      }


      /// <summary>
      /// Retrieves the number of excluded wildcards in the specified LCF file object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <returns>The number of excluded wildcards in the specified LCF file object</returns>
      ///
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public int ExcludedWildcardListCount(uint lcfId)
      {
        return m_LcfList[lcfId].ExcludedWildcardListCount();
      }


      /// <summary>
      /// Includes the specified path in LCF 0, and in every other LCF whose GetPathState call reports
      /// the path as anything other than NotIncluded, NotIncludedLowerLevelFileInclusions, or
      /// NotIncludedLowerLevelPathInclusions.
      /// </summary>
      /// <param name="path">The path to include</param>
      /// <param name="andSubfolders">If true, the path should include the sub-folders (recursively);
      /// false otherwise</param>
      /// <param name="andFiles">If true, the path should include the files; false otherwise</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void IncludePath(string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders, [MarshalAs(UnmanagedType.U1)] bool andFiles)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // This uses the same gate as AddToIncludedPathList.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].IncludePath(path, andSubfolders, andFiles);
          }
        }
      }

      /// <summary>
      /// Includes the specified path in the included path list of LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to include</param>
      /// <param name="andSubfolders">If true, the path should include the sub-folders (recursively);
      /// false otherwise</param>
      /// <param name="andFiles">If true, the path should include the files; false otherwise</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void IncludePath(uint lcfId, string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders, [MarshalAs(UnmanagedType.U1)] bool andFiles)
      {
        m_LcfList[lcfId].IncludePath(path, andSubfolders, andFiles);
      }


      /// <summary>
      /// Excludes the specified path in LCF 0, and in every other LCF whose GetPathState call reports
      /// the path as anything other than NotIncluded, NotIncludedLowerLevelFileInclusions, or
      /// NotIncludedLowerLevelPathInclusions.
      /// </summary>
      /// <param name="path">The path to exclude</param>
      /// <param name="andSubfolders">If true, the path should exclude the sub-folders (recursively);
      /// false otherwise</param>
      /// <param name="andFiles">If true, the path should exclude the files; false otherwise</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public void ExcludePath(string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders, [MarshalAs(UnmanagedType.U1)] bool andFiles)
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          // A file set is given the exclusion only if it already includes or excludes the path, or
          // if it is LCF 0.
          if ( (state != LocalCtrlFile.PathState.NotIncluded &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions &&
                state != LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions) ||
               (de.Key == 0))
          {
            m_LcfList[de.Key].ExcludePath(path, andSubfolders, andFiles);
          }
        }
      }


      /// <summary>
      /// Excludes the specified path within the specified LCF object.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to exclude</param>
      /// <param name="andSubfolders">If true, the path should exclude the sub-folders (recursively);
      /// false otherwise</param>
      /// <param name="andFiles">If true, the path should exclude the files; false otherwise</param>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public void ExcludePath(uint lcfId, string path, [MarshalAs(UnmanagedType.U1)] bool andSubfolders, [MarshalAs(UnmanagedType.U1)] bool andFiles)
      {
        m_LcfList[lcfId].ExcludePath(path, andSubfolders, andFiles);
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a path, combined over the LCF's.
      /// </summary>
      /// <param name="path">The path to check</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>LCF 0's state if LCF 0 includes or excludes the path; otherwise an inclusion
      /// state if any examined LCF includes the path, else an exclusion state if any examined LCF
      /// excludes it, else a not-included state (Undefined if no LCF reported one).
      /// </returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public LocalCtrlFile.PathState GetPathState(string path, List<ushort> fileSetList)
      {
        int numIncluded = 0;
        int numExcluded = 0;

        LocalCtrlFile.PathState fullyIncluded = LocalCtrlFile.PathState.Undefined;
        LocalCtrlFile.PathState fullyExcluded = LocalCtrlFile.PathState.Undefined;
        LocalCtrlFile.PathState notIncluded = LocalCtrlFile.PathState.Undefined;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.PathState state = m_LcfList[de.Key].GetPathState(path);

          switch (state)
          {
            case LocalCtrlFile.PathState.NotIncluded:
            case LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions:
            case LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions:
              break;

            // An inclusion or exclusion in LCF 0 takes precedence over every other LCF.
            default:
              if (de.Key == 0)
                return state;
              break;
          }

          // The file set filter comes after the LCF 0 check, so LCF 0 is examined even when
          // fileSetList leaves out 0. A null list examines every LCF, and an empty list leaves
          // only LCF 0. Keys are narrowed to ushort before the Contains test, so a key of 65537
          // would match file set 1.
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          switch (state)
          {
            case LocalCtrlFile.PathState.ExcludedLowerLevelPathInclusions:
            case LocalCtrlFile.PathState.ExcludedLowerLevelFileInclusions:
            case LocalCtrlFile.PathState.FullyExcluded:
              numExcluded++;
              // Among the exclusion states, a partial state (one with lower-level inclusions)
              // replaces whatever is held, while FullyExcluded is taken only if nothing is held
              // yet. For example, LCF 1 FullyExcluded followed by LCF 2
              // ExcludedLowerLevelFileInclusions gives ExcludedLowerLevelFileInclusions, and the
              // reverse order gives the same result. Between two partial states, the
              // higher-numbered LCF wins.
              if (fullyExcluded == LocalCtrlFile.PathState.Undefined || state != LocalCtrlFile.PathState.FullyExcluded)
                fullyExcluded = state;
              break;

            case LocalCtrlFile.PathState.IncludedLowerLevelPathExclusions:
            case LocalCtrlFile.PathState.IncludedLowerLevelFileExclusions:
            case LocalCtrlFile.PathState.FullyIncluded:
              numIncluded++;
              // The same preference applies to inclusions. A partial state such as
              // IncludedLowerLevelPathExclusions beats FullyIncluded whatever the order of the
              // LCFs, so the result still reports that something below the path is excluded.
              if (fullyIncluded == LocalCtrlFile.PathState.Undefined || state != LocalCtrlFile.PathState.FullyIncluded)
                fullyIncluded = state;
              break;

            case LocalCtrlFile.PathState.NotIncluded:
            case LocalCtrlFile.PathState.NotIncludedLowerLevelFileInclusions:
            case LocalCtrlFile.PathState.NotIncludedLowerLevelPathInclusions:
              // NotIncluded yields to the NotIncludedLowerLevel states in the same way, so the
              // caller still learns that something deeper is included somewhere.
              if (notIncluded == LocalCtrlFile.PathState.Undefined || state != LocalCtrlFile.PathState.NotIncluded)
                notIncluded = state;
              break;
          }
        }

        // Any inclusion beats every exclusion. LCF 1 FullyExcluded plus LCF 2 FullyIncluded gives
        // FullyIncluded. If no LCF was examined at all (no LCF 0 and every other LCF filtered
        // out), notIncluded is still Undefined and that is what is returned.
        if (numIncluded == 0 && numExcluded == 0)
          return notIncluded;

        else if (numIncluded > 0)
          return fullyIncluded;

        return fullyExcluded;
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a path, combined over all LCF's.
      /// </summary>
      /// <param name="path">The path to check</param>
      /// <returns>The combined path state; see GetPathState(string, List) for details.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public LocalCtrlFile.PathState GetPathState(string path)
      {
        return this.GetPathState(path, null);
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a path within the specified LCF only.  This
      /// is provided to allow you make queries on particular LCF's for diagnostic/statistical purposes.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to check</param>
      /// <returns>The path state reported by the specified LCF.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public LocalCtrlFile.PathState GetPathState(uint lcfId, string path)
      {
        return m_LcfList[lcfId].GetPathState(path);
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a file name.  Note that this determination is only
      /// made on the explicit information gleamed from local control files, and not on the following command
      /// line interface options: dltMRU, dltUntouched, forceFullBackup, onlyRecentlyModified, and
      /// applySmallFileStrategy.  Those items are handled in CommandLineInterface.
      /// </summary>
      /// <param name="pathAndFilename">The filename with path to find</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>LCF 0's state if it is anything other than NotIncluded.
      /// 
      /// Otherwise the inclusion state (IncludedByPath, ExplicitlyIncluded or ExplicitlyIncludedByVersion)
      /// of the last examined LCF that includes the file, if any.
      /// 
      /// Otherwise the exclusion state (ExcludedByPath or ExplicitlyExcluded) of the last examined LCF
      /// that excludes the file, if any.
      /// 
      /// Otherwise NotIncluded.
      /// </returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public LocalCtrlFile.FileState GetFileState(string pathAndFilename, List<ushort> fileSetList)
      {
        int numIncluded = 0;
        int numExcluded = 0;

        LocalCtrlFile.FileState fileState = LocalCtrlFile.FileState.Undefined;
        LocalCtrlFile.FileState explicitState = LocalCtrlFile.FileState.Undefined;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile.FileState state = m_LcfList[de.Key].GetFileState(pathAndFilename);

          // If it's included or excluded in LCF 0, it takes precedence
          // over any other LCF file specification.
          if ( (state != LocalCtrlFile.FileState.NotIncluded) && (de.Key == 0) )
            return state;

          // As in GetPathState, LCF 0 is checked before this filter, so it always takes part
          // whatever fileSetList holds.
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          switch (state)
          {
            case LocalCtrlFile.FileState.IncludedByPath:
            case LocalCtrlFile.FileState.ExplicitlyIncluded:
            case LocalCtrlFile.FileState.ExplicitlyIncludedByVersion:
              numIncluded++;
              // Each inclusion overwrites the previous one. With several including LCFs, the
              // highest-numbered examined LCF decides which kind of inclusion is reported, e.g.
              // ExplicitlyIncluded in LCF 1 and IncludedByPath in LCF 2 gives IncludedByPath.
              explicitState = state;
              break;

            case LocalCtrlFile.FileState.ExcludedByPath:
            case LocalCtrlFile.FileState.ExplicitlyExcluded:
              numExcluded++;
              // Exclusions overwrite in the same way, so the highest-numbered excluding LCF
              // decides between ExcludedByPath and ExplicitlyExcluded.
              fileState = state;
              break;
          }
        }

        // Inclusion wins regardless of order. ExplicitlyExcluded in LCF 1 and IncludedByPath in
        // LCF 2 gives IncludedByPath, because the exclusion is only returned when nothing included
        // the file.
        if (numIncluded == 0 && numExcluded == 0)
          return LocalCtrlFile.FileState.NotIncluded;

        else if (numIncluded > 0)
          return explicitState;

        return fileState;
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a file name.  Note that this determination is only
      /// made on the explicit information gleamed from local control files, and not on the following command
      /// line interface options: dltMRU, dltUntouched, forceFullBackup, onlyRecentlyModified, and
      /// applySmallFileStrategy.  Those items are handled in CommandLineInterface.
      /// </summary>
      /// <param name="pathAndFilename">The filename with path to find</param>
      /// <returns>The combined file state; see GetFileState(string, List) for details.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public LocalCtrlFile.FileState GetFileState(string pathAndFilename)
      {
        return (this.GetFileState(pathAndFilename, null));
      }


      /// <summary>
      /// Returns inclusion/exclusion information about a file name within the specified LCF only.  This
      /// is provided to allow you make queries on particular LCF's for diagnostic/statistical purposes.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="pathAndFilename">The filename with path to find</param>
      /// <returns>The file state reported by the specified LCF.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public LocalCtrlFile.FileState GetFileState(uint lcfId, string pathAndFilename)
      {
        return m_LcfList[lcfId].GetFileState(pathAndFilename);
      }


      /// <summary>
      /// Loads the version 1 contents of an LCF group file into this object.  Routine
      /// checks for validity and range conditions so exceptions are not thrown.
      /// </summary>
      /// <param name="xmlTextReader">The opened LCF file for reading</param>
      /// <returns>True if the file was successfully loaded; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool LoadV1(XmlTextReader xmlTextReader)
      {
        // Reading starts wherever the reader stands. Load leaves it just past lcfgroupversion, so
        // only the header and LCF entries after that element are seen.
        LocalCtrlFile testLcf;

        try
        {
          while (xmlTextReader.Read())
          {
            if (xmlTextReader.NodeType == XmlNodeType.Element)
            {
              if (xmlTextReader.LocalName.Equals("Drive"))
              {
                String driveString = xmlTextReader.ReadString();

                // An empty Drive element leaves m_Drive unchanged. Otherwise only the first
                // character is kept, unchecked, so "d:" gives 'd'. The letter check in SetDrive
                // does not apply on this path.
                if (driveString.Length > 0)
                  m_Drive = driveString[0];
              }
              if (xmlTextReader.LocalName.Equals("VolumeLabel"))
              {
                m_VolumeLabel = xmlTextReader.ReadString();
              }
              if (xmlTextReader.LocalName.Equals("VolumeSerialNumber"))
              {
                m_VolumeSerialNumber = xmlTextReader.ReadString();
              }
              if (xmlTextReader.LocalName.Equals("RestoreTime"))
              {
                // Each header number is parsed as UInt64 and then cast to long. Non-numeric text
                // gives FormatException and a false return. Text with a minus sign or beyond the
                // UInt64 range raises OverflowException, which none of the catch blocks here
                // handle. Values above long.MaxValue become negative after the cast.
                m_RestoreTime = (long)(UInt64.Parse(xmlTextReader.ReadString(), CultureInfo.InvariantCulture));
              }
              if (xmlTextReader.LocalName.Equals("EarliestTime"))
              {
                m_EarliestTime = (long)(UInt64.Parse(xmlTextReader.ReadString(), CultureInfo.InvariantCulture));
              }
              if (xmlTextReader.LocalName.Equals("MaxOriginalFileSize"))
              {
                m_MaxOriginalFileSize = (long)(UInt64.Parse(xmlTextReader.ReadString(),CultureInfo.InvariantCulture));
              }
              if (xmlTextReader.LocalName.Equals("sizetobackup"))
              {
                m_SizeToBackup = (long)(UInt64.Parse(xmlTextReader.ReadString(), CultureInfo.InvariantCulture));
              }
              if (xmlTextReader.LocalName.Equals("size"))
              {
                m_Size = (long)(UInt64.Parse(xmlTextReader.ReadString(), CultureInfo.InvariantCulture));
                // The header scan stops at "size", so Save must keep it as the last header
                // element; whatever follows is handed to LocalCtrlFile.Load. Before that point the
                // header elements are matched by name in any order.
                break;
              }
            }
          }

          while (true)
          {
            // The key used below is read from LcfId after Load, not taken from the 0 passed here.
            // A false return from Load ends the list.
            testLcf = new LocalCtrlFile(0);

            bool retVal = testLcf.Load(xmlTextReader);
            if (retVal == false)
              break;

            // SortedList.Add throws ArgumentException when two LCF entries in one file share an
            // id. That exception is not among the types caught here and reaches the caller.
            m_LcfList.Add(testLcf.LcfId, testLcf);
          }
        }
        catch (IOException)
        {
          return false;
        }
        catch (XmlException)
        {
          return false;
        }
        catch (FormatException)
        {
          return false;
        }

        return true;
      }


      /// <summary>
      /// Loads an LCF group from an XML stream into this object.  Routine checks for validity
      /// and range conditions so exceptions are not thrown.
      /// </summary>
      /// <param name="xmlStream">The stream to process</param>
      /// <returns>True if the file was successfully loaded; false otherwise.</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool Load(XmlTextReader xmlStream)
      {
        bool retval = false;
        try
        {
          // Remove hanging references, if any.
          Clear();
          // Clear() first empties the rule lists inside every existing LCF, so a LocalCtrlFile or
          // LcfList reference held elsewhere sees empty rules too; only then is the list itself
          // emptied. This happens before the version is checked, so a failed load leaves the group
          // with no LCFs at all, not even LCF 0.
          m_LcfList.Clear();

          uint version = 0;
          // Everything before "lcfgroupversion" is skipped. Save writes that element as the first
          // child of LocalControlFile.
          while (xmlStream.Read())
          {
            if (xmlStream.NodeType == XmlNodeType.Element)
            {
              if (xmlStream.LocalName.Equals("lcfgroupversion"))
              {
                version = uint.Parse(xmlStream.ReadString(), CultureInfo.InvariantCulture);
                break;
              }
            }
          }


          // Only version 1 is understood. A missing element leaves the version at 0, and any other
          // number also returns false with the group already emptied.
          if (version == 1)
          {
            retval = LoadV1(xmlStream);
          }
        }
        catch (IOException)
        {
          return false;
        }
        catch (XmlException)
        {
          return false;
        }
        catch (FormatException)
        {
          return false;
        }

        return retval;
      }


      /// <summary>
      /// Loads an LCF group file from disk into this object.  Routine checks for validity and
      /// range conditions so exceptions are not thrown.
      /// </summary>
      /// <param name="pathAndFilename">The path and filename of the LCF XML file to load.</param>
      /// <returns>True if the file was successfully loaded; false otherwise.</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool Load(string pathAndFilename)
      {
        bool retval = false;
        StreamReader textReader = null;
        XmlTextReader xmlReader = null;

        try
        {
          // Standardize the path
          pathAndFilename = PathUtils.ProcessPath(pathAndFilename, true);

          // A missing file returns false rather than throwing.
          if (File.Exists(pathAndFilename) == true)
          {
            textReader = new StreamReader(pathAndFilename);
            xmlReader = new XmlTextReader(textReader);
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            xmlReader.XmlResolver = null;
            retval = Load(xmlReader);

            xmlReader.Close();
            textReader.Close();
          }
          else
            retval = false;
        }
        catch (IOException)
        {
          return false;
        }
        catch (XmlException)
        {
          return false;
        }
        catch (FormatException)
        {
          return false;
        }
        finally
        {
          if (xmlReader != null) xmlReader.Close();
          if (textReader != null) textReader.Close();
        }

        return retval;
      }


      /// <summary>
      /// Creates a new LCF group and loads a specified .bdg file.  This method was created for
      /// the benefit of the LCF Editor, but it may prove useful for others as well.
      /// </summary>
      /// <param name="pathAndFilename">The path and filename of the .bdg file to load.  The
      /// path will be standardized within this method.</param>
      /// <returns>An LcfGroup object reference</returns>
      public static LcfGroup CreateAndLoad(string pathAndFilename)
      {
        // This throws as the path constructor does: LcfInvalidPathException for a missing folder
        // and ArgumentException for an unreadable file. A file that does not exist gives a new
        // group holding only LCF 0.
        LcfGroup group = new LcfGroup(pathAndFilename);
        return group;
      }


      /// <summary>
      /// Saves the LCF file currently in memory (as a LcfGroup object) to a specified
      /// (file already open) text stream.  The stream should not be closed by the caller.
      ///
      /// Note that the m_Persisted flag isn't updated.  You have to do this on your own.
      /// 
      /// If Save(stream) is used, then probably you don't care about the persisted status or the
      /// path and filename of the LCF group, so the download GUI would be an example case
      /// in which using this call is appropriate.
      /// </summary>
      /// <param name="writer">The XML stream to use for writing (note that it will
      /// not be opened by this method, nor will it be closed, allowing the final
      /// LCF output file to contain multiple LCF documents in it).</param>
      /// <returns>True if the file was saved; false otherwise.</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool Save(XmlTextWriter writer)
      {
        bool retVal = true;
        try
        {
          // The writer is neither opened nor closed here, and m_Persisted and the stored path are
          // not changed.
          writer.WriteStartElement("LocalControlFile");
          // This must stay the first element written, because Load scans for it and hands
          // everything after it to LoadV1.
          writer.WriteStartElement("lcfgroupversion");
          // "1" is the only version Load accepts; changing it makes saved files unreadable by
          // Load.
          writer.WriteString("1");
          writer.WriteEndElement();


          writer.WriteStartElement("Drive");
          writer.WriteString(m_Drive.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();
          writer.WriteStartElement("VolumeLabel");
          writer.WriteString(m_VolumeLabel);
          writer.WriteEndElement();
          writer.WriteStartElement("VolumeSerialNumber");
          writer.WriteString(m_VolumeSerialNumber);
          writer.WriteEndElement();
          writer.WriteStartElement("RestoreTime");
          writer.WriteString(m_RestoreTime.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();
          writer.WriteStartElement("EarliestTime");
          writer.WriteString(m_EarliestTime.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();
          writer.WriteStartElement("MaxOriginalFileSize");
          writer.WriteString(m_MaxOriginalFileSize.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();
          writer.WriteStartElement("sizetobackup");
          writer.WriteString(m_SizeToBackup.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();
          // This must remain the last header element, because LoadV1 stops its header scan here
          // and treats what follows as LCF entries.
          writer.WriteStartElement("size");
          writer.WriteString(m_Size.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();

          foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
          {
            writer.WriteStartElement("lcf");
            // The id is written as text inside the lcf element, ahead of the LCF's own content,
            // which gives the element mixed content.
            writer.WriteString(de.Key.ToString(CultureInfo.InvariantCulture));
            // A failed LCF save is recorded in the result, but the remaining LCFs are still
            // written.
            if (m_LcfList[de.Key].Save(writer) == false)
              retVal = false;
            writer.WriteEndElement();
          }

          // End LocalControlFile
          writer.WriteEndElement();
        }
        catch (IOException)
        {
          return false;
        }
        catch (XmlException)
        {
          return false;
        }
        catch (FormatException)
        {
          return false;
        }

        return retVal;
      }


      /// <summary>
      /// Saves an LCF group file to disk using the path passed in when the file was loaded or
      /// last saved.
      /// </summary>
      /// <returns>True if the file was saved; false otherwise.</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool Save()
      {
        // There isn't a file associated with this group object
        if (m_Persisted == false)
        {
          // When no path is known, this throws rather than returning false.
          throw new LcfNoFileSpecifiedException("LocalCtrlFile::Save: No file to save to");
        }

        return Save(m_PathAndFilename);
      }


      /// <summary>
      /// Saves the LCF file currently in memory (as a LcfGroup object) to a specified
      /// file.  File is created if it does not exist, overwritten if it exists.  File
      /// is created with UTF-8 encoding.  The path property is set and the object is
      /// flagged as persisted before the file is written.
      /// </summary>
      /// <param name="pathAndFilename">Path and file name where LCF file is to be saved.
      /// This path should not (and must not) contain & and @ strings (as defined in the 
      /// descriptions of XML special characters) as well as ^ and : strings.</param>
      /// <returns>True if the file was saved; false otherwise.</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool Save(string pathAndFilename)
      {
        bool retVal = true;

        // Standardize the path
        pathAndFilename = PathUtils.ProcessPath(pathAndFilename, true);

        //
        // Catch obvious errors.
        //
        string filePath = PathUtils.GetFolderName(pathAndFilename);
        m_PathAndFilename = pathAndFilename;
        m_Persisted = true;
        if (Directory.Exists(filePath) == false)
        {
          throw new LcfInvalidPathException("Save: path does not exist");
        }

        // Write out contents of file using UTF8 encoding.
        try
        {
          // XmlTextWriter with a file name creates the file or truncates an existing one. The
          // using block closes it even when one of the exceptions below is caught.
          using (XmlTextWriter writer = new XmlTextWriter(pathAndFilename, System.Text.Encoding.UTF8))
          {

            // Specify writing options for LCF file format.
            writer.Formatting = Formatting.Indented;

            // Write the XML document's header
            writer.WriteStartDocument();

            // Update the Local Control Files stream.
            retVal = Save(writer);

            // Write the XML document's ending footer.
            writer.WriteEndDocument();

            writer.Flush();
          }
        }
        catch (IOException)
        {
          return false;
        }
        catch (XmlException)
        {
          return false;
        }
        catch (FormatException)
        {
          return false;
        }

        return retVal;
      }


      /// <summary>
      /// Retrieves the common folder of the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="defaultDrive">The drive whose root folder is used if the LCF does not exist</param>
      /// <returns>The common folder string, which may be just the root folder</returns>
      public string GetCommonFolder(uint lcfId, [MarshalAs(UnmanagedType.U2)] char defaultDrive)
      {
        // For example, defaultDrive 'D' gives "D:\". An unknown id returns this root instead of
        // throwing.
        string retVal = ElvaTor.PathUtils.GetDriveRoot(defaultDrive);

        LocalCtrlFile lcf = GetLcf(lcfId);

        if (lcf == null)
          return retVal;

        return (lcf.GetCommonFolder(defaultDrive));
      }


      /// <summary>
      /// Retrieves the common folder of all of the LCF files in this group by combining the
      /// common folder of each LCF.
      /// </summary>
      /// <param name="defaultDrive">If no common folder is found, the root folder of this
      /// drive is used as the default.
      /// </param>
      /// <returns>The common folder string, which may be just the root folder</returns>
      public string GetCommonFolder([MarshalAs(UnmanagedType.U2)] char defaultDrive)
      {
        // Initially clear out the string
        string retVal = "";

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          string cf = m_LcfList[de.Key].GetCommonFolder(defaultDrive);

          // The first non-empty folder seeds the result. Whenever the running result is empty, the
          // next LCF's folder becomes the seed again instead of being combined.
          if (string.IsNullOrEmpty(retVal))
            retVal = cf;
          else
          {
            retVal = LocalCtrlFile.GetCommonFolder(retVal, cf);
          }
        }

        // If the system returns an empty string, prefix the retVal with the 
        // default drive and set it to the root folder as this indicates there
        // are no includes.
        //
        if (string.IsNullOrEmpty(retVal))
          retVal = ElvaTor.PathUtils.GetDriveRoot(defaultDrive);

        // With no LCFs, the root of defaultDrive is returned.
        return retVal;
      }


      /// <summary>
      /// Returns the requested LocalCtrlFile object for each file set or null
      /// if the requested LCF doesn't exist.
      /// </summary>
      /// <param name="lcfId">The LCF ID to search for</param>
      /// <returns>The desired LocalCtrlFile object or null if not found</returns>
      public LocalCtrlFile GetLcf(uint lcfId)
      {
        // Returns null for an unknown id, where the indexer-based methods throw
        // KeyNotFoundException.
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          if (de.Key == lcfId)
          {
            return m_LcfList[de.Key];
          }
        }

        return null;
      }


      /// <summary>
      /// Retrieves a reference to the SortedList of LocalCtrlFile objects.  The list is not a copy;
      /// changes to it affect this group.
      /// </summary>
      public SortedList<uint, LocalCtrlFile> LcfList
      {
        get { return m_LcfList; }
      }


      /// <summary>
      /// Retrieves the number of LCF's in the SortedList.
      /// </summary>
      public uint LcfCount
      {
        get { return (uint)m_LcfList.Count; }
      }


      /// <summary>
      /// Determines if this LCF group specifies any items to be backed up.  A LCF object
      /// with none of the following fields set in any LCFs will be returned as "empty":  included paths,
      /// included files, and included wildcards if there are no containing folders specified.
      /// </summary>
      /// <returns>True if this LCF group is empty, false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsEmpty()
      {
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile lcf = m_LcfList[de.Key];

          // Each entry is judged by the combined group state, not by the LCF that holds it. An
          // included path that LCF 0 excludes therefore does not make the group non-empty.
          for (int i = 0; i < lcf.IncludedPaths.Count; i++)
          {
            LocalCtrlFile.PathState state = this.GetPathState(lcf.IncludedPaths[i]);
            switch (state)
            {
              case LocalCtrlFile.PathState.IncludedLowerLevelPathExclusions:
              case LocalCtrlFile.PathState.IncludedLowerLevelFileExclusions:
              case LocalCtrlFile.PathState.FullyIncluded:
                return false;
              default:
                break;
            }
          }

          for (int i = 0; i < lcf.IncludedFiles.Count; i++)
          {
            LocalCtrlFile.FileState state = this.GetFileState(lcf.IncludedFiles[i]);
            switch (state)
            {
              case LocalCtrlFile.FileState.IncludedByPath:
              case LocalCtrlFile.FileState.ExplicitlyIncluded:
              case LocalCtrlFile.FileState.ExplicitlyIncludedByVersion:
                return false;
              default:
                break;
            }
          }

          // Versioned entries are judged by their file name through the combined file state; the
          // version plays no part.
          for (int i = 0; i < lcf.IncludedVersionedFiles.Count; i++)
          {
            LocalCtrlFile.FileState state = this.GetFileState(lcf.IncludedVersionedFiles[i].Filename);
            switch (state)
            {
              case LocalCtrlFile.FileState.IncludedByPath:
              case LocalCtrlFile.FileState.ExplicitlyIncluded:
              case LocalCtrlFile.FileState.ExplicitlyIncludedByVersion:
                return false;
              default:
                break;
            }
          }

          for (int i = 0; i < lcf.IncludedWildcards.Count; i++)
          {
            // A wildcard entry counts only through its folder's path state. The patterns
            // themselves are not evaluated here.
            LocalCtrlFile.PathState state = this.GetPathState(lcf.IncludedWildcards[i].Folder);
            switch (state)
            {
              case LocalCtrlFile.PathState.IncludedLowerLevelPathExclusions:
              case LocalCtrlFile.PathState.IncludedLowerLevelFileExclusions:
              case LocalCtrlFile.PathState.FullyIncluded:
                return false;
              default:
                break;
            }
          }
        }

        // A group with no LCFs, or with only exclusions, is reported as empty.
        return true;
      }


      /// <summary>
      /// Determines whether a LCF ID exists within this group.
      /// </summary>
      /// <param name="lcfId">The LCF ID to check</param>
      /// <returns>True if the passed in LCF ID is found in this LCF File Group, false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsLcfPresent(uint lcfId)
      {
        return m_LcfList.ContainsKey(lcfId);
      }


      /// <summary>
      /// Determines if one LCF group is equal to another.  IsEqual returns true if all data is
      /// the same except for the persisted status, LCF group file name, sizes, and RestoreTime.  If
      /// checkGroupFields is false, then we won't check the Drive, volume label, and serial number 
      /// fields.
      /// </summary>
      /// <param name="groupToCompare">The group to compare this LCF group to</param>
      /// <param name="checkGroupFields">If false, Drive, volume name, and serial number won't
      /// be checked as part of the result</param>
      /// <returns> true if this LCF group is equivalent to the specified group, false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool IsEquivalent(LcfGroup groupToCompare, [MarshalAs(UnmanagedType.U1)] bool checkGroupFields)
      {
        // groupToCompare must not be null, because its fields are read directly.
        if (checkGroupFields)
        {
          char drive = groupToCompare.m_Drive;
          if (this.m_Drive != drive)
            return false;

          string volumeLabel = groupToCompare.m_VolumeLabel;
          // string.Compare is case-sensitive and culture-aware, and two null values compare as
          // equal.
          if (string.Compare(this.m_VolumeLabel, volumeLabel) != 0)
            return false;

          string serialNumber = groupToCompare.m_VolumeSerialNumber;
          if (string.Compare(this.m_VolumeSerialNumber, serialNumber) != 0)
            return false;
        }

        // EarliestTime and MaxOriginalFileSize take part in the comparison; RestoreTime, the
        // sizes, the path and the persisted flag do not.
        long earliestTime = groupToCompare.m_EarliestTime;
        if (m_EarliestTime != earliestTime)
          return false;

        long maxOFS = groupToCompare.m_MaxOriginalFileSize;
        if (m_MaxOriginalFileSize != maxOFS)
          return false;

        // Equal counts plus a match for each of this group's ids means both groups hold the same
        // set of ids.
        if (m_LcfList.Count != groupToCompare.m_LcfList.Count)
          return false;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          LocalCtrlFile lcf1 = m_LcfList[de.Key];
          LocalCtrlFile lcf2 = groupToCompare.GetLcf(de.Key);
          if (lcf2 == null)
            return false;

          if (!lcf1.IsEquivalent(lcf2))
            return false;
        }

        return true;
      }


      /// <summary>
      /// Determines the folder state of the specified path, combined over the LCF's.  If LCF 0
      /// includes or excludes the path, LCF 0's data is returned.
      /// </summary>
      /// <param name="path">The path to check for inclusion/exclusion status (note that wildcard
      /// regular expressions might have an effect on the result)</param>
      /// <param name="fileSetList">The list of fileset numbers to examine, or null if all should be examined</param>
      /// <returns>Path data for the specified path.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public PathData GetPathData(string path, List<ushort> fileSetList)
      {
        PathData folderData;
        // This accumulates the result. Each Has flag ends up as the OR over LCF 0 and the examined
        // file sets, and IsIncluded/IsExcluded are set after the loop from the counts.
        PathData lcfFolderData = new PathData();

        int numIncluded = 0;
        int numExcluded = 0;

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          folderData = m_LcfList[de.Key].GetPathData(path);

          // An inclusion or exclusion in LCF 0 takes precedence over every other LCF.
          if (de.Key == 0 && (folderData.IsIncluded || folderData.IsExcluded))
            return folderData;

          // The filter follows the LCF 0 return, so LCF 0 always contributes. When LCF 0 neither
          // includes nor excludes the folder, its Has flags are still merged below.
          if (de.Key != 0 && fileSetList != null && !fileSetList.Contains((ushort)de.Key))
            continue;

          if (folderData.IsExcluded)
          {
            numExcluded++;
          }

          if (folderData.IsIncluded)
          {
            numIncluded++;
          }

          // Handle inclusions/exclusions for the folder descendants
          if (folderData.HasIncludedSubfolders)
          {
            lcfFolderData.HasIncludedSubfolders = true;
          }
          if (folderData.HasExcludedSubfolders)
          {
            lcfFolderData.HasExcludedSubfolders = true;
          }

          // Handle inclusions/exclusions for the folder files
          if (folderData.HasIncludedFiles)
          {
            lcfFolderData.HasIncludedFiles = true;
          }
          if (folderData.HasExcludedFiles)
          {
            lcfFolderData.HasExcludedFiles = true;
          }

          // Handle inclusions/exclusions for the folder wildcards
          if (folderData.HasIncludedWildcards)
          {
            lcfFolderData.HasIncludedWildcards = true;
          }
          if (folderData.HasExcludedWildcards)
          {
            lcfFolderData.HasExcludedWildcards = true;
          }

          // Handle inclusions/exclusions for files in this folder
          if (folderData.HasIncludedFilesInThisFolder)
            lcfFolderData.HasIncludedFilesInThisFolder = true;
          if (folderData.HasExcludedFilesInThisFolder)
            lcfFolderData.HasExcludedFilesInThisFolder = true;
        }

        // Only exclusions were found.
        if (numIncluded == 0 && numExcluded > 0)
        {
          lcfFolderData.IsIncluded = false;
          lcfFolderData.IsExcluded = true;
        }

        // Any inclusion wins over exclusions from other LCF's.
        else if (numIncluded > 0)
        {
          // For example, LCF 1 excludes the folder and LCF 2 includes it: the result is IsIncluded
          // true and IsExcluded false.
          lcfFolderData.IsIncluded = true;
          lcfFolderData.IsExcluded = false;
        }

        // Neither inclusions nor exclusions were found.
        else
        {
          lcfFolderData.IsIncluded = false;
          lcfFolderData.IsExcluded = false;
        }

        return lcfFolderData;
      }


      /// <summary>
      /// Determines the folder state of the specified path, combined over all LCF's.
      /// </summary>
      /// <param name="path">The path to check for inclusion/exclusion status (note that wildcard
      /// regular expressions might have an effect on the result)</param>
      /// <returns>Path data for the specified path.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      public PathData GetPathData(string path)
      {
        return (this.GetPathData(path, null));
      }


      /// <summary>
      /// Determines the folder state of the specified path within the specified LCF.
      /// </summary>
      /// <param name="lcfId">The LCF ID number of the LCF object to operate on</param>
      /// <param name="path">The path to check for inclusion/exclusion status (note that wildcard
      /// regular expressions might have an effect on the result)</param>
      /// <returns>Path data for the specified path.</returns>
      ///
      /// <exception cref="LcfInvalidPathException">thrown if the path is not specified in
      /// a valid manner</exception>
      /// <exception cref="KeyNotFoundException">thrown if the specified LCF ID does not exist</exception>
      public PathData GetPathData(uint lcfId, string path)
      {
        return m_LcfList[lcfId].GetPathData(path);
      }


      /// <summary>
      /// Returns a list of LCF numbers corresponding to the specified file name.
      /// </summary>
      /// <param name="pathAndFilename">The name of the file to search for</param>
      /// <returns>A list of LCF numbers for LCF's that the file resides in</returns>
      public List<ushort> GetFileSetList(string pathAndFilename)
      {
        // Validate the path
        PathUtils.ProcessPath(pathAndFilename, true);

        // The standardized path from ProcessPath is discarded; the lookups below use the argument
        // as passed, and the call serves only to raise its exception for a bad path.
        List<ushort> list = new List<ushort>();

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // Don't include file set 0 in this manner
          if (de.Key == 0)
            continue;

          // If the file is included in this LCF, add the LCF number to the list
          LocalCtrlFile.FileState state = m_LcfList[de.Key].GetFileState(pathAndFilename);
          // Exclusion states and NotIncluded leave the file set out of the list.
          switch (state)
          {
            case LocalCtrlFile.FileState.IncludedByPath:
            case LocalCtrlFile.FileState.ExplicitlyIncluded:
            case LocalCtrlFile.FileState.ExplicitlyIncludedByVersion:
              // Ids above 65535 wrap when cast; 65537 is reported as 1.
              list.Add((ushort)de.Key);
              break;

            default:
              break;
          }
        }

        return list;
      }


      /// <summary>
      /// Returns a list of LCF numbers corresponding to the specified folder path.  A folder
      /// is put into the list if it contains included files or if the folder is included directly.
      /// </summary>
      /// <param name="path">The path of the folder to search for</param>
      /// <returns>A list of LCF numbers for LCF's that include the specified folder</returns>
      public List<ushort> GetFolderFileSetList(string path)
      {
        // Validate the path
        PathUtils.ProcessPath(path, false);

        List<ushort> list = new List<ushort>();

        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // Don't include file set 0 in this manner
          if (de.Key == 0)
            continue;

          // If the folder is included in this LCF, add the LCF number to the list
          PathData pathData = m_LcfList[de.Key].GetPathData(path);
          // Only a direct inclusion, included subfolders or included files put the file set in the
          // list. The wildcard flags and the this-folder file flags are not consulted.
          if (pathData.IsIncluded || pathData.HasIncludedSubfolders || pathData.HasIncludedFiles)
          {
            list.Add((ushort)de.Key);
          }
        }

        return list;
      }


      /// <summary>
      /// Changes the drive of all of the LCF entries within this LCF file group.  Don't
      /// forget to set the other values if you really mean to change the target drive.
      /// </summary>
      ///<param name="drive">The character representing the new drive for this lcf</param>
      public void SetDrive([MarshalAs(UnmanagedType.U2)] char drive)
      {
        // We should only allow DOS drive letters, or the separator that roots paths without one ('/')
        if ((drive >= (ushort)'A' && drive <= (ushort)'Z') || (drive >= (ushort)'a' && drive <= (ushort)'z') ||
            drive == Path.DirectorySeparatorChar)
        {
          // The letter is stored upper-case, so 'd' becomes 'D'. Only ASCII letters and the
          // separator pass; anything else, '\0' included, throws ArgumentException and changes nothing.
          m_Drive = char.ToUpperInvariant(drive);
          foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
          {
            m_LcfList[de.Key].SetDrive(drive);
          }
        }
        else
          throw new ArgumentException("Invalid drive letter");
      }


      /// <summary>
      /// Updates the specified size fields for each LCF file (and the total group) if the
      /// specified file name is included.  The size passed in is added to the specified
      /// size to be updated in the LCF file.
      /// </summary>
      /// <param name="pathAndFilename">The filename and path of the file to update LCF 
      /// file objects for</param>
      /// <param name="sizeInBytes">The file size to add to the size fields</param>
      /// <param name="updateSizeToBackup">If true, sizeToBackup will be modified</param>
      /// <param name="updateSize">If true, size will be modified</param>
      public void UpdateLcfSizesIfFileIncluded(string pathAndFilename, long sizeInBytes,
        [MarshalAs(UnmanagedType.U1)] bool updateSizeToBackup, [MarshalAs(UnmanagedType.U1)] bool updateSize)
      {
        bool anUpdate = false;
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          // If the file is included in this LCF, update its sizes
          if (m_LcfList[de.Key].IsFileIncluded(pathAndFilename))
          {
            if (updateSizeToBackup)
              m_LcfList[de.Key].SizeToBackup += sizeInBytes;
            if (updateSize)
              m_LcfList[de.Key].Size += sizeInBytes;
            anUpdate = true;
          }
        }

        // Update the group sizes if something changed
        if (anUpdate)
        {
          // The group total grows once per call, not once per LCF. A 100-byte file included by LCF
          // 0 and LCF 2 adds 100 to each of those LCFs and 100 to the group. There is no overflow
          // check; long addition wraps unless checked arithmetic is enabled.
          if (updateSizeToBackup)
            m_SizeToBackup += sizeInBytes;
          if (updateSize)
            m_Size += sizeInBytes;
        }
      }


      /// <summary>
      /// Resets all of the sizes fields in the LCF file list and the group size fields
      /// </summary>
      public void ResetSizes()
      {
        // EarliestTime, MaxOriginalFileSize and RestoreTime are left as they are.
        foreach (KeyValuePair<uint, LocalCtrlFile> de in m_LcfList)
        {
          m_LcfList[de.Key].SizeToBackup = 0;
          m_LcfList[de.Key].Size = 0;
        }
        m_SizeToBackup = 0;
        m_Size = 0;
      }


      /// <summary>
      /// Checks the LCF group to see if it contains only files specified as explicitly
      /// included.  If any paths, wildcards or excluded files are specified, this method returns false.
      /// </summary>
      /// <returns>True if only included files are reported; false otherwise</returns>
      [return : MarshalAs(UnmanagedType.U1)]
      public bool ContainsIncludedFilesOnly()
      {
        // Included versioned files are not checked, so a group holding only included files and
        // versioned files returns true. A group with no entries at all also returns true. The
        // counts cover every LCF, LCF 0 included.
        if (this.IncludedPathListCount() == 0 && 
            this.ExcludedPathListCount() == 0 &&
            this.ExcludedFileListCount() == 0 &&
            this.IncludedWildcardListCount() == 0 &&
            this.ExcludedWildcardListCount() == 0)

          return true;

        return false;
      }


      /// <summary>
      /// Gets or sets the drive letter associated with this group of LCF's.
      /// </summary>
      public char Drive
      {
        [return : MarshalAs(UnmanagedType.U2)]
        get { return m_Drive; }

        // The setter goes through SetDrive, so a non-letter throws ArgumentException and every LCF
        // receives the new drive as well.
        [param: MarshalAs(UnmanagedType.U2)]
        set { this.SetDrive(value); }
      }


      /// <summary>
      /// Gets or sets the volume label, e.g. "Windows XP"
      /// </summary>
      public string VolumeLabel
      {
        get { return m_VolumeLabel; }
        set { m_VolumeLabel = value; }
      }


      /// <summary>
      /// Gets or sets the serial number of the LCF group's volume.
      /// </summary>
      public string SerialNumber
      {
        get { return m_VolumeSerialNumber; }
        set { m_VolumeSerialNumber = value; }
      }


      /// <summary>
      /// Gets or sets the restore time for this LCF group
      /// </summary>
      public long RestoreTime
      {
        get { return m_RestoreTime; }
        set { m_RestoreTime = value; }
      }


      /// <summary>
      /// Gets or sets the size of all updated LCF files
      /// </summary>
      public long Size
      {
        get { return m_Size; }
        set { m_Size = value; }
      }


      /// <summary>
      /// Gets or sets the size of all original LCF files
      /// </summary>
      public long SizeToBackup
      {
        get { return m_SizeToBackup; }
        set { m_SizeToBackup = value; }
      }


      /// <summary>
      /// Gets or sets whether or not the LCF group has been saved to disk.
      /// </summary>
      public bool Persisted
      {
        [return : MarshalAs(UnmanagedType.U1)]
        get { return m_Persisted; }

        [param: MarshalAs(UnmanagedType.U1)]
        set 
        { 
          m_Persisted = value;
          // Clearing the flag also drops the path. Setting the flag to true leaves the path as it
          // is.
          if (m_Persisted == false)
          {
            m_PathAndFilename = null;
          }
        }
      }


      /// <summary>
      /// Gets or sets the path and filename if the LCF group has been saved to disk.
      /// </summary>
      /// <exception cref="ArgumentNullException">thrown if pathAndFilename is null.</exception>
      /// <exception cref="LcfInvalidPathException">thrown if the path specified isn't a valid path</exception>
      public string PathAndFilename
      {
        get { return m_PathAndFilename; }
        set
        {
          if (value == null)
            throw new ArgumentNullException("pathAndFilename");

          // ProcessPath is called only for its validation; the value is stored as given, not in
          // its standardized form.
          PathUtils.ProcessPath(value, true);
          m_PathAndFilename = value;
          m_Persisted = true;
        }
      }


      /// <summary>
      /// Gets or sets the earliest time that any file in the file set lcf was updated.  This variable is set
      /// within CommandLineInterface/FileProcessor during the scan process for MRU usage; it is used in the
      /// output report file at the end of the job.
      /// </summary>
      public long EarliestTime
      {
        get { return m_EarliestTime; }
        set { m_EarliestTime = value; }
      }


      /// <summary>
      /// Gets or sets the maximum original file size that any file in the file set lcf was updated.  This variable is set
      /// within CommandLineInterface/FileProcessor during the scan process for MRU usage; it is used in the
      /// output report file at the end of the job.
      /// </summary>
      public long MaxOriginalFileSize
      {
        get { return m_MaxOriginalFileSize; }
        set { m_MaxOriginalFileSize = value; }
      }


      /// <summary>
      /// Calculates the checksum on the specified LCF file.
      /// </summary>
      /// <param name="lcfFilename">The path and filename of the LCF file to calculate the checksum for</param>
      /// <returns>The checksum</returns>
      /// <exception cref="ArgumentNullException">If lcfFilename == null</exception>
      public static long CalculateChecksum(string lcfFilename)
      {
        if (lcfFilename == null)
          throw new ArgumentNullException("lcfFilename");

        // A missing file raises ZalmeliaException rather than FileNotFoundException.
        if (!File.Exists(lcfFilename))
          throw new ElvaTor.ZalmeliaException("File does not exist: " + lcfFilename);

        FileStream fs = null;
        byte[] hash = new byte[8];
        try
        {
          fs = File.Open(lcfFilename, FileMode.Open, FileAccess.Read);
          // The whole file, fs.Length bytes, is fed to the checksum.
          if (!ElvaTor.SecurityUtils.CalcChecksumFast(fs, out hash, fs.Length, null))
          {
            throw new ElvaTor.ZalmeliaException("Failed to create checksum for LCF file " + lcfFilename);
          }
        }
        finally
        {
          // The stream is closed whether the checksum succeeded or threw.
          if (fs != null)
            fs.Close();
        }

        // Only the first 8 bytes of the hash are used. They are read in the machine's byte order
        // and then reinterpreted as signed, so results above long.MaxValue come out negative.
        return (long)BitConverter.ToUInt64(hash, 0);
      }
    }

}
