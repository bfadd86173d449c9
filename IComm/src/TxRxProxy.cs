/*
 * Routes file transfers, stream transfers and control messages over numbered channels that all
 * share one supplied peer. Initialise stores the peer and builds the channel map. It creates
 * channel 0 for control and channel 222 for a ping-pong watchdog. After that, each public call
 * resolves a channel id through getChannelData and hands the work to that channel's FileTx, FileRx
 * or MsgTxRx. Channel state is guarded by locking the map, and the disposed flag by locking
 * m_DisposeMutex. Most calls throw until Initialise has run; after Close or Dispose they return
 * Disposed, false, null or zero instead.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using ElvaTor;

namespace IComm
{
    public partial class TxRxProxy : IComm.ICommTxRxProxy, IDisposable
    {
        /// <summary>
        /// Set only in Close's finally block, and read through the disposed property so that each
        /// read happens under the m_DisposeMutex lock.
        /// </summary>
        private bool m_Disposed = false;
        /// <summary>
        /// Used here only as a Monitor lock object, not waited on as a wait handle. DisposeImpl
        /// disposes it and sets it to null, after which the disposed property reads the flag
        /// without locking.
        /// </summary>
        private Mutex m_DisposeMutex = new Mutex(false);

        // -1 is the special channelId which tells the TxRxProxy to
        // allocate a channel id instead of use an already existing one
        private static int m_AllocateChannelIdForMe = -1;

        // 30 secs wait for pong response by default
        private static int DefaultPongWaitTime = 30000;

        // 125 secs timeout for peer response when waiting for API response by default
        private static long DefaultPeerTimeout = 125000;

        // Inner class to store data about each channel
        private class ChannelData : IDisposable
        {
            public static long DefaultPeerTimeout = 125000;

            /// <summary>
            /// Each channel's FileTx and FileRx were built on the same MsgTxRx and Channel in
            /// createChannelSync, and this object owns them all: Dispose aborts the three IO
            /// objects and disposes the Channel.
            /// </summary>
            private FileTx m_FileTx;
            private FileRx m_FileRx;
            private MsgTxRx m_MsgTxRx;
            private Channel m_Channel;
            private ICommPeer m_Peer;
            private Stream m_CurrentStream = null;
            private int m_ChannelId;
            private bool m_Disposed;
            /// <summary>
            /// The in-use flags and the remote session id are written by the proxy while it holds
            /// the map lock, through SetLocalChannelState, SetRemoteChannelState and
            /// ResetAllRemoteChannelInUseFlags.
            /// </summary>
            private bool m_LocalIsInUse = false;
            private bool m_RemoteIsInUse = false;
            private ushort m_RemoteSessionId = 0;
            /// <summary>
            /// Every flag starts cleared and the remote session id starts at 0, so a new channel
            /// reads as idle on both sides until one of the proxy's channel-state setters changes
            /// it.
            /// </summary>
            public ChannelData(FileTx fileTx, FileRx fileRx, MsgTxRx msgTxRx, Channel channel, ICommPeer peer, int channelId)
            {
                m_FileTx = fileTx;
                m_FileRx = fileRx;
                m_MsgTxRx = msgTxRx;
                m_Channel = channel;
                m_Peer = peer;
                m_ChannelId = channelId;
                m_Disposed = false;
                m_LocalIsInUse = false;
                m_RemoteIsInUse = false;
                m_RemoteSessionId = 0;
                m_CurrentStream = null;
            }

            /// <summary>
            /// Does nothing when disposing is false. The flag is set before the aborts, so
            /// getChannelData already treats this entry as unknown, and a second call returns at
            /// once. The Channel is disposed and nulled, so ChChannel reads null afterwards.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!m_Disposed)
                    {
                        m_Disposed = true;
                        // abort anything in progress
                        m_FileTx.Abort(true);
                        m_FileRx.Abort(true);
                        m_MsgTxRx.Abort();
                        if (m_Channel != null) m_Channel.Dispose();
                        m_Channel = null;
                    }

                }
            }
            public FileTx ChFileTx
            {
                get { return m_FileTx; }
            }
            public FileRx ChFileRx
            {
                get { return m_FileRx; }
            }
            public MsgTxRx ChMsgTxRx
            {
                get { return m_MsgTxRx; }
            }
            public Channel ChChannel
            {
                get { return m_Channel; }
            }
            public ICommPeer Peer
            {
                get { return m_Peer; }
            }
            public Stream CurrentStream
            {
                get { return m_CurrentStream; }
                set { m_CurrentStream = value; }
            }
            public Int32 ChannelId
            {
                get { return m_ChannelId; }
            }
            public Boolean Disposed
            {
                get { return m_Disposed; }
            }
            public Boolean LocalIsInUse
            {
                get { return m_LocalIsInUse; }
                set { m_LocalIsInUse = value; }
            }
            public Boolean RemoteIsInUse
            {
                get { return m_RemoteIsInUse; }
                set { m_RemoteIsInUse = value; }
            }
            public UInt16 RemoteSessionId
            {
                get { return m_RemoteSessionId; }
                set { m_RemoteSessionId = value; }
            }

            #region IDisposable Members

            /// <summary>
            /// Called by DestroyChannelSync for one channel and by deleteAllChannels for every
            /// channel in the map.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            #endregion
        };

        // Storage for all channel resources
        private Dictionary<int, ChannelData> m_ChannelMap;
        /// <summary>
        /// Next id handed out when createChannelSync is asked for AllocateChannelIdForMe.
        /// Initialise sets it to 1 after creating channels 0 and 222, and each allocation
        /// increments it even if the create then throws.
        /// </summary>
        private int m_NextChannelId = 0;

        /// <summary>
        /// Created and started by Initialise on channel 222. connectionWatchdogCallback sets it to
        /// null after stopping it, which makes Close skip its watchdog block.
        /// </summary>
        private ConnectionWatchdog m_Watchdog = null;
        /// <summary>
        /// Held in milliseconds; Initialise stores 125000 when given 0 or -1. Start, SendFile and
        /// SendStream use it, while GetFile takes its own timeout from the caller.
        /// </summary>
        private long m_PeerTimeout = 0;
        private bool m_Initialised = false;
        /// <summary>
        /// Each channel's FileTx receives this int when it is created, so changing it later through
        /// ChunksBeforeChunkResp only affects channels created afterwards.
        /// </summary>
        private int m_ChunksBeforeChunkResp = 1;
        // Reference to the supplied peer - do not delete!
        private ICommPeer m_Peer = null;

        // File info, to be passed in each message, security info
        // etc to this layer and beyond
        private byte[] m_FileInfo = null;

        // Hook up to stream events
        private ICommCtrlMsg.PeerTxEventHandler m_PeerTxDelegate = null;
        private ICommCtrlMsg.PeerRxEventHandler m_PeerRxDelegate = null;


        #region IComm interface implementation

        // Close the proxy
        public virtual void Close()
        {
            // Calling Close before Initialise does nothing. The disposed state is checked once
            // before taking the lock and again inside it, so when two threads race into Close the
            // abort and unhook steps run only once.
            if (m_Initialised && !disposed)
            {
                Monitor.Enter(m_DisposeMutex);
                DiagHelper.LogMessage(DiagSeverity.Info, "TxRxProxy::Close");
                try
                {
                    // m_Disposed is set only in the finally block below, after AbortAll has run,
                    // because AbortAll returns false at once when disposed already reads true.
                    if (!disposed)
                    {
                        // disconnect watchdog events
                        if (m_Watchdog != null)
                        {
                            // Removing a freshly built delegate works because delegate equality
                            // compares target and method, so it matches the handler added in
                            // Initialise.
                            m_Watchdog.WatchdogStatusCallback -=
                                new ConnectionWatchdog.ConnectionWatchdogDelegate
                                (connectionWatchdogCallback);
                            // stop watchdog
                            m_Watchdog.Stop();

                            // abort all threads
                            Abort(222, false);
                        }

                        // disconnect peer Tx/Rx events
                        if (m_Peer != null)
                        {
                            // Matches the two handlers added in Initialise in the same way, so
                            // peer Tx/Rx events stop reaching this proxy.
                            m_Peer.PeerTxDelegate -= new ICommPeer.PeerTxCallback(PeerTxCallback);
                            m_Peer.PeerRxDelegate -= new ICommPeer.PeerRxCallback(PeerRxCallback);
                        }

                        // abort all threads
                        AbortAll(false);
                    }
                }
                finally
                {
                    // Cleanup
                    m_Disposed = true;
                    Monitor.Exit(m_DisposeMutex);
                    // Runs after the dispose lock is released. It takes the map lock itself,
                    // disposes each channel and empties the map.
                    deleteAllChannels();
                }
            }
        }

        // Forward peer Tx events to the registered handler
        public void PeerTxCallback(ICommPeer peer, int channelId, PeerMsg msg, ICommPeer.TxStatus result)
        {
            // Both forwarders drop the event when the proxy is disposed or no handler is
            // registered. They run on whichever thread the peer raises its event on.
            if (!disposed && m_PeerTxDelegate != null)
            {
                m_PeerTxDelegate(peer, channelId, msg, result);
            }
        }

        // Forward peer Rx events to the registered handler
        public void PeerRxCallback(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (!disposed && m_PeerRxDelegate != null)
            {
                m_PeerRxDelegate(peer, channelId, msg);
            }
        }


        //////////////////////////////// Per-channel implementation ///////////////////////////


        // Callbacks which can be used for non-blocking rx of bytes on channel or control channel
        public virtual ICommRx.FileStartDelegate FileStartCallback
        {
            get
            {
                return m_FileStartDelegate;
            }
            set
            {
                m_FileStartDelegate = value;
            }
        }
        private ICommRx.FileStartDelegate m_FileStartDelegate = null;
        public virtual ICommRx.FileRxDelegate FileRxCallback
        {
            get
            {
                return m_FileRxDelegate;
            }
            set
            {
                m_FileRxDelegate = value;
            }
        }
        private ICommRx.FileRxDelegate m_FileRxDelegate = null;
        public virtual ICommRx.FileEndDelegate FileEndCallback
        {
            get
            {
                return m_FileEndDelegate;
            }
            set
            {
                m_FileEndDelegate = value;
            }
        }
        /// <summary>
        /// Invoked by fileEnd, which createChannelSync registers as the end callback on every
        /// channel's FileRx.
        /// </summary>
        private ICommRx.FileEndDelegate m_FileEndDelegate = null;

        public virtual int AllocateChannelIdForMe
        {
            get
            {
                // Always -1. Passing this as the channel id to createChannelSync makes it take the
                // next number from m_NextChannelId.
                return m_AllocateChannelIdForMe;
            }
        }


        // get default timeout in msecs
        public virtual long PeerTimeout
        {
            get
            {
                return m_PeerTimeout;
            }
        }

        // get/set the number of chunks sent before a chunk response is expected
        public virtual int ChunksBeforeChunkResp
        {
            get
            {
                return m_ChunksBeforeChunkResp;
            }
            set
            {
                // No range check here, unlike Initialise, which replaces values of 0 or less with
                // 10.
                m_ChunksBeforeChunkResp = value;
            }
        }

        // The peer supplied at initialisation
        public virtual ICommPeer Peer
        {
            get
            {
                return m_Peer;
            }
        }

        // Receive the specified file/data and save it in the specified folder
        public virtual ICommRx.GetFileResult GetFile(
            int channelId,
            long peerTimeout,
            out ICommRx.GetFileResult lastGetResult)
        {

            // Disposal is checked before initialisation, so a closed proxy reports Disposed rather
            // than throwing. On every early exit the return value and lastGetResult carry the same
            // code.
            if (disposed)
            {
                lastGetResult = ICommRx.GetFileResult.Disposed;
                return lastGetResult;
            }

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // Hands the work to FileRx.RxSync with Get.FileOnly and the caller's peerTimeout,
                // rather than the stored m_PeerTimeout that Start uses.
                return channel.ChFileRx.RxSync(ICommRx.Get.FileOnly, peerTimeout, out lastGetResult);
            }
            else
            {
                lastGetResult = ICommRx.GetFileResult.UnknownChannel;
                return lastGetResult;
            }
        }


        public virtual ICommRx.GetFileResult Start(
            int channelId,
            out ICommRx.GetFileResult lastGetResult)
        {
            if (disposed)
            {
                lastGetResult = ICommRx.GetFileResult.Disposed;
                return lastGetResult;
            }

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // Same path as GetFile, but with Get.Start and the stored m_PeerTimeout.
                return channel.ChFileRx.RxSync(ICommRx.Get.Start, m_PeerTimeout, out lastGetResult);
            }
            else
            {
                lastGetResult = ICommRx.GetFileResult.UnknownChannel;
                return lastGetResult;
            }
        }
        //////// Parameters

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Suspend(
            int channelId,
            [MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            // Returns false when the proxy is disposed or the channel is unknown, and throws only
            // when Initialise has not run.
            if (disposed) return false;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // suspend the file transfer
                if (channel.ChFileTx != null)
                    channel.ChFileTx.Suspend(isLocal);

                if (channel.ChFileRx != null)
                    channel.ChFileRx.Suspend(isLocal);

                if (channel.ChMsgTxRx != null)
                    channel.ChMsgTxRx.Suspend(isLocal);

                // Send msg if local
                if (isLocal)
                {
                    // Tell the peer we are suspending and hope for a response
                    PeerMsg m = new PeerMsg(PeerMsg.Msg.Pause, (ushort)m_Peer.BuddyId, 0);
                    // don't wait for response
                    ICommCtrlMsg.TxResult txResult = channel.ChMsgTxRx.SendCtrlMsg(channelId, m, false, 0);
                    // Only a local suspend sends Pause to the peer, addressed with the peer's
                    // BuddyId cast to ushort. The result is true only if MsgTxRx reports Sent,
                    // even though the local objects are already suspended either way. A suspend
                    // that came from the remote side just pauses local IO and returns true.
                    if (txResult == ICommCtrlMsg.TxResult.Sent)
                        return true;
                    else
                        return false;
                }
                else
                {
                    // success no worries
                    return true;
                }
            }
            else
                return false;
        }

        // set abort all 
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool AbortAll(
            [MarshalAs(UnmanagedType.U1)] bool sendMsgToPeer)
        {
            // Returns true after walking every channel, whether or not each send succeeds. The
            // control channel 0 and the ping-pong channel 222 are aborted along with the rest.
            if (disposed) return false;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            // The map lock is held for the whole loop, so no channel can be added or removed while
            // the keys are being enumerated.
            Monitor.Enter(m_ChannelMap);
            DiagHelper.LogMessage(DiagSeverity.Info, "TxRxProxy::AbortAll");
            try
            {
                if (m_ChannelMap != null && m_ChannelMap.Keys != null)
                { 
                    foreach (Int32 chId in m_ChannelMap.Keys)
                    {
                        // Tell the peer we are aborting and hope for a response
                        if (sendMsgToPeer == true)
                        {
                            // With sendMsgToPeer set, each channel sends its own Abort message,
                            // without waiting, before its local objects are aborted.
                            PeerMsg m = new PeerMsg(PeerMsg.Msg.Abort, (ushort)m_Peer.BuddyId, 0);
                            // don't wait for response
                            m_ChannelMap[chId].ChMsgTxRx.SendCtrlMsg(chId, m, false, 0);
                        }

                        // Abort(false) is used here, unlike ChannelData.Dispose, which passes
                        // true. The entries stay in the map, so their ids still resolve
                        // afterwards. The peer is then told to abort each id.
                        m_ChannelMap[chId].ChFileTx.Abort(false);
                        m_ChannelMap[chId].ChFileRx.Abort(false);
                        m_ChannelMap[chId].ChMsgTxRx.Abort();
                        m_Peer.AbortChannel(chId);
                    }
                }
            }
            finally
            {
                // cleanup
                Monitor.Exit(m_ChannelMap);
            }


            return true;
        }

        // resume all suspended IO
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Resume(
            int channelId,
            [MarshalAs(UnmanagedType.U1)] bool isLocal,
            [MarshalAs(UnmanagedType.U1)] bool sendResumeToPeer)
        {
            // Throws if Initialise has not run; returns false if the proxy is disposed or the
            // channel is unknown.
            if (disposed) return false;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // resume IO
                if (channel.ChFileTx != null)
                    channel.ChFileTx.Resume(isLocal);
                if (channel.ChFileRx != null)
                    channel.ChFileRx.Resume(isLocal);
                if (channel.ChMsgTxRx != null)
                    channel.ChMsgTxRx.Resume(isLocal);

                // Unlike Suspend, the message to the peer depends on sendResumeToPeer and not on
                // isLocal, so a local resume can stay silent and a remote one can still be echoed.
                // The method returns false only when a requested Resume message is not Sent.
                if (sendResumeToPeer)
                {
                    // Tell the peer we have resumed and hope for a response
                    PeerMsg m = new PeerMsg(PeerMsg.Msg.Resume, (ushort)m_Peer.BuddyId, 0);

                    // don't wait for response
                    ICommCtrlMsg.TxResult txResult = channel.ChMsgTxRx.SendCtrlMsg(channelId, m, false, 0);
                    if (txResult == ICommCtrlMsg.TxResult.Sent)
                        return true;
                    else
                        return false;
                }
                return true;
            }
            else
                return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsSuspended(
            int channelId)
        {
            if (disposed) return false;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // True if any of the three IO objects reports suspended. An unknown channel or a
                // disposed proxy reads as not suspended.
                if (channel.ChFileTx != null && channel.ChFileTx.Suspended)
                    return true;
                if (channel.ChFileRx != null && channel.ChFileRx.Suspended)
                    return true;
                if (channel.ChMsgTxRx != null && channel.ChMsgTxRx.Suspended)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the proxy is disposed; otherwise it returns a new list, which may be
        /// empty, holding only channels whose local in-use flag is set.
        /// </summary>
        public virtual List<byte> GetActiveChannelsList()
        {
            if (disposed) return null;

            Monitor.Enter(m_ChannelMap);
            List<byte> outputList = new List<byte>();
            try
            {
                if (m_ChannelMap != null)
                {
                    foreach (Int32 chId in m_ChannelMap.Keys)
                    {
                        // Ids are narrowed to byte; the ids Initialise creates, 0 and 222, both
                        // fit.
                        if (m_ChannelMap[chId].LocalIsInUse == true)
                            outputList.Add((byte)chId);
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
            return outputList;
        }
        /// <summary>
        /// Lists every id in the map under the same lock, including 0 and 222, whether or not the
        /// channel is in use.
        /// </summary>
        public virtual List<byte> GetChannelsList()
        {
            if (disposed) return null;

            Monitor.Enter(m_ChannelMap);
            List<byte> outputList = new List<byte>();
            try
            {
                if (m_ChannelMap != null)
                {
                    foreach (Int32 chId in m_ChannelMap.Keys)
                    {
                        outputList.Add((byte)chId);
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
            return outputList;
        }

        /// <summary>
        /// Unknown channels are ignored silently. getChannelData takes the same map lock again,
        /// which Monitor allows on the same thread.
        /// </summary>
        public virtual void SetLocalChannelState(
            int channelId,
            [MarshalAs(UnmanagedType.U1)] bool isInUse)
        {
            if (disposed) return;
            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    channel.LocalIsInUse = isInUse;
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }

        }
        /// <summary>
        /// Reads false for an unknown id, a disposed channel entry or a disposed proxy, so false
        /// does not tell these cases apart from an idle channel.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetLocalChannelState(
            int channelId)
        {
            if (disposed) return false;

            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    return channel.LocalIsInUse;
                }
                return false;
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }
        /// <summary>
        /// Records the peer's view of the channel together with its session id. WaitForMsg compares
        /// that id with the local session to decide whether to keep waiting.
        /// </summary>
        public virtual void SetRemoteChannelState(
            int channelId,
            [MarshalAs(UnmanagedType.U1)] bool isInUse,
            UInt16 sessionId)
        {
            if (disposed) return;

            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    channel.RemoteIsInUse = isInUse;
                    channel.RemoteSessionId = sessionId;
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }
        /// <summary>
        /// remoteSessionId is 0 on the disposed and unknown-channel paths. Otherwise it returns the
        /// stored id even when the in-use flag is false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetRemoteChannelState(
            int channelId,
            out ushort remoteSessionId)
        {
            if (disposed) 
            {
                remoteSessionId = 0;
                return false;
            }

            remoteSessionId = 0;

            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    remoteSessionId = channel.RemoteSessionId;
                    return channel.RemoteIsInUse;
                }
                return false;
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }

        /// <summary>
        /// Clears only the remote in-use flags; remote session ids and local flags keep their
        /// values.
        /// </summary>
        public virtual void ResetAllRemoteChannelInUseFlags()
        {
            if (m_Disposed) return;

            Monitor.Enter(m_ChannelMap);
            try
            {
                if (m_ChannelMap != null)
                {
                    foreach (Int32 chId in m_ChannelMap.Keys)
                    {
                        m_ChannelMap[chId].RemoteIsInUse = false;
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }

        /// <summary>
        /// The session id lives in the channel's MsgTxRx, not in ChannelData. EndSession resets it
        /// to 0, which is also what GetCurrentSession returns for an unknown channel or a disposed
        /// proxy.
        /// </summary>
        public virtual void StartSession(
            int channelId,
            UInt16 sessionId)
        {
            if (disposed) return;

            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    channel.ChMsgTxRx.SessionId = sessionId;
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }

        public virtual UInt16 GetCurrentSession(int channelId)
        {
            if (disposed) return 0;

            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    return channel.ChMsgTxRx.SessionId;
                }
                return 0;
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }

        public virtual void EndSession(
            int channelId)
        {
            if (disposed) return;

            Monitor.Enter(m_ChannelMap);
            try
            {

                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    channel.ChMsgTxRx.SessionId = 0;
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }

        /// <summary>
        /// Rejects null, but otherwise ignores the folder and reports success.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetFolder(
            string folder)
        {
            if (folder == null)
                throw new System.ArgumentNullException("folder");

            // do nothing!!!
            // return success
            return true;

        }

        #endregion

        // Constructor
        public TxRxProxy()
        {
            // Leaves the proxy uninitialised; m_ChannelMap stays null until Initialise creates it.
            m_NextChannelId = 0;
        }


        #region IDisposable Members
        /// <summary>
        /// Only the disposing path does work; with false nothing runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeImpl();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Close runs only if Initialise succeeded. The mutex is disposed in the finally block, so
        /// it is released even if Close throws. Copying it to a local first means the null test and
        /// Dispose act on the same reference.
        /// </summary>
        private void DisposeImpl()
        {
            try
            {

                if (m_Initialised)
                {
                    Close();
                }
            }
            finally
            {
                // cleanup
                Mutex mtx = m_DisposeMutex;
                if (mtx != null)
                {
                    mtx.Dispose();
                    m_DisposeMutex = null;
                }
            }

        }
        #endregion

        //////////////////////////////// Proxy methods ///////////////////////////////////////////


        // Initialise the proxy layer and underlying peer & data layers to use the
        // supplied peer and set the callback functions.
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Initialise(
                                ICommPeer peer,
                                string bkupFolder,
                                long peerTimeout,
                                long pingPongWaitTime,
                                int chunksBeforeChunkResp)
        {
            // Both the peer and the backup folder are validated before any member is assigned. The
            // folder is only checked for existence; it is not stored.
            if (peer == null)
                throw new System.ArgumentNullException("TxRxProxy - peer null");
            if (bkupFolder != null)
            {
                PathUtils.ProcessPath(bkupFolder, false);
                if (Directory.Exists(bkupFolder) == false)
                    throw new System.ArgumentNullException("TxRxProxy - bkupFolder must exist if specified");
            }
            // Initialise per-channel array
            // Store the stream objects
            m_Peer = peer;

            // create the Dictionary
            m_ChannelMap = new Dictionary<int, ChannelData>();
            // store timeout in a member variable
            if (peerTimeout == -1 || peerTimeout == 0)
            {
                // Example: Initialise(peer, null, 0, ...) stores 125000 ms. Any other value,
                // including other negatives, is stored as given.
                m_PeerTimeout = DefaultPeerTimeout;
            }
            else
            {
                m_PeerTimeout = peerTimeout;
            }
            // Take the # of chunks in between progress messages simply as the global
            // ideal to use for chunk resp, if it's a valid number
            if (chunksBeforeChunkResp <= 0)
                m_ChunksBeforeChunkResp = 10;
            else
                m_ChunksBeforeChunkResp = chunksBeforeChunkResp;

            // Create global channel
            ChannelData g = createChannelSync((ICommPeer)(peer), 0, m_ChunksBeforeChunkResp);
            // Channel 0 uses the configured chunk count, while channel 222 below gets 1. Both are
            // created before m_Initialised is set, which works because createChannelSync checks
            // only disposal.
            if (g == null)
            {
                throw new System.InvalidOperationException("TxRxProxy - Could not create ctrl channel");
            }

            // And create the ping-pong channel
            g = createChannelSync((ICommPeer)(peer), 222, 1);
            if (g == null)
            {
                throw new System.InvalidOperationException("TxRxProxy - Could not create ping pong channel");
            }

            // Set only once both channels exist, so if either create throws, every public method
            // that checks initialisation keeps refusing with InvalidOperationException.
            m_Initialised = true;
            // Allocation starts at 1 because 0 is taken. Id 222 is also taken, so when the counter
            // reaches it, createChannelSync throws "Channel already exists".
            m_NextChannelId = 1;        // global is 0

            // Initialise watchdog
            // use a dedicated ping-pong stream to test the connection
            // no need to hook any events to this layer
            int pingWaitTime32 = (int)pingPongWaitTime;
            // The long wait time is cast to int and passed as both of the watchdog's timing
            // arguments, together with this proxy and channel 222.
            m_Watchdog = new ConnectionWatchdog(this, 222,
                            pingWaitTime32, pingWaitTime32,
                            new ConnectionWatchdog.ConnectionWatchdogDelegate(connectionWatchdogCallback));

            // Hook up to peer events
            m_Peer.PeerTxDelegate += new ICommPeer.PeerTxCallback(PeerTxCallback);
            // Peer events are hooked before the watchdog starts; Close removes these same two
            // handlers.
            m_Peer.PeerRxDelegate += new ICommPeer.PeerRxCallback(PeerRxCallback);

            // Start up the watchdog mechanism
            // Until we call this, the Watchdog will not send any data
            m_Watchdog.Start();

            // Returns true or throws; there is no path that returns false.
            return true;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Initialise(
                                ICommPeer peer,
                                string bkupFolder,
                                long peerTimeout)
        {
            // Takes half the peer timeout as the ping-pong wait and uses 10 chunks. Example: 60000
            // gives 30000. Both 0 and -1 give 0, because integer division truncates toward zero,
            // even though the peer timeout itself becomes 125000.
            return Initialise(peer, bkupFolder, peerTimeout, peerTimeout / 2, 10);
        }

        public virtual ICommCtrlMsg.TxResult SendCtrlMsg(
                            int channelId,
                            PeerMsg msg,
                            [MarshalAs(UnmanagedType.U1)] bool wait,
                            int timeoutInMilliseconds)
        {
            // A disposed proxy reports Disconnected, while an unknown channel reports Aborted.
            if (disposed) return ICommCtrlMsg.TxResult.Disconnected;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            // Find channel data
            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                return channel.ChMsgTxRx.SendCtrlMsg(channelId, msg, wait, timeoutInMilliseconds);
            }
            else
            {
                return ICommCtrlMsg.TxResult.Aborted;
            }
        }
        public virtual ICommCtrlMsg.RxResult WaitForMsg(
                                int channelId,
                                PeerMsg.Msg[] msgTypes,
                                int millisecondTimeout,
                                out PeerMsg respMsg,
                                [MarshalAs(UnmanagedType.U1)] bool ignoreMsgTx)
        {
            // Equivalent to the longer overload with waitWhileRemoteSessionAlive false, so it
            // returns after a single wait.
            return WaitForMsg(channelId, msgTypes, millisecondTimeout, out respMsg, ignoreMsgTx, false);
        }

        public virtual ICommCtrlMsg.RxResult WaitForMsg(
                        int channelId,
                        PeerMsg.Msg[] msgTypes,
                        int millisecondTimeout,
                        out PeerMsg respMsg,
                        [MarshalAs(UnmanagedType.U1)] bool ignoreMsgTx,
                        [MarshalAs(UnmanagedType.U1)] bool waitWhileRemoteSessionAlive)
        {
            if (disposed)
            {
                respMsg = null;
                return ICommCtrlMsg.RxResult.Disconnected;
            }

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            // Find channel data
            ChannelData channel = getChannelData(channelId);
            ICommCtrlMsg.RxResult res = ICommCtrlMsg.RxResult.Disconnected;
            if (channel != null)
            {
                // Each pass waits up to millisecondTimeout. A Timeout repeats the wait while the
                // remote side is marked in use with the same session id as the local MsgTxRx; any
                // other result ends the loop. Example: after StartSession(ch, 7) and
                // SetRemoteChannelState(ch, true, 7), timeouts keep looping until the remote state
                // or the local session changes.
                do
                {
                    res =
                        channel.ChMsgTxRx.WaitForMsg(channelId, msgTypes, millisecondTimeout, out respMsg, ignoreMsgTx);
                }
                while (
                    waitWhileRemoteSessionAlive && 
                    (res == ICommCtrlMsg.RxResult.Timeout
                    && channel.RemoteIsInUse 
                    && channel.RemoteSessionId == channel.ChMsgTxRx.SessionId));
                return res;
            }
            else
            {
                respMsg = null;
                return ICommCtrlMsg.RxResult.Disconnected;
            }
        }

        // callbacks
        public virtual ICommCtrlMsg.PeerTxEventHandler PeerTxDelegate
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
        public virtual ICommCtrlMsg.PeerRxEventHandler PeerRxDelegate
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

        // Connection status
        public virtual ICommPeer.PeerConnectionStatus PeerConnectionStatus
        {
            get
            {
                // Before Initialise no peer is set, so this reads Disconnected; afterwards the
                // peer's own status is passed through.
                if (m_Peer == null)
                    return ICommPeer.PeerConnectionStatus.Disconnected;
                else
                    return (ICommPeer.PeerConnectionStatus)(m_Peer.ConnectionStatus);
            }
        }

        // Send the specified file to the peer and wait until
        // the whole thing has been sent(disk write errors are not detected here because
        // there are disk buffers). Use 'lastStatus' to check
        // whether there was a download problem on the remote side if necessary
        // Note: file info can only be sent on first file in a multi-file transfer
        public virtual ICommTx.SendFileResult SendFile(
                            int channelId,
                            string fullPathAndFilename,
                            byte[] fileInfo,
                            out ICommTx.SendFileResult lastSendResult)
        {
            if (disposed)
            {
                lastSendResult = ICommTx.SendFileResult.Disposed;
                return lastSendResult;
            }

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // Passes the stored m_PeerTimeout to FileTx.SendSync, with fileInfo going along
                // with the file.
                return channel.ChFileTx.SendSync(fullPathAndFilename, fileInfo, m_PeerTimeout, out lastSendResult);
            }
            else
            {
                lastSendResult = ICommTx.SendFileResult.UnknownChannel;
                return lastSendResult;
            }
        }

        // Send the specified stream to the peer and wait until
        // the whole thing has been sent(disk write errors are not detected here because
        // there are disk buffers). Use 'lastStatus' to check
        // whether there was a download problem on the remote side if necessary
        public virtual ICommTx.SendFileResult SendStream(
                            int channelId,
                            Stream txStream,
                            byte[] fileInfo,
                            out ICommTx.SendFileResult lastSendResult)
        {
            if (disposed)
            {
                lastSendResult = ICommTx.SendFileResult.Disposed;
                return lastSendResult;
            }

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // Same path as SendFile, but the data comes from the caller's stream instead of a
                // path.
                return channel.ChFileTx.SendSync(txStream, fileInfo, m_PeerTimeout, out lastSendResult);
            }
            else
            {
                lastSendResult = ICommTx.SendFileResult.UnknownChannel;
                return lastSendResult;
            }
        }

        #region Channel management API
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool DestroyChannelSync(int channelId)
        {
            // A disposed proxy returns true, since Close has already disposed every channel.
            // Channel 0 can never be destroyed; this method does not guard 222.
            if (disposed) return true;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }
            if (channelId == 0)
            {
                throw new System.InvalidOperationException("Cannot destroy channel 0");
            }
            try
            {
                Monitor.Enter(m_ChannelMap);
                // An absent id, including one destroyed earlier, throws rather than returning
                // false.
                if (!m_ChannelMap.ContainsKey(channelId))
                {
                    throw new System.InvalidOperationException("Channel does not exist");
                }
                // The channel is disposed and its map entry removed. Later calls with this id act
                // as for an unknown channel.
                m_ChannelMap[channelId].Dispose();
                m_ChannelMap.Remove(channelId);
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
            return true;
        }

        #endregion

        public virtual String PeerHandle
        {
            get
            {
                // The field is copied to a local so that the null test and the call use the same
                // reference.
                ICommPeer peer = m_Peer;
                return peer != null ? peer.PeerHandle : null;
            }
        }
        /// <summary>
        /// These filename, size and stream accessors work directly on the channel's FileRx and do
        /// not check m_Initialised.
        /// </summary>
        public virtual String GetCurrentFilename(int channelId)
        {
            if (disposed) return null;
            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                return channel.ChFileRx.CurrentFilename;
            }
            return null;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean SetCurrentFilename(int channelId, String filename)
        {
            if (disposed) return false;

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                channel.ChFileRx.CurrentFilename = filename;
                return true;
            }
            return false;
        }
        public virtual Int64 GetExpectedSize(int channelId)
        {
            if (disposed) return 0;
            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                return channel.ChFileRx.ExpectedSize;
            }
            return 0;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean SetExpectedSize(int channelId, Int64 size)
        {
            if (disposed) return false;

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                channel.ChFileRx.ExpectedSize = size;
                return true;
            }
            return false;
        }
        public virtual Stream GetCurrentStream(int channelId)
        {
            if (disposed) return null;

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                // Reads FileRx's CurrentStream, not the CurrentStream held on ChannelData.
                return channel.ChFileRx.CurrentStream;
            }
            return null;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean SetCurrentStream(int channelId, Stream stream)
        {
            if (disposed) return false;

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                m_ChannelMap[channelId].ChFileRx.CurrentStream = stream;
                return true;
            }
            return false;
        }

        // Return channel statistics;
        public virtual ICommProxyStats.Stats GetStats(int channelId)
        {
            // Builds a new Stats snapshot on each call; returns null when the proxy is disposed or
            // the channel is unknown.
            if (disposed) return null;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel != null)
            {
                ICommProxyStats.Stats s = new ICommProxyStats.Stats();

                // Instantaneous bytes or bits/second
                s.BPS = channel.ChFileTx.BPS;
                s.AverageBPS = channel.ChFileTx.AverageBPS;
                s.TxBPS = channel.ChFileTx.TxBPS;
                s.TxAverageBPS = channel.ChFileTx.TxAverageBPS;

                // Length of current batch being sent/received
                // Number of bytes sent/received in current batch
                // Number of files sent/received in current batch
                s.TxNumBytes = channel.ChFileTx.TxNumBytes;
                s.TxNumFiles = channel.ChFileTx.TxNumFiles;
                s.TxCurrentFilePos = channel.ChFileTx.BytesSentOk;
                s.TxCurrentFileSize = channel.ChFileTx.CurrentFileSize;

                s.RxBPS = channel.ChFileRx.RxBPS;
                s.RxAverageBPS = channel.ChFileRx.RxAverageBPS;
                s.RxNumBytes = channel.ChFileRx.RxNumBytes;
                s.RxNumFiles = channel.ChFileRx.RxNumFiles;
                // The Rx file size is FileRx's ExpectedSize, the same value that SetExpectedSize
                // overwrites.
                s.RxCurrentFileSize = channel.ChFileRx.ExpectedSize;
                s.RxCurrentFileBytesReceived = channel.ChFileRx.BytesRxOk;


                return s;
            }
            return null;
        }

        // Reset counters on all IO interfaces
        public virtual void Reset(int channelId)
        {
            // Unlike most methods, this does nothing rather than throw when Initialise has not
            // run. The peer is told to reset the channel after the three local objects have been
            // reset.
            if (!disposed && m_Initialised)
            {
                ChannelData channel = getChannelData(channelId);
                if (channel != null)
                {
                    channel.ChMsgTxRx.Reset();
                    channel.ChFileTx.Reset();
                    channel.ChFileRx.Reset();
                    m_Peer.ResetChannel(channelId);
                }
            }
        }

        /// <summary>
        /// Locks through Monitor on the mutex object, so readers wait while Close holds it for
        /// teardown. Close reads this property again inside its lock, which Monitor's reentrancy
        /// allows on the same thread. Once DisposeImpl nulls the mutex, reads go unlocked.
        /// </summary>
        private Boolean disposed
        {
            get
            {
                Mutex mtx = m_DisposeMutex;
                try
                {
                    if (mtx != null) Monitor.Enter(mtx);
                    return m_Disposed;
                }
                finally
                {
                    if (mtx != null) Monitor.Exit(mtx);
                }
            }
        }

        // Hooked up to the per-channel handler
        private void fileEnd(ICommPeer peer, Int32 channelId, String filename, ICommRx.FileRxResult result)
        {
            // createChannelSync registers this on every channel's FileRx. It forwards to the
            // handler set through FileEndCallback only while the proxy is not disposed.
            if (!disposed && m_FileEndDelegate != null)
            {
                m_FileEndDelegate(peer, channelId, filename, result);
            }
        }


        //////////////////////////////// Support functions ////////////////////////////////
        private ChannelData createChannelSync(ICommPeer peer, Int32 channelId,
                                              int chunksBeforeChunkResp)

        {
            // Only disposal is checked, not m_Initialised, because Initialise calls this before
            // setting that flag.
            if (disposed) throw new System.ArgumentNullException("Proxy disposed");
            // Check it's valid
            if (peer == null)
                throw new System.ArgumentNullException("peer");

            try
            {
                Monitor.Enter(m_ChannelMap);
                // check for magic 'create for me' channel ID
                if (channelId == AllocateChannelIdForMe)
                {
                    // Example: with m_NextChannelId at 3, a request for -1 creates channel 3 and
                    // leaves 4 for the next one.
                    channelId = m_NextChannelId;
                    m_NextChannelId++;
                }
                // Check channelId is valid(not already in our store!)
                if (m_ChannelMap.ContainsKey(channelId))
                {
                    // An explicit id already in the map throws before any object is created for
                    // it.
                    throw new System.InvalidOperationException("Channel already exists");
                }

                // Create a channel object to manage the underlying streams
                Channel channel = new Channel(channelId, (ICommPeer)peer);

                // Create the FileTx/Rx, MsgTxRx objects which operate using this channel
                MsgTxRx msgTxRx = new MsgTxRx((ICommPeer)peer, channel);
                // FileTx and FileRx share the one MsgTxRx built on the Channel. Only FileTx
                // receives the chunk count, and only FileRx receives this proxy.
                FileTx fileTx = new FileTx((ICommPeer)peer, channelId, msgTxRx, chunksBeforeChunkResp);
                FileRx fileRx = new FileRx((ICommPeer)peer, channelId, msgTxRx, this);

                // create the per-channel object
                ChannelData chdata = new ChannelData(fileTx, fileRx, msgTxRx, channel, (ICommPeer)peer, channelId);
                // Store the data
                m_ChannelMap[channelId] = chdata;

                // hook up callbacks
                fileRx.FileStartCallback = new ICommRx.FileStartDelegate(fileStart);
                // Callbacks are attached after the entry is stored, while the map lock is still
                // held.
                fileRx.FileEndCallback = new ICommRx.FileEndDelegate(fileEnd);

                return chdata;
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }

        }
        private void connectionWatchdogCallback(
                                                ConnectionWatchdog.WatchdogStatus status)
        {
            // Logs the status, then stops and drops the watchdog. It aborts every channel without
            // messaging the peer and starts an asynchronous disconnect if the peer still reports
            // Connected.
            if (!disposed)
            {
                // this will generally be TimedOut
                DiagHelper.LogMessage(DiagSeverity.Warning, "Watchdog reported error " + status.ToString());

                //stop all interfaces
                if (m_Watchdog != null)
                {
                    // stop will block on the watchdog stuff
                    m_Watchdog.Stop();
                    // Nulling the field makes a later Close skip unhooking and stopping the
                    // watchdog.
                    m_Watchdog = null;
                }
                // abort all threads from our side
                AbortAll(false);
                if (m_Peer != null && m_Peer.ConnectionStatus == ICommPeer.PeerConnectionStatus.Connected)
                {
                    m_Peer.PeerDisconnectAsync();
                }
            }
        }
        /// <summary>
        /// Disposes each entry, which aborts its transfers and disposes its Channel, then clears
        /// the map so later lookups find no channels.
        /// </summary>
        private void deleteAllChannels()
        {
            // Delete existing per-channel instances
            Monitor.Enter(m_ChannelMap);
            try
            {
                if (m_ChannelMap != null)
                {
                    foreach (Int32 chId in m_ChannelMap.Keys)
                    {
                        ChannelData channel = ((ChannelData)m_ChannelMap[chId]);
                        if (channel != null) channel.Dispose();
                    }
                    m_ChannelMap.Clear();
                }
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }
        }
        /// <summary>
        /// Returns null both for ids not in the map and for entries already disposed, so callers
        /// treat the two cases alike as an unknown channel. The lock covers only the lookup;
        /// callers go on using the returned object after it is released.
        /// </summary>
        private ChannelData getChannelData(int channelId)
        {
            Monitor.Enter(m_ChannelMap);
            try
            {
                ChannelData c1;
                if (m_ChannelMap.ContainsKey(channelId) == true)
                {
                    c1 = m_ChannelMap[channelId];
                    if (c1.Disposed == true)
                        c1 = null;
                }
                else
                    c1 = null;
                return c1;
            }
            finally
            {
                Monitor.Exit(m_ChannelMap);
            }

        }

    }//TxRxProxy class

}//namespace
