/*
 * Runs the sending side of a peer file transfer for one channel and session pair. initialise
 * attaches control-message and connection-status handlers to the proxy, resets the channel and
 * then starts the session. Files go out through sendFile, which reports Started and then Success
 * or Failed through the file callback. Incoming Stop, Suspend and Resume messages are applied to
 * both the proxy channel and the base thread, and SendTaskEnd marks normal completion and hands
 * off to endTask on a background thread. All response messages take their ids from the shared
 * m_MsgId counter.
 */
using System;
using IComm;
using ElvaTor;
using ZalvoRix;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Threading;
using LanleVik;

namespace BackupTasks
{
	public partial class PeerRestoreTask : ZalmeliaThread
	{
		static long m_MaxPercentageDone = 100000000;
		public enum FileProgress { Started, Success, Failed };

		public delegate void FileBkupDelegate(FileProgress progress,
											  string fullSrcPathAndFilename,
											  string fullBkupPathAndFilename,
											  Exception exception,
											  long filesize);
		public delegate void ProgressDelegate(uint percentageComplete);

		int m_ChannelId;
		BackupIndex m_BkupIndex;			// Destination index being built up
		FileBkupDelegate m_SignalFileBkup;	// Event handler to signal backed up file
		ProgressDelegate m_SignalProgress;	// Event handler to signal backup progress
		ICommTxRxProxy m_Proxy;				// Source of backup files
		long m_PeerTimeout;
		long m_Progress;

		bool m_NormalCompletion;
		UInt16 m_MsgId = 0;

		Thread m_EndTaskThread;

		string m_BkupIndexFilename;		// Name of destination index
		string m_BkupFilesPath;

		bool m_CallbackPreviouslyFailed;
		int m_WaitForRequestTimeInMilliseconds;

		UInt16 m_SessionId;

		public int FilesSent
		{
			get { return m_FilesSent; }
		}

		public bool NormalCompletion
		{
			get { return m_NormalCompletion; }
		}

		/// <summary>
		/// A stop the remote side asked for is always passed on as non-local, whatever the caller
		/// says. The proxy is read once into a local, so the null test and the Abort call see the
		/// same reference.
		/// </summary>
		public override void Stop(bool localCall)
		{
			if (RemoteAbortRequested)
			{
				localCall = false;
			}
			base.Stop(localCall);
			{
				ICommTxRxProxy proxy;

				if ((proxy = m_Proxy) != null)
					((ICommProxyCommon)proxy).Abort(m_ChannelId, localCall);
			}
		}
		/// <summary>
		/// The proxy channel is resumed before the base thread, and localCall is passed for both of
		/// the proxy's flags.
		/// </summary>
		public override void Resume(bool localCall)
		{
			{
				ICommTxRxProxy proxy;

				if ((proxy = m_Proxy) != null)
					((ICommProxyCommon)proxy).Resume(m_ChannelId,
													 localCall,
													 localCall);
			}
			base.Resume(localCall);
		}
		public override void Suspend(bool localCall)
		{
			{
				ICommTxRxProxy proxy;

				if ((proxy = m_Proxy) != null)
					((ICommProxyCommon)proxy).Suspend(m_ChannelId, localCall);
			}
			base.Suspend(localCall);
		}

		/// <summary>
		/// True if either the proxy channel or the base thread reports being suspended.
		/// </summary>
		public override bool Suspended
		{
			get 
			{
				{
					ICommTxRxProxy proxy;

					if (((proxy = m_Proxy) != null &&
						 ((ICommProxyCommon)proxy).IsSuspended(m_ChannelId)) ||
						 base.Suspended)
						return true;
				}
				return false;
			}
		}

		void initialise(BackupIndex bkupIndex,
						FileBkupDelegate fileBkupDelegate,
						ProgressDelegate progressDelegate,
						ICommTxRxProxy proxy,
						int channelId,
						long peerTimeout,
						UInt16 sessionId)
		{
			m_CallbackPreviouslyFailed = false;
			m_ChannelId = channelId;

			m_Progress = 0;
			m_BkupIndex = bkupIndex;
			m_Proxy = proxy;

			m_MsgId = 0;
			m_NormalCompletion = false;
			m_SessionId = sessionId;

			if (fileBkupDelegate != null)
				m_SignalFileBkup += fileBkupDelegate;
			
			if (progressDelegate != null)
				m_SignalProgress += progressDelegate;
			if (m_Proxy == null)
				throw new ArgumentNullException("TxProxy not specified");

			// Both -1 and 0 mean "use the proxy's own PeerTimeout"; for example, 5000 gives a 5000
			// ms wait, while 0 falls back to m_Proxy.PeerTimeout.
			if (peerTimeout != -1 && peerTimeout != 0)
				m_WaitForRequestTimeInMilliseconds = (int)peerTimeout;
			else
				m_WaitForRequestTimeInMilliseconds = (int)m_Proxy.PeerTimeout;

			m_PeerTimeout = m_WaitForRequestTimeInMilliseconds;
			
			// Handlers are attached before the channel is reset and the session is started, so
			// messages that follow the start reach onCtrlMsg and the status handler.
			m_Proxy.PeerRxDelegate += new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);

			m_Proxy.Peer.PeerConnectionStatusDelegate += new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);

			m_Proxy.Reset(m_ChannelId);

			TaskInitialised = true;
			TaskStarted = false;
			TaskCompleted = false;

