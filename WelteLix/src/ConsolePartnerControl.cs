/*
 * Shows the backup partner currently selected from the active Skype partner list in one console
 * panel: its Skype presence, the local and peer task status lines, the transfer icons and a rate
 * or progress readout, with back and next buttons to switch partners. InitApp stores the
 * IZalmeliaControl, fills the status image list and subscribes to its events and to settings
 * saves; CloseApp removes those subscriptions. UpdateControl is the full refresh: it rebuilds the
 * partner list, copies the selected partner's local and peer task values into fields, then calls
 * the Update painters in a fixed order. Event handlers change only the fields that match
 * _currentPartnerId and then call the matching painter. Each painter re-posts itself with
 * BeginInvoke when called off the UI thread, so fields may be written on the raising thread but
 * controls are touched only on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using SKYPE4COMLib;
using System.Diagnostics.CodeAnalysis;

namespace WelteLix
{
    /// <summary>
    /// Console control for a backup partner
    /// </summary>
    public partial class ConsolePartnerControl : BaseConsoleControl
    {
        #region Private constants
        /// <summary>
        /// Keys into imageListStatus. InitApp adds one image per key, UpdateStats picks a key for
        /// each side, and GetImage looks it up.
        /// </summary>
        private const string KeySendPending = "KeySendPending";
        private const string KeySendActive = "KeySendActive";
        private const string KeyReceivePending = "KeyReceivePending";
        private const string KeyReceiveActive = "KeyReceiveActive";
        private const string KeyPCOnly = "KeyPCOnly";
        /// <summary>
        /// Sentinel key meaning no icon: GetImage returns null for it, and UpdateStats hides the
        /// picture box instead of looking it up.
        /// </summary>
        private const string KeyNull = "null";
        /// <summary>
        /// Matches what SetProgressString produces for zero, so a cleared task reads the same as
        /// one at 0 of its maximum.
        /// </summary>
        private const string TaskProgressNone = "0 %";
        /// <summary>
        /// Used by UpdateRemoteProgressMode: the rate label is 72 pixels wide normally and grows by
        /// 100 to the left, taken from labelLocalStatus, while byte counts are shown.
        /// </summary>
        private const int LocalRateNormalWidth = 72;
        private const int LocalRateExtraWidth = 100;
        /// <summary>
        /// Minimum gap in seconds between scans of the Skype friends list in
        /// UpdatePartnerStatusInternal; calls in between reuse the cached text and image.
        /// </summary>
        private const int StatusUpdateSeconds = 30;
        #endregion

        #region Private data
        /// <summary>
        /// Set in InitApp. UpdateControl reads from it without a null check, so InitApp must run
        /// before any refresh.
        /// </summary>
        private IZalmeliaControl _zalmeliaControl;
        /// <summary>
        /// Local transfer counters for the selected partner, filled by UpdateControl and
        /// StatsChanged; StatsChanged clamps the position so it never exceeds the size.
        /// </summary>
        private long _currentFileSize;
        private long _currentFilePos;
        private long _localBps;
        private long _peerBps;
        /// <summary>
        /// Comms modes decide which transfer icon each side shows and whether a rate is printed.
        /// They are reset to None whenever the matching side is cleared.
        /// </summary>
        private TaskCommsMode _localCommsMode;
        private TaskCommsMode _peerCommsMode;
        /// <summary>
        /// Local task state, the state before it (read while Paused to tell what was paused) and
        /// the stage, which picks the status text during RemoteBackup.
        /// </summary>
        private ZalmeliaLocalState _localState;
        private ZalmeliaLocalState _previousLocalState;
        private ZalmeliaLocalStateStage _localStage;
        /// <summary>
        /// Peer task state and its previous state for the selected partner, used by UpdatePeerState
        /// the same way as the local pair.
        /// </summary>
        private ZalmeliaPeerState _peerState;
        private ZalmeliaPeerState _previousPeerState;
        /// <summary>
        /// Path of the file being sent. Null means there is no per-file text, so
        /// UpdateRemoteBackupFile leaves the general status in place.
        /// </summary>
        private string _currentFilePath;
        private string _localTaskPartnerDisplayName;
        /// <summary>
        /// Active partners from the last UpdateControl, or null when Skype is not attached, the
        /// list is empty or reading it failed. _currentPartnerIndex indexes into it and
        /// _currentPartnerId caches that entry's Id, with -1 meaning none.
        /// </summary>
        private List<BackupPartner> _currentPartners;
        private int _currentPartnerIndex;
        private int _currentPartnerId;
        /// <summary>
        /// True until the first refresh, made while Skype is detached, after the local task leaves
        /// Startup. That refresh clears it, so the connect link shows only from the next one on.
        /// </summary>
        private bool _firstPartnerUpdate;
        private bool _localTaskPausedByPartner;
        private bool _peerTaskPausedByPartner;
        /// <summary>
        /// Icon keys last applied to the picture boxes, so UpdateStats changes Image and Visible
        /// only when a key actually changes.
        /// </summary>
        private string _currentLocalImageKey;
        private string _currentPeerImageKey;
        /// <summary>
        /// Chosen readout for labelLocalRate. UpdateRemoteProgressMode rereads it from settings,
        /// and clicking the label cycles it.
        /// </summary>
        private RemoteTaskProgressDisplay _progressDisplay;
        /// <summary>
        /// Formatted percentage from SetProgressString, shown only in Percentage mode.
        /// </summary>
        private string _taskProgress;
        /// <summary>
        /// Whether labelLocalRate is currently in its widened position. UpdateRemoteProgressMode
        /// compares against it so the width shift is applied once per change, not on every call.
        /// </summary>
        private bool _localRateIsWide;
        /// <summary>
        /// Last text that UpdateLocalState wrote to labelLocalStatus; the label and its tooltip are
        /// rewritten only when the new text differs.
        /// </summary>
        private string _lastLocalStatus;
        /// <summary>
        /// Format string for the per-file status, taking the file name and then the partner name.
        /// It switches between the send and prepare templates, and becomes the delete template
        /// during purge.
        /// </summary>
        private string _fileTemplate;
        private string _currentSendFileTemplate;
        private string _currentPrepareFileTemplate;
        private bool _currentFileIsPreparing;
        /// <summary>
        /// Cached Skype presence text and icon, reused between friend list scans;
        /// _nextPartnerStatusUpdate holds the time the next scan is due.
        /// </summary>
        private string _lastPartnerStatusText;
        private Image _lastPartnerStatusImage;
        private DateTime _nextPartnerStatusUpdate;
        #endregion       

        /// <summary>
        /// ConsolePartnerControl constructor
        /// </summary>
        public ConsolePartnerControl()
        {
            InitializeComponent();
            // The bold font comes from user settings and overrides the designer font.
            labelPartnerDescription.Font = UserSettings.Settings.FontNormalBold;
            _firstPartnerUpdate = true;
            // Both keys start at KeyNull, so the first UpdateStats that picks a real key sets the
            // image; a KeyNull result leaves the designer state of the picture box as it is.
            _currentLocalImageKey = KeyNull;
            _currentPeerImageKey = KeyNull;
            _progressDisplay = RemoteTaskProgressDisplay.KBPS;
            _taskProgress = TaskProgressNone;
            // -1 marks that no partner is selected until UpdateControl reads the partner list.
            _currentPartnerId = -1;
            // MinValue makes the first UpdatePartnerStatusInternal scan the friends list at once.
            _nextPartnerStatusUpdate = DateTime.MinValue;
            _lastPartnerStatusText = String.Empty;
            _lastPartnerStatusImage = Properties.Resources.StatusPending_16x16;
        }

        /// <summary>
        /// Initialise data from stats events
        /// </summary>
        public void InitApp(IZalmeliaControl zalmeliaControl)
        {
            // A null source is rejected here because every later refresh dereferences it.
            if (zalmeliaControl == null)
            {
                throw new ArgumentNullException("zalmeliaControl");
            }

            // Forces a fresh Skype presence scan on the first refresh after init.
            _nextPartnerStatusUpdate = DateTime.MinValue;

            // Both templates are cached so FileStarted and UpdateLocalState can switch between
            // them; the send template is the default.
            _currentSendFileTemplate = Properties.Resources.ConsolePartnerControl_SendBackupFile;
            _currentPrepareFileTemplate = Properties.Resources.ConsolePartnerControl_SendBackupPrepareFile;
            _fileTemplate = _currentSendFileTemplate;
            
            // Reads the saved progress mode before any refresh so the first readout uses it.
            UpdateRemoteProgressMode();
            // Images are registered under the Key constants that UpdateStats chooses; until these
            // lines run, GetImage finds nothing.
            imageListStatus.Images.Add(KeySendActive, (Image)Properties.Resources.icon1);
            imageListStatus.Images.Add(KeySendPending, (Image)Properties.Resources.icon1_disabled);
            imageListStatus.Images.Add(KeyReceiveActive, (Image)Properties.Resources.icon2);
            imageListStatus.Images.Add(KeyReceivePending, (Image)Properties.Resources.icon2_disabled);
            imageListStatus.Images.Add(KeyPCOnly, (Image)Properties.Resources.pc24);

            // Hidden until UpdateLocalState decides a backup can be started, and brought to the
            // front so it draws over sibling controls.
            linkLabelStartRemoteBackup.Visible = false;
            linkLabelStartRemoteBackup.BringToFront();
                       
            // Handlers are subscribed only after the image list and templates are ready, because
            // any of them may call the painters.
            _zalmeliaControl = zalmeliaControl;
            _zalmeliaControl.StatsChanged += new ZalmeliaControlStatsChangedEventHandler(_zalmeliaControl_StatsChanged);
            _zalmeliaControl.LocalStateChanged += new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
            _zalmeliaControl.PeerStateChanged += new PeerStateChangedEventHandler(_zalmeliaControl_PeerStateChanged);
            _zalmeliaControl.FileStarted += new FileStartedEventHandler(_zalmeliaControl_FileStarted);
            _zalmeliaControl.ProgressChanged += new ZalmeliaControlProgressChangedEventHandler(_zalmeliaControl_ProgressChanged);
            _zalmeliaControl.PartnerPauseResumeChanged += new PartnerPauseResumeChangedEventHandler(_zalmeliaControl_PartnerPauseResumeChanged);

            // A settings save triggers a full UpdateControl, which picks up changes to the partner
            // list and to the progress mode.
            UserSettings.Settings.UserSettingsSaved += new UserSettingsSavedEventHandler(Settings_UserSettingsSaved);

            UpdateControl();
        }

        /// <summary>
        /// Handle closing of control
        /// </summary>
        public void CloseApp()
        {
            // Handlers are removed with new delegate instances. Delegate equality compares target
            // and method, so these match the ones added in InitApp.
            if (_zalmeliaControl != null)
            {
                _zalmeliaControl.StatsChanged -= new ZalmeliaControlStatsChangedEventHandler(_zalmeliaControl_StatsChanged);
                _zalmeliaControl.LocalStateChanged -= new LocalStateChangedEventHandler(_zalmeliaControl_LocalStateChanged);
                _zalmeliaControl.PeerStateChanged -= new PeerStateChangedEventHandler(_zalmeliaControl_PeerStateChanged);
                _zalmeliaControl.FileStarted -= new FileStartedEventHandler(_zalmeliaControl_FileStarted);
                _zalmeliaControl.ProgressChanged -= new ZalmeliaControlProgressChangedEventHandler(_zalmeliaControl_ProgressChanged);
                _zalmeliaControl.PartnerPauseResumeChanged -= new PartnerPauseResumeChangedEventHandler(_zalmeliaControl_PartnerPauseResumeChanged);
            }

            // Without this the settings object would keep calling UpdateControl on this control
            // after it closes.
            UserSettings.Settings.UserSettingsSaved -= new UserSettingsSavedEventHandler(Settings_UserSettingsSaved);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UpdateControl()
        {
            // Events and settings saves can call this off the UI thread. In that case the refresh
            // is posted with BeginInvoke and this call returns at once, so the refresh runs later.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateControl));
                return;
            }

            try
            {
                // Partners are read only while the Skype API is attached, filtered by the current
                // Skype user's handle.
                if (UserSettings.Settings.IsSkypeAPIAttached())
                {
                    _currentPartners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, ((IUser)UserSettings.Settings.Skype.CurrentUser).Handle);

                    // An empty list becomes null so the rest of the code has a single no-partner
                    // case.
                    if (_currentPartners.Count == 0)
                    {
                        _currentPartners = null;
                        _currentPartnerId = -1;
                    }
                    else
                    {
                        // Keeps the previous index but clamps it into the new list; for example,
                        // index 3 with a list that shrank to 2 entries becomes 1, which selects
                        // the last partner.
                        if (_currentPartnerIndex < 0)
                        {
                            _currentPartnerIndex = 0;
                        }
                        else if (_currentPartnerIndex >= _currentPartners.Count)
                        {
                            _currentPartnerIndex = _currentPartners.Count - 1;
                        }

                        _currentPartnerId = _currentPartners[_currentPartnerIndex].Id;
                    }
                }
                else
                {
                    _currentPartners = null;
                    _currentPartnerId = -1;
                }
            }
            catch (Exception ex)
            {
                // Any failure reading the partner list puts the control in the no-partner state
                // instead of ending the refresh.
                DiagHelper.LogException(DiagSeverity.Error, "Failed to update partner list in ConsolePartnerControl", ex);
                _currentPartners = null;
                _currentPartnerId = -1;
            }

            // multiPartner only decides whether the counter text is written; button visibility is
            // settled by the cases below.
            bool multiPartner = true;

            // With zero or one partner there is nothing to page through, so both buttons and the
            // counter are hidden.
            if (_currentPartners == null || _currentPartners.Count <= 1)
            {
                consoleButtonBack.Enabled = false;
                consoleButtonBack.Visible = false;
                consoleButtonNext.Enabled = false;
                consoleButtonNext.Visible = false;
                labelPartnerNum.Enabled = false;
                labelPartnerNum.Visible = false;
                multiPartner = false;
            }
            else if (_currentPartnerIndex == 0)
            {
                // On the first of several partners only Next is offered.
                consoleButtonBack.Enabled = false;
                consoleButtonBack.Visible = false;
                consoleButtonNext.Enabled = true;
                consoleButtonNext.Visible = true;
                labelPartnerNum.Enabled = true;
                labelPartnerNum.Visible = true;
            }
            else if (_currentPartnerIndex == _currentPartners.Count - 1)
            {
                // On the last partner only Back is offered; any index in the middle gets both
                // buttons.
                consoleButtonBack.Enabled = true;
                consoleButtonBack.Visible = true;
                consoleButtonNext.Enabled = false;
                consoleButtonNext.Visible = false;
                labelPartnerNum.Enabled = true;
                labelPartnerNum.Visible = true;
            }
            else
            {
                consoleButtonBack.Enabled = true;
                consoleButtonBack.Visible = true;
                consoleButtonNext.Enabled = true;
                consoleButtonNext.Visible = true;
                labelPartnerNum.Enabled = true;
                labelPartnerNum.Visible = true;
            }

            if (multiPartner)
            {
                // The counter is one-based: index 1 of 3 partners passes 2 and 3 to the resource
                // string.
                labelPartnerNum.Text = String.Format(
                    CultureInfo.CurrentCulture, 
                    Properties.Resources.ConsolePartnerControl_PartnerNum, 
                    _currentPartnerIndex + 1, 
                    _currentPartners.Count
                );
            }

            try
            {
                // The local task serves one partner at a time. Its values are copied only when
                // that partner is the one shown; otherwise the local side is reset to idle
                // defaults.
                if (_zalmeliaControl.LocalPartnerID == _currentPartnerId)
                {
                    _localCommsMode = _zalmeliaControl.LocalCommsMode;
                    _localBps = _zalmeliaControl.LocalBps;
                    _currentFileSize = _zalmeliaControl.LocalTXFileLength;
                    _currentFilePos = _zalmeliaControl.LocalTXFilePos;                    
                    // The percentage text is refreshed here too, so switching partners does not
                    // keep the previous partner's figure.
                    SetProgressString(_zalmeliaControl.CurrentProgress, _zalmeliaControl.MaxProgress);
                    _localTaskPausedByPartner = _zalmeliaControl.LocalTaskPausedByPartner;
                    _localState = _zalmeliaControl.LocalState;
                    _previousLocalState = _zalmeliaControl.PreviousLocalState;
                    _localStage = _zalmeliaControl.LocalStateStage;
                    _currentFilePath = _zalmeliaControl.CurrentFile;
                    _currentFileIsPreparing = _zalmeliaControl.CurrentFileIsPreparing;

                    // Picks the per-file template that matches whether the current file is still
                    // being prepared.
                    if (_currentFileIsPreparing)
                    {
                        _fileTemplate = _currentPrepareFileTemplate;
                    }
                    else
                    {
                        _fileTemplate = _currentSendFileTemplate;
                    }
                }
                else
                {
                    // Idle with Startup as the previous state leads UpdateLocalState into its
                    // clear branch, which chooses the needed, permission or disabled message for
                    // this partner.
                    _localCommsMode = TaskCommsMode.None;
                    _localBps = 0;
                    _currentFileSize = 0;
                    _currentFilePos = 0;
                    _localTaskPausedByPartner = false;
                    _localState = ZalmeliaLocalState.Idle;
                    _previousLocalState = ZalmeliaLocalState.Startup;
                    _localStage = ZalmeliaLocalStateStage.None;
                    _currentFilePath = null;
                    _currentFileIsPreparing = false;                    
                }

                // Peer values are fetched by partner id, so they are read for the selected partner
                // every time.
                _peerCommsMode = _zalmeliaControl.GetPeerCommsMode(_currentPartnerId);
                _peerBps = _zalmeliaControl.GetPeerBps(_currentPartnerId);
                _peerTaskPausedByPartner = _zalmeliaControl.GetPeerTaskPausedByPartner(_currentPartnerId);
                _peerState = _zalmeliaControl.GetPeerState(_currentPartnerId);
                _previousPeerState = _zalmeliaControl.GetPreviousPeerState(_currentPartnerId);
                
                // Order matters: UpdateRemoteBackupFile runs after UpdateLocalState so its
                // per-file text replaces the general status. UpdateLocalState and UpdatePeerState
                // each call UpdateStats again after adjusting the fields.
                UpdateStats();
                UpdateLocalState();
                UpdatePeerState();
                UpdateRemoteBackupFile();
                UpdatePartnerStatusInternal();
            }
			catch (Exception ex)
			{
                // Any failure in the copy or in the painters is logged, and the control keeps
                // whatever it last showed.
                DiagHelper.LogException(DiagSeverity.Error, "UpdateControl Failed", ex);
			}
		}
       
        /// <summary>
        /// Public entry for an outside refresh; it runs the full UpdateControl, not just the
        /// presence line.
        /// </summary>
        public void UpdatePartnerStatus()
        {
            UpdateControl();
        }

        [SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UpdatePartnerStatusInternal()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdatePartnerStatusInternal));
                return;
            }

            // The image and status string chosen below are applied together under
            // pictureBoxPartner at the end.
            Image image = null;
            string statusString = string.Empty;
            bool showConnectLink = false;

            try
            {
                if (UserSettings.Settings.IsSkypeAPIAttached())
                {
                    // Skype is attached but no partner is selected.
                    if (CurrentPartner == null)
                    {
                        image = Properties.Resources.StatusPending_16x16;
                        statusString = Properties.Resources.ConsolePartnerControl_NoPartner;
                    }
                    else
                    {
                        string skypeStatusText = String.Empty;
                        bool setLastStatus = false;

                        // Throttle: the friends list is scanned at most once per
                        // StatusUpdateSeconds, so a scan at time T sets the next due time to T
                        // plus 30 seconds. The back and next buttons reset this to force a scan
                        // for the new partner.
                        if (DateTime.Now > _nextPartnerStatusUpdate)
                        {
                            _nextPartnerStatusUpdate = DateTime.Now.AddSeconds(StatusUpdateSeconds);

                            // Linear search by handle; the first matching friend sets the image
                            // and text and ends the loop.
                            foreach (User user in UserSettings.Settings.Skype.Friends)
                            {
                                if (user.Handle == CurrentPartner.Handle)
                                {
                                    switch (user.OnlineStatus)
                                    {
                                        case TOnlineStatus.olsAway:
                                            image = Properties.Resources.StatusAway_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsAway;
                                            break;
                                        case TOnlineStatus.olsDoNotDisturb:
                                            image = Properties.Resources.StatusDoNotDisturb_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsDoNotDisturb;
                                            break;
                                        case TOnlineStatus.olsNotAvailable:
                                            image = Properties.Resources.StatusNotAvailable_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsNotAvailable;
                                            break;
                                        case TOnlineStatus.olsOffline:
                                            image = Properties.Resources.StatusOffline_16x16;
                                            // If the partner was last online more than a month
                                            // ago, the text without a last-seen time is used;
                                            // otherwise the last online time is formatted into the
                                            // text.
                                            if (user.LastOnline < DateTime.Now.AddMonths(-1))
                                            {
                                                skypeStatusText = Properties.Resources.SkypeStatusText_olsOfflineNoLastSeen;
                                            }
                                            else
                                            {
                                                skypeStatusText = String.Format(CultureInfo.CurrentCulture, Properties.Resources.SkypeStatusText_olsOffline, user.LastOnline);
                                            }
                                            break;
                                        case TOnlineStatus.olsOnline:
                                            image = Properties.Resources.StatusOnline_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsOnline;
                                            break;
                                        case TOnlineStatus.olsSkypeMe:
                                            image = Properties.Resources.StatusSkypeMe_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsSkypeMe;
                                            break;
                                        // SkypeOut uses the same icon as not-available but has its
                                        // own text.
                                        case TOnlineStatus.olsSkypeOut:
                                            image = Properties.Resources.StatusNotAvailable_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsSkypeOut;
                                            break;
                                        case TOnlineStatus.olsUnknown:
                                        default:
                                            image = Properties.Resources.StatusPending_16x16;
                                            skypeStatusText = Properties.Resources.SkypeStatusText_olsUnknown;
                                            break;
                                    }

                                    setLastStatus = true;
                                    break;
                                }
                            }

                            // A partner not found among the friends shows as unknown, with the
                            // pending icon.
                            if (!setLastStatus)
                            {
                                image = Properties.Resources.StatusPending_16x16;
                                skypeStatusText = Properties.Resources.SkypeStatusText_olsUnknown;
                            }

                            // The result is cached for the throttled calls in between scans.
                            _lastPartnerStatusImage = image;
                            _lastPartnerStatusText = skypeStatusText;
                        }
                        else
                        {
                            image = _lastPartnerStatusImage;
                            skypeStatusText = _lastPartnerStatusText;
                        }

                        // Without enabled send permission, the relationship text replaces the
                        // presence text, but the presence icon is kept.
                        if (CurrentPartner.SendPermission != CommsPermission.Enabled)
                        {
                            skypeStatusText = CurrentPartner.RelationshipDisplayString();
                        }

                        // The final line combines the partner display name with the chosen text.
                        statusString = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_PartnerDescription, CurrentPartner.DisplayName, skypeStatusText);
                    }
                }
                else
                {
                    // Detached from Skype: the pending icon and the no-Skype text are shown.
                    image = Properties.Resources.StatusPending_16x16;
                    statusString = Properties.Resources.ConsolePartnerControl_NoSkype;

                    if (_zalmeliaControl != null)
                    {
                        ZalmeliaLocalState localState = _zalmeliaControl.LocalState;

                        // The connect link stays hidden while the local task is in Startup, and
                        // also on the first detached refresh after that; it appears from the
                        // second such refresh on.
                        if (localState != ZalmeliaLocalState.Startup)
                        {
                            if (_firstPartnerUpdate)
                            {
                                _firstPartnerUpdate = false;
                            }
                            else
                            {
                                showConnectLink = true;
                            }
                        }
                    }
                }

                // The results are applied only at the end, so a failure above leaves the previous
                // presence line unchanged.
                pictureBoxPartner.Image = image;
				labelPartnerDescription.Text = statusString;
                linkConnectToSkype.Visible = showConnectLink;
            }
			catch (Exception ex)
			{
				DiagHelper.LogException( DiagSeverity.Error,"UpdatePartnerStatus Failed", ex );
			}
		}

		#region Simple UI mappings
		/// <summary>
		/// Returns the selected partner, or null when the list is missing or the index is out of
		/// range, so callers need a single null check.
		/// </summary>
		private BackupPartner CurrentPartner
		{
			get
			{
				BackupPartner partner = null;

				if (_currentPartners != null 
					&& _currentPartnerIndex >= 0 
					&& _currentPartnerIndex < _currentPartners.Count)
				{
					partner = _currentPartners[_currentPartnerIndex];
				}

				return partner;
			}
		}
		#endregion

		/// <summary>
		/// Maps an image key to its image list entry; KeyNull gives null without a lookup.
		/// </summary>
		private Image GetImage(string key)
		{
			Image image = null;

			if (key != KeyNull)
			{
				image = imageListStatus.Images[key];
			}

			return image;
		}

		/// <summary>
		/// Builds the labelLocalRate text in the chosen mode. It returns an empty string while a
		/// remote backup is checking for deletions, or is in the Running stage with a file still
		/// being prepared.
		/// </summary>
		private string GetLocalProgress()
		{
			string progressString = String.Empty;
			bool normal = true;

            if (_localState == ZalmeliaLocalState.RemoteBackup)
            {
                if (_localStage == ZalmeliaLocalStateStage.CheckDeleted)
                {
                    normal = false;
                }
                else if (_localStage == ZalmeliaLocalStateStage.Running
                    && _currentFileIsPreparing)
                {
                    normal = false;
                }
            }

            if (normal)
            {
                switch (_progressDisplay)
                {
                    case RemoteTaskProgressDisplay.Bytes:
                        // Bytes mode shows the position over the size, both formatted by
                        // MiscHelper.GetSizeString with 2 as its second argument.
                        progressString = MiscHelper.GetSizeString(_currentFilePos, 2) + " / " + MiscHelper.GetSizeString(_currentFileSize, 2);
                        break;
                    case RemoteTaskProgressDisplay.Percentage:
                        // Percentage mode uses the text cached by SetProgressString.
                        progressString = _taskProgress;
                        break;
                    case RemoteTaskProgressDisplay.KBPS:
                    default:
                        // KBPS, and any unknown mode, shows the local rate.
                        progressString = MiscHelper.GetkbitsString(_localBps);
                        break;
                }
            }

			return progressString;
		}

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void UpdateStats()
		{
			// Same UI-thread re-post as the other painters.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateStats));
				return;
			}

			try 
			{
				string localSpeed = String.Empty;
				string localImageKey = KeyNull;

				// Paused, either locally or by the partner: a pending icon is shown for the
				// transfer direction with no rate, so a paused transfer never prints a speed.
				if (_localState == ZalmeliaLocalState.Paused
					|| _localTaskPausedByPartner)
				{
					switch (_localCommsMode)
					{
						case TaskCommsMode.Transmit:
						case TaskCommsMode.Drip:
							localImageKey = KeySendPending;
							break;
						case TaskCommsMode.Receive:
						case TaskCommsMode.Update:
							localImageKey = KeyReceivePending;
							break;
						// With no transfer, the PC icon still shows when a remote backup to this
						// partner is needed.
						case TaskCommsMode.None:
							if (UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(_currentPartnerId))
							{
								localImageKey = KeyPCOnly;
							}
							else
							{
								localImageKey = KeyNull;	
							}
							break;
						default:
							break;
					}
				}
				else
				{
					// Running: Transmit and Receive show pending icons without a rate, while Drip
					// and Update show active icons and the local readout.
					switch (_localCommsMode)
					{
						case TaskCommsMode.Transmit:
							localImageKey = KeySendPending;
							break;
						case TaskCommsMode.Drip:
							localImageKey = KeySendActive;
							localSpeed = GetLocalProgress();
							break;
						case TaskCommsMode.Receive:
							localImageKey = KeyReceivePending;
							break;
						case TaskCommsMode.Update:
							localImageKey = KeyReceiveActive;
							localSpeed = GetLocalProgress();
							break;
						case TaskCommsMode.None:
						default:
							if (UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(_currentPartnerId))
							{
								localImageKey = KeyPCOnly;
							}
							else
							{
								localImageKey = KeyNull;	
							}
							break;
					}
				}

				// The empty default clears the readout in every case that did not set a rate.
				labelLocalRate.Text = localSpeed;

				// The picture box changes only when the key changes; for example, repeated stats
				// events during one Drip transfer leave it alone.
				if (localImageKey != _currentLocalImageKey)
				{
					_currentLocalImageKey = localImageKey;

					if (_currentLocalImageKey == KeyNull)
					{
						pictureBoxLocalPC.Visible = false;
					}
					else
					{
						pictureBoxLocalPC.Image = GetImage(_currentLocalImageKey);
						pictureBoxLocalPC.Visible = true;
					}
				}

				string peerSpeed = String.Empty;
				string peerImageKey = KeyNull;

				// The peer side follows the local logic, but it has no PC-only icon and always
				// shows the peer rate in kbits, whatever readout mode is chosen.
				if (_peerState == ZalmeliaPeerState.Paused
					|| _peerTaskPausedByPartner)
				{
					switch (_peerCommsMode)
					{
						case TaskCommsMode.Transmit:
						case TaskCommsMode.Drip:
							peerImageKey = KeySendPending;
							break;
						case TaskCommsMode.Receive:
						case TaskCommsMode.Update:
							peerImageKey = KeyReceivePending;
							break;
						case TaskCommsMode.None:
						default:
							break;
					}
				}
				else
				{
					switch (_peerCommsMode)
					{
						case TaskCommsMode.Transmit:
							peerImageKey = KeySendPending;
							break;
						case TaskCommsMode.Drip:
							peerImageKey = KeySendActive;
							peerSpeed = MiscHelper.GetkbitsString(_peerBps);
							break;
						case TaskCommsMode.Receive:
							peerImageKey = KeyReceivePending;
							break;
						case TaskCommsMode.Update:
							peerImageKey = KeyReceiveActive;
							peerSpeed = MiscHelper.GetkbitsString(_peerBps);
							break;
						case TaskCommsMode.None:
						default:
							break;
					}
				}

				labelPeerRate.Text = peerSpeed;

				// Same key-change guard as the local picture box.
				if (peerImageKey != _currentPeerImageKey)
				{
					_currentPeerImageKey = peerImageKey;

					if (_currentPeerImageKey == KeyNull)
					{
						pictureBoxPeerPC.Visible = false;
					}
					else
					{
						pictureBoxPeerPC.Image = GetImage(_currentPeerImageKey);
						pictureBoxPeerPC.Visible = true;
					}
				}

			}
			catch (Exception ex)
			{
				DiagHelper.LogException( DiagSeverity.Error, "UpdateStats (CPC) Failed", ex );
			}
		}

		private void UpdatePeerState()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdatePeerState));
				return;
			}

			// Falls back to the generic partner resource text when no partner is selected.
			string partnerName = Properties.Resources.partner;

			if (CurrentPartner != null)
			{
				partnerName = CurrentPartner.DisplayName;
			}

			string localStatus = String.Empty;

			// A pause caused by the partner takes priority over the state text unless the peer is
			// idle.
			if (_peerState != ZalmeliaPeerState.Idle
				&& _peerTaskPausedByPartner)
			{
				localStatus = Properties.Resources.ConsolePartnerControl_RemotePause;
			}
			else
			{
				switch (_peerState)
				{
					// Paused shows text only when the paused state was one of the listed peer task
					// states; any other pause leaves the text empty.
					case ZalmeliaPeerState.Paused:
						switch (_previousPeerState)
						{
							case ZalmeliaPeerState.PeerCheckDeleted:
							case ZalmeliaPeerState.PeerBackup:
							case ZalmeliaPeerState.PeerSendIndex:
							case ZalmeliaPeerState.PeerRestore:
							case ZalmeliaPeerState.PeerPurge:
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_PeerPaused, partnerName);
								break;
							default:
								break;
						}
						break;
					// Check-deleted, backup and purge share one backup message.
					case ZalmeliaPeerState.PeerCheckDeleted:
					case ZalmeliaPeerState.PeerBackup:
					case ZalmeliaPeerState.PeerPurge:
                        localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_PeerBackup, partnerName);
						break;
					case ZalmeliaPeerState.PeerRestore:
                        localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_PeerRestore, partnerName);
						break;
					case ZalmeliaPeerState.PeerSendIndex:
						localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_IndexSend, partnerName);
						break;
					// Any other state means there is no peer task. The comms fields are cleared
					// here so the UpdateStats call below hides the peer icon and rate.
					default:
						_peerCommsMode = TaskCommsMode.None;
						_peerBps = 0;
						_peerTaskPausedByPartner = false;
						break;
				}
			}

			// Written on every call, unlike the local line, which is compared with
			// _lastLocalStatus first.
			labelPeerStatus.Text = localStatus;
			// Redraws icons and rates using the fields, which may have just been cleared.
			UpdateStats();
		}

        /// <summary>
        /// Puts the last failed connect attempt for the given id into the tooltip of
        /// labelLocalStatus: partner name, short date, short time and localized reason. Success,
        /// NotEnabled and NoHandle are not reported, and in those cases the existing tooltip stays
        /// as it is.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void SetLocalConnectAttemptToolTip(string partnerDisplayName, int id)
        {
            StartPeerTaskResult connectResult = UserSettings.Settings.RemoteTaskManager.GetLastConnectAttemptResult(id);

            if (connectResult != StartPeerTaskResult.Success
                && connectResult != StartPeerTaskResult.NotEnabled
                && connectResult != StartPeerTaskResult.NoHandle)
            {
                DateTime attemptTime = UserSettings.Settings.RemoteTaskManager.GetLastConnectAttemptTime(id);

                string tip = String.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.ConsolePartnerControl_ConnectReasonTooltip,
                    partnerDisplayName,
                    attemptTime.ToShortDateString(),
                    attemptTime.ToShortTimeString(),
                    StartPeerTaskEventArgs.LocalizedResult(connectResult)
                );

                toolTipConsolePartnerControl.SetToolTip(labelLocalStatus, tip);
            }
        }

		/// <summary>
		/// Computes the local status line from the local state, stage and pause flag, clears the
		/// local fields when no local task is shown, decides whether to offer the start link, then
		/// redraws the icons through UpdateStats.
		/// </summary>
		private void UpdateLocalState()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateLocalState));
				return;
			}

            bool updatedAttemptToolTop = false;
            // Re-evaluated on each local refresh because widening depends on whether the local
            // state is Idle.
            UpdateRemoteProgressMode();

			_localTaskPartnerDisplayName = Properties.Resources.partner;

			CommsPermission localSendable = CommsPermission.Disabled;
            // Captured here so the tooltip below uses the same id that chose the status.
            int localPartnerId = _currentPartnerId;

			if (CurrentPartner != null)
			{
				_localTaskPartnerDisplayName = CurrentPartner.DisplayName;
				localSendable = CurrentPartner.SendPermission;
			}

			string localStatus = String.Empty;
			bool clearState = false;
            bool showStartRemoteBackup = false;

			// A pause caused by the partner takes priority over the state text unless the local
			// task is idle.
			if (_localState != ZalmeliaLocalState.Idle && _localTaskPausedByPartner)
			{
				localStatus = Properties.Resources.ConsolePartnerControl_RemotePause;
			}
			else
			{
				switch (_localState)
				{
					// Paused after a remote backup or restore names the partner; any other
					// previous state is treated as no local task.
					case ZalmeliaLocalState.Paused:
						switch (_previousLocalState)
						{
							case ZalmeliaLocalState.RemoteBackup:
							case ZalmeliaLocalState.RemoteRestore:
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendPaused, _localTaskPartnerDisplayName);
								break;
							default:
								clearState = true;
								break;
						}
						break;
					case ZalmeliaLocalState.RemoteBackup:
						// The template is reset to send or prepare each time; the RemotePurge
						// stage below replaces it with the delete template.
						if (_currentFileIsPreparing)
                        {
                            _fileTemplate = _currentPrepareFileTemplate;
                        }
                        else
                        {
                            _fileTemplate = _currentSendFileTemplate;
                        }

						switch (_localStage)
						{
							case ZalmeliaLocalStateStage.CheckDeleted:
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupCheckDeleted, _localTaskPartnerDisplayName);
								break;
							case ZalmeliaLocalStateStage.RemotePurge:
								_fileTemplate = Properties.Resources.ConsolePartnerControl_SendBackupDeleteFile;
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupPurge, _localTaskPartnerDisplayName);
								break;
							case ZalmeliaLocalStateStage.DownloadIndex:
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupGetIndex, _localTaskPartnerDisplayName);
								break;
							// VSS preparation, finalize and any stage not listed here, including
							// Running, show the general backup text, which the per-file text may
							// then replace.
							case ZalmeliaLocalStateStage.PrepareForVSS:
							case ZalmeliaLocalStateStage.Finalize:
							default:
								localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupBackup, _localTaskPartnerDisplayName);
								break;
						}
						break;
					case ZalmeliaLocalState.RemoteRestore:
						localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendRestoreRestore, _localTaskPartnerDisplayName);
						break;
					default:
						// Idle, Startup and any other state count as no local task.
						clearState = true;
						break;
				}
			}

            // Clearing resets the local counters so UpdateStats shows no transfer, then chooses
            // between the needed, needs-permission, disabled and empty texts.
            if (clearState)
            {
                _localCommsMode = TaskCommsMode.None;
                _localBps = 0;
                _currentFileSize = 0;
                _currentFilePos = 0;
                _localTaskPausedByPartner = false;
                _currentFilePath = null;
                _taskProgress = TaskProgressNone;

                // A status appears only when a remote backup to this partner is needed; otherwise
                // the line stays empty.
                if (UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(_currentPartnerId))
                {
                    if (UserSettings.Settings.RemoteBackupEnabled)
                    {
                        if (localSendable != CommsPermission.Enabled)
                        {
                            localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupNeedPermission, _localTaskPartnerDisplayName);
                        }
                        else
                        {
                            localStatus = String.Format(CultureInfo.CurrentCulture, Properties.Resources.ConsolePartnerControl_SendBackupNeeded, _localTaskPartnerDisplayName);

                            // Only the backup-needed text gets the connect-attempt tooltip.
                            updatedAttemptToolTop = true;

                            // Reads the live state from the source rather than the cached field,
                            // so the start link is offered only when the local task is idle right
                            // now.
                            if (_zalmeliaControl.LocalState == ZalmeliaLocalState.Idle)
                            {
                                showStartRemoteBackup = true;
                            }
                        }
                    }
                    else
                    {
                        localStatus = Properties.Resources.ConsolePartnerControl_SendBackupDisabled;
                    }
                }
                else
                {
                    localStatus = String.Empty;
                }
            }

			// The label and tooltip are rewritten only on change, so a file-path tooltip set by
			// UpdateRemoteBackupFile survives refreshes that produce the same status.
			if (_lastLocalStatus != localStatus)
			{				
				labelLocalStatus.Text = localStatus;
				_lastLocalStatus = localStatus;

                if (updatedAttemptToolTop)
                {
                    SetLocalConnectAttemptToolTip(_localTaskPartnerDisplayName, localPartnerId);
                }
                else
                {
                    toolTipConsolePartnerControl.SetToolTip(
                        labelLocalStatus,
                        String.Empty
                    );
                }
			}

            // Set on every call, so the link disappears as soon as any of its conditions fails.
            linkLabelStartRemoteBackup.Visible = showStartRemoteBackup;

			UpdateStats();
		}

		/// <summary>
		/// Replaces the local status with per-file text while a remote backup has a current file.
		/// For example, a path ending in a.txt formats "a.txt" and the partner name into the
		/// template, and the full path goes into the tooltip. _lastLocalStatus is not updated here.
		/// </summary>
		private void UpdateRemoteBackupFile()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateRemoteBackupFile));
				return;
			}

			if (_currentFilePath != null
			    && _localState == ZalmeliaLocalState.RemoteBackup
			    && _fileTemplate != null)
			{
				// A pause by the partner shows the pause text instead, and the tooltip is left as
				// it was.
				if (_localTaskPausedByPartner)
				{
					labelLocalStatus.Text = Properties.Resources.ConsolePartnerControl_RemotePause;
				}
				else
				{
					labelLocalStatus.Text = String.Format(CultureInfo.CurrentCulture, _fileTemplate, Path.GetFileName(_currentFilePath), _localTaskPartnerDisplayName);

					toolTipConsolePartnerControl.SetToolTip(
						labelLocalStatus,
						_currentFilePath
					);
				}
			}
		}

        /// <summary>
        /// Local and peer pause flags are handled separately; each painter runs only if its own
        /// flag changed for the selected partner.
        /// </summary>
        private void _zalmeliaControl_PartnerPauseResumeChanged(object sender, PartnerPauseResumeEventArgs e)
        {
            if (e.LocalPartnerId == _currentPartnerId)
            {
                if (_localTaskPausedByPartner != e.LocalTaskPausedByPartner)
                {
                    _localTaskPausedByPartner = e.LocalTaskPausedByPartner;
                    UpdateLocalState();
                    UpdateRemoteBackupFile();
                }
            }

            // The peer flag is looked up by the selected partner id, so it is checked even when
            // the event's local partner is a different one.
            bool remotePausedByPartner = e.IsPeerTaskPausedByPartner(_currentPartnerId);

            if (_peerTaskPausedByPartner != remotePausedByPartner)
            {
                _peerTaskPausedByPartner = remotePausedByPartner;
                UpdatePeerState();
            }
        }

        /// <summary>
        /// Runs on the raising thread: it copies the numbers into fields and lets UpdateStats
        /// marshal the redraw to the UI thread.
        /// </summary>
        private void _zalmeliaControl_StatsChanged(object sender, StatsEventArgs e)
        {
            bool needUpdate = false;

            if (e.LocalPartnerId == _currentPartnerId)
            {
                _localCommsMode = e.LocalCommsMode;
                _localBps = e.LocalBps;
                _currentFileSize = e.LocalFileTXLength;
                _currentFilePos = e.LocalFileTXPos;
                // Clamped so the bytes readout never shows the position past the size; for
                // example, a position of 1,200 with a size of 1,000 shows 1,000 of 1,000.
                if (_currentFilePos > _currentFileSize)
                {
                    _currentFilePos = _currentFileSize;
                }
                needUpdate = true;
            }

            if (e.PeerStats.ContainsKey(_currentPartnerId))
            {
                _peerCommsMode = e.PeerStats[_currentPartnerId].CommsMode;
                _peerBps = e.PeerStats[_currentPartnerId].Bps;
                needUpdate = true;
            }

            // Percentage mode is redrawn from ProgressChanged instead, so stats events skip it.
            if (needUpdate && _progressDisplay != RemoteTaskProgressDisplay.Percentage)
            {
                UpdateStats();
            }
        }

        /// <summary>
        /// Reads the mode from settings and moves labelLocalRate between its two layouts.
        /// </summary>
        private void UpdateRemoteProgressMode()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateRemoteProgressMode));
                return;
            }

            _progressDisplay = UserSettings.Settings.RemoteTaskProgressDisplay;

            // Bytes is same as KBPS if no remote task started
            bool widen = false;

            // Only Bytes mode with a non-idle local state widens the label; Percentage and KBPS
            // always use the normal layout.
            if (_progressDisplay == RemoteTaskProgressDisplay.Bytes
                && _localState != ZalmeliaLocalState.Idle)
            {
                widen = true;
            }

            if (widen != _localRateIsWide)
            {
                // Narrowing undoes the widening: for example, Left 200 and width 172 go back to
                // Left 300 and width 72, and labelLocalStatus regains its 100 pixels.
                if (_localRateIsWide)
                {
                    labelLocalRate.Width = LocalRateNormalWidth;
                    labelLocalRate.Left = labelLocalRate.Left + LocalRateExtraWidth;
                    labelLocalStatus.Width = labelLocalStatus.Width + LocalRateExtraWidth;
                    _localRateIsWide = false;
                }
                else
                {
                    // Widening grows the label leftward by 100 so its right edge stays in place,
                    // and labelLocalStatus shrinks by the same 100 to make room.
                    labelLocalRate.Left = labelLocalRate.Left - LocalRateExtraWidth;
                    labelLocalRate.Width = labelLocalRate.Width + LocalRateExtraWidth;
                    labelLocalStatus.Width = labelLocalStatus.Width - LocalRateExtraWidth;
                    _localRateIsWide = true;
                }
            }
        }

        /// <summary>
        /// Truncated percentage: for example, current 30 of max 120 gives 100/120*30 = 25,
        /// formatted as "25 %". A max of zero or less gives "0 %".
        /// </summary>
        private void SetProgressString(int current, int max)
        {
            int percentage = 0;

            if (max > 0)
            {
                percentage = (int)(100.0 / (float)max * (float)current);
            }

            _taskProgress = String.Format(CultureInfo.CurrentCulture, "{0} %", percentage);
        }

        /// <summary>
        /// The progress text is kept current for the selected partner in every mode but is only
        /// redrawn in Percentage mode.
        /// </summary>
        private void _zalmeliaControl_ProgressChanged(object sender, ProgressEventArgs e)
        {
            if (e.PartnerId == _currentPartnerId)
            {
                SetProgressString(e.Progress, e.MaxProgress);

                if (_progressDisplay == RemoteTaskProgressDisplay.Percentage)
                {
                    UpdateStats();
                }
            }
        }

        /// <summary>
        /// Copies the new state, previous state and stage for the selected partner, then repaints
        /// the status and then the per-file text, in that order.
        /// </summary>
        private void _zalmeliaControl_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
        {
            if (e.PartnerId == _currentPartnerId)
            {
                // Not need whether paused, stuff we're interested is new state
                _localState = e.CurrentState;
                _previousLocalState = e.PreviousState;
                _localStage = e.CurrentStage;
                UpdateLocalState();
                UpdateRemoteBackupFile();
            }
        }

        /// <summary>
        /// Copies the new and previous peer state for the selected partner and repaints the peer
        /// line, which also redraws the icons.
        /// </summary>
        private void _zalmeliaControl_PeerStateChanged(object sender, PeerStateChangedEventArgs e)
        {
            if (e.PartnerId == _currentPartnerId)
            {
                // Not interested whether paused or not (or what the stage is)
                // Not need whether paused, stuff we're interested is new state
                _peerState = e.CurrentState;
                _previousPeerState = e.PreviousState;

                UpdatePeerState();
            }
        }

        /// <summary>
        /// Records the new file only during a remote backup to the selected partner. During
        /// RemotePurge the delete template set by UpdateLocalState is kept; otherwise the template
        /// and the preparing flag follow e.Preparing.
        /// </summary>
        private void _zalmeliaControl_FileStarted(object sender, PathEventArgs e)
        {
            if (_localState == ZalmeliaLocalState.RemoteBackup
                && e.PartnerId == _currentPartnerId)
            {
                _currentFilePath = e.Path;

                if (_localStage != ZalmeliaLocalStateStage.RemotePurge)
                {
                    if (e.Preparing)
                    {
                        _fileTemplate = _currentPrepareFileTemplate;
                        _currentFileIsPreparing = true;
                    }
                    else
                    {
                        _fileTemplate = _currentSendFileTemplate;
                        _currentFileIsPreparing = false;
                    }
                }

                UpdateRemoteBackupFile();
            }
        }

        /// <summary>
        /// Any settings save triggers a full refresh.
        /// </summary>
        private void Settings_UserSettingsSaved(object sender, UserSettingsSavedEventArgs e)
        {
            UpdateControl();
        }

        /// <summary>
        /// At run time this clears the texts applied from resources and hides the connect link
        /// until a refresh fills them; in the designer they are kept.
        /// </summary>
        private void ConsolePartnerControl_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                labelPartnerDescription.Text = String.Empty;
                labelLocalStatus.Text = String.Empty;
                labelPeerStatus.Text = String.Empty;
                labelLocalRate.Text = String.Empty;
                labelPeerRate.Text = String.Empty;
                linkConnectToSkype.Visible = false;
            }
        }

        /// <summary>
        /// Offers the Skype connect dialog when Skype is not attached; a failure creating or
        /// showing it is logged and reported through the error dialog. Attachment is checked again
        /// afterwards, and if Skype is now attached the link is hidden and the control refreshed.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void linkConnectToSkype_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!UserSettings.Settings.IsSkypeAPIAttached())
            {
                try
                {
                    using (SkypeConnectDialog sdc = new SkypeConnectDialog(UserSettings.Settings.Skype))
                    {
                        sdc.ShowDialog(Parent);
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "Failed to create SkypeConnectDialog (ConsolePartnerControl)", ex);
                    using (ZalmeliaErrorDialog ced = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.Num117_SkypeUnavailable, ex))
                    {
                        ced.ShowDialog(Parent);
                    }
                }
            }

            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                linkConnectToSkype.Visible = false;
                UpdateControl();
            }
        }

        /// <summary>
        /// Hides the link at once so it cannot be clicked again; it returns only when
        /// UpdateLocalState offers it again.
        /// </summary>
        private void linkLabelStartRemoteBackup_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            linkLabelStartRemoteBackup.Visible = false;
            _zalmeliaControl.RequestRemoteBackup(_currentPartnerId);
        }

        /// <summary>
        /// Cycles the readout KBPS, Bytes, Percentage and back, then saves the choice. The label
        /// text changes on the next UpdateStats, and the width shift waits for
        /// UpdateRemoteProgressMode.
        /// </summary>
        private void labelLocalRate_Click(object sender, EventArgs e)
        {
            switch (_progressDisplay)
            {
                case RemoteTaskProgressDisplay.KBPS:
                    _progressDisplay = RemoteTaskProgressDisplay.Bytes;
                    break;
                case RemoteTaskProgressDisplay.Bytes:
                    _progressDisplay = RemoteTaskProgressDisplay.Percentage;
                    break;
                case RemoteTaskProgressDisplay.Percentage:
                default:
                    _progressDisplay = RemoteTaskProgressDisplay.KBPS;
                    break;
            }

            UserSettings.Settings.RemoteTaskProgressDisplay = _progressDisplay;
            UserSettings.Settings.Save(PersistItems.Partners);
        }

        /// <summary>
        /// Steps to the previous partner and forces a presence scan for it; the guard keeps the
        /// index from going below zero.
        /// </summary>
        private void consoleButtonBack_Click(object sender, EventArgs e)
        {
            if (_currentPartners != null && _currentPartnerIndex > 0)
            {
                _currentPartnerIndex--;
                _nextPartnerStatusUpdate = DateTime.MinValue;
                UpdateControl();
            }
        }

        /// <summary>
        /// Steps to the next partner and forces a presence scan for it; the guard keeps the index
        /// within the list.
        /// </summary>
        private void consoleButtonNext_Click(object sender, EventArgs e)
        {
            if (_currentPartners != null && _currentPartnerIndex < (_currentPartners.Count - 1))
            {
                _currentPartnerIndex++;
                _nextPartnerStatusUpdate = DateTime.MinValue;
                UpdateControl();
            }
        }
    }
}
