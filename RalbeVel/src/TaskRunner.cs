/*
 * Runs an array of IRalbeVelTask objects one after another on a background thread, while
 * presenting them to callers as a single IRalbeVelTask. Start launches RunTasks, which attaches
 * each task, starts it, polls until it finishes, then detaches it. Attaching subscribes to the
 * task's events and copies the runner's failure, cancel and paused-time state onto it; detaching
 * copies that state back, so outcomes flow from one task into the next. Progress is the sum of
 * finished tasks' maxima plus the current task's value, and status reads and control requests go
 * to whichever task is current. A static ReaderWriterLock guards the shared fields and the
 * current-task switch.
 */
using System;
using System.Threading;
using WelteLix;
using System.Diagnostics.CodeAnalysis;

using BackupTasks;
using CyveNix;
using ElvaTor;

namespace RalbeVel
{
    public class TaskRunner : IRalbeVelTask
    {
        /// <summary>
        /// Static, so one lock is shared by every TaskRunner instance. Each acquire waits up to
        /// 360,000 ms (60 * 1000 * 6, six minutes), and ReaderWriterLock throws
        /// ApplicationException if that time runs out.
        /// </summary>
        private static ReaderWriterLock _rwLock = new ReaderWriterLock();

        /// <summary>
        /// Background thread running RunTasks; null until Start, and Join treats that as already
        /// finished.
        /// </summary>
        private Thread _monitorThread;

        /// <summary>
        /// _tasks is the fixed run order; _currentTask starts as the first entry and is swapped by
        /// AttachTask under the writer lock, so reads made under the reader lock see either the old
        /// or the new task, not a half-done switch.
        /// </summary>
        private IRalbeVelTask[] _tasks;
        private IRalbeVelTask _currentTask;

        private string _name;

        /// <summary>
        /// _maxProgress is the sum of all tasks' MaxProgress; _overallProgress adds each finished
        /// task's MaxProgress, and _currentTaskProgress holds the running task's latest reported
        /// value.
        /// </summary>
        private int _maxProgress;
        private int _currentTaskProgress;
        private int _overallProgress;

        private bool _completed;
        private bool _failed;
        private bool _nonCommsFailed;
        private bool _remoteAborted;
        private bool _cancelled;
        private bool _cancelIsSystemShutdown;
        private TimeSpan _timeRemaining;

        /// <summary>
        /// _lastTaskPaused carries paused time from a detached task into the next one; _started is
        /// set by Start and is the base for the time-remaining estimate.
        /// </summary>
        private TimeSpan _lastTaskPaused;
        private DateTime _started;

        public event TaskProgressChangedEventHandler TaskProgressChanged;
        public event FileProgressChangedEventHandler FileProgressChanged;
        public event FolderProgressChangedEventHandler FolderProgressChanged;
        public event PeerPauseOrResumeEventHandler PeerPauseOrResume;
        public event StageProgressChangedEventHandler StageChanged;

        /// <summary>
        /// Rejects a null or empty task array and a null name. It sums every task's MaxProgress
        /// once, here, so a maximum that changes later is not picked up. Example: tasks with
        /// MaxProgress 100 and 50 give MaxProgress 150.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public TaskRunner(IRalbeVelTask[] tasks, string name)
        {
            if (tasks == null)
                throw new ArgumentNullException("tasks");

            if (tasks.Length == 0)
                throw new InvalidOperationException("Must provide at least one task to run");

            if (name == null)
                throw new ArgumentNullException("name");
            
            _tasks = tasks;
            _currentTask = _tasks[0];
            _name = name;

            for(int i=0; i<_tasks.Length; i++)
            {
                _maxProgress += _tasks[i].MaxProgress;              
            }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Like the other pass-through getters below, reads the current task's value under the
        /// reader lock, so the result changes as RunTasks moves from task to task.
        /// </summary>
        public int PartnerId
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                int partnerId = _currentTask.PartnerId;
                _rwLock.ReleaseReaderLock();

                return partnerId; 
            }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
        }

