using System.Runtime.InteropServices;
using System;

namespace IComm
{
    public interface ILocalConnection
    {
        /// <summary>
        /// Unknown marks the end of the operational states. Code may test ordering against it, so
        /// new members go only after it, never before.
        /// </summary>
        public enum LocalConnectionStatus
        {
            NoConnectionAvailable = 0,
            Connected,
            Connecting,
            Disconnected,
            Disconnecting,
            Refused,   // user refused to allow IComm to operate
            TimedOut,
            Available, // IComm is not attached and user is logged on
            ApplicationConnectionFailed, // App tried to attach but the Application.Attach() method failed.
            ConnectFailed, // Attach and user are both OK, something went wrong while trying to connect to skype.
            Unknown, // Must be last non-operational enum in the list

            UserOffline,
            PendingUserAuthorisation,
            /// <summary>
            /// Values after Unknown report progress of the comms stack rather than the link itself.
            /// </summary>
            ZalmeliaAttachedToCommsStack,
            ZalmeliaCommsObjectCreated,
            CommsStackAvailable,
            AlreadyConnected,
            AllowTimeout = PendingUserAuthorisation,
        }

        /// <summary>
        /// Runs whenever the local connection moves between states.
        /// </summary>
        public delegate void LocalConnectionStatusDelegate(LocalConnectionStatus p0);

        /// <summary>
        /// Asks the application whether to accept a connection from a peer. The return value is the
        /// answer.
        /// </summary>
        public delegate bool ConnectionRequestDelegate(ICommPeer peer);

        LocalConnectionStatusDelegate StatusCallback { get; set; }
        ConnectionRequestDelegate ConnectionRequestCallback { get; set; }

        LocalConnectionStatus CurrentStatus { get; }

        Exception LastException { get; }

        bool CommsAvailable { get; }

        bool IsUserLoggedOn { get; }

        bool IsConnectedToInternet { get; }

        bool IsZalmeliaConnectedToCommsSystem { get; }

        int TxBufferSize { get; set; }

        /// <summary>
        /// Attach to a running Comms application and also identify the user. Get into the Available state.
        /// Cannot reliably be combined with  ConnectSync()
        /// </summary>
        bool LoadCommsSystem(int totalTimeoutInMilliseconds, int retryInterval);

        /// <summary>
        /// Unload IComm application
        /// Cannot reliably be combined with  ConnectSync()
        /// </summary>		 
        bool UnloadCommsSystem(int totalTimeoutInMilliseconds, int retryInterval);

        /// <summary>
        /// Each flag chooses whether the call blocks until that stage is reached, all within the
        /// one total timeout.
        /// </summary>
        LocalConnectionStatus ConnectSync(int totalTimeoutInMilliseconds, int retryInterval, bool waitForAppToAttachToSkype, bool waitForSkypeToConnect, bool waitForUserToLogon);

        LocalConnectionStatus ConnectSync(int totalTimeoutInMilliseconds, int retryInterval);

        LocalConnectionStatus ConnectAsync(int retryInterval, int retryCount);

        /// <summary>
        /// This method does not attempt to detach from Skype!!!!
        /// Do not cannot attempt to attach or else the asynch attach call back method will fire.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool DisconnectSync();

        /// <summary>
        /// The bool return is marshalled as one byte, matching the native bool on the other side of
        /// the interop boundary.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool DisconnectAsync();

        [return: MarshalAs(UnmanagedType.U1)]
        bool RemovePeerConnection(ICommPeer connection);

        ICommPeer AddPeerConnection(string handle);

        /// <summary>
        /// True if the given stream id already belongs to the peer with this handle.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsStreamOwned(string handle, int streamId);
    }
}
