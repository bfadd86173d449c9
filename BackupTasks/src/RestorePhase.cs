/*
 * An int-backed enum names the restore phases, with None = 0 as its default value.
 */
using ElvaTor;
using ZalvoRix;
using LocalCtrl;

namespace BackupTasks
{
	public enum RestorePhase : int
	{
		None = 0,
		Initialising = 1,
		Sizing = 2,
		Restoring = 3,
		Done = 4
	}
}
