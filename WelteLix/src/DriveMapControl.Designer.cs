namespace WelteLix
{
    partial class DriveMapControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DriveMapControl));
            this.comboRestoreDrive = new System.Windows.Forms.ComboBox();
            this.pictureBoxBackupDrive = new System.Windows.Forms.PictureBox();
            this.pictureBoxMapIcon = new System.Windows.Forms.PictureBox();
            this.labelRestoreDrive = new System.Windows.Forms.Label();
            this.labelBackupDrive = new System.Windows.Forms.Label();
            this.labelBackupDriveName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBackupDrive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMapIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // comboRestoreDrive
            // 
            this.comboRestoreDrive.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboRestoreDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboRestoreDrive.FormattingEnabled = true;
            resources.ApplyResources(this.comboRestoreDrive, "comboRestoreDrive");
            this.comboRestoreDrive.Name = "comboRestoreDrive";
            this.comboRestoreDrive.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboRestoreDrive_DrawItem);
            this.comboRestoreDrive.SelectedIndexChanged += new System.EventHandler(this.comboRestoreDrive_SelectedIndexChanged);
            // 
            // pictureBoxBackupDrive
            // 
            resources.ApplyResources(this.pictureBoxBackupDrive, "pictureBoxBackupDrive");
            this.pictureBoxBackupDrive.Name = "pictureBoxBackupDrive";
            this.pictureBoxBackupDrive.TabStop = false;
            // 
            // pictureBoxMapIcon
            // 
            resources.ApplyResources(this.pictureBoxMapIcon, "pictureBoxMapIcon");
            this.pictureBoxMapIcon.Name = "pictureBoxMapIcon";
            this.pictureBoxMapIcon.TabStop = false;
            // 
            // labelRestoreDrive
            // 
            resources.ApplyResources(this.labelRestoreDrive, "labelRestoreDrive");
            this.labelRestoreDrive.Name = "labelRestoreDrive";
            // 
            // labelBackupDrive
            // 
            resources.ApplyResources(this.labelBackupDrive, "labelBackupDrive");
            this.labelBackupDrive.Name = "labelBackupDrive";
            // 
            // labelBackupDriveName
            // 
            resources.ApplyResources(this.labelBackupDriveName, "labelBackupDriveName");
            this.labelBackupDriveName.Name = "labelBackupDriveName";
            // 
            // DriveMapControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.labelBackupDriveName);
            this.Controls.Add(this.labelBackupDrive);
            this.Controls.Add(this.labelRestoreDrive);
            this.Controls.Add(this.pictureBoxMapIcon);
            this.Controls.Add(this.pictureBoxBackupDrive);
            this.Controls.Add(this.comboRestoreDrive);
            this.Name = "DriveMapControl";
            this.Load += new System.EventHandler(this.DriveMapControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBackupDrive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMapIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboRestoreDrive;
        private System.Windows.Forms.PictureBox pictureBoxBackupDrive;
        private System.Windows.Forms.PictureBox pictureBoxMapIcon;
        private System.Windows.Forms.Label labelRestoreDrive;
        private System.Windows.Forms.Label labelBackupDrive;
        private System.Windows.Forms.Label labelBackupDriveName;
    }
}
