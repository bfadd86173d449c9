/*
 * Implements a Windows Forms dialog that shows a tree of Desktop, Documents, the computer and its
 * drives, filled lazily through delegates the caller supplies, and lets the user pick a file, a
 * folder or a file version. Callers set the mode with SetBrowseMode or SetBOVisualizationMode, and
 * may set ShowDeleted, InitialPath and InitialSerial. They must then call Initialize before
 * showing the dialog, because Load throws otherwise. Every node carries a TreeViewTag: expanding a
 * node swaps its placeholder child for folders and files fetched through the delegates, and
 * selecting a node updates OK, the title and the version list. On OK, plain mode writes the choice
 * into the LCF managers, while file and folder modes expose it through the Selected properties; an
 * unexpected failure shows an error dialog and aborts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using CyveNix;
using ElvaTor;
using LocalCtrl;

namespace WelteLix
{
    /// <summary>
    /// A dialog that allows the user to select items.  Can be used to select
    /// available filesystem items to be backed up, or to select backed up
    /// files to be restored, or filesystem folders as the destination for
    /// a restore operation.
    /// </summary>	
    public class ZalmeliaItemSelectDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Image-list key for ordinary folder nodes; LoadStandardIcons stores the system folder
        /// icon under it and AddItemsToNode assigns it to every directory that is not deleted.
        /// </summary>
        internal const String FolderKey = "Folder";
        /// <summary>
        /// Key for the faded folder icon used on deleted directories; AddItemsToNode pairs it with
        /// the deleted-item highlight colour.
        /// </summary>
        internal const String DeletedFolderKey = "DeletedFolder";
        /// <summary>
        /// Stands in for the extension in SetFileIcon when a file name has none, so all
        /// extensionless files share one cached icon key.
        /// </summary>
        internal const String NoExtensionKey = "NoExtension";
        /// <summary>
        /// Suffix SetFileIcon appends to an extension key for deleted files, e.g. ".txt" becomes
        /// ".txtDeleted", so faded and normal icons are cached under separate keys.
        /// </summary>
        internal const String DeletedExtensionKey = "Deleted";
        /// <summary>
        /// Text of the placeholder child put under a drive or folder that has contents, so the tree
        /// shows an expand glyph before anything is loaded; AddItemsToNode clears it when it loads
        /// the real children.
        /// </summary>
        internal const String DummyNode = "Loading...";
        /// <summary>
        /// Keys for the three special-folder icons, which LoadStandardIcons adds before
        /// AddCommonFoldersToTree assigns them to nodes.
        /// </summary>
        internal const String DesktopIconKey = "DesktopIcon";
        internal const String DocumentsIconKey = "DocumentsIcon";
        internal const String ComputerIconKey = "ComputerIcon";
        
        /// <summary>
        /// Managers that receive the user's choice in plain browse mode, with deleted items going
        /// to the second one. Initialize lets both be null in file, folder or BO-visualization
        /// mode.
        /// </summary>
        LCFManager _lcfManager;
        LCFManager _deletedLcfManager;
        /// <summary>
        /// Filesystem callbacks copied from the delegate set in Initialize; every tree-building
        /// method calls them, so no tree work may run before Initialize succeeds.
        /// </summary>
        ZalmeliaGetDrives _GetDrives;
        ZalmeliaGetDirectories _GetDirectories;
        ZalmeliaGetFiles _GetFiles;
        ZalmeliaGetFileVersions _GetFileVersions;
        ZalmeliaDirectoryContainsFiles _DirectoryContainsFiles;
        ZalmeliaDirectoryContainsDirectories _DirectoryContainsDirectories;
        /// <summary>
        /// Set as the first step of Initialize and cleared again by any failed check; Load, both
        /// mode setters and the show-deleted handler test it.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Parent of the drive nodes; AddCommonFoldersToTree creates a new one on each rebuild, and
        /// AddDrivesToTree relies on that having happened first.
        /// </summary>
        TreeNode _computerNode;
        String _initialPath;
        String _initialSerial;
        /// <summary>
        /// True once SetBOVisualizationMode has run: the dialog becomes a viewer, the title keeps
        /// the BO name and OK is hidden.
        /// </summary>
        bool _boVizMode;
        BrowseMode _browseMode;
        /// <summary>
        /// Results recorded by buttonOK_Click in file or folder mode only; in the other modes they
        /// keep their defaults.
        /// </summary>
        String _selectedPath;
        uint _selectedVersion;
        bool _selectedItemIsDeleted;
        String _selectedSerial;
        bool _showDeleted;
        /// <summary>
        /// Text shown after the title root: the BO name in visualization mode, otherwise the
        /// selected item's short name.
        /// </summary>
        String _currentStem;

        private IContainer components;
        private Label labelDescription;
        private TreeView treeView;
        private Button buttonOK;
        private Button buttonCancel;
        private ComboBox comboVersion;
        private Label labelVersion;
        private CheckBox checkShowDeleted;
        private LinkLabel linkHelp;
        private ImageList smallImageList;
        private ToolTip toolTip;

        /// <summary>
        /// Constructor
        /// </summary>
        public ZalmeliaItemSelectDialog()
        {
            // Empty rather than null, so Initialize can read InitialPath.Length without a null
            // test when the caller never sets it.
            _initialPath = String.Empty;
            _initialSerial = String.Empty;
            // None is plain mode, where OK writes into the LCF managers; SetBrowseMode switches to
            // File or Folder.
            _browseMode = BrowseMode.None;

            InitializeComponent();
        }

        /// <summary>
        /// Updates our title based on the current title stem.  This implementation
        /// takes into account our current state (browse-for-backed-up items or
        /// browse-for-files-to-backup) and also takes into account the fact that
        /// we can be used in BO Visualization mode to show the contents of a BO.
        /// </summary>
        protected override void UpdateTitle()
        {
            // Rebuilds the whole caption each time; for example, a title root of "Backup" and a
            // stem of "report.txt" give "Backup - report.txt".
            Text = String.Format(CultureInfo.CurrentCulture, "{0} - {1}",
                UserSettings.Settings.TitleRoot,
                _currentStem);
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not we should show deleted files.
        /// Set this property to true before calling Initialize (but after calling
        /// SetBrowseMode) if you want deleted files to show up initially.  The 
        /// user can always change this setting by clicking the "show deleted items"
        /// checkbox on the dialog box.
        /// </summary>
        [Browsable(false)]
        public bool ShowDeleted
        {
            get { return _showDeleted; }
            set { _showDeleted = value; }
        }

        /// <summary>
        /// Changes the mode of the dialog so that it  browses the filesystem in
        /// a manner appropriate to setting the local file system paths for
        /// the Backup and Restore operations.  The description
        /// string is displayed in the description area of the dialog.
        /// </summary>
        /// <param name="browseForFolder">True if we are selecting a folder, false if we are selecting a file.</param>
        /// <param name="description">What to display on the dialog.</param>
        /// <remarks>If we are switching into folder browsing mode, then we don't need the 
        /// file version controls, so we hide those controls on the form.</remarks>
        /// <remarks>The browse mode can only be changed before Initialize is called.</remarks>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void SetBrowseMode(bool browseForFolder, String description)
        {
            // Initialize builds the tree and applies the mode straight away, so the mode is fixed
            // once Initialize has run.
            if (_initialized)
            {
                throw new InvalidOperationException("SetBrowseMode() must be called before Initialize()");
            }

            if (null == description)
            {
                throw new ArgumentNullException("description");
            }

            this.labelDescription.Text = description;

            // Folder mode leaves files out of the tree and hides the version controls; file mode
            // keeps both.
            if (browseForFolder)
            {
                _browseMode = BrowseMode.Folder;
                this.HideFileOptions();
            }
            else
            {
                _browseMode = BrowseMode.File;
            }
        }

        /// <summary>
        /// Sets us into browse-for-backed-up-items mode whereby we can be used
        /// simply as a viewer for the backed up items.
        /// </summary>
        /// <param name="boName">The name of the backup object.</param>
        /// <param name="boDescription">The description of the backup object.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void SetBOVisualizationMode(String boName, String boDescription)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("SetBOVisualizationMode() must be called before Initialize()");
            }

            if (null == boName)
            {
                throw new ArgumentNullException("boName");
            }

            if (null == boDescription)
            {
                throw new ArgumentNullException("boDescription");
            }

            // A second call is ignored, so the first BO name and description stay in place.
            if (!_boVizMode)
            {
                _boVizMode = true;
                _currentStem = boName;
                this.UpdateTitle();

                this.labelDescription.Text = boDescription;
                this.HideFileOptions();
                // The viewer has no selection to confirm, so OK is hidden, and Cancel, relabelled
                // Close, becomes the Enter-key button as well.
                this.buttonOK.Visible = false;
                this.buttonCancel.Text = Properties.Resources.ButtonText_Close;
                this.AcceptButton = this.buttonCancel;
            }
        }

        /// <summary>
        /// Initializes the dialog with the LCF managers and the filesystem
        /// delegates used to browse drives, folders, files and file versions.
        /// </summary>
        /// <param name="lcfManager">The manager for existing items.</param>
        /// <param name="deletedLcfManager">The manager for deleted items.</param>
        /// <param name="filesystemDelegates">The delegates used to browse the filesystem.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void Initialize(LCFManager lcfManager, LCFManager deletedLcfManager,
            ZalmeliaFilesystemDelegates filesystemDelegates)
        {
            // Set first so that each failed check below can clear it before throwing, which leaves
            // the dialog unusable until a valid call succeeds.
            this._initialized = true;

            bool dontCheckManagers = false;

            // The managers are needed only in plain mode, where OK writes into them; visualization
            // mode and file or folder modes may pass null.
            if (_boVizMode || (_browseMode != BrowseMode.None))
            {
                dontCheckManagers = true;
            }

            if (!dontCheckManagers)
            {
                if (null == lcfManager)
                {
                    _initialized = false;
                    throw new InvalidOperationException("Can't initialize without a LCFManager");
                }

                if (null == deletedLcfManager)
                {
                    _initialized = false;
                    throw new InvalidOperationException("Can't initialize without a deleted LCFManager");
                }
            }

            // Every delegate is required in every mode, since building the tree, expanding nodes
            // and filling the version list all call through them.
            if (filesystemDelegates.getDrives == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectGetDrives delegate");
            }

            if (filesystemDelegates.getDirectories == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectGetDirectories delegate");
            }

            if (filesystemDelegates.getFiles == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectGetFiles delegate");
            }

            if (filesystemDelegates.getFileVersions == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectGetFileVersions delegate");
            }

            if (filesystemDelegates.directoryContainsFiles == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectDirectoryContainsFiles delegate");
            }

            if (filesystemDelegates.directoryContainsDirectories == null)
            {
                _initialized = false;
                throw new InvalidOperationException("Can't initialize without a ZalmeliaSetSelectDirectoryContainsDirectories delegate");
            }

            // Always true at this point, because each failed check above threw; the fields are
            // assigned only after all checks have passed.
            if (_initialized)
            {
                _lcfManager = lcfManager;
                _deletedLcfManager = deletedLcfManager;

                this._GetDrives = filesystemDelegates.getDrives;
                this._GetDirectories = filesystemDelegates.getDirectories;
                this._GetFiles = filesystemDelegates.getFiles;
                this._GetFileVersions = filesystemDelegates.getFileVersions;
                this._DirectoryContainsDirectories = filesystemDelegates.directoryContainsDirectories;
                this._DirectoryContainsFiles = filesystemDelegates.directoryContainsFiles;

                ZalmeliaSetSelectDriveInfo[] drives;

                // Queried with true regardless of the checkbox; this list is used only to register
                // drives with the managers, not to build the tree.
                drives = _GetDrives(true);

                if (!dontCheckManagers && (null != drives))
                {
                    // Ordinarily, we don't add all the drives to the file managers right away.
                    // That happens when the user selects them.  But that would
                    // give us inconsistant behaviour between the Backup and Restore
                    // selection dialogs, which is bad, so we do it here.
                    foreach (ZalmeliaSetSelectDriveInfo drive in drives)
                    {
                        // Each drive is registered in both managers under its serial, the first
                        // character of its FullPath (for "C:\" that is 'C') and its volume label.
                        _lcfManager.AddLcfForDrive(drive.Serial, drive.FullPath[0], drive.VolumeLabel);
                        _deletedLcfManager.AddLcfForDrive(drive.Serial, drive.FullPath[0], drive.VolumeLabel);
                    }
                }

                // ShowDeleted may have been set before Initialize, so
                // make the checkbox agree with it here.
                if (this.checkShowDeleted.Checked != _showDeleted)
                {
                    // Calling this will automatically call AddDrivesToTree
                    this.checkShowDeleted.Checked = _showDeleted;
                }
                else
                {
                    // The checkbox already matches, so no change event will fire, and the tree has
                    // to be built here directly.
                    this.AddDrivesToTree();
                }

                // Runs after the tree exists; a path that can't be matched in full still leaves
                // the deepest matching node selected.
                if (this.InitialPath.Length > 0)
                {
                    this.SelectPathInTree(this.InitialPath, this.InitialSerial);
                }
            }
        }

        /// <summary>
        /// Gets or sets the full path to select in our directory tree.
        /// This is useful if we are visualizing a BO for example.  If you set
        /// this before calling Initialize(), we will select the initial path
        /// once all the items have been added to our tree.
        /// </summary>
        /// <remarks>
        /// <para>
        /// As you might expect,  calling InitialPath when we are in browse for 
        /// folder mode will only result in valid selection if the initial path
        /// we're given is a folder and not a file.
        /// </para>
        /// </remarks>
        /// <value>The initial path.</value>
        public String InitialPath
        {
            get { return _initialPath; }
            set { _initialPath = value; }
        }

        /// <summary>
        /// Gets or sets the serial number to match when selecting our
        /// InitialPath in our directory tree.  This is useful if the same
        /// path appears on more than one drive.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If you don't supply a serial, or if you supply a string with a length
        /// other than 8, we will just match the InitialPath we're told to select.  
        /// As you might expect, this will match the first InitialPath we find, 
        /// disregarding any serial numbering.
        /// </para>
        /// </remarks>
        /// <value>The initial serial.</value>
        public String InitialSerial
        {
            get { return _initialSerial; }
            set { _initialSerial = value; }
        }

        #region Public Properties

        /// <summary>
        /// Gets the version number of the selected file, or 0 for most recent.
        /// </summary>
        /// <value>The version number.</value>
        public uint SelectedVersion
        {
            get { return _selectedVersion; }
        }

        /// <summary>
        /// Gets the path of the file or directory the user selected when
        /// the dialog was closed with OK in Folder or File browse mode.
        /// </summary>
        /// <value>The folder or file path.</value>
        public String SelectedPath
        {
            get { return _selectedPath; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance selected item is deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance selected item is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool SelectedItemIsDeleted
        {
            get { return _selectedItemIsDeleted; }
        }

        /// <summary>
        /// Gets the serial number of the drive of the file or directory the
        /// user selected when the dialog was closed with OK in Folder or
        /// File browse mode.
        /// </summary>
        /// <value>The serial.</value>
        public String SelectedSerial
        {
            get { return _selectedSerial; }
        }

        #endregion Public Properties

        /// <summary>
        /// Moves the tree up to the checkbox's top and stretches its bottom down to the combo box's
        /// bottom, then hides the checkbox, the label and the combo box. Example: a checkbox top of
        /// 40, a tree top of 64 and bottom of 300, and a combo bottom of 330 give an offset of 24
        /// and a height gain of 30 + 24 = 54, so the tree then spans 40 to 330.
        /// </summary>
        private void HideFileOptions()
        {
            int labelOffset = this.treeView.Top - this.checkShowDeleted.Top;

            this.treeView.Height += this.comboVersion.Bottom - this.treeView.Bottom
                + labelOffset;
            this.treeView.Top = this.checkShowDeleted.Top;

            this.checkShowDeleted.Visible = false;
            this.labelVersion.Visible = false;
            this.comboVersion.Visible = false;
        }

        /// <summary>
        /// Rebuilds the entire tree: it clears all nodes, loads the standard icons, adds the
        /// special folders and the computer node, then adds one node per drive. Initialize calls
        /// it, and so does every change of the show-deleted checkbox.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddDrivesToTree()
        {
            try
            {
                // Everything below rebuilds from scratch, including a new computer node, so nodes
                // and tags from an earlier build are discarded.
                this.treeView.Nodes.Clear();

                this.treeView.BeginUpdate();

                // Icons must be in the image list before nodes refer to their keys, and
                // AddCommonFoldersToTree must run before the drive loop because it creates
                // _computerNode.
                this.LoadStandardIcons();
                this.AddCommonFoldersToTree();

                // Passes the current show-deleted state, so the drive list follows the checkbox.
                ZalmeliaSetSelectDriveInfo[] drives = _GetDrives(this.checkShowDeleted.Checked);

                if (null != drives)
                {
                    TreeNode driveNode;
                    Icon driveIcon;

                    foreach (ZalmeliaSetSelectDriveInfo drive in drives)
                    {
                        driveNode = new TreeNode(
                            MiscHelper.GetDriveDisplayString(drive.FullPath,
                            drive.VolumeLabel, drive.Serial, String.Empty));
                        _computerNode.Nodes.Add(driveNode);
                        driveNode.Tag = new TreeViewTag(drive.FullPath, false, drive.Serial, drive.Deleted);

                        driveIcon = Win32Helper.GetSmallIcon(drive.FullPath);
                        // Each drive's shell icon is stored under the drive's Name and used for
                        // both the normal and the selected state.
                        this.smallImageList.Images.Add(drive.Name, driveIcon);
                        driveNode.ImageKey = drive.Name;
                        driveNode.SelectedImageKey = drive.Name;

                        // A drive gets a placeholder when it has any files or subfolders; files
                        // count here even in folder mode, unlike in ShouldAddDummyNode.
                        if (this._DirectoryContainsFiles(drive.Serial,
                                drive.FullPath, this.checkShowDeleted.Checked)
                            || this._DirectoryContainsDirectories(drive.Serial,
                                drive.FullPath, this.checkShowDeleted.Checked))
                        {
                            driveNode.Nodes.Add(DummyNode);
                        }
                    }
                }

                this.treeView.EndUpdate();
            }
            catch (Exception ex)
            {
                // Any failure is fatal: FatalFormError shows an error dialog and closes the form
                // with Abort.
                DiagHelper.LogException(DiagSeverity.Error, "AddDrivesToTree failed", ex);
                this.FatalFormError(ex);
            }
        }

        /// <summary>
        /// Builds the special-folder part of the tree: Desktop, Documents (the user-files folder
        /// when the major OS version is 6 or higher, My Documents below that) and the computer
        /// node. It then loads and expands the last special folder it created. Desktop and
        /// Documents are skipped when their mapped path is empty, but the computer node is always
        /// added.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddCommonFoldersToTree()
        {
            try
            {
                // Nodes go into this collection, which switches to the Desktop node's children
                // once Desktop exists, so Documents and Computer nest under Desktop; without a
                // Desktop path they become top-level nodes.
                TreeNodeCollection nodes = treeView.Nodes;
                TreeNode currentNode = null;

                SpecialFolderMapping sfm = new SpecialFolderMapping(ZalmeliaSpecialFolder.Desktop);

                if (sfm.ExpectedPath.Length > 0)
                {
                    String name = Win32Helper.GetSpecialFolderDisplayName(Environment.SpecialFolder.Desktop);

                    // An empty localized name falls back to the last segment of the Desktop
                    // directory path.
                    if (name.Length == 0)
                    {
                        DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get localized name for desktop");
                        name = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    }

                    currentNode = new TreeNode(name);
                    nodes.Add(currentNode);
                    TreeViewTag tag = new TreeViewTag(sfm.ExpectedPath, false, sfm.ExpectedSerial, false);
                    // Marked populated so that expanding Desktop never calls AddItemsToNode, which
                    // would clear the Documents and Computer children placed under it.
                    tag.SubFoldersPopulated = true;
                    currentNode.Tag = tag;
                    currentNode.ImageKey = DesktopIconKey;
                    currentNode.SelectedImageKey = DesktopIconKey;
                    nodes = currentNode.Nodes;
                }

                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Vista, use FOLDERID_UsersFiles
                    sfm = new SpecialFolderMapping(ZalmeliaSpecialFolder.UserFiles);
                }
                else
                {
                    // Windows XP use CSIDL_PERSONAL
                    sfm = new SpecialFolderMapping(ZalmeliaSpecialFolder.MyDocuments);
                }

                // Documents is added only when the mapping yields a path, and it gets a
                // placeholder only if ShouldAddDummyNode finds contents.
                if (sfm.ExpectedPath.Length > 0)
                {
                    String name;

                    // Grab the localized name for Vista or XP
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        name = Win32Helper.GetSpecialFolderDisplayName(CSIDL.PROFILE);
                    }
                    else
                    {
                        name = Win32Helper.GetSpecialFolderDisplayName(CSIDL.PERSONAL);
                    }

                    if (name.Length == 0)
                    {
                        DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get localized name for documents");
                        name = Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    }

                    currentNode = new TreeNode(name);
                    currentNode.Tag = new TreeViewTag(sfm.ExpectedPath, false, sfm.ExpectedSerial, false);
                    currentNode.ImageKey = DocumentsIconKey;
                    currentNode.SelectedImageKey = DocumentsIconKey;
                    nodes.Add(currentNode);

                    if (this.ShouldAddDummyNode(sfm.ExpectedSerial, sfm.ExpectedPath))
                    {
                        currentNode.Nodes.Add(DummyNode);
                    }
                }

                // If the shell gives no name, the enum's own name, "MyComputer", is shown instead.
                String computerName = Win32Helper.GetSpecialFolderDisplayName(Environment.SpecialFolder.MyComputer);

                if (computerName.Length == 0)
                {
                    DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get localized name for computer");
                    computerName = Environment.SpecialFolder.MyComputer.ToString();
                }

                _computerNode = new TreeNode(computerName);
                // An empty FullPath and serial mark a container with no real location:
                // UpdateFormState disables OK for it, and the populated flag stops expansion from
                // querying the delegates with an empty path.
                TreeViewTag computerNodeTag = new TreeViewTag(String.Empty, false, String.Empty, false);
                computerNodeTag.SubFoldersPopulated = true;
                _computerNode.Tag = computerNodeTag;
                _computerNode.ImageKey = ComputerIconKey;
                _computerNode.SelectedImageKey = ComputerIconKey;
                nodes.Add(_computerNode);

                // currentNode is Documents when it was added, otherwise Desktop. Its contents are
                // loaded now; for Desktop, the populated flag makes AddItemsToNode append after
                // Documents and Computer instead of clearing them. Expand then raises
                // BeforeExpand, which finds the node already populated.
                if (null != currentNode)
                {
                    this.AddItemsToNode(currentNode);
                    currentNode.Expand();
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "AddCommonFoldersToTree failed", ex);
                this.FatalFormError(ex);
            }
        }

        /// <summary>
        /// Loads a folder node's children through the delegates: subfolders first, then files
        /// unless in folder mode, all added with one AddRange, after which the node is marked
        /// populated. File nodes are left alone. A node not yet populated has its children,
        /// normally the placeholder, cleared first; a populated node has new items appended.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void AddItemsToNode(TreeNode node)
        {
            try
            {
                try
                {
                    // The outer finally always ends the update and restores the cursor, even after
                    // a failure has been passed to FatalFormError.
                    this.Cursor = Cursors.WaitCursor;
                    this.treeView.BeginUpdate();

                    TreeViewTag tag = (TreeViewTag)node.Tag;

                    if (!tag.IsFile)
                    {
                        List<TreeNode> itemsToAdd = new List<TreeNode>();

                        if (!tag.SubFoldersPopulated)
                        {
                            node.Nodes.Clear();
                        }

                        ZalmeliaSetSelectDirectoryInfo[] dirInfos =
                            this._GetDirectories(tag.Serial, tag.FullPath, this.checkShowDeleted.Checked);

                        if (null != dirInfos)
                        {
                            TreeNode treeNode;

                            foreach (ZalmeliaSetSelectDirectoryInfo dirInfo in dirInfos)
                            {
                                // Children take the parent's serial rather than one from the
                                // delegate, so a whole subtree carries its drive's serial.
                                treeNode = new TreeNode(dirInfo.Name);
                                treeNode.Tag = new TreeViewTag(
                                    dirInfo.FullPath, false, tag.Serial, dirInfo.Deleted);
                                itemsToAdd.Add(treeNode);

                                // Deleted folders get the highlight colour and the faded icon;
                                // each folder is then probed to decide whether it needs a
                                // placeholder.
                                if (dirInfo.Deleted)
                                {
                                    treeNode.BackColor = Properties.Settings.Default.DeletedItemHighlightColor;
                                    treeNode.ImageKey = DeletedFolderKey;
                                    treeNode.SelectedImageKey = DeletedFolderKey;
                                }
                                else
                                {
                                    treeNode.ImageKey = FolderKey;
                                    treeNode.SelectedImageKey = FolderKey;
                                }

                                if (this.ShouldAddDummyNode(tag.Serial, dirInfo.FullPath))
                                {
                                    treeNode.Nodes.Add(DummyNode);
                                }
                            }
                        }

                        // Folder mode lists folders only, so files never appear and can't be
                        // chosen.
                        if (this._browseMode != BrowseMode.Folder)
                        {
                            ZalmeliaSetSelectFileInfo[] filesInfo = this._GetFiles(tag.Serial, tag.FullPath, this.checkShowDeleted.Checked);

                            if (null != filesInfo)
                            {
                                foreach (ZalmeliaSetSelectFileInfo file in filesInfo)
                                {
                                    TreeNode treeNode = new TreeNode(file.Name);
                                    treeNode.Tag = new TreeViewTag(
                                        file.FullPath, true, tag.Serial, file.Deleted);
                                    // The node text is already set here, and SetFileIcon derives
                                    // the icon key from it.
                                    this.SetFileIcon(treeNode, file.Deleted);
                                    itemsToAdd.Add(treeNode);

                                    if (file.Deleted)
                                    {
                                        treeNode.BackColor = Properties.Settings.Default.DeletedItemHighlightColor;
                                    }
                                }
                            }
                        }

                        // Set even when nothing was found, so an empty folder isn't queried again
                        // on later expansions.
                        tag.SubFoldersPopulated = true;

                        if (itemsToAdd.Count > 0)
                        {
                            // A single AddRange keeps folders ahead of files, each in the order
                            // its delegate returned them.
                            node.Nodes.AddRange(itemsToAdd.ToArray());
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "AddItemsToNode failed", ex);
                    this.FatalFormError(ex);
                }
            }
            finally
            {
                this.treeView.EndUpdate();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Decides whether a folder needs an expand glyph: true when it has subfolders or, outside
        /// folder mode, files. Directories are tested first, and the files delegate is skipped once
        /// one is found, so in folder mode a folder holding only files shows as a leaf, matching
        /// what AddItemsToNode would list there.
        /// </summary>
        private bool ShouldAddDummyNode(String serial, String fullPath)
        {
            bool addDummyNode = false;

            addDummyNode = this._DirectoryContainsDirectories(
                serial, fullPath, this.checkShowDeleted.Checked);

            if (!addDummyNode && (this._browseMode != BrowseMode.Folder))
            {
                addDummyNode = this._DirectoryContainsFiles(
                    serial, fullPath, this.checkShowDeleted.Checked);
            }

            return addDummyNode;
        }

        /// <summary>
        /// Picks an image key from the node text's extension, plus a suffix for deleted files, and
        /// fetches and caches the shell icon the first time each key is seen. Example: a deleted
        /// "notes" gives "NoExtensionDeleted" with a faded icon, and "a.txt" gives ".txt". If no
        /// icon comes back, the key is still assigned without an image. Errors are only logged as
        /// warnings.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void SetFileIcon(TreeNode node, bool deleted)
        {
            try
            {
                String extension = Path.GetExtension(node.Text);

                if (extension.Length == 0)
                {
                    extension = NoExtensionKey;
                }

                String key = extension;

                if (deleted)
                {
                    key += DeletedExtensionKey;
                }

                if (!this.smallImageList.Images.ContainsKey(key))
                {
                    // The icon is looked up by extension alone; the deleted variant is a faded
                    // copy of that same icon.
                    Icon icon = Win32Helper.GetSmallIcon(extension);

                    if (null != icon)
                    {
                        if (deleted)
                        {
                            this.smallImageList.Images.Add(key, Win32Helper.FadeIcon(icon));
                        }
                        else
                        {
                            this.smallImageList.Images.Add(key, icon);
                        }
                    }
                }

                node.ImageKey = key;
                node.SelectedImageKey = key;
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "SetFileIcon failed", ex);
            }
        }

        /// <summary>
        /// Fills the version combo box with the delegate's versions for one file, and enables the
        /// combo box and its label only if at least one item was added; any failure is fatal.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void PopulateVersionList(string serial, string path)
        {
            try
            {
                VersionComboBoxItem.AddToComboBoxFromFileInfos(
                    this.comboVersion,
                    this._GetFileVersions(serial, path), 0);

                if (this.comboVersion.Items.Count > 0)
                {
                    this.comboVersion.Enabled = true;
                    this.labelVersion.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "PopulateVersionList failed", ex);
                FatalFormError(ex);
            }
        }

        /// <summary>
        /// Sets OK by selection and browse mode. With no selection, OK is disabled and the version
        /// controls are emptied. A node with an empty path, such as the computer node, also
        /// disables OK. Otherwise plain mode accepts any node, file mode only files and folder mode
        /// only folders.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void UpdateFormState()
        {
            try
            {
                if (this.treeView.SelectedNode == null)
                {
                    this.buttonOK.Enabled = false;
                    this.comboVersion.Items.Clear();
                    this.comboVersion.Enabled = false;
                    this.labelVersion.Enabled = false;
                }
                else
                {
                    TreeViewTag tag = (TreeViewTag)this.treeView.SelectedNode.Tag;

                    if (tag.FullPath.Length > 0)
                    {
                        switch (this._browseMode)
                        {
                            case BrowseMode.None:
                                this.buttonOK.Enabled = true;
                                break;
                            case BrowseMode.File:
                                if (tag.IsFile)
                                {
                                    this.buttonOK.Enabled = true;
                                }
                                else
                                {
                                    this.buttonOK.Enabled = false;
                                }
                                break;
                            case BrowseMode.Folder:
                                if (tag.IsFile)
                                {
                                    this.buttonOK.Enabled = false;
                                }
                                else
                                {
                                    this.buttonOK.Enabled = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        this.buttonOK.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "UpdateFormState failed", ex);
                FatalFormError(ex);
            }
        }

        /// <summary>
        /// Shows the internal-error dialog for the exception, then closes this form with Abort. Any
        /// exception from showing that dialog is swallowed, so the close in finally still happens,
        /// and FormClosing then clears the managers in plain mode.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void FatalFormError(Exception ex)
        {
            try
            {
                using (ZalmeliaErrorDialog errorDialog = new ZalmeliaErrorDialog(
                    ZalmeliaErrorNumber.InternalSelectDialogError, ex))
                {
                    errorDialog.ShowDialog(this);
                }
            }
            catch
            {
            }
            finally
            {
                DialogResult = DialogResult.Abort;
                Close();
            }
        }

        /// <summary>
        /// Finds and selects the node for a path, and returns true only when that node's FullPath
        /// equals the path exactly (and its serial matches, when the serial is used). It first
        /// compares full paths on top-level nodes and their direct children; otherwise it matches
        /// the first path part against the drive nodes and walks down by node text, loading nodes
        /// on the way. A partial walk still selects the deepest node reached but returns false, and
        /// a null argument ends in a logged exception and false.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "WelteLix.ZalmeliaFormHostDialogBase.First.FatalFormError(System.Exception)", Justification = "We'll internationalize this later")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions to do dialog error handling")]
        internal bool SelectPathInTree(String path, String serial)
        {
            bool foundPath = false;

            try
            {
                // An empty path selects nothing and returns false.
                if (path.Length > 0)
                {
                    // Only match on the serial if we were given a full
                    // 8 character serial.
                    bool useSerial = false;

                    if (8 == serial.Length)
                    {
                        useSerial = true;
                    }

                    // Example: "C:\Data\report.txt" splits into "C:", "Data" and "report.txt";
                    // empty entries from doubled or trailing separators are dropped.
                    char[] splitChars = { Path.DirectorySeparatorChar };
                    String[] pathParts = path.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

                    if (pathParts.Length > 0)
                    {
                        TreeNode foundNode = null;
                        TreeNode topLevel;
                        TreeViewTag topTag, childTag;

                        foreach (TreeNode child in this.treeView.Nodes)
                        {
                            topLevel = child;
                            topTag = (TreeViewTag)topLevel.Tag;

                            if (topTag.FullPath == path)
                            {
                                if (useSerial)
                                {
                                    if (topTag.Serial == serial)
                                    {
                                        foundNode = topLevel;
                                        break;
                                    }
                                }
                                else
                                {
                                    foundNode = topLevel;
                                    break;
                                }
                            }

                            // Only one level under each top-level node is checked, which reaches
                            // Documents and Computer when they sit under Desktop; drives and
                            // deeper items fall through to the walk below.
                            foreach (TreeNode top in topLevel.Nodes)
                            {
                                childTag = (TreeViewTag)top.Tag;

                                if (childTag.FullPath == path)
                                {
                                    if (useSerial)
                                    {
                                        if (childTag.Serial == serial)
                                        {
                                            foundNode = top;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        foundNode = top;
                                        break;
                                    }
                                }
                            }

                            if (null != foundNode)
                            {
                                break;
                            }
                        }

                        if (null == foundNode)
                        {
                            // We didn't find the node the first time, because
                            // the node in question is a file or subfolder.

                            // Find the drive node matching the root of the path.
                            String rootKey = pathParts[0];

                            // A drive part such as "C:" becomes "C:\" to match a drive node's
                            // FullPath, compared ignoring case; a part without a colon is compared
                            // as it stands.
                            if (-1 != rootKey.IndexOf(':'))
                            {
                                rootKey += Path.DirectorySeparatorChar;
                            }

                            // Only drives under the computer node are searched, and the first one
                            // matching the root (and the serial, when used) wins.
                            foreach (TreeNode rootNode in this._computerNode.Nodes)
                            {
                                topTag = (TreeViewTag)rootNode.Tag;

                                if (String.Compare(topTag.FullPath, rootKey, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    if (useSerial)
                                    {
                                        if (topTag.Serial == serial)
                                        {
                                            foundNode = rootNode;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        foundNode = rootNode;
                                        break;
                                    }
                                }
                            }

                            if (null != foundNode)
                            {
                                // Walk down the remaining path parts, populating
                                // each node as we go.
                                bool found;

                                // Starts at 1 because part 0 is the drive. Each step loads the
                                // current node's children if needed, then matches the next part
                                // against node text ignoring case; an unmatched part stops the
                                // walk where it is.
                                for (int i = 1; i < pathParts.Length; ++i)
                                {
                                    found = false;

                                    topTag = (TreeViewTag)foundNode.Tag;

                                    if (!topTag.SubFoldersPopulated)
                                    {
                                        this.AddItemsToNode(foundNode);
                                    }

                                    // Then we trundle down the exact matches
                                    foreach (TreeNode sublevel in foundNode.Nodes)
                                    {
                                        if (String.Compare(sublevel.Text, pathParts[i], true, CultureInfo.InvariantCulture) == 0)
                                        {
                                            found = true;
                                            foundNode = sublevel;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (null != foundNode)
                        {
                            TreeViewTag foundTag = (TreeViewTag)foundNode.Tag;

                            // This compare is case-sensitive, unlike the walk, so a path that
                            // differs only in case is selected but reported as not found.
                            if (foundTag.FullPath == path)
                            {
                                if (useSerial)
                                {
                                    if (foundTag.Serial == serial)
                                    {
                                        foundPath = true;
                                    }
                                }
                                else
                                {
                                    foundPath = true;
                                }
                            }

                            // Selection happens even on a partial match and raises AfterSelect,
                            // which updates OK, the title and the version list.
                            this.treeView.SelectedNode = foundNode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "SelectPathInTree failed", ex);
                foundPath = false;
            }

            return foundPath;
        }

        /// <summary>
        /// Adds the folder, faded-folder, Desktop, Documents and computer icons to the image list
        /// under the fixed keys. Each special icon that comes back null is replaced by the generic
        /// folder icon of the system directory, and a warning is logged.
        /// </summary>
        private void LoadStandardIcons()
        {
            Icon tempIcon = Win32Helper.GetSmallFolderIcon(
                Environment.GetFolderPath(Environment.SpecialFolder.System));
            this.smallImageList.Images.Add(FolderKey, tempIcon);
            Bitmap smallSilhouetteIcon = Win32Helper.FadeIcon(Win32Helper.GetSmallFolderIcon(
                Environment.GetFolderPath(Environment.SpecialFolder.System)));
            this.smallImageList.Images.Add(DeletedFolderKey, smallSilhouetteIcon);

            Icon desktopIcon =
                Win32Helper.GetSmallSpecialFolderIcon(Environment.SpecialFolder.Desktop);

            if (null == desktopIcon)
            {
                DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get desktop icon, using default");
                desktopIcon = Win32Helper.GetSmallFolderIcon(
                    Environment.GetFolderPath(Environment.SpecialFolder.System));
            }

            this.smallImageList.Images.Add(DesktopIconKey, desktopIcon);

            Icon documentsIcon;

            // On Vista, we get the FOLDERID_UsersFiles icon instead
            if (Environment.OSVersion.Version.Major >= 6)
            {
                documentsIcon = Win32Helper.GetSmallKnownFolderIcon(
                    KNOWNFOLDERIDS.FOLDERID_UsersFiles);
            }
            else
            {
                documentsIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.PERSONAL);
            }

            if (null == documentsIcon)
            {
                DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get documents icon, using default");
                documentsIcon = Win32Helper.GetSmallFolderIcon(
                    Environment.GetFolderPath(Environment.SpecialFolder.System));
            }

            this.smallImageList.Images.Add(DocumentsIconKey, documentsIcon);

            Icon computerIcon =
                Win32Helper.GetSmallSpecialFolderIcon(Environment.SpecialFolder.MyComputer);

            if (null == computerIcon)
            {
                DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to get computer icon, using default");
                computerIcon = Win32Helper.GetSmallFolderIcon(
                    Environment.GetFolderPath(Environment.SpecialFolder.System));
            }

            this.smallImageList.Images.Add(ComputerIconKey, computerIcon);
        }

        /// <summary>
        /// Refuses to show until Initialize has succeeded: it aborts, closes and throws. Otherwise
        /// focus goes to the tree and OK starts in the state for the current selection.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.InvalidOperationException.#ctor(System.String)", Justification = "We'll internationalize this later")]
        private void ZalmeliaItemSelectDialog_Load(object sender, EventArgs e)
        {
            if (this._initialized)
            {
                this.Icon = Properties.Resources.ZalmeliaIcon16;
                this.ActiveControl = treeView;
                this.UpdateFormState();
            }
            else
            {
                this.DialogResult = DialogResult.Abort;
                this.Close();
                throw new InvalidOperationException("Must call Initialize before showing the dialog");
            }
        }

        /// <summary>
        /// Applies the selection and closes with OK; any exception is handed to FatalFormError.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
        SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions to do dialog error handling")]
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // In visualization mode nothing is recorded; the dialog just closes with OK.
                if (this._boVizMode)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                    return;
                }

                // With no selection the click does nothing and the dialog stays open.
                if (this.treeView.SelectedNode != null)
                {
                    TreeViewTag tag = (TreeViewTag)this.treeView.SelectedNode.Tag;
                    uint selectedVersion = 0;

                    // Version 0 stands for the most recent version; otherwise the chosen item's
                    // version is kept. Folders keep 0.
                    if (tag.IsFile)
                    {
                        VersionComboBoxItem versionItem = (VersionComboBoxItem)this.comboVersion.SelectedItem;

                        if (versionItem.IsMostRecent)
                        {
                            selectedVersion = 0u;
                        }
                        else
                        {
                            selectedVersion = versionItem.Version;
                        }
                    }

                    // In plain mode, ClearAll is called on both managers before the single item is
                    // added, so the drive registrations from Initialize are part of what it is
                    // called on. The item then goes into the group for its drive serial, in the
                    // deleted manager for deleted items and the normal one otherwise.
                    if (this._browseMode == BrowseMode.None)
                    {
                        this._lcfManager.ClearAll();
                        this._deletedLcfManager.ClearAll();

                        LcfGroup lcfGroup;

                        if (tag.Deleted)
                        {
                            lcfGroup = this._deletedLcfManager.GetGroupForSerial(tag.Serial);
                        }
                        else
                        {
                            lcfGroup = this._lcfManager.GetGroupForSerial(tag.Serial);
                        }

                        // Files go into the plain or the versioned included-file list depending on
                        // the version; folders go in through IncludePath.
                        if (tag.IsFile)
                        {
                            if (selectedVersion == 0)
                            {
                                lcfGroup.AddToIncludedFileList(tag.FullPath);
                            }
                            else
                            {
                                lcfGroup.AddToIncludedVersionedFileList(
                                    tag.FullPath, selectedVersion);
                            }
                        }
                        else
                        {
                            lcfGroup.IncludePath(tag.FullPath, true, true);
                        }
                    }
                    else
                    {
                        // File and folder modes only record the choice for the caller;
                        // SelectedVersion is left unchanged for folders.
                        this._selectedPath = tag.FullPath;
                        this._selectedItemIsDeleted = tag.Deleted;
                        this._selectedSerial = tag.Serial;

                        if (tag.IsFile)
                        {
                            this._selectedVersion = selectedVersion;
                        }
                    }

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "buttonOK_Click failed", ex);
                FatalFormError(ex);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closes with Cancel, which makes FormClosing call ClearAll on the managers in plain
            // mode.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Visualization mode opens the BO-contents help topic; every other mode opens the
            // file-selection topic.
            if (this._boVizMode)
            {
                HelpLauncher.ShowTopic(HelpTopic.BOContents);
            }
            else
            {
                HelpLauncher.ShowTopic(HelpTopic.SelectFiles);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "WelteLix.ZalmeliaFormHostDialogBase.First.FatalFormError(System.Exception)", Justification = "We just log some debug info")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions to do dialog error handling")]
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // OK is updated first. In visualization mode the title keeps the BO name;
                // otherwise it shows the item's short name.
                this.UpdateFormState();
                TreeViewTag tag = (TreeViewTag)e.Node.Tag;

                if (!this._boVizMode)
                {
                    String shortName;

                    try
                    {
                        // Example: "C:\Data\report.txt" gives "report.txt", and a drive root "C:\"
                        // gives an empty name, so the full path is used instead. The computer
                        // node's empty path, or any exception from GetFileName, leads to the
                        // default title.
                        shortName = Path.GetFileName(tag.FullPath);

                        if (shortName.Length == 0)
                        {
                            shortName = tag.FullPath;
                        }
                    }
                    catch
                    {
                        shortName = String.Empty;
                    }

                    if (String.IsNullOrEmpty(shortName))
                    {
                        this._currentStem = Properties.Resources.ZalmeliaItemSelectDialog_DefaultTitle;
                    }
                    else
                    {
                        this._currentStem = shortName;
                    }

                    this.UpdateTitle();
                }

                // Files load their versions; folders empty and disable the version controls.
                if (tag.IsFile)
                {
                    this.PopulateVersionList(tag.Serial, tag.FullPath);
                }
                else
                {
                    this.comboVersion.Items.Clear();
                    this.comboVersion.Enabled = false;
                    this.labelVersion.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "treeView_AfterSelect failed", ex);
                this.FatalFormError(ex);
            }
        }

        /// <summary>
        /// Lazy loading: the first expansion of a node replaces its placeholder with real children;
        /// populated nodes, including Desktop and Computer, are left as they are.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions to do dialog error handling"),
        SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "WelteLix.ZalmeliaItemSelectDialog.First.FatalFormError(System.Exception)", Justification = "We just log some debug info")]
        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                TreeViewTag tag = (TreeViewTag)e.Node.Tag;

                if (!tag.SubFoldersPopulated)
                {
                    this.AddItemsToNode(e.Node);
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "treeView_BeforeExpand failed", ex);
                FatalFormError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the tree whenever the show-deleted checkbox changes, keeps the same item
        /// selected where possible, and tints the checkbox while deleted items are shown.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "WelteLix.ZalmeliaItemSelectDialog.First.FatalFormError(System.Exception)", Justification = "We just log some debug info"),
        SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions to do dialog error handling")]
        private void checkShowDeleted_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignored before Initialize, while the delegates are unset; Initialize itself
                // relies on this handler to build the tree when it changes the checkbox.
                if (this._initialized)
                {
                    // The selection is captured first because AddDrivesToTree discards every node;
                    // it is reselected afterwards, falling back to the deepest node the path walk
                    // still reaches.
                    String fullPath = String.Empty;
                    String serial = String.Empty;

                    if (this.treeView.SelectedNode != null)
                    {
                        TreeViewTag tag = (TreeViewTag)this.treeView.SelectedNode.Tag;
                        fullPath = tag.FullPath;
                        serial = tag.Serial;
                    }

                    this.AddDrivesToTree();

                    if (this.checkShowDeleted.Checked)
                    {
                        this.checkShowDeleted.BackColor = Properties.Settings.Default.DeletedItemHighlightColor;
                    }
                    else
                    {
                        this.checkShowDeleted.BackColor = this.BackColor;
                    }

                    // Keeps ShowDeleted in step with the user's clicks.
                    this._showDeleted = this.checkShowDeleted.Checked;

                    this.SelectPathInTree(fullPath, serial);
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "checkShowDeleted_CheckedChanged failed", ex);
                FatalFormError(ex);
            }
        }

        private void ZalmeliaItemSelectDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close other than OK calls ClearAll on both managers in plain mode, covering the
            // drives Initialize registered; the null checks cover a close before Initialize stored
            // the managers.
            if (this.DialogResult != DialogResult.OK)
            {
                bool clearManagers = true;

                if (this._boVizMode || (this._browseMode != BrowseMode.None))
                {
                    clearManagers = false;
                }

                if (clearManagers)
                {
                    if (null != this._lcfManager)
                    {
                        this._lcfManager.ClearAll();
                    }

                    if (null != this._deletedLcfManager)
                    {
                        this._deletedLcfManager.ClearAll();
                    }
                }
            }
        }

        #region Windows Form Designer generated code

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

        /// <summary>
        /// Designer layout: sizes and texts come from the form's resources, and the tree, buttons,
        /// checkbox, help link, Load and FormClosing events are wired to the handlers above. Enter
        /// and Escape start bound to OK and Cancel, and the title stem starts as "Restore Item"
        /// until visualization mode or a selection replaces it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ZalmeliaItemSelectDialog));
            this.labelDescription = new Label();
            this.treeView = new TreeView();
            this.smallImageList = new ImageList(this.components);
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.comboVersion = new ComboBox();
            this.labelVersion = new Label();
            this.checkShowDeleted = new CheckBox();
            this.linkHelp = new LinkLabel();
            this.toolTip = new ToolTip(this.components);
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // treeView
            // 
            resources.ApplyResources(this.treeView, "treeView");
            this.treeView.HideSelection = false;
            this.treeView.ImageList = this.smallImageList;
            this.treeView.Name = "treeView";
            this.treeView.ShowLines = false;
            this.treeView.BeforeExpand += new TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = Color.Transparent;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = false;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // comboVersion
            // 
            resources.ApplyResources(this.comboVersion, "comboVersion");
            this.comboVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboVersion.FormattingEnabled = true;
            this.comboVersion.Name = "comboVersion";
            this.toolTip.SetToolTip(this.comboVersion, resources.GetString("comboVersion.ToolTip"));
            // 
            // labelVersion
            // 
            resources.ApplyResources(this.labelVersion, "labelVersion");
            this.labelVersion.Name = "labelVersion";
            // 
            // checkShowDeleted
            // 
            resources.ApplyResources(this.checkShowDeleted, "checkShowDeleted");
            this.checkShowDeleted.Name = "checkShowDeleted";
            this.toolTip.SetToolTip(this.checkShowDeleted, resources.GetString("checkShowDeleted.ToolTip"));
            this.checkShowDeleted.UseVisualStyleBackColor = true;
            this.checkShowDeleted.CheckedChanged += new EventHandler(this.checkShowDeleted_CheckedChanged);
            // 
            // linkHelp
            // 
            resources.ApplyResources(this.linkHelp, "linkHelp");
            this.linkHelp.BackColor = Color.Transparent;
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.TabStop = true;
            this.linkHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
            // 
            // ZalmeliaItemSelectDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.linkHelp);
            this.Controls.Add(this.checkShowDeleted);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.comboVersion);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.labelDescription);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZalmeliaItemSelectDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.TitleStem = "Restore Item";
            this.Load += new EventHandler(this.ZalmeliaItemSelectDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.ZalmeliaItemSelectDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// None is plain mode, where OK writes into the LCF managers; File and Folder return the
        /// choice through the Selected properties and decide which nodes enable OK.
        /// </summary>
        enum BrowseMode
        {
            None,
            File,
            Folder,
        }
        #region Embedded Classes

        /// <summary>
        /// Data kept on every tree node. FullPath is empty for the computer node, and Serial is the
        /// drive serial, copied from parent to child. SubFoldersPopulated marks a node whose
        /// children are loaded, or that must never be reloaded, such as Desktop and Computer.
        /// </summary>
        internal class TreeViewTag
        {
            private String _fullPath;
            private bool _subFoldersPopulated;
            private bool _isFile;
            private String _serial;
            private bool _deleted;

            public TreeViewTag(String fullPath, bool isFile, String serial, bool deleted)
            {
                _fullPath = fullPath;
                _isFile = isFile;
                _serial = serial;
                _deleted = deleted;
            }

            public String FullPath
            {
                get { return _fullPath; }
            }

            /// <summary>
            /// The only mutable member: AddItemsToNode and AddCommonFoldersToTree set it, and
            /// BeforeExpand, AddItemsToNode and SelectPathInTree read it.
            /// </summary>
            public bool SubFoldersPopulated
            {
                get { return _subFoldersPopulated; }
                set { _subFoldersPopulated = value; }
            }

            public bool IsFile
            {
                get { return _isFile; }
            }

            public String Serial
            {
                get { return _serial; }
            }

            public bool Deleted
            {
                get { return _deleted; }
            }
        }
        #endregion Embedded Classes
    }
}
