using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using SKYPE4COMLib;
using Application = System.Windows.Forms.Application;

namespace RalbeVel
{
    /// <summary>
    /// CommandLineProcessor is used to process command line arguments when ZalmeliaBk
    /// is run under Windows command line mode. It's intended to be run under the
    /// scheduler service. It processes commands and displays status via the console.
    /// </summary>
    public class CommandLineProcessor : System.IDisposable
    {
        /// <summary>
        /// Exit code for a successful operation.
        /// </summary>
        private const int ExitCodeSuccess = 0;

        /// <summary>
        /// Exit code for a failed operation.
        /// </summary>
        private const int ExitCodeError = 1;

        /// <summary>
        /// Time in minutes to wait for a remote backup or a peer backup operation to start.
        /// </summary>
        private const int DefaultWaitMins = 60;

        /// <summary>
        /// Time in minutes to wait for the next peer connection.
        /// </summary>
        private const int PeerNextConnectionWaitMins = 5;

        /// <summary>
        /// Time in seconds to wait after a failed remote backup before reconnecting.
        /// </summary>
        private const int RemoteBackupRetryPauseSeconds = 30;

        /// <summary>
        /// Time in seconds waiting for Skype API to attch before warning the user
        /// that Skype needs to confirm the connection.
        /// </summary>
        private const int SkypeAttachWarn = 10;

        /// <summary>
        /// ReaderWriterLock used to control access to the Boolean CancelRequested property.
        /// </summary>
        private static ReaderWriterLock _rwLock = new ReaderWriterLock();

        /// <summary>
        /// Command line exit code, set to one of the ExitCodes* values above.
        /// </summary>
        private int _exitCode;

        /// <summary>
        /// Command line arguments.
        /// </summary>
        private string[] _args;

        /// <summary>
        /// Cancellation Boolean, used to cancel task running or from waiting to run.
        /// </summary>
        private bool _cancelRequested;

        /// <summary>
        /// Console trace listener used with time-stamped trace in command line mode.
        /// </summary>
        private ConsoleTraceListener _listener;

        /// <summary>
        /// Message loop thread, created when needed for remote backup and peer backup.
        /// </summary>
        private Thread _messageLoopThread;

        /// <summary>
        /// Thread waiting for peer tasks to finish. Started right before the command
        /// line wait loop and stopped when the peer tasks finish.
        /// </summary>
        private Thread _peerMonitorThread;

        /// <summary>
        /// Console title template used to post progress to the console title.
        /// </summary>
        private string _titleTemplate;

        /// <summary>
        /// Console title progress factory, used to map the progress to a percentage.
        /// </summary>
        private float _progressFactor;

        /// <summary>
        /// List of active RalbeVelTask instances that are performing tasks provided by
        /// the PeerCommManager instance.
        /// </summary>
        private List<IRalbeVelTask> _peerTasks;

        /// <summary>
        /// Boolean indicating whether we have attached method to PeerCommManager.
        /// </summary>
        private bool _peerEventsAttached;

        /// <summary>
        /// Object used as a lock target for lock operations on _peerTasks.
        /// </summary>
        private object _peerTaskLockObject;

        /// <summary>
        /// DateTime when th last peer task was completed.
        /// Used to shut down command line mode once connections stop coming in.
        /// </summary>
        private DateTime _lastPeerTaskCompleted;

        /// <summary>
        /// Command line switch: local backup.
        /// Indicates that we should perform a local backup operation.
        /// </summary>
        private bool _localBackup;

        /// <summary>
        /// Command line switch: local verify.
        /// Indicates that we should perform a local verify operation.
        /// </summary>
        private bool _localVerify;

        /// <summary>
        /// Command line switch: remote backup.
        /// Indicates that we should perform a remote backup operation.
        /// </summary>
        private bool _remoteBackup;

        /// <summary>
        /// Command line switch: peer backup.
        /// Indicates that we should connect to peers and perform backup tasks.
        /// </summary>
        private bool _peerBackup;

        /// <summary>
        /// Command line switch: trace.
        /// Indicates that we to display trace messages to the console window.
        /// </summary>
        private bool _trace;

        /// <summary>
        /// Command line switch: wait.
        /// Sets the amount of time to wait for myself to get started.
        /// </summary>
        private int _waitMins;

        /// <summary>
        /// Constructs a command line processor for the given argument list.
        /// </summary>
        /// <param name="args">The array of argument strings originally passed
        /// into the Main program by the operating system.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the
        /// supplied args parameter is null.</exception>
        public CommandLineProcessor( string[] args )
        {
            if( args == null )
            {
                throw new ArgumentNullException( "args" );
            }

            _args = args;
            // This stays 60 minutes unless a /w switch replaces it during parsing.
            _waitMins = DefaultWaitMins;
            _peerTaskLockObject = new object();
            // This sets the marker WaitForPeerTasks uses to tell that no peer task has completed
            // yet.
            _lastPeerTaskCompleted = DateTime.MinValue;

            _peerTasks = new List<IRalbeVelTask>( UserSettings.MaxConcurrentPeerConnections );
        }

        /// <summary>
        /// Finalizes an instance of the CommandLineProcessor class.
        /// </summary>
        ~CommandLineProcessor()
        {
            Dispose( false );
        }

        #region Command Line Processing

