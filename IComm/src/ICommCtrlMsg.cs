/*
 * Declares control-message exchange on a channel: sending a PeerMsg with an optional wait and
 * timeout, and waiting for a reply whose type appears in a given list. Outcomes come back as
 * TxResult and RxResult values, and messages can also be reported through the settable Tx and Rx
 * delegates.
 */
namespace IComm
{
    public interface ICommCtrlMsg
    {
        enum TxResult
        {
            Success = 0,
            Disconnected,
            Aborted,
            Failed,
            TimedOut ,
            /// <summary>
            /// These extra names share values with Success and TimedOut, so a switch cannot list
            /// both names of a pair as separate cases.
            /// </summary>
            Ok = Success, OK = Success, TxSuccess = Success, Sent = Success, TxTimeout = TimedOut,
        }

        enum RxResult
        {
            Success = 0,
            Disconnected,
            Timeout,
            Aborted,
            MsgSent,
            InvalidMsg,
            Ok = Success, OK = Success, RxTimeout = Timeout, InvalidRspType = InvalidMsg,
        }

                
        delegate void PeerTxEventHandler    (ICommPeer peer, int channelId, PeerMsg msg, ICommPeer.TxStatus result);

        delegate void PeerRxEventHandler(ICommPeer peer, int channelId, PeerMsg msg);
        

        PeerTxEventHandler PeerTxDelegate { get; set; }

        PeerRxEventHandler PeerRxDelegate { get; set; }

        TxResult SendCtrlMsg(int channelId, PeerMsg msg, bool wait, int timeoutInMilliseconds);

        RxResult WaitForMsg(int channelId, PeerMsg.Msg[] msgTypes, int timeoutInMilliseconds, out PeerMsg respMsg, bool ignoreMsgTx, bool waitWhileRemoteSessionAlive);

        // This is for waiting for a simple ACK from remote peer
        RxResult WaitForMsg(int channelId, PeerMsg.Msg[] msgTypes, int timeoutInMilliseconds, out PeerMsg respMsg, bool ignoreMsgTx);
    }
}