        /// <summary>
        /// Example: after a first task with MaxProgress 100 finishes, a second task reporting 20
        /// gives 100 + 20 = 120 out of the summed maximum.
        /// </summary>
        public int CurrentProgress
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                int currentProgress = _overallProgress + _currentTaskProgress;
                _rwLock.ReleaseReaderLock();
                return currentProgress;
            }
        }

        public TimeSpan TimeRemaining
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                TimeSpan timeRemaining = _timeRemaining;
                _rwLock.ReleaseReaderLock();
                return timeRemaining;
            }

            // Written only by ReportProgress; Start resets the field directly before the run
            // thread exists.
            private set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _timeRemaining = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Forwards to the current task in both directions; the set takes the writer lock so it
        /// cannot interleave with a task switch.
        /// </summary>
        public TimeSpan TimePaused
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                TimeSpan timePaused = _currentTask.TimePaused;
                _rwLock.ReleaseReaderLock();
                return timePaused;
            }

            set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _currentTask.TimePaused = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public string CurrentFile
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                string currentFile = _currentTask.CurrentFile;
                _rwLock.ReleaseReaderLock();
                return currentFile;
            }
        }

        public string CurrentFolder
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                string currentFolder = _currentTask.CurrentFolder;
                _rwLock.ReleaseReaderLock();
                return currentFolder;
            }
        }

        public ZalmeliaLocalStateStage CurrentStage
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                ZalmeliaLocalStateStage currentStage = _currentTask.CurrentStage;
                _rwLock.ReleaseReaderLock();
                return currentStage;
            }
        }

        public bool PausedLocal
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool pausedLocal = _currentTask.PausedLocal;
                _rwLock.ReleaseReaderLock();
                return pausedLocal;
            }
        }

        public bool PausedRemote
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool pausedRemote = _currentTask.PausedRemote;
                _rwLock.ReleaseReaderLock();
                return pausedRemote;
            }
        }

        /// <summary>
        /// Set to true only by RunTasks after its loop ends, including when a system-shutdown
        /// cancel stops the run early.
        /// </summary>
        public bool Completed
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool completed = _completed;
                _rwLock.ReleaseReaderLock();
                return completed;
            }

            private set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _completed = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Failed, NonCommsFailed, RemoteAborted and Cancelled hold the run-wide outcome.
        /// DetachTask copies them from the finished task and AttachTask copies them onto the next,
        /// so the runner's values lag the running task until it is detached.
        /// </summary>
        public bool Failed
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool failed = _failed;
                _rwLock.ReleaseReaderLock();
                return failed;
            }

            set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _failed = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool NonCommsFailed
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool nonCommsFailed = _nonCommsFailed;
                _rwLock.ReleaseReaderLock();
                return nonCommsFailed;
            }

            set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _nonCommsFailed = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public bool RemoteAborted
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool remoteAborted = _remoteAborted;
                _rwLock.ReleaseReaderLock();
                return remoteAborted;
            }

            set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _remoteAborted = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
        public bool Cancelled
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool cancelled = _cancelled;
                _rwLock.ReleaseReaderLock();
                return cancelled;
            }

            set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _cancelled = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Set by RequestCancel; RunTasks checks each task's own flag, not this one, when deciding
        /// to stop.
        /// </summary>
        public bool CancelIsSystemShutdown
        {
            get 
            {
                _rwLock.AcquireReaderLock(60 * 1000 * 6);
                bool cancelIsSystemShutdown = _cancelIsSystemShutdown;
                _rwLock.ReleaseReaderLock();
                return cancelIsSystemShutdown;
            }

            private set
            {
                _rwLock.AcquireWriterLock(60 * 1000 * 6);
                _cancelIsSystemShutdown = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Forwarded under the reader lock so the sample comes from a task that cannot be swapped
        /// out mid-call.
        /// </summary>
        public void SampleStats(out TaskCommsMode commsMode, out long bps, out long fileSize, out long filePos)
        {
            _rwLock.AcquireReaderLock(60 * 1000 * 6);
            _currentTask.SampleStats(out commsMode, out bps, out fileSize, out filePos);
            _rwLock.ReleaseReaderLock();
        }

        /// <summary>
        /// Returns at once; the run happens on a background thread named after the runner, which
        /// does not keep the process alive.
        /// </summary>
        public void Start()
        {
            _started = DateTime.Now;
            _timeRemaining = TimeSpan.Zero;
            _monitorThread = new Thread(new ThreadStart(RunTasks));
            _monitorThread.IsBackground = true;
            _monitorThread.Name = Name;
            _monitorThread.Start();
        }

        /// <summary>
        /// Returns true when Start was never called; otherwise waits up to the timeout for RunTasks
        /// to finish, including its final Completed = true.
        /// </summary>
        public bool Join(int millisecondsTimeout)
        {
            return _monitorThread == null ? true : _monitorThread.Join(millisecondsTimeout);
        }

        /// <summary>
        /// Only the task that is current at the time receives the request; AttachTask passes no
        /// pause state on to later tasks.
        /// </summary>
        public void RequestPause()
        {
            _rwLock.AcquireReaderLock(60 * 1000 * 6);
            _currentTask.RequestPause();
            _rwLock.ReleaseReaderLock();
        }

        public void RequestResume()
        {
            _rwLock.AcquireReaderLock(60 * 1000 * 6);
            _currentTask.RequestResume();
            _rwLock.ReleaseReaderLock();
        }

        /// <summary>
        /// Records the shutdown flag on the runner first, then cancels the current task under the
        /// reader lock.
        /// </summary>
        public void RequestCancel(bool systemShutdown)
        {
            CancelIsSystemShutdown = systemShutdown;
            _rwLock.AcquireReaderLock(60 * 1000 * 6);
            _currentTask.RequestCancel(systemShutdown);
            _rwLock.ReleaseReaderLock();
        }

        /// <summary>
        /// Thread body: for each task in order, attach it, report its starting stage, start it,
        /// wait for it, then detach it. Completed is set after the loop, whether every task ran or
        /// a shutdown cancel ended the run early.
        /// </summary>
        private void RunTasks()
        {
            DiagHelper.LogThreadStart(Thread.CurrentThread);

            for (int i = 0; i < _tasks.Length; i++)
            {
                AttachTask(_tasks[i]);
                
                ReportStage(_tasks[i].CurrentStage);
                
                _tasks[i].Start();

                // Polls in 250 ms Join slices; the loop ends when the task reports Completed or
                // its Join returns true, whichever comes first.
                while (!_tasks[i].Completed)
                {
                    if (_tasks[i].Join(250))
                        break;
                }

                // Folds the task's MaxProgress into overall progress and copies its outcome flags
                // back before the next task is attached.
                DetachTask(_tasks[i]);

                // A system-shutdown cancel skips all remaining tasks. Any other cancel or failure
                // still runs them, with the inherited flags telling each later task what happened.
                if (_tasks[i].CancelIsSystemShutdown)
                    break;
            }

            Completed = true;

            DiagHelper.LogThreadEnd(Thread.CurrentThread);
        }

        /// <summary>
        /// Runs entirely under the writer lock. Reading Failed, Cancelled and the other properties
        /// here re-enters the lock, which ReaderWriterLock allows for the thread holding the writer
        /// lock.
        /// </summary>
        private void AttachTask(IRalbeVelTask task)
        {
            _rwLock.AcquireWriterLock(60 * 1000 * 6);

            // Also reset in DetachTask; here it covers the first task.
            _currentTaskProgress = 0;
            task.TaskProgressChanged += new TaskProgressChangedEventHandler(task_TaskProgressChanged);
            task.FileProgressChanged += new FileProgressChangedEventHandler(task_FileProgressChanged);
            task.FolderProgressChanged += new FolderProgressChangedEventHandler(task_FolderProgressChanged);
            task.PeerPauseOrResume += new PeerPauseOrResumeEventHandler(task_PeerPauseOrResume);
            task.StageChanged += new StageProgressChangedEventHandler(task_StageChanged);
            
            // New task inherits failed status (e.g. to report "Upload Failed" correctly)
            task.Failed = Failed;
            task.NonCommsFailed = NonCommsFailed;
            task.RemoteAborted = RemoteAborted;
            task.Cancelled = Cancelled;
            
            // New task inherits time paused - this makes for nice behaviour overall with many tasks
            // in a backup set, and keeps TimePaused messy detail out of the human interfaces.
            task.TimePaused = _lastTaskPaused;

            // Switched last, after the task carries the inherited state, so forwarded calls reach
            // it only once it is prepared.
            _currentTask = task;

            _rwLock.ReleaseWriterLock();
        }

        /// <summary>
        /// Unsubscribes with new delegate instances, which works because delegate removal matches
        /// on target and method; afterwards, events the finished task raises no longer reach the
        /// runner's listeners.
        /// </summary>
        private void DetachTask(IRalbeVelTask task)
        {
            _rwLock.AcquireWriterLock(60 * 1000 * 6);

            task.TaskProgressChanged -= new TaskProgressChangedEventHandler(task_TaskProgressChanged);
            task.FileProgressChanged -= new FileProgressChangedEventHandler(task_FileProgressChanged);
            task.FolderProgressChanged -= new FolderProgressChangedEventHandler(task_FolderProgressChanged);
            task.PeerPauseOrResume -= new PeerPauseOrResumeEventHandler(task_PeerPauseOrResume);
            task.StageChanged -= new StageProgressChangedEventHandler(task_StageChanged);
            // Outcome flags and paused time flow back into the runner here, to be handed on by the
            // next AttachTask.
            Failed = task.Failed;
            NonCommsFailed = task.NonCommsFailed;
            RemoteAborted = task.RemoteAborted;
            Cancelled = task.Cancelled;
            _lastTaskPaused = task.TimePaused;

            // Adds the task's full MaxProgress even if it failed or was cancelled part way, so
            // overall progress jumps to that task's end.
            _overallProgress += task.MaxProgress;
            _currentTaskProgress = 0;
            _rwLock.ReleaseWriterLock();

            // Called after releasing the lock, since ReportProgress takes the lock itself through
            // CurrentProgress and TimeRemaining and then raises events to outside handlers.
            ReportProgress();
        }

        /// <summary>
        /// Estimates time remaining by linear extrapolation of active time. Example: 10 minutes
        /// elapsed with 2 paused gives 8 minutes; at CurrentProgress 40 of 100 the total is 8 / 40
        /// * 100 = 20 minutes, so 12 remain.
        /// </summary>
        private void ReportProgress()
        {
            // Skipped at zero progress to avoid dividing by zero; TimeRemaining then keeps its
            // previous value, TimeSpan.Zero after Start.
            if (CurrentProgress > 0)
            {
                TimeSpan timeSoFar = DateTime.Now - _started;
                // Pause time comes from the current task, which inherited the earlier tasks' pause
                // total in AttachTask.
                timeSoFar = timeSoFar.Subtract(_currentTask.TimePaused);
                long ticksTotal = (long)(timeSoFar.Ticks / (float)CurrentProgress * _maxProgress);
                long ticksRemaining = ticksTotal - timeSoFar.Ticks;
                
                TimeRemaining = TimeSpan.FromTicks(ticksRemaining);
            }

            // Handlers run synchronously on the calling thread, with the runner as sender.
            if (TaskProgressChanged != null)
                TaskProgressChanged(this, new TaskProgressEventArgs(CurrentProgress, _maxProgress, TimeRemaining));
        }

        /// <summary>
        /// Used by RunTasks for each task's initial stage and by task_StageChanged for later stage
        /// changes.
        /// </summary>
        private void ReportStage(ZalmeliaLocalStateStage stage)
        {
            if (StageChanged != null)
                StageChanged(this, new StageProgressEventArgs(stage));
        }

        /// <summary>
        /// The file, folder and peer pause handlers re-raise the task's event with the runner as
        /// sender and the original event data unchanged.
        /// </summary>
        private void task_FolderProgressChanged(object sender, FolderProgressEventArgs e)
        {
            if (FolderProgressChanged != null)
                FolderProgressChanged(this, e);
        }

        private void task_FileProgressChanged(object sender, FileProgressEventArgs e)
        {
            if (FileProgressChanged != null)
                FileProgressChanged(this, e);
        }

        /// <summary>
        /// Stores the task's own progress, then recomputes overall progress and time remaining; the
        /// task's value has to be on the same scale as its MaxProgress for the sum to reach
        /// _maxProgress.
        /// </summary>
        private void task_TaskProgressChanged(object sender, TaskProgressEventArgs e)
        {
            _rwLock.AcquireWriterLock(60 * 1000 * 6);
            _currentTaskProgress = e.Progress;
            _rwLock.ReleaseWriterLock();

            ReportProgress();
        }

        private void task_PeerPauseOrResume(object sender, EventArgs e)
        {
            if (PeerPauseOrResume != null)
                PeerPauseOrResume(this, e);
        }

        private void task_StageChanged(object sender, StageProgressEventArgs e)
        {
            ReportStage(e.Stage);
        }
    }
}
