using System;
using System.IO;

namespace IComm
{
    /// <summary>
    /// Receive side of a file transfer. Results are reported through GetFileResult, with the last
    /// intermediate result returned through the out parameter so a caller can tell which stage
    /// failed.
    /// </summary>
    public interface ICommRx
    {
        /// <summary>
        /// Call this method if you do not want to use the built-in event loop. 
        /// When this method returns Success you can then call the GetFile() method to retrieve the actual file data from the incoming network bytes.
        /// At this point the file is already saved to the backup folder if a backup was asked for, so the file moved into the backup folder(or not) will not be returned.
        /// You still need to call the Start() method on a channel, before attempting use the result of this method to then receive the actual file content.
        /// </summary>
        GetFileResult GetFile(int channelId, long peerTimeout, out GetFileResult lastGetResult);

        /// <summary>
        /// Start() is the main method of this class. This method call actually builds the event loop. 
        /// All subsequent internal events trigger application callback methods. 
        /// The event loop terminates when either a timeout is exceeded or when all the file data has been extracted from all the network chunks. 
        /// The event loop calls the specified callback methods after each individual file data chunk has been received and after the entire file data has been received.
        /// </summary>
        /// <remarks>
        /// Normally if the operation will be successful SomeBytesNotSent will never be returned.
        /// </remarks>
        GetFileResult Start(int channelId, out GetFileResult lastGetResult);

        /// <summary>
        /// This is a delegate method that the IComm C++ Rx object will call when a file start message has arrived from some remote peer.
        /// The delegate function allows the passing of data back and forth between the C++ file reception code, and the calling application.        
        /// The data in the msg param will have been transmitted by the remote sender, and will describe the file that is starting to be sent.
        /// </summary>
        /// <remarks>
        /// When the application is part way through receiving a file on a channel and data inexplicably stops coming, the IComm system will abort the stalled transfer after a short timeout, and send an abort messages to the remote sender.
        /// </remarks>
        FileStartDelegate FileStartCallback { get; set; }


        /// <summary>
        /// Called as each data chunk arrives, with the offset and length of that chunk inside the
        /// file, and again once the whole file has been received.
        /// </summary>
        FileRxDelegate FileRxCallback { get; set; }

        /// <summary>
        /// This delegate method will be called when the file download has been completed, but it might only be a partial reception of the entire file.
        /// This could be because an error occurred or some other event stopped the download prematurely.
        /// </summary>
        FileEndDelegate FileEndCallback { get; set; }

        /// <summary>
        /// Get the filename of the file being received via this specific channel.
        /// </summary>
        /// <remarks>
        /// Call this from the file start, file data and the file end callbacks.
        /// </remarks>
        string GetCurrentFilename(int channelId);
        /// <summary>
        /// The current filename, expected size and stream are all held per channel, so one Rx
        /// object can receive on several channels at once.
        /// </summary>
        bool SetCurrentFilename(int channelId, string filename);

        /// <summary>
        /// The size announced by the sender. It can be compared with the bytes actually received to
        /// tell a Partial result from a Success.
        /// </summary>
        long GetExpectedSize(int channelId);
        bool SetExpectedSize(int channelId, long size);

        Stream GetCurrentStream(int channelId);
        bool SetCurrentStream(int channelId, Stream stream);

        /// <summary>
        /// The folder that received files are saved into when a backup is requested.
        /// </summary>
        bool SetFolder(string folder);
        
        
        
        /// <summary>
        /// The numbers are part of the contract and do not match SendFileResult for the same names,
        /// so map the two enums by name, never by casting the integer value.
        /// </summary>
        public enum GetFileResult
        {
            Success = 0,

            Disposed = 1,   // Rx object cannot be used because the Dispose() method has been called on it

