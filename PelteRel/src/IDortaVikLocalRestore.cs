using System;
using ElvaTor;
using BackupTasks;

namespace PelteRel
{
	/// <summary>
	/// A DortaVikLocalRestoreCallbacks instance can supply the file, folder and progress delegates
	/// through its FileRestore, FolderRestore and Progress properties.
	/// </summary>
	public interface IDortaVikLocalRestore : IZalmeliaThread
	{
		void Initialise(bool						calculateBackupSizeOnly,
						bool						separateThread,
			            bool						isBackgroundTask,
						string						lcfGroupFilename,
						string						deletedLcfGroupFilename,
						string						bkupIndexFilename,
						string						bkupFilesPath,
						ZalmeliaSecrets				secretData,
						bool						createFolders,
						bool						overwriteFiles,
						Int64						restoreTime,
                        RestoreTask.FileRestoreDelegate			fileRestoreDelegate,
                        RestoreTask.FolderRestoreDelegate		folderRestoreDelegate,
						RestoreTask.ProgressDelegate			progressDelegate,
						Redirector					redirector,
						string						alternateRestorePath,
						string						diffPathAndFilename);
	}
}
