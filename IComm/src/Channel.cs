using System;
using System.Collections.Generic;
using System.Threading;

namespace IComm
{
    /// <summary>
    /// One numbered channel over a peer: it sends messages stamped with its id and keeps the
    /// messages the peer receives for it until they are taken.
    /// </summary>
    public class Channel : IDisposable
    {
        // Messages nobody waits for are dropped once this many are queued
        private const int MaxQueued = 1000;

        private int m_ChannelId;
        private ICommPeer m_Peer;
        private List<PeerMsg> m_RxQueue = new List<PeerMsg>();
        private bool m_Disposed = false;

        public Channel(int channelId, ICommPeer peer)
        {
            m_ChannelId = channelId;
            m_Peer = peer;
            m_Peer.PeerRxDelegate += new ICommPeer.PeerRxCallback(peerRx);
        }

        public int ChannelId
        {
            get { return m_ChannelId; }
        }

        public ICommPeer.TxStatus Send(PeerMsg msg, bool wait, int timeoutInMilliseconds)
        {
            if (m_Disposed)
                return ICommPeer.TxStatus.Aborted;
            msg.ChannelId = m_ChannelId;
            if (wait)
                return m_Peer.PeerSendMessageSync(msg, timeoutInMilliseconds);
            return m_Peer.PeerSendMessageAsync(msg);
        }

        /// <summary>
        /// Takes the first queued message that matches, waiting until the timeout; null if none came.
        /// The wait also ends early when stop() returns true.
        /// </summary>
        public PeerMsg Take(Predicate<PeerMsg> match, int timeoutInMilliseconds, Func<bool> stop)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutInMilliseconds < 0 ? 0 : timeoutInMilliseconds);
            lock (m_RxQueue)
            {
                while (true)
                {
                    int i = m_RxQueue.FindIndex(match);
                    if (i >= 0)
                    {
                        PeerMsg msg = m_RxQueue[i];
                        m_RxQueue.RemoveAt(i);
                        return msg;
                    }
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || m_Disposed || stop())
                        return null;
                    Monitor.Wait(m_RxQueue, Math.Min(left, 200));
                }
            }
        }

        public void Clear()
        {
            lock (m_RxQueue)
            {
                m_RxQueue.Clear();
            }
        }

        /// <summary>
        /// Wakes every waiter so it looks at its stop condition again.
        /// </summary>
        public void Wake()
        {
            lock (m_RxQueue)
            {
                Monitor.PulseAll(m_RxQueue);
            }
        }

        private void peerRx(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId != m_ChannelId || msg == null)
                return;
            lock (m_RxQueue)
            {
                if (m_RxQueue.Count >= MaxQueued)
                    m_RxQueue.RemoveAt(0);
                m_RxQueue.Add(msg);
                Monitor.PulseAll(m_RxQueue);
            }
        }

        public void Dispose()
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
                m_Peer.PeerRxDelegate -= new ICommPeer.PeerRxCallback(peerRx);
                Wake();
            }
        }
    }
}
