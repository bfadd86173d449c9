#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Security.Permissions;

using ElvaTor;
using IComm;

using SKYPE4COMLib;

#endregion
namespace SkypeComm
{
    #region SkypeConnection
    /// <summary>
    /// The local Skype connection.
    ///
    /// This isn't 100% correct yet because the status will get confused if more than one ConnectAsync is outstanding.
    /// In normal use we don't have that though, so it's not critical.
    /// </summary>
    public partial class SkypeConnection : Form, ICommConnection
    {
        #region Private data
        private static int defaultRetryCount = 20;
        private static int defaultRetryInterval = 1000;
        private static string ralbeVellicationNameForSkype = "ZalmeliaBackup";
        // Increasing this number hugely increased the file copy rate for Skype.  Things are ok around 950-1000 upwards, maybe to 1100 for safety
        private static int SkypeInitialBlockSize = 10000;

        private Skype m_Skype;
        private SKYPE4COMLib.Application m_SkypeApp;
        private ISkype m_ISkype = null;
        private int m_RetryLimit;
        private int m_RetryInterval;
        private bool m_Disposed = false;
        private Mutex m_DisposeMutex = null;

        // Only for me
        private bool m_ApplicationCreated = false;
        private bool m_SkypeConnected = false;
        private bool m_AsyncConnectOutstanding = false;
        private bool m_UserLoggedOn = false;
        private bool m_PreviouslyConnected = false;
        private ILocalConnection.LocalConnectionStatusDelegate m_StatusCallback = null;
        private int m_RetryCount;
        private System.Windows.Forms.Timer m_AttachTimer = null;
        private List<ICommPeer> m_PeerConnections = null;
        private ILocalConnection.ConnectionRequestDelegate m_ConnectionRequestCallback = null;
        private SkypeBuddy m_Buddy = null;
        private Exception m_LastException = null;

        // This might be dodgy - it's done when we have a skype status call back which might
        // be running via an extra thread into this object.  If we don't lock that, we could
        // be calling into referencing a missing peer object.
        Mutex m_CallbackMutex = null;

        private int m_TxBufferSize;
        #endregion

