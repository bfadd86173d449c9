using System;

namespace IComm
{
    /// <summary>
    /// One message between two peers: a type, a result, ids, two parameters, a file offset and a
    /// data buffer. It travels serialised, stamped with the channel it was sent on.
    /// </summary>
    [Serializable]
    public class PeerMsg
    {
        /// <summary>
        /// The tasks name one message in several ways; each further name is an alias of the first,
        /// so sender and receiver mean the same value.
        /// </summary>
        public enum Msg
        {
            Invalid = 0,
            Ping,
            Pong,
            Abort,
            Stop = Abort, StopTask = Abort, StopReq = Abort, TaskAbort = Abort, TaskCancelMsg = Abort, CancelTaskCmd = Abort,
            Pause,
            Suspend = Pause, SuspendTask = Pause, SuspendReq = Pause, TaskSuspendMsg = Pause, PauseTaskCmd = Pause, InitiateSuspend = Pause,
            Resume,
            ResumeTask = Resume, ResumeReq = Resume, TaskResumeMsg = Resume, ResumeTaskCmd = Resume, InitiateResume = Resume,
            EndTask,
            EndTaskReq = EndTask, EndTaskMsg = EndTask, TaskEnd = EndTask, DeleteTaskEnd = EndTask, SendTaskEnd = EndTask, EndSessionReq = EndTask,
            EndTaskResp,
            TaskEndResp = EndTaskResp, TaskEndRespMsg = EndTaskResp, DeleteTaskEndResp = EndTaskResp, SendTaskEndResp = EndTaskResp, EndSessionResp = EndTaskResp,
            UserReq,
            UserRsp,
            GetFileData,
            GetFileDataMsg = GetFileData,
            GetFileDataResp,
            GetFileDataRespMsg = GetFileDataResp,
            VersionCount,
            VersionCountMsg = VersionCount,
            VersionCountResp,
            VersionCountRespMsg = VersionCountResp,
            GetFileReq,
            GetFileResp,
            CheckDeleted,
            CheckDeletedResp,
            DeleteStart,
            DeleteTaskResp,
            GetIndexResp,
            FileStart,
            FileStartResp,
            FileChunk,
            FileChunkResp,
            FileEnd,
            FileEndResp,
        }

        public enum MsgResult
        {
            Success = 0,
            Ok = Success, Completed = Success,
            Failure,
            Failed = Failure,
            NotFound,
            Unprocessed,
            NoQuota,
            NoFileToWrite,
            NoCopyToBuffer,
            Exception,
        }

        private Msg m_MsgType;
        private MsgResult m_Result = MsgResult.Success;
        private ushort m_MsgId;
        private ushort m_SessionId;
        private int m_ChannelId;
        private int m_DataSize;
        private uint m_Param1;
        private uint m_Param2;
        private long m_FileOffset;
        private byte[] m_Buffer;

        public PeerMsg(Msg msgType, ushort msgId, int dataSize)
        {
            m_MsgType = msgType;
            m_MsgId = msgId;
            m_DataSize = dataSize;
            m_Buffer = new byte[dataSize];
        }

        public Msg MsgType { get { return m_MsgType; } set { m_MsgType = value; } }
        public MsgResult Result { get { return m_Result; } set { m_Result = value; } }
        public ushort MsgId { get { return m_MsgId; } set { m_MsgId = value; } }
        public ushort SessionId { get { return m_SessionId; } set { m_SessionId = value; } }
        /// <summary>
        /// Set by the channel that sends the message; the receiving peer hands it on with it.
        /// </summary>
        public int ChannelId { get { return m_ChannelId; } set { m_ChannelId = value; } }
        public int DataSize { get { return m_DataSize; } set { m_DataSize = value; } }
        public uint Param1 { get { return m_Param1; } set { m_Param1 = value; } }
        public uint Param2 { get { return m_Param2; } set { m_Param2 = value; } }
        public long FileOffset { get { return m_FileOffset; } set { m_FileOffset = value; } }
        public byte[] Buffer { get { return m_Buffer; } set { m_Buffer = value; } }

        /// <summary>
        /// A known type whose data size fits its buffer.
        /// </summary>
        public bool IsValidMsg
        {
            get
            {
                return m_MsgType != Msg.Invalid && Enum.IsDefined(typeof(Msg), m_MsgType)
                    && m_DataSize >= 0 && m_Buffer != null && m_DataSize <= m_Buffer.Length;
            }
        }
    }
}
