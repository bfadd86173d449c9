using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using ElvaTor;
using CyveNix;
using WelteLix.Properties;

namespace WelteLix
{
	/// <summary>
	/// The Zalmelia backup index management dialog
	/// </summary>
	public class BackupIndexDialog : ZalmeliaBaseForm
	{
		/// <summary>
		/// <see cref="ListViewTag"/> is a utility class that assists listview management
		/// </summary>
		private class ListViewTag
		{
			/// <summary>
			/// The backup index description
			/// </summary>
			private BackupIndexLocation _location;

			/// <summary>
			/// The size of the backup index
			/// </summary>
			private long _size;

			/// <summary>
			/// The status of the backup index
			/// </summary>
			private BackupIndexStatus _status;

			/// <summary>
			/// The ID of the list view item
			/// </summary>
			private int _tagId;

			/// <summary>
			/// Initializes a new instance of the ListViewTag class.
			/// </summary>
			/// <param name="location">
			/// The backup index description.
			/// </param>
			/// <param name="tagId">
			/// The ID of the list view item.
			/// </param>
			public ListViewTag(BackupIndexLocation location, int tagId)
			{
				_tagId = tagId;
				_location = location;
				// A negative size marks the item as not yet sized. RunNextIndexSize picks only
				// items with Size below zero, and the worker always leaves Size at zero or more,
				// so each item is sized at most once per list rebuild.
				_size = -1;
				_status = BackupIndexStatus.Unknown;
			}

			/// <summary>
			/// Gets the backup index description.
			/// </summary>
			public BackupIndexLocation Location
			{
				get
				{
					return _location;
				}
			}

			/// <summary>
			/// Gets or sets the size of the backup index.
			/// </summary>
			public long Size
			{
				get
				{
					return _size;
				}

				set
				{
					_size = value;
				}
			}

			/// <summary>
			/// Gets or sets the status of the backup index.
			/// </summary>
			public BackupIndexStatus Status
			{
				get
				{
					return _status;
				}

				set
				{
					_status = value;
				}
			}

			/// <summary>
			/// Gets the ID of the list view item.
			/// </summary>
			public int TagId
			{
				get
				{
					return _tagId;
				}
			}
		}

		/// <summary>
		/// The index of the drive description column
		/// </summary>
		private const int DriveDescriptionColumn = 1;

		/// <summary>
		/// The index of the size column
		/// </summary>
		private const int SizeColumn = 2;

		/// <summary>
		/// The index of the status column
		/// </summary>
		private const int StatusColumn = 3;

		/// <summary>
		/// Whether the Dialog is being closed
		/// </summary>
		private bool _dialogClosing;

		/// <summary>
		/// Whether the form is being closed
		/// </summary>
		private bool _formCloseInProgress;

		/// <summary>
		/// Whether initial tests are complete
		/// </summary>
		private bool _initialTestsComplete;

		/// <summary>
		/// Whether any index is loaded
		/// </summary>
		private bool _anyIndexLoaded;

		/// <summary>
		/// Whether any index showed an error
		/// </summary>
		private bool _anyErrors;

		/// <summary>
		/// The next ID to use when adding a list view item
		/// </summary>
		private int _nextId;

		/// <summary>
		/// Whether the next size computation should be suppressed
		/// </summary>
		private bool _supressNextSize;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Designer Variables

		/// <summary>
		/// The picture box for the severity of the message
		/// </summary>
		private System.Windows.Forms.PictureBox pictureBoxSeverity;

		/// <summary>
		/// The description label
		/// </summary>
		private System.Windows.Forms.Label labelDescription;

		/// <summary>
		/// The list view for the dialog
		/// </summary>
		private System.Windows.Forms.ListView listView;

		/// <summary>
		/// The button to move an index
		/// </summary>
		private System.Windows.Forms.Button buttonMove;

		/// <summary>
		/// The button to search for indexes
		/// </summary>
		private System.Windows.Forms.Button buttonSearch;

		/// <summary>
		/// The button to add an index
		/// </summary>
		private System.Windows.Forms.Button buttonAdd;

		/// <summary>
		/// The background worker
		/// </summary>
		private System.ComponentModel.BackgroundWorker worker;

		/// <summary>
		/// The timer
		/// </summary>
		private System.Windows.Forms.Timer timer;

		/// <summary>
		/// Zalmelia Control object, used to pause for update to get index data
		/// </summary>
		private IZalmeliaControl _zalmeliaControl;

		/// <summary>
		/// The OK button
		/// </summary>
		private System.Windows.Forms.Button buttonOK;

		/// <summary>
		/// The Cancel button
		/// </summary>
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// The online help link
		/// </summary>
		private System.Windows.Forms.LinkLabel linkOnlineHelp;

		/// <summary>
		/// The tool tip control
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// The repair button
		/// </summary>
		private System.Windows.Forms.Button buttonRepair;

		/// <summary>
		/// The delete button
		/// </summary>
		private System.Windows.Forms.Button buttonDelete;

		#endregion Designer Variables

		/// <summary>
		/// Initializes a new instance of the BackupIndexDialog class.
		/// </summary>
		/// <param name="zalmeliaControl">
		/// A reference to <see cref="IZalmeliaControl"/>.
		/// </param>
		public BackupIndexDialog(IZalmeliaControl zalmeliaControl)
		{
			//
			// Standard designer initialization
			//
			InitializeComponent();
			_zalmeliaControl = zalmeliaControl;
		}

		/// <summary>
		/// Gets a value indicating whether tests are complete.
		/// </summary>
		[Browsable(false)]
		public bool InitialTestsComplete
		{
			get
			{
				return _initialTestsComplete;
			}
		}