			m_Proxy.StartSession(m_ChannelId, m_SessionId);
		}


		/// <summary>
		/// Any result other than Success becomes an exception, so the single catch reports Failed,
		/// records it in m_LastException and returns false. If the Started callback itself throws,
		/// the Failed report is silent because m_CallbackPreviouslyFailed is already set.
		/// </summary>
		bool sendFile(string fullBkupPathAndFilename,
					  byte[] fileData)
		{
			try
			{
				signalFileBkup(FileProgress.Started, fullBkupPathAndFilename, fullBkupPathAndFilename, null, 0);

				ICommTx.SendFileResult result;
				ICommTx.SendFileResult detailResult;
				result = m_Proxy.SendFile(m_ChannelId, fullBkupPathAndFilename, fileData, out detailResult);

				if (result != ICommTx.SendFileResult.Success)
				{
					throw new ZalmeliaException("Failed to send file:" +
											 fullBkupPathAndFilename +
											 " :" +
											 result.ToString() +
											 ":" +
											 detailResult.ToString());
				}
				
				signalFileBkup(FileProgress.Success, fullBkupPathAndFilename, fullBkupPathAndFilename, null, 0);
				return true;
			}
			catch (Exception e)
			{
				signalFileBkup(FileProgress.Failed, fullBkupPathAndFilename, fullBkupPathAndFilename, e, 0);
				m_LastException = e;

				return false;
			}
		}

		/// <summary>
		/// Both callbacks share one latch. After either throws, the flag is set, the task is
		/// stopped, the exception is rethrown, and neither callback fires again.
		/// </summary>
		void signalFileBkup(FileProgress progress,
							string fullSrcPathAndFilename,
							string fullBkupPathAndFilename,
							Exception exception,
							long filesize)
		{
			try
			{
				if (m_SignalFileBkup != null && !m_CallbackPreviouslyFailed)
				{
					m_SignalFileBkup(progress,
									 fullSrcPathAndFilename,
									 fullBkupPathAndFilename,
									 exception,
									 filesize);
				}
			}
			catch (Exception e)
			{
				m_LastException = e;
				m_CallbackPreviouslyFailed = true;
				Stop();
				throw;
			}
		}

		void signalProgress(UInt32 percentageComplete)
		{
			try
			{
				if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
				{
					m_SignalProgress(percentageComplete);
				}
			}
			catch (Exception e)
			{
				m_LastException = e;
				m_CallbackPreviouslyFailed = true;
				Stop();
				throw;
			}
		}

		void onCtrlMsg(				ICommPeer peer, 
									int channelId,
									PeerMsg msg)
		{
			// Messages for any other channel or session are ignored.
			if (channelId == m_ChannelId && msg.SessionId == m_SessionId)
			{
				if (msg.MsgType == PeerMsg.Msg.Stop)
				{
					// false marks these as remote requests, which Stop, Suspend and Resume pass on
					// to the proxy.
					Stop(false);
				}
				else if (msg.MsgType == PeerMsg.Msg.Suspend)
				{
					Suspend(false);
				}
				else if (msg.MsgType == PeerMsg.Msg.Resume)
				{
					Resume(false);
				}
				else if (msg.MsgType == PeerMsg.Msg.SendTaskEnd)
				{
					// m_NormalCompletion is set before endTask starts, and endTask runs on its own
					// background thread so this handler returns without waiting for it.
					m_NormalCompletion = true;
					ResumeNoMsging();

					m_EndTaskThread = new Thread(endTask);
					m_EndTaskThread.Name = Name + "EndTask";
					m_EndTaskThread.IsBackground = true;
					m_EndTaskThread.Start();
				}
			}
		}

		void onPeerConnectionStatusChanaged(ICommPeer peer,
											ICommPeer.PeerConnectionStatus status)
		{
			// On any status other than Connected, both local and remote suspends are cleared on
			// the proxy channel and the base thread, so the task is not left waiting suspended for
			// a gone peer.
			if (status != ICommPeer.PeerConnectionStatus.Connected)
			{
				m_Proxy.Resume(m_ChannelId, true, false);
				m_Proxy.Resume(m_ChannelId, false, false);
				base.Resume(false);
				base.Resume(true);
			}
		}

		bool peerSendMsg(PeerMsg msg, int timeout)
		{
			// Only TxSuccess counts as sent; every other result yields false.
			return (m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout)
									== ICommCtrlMsg.TxResult.TxSuccess
									? true : false);
		}

		/// <summary>
		/// With null data, an empty response of size 0 is sent. Otherwise the bytes are copied into
		/// msg.Buffer, so 512 bytes give DataSize 512. Each call uses one id, and the UInt16
		/// counter wraps from 65535 to 0 in the default unchecked context.
		/// </summary>
		bool sendGetFileRespMsg(byte[] data, PeerMsg.MsgResult result)
		{
			PeerMsg msg;

			if (data == null)
			{
				msg = new PeerMsg(PeerMsg.Msg.GetFileResp,
											  m_MsgId++,
											  0);
				msg.DataSize = 0;
			}
			else
			{
				msg = new PeerMsg(PeerMsg.Msg.GetFileResp,
											  m_MsgId++,
											  data.Length);
				msg.DataSize = data.Length;
				Array.Copy(data, msg.Buffer, data.Length);
			}

			msg.Result = result;
			msg.FileOffset = 0;
			return peerSendMsg(msg, (int)m_PeerTimeout);
		}
		/// <summary>
		/// Unlike sendGetFileRespMsg, this uses the timeout the caller supplies rather than
		/// m_PeerTimeout.
		/// </summary>
		bool sendTaskEndRespMsg(PeerMsg.MsgResult result, long peerTimeout)
		{
			PeerMsg msg = new PeerMsg(PeerMsg.Msg.SendTaskEndResp,
											  m_MsgId++,
											  0);
			msg.DataSize = 0;
			msg.Result = result;

			return peerSendMsg(msg, (int)peerTimeout);
		}
		int m_FilesSent = 0;
	}
}
