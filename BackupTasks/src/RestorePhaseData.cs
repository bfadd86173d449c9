/*
 * Wraps one restore phase value that callers can read, replace, or copy.
 */
namespace BackupTasks
{
    /// <summary>
    /// Summary description for RestorePhaseData.
    /// </summary>
    public class RestorePhaseData
    {
        private RestorePhase m_Phase;

        public RestorePhaseData(RestorePhase phase)
        {
            m_Phase = phase;
        }

        /// <summary>
        /// The copy gets its own field, so setting Phase on it leaves this holder unchanged.
        /// </summary>
        public RestorePhaseData Clone()
        {
            RestorePhaseData data;

            data = new RestorePhaseData(m_Phase);

            return data;
        }

        public RestorePhase Phase
        {
            get{return m_Phase;}
            set{m_Phase = value;}
        }
    }
}
