// Stand-in for the enumerations of SKYPE4COMLib, the COM interop of the Skype desktop client
// (Skype4COM). Only the values the product uses, with Skype4COM's numbers.
namespace SKYPE4COMLib
{
    public enum TOnlineStatus
    {
        olsUnknown = -1,
        olsOffline = 0,
        olsOnline = 1,
        olsAway = 2,
        olsNotAvailable = 3,
        olsDoNotDisturb = 4,
        olsSkypeOut = 5,
        olsSkypeMe = 6,
    }

    public enum TUserStatus
    {
        cusUnknown = -1,
        cusOffline = 0,
        cusOnline = 1,
        cusLoggedOut = 7,
    }

    public enum TAttachmentStatus
    {
        apiAttachUnknown = -1,
        apiAttachSuccess = 0,
        apiAttachPendingAuthorization = 1,
        apiAttachRefused = 2,
        apiAttachNotAvailable = 3,
        apiAttachAvailable = 0x8001,
    }
}
