using System;

namespace RalbeVel
{
    /// <summary>
    /// Event arguments for the progress event of a Zalmelia task
    /// </summary>
    public class TaskProgressEventArgs : EventArgs
    {
        private int _progress;
        private int _maxProgress;
        private TimeSpan _timeRemaining;

        /// <summary>
        /// Constructor, wire up the event arguments
        /// </summary>
        /// <param name="progress">Current progress</param>
        /// <param name="maxProgress">Maximum amount of progress</param>
        /// <param name="timeRemaining">Estimated time to complete</param>
        public TaskProgressEventArgs(int progress, int maxProgress, TimeSpan timeRemaining)
        {
            // Clamp progress into the range 0 to maxProgress, so a progress bar never gets a value
            // outside its bounds. For example, 150 of 100 becomes 100 and -5 becomes 0.
            int tempProgress = progress;
            // The check below zero runs first, so a negative progress always becomes 0, even when
            // maxProgress is itself negative.
            if (progress < 0)
            {
                tempProgress = 0;
            }
            else if (progress > maxProgress)
            {
                tempProgress = maxProgress;
            }
            _progress = tempProgress;
            // maxProgress is stored as given and is never validated or adjusted.
            _maxProgress = maxProgress;
            _timeRemaining = timeRemaining;
        }

        /// <summary>
        /// Current progress
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
        }

        /// <summary>
        /// Maximum progress the task could make
        /// </summary>
        public int MaxProgress
        {
            get
            {
                return _maxProgress;
            }
        }

        /// <summary>
        /// Estimated time remaining to complete the task
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get
            {
                return _timeRemaining;
            }
        }
    }
}
