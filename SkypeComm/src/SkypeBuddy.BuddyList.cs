using System.Collections.Generic;

using IComm;
using SKYPE4COMLib;

namespace SkypeComm
{
    public partial class SkypeBuddy
    {
        /// <summary>
        /// The contacts of the signed-in user with their current online status.
        /// </summary>
        public virtual List<Buddy> GetBuddyList()
        {
            List<Buddy> buddies = new List<Buddy>();
            foreach (User user in m_Skype.Friends)
                buddies.Add(new Buddy(user.Handle, user.FullName, ConvertOnlineStatus(user.OnlineStatus)));
            return buddies;
        }
    }
}