            FileStartWaitFailed = 2,        // Rx.FileStart was not received within the peerTimeout period
            StartRespSendFailed = 3,        // Rx.FileStart was sent to remote peer but the send failed
            WaitFileChunkFailed = 4,        // One of the file data chunks failed to arrive in the time allocated
            SendFileChunkRespFailed = 5,    // After a file chunk was received, the response msg to tell the sender to send the next one failed.
            WaitFileEndFailed = 6,          // Timed out waiting for the Rx.FileEnd msg from remote peer
            SendFileEndRespFailed = 7,      // Rx.FileEnd msg was correctly rx'd but then the response msg failed to be sent

            /// <summary>
            /// Values 8 to 14 describe sending stages and share their names with
            /// ICommTx.SendFileResult.
            /// </summary>
            FileStartSendFailed = 8,
            FileStartRespWaitFailed = 9,
            FileChunkSendFailed = 10,
            FileChunkRespWaitFailed = 11,
            Aborted = 12,
            FileEndSendFailed = 13,
            FileEndRespWaitFailed = 14,

            UnknownChannel = 15,             // Channel id passed into IComm was invalid
            NoFileSpecified = 16,            // A call to GetCurrentFilename() has returned null or String.Empty, cannot proceed.
            SomeBytesNotSent = 17,           // Incomplete number of bytes sent from buffer
            NoMsgReceived = 18,              // No msg received from peer to initiate file transfer start
            Busy = 19,                       // Local client already receiving files from this peer (almost certainly a programming error, or a 'replay' attack on you.)
            Duplicate = 20,                  // The channel on which the file transfer has been offered by remote peer is already in use
            InvalidFileRecord = 21,          // Internal _record.File[] index invalid, coding error
            OutOfDiskSpace = 22,             // No space to save backup version, so no unzipped version allowed either            
            Blocked = 23,                    // filename is on the blocking list, or extension on the banned list of file types
            InvalidBkupIndex = 24,           // Some sort of internal failure of the C++ code
            Denied = 25,                     // Remote end denied the request (ie security issue)
            FileDoesNotExist = 26,           // For secure transfers, the file requested from the remote peer does not exist

            /// <summary>
            /// Values 27 to 29 point to a malformed or out-of-order exchange rather than a
            /// transport failure.
            /// </summary>
            ProtocolError = 27,              // Unknown msg type received, out of sequence received msg, or possible hack attack
            InvalidFileData = 28,            // Bad data included in a Rx.FileStart or Rx.FileChunk message
            InvalidMsgData = 29,             // Data that was supposed to in a Response file transfer message was not

            Unknown = 30,

            Disconnected = 31,
            Failed = 32,
            TimedOut = 33,
            InvalidMsg = 34,

            Unavailable = 35, // the file requested from the sender is temporarily unavailable

            /// <summary>
            /// The application has incorrectly written an event handler! It has thrown an unexpected exception!
            /// </summary>
            FileDelegateException = 36,
            Ok = Success, NotAttempted = Aborted,
        }

        /// <summary>
        /// The numeric order is not the logical order, because Partial is 1 and Success is 2.
        /// Compare against named members, never with greater-than or less-than.
        /// </summary>
        public enum FileRxResult
        {
            Failed = 0,

            Success = 2,

            Partial = 1,

            InvalidDataReceived = 3,

            Aborted = 4,
        }

        /// <summary>
        /// The returned MsgResult is the receiver's answer to the file start offer.
        /// </summary>
        /// <summary>
        /// What a receive call waits for: one file (GetFile), or files until the wait for the
        /// next one ends (Start).
        /// </summary>
        public enum Get
        {
            FileOnly,
            Start,
        }

        public delegate PeerMsg.MsgResult FileStartDelegate(ICommPeer peer, int channelId, PeerMsg msg);

        public delegate void FileRxDelegate(ICommPeer peer, int channelId, string filename, long offset, long length, FileRxResult result);

        public delegate void FileEndDelegate(ICommPeer peer, int channelId, string filename, FileRxResult result);

    }
}
