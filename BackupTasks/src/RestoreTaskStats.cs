/*
 * Holds the counts of a restore run (files and folders examined, restored, failed, skipped or up
 * to date) plus a byte total, a last-write value and the current phase. Callers set each value
 * through its property, Clear zeroes the counts, and Clone makes a separate copy. Clear and Clone
 * each list the fields by hand, so any new field must be added to both.
 */
using System;

namespace BackupTasks
{
    /// <summary>
    /// The serializable mark lets the runtime's formatters persist the private fields directly,
    /// including m_RestorePhase.
    /// </summary>
    [Serializable]
    public class RestoreTaskStats : ICloneable
    {
        /// <summary>
        /// Zeroes every count but not m_RestorePhase, so Phase must be reset separately. For
        /// example, stats with FilesExamined 12 and FileBytes 4096 end with both at 0 and the same
        /// Phase.
        /// </summary>
        public void Clear()
        {
            m_FilesExamined = 0;
            m_FilesExaminedNoRestore = 0;
            m_FoldersExamined = 0;
            m_FilesRestored = 0;
            m_FilesRestoredOk = 0;
            m_FilesRestoredFailed = 0;
            m_FilesRestoredFailedNameTooLong = 0;
            m_FilesNoRestoreFileExists = 0;
            m_FilesUpToDate = 0;
            m_LastWriteTime = 0;
            m_FileBytes = 0;
        }

        /// <summary>
        /// Copies the counts and Phase field by field, so the copy keeps the source's stage.
        /// </summary>
        public virtual object Clone() 
        {
            // Each field is overwritten after construction, so the field initializers below have
            // no effect on the copy.
            RestoreTaskStats restorestatCopy = new RestoreTaskStats();
            restorestatCopy.m_FilesExamined = this.m_FilesExamined;
            restorestatCopy.m_FilesExaminedNoRestore = this.m_FilesExaminedNoRestore;
            restorestatCopy.m_FoldersExamined = this.m_FoldersExamined;
            restorestatCopy.m_FilesRestored = this.m_FilesRestored;
            restorestatCopy.m_FilesRestoredOk = this.m_FilesRestoredOk;
            restorestatCopy.m_FilesRestoredFailed = this.m_FilesRestoredFailed;
            restorestatCopy.m_FilesRestoredFailedNameTooLong = this.m_FilesRestoredFailedNameTooLong;
            restorestatCopy.m_FilesNoRestoreFileExists = this.m_FilesNoRestoreFileExists;
            restorestatCopy.m_FilesUpToDate = this.m_FilesUpToDate;
            restorestatCopy.m_LastWriteTime = this.m_LastWriteTime;
            restorestatCopy.m_FileBytes = this.m_FileBytes;
            restorestatCopy.m_RestorePhase = this.m_RestorePhase;

            return restorestatCopy;
        }

        #region  Fields
        // All fields are private, use the associated properties to access them.
        private Int32 m_FilesExamined = 0;
        private Int32 m_FilesExaminedNoRestore = 0;
        private Int32 m_FoldersExamined = 0;
        private Int32 m_FilesRestored = 0;
        private Int32 m_FilesRestoredOk = 0;
        private Int32 m_FilesRestoredFailed = 0;
        private Int32 m_FilesRestoredFailedNameTooLong = 0;
        private Int32 m_FilesNoRestoreFileExists = 0;
        private Int32 m_FilesUpToDate = 0;
        /// <summary>
        /// Nothing here reads or converts this value, so its unit is whatever the code assigning
        /// LastWriteTime uses.
        /// </summary>
        private Int64 m_LastWriteTime = 0L;
        /// <summary>
        /// Has no initializer, so it holds the default value of RestorePhase until Phase is set.
        /// </summary>
        private BackupTasks.RestorePhase m_RestorePhase;
        private Int64 m_FileBytes = 0L;
        #endregion

        #region  Properties

        /// <summary>
        /// The properties pass values straight through with no checks. Nothing stops a count from
        /// going negative, or the Ok and Failed counts from disagreeing with FilesRestored.
        /// </summary>
        public int FilesExamined { get { return m_FilesExamined; } set { m_FilesExamined = value; } }

        public int FilesExaminedNoRestore { get { return m_FilesExaminedNoRestore; } set { m_FilesExaminedNoRestore = value; } }

        public int FoldersExamined { get { return m_FoldersExamined; } set { m_FoldersExamined = value; } }

        public int FilesRestored { get { return m_FilesRestored; } set { m_FilesRestored = value; } }

        public int FilesRestoredOk { get { return m_FilesRestoredOk; } set { m_FilesRestoredOk = value; } }

        public int FilesRestoredFailed { get { return m_FilesRestoredFailed; } set { m_FilesRestoredFailed = value; } }

        public int FilesRestoredFailedNameTooLong { get { return m_FilesRestoredFailedNameTooLong; } set { m_FilesRestoredFailedNameTooLong = value; } }

        public int FilesNoRestoreFileExists { get { return m_FilesNoRestoreFileExists; } set { m_FilesNoRestoreFileExists = value; } }

        public int FilesUpToDate { get { return m_FilesUpToDate; } set { m_FilesUpToDate = value; } }

        public long LastWriteTime { get { return m_LastWriteTime; } set { m_LastWriteTime = value; } }

        public BackupTasks.RestorePhase Phase { get { return m_RestorePhase; } set { m_RestorePhase = value; } }

        /// <summary>
        /// Kept as a long so that byte totals past the Int32 limit of about 2 GB do not wrap.
        /// </summary>
        public long FileBytes { get { return m_FileBytes; } set { m_FileBytes = value; } }
        #endregion


    }
}
