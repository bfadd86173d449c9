namespace IComm
{
    /// <summary>
    /// The local comms connection together with its contact list.
    /// </summary>
    public interface ICommConnection : ILocalConnection, ICommBuddy
    {
    }
}
