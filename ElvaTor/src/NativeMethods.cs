using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ElvaTor
{
    /// <summary>
    /// P/Invoke declarations for the Win32 calls this library uses; the private constructor keeps
    /// it static-only.
    /// </summary>
    public sealed class NativeMethods
    {
        /// <summary>
        /// Returns a Win32 error code rather than throwing; length is the remoteName capacity in
        /// characters and is updated by the call.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint="WNetGetConnection", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Returns the number of characters stored, or zero on failure; ucchMax is in characters,
        /// not bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="QueryDosDevice")]
        public static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        [DllImport("kernel32.dll", EntryPoint="CloseHandle", CharSet=CharSet.Auto, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Marshaled as ANSI, so the strings here and in STARTUPINFO go through the default code
        /// page.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint="CreateProcessAsUser", CharSet=CharSet.Ansi, SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        public static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, NativeMethods.SECURITY_ATTRIBUTES lpProcessAttributes, NativeMethods.SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, NativeMethods.STARTUPINFO lpStartupInfo, [Out] NativeMethods.PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", EntryPoint="DuplicateTokenEx")]
        public static extern bool DuplicateTokenEx(IntPtr ExistingTokenHandle, uint dwDesiredAccess, ref NativeMethods.SECURITY_ATTRIBUTES lpThreadAttributes, int TokenType, int ImpersonationLevel, out IntPtr DuplicateTokenHandle);

        [DllImport("kernel32.dll", EntryPoint="ResumeThread")]
        public static extern int ResumeThread(IntPtr hThread);
        
        private NativeMethods()
        {
        }

        /// <summary>
        /// Field order and types must match the native struct exactly, since LayoutKind.Sequential
        /// maps them by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class STARTUPINFO
        {
            /// <summary>
            /// cb must be set to the marshaled size of this class before the struct is passed.
            /// </summary>
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Length must hold the marshaled size of this class.
            /// </summary>
            public int Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
    }

}
