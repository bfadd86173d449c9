using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
    #region LineAvailableEventArgs

    /// <summary>
    /// Args for an event announcing new lines of message
    /// </summary>
    [NCoverIgnore]
    public class LineAvailableEventArgs : EventArgs
    {
        private string _line;

        /// <summary>
        /// Returns new lines of message
        /// </summary>
        /// <param name="line"></param>
        public LineAvailableEventArgs(string line)
        {
            _line = line;
        }

        /// <summary>
        /// Lines of messages
        /// </summary>
        public string Line
        {
            get { return _line; }
        }
    }

    #endregion LineAvailableEventArgs

    #region TraceDialogTraceListener

    /// <summary>
    /// Forwards trace messages to a listener of its
    /// LineAvailable event
    /// </summary>
    [NCoverIgnore]
    public class TraceDialogTraceListener : TraceListener
    {
        private StringBuilder _sbBuffer;
        private Object _sbLock;

        /// <summary>
        /// LineAvailable event
        /// </summary>
        public event LineAvailableEventHandler LineAvailable;

        /// <summary>
        /// Construct new _sbBuffer and _sbLock
        /// </summary>
        public TraceDialogTraceListener()
        {
            // The buffer and its lock are created once here and only touched while holding
            // _sbLock.
            _sbBuffer = new StringBuilder(512);
            _sbLock = new Object();
        }

        /// <summary>
        /// Write message to StringBuilder _sbBuffer
        /// </summary>
        /// <param name="message"></param>
        public override void Write(string message)
        {
            // Append to string buffer
            if (!Monitor.TryEnter(_sbLock, 360000))
            {
                // Nothing is appended when the lock cannot be taken in time.
                throw new TimeoutException();
            }
            try
            {
                _sbBuffer.Append(message);
            }
            finally
            {
                Monitor.Exit(_sbLock);
            }
        }

        /// <summary>
        /// Write message to StringBuilder _sbBuffer followed by a newline
        /// </summary>
        /// <param name="message"></param>
        public override void WriteLine(string message)
        {
            // Append to string buffer
            string lines = string.Empty;
            // Waits up to 360000 ms, six minutes, for the lock and throws TimeoutException rather
            // than blocking the tracing thread forever.
            if (!Monitor.TryEnter(_sbLock, 360000))
            {
                throw new TimeoutException();
            }
            try
            {
                _sbBuffer.AppendLine(message);
                // Hands subscribers everything written since the last WriteLine, including earlier
                // Write text, as one string ending in a newline.
                lines = _sbBuffer.ToString();
                // Resetting Length empties the buffer but keeps its capacity, so the next line
                // starts fresh without reallocating.
                _sbBuffer.Length = 0;
            }
            finally
            {
                Monitor.Exit((_sbLock));
            }

            // Fire event
            if (LineAvailable != null)
                LineAvailable(this, new LineAvailableEventArgs(lines));
        }
    }

    #endregion TraceDialogTraceListener
}
