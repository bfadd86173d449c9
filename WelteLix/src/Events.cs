/*
 * Immutable value carriers for partner-related events: each class takes all its values in its
 * constructor and exposes them only through getter properties, so a handler sees exactly what the
 * sender built. Every type except one derives from EventArgs. Only the progress arguments alter an
 * input on the way in.
 */
using System;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Not derived from EventArgs. It bundles a partner id with a rate figure and a comms mode,
    /// storing each value as given.
    /// </summary>
    public class PartnerStats
    {
        private int _partnerId;
        private long _bps;
        private TaskCommsMode _commsMode;

        public PartnerStats(int partnerId, long bps, TaskCommsMode commsMode)
        {
            _partnerId = partnerId;
            _bps = bps;
            _commsMode = commsMode;
        }

        public int PartnerId
        {
            get { return _partnerId; }
        }

        public long Bps
        {
            get { return _bps; }
        }

        public TaskCommsMode CommsMode
        {
            get { return _commsMode; }
        }
    }

    /// <summary>
    /// The path is stored as passed, with no null or empty check.
    /// </summary>
    public class PathEventArgs : EventArgs
    {
        private int _partnerId;
        private string _path;
        private bool _preparing;

        public PathEventArgs(int partnerId, string path, bool preparing)
        {
            _partnerId = partnerId;
            _path = path;
            _preparing = preparing;
        }

        public int PartnerId
        {
            get { return _partnerId; }
        }
        
        public string Path
        {
            get { return _path; }
        }

        public bool Preparing
        {
            get { return _preparing; }
        }
    }

    /// <summary>
    /// The three flags are independent. The constructor accepts any combination, including all
    /// false.
    /// </summary>
    public class PauseResumeCancelEventArgs : EventArgs
    {
        private bool _pauseAvailable;
        private bool _resumeAvailable;
        private bool _cancelAvailable;

        public PauseResumeCancelEventArgs(bool pauseAvailable, bool resumeAvailable, bool cancelAvailable)
        {
            _pauseAvailable = pauseAvailable;
            _resumeAvailable = resumeAvailable;
            _cancelAvailable = cancelAvailable;
        }

        public bool PauseAvailable
        {
            get { return _pauseAvailable; }
        }

        public bool ResumeAvailable
        {
            get { return _resumeAvailable; }
        }

        public bool CancelAvailable
        {
            get { return _cancelAvailable; }
        }
    }

    /// <summary>
    /// Both states are kept so a handler can react to the transition itself. Nothing requires the
    /// current and previous states to differ.
    /// </summary>
    public class PeerStateChangedEventArgs : EventArgs
    {
        private int _partnerId;
        private ZalmeliaPeerState _currentState;
        private ZalmeliaPeerState _previousState;

        public PeerStateChangedEventArgs(int partnerId, ZalmeliaPeerState currentState, ZalmeliaPeerState previousState)
        {
            _partnerId = partnerId;
            _currentState = currentState;
            _previousState = previousState;
        }

        public int PartnerId
        {
            get { return _partnerId; }
        }

        public ZalmeliaPeerState CurrentState
        {
            get { return _currentState; }
        }

        public ZalmeliaPeerState PreviousState
        {
            get { return _previousState; }
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        private int _partnerId;
        private int _progress;
        private int _maxProgress;
        /// <summary>
        /// Unlike progress, the remaining time is stored unchanged, so a negative TimeSpan passes
        /// through.
        /// </summary>
        private TimeSpan _timeRemaining;

        public ProgressEventArgs(int partnerId, int progress, int maxProgress, TimeSpan timeRemaining)
        {
            // Clamps progress into 0..maxProgress, so progress 150 with max 100 becomes 100, and
            // -5 becomes 0. The upper check runs only when the lower one did not, so with a
            // negative maxProgress a negative progress ends at 0.
            if (progress < 0)
                progress = 0;
            else if (progress > maxProgress)
                progress = maxProgress;

            _partnerId = partnerId;
            _progress = progress;
            _maxProgress = maxProgress;
            _timeRemaining = timeRemaining;
        }

        public int PartnerId
        {
            get { return _partnerId; }
        }

        public int Progress
        {
            get { return _progress; }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
        }

        public TimeSpan TimeRemaining
        {
            get { return _timeRemaining; }
        }
    }
}
