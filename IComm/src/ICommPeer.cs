/*
 * Declares one connection to a remote peer, named by its handle. The connection can be opened or
 * closed synchronously, with timeouts and retries, or asynchronously. It sends PeerMsg messages
 * and can abort or reset individual channels. Asynchronous outcomes come back through three
 * settable callbacks, which report send results, received messages and changes of connection
 * status. The peer's version numbers can be set as well as read.
 */
namespace IComm
{
    public interface ICommPeer
    {
        string PeerHandle { get; }

        int TxBlockSize { get; }

        PeerTxCallback PeerTxDelegate { get; set; }

        PeerRxCallback PeerRxDelegate { get; set; }

        PeerConnectionStatusCallback PeerConnectionStatusDelegate { get; set; }

        int BuddyId { get; }

        int StreamId { get; }

        PeerConnectionStatus ConnectionStatus { get; }

        int PeerMajorVersion { get; set; }

        int PeerMinorVersion { get; set; }

        PeerConnectionStatus PeerConnectSync(string contactName, int timeoutInMilliseconds, int retryInterval, bool tryEvenIfPartnerOffline);

        PeerConnectionStatus PeerConnectAsync(string contactName);

        bool PeerDisconnectSync();

        bool PeerDisconnectAsync();

        void AbortChannel(int channelId);

        void AbortIfConnecting();

        void ResetChannel(int channelId);

        TxStatus PeerSendMessageSync(PeerMsg msg, int timeoutInMilliseconds);

        TxStatus PeerSendMessageAsync(PeerMsg msg);


        enum TxStatus
        {
            Success = 0,
            Failed,
            Disconnected,
            Aborted,
            TimedOut,
        }

        enum PeerConnectionStatus
        {
            NoConnectionAvailable = 0,
            Connected,
            Connecting,
            Disconnected,
            Disconnecting,
            Refused,
            TimedOut,
            ConnectFailed,
            Unknown,
            Aborted, // only applies to peer, not connection status to skype in general
            NotConnectable, // Not a connection state as such - network state rather than connection state. You cannot rx peer connection state and connectability at the same time.
            /// <summary>
            /// These aliases share values with earlier members, so Enum.ToString may print either
            /// name for the same value.
            /// </summary>
            Timeout = TimedOut, Invalid = NotConnectable, Error = ConnectFailed, Offline = Disconnected,
        }

        /// <summary>
        /// Takes the same parameters as ICommCtrlMsg.PeerTxEventHandler, but reports the result as
        /// a TxStatus.
        /// </summary>
        delegate void PeerTxCallback(ICommPeer peer, int channelId, PeerMsg msg, TxStatus result);

        delegate void PeerRxCallback(ICommPeer peer, int channelId, PeerMsg msg);

        delegate void PeerConnectionStatusCallback(ICommPeer peer, PeerConnectionStatus status);
    }
}
