using System;

namespace RalbeVel
{
    /// <summary>
    /// Event arguments for the progress of a task on one folder
    /// </summary>
    public class FolderProgressEventArgs : EventArgs
    {
        private TaskProgress _progress;
        private string _folder;
        private Exception _exception;

        public FolderProgressEventArgs(TaskProgress progress, string folder, Exception exception)
        {
            _progress = progress;
            _folder = folder;
            _exception = exception;
        }

        public TaskProgress Progress
        {
            get { return _progress; }
        }

        public string Folder
        {
            get { return _folder; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }
    }
}
