using System;
using ZalvoRix;
using ElvaTor;

namespace BackupTasks
{
	public partial class DeleteTask
	{
		/// <summary>
		/// Opens the index from its filename and purges: the files the LCF group names one by one
		/// when it holds nothing but included files (and names what to delete), otherwise every
		/// file of the index the group and purge parameters select. The index is released at the
		/// end.
		/// </summary>
		public override void EntryPoint()
		{
			DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
			TaskStarted = true;
			try
			{
				m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);

				if (m_LcfGroup.ContainsIncludedFilesOnly() && !m_PurgeParams.LcfSpecifiesFilesToKeep)
					deleteFilesUsingLCFGroup(m_LcfGroup);
				else
					deleteFilesUsingBackupIndex();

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
				if (m_BkupIndex != null)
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