        #region Public
        /// <summary>
        /// initialise may throw. The finally then releases only the Form base, because
        /// base.Dispose(true) skips this class's Dispose override, so destroy() and DisconnectSync
        /// never run on a half-built object. The exception still reaches the caller.
        /// </summary>
        public SkypeConnection(int txBufferSize, Skype skypeObj)
        {
            bool initialised = false;
            try
            {
                this.initialise(txBufferSize, skypeObj);
                initialised = true;
            }
            finally
            {
                if (!initialised)
                {
                    // We don't seem to get called on log off
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Passes a zero buffer size and no Skype object to initialise, with the same rule: a
        /// failed initialise releases only the Form base.
        /// </summary>
        public SkypeConnection()
        {
            bool initialised = false;
            try
            {
                this.initialise(0, null);
                initialised = true;
            }
            finally
            {
                if (!initialised)
                {
                    // We don't seem to get called on log off
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Reached only through Dispose(true). Peers are disconnected before the attach timer
        /// reference is dropped.
        /// </summary>
        private void destroy()
        {
            // Disconnect
            DisconnectSync();
            lock (m_DisposeMutex) m_Disposed = true;

            // Release the timer
            if (m_AttachTimer != null)
            {
                m_AttachTimer = null;
            }

            DiagHelper.LogMessage(DiagSeverity.INFO, "SkypeConnection.Destructed");
        }

        /// <summary>
        /// Close all connections
        /// </summary>
        /// <returns>true</returns>
        public virtual bool DisconnectAsync()
        {
            // Nothing runs in the background: this completes the disconnect before returning, and
            // its result is DisconnectSync's.
            return DisconnectSync();
        }

        /// <summary>
        /// Add a new peer connection object.  This is an object ready for calling
        /// ConnectAsync, SendMessageAsync etc on, but not connected yet.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual ICommPeer AddPeerConnection(string handle)
        {
            // A disposed connection hands out no peers, so callers must handle null.
            if (disposed)
            {
                return null;
            }

            return addPeerConnection(handle, null, false);
        }

        /// <summary>
        /// Check whether a peer connection with the given handle owns the given stream.
        /// </summary>
        /// <param name="peerHandle"></param>
        /// <param name="streamId"></param>
        /// <returns></returns>
        public virtual bool IsStreamOwned(string peerHandle, int streamId)
        {
            if (disposed)
            {
                return false;
            }

            bool exists = false;

            // The list object itself is the lock, so any code that adds or removes peers has to
            // lock the same list. The loop does not stop at the first hit; the result is true if
            // any peer with this handle owns the stream id.
            lock (m_PeerConnections)
            {
                foreach (ICommPeer peerConnect in m_PeerConnections)
                {
                    // String.Compare(string, string) is case-sensitive and culture-aware. Two null
                    // handles compare equal.
                    if (String.Compare(peerHandle, peerConnect.PeerHandle) == 0)
                    {
                        if (peerConnect.StreamId == streamId)
                        {
                            exists = true;
                        }
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Register a connection delegate. This will be called when a new peer
        /// attempts connection
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual ILocalConnection.ConnectionRequestDelegate ConnectionRequestCallback
        {
            get
            {
                return m_ConnectionRequestCallback;
            }
            set
            {
                m_ConnectionRequestCallback = value;
            }
        }

        /// <summary>
        /// Register a status callback
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual ILocalConnection.LocalConnectionStatusDelegate StatusCallback
        {
            get
            {
                return m_StatusCallback;
            }
            set
            {
                m_StatusCallback = value;
            }
        }

        /// <summary>
        /// Return the last exception this object got
        /// </summary>
        /// <returns></returns>
        public virtual Exception LastException
        {
            get
            {
                return m_LastException;
            }
        }

        /// <summary>
        /// Return whether the user started skype logged on - always returns true for skype
        /// </summary>
        public virtual bool IsUserLoggedOn
        {
            get
            {
                // Tracks skype_UserStatus: false after LoggedOut or Offline, true after any other
                // user status.
                return m_UserLoggedOn;
            }
        }
        
        /// <summary>
        /// Return whether the underlying comms system is connected to the outside world
        /// </summary>
        public virtual bool IsConnectedToInternet
        {
            get
            {
                // Mirrors m_SkypeConnected.
                return m_SkypeConnected;
            }
        }
        
        /// <summary>
        /// Return whether the underlying comms system is connected to the outside world
        /// </summary>
        public virtual bool IsZalmeliaConnectedToCommsSystem
        {
            get
            {
                // Reports whether the application object was created, not whether the user is
                // logged on.
                return m_ApplicationCreated;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing path: destroy() runs first, and base.Dispose(true) sits in the finally so
            // the form is still released if destroy() throws. The finaliser path (false) skips
            // destroy(), which touches other managed objects.
            if(disposing == true)
            {
                try
                {
                    destroy();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Get a list of potential Skype contacts
        /// </summary>
        /// <returns></returns>
        public virtual List<Buddy> GetBuddyList()
        {
            if (disposed)
            {
                return null;
            }

            // Reads m_Buddy once into a local, so the null test and the call use the same
            // reference even if another thread clears the field in between. Null is returned when
            // disposed or when there is no buddy object.
            SkypeBuddy buddy = m_Buddy;
            if (buddy != null)
            {
                return buddy.GetBuddyList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the online status for a contact
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual Buddy.OnlineStatus GetOnlineStatus(Buddy buddy)
        {
            if (disposed)
            {
                return Buddy.OnlineStatus.Unknown;
            }

            // Same single-read pattern. UNKNOWN covers both a disposed connection and a missing
            // buddy object.
            SkypeBuddy lockBuddy = m_Buddy;
            if (lockBuddy != null)
            {
                return lockBuddy.GetOnlineStatus(buddy);
            }

            return Buddy.OnlineStatus.Unknown;
        }

        /// <summary>
        /// Get the online status for a contact
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual Buddy.OnlineStatus GetOnlineStatus(string handle)
        {
            if (disposed)
            {
                return Buddy.OnlineStatus.Unknown;
            }

            SkypeBuddy lockBuddy = m_Buddy;
            if (lockBuddy != null)
            {
                return lockBuddy.GetOnlineStatus(handle);
            }

            return Buddy.OnlineStatus.Unknown;
        }

        /// <summary>
        /// Check whether a contact is connectable (i.e. set to get skype calls from
        /// people NOT personally on their contact list in skype).
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual bool IsConnectable(Buddy buddy)
        {
            if (disposed)
            {
                return false;
            }

            // Same single-read pattern. A disposed connection or a missing buddy object reads as
            // not connectable.
            SkypeBuddy lockBuddy = m_Buddy;
            if (lockBuddy != null)
            {
                return lockBuddy.IsConnectable(buddy);
            }

            return false;
        }

        /// <summary>
        /// Check whether a contact is connectable (i.e. set to get skype calls from
        /// people NOT personally on their contact list in skype).
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual bool IsConnectable(string handle)
        {
            if (disposed)
            {
                return false;
            }

            SkypeBuddy lockBuddy = m_Buddy;
            if (lockBuddy != null)
            {
                return lockBuddy.IsConnectable(handle);
            }

            return false;
        }

        /// <summary>
        /// Get more info about a contact
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public virtual Buddy GetBuddyInfo(string handle)
        {
            if (disposed)
            {
                return null;
            }

            SkypeBuddy lockBuddy = m_Buddy;
            if (lockBuddy != null)
            {
                return lockBuddy.GetBuddyInfo(handle);
            }

            return null;
        }

        public virtual int TxBufferSize
        {
            get
            {
                return m_TxBufferSize;
            }
            set
            {
                m_TxBufferSize = value;
            }
        }

        public Skype SkypeObj
        {
            get
            {
                return m_Skype;
            }
        }
        #endregion

        #region Internal

        #endregion

        #region Private
        #region Properties
        /// <summary>
        /// Check the object is not being or have been disposed
        /// </summary>
        /// <returns></returns>
        private bool disposed
        {
            get
            {
                // Monitor.Enter uses the Mutex only as a plain monitor object, not as the OS
                // mutex. lockFree makes Monitor.Exit run only if Enter succeeded. A null
                // m_DisposeMutex makes Enter throw, so it must be set before any public member is
                // used.
                bool lockFree = false;
                bool isDisposed = false;
                
                try
                {
                    Monitor.Enter(m_DisposeMutex);
                    lockFree = true;
                    isDisposed = m_Disposed;
                }
                finally
                {
                    if (lockFree)
                    {
                        Monitor.Exit(m_DisposeMutex);
                    }
                }

                return isDisposed;
            }
        }
        #endregion

        #region Skype callback event handlers

        /// <summary>
        /// Called by skype to set the status
        /// </summary>
        /// <param name="Status"></param>
        private void skype_UserStatus(TUserStatus Status)
        {
            // Only transitions raise a callback, so repeats of the same status are silent. A
            // disposed connection ignores status events altogether.
            if (!disposed)
            {
                try
                {
                    switch (Status)
                    {
                        // Notes:
                        // - On connection the user status returns ONLINE. It will always do this 
                        //   once on startup but that doesn't always mean we are actually been connected to skype
                        //   (User may be logged off).
                        // - Skype doesn't automatically reconnect so we just leave it to the user
                        //   to restart it.
                        case TUserStatus.cusLoggedOut:
                        case TUserStatus.cusOffline:
                            // Notify that we've logged off the local client
                            if (m_UserLoggedOn)
                            {
                                m_UserLoggedOn = false;
                                // Logging off is reported as CONNECTING, not NOT_CONNECTED.
                                signalStatusCallback(ILocalConnection.LocalConnectionStatus.Connecting);
                            }
                            break;
                        default:
                            if (m_UserLoggedOn == false)
                            {
                                m_UserLoggedOn = true;
                                // The logged-on flag is always set, but CONNECTED is signalled
                                // only when the client is connected and the application object
                                // exists. Otherwise the change is recorded silently.
                                if (m_SkypeConnected && m_ApplicationCreated)
                                {
                                    signalStatusCallback(ILocalConnection.LocalConnectionStatus.Connected);
                                }
                            }
                            break;
                    }

                }
                catch (Exception)
                {
                    // Bad practice to catch all, but we are calling from unmanaged code, so need to prevent exceptions going further
                    // should normally be from dodgy casts.
                }
            }
        }

        /// <summary>
        /// Some Skype errors are returned outside of command replies.  We'll debug log those...
        /// </summary>
        /// <param name="pCommand"></param>
        /// <param name="number"></param>
        /// <param name="description"></param>
        private void skype_Error(Command pCommand, int number, string description)
        {
            if (!disposed)
            {
                try
                {
                    // A null description logs nothing.
                    if (description != null)
                    {
                        string message = "SkypeConnection.skype_Error: " + description;
                        DiagHelper.LogMessage(DiagSeverity.WARNING, message);
                    }
                }
                catch (Exception)
                {
                    // Bad practice to catch all, but we are calling from unmanaged code, so need to prevent exceptions going further
                    // should normally be from dodgy casts.
                }
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Used for translating skype connection status to the IComm generic equivalent
        /// </summary>
        /// <param name="skypeStatus"></param>
        /// <returns></returns>
        static private ILocalConnection.LocalConnectionStatus convertStatus(TAttachmentStatus skypeStatus)
        {
            // The switch is on the int value, so any value not listed falls to STATUS_UNKNOWN.
            // Available maps to INITIALISING, and both NotAvailable and Unknown map to
            // NOT_CONNECTED.
            switch ((int)skypeStatus)
            {
                case (int)TAttachmentStatus.apiAttachAvailable:
                    return ILocalConnection.LocalConnectionStatus.Available;
                case (int)TAttachmentStatus.apiAttachSuccess:
                    return ILocalConnection.LocalConnectionStatus.Connected;
                case (int)TAttachmentStatus.apiAttachNotAvailable:
                    return ILocalConnection.LocalConnectionStatus.NoConnectionAvailable;
                case (int)TAttachmentStatus.apiAttachRefused:
                    return ILocalConnection.LocalConnectionStatus.Refused;
                case (int)TAttachmentStatus.apiAttachPendingAuthorization:
                    return ILocalConnection.LocalConnectionStatus.PendingUserAuthorisation;
                case (int)TAttachmentStatus.apiAttachUnknown:
                    return ILocalConnection.LocalConnectionStatus.NoConnectionAvailable;
                default:
                    return ILocalConnection.LocalConnectionStatus.Unknown;
            }
        }
        #endregion
        #endregion
    }

    #endregion 
}
