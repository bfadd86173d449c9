/*
 * Manages peer-to-peer control traffic over a local comms connection. It opens that connection,
 * keeps one ConnectedPeer entry per partner id holding the peer link and its Tx/Rx proxy, and
 * exchanges UserReq and UserRsp messages on control channel 0. An outgoing request runs Connect,
 * then a request method, then ConnectAndSendCtrlMsg, which calls ConnectPeer to create or reuse
 * the link and then SendCtrlMsg to send and wait for the reply. Incoming links arrive through
 * ConnectionRequestCallback, and incoming requests through ICommTxRxProxy_PeerRxDelegate, which
 * hands each one to RemoteConnectionThread to raise the matching event and reply. Started tasks
 * add references on the entry, which ClosePeerConnection, PeriodicCleanup and DisconnectPeer
 * release or tear down, while per-partner locks and the shared _lock serialise setup and
 * dictionary changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace CyveNix
{
    /// <summary>
    /// Connected is only whether _skypeConnection is set, so every method that needs the link
    /// checks it first and throws PeerCommException when it is absent. The blocking paths (Connect,
    /// ConnectPeer, SendCtrlMsg, ConnectAndSendCtrlMsg) refuse to run on a thread that has a
    /// running WinForms message loop.
    /// </summary>
    public class PeerCommManager : IDisposable
    {
        #region Public

        /// <summary>
        /// Each public event has explicit accessors marked Synchronized, which lock on this
        /// instance while a handler is added to or removed from the private backing delegate.
        /// Handlers of the five StartPeer*Request events receive a StartPeerTaskEventArgs and
        /// report back through its TaskStarted and Result.
        /// </summary>
        public event StartPeerTaskEventHandler StartPeerBackupRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { StartPeerBackupEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { StartPeerBackupEvent -= value; }
        }
        public event StartPeerTaskEventHandler StartPeerRestoreRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { StartPeerRestoreEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { StartPeerRestoreEvent -= value; }
        }
        public event StartPeerTaskEventHandler StartIndexSendRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { StartIndexSendEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { StartIndexSendEvent -= value; }
        }
        public event StartPeerTaskEventHandler StartPeerCheckDeletedRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { StartPeerCheckDeletedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { StartPeerCheckDeletedEvent -= value; }
        }
        public event StartPeerTaskEventHandler StartPeerPurgeRequest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { StartPeerPurgeEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { StartPeerPurgeEvent -= value; }
        }
        /// <summary>
        /// Raised with an empty EventArgs when a partner sends an UpdatePartnerList request; see
        /// OnUpdatePartnerList.
        /// </summary>
        public event UpdatePartnerListEventHandler UpdatePartnerList
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { UpdatePartnerListEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { UpdatePartnerListEvent -= value; }
        }

        /// <summary>
        /// Creates empty peer and lock tables only. No connection is made until Connect is called,
        /// so Connected stays false until then.
        /// </summary>
        public PeerCommManager()
        {
            _peers = new Dictionary<Int32, ConnectedPeer>();
            _peerLocks = new Dictionary<Int32, Object>();
            _lock = new Object();
        }

        /// <summary>
        /// Public entry point that builds the real connection from UserSettings and the real
        /// TxRxProxy, by passing null for both injectable parts.
        /// </summary>
        [NCoverIgnore]
        public void Connect()
        {
            Connect(null, null);
        }

        /// <summary>
        /// Opens the local comms connection once. If _skypeConnection is already set, the body is
        /// skipped, so repeated calls keep the existing connection. A non-null connection or
        /// mockProxy replaces the real object, which lets tests drive the class. On any failure the
        /// callbacks are detached and the field is reset to null before throwing, so Connected
        /// stays false and a later Connect starts again from scratch.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        internal void Connect(IComm.ICommConnection connection, IComm.ICommTxRxProxy mockProxy)
        {
            // Stored even when the connection already exists, so a second call with null clears a
            // mock proxy that was set earlier, for every later CreateAndConnectProxy.
            _mockProxy = mockProxy;

            // Application.MessageLoop is true only on a thread running a WinForms message loop.
            // LoadCommsSystem and ConnectSync take a timeout and a retry interval and can block,
            // which would freeze the UI on that thread.
            if (Application.MessageLoop)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal,
                    "Connect must not be called from the same thread as the application message loop");
            }

            if (_skypeConnection == null)
            {
                if (connection == null)
                {
                    // Built from the block size and comms settings held in UserSettings.
                    _skypeConnection = new SkypeComm.SkypeConnection(UserSettings.Settings.TXBlockSize,
                        UserSettings.Settings.Skype);
                }
                else
                {
                    _skypeConnection = connection;
                }

                // Callbacks are attached before loading and connecting, so status changes and
                // incoming connection requests raised during setup are already handled.
                _skypeConnection.StatusCallback += SkypeConnection_StatusCallback;
                _skypeConnection.ConnectionRequestCallback += SkypeConnection_ConnectionRequestCallback;

                // LoadCommsSystem gets the user timeout and the retry interval from application
                // settings. A false return resets the manager to unconnected before the exception.
                if (!_skypeConnection.LoadCommsSystem(Timeout,
                    Properties.Settings.Default.PeerCommManager_RetryIntervalMS))
                {
                    _skypeConnection.StatusCallback -= SkypeConnection_StatusCallback;
                    _skypeConnection.ConnectionRequestCallback -= SkypeConnection_ConnectionRequestCallback;
                    _skypeConnection = null;
                    throw new PeerCommException(PeerCommFailureReason.CommsConnect,
                        "SkypeConnection.LoadCommsSystem Failed");
                }

                IComm.ILocalConnection.LocalConnectionStatus status = _skypeConnection.ConnectSync(
                    Timeout, Properties.Settings.Default.PeerCommManager_RetryIntervalMS, true, false, false);

                // Connected, AlreadyConnected and AllowTimeout all count as success and leave the
                // connection in place; every other status is treated as a failure.
                switch (status)
                {
                    case IComm.ILocalConnection.LocalConnectionStatus.Connected:
                        {
                            break;
                        }
                    case IComm.ILocalConnection.LocalConnectionStatus.AlreadyConnected:
                        {
                            break;
                        }
                    case IComm.ILocalConnection.LocalConnectionStatus.AllowTimeout:
                        {
                            break;
                        }
                    // Undoes the callback attachment in the same way as the LoadCommsSystem
                    // failure path, and puts the status in the message for diagnosis.
                    default:
                        {
                            _skypeConnection.StatusCallback -= SkypeConnection_StatusCallback;
                            _skypeConnection.ConnectionRequestCallback -= SkypeConnection_ConnectionRequestCallback;
                            _skypeConnection = null;
                            throw new PeerCommException(PeerCommFailureReason.CommsConnect,
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "SkypeConnection.ConnectSync Failed (LocalConnectionStatus: {0})", status));
                        }
                }
            }
        }

        /// <summary>
        /// Tears down every peer link before the connection itself, because DisconnectPeer calls
        /// RemovePeerConnection on _skypeConnection and needs that field still set. The entries are
        /// cleared afterwards, but _peerLocks keeps its lock objects, so a partner keeps the same
        /// lock across reconnects. When not connected, this does nothing.
        /// </summary>
        public void Disconnect()
        {
            if (_skypeConnection != null)
            {
                // DisconnectPeer only reads and updates each entry and never removes one, so the
                // dictionary does not change while Values is being iterated.
                foreach (ConnectedPeer peer in _peers.Values)
                {
                    DisconnectPeer(peer);
                }

                _peers.Clear();

                // After DisconnectSync the handlers are detached and the field is nulled, which is
                // what makes Connected false.
                _skypeConnection.DisconnectSync();
                _skypeConnection.StatusCallback -= SkypeConnection_StatusCallback;
                _skypeConnection.ConnectionRequestCallback -= SkypeConnection_ConnectionRequestCallback;
                _skypeConnection = null;
            }
        }

        /// <summary>
        /// Maps a logical channel id to a concrete channel number for one partner. The side whose
        /// handle sorts higher uses ChannelList1, and the other side uses ChannelList2. Swapping
        /// the two handles swaps the list chosen, and the lists mirror each other: index 1 gives
        /// 100 on the higher side and 200 on the lower, and index 6 gives 200 and 100. Index 0 is
        /// control channel 0 on both sides. Equal handles fall to ChannelList2.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public Int32 GetChannel(PeerCommChannelId channelId, Int32 partnerId)
        {
            if (!Connected)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal, "PeerCommManager is not connected");
            }

            String localHandle = null;
            String remoteHandle = null;

            // Any failure reading either handle, such as an unknown partner id, is wrapped in
            // PeerCommException together with the handle values read so far; a handle not yet
            // reached is null.
            try
            {
                localHandle = UserSettings.Settings.Skype.CurrentUser.Handle;
                remoteHandle = UserSettings.Settings.BackupPartnerManager.GetPartner(
                    partnerId).Handle;
            }
            catch (Exception ex)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "GetChannel failed to get handle(s): Local Handle={0}, Peer Handle={1}", localHandle, remoteHandle), ex);
            }

            // String.Compare(String, String) uses culture-sensitive ordering. Both ends must order
            // the two handles the same way for their list choices to come out opposite.
            if (String.Compare(localHandle, remoteHandle) > 0)
            {
                // The enum value is used directly as an array index, so any value above 10 throws
                // IndexOutOfRangeException.
                return ChannelList1[(Int32)channelId];
            }
            else
            {
                return ChannelList2[(Int32)channelId];
            }
        }

        /// <summary>
        /// Releases the callers' use of a partner link. While references remain, all of them are
        /// dropped at once by Dereference(true), which also stamps LastDereference and leaves the
        /// link open for PeriodicCleanup to close after PeerTeardownSeconds. With no references,
        /// the link is torn down at once. Unknown partner ids are ignored.
        /// </summary>
        public void ClosePeerConnection(Int32 partnerId)
        {
            if (_peers.ContainsKey(partnerId))
            {
                if (_peers[partnerId].ReferenceCount > 0)
                {
                    _peers[partnerId].Dereference(true);
                }
                else
                {
                    DisconnectPeer(_peers[partnerId]);
                }
            }
        }

        /// <summary>
        /// Unlike ClosePeerConnection, this ignores references. The proxy is aborted first, then
        /// DisconnectPeer closes and detaches both the proxy and the peer and resets the reference
        /// count to zero.
        /// </summary>
        public void AbortPeerConnection(Int32 partnerId)
        {
            if (_peers.ContainsKey(partnerId))
            {
                if (_peers[partnerId].Proxy != null)
                {
                    _peers[partnerId].Proxy.Abort(0, false);
                }
                DisconnectPeer(_peers[partnerId]);
            }
        }

        /// <summary>
        /// Touches only the peer link and leaves the proxy and references alone; what counts as
        /// connecting is decided by the peer object.
        /// </summary>
        public void AbortPeerIfConnecting(Int32 partnerId)
        {
            if (_peers.ContainsKey(partnerId))
            {
                if (_peers[partnerId].Peer != null)
                {
                    _peers[partnerId].Peer.AbortIfConnecting();
                }
            }
        }

        /// <summary>
        /// Each call closes idle links whose reference count is zero or below and whose last
        /// dereference is at least PeerTeardownSeconds old. For example, with PeerTeardownSeconds
        /// at 60 and a last dereference at time T, the first call at or after T+60 s disconnects
        /// the link. Entries with no peer and no proxy are skipped. Any exception is logged at
        /// Minor severity instead of being thrown, so one bad pass does not stop later ones.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void PeriodicCleanup()
        {
            try
            {
                if (Connected)
                {
                    foreach (ConnectedPeer peer in _peers.Values)
                    {
                        if (peer.HasPeerOrProxy && (peer.ReferenceCount <= 0))
                        {
                            // LastDereference is restamped by ResetLastDereference and by each
                            // Dereference that lowered the count, so reusing a link restarts this
                            // idle clock.
                            if (DateTime.Now >= (peer.LastDereference.AddSeconds(
                                UserSettings.Settings.PeerTeardownSeconds)))
                            {
                                DisconnectPeer(peer);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "PeriodicCleanup Failed", ex);
            }
        }

        /// <summary>
        /// Returns true when the manager is connected and the connection reports CommsAvailable. A
        /// null handle throws ArgumentNullException before anything else. Any exception from the
        /// connection is logged and reported as false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public Boolean IsHandleConnectable(String handle)
        {
            Boolean result = false;

            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            try
            {
                if (Connected && _skypeConnection.CommsAvailable)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "IsHandleConnectable failed", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns the proxy currently held for a partner. It returns null when the partner has no
        /// entry or its link was torn down, since DisconnectPeer sets Proxy to null. No reference
        /// is added, so PeriodicCleanup or DisconnectPeer can close the proxy while the caller
        /// holds it.
        /// </summary>
        public IComm.ICommTxRxProxy GetActiveProxy(Int32 partnerId)
        {
            IComm.ICommTxRxProxy proxy = null;

            if (_peers.ContainsKey(partnerId))
            {
                proxy = _peers[partnerId].Proxy;
            }

            return proxy;
        }

        /// <summary>
        /// The request methods below share one pattern. Each builds a UserReq with a fresh message
        /// id and no payload, with Param1 holding the request type and Param2 the local version
        /// from EncodeZalmeliaVersion. ConnectAndSendCtrlMsg sends it, connecting on demand, and
        /// blocks until the UserRsp arrives or a step fails. A non-Success result becomes a
        /// PeerCommException. Here the reply buffer is then decoded as the list of drive entries
        /// built by the GetSquatterList case of RemoteConnectionThread.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1002:DoNotExposeGenericLists")]
        public List<PeerCommDriveMessage> GetSquatterIndexLocations(Int32 partnerId)
        {
            List<PeerCommDriveMessage> result = null;
            IComm.ICommTxRxProxy proxy = null;
            // A length of 0 means the request carries no payload.
            IComm.PeerMsg ctrlMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserReq, NextMsgID(), 0);
            ctrlMsg.Param1 = (UInt32)UserReqType.GetSquatterList;
            ctrlMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
            // ConnectPeer restarted the idle clock, but a plain request adds no reference, so the
            // link becomes eligible for PeriodicCleanup PeerTeardownSeconds later.
            IComm.PeerMsg responseMsg = ConnectAndSendCtrlMsg(partnerId, ctrlMsg, out proxy);

            if (responseMsg.Result != IComm.PeerMsg.MsgResult.Success)
            {
                throw new PeerCommException(PeerCommFailureReason.ControlResponseFailed,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Failed to get squatter list (MsgResult: {0})", responseMsg.Result));
            }

            result = PeerCommDriveMessage.FromMessageListByteArray(responseMsg.Buffer);

            return result;
        }

        /// <summary>
        /// Same request pattern. The reply buffer holds a PeerCommStatusMessage produced by
        /// RemoteGetUserStatus on the responding side. A Failure reply, which the responder sends
        /// when that computation threw, surfaces here as PeerCommException.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public PeerCommStatusMessage GetUserStatus(Int32 partnerId)
        {
            PeerCommStatusMessage result = null;
            IComm.ICommTxRxProxy proxy = null;
            IComm.PeerMsg ctrlMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserReq, NextMsgID(), 0);
            ctrlMsg.Param1 = (UInt32)UserReqType.GetUserStatus;
            ctrlMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
            IComm.PeerMsg responseMsg = ConnectAndSendCtrlMsg(partnerId, ctrlMsg, out proxy);

            if (responseMsg.Result != IComm.PeerMsg.MsgResult.Success)
            {
                throw new PeerCommException(PeerCommFailureReason.ControlResponseFailed,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Failed to get user status (MsgResult: {0})", responseMsg.Result));
            }

            result = PeerCommStatusMessage.FromByteArray(responseMsg.Buffer);

            return result;
        }

        /// <summary>
        /// Succeeds only if a full round trip completes with Success; the reply has no payload.
        /// Because ConnectAndSendCtrlMsg connects on demand, a ping also sets up the peer link and
        /// proxy when none exist.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void Ping(Int32 partnerId)
        {
            IComm.ICommTxRxProxy proxy = null;
            IComm.PeerMsg ctrlMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserReq, NextMsgID(), 0);
            ctrlMsg.Param1 = (UInt32)UserReqType.Ping;
            ctrlMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
            IComm.PeerMsg responseMsg = ConnectAndSendCtrlMsg(partnerId, ctrlMsg, out proxy);

            if (responseMsg.Result != IComm.PeerMsg.MsgResult.Success)
            {
                throw new PeerCommException(PeerCommFailureReason.ControlResponseFailed,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Response failed (MsgResult: {0})", responseMsg.Result));
            }
        }

        /// <summary>
        /// Every exception is caught and discarded, including connection failures, timeouts and a
        /// Failure reply, so callers get no indication of the outcome. On the responding side the
        /// request raises UpdatePartnerList and is answered with Success.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void RequestPartnerListUpdate(Int32 partnerId)
        {
            try
            {
                IComm.ICommTxRxProxy proxy = null;
                IComm.PeerMsg ctrlMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserReq, NextMsgID(), 0);
                ctrlMsg.Param1 = (UInt32)UserReqType.UpdatePartnerList;
                ctrlMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
                IComm.PeerMsg responseMsg = ConnectAndSendCtrlMsg(partnerId, ctrlMsg, out proxy);

                if (responseMsg.Result != IComm.PeerMsg.MsgResult.Success)
                {
                    throw new PeerCommException(PeerCommFailureReason.ControlResponseFailed,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Response failed (MsgResult: {0})", responseMsg.Result));
                }
            }
            catch
            {
                // ignore!
            }
        }

        /// <summary>
        /// The five Start* methods are thin wrappers over StartSerialDrivenTask. They differ only
        /// in the request type and in which drive fields they supply; where a method has no volume
        /// label, drive letter, repair flag or sequence, it passes null, '\0', false or -1.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", MessageId = "7#")]
        public IComm.ICommTxRxProxy StartPeerPurge(Int32 partnerId, String serial,
            String volumeLabel, Char driveLetter, UInt16 sessionId, 
            Boolean allowRepair, Guid instanceGuid, out StartPeerTaskResult result)
        {
            return StartSerialDrivenTask(UserReqType.StartPeerPurgeTask,
                partnerId, serial, volumeLabel, driveLetter, sessionId, 
                allowRepair, -1, instanceGuid, out result);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", MessageId = "7#")]
        public IComm.ICommTxRxProxy StartPeerCheckDeleted(Int32 partnerId, String serial, 
            String volumeLabel, Char driveLetter, UInt16 sessionId, 
            Boolean allowRepair, Guid instanceGuid, out StartPeerTaskResult result)
        {
            return StartSerialDrivenTask(UserReqType.StartPeerCheckDeletedTask, 
                partnerId, serial, volumeLabel, driveLetter, sessionId, 
                allowRepair, -1, instanceGuid, out result);
        }

        /// <summary>
        /// Only the backup request carries a real backupSequence; every other wrapper sends -1.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", MessageId = "8#")]
        public IComm.ICommTxRxProxy StartPeerBackup(Int32 partnerId, String serial, 
            String volumeLabel, Char driveLetter, UInt16 sessionId, 
            Boolean allowRepair, Int32 backupSequence, Guid instanceGuid, 
            out StartPeerTaskResult result)
        {
            return StartSerialDrivenTask(UserReqType.StartPeerBkupTask, partnerId, 
                serial, volumeLabel, driveLetter, sessionId, allowRepair, 
                backupSequence, instanceGuid, out result);
        }

        /// <summary>
        /// Restore and index send identify the drive by serial alone, with no label, letter or
        /// repair flag.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", MessageId = "4#")]
        public IComm.ICommTxRxProxy StartPeerRestore(Int32 partnerId, String serial, 
            UInt16 sessionId, Guid instanceGuid, out StartPeerTaskResult result)
        {
            return StartSerialDrivenTask(UserReqType.StartPeerRestoreTask, partnerId, 
                serial, null, '\0', sessionId, false, -1, instanceGuid,
                out result);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", MessageId = "4#")]
        public IComm.ICommTxRxProxy StartIndexSend(Int32 partnerId, String serial, 
            UInt16 sessionId, Guid instanceGuid, out StartPeerTaskResult result)
        {
            return StartSerialDrivenTask(UserReqType.StartIndexSend, partnerId, 
                serial, null, '\0', sessionId, false, -1,
                instanceGuid, out result);
        }

        /// <summary>
        /// Reflects only that Connect succeeded and Disconnect has not run since; it does not probe
        /// the link.
        /// </summary>
        public Boolean Connected
        {
            get
            {
                return (_skypeConnection != null);
            }
        }

        #endregion

        #region Private

        #region Properties

        /// <summary>
        /// CommsTimeoutMin and CommsTimeoutMax are read from application settings on each access
        /// and are not cached.
        /// </summary>
        public static Int32 CommsTimeoutMin
        {
            get
            {
                return Properties.Settings.Default.CommsTimeoutMin;
            }
        }

        public static Int32 CommsTimeoutMax
        {
            get
            {
                return Properties.Settings.Default.CommsTimeoutMax;
            }
        }

        /// <summary>
        /// Per-user timeout in milliseconds. It is passed to every load, connect, channel, send and
        /// wait call in this class.
        /// </summary>
        private static Int32 Timeout
        {
            get
            {
                return UserSettings.Settings.CommsTimeoutMS;
            }
        }

        /// <summary>
        /// Scales the user setting by 1000 before it is handed to the proxy's Initialise; a setting
        /// of 5 gives 5000.
        /// </summary>
        private static Int64 PingPongWaitTimer
        {
            get
            {
                return UserSettings.Settings.PingPongWaitTimer * 1000;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Channel 0 carries all UserReq and UserRsp control traffic. It is opened by the proxy's
        /// Initialise, not by CreateChannelSync.
        /// </summary>
        private const Int32 ChannelControl = 0;
        /// <summary>
        /// Upper bound for every timed Monitor.TryEnter in this class. 360000 ms is six minutes,
        /// after which a TimeoutException is thrown instead of blocking for ever. The per-partner
        /// locks use an untimed TryEnter instead and fail at once when busy.
        /// </summary>
        private const Int32 LockTimeoutMS = 360000;
        /// <summary>
        /// Both lists hold the same eleven channel numbers, with ChannelList2 swapping the
        /// 100-series and 200-series halves. GetChannel indexes them by PeerCommChannelId.
        /// CreateAndConnectProxy opens every non-zero entry of ChannelList1, which therefore covers
        /// the channels of either list.
        /// </summary>
        private static Int32[] ChannelList1 = new Int32[]
        {
            0,
            100,
            101,
            102,
            103,
            104,
            200,
            201,
            202,
            203,
            204
        };
        private static Int32[] ChannelList2 = new Int32[]
        {
            0,
            200,
            201,
            202,
            203,
            204,
            100,
            101,
            102,
            103,
            104
        };
        /// <summary>
        /// Null whenever the manager is not connected; Connected and every guard test this field.
        /// </summary>
        private IComm.ICommConnection _skypeConnection;
        /// <summary>
        /// When non-null, CreateAndConnectProxy installs this one object as the proxy for every
        /// partner, instead of a new TxRxProxy.
        /// </summary>
        private IComm.ICommTxRxProxy _mockProxy;
        /// <summary>
        /// One entry per partner id. Entries are added by ConnectPeer and ConnectionRequestCallback
        /// under _lock and are removed only by the Clear in Disconnect.
        /// </summary>
        private Dictionary<Int32, ConnectedPeer> _peers;
        /// <summary>
        /// One lock object per partner id, created on first use by GetPeerLockObject and never
        /// removed. It is held while that partner's link is built, torn down or adopted.
        /// </summary>
        private Dictionary<Int32, Object> _peerLocks;
        /// <summary>
        /// Last message id handed out; see NextMsgID.
        /// </summary>
        private UInt16 _msgID;
        /// <summary>
        /// Shared lock for dictionary additions, peer assignment, proxy creation and message ids.
        /// Every acquisition uses the LockTimeoutMS limit.
        /// </summary>
        private Object _lock;

        #endregion

        #region Classes

        /// <summary>
        /// Immutable pair passed to RemoteConnectionThread as its start object: the received
        /// request, and the peer entry whose proxy the reply is sent on.
        /// </summary>
        private class RemoteConnectionThreadArg
        {
            public RemoteConnectionThreadArg(IComm.PeerMsg msg, ConnectedPeer peer)
            {
                _msg = msg;
                _peer = peer;
            }

            public IComm.PeerMsg Msg
            {
                get { return _msg; }
            }
            public ConnectedPeer Peer
            {
                get { return _peer; }
            }

            IComm.PeerMsg _msg;
            ConnectedPeer _peer;
        }

        /// <summary>
        /// Per-partner state: the peer link, the Tx/Rx proxy built on it, a count of references
        /// taken by started tasks, and the time the count last fell. Peer and Proxy are plain
        /// properties that the manager sets under its own locks. The count and the timestamp are
        /// guarded by this object's _lock with the LockTimeoutMS limit. An entry with no Peer and
        /// no Proxy stands for a partner that is known but not linked.
        /// </summary>
        private class ConnectedPeer
        {
            public ConnectedPeer(IComm.ICommPeer peer, IComm.ICommTxRxProxy proxy, Int32 partnerId)
            {
                _peer = peer;
                _proxy = proxy;
                // Starts the idle clock at creation, so a new entry that never gains a reference
                // can be reaped by PeriodicCleanup PeerTeardownSeconds later.
                _lastDereference = DateTime.Now;
                _lock = new Object();
                _partnerId = partnerId;
            }

            /// <summary>
            /// Empty entry; ConnectPeer or ConnectionRequestCallback fills in Peer and Proxy
            /// afterwards.
            /// </summary>
            public ConnectedPeer(Int32 partnerId)
                : this(null, null, partnerId)
            {
            }

            /// <summary>
            /// Restarts the idle clock without touching the count. It is called when an existing
            /// entry is reused, so a link that was close to being reaped gets a fresh
            /// PeerTeardownSeconds.
            /// </summary>
            public void ResetLastDereference()
            {
                if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                {
                    throw new TimeoutException();
                }
                try
                {
                    _lastDereference = DateTime.Now;
                }
                finally
                {
                    Monitor.Exit(_lock);
                }
            }

            /// <summary>
            /// Counts one more user of the proxy. StartSerialDrivenTask and RemoteConnectionThread
            /// call it after a task has started. The new count is logged with the handle for
            /// tracing.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
            public void AddReference()
            {
                if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                {
                    throw new TimeoutException();
                }
                try
                {
                    _referenceCount++;

                    ElvaTor.DiagHelper.LogMessage(
                        ElvaTor.DiagSeverity.Debug,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ConnectedPeer: Adding reference for {0}, {1}", 
                        Handle, _referenceCount));
                }
                finally
                {
                    Monitor.Exit(_lock);
                }
            }

            /// <summary>
            /// Lowers the count by one, or to zero when all is true, and stamps LastDereference. At
            /// zero it does nothing, so the count is not driven below zero and extra calls do not
            /// restart the idle clock. For example, from 3, Dereference(false) leaves 2 and
            /// Dereference(true) leaves 0.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
            public void Dereference(Boolean all)
            {
                if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                {
                    throw new TimeoutException();
                }
                try
                {
                    if (_referenceCount > 0)
                    {
                        if (all)
                        {
                            _referenceCount = 0;
                        }
                        else
                        {
                            _referenceCount--;
                        }

                        _lastDereference = DateTime.Now;

                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ConnectedPeer: Removing reference for {0}, {1}", 
                            Handle, _referenceCount));
                    }
                }
                finally
                {
                    Monitor.Exit(_lock);
                }
            }

            /// <summary>
            /// True while any part of the link is still held, which lets PeriodicCleanup skip
            /// entries that are already torn down.
            /// </summary>
            public Boolean HasPeerOrProxy
            {
                get
                {
                    return (Peer != null) || (Proxy != null);
                }
            }
            public IComm.ICommPeer Peer
            {
                get { return _peer; }
                set { _peer = value; }
            }
            public IComm.ICommTxRxProxy Proxy
            {
                get { return _proxy; }
                set { _proxy = value; }
            }
            /// <summary>
            /// Set while DisconnectPeer runs on this entry, so a second call for the same entry
            /// returns at once.
            /// </summary>
            public Boolean DisconnectInProgress
            {
                get { return _disconnectInProgress; }
                set { _disconnectInProgress = value; }
            }
            /// <summary>
            /// Reads the count under the entry lock, with the same LockTimeoutMS limit that the
            /// writers use.
            /// </summary>
            public Int32 ReferenceCount
            {
                get
                {
                    if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                    {
                        throw new TimeoutException();
                    }
                    Int32 result = _referenceCount;
                    Monitor.Exit(_lock);
                    return result;
                }
            }
            public DateTime LastDereference
            {
                get { return _lastDereference; }
            }
            public Int32 PartnerId
            {
                get { return _partnerId; }
            }

            /// <summary>
            /// Used only in log messages; it reports "Not Connected" when there is no peer link.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
            String Handle
            {
                get
                {
                    String result = "Not Connected";
                    if (Peer != null)
                    {
                        result = Peer.PeerHandle;
                    }
                    return result;
                }
            }

            private IComm.ICommPeer _peer;
            private IComm.ICommTxRxProxy _proxy;
            private Boolean _disconnectInProgress;
            private Int32 _referenceCount;
            private DateTime _lastDereference;
            private Object _lock;
            private Int32 _partnerId;
        }

        #endregion

        #region Types
        /// <summary>
        /// The numeric values travel as Param1 of a UserReq and are echoed in the UserRsp, and the
        /// receiver casts Param1 back to this enum. Changing a value therefore breaks compatibility
        /// between instances. Unknown values reach the default branch of RemoteConnectionThread.
        /// </summary>
        internal enum UserReqType:
            uint
        {
            StartPeerBkupTask = 0,
            StartPeerRestoreTask = 1,
            StartIndexSend = 2,
            GetSquatterList = 3,
            Ping = 4,
            GetUserStatus = 5,
            UpdatePartnerList = 6,
            StartPeerCheckDeletedTask = 7,
            StartPeerPurgeTask = 8
        };

        #endregion

        #region Events/Delegates

        /// <summary>
        /// Backing delegates for the public events; the On* methods raise them directly after a
        /// null check.
        /// </summary>
        private StartPeerTaskEventHandler StartPeerBackupEvent;
        private StartPeerTaskEventHandler StartPeerRestoreEvent;
        private StartPeerTaskEventHandler StartIndexSendEvent;
        private StartPeerTaskEventHandler StartPeerCheckDeletedEvent;
        private StartPeerTaskEventHandler StartPeerPurgeEvent;
        private UpdatePartnerListEventHandler UpdatePartnerListEvent;

        #endregion

        #region Functions

        /// <summary>
        /// Closes a partner's proxy and peer link and resets the entry, but leaves the entry itself
        /// in _peers. The per-partner lock is taken with an untimed TryEnter, so if another thread
        /// holds it the call returns without doing anything. The same thread entering again, as
        /// from ConnectPeer or ConnectionRequestCallback, succeeds because Monitor locks are
        /// reentrant. Handlers are detached before closing, so this manager's handlers are no
        /// longer attached to the closed objects.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void DisconnectPeer(ConnectedPeer peer)
        {
            if (peer == null)
            {
                return;
            }

            // A disconnect already running for this entry, such as one queued from the offline
            // status callback, makes this call return without doing anything.
            if (peer.DisconnectInProgress)
            {
                return;
            }

            if (Monitor.TryEnter(GetPeerLockObject(peer.PartnerId)))
            {
                try
                {
                    peer.DisconnectInProgress = true;
                    if (peer != null)
                    {
                        if (peer.Proxy != null)
                        {
                            peer.Proxy.PeerRxDelegate -= ICommTxRxProxy_PeerRxDelegate;
                            peer.Proxy.Close();
                        }

                        if (peer.Peer != null)
                        {
                            ElvaTor.DiagHelper.LogMessage(
                                ElvaTor.DiagSeverity.Debug,
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "DisconnectPeer: Removing peer connection for {0}", peer.Peer.PeerHandle));

                            peer.Peer.PeerConnectionStatusDelegate -= ICommPeer_PeerConnectionStatusDelegate;
                            // Requires _skypeConnection to be set, which is why Disconnect tears
                            // the peers down before it drops the connection.
                            _skypeConnection.RemovePeerConnection(peer.Peer);
                        }
                        // Clearing both links makes HasPeerOrProxy false and GetActiveProxy return
                        // null. Dereference(true) then zeroes the count and stamps the idle time.
                        peer.Peer = null;
                        peer.Proxy = null;
                        peer.Dereference(true);
                    }
                }
                finally
                {
                    Monitor.Exit(GetPeerLockObject(peer.PartnerId));
                    peer.DisconnectInProgress = false;
                }
            }
        }

        /// <summary>
        /// Builds the Tx/Rx proxy for an entry whose Peer is already connected. Proxy must be null
        /// beforehand; otherwise the existing proxy is closed and InvalidOperationException is
        /// thrown. Initialise opens channel 0, then each other channel of ChannelList1 is created
        /// synchronously, and any channel that does not reach Connected ends the build with
        /// PeerCommException. The receive and status handlers are attached last, so only a fully
        /// built proxy delivers requests to ICommTxRxProxy_PeerRxDelegate.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void CreateAndConnectProxy(Int32 partnerId)
        {
            // Reads Peer before _lock is taken, so both the entry and its Peer must already exist
            // when this is called.
            ElvaTor.DiagHelper.LogMessage(
                ElvaTor.DiagSeverity.Debug,
                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "CreateAndConnectProxy: Creating ICommTxRxProxy for {0}", 
                _peers[partnerId].Peer.PeerHandle));

            // _lock is held for the whole build, including the channel creation waits. Message ids
            // and dictionary additions on other threads wait behind it, for up to LockTimeoutMS.
            if (!Monitor.TryEnter(_lock, LockTimeoutMS))
            {
                throw new TimeoutException();
            }
            try
            {
                if (_peers[partnerId].Proxy != null)
                {
                    _peers[partnerId].Proxy.Close();
                    ElvaTor.DiagHelper.LogMessage(
                        ElvaTor.DiagSeverity.Minor,
                        "Expected null Proxy in CreateAndConnectProxy");
                    throw new InvalidOperationException("Expected null Proxy in CreateAndConnectProxy");
                }

                // With a mock set, every partner gets that same proxy object.
                if (_mockProxy == null)
                {
                    _peers[partnerId].Proxy = new IComm.TxRxProxy();
                }
                else
                {
                    _peers[partnerId].Proxy = _mockProxy;
                }

                if (!_peers[partnerId].Proxy.Initialise(_peers[partnerId].Peer, null, Timeout, PingPongWaitTimer,
                    UserSettings.Settings.ChunksBeforeChunkResponse))
                {
                    throw new PeerCommException(PeerCommFailureReason.ProxyInitialize,
                        "CreateAndConnectProxy: ICommTxRxProxy.Initialize failed");
                }

                //0 is connected in Initialize
                foreach (Int32 channel in ChannelList1)
                {
                    // Skips 0 because Initialise has already opened it; for ChannelList1 this
                    // creates 100 to 104 and then 200 to 204, in that order.
                    if (channel != 0)
                    {
                        if (_peers[partnerId].Proxy.CreateChannelSync(Timeout, channel) !=
                            IComm.ICommChannel.ChannelConnectState.Connected)
                        {
                            throw new PeerCommException(PeerCommFailureReason.ProxyCreateChannel,
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "CreateAndConnectProxy: Failed to create channel {0}", channel.ToString(
                                System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }
                }
                _peers[partnerId].Proxy.PeerRxDelegate += ICommTxRxProxy_PeerRxDelegate;
                _peers[partnerId].Peer.PeerConnectionStatusDelegate += ICommPeer_PeerConnectionStatusDelegate;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        void ICommPeer_PeerConnectionStatusDelegate(IComm.ICommPeer peer,
            IComm.ICommPeer.PeerConnectionStatus status)
        {
            // Only Offline leads to any action; every other status is just logged. Any exception,
            // including one from the partner lookup, is logged and not rethrown, so the status
            // callback always returns.
            try
            {
                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ICommPeer_PeerConnectionStatusDelegate: {0}, {1}",
                        peer.PeerHandle, status));

                if (status == IComm.ICommPeer.PeerConnectionStatus.Offline)
                {
                    //We've gone offline so disconnect this peer on a seperate thread
                    //(because the onus here is to return quickly and not wait
                    //for a disconnect that might block)
                    BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                        LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, peer.PeerHandle);
                    // The partner is found by the peer's handle through the partner manager, not
                    // by object identity. With no entry for that partner there is nothing to tear
                    // down, so no work item is queued.
                    if (_peers.ContainsKey(partner.Id))
                    {
                        //queue up the work item!
                        ThreadPool.QueueUserWorkItem(
                            new WaitCallback(DisconnectPeerThread), _peers[partner.Id]);
                    }
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(
                    ElvaTor.DiagSeverity.Minor, "ICommPeer_PeerConnectionStatusDelegate failed", ex);
            }
        }

        /// <summary>
        /// Asks a partner to start a task for one drive and returns the proxy the task should use,
        /// or null. The drive details are serialised with PeerCommDriveMessage.ToByteArray into the
        /// UserReq payload and sent through ConnectAndSendCtrlMsg. result starts as NoResponse and
        /// is overwritten from any non-empty reply buffer, even when the reply's Result is not
        /// Success, so a refusal still carries the partner's reason. Exceptions from connecting or
        /// sending reach the caller after the finally block has cleared the proxy.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private IComm.ICommTxRxProxy StartSerialDrivenTask(UserReqType type, 
            Int32 partnerId, String serial, String volumeLabel, 
            Char driveLetter, UInt16 sessionID, Boolean allowRepair,
            Int32 backupSequence, Guid instanceGuid, 
            out StartPeerTaskResult result)
        {
            IComm.ICommTxRxProxy proxy = null;
            Boolean proxySuccess = false;
            result = StartPeerTaskResult.NoResponse;

            // serial must be non-null and exactly 8 characters long; anything else throws before
            // any connection work.
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }
            if (serial.Length != 8)
            {
                throw new ArgumentException("serial parameter must be" +
                    8.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    " characters long", "serial");
            }
            
            try
            {
                PeerCommDriveMessage driveMessage = new PeerCommDriveMessage(
                    serial, volumeLabel, driveLetter, sessionID, allowRepair, 
                    backupSequence, instanceGuid);
                Byte[] paramSerial = PeerCommDriveMessage.ToByteArray(driveMessage);
                IComm.PeerMsg ctrlMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserReq, 
                    NextMsgID(), paramSerial.Length);
                ctrlMsg.Param1 = (UInt32)type;
                ctrlMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
                // The message was created with paramSerial.Length as its length argument, which
                // matches this copy.
                Array.Copy(paramSerial, ctrlMsg.Buffer, paramSerial.Length);

                IComm.PeerMsg responseMsg = ConnectAndSendCtrlMsg(partnerId, ctrlMsg, out proxy);
                if (responseMsg.Result == IComm.PeerMsg.MsgResult.Success)
                {
                    proxySuccess = true;
                }
                // A missing or empty reply buffer leaves result at NoResponse.
                if ((responseMsg.Buffer != null) && (responseMsg.Buffer.Length > 0))
                {
                    PeerCommTaskResponse response = PeerCommTaskResponse.FromByteArray(responseMsg.Buffer);
                    result = response.Result;
                }
            }
            finally
            {
                // A proxy is handed back only on a Success reply, and then one reference is added,
                // which ClosePeerConnection or DisconnectPeer later releases. On any other outcome
                // no reference is taken and the caller gets null.
                if (!proxySuccess)
                {
                    proxy = null; //don't return this to the caller!
                }
                else
                {
                    _peers[partnerId].AddReference(); //Add reference for this Tx/Rx proxy
                }
            }
            return proxy;
         }

        /// <summary>
        /// Makes sure a partner has a connected peer link and a proxy, reusing what exists while it
        /// is still connected. The partner's lock is taken with an untimed TryEnter, so a
        /// concurrent connect, disconnect or incoming link for the same partner makes this throw
        /// "Peer lock is busy" instead of waiting. With no Peer, both are created. A Peer that is
        /// not Connected is torn down and both are recreated. A Connected Peer with a proxy keeps
        /// both and has its control channel reset. A Connected Peer without a proxy gets only a new
        /// proxy.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void ConnectPeer(Int32 partnerId)
        {
            if (Application.MessageLoop)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal,
                    "ConnectAndSendCtrlMsg must not be called from the same thread as the application message loop");
            }
            if (!Connected)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal, "PeerCommManager is not connected");
            }

            if (Monitor.TryEnter(GetPeerLockObject(partnerId)))
            {
                try
                {
                    // The handle is looked up first, so an unknown partner id fails before any
                    // entry is created.
                    String partnerHandle = UserSettings.Settings.BackupPartnerManager.GetPartner(
                        partnerId).Handle;
                    Boolean createPeer = false;
                    Boolean connectProxy = false;

                    if (!_peers.ContainsKey(partnerId))
                    {
                        if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                        {
                            throw new TimeoutException();
                        }
                        try
                        {
                            _peers.Add(partnerId, new ConnectedPeer(partnerId));
                        }
                        finally
                        {
                            Monitor.Exit(_lock);
                        }
                    }
                    else
                    {
                        // Reuse restarts the idle clock, so PeriodicCleanup does not count the
                        // time before this call against the link.
                        _peers[partnerId].ResetLastDereference();
                    }

                    if (_peers[partnerId].Peer == null)
                    {
                        createPeer = true;
                        connectProxy = true;
                    }
                    else
                    {
                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ConnectAndSendCtrlMsg: Peer connection exists, ConnectionStatus={0}",
                            _peers[partnerId].Peer.ConnectionStatus));

                        if (_peers[partnerId].Peer.ConnectionStatus != IComm.ICommPeer.PeerConnectionStatus.Connected)
                        {
                            // DisconnectPeer succeeds here despite its untimed TryEnter, because
                            // this thread already holds the partner lock. It leaves Peer and Proxy
                            // null, so both are rebuilt below.
                            DisconnectPeer(_peers[partnerId]);
                            createPeer = true;
                            connectProxy = true;
                        }
                        else
                        {
                            if (_peers[partnerId].Proxy != null)
                            {
                                //Since we're re-using the IComm.ICommPeer connection, we know that a message is being sent from 
                                //elsewhere in our code (see ICommPeer.PeerConnectSync below). Since the other end must be expecting this message
                                //on the control channel, we should reset just that channel here to clear out old packets.
                                ElvaTor.DiagHelper.LogMessage(
                                    ElvaTor.DiagSeverity.Debug,
                                    "ConnectAndSendCtrlMsg: Resetting control channel");
                                _peers[partnerId].Proxy.Reset(ChannelControl);
                            }

                        }
                    }

                    // Covers a connected Peer whose proxy was never built or has since been
                    // cleared.
                    if (_peers[partnerId].Proxy == null)
                    {
                        connectProxy = true;
                    }

                    if (createPeer)
                    {
                        if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                        {
                            throw new TimeoutException();
                        }
                        try
                        {
                            // AddPeerConnection registers the link with the connection;
                            // PeerConnectSync below then connects it, using the user timeout and
                            // the retry interval.
                            _peers[partnerId].Peer = _skypeConnection.AddPeerConnection(partnerHandle);
                        }
                        finally
                        {
                            Monitor.Exit(_lock);
                        }

                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ConnectAndSendCtrlMsg: Connecting to {0}", partnerHandle));

                        IComm.ICommPeer.PeerConnectionStatus status = _peers[partnerId].Peer.PeerConnectSync(
                            partnerHandle, Timeout, Properties.Settings.Default.PeerCommManager_RetryIntervalMS,
                            UserSettings.Settings.ConnectIfOffline);

                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ConnectAndSendCtrlMsg: PeerConnectionStatus is {0}", status));

                        // Any status other than Connected is mapped to a failure reason and
                        // thrown. The new Peer stays on the entry, and the next ConnectPeer tears
                        // it down if its status is still not Connected.
                        if (status != IComm.ICommPeer.PeerConnectionStatus.Connected)
                        {
                            PeerCommFailureReason failureReason = PeerCommException.ReasonFromPeerConnectionStatus(status);
                            throw new PeerCommException(failureReason,
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "ConnectAndSendCtrlMsg: ICommPeer.PeerConnectSync failed (PeerConnectionStatus: {0})", status));
                        }
                    }

                    if (connectProxy)
                    {
                        CreateAndConnectProxy(partnerId);
                    }
                }
                finally
                {
                    Monitor.Exit(GetPeerLockObject(partnerId));
                }
            }
            else
            {
                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ConnectPeer: failed to get peer lock for {0}", partnerId));
                throw new PeerCommException(PeerCommFailureReason.Internal, "Peer lock is busy");
            }
        }

        /// <summary>
        /// Sends one control message on channel 0 to a partner that is already linked, then blocks
        /// for the matching UserRsp, with Timeout applied to each step. ConnectPeer must have run
        /// first: the code indexes _peers[partnerId].Proxy directly, so a missing entry throws
        /// KeyNotFoundException and a missing proxy NullReferenceException. A send or receive
        /// result other than Success, a null reply or an invalid reply becomes a PeerCommException
        /// whose reason is mapped from the result.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private IComm.PeerMsg SendCtrlMsg(Int32 partnerId, IComm.PeerMsg controlMsg,
            out IComm.ICommTxRxProxy proxy)
        {
            Boolean proxySuccess = false;
            IComm.PeerMsg result = null;
            proxy = null;

            if (Application.MessageLoop)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal,
                    "ConnectAndSendCtrlMsg must not be called from the same thread as the application message loop");
            }
            if (!Connected)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal, "PeerCommManager is not connected");
            }
            if (controlMsg == null)
            {
                throw new ArgumentNullException("controlMsg");
            }

            try
            {
                String partnerHandle = UserSettings.Settings.BackupPartnerManager.GetPartner(
                        partnerId).Handle;

                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ConnectAndSendCtrlMsg: Sending {0} to {1}", controlMsg.MsgType, partnerHandle));

                IComm.ICommCtrlMsg.TxResult txResult = _peers[partnerId].Proxy.SendCtrlMsg(ChannelControl, 
                    controlMsg, true, Timeout);
                if (txResult != IComm.ICommCtrlMsg.TxResult.Success)
                {
                    PeerCommFailureReason failureReason = PeerCommException.ReasonFromTXResult(txResult);
                    throw new PeerCommException(failureReason,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "TxRxProxy.SendCtrlMessage failed (TxResult: {0})", txResult));
                }

                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ConnectAndSendCtrlMsg: Waiting for control response from {0}", partnerHandle));

                IComm.ICommTxRxProxy pProxy = _peers[partnerId].Proxy;
                // WaitForMsg is told to accept only UserRsp on the control channel.
                IComm.ICommCtrlMsg.RxResult rxResult = pProxy.WaitForMsg(ChannelControl, new IComm.PeerMsg.Msg[]
                    {IComm.PeerMsg.Msg.UserRsp}, Timeout, out result, true);
                if (rxResult != IComm.ICommCtrlMsg.RxResult.Success)
                {
                    PeerCommFailureReason failureReason = PeerCommException.ReasonFromRXResult(rxResult);
                    throw new PeerCommException(failureReason,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "TxRxProxy.WaitForMsg failed (RxResult: {0})", rxResult));
                }
                if (result == null)
                {
                    throw new PeerCommException(PeerCommFailureReason.MessageRXOther,
                        "TxRxProxy.WaitForMsg failed (No message received)");
                }
                if (result.IsValidMsg == false)
                {
                    throw new PeerCommException(PeerCommFailureReason.MessageRXInvalid,
                        "TxRxProxy.WaitForMsg failed (Response message not valid)");
                }

                // Every reply carries the sender's encoded version in Param2, so the partner
                // record is brought up to date on each exchange.
                SetPeerVersion(_peers[partnerId].Peer, result.Param2);

                proxySuccess = true;
            }
            finally
            {
                if (proxySuccess)
                {
                    // The caller gets the proxy only after a complete, valid exchange. On any
                    // exception the out value is null while the exception propagates.
                    proxy = _peers[partnerId].Proxy;
                }
                else
                {
                    proxy = null; //don't return this to the caller!
                }
            }

            return result;
        }

        /// <summary>
        /// The single path used by every outgoing request. It applies the same guards as
        /// SendCtrlMsg, then runs ConnectPeer and SendCtrlMsg in that order; the second relies on
        /// the entry and proxy that the first built.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private IComm.PeerMsg ConnectAndSendCtrlMsg(Int32 partnerId, IComm.PeerMsg controlMsg,
            out IComm.ICommTxRxProxy proxy)
        {
            if (Application.MessageLoop)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal,
                    "ConnectAndSendCtrlMsg must not be called from the same thread as the application message loop");
            }
            if (!Connected)
            {
                throw new PeerCommException(PeerCommFailureReason.Internal, "PeerCommManager is not connected");
            }
            if (controlMsg == null)
            {
                throw new ArgumentNullException("controlMsg");
            }

            ConnectPeer(partnerId);
            IComm.PeerMsg result = SendCtrlMsg(partnerId, controlMsg, out proxy);

            return result;
        }

        /// <summary>
        /// Returns ids 1, 2, and so on up to 65535, then 0, 1 and onward again: at 65535 the
        /// counter wraps to 0 instead of overflowing. The first call on a new manager returns 1,
        /// because the field starts at 0. Requests and replies for all partners share this
        /// sequence, serialised by _lock.
        /// </summary>
        private UInt16 NextMsgID()
        {
            UInt16 result = 0;

            if (!Monitor.TryEnter(_lock, LockTimeoutMS))
            {
                throw new TimeoutException();
            }
            try
            {
                if (_msgID == UInt16.MaxValue)
                {
                    _msgID = 0;
                }
                else
                {
                    _msgID++;
                }
                result = _msgID;
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            return result;
        }

        /// <summary>
        /// Status changes are only logged; they do not change Connected.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", 
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        void SkypeConnection_StatusCallback(IComm.ILocalConnection.LocalConnectionStatus status)
        {
            ElvaTor.DiagHelper.LogMessage(
                ElvaTor.DiagSeverity.Debug,
                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "PeerCommManager: SkypeConnection status is now {0}", status));
        }

        /// <summary>
        /// Permission check used both when a partner opens a link and for every incoming request.
        /// It returns true only when the handle maps to a known partner whose ReceivePermission is
        /// InvitationApproved. An unknown partner, any other permission, or any exception gives
        /// false, with the reason logged.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        static Boolean ShouldAllowConnect(IComm.ICommPeer peer)
        {
            Boolean result = false;

            try
            {
                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ShouldAllowConnect: {0}", peer.PeerHandle));

                BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                    LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, peer.PeerHandle);
                if (partner != null)
                {
                    if (partner.ReceivePermission == CommsPermission.InvitationApproved)
                    {
                        result = true;
                    }
                    else
                    {
                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ShouldAllowConnect: ReceivePermission is not active for {0}", peer.PeerHandle));
                    }
                }
                else
                {
                    ElvaTor.DiagHelper.LogMessage(
                        ElvaTor.DiagSeverity.Debug,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "ShouldAllowConnect: {0} is an unknown partner", peer.PeerHandle));
                }

                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ShouldAllowConnect: {0}, Allowed = {1}", peer.PeerHandle, result));
            }
            catch (Exception ex)
            {
                result = false;
                ElvaTor.DiagHelper.LogException(
                    ElvaTor.DiagSeverity.Minor, "ShouldAllowConnect failed", ex);
            }
            return result;
        }

        /// <summary>
        /// Decides whether to accept an incoming link and, if it does, adopts the offered peer as
        /// the partner's link and builds a proxy on it. It returns false when permission is
        /// refused, when another thread holds the partner's lock (checked with an untimed
        /// TryEnter), or when any step throws, including proxy creation.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        bool SkypeConnection_ConnectionRequestCallback(IComm.ICommPeer peer)
        {
            Boolean result = false;
            try
            {
                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ConnectionRequestCallback: Connection request from {0}", peer.PeerHandle));

                result = ShouldAllowConnect(peer);

                if (result)
                {
                    BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                        LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, peer.PeerHandle);
                    if (Monitor.TryEnter(GetPeerLockObject(partner.Id)))
                    {
                        try
                        {
                            if (!_peers.ContainsKey(partner.Id))
                            {
                                if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                                {
                                    throw new TimeoutException();
                                }
                                try
                                {
                                    _peers.Add(partner.Id, new ConnectedPeer(partner.Id));
                                }
                                finally
                                {
                                    Monitor.Exit(_lock);
                                }
                            }
                            else
                            {
                                _peers[partner.Id].ResetLastDereference();
                                // An existing link is replaced: it is torn down first, on this
                                // thread, which already holds the partner lock, so
                                // CreateAndConnectProxy later finds Proxy null as it requires.
                                if (_peers[partner.Id].Peer != null)
                                {
                                    ElvaTor.DiagHelper.LogMessage(
                                        ElvaTor.DiagSeverity.Minor,
                                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                        "ConnectionRequestCallback: Warning, ICommPeer already exists for {0} (Status: {1})",
                                        _peers[partner.Id].Peer.PeerHandle, _peers[partner.Id].Peer.ConnectionStatus));
                                    DisconnectPeer(_peers[partner.Id]);
                                }
                            }

                            if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                            {
                                throw new TimeoutException();
                            }
                            try
                            {
                                _peers[partner.Id].Peer = peer;
                            }
                            finally
                            {
                                Monitor.Exit(_lock);
                            }

                            // The handlers attached by CreateAndConnectProxy are what route this
                            // partner's later requests to ICommTxRxProxy_PeerRxDelegate.
                            CreateAndConnectProxy(partner.Id);
                        }
                        finally
                        {
                            Monitor.Exit(GetPeerLockObject(partner.Id));
                        }
                    }
                    else
                    {
                        result = false;
                        ElvaTor.DiagHelper.LogMessage(
                            ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "ConnectionRequestCallback: Failed to get peer lock for {0}", partner.Id));
                    }
                }

                ElvaTor.DiagHelper.LogMessage(
                    ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ConnectionRequestCallback: Connection allowed = {0}", result));
            }
            catch (Exception ex)
            {
                result = false;
                ElvaTor.DiagHelper.LogException(
                    ElvaTor.DiagSeverity.Minor, "ConnectionRequestCallback failed", ex);
            }
            return result;
        }

        /// <summary>
        /// Receives every message the proxies deliver. Only valid UserReq messages on the control
        /// channel from a permitted partner are acted on, each by starting its own background
        /// thread running RemoteConnectionThread. Everything else, including UserRsp replies, is
        /// ignored by this handler. Background threads do not keep the process alive.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        void ICommTxRxProxy_PeerRxDelegate(IComm.ICommPeer peer, Int32 channel, IComm.PeerMsg msg)
        {
            try
            {
                if (!msg.IsValidMsg)
                {
                    ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Minor,
                        "ICommTxRxProxy_PeerRxDelegate - received invalid message");
                    return;
                }
                if ((channel == ChannelControl) && (msg.MsgType == IComm.PeerMsg.Msg.UserReq))
                {
                    if (ShouldAllowConnect(peer))
                    {
                        //Start a new thread to handle this message
                        BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                            LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, peer.PeerHandle);
                        // Indexing by partner id throws if no entry exists, or if the lookup found
                        // no partner. The catch below logs that, and the request gets no reply.
                        ConnectedPeer chatPeer = _peers[partner.Id];
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            "ICommTxRxProxy_PeerRxDelegate - starting RemoteConnectionThread to handle UserReq message");
                        Thread remoteConnectionThread = new Thread(RemoteConnectionThread);
                        remoteConnectionThread.IsBackground = true;
                        remoteConnectionThread.Start(new RemoteConnectionThreadArg(msg, chatPeer));
                    }
                    else
                    {
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            "ICommTxRxProxy_PeerRxDelegate - peer not allowed to connect");
                    }
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "ICommTxRxProxy_PeerRxDelegate failed", ex);
            }
        }

        /// <summary>
        /// Handles one incoming request and sends at most one UserRsp, on the control channel of
        /// the entry's proxy, echoing the request type in Param1 and the local version in Param2.
        /// The five task requests decode the drive payload, raise the matching event and answer
        /// with a PeerCommTaskResponse; a started task adds a reference so the link stays up while
        /// the task uses the proxy. An exception anywhere before the send is logged, and no reply
        /// is sent, so the requester receives nothing.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Wintellect.PerformanceRules",
            "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        void RemoteConnectionThread(Object o)
        {
            Boolean success = false;
            Int32 partnerId = -1;
            try
            {
                // Naming the thread makes it identifiable in the thread start and end log entries.
                Thread.CurrentThread.Name = "PeerCommManager.RemoteConnectionThread";
                ElvaTor.DiagHelper.LogThreadStart(Thread.CurrentThread);
                RemoteConnectionThreadArg arg = o as RemoteConnectionThreadArg;
                BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                            LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, 
                            arg.Peer.Peer.PeerHandle);
                // partnerId is taken from the handle lookup and is used by every branch that
                // reports data for this partner.
                partnerId = partner.Id;

                String remoteHandle = arg.Peer.Peer.PeerHandle;
                // Records the requester's version from Param2 before the request is handled.
                SetPeerVersion(arg.Peer.Peer, arg.Msg.Param2);

                Byte[] data = null;
                // Param1 is cast straight to UserReqType. A value outside the enum reaches the
                // default branch and gets a Failure reply.
                UserReqType reqType = (UserReqType)arg.Msg.Param1;
                PeerCommDriveMessage driveMessage = null;
                StartPeerTaskResult startPeerResult = StartPeerTaskResult.NoResponse;
                
                switch (reqType)
                {
                    case UserReqType.StartPeerPurgeTask:
                        driveMessage = PeerCommDriveMessage.FromSingleMessageByteArray(arg.Msg.Buffer);
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "RemoteConnectionThread: Attempting to start PeerPurgeTask for {0} ",
                            driveMessage.Serial));
                        success = OnStartPeerPurgeRequest(arg.Peer.Proxy, partnerId,
                            driveMessage, out startPeerResult);
                        // The task response is built even when no task started, so the requester
                        // learns the handler's result, or NoResponse when no handler is attached.
                        data = PeerCommTaskResponse.ToByteArray(new PeerCommTaskResponse(startPeerResult));
                        if (success)
                        {
                            // Matches the reference that StartSerialDrivenTask adds on the
                            // requesting side. On this side it is released by ClosePeerConnection
                            // or DisconnectPeer.
                            arg.Peer.AddReference();
                        }
                        break;
                    case UserReqType.StartPeerCheckDeletedTask:
                        driveMessage = PeerCommDriveMessage.FromSingleMessageByteArray(arg.Msg.Buffer);
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "RemoteConnectionThread: Attempting to start PeerCheckDeletedTask for {0} ",
                            driveMessage.Serial));
                        success = OnStartPeerCheckDeletedRequest(arg.Peer.Proxy, partnerId,
                            driveMessage, out startPeerResult);
                        data = PeerCommTaskResponse.ToByteArray(new PeerCommTaskResponse(startPeerResult));
                        if (success)
                        {
                            arg.Peer.AddReference();
                        }
                        break;
                    case UserReqType.StartPeerBkupTask:
                        driveMessage = PeerCommDriveMessage.FromSingleMessageByteArray(arg.Msg.Buffer);
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "RemoteConnectionThread: Attempting to start PeerBkupTask for {0} ",
                            driveMessage.Serial));
                        success = OnStartPeerBackupRequest(arg.Peer.Proxy, partnerId,
                            driveMessage, out startPeerResult);
                        data = PeerCommTaskResponse.ToByteArray(new PeerCommTaskResponse(startPeerResult));
                        if (success)
                        {
                            arg.Peer.AddReference();
                        }
                        break;
                    case UserReqType.StartPeerRestoreTask:
                        driveMessage = PeerCommDriveMessage.FromSingleMessageByteArray(arg.Msg.Buffer);
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "RemoteConnectionThread: Attempting to start PeerRestoreTask for {0} ",
                            driveMessage.Serial));
                        success = OnStartPeerRestoreRequest(arg.Peer.Proxy, partnerId, 
                            driveMessage, out startPeerResult);
                        data = PeerCommTaskResponse.ToByteArray(new PeerCommTaskResponse(startPeerResult));
                        if (success)
                        {
                            arg.Peer.AddReference();
                        }
                        break;
                    case UserReqType.StartIndexSend:
                        driveMessage = PeerCommDriveMessage.FromSingleMessageByteArray(arg.Msg.Buffer);
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "RemoteConnectionThread: Attempting to start IndexSendTask for {0} ",
                            driveMessage.Serial));
                        success = OnStartIndexSendRequest(arg.Peer.Proxy, partnerId, 
                            driveMessage, out startPeerResult);
                        data = PeerCommTaskResponse.ToByteArray(new PeerCommTaskResponse(startPeerResult));
                        if (success)
                        {
                            arg.Peer.AddReference();
                        }
                        break;
                    case UserReqType.GetSquatterList:
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            "RemoteConnectionThread: Attempting to get squatter index list");

                        //Build a list of squatter indices held locally for this partner
                        List<PeerCommDriveMessage> squatterList = new List<PeerCommDriveMessage>();
                        List<BackupIndexLocation> squatterIndices = 
                            UserSettings.Settings.BackupIndexManager.GetKnownLocations(
                            BackupIndexType.SquatterIndex);
                        // Only locations whose BackupPartnerId equals the requester's id are
                        // reported, and any with a bad index status are left out. Each kept entry
                        // gets session 0, no repair, sequence -1, and the index file's write and
                        // creation times.
                        foreach (BackupIndexLocation squatterIndexLocation in squatterIndices)
                        {
                            if (partnerId == squatterIndexLocation.BackupPartnerId)
                            {
                                BackupIndexKey squatterKey = new BackupIndexKey(
                                    squatterIndexLocation.Serial,
                                    squatterIndexLocation.BackupPartnerId,
                                    squatterIndexLocation.Type,
                                    squatterIndexLocation.InstanceGuid);
                                BackupIndexStatus squatterIndexStatus = UserSettings.Settings.BackupIndexManager.
                                    GetIndexStatus(squatterKey, false, false);
                                if (BackupIndexManager.IndexStatusIsBad(squatterIndexStatus))
                                {
                                    ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Minor,
                                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                        "RemoteConnectionThread: Squatter location {0} " +
                                        "has status {1}, skipping from squatter index list",
                                        squatterIndexLocation, squatterIndexStatus));
                                }
                                else
                                {
                                    PeerCommDriveMessage driveItem = new PeerCommDriveMessage(
                                        squatterIndexLocation.Serial, squatterIndexLocation.VolumeLabel,
                                        squatterIndexLocation.HintLetter, 0, false, -1, squatterIndexLocation.InstanceGuid);

                                    // Get the file size, last modified time and file 
                                    // creation time from the underlying Windows 
                                    // directory entry.
                                    String indexPath = UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(squatterKey);
                                    System.IO.FileInfo indexFileInfo = new System.IO.FileInfo(indexPath);
                                    driveItem.IndexLastModified = indexFileInfo.LastWriteTime;
                                    driveItem.IndexCreated = indexFileInfo.CreationTime;
                                    squatterList.Add(driveItem);
                                }
                            }
                        }
                        // An empty list is still serialised and sent with Success.
                        data = PeerCommDriveMessage.ToByteArray(squatterList);
                        success = true;
                        break;
                    case UserReqType.Ping:
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                            "RemoteConnectionThread: Ping");
                        // Ping produces no payload.
                        success = true;
                        break;
                    case UserReqType.GetUserStatus:
                        // A null status, returned when summing the sizes threw, gives a Failure
                        // reply with no payload.
                        PeerCommStatusMessage statusMessage = RemoteGetUserStatus(partnerId);
                        if (statusMessage != null)
                        {
                            success = true;
                            data = PeerCommStatusMessage.ToByteArray(statusMessage);
                        }
                        else
                        {
                            success = false;
                        }
                        break;
                    case UserReqType.UpdatePartnerList:
                        {
                            // Handlers run on this background thread before the reply is sent, so
                            // a slow handler delays the requester's Success.
                            OnUpdatePartnerList();
                            success = true;
                            break;
                        }
                    default:
                        ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Minor,
                            "RemoteConnectionThread: Unrecognized UserReqType");
                        success = false;
                        break;
                }

                //Send completion advice
                Int32 dataLength = 0;
                // The payload length stays 0 when no data was produced, as for Ping and for
                // failures.
                if (data != null)
                {
                    dataLength = data.Length;
                }
                IComm.PeerMsg userRspMsg = new IComm.PeerMsg(IComm.PeerMsg.Msg.UserRsp, NextMsgID(), dataLength);
                userRspMsg.Param1 = arg.Msg.Param1;
                userRspMsg.Param2 = EncodeZalmeliaVersion(UserSettings.Settings.ZalmeliaMajorVersion, UserSettings.Settings.ZalmeliaMinorVersion);
                if (data != null)
                {
                    Array.Copy(data, userRspMsg.Buffer, dataLength);
                }
                if (success)
                {
                    userRspMsg.Result = IComm.PeerMsg.MsgResult.Success;
                }
                else
                {
                    userRspMsg.Result = IComm.PeerMsg.MsgResult.Failure;
                }

                ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "RemoteConnectionThread: Sending response to {0}, result {1} ", remoteHandle, success));
                // A failed send is only logged, so the requester gets no reply for this request.
                IComm.ICommCtrlMsg.TxResult txResult = arg.Peer.Proxy.SendCtrlMsg(ChannelControl, userRspMsg, true, Timeout);
                if (txResult != IComm.ICommCtrlMsg.TxResult.Success)
                {
                    ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "RemoteConnectionThread: Failed to send response to {0} ({1})",
                        remoteHandle, txResult));
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "RemoteConnectionThread failed", ex);
            }
            finally
            {
                ElvaTor.DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Adds up the folder sizes under IndexBasePath for each squatter index location held for
        /// this partner, passing the running total by reference to GetFolderSize. With no matching
        /// locations the status reports 0. Any exception returns null, which RemoteConnectionThread
        /// turns into a Failure reply.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        static PeerCommStatusMessage RemoteGetUserStatus(Int32 partnerID)
        {
            PeerCommStatusMessage result = null;

            try
            {
                //Get a list of squatter indices held locally for this partner
                Int64 totalSquatter = 0;
                List<BackupIndexLocation> squatterIndices =
                    UserSettings.Settings.BackupIndexManager.GetKnownLocations(
                    BackupIndexType.SquatterIndex);
                foreach (BackupIndexLocation squatterIndexLocation in squatterIndices)
                {
                    if (partnerID == squatterIndexLocation.BackupPartnerId)
                    {
                        MiscHelper.GetFolderSize(new System.IO.DirectoryInfo(
                            squatterIndexLocation.IndexBasePath), ref totalSquatter, 0, null);
                    }
                }

                result = new PeerCommStatusMessage(totalSquatter);
            }
            catch (Exception ex)
            {
                result = null;
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "RemoteGetUserStatus Failed", ex);
            }

            return result;
        }

        /// <summary>
        /// Raises the purge event with the requesting proxy and the decoded drive fields, then
        /// reads back what the handlers set. With no handler attached, the task counts as not
        /// started and result stays NoResponse. All handlers share one args object, so with several
        /// handlers the values left by the last one are returned. The four methods below do the
        /// same for their own events.
        /// </summary>
        private Boolean OnStartPeerPurgeRequest(IComm.ICommTxRxProxy proxy, Int32 partnerID,
            PeerCommDriveMessage driveMessage, out StartPeerTaskResult result)
        {
            Boolean taskStarted = false;
            result = StartPeerTaskResult.NoResponse;
            if (StartPeerPurgeEvent != null)
            {
                StartPeerTaskEventArgs args = new StartPeerTaskEventArgs(proxy,
                    driveMessage.Serial, partnerID, driveMessage.VolumeLabel, 
                    driveMessage.HintLetter, driveMessage.SessionId, 
                    driveMessage.AllowRepair, driveMessage.BackupSequence, 
                    driveMessage.InstanceGuid);
                StartPeerPurgeEvent(this, args);
                taskStarted = args.TaskStarted;
                result = args.Result;
            }
            return taskStarted;
        }

        private Boolean OnStartPeerCheckDeletedRequest(IComm.ICommTxRxProxy proxy, Int32 partnerID, 
            PeerCommDriveMessage driveMessage, out StartPeerTaskResult result)
        {
            Boolean taskStarted = false;
            result = StartPeerTaskResult.NoResponse;
            if (StartPeerCheckDeletedEvent != null)
            {
                StartPeerTaskEventArgs args = new StartPeerTaskEventArgs(proxy,
                    driveMessage.Serial, partnerID, driveMessage.VolumeLabel, 
                    driveMessage.HintLetter, driveMessage.SessionId, 
                    driveMessage.AllowRepair, driveMessage.BackupSequence, 
                    driveMessage.InstanceGuid);
                StartPeerCheckDeletedEvent(this, args);
                taskStarted = args.TaskStarted;
                result = args.Result;
            }
            return taskStarted;
        }

        private Boolean OnStartPeerBackupRequest(IComm.ICommTxRxProxy proxy, Int32 partnerID, 
            PeerCommDriveMessage driveMessage, out StartPeerTaskResult result)
        {
            Boolean taskStarted = false;
            result = StartPeerTaskResult.NoResponse;
            if (StartPeerBackupEvent != null)
            {
                StartPeerTaskEventArgs args = new StartPeerTaskEventArgs(proxy,
                    driveMessage.Serial, partnerID, driveMessage.VolumeLabel, 
                    driveMessage.HintLetter, driveMessage.SessionId, 
                    driveMessage.AllowRepair, driveMessage.BackupSequence, 
                    driveMessage.InstanceGuid);
                StartPeerBackupEvent(this, args);
                taskStarted = args.TaskStarted;
                result = args.Result;
            }
            return taskStarted;
        }

        private Boolean OnStartPeerRestoreRequest(IComm.ICommTxRxProxy proxy, Int32 partnerID,
            PeerCommDriveMessage driveMessage, out StartPeerTaskResult result)
        {
            Boolean taskStarted = false;
            result = StartPeerTaskResult.NoResponse;
            if (StartPeerRestoreEvent != null)
            {
                StartPeerTaskEventArgs args = new StartPeerTaskEventArgs(proxy,
                    driveMessage.Serial, partnerID, driveMessage.VolumeLabel, 
                    driveMessage.HintLetter, driveMessage.SessionId, 
                    driveMessage.AllowRepair, driveMessage.BackupSequence, 
                    driveMessage.InstanceGuid);
                StartPeerRestoreEvent(this, args);
                taskStarted = args.TaskStarted;
                result = args.Result;
            }
            return taskStarted;
        }

        private Boolean OnStartIndexSendRequest(IComm.ICommTxRxProxy proxy, Int32 partnerID, 
            PeerCommDriveMessage driveMessage, out StartPeerTaskResult result)
        {
            Boolean taskStarted = false;
            result = StartPeerTaskResult.NoResponse;
            if (StartIndexSendEvent != null)
            {
                StartPeerTaskEventArgs args = new StartPeerTaskEventArgs(proxy,
                    driveMessage.Serial, partnerID, driveMessage.VolumeLabel, 
                    driveMessage.HintLetter, driveMessage.SessionId, 
                    driveMessage.AllowRepair, driveMessage.BackupSequence, 
                    driveMessage.InstanceGuid);
                StartIndexSendEvent(this, args);
                taskStarted = args.TaskStarted;
                result = args.Result;
            }
            return taskStarted;
        }

        /// <summary>
        /// Raised synchronously on the request thread; with no handlers attached, nothing happens.
        /// </summary>
        private void OnUpdatePartnerList()
        {
            if (UpdatePartnerListEvent != null)
            {
                UpdatePartnerListEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns the single lock object for a partner and creates it on the first request. The
        /// check is repeated inside _lock, so two threads asking at once for a new id still get the
        /// same object.
        /// </summary>
        Object GetPeerLockObject(Int32 partnerId)
        {
            // The dictionary itself guards each read and the add, so no read meets an add on
            // another thread; nothing else is taken while it is held.
            bool known;
            lock (_peerLocks)
                known = _peerLocks.ContainsKey(partnerId);
            if (!known)
            {
                if (!Monitor.TryEnter(_lock, LockTimeoutMS))
                {
                    throw new TimeoutException();
                }
                try
                {
                    lock (_peerLocks)
                    {
                        if (!_peerLocks.ContainsKey(partnerId))
                        {
                            _peerLocks.Add(partnerId, new Object());
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_lock);
                }
            }
            lock (_peerLocks)
                return _peerLocks[partnerId];
        }

        /// <summary>
        /// Thread pool entry for the offline path. It runs DisconnectPeer away from the status
        /// callback thread and logs any exception, since an unhandled exception on a pool thread
        /// would end the process.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void DisconnectPeerThread(Object connectedPeer)
        {
            try
            {
                ElvaTor.DiagHelper.LogThreadStart(Thread.CurrentThread);
                ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                    "DisconnectPeerThread running on ThreadPool thread");
                // The as-cast gives null for any other object, and DisconnectPeer returns at once
                // for null.
                DisconnectPeer(connectedPeer as ConnectedPeer);
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "DisconnectPeerThread failed", ex);
            }
            finally
            {
                ElvaTor.DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Stores the decoded version on the peer link. When it differs from the partner record, it
        /// updates the record and saves the partner manager settings, so a save happens only on a
        /// change. A null peer is ignored. A failure to update the record is logged, while the peer
        /// fields are already set.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        static void SetPeerVersion(IComm.ICommPeer peer,  UInt32 encodedVersion)
        {
            if (peer == null)
            {
                return;
            }

            Int32 major;
            Int32 minor;
            DecodeZalmeliaVersion(encodedVersion, out major, out minor);

            peer.PeerMajorVersion = major;
            peer.PeerMinorVersion = minor;
            try
            {
                //Update version in backup partner if necessary
                BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(
                    LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle, peer.PeerHandle);
                if (partner != null)
                {
                    if ((partner.ZalmeliaMajorVer != major) || (partner.ZalmeliaMinorVer != minor))
                    {
                        partner.ZalmeliaMajorVer = major;
                        partner.ZalmeliaMinorVer = minor;
                        UserSettings.Settings.Save(PersistItems.BackupPartnerManager);
                    }
                }
            }
            catch (Exception ex)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Minor,
                    "Failed to update peer version for BackupPartner", ex);
            }

            ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Debug,
                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0} is running version {1}.{2}", peer.PeerHandle, major, minor));
        }

        /// <summary>
        /// Packs a version into one number as major*100 + minor, so it decodes back unchanged only
        /// while minor stays between 0 and 99. For example, 3 and 7 give 307.
        /// </summary>
        internal static UInt32 EncodeZalmeliaVersion(Int32 major, Int32 minor)
        {
            return (UInt32)((major * 100) + minor);
        }

        /// <summary>
        /// Any encoded value below 100, including 0, has major 0 and is replaced by 1.10. For
        /// example, 42 decodes as major 1, minor 10, not as major 0, minor 42.
        /// </summary>
        internal static void DecodeZalmeliaVersion(UInt32 version, out Int32 major, out Int32 minor)
        {
            // Inverse of EncodeZalmeliaVersion: 215 gives major 2 and minor 15.
            major = (Int32)(version / 100);
            minor = (Int32)(version % 100);
            if (major < 1)
            {
                major = 1;
                minor = 10;
            }
        }

        #endregion

        #region Disposable Pattern

        /// <summary>
        /// The finalizer passes false, which does nothing. Disconnecting touches other managed
        /// objects that may already have been finalized, so only an explicit Dispose disconnects.
        /// </summary>
        ~PeerCommManager()
        {
            Dispose(false);
        }

        //IDisposable.Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With true, Disconnect runs and closes every peer link and the connection. Calling
        /// Dispose twice is harmless, because Disconnect does nothing once the connection is null.
        /// </summary>
        private void Dispose(Boolean canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                Disconnect();
            }
        }

        #endregion

        #endregion
    }
}
