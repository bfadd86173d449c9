using System;
using System.Runtime.InteropServices;

namespace ElvaTor
{
    /// <summary>
    /// A native wide string: a length followed by a pointer to its UTF-16 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeBlock
    {
        private uint m_Length;
        private char* m_Chars;

        public uint GetLength()
        {
            return m_Length;
        }

        public ushort* GetCharPointer(uint index)
        {
            return (ushort*)(m_Chars + index);
        }

        /// <summary>
        /// Copies the characters (m_Length of them) from the buffer into this block's own storage.
        /// </summary>
        public void Assign(char* source)
        {
            for (uint i = 0; i < m_Length; i++)
                m_Chars[i] = source[i];
        }
    }
}
