using System;

namespace RalbeVel
{
    /// <summary>
    /// Event arguments for the progress of a task on one file
    /// </summary>
    public class FileProgressEventArgs : EventArgs
    {
        private TaskProgress _progress;
        private string _file;
        private long _length;
        private Exception _exception;

        public FileProgressEventArgs(TaskProgress progress, string file, long length, Exception exception)
        {
            _progress = progress;
            _file = file;
            _length = length;
            _exception = exception;
        }

        public TaskProgress Progress
        {
            get { return _progress; }
        }

        public string File
        {
            get { return _file; }
        }

        public long Length
        {
            get { return _length; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }
    }
}
