/*
 * Keeps the console window in step with the backup engine behind an IZalmeliaControl. On load, the
 * form subscribes to the control's state and pause/resume/cancel events and takes a snapshot of
 * the current values. Each event copies its values into fields and then redraws the progress label
 * and buttons. Because events may arrive off the UI thread, both redraw methods re-post themselves
 * through BeginInvoke. A timer refreshes the progress and partner panels, and on closing the form
 * unsubscribes and calls CloseApp on both panels. The buttons forward backup, pause, resume and
 * cancel requests, or open modal dialogs for restore, settings and to-do.
 */
namespace WelteLix
{
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CyveNix;
using UserSettings = CyveNix.UserSettings;
using Resources = WelteLix.Properties.Resources;

/// <summary>
/// Summary description for ZalmeliaConsole.
/// </summary>
public partial class ZalmeliaConsole : ZalmeliaBaseForm
{
	#region Fields
	/// <summary>
	/// These two fields are set from the control at load and by every LocalStateChanged event. The
	/// previous state is read only when the current state is Paused.
	/// </summary>
	private ZalmeliaLocalState _localState;
	private ZalmeliaLocalState _previousLocalState;
	private IZalmeliaControl _zalmeliaControl;
	/// <summary>
	/// Tells buttonPause_Click whether to send a pause or a resume request. The constructor sets it
	/// to true, and after that only SetPauseResumeCancelState changes it.
	/// </summary>
	private bool _pauseResumeIsPause;
	/// <summary>
	/// These three flags mirror the control's availability values. They are written at load and by
	/// PauseResumeCancelChanged, and read only by SetPauseResumeCancelState.
	/// </summary>
	private bool _pauseAvailable;
	private bool _resumeAvailable;
	private bool _cancelAvailable;
	#endregion

	#region Construction
	public ZalmeliaConsole(IZalmeliaControl zalmeliaControl)
	{
        // The null check runs before InitializeComponent, so a null argument throws before any
        // child control is created.
        if (zalmeliaControl == null)
        {
            throw new ArgumentNullException("zalmeliaControl");
        }

		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

		// These fonts replace the designer fonts, so they have to be set after InitializeComponent
		// has created the labels.
		this.labelProgress.Font = UserSettings.Settings.FontConsoleHeadline;
		this.labelPartnerStatus.Font = UserSettings.Settings.FontConsoleHeadline;
		this.labelMessages.Font = UserSettings.Settings.FontConsoleHeadline;

		_zalmeliaControl = zalmeliaControl;
        _pauseResumeIsPause = true;

        userMessageControl.SetZalmeliaControl(_zalmeliaControl);
	}
	#endregion

	#region Code
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.Forms.Control.set_Text(System.String)")]
	protected override void UpdateTitle() 
	{
		this.Text = UserSettings.Settings.TitleRoot;

        if (UserSettings.Settings.UsingOverrideXml)
        {
            this.Text = UserSettings.Settings.TitleRoot + " - Using override.xml";
        }

        bool isPro = UserSettings.Settings.IsPro;
        bool toDo = UserSettings.Settings.NextToDoDate != DateTime.MaxValue;

		if (isPro)
		{
			this.linkLabelUpgrade.Visible = false;
			this.linkLabelUpgrade.Enabled = false;
		}
		else
		{
			this.linkLabelUpgrade.Visible = true;
			this.linkLabelUpgrade.Enabled = true;
		}

		if (toDo)
		{
			this.linkLabelToDo.Visible = true;
			this.linkLabelToDo.Enabled = true;
		}
		else
		{
			this.linkLabelToDo.Visible = false;
			this.linkLabelToDo.Enabled = false;
		}

		if (toDo && !isPro)
		{
			this.labelSep.Visible = true;
		}
		else
		{
			this.labelSep.Visible = false;
		}
	}

