/*
 * Lists the EXE and DLL files found next to the running assembly, plus the file at
 * UserSettings.Settings.XDeltaPath, each with its file version and small icon, in a details-view
 * list. The Load handler adds the two columns, turns every file into a row through
 * ComponentToListViewItem and adds all rows in one call inside BeginUpdate and EndUpdate. Then it
 * sizes the columns to their content. Icons are cached in smallImageList under a key that is the
 * file's extension, or its full path for executables, so shared icons are loaded once. A file that
 * cannot be read is logged and left out, and a failure of the whole load is logged without
 * stopping the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using CyveNix;
using ElvaTor;
using WelteLix.Properties;


namespace WelteLix
{
    /// <summary>
    /// Inherits all features of ZalmeliaBaseForm.
    /// </summary>
    public class ZalmeliaFileVersionsDialog : ZalmeliaBaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ImageList smallImageList;

        /// <summary>
        /// Initialises a new instance of the ZalmeliaFileVersionsDialog Class.
        /// </summary>
        public ZalmeliaFileVersionsDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Creates a ListViewItem for a given file, adds that file's icon to the small
        /// image list.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private ListViewItem ComponentToListViewItem(string path)
        {
            // Null is returned on any failure so that the caller can skip the file.
            ListViewItem lvItem = null;

            try
            {
                lvItem = new ListViewItem(Path.GetFileName(path));

                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(path);
                {
                    // The minor part is padded to two digits, so parts 1, 2, 345 and 0 are shown
                    // as 1.02.345.0.
                    lvItem.SubItems.Add(
                        String.Format(
                        CultureInfo.CurrentCulture,
                        "{0}.{1:00}.{2}.{3}",
                        fileVersion.FileMajorPart,
                        fileVersion.FileMinorPart,
                        fileVersion.FileBuildPart,
                        fileVersion.FilePrivatePart
                    ));
                }

                string iconKey = Path.GetExtension(path);
                // Any extension containing exe, in any case, switches the key to the full path;
                // for example Tool.EXE gets its own key while every .dll file shares the key .dll.
                if (iconKey.IndexOf("exe", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    iconKey = path; // its an EXE, so we need to associate each unique EXE with
                                    // its own icon, as they all have a different icon.
                }

                if (!this.smallImageList.Images.ContainsKey(iconKey))
                {
                    // The same key is passed to Win32Helper.GetSmallIcon, so non-EXE files are
                    // looked up by extension string alone; a null result leaves the key absent
                    // from the list.
                    Icon icon = Win32Helper.GetSmallIcon(iconKey);
                    if (icon != null)
                    {
                        this.smallImageList.Images.Add(iconKey, icon);
                    }
                }

                // Checked again because the icon may not have been added; such rows are shown
                // without an image.
                if (this.smallImageList.Images.ContainsKey(iconKey))
                {
                    lvItem.ImageKey = iconKey;
                }
            }
            catch (Exception exception)
            {
                // A file that cannot be read is logged at Notification severity and omitted
                // instead of stopping the whole list.
                DiagHelper.LogException(DiagSeverity.Notification, "AddComponentToListView failed for " + path, exception);
                lvItem = null;
            }

            return lvItem;
        }


        /// <summary>
        /// Sets the icon of the dialog - it must be done this way so that the icon
        /// is in the same resource file as the rest of the dialog's controls, otherwise
        /// localisation will not work.
        /// Adds all of the DLLs and EXEs in the current directory to the files list view
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void ZalmeliaFileVersionsDialog_Load(object sender, EventArgs e)
        {
            Icon = @Resources.ZalmeliaIcon16;

            try
            {
                // Redrawing is suspended while columns and rows are added and is resumed only
                // after the column widths have been set.
                this.listView.BeginUpdate();

                List<ListViewItem> lvItems = new List<ListViewItem>();

                // Each column uses the same localised resource string as both its key and its
                // header text.
                this.listView.Columns.Add(Resources.FileVersionsDialog_ColumnNameComponent, Resources.FileVersionsDialog_ColumnNameComponent);
                this.listView.Columns.Add(Resources.FileVersionsDialog_ColumnNameVersion, Resources.FileVersionsDialog_ColumnNameVersion);

                ListViewItem lvItem;

                // get the assembly path, not the current directory, so that if the
                // program is executed from a different path, the correct version is reported.
                string asmPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo dirInfo = new DirectoryInfo(asmPath);

                // Only the top-level directory is searched, so files in subfolders are not listed.
                FileInfo[] exeFiles = dirInfo.GetFiles("*.exe", SearchOption.TopDirectoryOnly);
                FileInfo[] dllFiles = dirInfo.GetFiles("*.dll", SearchOption.TopDirectoryOnly);

                //
                // Add .NET components
                //
                foreach (FileInfo componentFile in exeFiles)
                {
                    // EXE rows are collected before DLL rows, but the list view's ascending sort
                    // orders the displayed rows by file name.
                    lvItem = this.ComponentToListViewItem(componentFile.FullName);
                    if (lvItem != null)
                    {
                        lvItems.Add(lvItem);
                    }
                }

                foreach (FileInfo componentFile in dllFiles)
                {
                    lvItem = this.ComponentToListViewItem(componentFile.FullName);
                    if (lvItem != null)
                    {
                        lvItems.Add(lvItem);
                    }
                }

                //
                // Add Native components
                //             
                lvItem = this.ComponentToListViewItem(UserSettings.Settings.XDeltaPath);
                // The XDeltaPath file goes through the same helper, so any exception it raises
                // there is logged and the row is simply left out.
                if (lvItem != null)
                {
                    lvItems.Add(lvItem);
                }

                // All rows are added in a single AddRange call, which is skipped when nothing was
                // collected.
                if (lvItems.Count > 0)
                {
                    this.listView.Items.AddRange(lvItems.ToArray());
                }

                foreach (ColumnHeader header in this.listView.Columns)
                {
                    // Widths are fitted to the longest cell text once all rows are present.
                    header.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }

                this.listView.EndUpdate();
            }
            catch (Exception exception)
            {
                // A failure anywhere in loading is logged, and the dialog still opens.
                DiagHelper.LogException(DiagSeverity.Notification, "ZalmeliaFileVersionsDialog_Load failed", exception);
            }
        }


        /// <summary>
        /// Closes the dialog.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // The button also carries DialogResult.Cancel and is the form's CancelButton, so
            // Escape closes the dialog as well.
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes smallImageList, which InitializeComponent creates
            // inside that container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaFileVersionsDialog));
            this.buttonClose = new System.Windows.Forms.Button();
            this.listView = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // listView
            // 
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.HideSelection = false;
            resources.ApplyResources(this.listView, "listView");
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.SmallImageList = this.smallImageList;
            this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ZalmeliaFileVersionsDialog
            // 
            this.AcceptButton = this.buttonClose;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BottomMarginControl = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.listView);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZalmeliaFileVersionsDialog";
            this.ShowInTaskbar = false;
            this.TitleStem = "Component Versions";
            this.Load += new System.EventHandler(this.ZalmeliaFileVersionsDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