		/// <summary>
		/// Add list view items and sizes results for each backup index item
		/// </summary>
		private void AddLocationsToListView()
		{
			// stop timer and clear list
			timer.Stop();
			// The timer is stopped above so a tick does not walk items that are being replaced.
			// The old tags are discarded here, and their IDs are not reused.
			listView.Items.Clear();

			// add the content list items
			listView.BeginUpdate();
			var listViewItems = new List<ListViewItem>();
			_anyIndexLoaded = false;

			List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetAllLocations();
			foreach (var location in locations)
			{
				// store the row in the list view
				listViewItems.Add(AddLocationToListView(location));
			}

			// add the range of items to the view
			if (listViewItems.Count > 0)
			{
				// The items are added in one call between BeginUpdate and EndUpdate, so the list
				// repaints only once.
				listView.Items.AddRange(listViewItems.ToArray());
			}

			listView.EndUpdate();

			// refresh the buttons and dialog description
			UpdateButtonStates();
			SetDialogDescriptionAndOKState();

			// to avoid corss threaded operation issues, we call this and it will find
			// the first item that's unsized, and get the backup size for it
			RunNextIndexSize();
		}

		/// <summary>
		/// Make a list view item for a specified location
		/// </summary>
		/// <param name="location">
		/// The location to get the list view item for..
		/// </param>
		/// <returns>
		/// The ListViewItem interface
		/// </returns>
		private ListViewItem AddLocationToListView(BackupIndexLocation location)
		{
			// convert the index to a list view description object
			ListViewItem listViewItem = new ListViewItem(location.IndexBasePath);

			// store it in our local tag data, and give it an ID we can identify
			// it by later as items can move around in the view (annoying ListView bug)
			ListViewTag tag = new ListViewTag(location, _nextId++);

			// set some properties of the listview item
			listViewItem.Name = tag.TagId.ToString(CultureInfo.InvariantCulture);
			listViewItem.Tag = tag;

			// add sub description items
			string driveDescription = CyveNix.MiscHelper.GetSerialDisplayString(location.Serial);
			// Types not handled below keep the serial display string.
			switch (location.Type)
			{
				case BackupIndexType.Local:
					driveDescription = location.ToString();
					break;

				case BackupIndexType.Sent:
					if (UserSettings.Settings.BackupPartnerManager.HasPartner(location.BackupPartnerId))
					{
						driveDescription = UserSettings.Settings.BackupPartnerManager.GetPartner(location.BackupPartnerId).DisplayName;
					}
					else
					{
						// When the partner is no longer known, its ID is shown in place of a name.
						driveDescription = String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_UnknownPartnerDescription, location.BackupPartnerId);
					}

					break;

				case BackupIndexType.Received:
					if (UserSettings.Settings.BackupPartnerManager.HasPartner(location.BackupPartnerId))
					{
						driveDescription = String.Format(
							CultureInfo.CurrentCulture,
							Resources.BackupIndexDialog_RemoteIndexDescription,
							UserSettings.Settings.BackupPartnerManager.GetPartner(location.BackupPartnerId).DisplayName);
					}
					else
					{
						// The same remote description format is used, with the partner ID in place
						// of the name.
						driveDescription = String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_RemoteIndexDescription, location.BackupPartnerId);
					}

					break;
			}

			// Sub-items must be added in the order drive, size, status. They then sit at
			// DriveDescriptionColumn 1, SizeColumn 2 and StatusColumn 3, with index 0 being the
			// item text, the base path. The columns created on load follow the same order.
			listViewItem.SubItems.Add(driveDescription);

			// native size
			listViewItem.SubItems.Add(String.Empty);

			// status
			tag.Status = BackupIndexStatus.Unknown;
			BackupIndexKey tempKey = new BackupIndexKey(location.Serial, location.BackupPartnerId, location.Type, location.InstanceGuid);
			// Any loaded index sets the flag that triggers the busy notice when the dialog is
			// shown.
			if (UserSettings.Settings.BackupIndexManager.IsIndexForKeyLoaded(tempKey))
			{
				_anyIndexLoaded = true;
			}

			listViewItem.SubItems.Add(GetIndexStatusText(tag.Status));

