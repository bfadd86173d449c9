using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
	public class BackupIndexExportDialog : WelteLix.ZalmeliaBaseForm
	{
		private const int ProgressDrive = 100;
		private const string ExportReadme = "ReadMe.txt";
		public const string ExportFile = "Export" + "." + ExportExtension;
		public const string ExportExtension = "ZalmeliaExport";
		public const string XmlExport = "export";
		public const string XmlSubDir = "subdir";
		public const string XmlType = "type";
		public const string XmlHandle = "handle";
		public const string XmlSerial = "serial";
		public const string XmlGuid = "guid";
		public const string XmlHintLetter = "hintletter";
		public const string XmlVolumeLabel = "volumelabel";

		#region Namespace Variables
		// Used for TaskInterlock
		private IZalmeliaControl _zalmeliaControl;
		#endregion

		#region Private variables
		private Exception _lastException;
		private string _baseExportPath;
		private string _exportHandle;
		private int _progressBase;
		private bool _formCloseInProgress = false;
		#endregion

		public BackupIndexExportDialog(IZalmeliaControl zalmeliaControl)
		{
			InitializeComponent();
			_zalmeliaControl = zalmeliaControl;
		}

		private class ComboItem
		{
			#region Private variables
			private int _partnerId;
			private BackupIndexType _indexType;
			private string _displayName;
			private string _handle;
			#endregion

			public ComboItem(int partnerId, BackupIndexType indexType, string displayName, string handle)
			{
				_partnerId = partnerId;
				_indexType = indexType;
				_displayName = displayName;
				_handle = handle;
			}

			#region Implementation of Object MemberFunctions
			public override string ToString()
			{
				return DisplayName;
			}
			#endregion

			#region Implementation of ComboItem MemberVariables
			public int PartnerId
			{
				get { return _partnerId; }
			}

			public BackupIndexType IndexType
			{
				get { return _indexType; }
			}

			public string DisplayName
			{
				get { return _displayName; }
			}

			public string Handle
			{
				get { return _handle; }
			}
			#endregion
		}

		private class CheckedListBoxItem : IComparable<CheckedListBoxItem>
		{
			#region Private variables
			private BackupIndexLocation _location;
			private DateTime _created;
			#endregion

			public CheckedListBoxItem(BackupIndexLocation location)
			{
				if (location == null) throw new ArgumentNullException("location");
				_location = location;

				try
				{
					FileInfo fileInfo = new FileInfo(location.IndexPath);
					_created = fileInfo.CreationTime;
				}
				catch (Exception x)
				{
					DiagHelper.LogException(DiagSeverity.Warning, "CheckedListBoxItem failed to get last modified date", x);
				}
			}

			public override string ToString()
			{
				if(_location.Type == BackupIndexType.Backup)
				{
					return _location.ToString();
				}
				else
				{
					return string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupIndexExportDialog_ListBoxDescription, _location, _created.ToShortDateString(), _created.ToShortTimeString());
				}
			}

			#region Implementation of CheckedListBoxItem MemberVariables
			public BackupIndexLocation Location
			{
				get { return _location; }
			}

			public DateTime LastModified
			{
				get { return _created; }
			}
			#endregion

			#region Implementation of IComparable<CheckedListBoxItem>
			public int CompareTo(CheckedListBoxItem other)
			{
				return -(LastModified.CompareTo(other.LastModified));
			}
			#endregion
		}

		#region Private Members
		private void UpdateExportState()
		{
			if (checkedListBoxLocations.CheckedItems.Count > 0 && textBoxExportPath.Text.Length > 0)
			{
				buttonExport.Enabled = true;
			}
			else
			{
				buttonExport.Enabled = false;
			}
		}

		#endregion

		private void BackupIndexExportDialog_Load(object sender, EventArgs e)
		{
			// Set form icon
			this.Icon = Properties.Resources.ZalmeliaIcon16;

			// Hide progressbar
			progressBar.Visible = false;

			// Build combobox items
			ComboItem skypeItem = null;

			// Build a list of all backup indexes
			if (UserSettings.Settings.IsSkypeAPIAttached())
			{
				_exportHandle = UserSettings.Settings.Skype.CurrentUser.Handle;
				skypeItem = new ComboItem(-1, BackupIndexType.Backup, Properties.Resources.BackupIndexExportDialog_YourBackup, _exportHandle);
				comboBoxBackups.Items.Add(skypeItem);

				List<BackupPartner> activePartners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

				foreach (BackupPartner partner in activePartners)
				{
					comboBoxBackups.Items.Add(
						new ComboItem(partner.Id, BackupIndexType.PartnerBackup, 
						string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupIndexExportDialog_PartnerBackup, partner.DisplayName), 
						_exportHandle));
				}
			}

			if (skypeItem != null)
			{
				comboBoxBackups.SelectedItem = skypeItem;
			}
		}

		private void BackupIndexExportDialog_Shown(object sender, EventArgs e)
		{
			if (_zalmeliaControl != null)
			{
				_zalmeliaControl.PreventTasks();
				this.Cursor = Cursors.WaitCursor;
				while (_zalmeliaControl.LocalState != ZalmeliaLocalState.Idle)
				{
					Application.DoEvents();
				}

				this.Cursor = Cursors.Default;
			}
		}

		private void BackupIndexExportDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_formCloseInProgress)
			{
				// ignore any more close requests until we have finished cleaning up
				e.Cancel = true;
				return;
			}

			// this flag will prevent any more close calls until we have finished cleaning up
			_formCloseInProgress = true;

			try
			{
				if (worker.IsBusy)
				{
					worker.CancelAsync();
					int elapsedMS = 0;
					while (worker.IsBusy)
					{
						Application.DoEvents();

						Thread.Sleep(Properties.Settings.Default.DefaultThreadExitWaitMS);

						elapsedMS += Properties.Settings.Default.DefaultThreadExitWaitMS;
						if (elapsedMS >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
						{
							DiagHelper.LogMessage(DiagSeverity.Warning, "BackupIndexExportDialog_FormClosing: Timeout waiting for Background Worker to exit");
							break;
						}
					}
				}
			}
			finally
			{
				// re-allow tasks
				if (_zalmeliaControl != null)
				{
					_zalmeliaControl.AllowTasks();
				}

				// reset close flag (back to initial state)
				_formCloseInProgress = false;
			}
		}

		private void comboBoxBackups_SelectedIndexChanged(object sender, EventArgs e)
		{
			checkedListBoxLocations.Items.Clear();

			ComboItem item = comboBoxBackups.SelectedItem as ComboItem;
			if (item != null)
			{
				List<BackupIndexLocation> knownLocations =
					UserSettings.Settings.BackupIndexManager.GetKnownLocations(item.IndexType);
				foreach (BackupIndexLocation location in knownLocations)
				{
					if (location.BackupPartnerId == item.PartnerId)
					{
						checkedListBoxLocations.Items.Add(new CheckedListBoxItem(location), true);
					}
				}
			}
			UpdateExportState();
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			folderBrowserDialog.SelectedPath = textBoxExportPath.Text;
			try
			{
				if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
				{
					textBoxExportPath.Text = folderBrowserDialog.SelectedPath;
				}
			}
			catch { }

			UpdateExportState();
		}
		
		private void checkedListBoxLocations_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if(e.NewValue == CheckState.Unchecked && checkedListBoxLocations.CheckedItems.Count == 1)
			{
				buttonExport.Enabled = false;
			}
			else if(textBoxExportPath.Text.Length > 0)
			{
				buttonExport.Enabled = true;
			}
			else
			{
				buttonExport.Enabled = false;
			}
		}

		private void ExportTask_FileBkupDelegate(BackupTasks.ExportTask.FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize)
		{
			if (progress == BackupTasks.ExportTask.FileProgress.Failed)
			{
				DiagHelper.LogException(DiagSeverity.Warning, string.Format(CultureInfo.InvariantCulture, "ExportTask_FileBkupDelegate failed: {0}, {1}, {2}", fullSrcPathAndFilename, fullBkupPathAndFilename, filesize), exception);
				_lastException = exception;
			}
		}

		private void ExportTask_FolderBkupDelegate(BackupTasks.ExportTask.FolderProgress progress, string folder, Exception exception)
		{
			if (progress == BackupTasks.ExportTask.FolderProgress.Failed)
			{
				DiagHelper.LogException(DiagSeverity.Warning, string.Format(CultureInfo.InvariantCulture, "ExportTask_FolderBkupDelegate failed: {0}", folder), exception);
				_lastException = exception;
			}
		}

		private void ExportTask_ProgressDelegate(uint percentageComplete)
		{
			worker.ReportProgress((int) (_progressBase + percentageComplete));
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				if (Thread.CurrentThread.Name == null)
				{
					Thread.CurrentThread.Name = "BackupIndexExportDialog.worker_DoWork";
				}
				DiagHelper.LogThreadStart(Thread.CurrentThread);

				BackgroundWorker localWorker = sender as BackgroundWorker;
				List<BackupIndexLocation> allLocations = e.Argument as List<BackupIndexLocation>;

				int exportSubDirCounter = 0;
				string exportPathAndFilename = Path.Combine(_baseExportPath, ExportFile);
				string readmePathAndFilename = Path.Combine(_baseExportPath, ExportReadme);
				File.WriteAllText(readmePathAndFilename, Properties.Resources.ExportReadme);

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.CheckCharacters = true;
				settings.CloseOutput = true;
				settings.ConformanceLevel = ConformanceLevel.Document;
				settings.Encoding = Encoding.UTF8;
				settings.Indent = true;

				using (XmlWriter xmlWriter = XmlWriter.Create(exportPathAndFilename, settings))
				{
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteComment("Zalmelia Backup Export Information File");
					xmlWriter.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
					xmlWriter.WriteComment("Do not edit this file directly");
					xmlWriter.WriteStartElement("exports");

					foreach (BackupIndexLocation location in allLocations)
					{
						BackupIndexKey key = new BackupIndexKey(location.Serial, location.BackupPartnerId, location.Type, location.InstanceGuid);

						// find a subdirectory we can export to
						do
						{
							exportSubDirCounter++;
							exportPathAndFilename = Path.Combine(_baseExportPath, exportSubDirCounter.ToString());
						} while (Directory.Exists(exportPathAndFilename));

						Directory.CreateDirectory(exportPathAndFilename);

						bool includeMyFiles;
						bool excludeMyFiles;
						if (location.Type == BackupIndexType.Backup)
						{
							includeMyFiles = true;
							excludeMyFiles = false;
						}
						else
						{
							includeMyFiles = false;
							excludeMyFiles = true;
						}
					
					BackupTasks.ExportTask exportTask = new BackupTasks.ExportTask(
							false,
							true,
							true,
							UserSettings.Settings.AllFilesInIndexGroupPath,
							UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
							UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
							exportPathAndFilename,
							UserSettings.Settings.ZalmeliaSecrets,
							ExportTask_FileBkupDelegate,
							ExportTask_FolderBkupDelegate,
							ExportTask_ProgressDelegate,
							includeMyFiles,
							excludeMyFiles,
							UserSettings.Settings.ExportMaxRecords);

						// start export
						exportTask.Start();
										
						// wait for export to complete checking for cancel
						while (exportTask.TaskCompleted == false)
						{
							// intentional sleeper
							exportTask.Join(250);

							if (localWorker.CancellationPending)
							{
								exportTask.Stop(true);
							}
						}

						if (localWorker.CancellationPending)
						{
							e.Cancel = true;
							return;
						}
						else if (exportTask.LastException == null)
						{
							xmlWriter.WriteStartElement(XmlExport);
							xmlWriter.WriteAttributeString(XmlSubDir, exportSubDirCounter.ToString());
							xmlWriter.WriteAttributeString(XmlHandle, _exportHandle);
							xmlWriter.WriteAttributeString(XmlType, ((int)location.Type).ToString());
							xmlWriter.WriteAttributeString(XmlSerial, location.Serial);
							xmlWriter.WriteAttributeString(XmlGuid, location.InstanceGuid.ToString());

							if (location.HintLetter != '\0')
							{
								xmlWriter.WriteAttributeString(XmlHintLetter, location.HintLetter.ToString());
							}

							if (location.VolumeLabel != null)
							{
								xmlWriter.WriteAttributeString(XmlVolumeLabel, location.VolumeLabel);
							}

							xmlWriter.WriteEndElement();
						}
						else
						{
							_lastException = exportTask.LastException;
							return;
						}

						_progressBase += ProgressDrive;
						worker.ReportProgress(_progressBase);
					}

					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
				}
			}
			finally
			{
				DiagHelper.LogThreadEnd(Thread.CurrentThread);
			}
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				// progress includes an initial 1 so the progress bar does not start at 0
				if (e.ProgressPercentage > 1 && e.ProgressPercentage <= progressBar.Maximum)
				{
					progressBar.Value = e.ProgressPercentage;
				}
			}
			catch (Exception x)
			{
				DiagHelper.LogException(DiagSeverity.Warning, "Failed to update BackupIndexExportDialog progress", x);
			}
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (IsDisposed)
			{
				// Don't do anything - we've been disposed already!
				return;
			}

			if (_formCloseInProgress)
			{
				// The form is trying to close right now, so don't do anything (or we'll stuff up the close process)
				return;
			}

			// Worker thread finished export
			if (e.Error != null)
			{
				_lastException = e.Error;
			}
			if (e.Cancelled)
			{
				// End Cancelled
				DialogResult = DialogResult.Cancel;
				Close();
			}
			else if (_lastException == null)
			{
				// End OK
				ZalmeliaMessageBox.Show(this,
					Properties.Resources.BackupIndexExportDialog_ExportCompleteMBTitle,
					string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupIndexExportDialog_ExportCompleteMBMessage, _baseExportPath),
					ZalmeliaMessageBoxButtons.Ok,
					ZalmeliaMessageBoxIcon.Information);

				DialogResult = DialogResult.OK;
				Close();
			}
			else
			{

				// End Error
				using (ZalmeliaErrorDialog dlg = new ZalmeliaErrorDialog(ZalmeliaErrorNumber.BackupIndexExportDialogSearchFailed, _lastException))
				{
					dlg.ShowDialog(this);
				}
				DialogResult = DialogResult.Abort;
				Close();
			}
		}

		private void buttonExport_Click(object sender, EventArgs e)
		{
			// Check export directory is empty
			try
			{
				DirectoryInfo info = new DirectoryInfo(textBoxExportPath.Text);
				FileSystemInfo[] systemInfo = info.GetFileSystemInfos();

				if (systemInfo.Length > 0)
				{
					ZalmeliaMessageBox.Show(this,
						Properties.Resources.BackupIndexExportDialog_FolderNotEmptyMBTitle,
						Properties.Resources.BackupIndexExportDialog_FolderNotEmptyMBMessage,
						ZalmeliaMessageBoxButtons.Ok,
						ZalmeliaMessageBoxIcon.Error);
					return;
				}
			}
			catch (Exception x)
			{
				DiagHelper.LogException(DiagSeverity.Warning, "buttonExport_Click Failed", x);
				ZalmeliaMessageBox.Show(this,
					Properties.Resources.BackupIndexExportDialog_FolderExceptionMBTitle,
					Properties.Resources.BackupIndexExportDialog_FolderExceptionMBMessage,
					ZalmeliaMessageBoxButtons.Ok,
					ZalmeliaMessageBoxIcon.Error);
				return;
			}

			if (checkedListBoxLocations.CheckedItems.Count > 0)
			{
				List<BackupIndexLocation> checkedLocations = new List<BackupIndexLocation>(checkedListBoxLocations.CheckedItems.Count);
				foreach (CheckedListBoxItem item in checkedListBoxLocations.CheckedItems)
				{
					checkedLocations.Add(item.Location);
				}

				_baseExportPath = textBoxExportPath.Text;

				worker.RunWorkerAsync(checkedLocations);

				buttonExport.Enabled = false;
				buttonBrowse.Enabled = false;
				comboBoxBackups.Enabled = false;
				checkedListBoxLocations.Enabled = false;
				
				progressBar.Value = 1;
				progressBar.Maximum = checkedLocations.Count * ProgressDrive;
				progressBar.Visible = true;
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			buttonCancel.Enabled = false;
			Win32Helper.FormMenuCloseButtonState(this.Handle, true);

			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}

			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void linkLabelOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpLauncher.ShowTopic(HelpTopic.BackupIndexTasksExportBackupIndex);
		}

		#region Designer generated code
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ComboBox comboBoxBackups;
		private System.Windows.Forms.Label labelChooseBackup;
		private System.Windows.Forms.CheckedListBox checkedListBoxLocations;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button buttonExport;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelChooseLocations;
		private System.Windows.Forms.Label labelExportPath;
		private System.Windows.Forms.TextBox textBoxExportPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.ComponentModel.BackgroundWorker worker;
		private System.Windows.Forms.ToolTip toolTip;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.comboBoxBackups = new System.Windows.Forms.ComboBox();
			this.labelChooseBackup = new System.Windows.Forms.Label();
			this.checkedListBoxLocations = new System.Windows.Forms.CheckedListBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonExport = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelChooseLocations = new System.Windows.Forms.Label();
			this.labelExportPath = new System.Windows.Forms.Label();
			this.textBoxExportPath = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// comboBoxBackups
			// 
			this.comboBoxBackups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxBackups.FormattingEnabled = true;
			this.comboBoxBackups.Location = new System.Drawing.Point(15, 25);
			this.comboBoxBackups.Name = "comboBoxBackups";
			this.comboBoxBackups.Size = new System.Drawing.Size(349, 21);
			this.comboBoxBackups.TabIndex = 1;
			this.toolTip.SetToolTip(this.comboBoxBackups, "Click to choose a backup to export.");
			this.comboBoxBackups.SelectedIndexChanged += new System.EventHandler(this.comboBoxBackups_SelectedIndexChanged);
			// 
			// labelChooseBackup
			// 
			this.labelChooseBackup.AutoSize = true;
			this.labelChooseBackup.Location = new System.Drawing.Point(12, 9);
			this.labelChooseBackup.Name = "labelChooseBackup";
			this.labelChooseBackup.Size = new System.Drawing.Size(140, 13);
			this.labelChooseBackup.TabIndex = 0;
			this.labelChooseBackup.Text = "&Choose backup to export:";
			// 
			// checkedListBoxLocations
			// 
			this.checkedListBoxLocations.CheckOnClick = true;
			this.checkedListBoxLocations.FormattingEnabled = true;
			this.checkedListBoxLocations.HorizontalScrollbar = true;
			this.checkedListBoxLocations.Location = new System.Drawing.Point(15, 81);
			this.checkedListBoxLocations.Name = "checkedListBoxLocations";
			this.checkedListBoxLocations.Size = new System.Drawing.Size(349, 72);
			this.checkedListBoxLocations.Sorted = true;
			this.checkedListBoxLocations.TabIndex = 3;
			this.checkedListBoxLocations.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxLocations_ItemCheck);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(15, 232);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(349, 23);
			this.progressBar.TabIndex = 7;
			// 
			// buttonExport
			// 
			this.buttonExport.Location = new System.Drawing.Point(208, 291);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(75, 23);
			this.buttonExport.TabIndex = 9;
			this.buttonExport.Text = "&Export";
			this.buttonExport.UseVisualStyleBackColor = true;
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(289, 291);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 10;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelChooseLocations
			// 
			this.labelChooseLocations.AutoSize = true;
			this.labelChooseLocations.Location = new System.Drawing.Point(12, 65);
			this.labelChooseLocations.Name = "labelChooseLocations";
			this.labelChooseLocations.Size = new System.Drawing.Size(190, 13);
			this.labelChooseLocations.TabIndex = 2;
			this.labelChooseLocations.Text = "Choose backup &locations to export:";
			// 
			// labelExportPath
			// 
			this.labelExportPath.AutoSize = true;
			this.labelExportPath.Location = new System.Drawing.Point(12, 172);
			this.labelExportPath.Name = "labelExportPath";
			this.labelExportPath.Size = new System.Drawing.Size(246, 13);
			this.labelExportPath.TabIndex = 4;
			this.labelExportPath.Text = "&Select or create an empty folder for the export:";
			// 
			// textBoxExportPath
			// 
			this.textBoxExportPath.Location = new System.Drawing.Point(15, 188);
			this.textBoxExportPath.Name = "textBoxExportPath";
			this.textBoxExportPath.ReadOnly = true;
			this.textBoxExportPath.Size = new System.Drawing.Size(268, 22);
			this.textBoxExportPath.TabIndex = 5;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(289, 188);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 6;
			this.buttonBrowse.Text = "&Browse...";
			this.toolTip.SetToolTip(this.buttonBrowse, "Click to choose or create an empty folder to store the exported backup.");
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// linkLabelOnlineHelp
			// 
			this.linkLabelOnlineHelp.AutoSize = true;
			this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelOnlineHelp.Location = new System.Drawing.Point(12, 296);
			this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
			this.linkLabelOnlineHelp.Size = new System.Drawing.Size(69, 13);
			this.linkLabelOnlineHelp.TabIndex = 8;
			this.linkLabelOnlineHelp.TabStop = true;
			this.linkLabelOnlineHelp.Text = "Online Help";
			this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.Description = "Select or create an empty folder for the export:";
			// 
			// worker
			// 
			this.worker.WorkerReportsProgress = true;
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
			// 
			// BackupIndexExportDialog
			// 
			this.AcceptButton = this.buttonExport;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(376, 326);
			this.Controls.Add(this.linkLabelOnlineHelp);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.textBoxExportPath);
			this.Controls.Add(this.labelExportPath);
			this.Controls.Add(this.labelChooseLocations);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonExport);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.checkedListBoxLocations);
			this.Controls.Add(this.labelChooseBackup);
			this.Controls.Add(this.comboBoxBackups);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackupIndexExportDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Zalmelia Backup - Export Backup Locations";
			this.TitleStem = "Export Backup Locations";
			this.Load += new System.EventHandler(this.BackupIndexExportDialog_Load);
			this.Shown += new System.EventHandler(this.BackupIndexExportDialog_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackupIndexExportDialog_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
