/*
 * Wraps one BkupTask behind a remotable object so that a backup can be set up, started, paused,
 * resumed, stopped and watched through IDortaVikLocalBackup. Initialise must come first. It stops
 * any run still in progress, checks the LCF group file's checksum against the given check digit,
 * and only then builds a new task. Start can then hand the caller's Windows identity to that task
 * before starting it. The control methods and properties forward to the current task, and when
 * there is none they do nothing or return a fixed default (true, Stopped, false or null). The
 * static m_BkupObject points at the most recently constructed instance until some instance is
 * disposed.
 */
using System;
using System.Security.Permissions;
using System.Threading;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Security;
using PelteRel;

using ElvaTor;
using BackupTasks;
using ZalvoRix;
using LocalCtrl;


/// <summary>
/// Derives from MarshalByRefObject, so remoting clients call this object by reference in this
/// process rather than receiving a copy of it.
/// </summary>
public class LocalBackup : MarshalByRefObject, IDortaVikLocalBackup, IDisposable
{
	/// <summary>
	/// The one task this object controls. Each successful Initialise replaces it. A failed one sets
	/// it to null unless the old run could not be stopped. While it is null, every forwarder below
	/// falls back to its default.
	/// </summary>
	private BkupTask m_BkupTask = null; 
	/// <summary>
	/// Static, so all instances share it. Each constructor overwrites it with the new object, and
	/// Dispose on any instance sets it back to null, even when that instance is not the one it
	/// points at.
	/// </summary>
	public static LocalBackup m_BkupObject = null;

    private BackupIndex m_Bkind;
    /// <summary>
    /// Copied from Initialise. Start reads it together with m_BkupIndexFilename to decide whether
    /// to pass the caller's identity to the task.
    /// </summary>
    private bool m_UsingVss;
    private string m_BkupIndexFilename;
    #region public methods

    // **********************************************************************

    public LocalBackup()
    {
        m_BkupTask = null;
        // Publishes this instance through the static field, where a later construction will
        // replace it.
        m_BkupObject = this;
    } // LocalBackup.LocalBackup

    // **********************************************************************

    private void ReleaseInstance()
    {
        // Clears only the static reference and leaves m_BkupTask as it is.
        m_BkupObject = null;
    }

    // **********************************************************************

    public virtual void Initialise(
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
        BkupTask.FileBkupDelegate fileBkupDelegate,
        BkupTask.FolderBkupDelegate folderBkupDelegate,
        BkupTask.ProgressDelegate progressDelegate,
        string diffPathAndExeFilename,
        long checkDigit)
    {
        // On any failure the catch drops the task reference, unless the previous task is still
        // running, so later calls see no task and return defaults.
        try
        {
            // A previous task is stopped only when it is initialised, started and not yet
            // completed. A finished or never-started task is simply replaced.
            if (m_BkupTask != null)
            {
                if (m_BkupTask.TaskInitialised &&
                    m_BkupTask.TaskStarted &&
                    !m_BkupTask.TaskCompleted)
                {
                    m_BkupTask.Stop();
                    // Waits up to 60000 ms (60 s) for the old run to end. If it is still not
                    // completed, the throw goes to the catch, which keeps the reference to the old
                    // task so it can still be stopped.
                    m_BkupTask.Join(60000);

                    if (!m_BkupTask.TaskCompleted)
                    {
                        throw new ZalmeliaException("Zalmelia service backup task could not be stopped");
                    }
                }
            }

            // The LCF group file's checksum must equal checkDigit before any new task is built. A
            // file whose checksum differs makes the call throw, and the catch then leaves
            // m_BkupTask null, because any old run has either completed by this point or was never
            // running.
            if (LcfGroup.CalculateChecksum(lcfGroupFilename) != checkDigit)
            {
                throw new ZalmeliaException("Local backup checksum wrong");
            }

            // Every argument except checkDigit goes to the new task. The old reference is
            // overwritten only once construction has succeeded.
            m_BkupTask =
                new BkupTask(
                    calculateBackupSizeOnly,
                    separateThread,
                    isBackgroundTask,
                    useVolumeShadowService,
                    lcfGroupFilename,
                    compressionExclusionList,
                    bkupIndexFilename,
                    bkupFilesPath,
                    secretData,
                    disregardLcfWhenScanning,
                    fileBkupDelegate,
                    folderBkupDelegate,
                    progressDelegate,
                    diffPathAndExeFilename);

            // Set only after the task has been built, so these two fields always describe the task
            // that m_BkupTask holds.
            m_UsingVss = useVolumeShadowService;
            m_BkupIndexFilename = bkupIndexFilename;
        }
        catch (Exception)
        {
            if (!(m_BkupTask != null &&
                  m_BkupTask.TaskInitialised &&
                  m_BkupTask.TaskStarted &&
                  !m_BkupTask.TaskCompleted))
            {
                m_BkupTask = null;
            }
            // The exception is rethrown whether or not the old task is kept, so the caller learns
            // of the failure in both cases.
            throw;
        }
    } // LocalBackup.Initialise

