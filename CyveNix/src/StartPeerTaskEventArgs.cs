/*
 * Carries a request to start a peer task from the raiser to a handler. The raiser fixes the inputs
 * at construction as read-only values: proxy, serial, partner id, volume label, hint letter,
 * session id, repair flag, backup sequence and instance GUID. The handler then reports back
 * through the mutable Result. TaskStarted reads that result. LocalizedResult turns a result value
 * into a display string from the project's resources.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Resources;

using IComm;

namespace CyveNix {
    public class StartPeerTaskEventArgs : EventArgs {
        private readonly ICommTxRxProxy _proxy;
        private readonly string _serial;
        private readonly string _volumeLabel;
        private readonly char _hintLetter;
        private readonly int _partnerId;
        private readonly ushort _sessionID;
        private StartPeerTaskResult _result;
        private readonly bool _allowRepair;
        private readonly int _backupSequence;
        private readonly Guid _instanceGuid;

        /// <summary>
        /// The misspelled volumeLablel parameter is stored as _volumeLabel.
        /// </summary>
        public StartPeerTaskEventArgs(ICommTxRxProxy proxy, string serial, int partnerId, string volumeLablel, char hintLetter, ushort sessionId, bool allowRepair, int backupSequence, Guid instanceGuid) {
            _proxy = proxy;
            _serial = serial;
            _volumeLabel = volumeLablel;
            _hintLetter = hintLetter;
            _partnerId = partnerId;
            _sessionID = sessionId;
            _allowRepair = allowRepair;
            _backupSequence = backupSequence;
            _instanceGuid = instanceGuid;
            // Starts as Invalid, so if no handler sets Result, TaskStarted reads false.
            _result = StartPeerTaskResult.Invalid;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string LocalizedResult(StartPeerTaskResult result) {
            string ret = string.Empty;

            try {
                ResourceManager resourceManager = CyveNix.Properties.Resources.ResourceManager;

                // The resource key is "Reason_" plus the enum name, formatted with the invariant
                // culture so the key does not vary with locale; for example Success gives
                // "Reason_Success". ResourceManager.GetString returns null when no such key
                // exists.
                ret = resourceManager.GetString(string.Format(CultureInfo.InvariantCulture, "Reason_{0}", result));
            }
            catch {
                // Any exception from the resource lookup yields an empty string rather than
                // propagating to the caller.
                ret = string.Empty;
            }

            return ret;
        }

        public ICommTxRxProxy Proxy {
            get {
                return _proxy;
            }
        }
        public string Serial {
            get {
                return _serial;
            }
        }
        public string VolumeLabel {
            get {
                return _volumeLabel;
            }
        }
        public char HintLetter {
            get {
                return _hintLetter;
            }
        }
        public int PartnerId {
            get {
                return _partnerId;
            }
        }
        public ushort SessionId {
            get {
                return _sessionID;
            }
        }
        public bool TaskStarted {
            get {
                // Both Success and IndexNeedsRefresh count as started; Invalid and every other
                // value read false.
                if ((_result == StartPeerTaskResult.Success) || (_result == StartPeerTaskResult.IndexNeedsRefresh)) {
                    return true;
                }
                return false;
            }
        }
        public StartPeerTaskResult Result {
            get {
                return _result;
            }
            // The only settable member, which is how a handler hands its outcome back to the
            // raiser.
            set {
                _result = value;
            }
        }
        public bool AllowRepair {
            get {
                return _allowRepair;
            }
        }
        public int BackupSequence {
            get {
                return _backupSequence;
            }
        }
        public Guid InstanceGuid {
            get {
                return _instanceGuid;
            }
        }
    }
}
