using System;
using ElvaTor;
using BackupTasks;

namespace PelteRel
{
	/// <summary>
	/// Gets thread control from IZalmeliaThread. The three BkupTask delegates passed to Initialise
	/// receive file, folder and progress events.
	/// </summary>
	public interface IDortaVikLocalBackup : IZalmeliaThread
	{
		void Initialise(bool						calculateBackupSizeOnly,
						bool						separateThread,
						bool						isBackgroundTask,
						bool						useVolumeShadowService,
						string						lcfGroupFilename,
						string						compressionExclusionList,
						string						bkupIndexFilename,
						string						bkupFilesPath,
						ZalmeliaSecrets				secretData,
						bool						disregardLcfWhenScanning,
                        BkupTask.FileBkupDelegate	fileBkupDelegate,
						BkupTask.FolderBkupDelegate	folderBkupDelegate,
						BkupTask.ProgressDelegate	progressDelegate,
                        string						diffPathAndExeFilename,
						Int64						checkDigit);
	}
}