    // **********************************************************************

    public virtual void Start()
    {
        // Without a task, Start does nothing and raises no error, so a call made before a
        // successful Initialise is silently ignored.
        if (m_BkupTask != null)
        {
            // Impersonation is considered only when volume shadow service use was requested and an
            // index file name is known. Otherwise the task starts without any identity being set
            // here.
            if (m_UsingVss && !String.IsNullOrEmpty(m_BkupIndexFilename))
            {
                // Read from the thread that is running Start, so this is the principal attached to
                // that call.
                IPrincipal currentPrincipal = Thread.CurrentPrincipal;

                if (currentPrincipal != null)
                {
                    // A caller's identity that is not a WindowsIdentity (remoting under Mono) is not
                    // passed on; the task then runs as the service.
                    WindowsIdentity id = currentPrincipal.Identity as WindowsIdentity;
                    string machineName = Environment.MachineName;

                    // Extract host name from index filename
                    string nameFromFile = PathUtils.GetUncHostName(m_BkupIndexFilename);

                    // All three must be present: a Windows identity, a machine name, and a host
                    // name taken from the index file path. If any one is missing, no identity is
                    // set, but the task is still started below.
                    if (id != null && !String.IsNullOrEmpty(machineName) &&
                        !String.IsNullOrEmpty(nameFromFile))
                    {
                        m_BkupTask.SetWindowsIdentity(currentPrincipal, id);
                    }
                }
                else
                {
                    // A missing principal stops Start before the task is started, so the backup
                    // does not run at all.
                    throw new ZalmeliaException("No CurrentPrincipal defined for impersonation");
                }
            }

            m_BkupTask.Start();
        }
    } // LocalBackup.Start

    // **********************************************************************

    public virtual void Stop( bool localCall)
    {
        if (m_BkupTask != null)
        {
            // Same running-state test as in Initialise, so a task that has not started or has
            // already completed is left alone. Unlike Initialise, no wait follows; callers that
            // need the run to end can call Join afterwards.
            if (m_BkupTask.TaskInitialised &&
                m_BkupTask.TaskStarted &&
                !m_BkupTask.TaskCompleted)
            {
                m_BkupTask.Stop();
            }
        }
    } // LocalBackup.Stop

    // **********************************************************************

    public virtual void Stop()
    {
        // Keep interface happy
        this.Stop(true);
    } // LocalBackup.Stop

    // **********************************************************************

    public virtual void Suspend()
    {
        // Keep interface happy
        this.Suspend(true);
    } // Local.Suspend

    // **********************************************************************

    public virtual void Suspend(bool localCall)
    {
        // Suspend and Resume are forwarded without the running-state test that Stop applies. What
        // happens on a task that has not started or has finished is therefore up to BkupTask.
        if (m_BkupTask != null)
        {
            m_BkupTask.Suspend();
        }
    } // LocalBackup.Suspend

    // **********************************************************************

    public virtual void Resume()
    {
        // Keep interface happy
        this.Resume(true);
    } // Local.Resume

    // **********************************************************************

    public virtual void Resume(bool localCall)
    {
        if (m_BkupTask != null)
        {
            m_BkupTask.Resume();
        }
    } // LocalBackup.Resume

    // **********************************************************************

    public virtual void ResumeNoMsging()
    {
        if (m_BkupTask != null)
        {
            // Forwarded like Resume, with only the null check in front.
            m_BkupTask.ResumeNoMsging();
        }
    } // LocalBackup.ResumeNoMsging

    // **********************************************************************

    public virtual bool Join(int timeout)
    {
        // True is returned when there is no task, so a caller waiting on Join(timeout) treats a
        // missing task as already finished.
        bool state = true;

        if (m_BkupTask != null)
        {
            state = m_BkupTask.Join(timeout);
        }

        return state;
    } // LocalBackup.Join

    // **********************************************************************

    public virtual void Join()
    {
        // Returns at once when there is no task. Otherwise it blocks for as long as
        // BkupTask.Join() does.
        if (m_BkupTask != null)
        {
            m_BkupTask.Join();
        }
    } // LocalBackup.Join

    // **********************************************************************

    public virtual ThreadState GetState()
    {
        // Stopped is reported when there is no task, which matches IsAlive returning false in that
        // case.
        ThreadState retVal = ThreadState.Stopped;

        if (m_BkupTask != null)
        {
            retVal = m_BkupTask.GetState();
        }

        return retVal;
    } // LocalBackup.GetState

    // **********************************************************************