        /// <summary>
        /// Processes command line arguments, executing commands as needed.
        /// Intended to be used for scheduled operations.
        /// </summary>
        /// <returns>System exit code.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public int Run()
        {
            // Perform operations within a try-finally.
            // We need to do a little cleanup at the end to release things or to stop
            // application components.
            try
            {
                // Parse command line arguments and validate them.
                if( !ParseCommandLine() )
                {
                    // Not valid; display usage message.
                    Console.WriteLine( Properties.Resources.CLUsage );

                    // Indicate that we are cancelling the operation.
                    CancelRequested = true;

                    // Error results.
                    _exitCode = ExitCodeError;
                }

                // Create listener only if /t switch found.
                if( _trace )
                {
                    // Set up trace listener so diagnostic messages are displayed.
                    _listener = new ConsoleTraceListener();
                    Trace.Listeners.Add( _listener );
                }

                // This is skipped once parsing has failed, so a bad command line never triggers
                // the service connection.
                if( !CancelRequested && !ConnectService() )
                {
                    // Couldn't connect to service. Nothing to do.
                    CancelRequested = true;

                    // Error results.
                    _exitCode = ExitCodeError;
                }

                // If peer or remote backup is intended, then create a message loop thread
                // and connect to the comms service.
                if( _peerBackup || _remoteBackup )
                {
                    // Start message loop thread.
                    if( !CancelRequested )
                    {
                        // The message loop starts before ConnectComms, so a loop is already
                        // running on its own thread while the Skype attach is awaited and while
                        // tasks run. RunTask pumps with DoEvents only when this thread exists.
                        _messageLoopThread = new Thread( new ThreadStart( MessageLoopThread ) );
                        _messageLoopThread.Name = "Message Loop Thread";
                        // As a background thread it cannot keep the process alive by itself; the
                        // finally block stops and joins it.
                        _messageLoopThread.IsBackground = true;
                        _messageLoopThread.Start();
                    }
                }

                // CancelRequested is already true here if parsing or the service connection
                // failed. In that case nothing is connected and the exit code stays as already
                // set.
                if( _peerBackup || _remoteBackup )
                {
                    // Connect to the remote backup comms service.
                    if( !CancelRequested && !ConnectComms() )
                    {
                        // Couldn't connect to service. Nothing to do.
                        CancelRequested = true; 

                        // Error results.
                        _exitCode = ExitCodeError;
                    }
                }

                // If doing local backup, set up the thread and kick it off.
                if( _localBackup && !CancelRequested )
                {
                    RunLocalBackup();
                }

                // If doing local verify, set up the thread and kick it off.
                if( _localVerify && !CancelRequested )
                {
                    RunLocalVerify();
                }

                // If accepting peer backup connections, wait (in a loop) until task complete.
                if( _peerBackup && !CancelRequested )
                {
                    AttachForPeerConnections();
                }

                // If doing remote backup....
                if( _remoteBackup && !CancelRequested )
                {
                    RunRemoteBackup();
                }

                // If peer connections are coming in, wait for the peer monitor thread to finish.
                // The Peer Monitor thread waits about 5 minutes after the last task is complete
                // before it shuts itself down.
                if( _peerMonitorThread != null )
                {
                    // Peer connections are coming in. Let the user know we're waiting.
                    try
                    {
                        // Set console title.
                        Console.Title = Properties.Resources.CLPeerWaitTitle;
                    }
#pragma warning disable 168
                    catch( System.Exception)
                    {
                        // Ignore error.
                    }
#pragma warning restore 168

                    // Tell the user that we're waiting for peers.
                    Console.WriteLine( Properties.Resources.CLPeerWaitMessage );

                    // The main thread pumps its own messages while polling the monitor thread
                    // every 250 ms. Run returns only after that thread ends.
                    do
                    {
                        Application.DoEvents();
                    } while( !_peerMonitorThread.Join( 250 ) );
                }
            }
            finally
            {
                // Handlers are removed before the message loop is stopped, so no further peer
                // start requests reach this instance during shutdown. This does nothing when
                // AttachForPeerConnections never ran.
                DetachForPeerConnections();

                // Shut down the message loop thread.
                if( _messageLoopThread != null )
                {
                    // Application.Exit makes Application.Run return in MessageLoopThread. The
                    // untimed Join then waits for that thread to finish before the listener is
                    // removed.
                    Application.Exit();
                    _messageLoopThread.Join();
                    _messageLoopThread = null;
                }

                if( _listener != null )
                {
                    // Remove listener, clean up resource, and release our reference to it.
                    Trace.Listeners.Remove( _listener );
                    _listener.Dispose();
                    _listener = null;
                }
            }

            // _exitCode starts at 0 and is only ever set to ExitCodeError. Any failing step
            // therefore makes the whole result 1, even if later steps succeed.
            return _exitCode;
        }

        #endregion

        #region Propterties

