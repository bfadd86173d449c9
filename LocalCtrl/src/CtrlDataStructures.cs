using System;
using System.Collections.Generic;

using ElvaTor;

namespace LocalCtrl
{
    /// <summary>
    /// Identifies a file by it's name, and a file version
    /// </summary>
    public class VersionedFilename : ICloneable
    {
        private string m_Filename;
        private UInt32 m_Version;

        public VersionedFilename(string filename, UInt32 version)
        {
            // Only the constructor passes the name through PathUtils.ProcessPath. The Filename
            // setter stores its value as given.
            m_Filename = PathUtils.ProcessPath(filename, true);
            m_Version = version;
        }

        public virtual object Clone()
        {
            // A shallow copy is enough here: the name is an immutable string and the version is a
            // value type, so the clone shares no mutable state with the original.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The full file name
        /// </summary>
        public string Filename
        {
            get { return m_Filename; }
            set { m_Filename = value; }
        }

        /// <summary>
        /// The version of the file
        /// </summary>
        public UInt32 Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
    }


    /// <summary>
    /// Identified a path in a virtual file system
    /// </summary>
    public class PathData
    {
        /// <summary>
        /// IsIncluded and IsExcluded are separate flags, and nothing here stops both from being set
        /// at once.
        /// </summary>
        private Boolean m_IsIncluded = false;              // Is this folder included?
        private Boolean m_IsExcluded = false;              // Is this folder excluded?
        private Boolean m_HasIncludedSubfolders = false;   // Has this folder included subfolders
        private Boolean m_HasExcludedSubfolders = false;   // Has this folder excluded subfolders

        /// <summary>
        /// These are recursive and cover subfolders too. The InThisFolder flags below cover only
        /// files directly in this folder.
        /// </summary>
        private Boolean m_HasIncludedFiles = false;        // Are there included files in this folder (or one of the subfolders) ?
        private Boolean m_HasExcludedFiles = false;        // Are there excluded files in this folder (or one of the subfolders) ?
        
        private Boolean m_HasIncludedFilesInThisFolder = false;
        private Boolean m_HasExcludedFilesInThisFolder = false;

        private Boolean m_HasIncludedWildcards = false;    // Are there included wildcards?
        private Boolean m_HasExcludedWildcards = false;    // Are there excluded wildcards?

        /// <summary>
        /// With this constructor every flag starts as false, meaning nothing is included or
        /// excluded.
        /// </summary>
        public PathData()
        {
        }

        /// <summary>
        /// The wildcard flags come before the InThisFolder flags, which differs from the field
        /// order. Callers must pass the ten booleans in exactly this sequence.
        /// </summary>
        public PathData(Boolean isIncluded, Boolean isExcluded,
                        Boolean hasIncludedSubfolders, Boolean hasExcludedSubfolders,
                        Boolean hasIncludedFiles, Boolean hasExcludedFiles,
                        Boolean hasIncludedWildcards, Boolean hasExcludedWildcards,
                        Boolean hasIncludedFilesInThisFolder, Boolean hasExcludedFilesInThisFolder)
        {
            m_IsIncluded = isIncluded;
            m_IsExcluded = isExcluded;
            m_HasIncludedSubfolders = hasIncludedSubfolders;
            m_HasExcludedSubfolders = hasExcludedSubfolders;
            m_HasIncludedFiles = hasIncludedFiles;
            m_HasExcludedFiles = hasExcludedFiles;
            m_HasIncludedWildcards = hasIncludedWildcards;
            m_HasExcludedWildcards = hasExcludedWildcards;
            m_HasIncludedFilesInThisFolder = hasIncludedFilesInThisFolder;
            m_HasExcludedFilesInThisFolder = hasExcludedFilesInThisFolder;
        }

        /// <summary>
        /// Is this path directly included
        /// </summary>
        public Boolean IsIncluded
        {
            get { return m_IsIncluded; }
            set { m_IsIncluded = value; }
        }

