using System;
using System.Collections.Generic;
using System.Threading;

using ElvaTor;
using IComm;

using SKYPE4COMLib;

namespace SkypeComm
{
    public partial class SkypePeer
    {
        /// <summary>
        /// A peer for the contact. With a stream it is an incoming connection and already
        /// connected; without, PeerConnectSync opens the stream.
        /// </summary>
        public SkypePeer(SkypeConnection localConnection, Skype skype, SKYPE4COMLib.Application app, string peerHandle,
            ApplicationStream stream, int txBlockSize)
        {
            m_DisposeMutex = new Mutex(false);
            m_StatusMutex = new Mutex(false);
            m_SendingLock = new object();
            m_StreamLock = new object();
            m_AbortedChannels = new List<int>();
            m_AllEvents = new ManualResetEvent[NumEvents];
            for (int i = 0; i < NumEvents; i++)
                m_AllEvents[i] = new ManualResetEvent(false);
            m_LocalConnection = localConnection;
            m_Skype = skype;
            m_SkypeApp = app;
            m_PeerHandle = peerHandle;
            m_TxBlockSize = txBlockSize;
            m_TxState = TxState.Idle;
            m_StreamId = -1;
            m_BuddyId = buddyIdFromHandle(peerHandle);
            m_ConnectionState = ConnectState.NotConnected;
            if (stream != null)
            {
                m_Stream = stream;
                m_StreamId = GetStreamIdFromSkypeHandle(stream.Handle);
                m_SkypeConnected = true;
                connectionState = ConnectState.Connected;
            }
        }

        /// <summary>
        /// Opens an application stream to the contact, retrying every retryInterval until the
        /// timeout. A contact that is not online is NotConnectable unless asked to try anyway.
        /// </summary>
        public virtual ICommPeer.PeerConnectionStatus PeerConnectSync(string contactName, int timeoutInMilliseconds, int retryInterval, bool tryEvenIfPartnerOffline)
        {
            if (disposed)
                return ICommPeer.PeerConnectionStatus.Disconnected;
            if (connectionState == ConnectState.Connected)
                return ICommPeer.PeerConnectionStatus.Connected;
            if (m_SkypeApp == null)
                return ICommPeer.PeerConnectionStatus.NoConnectionAvailable;
            m_PeerHandle = contactName;
            m_BuddyId = buddyIdFromHandle(contactName);
            if (!tryEvenIfPartnerOffline && !m_LocalConnection.IsConnectable(contactName))
                return ICommPeer.PeerConnectionStatus.NotConnectable;

            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutInMilliseconds);
            m_AllEvents[AbortEventIndex].Reset();
            m_PeerConnectSyncInProgress = true;
            try
            {
                connectionState = ConnectState.ConnectIssued;
                while (true)
                {
                    connectionState = ConnectState.Connecting;
                    try
                    {
                        m_SkypeApp.Connect(contactName, true);
                    }
                    catch (Exception e)
                    {
                        m_LastException = e;
                        DiagHelper.LogMessage(DiagSeverity.INFO, getName() + " connect attempt failed: " + e.Message);
                    }
                    if (connectionState == ConnectState.Connected)
                    {
                        signalPeerStatus(ICommPeer.PeerConnectionStatus.Connected);
                        return ICommPeer.PeerConnectionStatus.Connected;
                    }
                    connectionState = ConnectState.AwaitingConnect;
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                    {
                        connectionState = ConnectState.NotConnected;
                        return ICommPeer.PeerConnectionStatus.TimedOut;
                    }
                    if (m_AllEvents[AbortEventIndex].WaitOne(Math.Min(Math.Max(retryInterval, 10), left)))
                    {
                        connectionState = ConnectState.NotConnected;
                        return ICommPeer.PeerConnectionStatus.Aborted;
                    }
                }
            }
            finally
            {
                m_PeerConnectSyncInProgress = false;
            }
        }

        /// <summary>
        /// Closes the stream to the contact.
        /// </summary>
        public virtual bool PeerDisconnectSync()
        {
            ApplicationStream stream;
            lock (m_StreamLock)
            {
                stream = m_Stream;
                m_Stream = null;
            }
            connectionState = ConnectState.NotConnected;
            if (stream != null)
            {
                stream.Disconnect();
                signalPeerStatus(ICommPeer.PeerConnectionStatus.Disconnected);
            }
            return true;
        }

        /// <summary>
        /// The stream number from a Skype stream handle: "abc:7" gives 7.
        /// </summary>
        public static int GetStreamIdFromSkypeHandle(string handle)
        {
            return Int32.Parse(handle.Substring(handle.LastIndexOf(':') + 1));
        }

