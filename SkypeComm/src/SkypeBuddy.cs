/*
 * Answers presence questions about a contact by looking the handle up in the list that
 * GetBuddyList returns. Each public query checks its argument for null, fetches the list, finds
 * the entry with FindBuddy and reads a property from it. A handle that is not found gives a
 * default answer (Unknown, false or null) instead of an exception. ConvertOnlineStatus maps
 * Skype4Com status codes to the Buddy.OnlineStatus values the rest of the program uses.
 */
namespace SkypeComm
{
    using System;
    using System.Collections.Generic;

    using IComm;
    using SKYPE4COMLib;

    public partial class SkypeBuddy : ICommBuddy
    {
        #region constructor

        public SkypeBuddy(Skype skype, Application app)
        {
            m_Skype = skype;
            m_App = app;
        }
        #endregion

        // Get OnlineStatus of buddy
        public virtual Buddy.OnlineStatus GetOnlineStatus(Buddy buddy)
        {
            if (buddy == null)
                throw new ArgumentNullException("buddy");

            // The status comes from the matching list entry, not from the Status already held by
            // the argument, so only the handle of the passed Buddy matters.
            Buddy skypeBuddy = FindBuddy(GetBuddyList(), buddy.Handle);

            // A handle that is missing from the list, or a null list, yields Unknown rather than
            // an exception.
            return (skypeBuddy != null) ? skypeBuddy.Status : Buddy.OnlineStatus.Unknown;
        }

        // Get OnlineStatus of buddy
        public virtual Buddy.OnlineStatus GetOnlineStatus(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException("handle");

            Buddy skypeBuddy = FindBuddy(GetBuddyList(), handle);

            return (skypeBuddy != null) ? skypeBuddy.Status : Buddy.OnlineStatus.Unknown;
        }

        // Is the buddy online and therefore connectable?
        public virtual bool IsConnectable(Buddy buddy) 
        {
            if (buddy == null)
                throw new ArgumentNullException("buddy");

            Buddy skypeBuddy = FindBuddy(GetBuddyList(), buddy.Handle);

            // An unknown handle counts as not connectable.
            return (skypeBuddy != null) ? skypeBuddy.IsConnectable : false;
        }

        // Is the buddy online and therefore connectable?
        public virtual bool IsConnectable(string handle) 
        {
            if (handle == null)
                throw new ArgumentNullException("handle");

            Buddy skypeBuddy = FindBuddy(GetBuddyList(), handle);

            return (skypeBuddy != null) ? skypeBuddy.IsConnectable : false;
        }

        public virtual Buddy GetBuddyInfo(string handle)
        {
            if (handle == null)
                throw new ArgumentNullException("handle");

            // Returns null when no list entry has this handle.
            return FindBuddy(GetBuddyList() , handle);
        }

        // Convert a Skype4Com TOnlineStatus to a Buddy.OnlineStatus value.
        private static Buddy.OnlineStatus ConvertOnlineStatus(TOnlineStatus onlineStatus)
        {
            // Two Skype codes, olsOnline and olsSkypeMe, both map to Online, so the conversion
            // cannot be reversed one to one.
            switch (onlineStatus)
            {
                case TOnlineStatus.olsUnknown:
                    return Buddy.OnlineStatus.Unknown;

                case TOnlineStatus.olsOnline:
                    return Buddy.OnlineStatus.Online;

                case TOnlineStatus.olsAway:
                    return Buddy.OnlineStatus.Away;

                case TOnlineStatus.olsNotAvailable:
                    return Buddy.OnlineStatus.NotAvailable;

                case TOnlineStatus.olsDoNotDisturb:
                    return Buddy.OnlineStatus.Busy;

                case TOnlineStatus.olsSkypeOut:
                    return Buddy.OnlineStatus.Invisible;

                case TOnlineStatus.olsOffline:
                    return Buddy.OnlineStatus.Offline;

                case TOnlineStatus.olsSkypeMe:
                    return Buddy.OnlineStatus.Online;

                // Any code not listed above, such as a value added to the enum later, falls back
                // to Unknown.
                default: // Should never occur, but better to be safe
                    return Buddy.OnlineStatus.Unknown;
            }
        }

        /// <summary>
        /// Scans linearly and returns the first entry whose handle matches. With duplicate handles
        /// the earlier entry wins, and a null list returns null.
        /// </summary>
        private static Buddy FindBuddy(List<Buddy> buddyList, string handle)
        {
            if (buddyList != null)
            {
                foreach (Buddy buddy in buddyList)
                {
                    // String.Compare with no options compares case-sensitively under the current
                    // culture, so "Alice" and "alice" do not match.
                    if (String.Compare(buddy.Handle, handle) == 0)
                        return buddy;
                }
            }

            return null;
        }
        
        private SKYPE4COMLib.Skype      m_Skype;
        private SKYPE4COMLib.Application m_App; 
    }
}
