namespace IComm
{
    /// <summary>
    /// A contact of the local user on the comms system.
    /// </summary>
    public class Buddy
    {
        public enum OnlineStatus
        {
            Unknown = 0,
            Online,
            Away,
            NotAvailable,
            Busy,
            Invisible,
            Offline,
        }

        private string m_Handle;
        private string m_FullName;
        private OnlineStatus m_Status;

        public Buddy(string handle, string fullName, OnlineStatus status)
        {
            m_Handle = handle;
            m_FullName = fullName;
            m_Status = status;
        }

        public string Handle { get { return m_Handle; } }
        public string FullName { get { return m_FullName; } }
        public OnlineStatus Status { get { return m_Status; } }

        /// <summary>
        /// Only a contact that is signed in can take a connection.
        /// </summary>
        public bool IsConnectable
        {
            get { return m_Status != OnlineStatus.Offline && m_Status != OnlineStatus.Unknown; }
        }
    }
}
