using System;

namespace IComm
{
    public partial class ConnectionWatchdog
    {
        // 30 secs wait for pong response when none is given
        private const Int32 DefaultPongWaitTime = 30000;
        // how often the loop looks at the abort flag while waiting
        private const Int32 PollInterval = 500;

        /// <summary>
        /// Pings the peer on the channel every rxTimeout and fails when no pong came back in that
        /// time; it answers the peer's pings with a pong listing the active channels.
        /// </summary>
        public ConnectionWatchdog(ICommTxRxProxy proxy, Int32 channelId, Int32 rxTimeoutInMilliseconds,
            Int32 txTimeoutInMilliseconds, ConnectionWatchdogDelegate watchdogStatusCallback)
            : base(true, true, "ConnectionWatchdog")
        {
            m_Proxy = proxy;
            m_ChannelId = channelId;
            m_RxTimeoutInMilliseconds = rxTimeoutInMilliseconds > 0 ? rxTimeoutInMilliseconds : DefaultPongWaitTime;
            m_TxTimeoutInMilliseconds = txTimeoutInMilliseconds > 0 ? txTimeoutInMilliseconds : DefaultPongWaitTime;
            m_WatchdogStatusCallback = watchdogStatusCallback;
        }

        public override void EntryPoint()
        {
            DateTime nextPing = DateTime.UtcNow;
            bool pingOutstanding = false;
            PeerMsg.Msg[] msgTypes = new PeerMsg.Msg[] { PeerMsg.Msg.Ping, PeerMsg.Msg.Pong };
            while (!AbortRequested)
            {
                if (DateTime.UtcNow >= nextPing)
                {
                    if (pingOutstanding && !m_PongReceived)
                    {
                        signalWatchdogStatus(WatchdogStatus.Timeout);
                        return;
                    }
                    m_PongReceived = false;
                    if (!ping())
                        return;
                    pingOutstanding = true;
                    nextPing = DateTime.UtcNow.AddMilliseconds(m_RxTimeoutInMilliseconds);
                }
                PeerMsg msg;
                ICommCtrlMsg.RxResult res = m_Proxy.WaitForMsg(m_ChannelId, msgTypes, PollInterval, out msg, true);
                if (AbortRequested)
                    return;
                if (res == ICommCtrlMsg.RxResult.Success)
                {
                    if (msg.MsgType == PeerMsg.Msg.Ping)
                    {
                        // the peer's ping shows the link is alive even if our first ping was
                        // sent before the peer had its channel
                        m_PongReceived = true;
                        if (!pong(msg.MsgId))
                            return;
                    }
                    else
                    {
                        m_PongReceived = true;
                        processPong(msg);
                    }
                }
                else if (res != ICommCtrlMsg.RxResult.Timeout)
                {
                    signalWatchdogStatus(WatchdogStatus.WaitFailed);
                    return;
                }
            }
        }
    }
}
