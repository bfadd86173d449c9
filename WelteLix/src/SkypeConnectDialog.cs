/*
 * Shows a modal progress dialog while a BackgroundWorker waits for the Skype client to run and
 * then attaches to its API. The worker polls the client and its attachment status every 100 ms and
 * reports each InternalState through ProgressChanged, which updates the icon and labels on the UI
 * thread. RunWorkerCompleted stores the final state in _state and then closes, restarts or waits.
 * FormClosing cancels the worker, raises SkypeConnection from _state and sets DialogResult to OK
 * only after a successful attach. StartWorker must reset _state before every run, so a close in
 * mid-run is reported as not connected.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using WelteLix.Properties;
using CyveNix;
using ElvaTor;
using SKYPE4COMLib;

namespace WelteLix
{
  public partial class SkypeConnectDialog : ZalmeliaBaseForm
  {
    /// <summary>
    /// Polling interval in milliseconds, used both by the worker's wait loops and by the cancel
    /// wait.
    /// </summary>
    private const int SkypeConnectDialogThreadDefaultSleep = 100;
    /// <summary>
    /// Upper bound on how long CancelWorker waits for the worker: 5000 / 100 = 50 polls, then it
    /// gives up and lets the form close.
    /// </summary>
    private const int SkypeConnectDialogExitSleepTimeout   = 5000;

    #region Private Instance Fields

    private BackgroundWorker  _worker;
    private Skype _skype;
    /// <summary>
    /// Last final result taken from the worker's e.Result; it is only written in StartWorker and
    /// RunWorkerCompleted, never from progress reports.
    /// </summary>
    private InternalState     _state;
    /// <summary>
    /// Set while FormClosing runs, so that a re-entrant close is refused and completion callbacks
    /// pumped by CancelWorker's DoEvents do nothing.
    /// </summary>
    private bool              _formCloseInProgress;

    /// <summary>
    /// Values travel from the worker both as progress UserState and as e.Result; ProgressChanged
    /// and RunWorkerCompleted switch on them.
    /// </summary>
    private enum InternalState
    {
      SkypeRunning,
      SkypePendingAuthorization,
      SkypeConnected,
      SkypeBlocked,
      SkypeError,
      ConnectCancelled,
      UnexpectedException
    }
    #endregion
    #region Constructor
    public SkypeConnectDialog (Skype skype)
    {
      InitializeComponent();

      labelAction.Font = UserSettings.Settings.FontNormalBold;

      _skype = skype;

      // The worker needs progress reporting for the status labels and cancellation for
      // CancelWorker; handlers are wired once here and reused by every run.
      _worker = new BackgroundWorker();
      _worker.WorkerReportsProgress      = true;
      _worker.WorkerSupportsCancellation = true;

      _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
      _worker.ProgressChanged    += _worker_ProgressChanged;
      _worker.DoWork             += _worker_DoWork;
    }
    #endregion

    #region Interface

    #region Public Methods
    #endregion

    #region Public Events
    public event SkypeConnectionEventHandler SkypeConnection;
    #endregion

    #endregion

    #region Skype Connection Worker Thread
    private void StartWorker ()
    {
      pictureBoxSkypeStatus.Image = Resources.SkypeOffline;
      labelStatus.Text = Resources.SkypeConnect_SkypeStartupStatus;
      labelAction.Text = Resources.SkypeConnect_SkypeStartupAdvice;

      // Starts pessimistic, so if the form closes before this run completes, OnSkypeConnection
      // reports failure rather than a stale earlier state.
      _state = InternalState.ConnectCancelled;
      // The Skype object is passed as the argument, so DoWork reads it from e.Argument instead of
      // touching the field.
      _worker.RunWorkerAsync(_skype);
    }

    private void CancelWorker ()
    {
      // Nothing to wait for if no run is active, for example after RunWorkerCompleted has already
      // finished.
      if (_worker.IsBusy)
      {
        int elapsed = 0;

        _worker.CancelAsync();

        while (_worker.IsBusy)
        {
          Thread.Sleep(SkypeConnectDialogThreadDefaultSleep);
          // Pumps the UI message queue so that the worker's progress and completion callbacks,
          // which BackgroundWorker raises on this thread, can run while this method blocks.
          System.Windows.Forms.Application.DoEvents();

          elapsed += SkypeConnectDialogThreadDefaultSleep;

          if (elapsed >= SkypeConnectDialogExitSleepTimeout)
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Raises the event with the Skype object only in the connected state; any other state sends
    /// false and a null Skype.
    /// </summary>
    private void OnSkypeConnection ()
    {
      if (SkypeConnection != null)
      {
        if (_state == InternalState.SkypeConnected)
        {
          SkypeConnection(this, new SkypeConnectionEventArgs(true, _skype));
        }
        else
        {
          SkypeConnection(this, new SkypeConnectionEventArgs(false, null));
        }
      }
    }

    [SuppressMessage ("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage ("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    [SuppressMessage ("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
    private void _worker_DoWork (object sender, DoWorkEventArgs e)
    {
      try
      {
        // A thread-pool thread may already carry a name from an earlier run, and a thread's name
        // can only be set once.
        if (Thread.CurrentThread.Name == null)
        {
          Thread.CurrentThread.Name = "SkypeConnectDialog._worker_DoWork";
        }
        DiagHelper.LogThreadStart(Thread.CurrentThread);

        Skype skype = (Skype) e.Argument;
        BackgroundWorker worker = sender as BackgroundWorker;

        // Default result, so that an early return still completes with a defined state.
        e.Result = InternalState.ConnectCancelled;

        //
        // Wait for Skype to start running
        //
        while (!skype.Client.IsRunning)
        {
          Thread.Sleep(SkypeConnectDialogThreadDefaultSleep);

          if (worker.CancellationPending)
          {
            e.Result = InternalState.ConnectCancelled;
            worker.ReportProgress(0, e.Result);
            return;
          }
        }

        // Only reached once the client reports running; the UI switches to the pending icon here.
        worker.ReportProgress(0, InternalState.SkypeRunning);

        //
        // Try to attach. Attach() is asynchronous, so we need to wait
        // for the connection to complete before proceeding
        //
        try
        {
          // Attach can throw, for example when the API refuses access; that case is treated as
          // blocked so the user sees the blocked dialog.
          skype.Attach(-1, false);
        }
        catch (Exception ex)
        {
          DiagHelper.LogException(DiagSeverity.Error, "Skype connection failed in _worker_DoWork (Exception calling Attach)", ex);
          e.Result = InternalState.SkypeBlocked;
          worker.ReportProgress(0, e.Result);
          return;
        }

        bool finished = false;
        bool delay = false;

        TAttachmentStatus oldAttachmentStatus, attachmentStatus;
        // The old value is tracked only so that the log records each status change once, not every
        // 100 ms poll.
        oldAttachmentStatus = attachmentStatus = skype.AttachmentStatus;
        DiagHelper.LogMessage(DiagSeverity.Verbose,
          "Skype Attachement Status: " + attachmentStatus);

        while (!finished)
        {
          delay = false;

          switch (attachmentStatus)
          {
            // Connection refused.
            case TAttachmentStatus.apiAttachRefused:
              // A refusal ends the loop with a blocked result, which RunWorkerCompleted turns into
              // the blocked dialog.
              e.Result = InternalState.SkypeBlocked;
              worker.ReportProgress(0, e.Result);
              finished = true;
              break;
            
            // Attached to Skype API.
            case TAttachmentStatus.apiAttachSuccess:
              e.Result = InternalState.SkypeConnected;
              worker.ReportProgress(0, e.Result);
              finished = true;
              break;

            // API is available again.
            case TAttachmentStatus.apiAttachAvailable:
              // The API reports it can be attached again, so the attach is retried at once without
              // the delay; the next poll then reads the new status.
              try
              {
                skype.Attach(-1, false);
              }
              catch (Exception ex)
              {
                DiagHelper.LogException(DiagSeverity.Error, "Skype connection failed in _worker_DoWork (Exception calling Attach)", ex);
                e.Result = InternalState.SkypeBlocked;
                worker.ReportProgress(0, e.Result);
                finished = true;
              }
              break;

            // Connection pending.
            case TAttachmentStatus.apiAttachPendingAuthorization:
              // Reported again on every pass while authorization waits, at one per 100 ms; the UI
              // shows the same text as for a running client.
              e.Result = InternalState.SkypePendingAuthorization;
              worker.ReportProgress(0, e.Result);
              delay = true;
              break;

            // All other (unknown) messages.
            default:
              // Any other status, such as pending or unknown ones, just waits and polls again.
              delay = true;
              break; // Continue
          }

          if (delay)
          {
            Thread.Sleep(SkypeConnectDialogThreadDefaultSleep);
          }

          attachmentStatus = skype.AttachmentStatus;
          if (attachmentStatus != oldAttachmentStatus)
          {
            DiagHelper.LogMessage(DiagSeverity.Verbose,
              "Skype Attachment Status: " + attachmentStatus);
          }
          oldAttachmentStatus = attachmentStatus;

          // Cancellation is checked once per pass, so CancelWorker sees the worker stop within
          // about one poll interval.
          if (worker.CancellationPending)
          {
            e.Result = InternalState.ConnectCancelled;
            worker.ReportProgress(0, e.Result);
            return;
          }

        }
      }
      catch (Exception ex)
      {
        DiagHelper.LogException(DiagSeverity.Critical, "Skype connection failed in _worker_DoWork (Unexpected Exception)", ex);
        // Any failure outside the attach calls ends as UnexpectedException, which the completed
        // handler answers with a retry prompt.
        e.Result = InternalState.UnexpectedException;
        _worker.ReportProgress(0, e.Result);
      }
      finally
      {
        DiagHelper.LogThreadEnd(Thread.CurrentThread);
      }
    }

    private void _worker_ProgressChanged (object sender, ProgressChangedEventArgs e)
    {
      // UserState always holds an InternalState here, because every ReportProgress call in DoWork
      // passes one.
      InternalState state = (InternalState) e.UserState;

      switch (state)
      {
        case InternalState.SkypeRunning:
          pictureBoxSkypeStatus.Image = Resources.SkypePending;
          labelStatus.Text = Resources.SkypeConnect_SkypeRunningStatus;
          labelAction.Text = Resources.SkypeConnect_SkypeRunningAdvice;
          break;

        case InternalState.SkypePendingAuthorization:
          pictureBoxSkypeStatus.Image = Resources.SkypePending;
          labelStatus.Text = Resources.SkypeConnect_SkypeRunningStatus;
          labelAction.Text = Resources.SkypeConnect_SkypeRunningAdvice;
          break;

        case InternalState.ConnectCancelled:
          pictureBoxSkypeStatus.Image = Resources.SkypeOffline;
          labelStatus.Text = Resources.SkypeConnect_CancelledStatus;
          labelAction.Text = Resources.SkypeConnect_CancelledAdvice;
          break;

        case InternalState.SkypeBlocked:
          pictureBoxSkypeStatus.Image = Resources.SkypeError;
          labelStatus.Text = Resources.SkypeConnect_SkypeBlockedStatus;
          labelAction.Text = Resources.SkypeConnect_SkypeBlockedAdvice;
          break;

        case InternalState.SkypeConnected:
          pictureBoxSkypeStatus.Image = Resources.SkypeOnline;
          labelStatus.Text = Resources.SkypeConnect_SkypeConnectedStatus;
          labelAction.Text = Resources.SkypeConnect_SkypeConnectedAdvice;
          break;

        case InternalState.SkypeError:
          pictureBoxSkypeStatus.Image = Resources.SkypeError;
          labelStatus.Text = Resources.SkypeConnect_SkypeErrorStatus;
          labelAction.Text = Resources.SkypeConnect_SkypeErrorAdvice;
          break;

        case InternalState.UnexpectedException:
        // SkypeError never reaches this switch from the shown worker; unknown values fall into the
        // generic exception text.
        default:
          pictureBoxSkypeStatus.Image = Resources.SkypeError;
          labelStatus.Text = Resources.SkypeConnect_ExceptionStatus;
          labelAction.Text = Resources.SkypeConnect_ExceptionAdvice;
          break;
      }
    }

    [SuppressMessage ("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    [SuppressMessage ("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void _worker_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
    {
      // Completion may arrive after the form is gone, and touching controls then would throw.
      if (IsDisposed)
      {
        return;
      }

      // During FormClosing, CancelWorker pumps messages; returning here keeps this handler from
      // showing dialogs, restarting the worker, or overwriting _state while the form shuts down.
      if (_formCloseInProgress)
      {
        return;
      }

      _state = (InternalState) e.Result;

      bool goAgain = false;

      switch (_state)
      {
        case InternalState.SkypeConnected:
          {
            string clientVersion;
            string apiVersion;
            // Versions are only logged; nothing below depends on them.
            UserSettings.Settings.GetSkypeVersions(out clientVersion, out apiVersion);
            DiagHelper.LogMessage(DiagSeverity.Verbose, 
              String.Format(CultureInfo.InvariantCulture, "Skype API Connected (Client: {0}, API: {1})", clientVersion, apiVersion));

            try
            {
              VersionFromString skypeApiWrapperVersion = MiscHelper.GetVersionFromString(UserSettings.Settings.Skype.ApiWrapperVersion);
              DiagHelper.LogMessage(DiagSeverity.Verbose,
                String.Format(CultureInfo.InvariantCulture, "Skype API Wrapper {0}.{1}.{2}.{3}",
                skypeApiWrapperVersion.Major, skypeApiWrapperVersion.Minor, skypeApiWrapperVersion.Build, skypeApiWrapperVersion.Private));
            }
            catch (Exception ex)
            {
              DiagHelper.LogException(DiagSeverity.Error, "Failed to read Skype API wrapper version", ex);
              // A failure to read the wrapper version is shown as an old-Skype warning but does
              // not stop the connection; the dialog still closes as connected.
              ZalmeliaMessageBox.Show(this,
                Resources.SkypeConnect_OldSkypeMBTitle,
                Resources.SkypeConnect_OldSkypeMBMessage,
                ZalmeliaMessageBoxButtons.Ok,
                ZalmeliaMessageBoxIcon.Warning);
            }

            // FormClosing sees _state as SkypeConnected, raises the event with the Skype object,
            // and sets DialogResult to OK.
            Close();
          }
          break;

        case InternalState.SkypeBlocked:
          SkypeBlockedDialog skypeDialog = new SkypeBlockedDialog();
          // OK in the blocked dialog means "try again"; any other result cancels this dialog.
          if (skypeDialog.ShowDialog(this) == DialogResult.OK)
          {
            goAgain = true;
          }
          else
          {
            DialogResult = DialogResult.Cancel;
            Close();
          }
          break;
        case InternalState.ConnectCancelled:
          // The dialog stays open and shows the cancelled status from ProgressChanged, leaving the
          // user to retry or close.
          break;
        // Covers UnexpectedException and any other final state: the user may retry or close, and
        // closing reports not connected.
        default:
          {
            if (ZalmeliaMessageBox.Show(
              this,
              Resources.SkypeConnectRetryMessageBox_Title,
              Resources.SkypeConnectRetryMessageBox_Message,
              ZalmeliaMessageBoxButtons.YesNo,
              ZalmeliaMessageBoxIcon.Warning) == DialogResult.Yes)
            {
              goAgain = true;
            }
            else
            {
              Close();
            }
          }
          break;
      }

      if (goAgain)
      {
        // The worker is no longer busy once its completion handler runs, so a new run can start
        // here.
        StartWorker();
      }
    }
    #endregion

    #region Form Events
    private void SkypeConnectDialog_Load (object sender, EventArgs e)
    {
      StartWorker();

      Icon = Resources.ZalmeliaIcon16;

      buttonCancel.Enabled = true;
      progressBar.Enabled  = true;

      // With no owner, or a minimized one, centering on the parent would place the dialog
      // off-screen or on an invisible window, so the screen is used instead.
      if ((Owner == null) ||
        (Owner.WindowState == FormWindowState.Minimized))
      {
        CenterToScreen();
      }
      else
      {
        CenterToParent();
      }
    }

    private void buttonCancel_Click (object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    private void SkypeConnectDialog_FormClosing (object sender, FormClosingEventArgs e)
    {
      // A second close while one is in progress, for example one triggered through DoEvents in
      // CancelWorker, is refused.
      if (_formCloseInProgress)
      {
        e.Cancel = true;
        return;
      }

      _formCloseInProgress = true;
      buttonCancel.Enabled = false;
      progressBar.Enabled  = false;

      // Blocks for at most about 5 seconds; the event below then reports whatever _state the last
      // completed run left.
      CancelWorker();

      OnSkypeConnection();

      // Only a connected state overrides the dialog result; other closes keep Cancel or whatever
      // was set before.
      if (_state == InternalState.SkypeConnected)
      {
        DialogResult = DialogResult.OK;
      }
      // Cleared so that a later close, if this one is cancelled elsewhere, runs the full sequence
      // again.
      _formCloseInProgress = false;
    }

    private void linkOnlineHelp_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpLauncher.ShowTopic(HelpTopic.SkypeConnectDialog);
    }

    [SuppressMessage ("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    [SuppressMessage ("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void buttonOpenSkype_Click (object sender, EventArgs e)
    {
      try
      {
        Cursor = Cursors.WaitCursor;

        // Errors are only logged; if the client does start, the worker's polling loop notices it
        // on its own.
        _skype.Client.Start(false, true);
      }
      catch (Exception ex)
      {
        DiagHelper.LogException(DiagSeverity.Error, "Failed to start Skype", ex);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    private void linkLabelTroubleshooting_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpLauncher.ShowTopic(HelpTopic.SkypeConnectDialog);
    }
    #endregion
  }
}