			return listViewItem;
		}

		/// <summary>
		/// Get a user display string for the index status
		/// </summary>
		/// <param name="status">
		/// The index status.
		/// </param>
		/// <returns>
		/// The text for the index status
		/// </returns>
		private static string GetIndexStatusText(BackupIndexStatus status)
		{
			string text = String.Empty;
			switch (status)
			{
				case BackupIndexStatus.Bad:
					text = Resources.BackupIndexDialog_IndexBad;
					break;

				case BackupIndexStatus.Unavailable:
					text = Resources.BackupIndexDialog_IndexNoAccess;
					break;

				case BackupIndexStatus.Busy:
					text = Resources.BackupIndexDialog_IndexBusy;
					break;

				case BackupIndexStatus.Missing:
					text = Resources.BackupIndexDialog_IndexMissing;
					break;

				case BackupIndexStatus.Writable:
				case BackupIndexStatus.ReadOnly:
					text = Resources.BackupIndexDialog_IndexGood;
					break;

				case BackupIndexStatus.Unknown:
				default:
					text = String.Empty;
					break;
			}

			return text;
		}

		/// <summary>
		/// Set dialog description and OK state based on list view status
		/// </summary>
		private void SetDialogDescriptionAndOKState()
		{
			// Start clean
			_anyErrors = false;

			// List of backup index is empty, nothing to test, and user cannot do
			// anything about not having one; we will warn them
			if (listView.Items.Count == 0)
			{
				// An empty list counts as an error for the icon and text. OK stays enabled because
				// the user cannot add an index from nothing.
				labelDescription.Text = Resources.BackupIndexDialog_DescriptionNone;
				pictureBoxSeverity.Image = SystemIcons.Hand.ToBitmap();
				buttonOK.Enabled = true;
				_anyErrors = true;
			}
			else
			{
				// search for bad list view items
				ListViewTag tag;
				foreach (ListViewItem lvi in listView.Items)
				{
					tag = (ListViewTag)lvi.Tag;
					// Items not yet tested never count as errors.
					if (tag.Status != BackupIndexStatus.Unknown && BackupIndexManager.IndexStatusIsBad(tag.Status))
					{
						// exit loop on first error
						_anyErrors = true;
						break;
					}
				}

				// A single bad item disables OK.
				if (_anyErrors)
				{
					// there wer bad items, describe and disable OK
					labelDescription.Text = Resources.BackupIndexDialog_DescriptionError;
					pictureBoxSeverity.Image = SystemIcons.Hand.ToBitmap();
					buttonOK.Enabled = false;
				}
				else
				{
					// no bad items, enable OK
					labelDescription.Text = Resources.BackupIndexDialog_DescriptionOK;
					pictureBoxSeverity.Image = SystemIcons.Information.ToBitmap();
					buttonOK.Enabled = true;
				}
			}
		}

		/// <summary>
		/// A function to update the state of the form buttons
		/// </summary>
		private void UpdateButtonStates()
		{
			bool moveEnabled = false;
			bool repairEnabled = false;
			bool deleteEnabled = false;

			// Can't repar, add, delete an index when more than one is selected at a time.
			if (listView.SelectedItems.Count == 1)
			{
				ListViewTag tag = (ListViewTag)listView.SelectedItems[0].Tag;
				// Repair is offered only for failed states, and Move only for usable ones. Busy
				// and Unknown offer neither.
				switch (tag.Status)
				{
					case BackupIndexStatus.Bad:
					case BackupIndexStatus.Missing:
					case BackupIndexStatus.Unavailable:
						repairEnabled = true;
						break;

					case BackupIndexStatus.Writable:
					case BackupIndexStatus.ReadOnly:
						moveEnabled = true;
						break;
				}

				// Cannot delete while busy or no access
				if (tag.Status != BackupIndexStatus.Busy && tag.Status != BackupIndexStatus.Unavailable)
				{
					// Items still Unknown can be deleted.
					deleteEnabled = true;
				}
			}

			buttonMove.Enabled = moveEnabled;
			buttonRepair.Enabled = repairEnabled;
			buttonDelete.Enabled = deleteEnabled;
		}

		/// <summary>
		/// Dialog Load event handler
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void BackupIndexDialog_Load(object sender, EventArgs e)
		{
			// Set retained variables
			Icon = Resources.ZalmeliaIcon16;

			// Center the dialog over it's parent
			if (Parent == null)
			{
				CenterToScreen();
			}
			else
			{
				CenterToParent();
			}

			// create columns
			this.listView.Columns.Add(Resources.BackupIndexDialog_ColumnNameLocation, Resources.BackupIndexDialog_ColumnNameLocation);
			this.listView.Columns.Add(Resources.BackupIndexDialog_ColumnNameDrive, Resources.BackupIndexDialog_ColumnNameDrive);
			this.listView.Columns.Add(Resources.BackupIndexDialog_ColumnNameSize, Resources.BackupIndexDialog_ColumnNameSize);
			this.listView.Columns.Add(Resources.BackupIndexDialog_ColumnNameStatus, Resources.BackupIndexDialog_ColumnNameStatus);

			// size columns in code.
			listView.Columns[Resources.BackupIndexDialog_ColumnNameLocation].Width = 140;
			// Columns were added with their header text as the key, and are looked up by that same
			// key here.
			listView.Columns[Resources.BackupIndexDialog_ColumnNameDrive].Width = 120;
			listView.Columns[Resources.BackupIndexDialog_ColumnNameSize].Width = 70;
			listView.Columns[Resources.BackupIndexDialog_ColumnNameSize].TextAlign = HorizontalAlignment.Right;
			listView.Columns[Resources.BackupIndexDialog_ColumnNameStatus].Width = 70;
		}

		/// <summary>
		/// Dialog Shown event handler
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void BackupIndexDialog_Shown(object sender, EventArgs e)
		{
			// play an error sound if there's a problem
			if (_anyErrors)
			{
				SystemSounds.Hand.Play();
			}
			
			// Lock Zalmelia Control until we are done
			if (_zalmeliaControl != null)
			{
				// Tasks stay blocked until FormClosing calls AllowTasks. When no control object
				// was passed in, neither call is made.
				_zalmeliaControl.PreventTasks();

				// Wait until we are idle
				Cursor = Cursors.WaitCursor;
				// This busy-waits on the UI thread. DoEvents keeps the window painting, but it
				// also lets other queued events run before the list has been built.
				while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
				{
					// Process User events
					Application.DoEvents();
				}

				Cursor = Cursors.Default;
			}

			// Ensure startup (move) has taken place
			if (UserSettings.Settings.BackupIndexManager.DoLocationStartup())
			{
				// DoLocationStartup reports whether it changed anything. Settings are saved only
				// in that case.
				UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
			}

			// set the list view up
			AddLocationsToListView();
			if (_anyIndexLoaded)
			{
				ZalmeliaMessageBox.Show(
					this,
					Resources.BackupIndexDialog_IndexBusyMBTitle,
					Resources.BackupIndexDialog_IndexBusyMBMessage,
					ZalmeliaMessageBoxButtons.Ok,
					ZalmeliaMessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Start task to find next item needing a size
		/// </summary>
		private void RunNextIndexSize()
		{
			// Button handlers set this flag while they cancel the worker and run their own
			// dialogs. A completion or rebuild during that time then starts no new sizing.
			if (!_supressNextSize)
			{
				bool driveTestStarted = false;

				// busy..
				if (!worker.IsBusy)
				{
					// find an unsized tag to size
					ListViewTag tag;
					foreach (ListViewItem lvi in listView.Items)
					{
						tag = (ListViewTag)lvi.Tag;
						// Sizing is chained one item at a time. Each completion calls back here,
						// and the first item still below zero is taken next.
						if (tag.Size < 0)
						{
							// first unsized item
							SetIndexSizeAndStatus(tag);

							// start the size thread
							worker.RunWorkerAsync(tag);
							driveTestStarted = true;
							break;
						}
					}
				}

				// running or done
				if (!driveTestStarted)
				{
					// start the timer
					timer.Start();
					// This is reached when no unsized item is found, or when the worker is still
					// busy. The status refresh timer runs only after this point, and the flag is
					// never cleared by later rebuilds.
					_initialTestsComplete = true;
				}
			}
		}

		/// <summary>
		/// Set the index size and status on the list view
		/// </summary>
		/// <param name="tag">
		/// The list view tag.
		/// </param>
		private void SetIndexSizeAndStatus(ListViewTag tag)
		{
			// A null tag, such as a non-tag worker argument, updates nothing.
			if (tag == null)
			{
				return;
			}

			// convert the size to a string
			string sizeText;
			// An item still at -1 shows the ellipsis as pending. Sized items, including those
			// forced to zero after a failure or cancel, show a size.
			if (tag.Size >= 0)
			{
				sizeText = MiscHelper.GetSizeString(tag.Size, 0);
			}
			else
			{
				sizeText = Resources.Elipsis;
			}

			// use the ID of the LVI that we stored in the tag to find the lvi
			string tagId = tag.TagId.ToString(CultureInfo.InvariantCulture);
			// The item is found by the Name key, which is set from TagId when the item is built,
			// not by position. _nextId is never reset, so a tag left over from a list that has
			// since been cleared matches no key, and its late result updates no cell.
			if (listView.Items.ContainsKey(tagId))
			{
				// update the size cell
				listView.Items[tagId].SubItems[SizeColumn].Text = sizeText;
				listView.Items[tagId].SubItems[StatusColumn].Text = GetIndexStatusText(tag.Status);

				// if it's bad, give it the error color
				if (tag.Status != BackupIndexStatus.Unknown && BackupIndexManager.IndexStatusIsBad(tag.Status))
				{
					listView.Items[tagId].BackColor = Settings.Default.ErrorHighlightColor;
				}
				else
				{
					listView.Items[tagId].BackColor = BackColor;
				}
			}

			UpdateButtonStates();
			SetDialogDescriptionAndOKState();
		}

		/// <summary>
		/// Cancel the worker thread and wait for it
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void CancelWorkerAndWait()
		{
			try
			{
				// shut down the worker thread.
				if (worker != null && worker.IsBusy)
				{
					worker.CancelAsync();

					// allow the worker thread and user to interact at the same time
					// to avoid blocks and complete generation quickly, we do a loop
					// of small steps until the worker thread exits, or a time out
					// occurs.
					int waitTime = 0;
					// The loop calls DoEvents because a BackgroundWorker started from the UI
					// thread finishes by posting RunWorkerCompleted back to that thread. If the
					// message queue is not pumped, IsBusy may never turn false and the loop would
					// run until the timeout.
					while (worker.IsBusy)
					{
						Application.DoEvents();
						// The wait is counted in sleep steps, not measured. For example, a 100 ms
						// step and a 2000 ms timeout allow at most 20 passes. After a timeout the
						// worker may still be running when this method returns.
						Thread.Sleep(Settings.Default.DefaultThreadExitWaitMS);
						waitTime += Settings.Default.DefaultThreadExitWaitMS;

						// timeout
						if (waitTime >= Settings.Default.DefaultThreadExitTimeoutMS)
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged, so the close and button flows that call this carry on
				// regardless.
				DiagHelper.LogException(DiagSeverity.Error, "CancelWorkerAndWait failed", ex);
			}
		}

		/// <summary>
		/// Find the drive size for the selected backup index
		/// </summary>
		/// <param name="sender">Object sending the event</param>
		/// <param name="e">Arguments for the event</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			ListViewTag tag = null;
			try
			{
				BackgroundWorker bw = sender as BackgroundWorker;

				// init some variables
				tag = e.Argument as ListViewTag;
				// Result is set before any work is done, so the completion handler gets the tag
				// even if the sizing below throws.
				e.Result = tag;

				// a pooled thread may already carry a name, which cannot be changed
				if (Thread.CurrentThread.Name == null)
				{
					// If the argument was not a ListViewTag, tag is null here and the exception
					// lands in the catch block with no size stored.
					Thread.CurrentThread.Name = "BackupIndexDialog.worker_DoWork." + tag.Location.Serial;
				}

				DiagHelper.LogThreadStart(Thread.CurrentThread);

				// first check status
				BackupIndexKey tempKey = new BackupIndexKey(
					tag.Location.Serial, tag.Location.BackupPartnerId, tag.Location.Type, tag.Location.InstanceGuid);
				// Status is set on the worker thread before sizing. The list shows it once the
				// completion handler runs.
				tag.Status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(tempKey, true, true);

				// get the folder size of the index
				long size = tag.Size;
				// The worker is passed in so the folder walk can see a cancel request.
				MiscHelper.GetFolderSize(new DirectoryInfo(tag.Location.IndexBasePath), ref size, 0, bw);

				// save the size of the backup index
				if (bw.CancellationPending)
				{
					// on cancel, set size to 0 to reset it
					tag.Size = 0;
				}
				else
				{
					// The size is kept only when no cancel is pending and the walk did not leave
					// it negative. Every other outcome stores zero, so the item is not picked up
					// for sizing again.
					tag.Size = size;

					// on failure, make it zero
					if (tag.Size < 0)
					{
						tag.Size = 0;
					}
				}
			}
			catch (Exception ex)
			{
				// out of area, set it to 0
				if (tag != null)
				{
					// A failure while sizing also stores zero, for the same reason.
					tag.Size = 0;
				}

				DiagHelper.LogException(DiagSeverity.Error, "Failed to size backup index folder", ex);
			}
			finally
			{
				// if asked to cancel, cancel
				if (worker.CancellationPending)
				{
					// Once e.Cancel is set, RunWorkerCompleted sees Cancelled. Reading e.Result in
					// that state throws, which is why the completion handler reads Result only in
					// its not-cancelled branch.
					e.Cancel = true;
				}

				DiagHelper.LogThreadEnd(Thread.CurrentThread);
			}
		}

		/// <summary>
		/// Sizing complete, update the list and start the next sizing operation
		/// </summary>
		/// <param name="sender">
		/// The object that sent the event.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// if dialog is disposed, just exit quickly
			if (IsDisposed)
			{
				// Completion can still be delivered after the form has been disposed, so nothing
				// here may touch the controls in that case.
				return;
			}

			// don't continue on dialog closing
			if (_dialogClosing)
			{
				// OK and Cancel set this flag before closing, so no further sizing is chained once
				// the user has closed the dialog.
				return;
			}

			// if not cancelled, update the size and restart the worker
			if (!e.Cancelled)
			{
				// The tag may belong to a list that has since been rebuilt. SetIndexSizeAndStatus
				// then finds no matching item and leaves the cells alone.
				SetIndexSizeAndStatus((ListViewTag)(e.Result));

				// find the next unsize item and compute its size
				RunNextIndexSize();
			}
		}

		/// <summary>
		/// Timer has ticked
		/// </summary>
		/// <param name="sender">
		/// The object that sent the event.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void timer_Tick(object sender, EventArgs e)
		{
			// stop timer while we do work
			timer.Stop();

			// here just update status, nothing else
			try
			{
				bool anyChanged = false;
				foreach (ListViewItem lvi in listView.Items)
				{
					ListViewTag tag = (ListViewTag)lvi.Tag;

					BackupIndexStatus newStatus = tag.Status;

					// Only refresh the status of items that have been tested and are not bad
					BackupIndexKey tempKey = new BackupIndexKey(
						tag.Location.Serial, tag.Location.BackupPartnerId, tag.Location.Type, tag.Location.InstanceGuid);
					// Only items that have been sized and are not Bad are rechecked. Unknown items
					// wait for the worker, and a Bad item stays Bad until the list is rebuilt.
					if (tag.Status != BackupIndexStatus.Unknown && tag.Status != BackupIndexStatus.Bad)
					{
						// Be defensive and test that the location still exists
						if (UserSettings.Settings.BackupIndexManager.HasLocationForKey(tempKey))
						{
							// If the location is no longer known to the manager, the status is
							// forced to Missing rather than queried.
							newStatus = UserSettings.Settings.BackupIndexManager.GetIndexStatus(tempKey, false, false);
						}
						else
						{
							// Enforce consistent index status when index location is missing
							newStatus = BackupIndexStatus.Missing;
						}
					}

					// Update the status if need be
					if (tag.Status != newStatus)
					{
						// update the tag
						tag.Status = newStatus;

						// also update the list view entry
						lvi.SubItems[StatusColumn].Text = GetIndexStatusText(tag.Status);

						// color highlighting
						if (BackupIndexManager.IndexStatusIsBad(tag.Status))
						{
							lvi.BackColor = Settings.Default.ErrorHighlightColor;
						}
						else
						{
							lvi.BackColor = BackColor;
						}

						// set the flag
						anyChanged = true;
					}
				}

				// Buttons and the description are recomputed only when at least one status
				// changed.
				if (anyChanged)
				{
					UpdateButtonStates();
					SetDialogDescriptionAndOKState();
				}
			}
			catch (Exception ex)
			{
				DiagHelper.LogException(DiagSeverity.Error, "BackupIndexDialog.timer_Tick Failed", ex);
			}
			finally
			{
				// If we're not exiting the dialog, start the timer again
				if (!_formCloseInProgress)
				{
					// The timer was stopped at the start of the tick so ticks cannot overlap. It
					// is restarted only when no close is under way.
					timer.Start();
				}
			}
		}

		/// <summary>
		/// Search button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonSearch_Click(object sender, EventArgs e)
		{
			// Every action button follows the same order: suppress sizing, stop the timer, cancel
			// the worker, do the action. Then finally rebuilds the list, which clears all sizes
			// and starts sizing again. An early return still reaches that finally block.
			try
			{
				// Don't allow re-entrance - cancelling possible sizing, etc
				_supressNextSize = true;

				timer.Stop();

				// Cancel worker if busy and wait
				if (worker.IsBusy)
				{
					Cursor = Cursors.WaitCursor;
					CancelWorkerAndWait();
					Cursor = Cursors.Default;
				}

				using (BackupIndexSearchDialog searchDialog = new BackupIndexSearchDialog())
				{
					if (searchDialog.ShowDialog(this) == DialogResult.OK)
					{
						foreach (BackupIndexLocator locator in searchDialog.IndexLocatorDictionary.Values)
						{
							// don't update/refresh existing locators
							UserSettings.Settings.BackupIndexManager.UpdateLocationFromLocator(locator.FullPath);
						}

						UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
					}
				}
			}
			finally
			{
				// allow sizing to start
				_supressNextSize = false;

				// Initialize data and start sizing process
				AddLocationsToListView();
			}
		}

		/// <summary>
		/// Add button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonAdd_Click(object sender, EventArgs e)
		{
			try
			{
				// Don't allow re-entrance - cancelling possible sizing, etc
				_supressNextSize = true;

				timer.Stop();

				// Cancel worker if busy and wait
				if (worker.IsBusy)
				{
					Cursor = Cursors.WaitCursor;
					CancelWorkerAndWait();
					Cursor = Cursors.Default;
				}

				OpenFileDialog dlgAdd = new OpenFileDialog();

				dlgAdd.AddExtension = true;
				dlgAdd.CheckFileExists = true;
				dlgAdd.CheckPathExists = true;
				dlgAdd.DefaultExt = BackupIndexManager.BackupIndexLocatorExtension;
				dlgAdd.Filter = String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_LocatorFilter, BackupIndexManager.BackupIndexLocatorExtension);
				dlgAdd.Multiselect = false;
				dlgAdd.ShowReadOnly = false;
				dlgAdd.ValidateNames = true;
				dlgAdd.Title = Resources.BackupIndexDialog_AddTitle;

				if (dlgAdd.ShowDialog(this) == DialogResult.OK)
				{
					// Check for paths Zalmelia can't back up and complain, otherwise users will be confused
					// when a locator is added but the BackupSet reports it is invalid.
					if (IsPathSupported(dlgAdd.FileName))
					{
						bool doError = false;
						bool doAdd = true;
						// An unreadable locator file gives null here and is reported as an add
						// failure.
						BackupIndexLocator newLocator = BackupIndexLocator.FromLocatorFile(dlgAdd.FileName);
						if (newLocator != null)
						{
							// A locator made by another user is added only after the user answers
							// Yes.
							if (!newLocator.CreatedByCurrentUser)
							{
								DialogResult confirmResult = ZalmeliaMessageBox.Show(
									null, 
									Resources.BackupIndexDialog_DifferentUserMBTitle,
									string.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_DifferentUserMBMessage, newLocator.UserName),
									ZalmeliaMessageBoxButtons.YesNo, 
									ZalmeliaMessageBoxIcon.Question);
								if (confirmResult != DialogResult.Yes)
								{
									doAdd = false;
								}
							}

							if (doAdd)
							{
								// Don't update/refresh existing locators
								if (UserSettings.Settings.BackupIndexManager.UpdateLocationFromLocator(dlgAdd.FileName))
								{
									// Settings are saved only when the manager accepted the
									// locator. A false result is reported as an error.
									UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
								}
								else
								{
									doError = true;
								}
							}
						}
						else
						{
							doError = true;
						}

						if (doError)
						{
							ZalmeliaMessageBox.Show(
								this,
								Resources.BackupIndexDialog_AddFailedMBTitle,
								Resources.BackupIndexDialog_AddFailedMBMessage,
								ZalmeliaMessageBoxButtons.Ok,
								ZalmeliaMessageBoxIcon.Error);
						}
					}
					else
					{
						ZalmeliaMessageBox.Show(
							this,
							Resources.BackupIndexDialog_AddLocationErrorMBTitle,
							String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_AddLocationErrorMBMessage, dlgAdd.FileName),
							ZalmeliaMessageBoxButtons.Ok,
							ZalmeliaMessageBoxIcon.Error);
					}
				}
			}
			finally
			{
				// allow sizing to start
				_supressNextSize = false;

				// Initialize data and start sizing process
				AddLocationsToListView();
			}
		}

		/// <summary>
		/// Test whether a path lies on a supported drive type
		/// </summary>
		/// <param name="path">Path under test</param>
		/// <returns>True when the path is on a supported drive</returns>
		static bool IsPathSupported(string path)
		{
			// A null or empty path is treated as unsupported.
			bool pathSupported = false;
			if (!String.IsNullOrEmpty(path))
			{
				ZalmeliaDriveType driveType = Win32Helper.GetZalmeliaDriveType(path);
				switch (driveType)
				{
					// Unknown, no-root, removable and RAM disk drives are refused.
					case ZalmeliaDriveType.Unknown:
					case ZalmeliaDriveType.NoRootDirectory:
					case ZalmeliaDriveType.Removable:
					case ZalmeliaDriveType.RamDisk:
						pathSupported = false;
						break;

					// Every other drive type, including any not listed here, is accepted.
					default:
						pathSupported = true;
						break;
				}
			}

			return pathSupported;
		}

		/// <summary>
		/// Move button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonMove_Click(object sender, EventArgs e)
		{
			try
			{
				// Don't allow re-entrance - cancelling possible sizing, etc
				_supressNextSize = true;

				timer.Stop();

				// Cancel worker if busy and wait
				if (worker.IsBusy)
				{
					Cursor = Cursors.WaitCursor;
					CancelWorkerAndWait();
					Cursor = Cursors.Default;
				}

				if (listView.SelectedItems.Count == 1)
				{
					FolderBrowserDialog dlgMove = new FolderBrowserDialog();
					dlgMove.Description = String.Format(
						CultureInfo.CurrentCulture,
						Resources.BackupIndexDialog_MoveDescription,
						listView.SelectedItems[0].SubItems[DriveDescriptionColumn].Text);
					dlgMove.RootFolder = Environment.SpecialFolder.Desktop;
					dlgMove.ShowNewFolderButton = true;

					if (dlgMove.ShowDialog(this) == DialogResult.OK)
					{
						// Check for paths Zalmelia can't back up and complain, otherwise users will be confused
						// when a locator is added but the BackupSet reports it is invalid.
						if (IsPathSupported(dlgMove.SelectedPath))
						{
							// get the backup index information
							ListViewTag listViewTag = (ListViewTag)listView.SelectedItems[0].Tag;

							// The target folder is built from the drive serial and the chosen
							// folder. It must not exist yet, so an existing folder is never moved
							// into.
							string fullMovePath = BackupIndexManager.GetFullMovePath(listViewTag.Location.Serial, dlgMove.SelectedPath);

							// check if the drive already exists at the path
							if (Directory.Exists(fullMovePath))
							{
								ZalmeliaMessageBox.Show(
									this,
									Resources.BackupIndexDialog_MoveExistingMBTitle,
									String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_MoveExistingMBMessage, fullMovePath),
									ZalmeliaMessageBoxButtons.Ok,
									ZalmeliaMessageBoxIcon.Error);
								return;
							}

							DialogResult confirmResult = ZalmeliaMessageBox.Show(
								this,
								Resources.BackupIndexDialog_ConfirmMoveMBTitle,
								String.Format(
									CultureInfo.CurrentCulture,
									Resources.BackupIndexDialog_ConfirmMoveMBMessage,
									listView.SelectedItems[0].SubItems[DriveDescriptionColumn].Text,
									listViewTag.Location.IndexBasePath,
									fullMovePath),
								ZalmeliaMessageBoxButtons.YesNo,
								ZalmeliaMessageBoxIcon.Question);
							if (confirmResult == DialogResult.Yes)
							{
								// load the move progress dialog
								BackupIndexMoveDialog dlgProgress = new BackupIndexMoveDialog(listViewTag.Location, dlgMove.SelectedPath);
								dlgProgress.ShowDialog(this);

								if (dlgProgress.Exception != null)
								{
									ZalmeliaErrorDialog errorDialog = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.BackupIndexMove, dlgProgress.Exception);
									errorDialog.ShowDialog(this);
								}

								// Settings are saved whether or not the move reported an
								// exception.
								UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
							}
						}
						else
						{
							ZalmeliaMessageBox.Show(
								this,
								Resources.BackupIndexDialog_MoveLocationErrorMBTitle,
								String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_MoveLocationErrorMBMessage, dlgMove.SelectedPath),
								ZalmeliaMessageBoxButtons.Ok,
								ZalmeliaMessageBoxIcon.Error);
						}
					}
				}
			}
			finally
			{
				// allow sizing to start
				_supressNextSize = false;

				// Initialize data and start sizing process
				AddLocationsToListView();
			}
		}

		/// <summary>
		/// Repair button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonRepair_Click(object sender, EventArgs e)
		{
			try
			{
				// Don't allow re-entrance - cancelling possible sizing, etc
				_supressNextSize = true;

				timer.Stop();

				// Cancel worker if busy and wait
				if (worker.IsBusy)
				{
					Cursor = Cursors.WaitCursor;
					CancelWorkerAndWait();
					Cursor = Cursors.Default;
				}

				if (listView.SelectedItems.Count == 1)
				{
					ListViewTag tag = (ListViewTag)listView.SelectedItems[0].Tag;

					// if it's an unavailable index, show a "just to be certain" where Zalmelia doesn't have
					// access
					if (tag.Status == BackupIndexStatus.Unavailable)
					{
						ZalmeliaMessageBox.Show(
							this,
							Resources.BackupIndexDialog_RepairAccessMBTitle,
							String.Format(CultureInfo.CurrentCulture, Resources.BackupIndexDialog_RepairAccessMBMessage, tag.Location.IndexBasePath),
							ZalmeliaMessageBoxButtons.Ok,
							ZalmeliaMessageBoxIcon.Information);
						// An index Zalmelia cannot access is not repaired. The user gets an
						// informational message only, and the finally block still rebuilds the
						// list.
						return;
					}

					DialogResult confirmResult = ZalmeliaMessageBox.Show(
						this,
						Resources.BackupIndexDialog_RepairMBTitle,
						Resources.BackupIndexDialog_RepairMBMessage,
						ZalmeliaMessageBoxButtons.YesNo,
						ZalmeliaMessageBoxIcon.Question);
					if (confirmResult == DialogResult.Yes)
					{
						// load the repair progress dialog
						using (BackupIndexRepairDialog dlgRepair = new BackupIndexRepairDialog(tag.Location))
						{
							dlgRepair.ShowDialog(this);

							if (dlgRepair.Exception != null)
							{
								using (ZalmeliaErrorDialog dlgError = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.BackupIndexRepair, dlgRepair.Exception))
								{
									dlgError.ShowDialog(this);
								}
							}
						}

						// Settings are saved after the repair dialog closes, whether or not it
						// reported an exception.
						UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
					}
				}
			}
			finally
			{
				// allow sizing to start
				_supressNextSize = false;

				// Initialize data and start sizing process
				AddLocationsToListView();
			}
		}

		/// <summary>
		/// The index of the list view has changed
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		/// <summary>
		/// The OK button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The flag must be set before Close, so a sizing completion that arrives during
			// closing does not start the next item.
			DialogResult = DialogResult.OK;
			_dialogClosing = true;

			Close();
		}

		/// <summary>
		/// The cancel button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			_dialogClosing = true;

			Close();
		}
		
		/// <summary>
		/// Open the online help topic
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpLauncher.ShowTopic(HelpTopic.BackupIndexDialog);
		}
		
		/// <summary>
		/// Form is closing
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void BackupIndexDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// If already told to close, cancel this second call
			if (_formCloseInProgress)
			{
				// CancelWorkerAndWait pumps messages, so a second close request can arrive while
				// the first is still waiting. That second request is refused.
				e.Cancel = true;
				return;
			}

			// Starting closing dialog
			_formCloseInProgress = true;
			try
			{
				// if busy, stop the background worker thread
				if (worker.IsBusy)
				{
					// Disabling the form stops user input that DoEvents would otherwise dispatch
					// while the worker is cancelled.
					Enabled = false;
					CancelWorkerAndWait();
				}
			}
			finally
			{
				// Allow tasks to run again now that the dialog is closing
				if (_zalmeliaControl != null)
				{
					// This balances the PreventTasks call made when the dialog was shown. It runs
					// in finally so tasks are allowed again even if cancelling the worker throws.
					_zalmeliaControl.AllowTasks();
				}

				// The flag is cleared again so a later close attempt is not refused.
				_formCloseInProgress = false;
			}
		}
		
		/// <summary>
		/// Delete button has been clicked
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void buttonDelete_Click(object sender, EventArgs e)
		{
			try
			{
				// Don't allow re-entrance - cancelling possible sizing, etc
				_supressNextSize = true;

				timer.Stop();

				// Cancel worker if busy and wait
				if (worker.IsBusy)
				{
					Cursor = Cursors.WaitCursor;
					CancelWorkerAndWait();
					Cursor = Cursors.Default;
				}

				if (listView.SelectedItems.Count == 1)
				{
					ListViewTag tag = (ListViewTag)listView.SelectedItems[0].Tag;

					DialogResult confirmResult = ZalmeliaMessageBox.Show(
						this,
						Resources.BackupIndexDialog_ConfirmDeleteMBTitle,
						String.Format(
							CultureInfo.CurrentCulture,
							Resources.BackupIndexDialog_ConfirmDeleteMBMessage,
							listView.SelectedItems[0].SubItems[DriveDescriptionColumn].Text),
						ZalmeliaMessageBoxButtons.YesNo,
						ZalmeliaMessageBoxIcon.Question);
					if (confirmResult == DialogResult.Yes)
					{
						using (BackupIndexDeleteDialog dlgDelete = new BackupIndexDeleteDialog(tag.Location))
						{
							dlgDelete.ShowDialog(this);
						}

						// Settings are saved after the delete dialog closes, whatever its outcome.
						UserSettings.Settings.Save(PersistItems.BackupIndexLocations);
					}
				}
			}
			finally
			{
				// allow sizing to start
				_supressNextSize = false;

				// Initialize data and start sizing process
				AddLocationsToListView();
			}
		}

		#region Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// True if managed resources should be disposed.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes all of the elements on the form
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupIndexDialog));
			this.pictureBoxSeverity = new System.Windows.Forms.PictureBox();
			this.labelDescription = new System.Windows.Forms.Label();
			this.listView = new System.Windows.Forms.ListView();
			this.buttonMove = new System.Windows.Forms.Button();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.linkOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.buttonRepair = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeverity)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxSeverity
			// 
			resources.ApplyResources(this.pictureBoxSeverity, "pictureBoxSeverity");
			this.pictureBoxSeverity.Name = "pictureBoxSeverity";
			this.pictureBoxSeverity.TabStop = false;
			// 
			// labelDescription
			// 
			resources.ApplyResources(this.labelDescription, "labelDescription");
			this.labelDescription.Name = "labelDescription";
			// 
			// listView
			// 
			resources.ApplyResources(this.listView, "listView");
			this.listView.FullRowSelect = true;
			this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView.HideSelection = false;
			this.listView.MultiSelect = false;
			this.listView.Name = "listView";
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
			// 
			// buttonMove
			// 
			resources.ApplyResources(this.buttonMove, "buttonMove");
			this.buttonMove.Name = "buttonMove";
			this.toolTip.SetToolTip(this.buttonMove, resources.GetString("buttonMove.ToolTip"));
			this.buttonMove.UseVisualStyleBackColor = true;
			this.buttonMove.Click += new System.EventHandler(this.buttonMove_Click);
			// 
			// buttonSearch
			// 
			resources.ApplyResources(this.buttonSearch, "buttonSearch");
			this.buttonSearch.Name = "buttonSearch";
			this.toolTip.SetToolTip(this.buttonSearch, resources.GetString("buttonSearch.ToolTip"));
			this.buttonSearch.UseVisualStyleBackColor = true;
			this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
			// 
			// buttonAdd
			// 
			resources.ApplyResources(this.buttonAdd, "buttonAdd");
			this.buttonAdd.Name = "buttonAdd";
			this.toolTip.SetToolTip(this.buttonAdd, resources.GetString("buttonAdd.ToolTip"));
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// worker
			// 
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			// 
			// timer
			// 
			this.timer.Interval = 1000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// linkOnlineHelp
			// 
			resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
			this.linkOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkOnlineHelp.Name = "linkOnlineHelp";
			this.linkOnlineHelp.TabStop = true;
			this.linkOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
			// 
			// buttonRepair
			// 
			resources.ApplyResources(this.buttonRepair, "buttonRepair");
			this.buttonRepair.Name = "buttonRepair";
			this.toolTip.SetToolTip(this.buttonRepair, resources.GetString("buttonRepair.ToolTip"));
			this.buttonRepair.UseVisualStyleBackColor = true;
			this.buttonRepair.Click += new System.EventHandler(this.buttonRepair_Click);
			// 
			// buttonDelete
			// 
			resources.ApplyResources(this.buttonDelete, "buttonDelete");
			this.buttonDelete.Name = "buttonDelete";
			this.toolTip.SetToolTip(this.buttonDelete, resources.GetString("buttonDelete.ToolTip"));
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// BackupIndexDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonRepair);
			this.Controls.Add(this.linkOnlineHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonSearch);
			this.Controls.Add(this.buttonMove);
			this.Controls.Add(this.listView);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.pictureBoxSeverity);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackupIndexDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.TitleStem = "Backup Locations";
			this.Load += new System.EventHandler(this.BackupIndexDialog_Load);
			this.Shown += new System.EventHandler(this.BackupIndexDialog_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackupIndexDialog_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeverity)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Designer generated code
	}
}
