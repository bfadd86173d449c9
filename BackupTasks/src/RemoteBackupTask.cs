/*
 * Two int-backed enums name the phases of a remote backup and their subphases, with None = 0 as
 * each one's default value.
 */
using ElvaTor;
using ZalvoRix;
using LocalCtrl;

namespace BackupTasks
{
	public enum RemoteBkupPhase : int
	{
		None = 0,
		Initialising = 1,
		Sizing = 2,
		NormalBackup = 3,
		Verify = 4,
		Done = 5
	}
	
	public enum RemoteBkupSubphase : int
	{
		None = 0,
		SendingRegistry = 1,
		ResumingInterruptedFile = 2,
		SendingFilesV1 = 3,
		SendingFilesOther = 4
	}
}
