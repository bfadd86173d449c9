namespace IComm
{
    /// <summary>
    /// IComm's session manager stuff is used to prevent bit of the task that have timed out but are still running
    ///   from contaminating a more recent transfer on the same channel
    /// </summary>
    public interface ICommSession
    {
        /// <summary>
        /// Called internally by all create channel methods. No point externally exposing this. This method should only be
        /// called when changing between states outside of IComm's control. Between the IComm channel create in use and the IComm channel destroy methods, this method should not be called.
        /// If the app exits, and starts up again, the HWND will probably be different, and this method should then be called once and once only.
        /// </summary>
        void StartSession(int channelId, ushort sessionId);
        /// <summary>
        /// Returns the session id currently stamped on this channel. Messages carrying any other id
        /// come from an older transfer and are ignored.
        /// </summary>
        ushort GetCurrentSession(int channelId);

        /// <summary>
        /// Called internally by all destroy channel methods. No point externally exposing this
        /// </summary>
        void EndSession(int channelId);
    }
}
