/*
 * Shows a backup engine's live state in a WinForms panel made of a headline label, a current-file
 * label, a progress bar and a time-remaining label. InitApp copies the IZalmeliaControl's current
 * state into fields, paints it, then subscribes to four events; CloseApp detaches them. The event
 * handlers copy event data into those shared fields and call the Update methods, each of which
 * reposts itself to the UI thread with BeginInvoke when needed and then reads the fields.
 * UpdateState decides per state whether progress is shown and which folder template applies; file,
 * folder and progress events are dropped while progress is hidden. In idle states the labels show
 * the last backup result and when the next backup will run, taken from user settings.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using WelteLix.Properties;
using CyveNix;

namespace WelteLix
{
    /// <summary>
    /// Derives from BaseConsoleControl, whose PanelBackground is set in InitializeComponent;
    /// InitApp must be called before the control shows anything beyond its designer defaults.
    /// </summary>
    public class ConsoleProgressControl : BaseConsoleControl
    {
        // This control handles displaying current backup
        // Zalmelia state, file progress, and time remaining,
        // while linked to an instance of IZalmeliaControl

        private IZalmeliaControl _zalmeliaControl;
        /// <summary>
        /// True while Win32Helper has switched the bar to its paused look, so that call is made
        /// only on a change and undone when leaving Paused.
        /// </summary>
        private bool _progressPaused;
        /// <summary>
        /// Latest state from the control; UpdateProgress and UpdateIdle read this cached value
        /// rather than querying the control.
        /// </summary>
        private ZalmeliaLocalState _localState;
        /// <summary>
        /// State before the current one; when paused it tells which operation was paused.
        /// </summary>
        private ZalmeliaLocalState _previousLocalState;
        private ZalmeliaLocalStateStage _localStage;
        /// <summary>
        /// Null means no file to show, and UpdateFile then clears the label.
        /// </summary>
        private string _lastFile;
        private string _lastFolder;
        /// <summary>
        /// Set only by UpdateState; the file, folder and progress handlers ignore their events
        /// while it is false.
        /// </summary>
        private bool _showProgress;
        /// <summary>
        /// Format string with one placeholder for the folder path, chosen per state by UpdateState
        /// and used by UpdateFolder.
        /// </summary>
        private string _folderTemplate;
        /// <summary>
        /// Together with the next two fields, reset to 100, 0 and zero whenever UpdateState reaches
        /// an idle state.
        /// </summary>
        private int _progressMax;
        private int _lastProgress;
        private TimeSpan _timeRemaining;

        public ConsoleProgressControl()
        {
            // Must run first because it creates labelHeadline; the font is set afterwards so it
            // replaces whatever font ApplyResources gave the label.
            InitializeComponent();
            labelHeadline.Font = UserSettings.Settings.FontNormalBold;
        }

        /// <summary>
        /// Starts the process of showing the state of Zalmelia
        /// </summary>
        /// <param name="zalmeliaControl">The zalmeliaControl to draw current state from</param>
        public void InitApp(IZalmeliaControl zalmeliaControl)
        {
            // A null control would fail on the first property read below, so it is rejected with
            // the parameter name.
            if (zalmeliaControl == null)
                throw new ArgumentNullException("zalmeliaControl");

            _zalmeliaControl = zalmeliaControl;
            // UpdateState runs before the other Update methods because it sets _showProgress and
            // _folderTemplate, which they consult; when called off the UI thread, the queued
            // BeginInvoke calls keep this same order.
            _localState = _zalmeliaControl.LocalState;
            _previousLocalState = _zalmeliaControl.PreviousLocalState;
            _localStage = _zalmeliaControl.LocalStateStage;
            UpdateState();

            // Read after UpdateState, which may have cleared the file and folder fields;
            // UpdateFile only displays it if UpdateState enabled progress.
            _lastFile = _zalmeliaControl.CurrentFile;
            UpdateFile();

            _lastFolder = _zalmeliaControl.CurrentFolder;
            UpdateFolder();

            _progressMax = _zalmeliaControl.MaxProgress;
            _lastProgress = _zalmeliaControl.CurrentProgress;
            _timeRemaining = _zalmeliaControl.TimeRemaining;
            UpdateProgress();

            // Subscribed only after the initial paint, so later events build on the snapshot taken
            // above.
            _zalmeliaControl.FileStarted += _zalmeliaControl_FileStarted;
            _zalmeliaControl.FolderStarted += _zalmeliaControl_FolderStarted;
            _zalmeliaControl.ProgressChanged += _zalmeliaControl_ProgressChanged;
            _zalmeliaControl.LocalStateChanged += _zalmeliaControl_LocalStateChanged;
        }

        /// <summary>
        /// Stops the zalmeliaControl from updating this control, clean up event handlers
        /// </summary>
        public void CloseApp()
        {
            // Clear event handlers
            if (_zalmeliaControl != null)
            {
                // Nothing is detached if InitApp never ran; fields and labels keep their last
                // values and only the event flow stops.
                _zalmeliaControl.FileStarted -= _zalmeliaControl_FileStarted;
                _zalmeliaControl.FolderStarted -= _zalmeliaControl_FolderStarted;
                _zalmeliaControl.ProgressChanged -= _zalmeliaControl_ProgressChanged;
                _zalmeliaControl.LocalStateChanged -= _zalmeliaControl_LocalStateChanged;
            }
        }

        /// <summary>
        /// Updates idle messages if the zalmeliaControl is idle or paused
        /// </summary>
        public void UpdateIdle()
        {
            // Refreshes text only for idle-like states: Idle and RemoteBackup, and Paused when
            // RemoteBackup was the paused operation. Other states leave the labels alone, so a
            // call during a local operation does not overwrite the progress display.
            bool isIdle = false;

            switch (_localState)
            {
                case ZalmeliaLocalState.Idle:
                case ZalmeliaLocalState.RemoteBackup:
                    isIdle = true;
                    break;
                case ZalmeliaLocalState.Paused:
                    // paused might be between sections, so display
                    // either headline
                    if (_previousLocalState == ZalmeliaLocalState.RemoteBackup)
                        isIdle = true;
                    break;
            }

            if (isIdle)
                DoUpdateIdleMessage();
        }

        #region Event Handlers
        private void _zalmeliaControl_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
        {
            // All three values are stored before UpdateState runs so it sees one consistent set.
            _localState = e.CurrentState;
            _previousLocalState = e.PreviousState;
            _localStage = e.CurrentStage;
            UpdateState();
        }

        private void _zalmeliaControl_ProgressChanged(object sender, ProgressEventArgs e)
        {
            // Dropped values are not kept, so once progress is shown the bar reflects the next
            // event that arrives.
            if (_showProgress)
            {
                _progressMax = e.MaxProgress;
                _lastProgress = e.Progress;
                _timeRemaining = e.TimeRemaining;
                UpdateProgress();
            }
        }

        private void _zalmeliaControl_FolderStarted(object sender, PathEventArgs e)
        {
            if (_showProgress)
            {
                _lastFolder = e.Path;
                UpdateFolder();

                // A new folder clears the file so the previous folder's last file is not shown
                // under it.
                _lastFile = null;
                UpdateFile();
            }
        }

        private void _zalmeliaControl_FileStarted(object sender, PathEventArgs e)
        {
            if (_showProgress)
            {
                _lastFile = e.Path;
                UpdateFile();
            }
        }
        #endregion

        /// <summary>
        /// Updates headline and progress based on the current local state
        /// </summary>
        private void UpdateState()
        {
            // A posted call reads the fields when it runs, not when it was posted, so it shows
            // whatever the latest event stored.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateState));
                return;
            }

            bool idle = false;
            bool hasFolders = false;
            // States that set no headline leave it empty, which matters only where hasFolders is
            // true.
            string headline = string.Empty;

            switch (_localState)
            {
                // Startup writes the labels directly and hides progress, but it does not reset the
                // progress fields the way the idle branch does.
                case ZalmeliaLocalState.Startup:
                    labelHeadline.Text = Resources.ConsoleProgressControl_HeadlineStartup;
                    labelCurrentFile.Text = string.Empty;
                    _showProgress = false;
                    break;
                case ZalmeliaLocalState.Idle:
                case ZalmeliaLocalState.RemoteBackup:
                // Any state not listed is handled as idle.
                default:
                    idle = true;
                    break;
                case ZalmeliaLocalState.LocalBackup:
                    _showProgress = true;
                    _folderTemplate = Resources.ConsoleProgressControl_HeadlineBackupFolder;
                    hasFolders = true;
                    // Only Running keeps the last file and folder, so the current path continues
                    // to show; the other stages clear them so the stage headline appears instead
                    // of a stale path.
                    switch (_localStage)
                    {
                        case ZalmeliaLocalStateStage.CheckDeleted:
                            headline = Resources.ConsoleProgressControl_HeadlineBackupCheckDeleted;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        case ZalmeliaLocalStateStage.PrepareForVSS:
                            headline = Resources.ConsoleProgressControl_HeadlineBackupVSSPrepare;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        case ZalmeliaLocalStateStage.Finalize:
                            headline = Resources.ConsoleProgressControl_HeadlineBackupFinalize;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        case ZalmeliaLocalStateStage.Running:
                            headline = Resources.ConsoleProgressControl_HeadlineBackupRunning;
                            break;
                        default:
                            headline = Resources.ConsoleProgressControl_HeadlineBackupStarting;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                    }
                    break;
                case ZalmeliaLocalState.LocalPurge:
                    _showProgress = true;
                    _folderTemplate = Resources.ConsoleProgressControl_HeadlinePurgeFolder;
                    hasFolders = true;
                    // Purge clears paths only in Finalize; in any other stage a folder already
                    // reported stays in the headline.
                    switch (_localStage)
                    {
                        case ZalmeliaLocalStateStage.Finalize:
                            headline = Resources.ConsoleProgressControl_HeadlinePurgeFinalize;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        default:
                            headline = Resources.ConsoleProgressControl_HeadlinePurgeStartup;
                            break;
                    }
                    break;

                case ZalmeliaLocalState.LocalVerify:
                    _showProgress = true;
                    _folderTemplate = Resources.ConsoleProgressControl_HeadlineVerifyFolder;
                    hasFolders = true;
                    switch (_localStage)
                    {
                        case ZalmeliaLocalStateStage.Finalize:
                            headline = Resources.ConsoleProgressControl_HeadlineVerifyFinalize;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        default:
                            headline = Resources.ConsoleProgressControl_HeadlineVerify;
                            break;
                    }
                    break;
                // Local and remote restore share one template and headline set.
                case ZalmeliaLocalState.LocalRestore:
                case ZalmeliaLocalState.RemoteRestore:
                    _showProgress = true;
                    _folderTemplate = Resources.ConsoleProgressControl_HeadlineRestoreFolder;
                    hasFolders = true;
                    switch (_localStage)
                    {
                        case ZalmeliaLocalStateStage.Finalize:
                            headline = Resources.ConsoleProgressControl_HeadlineRestoreFinalize;
                            _lastFile = null;
                            _lastFolder = null;
                            break;
                        default:
                            headline = Resources.ConsoleProgressControl_HeadlineRestoreStarting;
                            break;
                    }
                    break;
                // hasFolders stays false here, so the headline and file label keep what was last
                // shown; only _showProgress changes, and UpdateProgress then draws the bar in its
                // paused look.
                case ZalmeliaLocalState.Paused:
                    switch (_previousLocalState)
                    {
                        case ZalmeliaLocalState.LocalBackup:
                        case ZalmeliaLocalState.LocalVerify:
                        case ZalmeliaLocalState.LocalRestore:
                        case ZalmeliaLocalState.RemoteRestore:
                        case ZalmeliaLocalState.LocalPurge:
                            _showProgress = true;
                            break;
                        case ZalmeliaLocalState.Idle:
                        case ZalmeliaLocalState.RemoteBackup:
                        default:
                            idle = true;
                            break;
                    }
                    break;
            }
            // A known folder takes precedence over the stage headline. Example: Running with
            // _lastFolder set shows the template filled with the path, while CheckDeleted has
            // already nulled the folder and shows its headline.
            if (hasFolders)
            {
                if (string.IsNullOrEmpty(_lastFolder))
                    labelHeadline.Text = headline;
                else
                    UpdateFolder();

                if (string.IsNullOrEmpty(_lastFile))
                    labelCurrentFile.Text = string.Empty;
                else
                    UpdateFile();
            }
            // Resetting progress fields and paths here means a later switch into a progress state
            // starts from zero rather than the previous run's values.
            if (idle)
            {
                DoUpdateIdleMessage();
                _showProgress = false;
                _progressMax = 100;
                _lastProgress = 0;
                _timeRemaining = TimeSpan.Zero;
                _lastFile = null;
                _lastFolder = null;
            }

            // Runs for every state so the bar and the time label are shown or hidden to match
            // _showProgress.
            UpdateProgress();
        }

        private void DoUpdateIdleMessage()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DoUpdateIdleMessage));
                return;
            }
            // DateTime.MinValue marks that no backup has ever completed; it is checked before the
            // cancelled flag, and only a completed, uncancelled backup shows its timestamp in the
            // "g" short date and time pattern.
            if (CyveNix.UserSettings.Settings.LastBackupCompleted == DateTime.MinValue)
            {
                labelHeadline.Text = Resources.ConsoleProgressControl_HeadlineLastBackupNever;
            }
            else if (CyveNix.UserSettings.Settings.LastBackupCancelled)
            {
                labelHeadline.Text = Resources.ConsoleProgressControl_HeadlineLastBackupCancelled;
            }
            else
            {
                labelHeadline.Text = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.ConsoleProgressControl_HeadlineLastBackup,
                    UserSettings.Settings.LastBackupCompleted.ToString("g", CultureInfo.CurrentCulture)
                    );
            }

            // With no backup set, the next-backup text is skipped entirely.
            if (UserSettings.Settings.BackupLCFManager.IsEmpty())
            {
                labelCurrentFile.Text = Resources.ConsoleProgressControl_FileNoBackupSet;
                return;
            }

            if (UserSettings.Settings.IsBackupNeeded())
            {
                if (UserSettings.Settings.ContinuousFirstBackup && UserSettings.Settings.LastBackupCompleted == DateTime.MinValue)
                {
                    // a safeguard, but probably impossible to reach
                    labelCurrentFile.Text = string.Empty;
                }
                else if (UserSettings.Settings.BackupWaitsForIdle)
                {
                    // need to perform logic similar to _backupTimer_Tick
                    int min = UserSettings.Settings.IdleWaitTime - Win32Helper.GetLastUserInputMS() / 1000;
                    // Treats IdleWaitTime as seconds, since it subtracts the milliseconds since
                    // last input divided by 1000, then integer division turns seconds into whole
                    // minutes. Example: 600 seconds to wait and 150000 ms since input gives 450
                    // seconds, then 7 minutes.
                    min /= 60;
                    // A wait already reached goes negative and under a minute truncates to 0; both
                    // display as 1 minute.
                    if (min < 1) min = 1;

                    // The unit word is singular only when the count is exactly 1.
                    labelCurrentFile.Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ConsoleProgressControl_FileNextBackupIdle,
                        min, min == 1 ? Resources.Minute : Resources.Minutes
                        );
                }
                else
                {
                    // Backup is needed, but no scheduled time and not waiting for idle
                    labelCurrentFile.Text = string.Empty;
                }
            }
            else
            {
                // Backup is not needed, next backup is scheduled for norm                    
                labelCurrentFile.Text = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.ConsoleProgressControl_FileNextBackup,
                    UserSettings.Settings.GetNextScheduledBackup().ToString("g", CultureInfo.CurrentCulture)
                    );
            }
        }

        private void UpdateProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateProgress));
                return;
            }
            if (_showProgress)
            {
                // Time remaining is shown only when positive and never in LocalBackup or Paused.
                // Hours, Minutes and Seconds are the TimeSpan components, so 1:05:30 left passes
                // 1, 5 and 30.
                if (_timeRemaining > TimeSpan.Zero
                    && _localState != ZalmeliaLocalState.LocalBackup
                    && _localState != ZalmeliaLocalState.Paused)
                {
                    labelProgress.Text = string.Format(CultureInfo.CurrentCulture,
                        Resources.TimeRemaining,
                        _timeRemaining.Hours, _timeRemaining.Minutes, _timeRemaining.Seconds);
                    // Visible is set only when it changes.
                    if (!labelProgress.Visible)
                        labelProgress.Visible = true;
                }
                else
                {
                    labelProgress.Visible = false;
                }

                if (_localState == ZalmeliaLocalState.Paused)
                {
                    // Zalmelia is paused, so we'll turn on progressbar
                    // style to Continuous and show the last progress
                    // made before pausing
                    if (progressBar.Style != ProgressBarStyle.Continuous)
                        progressBar.Style = ProgressBarStyle.Continuous;

                    // Maximum is set before Value because a ProgressBar throws when Value lies
                    // outside its range.
                    if (progressBar.Maximum != _progressMax)
                        progressBar.Maximum = _progressMax;

                    // The bar is zeroed when there is no progress yet, when the value exceeds the
                    // maximum, or when LocalBackup was paused, since that state never shows a
                    // continuous bar.
                    if (_lastProgress == 0 || _lastProgress > _progressMax || _previousLocalState == ZalmeliaLocalState.LocalBackup)
                    {
                        progressBar.Value = 0;
                    }
                    else
                    {
                        progressBar.Value = _lastProgress;
                        if (!_progressPaused)
                        {
                            // The paused look is applied once per pause and tracked in
                            // _progressPaused.
                            Win32Helper.SetProgressBarPaused(progressBar, true);
                            _progressPaused = true;
                        }
                    }
                }
                else
                {
                    // clear pause if it's on
                    if (_progressPaused)
                    {
                        // The paused look is removed before any live progress is drawn.
                        Win32Helper.SetProgressBarPaused(progressBar, false);
                        _progressPaused = false;
                    }

                    // Marquee is used when there is no usable value; Maximum and Value are left as
                    // they are in that case.
                    if (_lastProgress == 0 || _lastProgress > _progressMax || _localState == ZalmeliaLocalState.LocalBackup)
                    {
                        // LocalBackup sends cleanly updated files that don't
                        // make a good progress bar
                        if (progressBar.Style != ProgressBarStyle.Marquee)
                            progressBar.Style = ProgressBarStyle.Marquee;
                    }
                    else
                    {
                        if (progressBar.Style != ProgressBarStyle.Continuous)
                            progressBar.Style = ProgressBarStyle.Continuous;

                        // As in the paused branch, Maximum first so the Value assignment stays in
                        // range.
                        if (progressBar.Maximum != _progressMax)
                            progressBar.Maximum = _progressMax;

                        progressBar.Value = _lastProgress;
                    }
                }
                if (!progressBar.Visible)
                    progressBar.Visible = true;
            }
            else
            {
                // not showing progress
                progressBar.Visible = false;
                // Value goes to 0 before Maximum goes to 100, so neither assignment can fall
                // outside the bar's range whatever the previous maximum was.
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 0;
                progressBar.Maximum = 100;
                labelProgress.Visible = false;
            }
        }

        private void UpdateFile()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateFile));
                return;
            }
            if (_showProgress)
            {
                // Null clears the label; while progress is hidden the label is left untouched.
                if (_lastFile == null)
                {
                    labelCurrentFile.Text = string.Empty;
                    return;
                }
                // The file label has no template, so the path is the whole text.
                labelCurrentFile.Text = TruncatePathToFitLabel(null, _lastFile, labelCurrentFile);
            }
        }

        private void UpdateFolder()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateFolder));
                return;
            }
            if (_showProgress)
            {
                // Null empties the headline rather than falling back to a stage headline.
                if (_lastFolder == null)
                {
                    labelHeadline.Text = string.Empty;
                    return;
                }
                labelHeadline.Text = TruncatePathToFitLabel(_folderTemplate, 
                    _lastFolder, labelHeadline);
            }
        }

        /// <summary>
        /// Drops leading path segments one at a time, marking the cut with "...", until the
        /// formatted text measures narrower than the label. Example: "C:\Data\Work\f.txt" becomes
        /// "...Data\Work\f.txt", then "...Work\f.txt", then "...f.txt".
        /// </summary>
        private static string TruncatePathToFitLabel(string formatString, string contentString,
            Label targetLabel)
        {
            string labelString = string.Empty;
            // A disposed label yields an empty string instead of being measured.
            if (!targetLabel.IsDisposed)
            {
                using (Graphics g = targetLabel.CreateGraphics())
                {
                    if (formatString == null)
                        labelString = contentString;
                    else
                        labelString = string.Format(CultureInfo.CurrentCulture,
                        formatString, contentString);

                    string truncContent = contentString;
                    // Measured with the label's own font against its current width; text exactly
                    // as wide as the label still counts as too wide.
                    while (g.MeasureString(labelString, targetLabel.Font).Width >= targetLabel.Width)
                    {
                        // since the path is truncated by looking forward to the
                        // next directory separator, strip off the beginning
                        // character, if it's a separator, so we don't remove more
                        // than we need to
                        int index = truncContent.IndexOf(Path.DirectorySeparatorChar);
                        // -1 (no separator left) or 0 (text starts with a separator) ends the
                        // loop, returning the still too wide text as it is.
                        if (index <= 0)
                            break;
                        
                        // The +1 removes the separator itself, so the remainder starts at the next
                        // segment's name.
                        truncContent = "..." + truncContent.Substring(index+1);
                        
                        if (formatString == null)
                            labelString = truncContent;
                        else
                            labelString = string.Format(CultureInfo.CurrentCulture,
                                formatString, truncContent);
                    }
                }
            }
            return labelString;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container; child controls are disposed by the base
            // Control.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// These four controls are created and laid out in InitializeComponent.
        /// </summary>
        private ProgressBar progressBar;
        private Label labelHeadline;
        private Label labelCurrentFile;
        private Label labelProgress;
    
        /// <summary>
        /// Positions and texts come from the resource file via ApplyResources; the control stays
        /// 102 pixels tall and between 546 and 2000 wide, and the transparent backgrounds let
        /// PanelBackground show through.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConsoleProgressControl));
            progressBar = new System.Windows.Forms.ProgressBar();
            labelHeadline = new System.Windows.Forms.Label();
            labelCurrentFile = new System.Windows.Forms.Label();
            labelProgress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(progressBar, "progressBar");
            progressBar.Name = "progressBar";
            // 
            // labelHeadline
            // 
            resources.ApplyResources(labelHeadline, "labelHeadline");
            labelHeadline.BackColor = Color.Transparent;
            labelHeadline.Name = "labelHeadline";
            // 
            // labelCurrentFile
            // 
            resources.ApplyResources(labelCurrentFile, "labelCurrentFile");
            labelCurrentFile.BackColor = Color.Transparent;
            labelCurrentFile.Name = "labelCurrentFile";
            // 
            // labelProgress
            // 
            resources.ApplyResources(labelProgress, "labelProgress");
            labelProgress.BackColor = Color.Transparent;
            labelProgress.Name = "labelProgress";
            // 
            // this
            // 
            BackColor = Color.Transparent;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(labelProgress);
            this.Controls.Add(labelCurrentFile);
            this.Controls.Add(labelHeadline);
            this.Controls.Add(progressBar);
            MaximumSize = new System.Drawing.Size(2000, 102);
            MinimumSize = new System.Drawing.Size(546, 102);
            this.Name = "ConsoleProgressControl";
            PanelBackground = Properties.Resources._1_panel;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
