using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using WelteLix;
using CyveNix;
using ElvaTor;
using IComm;

namespace RalbeVel
{
	/// <summary>
	/// Base functionality for task-specific work.
	/// </summary>
	public abstract class TaskZalmeliaThreadBase : IRalbeVelTask
	{
		#region Abstract functions

		/// <summary>
		/// Continue with task startup, if possible, and indicate whether or not to run task
		/// </summary>
		protected abstract bool StartupCheck();

		/// <summary>
		/// Perform any last initialization (in task-specific thread of execution)
		/// </summary>
		protected abstract void Initialize();

		/// <summary>
		/// Perform any deinitialization/cleanup when task completes
		/// </summary>
		protected abstract void CompleteTask();

		#endregion


		#region Fields

		/// <summary>
		/// The lock is static, so every task instance shares it and all property access is
		/// serialized across tasks. Each acquire waits up to 360000 ms (six minutes) and throws if
		/// the lock is not obtained.
		/// </summary>
		private static ReaderWriterLock _rwLock = new ReaderWriterLock();

		private Thread _monitorThread;

		private IZalmeliaThread _zalmeliaThread;

		private int _maxProgress;
		private int _currentProgress;
		private string _currentFile;
		private long _currentFileLength;
		private string _currentFolder;
		private bool _completed;
		private bool _cancelIsSystemShutdown;
		private bool _failed;
		private bool _nonCommsFailed; // are general failure states, but not due to Zalmelia comms
		private bool _remoteAborted;
		private bool _cancelled;
		private bool _pauseRequested;
		private bool _resumeRequested;
		private bool _cancelRequested;
		private int _partnerId;
		private ICommTxRxProxy _proxy;
		private PeerCommChannelId _channelId;
		private TaskCommsMode _commsMode;
		private bool _serviceTask;
		private bool _pausedLocal;
		private bool _pausedRemote;

		private float _progressFactor;
		private TimeSpan _timePaused;
		private DateTime _pauseStarted;
		private bool _paused;
		
		private LogManager _fatalErrorLogManager;
		private string _fatalErrorMessage;
		private ZalmeliaLocalStateStage _currentStage;

		#endregion


		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="maxProgress">The maximum progress value for this task</param>
		/// <param name="fatalErrorLogManager">A LogManager for logging unexpected errors in this task</param>
		/// <param name="fatalErrorMessage">Message to use when including unexpected errors in log</param>
		/// <param name="defaultStage">stage to report if other stages aren't supported</param> 
		protected TaskZalmeliaThreadBase(int maxProgress, LogManager fatalErrorLogManager, string fatalErrorMessage, ZalmeliaLocalStateStage defaultStage)
		{
			_maxProgress = maxProgress;
			if (_maxProgress > 0)
			{
				// Guarded so a zero maximum never divides by zero.
				_progressFactor = 100f / _maxProgress;
			}

			_fatalErrorLogManager = fatalErrorLogManager;
			_fatalErrorMessage = fatalErrorMessage;

			_currentStage = defaultStage;

			// These go through the locked setters; a partner ID of -1 means no partner has been
			// assigned yet.
			CommsMode = TaskCommsMode.None;
			PartnerId = -1;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Potentially controls this task via ZalmeliaThreadState
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "diag str")]
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule", Justification = "should be okay")]
		protected IZalmeliaThread ZalmeliaThread
		{
			get
			{
				return _zalmeliaThread;
			}

			set
			{
				// Setting again is rejected, even to null, once a thread has been assigned, so
				// RunTask always works with the thread it was started with.
				if (_zalmeliaThread != null)
				{
					throw new InvalidOperationException("ZalmeliaThread can only be set once");
				}

				_zalmeliaThread = value;
			}
		}

		/// <summary>
		/// True if this task runs as a service task (no thread state change notification)
		/// </summary>
		protected bool ServiceTask
		{
			get
			{
				return _serviceTask;
			}

			set
			{
				_serviceTask = value;
			}
		}

		#endregion


		#region Events

		/// <summary>
		/// Task progress has changed
		/// </summary>
		public event TaskProgressChangedEventHandler TaskProgressChanged;

		/// <summary>
		/// File progress has changed
		/// </summary>
		public event FileProgressChangedEventHandler FileProgressChanged;

