/*
 * Wraps a single CheckDeletedTask in an object that .NET Remoting can hand to clients by
 * reference, so local or remote callers can set it up, start, stop, suspend, resume and watch it.
 * Initialise builds the task and must come before Start. Until it succeeds, or after a failed call
 * drops the task, every control method does nothing and every query returns an idle default:
 * false, null, true from Join(int) and Stopped from GetState. All other calls pass straight
 * through to the held task, so its own flags decide what they mean. The constructor also publishes
 * the instance through a static field that Dispose clears.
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
/// Local check deleted
/// </summary>
public class LocalCheckDeleted : MarshalByRefObject, IDortaVikLocalCheckDeleted, IDisposable
{
    /// <summary>
    /// Class constructor
    /// </summary>
    public LocalCheckDeleted()
    {
        // No task exists until Initialise runs, and that null is what sends every member below to
        // its idle default.
        m_CheckDeletedTask = null;
        // Publishes this instance in the shared static field; with several instances, the field
        // holds whichever was constructed last, until any of them is disposed.
        m_CheckDeletedObject = this;
    }
    
    /// <summary>
    /// Clear the check deleted object
    /// </summary>
    private void ClearCheckDeletedObject()
    {
        // Only the disposing path calls this; a later constructor is the only other thing that
        // changes the static field.
        m_CheckDeletedObject = null;
    }
    
    /// <summary>
    /// Ovveride initialise lifetime service
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, Flags=SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
        // A null lease tells .NET Remoting never to expire this object, so a client's proxy stays
        // usable for as long as the host keeps it; the attribute demands Infrastructure permission
        // from callers of this override.
        return null;
    }
    
    /// <summary>
    /// Dispose method for multiuse
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        // Only an explicit Dispose call clears the static reference; when isDisposing is false
        // nothing happens.
        if(isDisposing)
        {
            ClearCheckDeletedObject();
        }
    }
    
    /// <summary>
    /// Public Dispose method
    /// </summary>
    public void Dispose()
    {
        // Disposal leaves the held task untouched, so a running check keeps going unless Stop and
        // Join are called first.
        Dispose(true);
        // Cleanup is already done, so the garbage collector is told not to run a finalizer for
        // this object.
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Initialise check deleted task
    /// </summary>
    public virtual void Initialise(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath, ZalmeliaSecrets secretData, Redirector redirector, CheckDeletedTask.ProgressDelegate progressDelegate)
    {
        try
        {
            // A null field means this is the first Initialise, so there is nothing to stop before
            // building the task.
            if(null != m_CheckDeletedTask)
            {
                // A task counts as running only when it is initialised, started and not yet
                // completed; a task that finished or was never started is replaced without being
                // stopped.
                if((m_CheckDeletedTask.TaskInitialised)
                && (m_CheckDeletedTask.TaskStarted)
                &&!(m_CheckDeletedTask.TaskCompleted))
                {
                    m_CheckDeletedTask.Stop();
                    // Waits at most 10000 milliseconds, i.e. 10 seconds; for example, a task that
                    // ends after 3 seconds lets Join return early, TaskCompleted reads true and
                    // the new task replaces it, while one still busy at 10 seconds reaches the
                    // throw below.
                    m_CheckDeletedTask.Join(10000);
                    if(!m_CheckDeletedTask.TaskCompleted)
                    {
                        // Throwing here means no new task is built and the settings passed to this
                        // call are discarded.
                        throw new ZalmeliaException("Zalmelia service check deleted file task could not be stopped");
                    }
                }
            }
            // The new task is only constructed here, not started, so the caller must still call
            // Start; the previous task object is no longer reachable through this wrapper.
            m_CheckDeletedTask = new CheckDeletedTask(separateThread, isBackgroundTask, bkupIndexFilename, bkupFilesPath, secretData, redirector, progressDelegate);
        }
        catch(Exception)
        {
            // Any throw, whether from the stop check or from the constructor, leaves no task,
            // unless the previous task is still running, which is kept so it can still be stopped.
            // Without a task, every later call falls back to the idle defaults below.
            if(!((null != m_CheckDeletedTask)
            && (m_CheckDeletedTask.TaskInitialised)
            && (m_CheckDeletedTask.TaskStarted)
            &&!(m_CheckDeletedTask.TaskCompleted)))
            {
                m_CheckDeletedTask = null;
            }
            // A bare throw keeps the original exception and its stack trace, so the caller sees
            // why initialisation failed.
            throw;
        }
    }
    
    /// <summary>
    /// Start check deleted task
    /// </summary>
    public virtual void Start()
    {
        // Without a successful Initialise this call does nothing and raises no error.
        if(null != m_CheckDeletedTask)
        {
            m_CheckDeletedTask.Start();
        }
    }
    
    /// <summary>
    /// Stop check deleted task
    /// </summary>
    public virtual void Stop(bool localCall)
    {
        if(null != m_CheckDeletedTask)
        {
            // Unlike Suspend and Resume, Stop reaches the task only when the same three-flag
            // running test used by Initialise passes, so stopping a finished or never-started task
            // does nothing.
            if((m_CheckDeletedTask.TaskInitialised)
            && (m_CheckDeletedTask.TaskStarted)
            &&!(m_CheckDeletedTask.TaskCompleted))
            {
                m_CheckDeletedTask.Stop();
            }
        }
    }
    
    /// <summary>
    /// Stop check deleted task
    /// </summary>
    public virtual void Stop()
    {
        // Forwards to the overload with true.
        Stop(true);
    }
    
    /// <summary>
    /// Suspend check deleted task
    /// </summary>
    public virtual void Suspend(bool localCall)
    {
        // Suspend is forwarded whenever a task exists, whatever its flags say, so its effect on an
        // idle task depends on the task alone.
        if(null != m_CheckDeletedTask)
        {
            m_CheckDeletedTask.Suspend();
        }
    }
    
    /// <summary>
    /// Suspend check deleted task
    /// </summary>
    public virtual void Suspend()
    {
        Suspend(true);
    }
    
    /// <summary>
    /// Resume check deleted task
    /// </summary>
    public virtual void Resume(bool localCall)
    {
        // Forwarded whenever a task exists, with the same flag-free rule as Suspend.
        if(null != m_CheckDeletedTask)
        {
            m_CheckDeletedTask.Resume();
        }
    }
    
    /// <summary>
    /// Resume check deleted task
    /// </summary>
    public virtual void Resume()
    {
        Resume(true);
    }
    
    /// <summary>
    /// Resume check deleted task - no messaging
    /// </summary>
    public virtual void ResumeNoMsging()
    {
        if(null != m_CheckDeletedTask)
        {
            // Goes through the task's ResumeNoMsging instead of its Resume; the wrapper's only
            // check is still that a task exists.
            m_CheckDeletedTask.ResumeNoMsging();
        }
    }
    
    /// <summary>
    /// Join
    /// </summary>
    public virtual bool Join(int timeout)
    {
        // With no task there is nothing to wait for, so true comes back at once, as if the wait
        // had succeeded.
        if(null != m_CheckDeletedTask)
        {
            return m_CheckDeletedTask.Join(timeout);
        }		
        return true;
    }
    
    /// <summary>
    /// Join
    /// </summary>
    public virtual void Join()
    {
        try
        {
            // Blocks with no time limit until the task ends; with no task it returns at once.
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.Join();
            }
        }
        finally
        {
        }
    }
    
    /// <summary>
    /// Get state
    /// </summary>
    public virtual ThreadState GetState()
    {
        if(null != m_CheckDeletedTask)
        {
            return m_CheckDeletedTask.GetState();
        }
        // A missing task is reported as Stopped, so an uninitialised wrapper reads as not running.
        return ThreadState.Stopped;
    }
    
    /// <summary>
    /// Last exception
    /// </summary>
    public virtual Exception LastException
    {
        get
        {
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.LastException;
            }
            // Null here means either no task exists or the task has recorded no exception; the two
            // cases cannot be told apart through this property.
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.IsAlive;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.LocalAbortRequested;
            }
            return false;
        }
        set
        {
            // Setters on all the flag properties drop the value when no task exists, so a flag set
            // before Initialise is not carried into the task it builds.
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.LocalAbortRequested = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.InternalAbortRequested;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                // Same pass-through rule as the other abort flags; the value lives only in the
                // current task.
                m_CheckDeletedTask.InternalAbortRequested = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.RemoteAbortRequested;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                // A value set here belongs to the current task and is not copied into the next one
                // when Initialise replaces it.
                m_CheckDeletedTask.RemoteAbortRequested = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.Name;
            }
            // Null when no task exists, so callers that display the name must allow for it.
            return null;
        }
    }
    
    /// <summary>
    /// Abort requested
    /// </summary>
    public virtual bool AbortRequested
    {
        // Read-only here; the wrapper exposes no way to set it directly.
        get
        {
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.AbortRequested;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.Suspended;
            }
            return false;
        }
        set
        {
            // Writes the task's flag directly instead of calling Suspend or Resume.
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.Suspended = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.RemoteSuspendRequested;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.RemoteSuspendRequested = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.LocalSuspendRequested;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.LocalSuspendRequested = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.SuspendRequested;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.CurrentZalmeliaThreadState;
            }
            // Null stands for no task, distinct from any state the task itself reports.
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.StateChangeDelegate;
            }
            return null;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                // A delegate assigned before Initialise is lost, and Initialise does not copy one
                // from the old task to the new one, so it must be set again after each Initialise.
                m_CheckDeletedTask.StateChangeDelegate = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.TaskInitialised;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                // TaskInitialised, TaskStarted and TaskCompleted together form the running test in
                // Initialise and Stop, so writing any of them changes whether those methods stop
                // the task.
                m_CheckDeletedTask.TaskInitialised = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.TaskStarted;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                m_CheckDeletedTask.TaskStarted = value;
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
            if(null != m_CheckDeletedTask)
            {
                return m_CheckDeletedTask.TaskCompleted;
            }
            return false;
        }
        set
        {
            if(null != m_CheckDeletedTask)
            {
                // Setting TaskCompleted to true makes Stop skip the task and lets Initialise
                // replace it without stopping or waiting for it.
                m_CheckDeletedTask.TaskCompleted = value;
            }
        }
    }
    
    /// <summary>
    /// Check deleted object
    /// </summary>
    public static LocalCheckDeleted m_CheckDeletedObject = null;
    
    /// <summary>
    /// The one task this wrapper controls; replaced by each successful Initialise, null before the
    /// first one and after a failed one that found no running task.
    /// </summary>
    private CheckDeletedTask m_CheckDeletedTask;
    private BackupIndex m_Bkind;
}
