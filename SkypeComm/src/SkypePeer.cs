#region Using directives

using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;

using ElvaTor;
using IComm;

using SKYPE4COMLib;

#endregion

namespace SkypeComm
{
    /// <summary>
    /// Class implementing connection to a single peer
    /// </summary>
    public partial class SkypePeer : ICommPeer, IDisposable
    {
        #region Public
        /// <summary>
        /// Return the status of an async connect to the remote client
        /// </summary>
        /// <returns>CONNECTING, or NOT_CONNECTED once disposed</returns>
        public virtual ICommPeer.PeerConnectionStatus PeerConnectAsync(string contactName)
        {
            // This method only reports a status: CONNECTING while live, NOT_CONNECTED once
            // disposed.
            ICommPeer.PeerConnectionStatus connectStatus;
            if (!disposed)
            {
                connectStatus = ICommPeer.PeerConnectionStatus.Connecting;
            }
            else
            {
                connectStatus = ICommPeer.PeerConnectionStatus.Disconnected;
            }
            return connectStatus;
        }

        /// <summary>
        /// Shut down a connect async
        /// </summary>
        /// <returns></returns>
        public virtual bool PeerDisconnectAsync()
        {
            // Disconnecting an already disposed peer counts as success, so repeated shutdown calls
            // are harmless.
            if (disposed)
            {
                return true;
            }

            return PeerDisconnectSync();
        }

        /// <summary>
        /// Send a message and return sync (after timeout if necessary)
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual ICommPeer.TxStatus PeerSendMessageSync(PeerMsg msg, Int32 timeoutInMilliseconds)
        {
            // A disposed peer reports BROKEN without touching the stream.
            if (disposed)
            {
                return ICommPeer.TxStatus.Disconnected;
            }

            return sendSkypeMsg(msg, timeoutInMilliseconds);
        }

        /// <summary>
        /// Send a message and return asyncc
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual ICommPeer.TxStatus PeerSendMessageAsync(PeerMsg msg)
        {
            if (disposed)
            {
                return ICommPeer.TxStatus.Disconnected;
            }

            // 30 * 1000 = 30,000 ms, i.e. 30 s. The async send uses the same sendSkypeMsg path as
            // the sync send, capped at this limit.
            const int MAX_TIME_FOR_TRANSMISSION = 30 * 1000;

            return sendSkypeMsg(msg, MAX_TIME_FOR_TRANSMISSION);
        }

        /// <summary>
        /// Called from skype when stream state changed
        /// </summary>
        /// <param name="localStatus"></param>
        public void LocalConnectionStatusCallback(ILocalConnection.LocalConnectionStatus localStatus)
        {
            if (!disposed)
            {
                // A stream id of -1 means no stream yet, and status changes are ignored until one
                // exists.
                if (m_StreamId != -1)
                {
                    try
                    {
                        DiagHelper.LogMessage(DiagSeverity.INFO, getName() + " LocalConnectionStatusCallback: " + localStatus.ToString());
                        
                        // Only CONNECTED counts as connected. Any other status, INITIALISING
                        // included, drops the state to NotConnected. CONNECTED itself only sets
                        // m_SkypeConnected and leaves the connect state as it is. Either way the
                        // connection event is then set so waiting threads re-check.
                        bool connectionStatus = (localStatus == ILocalConnection.LocalConnectionStatus.Connected);

                        m_SkypeConnected = connectionStatus;
                        if (connectionStatus == false)
                        {
                            connectionState = ConnectState.NotConnected;
                        }

                        // ...signal the threads to have a look 
                        m_AllEvents[ConnectionEventIndex].Set();
                    }
                    catch (Exception)
                    {
                        // Can't raise the exception back, we are called via unmanaged code
                    }
                }
            }
        }

        /// <summary>
        /// Return the unique handle string for this peer.
        /// This string is used to uniquely identify this peer connection,
        /// so the client can avoid allowing a single duplex connection being attached
        /// to two listen threads (you don't want that!)
        /// </summary>
        public virtual string PeerHandle
        {
            get
            {
                return m_PeerHandle;
            }
        }

        /// <summary>
        /// Set/return the TX callback delegate.  When set this will be called for each
        /// outgoing block transmitted to the peer.
        /// </summary>
        public virtual ICommPeer.PeerTxCallback PeerTxDelegate
        {
            get
            {
                return m_PeerTxDelegate;
            }
            set
            {
                m_PeerTxDelegate = value;
            }
        }

