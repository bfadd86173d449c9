/*
 * Keeps a peer link alive by exchanging ping and pong control messages through the proxy, and
 * reports failures to an optional callback. ping sends a Ping carrying the next message id. pong
 * answers a given id with a serialized snapshot of the local active channels and their current
 * session ids. processPong applies a peer's snapshot to the local remote-channel state. Send
 * failures raise TxFailed unless an abort has been requested, so stopping the thread does not
 * produce failure reports.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography;
using ElvaTor;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;


namespace IComm
{
	public partial class ConnectionWatchdog : ZalmeliaThread
	{
		private bool m_PongReceived = false;
		private ICommTxRxProxy m_Proxy;
		private Int32 m_ChannelId;
		private Int32 m_RxTimeoutInMilliseconds;
		private Int32 m_TxTimeoutInMilliseconds;
        private ConnectionWatchdogDelegate m_WatchdogStatusCallback = null;
		/// <summary>
		/// May stay null; signalWatchdogStatus skips the call then, and otherwise invokes it
		/// synchronously on whichever thread reported the status.
		/// </summary>
		public ConnectionWatchdogDelegate WatchdogStatusCallback
		{
			get { return m_WatchdogStatusCallback; }
			set { m_WatchdogStatusCallback = value; }
		}

		public delegate void ConnectionWatchdogDelegate(WatchdogStatus status);
		public enum WatchdogStatus
		{
			Timeout = 0,
			TxFailed = 1,
			WaitFailed = 2,
		}
		/// <summary>
		/// Post-incremented by ping, so the first ping carries id 0.
		/// </summary>
		private UInt16 m_MsgId;

		[return: MarshalAs(UnmanagedType.U1)] 
        private bool ping()
		{
			PeerMsg pingMsg = new PeerMsg(PeerMsg.Msg.Ping, m_MsgId++, 0);
			// Any result other than Success counts as a failed ping.
			if (m_Proxy.SendCtrlMsg(m_ChannelId, pingMsg, true, m_TxTimeoutInMilliseconds) != ICommCtrlMsg.TxResult.Success)
			{
				if (AbortRequested == false)
					signalWatchdogStatus(WatchdogStatus.TxFailed);
				return false;
			}
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)] 
		private bool pong(UInt16 msgId)
		{
			MemoryStream srMsgBuffer;
			BinaryFormatter formatter;

			// build messages
			formatter = new BinaryFormatter();
			srMsgBuffer = new MemoryStream();
			// A null list ends the reply without sending anything and without raising a status.
			List<byte> activeChannels = m_Proxy.GetActiveChannelsList();
			if (activeChannels == null)
				return false;
			List<UInt16> activeChannelSessions = new List<UInt16>();
			// Sessions are added in the same order as the channels, so index i pairs a channel
			// with its session; processPong relies on this pairing.
			foreach (byte channelId in activeChannels)
			{
				ushort activeChannelSession = m_Proxy.GetCurrentSession(channelId);
				activeChannelSessions.Add(activeChannelSession);
			}
			ProxyMsgs.PongMsg pongMsg = new ProxyMsgs.PongMsg(activeChannels, activeChannelSessions);
			formatter.Serialize(srMsgBuffer, pongMsg);
			PeerMsg respMsg = new PeerMsg(PeerMsg.Msg.Pong, msgId, (Int32)srMsgBuffer.Length);
			// GetBuffer returns the stream's whole internal array, which can be longer than the
			// data, so only Length bytes are copied.
			Array.Copy(srMsgBuffer.GetBuffer(), 0, respMsg.Buffer, 0, (Int32)srMsgBuffer.Length);
			if (m_Proxy.SendCtrlMsg(m_ChannelId, respMsg, true, m_TxTimeoutInMilliseconds) != ICommCtrlMsg.TxResult.Success)
			{
				if (AbortRequested == false)
					signalWatchdogStatus(WatchdogStatus.TxFailed);
				return false;
			}
			return true;
		}

		private void signalWatchdogStatus(WatchdogStatus status)
		{
			if (m_WatchdogStatusCallback != null)
				m_WatchdogStatusCallback(status);
		}

		private void processPong(PeerMsg respMsg)
		{
			ProxyMsgs.PongMsg pongMsg = (ProxyMsgs.PongMsg)StringUtils.BinDeserialize(respMsg.Buffer);
			List<byte> localActiveChannels = m_Proxy.GetActiveChannelsList();
			// With no local list, no remote state is changed.
			if (localActiveChannels != null)
			{
				foreach (byte localChannelId in localActiveChannels)
				{
					int i = 0;
					int nChannels = pongMsg.ActiveChannels.Length;
					// Linear search of the peer's list; i reaches nChannels only when the channel
					// is absent. Example: local [1,2], peer channels [2] with sessions [7] gives
					// channel 1 → (false, 0) and channel 2 → (true, 7).
					for (; i < nChannels; i++)
					{
						if (pongMsg.ActiveChannels[i] == localChannelId)
						{
							m_Proxy.SetRemoteChannelState(localChannelId, true, pongMsg.ActiveChannelSessionIds[i]);
							break;
						}
					}
					if (i == nChannels)
						m_Proxy.SetRemoteChannelState(localChannelId, false, 0);
				}
			}
		}
	}
}
