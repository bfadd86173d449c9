using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ElvaTor
{
    /// <summary>
    /// Base of every worker task: runs EntryPoint on its own thread or on the caller's, and keeps the
    /// abort and suspend requests (local, remote, internal) that the worker polls.
    /// </summary>
    public class ZalmeliaThread : IZalmeliaThread, IDisposable
    {
        protected Exception m_LastException;
        protected string m_Name;
        private readonly bool m_SeparateThread;
        private readonly bool m_IsBackgroundTask;
        private Thread m_Thread;
        private bool m_RunStarted;
        private readonly ManualResetEvent m_Finished = new ManualResetEvent(false);
        private readonly object m_Lock = new object();
        private readonly IZalmeliaThread.ZalmeliaThreadState m_State = new IZalmeliaThread.ZalmeliaThreadState();
        private IZalmeliaThread.ZalmeliaThreadStateChangeDelegate m_StateChangeDelegate;

        public ZalmeliaThread(bool separateThread, bool isBackgroundTask, string name)
        {
            m_SeparateThread = separateThread;
            m_IsBackgroundTask = isBackgroundTask;
            m_Name = name;
        }

        /// <summary>
        /// The work of the task; runs once per Start.
        /// </summary>
        public virtual void EntryPoint()
        {
        }

        private void run()
        {
            try
            {
                EntryPoint();
            }
            catch (Exception ex)
            {
                if (m_LastException == null)
                    m_LastException = ex;
                DiagHelper.LogException(DiagSeverity.Error, m_Name + " failed", ex);
            }
            finally
            {
                m_Finished.Set();
            }
        }

        #region Properties
        public IZalmeliaThread.ZalmeliaThreadState CurrentZalmeliaThreadState
        {
            get
            {
                lock (m_Lock)
                {
                    return new IZalmeliaThread.ZalmeliaThreadState
                    {
                        RemoteSuspendRequested = m_State.RemoteSuspendRequested,
                        LocalSuspendRequested = m_State.LocalSuspendRequested,
                        SuspendRequested = SuspendRequested,
                        Suspended = m_State.Suspended,
                        RemoteAbortRequested = m_State.RemoteAbortRequested,
                        LocalAbortRequested = m_State.LocalAbortRequested,
                        AbortRequested = AbortRequested,
                        InternalAbortRequested = m_State.InternalAbortRequested
                    };
                }
            }
        }

        public IZalmeliaThread.ZalmeliaThreadStateChangeDelegate StateChangeDelegate
        {
            get { return m_StateChangeDelegate; }
            set { m_StateChangeDelegate = value; }
        }

        public Exception LastException
        {
            get { return m_LastException; }
        }

        public bool IsAlive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_Thread != null ? m_Thread.IsAlive : (m_RunStarted && !m_Finished.WaitOne(0)); }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public bool LocalAbortRequested
        {
            get { return m_State.LocalAbortRequested; }
            set { setFlag(ref m_State.LocalAbortRequested, value); }
        }

        public bool RemoteAbortRequested
        {
            get { return m_State.RemoteAbortRequested; }
            set { setFlag(ref m_State.RemoteAbortRequested, value); }
        }

        public bool InternalAbortRequested
        {
            get { return m_State.InternalAbortRequested; }
            set { setFlag(ref m_State.InternalAbortRequested, value); }
        }

        public bool AbortRequested
        {
            get { return m_State.LocalAbortRequested || m_State.RemoteAbortRequested || m_State.InternalAbortRequested; }
        }

        public virtual bool Suspended
        {
            get { return m_State.Suspended; }
            set { setFlag(ref m_State.Suspended, value); }
        }

        public bool RemoteSuspendRequested
        {
            get { return m_State.RemoteSuspendRequested; }
            set { setFlag(ref m_State.RemoteSuspendRequested, value); }
        }

        public bool LocalSuspendRequested
        {
            get { return m_State.LocalSuspendRequested; }
            set { setFlag(ref m_State.LocalSuspendRequested, value); }
        }

        public bool SuspendRequested
        {
            get { return m_State.LocalSuspendRequested || m_State.RemoteSuspendRequested; }
        }

        public bool TaskInitialised { get; set; }
        public bool TaskStarted { get; set; }
        public bool TaskCompleted { get; set; }
        #endregion

        private void setFlag(ref bool flag, bool value)
        {
            lock (m_Lock)
            {
                if (flag == value)
                    return;
                flag = value;
                Monitor.PulseAll(m_Lock);
            }
            IZalmeliaThread.ZalmeliaThreadStateChangeDelegate notify = m_StateChangeDelegate;
            if (notify != null)
            {
                try
                {
                    notify(CurrentZalmeliaThreadState, m_Name);
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, m_Name + " state change notification failed", ex);
                }
            }
        }

        #region CoreMethods
        /// <summary>
        /// Runs EntryPoint, on a new thread when the task was made with separateThread, else on the caller's.
        /// </summary>
        public void Start()
        {
            m_Finished.Reset();
            m_RunStarted = true;
            if (m_SeparateThread)
            {
                m_Thread = new Thread(new ThreadStart(run));
                m_Thread.Name = m_Name;
                m_Thread.IsBackground = m_IsBackgroundTask;
                m_Thread.Start();
            }
            else
            {
                run();
            }
        }

        public virtual void Stop([MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            if (isLocal)
                LocalAbortRequested = true;
            else
                RemoteAbortRequested = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// A stop the task asks of itself.
        /// </summary>
        public void StopInternal([MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            InternalAbortRequested = true;
            Stop(isLocal);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Join(int timeout)
        {
            if (m_Thread != null)
                return m_Thread.Join(timeout);
            return !m_RunStarted || m_Finished.WaitOne(timeout);
        }

        public void Join()
        {
            Join(Timeout.Infinite);
        }

        public void Suspend()
        {
            Suspend(true);
        }

        public virtual void Suspend([MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            if (isLocal)
                LocalSuspendRequested = true;
            else
                RemoteSuspendRequested = true;
        }

        public void Resume()
        {
            Resume(true);
        }

        public virtual void Resume([MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            if (isLocal)
                LocalSuspendRequested = false;
            else
                RemoteSuspendRequested = false;
        }

        /// <summary>
        /// Clears every suspend request without the messaging a subclass adds to Resume.
        /// </summary>
        public void ResumeNoMsging()
        {
            LocalSuspendRequested = false;
            RemoteSuspendRequested = false;
        }

        /// <summary>
        /// Blocks the worker while a suspend is requested and no abort is.
        /// </summary>
        public void CheckSuspend()
        {
            if (!SuspendRequested || AbortRequested)
                return;
            Suspended = true;
            lock (m_Lock)
            {
                while (SuspendRequested && !AbortRequested)
                    Monitor.Wait(m_Lock, 1000);
            }
            Suspended = false;
        }

        public ThreadState GetState()
        {
            if (m_Thread != null)
                return m_Thread.ThreadState;
            return IsAlive ? ThreadState.Running : (m_RunStarted ? ThreadState.Stopped : ThreadState.Unstarted);
        }
        #endregion

        public virtual void Dispose()
        {
            m_Finished.Close();
            GC.SuppressFinalize(this);
        }
    }
}
