using System;
using System.Collections.Generic;

namespace WelteLix
{
    /// <summary>
    /// Used with the <see cref="StatusControl.BackupTaskRunStatusChanged" /> event when a notification
    /// of a pause/resume state change by the partner is received.
    /// </summary>
    public class PartnerPauseResumeEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the partner's pause or resume state for the local task and for each peer task.
        /// </summary>
        private int _localPartnerId;
        private bool _localTaskPausedByPartner;
        /// <summary>
        /// Keyed by the remote partner id, with the value true when that task is paused by its
        /// partner. It may be null.
        /// </summary>
        private Dictionary<int, bool> _peerTasksPausedByPartner;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartnerPauseResumeEventArgs" /> class.
        /// </summary>
        /// <param name="localPartnerId">The Task ID of the <see cref="StatusControl.BackupTask" /> which is monitored by this control.</param>
        /// <param name="localTaskPausedByPartner">Specifies whether the partner has requested to pause the <see cref="StatusControl.BackupTask" /> 
        /// monitored by this control. When "true", an indication that the backup task is paused because its partner requested that it be paused is displayed to 
        /// users. Furthermore, the user of the application is notified (via an error balloon within the status window) that the partner has requested the paused
        /// state.</param>
        /// <param name="peerTasksPausedByPartner">Describes the 'paused by partner' state of all backup tasks from the current local BackupPartner to remote peers.</param>
        public PartnerPauseResumeEventArgs(int localPartnerId, bool localTaskPausedByPartner, Dictionary<int, bool> peerTasksPausedByPartner)
        {
            _localPartnerId = localPartnerId;
            _localTaskPausedByPartner = localTaskPausedByPartner;
            // The caller's dictionary is kept as given rather than copied, so later changes made
            // by the caller show through this object.
            _peerTasksPausedByPartner = peerTasksPausedByPartner;
        }


        /// <summary>
        /// The Partner Id for the local partner on the local side of the backup partnership.
        /// </summary>
        public int LocalPartnerId
        {
            get { return _localPartnerId; }
        }


        /// <summary>
        /// Whether a specific peer task from the local backup partner is paused by the peer partner.
        /// </summary>
        /// <param name="partnerId">The PartnerId on the remote side of the partnership of the remote computer for which the state 
        /// of the local backup task is being queired.</param>
        /// <returns>True if the local backup task for the specified remote peer has a status of 'paused by partner'.</returns>
        public bool IsPeerTaskPausedByPartner(int partnerId)
        {
            // A null dictionary or an unknown partner id both read as not paused, so callers never
            // see a KeyNotFoundException.
            bool isPausedByPartner = false;
            if (_peerTasksPausedByPartner != null && _peerTasksPausedByPartner.ContainsKey(partnerId))
            {
               isPausedByPartner = _peerTasksPausedByPartner[partnerId];
            }
            return (isPausedByPartner);
        }


        /// <summary>
        /// Indicates whether the partner has requested to pause the <see cref="StatusControl.BackupTask" /> 
        /// monitored by this control. When "true", an indication that the backup task is paused because its partner
        /// requested that it be paused is displayed to users. Furthermore, the user of the application is notified 
        /// (via an error balloon within the status window) that the partner has requested the paused state.
        /// </summary>
        public bool LocalTaskPausedByPartner
        {
            get { return _localTaskPausedByPartner; }
        }
    }
}