        /// <summary>
        /// Is this path directly excluded? (relevant under included subfolders)
        /// </summary>
        public Boolean IsExcluded
        {
            get { return m_IsExcluded; }
            set { m_IsExcluded = value; }
        }

        /// <summary>
        /// Does this path have any included subfolders?
        /// </summary>
        public Boolean HasIncludedSubfolders
        {
            get { return m_HasIncludedSubfolders; }
            set { m_HasIncludedSubfolders = value; }
        }

        /// <summary>
        /// Does this path have any excluded subfolders?
        /// </summary>
        public Boolean HasExcludedSubfolders
        {
            get { return m_HasExcludedSubfolders; }
            set { m_HasExcludedSubfolders = value; }
        }

        /// <summary>
        /// Does this path have any included files (folder wiides, recursiive, also for excluded folders)?
        /// </summary>
        public Boolean HasIncludedFiles
        {
            get { return m_HasIncludedFiles; }
            set { m_HasIncludedFiles = value; }
        }

        /// <summary>
        /// Does this path have any excluded files (folder wiides, recursiive, also for excluded folders)?
        /// </summary>
        public Boolean HasExcludedFiles
        {
            get { return m_HasExcludedFiles; }
            set { m_HasExcludedFiles = value; }
        }

        /// <summary>
        /// This covers only files directly in this folder. HasIncludedFiles also covers subfolders.
        /// </summary>
        public Boolean HasIncludedFilesInThisFolder
        {
            get { return m_HasIncludedFilesInThisFolder; }
            set { m_HasIncludedFilesInThisFolder = value; }
        }

        /// <summary>
        /// This covers only files directly in this folder. HasExcludedFiles also covers subfolders.
        /// </summary>
        public Boolean HasExcludedFilesInThisFolder
        {
            get { return m_HasExcludedFilesInThisFolder; }
            set { m_HasExcludedFilesInThisFolder = value; }
        }

        /// <summary>
        /// Does this path have any included wildcards?
        /// </summary>
        public Boolean HasIncludedWildcards
        {
            get { return m_HasIncludedWildcards; }
            set { m_HasIncludedWildcards = value; }
        }

        /// <summary>
        /// Does this path have any excluded wildcards?
        /// </summary>
        public Boolean HasExcludedWildcards
        {
            get { return m_HasExcludedWildcards; }
            set { m_HasExcludedWildcards = value; }
        }
    }

    /// <summary>
    /// Wildcards hands out the List&lt;string&gt; directly rather than a read-only wrapper.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Performance reasons")]
    public class Wildcard : ICloneable
    {
        private string m_Folder;
        private List<string> m_Wildcards;

        public Wildcard(string folder, List<string> wildcards)
        {
            // Only the constructor passes the folder through PathUtils.ProcessPath. The Folder
            // setter stores its value as given.
            m_Folder = PathUtils.ProcessPath(folder, false);

            // The list is always created, so Wildcards is never null. A null argument gives an
            // empty list.
            m_Wildcards = new List<string>();
            if (wildcards != null)
            {
                // The strings are copied one by one into a new list, so later changes to the
                // caller's list do not affect this object.
                foreach (string wildcard in wildcards)
                {
                    m_Wildcards.Add(wildcard);
                }
            }
        }

        public virtual object Clone()
        {
            // The clone is built through the constructor, so it gets its own list and adding or
            // removing patterns on one copy leaves the other untouched. The folder is passed
            // through PathUtils.ProcessPath again on the way.
            return new Wildcard(m_Folder, m_Wildcards);
        }

        public string Folder
        {
            get { return m_Folder; }
            set { m_Folder = value; }
        }

        /// <summary>
        /// This returns the live list rather than a copy, so callers add and remove patterns
        /// through it. There is no setter, so the list instance itself is never replaced.
        /// </summary>
        public List<string> Wildcards
        {
            get { return m_Wildcards; }
        }
    }
}