	/// <summary>
	/// When called off the UI thread, the method queues itself and returns, and the queued call
	/// reads whatever the fields hold when it runs. It maps the state to a label text and enables
	/// backup, restore and settings only when idle or when paused from RemoteBackup.
	/// </summary>
	private void UpdateFromLocalState()
	{
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new MethodInvoker(UpdateFromLocalState));
		}
		else
		{
			string progress = Resources.ConsoleProgressIdle;
			bool allowControls = false;

			switch  (_localState)
			{
                case ZalmeliaLocalState.Startup:
                    progress = Resources.ConsoleProgressStartup;
                    break;

				case ZalmeliaLocalState.Paused:
					// A pause shows the paused text only for the listed local or restore states. A
					// pause after RemoteBackup keeps the idle text and allows the controls. A
					// pause after any other state keeps the idle text with the controls disabled.
					switch (_previousLocalState)
					{
						case ZalmeliaLocalState.LocalBackup:
							progress = Resources.ConsoleProgressPaused;
							break;

						case ZalmeliaLocalState.LocalVerify:
							progress = Resources.ConsoleProgressPaused;
							break;

						case ZalmeliaLocalState.LocalRestore:
							progress = Resources.ConsoleProgressPaused;
							break;

						case ZalmeliaLocalState.RemoteRestore:
							progress = Resources.ConsoleProgressPaused;
							break;

						case ZalmeliaLocalState.LocalPurge:
							progress = Resources.ConsoleProgressPaused;
							break;

						case ZalmeliaLocalState.RemoteBackup:
							allowControls = true;
							break;
					}
					break;

				case ZalmeliaLocalState.LocalBackup:
					progress = Resources.ConsoleProgressBackup;
					break;

				case ZalmeliaLocalState.LocalPurge:
					progress = Resources.ConsoleProgressPurge;
					break;

				case ZalmeliaLocalState.LocalVerify:
					progress = Resources.ConsoleProgressVerify;
					break;

				case ZalmeliaLocalState.LocalRestore:
				case ZalmeliaLocalState.RemoteRestore:
					progress = Resources.ConsoleProgressRestore;
					break;
					
				// Every state not named above, including any idle state, lands here. This is the
				// only branch besides a paused RemoteBackup that re-enables the buttons.
				default:
					progress = Resources.ConsoleProgressIdle;
					allowControls = true;
					break;
			}
		
			this.labelProgress.Text = progress;

			this.consoleButtonBackup.Enabled = allowControls;
			this.consoleButtonRestore.Enabled = allowControls;
			this.consoleButtonSettings.Enabled = allowControls;
		}
	}

	/// <summary>
	/// Pause wins when both pause and resume are available. When neither is available, the button
	/// shows pause but is disabled, and the flag resets to pause.
	/// </summary>
	private void SetPauseResumeCancelState()
	{
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new MethodInvoker(SetPauseResumeCancelState));
		}
		else
		{
			if (_pauseAvailable)
			{
				this.buttonPauseResume.Text = Resources.PauseButtonText;
				this.buttonPauseResume.Image = Resources.pause_blue;
				this.buttonPauseResume.Enabled = true;
				_pauseResumeIsPause = true;
			}
			else if (_resumeAvailable)
			{
				this.buttonPauseResume.Text = Resources.ResumeButtonText;
				this.buttonPauseResume.Image = Resources.resume_blue;
				this.buttonPauseResume.Enabled = true;
				_pauseResumeIsPause = false;
			}
			else
			{
				this.buttonPauseResume.Text = Resources.PauseButtonText;
				this.buttonPauseResume.Image = Resources.pause_blue;
				this.buttonPauseResume.Enabled = false;
				_pauseResumeIsPause = true;
			}

			this.buttonCancel.Enabled = _cancelAvailable;
		}
	}
    #endregion

	#region Event Handling
	private void ZalmeliaConsole_Load(object sender, System.EventArgs e)
	{
		this.Icon = Resources.ZalmeliaIcon16;
		this.UpdateTitle();

		// The handlers are attached before the state is read, so a change that happens after the
		// snapshot still arrives by event.
		_zalmeliaControl.LocalStateChanged += new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
		_zalmeliaControl.PauseResumeCancelChanged += new PauseResumeCancelChangedEventHandler(_zalmeliaControl_PauseResumeCancelChanged);

		_localState = _zalmeliaControl.LocalState;
		_previousLocalState = _zalmeliaControl.PreviousLocalState;

		this.UpdateFromLocalState();

		_pauseAvailable = _zalmeliaControl.PauseAvailable;
		_resumeAvailable = _zalmeliaControl.ResumeAvailable;
		_cancelAvailable = _zalmeliaControl.CancelAvailable;

		this.SetPauseResumeCancelState();

		// The panels get the control before the first PeriodicUpdate, which relies on them.
		consoleProgressControl.InitApp(_zalmeliaControl);
		consolePartnerControl.InitApp(_zalmeliaControl);

		this.PeriodicUpdate();
        // The interval from application settings replaces the 10000 ms set in the designer, and
        // the first refresh has already run above.
        this.timer.Interval = Properties.Settings.Default.ConsoleUpdateTimerMS;
		this.timer.Enabled = true;

		this.ActiveControl = buttonClose;
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	private void DoRequestBackup()
	{
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new MethodInvoker(DoRequestBackup));
		}
		else
		{
			// The backup button is disabled at once to block a second click. It is re-enabled only
			// when UpdateFromLocalState next reaches an allowing state.
			this.consoleButtonBackup.Enabled = false;
			_zalmeliaControl.RequestBackup();
		}
	}

	private void buttonClose_Click(object sender, System.EventArgs e)
	{
		this.Close();
	}

	private void ZalmeliaConsole_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		// Removing a newly built delegate works because delegates compare equal by target and
		// method. Without this, the control would keep calling into the closed form.
		_zalmeliaControl.LocalStateChanged -= new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
		_zalmeliaControl.PauseResumeCancelChanged -= new PauseResumeCancelChangedEventHandler(_zalmeliaControl_PauseResumeCancelChanged);

		this.consoleProgressControl.CloseApp();
		this.consolePartnerControl.CloseApp();
	}

	private void ZalmeliaConsole_Resize(object sender, System.EventArgs e)
	{
		this.Invalidate();
	}

	private void _zalmeliaControl_PauseResumeCancelChanged(object sender, PauseResumeCancelEventArgs e)
	{
		_pauseAvailable = e.PauseAvailable;
		_resumeAvailable = e.ResumeAvailable;
		_cancelAvailable = e.CancelAvailable;

		this.SetPauseResumeCancelState();
	}

	private void _zalmeliaControl_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
	{
		_localState = e.CurrentState;
		_previousLocalState = e.PreviousState;

		this.UpdateFromLocalState();
	}

	private void timer_Tick(object sender, System.EventArgs e)
	{
		this.PeriodicUpdate();		
	}

	private void PeriodicUpdate()
	{
		this.consoleProgressControl.UpdateIdle();
		this.consolePartnerControl.UpdatePartnerStatus();
	}

	private void pictureBoxZalmelia_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
	{
	}

	private void buttonPause_Click(object sender, System.EventArgs e)
	{
		// The flag reflects the last SetPauseResumeCancelState run, so the request matches what
		// the button shows.
		if (_pauseResumeIsPause)
		{
			_zalmeliaControl.RequestPause();
		}
		else
		{
			_zalmeliaControl.RequestResume();
		}
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	private void buttonCancel_Click(object sender, System.EventArgs e)
	{
		_zalmeliaControl.RequestCancel(false);
	}

	private void consoleButtonBackup_Click(object sender, System.EventArgs e)
	{
		// An empty backup set shows a warning and sends no request.
		if (UserSettings.Settings.BackupLCFManager.IsEmpty())
		{
            ZalmeliaMessageBox.Show(this, Resources.MB_NoBackupItemsTitle, Resources.MB_NoBackupItemsConsoleMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Warning);
		}
		else
		{
			this.DoRequestBackup();
		}
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	private void consoleButtonRestore_Click(object sender, System.EventArgs e)
	{
        try 
        {
            // Tasks are blocked while the wizard is open. The finally block re-allows them even if
            // the wizard throws.
            _zalmeliaControl.PreventTasks();

            using (RestoreWizard rw = new RestoreWizard())
            {
                // OK marks the restore as requested and saves every setting. Any other result
                // unloads all loaded backup indexes instead.
                if (rw.ShowDialog(this) == DialogResult.OK)
                {
                    UserSettings.Settings.RestoreRequested = true;
                    UserSettings.Settings.LastRestoreCancelled = false;
                    UserSettings.Settings.Save(PersistItems.All);
                }
                else
                {
                    CyveNix.UserSettings.Settings.BackupIndexManager.UnloadAll();
                }
            }
        }
        finally
        {
            // wherever it happens we must absolutely be sure to be able to reallow tasks
            _zalmeliaControl.AllowTasks();
        }
	}

	private void consoleButtonSettings_Click(object sender, System.EventArgs e)
	{
		// Only these three groups are saved on OK or reloaded on cancel. Reloading them discards
		// changes made in the dialog.
		PersistItems persistItems = PersistItems.RootKeyForSpace
								  | PersistItems.ConsolePlacement
  			   					  | PersistItems.GuiFrequency;

        using (ZalmeliaSettingsDialog dialog = new ZalmeliaSettingsDialog(false, _zalmeliaControl))
		{
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				UserSettings.Settings.Save(persistItems);
				this.PeriodicUpdate();

				// A backup is offered only if the dialog changed the backup set and the set is not
				// empty.
				if (dialog.BackupSetDirty && !UserSettings.Settings.BackupLCFManager.IsEmpty())
				{
                    if (ZalmeliaMessageBox.Show(this, Resources.Console_MBBackupTitle, Resources.Console_MBBackupMessage, ZalmeliaMessageBoxButtons.YesNo, ZalmeliaMessageBoxIcon.Question) == DialogResult.Yes)
					{
						this.DoRequestBackup();
					}
				}
			}
			else
			{
				UserSettings.Settings.Reload(persistItems);
			}
		}
	}

	private void consoleButtonHelp_Click(object sender, System.EventArgs e)
	{
		ShowConsoleHelp();
	}
	
    private void linkLabelOnlineHelp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		ShowConsoleHelp();
	}

	private static void ShowConsoleHelp()
	{
		HelpLauncher.ShowTopic(HelpTopic.ZalmeliaConsole);
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	private void linkLabelUpgrade_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		Cursor = Cursors.WaitCursor;

		string url;
		bool hasUrl;

		// If the site-token lookup fails, the configured Pro upgrade link is used. The wait cursor
		// covers only the lookup.
		if (!CwsHelper.GetSiteTokenPage(SiteTokenPage.ProductOverview, out url, out hasUrl))
		{
			url = Properties.Settings.Default.Link_ProUpgrade;
		}

		Cursor = Cursors.Default;

		if (!HelpLauncher.ShowUrl(url))
		{
            // The message names the configured link, even when the URL that failed came from the
            // lookup.
            ZalmeliaMessageBox.Show(this, Resources.UrlLaunchErrorMB_Title, String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.UrlLaunchErrorMB_Message, Properties.Settings.Default.Link_ProUpgrade), ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
		}
	}

	private void linkLabelToDo_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		if (!UserSettings.Settings.ToDoOpen)
		{
			UserSettings.Settings.ToDoOpen = true;

			using (ToDoDialog dialog = new ToDoDialog(_zalmeliaControl))
			{
				dialog.ShowDialog(this);
			}
		
			UserSettings.Settings.ToDoOpen = false;
			// UpdateTitle runs again so that the to-do link and separator match NextToDoDate after
			// the dialog.
			UpdateTitle();
		}
	}
	#endregion
}
}
