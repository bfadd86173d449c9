namespace WelteLix
{
    partial class DefaultDrivePicker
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultDrivePicker));
            this.linkLabelRefresh = new System.Windows.Forms.LinkLabel();
            this.comboBoxDrive = new System.Windows.Forms.ComboBox();
            this.toolTipDrivePicker = new System.Windows.Forms.ToolTip(this.components);
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // linkLabelRefresh
            // 
            resources.ApplyResources(this.linkLabelRefresh, "linkLabelRefresh");
            this.linkLabelRefresh.Name = "linkLabelRefresh";
            this.linkLabelRefresh.TabStop = true;
            this.toolTipDrivePicker.SetToolTip(this.linkLabelRefresh, resources.GetString("linkLabelRefresh.ToolTip"));
            this.linkLabelRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRefresh_LinkClicked);
            // 
            // comboBoxDrive
            // 
            resources.ApplyResources(this.comboBoxDrive, "comboBoxDrive");
            this.comboBoxDrive.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDrive.FormattingEnabled = true;
            this.comboBoxDrive.Name = "comboBoxDrive";
            this.toolTipDrivePicker.SetToolTip(this.comboBoxDrive, resources.GetString("comboBoxDrive.ToolTip"));
            this.comboBoxDrive.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxDrive_DrawItem);
            this.comboBoxDrive.SelectedIndexChanged += new System.EventHandler(this.comboBoxDrive_SelectedIndexChanged);
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // DefaultDrivePicker
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.comboBoxDrive);
            this.Controls.Add(this.linkLabelRefresh);
            this.MaximumSize = new System.Drawing.Size(2000, 24);
            this.MinimumSize = new System.Drawing.Size(200, 24);
            this.Name = "DefaultDrivePicker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.LinkLabel linkLabelRefresh;
        private System.Windows.Forms.ComboBox comboBoxDrive;
        private System.Windows.Forms.ToolTip toolTipDrivePicker;
        private System.Windows.Forms.ImageList smallImageList;
    }
}
