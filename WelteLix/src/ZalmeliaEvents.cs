using System;
using System.Collections.Generic;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Local sleep state has chaged
    /// </summary>
    public class SleepStateEventArgs : EventArgs
    {
        private bool _enableSleep;

        /// <summary>
        /// Enable sleep state
        /// </summary>
        /// <param name="enableSleep">True = enable sleep</param>
        public SleepStateEventArgs(bool enableSleep)
        {
            // The flag is fixed at construction and exposed read-only, so one event carries a
            // single allow or forbid decision for sleep.
            _enableSleep = enableSleep;
        }

        /// <summary>
        /// Should we allow the PC to enter sleep mode?
        /// </summary>
        public bool EnableSleep
        {
            get { return _enableSleep; }
        }
    }

    /// <summary>
    /// Stats report
    /// </summary>
    public class StatsEventArgs : EventArgs
    {
        private int _localPartnerId;
        private TaskCommsMode _localCommsMode;
        private long _localBps;
        private long _localFileTXLength;
        /// <summary>
        /// Position and length are kept as given with no range check, so a progress figure such as
        /// 512 of 2048 bytes (25%) must be computed by the reader, and a zero length has to be
        /// handled there.
        /// </summary>
        private long _localFileTXPos;
        private Dictionary<int, PartnerStats> _peerStats;
        
        /// <summary>
        /// Create stats report
        /// </summary>
        /// <param name="localPartnerId">Local PartnerId</param>
        /// <param name="localCommsMode">Comms mode (Direct or MPtP)</param>
        /// <param name="localBps">Local Bytes per Second</param>
        /// <param name="localFileTXLength">Local file length</param>
        /// <param name="localFileTXPos">Local file TX send pos</param>
        /// <param name="peerStats">Stats for each peer</param>
        public StatsEventArgs(int localPartnerId, TaskCommsMode localCommsMode, long localBps, long localFileTXLength, long localFileTXPos, Dictionary<int, PartnerStats> peerStats)
        {
            _localPartnerId = localPartnerId;
            _localCommsMode = localCommsMode;
            _localBps = localBps;
            _localFileTXLength = localFileTXLength;
            _localFileTXPos = localFileTXPos;

            // A null peer map becomes an empty dictionary, so PeerStats is never null and readers
            // can enumerate it without a check. A non-null map is stored as given, not copied, so
            // later changes by the sender show through here.
            if (peerStats == null)
                _peerStats = new Dictionary<int, PartnerStats>();
            else
                _peerStats = peerStats;
        }

        /// <summary>
        /// Gets the local PartnerId
        /// </summary>
        public int LocalPartnerId
        {
            get { return _localPartnerId; }
        }

        /// <summary>
        /// Gets the current comms mode
        /// </summary>
        public TaskCommsMode LocalCommsMode
        {
            get { return _localCommsMode; }
        }

        /// <summary>
        /// Gets the local Bytes per second
        /// </summary>
        public long LocalBps
        {
            get { return _localBps; }
        }

        /// <summary>
        /// Gets the local file length
        /// </summary>
        public long LocalFileTXLength
        {
            get { return _localFileTXLength; }
        }

        /// <summary>
        /// Gets the local TX file send position
        /// </summary>
        public long LocalFileTXPos
        {
            get { return _localFileTXPos; }
        }

        /// <summary>
        /// Gets the PartnerStats Dictionary, which contains the stats for 
        /// each partner, by PartnerId
        /// </summary>
        public Dictionary<int, PartnerStats> PeerStats
        {
            // Returns the stored dictionary itself; callers can add or remove entries and every
            // other handler of this event will see the change.
            get { return _peerStats; }
        }
    }

    /// <summary>
    /// A Task has completed
    /// </summary>
    public class TaskCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the state the task was in before returning to Idle, not the current state, so
        /// handlers can tell which kind of task just ended.
        /// </summary>
        private ZalmeliaLocalState _appState;
        private bool _cancelled;
        private bool _failed;
        private int _partnerId;

        /// <summary>
        /// Create a TaskCompleteEventArgs
        /// </summary>
        /// <param name="appState">Local state prior to transition to Idle</param>
        /// <param name="cancelled">True = task was cancelled</param>
        /// <param name="failed">True = task failed</param>
        /// <param name="partnerId">PartnerId for completed task</param>
        public TaskCompleteEventArgs(ZalmeliaLocalState appState, bool cancelled, bool failed, int partnerId)
        {
            // Cancelled and failed are stored separately with no check between them, so both may
            // be true at once; handlers should test each flag rather than treat them as exclusive.
            _appState = appState;
            _cancelled = cancelled;
            _failed = failed;
            _partnerId = partnerId;
        }

        /// <summary>
        /// Returns former app state prior to idle transition
        /// </summary>
        public ZalmeliaLocalState AppState
        {
            get {return _appState;}
        }

        /// <summary>
        /// Returns true if task was cancelled
        /// </summary>
        public bool Cancelled
        {
            get {return _cancelled;}
        }

        /// <summary>
        /// Returns true if task failed
        /// </summary>
        public bool Failed
        {
            get {return _failed;}
        }

        /// <summary>
        /// Returns PartnerId
        /// </summary>
        public int PartnerId
        {
            get {return _partnerId;}
        }
    }
}
