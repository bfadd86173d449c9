using System;
using System.IO;
using System.Threading;

namespace IComm
{
    /// <summary>
    /// Sends one file or stream on a channel: a file start carrying the caller's info and the size,
    /// data chunks with a response after every chunksBeforeResp chunks, then a file end.
    /// </summary>
    public class FileTx
    {
        private const int DefaultBlockSize = 8192;

        private ICommPeer m_Peer;
        private int m_ChannelId;
        private MsgTxRx m_MsgTxRx;
        private int m_ChunksBeforeResp;
        private ushort m_MsgId = 0;
        private volatile bool m_Aborted = false;
        private volatile bool m_LocalSuspend = false;
        private volatile bool m_RemoteSuspend = false;

        private long m_TxNumBytes = 0;
        private long m_TxNumFiles = 0;
        private long m_BytesSentOk = 0;
        private long m_CurrentFileSize = 0;
        private long m_FileStartTicks = 0;
        private long m_TotalTxTicks = 0;

        public FileTx(ICommPeer peer, int channelId, MsgTxRx msgTxRx, int chunksBeforeResp)
        {
            m_Peer = peer;
            m_ChannelId = channelId;
            m_MsgTxRx = msgTxRx;
            m_ChunksBeforeResp = chunksBeforeResp > 0 ? chunksBeforeResp : 1;
        }

        public ICommTx.SendFileResult SendSync(string fullPathAndFilename, byte[] fileInfo, long timeout, out ICommTx.SendFileResult lastSendResult)
        {
            if (String.IsNullOrEmpty(fullPathAndFilename))
            {
                lastSendResult = ICommTx.SendFileResult.NoFileSpecified;
                return lastSendResult;
            }
            if (!File.Exists(fullPathAndFilename))
            {
                lastSendResult = ICommTx.SendFileResult.FileDoesNotExist;
                return lastSendResult;
            }
            using (FileStream fs = new FileStream(fullPathAndFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return SendSync(fs, fileInfo, timeout, out lastSendResult);
            }
        }

        public ICommTx.SendFileResult SendSync(Stream txStream, byte[] fileInfo, long timeout, out ICommTx.SendFileResult lastSendResult)
        {
            lastSendResult = ICommTx.SendFileResult.Success;
            if (txStream == null)
            {
                lastSendResult = ICommTx.SendFileResult.NoFileSpecified;
                return lastSendResult;
            }
            if (m_Aborted)
            {
                lastSendResult = ICommTx.SendFileResult.Aborted;
                return lastSendResult;
            }
            int ms = (int)Math.Min(timeout, Int32.MaxValue);
            // A stream is sent whole: callers hand over streams they have just written.
            if (txStream.CanSeek)
                txStream.Seek(0, SeekOrigin.Begin);
            long size = txStream.Length - txStream.Position;
            m_CurrentFileSize = size;
            m_BytesSentOk = 0;
            m_FileStartTicks = DateTime.UtcNow.Ticks;

            // file start: the info bytes and the size
            byte[] info = fileInfo != null ? fileInfo : new byte[0];
            PeerMsg msg = new PeerMsg(PeerMsg.Msg.FileStart, m_MsgId++, info.Length);
            Array.Copy(info, msg.Buffer, info.Length);
            msg.Param1 = (uint)(size & 0xFFFFFFFF);
            msg.Param2 = (uint)(size >> 32);
            PeerMsg resp;
            ICommTx.SendFileResult r = exchange(msg, PeerMsg.Msg.FileStartResp, true, ms, ICommTx.SendFileResult.FileStartSendFailed,
                ICommTx.SendFileResult.FileStartRespWaitFailed, out resp);
            if (r != ICommTx.SendFileResult.Success)
                return lastSendResult = r;
            if (resp.Result != PeerMsg.MsgResult.Success)
            {
                lastSendResult = fromPeerResult(resp.Result);
                return ICommTx.SendFileResult.Denied;
            }

            // data chunks
            int blockSize = m_Peer.TxBlockSize > 0 ? m_Peer.TxBlockSize : DefaultBlockSize;
            byte[] block = new byte[blockSize];
            long offset = 0;
            int chunks = 0;
            int n;
            while ((n = txStream.Read(block, 0, blockSize)) > 0)
            {
                while (Suspended && !m_Aborted)
                    Thread.Sleep(100);
                if (m_Aborted)
                    return lastSendResult = ICommTx.SendFileResult.Aborted;
                msg = new PeerMsg(PeerMsg.Msg.FileChunk, m_MsgId++, n);
                Array.Copy(block, msg.Buffer, n);
                msg.FileOffset = offset;
                bool wantResp = (++chunks % m_ChunksBeforeResp) == 0;
                msg.Param1 = wantResp ? 1u : 0u;
                r = exchange(msg, PeerMsg.Msg.FileChunkResp, wantResp, ms, ICommTx.SendFileResult.FileChunkSendFailed,
                    ICommTx.SendFileResult.FileChunkRespWaitFailed, out resp);
                if (r != ICommTx.SendFileResult.Success)
                    return lastSendResult = r;
                if (resp != null && resp.Result != PeerMsg.MsgResult.Success)
                {
                    lastSendResult = fromPeerResult(resp.Result);
                    return ICommTx.SendFileResult.Failed;
                }
                offset += n;
                m_BytesSentOk = offset;
                m_TxNumBytes += n;
            }

            // file end: the total sent
            msg = new PeerMsg(PeerMsg.Msg.FileEnd, m_MsgId++, 0);
            msg.FileOffset = offset;
            r = exchange(msg, PeerMsg.Msg.FileEndResp, true, ms, ICommTx.SendFileResult.FileEndSendFailed,
                ICommTx.SendFileResult.FileEndRespWaitFailed, out resp);
            m_TotalTxTicks += DateTime.UtcNow.Ticks - m_FileStartTicks;
            if (r != ICommTx.SendFileResult.Success)
                return lastSendResult = r;
            if (resp.Result != PeerMsg.MsgResult.Success)
            {
                lastSendResult = fromPeerResult(resp.Result);
                return ICommTx.SendFileResult.Failed;
            }
            m_TxNumFiles++;
            return ICommTx.SendFileResult.Success;
        }

        // Sends a message and, when asked, waits for its response (or an abort from the peer)
        private ICommTx.SendFileResult exchange(PeerMsg msg, PeerMsg.Msg respType, bool waitResp, int ms,
            ICommTx.SendFileResult sendFailed, ICommTx.SendFileResult waitFailed, out PeerMsg resp)
        {
            resp = null;
            ICommCtrlMsg.TxResult tx = m_MsgTxRx.SendCtrlMsg(m_ChannelId, msg, true, ms);
            if (tx != ICommCtrlMsg.TxResult.Success)
                return tx == ICommCtrlMsg.TxResult.Aborted ? ICommTx.SendFileResult.Aborted
                    : tx == ICommCtrlMsg.TxResult.Disconnected ? ICommTx.SendFileResult.Disconnected : sendFailed;
            if (!waitResp)
                return ICommTx.SendFileResult.Success;
            ICommCtrlMsg.RxResult rx = m_MsgTxRx.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { respType, PeerMsg.Msg.Abort }, ms, out resp, true);
            if (rx == ICommCtrlMsg.RxResult.Success)
                return resp.MsgType == PeerMsg.Msg.Abort ? ICommTx.SendFileResult.Aborted : ICommTx.SendFileResult.Success;
            return rx == ICommCtrlMsg.RxResult.Aborted ? ICommTx.SendFileResult.Aborted
                : rx == ICommCtrlMsg.RxResult.Disconnected ? ICommTx.SendFileResult.Disconnected : waitFailed;
        }

