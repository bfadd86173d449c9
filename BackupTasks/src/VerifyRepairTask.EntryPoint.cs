using System;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
	public partial class VerifyRepairTask
	{
		/// <summary>
		/// Opens the index from its filename, verifies every version the LCF group includes
		/// (failed copies are removed and marked unavailable, orphaned differences after them) and
		/// releases the index.
		/// </summary>
		public override void EntryPoint()
		{
			DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
			TaskStarted = true;
			try
			{
				if (m_BkupIndex == null)
					m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);

				checkBackupIndex();

				if (!AbortRequested)
					signalProgress(100);
			}
			catch (Exception e)
			{
				if (m_LastException == null)
					m_LastException = e;
				DiagHelper.LogException(DiagSeverity.Error, m_Name + " failed", e);
			}
			finally
			{
				if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
				{
					BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
					m_BkupIndex = null;
				}
				TaskCompleted = true;
				DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
			}
		}
	}
}
