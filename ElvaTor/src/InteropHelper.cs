using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ElvaTor
{
    public sealed class InteropHelper
    {
        private InteropHelper()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ToCharStar(string source, sbyte** target)
        {
            // A null string yields a null pointer and false, letting native callers tell "no
            // string" from an empty one.
            if (source == null){
                *target = null;
                return false;
            }
            else {
                // Buffer holds two bytes per source char plus two, so even an all double-byte ANSI
                // result still leaves room for the terminator; the caller owns it and must free it
                // with Marshal.FreeHGlobal.
                sbyte* buffer = (sbyte*) Marshal.AllocHGlobal((source.Length * 2) + 2).ToPointer();
                // Code page 0 is the system default ANSI code page, so the bytes depend on the
                // machine's locale.
                Encoding ansiEncoding = Encoding.GetEncoding(0);
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(source);
                byte[] ansiBytes = Encoding.Convert(Encoding.Unicode, ansiEncoding, unicodeBytes);
                int index = 0;
                while (index < ansiBytes.Length){
                    buffer[index] = (sbyte) ansiBytes[index];
                    index++;
                }
                // Null-terminates so native code can treat the buffer as a C string; an empty
                // source gives a single zero byte.
                buffer[index] = 0;
                *target = buffer;
                return true;
            }
        }

        /// <summary>
        /// Copies exactly byteArray.Length bytes and adds no terminator; charArray must already
        /// hold at least that many bytes.
        /// </summary>
        public static unsafe void ToCharArray(byte[] byteArray, byte* charArray)
        {
            if (byteArray == null){
                throw new ArgumentNullException("byteArray cannot be null");
            }
            else if (charArray == null){
                throw new ArgumentNullException("charArray cannot be null");
            }
            else {
                for (int index = 0; index < byteArray.Length; index++){
                    charArray[index] = byteArray[index];
                }
            }
        }

        /// <summary>
        /// Returns null for an empty array rather than a zero-length allocation; a non-null result
        /// is owned by the caller and must be freed with Marshal.FreeHGlobal.
        /// </summary>
        public static unsafe byte* ToCharArrayAllocate(byte[] byteArray)
        {
            if (byteArray == null){
                throw new ArgumentNullException("byteArray cannot be null");
            }
            else {
                int length = byteArray.Length;
                if (length == 0){
                    return null;
                }
                byte* buffer = (byte*) Marshal.AllocHGlobal(length).ToPointer();
                for (int index = 0; index < byteArray.Length; index++){
                    buffer[index] = byteArray[index];
                }
                return buffer;
            }
        }

        /// <summary>
        /// The target must have room for managedIntArray.Length ints; no bounds check is possible
        /// on a raw pointer.
        /// </summary>
        public static unsafe void ToIntArray(int[] managedIntArray, int* intArray)
        {
            if (managedIntArray == null){
                throw new ArgumentNullException("managedIntArray cannot be null");
            }
            else if (intArray == null){
                throw new ArgumentNullException("intArray cannot be null");
            }
            else {
                for (int index = 0; index < managedIntArray.Length; index++){
                    intArray[index] = managedIntArray[index];
                }
            }
        }

        /// <summary>
        /// pBytes must point to at least count readable bytes; a count of zero returns an empty
        /// array without touching the pointer.
        /// </summary>
        public static unsafe byte[] ToManagedByteArray(byte* pBytes, uint count)
        {
            byte[] bytes = new byte[count];
            for (uint index = 0; index < count; index++){
                bytes[index] = pBytes[index];
            }
            return bytes;
        }

        /// <summary>
        /// pInts must point to at least count ints; a negative count makes the array allocation
        /// throw.
        /// </summary>
        public static unsafe int[] ToManagedIntArray(int* pInts, int count)
        {
            int[] ints = new int[count];
            for (int index = 0; index < count; index++){
                ints[index] = pInts[index];
            }
            return ints;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ToWstringUpperInvariant(NativeBlock* targetString)
        {
            int byteCount;
            int length = (int) targetString->GetLength();
            if (((uint)length) <= 0x7fffffff){
                // Two bytes per UTF-16 char plus two for the terminator, e.g. a length of 5 needs 12 bytes.
                byteCount = (length << 1) + 2;
            }
            else {
                byteCount = -1;
            }
            char* buffer = (char*) Marshal.AllocHGlobal(byteCount).ToPointer();
            for (uint index = 0; index < (uint)length; index++){
                char ch = (char) (*(ushort*) targetString->GetCharPointer(index));
                buffer[index] = char.ToUpperInvariant(ch);
            }
            buffer[length] = '\0';
            // Assign is called before the temporary buffer is freed, so the data must be taken
            // from it here.
            targetString->Assign(buffer);
            Marshal.FreeHGlobal((IntPtr) buffer);
            return true;
        }

        public static byte[] ToMbcsByteArray(string source)
        {
            byte[] ansiBytes;
            if (source == null){
                return null;
            }
            else {
                Encoding ansiEncoding = Encoding.GetEncoding(0);
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(source);
                ansiBytes = Encoding.Convert(Encoding.Unicode, ansiEncoding, unicodeBytes);
                // The converter substitutes '?' for characters the ANSI code page cannot hold, so
                // any '?' is treated as a failed conversion and null is returned, including when
                // the source itself contains a literal '?'.
                if (Array.IndexOf<byte>(ansiBytes, (byte) '?') != -1){
                    return null;
                }
                else {
                    return ansiBytes;
                }
            }
        }

    }

}
