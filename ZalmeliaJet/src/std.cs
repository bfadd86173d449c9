using System;
using System.Runtime.InteropServices;

namespace StructureUtilsDotNet
{
    /// <summary>
    /// The native string types the index records carry.
    /// </summary>
    public static class std
    {
        /// <summary>
        /// A native wide string: UTF-16 characters in unmanaged memory and their count; a
        /// negative count stands for a null string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct wstring
        {
            public char* Chars;
            public int Length;

            public void Assign(string value)
            {
                Free();
                if (value == null)
                {
                    Length = -1;
                    return;
                }
                Chars = (char*)Marshal.AllocHGlobal((value.Length + 1) * sizeof(char));
                for (int i = 0; i < value.Length; i++)
                    Chars[i] = value[i];
                Chars[value.Length] = '\0';
                Length = value.Length;
            }

            public override string ToString()
            {
                if (Length < 0 || (Chars == null && Length > 0))
                    return null;
                return Length == 0 ? String.Empty : new string(Chars, 0, Length);
            }

            public void Free()
            {
                if (Chars != null)
                    Marshal.FreeHGlobal((IntPtr)Chars);
                Chars = null;
                Length = -1;
            }
        }
    }
}
