/*
 * Declares setup and control shared by the proxy objects: initialising with a peer, backup folder
 * and peer timeout, then suspending, resuming or aborting channels, with a flag separating local
 * from remote requests, and closing.
 */
namespace IComm
{
    public interface ICommProxyCommon
    {
        void Close();

        bool IsSuspended(int channelId);

        bool Initialise(ICommPeer peer, string bkupFolder, long peerTimeout);

        bool Initialise(ICommPeer peer, string bkupFolder, long peerTimeout, long pingPongWaitTime, int chunksBeforeChunkResp);

        bool Abort(int channelId, bool isLocal);

        string PeerHandle { get; }

        ICommPeer.PeerConnectionStatus PeerConnectionStatus { get; }

        bool Suspend(int channelId, bool isLocal);

        bool Resume(int channelId, bool isLocal, bool sendResumeToPeer);

        ICommPeer Peer { get; }

        long PeerTimeout { get;  }
    }
}
