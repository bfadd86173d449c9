using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IComm
{
    public interface ICommBuddy
    {
        List<Buddy> GetBuddyList();

        Buddy.OnlineStatus GetOnlineStatus(Buddy buddy);

        /// <summary>
        /// Takes a contact handle string, for when no Buddy object is at hand.
        /// </summary>
        Buddy.OnlineStatus GetOnlineStatus(string handle);

        [return: MarshalAs(UnmanagedType.U1)]
        bool IsConnectable(Buddy buddy);

        [return: MarshalAs(UnmanagedType.U1)]
        bool IsConnectable(string handle);

        /// <summary>
        /// This method seeks OUT the contact data for the specified handle
        /// </summary>
        Buddy GetBuddyInfo(string handle);
    }
}
