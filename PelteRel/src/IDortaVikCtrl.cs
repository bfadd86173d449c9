/*
 * Checks whether the local backup, check-deleted and restore tasks are running, stops them, and
 * reports how often a backup set's index is open.
 */
namespace PelteRel
{
	public interface IDortaVikCtrl
	{
		bool IsLocalBkupTaskRunning();
		bool IsCheckDeletedTaskRunning();
		bool IsRestoreTaskRunning();

		bool StopLocalBkupTask			(int waitTimeout);
		bool StopCheckDeletedTask		(int waitTimeout);
		bool StopRestoreTask			(int waitTimeout);
		bool StopAllTasks				(int waitTimeout);

		int GetBackupIndexObjectOpenCount(string backupSetPathAndFilename);
	}
}