        /// <summary>
        /// Set/return the RX callback delegate.  When set this will be called for each
        /// block received from the peer.
        /// </summary>
        public virtual ICommPeer.PeerRxCallback PeerRxDelegate
        {
            get
            {
                return m_PeerRxDelegate;
            }
            set
            {
                m_PeerRxDelegate = value;
            }
        }

        /// <summary>
        /// Set/return the connection status callback delegate.
        /// </summary>
        public virtual ICommPeer.PeerConnectionStatusCallback PeerConnectionStatusDelegate
        {
            get
            {
                return m_PeerConnectionStatusDelegate;
            }
            set
            {
                m_PeerConnectionStatusDelegate = value;
            }
        }
        
        /// <summary>
        /// Return the size of the block to transmit.
        /// This size should be written repeatably to a file stream and the
        /// size of the stream should be a multiple of this
        /// </summary>
        public virtual int TxBlockSize
        {
            get
            {
                return m_TxBlockSize;
            }
        }

        /// <summary>
        /// Return the int, that Skype uses to uniquely identify the contact that we talk to.
        /// </summary>
        public virtual int BuddyId
        {
            get
            {
                return m_BuddyId;
            }
        }

        /// <summary>
        /// Return the id we use to uniquely identify this stream.
        /// </summary>
        public virtual int StreamId
        {
            get
            {
                return m_StreamId;
            }
        }

        /// <summary>
        /// Return the connection status of this peer.
        /// </summary>
        public virtual ICommPeer.PeerConnectionStatus ConnectionStatus
        {
            get
            {
                ConnectState localState;
                ICommPeer.PeerConnectionStatus connectionStatus;

                lock (m_StatusMutex)
                {
                    localState = m_ConnectionState;
                }

                // The state is copied under m_StatusMutex and mapped outside the lock. Every state
                // except Connected, including the mid-connect ones, reads as NOT_CONNECTED here.
                if (localState == ConnectState.Connected)
                {
                    connectionStatus = ICommPeer.PeerConnectionStatus.Connected;
                }
                else
                {
                    connectionStatus = ICommPeer.PeerConnectionStatus.Disconnected;
                }
                return connectionStatus;
            }
        }

        /// <summary>
        /// Return the agreed major version with this peer
        /// </summary>
        public virtual int PeerMajorVersion
        {
            get
            {
                return m_PeerMajorVersion;
            }
            set
            {
                m_PeerMajorVersion = value;
            }
        }

        /// <summary>
        /// Return the agreed minor version with this peer
        /// </summary>
        public virtual int PeerMinorVersion
        {
            get
            {
                return m_PeerMinorVersion;
            }
            set
            {
                m_PeerMinorVersion = value;
            }
        }

        /// <summary>
        /// If we get an incorrect message, we attempt error recovery.  We have to start transmitting
        /// a null block which will end up being detected as a size mismatch on the other side.
        /// The other side will then enter error mode.
        /// Both sides then have to wait for a timeout and reset so we're back and aligned.
        /// This keeps a channel id we're trying to recover from.  If it's not a channel we're
        /// trying to recover, we reject it.
        /// </summary>
        /// <param name="channelId"></param>
        public virtual void AbortChannel(int channelId)
        {
            // Keep track of the abort-in-progress state.  When in this state, we attempt to reject all
            // data quickly and easily until we hit some time criteria
            bool channelAdded = false;
            // IsAbortedChannel takes this same lock again, which is allowed because monitors are
            // re-entrant. The check keeps the list free of duplicates.
            lock (m_AbortedChannels)
            {
                if (!IsAbortedChannel(channelId))
                {
                    m_AbortedChannels.Add(channelId);
                    channelAdded = true;
                }
            }
            // The abort event is set on every call, even for a channel already aborted, so waiting
            // threads always wake. Only the first abort of a channel is logged.
            m_AllEvents[AbortEventIndex].Set();

            if (channelAdded)
            {
                int id = channelId;
                DiagHelper.LogMessage(DiagSeverity.INFO, getName() + " AbortChannel:" + id.ToString());
            }
        }

        /// <summary>
        /// Cancel the current attempt to connect
        /// </summary>
        public virtual void AbortIfConnecting()
        {
            // Does nothing unless a PeerConnectSync is in progress. It then sets the abort event.
            if (m_PeerConnectSyncInProgress)
            {
                m_AllEvents[AbortEventIndex].Set();
                DiagHelper.LogMessage(DiagSeverity.INFO, getName() + " Aborted while connecting:");
            }
        }