        /// <summary>
        /// Takes the new stream when this peer is connecting to its partner and has none yet.
        /// </summary>
        internal bool AdoptStream(ApplicationStream stream)
        {
            lock (m_StreamLock)
            {
                ConnectState state = connectionState;
                if (m_Stream != null || stream.PartnerHandle != m_PeerHandle
                    || (state != ConnectState.ConnectIssued && state != ConnectState.Connecting && state != ConnectState.AwaitingStream))
                    return false;
                m_Stream = stream;
                m_StreamId = GetStreamIdFromSkypeHandle(stream.Handle);
                m_SkypeConnected = true;
                connectionState = ConnectState.Connected;
            }
            m_AllEvents[ConnectionEventIndex].Set();
            return true;
        }

        /// <summary>
        /// Called with the application's streams: a peer whose stream is gone is disconnected.
        /// </summary>
        internal void CheckStream(List<ApplicationStream> streams)
        {
            bool lost = false;
            lock (m_StreamLock)
            {
                if (m_Stream != null && !streams.Contains(m_Stream))
                {
                    m_Stream = null;
                    connectionState = ConnectState.NotConnected;
                    lost = true;
                }
            }
            if (lost)
            {
                m_AllEvents[ConnectionEventIndex].Set();
                signalPeerStatus(ICommPeer.PeerConnectionStatus.Disconnected);
            }
        }

        /// <summary>
        /// Reads every message waiting on the stream and hands each to the RX delegate, except
        /// those for a channel in the abort state.
        /// </summary>
        internal void Receive(ApplicationStream stream)
        {
            if (disposed)
                return;
            m_RxCallCount++;
            string text;
            while ((text = stream.Read()).Length > 0)
            {
                m_RxEntryCount++;
                PeerMsg msg;
                try
                {
                    byte[] data = Convert.FromBase64String(text);
                    msg = (PeerMsg)StringUtils.BinDeserialize(data);
                    m_LastRxSize = data.Length;
                    m_BytesRxed += data.Length;
                }
                catch (Exception e)
                {
                    m_LastException = e;
                    m_RxNotOursCount++;
                    continue;
                }
                m_RxCount++;
                if (IsAbortedChannel(msg.ChannelId))
                    continue;
                ICommPeer.PeerRxCallback rx = m_PeerRxDelegate;
                if (rx == null)
                    continue;
                try
                {
                    rx(this, msg.ChannelId, msg);
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.WARNING, getName() + " PeerRxDelegate", e);
                }
            }
            m_AllEvents[RxEventIndex].Set();
        }

        /// <summary>
        /// Writes the message to the stream as base64 text (application streams carry strings).
        /// </summary>
        private ICommPeer.TxStatus sendSkypeMsg(PeerMsg msg, Int32 timeoutInMilliseconds)
        {
            ICommPeer.TxStatus status;
            byte[] data = StringUtils.BinSerialize(msg);
            lock (m_SendingLock)
            {
                ApplicationStream stream = m_Stream;
                if (stream == null || connectionState != ConnectState.Connected)
                {
                    status = ICommPeer.TxStatus.Disconnected;
                }
                else
                {
                    m_TxState = TxState.Awaiting_Tx_Start;
                    m_SendingCount++;
                    try
                    {
                        stream.Write(Convert.ToBase64String(data));
                        status = ICommPeer.TxStatus.Success;
                        m_SendingCompleteCount++;
                        m_TxCount++;
                        m_BytesTxed += data.Length;
                        m_LastTxSize = data.Length;
                        if (data.Length > m_LargestMessageSent)
                            m_LargestMessageSent = data.Length;
                    }
                    catch (Exception e)
                    {
                        m_LastException = e;
                        status = ICommPeer.TxStatus.Failed;
                    }
                    m_TxState = TxState.Idle;
                }
            }
            m_AllEvents[TxEventIndex].Set();
            ICommPeer.PeerTxCallback tx = m_PeerTxDelegate;
            if (tx != null)
                tx(this, msg.ChannelId, msg, status);
            return status;
        }

        private void signalPeerStatus(ICommPeer.PeerConnectionStatus status)
        {
            ICommPeer.PeerConnectionStatusCallback callback = m_PeerConnectionStatusDelegate;
            if (callback != null)
            {
                try
                {
                    callback(this, status);
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.WARNING, getName() + " PeerConnectionStatusDelegate", e);
                }
            }
        }

        private static int buddyIdFromHandle(string handle)
        {
            int id = 0;
            if (handle != null)
                foreach (char c in handle)
                    id = (id * 31 + c) & 0x7FFF;
            return id;
        }

        private void destroy()
        {
            if (disposed)
                return;
            PeerDisconnectSync();
            disposed = true;
            m_AllEvents[AbortEventIndex].Set();
        }
    }
}
