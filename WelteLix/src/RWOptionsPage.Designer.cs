namespace WelteLix
{
    partial class RWOptionsPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWOptionsPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelOptionsText = new System.Windows.Forms.Label();
            this.checkBoxCustomDate = new System.Windows.Forms.CheckBox();
            this.dateTimeCustomDate = new System.Windows.Forms.DateTimePicker();
            this.checkBoxOverwrite = new System.Windows.Forms.CheckBox();
            this.linkShowMore = new System.Windows.Forms.LinkLabel();
            this.linkDriveMap = new System.Windows.Forms.LinkLabel();
            this.textCustomLocation = new System.Windows.Forms.TextBox();
            this.buttonBrowseCustomLocation = new System.Windows.Forms.Button();
            this.dateTimeCustomTime = new System.Windows.Forms.DateTimePicker();
            this.toolTipRWOptionsPage = new System.Windows.Forms.ToolTip(this.components);
            this.radioButtonOriginal = new System.Windows.Forms.RadioButton();
            this.radioButtonDifferent = new System.Windows.Forms.RadioButton();
            this.labelMoreOptions = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelOptionsText
            // 
            resources.ApplyResources(this.labelOptionsText, "labelOptionsText");
            this.labelOptionsText.Name = "labelOptionsText";
            // 
            // checkBoxCustomDate
            // 
            resources.ApplyResources(this.checkBoxCustomDate, "checkBoxCustomDate");
            this.checkBoxCustomDate.Name = "checkBoxCustomDate";
            this.toolTipRWOptionsPage.SetToolTip(this.checkBoxCustomDate, resources.GetString("checkBoxCustomDate.ToolTip"));
            this.checkBoxCustomDate.UseVisualStyleBackColor = true;
            this.checkBoxCustomDate.CheckedChanged += new System.EventHandler(this.checkBoxCustomDate_CheckedChanged);
            // 
            // dateTimeCustomDate
            // 
            this.dateTimeCustomDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.dateTimeCustomDate, "dateTimeCustomDate");
            this.dateTimeCustomDate.Name = "dateTimeCustomDate";
            this.toolTipRWOptionsPage.SetToolTip(this.dateTimeCustomDate, resources.GetString("dateTimeCustomDate.ToolTip"));
            this.dateTimeCustomDate.ValueChanged += new System.EventHandler(this.dateTimeCustomDate_ValueChanged);
            // 
            // checkBoxOverwrite
            // 
            resources.ApplyResources(this.checkBoxOverwrite, "checkBoxOverwrite");
            this.checkBoxOverwrite.Name = "checkBoxOverwrite";
            this.toolTipRWOptionsPage.SetToolTip(this.checkBoxOverwrite, resources.GetString("checkBoxOverwrite.ToolTip"));
            this.checkBoxOverwrite.UseVisualStyleBackColor = true;
            this.checkBoxOverwrite.CheckedChanged += new System.EventHandler(this.checkBoxOverwrite_CheckedChanged);
            // 
            // linkShowMore
            // 
            resources.ApplyResources(this.linkShowMore, "linkShowMore");
            this.linkShowMore.Name = "linkShowMore";
            this.linkShowMore.TabStop = true;
            this.toolTipRWOptionsPage.SetToolTip(this.linkShowMore, resources.GetString("linkShowMore.ToolTip"));
            this.linkShowMore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkShowMore_LinkClicked);
            // 
            // linkDriveMap
            // 
            resources.ApplyResources(this.linkDriveMap, "linkDriveMap");
            this.linkDriveMap.Name = "linkDriveMap";
            this.linkDriveMap.TabStop = true;
            this.toolTipRWOptionsPage.SetToolTip(this.linkDriveMap, resources.GetString("linkDriveMap.ToolTip"));
            this.linkDriveMap.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDriveMap_LinkClicked);
            // 
            // textCustomLocation
            // 
            this.textCustomLocation.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textCustomLocation, "textCustomLocation");
            this.textCustomLocation.Name = "textCustomLocation";
            this.textCustomLocation.ReadOnly = true;
            // 
            // buttonBrowseCustomLocation
            // 
            resources.ApplyResources(this.buttonBrowseCustomLocation, "buttonBrowseCustomLocation");
            this.buttonBrowseCustomLocation.Name = "buttonBrowseCustomLocation";
            this.toolTipRWOptionsPage.SetToolTip(this.buttonBrowseCustomLocation, resources.GetString("buttonBrowseCustomLocation.ToolTip"));
            this.buttonBrowseCustomLocation.UseVisualStyleBackColor = true;
            this.buttonBrowseCustomLocation.Click += new System.EventHandler(this.buttonBrowseCustomLocation_Click);
            // 
            // dateTimeCustomTime
            // 
            this.dateTimeCustomTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.dateTimeCustomTime, "dateTimeCustomTime");
            this.dateTimeCustomTime.Name = "dateTimeCustomTime";
            this.dateTimeCustomTime.ShowUpDown = true;
            this.toolTipRWOptionsPage.SetToolTip(this.dateTimeCustomTime, resources.GetString("dateTimeCustomTime.ToolTip"));
            this.dateTimeCustomTime.ValueChanged += new System.EventHandler(this.dateTimeCustomTime_ValueChanged);
            // 
            // radioButtonOriginal
            // 
            resources.ApplyResources(this.radioButtonOriginal, "radioButtonOriginal");
            this.radioButtonOriginal.Name = "radioButtonOriginal";
            this.radioButtonOriginal.TabStop = true;
            this.toolTipRWOptionsPage.SetToolTip(this.radioButtonOriginal, resources.GetString("radioButtonOriginal.ToolTip"));
            this.radioButtonOriginal.UseVisualStyleBackColor = true;
            this.radioButtonOriginal.CheckedChanged += new System.EventHandler(this.radioButtonOriginal_CheckedChanged);
            // 
            // radioButtonDifferent
            // 
            resources.ApplyResources(this.radioButtonDifferent, "radioButtonDifferent");
            this.radioButtonDifferent.Name = "radioButtonDifferent";
            this.radioButtonDifferent.TabStop = true;
            this.toolTipRWOptionsPage.SetToolTip(this.radioButtonDifferent, resources.GetString("radioButtonDifferent.ToolTip"));
            this.radioButtonDifferent.UseVisualStyleBackColor = true;
            this.radioButtonDifferent.CheckedChanged += new System.EventHandler(this.radioButtonDifferent_CheckedChanged);
            // 
            // labelMoreOptions
            // 
            resources.ApplyResources(this.labelMoreOptions, "labelMoreOptions");
            this.labelMoreOptions.Name = "labelMoreOptions";
            // 
            // RWOptionsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelMoreOptions);
            this.Controls.Add(this.radioButtonDifferent);
            this.Controls.Add(this.radioButtonOriginal);
            this.Controls.Add(this.dateTimeCustomTime);
            this.Controls.Add(this.buttonBrowseCustomLocation);
            this.Controls.Add(this.textCustomLocation);
            this.Controls.Add(this.linkDriveMap);
            this.Controls.Add(this.linkShowMore);
            this.Controls.Add(this.checkBoxOverwrite);
            this.Controls.Add(this.dateTimeCustomDate);
            this.Controls.Add(this.checkBoxCustomDate);
            this.Controls.Add(this.labelOptionsText);
            this.Controls.Add(this.labelTitle);
            this.HelpTopic = CyveNix.HelpTopic.RestoreOptions;
            this.Name = "RWOptionsPage";
            this.ProgressLabelText = "Restore Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelOptionsText;
        private System.Windows.Forms.CheckBox checkBoxCustomDate;
        private System.Windows.Forms.DateTimePicker dateTimeCustomDate;
        private System.Windows.Forms.CheckBox checkBoxOverwrite;
        private System.Windows.Forms.LinkLabel linkShowMore;
        private System.Windows.Forms.LinkLabel linkDriveMap;
        private System.Windows.Forms.TextBox textCustomLocation;
        private System.Windows.Forms.Button buttonBrowseCustomLocation;
        private System.Windows.Forms.DateTimePicker dateTimeCustomTime;
        private System.Windows.Forms.ToolTip toolTipRWOptionsPage;
        private System.Windows.Forms.RadioButton radioButtonOriginal;
        private System.Windows.Forms.RadioButton radioButtonDifferent;
        private System.Windows.Forms.Label labelMoreOptions;
    }
}
