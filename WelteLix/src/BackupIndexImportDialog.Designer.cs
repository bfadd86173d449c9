namespace WelteLix
{
    partial class BackupIndexImportDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelImportPath = new System.Windows.Forms.Label();
            this.labelImportLocations = new System.Windows.Forms.Label();
            this.textBoxImportPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.checkedListBoxLocations = new System.Windows.Forms.CheckedListBox();
            this.linkLabelOnlineHelp = new System.Windows.Forms.LinkLabel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            //
            // labelImportPath
            //
            this.labelImportPath.AutoSize = true;
            this.labelImportPath.Location = new System.Drawing.Point(12, 9);
            this.labelImportPath.Name = "labelImportPath";
            this.labelImportPath.Size = new System.Drawing.Size(160, 13);
            this.labelImportPath.TabIndex = 0;
            this.labelImportPath.Text = "&Select import information file:";
            //
            // labelImportLocations
            //
            this.labelImportLocations.AutoSize = true;
            this.labelImportLocations.Location = new System.Drawing.Point(12, 66);
            this.labelImportLocations.Name = "labelImportLocations";
            this.labelImportLocations.Size = new System.Drawing.Size(191, 13);
            this.labelImportLocations.TabIndex = 3;
            this.labelImportLocations.Text = "&Choose backup locations to import:";
            //
            // textBoxImportPath
            //
            this.textBoxImportPath.Location = new System.Drawing.Point(15, 25);
            this.textBoxImportPath.Name = "textBoxImportPath";
            this.textBoxImportPath.ReadOnly = true;
            this.textBoxImportPath.Size = new System.Drawing.Size(268, 22);
            this.textBoxImportPath.TabIndex = 1;
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(289, 25);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "&Browse...";
            this.toolTip.SetToolTip(this.buttonBrowse, "Click to choose the \".ZalmeliaExport\" file in the export folder.");
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(289, 232);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            // buttonImport
            //
            this.buttonImport.Location = new System.Drawing.Point(208, 232);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(75, 23);
            this.buttonImport.TabIndex = 7;
            this.buttonImport.Text = "&Import";
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            //
            // checkedListBoxLocations
            //
            this.checkedListBoxLocations.CheckOnClick = true;
            this.checkedListBoxLocations.FormattingEnabled = true;
            this.checkedListBoxLocations.HorizontalScrollbar = true;
            this.checkedListBoxLocations.Location = new System.Drawing.Point(15, 82);
            this.checkedListBoxLocations.Name = "checkedListBoxLocations";
            this.checkedListBoxLocations.Size = new System.Drawing.Size(349, 72);
            this.checkedListBoxLocations.TabIndex = 4;
            this.checkedListBoxLocations.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxLocations_ItemCheck);
            //
            // linkLabelOnlineHelp
            //
            this.linkLabelOnlineHelp.AutoSize = true;
            this.linkLabelOnlineHelp.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOnlineHelp.Location = new System.Drawing.Point(12, 237);
            this.linkLabelOnlineHelp.Name = "linkLabelOnlineHelp";
            this.linkLabelOnlineHelp.Size = new System.Drawing.Size(69, 13);
            this.linkLabelOnlineHelp.TabIndex = 6;
            this.linkLabelOnlineHelp.TabStop = true;
            this.linkLabelOnlineHelp.Text = "Online Help";
            this.linkLabelOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOnlineHelp_LinkClicked);
            //
            // progressBar
            //
            this.progressBar.Location = new System.Drawing.Point(12, 176);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(352, 23);
            this.progressBar.TabIndex = 5;
            //
            // openFileDialog
            //
            this.openFileDialog.DefaultExt = "ZalmeliaExport";
            this.openFileDialog.FileName = "openFileDialog1";
            this.openFileDialog.Filter = "Zalmelia Export Information (*.ZalmeliaExport)|*.ZalmeliaExport|All Files(*.*)|*.*";
            this.openFileDialog.Title = "Select import information file";
            //
            // worker
            //
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
            //
            // BackupIndexImportDialog
            //
            this.AcceptButton = this.buttonImport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(376, 267);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.linkLabelOnlineHelp);
            this.Controls.Add(this.checkedListBoxLocations);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxImportPath);
            this.Controls.Add(this.labelImportLocations);
            this.Controls.Add(this.labelImportPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupIndexImportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Zalmelia Backup - Import Backup Locations";
            this.TitleStem = "Import Backup Locations";
            this.Load += new System.EventHandler(this.BackupIndexImportDialog_Load);
            this.Shown += new System.EventHandler(this.BackupIndexImportDialog_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackupIndexImportDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelImportPath;
        private System.Windows.Forms.Label labelImportLocations;
        private System.Windows.Forms.TextBox textBoxImportPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.CheckedListBox checkedListBoxLocations;
        private System.Windows.Forms.LinkLabel linkLabelOnlineHelp;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.ComponentModel.BackgroundWorker worker;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
