/*
 * Defines the contract for a controllable worker thread that callers start, stop, suspend, resume
 * and join, and whose state can be read back as a set of flags. Stop, Suspend and Resume each have
 * an overload taking an isLocal flag. The Local and Remote request flags are settable, but
 * AbortRequested and SuspendRequested are read-only. Changes can be reported through a settable
 * callback that receives a ZalmeliaThreadState snapshot and the thread's name.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
namespace ElvaTor
{
    #region IZalmeliaThread
    public interface IZalmeliaThread
    {
        #region Delegates
        #region ZalmeliaThreadStateChangeDelegate
        /// <summary>
        /// A new instance has every flag false, meaning nothing is requested or suspended. The
        /// Serializable attribute lets formatters that require it copy the object.
        /// </summary>
        [Serializable]
        public class ZalmeliaThreadState
        {
            public System.Boolean RemoteSuspendRequested = false;
            public System.Boolean LocalSuspendRequested = false;
            public System.Boolean SuspendRequested = false;
            public System.Boolean Suspended = false;
            public System.Boolean RemoteAbortRequested = false;
            public System.Boolean LocalAbortRequested = false;
            public System.Boolean AbortRequested = false;
            public System.Boolean InternalAbortRequested = false;
        }
        /// <summary>
        /// The thread name is passed with the state, so one handler attached to several threads can
        /// tell which thread's state changed.
        /// </summary>
        public delegate void ZalmeliaThreadStateChangeDelegate(ZalmeliaThreadState newThreadState, String threadName);
        #endregion
        #endregion


        #region Properties

        #region CurrentZalmeliaThreadState
        ZalmeliaThreadState CurrentZalmeliaThreadState { get; }
        #endregion

        #region StateChageDelegate
        ZalmeliaThreadStateChangeDelegate StateChangeDelegate { get; set; }
        #endregion

        #endregion

        #region CoreMethods

        #region Start
        void Start();
        #endregion

        #region Stop
        /// <summary>
        /// UnmanagedType.U1 marshals the Boolean as a single byte instead of the default four-byte
        /// Win32 BOOL when the member is called through interop. The same applies to every U1
        /// attribute below.
        /// </summary>
        void Stop([MarshalAs(UnmanagedType.U1)] Boolean isLocal);
        void Stop();
        #endregion

        #region Join
        [return: MarshalAs(UnmanagedType.U1)]
        Boolean Join(Int32 timeout);
        void Join();
        #endregion

        #region Suspend
        void Suspend();
        void Suspend([MarshalAs(UnmanagedType.U1)] Boolean isLocal);
        #endregion

        #region Resume
        void Resume();
        void Resume([MarshalAs(UnmanagedType.U1)] Boolean isLocal);
        void ResumeNoMsging();
        #endregion

        #region GetState
        /// <summary>
        /// Returns the standard System.Threading.ThreadState value rather than the
        /// ZalmeliaThreadState flags.
        /// </summary>
        ThreadState GetState();
        #endregion

        #endregion

        #region ExposedThreadProperties
        Exception LastException { get; }
        #region IsAlive
        Boolean IsAlive { [return: MarshalAs(UnmanagedType.U1)] get; }
        #endregion

        Boolean LocalAbortRequested { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        Boolean RemoteAbortRequested { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        Boolean InternalAbortRequested { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        String Name { get; }

        /// <summary>
        /// Unlike the Local, Remote and Internal abort flags, this has no setter, so the contract
        /// gives callers no way to set it directly.
        /// </summary>
        Boolean AbortRequested { [return: MarshalAs(UnmanagedType.U1)] get; }

        #region Suspended
        Boolean Suspended { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        #endregion

        Boolean RemoteSuspendRequested { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        Boolean LocalSuspendRequested { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// Read-only like AbortRequested, while the Local and Remote suspend flags above can be
        /// written.
        /// </summary>
        Boolean SuspendRequested { [return: MarshalAs(UnmanagedType.U1)] get; }
        #endregion

        #region InternalPrarmeters
        Boolean TaskInitialised { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        Boolean TaskStarted { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        Boolean TaskCompleted { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
        #endregion
    }
    #endregion
}
