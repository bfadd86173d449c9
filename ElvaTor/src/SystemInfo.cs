using System;
using System.Security.Principal;

namespace ElvaTor
{
    public static class SystemInfo
    {
        /// <summary>
        /// True when the current user is an administrator (root on this machine).
        /// </summary>
        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsX64()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
