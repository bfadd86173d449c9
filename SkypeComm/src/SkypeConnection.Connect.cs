using System;
using System.Collections.Generic;
using System.Threading;

using ElvaTor;
using IComm;

using SKYPE4COMLib;

namespace SkypeComm
{
    public partial class SkypeConnection
    {
        /// <summary>
        /// Takes the given client object (or makes one) and listens to its events; nothing is
        /// attached yet.
        /// </summary>
        private void initialise(int txBufferSize, Skype skypeObj)
        {
            m_DisposeMutex = new Mutex(false);
            m_CallbackMutex = new Mutex(false);
            m_PeerConnections = new List<ICommPeer>();
            m_RetryLimit = defaultRetryCount;
            m_RetryInterval = defaultRetryInterval;
            m_TxBufferSize = txBufferSize > 0 ? txBufferSize : SkypeInitialBlockSize;
            m_Skype = skypeObj != null ? skypeObj : new SkypeClass();
            m_ISkype = m_Skype;

            _ISkypeEvents_Event events = (_ISkypeEvents_Event)m_Skype;
            events.AttachmentStatus += skype_AttachmentStatus;
            events.UserStatus += skype_UserStatus;
            events.Error += skype_Error;
            events.ApplicationStreams += skype_ApplicationStreams;
            events.ApplicationReceiving += skype_ApplicationReceiving;
        }

        public virtual ILocalConnection.LocalConnectionStatus CurrentStatus
        {
            get
            {
                if (disposed)
                    return ILocalConnection.LocalConnectionStatus.Disconnected;
                if (!m_SkypeConnected)
                    return convertStatus(m_ISkype.AttachmentStatus);
                if (!m_UserLoggedOn)
                    return ILocalConnection.LocalConnectionStatus.UserOffline;
                return m_ApplicationCreated ? ILocalConnection.LocalConnectionStatus.Connected
                    : ILocalConnection.LocalConnectionStatus.Available;
            }
        }

        public virtual bool CommsAvailable
        {
            get { return CurrentStatus == ILocalConnection.LocalConnectionStatus.Connected; }
        }

        /// <summary>
        /// Attach to the running client and see whether its user is logged on.
        /// </summary>
        public virtual bool LoadCommsSystem(int totalTimeoutInMilliseconds, int retryInterval)
        {
            if (disposed)
                return false;
            DateTime end = DateTime.UtcNow.AddMilliseconds(totalTimeoutInMilliseconds);
            while (!attach())
            {
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(Math.Max(retryInterval, 10));
            }
            return true;
        }

        public virtual bool UnloadCommsSystem(int totalTimeoutInMilliseconds, int retryInterval)
        {
            bool result = DisconnectSync();
            m_SkypeConnected = false;
            return result;
        }

        public virtual ILocalConnection.LocalConnectionStatus ConnectSync(int totalTimeoutInMilliseconds, int retryInterval)
        {
            return ConnectSync(totalTimeoutInMilliseconds, retryInterval, true, true, true);
        }

        /// <summary>
        /// Attach, then create the application so peers can connect. Stages not waited for end the
        /// call as soon as they are found missing.
        /// </summary>
        public virtual ILocalConnection.LocalConnectionStatus ConnectSync(int totalTimeoutInMilliseconds, int retryInterval,
            bool waitForAppToAttachToSkype, bool waitForSkypeToConnect, bool waitForUserToLogon)
        {
            if (disposed)
                return ILocalConnection.LocalConnectionStatus.Disconnected;
            if (m_ApplicationCreated && m_SkypeConnected && m_UserLoggedOn)
                return ILocalConnection.LocalConnectionStatus.AlreadyConnected;
            DateTime end = DateTime.UtcNow.AddMilliseconds(totalTimeoutInMilliseconds);
            while (true)
            {
                if (attach() && m_UserLoggedOn && !m_ApplicationCreated)
                    createApplication();
                ILocalConnection.LocalConnectionStatus status = CurrentStatus;
                if (status == ILocalConnection.LocalConnectionStatus.Connected)
                    return status;
                if ((!m_SkypeConnected && !waitForAppToAttachToSkype)
                    || (m_SkypeConnected && !m_UserLoggedOn && !waitForUserToLogon)
                    || (status == ILocalConnection.LocalConnectionStatus.NoConnectionAvailable && !waitForSkypeToConnect))
                    return status;
                if (DateTime.UtcNow >= end)
                    return status == ILocalConnection.LocalConnectionStatus.PendingUserAuthorisation
                        ? ILocalConnection.LocalConnectionStatus.AllowTimeout : ILocalConnection.LocalConnectionStatus.TimedOut;
                Thread.Sleep(Math.Max(retryInterval, 10));
            }
        }

