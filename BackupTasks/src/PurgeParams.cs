/*
 * Holds the settings for a purge pass and answers, one criterion at a time, whether a file record
 * or version may be purged. Each Can method treats its setting's zero or false value as no
 * restriction and returns true. A caller combining them therefore applies only the criteria that
 * were set.
 */
#region Using directives

using System;

using ZalvoRix;

#endregion

namespace BackupTasks
{
    public class PurgeParams
    {
        private bool  m_PurgeRequired;
        private bool  m_LcfSpecifiesFilesToKeep;
        private int   m_VersionsToKeep;
        private bool  m_PurgeDeletedFilesOnly;
        /// <summary>
        /// Compared directly against a FileRecord's creation and last-write times; 0 turns the time
        /// check off.
        /// </summary>
        private long  m_PurgeTime;

        public PurgeParams(bool purgeRequired, bool lcfSpecifiesFilesToKeep, int versionsToKeep, bool purgeDeletedFilesOnly, long purgeTime)
        {
            m_PurgeRequired = purgeRequired;
            m_LcfSpecifiesFilesToKeep = lcfSpecifiesFilesToKeep;
            m_VersionsToKeep = versionsToKeep;
            m_PurgeDeletedFilesOnly = purgeDeletedFilesOnly;
            m_PurgeTime = purgeTime;
        }

        public bool PurgeRequired
        {
            get
            {
                return m_PurgeRequired;
            }
            set
            {
                m_PurgeRequired = value;
            }
        }

        public bool LcfSpecifiesFilesToKeep
        {
            get
            {
                return m_LcfSpecifiesFilesToKeep;
            }
            set
            {
                m_LcfSpecifiesFilesToKeep = value;
            }
        }

        public int VersionsToKeep
        {
            get
            {
                return m_VersionsToKeep;
            }
            set
            {
                m_VersionsToKeep = value;
            }
        }

        public bool PurgeDeletedFilesOnly
        {
            get
            {
                return m_PurgeDeletedFilesOnly;
            }
            set
            {
                m_PurgeDeletedFilesOnly = value;
            }
        }

        public long PurgeTime
        {
            get
            {
                return m_PurgeTime;
            }
            set
            {
                m_PurgeTime = value;
            }
        }

        /// <summary>
        /// Both timestamps must be strictly earlier than m_PurgeTime. With a purge time of 100, a
        /// record created at 50 but last written at 120 is kept, while one created at 50 and
        /// written at 90 may be purged.
        /// </summary>
        public bool CanPurgeBasedOnTime(FileRecord fileRecord)
        {                  
            bool canDelete = true;
            if (m_PurgeTime != 0)
            {
                if (fileRecord.CreationTime < m_PurgeTime && fileRecord.LastWriteTime < m_PurgeTime)
                    canDelete = true;
                else
                    canDelete = false;
            }
            return canDelete;
        }

        /// <summary>
        /// When only deleted files may be purged, a record qualifies only if its
        /// BkupAttributeDeleted bit is set, the bit CheckDeletedTask sets for files whose source
        /// has gone.
        /// </summary>
        public bool CanPurgeBasedOnDeletedFlag(FileRecord fileRecord)
        {
            bool canDelete = true;
            if (m_PurgeDeletedFilesOnly)
            {
                canDelete = ((fileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) != 0) ? true : false;
            }
            return canDelete;
        }

        /// <summary>
        /// A positive keep count allows deletion only above it: with 3 versions to keep,
        /// currentVersion 4 may be deleted and 3 may not. Zero or a negative count sets no limit.
        /// </summary>
        public bool CanDeleteBasedOnVersionsToKeep(int currentVersion)
        {
            bool canDelete = true;
            if (m_VersionsToKeep > 0)
            {
                canDelete = (currentVersion > m_VersionsToKeep) ? true : false;
            }
            return canDelete;
        }

        /// <summary>
        /// A specifiedVersion of 0 matches every record; any other value allows only the record
        /// with exactly that version.
        /// </summary>
        public bool CanDeleteBasedOnSpecifiedVersion(FileRecord fileRecord, uint specifiedVersion)
        {
            bool canDelete = true;
            if (specifiedVersion > 0)
            {
                canDelete = (specifiedVersion == fileRecord.Version) ? true : false;
            }

            return canDelete;
        }
    }
}
