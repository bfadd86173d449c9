/*
 * Names the kinds of connection the IComm code can use.
 */
namespace IComm
{
    public enum ConnectionType
    {
        Skype,
        LibJingle,
        Bespoke
    }
}
