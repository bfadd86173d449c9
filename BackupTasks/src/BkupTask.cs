namespace BackupTasks
{
    using System;
    using System.Runtime.InteropServices;
    using LocalCtrl;
    using ZalvoRix;
    using ElvaTor;
    using LanleVik;
    using System.Security.Principal;    // for Impersonation

    /// <summary>
    /// Worker thread that backs up a folder
    /// </summary>
    public partial class BkupTask : ElvaTor.ZalmeliaThread, IDisposable
    {
      //////////////
      #region Constants
      //////////////

        static long m_MaxPercentageDone = 100000000;
        /// <summary>
        /// 1,000,000. Progress is kept in units where 100,000,000 means complete, so dividing by
        /// this gives whole percent. Example: 37,500,000 / 1,000,000 = 37.
        /// </summary>
        static long m_MaxPercentageDoneDivisor = m_MaxPercentageDone / 100;

      //////////////
      #endregion Constants
      //////////////

      //////////////
      #region Definitions
      //////////////

        public enum FileProgress
        {
            /// <summary>
            /// A file gets Started before any work, then exactly one of Success or Failed.
            /// </summary>
            Started,
            Success,
            Failed
        }

        /// <summary>
        /// Returned by the file callback. Any value other than Success makes signalFileBkup stop
        /// the task and throw.
        /// </summary>
        public enum FileStartResult
        {
            Success,
            OutOfDiskSpace,
            InternalError,
        }

        /// <summary>
        /// The exception is non-null only with Failed. filesize is the size the caller passed in,
        /// not one measured here.
        /// </summary>
        public delegate FileStartResult FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, System.Exception exception, long filesize);

        public enum FolderProgress
        {
            Started,
            Success,
            Failed
        }
        public delegate void FolderBkupDelegate(FolderProgress progress, string folder, System.Exception exception);
        /// <summary>
        /// Receives whole percent, and is only called when that value changes.
        /// </summary>
        public delegate void ProgressDelegate(uint percentageComplete);

      //////////////
      #endregion Definitions
      //////////////

      //////////////
      #region Member variables
      //////////////

        LcfGroup m_LcfGroup;
        LcfGroup m_CompressionExclusionList;
        BackupIndex m_BkupIndex;
        bool m_DisregardLcfWhenScanning;
        FileBkupDelegate m_SignalFileBkup;
        FolderBkupDelegate m_SignalFolderBkup;
        ProgressDelegate m_SignalProgress;
        ZalmeliaSecrets m_SecretData;
        bool m_UseVolumeShadowService;
        Vss m_VolumeShadowService;
        FileEncryptCompress m_FileEncryptCompress;
        IDiff m_DiffObject;
        DiffCtrl m_DiffCtrl;
        long m_Progress;
        bool m_CalculateBackupSizeOnly;
        Redirector m_Redirector;
        bool m_UnloadBkupIndexWhenComplete;
        bool m_RunningInService;
        string m_BkupIndexFilename;
        string m_BkupFilesPath;
        // The roots of this machine's mounts (none where there is no /proc/mounts): parseFolder enters none of them.
        string[] m_MountPoints = System.IO.File.Exists("/proc/mounts") ? Array.ConvertAll(System.IO.File.ReadAllLines("/proc/mounts"), line => line.Split(' ')[1]) : new string[0];
        /// <summary>
        /// Set once any callback throws. After that every signal is suppressed, so Stop and later
        /// failures do not call back into a failing handler.
        /// </summary>
        bool m_CallbackPreviouslyFailed;
        // Handling impersonation as a non-admin while backing up as system.
        private System.Security.Principal.WindowsIdentity m_WindowsIdentityToImpersonate;
        /// <summary>
        /// Non-null only while impersonation is active. impersonate and unimpersonate use it as the
        /// flag that makes each of them idempotent.
        /// </summary>
        private System.Security.Principal.WindowsImpersonationContext m_ImpersonatedUser;
        private System.Security.Principal.IPrincipal m_SecurityPrincipal;

      //////////////
      #endregion Member variables
      //////////////

      //////////////
      #region Constructor/destructor
      //////////////

        /// <summary>
        /// Constructs a new worker thread object with separate LCF, index and bkup objects
        /// </summary>
        ///
        /// <param name="calculateBackupSizeOnly">If true, calculate the backup size and don't actually backup anything</param>
        /// <param name="separateThread">Execute bkup on separate thread?</param>
        /// <param name="isBackgroundTask">If separate thread, will the thread error if executing in the UI thread?</param>
        /// <param name="useVolumeShadowService"></param>
        /// <param name="lcfGroupFilename"></param>
        /// <param name="compressionExclusionList"></param>
        /// <param name="bkupIndexFilename"></param>
        /// <param name="bkupFilesPath"></param>
        /// <param name="secretData">Optionally provide a raw 256bit key to use instead of a password to encrypt files</param>
        /// <param name="disregardLcfWhenScanning">Ignore LCFs while scanning files?</param>
        /// <param name="fileBkupDelegate">Called for each file backed up</param>
        /// <param name="folderBkupDelegate">Caled before we parse each folder</param>
        /// <param name="progressDelegate">Call this delegate to show progress of the scan thread</param>
        /// <param name="diffPathAndExeFilename">Optional param for location of the diff .exe</param>
        public BkupTask(
            bool calculateBackupSizeOnly,
            bool separateThread,
            bool isBackgroundTask,
            bool useVolumeShadowService,
            string lcfGroupFilename,
            string compressionExclusionList,
            string bkupIndexFilename,
            string bkupFilesPath,
            ZalmeliaSecrets secretData,
            bool disregardLcfWhenScanning,
            FileBkupDelegate fileBkupDelegate,
            FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate,
            string diffPathAndExeFilename)
            : base(separateThread, isBackgroundTask, "BkupTask")
        {
            // Default
            m_BkupIndex = null;
            // Constructors that build objects from filenames set this true. The constructor that
            // takes ready-made objects sets it false.
            m_RunningInService = true;

            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;

            if (bkupIndexFilename != null)
            {
                m_BkupIndex = null;
                // An index opened from a filename belongs to this task, so it is flagged to be
                // unloaded when the task completes.
                m_UnloadBkupIndexWhenComplete = true;
            }

            try
            {
                m_LcfGroup = new LcfGroup(lcfGroupFilename);
                if (compressionExclusionList != null)
                {
                    m_CompressionExclusionList = new LcfGroup(compressionExclusionList);
                }
                else
                {
                    // initialise replaces a null list with an empty LcfGroup, so the exclusion
                    // list is never null after construction.
                    m_CompressionExclusionList = null;
                }
                initialise(calculateBackupSizeOnly, useVolumeShadowService, m_LcfGroup,
                    m_CompressionExclusionList,
                    m_BkupIndex,
                    secretData, disregardLcfWhenScanning, fileBkupDelegate, folderBkupDelegate,
                    progressDelegate, diffPathAndExeFilename);
            }
            catch (Exception)
            {
                // Release the index if construction fails, so a half-built task does not hold it.
                // The original exception is then rethrown unchanged.
                if (m_BkupIndex != null)
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                throw;
            }
        }

        /// <summary>
        /// Same as the overload above, but with no compression exclusion list. initialise
        /// substitutes an empty one.
        /// </summary>
        public BkupTask(
            bool calculateBackupSizeOnly,
            bool separateThread,
            bool isBackgroundTask,
            bool useVolumeShadowService,
            string lcfGroupFilename,
            string bkupIndexFilename,
            string bkupFilesPath,
            ZalmeliaSecrets secretData,
            bool disregardLcfWhenScanning,
            FileBkupDelegate fileBkupDelegate,
            FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate,
            string diffPathAndExeFilename)
            : base(separateThread, isBackgroundTask, "BkupTask")
        {
            // Default
            m_BkupIndex = null;
            m_RunningInService = true;

            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;

            if (bkupIndexFilename != null)
            {
                m_BkupIndex = null;
                m_UnloadBkupIndexWhenComplete = true;
            }

            try
            {
                LcfGroup lcfGroup = new LcfGroup(lcfGroupFilename);
                m_LcfGroup = lcfGroup;
                initialise(calculateBackupSizeOnly, useVolumeShadowService, lcfGroup, null,
                    m_BkupIndex,
                    secretData, disregardLcfWhenScanning, fileBkupDelegate, folderBkupDelegate,
                    progressDelegate, diffPathAndExeFilename);
            }
            catch (Exception)
            {
                if (m_BkupIndex != null)
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                throw;
            }
        }

        /// <param name="calculateBackupSizeOnly">If true, calculate the backup size and don't actually backup anything</param>
        /// <param name="separateThread">Execute bkup on separate thread?</param>
        /// <param name="isBackgroundTask">If separate thread, this task will be executed with an increased interval</param>
        /// <param name="lcfGroup"></param>
        /// <param name="bkupIndex"></param>
        /// <param name="disregardLcfWhenScanning">Ignore LCFs while scanning files?</param>
        /// <param name="fileBkupDelegate">Called for each file backed up</param>
        /// <param name="folderBkupDelegate">Caled before we parse each folder</param>
        /// <param name="progressDelegate">Call this delegate to show progress of the scan thread</param>
        /// <param name="diffPathAndExeFilename">Optional path to the diff object</param>
        public BkupTask(
            bool calculateBackupSizeOnly,
            bool separateThread,
            bool isBackgroundTask,
            bool useVolumeShadowService,
            LcfGroup lcfGroup,
            BackupIndex bkupIndex,
            ZalmeliaSecrets secretData,
            bool disregardLcfWhenScanning,
            FileBkupDelegate fileBkupDelegate,
            FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate,
            string diffPathAndExeFilename)
            : base(separateThread, isBackgroundTask, "BkupTask")
        {
            // The caller owns lcfGroup and bkupIndex, so this task must not unload the index when
            // it finishes.
            m_UnloadBkupIndexWhenComplete = false;
            m_RunningInService = false;
            initialise(calculateBackupSizeOnly, useVolumeShadowService, lcfGroup, null, bkupIndex, secretData, disregardLcfWhenScanning, fileBkupDelegate, folderBkupDelegate,
                progressDelegate, diffPathAndExeFilename);
        }

        #region Destructors
      //////////////

        protected virtual void Dispose(bool bDisposing)
        {
            // Only managed members are freed. There is no finalizer, so a call with false does
            // nothing.
            if (bDisposing)
            {
                // Free the managed objects here.
                DisposeMemberObjects();
            }
        }

        /// <summary>
        /// Sealed so that subclasses extend cleanup through Dispose(bool) rather than replacing
        /// this entry point.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);    // C# destructors map onto Finalize methods.
        }

      //////////////
      #endregion Destructors
      //////////////

      //////////////
      #endregion Constructor/destructor
      //////////////

        #region override methods
      //////////////
      #region Override methods
      //////////////

        /// <summary>
        /// If the thread is running, stop it.
        /// </summary>
        public override void Stop(bool localCall)
        {
            // Each helper that may be mid-operation is told to abort, so a long copy, diff or
            // shadow copy does not run on after a stop. Null checks matter because a size-only run
            // never creates a diff object.
            base.Stop(localCall);
            // Abort any backup process wherever we are
            if (m_BkupIndex != null)
            {
                m_BkupIndex.AbortCurrentOperation();
            }
            if (m_DiffObject != null)
            {
                m_DiffObject.Abort();
            }
            if (m_DiffCtrl != null)
            {
                m_DiffCtrl.Abort();
            }
            if (m_FileEncryptCompress != null)
            {
                m_FileEncryptCompress.Abort();
            }
            if (m_VolumeShadowService != null)
            {
                m_VolumeShadowService.Abort();
            }
        }

      //////////////
      #endregion Override methods
      //////////////
        #endregion override methods

        public void SetWindowsIdentity(IPrincipal principal, WindowsIdentity windowsIdentity)
        {
            // These are only stored here. Impersonation begins the next time impersonate() runs.
            // Call this after construction, because initialise clears both fields.
            m_SecurityPrincipal = principal;
            m_WindowsIdentityToImpersonate = windowsIdentity;
        }

        /// <summary>
        /// Can be used by CRC achine to abort calc
        /// </summary>
        /// <returns></returns>
        public bool ChecksumAbortRequested()
        {
            // Passed to the checksum routine as its abort callback, so Stop interrupts hashing of
            // a large file.
            return AbortRequested;
        }
    }
}
