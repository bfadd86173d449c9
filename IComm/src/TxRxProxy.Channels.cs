using System;
using System.Runtime.InteropServices;

namespace IComm
{
    public partial class TxRxProxy
    {
        /// <summary>
        /// Creates the channel's send, receive and message parts on this side. Both ends create
        /// the same channel ids, so the channel is connected once it exists here.
        /// </summary>
        public virtual ICommChannel.ChannelConnectState CreateChannelSync(long timeoutInMilliseconds, [Out] int channelId)
        {
            if (disposed) return ICommChannel.ChannelConnectState.NotConnected;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }
            if (m_Peer.ConnectionStatus != ICommPeer.PeerConnectionStatus.Connected)
                return ICommChannel.ChannelConnectState.NotConnected;
            if (getChannelData(channelId) == null)
                createChannelSync(m_Peer, channelId, m_ChunksBeforeChunkResp);
            return ICommChannel.ChannelConnectState.Connected;
        }

        // Abort the transfer on one channel; a local abort is also told to the peer
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Abort(int channelId, [MarshalAs(UnmanagedType.U1)] bool isLocal)
        {
            if (disposed) return false;

            if (!m_Initialised)
            {
                throw new System.InvalidOperationException("TxRxProxy not initialised");
            }

            ChannelData channel = getChannelData(channelId);
            if (channel == null)
                return false;
            bool result = true;
            if (isLocal)
            {
                PeerMsg m = new PeerMsg(PeerMsg.Msg.Abort, (ushort)m_Peer.BuddyId, 0);
                // don't wait for response
                result = channel.ChMsgTxRx.SendCtrlMsg(channelId, m, false, 0) == ICommCtrlMsg.TxResult.Sent;
            }
            channel.ChFileTx.Abort(isLocal);
            channel.ChFileRx.Abort(isLocal);
            channel.ChMsgTxRx.Abort();
            m_Peer.AbortChannel(channelId);
            return result;
        }

        // Hooked up to the per-channel handler: every registered callback is asked, and the first
        // one that refuses the file gives the answer.
        private PeerMsg.MsgResult fileStart(ICommPeer peer, Int32 channelId, PeerMsg msg)
        {
            ICommRx.FileStartDelegate callbacks = m_FileStartDelegate;
            if (disposed || callbacks == null)
                return PeerMsg.MsgResult.Success;
            PeerMsg.MsgResult answer = PeerMsg.MsgResult.Success;
            foreach (ICommRx.FileStartDelegate callback in callbacks.GetInvocationList())
            {
                PeerMsg.MsgResult r = callback(peer, channelId, msg);
                if (r == PeerMsg.MsgResult.Unprocessed || r == PeerMsg.MsgResult.NoCopyToBuffer)
                    continue;
                if (r != PeerMsg.MsgResult.Success)
                    return r;
            }
            return answer;
        }
    }
}