        /// <summary>
        /// Gets or sets a Boolean indicating whether a request has been made by the user to
        /// cancel the current operation.
        /// </summary>
        public bool CancelRequested
        {
            get
            {
                // The lock is static, so all instances share it even though the flag is per
                // instance. Waiting longer than 360000 ms (six minutes) makes ReaderWriterLock
                // throw ApplicationException.
                _rwLock.AcquireReaderLock( 360000 );
                bool result = _cancelRequested;
                _rwLock.ReleaseReaderLock();

                return result;
            }
            set
            {
                // The same shared lock and six-minute timeout apply to writes.
                _rwLock.AcquireWriterLock( 360000 );
                _cancelRequested = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Connects to the DortaVikApp if possible; attempts if not.
        /// </summary>
        /// <returns>True if successful; false if not.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        private static bool ConnectService()
        {
            bool result = false;
            Console.WriteLine( Properties.Resources.CLServiceConnecting );

            // Connect to the server by name. This will fail if the server
            // already has a connection by this name.
            try
            {
                // Connect to the server. This will cause the server app to
                // launch if not currently running.
                UserSettings.Settings.CsConn.ConnectClient( Properties.Settings.Default.ServiceConnectionName );
            }
#pragma warning disable 168
            catch( Exception )
            {
                // Ignore exception; check the connection below to see if something actually succeeded.
            }
#pragma warning restore 168

            // Exceptions from ConnectClient are ignored and the result depends only on whether the
            // service answers. An existing connection under this name can therefore still count as
            // success.
            result = UserSettings.Settings.IsDortaVikAlive();

            if( !result )
            {
                Console.WriteLine( Properties.Resources.CLServiceConnectFailed );
            }

            return result;
        }

        /// <summary>
        /// Connects to the inter-process communications service.
        /// </summary>
        /// <returns>True if connected; false if not.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        private bool ConnectComms()
        {
            bool result = false;

            // Attach for Skype API events; create PeerCommManager for inter-process communications.
            try
            {
                Console.WriteLine( Properties.Resources.CLSkypeConnecting );

                // Check the state of the client first; wait for it to run if necessary. We cannot
                // call Attach() until we know it is running. Unlike windows forms base implementation,
                // this application must wait for Skype to announce.
                if( !UserSettings.Settings.Skype.Client.IsRunning )
                {
                    Console.WriteLine( Properties.Resources.CLSkypeNotRunning );
                    // This wait has no time limit; only the client starting or CancelRequested
                    // ends it.
                    while( !UserSettings.Settings.Skype.Client.IsRunning )
                    {
                        if( CancelRequested )
                        {
                            break;
                        }

                        Thread.Sleep( 250 );
                    }
                }

                // No sense in going on if Skype doesn't get started.
                if( !UserSettings.Settings.Skype.Client.IsRunning )
                {
                    // This is also reached when the wait above was cancelled.
                    return false;
                }

                // Attach to the Skype API. This will leave it in a pending state if the
                // Skype API doesn't acknowledge the connection.
                UserSettings.Settings.Skype.Attach( -1, false );

                // Wait for the connection to become synchronized. This may take a second or two
                // if Skype must pop up a confirmation dialog box. Let the user know what is
                // going on if APIs aren't attached right away.
                int warnSeconds = 0;
                // Attach does not wait for confirmation, so this polls every 250 ms until attached
                // or cancelled.
                while( !UserSettings.Settings.IsSkypeAPIAttached() )
                {
                    // Let the user know that we're waiting on Skype to respond.
                    // Only show warning once.
                    if( warnSeconds == SkypeAttachWarn )
                    {
                        Console.WriteLine( Properties.Resources.CLSkypeNotAttached );
                    }

                    if( CancelRequested )
                    {
                        // User cancelled; stop waiting and easily get out.
                        break;
                    }

                    Thread.Sleep( 250 );
                    warnSeconds++;
                }

                // If cancelled, we are going to exit the application without doing
                // any actual work, so skip reporting and connecting to peers.
                if( UserSettings.Settings.IsSkypeAPIAttached() )
                {
                    // Get the client and API versions; log them to the trace file.
                    string clientVer;
                    string apiVer;
                    UserSettings.Settings.GetSkypeVersions( out clientVer, out apiVer );
                    DiagHelper.LogMessage( DiagSeverity.Informational,
                        string.Format( CultureInfo.InvariantCulture, "Skype API Connected (Client: {0}, API: {1})", clientVer, apiVer ) );

                    // If we don't have a current remote backup list, select one now.
                    // If Skype changes remote backup settings, it will be updated by a Skype event.
                    UserSettings.Settings.UpdateRemoteBackupList();
                }
                else
                {
                    // Not being attached at this point means the wait was cancelled. The method
                    // reports failure without connecting the peer manager.
                    return false;
                }

                // Connect to the remote server so we can receive communications from our companion
                // ZalmeliaBk applications running on other computers.
                try
                {
                    // This method will connect and fail if the connection already
                    // exists. Only mutex for PeerCommManager will cause this to fail.
                    UserSettings.Settings.PeerCommManager.Connect();
                    // Success requires the peer manager connection; Skype attachment alone is not
                    // enough.
                    result = true;
                }
                catch( Exception ex )
                {
                    result = false;

                    // Cannot access local client computer inter-process communications.
                    // Give up. Another instance of the application probably already has
                    // the inter-process communications.
                    Console.WriteLine( Properties.Resources.CLPeerCommManagerConnectFailed );
                    DiagHelper.LogException( DiagSeverity.Error, "Failed to connect PeerCommManager", ex );
                }
            }
#pragma warning disable 168
            catch( Exception ex )
            {
                // Any other failure in the sequence, including from the Skype calls, ends here and
                // reports false.
                DiagHelper.LogException( DiagSeverity.PopupError, "ConnectComms Failed", ex );
                result = false;
            }
#pragma warning restore 168

            return result;
        }

        /// <summary>
        /// Attaches to the PeerCommManager to wait for peer backup connections.
        /// </summary>
        private void AttachForPeerConnections()
        {
            // Hook up to the events from PeerCommManager.
            UserSettings.Settings.PeerCommManager.StartIndexSendRequest +=
                new StartPeerTaskEventHandler( PeerCommManager_StartIndexSendRequest );
            UserSettings.Settings.PeerCommManager.StartPeerBackupRequest +=
                new StartPeerTaskEventHandler( PeerCommManager_StartPeerBackupRequest );
            UserSettings.Settings.PeerCommManager.StartPeerCheckDeletedRequest +=
                new StartPeerTaskEventHandler( PeerCommManager_StartPeerCheckDeletedRequest );
            UserSettings.Settings.PeerCommManager.StartPeerRestoreRequest +=
                new StartPeerTaskEventHandler( PeerCommManager_StartPeerRestoreRequest );
            UserSettings.Settings.PeerCommManager.StartPeerPurgeRequest +=
                new StartPeerTaskEventHandler( PeerCommManager_StartPeerPurgeRequest );

            // Mark as attached.
            _peerEventsAttached = true;

            // Create a thread that will wait until the main operation is complete.
            // That thread will end itself when it detects that there are no
            // more peer tasks running.
            _peerMonitorThread = new Thread( new ThreadStart( WaitForPeerTasks ) );
            _peerMonitorThread.Name = "Peer Task Monitor Thread";
            _peerMonitorThread.IsBackground = true;
            // As a background thread it does not hold the process open; Run joins it instead.
            _peerMonitorThread.Start();
        }

        /// <summary>
        /// Detches from the PeerCommManager Start* methods.
        /// </summary>
        private void DetachForPeerConnections()
        {
            if( _peerEventsAttached )
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method. Each handler added in AttachForPeerConnections is therefore
                // found and removed.
                UserSettings.Settings.PeerCommManager.StartIndexSendRequest -=
                    new StartPeerTaskEventHandler( PeerCommManager_StartIndexSendRequest );
                UserSettings.Settings.PeerCommManager.StartPeerBackupRequest -=
                    new StartPeerTaskEventHandler( PeerCommManager_StartPeerBackupRequest );
                UserSettings.Settings.PeerCommManager.StartPeerCheckDeletedRequest -=
                    new StartPeerTaskEventHandler( PeerCommManager_StartPeerCheckDeletedRequest );
                UserSettings.Settings.PeerCommManager.StartPeerRestoreRequest -=
                    new StartPeerTaskEventHandler( PeerCommManager_StartPeerRestoreRequest );
                UserSettings.Settings.PeerCommManager.StartPeerPurgeRequest -=
                    new StartPeerTaskEventHandler( PeerCommManager_StartPeerPurgeRequest );
            }
        }

        /// <summary>
        /// Runs the local backup process.
        /// Logs the message, creates the task, and executes it.
        /// </summary>
        private void RunLocalBackup()
        {
            Console.WriteLine( Properties.Resources.CLLocalBackupStarting );

            // Create task using the correct settings.
            IRalbeVelTask task = TaskFactory.CreateLocalBackup();

            if( task == null )
            {
                // Something has prevented us from creating this task.
                Console.WriteLine( Properties.Resources.CLLocalBackupNoDrives );

                // Indicate that this failed to complete since we aren't collecting failures.
                _exitCode = ExitCodeError;
                // No status block follows a missing task, so the error code is set here.
                return;
            }

            // Set the template used for the Console title and run the task
            _titleTemplate = Properties.Resources.CLLocalBackupTitle;
            // After RunTask returns, cancellation takes precedence over task.Failed when choosing
            // the message; both set the error code.
            RunTask( task );

            // Check and post the exit code and completion status.
            if( CancelRequested )
            {
                Console.WriteLine( Properties.Resources.CLLocalBackupCancelled );
                _exitCode = ExitCodeError;
            }
            else if( task.Failed )
            {
                Console.WriteLine( Properties.Resources.CLLocalBackupFailed );
                _exitCode = ExitCodeError;
            }
            else
            {
                // Everything went well.
                Console.WriteLine( Properties.Resources.CLLocalBackupCompleted );
            }
        }

        /// <summary>
        /// Runs the local backup verify process.
        /// Logs the message, creates the task, and executes it.
        /// </summary>
        private void RunLocalVerify()
        {
            Console.WriteLine( Properties.Resources.CLLocalVerifyStarting );

            // Create task using the correct settings.
            IRalbeVelTask task = TaskFactory.CreateLocalVerify();

            if( task == null )
            {
                // Something has prevented us from creating this task.
                Console.WriteLine( Properties.Resources.CLLocalVerifyNoDrives );

                // Indicate that this failed to complete since we aren't collecting failures.
                _exitCode = ExitCodeError;
                return;
            }

            // Set the template used for the Console title and run the task
            _titleTemplate = Properties.Resources.CLLocalVerifyTitle;
            RunTask( task );

            // Check and post the exit code and completion status.
            if( CancelRequested )
            {
                Console.WriteLine( Properties.Resources.CLLocalVerifyCancelled );
                _exitCode = ExitCodeError;
            }
            else if( task.Failed )
            {
                Console.WriteLine( Properties.Resources.CLLocalVerifyFailed );
                _exitCode = ExitCodeError;
            }
            else
            {
                // Everything went well.
                Console.WriteLine( Properties.Resources.CLLocalVerifyCompleted );
            }
        }

        /// <summary>
        /// Runs a remote backup attempt.
        /// </summary>
        private void RunRemoteBackup()
        {
            bool success = false;
            // endTime holds the start time, and retries continue until _waitMins have passed since
            // then, 60 minutes by default. With /w:0 or a negative value the loop never runs and
            // success stays false, so the run reports failure.
            DateTime endTime = DateTime.Now;
            _titleTemplate = Properties.Resources.CLRemoteBackupTitle;
            // The partner list is read once here and reused on every pass to ask whether more
            // remote backups are needed.
            List<BackupPartner> partners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(
                LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle );

            // Keep trying until we have success.
            while( endTime.AddMinutes( _waitMins ) > DateTime.Now )
            {
                if( CancelRequested )
                {
                    // No longer doing anything.
                    break;
                }

                // Attempt to make a connection.
                Console.WriteLine( Properties.Resources.CLRemoteBackupStarting );

                // Create task using the correct settings.
                IRalbeVelTask task = TaskFactory.CreateRemoteBackup( -1 );

                if( task == null )
                {
                    // Something has prevented us from creating this task.
                    Console.WriteLine( Properties.Resources.CLRemoteBackupNoDrives );
                    // This returns without reaching the status block below.
                    return;
                }

                if( task != null )
                {
                    // Display the computer we are connecting to.
                    BackupPartner current = UserSettings.Settings.BackupPartnerManager.GetPartner( task.PartnerId );
                    if( current != null )
                    {
                        Console.WriteLine( string.Format( CultureInfo.CurrentCulture,
                            Properties.Resources.CLRemoteBackupConnect, current.DisplayName ) );
                    }

                    RunTask( task );
                }

                // success reflects only the latest attempt. A successful pass that needs more
                // backups loops again, and if time runs out afterwards the last result decides the
                // reported status.
                success = !task.Failed;
                if( success )
                {
                    // Did this one succeed? Do we need to run it again?
                    if( UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded( partners ) )
                    {
                        // More remote backups are needed; run again.
                        continue;
                    }
                    else
                    {
                        // Done; we are looping to take the first remote computer response.
                        break;
                    }
                }
                else
                {
                    // Backup failed, probably due to a connection drop. Wait a bit and retry.
                    Console.WriteLine( Properties.Resources.CLRemoteBackupIncomplete );

                    // This pauses 30 seconds in 250 ms steps while pumping messages, leaving early
                    // on cancel. The check at the top of the outer loop then ends the retries.
                    DateTime pauseEndTime = DateTime.Now.AddSeconds( RemoteBackupRetryPauseSeconds );
                    while( DateTime.Now < pauseEndTime )
                    {
                        Thread.Sleep( 250 );
                        Application.DoEvents();

                        if( CancelRequested )
                        {
                            break;
                        }
                    }
                }
            }

            // Check and post the exit code and completion status.
            if( CancelRequested )
            {
                Console.WriteLine( Properties.Resources.CLRemoteBackupCancelled );
                _exitCode = ExitCodeError;
            }
            else if( !success )
            {
                Console.WriteLine( Properties.Resources.CLRemoteBackupFailed );
                _exitCode = ExitCodeError;
            }
            else
            {
                // Everything went well.
                Console.WriteLine( Properties.Resources.CLRemoteBackupCompleted );
            }
        }

        /// <summary>
        /// Runs the specified task and synchronizes with the caller.
        /// </summary>
        /// <param name="task">Task to run.</param>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        private void RunTask( IRalbeVelTask task )
        {
            // Attach to the events
            task.FileProgressChanged += new FileProgressChangedEventHandler( IRalbeVelTask_FileProgressChanged );
            // Handlers are attached before Start so progress from the task's first moments reaches
            // the console.
            task.FolderProgressChanged += new FolderProgressChangedEventHandler( IRalbeVelTask_FolderProgressChanged );
            task.TaskProgressChanged += new TaskProgressChangedEventHandler( IRalbeVelTask_TaskProgressChanged );

            // Set up progress factor used to map progress to a percentage.
            _progressFactor = task.MaxProgress > 0 ? 100.0f / task.MaxProgress : 0.0f;

            // Start the task.
            task.Start();

            // Wait for operation to complete. This thread cannot be blocked because it must remain sensitive to events.
            // For that reason, we can't simply wait for the task to complete; message pumping is required.
            while( !task.Completed )
            {
                // If the user has requested cancellation, ask the task to stop.
                if( CancelRequested )
                {
                    // RequestCancel is repeated on every pass until the task reports completion.
                    task.RequestCancel( false );
                }

                // Pump messages if a message loop is running; otherwise wait on the task.
                if( _messageLoopThread != null )
                {
                    Application.DoEvents();
                }
                else
                {
                    // Without a message loop thread, Join(250) waits on the task and wakes every
                    // 250 ms to check for cancellation.
                    task.Join( 250 );
                }
            }

            // Detach from events.
            task.FileProgressChanged -= new FileProgressChangedEventHandler( IRalbeVelTask_FileProgressChanged );
            task.FolderProgressChanged -= new FolderProgressChangedEventHandler( IRalbeVelTask_FolderProgressChanged );
            task.TaskProgressChanged -= new TaskProgressChangedEventHandler( IRalbeVelTask_TaskProgressChanged );

            // Clear the window status, if possible.
            try
            {
                // Set console title.
                Console.Title = Properties.Resources.CLBaseTitle;
            }
#pragma warning disable 168
            catch( System.Exception )
            {
                // Ignore error.
            }
#pragma warning restore 168
        }

        /// <summary>
        /// Event called when progress is made during some task processing.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        private void IRalbeVelTask_TaskProgressChanged( object sender, TaskProgressEventArgs e )
        {
            // Only for command line mode.
            if( _titleTemplate != null )
            {
                // Clip here as currently inner loop doesn't always set these properly... this
                // completed count, for instance, includes files that were removed during a backup.
                int progress = (int) (_progressFactor * e.Progress);
                // Example: MaxProgress 400 gives a factor of 0.25, so Progress 200 shows 50. With
                // MaxProgress 0 the factor is 0 and the title stays at 0. Counts above MaxProgress
                // would exceed 100 without this clamp.
                if( progress < 0 )
                {
                    progress = 0;
                }
                else if( progress > 100 )
                {
                    progress = 100;
                }

                // Setting Console.Title can throw, for instance when the process has no console
                // window. Failures are ignored so title updates never interrupt the task.
                try
                {
                    // Post the progress to the console title.
                    Console.Title = string.Format( CultureInfo.CurrentCulture, _titleTemplate, progress );
                }
#pragma warning disable 168
                catch( System.Exception )
                {
                    // Ignore an error.
                }
#pragma warning restore 168
            }
        }

        /// <summary>
        /// Event called when progress is made processing a folder.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void IRalbeVelTask_FolderProgressChanged( object sender, FolderProgressEventArgs e )
        {
            if( TaskCommon.TaskProgressFailed( e.Progress ) )
            {
                Console.WriteLine( string.Format( CultureInfo.CurrentCulture, Properties.Resources.CLFolderFailed, e.Folder ) );
            }
        }

        /// <summary>
        /// Event called when progress is made processing a file.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void IRalbeVelTask_FileProgressChanged( object sender, FileProgressEventArgs e )
        {
            if( e.Progress == TaskProgress.Started )
            {
                // Just show the Console message.
                Console.WriteLine( e.File );
            }
            else if( TaskCommon.TaskProgressFailed( e.Progress ) )
            {
                // Only log failures.
                Console.WriteLine( string.Format( CultureInfo.CurrentCulture, Properties.Resources.CLFileFailed, e.File ) );
            }
        }

        /// <summary>
        /// Starts a peer restore operation.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PeerCommManager_StartPeerRestoreRequest( object sender, StartPeerTaskEventArgs e )
        {
            StartPeerTask( e, new TaskPeerRestore( e ), Properties.Resources.CLPeerRestoreTemplate );
        }

        /// <summary>
        /// Starts a peer check deleted operation.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PeerCommManager_StartPeerCheckDeletedRequest( object sender, StartPeerTaskEventArgs e )
        {
            StartPeerTask( e, new TaskPeerCheckDeleted( e ), Properties.Resources.CLPeerBackupTemplate );
        }

        /// <summary>
        /// Starts a peer backup operation.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PeerCommManager_StartPeerBackupRequest( object sender, StartPeerTaskEventArgs e )
        {
            StartPeerTask( e, new TaskPeerBackup( e ), Properties.Resources.CLPeerBackupTemplate );
        }

        /// <summary>
        /// Starts a peer send index operation.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PeerCommManager_StartIndexSendRequest( object sender, StartPeerTaskEventArgs e )
        {
            StartPeerTask( e, new TaskPeerSendIndex( e ), Properties.Resources.CLPeerSendIndexTemplate );
        }

        /// <summary>
        /// Starts a peer purge operation.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void PeerCommManager_StartPeerPurgeRequest( object sender, StartPeerTaskEventArgs e )
        {
            StartPeerTask( e, new TaskPeerPurge( e ), Properties.Resources.CLPeerBackupTemplate );
        }

        /// <summary>
        /// Starts a remote computer requested peer task.
        /// Starts the task if the limit of concurrent operations hasn't been exhausted. If
        /// it has, sets the event arguments to TooBusy so we can return that information to
        /// the remote computer and let that user know we're busy.
        /// </summary>
        /// <param name="e">Event arguments that may contain a response/result.</param>
        /// <param name="peerTask">Peer task to start.</param>
        /// <param name="startTaskTemplate">Resource string containg the start message to post.</param>
        private void StartPeerTask( StartPeerTaskEventArgs e, IRalbeVelTask peerTask, string startTaskTemplate )
        {
            // Acquire the Monitor, but don't allow deadlocks.
            if( Monitor.TryEnter( _peerTaskLockObject, 360000 ) )
            {
                // This runs only when the lock was taken within 360000 ms (six minutes). Otherwise
                // the request returns with e.Result untouched and the task is never started.
                try
                {
                    // The limit counts entries still in _peerTasks. Finished tasks leave the list
                    // only when the monitor thread sweeps, up to about 250 ms later, so a slot can
                    // look taken briefly after its task ends. TooBusy goes back to the requester
                    // through e.
                    if( _peerTasks.Count >= UserSettings.Settings.ConcurrentPeerConnections )
                    {
                        e.Result = StartPeerTaskResult.Busy;
                        return;
                    }

                    // Start the task smoothly; must not block for long.
                    peerTask.Start();

                    // A task is tracked only if e.TaskStarted is true after Start. A task that did
                    // not start is neither counted against the limit nor swept by the monitor
                    // thread.
                    if( e.TaskStarted )
                    {
                        // Add task m_peerTasks so we can see when it completes.
                        _peerTasks.Add( peerTask );

                        // Attach to progress events.
                        peerTask.FileProgressChanged += new FileProgressChangedEventHandler( peerTask_FileProgressChanged );
                        peerTask.FolderProgressChanged += new FolderProgressChangedEventHandler( peerTask_FolderProgressChanged );

                        // Post message about which computer we're connecting to.
                        Console.WriteLine( string.Format( CultureInfo.CurrentCulture,
                            startTaskTemplate,
                            UserSettings.Settings.BackupPartnerManager.GetPartner( e.PartnerId ).DisplayName ) );
                    }
                }
                finally
                {
                    Monitor.Exit( _peerTaskLockObject );
                }
            }
        }

        /// <summary>
        /// Called when progress took place in a RalbeVelTask peer task requested by a remote computer.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void peerTask_FolderProgressChanged( object sender, FolderProgressEventArgs e )
        {
            if( TaskCommon.TaskProgressFailed( e.Progress ) )
            {
                IRalbeVelTask task = sender as IRalbeVelTask;
                // Peer task failures go only to the diagnostic log, not the console.
                DiagHelper.LogException( DiagSeverity.Informational,
                    string.Format( CultureInfo.InvariantCulture, "Peer task folder failure: {0}, {1}, {2}", task.Name, e.Progress, e.Folder ),
                    e.Exception );
            }
        }

        /// <summary>
        /// Called when progress took place in a RalbeVelTask peer task requested by a remote computer.
        /// </summary>
        /// <param name="sender">Object issuing this event.</param>
        /// <param name="e">Event arguments.</param>
        private void peerTask_FileProgressChanged( object sender, FileProgressEventArgs e )
        {
            if( TaskCommon.TaskProgressFailed( e.Progress ) )
            {
                IRalbeVelTask task = sender as IRalbeVelTask;
                DiagHelper.LogException( DiagSeverity.Informational,
                    string.Format( CultureInfo.InvariantCulture, "Peer task file failure: {0}, {1}, {2}", task.Name, e.Progress, e.File ),
                    e.Exception );
            }
        }

        /// <summary>
        /// Called as a thread that keeps the commmand line processor live while tasks
        /// are running in response to remote computers. Tasks are stopped to complete
        /// or terminated when the cancel flag is set.
        /// </summary>
        private void WaitForPeerTasks()
        {
            // Log "peer thread started".
            DiagHelper.LogThreadStart( Thread.CurrentThread );

            // Since we're not using a message pump here, we cannot use System.Timers.Timer.
            bool waiting = true;
            DateTime start = DateTime.Now;
            int count = 0;

            // List used to hold IRalbeVelTask items that have completed so we can remove them.
            // We cannot remove items within the foreach loop.
            List<IRalbeVelTask> completedTasks = new List<IRalbeVelTask>( UserSettings.MaxConcurrentPeerConnections );

            while( waiting )
            {
                // Get a copy of the count first, then process list only if something is there.
                // This avoids unnecessary locking in a loop that can run for a long time.
                count = 0;

                // Use a monitor here as copies of the objects must be atomic.
                if( Monitor.TryEnter( _peerTaskLockObject, 360000 ) )
                {
                    // The count is copied under the lock and the lock is released at once. This
                    // way the idle path holds the lock only briefly and does not hold up
                    // StartPeerTask.
                    count = _peerTasks.Count;
                    Monitor.Exit( _peerTaskLockObject );
                }

                // If the lock cannot be taken within 360000 ms (six minutes), count stays 0 and
                // the pass counts as idle. The shutdown timers can then advance even though tasks
                // are still listed.
                if( count == 0 )
                {
                    // DateTime.MinValue is the marker that no peer task has finished yet. Until
                    // one finishes, the thread gives up only after _waitMins from its own start,
                    // 60 minutes by default. After that, each idle spell ends it once
                    // PeerNextConnectionWaitMins pass, so a last task finishing at minute 20 lets
                    // it stop after minute 25.
                    if( _lastPeerTaskCompleted == DateTime.MinValue )
                    {
                        // Wait just a little here for a task to start. When it starts, we'll reset
                        // this value to datetime.now. If we don't, we must have had an error when
                        // a remote command to start arrived.
                        if( start.AddMinutes( _waitMins ) < DateTime.Now )
                        {
                            waiting = false;
                        }
                    }
                    else
                    {
                        // Wait a few minutes.
                        if( _lastPeerTaskCompleted.AddMinutes( PeerNextConnectionWaitMins ) < DateTime.Now )
                        {
                            waiting = false;
                        }
                    }
                }
                else if( Monitor.TryEnter( _peerTaskLockObject, 360000 ) )
                {
                    // Avoid deadlocks.
                    try
                    {
                        // Clear out completed tasks list.
                        completedTasks.Clear();

                        // Completed tasks are only collected in this loop. Removing them from
                        // _peerTasks inside the foreach would invalidate the enumerator and throw.
                        foreach( IRalbeVelTask peerTask in _peerTasks )
                        {
                            if( peerTask.Completed )
                            {
                                // Remove the task after the foreach loop.
                                completedTasks.Add( peerTask );

                                // Detach from events.
                                peerTask.FileProgressChanged -= new FileProgressChangedEventHandler( peerTask_FileProgressChanged );
                                peerTask.FolderProgressChanged -= new FolderProgressChangedEventHandler( peerTask_FolderProgressChanged );

                                // Post message about which computer we've disconnected from.
                                Console.WriteLine( string.Format( CultureInfo.CurrentCulture,
                                    Properties.Resources.CLPeerDisconnect,
                                    UserSettings.Settings.BackupPartnerManager.GetPartner( peerTask.PartnerId ).DisplayName ) );
                            }
                            else if( CancelRequested )
                            {
                                peerTask.RequestCancel( false );
                            }
                        }

                        // Remove tasks that are completed.
                        foreach( IRalbeVelTask peerTask in completedTasks )
                        {
                            _peerTasks.Remove( peerTask );
                        }

                        // Mark the time of the last completition is we're at 0 count.
                        if( _peerTasks.Count == 0 )
                        {
                            // The idle clock restarts only when a sweep empties the list. After
                            // the constructor this thread is the only writer, which is why the
                            // count == 0 branch reads it without the lock.
                            _lastPeerTaskCompleted = DateTime.Now;
                        }
                    }
                    finally
                    {
                        Monitor.Exit( _peerTaskLockObject );
                    }
                }

                // The thread ends on this pass. Tasks asked to cancel above are not waited for
                // here, and Run stops waiting as soon as this thread returns.
                if( CancelRequested )
                {
                    // Stop waiting; all running tasks have been requested to stop.
                    waiting = false;
                }

                // Pause somewhat and pump messages so ongoing tasks with GUI components can operate correctly.
                if( waiting )
                {
                    Thread.Sleep( 250 );
                    // DoEvents here pumps this thread's own messages, not the main thread's.
                    Application.DoEvents();
                }
            }

            // Log "peer thread stopped".
            DiagHelper.LogThreadEnd( Thread.CurrentThread );
        }

        /// <summary>
        /// Parses command line parameters.
        /// </summary>
        /// <returns>True if there are enough valid parameters to proceed; false if not.</returns>
        private bool ParseCommandLine()
        {
            bool result = false;
            bool valid = true;

            foreach( string arg in _args )
            {
                valid = true;

                // Arguments are preceded by the forward slace (/) character.
                if( arg.Length < 2 )
                {
                    // Single-character and empty arguments are rejected before arg[1] is read.
                    valid = false;
                }

                // Check the switch character.
                if( valid )
                {
                    // Only the second character chooses the switch. The first is not checked and
                    // the rest is ignored except by /w, so "/local" counts as /l and "-l" is
                    // accepted too.
                    switch( char.ToLowerInvariant( arg[1] ) )
                    {
                        case 'l':
                            // Backup local
                            _localBackup = true;
                            break;

                        case 'v':
                            // Backup Verify
                            _localVerify = true;
                            break;

                        case 'r':
                            // Backup Remote
                            _remoteBackup = true;
                            break;

                        case 'p':
                            // Backup Peer... this computer is awake only to backup peer computers
                            _peerBackup = true;
                            break;

                        case 'w':
                            // Wait mins (modal for all backup types)
                            _waitMins = ParseIntArgument( arg, DefaultWaitMins );
                            break;

                        case 't':
                            // Trace mode; send tracing messages to console.
                            _trace = true;
                            break;

                        case 'q':           // Quiet - not supported
                        case 's':           // Stop - not supported
                        case 'u':           // Update backup list only - not supported
                        default:
                            // These letters are reported as bad commands like any unknown letter.
                            valid = false;
                            break;
                    }
                }

                // Log invalid commands... but keep listening for valid ones.
                if( !valid )
                {
                    // An invalid argument is only reported; parsing goes on, and the run still
                    // proceeds if some action switch was found.
                    Console.WriteLine( string.Format( CultureInfo.CurrentCulture, Properties.Resources.CLBadCommand, arg ) );
                }
            }

            // Command exists if any of these are true.
            if( _localBackup || _remoteBackup || _localVerify || _peerBackup )
            {
                // /t and /w set no action, so a command line holding only those returns false and
                // prints the usage.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Parses an int value from an argument string.
        /// </summary>
        /// <param name="arg">Arument to parse.</param>
        /// <param name="defaultValue">Default value if not found.</param>
        /// <returns>Value of found integer or default.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        private static int ParseIntArgument( string arg, int defaultValue )
        {
            int result = defaultValue;

            // The value follows the colon.
            int delimiter = arg.IndexOf( ':' );
            // delimiter > 1 requires the colon to follow the switch letter. For example, "/w:30"
            // has it at index 2 and yields 30, while "/w" without a colon keeps the default.
            if( delimiter > 1 )
            {
                try
                {
                    string num = arg.Substring( delimiter + 1 );
                    // "/w:" yields an empty string and "/w:abc" yields text; both throw here and
                    // fall back to the default. Negative numbers are accepted as given.
                    result = Convert.ToInt32( num, CultureInfo.CurrentCulture );
                }
#pragma warning disable 168
                catch( Exception )
                {
                    // Bad value; use the default.
                    result = defaultValue;
                }
#pragma warning restore 168
            }

            return result;
        }

        /// <summary>
        /// Thread procedure that runs a message loop.
        /// </summary>
        private void MessageLoopThread()
        {
            // Log "message loop started".
            DiagHelper.LogThreadStart( Thread.CurrentThread );

            // Let unhandled exceptions propagate, then run the message loop.
            Application.SetUnhandledExceptionMode( UnhandledExceptionMode.ThrowException );
            // This runs with no form until Application.Exit in Run's finally block ends it.
            Application.Run();

            // Log "message loop stopped".
            DiagHelper.LogThreadEnd( Thread.CurrentThread );
        }

        #endregion

        #region IDisposable implementation

        #region Public Methods

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // This class is not derived and does not use unmanaged data.
            Dispose( true );
            // Dispose(false) releases nothing, so the finalizer is skipped after explicit
            // disposal.
            System.GC.SuppressFinalize( this );
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Dispose of resources used by the object; canDisposeManagedResources is true
        /// when called from Dispose() and false when called from the finalizer.
        /// </summary>
        /// <param name="canDisposeManagedResources">True if called from Dispose,
        /// otherwise false; if false, only unmanaged resources are removed from memory.</param>
        private void Dispose( bool canDisposeManagedResources )
        {
            // Only the managed listener is released, and only from Dispose(). Run already disposes
            // and clears it, in which case this does nothing.
            if( canDisposeManagedResources && (_listener != null) )
            {
                // Clean up resource and release our reference to it.
                _listener.Dispose();
                _listener = null;
            }
        }

        #endregion

        #endregion
    }
}