        /// <summary>
        /// Remove a channel from the abort state
        /// </summary>
        /// <param name="channelId"></param>
        public virtual void ResetChannel(int channelId)
        {
            bool channelAdded = false;
            // channelAdded here records that the channel was removed. Unlike AbortChannel, this
            // sets no event.
            lock (m_AbortedChannels)
            {
                if (IsAbortedChannel(channelId))
                {
                    m_AbortedChannels.Remove(channelId);
                    channelAdded = true;
                }
            }

            if (channelAdded)
            {
                int id = channelId;
                DiagHelper.LogMessage(DiagSeverity.INFO, getName() + " ResetChannel - Abort cleared:" + id.ToString());
            }
        }

        /// <summary>
        /// Return whether the given channel id is in the abort state
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public bool IsAbortedChannel(int channelId)
        {
            bool channelFound = false;
            lock (m_AbortedChannels)
            {
                // AbortChannel never adds a channel twice, so the single Remove in ResetChannel
                // fully clears it.
                channelFound = m_AbortedChannels.Contains(channelId);
            }

            return channelFound;
        }

        /// <summary>
        /// Return the peers name from the handle that skype uses...
        /// </summary>
        public static string GetNameFromSkypeHandle(string handle)
        {
            // The name is the bit before the colon...
            string name = handle.Substring(0, handle.IndexOf(':'));
            // Example: "abc:7" gives "abc". A leading colon gives an empty string, no colon makes
            // Substring throw ArgumentOutOfRangeException, and a null handle throws
            // NullReferenceException.
            return name;
        }
        #endregion

        #region Internal
        #endregion

        #region Private
        #region Properties

        /// <summary>
        /// Check the object is not being or have been disposed and
        /// handle locking.
        /// </summary>
        /// <returns></returns>
        private bool disposed
        {
            get
            {
                bool lockFree = false;
                bool isDisposed = false;
                
                try
                {
                    Monitor.Enter(m_DisposeMutex);
                    lockFree = true;
                    isDisposed = m_Disposed;
                }
                finally
                {
                    if (lockFree)
                    {
                        Monitor.Exit(m_DisposeMutex);
                    }
                }

                return isDisposed;
            }
            set
            {
                // Writes under the same monitor the getter reads, so a reader never sees a
                // half-finished disposal.
                try
                {
                    Monitor.Enter(m_DisposeMutex);
                    m_Disposed = value;
                }
                finally
                {
                    Monitor.Exit(m_DisposeMutex);
                }
            }
        }

        /// <summary>
        /// Skype temporarily refuses to let us send messaages after a file transfer
        /// so I'm going to hold off from sending for a while.
        /// </summary>
        private static long WaitTimeBeforeSendingFirstMessageInMilliseconds = 5 * 1000;

        /// <summary>
        /// Enum to handle managing the state
        /// </summary>
        private enum TxState { Idle, Awaiting_Tx_Start, Awaiting_Tx_Done };

        /// <summary>
        /// Current TX state
        /// </summary>
        private TxState m_TxState;

        /// <summary>
        /// This is set to stop further processing from the worker thread after we've
        /// closed the socket to the peer (due to a setback!)
        /// </summary>
        private bool m_Disposed = false;

        /// <summary>
        /// Mutex for locking on the disposal state
        /// </summary>
        private Mutex m_DisposeMutex = null;

        /// <summary>
        /// Mutex for locking on the peer status
        /// </summary>
        private Mutex m_StatusMutex = null;

        /// <summary>
        /// Enum to handle managing the state
        /// </summary>
        private enum ConnectState
        {
            NotConnected,
            /// <summary>
            /// ConnectIssued through AwaitingConnect all map to CONNECTING in
            /// convertToICommPeerConnectionStatus, yet the public ConnectionStatus reports them as
            /// NOT_CONNECTED.
            /// </summary>
            ConnectIssued,
            Connecting,
            AwaitingStream,
            AwaitingConnect,
            Connected
        };

        /// <summary>
        /// Event indices
        /// </summary>
        private static int RxEventIndex = 0;
        private static int TxEventIndex = 1;
        private static int ConnectionEventIndex = 2;
        private static int AbortEventIndex = 3;
        /// <summary>
        /// Indices into m_AllEvents. NumEvents = 3 + 1 = 4, the array length, so it is correct only
        /// while AbortEventIndex stays the highest index.
        /// </summary>
        private static int NumEvents = AbortEventIndex + 1;

        /// <summary>
        /// Current connect state
        /// </summary>
        private object m_SendingLock;
        private ConnectState m_ConnectionState;
        
        // Looks like we may get multiple threads executing SendMessageAsync so avoid clashes on the FileStream object
        private object m_StreamLock;

