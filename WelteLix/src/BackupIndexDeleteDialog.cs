using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using ElvaTor;
using CyveNix;

namespace WelteLix
{
	/// <summary>
	/// Deletes a stored backup location's index on a background thread and closes itself with OK
	/// when that succeeds, or with Abort when it fails.
	/// </summary>
	public class BackupIndexDeleteDialog :
		ZalmeliaBaseForm
	{
		#region Constructors

		public BackupIndexDeleteDialog(BackupIndexLocation location)
		{
			InitializeComponent();

			labelDescription.Font = UserSettings.Settings.FontNormalBold;

			_location = location;
		}

		#endregion

		#region Methods

		private void BackupIndexDeleteDialog_Load(object sender, EventArgs e)
		{
			this.Icon = Properties.Resources.ZalmeliaIcon16;

			Win32Helper.FormMenuCloseButtonState(Handle, true);

			// make sure the margin label has no text (so it
			// doesn't display in the designer)
			labelMargin.Text = string.Empty;

			// start the work   
			worker.RunWorkerAsync();
		}
		#endregion

		#region Worker Thread

		/// <summary>
		/// The handler for DoWork.  This will be called on the worker thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "BackupIndexDeleteDialog_worker_DoWork";
			DiagHelper.LogThreadStart(Thread.CurrentThread);

			// With no location there is nothing to delete. The half-second wait still lets the
			// dialog appear before it closes.
			if (_location != null)
				{ UserSettings.Settings.BackupIndexManager.DeleteIndex(_location); }
			else
				{ Thread.Sleep(500); }

			DiagHelper.LogThreadEnd(Thread.CurrentThread);
		}

		/// <summary>
		/// The handler for RunWorkerCompleted.  This will be called on the UI thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// hack
			if (IsDisposed)
				{ return; }

			DialogResult = (e.Error == null) ? DialogResult.OK : DialogResult.Abort;
			Close();
		}
		#endregion

		#region System.Windows.Forms.Form overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion
	
		#region Automatically generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupIndexDeleteDialog));
			this.labelDescription = new System.Windows.Forms.Label();
			this.labelMargin = new System.Windows.Forms.Label();
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// labelDescription
			// 
			resources.ApplyResources(this.labelDescription, "labelDescription");
			this.labelDescription.Name = "labelDescription";
			// 
			// labelMargin
			// 
			resources.ApplyResources(this.labelMargin, "labelMargin");
			this.labelMargin.BackColor = System.Drawing.Color.Transparent;
			this.labelMargin.Name = "labelMargin";
			// 
			// worker
			// 
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			// 
			// BackupIndexDeleteDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.labelMargin;
			this.Controls.Add(this.labelMargin);
			this.Controls.Add(this.labelDescription);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackupIndexDeleteDialog";
			this.ShowInTaskbar = false;
			this.TitleStem = "Deleting Backup Location";
			this.Load += new System.EventHandler(this.BackupIndexDeleteDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region  Private Data Mambers

		private BackupIndexLocation _location;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.Label labelMargin;
		private System.ComponentModel.BackgroundWorker worker;

		#endregion
	}
}
