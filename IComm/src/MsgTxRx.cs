using System;
using System.Threading;

namespace IComm
{
    /// <summary>
    /// Control messages on one channel: sends stamped with the channel's session, and waits for
    /// given message types from the same session.
    /// </summary>
    public class MsgTxRx
    {
        private ICommPeer m_Peer;
        private Channel m_Channel;
        private ushort m_SessionId = 0;
        private volatile bool m_Aborted = false;
        private volatile bool m_LocalSuspend = false;
        private volatile bool m_RemoteSuspend = false;

        public MsgTxRx(ICommPeer peer, Channel channel)
        {
            m_Peer = peer;
            m_Channel = channel;
        }

        public ushort SessionId
        {
            get { return m_SessionId; }
            set { m_SessionId = value; }
        }

        public bool Aborted
        {
            get { return m_Aborted; }
        }

        public bool Suspended
        {
            get { return m_LocalSuspend || m_RemoteSuspend; }
        }

        public ICommCtrlMsg.TxResult SendCtrlMsg(int channelId, PeerMsg msg, bool wait, int timeoutInMilliseconds)
        {
            if (m_Aborted)
                return ICommCtrlMsg.TxResult.Aborted;
            msg.SessionId = m_SessionId;
            switch (m_Channel.Send(msg, wait, timeoutInMilliseconds))
            {
                case ICommPeer.TxStatus.Success:
                    return ICommCtrlMsg.TxResult.Success;
                case ICommPeer.TxStatus.Disconnected:
                    return ICommCtrlMsg.TxResult.Disconnected;
                case ICommPeer.TxStatus.Aborted:
                    return ICommCtrlMsg.TxResult.Aborted;
                case ICommPeer.TxStatus.TimedOut:
                    return ICommCtrlMsg.TxResult.TimedOut;
                default:
                    return ICommCtrlMsg.TxResult.Failed;
            }
        }

        /// <summary>
        /// Waits for a message of one of the types; messages of an older session are passed over.
        /// </summary>
        public ICommCtrlMsg.RxResult WaitForMsg(int channelId, PeerMsg.Msg[] msgTypes, int timeoutInMilliseconds, out PeerMsg respMsg, bool ignoreMsgTx)
        {
            respMsg = null;
            if (m_Aborted)
                return ICommCtrlMsg.RxResult.Aborted;
            ushort session = m_SessionId;
            respMsg = m_Channel.Take(delegate (PeerMsg m)
            {
                return Array.IndexOf(msgTypes, m.MsgType) >= 0 && (session == 0 || m.SessionId == session);
            }, timeoutInMilliseconds, delegate () { return m_Aborted || !isConnected(); });
            if (respMsg != null)
                return ICommCtrlMsg.RxResult.Success;
            if (m_Aborted)
                return ICommCtrlMsg.RxResult.Aborted;
            if (!isConnected())
                return ICommCtrlMsg.RxResult.Disconnected;
            return ICommCtrlMsg.RxResult.Timeout;
        }

        private bool isConnected()
        {
            return m_Peer.ConnectionStatus == ICommPeer.PeerConnectionStatus.Connected;
        }

        public void Abort()
        {
            m_Aborted = true;
            m_Channel.Wake();
        }

        public void Suspend(bool isLocal)
        {
            if (isLocal) m_LocalSuspend = true; else m_RemoteSuspend = true;
        }

        public void Resume(bool isLocal)
        {
            if (isLocal) m_LocalSuspend = false; else m_RemoteSuspend = false;
        }

        /// <summary>
        /// Clears the abort and suspend state and drops queued messages, so the channel can be used again.
        /// </summary>
        public void Reset()
        {
            m_Aborted = false;
            m_LocalSuspend = false;
            m_RemoteSuspend = false;
            m_Channel.Clear();
        }
    }
}
