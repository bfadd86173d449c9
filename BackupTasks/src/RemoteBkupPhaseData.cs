/*
 * Holds a remote backup phase and subphase as a mutable pair. Clone gives an independent copy, so
 * one holder's changes do not reach the other.
 */
namespace BackupTasks
{
	public class RemoteBkupPhaseData
	{
		RemoteBkupPhase		m_Phase;
		RemoteBkupSubphase	m_Subphase;

		public RemoteBkupPhaseData(RemoteBkupPhase phase, RemoteBkupSubphase subphase)
		{
			m_Phase = phase;
			m_Subphase = subphase;
		}

		public RemoteBkupPhaseData Clone()
		{
			return new RemoteBkupPhaseData(m_Phase, m_Subphase);
		}

		public RemoteBkupPhase Phase
		{
			get { return m_Phase; }
			set { m_Phase = value; }
		}
		public RemoteBkupSubphase Subphase
		{
			get { return m_Subphase; }
			set { m_Subphase = value; }
		}
	}
}
