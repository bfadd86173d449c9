namespace WelteLix
{
    partial class BackupIndexMoveDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupIndexMoveDialog));
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelMarginPlaceholder = new System.Windows.Forms.Label();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            //
            // labelDescription
            //
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            //
            // labelMarginPlaceholder
            //
            resources.ApplyResources(this.labelMarginPlaceholder, "labelMarginPlaceholder");
            this.labelMarginPlaceholder.BackColor = System.Drawing.Color.Transparent;
            this.labelMarginPlaceholder.Name = "labelMarginPlaceholder";
            //
            // worker
            //
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            this.worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            //
            // BackupIndexMoveDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.labelMarginPlaceholder;
            this.Controls.Add(this.labelMarginPlaceholder);
            this.Controls.Add(this.labelDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupIndexMoveDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Moving Backup Location";
            this.Load += new System.EventHandler(this.BackupIndexMoveDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelMarginPlaceholder;
        private System.ComponentModel.BackgroundWorker worker;
    }
}
