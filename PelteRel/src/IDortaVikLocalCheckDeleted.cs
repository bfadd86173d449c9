/*
 * Sets up a check-deleted run over a backup index and its file folder, with thread control from
 * IZalmeliaThread and progress reporting.
 */
using ElvaTor;
using BackupTasks;

namespace PelteRel
{
	public interface IDortaVikLocalCheckDeleted : IZalmeliaThread
	{
		void Initialise(bool						separateThread,
						bool						isBackgroundTask,
						string						bkupIndexFilename,
						string						bkupFilesPath,
						ZalmeliaSecrets				secretData,
                        Redirector                  redirector,
						CheckDeletedTask.ProgressDelegate	progressDelegate);
    }
}