        /// <summary>
        /// Retries the connect on the attach timer, up to retryCount times.
        /// </summary>
        public virtual ILocalConnection.LocalConnectionStatus ConnectAsync(int retryInterval, int retryCount)
        {
            if (disposed)
                return ILocalConnection.LocalConnectionStatus.Disconnected;
            m_RetryInterval = retryInterval > 0 ? retryInterval : defaultRetryInterval;
            m_RetryLimit = retryCount > 0 ? retryCount : defaultRetryCount;
            m_RetryCount = 0;
            m_AsyncConnectOutstanding = true;
            if (m_AttachTimer == null)
            {
                m_AttachTimer = new System.Windows.Forms.Timer();
                m_AttachTimer.Tick += attachTimer_Tick;
            }
            m_AttachTimer.Interval = m_RetryInterval;
            m_AttachTimer.Start();
            return ILocalConnection.LocalConnectionStatus.Connecting;
        }

        /// <summary>
        /// Drops every peer connection and takes the application down; the client stays attached.
        /// </summary>
        public virtual bool DisconnectSync()
        {
            if (m_AttachTimer != null)
                m_AttachTimer.Stop();
            m_AsyncConnectOutstanding = false;
            List<ICommPeer> peers;
            lock (m_PeerConnections)
            {
                peers = new List<ICommPeer>(m_PeerConnections);
                m_PeerConnections.Clear();
            }
            foreach (ICommPeer peer in peers)
                ((SkypePeer)peer).Dispose();
            if (m_ApplicationCreated)
            {
                m_ApplicationCreated = false;
                m_SkypeApp.Delete();
                signalStatusCallback(ILocalConnection.LocalConnectionStatus.Disconnected);
            }
            return true;
        }

        public virtual bool RemovePeerConnection(ICommPeer connection)
        {
            bool found;
            lock (m_PeerConnections)
            {
                found = m_PeerConnections.Remove(connection);
            }
            if (found)
                ((SkypePeer)connection).Dispose();
            return found;
        }

        private SkypePeer addPeerConnection(string handle, ApplicationStream stream, bool incoming)
        {
            SkypePeer peer = new SkypePeer(this, m_Skype, m_SkypeApp, handle, stream, m_TxBufferSize);
            lock (m_PeerConnections)
            {
                m_PeerConnections.Add(peer);
            }
            DiagHelper.LogMessage(DiagSeverity.INFO, "SkypeConnection: " + (incoming ? "incoming" : "outgoing") + " peer " + handle);
            return peer;
        }

        private void signalStatusCallback(ILocalConnection.LocalConnectionStatus status)
        {
            ILocalConnection.LocalConnectionStatusDelegate callback = m_StatusCallback;
            if (callback != null)
                callback(status);
            foreach (SkypePeer peer in peerSnapshot())
                peer.LocalConnectionStatusCallback(status);
        }

        private List<ICommPeer> peerSnapshot()
        {
            lock (m_PeerConnections)
            {
                return new List<ICommPeer>(m_PeerConnections);
            }
        }

