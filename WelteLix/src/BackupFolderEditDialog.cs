using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using System.IO;

using ElvaTor;
using CyveNix;
using LocalCtrl;

namespace WelteLix
{
	/// <summary>
	/// Dialog to edit the file and folder inclusion status of a backup location.
	/// </summary>
	public class BackupFolderEditDialog :
		ZalmeliaBaseForm
	{
		#region  Constructors

		/// <summary>
		/// Initilaise a new instance of BackupFolderEditDialog for the specified backupItem instance.
		/// </summary>
		/// <param name="backupItem">The backum item for which to edit the folder inclusion details.</param>
		/// <param name="fs">
		/// <see cref="ZalmeliaFilesystemDelegates" /> instance related to the filesystem access of Zalmelia
		/// clients.</param>
		public BackupFolderEditDialog(BackupItem backupItem, ZalmeliaFilesystemDelegates fs)
		{
			// argument check
			if (backupItem == null)
				{ throw new ArgumentNullException("backupItem"); }
			
			// Keep a deep copy of the inclusion lists before anything is edited. The tree changes
			// the item's own FolderLcf in place, and FormClosing puts this copy back unless the
			// dialog ends with OK.
			InitializeComponent();
			_fs = fs;
			_backupItem = backupItem;
			_serial = backupItem.Serial;
			_lcfBackup = (LocalCtrlFile)_backupItem.FolderLcf.Clone();
			_lcfToEdit = _backupItem.FolderLcf;
			_rootFolder = _backupItem.FolderPath;
		}

		/// <summary>
		/// Initilaise a new instance of BackupFolderEditDialog for the specified backupItem instance.
		/// </summary>
		/// <param name="restoreItem">The backum item for which to edit the folder inclusion details.</param>
		/// <param name="fs">
		/// <see cref="ZalmeliaFilesystemDelegates" /> instance related to the filesystem access of Zalmelia
		/// clients.</param>
		public BackupFolderEditDialog(RestoreItem restoreItem, ZalmeliaFilesystemDelegates fs)
		{
			// argument check
			if (restoreItem == null)
				{ throw new ArgumentNullException("restoreItem"); }

			InitializeComponent();
			_fs = fs;
			_restoreItem = restoreItem;
			_serial = restoreItem.Serial;

			// Deleted restore items make every filesystem query below include deleted entries.
			if (_restoreItem.Type == RestoreItemType.RestoreItemDeleted)
				{ _includeDeleted = true; }
			else
				{ _includeDeleted = false; }

			_lcfBackup = (LocalCtrlFile)_restoreItem.FolderLcf.Clone();
			_lcfToEdit = _restoreItem.FolderLcf;
			_rootFolder = _restoreItem.FolderPath;

			fs.getDrives(_includeDeleted);
		}
		#endregion

		#region  Properties

		[Browsable(false)]
		public bool ShowFiles
		{
			get
			{
				return _showFiles;
			}
			set
			{
				_showFiles = value;
			}
		}

		#endregion

		#region  Methods

		/// <summary>
		/// Populates a TreeView to show the contents specified directory.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void PopulateTreeNode(TreeNode node)
		{
			try
			{
				// only do something if the contents has not been fetched before
				TreeViewTag tag = (node.Tag as TreeViewTag);
				if (!tag.SubItemsPopulated)
				{
					// disable update checked state so that selection is unaffected
					treeView.BeginUpdate();
					List<TreeNode> nodeList = new List<TreeNode>();

					// node selection is unaffected by update
					_nonUserUpdate = true;

					this.Cursor = Cursors.WaitCursor;
					// Removes the "..." placeholder that makes the expand glyph appear.
					node.Nodes.Clear();

					// get the remote subdirectories
					ZalmeliaSetSelectDirectoryInfo[] dirList = 
						_fs.getDirectories(_serial, tag.FullPath, _includeDeleted);

					TreeNode tn1;
					if (dirList != null)
					{
						// add the items to the tree node
						foreach (ZalmeliaSetSelectDirectoryInfo dirInfo in dirList)
						{
							tn1 = new TreeNode(dirInfo.Name);
							tn1.Tag = new TreeViewTag(dirInfo.FullPath, true);
							// A child gets a placeholder only if it has something to show.
							// Otherwise it would get an expand glyph that opens onto nothing.
							if (DirHasSubitems(dirInfo.FullPath))
								{ tn1.Nodes.Add("..."); }
							SetNodeState(tn1);
							nodeList.Add(tn1);
						}
					}

					TreeNode tn2;
					// Files are added after folders, so folders always come first in the node.
					if (checkBoxShowFiles.Checked)
					{
						// get the remote files
						ZalmeliaSetSelectFileInfo[] fileList = 
							_fs.getFiles(_serial, tag.FullPath, _includeDeleted);

						if (fileList != null)
						{
							// add the items to the tree node
							foreach (ZalmeliaSetSelectFileInfo fileInfo in fileList)
							{
								tn2 = new TreeNode(fileInfo.Name);
								tn2.Tag = new TreeViewTag(fileInfo.FullPath, false);
								SetNodeState(tn2);
								nodeList.Add(tn2);
							}
						}
					}

					if (nodeList.Count > 0)
						{ node.Nodes.AddRange(nodeList.ToArray()); }
						
					tag.SubItemsPopulated = true;
				}
			}
			catch (Exception e)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Error,
					string.Format(CultureInfo.InvariantCulture, "PopulateTreeNode failed for {0}", node), e);
			}
			finally
			{
				// Runs on every exit, including when the contents were already populated.
				treeView.EndUpdate();
				this.Cursor = Cursors.Default;
				_nonUserUpdate = false;
			}
		}

		/// <summary>
		/// Returns a value indicating whether a directory at the specified path
		/// contains any files or subdirectories.
		/// </summary>
		/// <param name="path">The path to the directory to be tested.</param>
		/// <returns>
		/// True if the directory contains any items, false otherwise.
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool DirHasSubitems(string path)
		{
			bool b = false;

			try
			{
				// see if it contains directories
				if (_fs.directoryContainsDirectories(_serial, path, _includeDeleted))
					{ b = true; }

				// no luck so far, see if it contains files
				if (checkBoxShowFiles.Checked && !b)
				{
					if (_fs.directoryContainsFiles(_serial, path, _includeDeleted))
						{ b = true; }
				}
			}
			catch
			{
				// no-op
				b = false;
			}

			return b;
		}

		/// <summary>
		/// Updates the visual appearance of node, any parents and any visible subnodes
		/// based on the current LocalCtrlFile file and folder inclusion lists.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateParentsAndChildren(TreeNode node)
		{
			// node selection is unaffected by update
			_nonUserUpdate = true;

			this.Cursor = Cursors.WaitCursor;

			// set the state of the node that has changed
			SetNodeState(node);

			// make sure the state of all parents is reset
			TreeNode tn = node;
			while ((tn = tn.Parent) != null)
				{ SetNodeState(tn); }

			// finally update the note visual state and all of its
			// populated subnodes
			UpdateChildren(node);

			this.Cursor = Cursors.Default;
			_nonUserUpdate = false;
		}

		/// <summary>
		/// Updates the visual appearance of the populated subnodes of the tree view tree.
		/// Assumes that node itself has already been modified.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateChildren(TreeNode node)
		{
			TreeViewTag tag = (node.Tag as TreeViewTag);

			// only update  children that have been populated
			if (tag.SubItemsPopulated && node.Nodes != null)
			{
				foreach (TreeNode nd in node.Nodes)
				{
					SetNodeState(nd);
					UpdateChildren(nd);
				}
			}
		}

		/// <summary>
		/// Sets the visual state of a node based on the LocalCtrlFile state
		/// and file or folder state.
		/// </summary>
		/// <param name="node"></param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void SetNodeState(TreeNode node)
		{
			try
			{
				// determine whether it is a file or folder node
				TreeViewTag tag = (node.Tag as TreeViewTag);
				if (tag.Folder)
				{
					// at the moment let's just add normal and partial state icons now
					// so we don't have to lookup each time
					if (!smallImageList.Images.ContainsKey(FolderKey + ItemNoneKey))
					{
						Icon tempIcon = 
							Win32Helper.GetSmallFolderIcon(Environment.GetFolderPath(Environment.SpecialFolder.System));

						smallImageList.Images.Add("FolderNone", tempIcon);
						smallImageList.Images.Add("FolderSome", PaintOverlayIcon(tempIcon, Properties.Resources.some_files_16x16));
						smallImageList.Images.Add("FolderAll", PaintOverlayIcon(tempIcon, Properties.Resources.all_files_16x16));
					}

					// set the visual state
					string iconKey = string.Empty;
					bool tick = false;

					InternalPathState state = MiscHelper.GetInternalPathState(
						tag.FullPath, _lcfToEdit);

					switch (state)
					{
						case InternalPathState.IncludedAll:
							iconKey = "FolderAll";
							tick	= true;
							break;
						case InternalPathState.IncludedSome:
							iconKey = "FolderSome";
							tick	= true;
							break;
						case InternalPathState.IncludedNone:
							iconKey = "FolderNone";
							tick	= false;
							break;
					}
	
					node.ImageKey		   = iconKey;
					node.SelectedImageKey  = iconKey;
					node.Checked				   = tick;
				}
				else
				{
					// Images are cached per extension, for example ".txt" gives the keys
					// ".txtNone" and ".txtAll". Files with no extension share "NoExtensionNone"
					// and "NoExtensionAll".
					string extOrKey = Path.GetExtension(tag.FullPath);
					if (extOrKey.Length == 0)
						{ extOrKey = NoExtensionKey; }

					// at the moment let's just add normal and partial state icons now
					// so we don't have to lookup each time
					if (!smallImageList.Images.ContainsKey(extOrKey + ItemNoneKey))
					{
						// NOTE assuming we will have to have both states if we have one..
						Icon tempIcon = Win32Helper.GetSmallIcon(extOrKey);
						smallImageList.Images.Add(extOrKey + ItemNoneKey, tempIcon);
						smallImageList.Images.Add(extOrKey + ItemAllKey, PaintOverlayIcon(tempIcon, Properties.Resources.all_files_16x16));
					}

					// set the visual state
					string iconKey = string.Empty;
					if (_lcfToEdit.IsFileIncluded(tag.FullPath))
					{
						iconKey = extOrKey + ItemAllKey;
						node.Checked = true;
					}
					else
					{
						iconKey = extOrKey + ItemNoneKey;
						node.Checked = false;
					}
		
					node.ImageKey		   = iconKey;
					node.SelectedImageKey  = iconKey;
				}
			}
			catch (Exception e)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Error,
					string.Format(CultureInfo.InvariantCulture, "SetNodeState failed for {0}", node), e);
			}
		}

		/// <summary>
		/// Draws image overlay onto a base icon, returing a new bitmap.
		/// </summary>
		/// <param name="original"></param>
		/// <param name="stateOverlay"></param>
		/// <returns></returns>
		private static Bitmap PaintOverlayIcon(Icon original,
			Bitmap stateOverlay)
		{
			Bitmap bitmap = original.ToBitmap();
			using (Graphics gfx = Graphics.FromImage(bitmap))
			{
				gfx.DrawImage(stateOverlay, 0, 0);
			};
			return bitmap;
		}

		/// <summary>
		/// Initialises the form based on the current LocalCtrl information and the current
		/// checked setting of the show files checkbox - builds a tree based on that information.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.Windows.Forms.TreeNodeCollection.Add(System.String)")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void Init(string openPath)
		{
			treeView.Nodes.Clear();
			_nonUserUpdate = true;

			TreeNode tn = new TreeNode(MiscHelper.GetPathName(_rootFolder));		
			tn.Tag = new TreeViewTag(_rootFolder, true);
			// The root always gets a placeholder so it can be expanded even before its contents
			// are known.
			tn.Nodes.Add("...");

			SetNodeState(tn);
			treeView.Nodes.Add(tn);

			// if a file was supplied, expand to it
			// (this was a late addition so the implementation is a hack)
			if (openPath != null)
			{
				try
				{
					TreeNode node = treeView.Nodes[0];
					TreeNode foundNode = null;
					TreeViewTag tag = null;

					// Each Expand triggers BeforeExpand and populates the level. The walk then
					// descends into the first child whose full path starts openPath, and stops
					// when no child matches.
					while (node != null)
					{
						treeView.SelectedNode = node;
						node.Expand();

						foundNode = null;
						foreach (TreeNode tempNode in node.Nodes)
						{
							tag = tempNode.Tag as TreeViewTag;
							if (openPath.IndexOf(tag.FullPath) == 0)
							{
								foundNode = tempNode;
								break;
							}
						}

						node = foundNode;
					}
				}
				catch
				{
					// no-op
				}
			}

			_nonUserUpdate = false;
		}
	
		#endregion

		#region  Events

		private void BackupFolderEditDialog_Load(object sender, EventArgs e)
		{
			this.Icon = Properties.Resources.ZalmeliaIcon16;

			toolTip.SetToolTip(checkBoxShowFiles,
					Properties.Resources.BackupFolderEditDialog_ToolTipShowFiles);

			// NOTE this is something of a hack to stop it resizing with long names
			toolTip.SetToolTip(labelInstructions, _rootFolder);
			labelInstructions.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupFolderEditDialog_Instructions, MiscHelper.GetPathName(_rootFolder));

			// force initialization (an odd hack)
			if (checkBoxShowFiles.Checked != _showFiles)
				{ checkBoxShowFiles.Checked = _showFiles; }
			else
				{ Init(null); }
		}

		private void BackupFolderEditDialog_Shown(object sender, EventArgs e)
		{
			// expand the top item
			treeView.Nodes[0].Expand();
		}

		private void BackupFolderEditDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// restore original values if appropriate
			if (DialogResult != DialogResult.OK)
			{
				// A null _backupItem means the RestoreItem constructor was used.
				if (_backupItem == null)
					{ _restoreItem.FolderLcf = _lcfBackup; }
				else
					{ _backupItem.SetFolderLcf(_rootFolder, _lcfBackup); }
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// this will cause the state to be restored when form closes
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpLauncher.ShowTopic(HelpTopic.BackupFolderEditDialog);
		}

		private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			PopulateTreeNode(e.Node);
		}

		private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (!_nonUserUpdate)
			{
				TreeViewTag tag = (e.Node.Tag as TreeViewTag);
				if (tag.Folder)
				{
					// The two true arguments are passed through unchanged to LocalCtrlFile.
					if (e.Node.Checked)
						{ _lcfToEdit.IncludePath(tag.FullPath, true, true); }
					else
						{ _lcfToEdit.ExcludePath(tag.FullPath, true, true); }
				}
				else
				{
					if (e.Node.Checked)
					{
						// A file is taken off one list and put on the other, so it is never left
						// on both.
						_lcfToEdit.RemoveFromExcludedFileList(tag.FullPath);
						_lcfToEdit.AddToIncludedFileList(tag.FullPath);
					}
					else
					{
						_lcfToEdit.AddToExcludedFileList(tag.FullPath);
						_lcfToEdit.RemoveFromIncludedFileList(tag.FullPath);
					}
				}
				
				UpdateParentsAndChildren(e.Node);
			}
		}

		private void checkBoxShowFiles_CheckedChanged(object sender, EventArgs e)
		{
			string selectedPath = null;
			_showFiles = checkBoxShowFiles.Checked;

			// re-init the tree
			if (treeView.SelectedNode != null)
			{
				TreeViewTag tag = (treeView.SelectedNode.Tag as TreeViewTag);
				selectedPath = tag.FullPath;
			}

			this.Cursor = Cursors.WaitCursor;
			Init(selectedPath);
			this.Cursor = Cursors.Default;
		}
		#endregion

		#region  System.Windows.Forms.Form overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		
		#region  Windows Form Designer generated code
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupFolderEditDialog));
			this.labelInstructions = new System.Windows.Forms.Label();
			this.treeView = new System.Windows.Forms.TreeView();
			this.smallImageList = new System.Windows.Forms.ImageList(this.components);
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.linkOnlineHelp = new System.Windows.Forms.LinkLabel();
			this.checkBoxShowFiles = new System.Windows.Forms.CheckBox();
			this.linkIncludeAll = new System.Windows.Forms.LinkLabel();
			this.labelLinkSep = new System.Windows.Forms.Label();
			this.linkRemoveAll = new System.Windows.Forms.LinkLabel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// labelInstructions
			// 
			resources.ApplyResources(this.labelInstructions, "labelInstructions");
			this.labelInstructions.AutoEllipsis = true;
			this.labelInstructions.Name = "labelInstructions";
			// 
			// treeView
			// 
			resources.ApplyResources(this.treeView, "treeView");
			this.treeView.CheckBoxes = true;
			this.treeView.ImageList = this.smallImageList;
			this.treeView.Name = "treeView";
			this.treeView.ShowLines = false;
			this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
			this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
			// 
			// smallImageList
			// 
			this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.smallImageList, "smallImageList");
			this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// linkOnlineHelp
			// 
			resources.ApplyResources(this.linkOnlineHelp, "linkOnlineHelp");
			this.linkOnlineHelp.BackColor = System.Drawing.Color.Transparent;
			this.linkOnlineHelp.Name = "linkOnlineHelp";
			this.linkOnlineHelp.TabStop = true;
			this.linkOnlineHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
			// 
			// checkBoxShowFiles
			// 
			resources.ApplyResources(this.checkBoxShowFiles, "checkBoxShowFiles");
			this.checkBoxShowFiles.Name = "checkBoxShowFiles";
			this.checkBoxShowFiles.UseVisualStyleBackColor = true;
			this.checkBoxShowFiles.CheckedChanged += new System.EventHandler(this.checkBoxShowFiles_CheckedChanged);
			// 
			// linkIncludeAll
			// 
			resources.ApplyResources(this.linkIncludeAll, "linkIncludeAll");
			this.linkIncludeAll.Name = "linkIncludeAll";
			// 
			// labelLinkSep
			// 
			resources.ApplyResources(this.labelLinkSep, "labelLinkSep");
			this.labelLinkSep.Name = "labelLinkSep";
			// 
			// linkRemoveAll
			// 
			resources.ApplyResources(this.linkRemoveAll, "linkRemoveAll");
			this.linkRemoveAll.Name = "linkRemoveAll";
			// 
			// BackupFolderEditDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BottomMarginControl = this.buttonCancel;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.linkRemoveAll);
			this.Controls.Add(this.labelLinkSep);
			this.Controls.Add(this.linkIncludeAll);
			this.Controls.Add(this.checkBoxShowFiles);
			this.Controls.Add(this.linkOnlineHelp);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.labelInstructions);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackupFolderEditDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.TitleStem = "Edit Folder";
			this.Load += new System.EventHandler(this.BackupFolderEditDialog_Load);
			this.Shown += new System.EventHandler(this.BackupFolderEditDialog_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackupFolderEditDialog_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region  Constants

		internal const string NoExtensionKey = "NoExtension";
		internal const string FolderKey = "Folder";
		internal const string ItemAllKey = "All";
		internal const string ItemNoneKey = "None";
		internal const string ItemSomeKey = "Some";

		#endregion

		#region  Private Data Members

		private ZalmeliaFilesystemDelegates _fs;
		private LocalCtrlFile _lcfToEdit;
		private LocalCtrlFile _lcfBackup;
		private bool _nonUserUpdate;
		private BackupItem _backupItem;
		private RestoreItem _restoreItem;
		private string _serial;
		private bool _includeDeleted;
		private string _rootFolder;
	
		private bool _showFiles;

		#endregion

		#region TreeViewTag

		private class TreeViewTag
		{
			public TreeViewTag(string fullpath, bool folder)
			{
				_fullPath = fullpath;
				_folder = folder;
			}

			public string FullPath
			{
				get
				{
					return _fullPath;
				}
			}

			public bool Folder
			{
				get
				{
					return _folder;
				}
			}

			public bool SubItemsPopulated
			{
				get
				{
					return _subItemsPopulated;
				}
				set
				{
					_subItemsPopulated = value;
				}
			}

			private string _fullPath;
			private bool _folder;
			private bool _subItemsPopulated;
		}
		#endregion
		
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelInstructions;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.LinkLabel linkOnlineHelp;
		private System.Windows.Forms.ImageList smallImageList;
		private System.Windows.Forms.CheckBox checkBoxShowFiles;
		private System.Windows.Forms.LinkLabel linkIncludeAll;
		private System.Windows.Forms.Label labelLinkSep;
		private System.Windows.Forms.LinkLabel linkRemoveAll;
		private ToolTip toolTip;
	}
}
