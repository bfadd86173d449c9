/*
 * Declares the two callbacks an implementer receives from another instance: show the window, or
 * close.
 */
namespace RalbeVel
{
    public interface IOtherInstanceNotification
    {
        void OtherInstanceRequestsShowWindow();
        void CloseMessageReceived();
    }
}