        // Attaches to the client when not attached yet; true once attached
        private bool attach()
        {
            if (!m_SkypeConnected)
            {
                try
                {
                    m_ISkype.Attach(5, true);
                }
                catch (Exception e)
                {
                    m_LastException = e;
                }
                m_SkypeConnected = m_ISkype.AttachmentStatus == TAttachmentStatus.apiAttachSuccess;
                if (m_SkypeConnected)
                    m_UserLoggedOn = m_ISkype.CurrentUserStatus != TUserStatus.cusLoggedOut
                        && m_ISkype.CurrentUserStatus != TUserStatus.cusOffline;
            }
            return m_SkypeConnected;
        }

        private void createApplication()
        {
            try
            {
                m_SkypeApp = m_ISkype.get_Application(ralbeVellicationNameForSkype);
                m_SkypeApp.Create();
                m_Buddy = new SkypeBuddy(m_Skype, m_SkypeApp);
                m_ApplicationCreated = true;
                m_PreviouslyConnected = true;
                signalStatusCallback(ILocalConnection.LocalConnectionStatus.Connected);
            }
            catch (Exception e)
            {
                m_LastException = e;
                signalStatusCallback(ILocalConnection.LocalConnectionStatus.ApplicationConnectionFailed);
            }
        }

        private void attachTimer_Tick(object sender, EventArgs e)
        {
            m_RetryCount++;
            ILocalConnection.LocalConnectionStatus status = ConnectSync(0, 0, false, false, false);
            if (status == ILocalConnection.LocalConnectionStatus.Connected || m_RetryCount >= m_RetryLimit)
            {
                m_AttachTimer.Stop();
                m_AsyncConnectOutstanding = false;
            }
        }

        #region Skype callback event handlers
        private void skype_AttachmentStatus(TAttachmentStatus status)
        {
            if (!disposed)
            {
                m_SkypeConnected = status == TAttachmentStatus.apiAttachSuccess;
                signalStatusCallback(convertStatus(status));
            }
        }

        /// <summary>
        /// The application's streams changed: a stream a connecting peer waits for is handed to it,
        /// any other new stream is a peer asking to connect, and peers whose stream is gone are told.
        /// </summary>
        private void skype_ApplicationStreams(SKYPE4COMLib.Application app, ApplicationStreamCollection streams)
        {
            if (disposed || m_SkypeApp == null || app.Name != ralbeVellicationNameForSkype)
                return;
            try
            {
                List<ICommPeer> peers = peerSnapshot();
                List<ApplicationStream> current = new List<ApplicationStream>();
                foreach (ApplicationStream stream in streams)
                {
                    current.Add(stream);
                    if (IsStreamOwned(stream.PartnerHandle, SkypePeer.GetStreamIdFromSkypeHandle(stream.Handle)))
                        continue;
                    bool adopted = false;
                    foreach (SkypePeer peer in peers)
                        if (!adopted && peer.AdoptStream(stream))
                            adopted = true;
                    if (adopted)
                        continue;
                    ILocalConnection.ConnectionRequestDelegate request = m_ConnectionRequestCallback;
                    if (request == null)
                    {
                        stream.Disconnect();
                        continue;
                    }
                    SkypePeer incoming = addPeerConnection(stream.PartnerHandle, stream, true);
                    if (!request(incoming))
                        RemovePeerConnection(incoming);
                }
                foreach (SkypePeer peer in peers)
                    peer.CheckStream(current);
            }
            catch (Exception e)
            {
                m_LastException = e;
                DiagHelper.LogException(DiagSeverity.WARNING, "SkypeConnection.skype_ApplicationStreams", e);
            }
        }

        private void skype_ApplicationReceiving(SKYPE4COMLib.Application app, ApplicationStreamCollection streams)
        {
            if (disposed || app.Name != ralbeVellicationNameForSkype)
                return;
            foreach (ApplicationStream stream in streams)
            {
                int streamId = SkypePeer.GetStreamIdFromSkypeHandle(stream.Handle);
                foreach (SkypePeer peer in peerSnapshot())
                {
                    if (peer.StreamId == streamId && peer.PeerHandle == stream.PartnerHandle)
                        peer.Receive(stream);
                }
            }
        }
        #endregion
    }
}
