using System.IO;


namespace IComm
{
    public interface ICommTx
    {
        /// <summary>
        /// The numbers are offset from GetFileResult because Rx has no counterpart to some entries,
        /// for example Unavailable. Translate the two by name.
        /// </summary>
        enum SendFileResult
        {
            Success = 0,
            Disposed = 1, // TX false - Send Object has been disposed of
            FileStartSendFailed = 2,
            FileStartRespWaitFailed = 3,
            FileChunkSendFailed = 4,
            FileChunkRespWaitFailed = 5,
            Aborted = 6, // Application or remote peer has Aborted the transfer, sent a message stating this to the peer
            FileEndSendFailed = 7,
            FileEndRespWaitFailed = 8,
            UnknownChannel = 9,
            NoFileSpecified = 10,  //  empty filename passed in to SendFile
            SomeBytesNotSent = 11,
            NoMsgReceived = 12,
            Busy = 13, // TX false - srcFile already being sent to the same peer
            Duplicate = 14, // TX false – attempting to change currently streaming file. operation will be aborted
            InvalidFileRecord = 15, // TX false - programming/design error - i.e. object reference cannot be dereferenced
            OutOfDiskSpace = 16, //  No space to save backup version, so no unzipped version allowed either
            Blocked = 17, //  Filename on blocked or banned list. Contains filename or extension that is not allowed to be sent
            InvalidBkupIndex = 18,
            Denied = 19, //  Peer denied permission
            FileDoesNotExist = 20,
            ProtocolError = 21,
            InvalidFileData = 22,
            InvalidMsgData = 23,
            Unknown = 24, // Something has gone wrong in the sending process. A check for additional messages from the send has failed.
            Disconnected = 25,
            Failed = 26,
            TimedOut = 27,
            InvalidMsg = 28,
            FileDelegateException = 29,
            OperationAborted = Aborted, ConnectionLost = Disconnected, FailureDiskFull = OutOfDiskSpace,
        }

        /// <summary>
        /// The fileInfo bytes travel with the file start message, so the receiver can accept or
        /// refuse the file before any data arrives.
        /// </summary>
        SendFileResult SendFile(int channelId, string fullPathAndFilename, byte[] fileInfo, out SendFileResult lastSendResult);
        SendFileResult SendStream(int channelId, Stream txStream, byte[] fileInfo, out SendFileResult lastSendResult);

        /// <summary>
        /// Sets how many chunks are sent before the sender waits for a chunk response.
        /// </summary>
        int ChunksBeforeChunkResp { get; set; }
    }
}
