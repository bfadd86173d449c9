using System;
using System.IO;
using System.Threading;
using IComm;
using SkypeComm;
using SKYPE4COMLib;
using Xunit;

namespace Zalmelia.Tests
{
    // Two users' ends in one process, each a SkypeConnection with a TxRxProxy as PeerCommManager
    // sets them up, over the loopback Skype stand-in.
    public class PeerTransportTests : IDisposable
    {
        private const int Timeout = 10000;
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_peer_" + Guid.NewGuid().ToString("N"));
        private SkypeConnection m_Alice, m_Bob;
        private TxRxProxy m_AliceProxy, m_BobProxy;

        public PeerTransportTests()
        {
            Directory.CreateDirectory(m_Dir);
            m_Alice = connect("handle alice Alice\ncontact bob Bob\ncontact carol Carol\n");
        }

        public void Dispose()
        {
            foreach (TxRxProxy p in new TxRxProxy[] { m_AliceProxy, m_BobProxy })
                if (p != null) p.Close();
            m_Alice.Dispose();
            if (m_Bob != null) m_Bob.Dispose();
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", null);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", null);
            Directory.Delete(m_Dir, true);
        }

        private SkypeConnection connect(string profile)
        {
            string file = Path.Combine(m_Dir, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, profile);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", m_Dir);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", file);
            SkypeConnection connection = new SkypeConnection(10000, new SkypeClass());
            Assert.True(connection.LoadCommsSystem(Timeout, 100));
            Assert.Equal(ILocalConnection.LocalConnectionStatus.Connected, connection.ConnectSync(Timeout, 100, true, false, false));
            return connection;
        }

        private static TxRxProxy createProxy(ICommPeer peer)
        {
            TxRxProxy proxy = new TxRxProxy();
            Assert.True(proxy.Initialise(peer, null, Timeout, 2000, 3));
            Assert.Equal(ICommChannel.ChannelConnectState.Connected, proxy.CreateChannelSync(Timeout, 100));
            return proxy;
        }

        [Fact]
        public void PeersConnectExchangeCtrlMsgsAndSendAFile()
        {
            m_Bob = connect("handle bob Bob\ncontact alice Alice\n");
            m_Bob.ConnectionRequestCallback = delegate (ICommPeer peer)
            {
                m_BobProxy = createProxy(peer);
                return peer.PeerHandle == "alice";
            };
            Assert.Equal(Buddy.OnlineStatus.Online, m_Alice.GetOnlineStatus("bob"));
            ICommPeer alicePeer = m_Alice.AddPeerConnection("bob");
            Assert.Equal(ICommPeer.PeerConnectionStatus.Connected, alicePeer.PeerConnectSync("bob", Timeout, 100, false));
            m_AliceProxy = createProxy(alicePeer);

            // control message and its answer on the control channel
            PeerMsg req = new PeerMsg(PeerMsg.Msg.UserReq, 7, 3);
            req.Param1 = 42;
            req.Buffer = new byte[] { 1, 2, 3 };
            Assert.Equal(ICommCtrlMsg.TxResult.Success, m_AliceProxy.SendCtrlMsg(0, req, true, Timeout));
            PeerMsg got;
            Assert.Equal(ICommCtrlMsg.RxResult.Success, m_BobProxy.WaitForMsg(0, new PeerMsg.Msg[] { PeerMsg.Msg.UserReq }, Timeout, out got, true));
            Assert.Equal(42u, got.Param1);
            Assert.Equal(new byte[] { 1, 2, 3 }, got.Buffer);
            PeerMsg rsp = new PeerMsg(PeerMsg.Msg.UserRsp, got.MsgId, 0);
            rsp.Result = PeerMsg.MsgResult.Failure;
            Assert.Equal(ICommCtrlMsg.TxResult.Success, m_BobProxy.SendCtrlMsg(0, rsp, true, Timeout));
            Assert.Equal(ICommCtrlMsg.RxResult.Success, m_AliceProxy.WaitForMsg(0, new PeerMsg.Msg[] { PeerMsg.Msg.UserRsp }, Timeout, out got, true));
            Assert.Equal(PeerMsg.MsgResult.Failure, got.Result);

            // a file in several chunks arrives byte for byte, with its info
            byte[] content = new byte[55555];
            new Random(5).NextBytes(content);
            string src = Path.Combine(m_Dir, "src.bin"), dst = Path.Combine(m_Dir, "in", "dst.bin");
            File.WriteAllBytes(src, content);
            byte[] info = null;
            m_BobProxy.FileStartCallback += delegate (ICommPeer peer, int channelId, PeerMsg msg)
            {
                info = msg.Buffer;
                m_BobProxy.SetCurrentFilename(channelId, dst);
                return PeerMsg.MsgResult.Success;
            };
            ICommRx.GetFileResult rxResult = ICommRx.GetFileResult.Unknown, lastRx;
            Thread receiver = new Thread(delegate () { rxResult = m_BobProxy.GetFile(100, Timeout, out lastRx); });
            receiver.Start();
            ICommTx.SendFileResult lastTx;
            Assert.Equal(ICommTx.SendFileResult.Success, m_AliceProxy.SendFile(100, src, new byte[] { 9 }, out lastTx));
            Assert.True(receiver.Join(Timeout));
            Assert.Equal(ICommRx.GetFileResult.Success, rxResult);
            Assert.Equal(new byte[] { 9 }, info);
            Assert.Equal(content, File.ReadAllBytes(dst));

            // the watchdog's ping/pong tells Alice which of Bob's channels are in use, and their session
            m_AliceProxy.SetLocalChannelState(100, true);
            m_BobProxy.SetLocalChannelState(100, true);
            m_BobProxy.StartSession(100, 5);
            ushort session = 0;
            for (int i = 0; i < 80 && !m_AliceProxy.GetRemoteChannelState(100, out session); i++)
                Thread.Sleep(100);
            Assert.Equal(5, session);
        }

        [Fact]
        public void PartnerNotOnlineIsNotConnectable()
        {
            Assert.Equal(Buddy.OnlineStatus.Offline, m_Alice.GetOnlineStatus("carol"));
            ICommPeer peer = m_Alice.AddPeerConnection("carol");
            Assert.Equal(ICommPeer.PeerConnectionStatus.NotConnectable, peer.PeerConnectSync("carol", Timeout, 100, false));
            Assert.Equal(ICommPeer.PeerConnectionStatus.TimedOut, peer.PeerConnectSync("carol", 300, 100, true));
        }
    }
}
