/*
 * Holds one folder's entry: its name and parent name, fixed-length hashes of prepared forms of
 * both, file and version counters, times, attributes and a list of fileset IDs. The path
 * constructor derives names and hashes from a path. The copy constructor gives the new record its
 * own copy of every array. The default constructor fills names and arrays with non-null empty
 * values, so Compare and the copy constructor can read them. Compare checks names, counters,
 * times, attributes, conflict values, hash bytes and fileset IDs in that order and stops at the
 * first difference. The properties hand out the stored arrays themselves rather than copies.
 */
using ElvaTor;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ZalvoRix
{
    [Serializable]
    public class FolderRecord
    {
        /// <summary>
        /// Length passed to the hash routine and used for the default hash arrays. It is a mutable
        /// static, so a change affects only records built afterwards. Compare then reports records
        /// with hashes of different lengths as unequal.
        /// </summary>
        public static int HashSize = 4;
        private byte[] m_SubfolderHash;
        /// <summary>
        /// Set to 1 by the path constructor for every path, including ".", and to 0 by the default
        /// constructor; Compare requires both records to hold the same value.
        /// </summary>
        private uint m_SubfolderHashConflict;
        private string m_SubfolderName;

        private byte[] m_ParentHash;
        /// <summary>
        /// Set to 1 when the path constructor finds a parent other than "." and to 0 otherwise;
        /// Compare requires both records to hold the same value.
        /// </summary>
        private uint m_ParentHashConflict;
        private string m_ParentName;

       private uint m_FileCount;    // File count in folder
        private uint m_VersionCount;  // Versions count in folder
        private uint m_DeletedFileCount;
        private long m_CreationTime;
        private long m_LastWriteTime;
        private uint m_DirAttributes;

        /// <summary>
        /// Never null after any constructor here, but the setter accepts null. NumFileSets returns
        /// 0 in that case.
        /// </summary>
        private UInt16[] m_FileSetList; // List of fileset IDs
        /// <summary>
        /// Not part of Compare, so two records that differ only in this value compare equal.
        /// </summary>
        private long m_LastRecordWriteTime; // Last time recorded written to DB

        /// <summary>
        /// FolderIncludesOnlyRemovedFiles weighs this against VersionCount, not FileCount.
        /// </summary>
        private uint m_RemovedFileCount;

        /// <summary>
        /// Copy constructor. The three arrays are copied, not shared. Names are copied only when
        /// non-null, so an empty source name stays empty in the copy. The
        /// source's hash arrays and file set list must not be null.
        /// </summary>
        public FolderRecord(FolderRecord srcFolderRecord)
        {
            // A null source name leaves this field null, because no else branch assigns it.
            if (srcFolderRecord.m_SubfolderName != null)
            {
                m_SubfolderName = String.Copy(srcFolderRecord.m_SubfolderName);
            }

            if (srcFolderRecord.m_ParentName != null)
            {
                m_ParentName = String.Copy(srcFolderRecord.m_ParentName);
            }

            m_FileCount = srcFolderRecord.m_FileCount;
            m_VersionCount = srcFolderRecord.m_VersionCount;
            m_DeletedFileCount = srcFolderRecord.m_DeletedFileCount;
            m_RemovedFileCount = srcFolderRecord.m_RemovedFileCount;
            m_CreationTime = srcFolderRecord.m_CreationTime;
            m_LastWriteTime = srcFolderRecord.m_LastWriteTime;
            m_LastRecordWriteTime = srcFolderRecord.m_LastRecordWriteTime;
            m_DirAttributes = srcFolderRecord.m_DirAttributes;

            m_ParentHashConflict = srcFolderRecord.m_ParentHashConflict;
            m_SubfolderHashConflict = srcFolderRecord.m_SubfolderHashConflict;

            // Each array gets a fresh buffer of the source's length and is then filled by
            // Array.Copy, so later edits to either record's hashes or fileset list don't reach the
            // other.
            var SubFolderByteData = srcFolderRecord.m_SubfolderHash;
            m_SubfolderHash = new byte[SubFolderByteData.Length];

            m_ParentHash = new byte[srcFolderRecord.m_ParentHash.Length];
            m_FileSetList = new UInt16[srcFolderRecord.m_FileSetList.Length];

            Array.Copy(SubFolderByteData, m_SubfolderHash, SubFolderByteData.Length);
            Array.Copy(srcFolderRecord.m_ParentHash, m_ParentHash, srcFolderRecord.m_ParentHash.Length);
            Array.Copy(srcFolderRecord.m_FileSetList, m_FileSetList, srcFolderRecord.m_FileSetList.Length);
        }

        /// <summary>
        /// Names become empty strings, both hashes become HashSize-byte buffers and the fileset
        /// list becomes a zero-length array, so no name or array is null.
        /// </summary>
        public FolderRecord()
        {
            string Empty = "";

            m_SubfolderName = Empty;
            m_ParentName = Empty;
            m_ParentHashConflict = 0;
            m_SubfolderHash = new byte[HashSize];
            m_ParentHash = new byte[HashSize];
            m_SubfolderHashConflict = 0;
            m_FileCount = 0;
            m_VersionCount = 0;
            m_DeletedFileCount = 0;
            m_RemovedFileCount = 0;
            m_CreationTime = 0;
            m_LastWriteTime = 0;
            m_LastRecordWriteTime = 0;
            m_DirAttributes = 0;
            m_FileSetList = new UInt16[0];
        }


        /// <summary>
        /// Builds a record from a folder path, setting names, hashes and conflict values. Every
        /// count and time starts at zero. Both hashes use the key from ZalmeliaSecrets.Default().
        /// </summary>
        public FolderRecord(string initSrcFolderName, ZalmeliaSecrets secrets)
        {
            string PreppedCaseInsensitiveSubFolderName;
            ZalmeliaSecrets Secrets = ZalmeliaSecrets.Default();

            // The special name "." skips path processing and is hashed as it stands. Any other
            // path is processed twice: with ProcessPath's last flag true for the form that is
            // hashed, and with it false for the form whose pieces are stored as names.
            if (initSrcFolderName != ".")
            {
                PreppedCaseInsensitiveSubFolderName = PathUtils.ProcessPath(initSrcFolderName, false, true, true);
                initSrcFolderName = PathUtils.ProcessPath(initSrcFolderName, false, true, false);


                // The first character of both forms is replaced with 'C', so "D:\Data" becomes
                // "C:\Data"; a path rooted at '/' has no drive letter and stays as it is.
                PreppedCaseInsensitiveSubFolderName =
                    PathUtils.SetDriveLetter(PreppedCaseInsensitiveSubFolderName, 'C');
                initSrcFolderName =
                    PathUtils.SetDriveLetter(initSrcFolderName, 'C');
            }
            else
            {
                PreppedCaseInsensitiveSubFolderName = initSrcFolderName;
            }

            // Both stored names are split from the form processed with the last flag false; only
            // the hashes use the other form.
            m_SubfolderName = PathUtils.GetSubFolder(initSrcFolderName);

            var ParentName = PathUtils.GetParentFolder(initSrcFolderName);
            m_ParentName = ParentName;

            string PreppedCaseInsensitiveParentName;
            // For a parent other than ".", the hashed form is rebuilt from the stored parent name,
            // using the same flags as the subfolder's hashed form. A "." parent is hashed
            // literally.
            if (ParentName != ".")
            {
                m_ParentHashConflict = 1;
                PreppedCaseInsensitiveParentName = PathUtils.ProcessPath(m_ParentName, false, true, true);
            }
            else
            {
                m_ParentHashConflict = 0;
                PreppedCaseInsensitiveParentName = m_ParentName;
            }

            // Both hashes are HashSize bytes long and use the same key, so they have a fixed
            // length that Compare can check byte by byte.
            m_SubfolderHash = SecurityUtils.SHA1HashFromString(PreppedCaseInsensitiveSubFolderName, Secrets.Key, HashSize);
            m_ParentHash = SecurityUtils.SHA1HashFromString(PreppedCaseInsensitiveParentName, Secrets.Key, HashSize);
            m_SubfolderHashConflict = 1;

            m_FileCount = 0;
            m_VersionCount = 0;
            m_DeletedFileCount = 0;
            m_RemovedFileCount = 0;
            m_CreationTime = 0;
            m_LastWriteTime = 0;
            m_DirAttributes = 0;
            m_FileSetList = new UInt16[0];
            m_LastRecordWriteTime = 0;
        }

        /// <summary>
        /// Returns false at the first difference. With ignoreCase, names are upper-cased with the
        /// invariant culture before String.Compare, which itself compares using the current
        /// culture. ignoreCounts skips only the four counters; times, attributes, conflict values,
        /// hash bytes and fileset IDs are always checked. Example: two records that differ only in
        /// FileCount (3 versus 4) give true with ignoreCounts true and false otherwise.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(FolderRecord recordToCompare, [MarshalAs(UnmanagedType.U1)] bool ignoreCase, [MarshalAs(UnmanagedType.U1)] bool ignoreCounts)
        {
            int i;

            if (ignoreCase)
            {
                var Me = m_SubfolderName;
                Me = Me.ToUpperInvariant();
                
                var CompareTo = recordToCompare.m_SubfolderName;
                CompareTo = CompareTo.ToUpperInvariant();

                if (String.Compare(Me, CompareTo) != 0)
                {
                    return(false);
                }

                Me = m_ParentName;
                Me = Me.ToUpperInvariant();

                CompareTo = recordToCompare.m_ParentName;
                CompareTo = CompareTo.ToUpperInvariant();

                if (String.Compare(Me, CompareTo) != 0)
                {
                    return(false);
                }
            }
            else
            {
                var Me = m_SubfolderName;
                var CompareTo = recordToCompare.m_SubfolderName;

                if (String.Compare(Me, CompareTo) != 0)
                {
                    return(false);
                }

                Me = m_ParentName;
                CompareTo = recordToCompare.m_ParentName;

                if (String.Compare(Me, CompareTo) != 0)
                {
                    return(false);
                }
            }
            
            if (!ignoreCounts)
            {
                if (m_FileCount != recordToCompare.m_FileCount)
                {
                    return(false);
                }

                if (m_VersionCount != recordToCompare.m_VersionCount)
                {
                    return(false);
                }

                if (m_DeletedFileCount != recordToCompare.m_DeletedFileCount)
                {
                    return(false);
                }

                if (m_RemovedFileCount != recordToCompare.m_RemovedFileCount)
                {
                    return(false);
                }
            }

            if (m_CreationTime != recordToCompare.m_CreationTime)
            {
                return(false);
            }

            if (m_LastWriteTime != recordToCompare.m_LastWriteTime)
            {
                return(false);
            }

            if (m_DirAttributes != recordToCompare.m_DirAttributes)
            {
                return(false);
            }

            if (m_ParentHashConflict != recordToCompare.m_ParentHashConflict)
            {
                return(false);
            }

            if (m_SubfolderHashConflict != recordToCompare.m_SubfolderHashConflict)
            {
                return(false);
            }

            // Lengths are checked before each byte loop, so the index never runs past the shorter
            // array; arrays of different length count as different.
            var OtherSubfolderHash = recordToCompare.m_SubfolderHash;
            var MySubfolderHash = m_SubfolderHash;
            var EndMy = MySubfolderHash.Length;
            if (EndMy != OtherSubfolderHash.Length)
            {
                return(false);
            }



            for (i = 0; i < EndMy; i++)
            {
                if (MySubfolderHash[i] != OtherSubfolderHash[i])
                {
                    return(false);
                }
            }

            var OtherParentHash = recordToCompare.m_ParentHash;
            var MyParentHash = m_ParentHash;
            var EndMy2 = MyParentHash.Length;
            if (EndMy2 != OtherParentHash.Length)
            {
                return (false);
            }
            for (i = 0; i < EndMy2; i++)
            {
                if (MyParentHash[i] != OtherParentHash[i])
                {
                    return (false);
                }
            }

            // Fileset IDs must match in order as well as in content, so {1, 2} and {2, 1} compare
            // unequal.
            var OtherFileSetList = recordToCompare.m_FileSetList;
            var MyFileSetList = m_FileSetList;
            var EndMy3 = MyFileSetList.Length;
            if (EndMy3 != OtherFileSetList.Length)
            {
                return (false);
            }
            for (i = 0; i < EndMy3; i++)
            {
                if (MyFileSetList[i] != OtherFileSetList[i])
                {
                    return (false);
                }
            }

            return(true);
        }
        

        /// <summary>
        /// Behaves as the three-argument form with ignoreCounts false, so the counters must match
        /// too.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Compare(FolderRecord recordToCompare, [MarshalAs(UnmanagedType.U1)] bool ignoreCase)
        {
            return(Compare(recordToCompare, ignoreCase, false));
        }

        /// <summary>
        /// Getter and setter pass the array reference itself. Writing into the returned array
        /// changes this record, and an array that is set stays shared with the caller.
        /// </summary>
        public byte[] SubfolderHash
        {
            get { return(m_SubfolderHash); }
            set { m_SubfolderHash = value; }
        }

        public uint SubfolderHashConflict
        {
            get { return(m_SubfolderHashConflict); }
            set { m_SubfolderHashConflict = value; }
        }

        public string SubfolderName
        {
            get { return(m_SubfolderName); }
            set { m_SubfolderName = value; }
        }

            public byte[] ParentHash
        {
            get { return(m_ParentHash); }
            set { m_ParentHash = value; }
        }

        public uint ParentHashConflict
        {
            get { return(m_ParentHashConflict); }
            set { m_ParentHashConflict = value; }
        }

        public string ParentName
        {
            get { return(m_ParentName); }
            set { m_ParentName = value; }
        }
        
        public uint FileCount
        {
            get { return(m_FileCount); }
            set { m_FileCount = value; }
        }

        public uint VersionCount
        {
            get { return(m_VersionCount); }
            set { m_VersionCount = value; }
        }

        public uint DeletedFileCount
        {
            get { return(m_DeletedFileCount); }
            set { m_DeletedFileCount = value; }
        }

        public  uint RemovedFileCount
        {
            get { return (m_RemovedFileCount); }
            set { m_RemovedFileCount = value; }
        }

        /// <summary>
        /// True whenever DeletedFileCount equals FileCount, including a new record where both are
        /// 0. For example, 3 deleted of 3 files gives true and 2 of 3 gives false.
        /// </summary>
        public bool FolderIncludesOnlyDeleteFiles
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return(m_DeletedFileCount == m_FileCount ? true : false); }
        }

        /// <summary>
        /// Compares RemovedFileCount with VersionCount rather than FileCount. With 5 removed and 5
        /// versions the result is true whatever FileCount holds; a record with both at 0 is also
        /// true.
        /// </summary>
        public bool FolderIncludesOnlyRemovedFiles
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_RemovedFileCount == m_VersionCount ? true : false); }
        }

        public uint NumFileSets
        {
            // Falls back to 0 when the list has been set to null, so callers can count without
            // checking for null.
            get {  var Ref = m_FileSetList;  if (Ref == null) return(0);  return((uint)Ref.Length); }
        }

        /// <summary>
        /// Returns the stored array, not a copy, so edits to it change this record and what Compare
        /// sees.
        /// </summary>
        public UInt16[] FileSetList
        {
            get { return(m_FileSetList); }
            set { m_FileSetList = value; }
        }

        public long CreationTime
        {
            get { return(m_CreationTime); }
            set { m_CreationTime = value; }
        }

        public long LastWriteTime
        {
            get { return(m_LastWriteTime); }
            set { m_LastWriteTime = value; }
        }

        public uint DirAttributes
        {
            get { return(m_DirAttributes); }
            set { m_DirAttributes = value; }
        }

        public long LastRecordWriteTime
        {
            get { return(m_LastRecordWriteTime); }
            set { m_LastRecordWriteTime = value; }
        }
    }

}