        /// <summary>
        /// -1 means no stream yet, and LocalConnectionStatusCallback ignores events in that state.
        /// </summary>
        private int m_StreamId;
        private SkypeConnection m_LocalConnection;
        private Skype m_Skype;
        private Application m_SkypeApp;
        private bool m_SkypeConnected;
        private string m_PeerHandle;
        private ApplicationStream m_Stream;
        private ICommPeer.PeerTxCallback m_PeerTxDelegate = null;
        private ICommPeer.PeerRxCallback m_PeerRxDelegate = null;
        private ICommPeer.PeerConnectionStatusCallback m_PeerConnectionStatusDelegate = null;
        private int m_TxBlockSize;

        // Buddy Id
        private int m_BuddyId;

        // Version
        private int m_PeerMajorVersion;
        private int m_PeerMinorVersion;

        // Statuses
        private int m_LargestMessageSent;
        private int m_LastTxSize;
        private int m_LastRxSize;
        private int m_LastTxQSize;

        // Statistics
        private int m_MaxMessageCount = 0;
        private int m_RxEntryCount = 0;
        private int m_RxProcessedZeroLengthCount = 0;

        private long m_BytesRxed = 0;
        private long m_BytesTxed = 0;
        private long m_TxCount = 0;
        private long m_RxCount = 0;
        private long m_RxCallCount = 0;
        private long m_RxNotOursCount = 0;
        private long m_SendingCount = 0;
        private long m_SendingCompleteCount = 0;
        private long m_NoPartialComplete = 0;
        private long m_TxZeroBytesCount = 0;
        private long m_UnexpectedIdleCount = 0;
        private long m_UnlikelyIdleCount = 0;
        private long m_ConnectTime = 0;

        // Handling for async waits
        private System.Threading.ManualResetEvent[] m_AllEvents;

        private Exception m_LastException = null;

        /// <summary>
        /// List of channels we're in abort state on - currently a simple number but if
        /// we end up needing to have multiple we can fix for that.
        /// </summary>
        private List<int> m_AbortedChannels;

        // Flag to indicate a PeerConnectSync is in progress
        private bool m_PeerConnectSyncInProgress = false;
        #endregion

        #region SkypePeer callback event handlers

        #endregion
        #region Functions
        /// <summary>
        /// Make a name for debug messages...
        /// </summary>
        /// <returns></returns>
        private string getName()
        {
            // Example: handle "abc:7" with stream 3 gives "SkypePeer:abc:7(3)".
            int id = m_StreamId;
            return "SkypePeer:" + m_PeerHandle + "(" + id.ToString() + ")";
        }

        private static ICommPeer.PeerConnectionStatus convertToICommPeerConnectionStatus(ConnectState connectionState)
        {
            switch (connectionState)
            {
                case ConnectState.NotConnected:
                    return ICommPeer.PeerConnectionStatus.Disconnected;
                case ConnectState.ConnectIssued:
                    return ICommPeer.PeerConnectionStatus.Connecting;
                case ConnectState.Connecting:
                    return ICommPeer.PeerConnectionStatus.Connecting;
                case ConnectState.AwaitingStream:
                    return ICommPeer.PeerConnectionStatus.Connecting;
                case ConnectState.AwaitingConnect:
                    return ICommPeer.PeerConnectionStatus.Connecting;
                case ConnectState.Connected:
                    return ICommPeer.PeerConnectionStatus.Connected;
                default:
                    return ICommPeer.PeerConnectionStatus.Unknown;
            }
        }

        /// <summary>
        /// Thread- and status- safe means of reading the connectionState variable
        /// </summary>
        private ConnectState connectionState
        {
            get
            {
                ConnectState localState;
                
                lock (m_StatusMutex)
                {
                    localState = m_ConnectionState;
                }

                return localState;
            }
            set
            {
                lock (m_StatusMutex)
                {
                    // Stamp the time we connect
                    m_ConnectionState = value;
                    // Ticks are 100 ns units of local time, stamped under the same lock as the
                    // state. Writing Connected again, even as a repeat, restamps the time.
                    if (value == ConnectState.Connected)
                    {
                        m_ConnectTime = DateTime.Now.Ticks;
                    }
                }
            }
        }
        #endregion
        #region Data 
        #endregion

        #region Begin overload IDisposable
        /// <summary>
        /// Overridden Disposable function that releases all outstanding resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path calls destroy(). With disposing false, nothing is released
            // here.
            if(disposing)
            {
                destroy();
            }
        }

        /// <summary>
        /// Standard disposable interface
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finaliser is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