    public virtual Exception LastException
    {
        get
        {
            // Null when there is no task. After a failed Initialise has dropped the task, the
            // failure must be taken from that call's exception rather than from here.
            Exception retVal = null;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.LastException;
            }

            return retVal;
        }
    } // LocalBackup.LastException

    // **********************************************************************

    public virtual bool IsAlive
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.IsAlive;
            }

            return retVal;
        }
    } // LocalBackup.IsAlive

    // **********************************************************************

    public virtual bool LocalAbortRequested
    {
        get
        {
            // Reads return false and writes are dropped when there is no task. The other abort and
            // suspend flags below follow the same pattern.
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.LocalAbortRequested;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.LocalAbortRequested = value;
            }
        }
    } // LocalBackup.LocalAbortRequested

    // **********************************************************************

    public virtual bool InternalAbortRequested
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.InternalAbortRequested;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.InternalAbortRequested = value;
            }
        }
    } // LocalBackup.InternalAbortRequested

    // **********************************************************************

    public virtual bool RemoteAbortRequested
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.RemoteAbortRequested;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.RemoteAbortRequested = value;
            }
        }
    } // LocalBackup.RemoteAbortRequested

    // **********************************************************************

    public virtual string Name
    {
        get
        {
            string retVal = null;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.Name;
            }

            return retVal;
        }
    } // LocalBackup.Name

    // **********************************************************************

    public virtual bool AbortRequested
    {
        get
        {
            // Read-only at this level. Only the separate local, internal and remote abort flags
            // can be set through this class.
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.AbortRequested;
            }

            return retVal;
        }
    } // LocalBackup.AbortRequested

    // **********************************************************************

    public virtual bool Suspended
    {
        get
        {
            // The setter writes straight into the task's flag, and is silently dropped when there
            // is no task.
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.Suspended;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.Suspended = value;
            }
        }
    } // LocalBackup.Suspended

    // **********************************************************************

    public virtual bool RemoteSuspendRequested
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.RemoteSuspendRequested;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.RemoteSuspendRequested = value;
            }
        }
    } // LocalBackup.RemoteSuspendRequested

    // **********************************************************************

    public virtual bool LocalSuspendRequested
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.LocalSuspendRequested;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.LocalSuspendRequested = value;
            }
        }
    } // LocalBackup.LocalSuspendRequested

    // **********************************************************************

    public virtual bool SuspendRequested
    {
        get
        {
            // Read-only here like AbortRequested. Only the local and remote suspend flags have
            // setters.
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.SuspendRequested;
            }

            return retVal;
        }
    } // LocalBackup.SuspendRequested

    // **********************************************************************

    public virtual IZalmeliaThread.ZalmeliaThreadState CurrentZalmeliaThreadState
    {
        get
        {
            // Null when there is no task.
            IZalmeliaThread.ZalmeliaThreadState retVal = null;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.CurrentZalmeliaThreadState;
            }

            return retVal;
        }
    } // LocalBackup.CurrentZalmeliaThreadState

    // **********************************************************************

    public virtual IZalmeliaThread.ZalmeliaThreadStateChangeDelegate StateChangeDelegate
    {
        get
        {
            IZalmeliaThread.ZalmeliaThreadStateChangeDelegate retVal = null;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.StateChangeDelegate;
            }

            return retVal;
        }

        set
        {
            // A delegate set before Initialise is lost, because there is no task to hold it. The
            // constructor call in Initialise does not pass it either, so it must be set again
            // after each new Initialise.
            if (m_BkupTask != null)
            {
                m_BkupTask.StateChangeDelegate = value;
            }
        }
    } // LocalBackup.StateChangeDelegate

    // **********************************************************************

    public virtual bool TaskInitialised
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.TaskInitialised;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                // These setters write the task's own lifecycle flags. Initialise and Stop read
                // those flags to decide whether a run is in progress, so changing them changes
                // those decisions.
                m_BkupTask.TaskInitialised = value;
            }
        }
    } // LocalBackup.TaskInitialised

    // **********************************************************************

    public virtual bool TaskStarted
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.TaskStarted;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.TaskStarted = value;
            }
        }
    } // LocalBackup.TaskStarted

    // **********************************************************************

    public virtual bool TaskCompleted
    {
        get
        {
            bool retVal = false;

            if (m_BkupTask != null)
            {
                retVal = m_BkupTask.TaskCompleted;
            }

            return retVal;
        }

        set
        {
            if (m_BkupTask != null)
            {
                m_BkupTask.TaskCompleted = value;
            }
        }
    } // LocalBackup.TaskCompleted

    // **********************************************************************

    [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
        // Returning null gives the remoted object no lease, so remoting does not disconnect it
        // after a timeout. The attribute requires callers to hold Infrastructure permission.
        return null; // Infinite lifetime
    } // LocalBackup.InitializeLifetimeService

    // **********************************************************************

    protected virtual void Dispose(bool disposing)
    {

        // Only the managed path does any work. With disposing false, nothing is released.
        if (disposing)
        {
            ReleaseInstance();
        }
    } // LocalBackup.Dispose

    // **********************************************************************


    public void Dispose()
    {
        this.Dispose(true);
        // The class declares no finalizer, so this call matters only for a subclass that adds one.
        System.GC.SuppressFinalize(this);
    } // LocalBackup.Dispose

    // **********************************************************************

    #endregion
} // LocalBackup
