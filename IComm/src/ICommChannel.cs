/*
 * Declares channel management for a peer link: creating and destroying numbered channels
 * synchronously, listing them, and tracking separate local and remote in-use flags for each
 * channel, where the remote flag also carries a session id.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace IComm
{
    public interface ICommChannel
    {
        enum ChannelConnectResult
        {
            Success = 0,
            Failed,
            Aborted,
        }

        enum ChannelConnectState
        {
            NotConnected = 0,
            ConnectIssued,
            Connecting,
            Connected,
        }

        /// <summary>
        /// Returns the channel's connect state rather than a ChannelConnectResult; NotConnected is
        /// 0, so a default value reads as not connected.
        /// </summary>
        ChannelConnectState CreateChannelSync(long timeoutInMilliseconds, [Out]int channelId);

        bool DestroyChannelSync(int channelId);

        void Reset(int channelId);

        List<byte> GetActiveChannelsList();

        List<byte> GetChannelsList();

        void SetLocalChannelState(int channelId, bool isInUse);
        bool GetLocalChannelState(int channelId);

        void SetRemoteChannelState(int channelId, bool isInUse, ushort sessionId);
        bool GetRemoteChannelState(int channelId, out ushort remoteSessionId);

        void ResetAllRemoteChannelInUseFlags();

        int AllocateChannelIdForMe{get;}
    }
}