		/// <summary>
		/// Folder progress has changed
		/// </summary>
		public event FolderProgressChangedEventHandler FolderProgressChanged;

		/// <summary>
		/// Peer has requested a pause or resume
		/// </summary>
		public event PeerPauseOrResumeEventHandler PeerPauseOrResume;

		/// <summary>
		/// Stage has changed
		/// </summary>
		public event StageProgressChangedEventHandler StageChanged;

		#endregion


		#region IRalbeVelTask Implementation

		/// <summary>
		/// Name of this task.
		/// </summary>
		public abstract string Name
		{
			get;
		}

		/// <summary>
		/// ID of peer task relates to.
		/// </summary>
		public int PartnerId
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				int retVal = _partnerId;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			protected set
			{
				_rwLock.AcquireWriterLock(360000);
				_partnerId = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Maximum value of TransferProgress.
		/// </summary>
		public int MaxProgress
		{
			get
			{
				return _maxProgress;
			}
		}

		/// <summary>
		/// Current progress.
		/// </summary>
		public int CurrentProgress
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				int retVal = _currentProgress;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_currentProgress = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Time remaining
		/// </summary>
		public TimeSpan TimeRemaining
		{
			get
			{
				return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Total time spent paused
		/// </summary>
		public TimeSpan TimePaused
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				TimeSpan retVal = _timePaused;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_timePaused = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Current file.
		/// </summary>
		public string CurrentFile
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				string retVal = _currentFile;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_currentFile = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Current folder.
		/// </summary>
		public string CurrentFolder
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				string retVal = _currentFolder;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_currentFolder = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Current stage
		/// </summary>
		public ZalmeliaLocalStateStage CurrentStage
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				ZalmeliaLocalStateStage retVal = _currentStage;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_currentStage = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if paused locally.
		/// </summary>
		public bool PausedLocal
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _pausedLocal;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_pausedLocal = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if paused remotely.
		/// </summary>
		public bool PausedRemote
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _pausedRemote;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				// The change test is made under the lock, but the event is raised after the lock
				// is released, so handlers can read the task's properties without blocking.
				bool changed = false;
				_rwLock.AcquireWriterLock(360000);
				if (_pausedRemote != value)
				{
					changed = true;
				}
				_pausedRemote = value;
				_rwLock.ReleaseWriterLock();

				// PeerPauseOrResume fires only when the remote pause state actually flips, not on
				// every state notification.
				if (changed && this.PeerPauseOrResume != null)
				{
					this.PeerPauseOrResume(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// True if task completed.
		/// </summary>
		public bool Completed
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _completed;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_completed = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task failed.
		/// </summary>
		public bool Failed
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _failed;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_failed = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task failed due to a non-comms problem (general error)
		/// </summary>
		public bool NonCommsFailed
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _nonCommsFailed;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_nonCommsFailed = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task stopped remotely.
		/// </summary>
		public bool RemoteAborted
		{
			// This getter writes _remoteAborted while holding only the reader lock; the flag
			// latches, so once a remote abort is seen it stays true even if the thread state later
			// clears.
			get
			{
				_rwLock.AcquireReaderLock(360000);

				// zalmelia thread
				if (!_remoteAborted)
				{
					// The thread state is polled on every read because remote abort can arrive
					// without going through the setter.
					if ( (_zalmeliaThread != null) &&
						 _zalmeliaThread.CurrentZalmeliaThreadState.RemoteAbortRequested)
					{
						_remoteAborted = true;
					}
				}

				// return flag
				bool retVal = _remoteAborted;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_remoteAborted = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task stopped locally.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
		public bool Cancelled
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _cancelled;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_cancelled = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// if Cancelled is true, then this property tells if this task was canceled due to system shutdown.
		/// </summary>
		public bool CancelIsSystemShutdown
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _cancelIsSystemShutdown;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			private set
			{
				_rwLock.AcquireWriterLock(360000);
				_cancelIsSystemShutdown = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// If not already cancelled, begin the task cancellation process, with option for being a system shutdown situation.
		/// </summary>
		/// <param name="systemShutdown">True if system is shutting down.</param>
		public void RequestCancel(bool systemShutdown)
		{
			// A cancel after the task is already Cancelled is ignored, so the shutdown flag of the
			// first request stands.
			if (!Cancelled)
			{
				CancelRequested = true;
				CancelIsSystemShutdown = systemShutdown;
			}
		}

		/// <summary>
		/// Inform task of external update
		/// </summary>
		public void ReportProgress(int progress)
		{
			// Progress is rescaled to 0..100. Example: maxProgress 400 gives a factor of 0.25, so
			// a report of 200 stores 50. When maxProgress is 0 or less the factor stays 0 and
			// progress is always 0.
			CurrentProgress = (int)(_progressFactor * progress);
			if (TaskProgressChanged != null)
			{
				// The event passes the scaled value with _maxProgress, so a listener receives a
				// percentage alongside the raw maximum.
				TaskProgressChanged(this, new TaskProgressEventArgs(CurrentProgress, _maxProgress, TimeSpan.Zero));
			}
		}

		/// <summary>
		/// Inform task of external update
		/// </summary>
		public void ReportFileProgress(TaskProgress progress, string file, long length, Exception exception)
		{
			// Only NewFile updates the current file and length; other progress kinds just forward
			// the event.
			if (progress == TaskProgress.Started)
			{
				this.CurrentFile = file;
				this.CurrentFileLength = length;
			}

			if (FileProgressChanged != null)
			{
				FileProgressChanged(this, new FileProgressEventArgs(progress, file, length, exception));
			}
		}

		/// <summary>
		/// Inform task of external update
		/// </summary>
		public void ReportFolderProgress(TaskProgress progress, string folder, Exception exception)
		{
			if (progress == TaskProgress.Started)
			{
				CurrentFolder = folder;
			}

			if (FolderProgressChanged != null)
			{
				FolderProgressChanged(this, new FolderProgressEventArgs(progress, folder, exception));
			}
		}

		/// <summary>
		/// Inform task of external update
		/// </summary>
		public void ReportStage(ZalmeliaLocalStateStage stage)
		{
			this.CurrentStage = stage;

			if (this.StageChanged != null)
			{
				this.StageChanged(this, new StageProgressEventArgs(stage));
			}
		}

		/// <summary>
		/// Examine any transfer stats if already in a comms transfer
		/// </summary>
		/// <param name="commsMode">Transfer mode at time of sample</param>
		/// <param name="bps">number of bytes in last second of transfer</param>
		/// <param name="fileSize">size (in bytes) of current file, or zero if not transferring a file</param>
		/// <param name="filePos">current position (in bytes) of current file transfer, or zero if not transferring a file</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "want to handle anything")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "diag str")]
		public void SampleStats(out TaskCommsMode commsMode, out long bps, out long fileSize, out long filePos)
		{
			commsMode = this.CommsMode;
			bps = 0;
			fileSize = 0;
			filePos = 0;

			try
			{
				// Stats are read only while transmitting or receiving; in any other mode all
				// outputs stay zero.
				if ((commsMode == TaskCommsMode.Transmit) || (commsMode == TaskCommsMode.Receive))
				{
					ICommTxRxProxy proxy = this.Proxy;

					if (proxy != null)
					{
						// The proxy is cast to ICommProxyStats, so a proxy without that interface
						// throws here and ends up in the catch, leaving all outputs at zero.
						ICommProxyStats.Stats stats = ((ICommProxyStats)proxy).GetStats(UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId));

						if (stats != null)
						{
							// set data based on mode
							if (commsMode == TaskCommsMode.Transmit)
							{
								bps = stats.TxBPS;
								filePos = stats.TxCurrentFilePos;
								fileSize = stats.TxCurrentFileSize;
							}
							else
							{
								bps = stats.RxBPS;
								filePos = stats.RxCurrentFileBytesReceived;
								fileSize = stats.RxCurrentFileSize;
							}

							// handle file length
							if (this.CurrentFileLength != fileSize)
							{
								this.CurrentFileLength = fileSize;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Sampling errors are only logged so that a stats poll never stops the caller.
				DiagHelper.LogException(DiagSeverity.Error, "SampleStats Failed", ex);
			}
		}

		/// <summary>
		/// Start the task.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "want to handle anything")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "diag str")]
		public void Start()
		{
			// A task cancelled before it starts is marked Completed without running StartupCheck
			// or creating a thread.
			if (Cancelled)
			{
				Completed = true;
				return;
			}

			try
			{
				// A false StartupCheck ends the task as Completed without ever creating the
				// monitor thread, so Join then returns true at once.
				if (!StartupCheck())
				{
					Completed = true;
					return;
				}
			}
			catch (Exception ex)
			{
				// When StartupCheck throws, the task is marked failed and completed without
				// starting the monitor thread, so Initialize and RunTask do not run.
				DiagHelper.LogException(
					DiagSeverity.Error,
					string.Format(
						CultureInfo.InvariantCulture,
						"StartupCheck failed for {0}",
						this.Name),
					ex);
				LogUnhandledException(ex);
				FailFromException(ex);
				Completed = true;
				return;
			}

			// The thread is a background thread, so a running task does not keep the process alive
			// at exit.
			_monitorThread = new Thread(RunTask);
			_monitorThread.IsBackground = true;
			_monitorThread.Name = this.Name;
			_monitorThread.Start();
		}

		/// <summary>
		/// Stop the task.
		/// </summary>
		/// <param name="millisecondsTimeout">Amount of time to wait for completion.</param>
		/// <returns>True if completed before timeout.</returns>
		public bool Join(int millisecondsTimeout)
		{
			// A task that never created a monitor thread counts as already finished.
			if (_monitorThread == null)
			{
				return true;
			}
			else
			{
				return _monitorThread.Join(millisecondsTimeout);
			}
		}

		/// <summary>
		/// Pause this task.
		/// </summary>
		public void RequestPause()
		{
			// Pause is requested only when not already paused locally, and resume only when
			// paused; the actual state comes from the thread state delegate.
			if (!this.PausedLocal)
			{
				PauseRequested = true;
			}
		}

		/// <summary>
		/// Resume this task.
		/// </summary>
		public void RequestResume()
		{
			if (this.PausedLocal)
			{
				ResumeRequested = true;
			}
		}

		#endregion


		#region Helper functions

		/// <summary>
		/// Mark the task as failed, and as a non-comms failure unless the exception is comms related
		/// </summary>
		/// <param name="ex">the exception that caused the failure</param>
		public void FailFromException(Exception ex)
		{
			Failed = true;
			// A comms-related exception leaves NonCommsFailed false, so the failure is treated as
			// a comms failure.
			if (!MiscHelper.ExceptionContainsZalmeliaCommsType(ex))
			{
				NonCommsFailed = true;
			}
		}

		/// <summary>
		/// True if task has received a local pause request.  This request will be handled
		/// shortly as soon as the Zalmelia Service detects it.
		/// </summary>
		protected bool PauseRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _pauseRequested;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_pauseRequested = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task has received a local resume request.  This request will be handled
		/// shortly as soon as the Zalmelia Service detects it.
		/// </summary>
		protected bool ResumeRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _resumeRequested;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_resumeRequested = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True if task has received a local cancel request.  This request will be handled
		/// shortly as soon as the Zalmelia Service detects it.
		/// </summary>
		protected bool CancelRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				bool retVal = _cancelRequested;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_cancelRequested = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Current comms mode (if any)
		/// </summary>
		protected TaskCommsMode CommsMode
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				TaskCommsMode retVal = _commsMode;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_commsMode = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Comms proxy if any
		/// </summary>
		protected ICommTxRxProxy Proxy
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				ICommTxRxProxy retVal = _proxy;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_proxy = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Comms channel if any
		/// </summary>
		protected PeerCommChannelId ChannelId
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				PeerCommChannelId retVal = _channelId;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_channelId = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// File size if transferring file
		/// </summary>
		protected long CurrentFileLength
		{
			get
			{
				_rwLock.AcquireReaderLock(360000);
				long retVal = _currentFileLength;
				_rwLock.ReleaseReaderLock();
				return retVal;
			}

			set
			{
				_rwLock.AcquireWriterLock(360000);
				_currentFileLength = value;
				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Update settings with last attempt, report into log if bad enough result
		/// </summary>
		/// <param name="connected">true if the connect succeeded</param>
		/// <param name="result">the result code from the connect attempt</param>
		/// <param name="logManager">the log manager to log into</param>
		/// <param name="serial">serial number to mark broken if necessary</param>
		/// <returns>true if task should fail</returns>
		protected bool HandleLastConnectAttemptResult(
			bool connected,
			StartPeerTaskResult result,
			LogManager logManager,
			string serial)
		{
			if (logManager == null)
			{
				throw new ArgumentNullException("logManager");
			}
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}

			// Only the listed authentication results fail the task; any other result is just
			// recorded.
			bool failTask = true;

			// update log
			string text = string.Empty;
			switch (result)
			{
				case StartPeerTaskResult.SquatterBackupDisabled:
					text = RalbeVel.Properties.Resources.LMSquatterBackupDisabled;
					break;
				case StartPeerTaskResult.RequestingPartnerUnknown:
					text = RalbeVel.Properties.Resources.LMRequestingPartnerUnknown;
					break;
				case StartPeerTaskResult.RequestingPartnerNotActive:
					text = RalbeVel.Properties.Resources.LMRequestingPartnerNotActive;
					break;
				case StartPeerTaskResult.IndexMissing:
				// These results also record this partner and serial as broken in the remote task
				// manager.
				case StartPeerTaskResult.IndexOther:
					text = RalbeVel.Properties.Resources.LMIndexMissingOrOther;
					UserSettings.Settings.RemoteTaskManager.AddRemoteBrokenSerial(PartnerId, serial);
					break;
				default:
					failTask = false;
					break;
			}

			// log problem
			if (failTask)
			{
				Failed = true;
				NonCommsFailed = true;

				string partnerName = string.Empty;
				if (UserSettings.Settings.BackupPartnerManager.HasPartner(PartnerId))
				{
					partnerName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;
				}

				// The resource text is used as a format string with the partner name as its
				// argument; the name is empty when the partner is unknown.
				logManager.Log(LogEntryType.Message, LogEntrySeverity.Error, string.Format(CultureInfo.CurrentCulture, text, partnerName), null, 0);
			}

			// store last attempt time
			UserSettings.Settings.RemoteTaskManager.SetLastConnectAttemptResult(PartnerId, result);
			UserSettings.Settings.RemoteTaskManager.SetLastConnectAttemptTime(PartnerId, DateTime.Now);
			if (connected)
			{
				UserSettings.Settings.RemoteTaskManager.SetLastConnectSuccessTime(PartnerId, DateTime.Now);
			}
			// Persisted immediately so the attempt history survives a crash.
			UserSettings.Settings.Save(PersistItems.RemoteTaskManager);

			return failTask;
		}

		/// <summary>
		/// Handle logging general unhandled problems
		/// </summary>
		/// <param name="ex">the unhandled exception</param>
		private void LogUnhandledException(Exception ex)
		{
			// special handling of the "fatal" exception
			if ((_fatalErrorLogManager != null) && (_fatalErrorMessage != null))
			{
				_fatalErrorLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, _fatalErrorMessage, ex, 0);
			}
		}
		#endregion


		#region Private functions

		/// <summary>
		/// Monitor progress of task.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "want to handle anything")]
		private void RunTask()
		{
			DiagHelper.LogThreadStart(Thread.CurrentThread);
			try
			{
				// give derived classes a chance to perform last-minute initialization
				// (Everything has been started up at this point, and there hasn't
				//  been any task progress.)
				Initialize();

				// if Zalmelia thread specified, run it
				if ((_zalmeliaThread != null) && !Cancelled)
				{
					// initialize remote abort notification
					if (!ServiceTask)
					{
						// The delegate is attached only for non-service tasks, so a service task
						// never updates PausedLocal, PausedRemote or TimePaused, and never raises
						// PeerPauseOrResume.
						this.ZalmeliaThread.StateChangeDelegate = new IZalmeliaThread.ZalmeliaThreadStateChangeDelegate(ZalmeliaThread_StateChangeDelegate);
					}

					// run the thread, watching for changes to cancellation state or pause state
					ZalmeliaThread.Start();
					// Requests set from other threads are applied only here, between 250 ms joins,
					// so a pause, resume or cancel can take up to about a quarter second plus the
					// blocking call before it takes effect.
					while (!ZalmeliaThread.TaskCompleted)
					{
						// Cancel is checked before pause and resume, so a cancel and a pause set
						// in the same pass are both applied, stop first.
						if (CancelRequested)
						{
							// Stop is called before Cancelled is set, so Cancelled only turns true
							// once the stop call has returned.
							ZalmeliaThread.Stop(true);
							CancelRequested = false;
							Cancelled = true;
						}
						if (PauseRequested)
						{
							// request suspend, blocking until the task is paused
							// or a specified amount of time has elapsed.
							ZalmeliaThread.Suspend(true);
							PauseRequested = false;
						}
						if (ResumeRequested)
						{
							ZalmeliaThread.Resume(true);
							ResumeRequested = false;
						}
						ZalmeliaThread.Join(250);
					}
					// A cancel that arrives after the worker finished but before the loop saw it
					// is still recorded as Cancelled, so the request is never silently dropped.
					if (CancelRequested)
					{
						CancelRequested = false;
						Cancelled = true;
					}

					// check to see if we ended with an exception
					if (ZalmeliaThread.LastException != null)
					{
						// A worker exception does not skip CompleteTask; the failure flags are set
						// first so CompleteTask can see them.
						DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "{0} Failed", this.Name), ZalmeliaThread.LastException);
						FailFromException(ZalmeliaThread.LastException);
					}

					// perform task completion logic
					CompleteTask();
				}
				else if (CancelRequested)
				{
					// nothing else to do, so mark it as cancelled
					CancelRequested = false;
					Cancelled = true;
				}
			}
			catch (Exception exc)
			{
				DiagHelper.LogException(DiagSeverity.Fatal, string.Format(CultureInfo.InvariantCulture, "{0} Failed", this.Name), exc);
				// Even when the task throws, a pending cancel is turned into Cancelled so callers
				// can tell a cancel from a plain failure.
				if (CancelRequested)
				{
					CancelRequested = false;
					Cancelled = true;
				}
				LogUnhandledException(exc);
				FailFromException(exc);
			}
			finally
			{
				// Completed is set in finally so anything polling it always sees the task end,
				// whether it succeeded, failed or was cancelled.
				Completed = true;
			}
			DiagHelper.LogThreadEnd(Thread.CurrentThread);
		}

		/// <summary>
		/// Delegate called when thread state has changed.
		/// </summary>
		/// <param name="newThreadState">New state.</param>
		/// <param name="threadName">Thread name</param>
		[SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "Member", Justification = "Name of delegate required by framework.")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "diag str")]
		protected void ZalmeliaThread_StateChangeDelegate(IZalmeliaThread.ZalmeliaThreadState newThreadState, string threadName)
		{
			// A null state is logged and ignored, keeping the last known pause flags.
			if (newThreadState == null)
			{
				DiagHelper.LogMessage(DiagSeverity.Error, "ZalmeliaThreadState: null");
				return;
			}

			// update state
			PausedLocal = newThreadState.LocalSuspendRequested;
			PausedRemote = newThreadState.RemoteSuspendRequested;
			// A pause that is both local and remote counts as one pause; timing starts at the
			// first and stops only when both clear.
			if (PausedLocal || PausedRemote)
			{
				if (!_paused)
				{
					_pauseStarted = DateTime.Now;
					_paused = true;
				}
			}
			else
			{
				if (_paused)
				{
					// Example: paused at 10:00:00 and resumed at 10:00:45 adds 45 seconds to
					// TimePaused. _paused and _pauseStarted are not under the lock; they are
					// changed only in this delegate.
					TimePaused += (DateTime.Now - _pauseStarted);
					_paused = false;
				}
			}

			// log message
			DiagHelper.LogMessage(
				DiagSeverity.None,
				"ZalmeliaThreadState: \r\n  AbortRequested="+
				newThreadState.AbortRequested.ToString() +
				"\r\n  LocalAbortRequested="+
				newThreadState.LocalAbortRequested.ToString()+ 
				"\r\n  LocalSuspendRequested="+
				newThreadState.LocalSuspendRequested.ToString()+ 
				"\r\n  RemoteAbortRequested="+
				newThreadState.RemoteAbortRequested.ToString()+ 
				"\r\n  RemoteSuspendRequested="+
				newThreadState.RemoteSuspendRequested.ToString()+ 
				"\r\n  Suspended="+
				newThreadState.Suspended.ToString()+ 
				"\r\n  SuspendRequested="+
				newThreadState.SuspendRequested.ToString()+ 
				"\r\n  threadName="+
				threadName);
		}

		#endregion
	}
}
