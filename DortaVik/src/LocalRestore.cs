/*
 * Wraps a single RestoreTask in an object that .NET Remoting can hand to clients by reference, so
 * callers can set up, start, stop, suspend, resume and watch a restore. Initialise rebuilds the
 * task from a long argument list and must come before Start. Whenever no task is held, control
 * methods do nothing and queries return idle defaults such as false, null, true from Join(int) and
 * Stopped from GetState. Every other member passes through to the held task. The constructor
 * publishes the instance through a static field that Dispose clears.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Net.Security;
using System.Security.Principal;
using System.Management;
using System.Management.Instrumentation;
using System.Threading;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;

using BackupTasks;
using ZalmeliaException = ElvaTor.ZalmeliaException;
using ZalmeliaThread = ElvaTor.ZalmeliaThread;
using ElvaTor;
using ZalvoRix;
using LocalCtrl;
using LanleVik;

using IComm;
using DortaVik;
using PelteRel;

using System.Configuration.Install;

/// <summary>
/// Local restore
/// </summary>
public class LocalRestore : MarshalByRefObject, IDortaVikLocalRestore, IDisposable
{
    /// <summary>
    /// Class constructor
    /// </summary>
    public LocalRestore()
    {
        // Leaving the task null until Initialise is what gives every member below its idle
        // fallback.
        m_RestoreTask = null;
        // Each constructor overwrites the shared static field, so it refers to the most recently
        // built instance until any instance is disposed.
        m_RestoreObject = this;
    }
    
    /// <summary>
    /// Clear the restore object
    /// </summary>
    private void ClearRestoreObject()
    {
        // Called only from the disposing path; the task field is left as it is.
        m_RestoreObject = null;
    }
    
    /// <summary>
    /// Ovveride initialise lifetime service
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, Flags=SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
        // Returning a null lease keeps .NET Remoting from ever expiring this object, so client
        // proxies stay usable while the host holds it; callers need Infrastructure permission.
        return null;
    }
    
    /// <summary>
    /// Dispose method for multiuse
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        // Only the explicit Dispose path clears the static field; when isDisposing is false
        // nothing is done.
        if(isDisposing)
        {
            ClearRestoreObject();
        }
    }
    
    /// <summary>
    /// Public Dispose method
    /// </summary>
    public void Dispose()
    {
        // Disposal does not stop the restore, so a task still running keeps running unless Stop
        // and Join are called first.
        Dispose(true);
        // Tells the garbage collector that no finalizer needs to run, since cleanup has already
        // happened.
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Initialise restore task
    /// </summary>
    public virtual void Initialise(bool calculateRestoreSizeOnly, bool separateThread, bool isBackgroundTask, string lcfGroupFilename, string deletedLcfGroupFilename, string bkupIndexFilename, string bkupFilesPath, ZalmeliaSecrets secretData, bool createFolders, bool overwriteFiles, long restoreTime, RestoreTask.FileRestoreDelegate fileRestoreDelegate, RestoreTask.FolderRestoreDelegate folderRestoreDelegate, RestoreTask.ProgressDelegate progressDelegate, Redirector redirector, string alternateRestorePath, string diffPathAndExeFilename)
    {
        try
        {
            // On the first Initialise the field is null and the stop step is skipped.
            if(null != m_RestoreTask)
            {
                // Running means initialised, started and not completed; only then must the old
                // restore be stopped before a new one can replace it.
                if((m_RestoreTask.TaskInitialised)
                && (m_RestoreTask.TaskStarted)
                &&!(m_RestoreTask.TaskCompleted))
                {
                    m_RestoreTask.Stop();
                    // Gives the old restore up to 10000 milliseconds, i.e. 10 seconds, to end; if
                    // it finishes after 4 seconds it is replaced, but if it is still running at 10
                    // seconds the exception below is thrown.
                    m_RestoreTask.Join(10000);
                    if(!m_RestoreTask.TaskCompleted)
                    {
                        // Throwing here leaves the running restore in place and discards every
                        // setting passed to this call.
                        throw new ZalmeliaException("Zalmelia service restore task could not be stopped");
                    }
                }
            }
            // Arguments go in a different order from this method's own list: redirector moves
            // after progressDelegate, calculateRestoreSizeOnly goes last, and a null and three
            // zeros fill constructor parameters this wrapper does not take from callers; the task
            // is built here but not started.
            m_RestoreTask = new RestoreTask(separateThread, isBackgroundTask, lcfGroupFilename, deletedLcfGroupFilename, bkupIndexFilename, bkupFilesPath, secretData, createFolders, overwriteFiles, restoreTime, fileRestoreDelegate, folderRestoreDelegate, progressDelegate, redirector, alternateRestorePath, diffPathAndExeFilename, null, 0, 0, 0, calculateRestoreSizeOnly);
        }
        catch(Exception)
        {
            // Any throw, whether from the stop check or from the constructor, leaves no task,
            // unless the previous task is still running, which is kept so it can still be stopped.
            // Without a task, every later call falls back to the idle defaults below.
            if(!((null != m_RestoreTask)
            && (m_RestoreTask.TaskInitialised)
            && (m_RestoreTask.TaskStarted)
            &&!(m_RestoreTask.TaskCompleted)))
            {
                m_RestoreTask = null;
            }
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }
    
    /// <summary>
    /// Start restore task
    /// </summary>
    public virtual void Start()
    {
        // Does nothing without a task, and reports nothing either.
        if(null != m_RestoreTask)
        {
            m_RestoreTask.Start();
        }
    }
    
    /// <summary>
    /// Stop restore task
    /// </summary>
    public virtual void Stop(bool localCall)
    {
        if(null != m_RestoreTask)
        {
            // Only a restore that passes the running test is stopped, so a finished or
            // never-started one is left alone.
            if((m_RestoreTask.TaskInitialised)
            && (m_RestoreTask.TaskStarted)
            &&!(m_RestoreTask.TaskCompleted))
            {
                m_RestoreTask.Stop();
            }
        }
    }
    
    /// <summary>
    /// Stop restore task
    /// </summary>
    public virtual void Stop()
    {
        // Forwards to the overload with true.
        Stop(true);
    }
    
    /// <summary>
    /// Suspend restore task
    /// </summary>
    public virtual void Suspend(bool localCall)
    {
        // Unlike Stop, Suspend is forwarded whenever a task exists, regardless of its flags.
        if(null != m_RestoreTask)
        {
            m_RestoreTask.Suspend();
        }
    }
    
    /// <summary>
    /// Suspend restore task
    /// </summary>
    public virtual void Suspend()
    {
        Suspend(true);
    }
    
    /// <summary>
    /// Resume restore task
    /// </summary>
    public virtual void Resume(bool localCall)
    {
        // Forwarded whenever a task exists, following the same rule as Suspend.
        if(null != m_RestoreTask)
        {
            m_RestoreTask.Resume();
        }
    }
    
    /// <summary>
    /// Resume restore task
    /// </summary>
    public virtual void Resume()
    {
        Resume(true);
    }
    
    /// <summary>
    /// Resume restore task - no messaging
    /// </summary>
    public virtual void ResumeNoMsging()
    {
        if(null != m_RestoreTask)
        {
            // Uses the task's ResumeNoMsging instead of Resume; the only check here is that a task
            // exists.
            m_RestoreTask.ResumeNoMsging();
        }
    }
    
    /// <summary>
    /// Join restore task
    /// </summary>
    public virtual bool Join(int timeout)
    {
        if(null != m_RestoreTask)
        {
            return m_RestoreTask.Join(timeout);
        }		
        // With no task, true is returned at once, as if the wait had succeeded.
        return true;
    }
    
    /// <summary>
    /// Join restore task
    /// </summary>
    public virtual void Join()
    {
        try
        {
            // Waits without a time limit; returns at once when no task is held.
            if(null != m_RestoreTask)
            {
                m_RestoreTask.Join();
            }
        }
        finally
        {
        }
    }
    
    /// <summary>
    /// Get restore task state
    /// </summary>
    public virtual ThreadState GetState()
    {
        if(null != m_RestoreTask)
        {
            return m_RestoreTask.GetState();
        }
        // An uninitialised wrapper reports Stopped so it reads as not running.
        return ThreadState.Stopped;
    }
    
    /// <summary>
    /// Last exception
    /// </summary>
    public virtual Exception LastException
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.LastException;
            }
            // Null covers both no task and a task with no recorded exception.
            return null;
        }
    }
    
    /// <summary>
    /// Is alive
    /// </summary>
    public virtual bool IsAlive
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.IsAlive;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Local abort requested
    /// </summary>
    public virtual bool LocalAbortRequested
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.LocalAbortRequested;
            }
            return false;
        }
        set
        {
            // Every flag setter drops its value when no task exists, so flags set before
            // Initialise never reach the restore it builds.
            if(null != m_RestoreTask)
            {
                m_RestoreTask.LocalAbortRequested = value;
            }
        }
    }
    
    /// <summary>
    /// Internal abort requested
    /// </summary>
    public virtual bool InternalAbortRequested
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.InternalAbortRequested;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                // Like the other flags, this value lives only in the current task and is lost when
                // Initialise replaces it.
                m_RestoreTask.InternalAbortRequested = value;
            }
        }
     }
    /// <summary>
    /// Remote abort requested
    /// </summary>
    public virtual bool RemoteAbortRequested
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.RemoteAbortRequested;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                m_RestoreTask.RemoteAbortRequested = value;
            }
        }
    }
    
    /// <summary>
    /// Name
    /// </summary>
    public virtual string Name
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.Name;
            }
            // Null when no task exists.
            return null;
        }
    }
    
    /// <summary>
    /// Abort requested
    /// </summary>
    public virtual bool AbortRequested
    {
        // Read-only here; no setter is offered for this flag.
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.AbortRequested;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Suspended
    /// </summary>
    public virtual bool Suspended
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.Suspended;
            }
            return false;
        }
        set
        {
            // Writes the task's flag directly, without going through Suspend or Resume.
            if(null != m_RestoreTask)
            {
                m_RestoreTask.Suspended = value;
            }
        }
    }
    
    /// <summary>
    /// Remote suspend requested
    /// </summary>
    public virtual bool RemoteSuspendRequested
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.RemoteSuspendRequested;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                m_RestoreTask.RemoteSuspendRequested = value;
            }
        }
    }
    
    /// <summary>
    /// Local suspend requested
    /// </summary>
    public virtual bool LocalSuspendRequested
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.LocalSuspendRequested;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                m_RestoreTask.LocalSuspendRequested = value;
            }
        }
    }
    
    /// <summary>
    /// Suspend requested
    /// </summary>
    public virtual bool SuspendRequested
    {
        // Read-only here, like AbortRequested.
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.SuspendRequested;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Current zalmelia thread state
    /// </summary>
    public virtual IZalmeliaThread.ZalmeliaThreadState CurrentZalmeliaThreadState
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.CurrentZalmeliaThreadState;
            }
            // Null means there is no task, not a state reported by one.
            return null;
        }
    }
    
    /// <summary>
    /// State change delegate
    /// </summary>
    public virtual IZalmeliaThread.ZalmeliaThreadStateChangeDelegate StateChangeDelegate
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.StateChangeDelegate;
            }
            return null;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                // Each Initialise builds a fresh task without copying this delegate from the old
                // one, so it must be reassigned after every Initialise.
                m_RestoreTask.StateChangeDelegate = value;
            }
        }
    }
    
    /// <summary>
    /// Task initialised
    /// </summary>
    public virtual bool TaskInitialised
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.TaskInitialised;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                // These three flags make up the running test in Initialise and Stop, so writing
                // them changes whether those methods stop the restore.
                m_RestoreTask.TaskInitialised = value;
            }
        }
    }
    
    /// <summary>
    /// Task started
    /// </summary>
    public virtual bool TaskStarted
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.TaskStarted;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                m_RestoreTask.TaskStarted = value;
            }
        }
    }
    
    /// <summary>
    /// Task completed
    /// </summary>
    public virtual bool TaskCompleted
    {
        get
        {
            if(null != m_RestoreTask)
            {
                return m_RestoreTask.TaskCompleted;
            }
            return false;
        }
        set
        {
            if(null != m_RestoreTask)
            {
                // Setting this to true makes Stop skip the restore and lets Initialise replace it
                // without stopping or waiting.
                m_RestoreTask.TaskCompleted = value;
            }
        }
    }
    
    /// <summary>
    /// Restore object
    /// </summary>
    public static LocalRestore m_RestoreObject = null;
    
    /// <summary>
    /// The one restore this wrapper controls; null before the first successful Initialise and after
    /// a failed one that found no running task.
    /// </summary>
    private RestoreTask m_RestoreTask;
    private BackupIndex m_Bkind;
}