        private static ICommTx.SendFileResult fromPeerResult(PeerMsg.MsgResult result)
        {
            switch (result)
            {
                case PeerMsg.MsgResult.NoQuota:
                    return ICommTx.SendFileResult.FailureDiskFull;
                case PeerMsg.MsgResult.NotFound:
                    return ICommTx.SendFileResult.FileDoesNotExist;
                case PeerMsg.MsgResult.NoFileToWrite:
                    return ICommTx.SendFileResult.NoFileSpecified;
                default:
                    return ICommTx.SendFileResult.Denied;
            }
        }

        public void Abort(bool isLocal)
        {
            m_Aborted = true;
        }

        public void Suspend(bool isLocal)
        {
            if (isLocal) m_LocalSuspend = true; else m_RemoteSuspend = true;
        }

        public void Resume(bool isLocal)
        {
            if (isLocal) m_LocalSuspend = false; else m_RemoteSuspend = false;
        }

        public bool Suspended
        {
            get { return m_LocalSuspend || m_RemoteSuspend; }
        }

        public void Reset()
        {
            m_Aborted = false;
            m_LocalSuspend = false;
            m_RemoteSuspend = false;
            m_TxNumBytes = 0;
            m_TxNumFiles = 0;
            m_TotalTxTicks = 0;
        }

        // bytes per second of the current file, and over all files since the last reset
        public long BPS
        {
            get { return rate(m_BytesSentOk, DateTime.UtcNow.Ticks - m_FileStartTicks); }
        }
        public long AverageBPS
        {
            get { return rate(m_TxNumBytes, m_TotalTxTicks); }
        }
        public long TxBPS
        {
            get { return BPS; }
        }
        public long TxAverageBPS
        {
            get { return AverageBPS; }
        }
        public long TxNumBytes
        {
            get { return m_TxNumBytes; }
        }
        public long TxNumFiles
        {
            get { return m_TxNumFiles; }
        }
        public long BytesSentOk
        {
            get { return m_BytesSentOk; }
        }
        public long CurrentFileSize
        {
            get { return m_CurrentFileSize; }
        }

        internal static long rate(long bytes, long ticks)
        {
            return ticks > 0 ? bytes * TimeSpan.TicksPerSecond / ticks : 0;
        }
    }
}
