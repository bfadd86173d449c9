/*
 * Runs a backup partner's connection test steps one after another on a BackgroundWorker and shows
 * each step's outcome as a row made of an icon, a description and a result label. On Load the
 * steps come from TestConnectionStepFactory, the rows are built and the worker is started. Each
 * finished step is reported back to the GUI thread by its index; that row is updated, the next row
 * is enabled and the progress bar moves onto it, while a timer fills the bar against the step's
 * estimated seconds. When the worker ends, a message box shows either success or the first
 * failure's advice, and Retry re-runs the same step objects. Closing sets a flag and, if the
 * worker is still busy, detaches its handlers so late worker events leave the form alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>Shows a dialog box that tests connection progress</summary>
    public class TestConnectionDialog : ZalmeliaBaseForm
    {
        #region Fields

        // Used for manually arranging the progress indicators
        private const int LabelHeight = 16;
        /// <summary>
        /// Vertical gap between rows: each row moves y down by LabelHeight + LabelSpacing = 24
        /// pixels.
        /// </summary>
        private const int LabelSpacing = 8;
        private const int DescriptionWidth = 250;
        private const int ResultWidth = 100;
        private const int StartX = 12;
        private const int StartY = 9;

        /// <summary>
        /// Progress bar units per second of estimate: a step estimated at 5 seconds gets a Maximum
        /// of 500, and the timer adds 100 units per elapsed second.
        /// </summary>
        private const int ProgressScale = 100;

        private BackupPartner _partner;
        /// <summary>
        /// Set in Load. The three lists below are index-aligned with it, so row i in _icons,
        /// _descriptionLabels and _resultLabels belongs to _steps[i].
        /// </summary>
        private ITestConnectionStep[] _steps;

        private List<PictureBox> _icons;
        private List<Label> _descriptionLabels;
        private List<Label> _resultLabels;
        /// <summary>
        /// Set in FormClosing. The worker and timer handlers check it and return without touching
        /// the form.
        /// </summary>
        private bool _closed;

        /// <summary>
        /// Time at which the current step's bar was reset. timer_Tick measures elapsed time from
        /// it.
        /// </summary>
        private DateTime _stepStarted;
        /// <summary>
        /// Title text built from the partner's display name in Load. UpdateTitle joins it to the
        /// title root.
        /// </summary>
        private string _currentStem;

        private IContainer components;
        private Button buttonClose;
        private LinkLabel linkLabelOnlineHelp;
        private BackgroundWorker worker;
        private Button buttonRetry;
        private ProgressBar progressBar;
        private Timer timer;

        #endregion

        #region Constructors

        /// <summary>Constructor</summary>
        /// <param name="partner">Test connection with this partner</param>
        public TestConnectionDialog(BackupPartner partner)
            : base()
        {
            // Must run first, because it creates the worker, timer, progress bar and Close button
            // that later code uses.
            InitializeComponent();

            _partner = partner;
            _icons = new List<PictureBox>();
            _descriptionLabels = new List<Label>();
            _resultLabels = new List<Label>();
        }

        #endregion

        #region Event handlers and overrides

        /// <summary>Updates the form title bar</summary>
        /// <remarks>Uses the TitleRoot as a stem, not the supplied stem</remarks>
        protected override void UpdateTitle()
        {
            // If this runs before Load sets _currentStem, string.Format renders the null argument
            // as an empty string.
            this.Text = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", UserSettings.Settings.TitleRoot, _currentStem);
        }

        #endregion

        #region My code

        /// <summary>
        /// Adds one row of controls per step and sizes the form to fit them. It appends to the row
        /// lists, so it must run exactly once, after _steps is set.
        /// </summary>
        private void LayoutDialog()
        {
            // Add the elements
            int x = StartX;
            // Icon width (16), then a gap (8), then the left margin (12), giving 36. resultLeft is
            // then 36 + 250 + 8 = 294.
            int descLeft = 16 + 8 + 12;
            int resultLeft = descLeft + DescriptionWidth + 8;
            // Same value as StartY.
            int y = 9;

            for (int i = 0; i < _steps.Length; i++)
            {
                PictureBox i1 = new PictureBox();
                Label l1 = new Label();
                Label l2 = new Label();

                i1.Width = LabelHeight;
                i1.Height = LabelHeight;
                i1.Left = x;
                i1.Top = y;

                l1.Width = DescriptionWidth;
                l1.Height = LabelHeight;
                l1.Left = descLeft;
                l1.Top = y;
                l1.Text = _steps[i].Description;
                l1.TextAlign = ContentAlignment.MiddleLeft;

                l2.Width = ResultWidth;
                l2.Height = LabelHeight;
                l2.Left = resultLeft;
                l2.Top = y;
                l2.Text = string.Empty;
                l2.TextAlign = ContentAlignment.MiddleLeft;

                this.Controls.Add(i1);
                this.Controls.Add(l1);
                this.Controls.Add(l2);
                _icons.Add(i1);
                _descriptionLabels.Add(l1);
                _resultLabels.Add(l2);
                // Rows land at y = 9, 33, 57 and so on. After three steps y is 81, which the
                // height calculation below uses.
                y += LabelHeight + LabelSpacing;
            }

            // Set the size of the screen
            this.Width = resultLeft + ResultWidth + StartX + (this.Width - this.ClientRectangle.Width);
            // Client size is the content size. The difference between window size and client size
            // adds the border and title bar, so the client width is 294 + 100 + 12 = 406.
            this.Height = y + 32 + buttonClose.Height + (this.Height - this.ClientRectangle.Height);

            // Prepare progress bar
            progressBar.Width = ResultWidth;
            progressBar.Height = LabelHeight;
            // Brings the bar to the front so it draws over the result label it is placed on.
            progressBar.BringToFront();

            this.CenterToParent();
        }

        /// <summary>
        /// Does nothing while the worker is busy, so a run is never started on top of another one.
        /// </summary>
        private void StartTest()
        {
            if (!this.worker.IsBusy)
            {
                // Reset and start the progress
                buttonRetry.Enabled = false;
                for (int i = 0; i < _steps.Length; i++)
                {
                    _icons[i].Image = null;
                    _resultLabels[i].Text = string.Empty;

                    if (i > 0)
                    {
                        // Only the first row starts enabled. ProgressChanged enables each later
                        // row when the step before it passes.
                        _descriptionLabels[i].Enabled = false; // Except for the first one
                        _resultLabels[i].Enabled = false;
                    }
                }
                // Places the bar over the first row and starts timing it.
                SetProgressBar(0);

                // Start the background worker
                this.worker.RunWorkerAsync(_steps);
            }
        }

        /// <summary>
        /// An index past the last step is ignored. A step with no positive estimate hides the bar
        /// instead of showing it.
        /// </summary>
        private void SetProgressBar(int step)
        {
            if (step < _steps.Length)
            {
                if (_steps[step].EstimatedSeconds <= 0)
                {
                    progressBar.Visible = false;
                }
                else
                {
                    progressBar.Left = _resultLabels[step].Left;
                    progressBar.Top = _resultLabels[step].Top;
                    progressBar.Visible = true;
                    progressBar.Style = ProgressBarStyle.Continuous;
                    progressBar.Minimum = 0;
                    // Example: an EstimatedSeconds of 3 gives a Maximum of 300.
                    progressBar.Maximum = _steps[step].EstimatedSeconds * ProgressScale;
                    progressBar.Value = 0;

                    _stepStarted = DateTime.Now;
                    timer.Start();
                }
            }
        }

        #endregion

        #region Worker thread

        /// <summary>Handles the Load event</summary>
        private void TestConnectionDialog_Load(object sender, EventArgs e)
        {
            this.Icon = Properties.Resources.ZalmeliaIcon16;

            // With no partner, nothing is laid out or started.
            if (_partner != null)
            {
                _currentStem = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TestConnectionDialog_Title, _partner.DisplayName);

                // Null or empty steps throw here, so the form never lays out zero rows or runs an
                // empty test.
                _steps = TestConnectionStepFactory.GetTestConnectionSteps(_partner);
                if (_steps == null || _steps.Length == 0)
                    throw new InvalidOperationException("No test connection steps returned from GetTestConnectionSteps");

                LayoutDialog();
                UpdateTitle();

                // Start the test...
                StartTest();
            }
        }

        /// <summary>Handles the DoWork event</summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Since this code is on a background thread, explicitly set the background thread's data
            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "TestConnectionDialog.worker_DoWork";
            // Paired with LogThreadEnd after the loop.
            DiagHelper.LogThreadStart(System.Threading.Thread.CurrentThread);

            // Argument is the ITestConnectionStep array
            ITestConnectionStep[] steps = e.Argument as ITestConnectionStep[];
            BackgroundWorker worker = sender as BackgroundWorker;

            for (int i = 0; i < steps.Length; i++)
            {
                steps[i].RunTestStep();
                // Cancellation is checked only after a step finishes, so a running step is never
                // interrupted. A step that completes after a cancel is not reported.
                if (worker.CancellationPending) break;

                // The step index travels in the percentage slot. ProgressChanged treats it as an
                // index, not as a percent.
                worker.ReportProgress(i);
                // The failed step is reported before the loop stops, so its row still gets an
                // error icon.
                if (!steps[i].Passed) break; // Stop processing the rest of the tests
            }

            DiagHelper.LogThreadEnd(System.Threading.Thread.CurrentThread);
        }

        /// <summary>Handles the ProgressChanged event</summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Happens on the GUI thread
            if (this.IsDisposed || _closed) return; // If the caller goes away while testing - can happen

            // i is the row just finished; j is the row to activate next.
            int i = e.ProgressPercentage;
            int j = i + 1;

            if (i < _steps.Length)
            {
                _resultLabels[i].Text = _steps[i].Result;

                if (_steps[i].Passed)
                {
                    // A passed step shows the warning icon if it raised a warning, and the
                    // information icon otherwise.
                    if (_steps[i].Warning) 
                        _icons[i].Image = Properties.Resources.warning;
                    else
                        _icons[i].Image = Properties.Resources.information;

                    // Activate the next step
                    if (j < _steps.Length)
                    {
                        _descriptionLabels[j].Enabled = true;
                        _resultLabels[j].Enabled = true;

                        // Moves the bar onto the next row and restarts its timing for that step's
                        // estimate.
                        SetProgressBar(j);
                    }
                }
                else
                {
                    // No later row is enabled, because DoWork stops after a failure.
                    _icons[i].Image = Properties.Resources.error;
                }
            }
        }

        /// <summary>Handles the RunWorkerCompleted event</summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Happens on the GUI thread
            if (this.IsDisposed || _closed) return; // If the caller goes away while testing - can happen

            // See if we've got an advice message from the first failure
            string advice = e.Error != null ? e.Error.Message : null;
            // Only the first failed step's advice is shown. No error and no failed step means success.
            for (int i = 0; advice == null && i < _steps.Length; i++)
            {
                // Stops at the first failing step, matching the order in which the steps ran.
                if (!_steps[i].Passed)
                {
                    advice = _steps[i].AdviceMessage;
                    break;
                }
            }

            // Turn Retry back on again
            buttonRetry.Enabled = true;
            progressBar.Visible = false;
            // Stopped whether the run passed or failed.
            timer.Stop();

            // Show success message or failure message box
            if (advice == null)
            {
                // The success text includes the partner's display name.
                ZalmeliaMessageBox.Show(
                    this,
                    Properties.Resources.AdvancedPage_TestConnectSuccessMBTitle,
                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.AdvancedPage_TestConnectSuccessMBMessage, _partner.DisplayName),
                    ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Information);
            }
            else
            {
                // The failure text takes the display name and the advice as its two format
                // arguments.
                ZalmeliaMessageBox.Show(
                    this,
                    Properties.Resources.AdvancedPage_TestConnectionFailedMBTitle,
                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.AdvancedPage_TestConnectionFailedMBMessage, _partner.DisplayName, advice),
                    ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Error);
            }
        }

        #endregion

        #region Boring event handlers

        /// <summary>Handles the LinkClicked event</summary>
        private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpLauncher.ShowTopic(HelpTopic.TestConnectionWithInternetPartner);
        }

        /// <summary>Handles the Click event</summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>Handles the FormClosing event</summary>
        private void TestConnectionDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set before cancelling, so any event already queued still sees it and returns.
            _closed = true; // To stop the worker events updating this form

            // Cancel the worker if it's running
            if (this.worker.IsBusy)
            {
                // Detaching the handlers keeps completion and progress events away from a closing
                // form. CancelAsync only requests a stop, which DoWork checks between steps.
                this.worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
                this.worker.ProgressChanged -= new ProgressChangedEventHandler(this.worker_ProgressChanged);
                this.worker.CancelAsync();
            }
        }

        /// <summary>Handles the Click event</summary>
        private void buttonRetry_Click(object sender, EventArgs e)
        {
            // The button is enabled again only in RunWorkerCompleted, and StartTest also ignores
            // clicks while the worker is busy.
            StartTest();
        }

        /// <summary>Handles the Tick event</summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (IsDisposed || _closed)
                return;

            // Example: 2.5 seconds elapsed gives 250. The value is capped at Maximum because
            // ProgressBar rejects values above it, so a step that runs past its estimate shows a
            // full bar.
            TimeSpan ts = DateTime.Now - _stepStarted;
            int newProgress = (int)(ts.TotalSeconds * ProgressScale);
            if (newProgress > progressBar.Maximum)
                newProgress = progressBar.Maximum;
            progressBar.Value = newProgress;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>Clean up any resources being used</summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the timer, so disposing it also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built controls. The timer ticks every 250 ms, and the worker has both progress
        /// reporting and cancellation switched on, which DoWork relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestConnectionDialog));
            this.buttonClose = new System.Windows.Forms.Button();
            this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.buttonRetry = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // linkLabelOnlineHelp
            // 
            resources.ApplyResources(this.linkLabelOnlineHelp, "linkLabelOnlineHelp");
            this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            // 
            // worker
            // 
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
            // 
            // buttonRetry
            // 
            resources.ApplyResources(this.buttonRetry, "buttonRetry");
            this.buttonRetry.Name = "buttonRetry";
            this.buttonRetry.UseVisualStyleBackColor = true;
            this.buttonRetry.Click += new System.EventHandler(this.buttonRetry_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // timer
            // 
            this.timer.Interval = 250;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // TestConnectionDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonRetry);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TestConnectionDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Testing Connection";
            this.Load += new System.EventHandler(this.TestConnectionDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestConnectionDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
