using System;
using System.IO;

using ElvaTor;

namespace IComm
{
    /// <summary>
    /// Receives files on a channel: answers the file start after asking FileStartCallback, writes
    /// the chunks to the current stream or file, answers the file end and reports it.
    /// </summary>
    public class FileRx
    {
        private ICommPeer m_Peer;
        private int m_ChannelId;
        private MsgTxRx m_MsgTxRx;
        private TxRxProxy m_Proxy;
        private ushort m_MsgId = 0;
        private volatile bool m_Aborted = false;
        private volatile bool m_LocalSuspend = false;
        private volatile bool m_RemoteSuspend = false;

        private ICommRx.FileStartDelegate m_FileStartCallback = null;
        private ICommRx.FileEndDelegate m_FileEndCallback = null;
        private string m_CurrentFilename = null;
        private long m_ExpectedSize = 0;
        private Stream m_CurrentStream = null;

        private long m_BytesRxOk = 0;
        private long m_RxNumBytes = 0;
        private long m_RxNumFiles = 0;
        private long m_FileStartTicks = 0;
        private long m_TotalRxTicks = 0;

        public FileRx(ICommPeer peer, int channelId, MsgTxRx msgTxRx, TxRxProxy proxy)
        {
            m_Peer = peer;
            m_ChannelId = channelId;
            m_MsgTxRx = msgTxRx;
            m_Proxy = proxy;
        }

        /// <summary>
        /// FileOnly receives one file. Start receives files until the wait for the next one ends;
        /// a wait that times out after a received file is the normal end.
        /// </summary>
        public ICommRx.GetFileResult RxSync(ICommRx.Get get, long timeout, out ICommRx.GetFileResult lastGetResult)
        {
            int received = 0;
            while (true)
            {
                ICommRx.GetFileResult result = rxFile((int)Math.Min(timeout, Int32.MaxValue), out lastGetResult);
                if (get == ICommRx.Get.FileOnly)
                    return result;
                if (result == ICommRx.GetFileResult.Success)
                    received++;
                else if (result == ICommRx.GetFileResult.FileStartWaitFailed && received > 0)
                    return ICommRx.GetFileResult.Success;
                else
                    return result;
            }
        }

        private ICommRx.GetFileResult rxFile(int ms, out ICommRx.GetFileResult lastGetResult)
        {
            PeerMsg msg;
            ICommCtrlMsg.RxResult rx = m_MsgTxRx.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.FileStart }, ms, out msg, true);
            if (rx != ICommCtrlMsg.RxResult.Success)
                return lastGetResult = fromRx(rx, ICommRx.GetFileResult.FileStartWaitFailed);
            if (m_Aborted)
                return lastGetResult = ICommRx.GetFileResult.Aborted;

            m_ExpectedSize = (long)msg.Param1 | ((long)msg.Param2 << 32);
            m_BytesRxOk = 0;
            m_FileStartTicks = DateTime.UtcNow.Ticks;
            PeerMsg.MsgResult answer = PeerMsg.MsgResult.Success;
            if (m_FileStartCallback != null)
            {
                try
                {
                    answer = m_FileStartCallback(m_Peer, m_ChannelId, msg);
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "FileRx FileStartCallback", e);
                    sendResp(PeerMsg.Msg.FileStartResp, PeerMsg.MsgResult.Exception, ms);
                    return lastGetResult = ICommRx.GetFileResult.FileDelegateException;
                }
            }
            // Success, Unprocessed and NoCopyToBuffer let the file in; the others refuse it
            bool accepted = answer == PeerMsg.MsgResult.Success || answer == PeerMsg.MsgResult.Unprocessed
                || answer == PeerMsg.MsgResult.NoCopyToBuffer;
            Stream target = m_CurrentStream;
            bool ownStream = false;
            string filename = m_CurrentFilename;
            if (accepted && target == null)
            {
                if (String.IsNullOrEmpty(filename))
                {
                    accepted = false;
                    answer = PeerMsg.MsgResult.NoFileToWrite;
                }
                else
                {
                    string dir = Path.GetDirectoryName(filename);
                    if (!String.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    target = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                    ownStream = true;
                }
            }
            if (!sendResp(PeerMsg.Msg.FileStartResp, accepted ? PeerMsg.MsgResult.Success : answer, ms))
            {
                if (ownStream) target.Dispose();
                return lastGetResult = ICommRx.GetFileResult.StartRespSendFailed;
            }
            if (!accepted)
                return lastGetResult = answer == PeerMsg.MsgResult.NoFileToWrite ? ICommRx.GetFileResult.NoFileSpecified : ICommRx.GetFileResult.Denied;

            ICommRx.GetFileResult result = ICommRx.GetFileResult.Success;
            ICommRx.FileRxResult fileResult = ICommRx.FileRxResult.Failed;
            try
            {
                while (true)
                {
                    rx = m_MsgTxRx.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.FileChunk, PeerMsg.Msg.FileEnd, PeerMsg.Msg.Abort }, ms, out msg, true);
                    if (rx != ICommCtrlMsg.RxResult.Success)
                    {
                        result = fromRx(rx, ICommRx.GetFileResult.WaitFileChunkFailed);
                        fileResult = result == ICommRx.GetFileResult.Aborted ? ICommRx.FileRxResult.Aborted : ICommRx.FileRxResult.Partial;
                        break;
                    }
                    if (msg.MsgType == PeerMsg.Msg.Abort || m_Aborted)
                    {
                        result = ICommRx.GetFileResult.Aborted;
                        fileResult = ICommRx.FileRxResult.Aborted;
                        break;
                    }
                    if (msg.MsgType == PeerMsg.Msg.FileEnd)
                    {
                        fileResult = msg.FileOffset == m_BytesRxOk ? ICommRx.FileRxResult.Success : ICommRx.FileRxResult.Partial;
                        break;
                    }
                    if (msg.FileOffset != m_BytesRxOk || msg.DataSize > msg.Buffer.Length)
                    {
                        result = ICommRx.GetFileResult.InvalidFileData;
                        fileResult = ICommRx.FileRxResult.InvalidDataReceived;
                        sendResp(PeerMsg.Msg.FileChunkResp, PeerMsg.MsgResult.Failure, ms);
                        break;
                    }
                    target.Write(msg.Buffer, 0, msg.DataSize);
                    m_BytesRxOk += msg.DataSize;
                    m_RxNumBytes += msg.DataSize;
                    if (msg.Param1 == 1 && !sendResp(PeerMsg.Msg.FileChunkResp, PeerMsg.MsgResult.Success, ms))
                    {
                        result = ICommRx.GetFileResult.SendFileChunkRespFailed;
                        fileResult = ICommRx.FileRxResult.Partial;
                        break;
                    }
                }
                target.Flush();
            }
            finally
            {
                if (ownStream)
                    target.Dispose();
                m_TotalRxTicks += DateTime.UtcNow.Ticks - m_FileStartTicks;
                m_CurrentStream = null;
                m_CurrentFilename = null;
            }

            if (m_FileEndCallback != null)
                m_FileEndCallback(m_Peer, m_ChannelId, filename, fileResult);
            if (result == ICommRx.GetFileResult.Success)
            {
                if (!sendResp(PeerMsg.Msg.FileEndResp, fileResult == ICommRx.FileRxResult.Success ? PeerMsg.MsgResult.Success : PeerMsg.MsgResult.Failure, ms))
                    result = ICommRx.GetFileResult.SendFileEndRespFailed;
                else if (fileResult != ICommRx.FileRxResult.Success)
                    result = ICommRx.GetFileResult.InvalidFileData;
                else
                    m_RxNumFiles++;
            }
            return lastGetResult = result;
        }

        private bool sendResp(PeerMsg.Msg type, PeerMsg.MsgResult result, int ms)
        {
            PeerMsg resp = new PeerMsg(type, m_MsgId++, 0);
            resp.Result = result;
            return m_MsgTxRx.SendCtrlMsg(m_ChannelId, resp, true, ms) == ICommCtrlMsg.TxResult.Success;
        }

        private static ICommRx.GetFileResult fromRx(ICommCtrlMsg.RxResult rx, ICommRx.GetFileResult waitFailed)
        {
            if (rx == ICommCtrlMsg.RxResult.Aborted)
                return ICommRx.GetFileResult.Aborted;
            if (rx == ICommCtrlMsg.RxResult.Disconnected)
                return ICommRx.GetFileResult.Disconnected;
            return waitFailed;
        }

        public ICommRx.FileStartDelegate FileStartCallback
        {
            get { return m_FileStartCallback; }
            set { m_FileStartCallback = value; }
        }
        public ICommRx.FileEndDelegate FileEndCallback
        {
            get { return m_FileEndCallback; }
            set { m_FileEndCallback = value; }
        }
        public string CurrentFilename
        {
            get { return m_CurrentFilename; }
            set { m_CurrentFilename = value; }
        }
        public long ExpectedSize
        {
            get { return m_ExpectedSize; }
            set { m_ExpectedSize = value; }
        }
        public Stream CurrentStream
        {
            get { return m_CurrentStream; }
            set { m_CurrentStream = value; }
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
            m_RxNumBytes = 0;
            m_RxNumFiles = 0;
            m_TotalRxTicks = 0;
        }

        public long BytesRxOk
        {
            get { return m_BytesRxOk; }
        }
        public long RxBPS
        {
            get { return FileTx.rate(m_BytesRxOk, DateTime.UtcNow.Ticks - m_FileStartTicks); }
        }
        public long RxAverageBPS
        {
            get { return FileTx.rate(m_RxNumBytes, m_TotalRxTicks); }
        }
        public long RxNumBytes
        {
            get { return m_RxNumBytes; }
        }
        public long RxNumFiles
        {
            get { return m_RxNumFiles; }
        }
    }
}
